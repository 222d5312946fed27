using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.Xml.Linq;
using Melbevia.Connect.Service;
using Melbevia.Retail.IntegrationAgent.Contracts;
using Melbevia.Retail.IntegrationAgent.Management;
using Melbevia.Retail.IntegrationAgent.Platform;
using Melbevia.Retail.IntegrationAgent.Runtime.DataModel;

namespace Melbevia.Retail.IntegrationAgent.Runtime
{
    /// <summary>
    /// The Integration Agent runtime. In the agent's own AppDomain it sets up the global context, logging,
    /// the database, the Connect engine hosted in the same process, the service-management WCF service on the
    /// host base address, and the service application system. In a service application's own AppDomain it is
    /// created again and only sets up the global context and logging.
    /// </summary>
    public class AgentRuntimeApp
    {
        /// <summary>
        /// AppDomain data key that marks an AppDomain created for a service application (its value is the app name).
        /// </summary>
        internal const string ServiceAppDomainDataKey = "Melbevia.Retail.IntegrationAgent.ServiceAppName";

        private const string HostBaseAddressSettingName = "HostBaseAddress";

        private readonly string _entryAssemblyFileName;
        private readonly IFileHelper _fileHelper = new FileHelper();
        private MelbeviaConnect _melbeviaConnect;
        private ServiceHost _serviceAppManagerHost;
        private static ILogger _logger;

        public AgentRuntimeApp(string entryAssemblyFileName)
        {
            _entryAssemblyFileName = entryAssemblyFileName;

            if (!IsServiceAppDomain)
                AgentRuntimeAppSingleton = this;
        }

        /// <summary>
        /// The runtime of the agent's own AppDomain.
        /// </summary>
        public static AgentRuntimeApp AgentRuntimeAppSingleton { get; private set; }

        /// <summary>
        /// True in an AppDomain that the agent created for a service application.
        /// </summary>
        internal static bool IsServiceAppDomain
        {
            get { return AppDomain.CurrentDomain.GetData(ServiceAppDomainDataKey) != null; }
        }

        internal GlobalContext GlobalContext { get; private set; }

        internal ServiceAppSystemManager ServiceAppSystemManager { get; private set; }

        public bool Initialize()
        {
            try
            {
                GlobalContext = new GlobalContext(this, _fileHelper);
                ((DirectoryConfig)GlobalContext.DirectoryConfig).BinDirectory = Path.GetDirectoryName(_entryAssemblyFileName);
                GlobalContext.EntryAssemblyFileName = _entryAssemblyFileName;
                GlobalContext.HostBaseAddressString = ConfigurationManager.AppSettings[HostBaseAddressSettingName];

                LoggingFactory.InitializeLogging();

                // Connect, the database and the WCF host live in the agent's own AppDomain only
                if (IsServiceAppDomain)
                    return true;

                Log.Info("=====> Integration Agent [{0}] - INITIALIZING in [{1}] <=====", GlobalContext.Version, GlobalContext.DirectoryConfig.BinDirectory);

                if (!((DatabaseManager)GlobalContext.DatabaseManager).VerifyDatabase())
                    Log.Error("The Integration Agent database could not be verified.");

                _melbeviaConnect = new MelbeviaConnect();

                _serviceAppManagerHost = new ServiceHost(typeof(ServiceAppManagerSvc), new Uri(GlobalContext.HostBaseAddressString));
                // Exact: listen on the configured host only (Mono's wildcard default listens on every address)
                _serviceAppManagerHost.AddServiceEndpoint(typeof(IServiceAppManager), new BasicHttpBinding() { HostNameComparisonMode = HostNameComparisonMode.Exact }, String.Empty);
                _serviceAppManagerHost.Open();
                // Mono's ServiceHost.Open leaves an open transaction scope as the thread's ambient transaction; the
                // database connections opened later on this thread would join it and hold their locks for good
                System.Transactions.Transaction.Current = null;
                Log.Info("Service application manager listening on [{0}]", GlobalContext.HostBaseAddressString);

                // the event source each app's AppDomainBootstrapper checks for: made once, before the apps start in parallel
                if (!EventLog.SourceExists(AppDomainBootstrapper.EventLogSourceName))
                    EventLog.CreateEventSource(AppDomainBootstrapper.EventLogSourceName, "Application");

                ServiceAppSystemManager = new ServiceAppSystemManager(GlobalContext, _fileHelper);
                ServiceAppSystemManager.Initialize();

                return true;
            }
            catch (Exception ex)
            {
                Log.LogException("Initialize", ex);
                return false;
            }
        }

        public void Start()
        {
            try
            {
                Log.Info("=====> Integration Agent - STARTING <=====");
                _melbeviaConnect.Start();
                AcknowledgeUpdateResult();
                ServiceAppSystemManager.Start();
            }
            catch (Exception ex)
            {
                Log.LogException("Start", ex);
            }
        }

        public void Stop()
        {
            try
            {
                Log.Info("=====> Integration Agent - STOPPING <=====");
                ServiceAppSystemManager.Stop();
                _serviceAppManagerHost.Close();
                _melbeviaConnect.Stop();
            }
            catch (Exception ex)
            {
                Log.LogException("Stop", ex);
            }
        }

        /// <summary>
        /// Acknowledges the agent's own update package with the result that UpdateController wrote to Bin.
        /// </summary>
        private void AcknowledgeUpdateResult()
        {
            string resultFile = Path.Combine(GlobalContext.DirectoryConfig.BinDirectory, "IntegrationAgentUpdateResult.xml");
            if (!_fileHelper.Exists(resultFile))
                return;

            try
            {
                XElement result = XElement.Load(resultFile);
                Log.Info("Update result of package [{0}]: success [{1}] {2}", (string)result.Attribute("PackageId"), (string)result.Attribute("IsUpdateSuccess"), (string)result.Attribute("Message"));
                GlobalContext.AgentServices.SetPackageProcessingStatus(new Guid((string)result.Attribute("PackageId")), (bool)result.Attribute("IsUpdateSuccess"), (string)result.Attribute("Message"));
                _fileHelper.Delete(resultFile);
            }
            catch (Exception ex)
            {
                Log.LogException("AcknowledgeUpdateResult", ex);
            }
        }

        private static ILogger Log
        {
            get { return _logger ?? (_logger = LoggingFactory.GetLogger()); }
        }
    }
}
