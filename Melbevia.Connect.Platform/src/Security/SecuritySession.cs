namespace Melbevia.Platform.Security
{
	/// <summary>
	/// The security session of an <see cref="ISecureOperator"/>.
	/// </summary>
	public class SecuritySession
	{
	}
}
