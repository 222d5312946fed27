using System.Xml;

using Melbevia.Platform.Localization;
using Melbevia.Platform.Logging;
using Melbevia.Platform.Runtime;

namespace Melbevia.Platform.Configuration
{
    /// <summary>
    /// Contains the base that all configurators derive from.
    /// </summary>
    public abstract class Configurator : IConfigurator
    {
        /// <summary>
        /// Checks that the given IConfigurable is not null.
        /// </summary>
        public virtual void Configure(IConfigurable configurable)
        {
            if (configurable == null)
                throw new ConfigurationException("IConfigurable is null.");
        }
    }

    /// <summary>
    /// Configuration class for configuring from XML.
    /// </summary>
    public abstract class XmlConfigurator : Configurator
    {
        protected XmlDocument Xml;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the XmlConfigurator class from XML.
        /// </summary>
        /// <param name="xml">The XML to load this configurator with.</param>
        public XmlConfigurator(string xml)
            : base()
        {
            Xml = new XmlDocument();
            Xml.XmlResolver = null;
            Xml.LoadXml(xml);
        }

        #endregion
    }

}
