using System;
using System.ServiceModel.Description;

namespace Melbevia.Platform.WcfTransport
{
    [Flags()]
    public enum ServiceAssemblyDeploymentLocation
    {
        None = 0x00,
        Client = 0x01,
        Server = 0x02,
        Both = Server | Client
    };

    [Flags()]
    public enum ServiceAssemblyRegistryUsage
    {
        None = 0x00,
        ClientRegistry = 0x01,
        ServerRegistry = 0x02,
        BothRegistries = ClientRegistry | ServerRegistry
    };

    public enum ServiceRegistryFilter
    {
        All = 0,
        BroadcastOnly = 1,
        MulticastOnly = 2
    };
}
