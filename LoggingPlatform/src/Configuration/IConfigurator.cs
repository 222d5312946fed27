/// <summary>
/// Summary description for IConfigurator.
/// </summary>
namespace Melbevia.Platform.Configuration
{
    /// <summary>
    /// implements loading configuration settings from unspecified location
    /// </summary>
	public interface IConfigurator
	{
        /// <summary>
        /// Configures the specified configurable.
        /// </summary>
        /// <param name="configurable">The configurable.</param>
        void Configure(IConfigurable configurable);

    }
}
