using System;
using Melbevia.Retail.IntegrationAgent.Platform.Configuration;
using System.Xml;
using System.IO;
using System.Reflection;
using log4net.Repository;
using log4net.Core;
using log4net;

namespace Melbevia.Retail.IntegrationAgent.Platform.Logging.Log4Net
{
    /// <summary>
    /// Configurator that takes log4net XML config and will configure any appenders that have a file name reference that the local path has been created; to created the log4net appenders, etc.
    /// </summary>
    public class Log4NetLoggingConfigurator : XmlConfigurator
    {
        /// <summary>
        /// For storing the log4net node used during configuration
        /// </summary>
        private XmlNode _log4netNode;

        /// <summary>
        /// Initializes a new instance of the <see cref="Log4NetLoggingConfigurator"/> class.
        /// </summary>
        /// <param name="xml">The XML.</param>
        public Log4NetLoggingConfigurator(XmlElement xml) : this(xml.OuterXml) { }


        /// <summary>
        /// Initializes a new instance of the <see cref="Log4NetLoggingConfigurator"/> class.
        /// </summary>
        /// <param name="xml">The XML.</param>
        public Log4NetLoggingConfigurator(string xml) : base(xml)
        {
            // Loop over any "//appender/param[@name='file']" nodes that are present in the log4net config and ensure all directories
            // that may be needed to store logs are created. This fixes any problem where missing directories may cause possible exceptions in log4net.
            try
            {
                // Create directories required for log file(s)
                foreach (XmlNode node in Xml.SelectNodes(".//appender/param[@name='File']"))
                {
                    FileInfo fi = new FileInfo(node.Attributes["value"].Value);
                    if (!fi.Directory.Exists)
                    {
                        fi.Directory.Create();
                        if (!fi.Directory.Exists)
                        {
                            throw new InvalidOperationException(String.Format("Failed to create directory '{0}'", fi.DirectoryName));
                        }
                    }
                }
                _log4netNode = Xml.DocumentElement;
            }
            catch (XmlException xe)
            {
                throw new InvalidOperationException("XmlException initializing logging in LoggingFactory", xe);
            }
        }

        #region IConfigurator Members

        /// <summary>
        /// Configures the specified configurable.
        /// </summary>
        /// <param name="configurable">The configurable.</param>
        public override void Configure(IConfigurable configurable)
        {
            base.Configure(configurable);
            if (_log4netNode != null)
            {
                log4net.Config.XmlConfigurator.Configure(LogManager.GetRepository(Assembly.GetCallingAssembly()),
                    _log4netNode as XmlElement);
            }
        }

        #endregion

    }
}
