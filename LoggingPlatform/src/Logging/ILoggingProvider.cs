using System;
using System.IO;
using Melbevia.Platform.Configuration;

namespace Melbevia.Platform.Logging
{
    /// <summary>
    /// Description of Logging Perceived Severity.
    /// </summary>
	public enum LoggingLevel : int
	{
        /// <summary>
        /// Important logging level.
        /// </summary>
        IMPORTANT = 1,
        /// <summary>
        /// Standard logging level.
        /// </summary>
        STD = 64,
        /// <summary>
        /// Trace logging level.
        /// </summary>
        TRACE = 127
	}

    /// <summary>
    /// Implements required methods for creating a logging component.
    /// </summary>
	public interface ILoggingProvider : IConfigurable
	{
        /// <summary>
        /// Initializes the logging component.  May be called multiple times to reload config file.
        /// </summary>
        /// <returns>Indicates if call complete without issue.</returns>
        bool InitializeLogging() ;

        /// <summary>
        /// Initializes the logging component.  May be called multiple times to reload config file.
        /// </summary>
        /// <param name="configFileName">Name of the config file.</param>
        /// <returns>Indicates if call complete without issue.</returns>
        bool InitializeLogging(string configFileName);

        /// <summary>
        /// Initializes the logging using the config XML passed in as a stream.
        /// </summary>
        /// <param name="configStream">The config XML stream.</param>
        /// <returns></returns>
        bool InitializeLogging(Stream configStream);

        /// <summary>
        /// Initializes the logging component.  May be called multiple times to reload config file.
        /// </summary>
        /// <param name="configurator">processes configuration information</param>
        bool InitializeLogging(IConfigurator configurator);

        /// <summary>
        /// Calls the logging component to shutdown any active log writers.
        /// </summary>
        void Shutdown();

        /// <summary>
        /// Writes an informational log message to a given module.
        /// </summary>
        /// <param name="moduleName">Name of the module writing to the logger.</param>
        /// <param name="detailLevel">Priority of the log message.</param>
        /// <param name="messageId">Assumed internally by the logging component.</param>
        /// <param name="messageText">Message to write in the logger.  May be depicted by string.Format place holders {0} and message args.</param>
        /// <param name="args">Args to place within the log message.  Expanded according to messageText format convention.</param>
        void InfoMessage(string moduleName,
                               LoggingLevel detailLevel,
                               int messageId,
                               string messageText,
                               params Object[] args);

        /// <summary>
        /// Writes a warning log message to a given module.
        /// </summary>
        /// <param name="moduleName">Name of the module writing to the logger.</param>
        /// <param name="detailLevel">Priority of the log message.</param>
        /// <param name="messageId">Assumed internally by the logging component.</param>
        /// <param name="messageText">Message to write in the logger.  May be depicted by string.Format place holders {0} and message args.</param>
        /// <param name="args">Args to place within the log message.  Expanded according to messageText format convention.</param>
        void WarningMessage(string moduleName,
                                 LoggingLevel detailLevel,
                                 int messageId,
                                 string messageText,
                                 params Object[] args);

        /// <summary>
        /// Writes an error log message to a given module.
        /// </summary>
        /// <param name="moduleName">Name of the module writing to the logger.</param>
        /// <param name="detailLevel">Priority of the log message.</param>
        /// <param name="messageId">Assumed internally by the logging component.</param>
        /// <param name="messageText">Message to write in the logger.  May be depicted by string.Format place holders {0} and message args.</param>
        /// <param name="args">Args to place within the log message.  Expanded according to messageText format convention.</param>
        void ErrorMessage(string moduleName,
                                LoggingLevel detailLevel,
                                int messageId,
                                string messageText,
                                params Object[] args);

        /// <summary>
        /// Writes a debug log message to a given module.
        /// </summary>
        /// <param name="moduleName">Name of the module writing to the logger.</param>
        /// <param name="detailLevel">Priority of the log message.</param>
        /// <param name="messageId">Assumed internally by the logging component.</param>
        /// <param name="messageText">Message to write in the logger.  May be depicted by string.Format place holders {0} and message args.</param>
        /// <param name="args">Args to place within the log message.  Expanded according to messageText format convention.</param>
        void DebugMessage(string moduleName,
                                LoggingLevel detailLevel,
                                int messageId,
                                string messageText,
                                params Object[] args);


        /// <summary>
        /// Get/Creates an ILogger for a given module.
        /// </summary>
        /// <param name="moduleName">Name of the module (e.g. normally the class name) to grab the logger for.</param>
        /// <returns></returns>
        ILogger GetLogger(string moduleName);
	}
}
