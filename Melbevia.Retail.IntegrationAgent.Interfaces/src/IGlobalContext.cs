/*
 * Bundles host-wide state behind read-only properties: directories, host and API versions, host
 * address, agent services and database connection strings.
 */
namespace Melbevia.Retail.IntegrationAgent
{
    using System;

    public interface IGlobalContext
    {
        IDirectoryConfig DirectoryConfig { get; }

        Version Version { get; }
        Version ApiVersion { get; }
        string HostBaseAddressString { get; }
        IAgentServices AgentServices { get; }

        IDatabaseManager DatabaseManager { get; }
    }
}
