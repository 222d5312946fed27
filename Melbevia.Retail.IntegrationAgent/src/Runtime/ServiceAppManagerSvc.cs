/*
 * Management service operations that forward to the ServiceAppSystemManager of the process-wide
 * AgentRuntimeApp singleton.
 */
using Melbevia.Retail.IntegrationAgent.Contracts;
using Melbevia.Retail.IntegrationAgent.Management;

namespace Melbevia.Retail.IntegrationAgent.Runtime
{
    public class ServiceAppManagerSvc : IServiceAppManager
    {
        /// <summary>
        /// Returns whatever array the system manager produces, unfiltered.
        /// </summary>
        public ServiceAppInfo[] GetServiceApplications()
        {
            ServiceAppInfo[] serviceApps = null;

            ServiceAppSystemManager manager = AgentRuntimeApp.AgentRuntimeAppSingleton.ServiceAppSystemManager;
            serviceApps = manager.GetServiceApps();

            return serviceApps;
        }

        public void UnloadServiceApplication(string serviceApplicationName)
        {
            ServiceAppSystemManager manager = AgentRuntimeApp.AgentRuntimeAppSingleton.ServiceAppSystemManager;
            manager.StopAndUnloadServiceApp(serviceApplicationName);
        }

        /// <summary>
        /// Initialization runs before start, so the application is loaded and configured before
        /// StartServiceApp is asked to run it.
        /// </summary>
        public void LoadAndStartServiceApplication(string serviceApplicationName)
        {
            ServiceAppSystemManager manager = AgentRuntimeApp.AgentRuntimeAppSingleton.ServiceAppSystemManager;
            manager.InitializeServiceApp(serviceApplicationName);
            manager.StartServiceApp(serviceApplicationName);
        }
    }
}
