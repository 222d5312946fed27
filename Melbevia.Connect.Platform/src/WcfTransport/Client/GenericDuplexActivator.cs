using System;
using System.ServiceModel;

namespace Melbevia.Platform.WcfTransport.Client
{
    /// <summary>
    /// Activator for a duplex contract. The channel factory already routes the server's callbacks
    /// to the callback object of the instance context; a callback session that ends or faults
    /// marks the server in doubt.
    /// </summary>
    public class GenericDuplexActivator<TProxyInterface, TCallback> : GenericActivator<TProxyInterface>, IActivator
    {
        public GenericDuplexActivator(DuplexChannelFactory<TProxyInterface> cf, TCallback callback, InstanceContext instanceContext)
            : base(cf)
        {
            cf.Endpoint.Behaviors.Add(new ClientDuplexSessionBehavior(this));
        }
    }
}
