using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Melbevia.Connect;
using Melbevia.Connect.Persistence;
using Melbevia.Connect.Services.Local;
using Melbevia.Retail.IntegrationAgent.Proxy.LocalAgentSvc;
using Melbevia.Retail.IntegrationAgent.Runtime;
using Xunit;

namespace Agent.Tests
{
    /// <summary>
    /// One agent, started as the service starts it; its Bin is this test's output folder, which holds
    /// SampleServiceApp/ (see the csproj).
    /// </summary>
    public class AgentFixture : IDisposable
    {
        public AgentFixture()
        {
            App = new AgentRuntimeApp(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Agent.Tests.dll"));
            Initialized = App.Initialize();
            if (!Initialized)
                return;
            // the host, as the README configures it through Connect's IConfigurationServices
            var configuration = new ConfigurationServices();
            if (configuration.GetPackageDestinationByName("MelbeviaHost") == null)
                configuration.UpdatePackageDestination(new PackageDestination { DestinationName = "MelbeviaHost", Url = "http://127.0.0.1:8200/" });
            App.Start();
        }

        public AgentRuntimeApp App { get; private set; }

        public bool Initialized { get; private set; }

        /// <summary>
        /// The value the sample's scheduled module has put into the agent's application, waited for.
        /// </summary>
        public string WaitForSiteKeyList()
        {
            string siteKeyList = null;
            for (var watch = Stopwatch.StartNew(); siteKeyList == null && watch.Elapsed < TimeSpan.FromSeconds(30); Thread.Sleep(200))
                siteKeyList = App.ServiceAppSystemManager.GetContext("MelbeviaIntegrationAgent", "SiteKeyList");
            return siteKeyList;
        }

        /// <summary>
        /// Stores a package from the host as Connect's receive does (ContactManager.ReceiveNewMessage).
        /// </summary>
        public Guid Receive(string packageTypeName, string payload)
        {
            var package = new Package { PackageId = Guid.NewGuid(), PackageTypeName = packageTypeName, PayloadTypeId = PayloadType.Message, Payload = payload, SenderId = "MelbeviaHost", Status = PackageStatusType.ReceiveSucceeded };
            using (var context = ProviderFactory.Instance.CreateProvider<IPersistenceContext>())
            using (var transaction = context.CreateTransactionScope())
            {
                context.OpenDBConnection();
                ProviderFactory.Instance.CreateProvider<IPackagePersistence>().ReceivePackage(context, package);
                transaction.Complete();
            }
            return package.PackageId;
        }

        /// <summary>
        /// The inbound package's status once it is no longer New (the incoming package check runs 15 s after
        /// the start, then every 60 s), waited for.
        /// </summary>
        public PackageStatusType WaitForInboundStatus(Guid packageId)
        {
            var status = PackageStatusType.New;
            for (var watch = Stopwatch.StartNew(); status == PackageStatusType.New && watch.Elapsed < TimeSpan.FromSeconds(90); Thread.Sleep(500))
                using (var context = ProviderFactory.Instance.CreateProvider<IPersistenceContext>())
                {
                    context.OpenDBConnection();
                    status = ProviderFactory.Instance.CreateProvider<IPackagePersistence>().GetPackageInbound(context, packageId).Status;
                }
            return status;
        }

        public void Dispose()
        {
            if (Initialized)
                App.Stop();
        }
    }

    public class AgentRuntimeAppTests : IClassFixture<AgentFixture>
    {
        private const string SampleSiteKeyList = "<SiteKeys><SiteKey>SAMPLE-0001</SiteKey></SiteKeys>";
        private readonly AgentFixture _agent;

        public AgentRuntimeAppTests(AgentFixture agent)
        {
            _agent = agent;
        }

        [Fact]
        public void StartsTheServiceApplicationFoundInBinAndRunsItsModule()
        {
            Assert.True(_agent.Initialized);

            // the sample's module ran in the sample's AppDomain and set a variable of the agent's application
            Assert.Equal(SampleSiteKeyList, _agent.WaitForSiteKeyList());
            Assert.Equal(new[] { "MelbeviaIntegrationAgent", "SampleServiceApp" }, _agent.App.ServiceAppSystemManager.GetServiceApps().Select(o => o.ServiceAppName).OrderBy(o => o));
        }

        [Fact]
        public void UnloadsAServiceApplicationAndLoadsAndStartsItAgainThroughTheServiceAppManager()
        {
            var client = new ServiceAppManagerClient(new BasicHttpBinding(), new EndpointAddress(_agent.App.GlobalContext.HostBaseAddressString));
            Assert.Contains("SampleServiceApp", client.GetServiceApplications().Select(o => o.ServiceAppName));

            client.UnloadServiceApplication("SampleServiceApp");
            _agent.App.ServiceAppSystemManager.SetContext("MelbeviaIntegrationAgent", "SiteKeyList", null);
            client.LoadAndStartServiceApplication("SampleServiceApp");

            Assert.Equal(SampleSiteKeyList, _agent.WaitForSiteKeyList());
        }

        [Fact]
        public void HandsInboundPackagesToTheirServiceApplicationAndAcknowledgesThem()
        {
            Guid orderId = _agent.Receive("SampleOrder", "<SampleOrder Number=\"1\"/>");
            Guid echoId = _agent.Receive("SystemMessage", "<SampleServiceApp Command=\"Echo\"><Parameters/></SampleServiceApp>");

            // the sample's handler and system message processor acknowledged them (with a status package to the host)
            Assert.Equal(PackageStatusType.Success, _agent.WaitForInboundStatus(orderId));
            Assert.Equal(PackageStatusType.Success, _agent.WaitForInboundStatus(echoId));
            // and the handler's answer is stored for the host
            using (var context = ProviderFactory.Instance.CreateProvider<IPersistenceContext>())
            {
                context.OpenDBConnection();
                var host = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>().GetPackageDestinationByName(context, "MelbeviaHost");
                Assert.Contains(ProviderFactory.Instance.CreateProvider<IPackagePersistence>().GetOutboundPackages(context, PackageStatusType.Pending, host.DestinationId),
                    o => o.PackageTypeName == "SampleOrder" && o.Payload.Contains(orderId.ToString()));
            }
        }
    }
}
