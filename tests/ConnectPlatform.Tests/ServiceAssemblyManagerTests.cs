/*
 * Checks which service assemblies ServiceAssemblyManager asks a registry to load for each
 * deployment location and registry usage. RecordingRegistry records every requested name and
 * returns the xUnit assembly in place of the real one, and it registers nothing, so the result is
 * just the names the manager chose, in order.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Melbevia.Platform.WcfTransport;
using Xunit;

namespace ConnectPlatform.Tests
{
    public class ServiceAssemblyManagerTests
    {
        private class RecordingRegistry : ServiceRegistry
        {
            private readonly ServiceAssemblyRegistryUsage _usage;
            public readonly List<string> Loaded = new List<string>();

            public RecordingRegistry(ServiceAssemblyRegistryUsage usage) { _usage = usage; }
            public override ServiceAssemblyRegistryUsage RegistryUsage { get { return _usage; } }
            public override void PerformServiceRegistration(Type serviceClass, Type serviceInterface) { }

            protected override Assembly LoadAssembly(string assemblyName)
            {
                Loaded.Add(assemblyName);
                // Returns a real assembly so the manager gets a non-null result while only the
                // name is recorded.
                return typeof(Assert).Assembly;
            }
        }

        private static List<string> Registered(ServiceAssemblyDeploymentLocation location, ServiceAssemblyRegistryUsage usage)
        {
            // The assemblies of 013's ServiceAssemblies
            ServiceAssemblyManager manager = new ServiceAssemblyManager(location);
            // One assembly is RegisterOnly in DllFolder, and two are Both, in ServiceFolder and
            // ApiServiceFolder.
            manager.Assemblies.Add(new ServiceAssemblyConfig("Melbevia.Connect", ServiceAssemblyDeploymentLocation.DllFolder, ServiceAssemblyRegistryUsage.RegisterOnly));
            manager.Assemblies.Add(new ServiceAssemblyConfig("Melbevia.Connect.Services.Local", ServiceAssemblyDeploymentLocation.ServiceFolder, ServiceAssemblyRegistryUsage.Both));
            manager.Assemblies.Add(new ServiceAssemblyConfig("Melbevia.Connect.Services.Remote", ServiceAssemblyDeploymentLocation.ApiServiceFolder, ServiceAssemblyRegistryUsage.Both));
            RecordingRegistry registry = new RecordingRegistry(usage);
            manager.RegisterAssemblies(registry);
            return registry.Loaded;
        }

        [Fact]
        public void LocalAndRemoteRegistriesLoadTheirAssemblies()
        {
            // From BIN, the client registry gets the RegisterOnly and ServiceFolder assemblies,
            // while the server registry gets only the ServiceFolder one. From REMOTE_BIN, the
            // server registry gets only the ApiServiceFolder assembly.
            Assert.Equal(new[] { "Melbevia.Connect", "Melbevia.Connect.Services.Local" },
                Registered(ServiceAssemblyDeploymentLocation.BIN, ServiceAssemblyRegistryUsage.ClientRegistry));
            Assert.Equal(new[] { "Melbevia.Connect.Services.Local" },
                Registered(ServiceAssemblyDeploymentLocation.BIN, ServiceAssemblyRegistryUsage.ServerRegistry));
            Assert.Equal(new[] { "Melbevia.Connect.Services.Remote" },
                Registered(ServiceAssemblyDeploymentLocation.REMOTE_BIN, ServiceAssemblyRegistryUsage.ServerRegistry));
        }
    }
}
