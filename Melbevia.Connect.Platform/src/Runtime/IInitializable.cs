namespace Melbevia.Platform.Runtime
{
	/// <summary>
	/// The listing of methods that an initializable object must support.
	/// These objects should be managed by an <see cref="InitializationManager"/>
	/// </summary>
	public interface IInitializable
	{
		/// <summary>
		/// This method is called when all configuration has occured and the logging framework
		/// can be initialized or any path/file configurations have been completed.
		/// </summary>
		void FinalInitialization();
	}
}
