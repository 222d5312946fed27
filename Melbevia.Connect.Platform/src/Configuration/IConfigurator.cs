namespace Melbevia.Platform.Configuration
{
	/// <summary>
	/// Contract to be met by all IConfigurator supported objects.
	/// </summary>
	public interface IConfigurator
	{
		/// <summary>
		/// This method will configure the service provider object using the configuration repository implementation
		/// of the IConfigurator interface.
		/// </summary>
		/// <param name="configurable">A provider object that supports IConfigurable.</param>
		void Configure(IConfigurable configurable);
	}
}
