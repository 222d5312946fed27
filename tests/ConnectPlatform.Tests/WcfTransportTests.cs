/*
 * Runs the WCF transport end to end in one process. WithRegistries picks a free loopback port,
 * hosts this assembly's services there through WcfServiceRegistry, points the WcfClientRegistry
 * singleton at the same address and registers the same contracts in it. It then runs the test body
 * and finally clears the client singleton and disposes the host. IEchoServices is an HTTP
 * request-reply contract. INoticeServices is a one-way UDP broadcast contract whose implementation
 * passes the text to the test through static fields.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using Melbevia.Platform.WcfTransport;
using Melbevia.Platform.WcfTransport.Channels;
using Melbevia.Platform.WcfTransport.Client;
using Melbevia.Platform.WcfTransport.Server;
using Xunit;

namespace ConnectPlatform.Tests
{
    [ServiceInterface(BindingType = typeof(BasicHttpBinding))]
    [ServiceContract]
    public interface IEchoServices
    {
        [OperationContract]
        string Echo(string text);
    }

    public class EchoServices : IEchoServices
    {
        public string Echo(string text)
        {
            // The server reports the id the calling client sent, which the HTTP test compares with
            // the client's own ClientId.
            return text + " from " + ServerTransportOperations.CurrentClientId;
        }
    }

    [ServiceInterface(BindingType = typeof(UdpBinding), IsBroadcast = true)]
    [ServiceContract(SessionMode = SessionMode.NotAllowed)]
    public interface INoticeServices
    {
        [OperationContract(IsOneWay = true)]
        void Notice(string text);
    }

    public class NoticeServices : INoticeServices
    {
        /// <summary>
        /// These are static because WCF creates the service instance itself, and the test reaches
        /// the result only through them. Arrived is reset before each call.
        /// </summary>
        public static string Received;
        public static readonly ManualResetEvent Arrived = new ManualResetEvent(false);

        public void Notice(string text)
        {
            Received = text;
            Arrived.Set();
        }
    }

    // Found by ServiceAssemblyManagerConfigurator, as 013's ServiceAssemblies is.
    public class TestServiceAssemblies : IServiceAssemblyConfiguration
    {
        public ServiceAssemblyConfig[] GetAssemblies()
        {
            return new[] { new ServiceAssemblyConfig(typeof(TestServiceAssemblies).Assembly.FullName,
                ServiceAssemblyDeploymentLocation.ServiceFolder, ServiceAssemblyRegistryUsage.Both) };
        }
    }

    public class WcfTransportTests
    {
        // Hosts this assembly's services on 127.0.0.1 and registers its contracts in the client
        // registry, the way 013's MelbeviaConnect.ConfigureLocalServiceRegistry does.
        private static void WithRegistries(Action test)
        {
            // Port 0 makes the OS pick a free port, and the listener is stopped so the HTTP host
            // can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            WcfServiceRegistry server = new WcfServiceRegistry("http", "127.0.0.1", port);
            WcfClientRegistry.Instance.BaseAddress = UriResolver.ResolveUri("http", "127.0.0.1", port);
            try
            {
                ServiceAssemblyManager manager = new ServiceAssemblyManager(ServiceAssemblyDeploymentLocation.BIN);
                // The configurator adds the assemblies that TestServiceAssemblies lists, which is
                // this test assembly, to the manager.
                new ServiceAssemblyManagerConfigurator(typeof(TestServiceAssemblies).Assembly.FullName).Configure(manager);
                manager.RegisterAssemblies(server);
                manager.RegisterAssemblies(WcfClientRegistry.Instance);
                test();
            }
            finally
            {
                WcfClientRegistry.ClearSingleton();
                server.Dispose();
            }
        }

        [Fact]
        public void HostedServiceIsCalledOverHttpWithTheClientId()
        {
            WithRegistries(() =>
            {
                string reply = WcfClientRegistry.Instance.GetActivator<IEchoServices>().Proxy.Echo("hi");
                Assert.Equal("hi from " + TransportOperations.Instance.ClientId, reply);
            });
        }

        [Fact]
        public void AnIPv6HostIsResolvedBesideIPv4Addresses()
        {
            // A bracketless IPv6 literal must resolve without throwing, so any exception fails the
            // test.
            Assert.Null(Record.Exception(() => UriResolver.ResolveUri("http", "2001:db8::ff", 18123)));
        }

        [Fact]
        public void OneWayCallIsDeliveredOverUdp()
        {
            WithRegistries(() =>
            {
                NoticeServices.Arrived.Reset();
                WcfClientRegistry.Instance.GetActivator<INoticeServices>().Proxy.Notice("status changed");
                // A one-way call returns without waiting for the service, so the test blocks on
                // Arrived for up to 10 s.
                Assert.True(NoticeServices.Arrived.WaitOne(10000));
                Assert.Equal("status changed", NoticeServices.Received);
            });
        }
    }
}
