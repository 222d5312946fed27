/*
 * Builds a custom WCF binding whose stack is a message encoder followed by a unicast UDP transport
 * element.
 */
namespace Melbevia.Platform.WcfTransport.Channels
{
    using System.ServiceModel.Channels;

    // This exports the binding for UDP using WS-MetadataExchange.
    public class UdpBinding : CustomBinding
    {
        // This support exables configuration-based creating of the binding element.
        public UdpBinding()
        {
        }

        /// <summary>
        /// Static, so the choice is shared by every UdpBinding and only affects stacks built after
        /// it changes.
        /// </summary>
        static bool _isBinaryEncoding = true;
        public static bool IsBinaryEncoding
        {
            get { return UdpBinding._isBinaryEncoding; }
            set { UdpBinding._isBinaryEncoding = value; }
        }

        public override BindingElementCollection CreateBindingElements()
        {
            BindingElementCollection bindingElementCollection = base.CreateBindingElements();

            if ( IsBinaryEncoding )
            {
                bindingElementCollection.Add( new BinaryMessageEncodingBindingElement() );
            }
            else
            {
                bindingElementCollection.Add( new TextMessageEncodingBindingElement() );
            }

            // The transport element goes in after the encoder because WCF expects the transport to
            // be the last element in the stack.
            Microsoft.ServiceModel.Samples.UdpTransportBindingElement udpTransportBindingElement = new Microsoft.ServiceModel.Samples.UdpTransportBindingElement();
            udpTransportBindingElement.Multicast = false;
            bindingElementCollection.Add( udpTransportBindingElement );

            return bindingElementCollection;
        }

        public override string Scheme
        {
            // Matches the policy assertion name that UdpBindingElementImporter looks for.
            get { return "soap.udp"; }
        }
    }
}
