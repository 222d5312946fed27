namespace Microsoft.ServiceModel.Samples
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.Serialization;
    using System.ServiceModel.Description;
    using System.ServiceModel.Channels;

    // This class represents a converter to process the binding element assertions in an imported policy and generate the appropriate
    // binding element to be used when building a ChannelFactory.
    public class UdpBindingElementConverter : IPolicyImportExtension
    {
        #region IPolicyImportExtension Members

        // This method is called when a binding is created from metadata to process a policy assertion, generate the appropriate binding element and
        // add it to the BindingElementCollection.
        void IPolicyImportExtension.ImportPolicy(MetadataImporter importer, PolicyConversionContext context)
        {
            if (importer == null)
            {
                throw new ArgumentNullException("importer");
            }

            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            
            // Get the collection of policy statements. 
            ICollection<XmlElement> assertions = context.GetBindingAssertions();

            List<XmlElement> removeAssertions = new List<XmlElement>();

            UdpTransportBindingElement bindingElement = null;

            bool multicast = false;

            // Look at each assertion and find ones that we recognize.
            foreach (XmlElement assertion in assertions)
            {
                if (assertion.NamespaceURI != "http://sample.schemas.microsoft.com/policy/udp")
                    continue;
                
                switch (assertion.LocalName)
                {
                    case "soap.udp":
                        bindingElement = new UdpTransportBindingElement();
                        removeAssertions.Add(assertion);
                        break;
                    case "Multicast":
                        multicast = true;
                        removeAssertions.Add(assertion);
                        break;
                }
            }

            if (bindingElement != null)
            {
                bindingElement.Multicast = multicast;
                context.BindingElements.Add(bindingElement);
            }

            // Remove all the assertions for which there is a binding element.
            // This indicates that we have used these assertions.
            for (int i = 0; i < removeAssertions.Count; i++)
            {
                assertions.Remove(removeAssertions[i]);
            }
        }

        #endregion
    }
}
