/*
 * Defines a WCF binding whose channel stack is a text message encoder over a unicast UDP
 * transport, with both elements created anew on every call to CreateBindingElements.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;

namespace Melbevia.Connect.Wcf.Bindings
{
    /// <summary>
    /// This class is used as the "binding" that 
    /// users will select to make use of the channels.
    /// 
    /// A binding is basically just a declarative recipe that describes
    /// a type of communications pattern (e.g. TCP, custom UDP etc).
    /// Channel factories and channel listeners are the entities that
    /// actually implement and create those patterns.
    /// </summary>
    public class NotificationUdpBinding : CustomBinding
    {
        /// <summary>
        /// Starts from the elements the CustomBinding base already holds and appends the encoder
        /// and then the transport, so any element already in the base collection ends up above them
        /// and the transport stays last, as WCF requires.
        /// </summary>
        public override BindingElementCollection CreateBindingElements()
        {
            //we'll need to return in order from top to bottom: message encoder then transport element
            BindingElementCollection elements = base.CreateBindingElements();

            elements.Add(new TextMessageEncodingBindingElement());

            //use the custom "UdpTransportBindingElement"
            Microsoft.ServiceModel.Samples.UdpTransportBindingElement udpTransportBindingElement = new Microsoft.ServiceModel.Samples.UdpTransportBindingElement();

            //the Multicast property must be false in
            //order to see all events on the same channel.
            udpTransportBindingElement.Multicast = false;
            elements.Add(udpTransportBindingElement);

            return elements;
        }

        /// <summary>
        /// Override the "Scheme" property since a default one
        /// is not know to the system for a custom channel.
        /// </summary>
        public override string Scheme
        {
            // WCF matches this scheme against endpoint and base addresses, so addresses for this
            // binding must use soap.udp.
            get { return "soap.udp"; }
        }
    }
}
