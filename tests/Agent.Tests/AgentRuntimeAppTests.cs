using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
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
            if (Initialized)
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
    }
}
