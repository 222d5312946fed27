/*
 * Applies a log4net setup from XML parsed by the base configurator. Folders named by file appender
 * params are created first, so appenders can open their files when DOMConfigurator then configures
 * the new repository.
 */
using System;
using System.IO;
using System.Xml;
using log4net;
using log4net.Repository;
using log4net.Config;

namespace Melbevia.Connect.Logging
{
    public class IxsaVanLoggingConfigurator : Melbevia.Platform.Configuration.XmlConfigurator
    {
        public const string DefaultRepositoryName = "IxsaVan";

        public IxsaVanLoggingConfigurator(XmlElement xml)
            : this(xml.OuterXml)
        {
        }

        public IxsaVanLoggingConfigurator(string xml)
            : base(xml)
        {
            try
            {
                //Make sure all directories exist for file appenders.
                FileInfo fi;
                // Matches only param elements directly under appender children of the root
                // element.
                XmlNodeList nl = Xml.DocumentElement.SelectNodes("appender/param[@name='File']");
                foreach (XmlNode node in nl)
                {
                    fi = new FileInfo(node.Attributes["value"].Value);
                    if (!fi.Directory.Exists)
                    {
                        // fi.Directory builds a fresh DirectoryInfo on each access, so the check
                        // below sees the state after Create.
                        fi.Directory.Create();
                        //refresh info
                        if (!fi.Directory.Exists)
                        {
                            throw new InvalidOperationException(string.Format("Failed to create directory '{0}'", fi.DirectoryName));
                        }
                    }
                }

                // log4net throws when a repository name is already in use, so this runs once per
                // process.
                ILoggerRepository repository = LogManager.CreateRepository(DefaultRepositoryName);
                DOMConfigurator.Configure(repository, this.Xml.DocumentElement);
            }
            catch (XmlException xex)
            {
                // Only XML errors are wrapped here; IO errors from directory creation pass through
                // unchanged.
                throw new InvalidOperationException("XmlException initializing logging in LoggingFactory", xex);
            }

        }
    }
}
