using System;
using System.Xml;

namespace Melbevia.Platform.WcfTransport
{
	/// <summary>
	/// Provides the capabilities of the client or server registry.
	/// </summary>
	public interface IRegistry
	{
        /// <summary>
        /// Exposes the nature of the registry, client or server.
        /// </summary>
        ServiceAssemblyRegistryUsage RegistryUsage
        {
            get;
        }

        /// <summary>
        /// Registers the supported services of each assembly in the collection.
        /// </summary>
        /// <param name="assemblyNamesOrAssemblies">A collection of assemblies or assembly names.</param>
        void RegisterAssemblies(System.Collections.ICollection assemblyNamesOrAssemblies);

        /// <summary>
        /// Registers the services in assembly with the name assemblyName.
        /// </summary>
		/// <param name="assemblyName">The full path name of the client assembly to register.</param>
		void RegisterAssembly(string assemblyName);
        
        /// <summary>
        /// Registers the services in the assembly parameter.
        /// </summary>
        /// <param name="assembly">A <see cref="System.Reflection.Assembly"/> to register.</param>
        void RegisterAssembly(System.Reflection.Assembly assembly);
        
        /// <summary>
        /// Registers the services in the assembly parameter and applies a filter.
        /// </summary>
        /// <param name="assembly">A <see cref="System.Reflection.Assembly"/> to register.</param>
        /// <param name="filter">The <see cref="ServiceRegistryFilter"/> to apply.</param>
        void RegisterAssembly(System.Reflection.Assembly assembly, ServiceRegistryFilter filter);

        /// <summary>
        /// Registers the services in assembly with the name assemblyName and applies a filter.
        /// </summary>
        /// <param name="assemblyName">The full path name of the client assembly to register.</param>
        /// <param name="filter">The <see cref="ServiceRegistryFilter"/> to apply.</param>
        void RegisterAssembly(string assemblyName, ServiceRegistryFilter filter);

        /// <summary>
        /// Registers a collection of service class types in the registry.
        /// </summary>
        /// <param name="serviceClasses">A <see cref="System.Collections.ICollection"/> object.</param>
        void RegisterServices(System.Collections.ICollection serviceClasses);

        /// <summary>
        /// Registers a service class in the registry.
        /// </summary>
        /// <param name="serviceClass">A service <see cref="System.Type"/></param>
        void RegisterService(System.Type serviceClass);

        /// <summary>
        /// Registers a service class in the registry.
        /// </summary>
        /// <param name="serviceClass">A service <see cref="System.Type"/></param>
        /// <param name="filter">The <see cref="ServiceRegistryFilter"/> to apply.</param>
        void RegisterService(System.Type serviceClass, ServiceRegistryFilter filter);

        /// <summary>
        /// Registers a service from the assembly named by assemblyName and the 
        /// fully qualified service class name, serviceClassName.
        /// </summary>
        /// <param name="assemblyName">The full path name of the assembly.</param>
		/// <param name="serviceClassName">The fully-qualified service class name.</param>
		void RegisterService(string assemblyName, string serviceClassName);

		
		/// <summary>
		/// Registers services in the registry from the configuration
		/// </summary>
		/// <param name="element">XmlElement to configure within</param>
		void RegisterConfiguredServices(XmlElement element);
	}
}
