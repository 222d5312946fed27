/*
 * WCF client for the agent's service-management contract; each method forwards its call unchanged
 * through the channel that ClientBase opens to the given address.
 */
namespace Melbevia.Retail.IntegrationAgent.Proxy.LocalAgentSvc {
    using Melbevia.Retail.IntegrationAgent.Contracts;
    
    /// <summary>
    /// Client of the agent's service-management service (IServiceAppManager, hosted on the agent's base address).
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class ServiceAppManagerClient : System.ServiceModel.ClientBase<IServiceAppManager>, IServiceAppManager {
        
        /// <summary>
        /// The caller supplies binding and address; the agent hosts this contract with a
        /// BasicHttpBinding at its host base address and an empty relative address, so both must
        /// match that.
        /// </summary>
        public ServiceAppManagerClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public ServiceAppInfo[] GetServiceApplications() {
            return base.Channel.GetServiceApplications();
        }
        
        public void UnloadServiceApplication(string serviceApplicationName) {
            base.Channel.UnloadServiceApplication(serviceApplicationName);
        }
        
        public void LoadAndStartServiceApplication(string serviceApplicationName) {
            base.Channel.LoadAndStartServiceApplication(serviceApplicationName);
        }
    }
}
