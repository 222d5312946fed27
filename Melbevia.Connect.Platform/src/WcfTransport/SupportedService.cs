/*
 * Defines flag sets that place service assemblies by deployment location and by registry kind, a
 * filter choice for registration, and a read-only record pairing a contract's full name and
 * assembly-qualified type name with its address.
 */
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
        /// <summary>
        /// Both is 0x03, so a bitwise AND with either Client or Server is non-zero; BIN joins the
        /// two folder bits into 0x0C.
        /// </summary>
        Both = Server | Client,
        DllFolder = 0x04,
        ServiceFolder = 0x08,
        ApiServiceFolder = 0x10,
        BIN = DllFolder | ServiceFolder,
        REMOTE_BIN = ApiServiceFolder
    };

    [Flags()]
    public enum ServiceAssemblyRegistryUsage
    {
        None = 0x00,
        ClientRegistry = 0x01,
        ServerRegistry = 0x02,
        BothRegistries = ClientRegistry | ServerRegistry,
        /// <summary>
        /// RegisterOnly and Both have the same values as ClientRegistry and BothRegistries.
        /// </summary>
        RegisterOnly = ClientRegistry,
        Both = BothRegistries
    };

    public enum ServiceRegistryFilter
    {
        All = 0,
        BroadcastOnly = 1,
        MulticastOnly = 2
    };

    /// <summary>
    /// A contract supported by a service registry, with the address it is hosted at.
    /// </summary>
    public class SupportedService
    {
        private Uri _address;
        private string _contractFullName;
        private string _assemblyQualifiedName;

        /// <summary>
        /// Values are stored as given, with no checks, so nulls are kept.
        /// </summary>
        public SupportedService(Uri address, string contractFullName, string assemblyQualifiedName)
        {
            _address = address;
            _contractFullName = contractFullName;
            _assemblyQualifiedName = assemblyQualifiedName;
        }

        public Uri Address { get { return _address; } }
        public string ContractFullName { get { return _contractFullName; } }
        public string AssemblyQualifiedName { get { return _assemblyQualifiedName; } }
    }
}
