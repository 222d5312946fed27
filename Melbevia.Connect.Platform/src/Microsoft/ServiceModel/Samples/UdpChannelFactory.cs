/*
 * Creates the send-side UDP channels. The constructor copies Multicast and ManualAddressing from
 * the binding element and takes the message encoder out of the binding parameters. Each channel
 * created for a soap.udp via address receives the factory itself along with the addresses. Opening
 * has nothing to do, so the synchronous open is empty and the asynchronous one completes at once.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Microsoft.ServiceModel.Samples
{
    class UdpChannelFactory : ChannelFactoryBase<IOutputChannel>
    {
        MessageEncoderFactory messageEncoderFactory;
        bool multicast;
        bool manualAddressing;

        internal UdpChannelFactory(UdpTransportBindingElement bindingElement, BindingContext context)
            : base(context.Binding)
        {
            this.multicast = bindingElement.Multicast;
            this.manualAddressing = bindingElement.ManualAddressing;
            this.messageEncoderFactory = UdpChannelHelpers.GetEncoderFactory(context);
        }

        public MessageEncoderFactory MessageEncoderFactory { get { return this.messageEncoderFactory; } }
        public bool Multicast { get { return this.multicast; } }
        public bool ManualAddressing { get { return this.manualAddressing; } }

        public override T GetProperty<T>()
        {
            if (typeof(T) == typeof(MessageVersion))
            {
                // MessageVersion is answered from the encoder, so WCF sees the version the encoder
                // writes; all other queries go to the base class.
                return (T)(object)this.messageEncoderFactory.Encoder.MessageVersion;
            }
            return base.GetProperty<T>();
        }

        protected override IOutputChannel OnCreateChannel(EndpointAddress remoteAddress, Uri via)
        {
            // Any other scheme throws ArgumentException before a channel is created.
            if (via.Scheme != "soap.udp")
            {
                throw new ArgumentException(string.Format("The scheme {0} is not supported; use soap.udp.", via.Scheme), "via");
            }
            return new UdpOutputChannel(this, remoteAddress, via);
        }

        protected override void OnOpen(TimeSpan timeout)
        {
        }

        protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state)
        {
            // The open is already complete, and OnEndOpen only collects the result.
            return new CompletedAsyncResult(callback, state);
        }

        protected override void OnEndOpen(IAsyncResult result)
        {
            CompletedAsyncResult.End(result);
        }
    }
}
