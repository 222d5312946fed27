using System;

namespace Melbevia.Retail.IntegrationAgent.Management
{
    /// <summary>
    /// A service module found by discovery; crosses AppDomains with its ServiceAppMetadata.
    /// </summary>
    [Serializable()]
    internal class ServiceModuleMetadata
    {
        /// <summary>
        /// Path of the assembly file that holds the service module class.
        /// </summary>
        public string AssemblyName { get; set; }

        public string ClassName { get; set; }

        public string ServiceModuleName { get; set; }
    }
}
