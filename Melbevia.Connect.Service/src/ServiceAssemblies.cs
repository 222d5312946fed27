/*
 * Supplies a fixed list of three service assemblies, each with a deployment location, a registry
 * usage mode and an empty registry filter array.
 */
using Melbevia.Platform.WcfTransport;

namespace Melbevia.Connect.Service
{
    public class ServiceAssemblies : IServiceAssemblyConfiguration
    {
        private static readonly ServiceAssemblyConfig[] _assemblies = new[]
        {
            new ServiceAssemblyConfig("Melbevia.Connect", ServiceAssemblyDeploymentLocation.DllFolder, ServiceAssemblyRegistryUsage.RegisterOnly, new ServiceRegistryFilter[0]),
            new ServiceAssemblyConfig("Melbevia.Connect.Services.Local", ServiceAssemblyDeploymentLocation.ServiceFolder, ServiceAssemblyRegistryUsage.Both, new ServiceRegistryFilter[0]),
            new ServiceAssemblyConfig("Melbevia.Connect.Services.Remote", ServiceAssemblyDeploymentLocation.ApiServiceFolder, ServiceAssemblyRegistryUsage.Both, new ServiceRegistryFilter[0])
        };

        public ServiceAssemblyConfig[] GetAssemblies()
        {
            // Returns the same static array on every call, so any change a caller makes to it is
            // seen by all later callers.
            return _assemblies;
        }
    }
}
