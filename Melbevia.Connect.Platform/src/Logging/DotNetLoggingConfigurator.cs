/*
 * Prepares and applies logging configuration from an XML element or string: for every File
 * parameter it creates the parent folder if missing, and only then hands the document root to
 * DotNetLoggingManager.
 */
using System;
using System.IO;
using System.Xml;

using Melbevia.Platform;
using Melbevia.Platform.Configuration;

namespace Melbevia.Platform.Logging
{
    public class DotNetLoggingConfigurator : XmlConfigurator
    {
        public DotNetLoggingConfigurator(XmlElement xml)
            : this(xml.OuterXml)
        {
        }

        public DotNetLoggingConfigurator(string xml)
            : base(xml)
        {
            try
            {
                foreach (XmlNode node in Xml.SelectNodes("//dotnetlogging/param[@name='File']"))
                {
                    FileInfo fileParamInfo = new FileInfo(node.Attributes["value"].Value);
                    if (!fileParamInfo.Directory.Exists)
                    {
                        fileParamInfo.Directory.Create();
                        // The folder is checked again after Create; if it is still missing, the
                        // constructor throws and logging is never configured.
                        if (!fileParamInfo.Directory.Exists)
                            throw new InvalidOperationException(string.Format("Failed to create directory '{0}'", fileParamInfo.DirectoryName));
                    }
                }

                DotNetLoggingManager.Configure(Xml.DocumentElement);
            }
            catch (XmlException ex)
            {
                // Only failures inside this try are wrapped; a parse error raised by the base
                // constructor happens earlier and reaches the caller as a plain XmlException.
                throw new InvalidOperationException("XmlException initializing logging in LoggingFactory", ex);
            }
        }
    }
}
