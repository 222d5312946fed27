/*
 * Routes the platform's logging calls to log4net loggers named after each module. Initialization
 * either reads the log4net section from the application configuration or takes a supplied
 * configurator, which configures this provider. Only after that do the message methods write
 * anything, and each one checks the logger's level before formatting the message. Shutdown shuts
 * log4net down for all loggers.
 */
using System.Xml;
using log4net;
using Melbevia.Platform.Configuration;

namespace Melbevia.Platform.Logging.Log4Net
{
    public class Log4NetLoggingProvider : Melbevia.Platform.Logging.ILoggingProvider, Configuration.IConfigurable
    {
        /// <summary>
        /// Stays false until a configurator has run, so messages sent before that are dropped
        /// silently.
        /// </summary>
        private bool m_LoggingEnabled = false;

        public bool InitializeLogging(Configuration.IConfigurator config)
        {
            // Initialize the logger
            config.Configure(this);

            // Set only after Configure returns, so if Configure throws, logging stays disabled.
            m_LoggingEnabled = true;

            return m_LoggingEnabled;
        }
        public void WarningMessage(string moduleName, LoggingLevel detailLevel, int messageId, string messageText, params object[] args)
        {
            if (m_LoggingEnabled)
            {
                log4net.ILog logger = log4net.LogManager.GetLogger(moduleName);
                // The level check comes first, so the message is formatted only when it will be
                // written; detailLevel is never consulted.
                if (logger != null && logger.IsWarnEnabled)
                    logger.Warn(LoggingFactory.FormatLoggingMessage(messageId, messageText, args));
            }
        }

        public void InfoMessage(string moduleName, LoggingLevel detailLevel, int messageId, string messageText, params object[] args)
        {
            if (m_LoggingEnabled)
            {
                log4net.ILog logger = log4net.LogManager.GetLogger(moduleName);
                if (logger != null && logger.IsInfoEnabled)
                    logger.Info(LoggingFactory.FormatLoggingMessage(messageId, messageText, args));
            }
        }


        public void Shutdown()
        {
            // Does not reset m_LoggingEnabled, so the message methods keep calling log4net
            // afterwards.
            log4net.LogManager.Shutdown();
        }

        public bool InitializeLogging()
        {
            // Returns false without touching m_LoggingEnabled when the application configuration
            // has no log4net section.
            XmlElement log4NetSectionData = System.Configuration.ConfigurationSettings.GetConfig("log4net") as XmlElement;
            if (log4NetSectionData != null)
            {
                Log4NetLoggingConfigurator logConfig = new Log4NetLoggingConfigurator(log4NetSectionData);
                return this.InitializeLogging(logConfig);
            }

            return false;
        }

        public void ErrorMessage(string moduleName, LoggingLevel detailLevel, int messageId, string messageText, params object[] args)
        {
            if (m_LoggingEnabled)
            {
                log4net.ILog logger = log4net.LogManager.GetLogger(moduleName);
                if (logger != null && logger.IsErrorEnabled)
                    logger.Error(LoggingFactory.FormatLoggingMessage(messageId, messageText, args));
            }
        }

        public void DebugMessage(string moduleName, LoggingLevel detailLevel, int messageId, string messageText, params object[] args)
        {
            if (m_LoggingEnabled)
            {
                log4net.ILog logger = log4net.LogManager.GetLogger(moduleName);
                if (logger != null && logger.IsDebugEnabled)
                    logger.Debug(LoggingFactory.FormatLoggingMessage(messageId, messageText, args));
            }
        }

        public ILogger GetLogger(string moduleName)
        {
            // Before initialization, the wrapper is given a null log4net logger.
            log4net.ILog logger = (m_LoggingEnabled ? log4net.LogManager.GetLogger(moduleName) : null);
            return new Log4NetLogger(logger);
        }
    }
}
