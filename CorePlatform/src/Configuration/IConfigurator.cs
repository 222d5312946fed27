/*
 * Contract for objects that apply configuration to an IConfigurable target.
 */
namespace Melbevia.Retail.IntegrationAgent.Platform.Configuration
{
    public interface IConfigurator
    {
        void Configure(IConfigurable configurable);
    }
}
