/*
 * Two WCF endpoint behaviors that act only on the client runtime: one adds a
 * ClientSessionMessageInspector to its message inspectors, the other hooks a
 * CallbackShutdownHandler, built from the given activator, into the runtime that dispatches calls
 * coming back from the service.
 */
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Melbevia.Platform.WcfTransport.Client
{
    /// <summary>
    /// This endpoint behavior configures a client endpoint to add the ClientSessionMessageInspector
    /// to the ClientRuntime.
    /// </summary>
    public class ClientSessionBehavior : IEndpointBehavior
    {
        #region IEndpointBehavior Members

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            clientRuntime.MessageInspectors.Add(new ClientSessionMessageInspector());
        }

        /// <summary>
        /// The binding, dispatch and validation hooks are left empty, so attaching this behavior
        /// changes nothing outside the client runtime.
        /// </summary>
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) { }
        public void Validate(ServiceEndpoint endpoint)
        {
        }

        #endregion
    }

    internal class ClientDuplexSessionBehavior : IEndpointBehavior
    {
        /// <summary>
        /// Passed to the CallbackShutdownHandler created in each ApplyClientBehavior call.
        /// </summary>
        private IActivator _activator;
        
        /// <summary>
        /// Creates an instance of ClientDuplexSessionBehavior.
        /// </summary>
        public ClientDuplexSessionBehavior(IActivator activator)
        {
            _activator = activator;
        }

        #region IEndpointBehavior Members

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            clientRuntime.CallbackDispatchRuntime.InputSessionShutdownHandlers.Add(new CallbackShutdownHandler(_activator));
            // Lets WCF close the callback input session on its own once the service has stopped
            // sending on it, rather than leaving that to the handler added above.
            clientRuntime.CallbackDispatchRuntime.AutomaticInputSessionShutdown = true;
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }

        #endregion
    }
}
