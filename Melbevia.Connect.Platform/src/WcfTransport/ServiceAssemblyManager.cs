using System;
using System.Collections.Generic;
using Melbevia.Platform.Configuration;

namespace Melbevia.Platform.WcfTransport
{
    /// <summary>
    /// An interface for managing various service assemblies.
    /// </summary>
    public interface IServiceAssemblyManager
    {
        IList<ServiceAssemblyConfig> Assemblies { get; }
    }

    /// <summary>
    /// Manages WCF service assemblies. Depends on the <see cref="Melbevia.Platform.Configuration.IConfigurable"/> interface to configure itself.
    /// </summary>
    public class ServiceAssemblyManager : IConfigurable, IServiceAssemblyManager
    {
        private ServiceAssemblyDeploymentLocation _location;
        private IList<ServiceAssemblyConfig> _assemblies = new List<ServiceAssemblyConfig>();

        /// <summary>
        /// Constructs a new instance of the ServiceAssemblyManager class.
        /// </summary>
        /// <param name="location">The <see cref="ServiceAssemblyDeploymentLocation"/> for the service assemblies.</param>
        public ServiceAssemblyManager(ServiceAssemblyDeploymentLocation location)
        {
            _location = location;
        }

        /// <summary>
        /// Contains the list of <see cref="ServiceAssemblyConfig"/> objects.
        /// </summary>
        public IList<ServiceAssemblyConfig> Assemblies
        {
            get
            {
                return this._assemblies;
            }
        }

        /// <summary>
        /// Registers the assemblies in the management list with the client or server registry.
        /// </summary>
        /// <param name="registry">The <see cref="IRegistry"/> where the assemblies need to be registered.</param>
        public void RegisterAssemblies(IRegistry registry)
        {
            if (registry == null)
            {
                throw new NullReferenceException("Registry cannot be null");
            }

            ServiceAssemblyRegistryUsage registryUsage = registry.RegistryUsage;

            try
            {
                foreach (ServiceAssemblyConfig assembly in this._assemblies)
                {
                    if ((assembly.Location & this._location) != 0 || assembly.Location == ServiceAssemblyDeploymentLocation.Both)
                    {
                        if (assembly.Usage == registryUsage || assembly.Usage == ServiceAssemblyRegistryUsage.BothRegistries)
                        {
                            if (assembly.Filters == null || assembly.Filters.Length == 0)
                            {
                                registry.RegisterAssembly(assembly.AssemblyName);
                            }
                            else
                            {
                                foreach (ServiceRegistryFilter filter in assembly.Filters)
                                {
                                    registry.RegisterAssembly(assembly.AssemblyName, filter);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }

        }

    }
}
