/*
 * Sets up log4net from XML by first creating any missing directory named in an appender's File
 * param, then configuring log4net with the document element; the XmlElement constructor hands its
 * OuterXml to the string one.
 */
using System;
using System.IO;
using System.Xml;

using log4net.Config;

using Melbevia.Platform;
using Melbevia.Platform.Configuration;

namespace Melbevia.Platform.Logging.Log4Net
{
    public class Log4NetLoggingConfigurator : XmlConfigurator
    {
        public Log4NetLoggingConfigurator(XmlElement xml)
            : this(xml.OuterXml)
        {
        }

        public Log4NetLoggingConfigurator(string xml)
            : base(xml)
        {
            try
            {
                // The XPath matches only param children of appender elements directly under the
                // root element.
                foreach (XmlNode node in Xml.DocumentElement.SelectNodes("appender/param[@name='File']"))
                {
                    FileInfo fileParamInfo = new FileInfo(node.Attributes["value"].Value);
                    if (!fileParamInfo.Directory.Exists)
                    {
                        fileParamInfo.Directory.Create();
                        if (!fileParamInfo.Directory.Exists)
                            throw new InvalidOperationException(string.Format("Failed to create directory '{0}'", fileParamInfo.DirectoryName));
                    }
                }

                DOMConfigurator.Configure(Xml.DocumentElement);
            }
            catch (XmlException ex)
            {
                // Only an XmlException is wrapped; a directory that cannot be created surfaces as
                // the InvalidOperationException thrown above.
                throw new InvalidOperationException("XmlException initializing logging in LoggingFactory", ex);
            }
        }
    }
}
