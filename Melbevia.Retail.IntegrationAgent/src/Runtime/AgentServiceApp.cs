/*
 * Service application the agent hosts for its own updates. Initialize stores the context and
 * registers an UpdatePackageHandler for the UpdatePackage package type. Start and Stop only log
 * and report success.
 */
using Melbevia.Retail.IntegrationAgent.Updater;
using System;

namespace Melbevia.Retail.IntegrationAgent.Runtime
{	
    [ServiceApplication(IntegrationAgentAppName)]
    class AgentServiceApp : IServiceApplication
    {
        public const string IntegrationAgentAppName = "MelbeviaIntegrationAgent";

        private IServiceApplicationContext _serviceAppContext;

        private UpdatePackageHandler _updatePackageHandler;

        bool IServiceApplication.Initialize(IServiceApplicationContext serviceAppContext)
        {
            _serviceAppContext = serviceAppContext;
            
            Log.Info("=====> {0} service application [{1}] - INITIALIZING at [{2}] <=====", _serviceAppContext.AppName, _serviceAppContext.Version, DateTime.Now.ToString());
                        
            _updatePackageHandler = new UpdatePackageHandler(_serviceAppContext.GlobalContext);

            // Registering through the context routes UpdatePackage packages addressed to this
            // application to the handler created just above.
            _serviceAppContext.RegisterPackageHandler("UpdatePackage", _updatePackageHandler);

            return true;
        }

        bool IServiceApplication.Start()
        {
            Log.Info("=====> {0} service application [{1}] - STARTING at [{2}] <=====", _serviceAppContext.AppName, _serviceAppContext.Version, DateTime.Now.ToString());            

            return true;
        }

        bool IServiceApplication.Stop()
        {
            Log.Info("=====> {0} service application [{1}] - STOPPING at [{2}] <=====", _serviceAppContext.AppName, _serviceAppContext.Version, DateTime.Now.ToString());            

            return true;
        }

        /// <summary>
        /// Reads the log from the stored context, so it works only after Initialize has set
        /// _serviceAppContext.
        /// </summary>
        private IRetailLogger Log
        {
            get
            {
                return _serviceAppContext.Log;
            }
        }
    }
}
