/*
 * Holds the two lookups the UDP channels share: choosing the message encoder from the binding, and
 * resolving a soap.udp address to an end point.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel.Channels;

namespace Microsoft.ServiceModel.Samples
{
    static class UdpChannelHelpers
    {
        // The encoder of the binding, or a text encoder when the binding names none.
        public static MessageEncoderFactory GetEncoderFactory(BindingContext context)
        {
            // Remove takes the encoding element out of the binding parameters instead of leaving
            // it there.
            MessageEncodingBindingElement encodingElement = context.BindingParameters.Remove<MessageEncodingBindingElement>();
            if (encodingElement == null)
            {
                encodingElement = new TextMessageEncodingBindingElement();
            }
            return encodingElement.CreateMessageEncoderFactory();
        }

        // The IPv4 end point of the host and port of a soap.udp address.
        public static IPEndPoint GetEndPoint(Uri uri)
        {
            IPAddress address;
            if (!IPAddress.TryParse(uri.Host, out address))
            {
                foreach (IPAddress hostAddress in Dns.GetHostAddresses(uri.Host))
                {
                    if (hostAddress.AddressFamily == AddressFamily.InterNetwork)
                    {
                        address = hostAddress;
                        break;
                    }
                }
                if (address == null)
                {
                    throw new ArgumentException(string.Format("No IPv4 address for host {0}.", uri.Host), "uri");
                }
            }
            return new IPEndPoint(address, uri.Port);
        }
    }
}
