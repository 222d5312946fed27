/*
 * Rebuilds UDP endpoints when WCF imports service metadata. Policy import turns the UDP transport
 * and Multicast assertions into a UdpTransportBindingElement on the binding. WSDL import then
 * reads the endpoint address from the WSDL port, but only for endpoints whose binding uses that
 * transport. The two WSDL hooks for documents and contracts do nothing.
 */
namespace Microsoft.ServiceModel.Samples
{
    using System;
    using System.ServiceModel.Description;
    using System.ServiceModel.Channels;
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.Schema;
    using System.Web.Services.Description;
    using System.ServiceModel;

    public class UdpBindingElementImporter : IPolicyImportExtension, IWsdlImportExtension
    {
        public UdpBindingElementImporter() { }

        void IPolicyImportExtension.ImportPolicy( MetadataImporter importer, PolicyConversionContext context )
        {
            if ( importer == null )
            {
                throw new ArgumentNullException( "importer" );
            }
            if ( context == null )
            {
                throw new ArgumentNullException( "context" );
            }
            UdpTransportBindingElement udpTransportBindingElement = null;
            bool multiCast = false;

            // Removing a matched assertion tells the importer it has been handled; Remove returns
            // null when the assertion is absent.
            PolicyAssertionCollection assertions = context.GetBindingAssertions();

            if ( assertions.Remove( "soap.udp", "http://sample.schemas.microsoft.com/policy/udp" ) != null )
            {
                udpTransportBindingElement = new UdpTransportBindingElement();
            }

            // The Multicast assertion is consumed even when no UDP transport assertion exists, but
            // it only takes effect on an element created above; Multicast alone adds nothing to
            // the binding.
            if ( assertions.Remove( "Multicast", "http://sample.schemas.microsoft.com/policy/udp" ) != null )
            {
                multiCast = true;
            }

            if ( udpTransportBindingElement != null )
            {
                udpTransportBindingElement.Multicast = multiCast;
                context.BindingElements.Add( udpTransportBindingElement );
            }
        }

        public void BeforeImport( ServiceDescriptionCollection wsdlDocuments, XmlSchemaSet xmlSchemas, ICollection<XmlElement> policy )
        {
        }

        public void ImportContract( WsdlImporter importer, WsdlContractConversionContext context )
        {
        }

        public void ImportEndpoint( WsdlImporter importer, WsdlEndpointConversionContext context )
        {
            if ( context == null )
            {
                throw new ArgumentNullException( "context" );
            }
            if ( context.Endpoint.Binding == null )
            {
                throw new ArgumentNullException( "context.Endpoint.Binding" );
            }

            // Set the address only if the transport is UDP
            BindingElementCollection bindingElements = context.Endpoint.Binding.CreateBindingElements();
            // Find returns null when the binding has no transport element, the type test then
            // fails, and such endpoints keep their address.
            TransportBindingElement transportBindingElement = bindingElements.Find<TransportBindingElement>();
            if ( transportBindingElement is UdpTransportBindingElement )
            {
                this.ImportAddress( context );
            }
        }

        private void ImportAddress( WsdlEndpointConversionContext context )
        {
            EndpointAddress address = null;

            // Without a WSDL port the endpoint address is left unchanged.
            if ( context.WsdlPort != null )
            {
                // Check to see if there is an EndpointReference Extension
                XmlElement member = context.WsdlPort.Extensions.Find( "EndpointReference", "http://www.w3.org/2005/08/addressing" );
                XmlElement element2 = context.WsdlPort.Extensions.Find( "EndpointReference", "http://schemas.xmlsoap.org/ws/2004/08/addressing" );
                SoapAddressBinding binding = (SoapAddressBinding)context.WsdlPort.Extensions.Find( typeof( SoapAddressBinding ) );
                // A WS-Addressing 1.0 reference is read first. An August 2004 reference, checked
                // next, replaces it when both exist. When there is no August 2004 reference, a
                // soap:address location is used if present.
                if ( member != null )
                {
                    address = EndpointAddress.ReadFrom( AddressingVersion.WSAddressing10, new XmlNodeReader( member ) );
                }
                if ( element2 != null )
                {
                    address = EndpointAddress.ReadFrom( AddressingVersion.WSAddressingAugust2004, new XmlNodeReader( element2 ) );
                }
                else if ( binding != null )
                {
                    address = new EndpointAddress( binding.Location );
                }
            }
            // An address is assigned only when one was found, so an existing endpoint address
            // survives a port that carries none.
            if ( address != null )
            {
                context.Endpoint.Address = address;
            }
        }
    }
}
