namespace Melbevia.Platform.Security
{
	/// <summary>
	/// Contract to be implemented by all objects that will act as an operator
	/// in a secure environment.
	/// </summary>
	public interface ISecureOperator : IOperator
	{
		/// <summary>
		/// Property to obtain the Operator's security session
		/// </summary>
		SecuritySession SecuritySession
		{
			get;
		}

	}
}
