/*
 * Gives remoting callers a MarshalByRefObject view of the agent so calls can cross
 * application-domain boundaries. Package dispatch and acknowledgement each create a new
 * PackageServices for the single call. Reads and writes of context shared across service
 * applications go to the main application's ServiceAppSystemManager. VerifyPackageType makes sure
 * a package type with a given name exists in configuration.
 */
using System;
using Melbevia.Retail.IntegrationAgent.Platform;
using Melbevia.Retail.IntegrationAgent.Runtime.DataModel;
using Melbevia.Connect;
using Melbevia.Connect.Services.Local;
using Melbevia.Connect.Service;

namespace Melbevia.Retail.IntegrationAgent.Runtime
{
    internal class AgentServices : MarshalByRefObject, IAgentServices 
    {
        private AgentRuntimeApp _mainApp;
        internal IServiceApplicationContext AppContext;
        private static ILogger _logger;

        public AgentServices(AgentRuntimeApp mainApp)
        {
            _mainApp = mainApp;
        }

        #region IAgentServices Members

        /// <summary>
        /// Every package goes to the one destination named "MelbeviaHost". True is returned
        /// whenever dispatch does not throw.
        /// </summary>
        public bool DispatchPackage(Package package)
        {
            new PackageServices().DispatchPackageSingleDestination(package, "MelbeviaHost");
            return true;
        }

        /// <summary>
        /// The flag picks the status: false records Failure with the message, and true records
        /// Success.
        /// </summary>
        public bool SetPackageProcessingStatus(Guid packageId, bool processedSuccessfully, string message)
        {
            new PackageServices().AcknowledgeInboundPackage(packageId, processedSuccessfully ? PackageStatusType.Success : PackageStatusType.Failure, message);
            return true;
        }

        /// <summary>
        /// _mainApp is set only by the constructor, so a null main application makes this and the
        /// setter throw.
        /// </summary>
        public string GetCrossServiceApplicationContext(string serviceApplicationName, string key)
        {
            return _mainApp.ServiceAppSystemManager.GetContext(serviceApplicationName, key);
        }

        public void SetCrossServiceApplicationContext(string serviceApplicationName, string key, string value)
        {
            _mainApp.ServiceAppSystemManager.SetContext(serviceApplicationName, key, value);
        }

        #endregion

        /// <summary>
        /// The type is created only when the lookup returns null, and it carries just its name. An
        /// existing type is left as it is, so repeat calls add nothing.
        /// </summary>
        internal void VerifyPackageType(string packageTypeName)
        {
            var configSvc = new ConfigurationServices();
            var packageType = configSvc.GetPackageTypeByName(packageTypeName);
            if(packageType == null)
            {
                packageType = new PackageType() { Name = packageTypeName };
                configSvc.UpdatePackageType(packageType);
            }
        }

        /// <summary>
        /// A null lease keeps remoting from disconnecting the object, so proxies in other domains
        /// stay usable.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            // This allows this remotable to run forever
            return null;
        }

        /// <summary>
        /// The logger is created on first read and then shared by every instance through the static
        /// field.
        /// </summary>
        private static ILogger Log
        {
            get { return _logger ?? (_logger = LoggingFactory.GetLogger()); }
        }
    }
}
