using System.Xml;

namespace Melbevia.Platform.Configuration 
{
    /// <summary>
    /// Expects Xml to be delivered as a string (as it will be deserialized into a xml document in the constructor)
    /// </summary>
	public abstract class XmlConfigurator : Configurator
	{
		protected XmlDocument Xml;

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlConfigurator"/> class.
        /// </summary>
        /// <param name="xml">The XML.</param>
        public XmlConfigurator(string xml)
		{
            this.Xml = new XmlDocument();
            this.Xml.XmlResolver = null;
            this.Xml.LoadXml(xml);
		}
	}
}
