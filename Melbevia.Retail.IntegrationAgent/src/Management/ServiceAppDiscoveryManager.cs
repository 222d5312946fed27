/*
 * Lists the service applications and service modules in a directory without keeping their
 * assemblies loaded in the caller's AppDomain. DiscoverInSecondaryAppDomain creates a throwaway
 * AppDomain based at the Bin directory, creates a ServiceAppDiscoveryManager inside it, and calls
 * Discover across the boundary. Discover scans the directory and its immediate sub-directories,
 * and DiscoverInAssembly turns each qualifying assembly into a ServiceAppMetadata with its
 * modules. The domain is then unloaded, so the returned metadata array is all that comes back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Melbevia.Retail.IntegrationAgent.Platform;
using Melbevia.Retail.IntegrationAgent.Runtime;

namespace Melbevia.Retail.IntegrationAgent.Management
{
    /// <summary>
    /// Finds the service applications and service modules in the agent's Bin directory and in each of its
    /// sub-directories (Bin\&lt;App&gt;). The assemblies are loaded in a temporary AppDomain, so they are
    /// unloaded again once their metadata has been read.
    /// </summary>
    internal class ServiceAppDiscoveryManager : MarshalByRefObject
    {
        /// <summary>
        /// Static fields are per AppDomain, so the discovery domain fills its own copy through the
        /// Log property.
        /// </summary>
        private static ILogger _logger;

        public static IEnumerable<ServiceAppMetadata> DiscoverInSecondaryAppDomain(GlobalContext globalContext, string path)
        {
            AppDomainSetup setup = AppDomain.CurrentDomain.SetupInformation;
            setup.ApplicationBase = globalContext.DirectoryConfig.BinDirectory;

            // The class derives from MarshalByRefObject, so the object created here lives in the
            // new domain and the caller holds a proxy; every assembly Discover loads therefore
            // lands in that domain.
            AppDomain discoveryAppDomain = AppDomain.CreateDomain("ServiceAppDiscovery", null, setup);
            try
            {
                var discoveryManager = (ServiceAppDiscoveryManager)discoveryAppDomain.CreateInstanceAndUnwrap(
                    typeof(ServiceAppDiscoveryManager).Assembly.FullName,
                    typeof(ServiceAppDiscoveryManager).FullName);

                return discoveryManager.Discover(path);
            }
            finally
            {
                // Runs after Discover has returned, so the result has to reach this domain by
                // value; being in finally, the unload also happens when Discover throws.
                AppDomain.Unload(discoveryAppDomain);
            }
        }

        /// <summary>
        /// Runs in the discovery AppDomain.
        /// </summary>
        public ServiceAppMetadata[] Discover(string path)
        {
            // Logging is initialized again here because this method runs in the new AppDomain.
            LoggingFactory.InitializeLogging();
            var result = new List<ServiceAppMetadata>();

            // Only one level deep: for Bin with a sub-directory Bin\Sales it scans Bin\*.dll,
            // Bin\*.exe, Bin\Sales\*.dll and Bin\Sales\*.exe, but not Bin\Sales\Old.
            var files = new[] { path }.Concat(Directory.GetDirectories(path))
                .SelectMany(o => Directory.GetFiles(o, "*.dll").Concat(Directory.GetFiles(o, "*.exe")));

            foreach (var file in files)
            {
                // A failure in one file is logged and the scan goes on; files that are not managed
                // assemblies raise BadImageFormatException and are skipped without a log entry.
                try
                {
                    var metadata = DiscoverInAssembly(file);
                    if (metadata != null)
                    {
                        Log.Info("Discovered service application => {0} [{1}] with {2} service module(s)", metadata.AppName ?? metadata.ReferencedServiceAppName, file, metadata.DiscoveredServiceModules.Count);
                        result.Add(metadata);
                    }
                }
                catch (BadImageFormatException)
                {
                    // not an assembly
                }
                catch (Exception ex)
                {
                    Log.LogException(String.Format("Discover [{0}]", file), ex);
                }
            }

            return result.ToArray();
        }

        private ServiceAppMetadata DiscoverInAssembly(string file)
        {
            // only assemblies built against the service application interfaces can hold service applications
            string interfacesAssemblyName = typeof(IServiceApplication).Assembly.GetName().Name;
            Assembly assembly = Assembly.LoadFrom(file);
            // Only direct references are checked; assemblies that fail it are not searched for
            // types.
            if (!assembly.GetReferencedAssemblies().Any(o => o.Name == interfacesAssemblyName))
                return null;

            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // When some types cannot load, the exception still carries the ones that did, with
                // nulls for the rest; the nulls are dropped so the search runs over whatever
                // loaded.
                types = ex.Types.Where(o => o != null).ToArray();
            }

            // Only the first type marked with ServiceApplicationAttribute counts; the false
            // argument ignores attributes inherited from base classes.
            var appType = types.FirstOrDefault(o => o.IsDefined(typeof(ServiceApplicationAttribute), false));
            var referenceAttribute = (ServiceApplicationReferenceAttribute)Attribute.GetCustomAttribute(assembly, typeof(ServiceApplicationReferenceAttribute));
            var dependencyAttribute = (ServiceApplicationDependencyAttribute)Attribute.GetCustomAttribute(assembly, typeof(ServiceApplicationDependencyAttribute));

            // An assembly with neither a service application class nor an assembly-level reference
            // attribute yields nothing, even if it has service module classes.
            if (appType == null && referenceAttribute == null)
                return null;

            // Without a dependency attribute the list is empty rather than null.
            var metadata = new ServiceAppMetadata()
            {
                DependencyServiceApplicationNames = dependencyAttribute != null ? dependencyAttribute.DependencyServiceApplicationNames : new string[0]
            };

            if (appType != null)
            {
                metadata.AppName = ((ServiceApplicationAttribute)Attribute.GetCustomAttribute(appType, typeof(ServiceApplicationAttribute))).ServiceApplicationName;
                metadata.AssemblyFileName = assembly.Location;
                metadata.ClassName = appType.FullName;
                // For an app named Sales this gives Sales.config.
                metadata.AppConfigFileName = metadata.AppName + ".config";
            }
            else
            {
                // The assembly only adds modules to a service application declared elsewhere;
                // AppName, AssemblyFileName and ClassName stay unset, which is why the log line in
                // Discover falls back to this name.
                metadata.ReferencedServiceAppName = referenceAttribute.ServiceApplicationName;
            }

            metadata.DiscoveredServiceModules.AddRange(
                from o in types
                where o.IsDefined(typeof(ServiceModuleAttribute), false)
                select new ServiceModuleMetadata()
                {
                    // The assembly's file path, as the AssemblyName property's own doc describes.
                    AssemblyName = assembly.Location,
                    ClassName = o.FullName,
                    ServiceModuleName = ((ServiceModuleAttribute)Attribute.GetCustomAttribute(o, typeof(ServiceModuleAttribute))).ServiceModuleName
                });

            return metadata;
        }

        private static ILogger Log
        {
            get
            {
                if (_logger == null)
                    _logger = LoggingFactory.GetLogger();
                return _logger;
            }
        }
    }
}
