using System;
using Melbevia.Retail.IntegrationAgent.Platform.Configuration;
using log4net;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Xml;
using log4net.Repository.Hierarchy;
using log4net.Config;
using log4net.Util;
using System.Security;
using System.Configuration;
using log4net.Core;

namespace Melbevia.Retail.IntegrationAgent.Platform.Logging.Log4Net
{
    /// <summary>
    /// Passes configuration information back to the factory to create a new Log4NetLogger
    /// </summary>
    public class Log4NetLoggingProvider : ILoggingProvider
    {
        /// <summary>
        /// Flag indicating if logging has been configured by this provider.
        /// </summary>
        private bool m_LoggingEnabled;

        #region ILoggingProvider Members

        /// <summary>
        /// Creates a new <see cref="Log4NetLogger"/> object.
        /// </summary>
        /// <param name="moduleName">Name of the module.</param>
        /// <returns></returns>
        public ILogger GetLogger(string moduleName)
        {
            // Skip looking for _library_ specific configurations if logging has possibly been
            // configured through some other application.
            ILog _log =
                (m_LoggingEnabled == false ?
                    LogManager.GetLogger(Assembly.GetExecutingAssembly(), moduleName) :
                    LogManager.GetLogger(moduleName));

            return new Log4NetLogger(_log);
        }

        /// <summary>
        /// If logging has already been initialized and enabled the log will only be reconfigured.
        /// </summary>
        /// <param name="configFileName">Name of the config file.</param>
        /// <returns></returns>
        public bool InitializeLogging(string configFileName)
        {
            XmlDocument document = new XmlDocument();
            document.Load(configFileName);

            XmlElement xml = (XmlElement)document.SelectNodes("//log4net")[0];
            if (xml != null)
            {
                Log4NetLoggingConfigurator log4netConfig = new Log4NetLoggingConfigurator(xml);
                return InitializeLogging(log4netConfig);
            }
            return false;
        }

        /// <summary>
        /// Initializes logging using the config XML stream
        /// </summary>
        /// <param name="configStream">Config XML Stream</param>
        /// <returns></returns>
        public bool InitializeLogging(Stream configStream)
        {
            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.ValidationType = ValidationType.None;

                XmlTextReader textReader = new XmlTextReader(configStream);
                textReader.EntityHandling = EntityHandling.ExpandEntities;
                textReader.XmlResolver = null;

                using (XmlReader reader = XmlReader.Create(textReader, settings))
                {
                    XmlDocument document = new XmlDocument();
                    document.Load(reader);

                    XmlElement xmlNav = (XmlElement)document.SelectNodes("//log4net")[0];

                    if (xmlNav != null)
                    {
                        Log4NetLoggingConfigurator log4netConfig = new Log4NetLoggingConfigurator(xmlNav);
                        return InitializeLogging(log4netConfig);
                    }
                }
            }
            catch(Exception)
            {
                // This WILL be raised if a signed assembly tries to load the configuration outside of the UI layer
            }
            return false;
        }


        /// <summary>
        /// Initializes the logging.
        /// </summary>
        /// <returns></returns>
        public bool InitializeLogging()
        {
            XmlElement element = ConfigurationManager.GetSection("log4net") as XmlElement;

            if (element != null)
            {
                Log4NetLoggingConfigurator log4netConfig = new Log4NetLoggingConfigurator(element);
                return InitializeLogging(log4netConfig);
            }
            return false;

        }

        /// <summary>
        /// Initializes the logging.
        /// </summary>
        /// <param name="config">The config.</param>
        /// <returns></returns>
        public bool InitializeLogging(IConfigurator config)
        {
            config.Configure(this);
            m_LoggingEnabled = true;
            return m_LoggingEnabled;
        }

        /// <summary>
        /// Shutdown the logging component.
        /// </summary>
        public void Shutdown()
        {
            log4net.LogManager.Shutdown();
        }

        /// <summary>
        /// Logs the info message.
        /// </summary>
        /// <param name="moduleName">Name of the module.</param>
        /// <param name="detailLevel">The detail level.</param>
        /// <param name="messageId">The message id.</param>
        /// <param name="messageText">The message text.</param>
        /// <param name="args">The args.</param>
        public void InfoMessage(string moduleName, LoggingLevel detailLevel, int messageId, string messageText, params Object[] args)
        {
            if (m_LoggingEnabled)
            {
                ILog logger = LogManager.GetLogger(moduleName);

                if (logger != null && logger.IsInfoEnabled)
                {
                    logger.Info(LoggingFactory.FormatLoggingMessage(messageId, messageText, args));
                }
            }
        }

        /// <summary>
        /// Logs the warning message.
        /// </summary>
        /// <param name="moduleName">Name of the module.</param>
        /// <param name="detailLevel">The detail level.</param>
        /// <param name="messageId">The message id.</param>
        /// <param name="messageText">The message text.</param>
        /// <param name="args">The args.</param>
        public void WarningMessage(string moduleName, LoggingLevel detailLevel, int messageId, string messageText, params Object[] args)
        {
            if (m_LoggingEnabled)
            {
                ILog logger = LogManager.GetLogger(moduleName);

                if (logger != null && logger.IsWarnEnabled)
                {
                    logger.Warn(LoggingFactory.FormatLoggingMessage(messageId, messageText, args));
                }
            }
        }

        /// <summary>
        /// Logs the error message.
        /// </summary>
        /// <param name="moduleName">Name of the module.</param>
        /// <param name="detailLevel">The detail level.</param>
        /// <param name="messageId">The message id.</param>
        /// <param name="messageText">The message text.</param>
        /// <param name="args">The args.</param>
        public void ErrorMessage(string moduleName, LoggingLevel detailLevel, int messageId, string messageText, params Object[] args)
        {
            if (m_LoggingEnabled)
            {
                ILog logger = LogManager.GetLogger(moduleName);

                if (logger != null && logger.IsErrorEnabled)
                {
                    logger.Error(LoggingFactory.FormatLoggingMessage(messageId, messageText, args));
                }
            }
        }

        /// <summary>
        /// Logs the debug message.
        /// </summary>
        /// <param name="moduleName">Name of the module.</param>
        /// <param name="detailLevel">The detail level.</param>
        /// <param name="messageId">The message id.</param>
        /// <param name="messageText">The message text.</param>
        /// <param name="args">The args.</param>
        public void DebugMessage(string moduleName, LoggingLevel detailLevel, int messageId, string messageText, params Object[] args)
        {
            if (m_LoggingEnabled)
            {
                ILog logger = LogManager.GetLogger(moduleName);

                if (logger != null && logger.IsDebugEnabled)
                {
                    logger.Debug(LoggingFactory.FormatLoggingMessage(messageId, messageText, args));
                }
            }
        }

        #endregion
    }
}
