/*
 * Holds the discovery data for one service application: names, assembly file, class, config file,
 * dependency names, version and discovered service modules. It is serializable so instances can
 * cross AppDomain boundaries. CreateCopy copies the names, files and module list, but not Version
 * or DependencyServiceApplicationNames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melbevia.Retail.IntegrationAgent;

namespace Melbevia.Retail.IntegrationAgent.Management
{
    /// <summary>
    /// supports serialization, but not directly implemented as such.  merely required for cross-domain usage...
    /// </summary>
    [Serializable()]
    internal class ServiceAppMetadata
    {
        public ServiceAppMetadata()
        {
            // Starts with an empty list so that CreateCopy's Select and any merging AddRange work
            // on a fresh instance without a null check.
            DiscoveredServiceModules = new List<ServiceModuleMetadata>();
        }

        /// <summary>
        /// return assembly/class to readable object
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("{0} ({1})",AppName, ClassName);
        }

        /// <summary>
        /// Create a copy of the metadata, including the discovered service modules.
        /// </summary>
        /// <returns></returns>
        public ServiceAppMetadata CreateCopy()
        {
            ServiceAppMetadata result = new ServiceAppMetadata()
            {
                AppName = this.AppName,
                AssemblyFileName = this.AssemblyFileName,
                ClassName = this.ClassName,
                AppConfigFileName = this.AppConfigFileName,
                ReferencedServiceAppName = this.ReferencedServiceAppName
            };

            // Each module is rebuilt as a new object, so edits to the copy's modules leave the
            // original's modules unchanged.
            result.DiscoveredServiceModules = DiscoveredServiceModules.Select(
                o => new ServiceModuleMetadata()
                {
                    AssemblyName = o.AssemblyName,
                    ClassName = o.ClassName,
                    ServiceModuleName = o.ServiceModuleName
                }).ToList();

            return result;
        }

        public string AppName { get; set; }

        public string ReferencedServiceAppName { get; set; }

        public bool IsReferencingAssembly
        {
            // True for an entry with no app name that names another app, e.g. AppName null and
            // ReferencedServiceAppName "Sales"; such entries only contribute modules to that app.
            get { return string.IsNullOrEmpty(AppName) && !string.IsNullOrEmpty(ReferencedServiceAppName); }
        }

        public Version Version { get; set; }

        public string AssemblyFileName { get; set; }

        public string ClassName { get; set; }

        public string AppConfigFileName { get; set; }

        public string[] DependencyServiceApplicationNames { get; set; }
        
        public List<ServiceModuleMetadata> DiscoveredServiceModules { get; set; }
    }

}
