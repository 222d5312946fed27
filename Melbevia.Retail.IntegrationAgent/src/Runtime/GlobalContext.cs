/*
 * Builds and holds the agent's shared runtime objects: directory settings, a database manager and
 * the remotable AgentServices bound to the main application. Version reports the assembly running
 * this code, while ApiVersion reports the assembly that defines IGlobalContext. The two can
 * therefore differ when the interface ships separately. DirectoryConfig starts without a
 * BinDirectory, and the host address and entry assembly name start unset until internal code
 * assigns them.
 */
using System;
using System.Reflection;
using System.ServiceModel;
using Melbevia.Retail.IntegrationAgent.Platform;
using Melbevia.Retail.IntegrationAgent.Runtime.DataModel;
using Version = System.Version;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Melbevia.Retail.IntegrationAgent.Runtime
{
    internal class GlobalContext : IGlobalContext
    {
        private AgentRuntimeApp _mainApp;
        private IFileHelper _fileHelper;
        private static ILogger _logger;

        /// <summary>
        /// DatabaseManager receives this context before _mainApp and AgentServices are assigned.
        /// Anything it reads from the context during construction therefore sees those as null.
        /// </summary>
        internal GlobalContext(AgentRuntimeApp mainApp, IFileHelper fileHelper)
        {
            _fileHelper = fileHelper;
            DirectoryConfig = new DirectoryConfig();
            DatabaseManager = new DatabaseManager(this, _fileHelper);
            _mainApp = mainApp;
            AgentServices = new AgentServices(mainApp);
        }

        internal AgentRuntimeApp MainApp { get { return _mainApp; } }

        #region IGlobalContext Members
  
        public IDirectoryConfig DirectoryConfig { get; internal set; }
        
        public Version Version
        {
            get
            {
                Version version = null;
                // The version is looked up again on every read and is not cached.
                var coreCurrentProcessAssembly = Assembly.GetExecutingAssembly();
                version = coreCurrentProcessAssembly.GetName().Version;
                return version;
            }
        }

        public Version ApiVersion
        {
            get
            {
                return typeof(IGlobalContext).Assembly.GetName().Version;
            }
        }

        public string HostBaseAddressString { get; internal set; }

        public IAgentServices AgentServices { get; internal set; }

        /// <summary>
        /// The setter is private, so the manager built in the constructor stays for the life of the
        /// context.
        /// </summary>
        public IDatabaseManager DatabaseManager { get; private set; }

        public string EntryAssemblyFileName { get; internal set; }

        #endregion

        private static ILogger Log
        {
            get { return _logger ?? (_logger = LoggingFactory.GetLogger()); }
        }
    }
}
