namespace Melbevia.Platform.Security
{
	/// <summary>
	/// Base of the operator objects. The current operator is the one whose <see cref="OperatorIdentity"/> is
	/// the identity of the current thread's principal, or null when there is none.
	/// </summary>
	public abstract class BaseOperator
	{
		public static IOperator CurrentOperator
		{
			get
			{
				OperatorIdentity identity = OperatorIdentity.GetThreadIdentity();
				return (identity == null) ? null : identity.Operator;
			}
		}
	}
}
