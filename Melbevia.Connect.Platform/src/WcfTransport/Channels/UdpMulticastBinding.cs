/*
 * A custom WCF binding that adds binary message encoding and then a multicast UDP transport to the
 * base elements. The transport is added last, after the encoder. Its "soap.udp" scheme is one of
 * the schemes UriResolver leaves on the base port.
 */
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;

namespace Melbevia.Platform.WcfTransport.Channels
{
	public class UdpMulticastBinding : CustomBinding
	{
		public override BindingElementCollection CreateBindingElements()
		{
			BindingElementCollection elements = base.CreateBindingElements();
			elements.Add(new BinaryMessageEncodingBindingElement());
			Microsoft.ServiceModel.Samples.UdpTransportBindingElement udpBindingElement = new Microsoft.ServiceModel.Samples.UdpTransportBindingElement();
			udpBindingElement.Multicast = true;
			elements.Add(udpBindingElement);
			return elements;
		}

		public override string Scheme
		{
			get { return "soap.udp"; }
		}
	}
}
