namespace Melbevia.Platform.WcfTransport
{
	/// <summary>
	/// The contract for a service assembly configuration object.
	/// </summary>
	public interface IServiceAssemblyConfiguration
	{
		/// <summary>
		/// Returns an array of service assembly configurations.
		/// </summary>
		/// <returns></returns>
		ServiceAssemblyConfig[] GetAssemblies();
	}
}
