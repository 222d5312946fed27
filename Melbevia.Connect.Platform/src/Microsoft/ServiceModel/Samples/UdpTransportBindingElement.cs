/*
 * The transport element of the soap.udp bindings: each message is one UDP datagram sent to the host
 * and port of the address (to a multicast group when Multicast is set). It builds the channel
 * factory (IOutputChannel) for clients and the channel listener (IInputChannel) for services, so
 * only one-way contracts can use it.
 */
using System;
using System.ServiceModel.Channels;

namespace Microsoft.ServiceModel.Samples
{
    public class UdpTransportBindingElement : TransportBindingElement
    {
        bool multicast;

        public UdpTransportBindingElement()
        {
        }

        protected UdpTransportBindingElement(UdpTransportBindingElement other)
            : base(other)
        {
            this.multicast = other.multicast;
        }

        public bool Multicast
        {
            get { return this.multicast; }
            set { this.multicast = value; }
        }

        public override string Scheme
        {
            get { return "soap.udp"; }
        }

        public override BindingElement Clone()
        {
            return new UdpTransportBindingElement(this);
        }

        public override bool CanBuildChannelFactory<TChannel>(BindingContext context)
        {
            return typeof(TChannel) == typeof(IOutputChannel);
        }

        public override bool CanBuildChannelListener<TChannel>(BindingContext context)
        {
            return typeof(TChannel) == typeof(IInputChannel);
        }

        public override IChannelFactory<TChannel> BuildChannelFactory<TChannel>(BindingContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            if (!CanBuildChannelFactory<TChannel>(context))
            {
                throw new ArgumentException(string.Format("Unsupported channel type: {0}.", typeof(TChannel).Name));
            }
            return (IChannelFactory<TChannel>)(object)new UdpChannelFactory(this, context);
        }

        public override IChannelListener<TChannel> BuildChannelListener<TChannel>(BindingContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            if (!CanBuildChannelListener<TChannel>(context))
            {
                throw new ArgumentException(string.Format("Unsupported channel type: {0}.", typeof(TChannel).Name));
            }
            return (IChannelListener<TChannel>)(object)new UdpChannelListener(this, context);
        }
    }
}
