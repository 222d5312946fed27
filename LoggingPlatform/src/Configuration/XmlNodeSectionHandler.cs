using System.Configuration;
using System.Xml;

namespace Melbevia.Platform.Configuration
{
    /// <summary>
    /// Implementation of IConfigurationSectionHandler interface that simply passes back the .config XmlNode section object without any modification
    /// </summary>
    public class XmlNodeSectionHandler : IConfigurationSectionHandler
	{
        /// <summary>
        /// Creates the specified parent.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="configContext">The config context.</param>
        /// <param name="section">The section.</param>
        /// <returns></returns>
        public object Create(object parent, object configContext, XmlNode section)
		{
			return section;
		}

    }
}
