/*
 * A logging back end is initialized from defaults, a file name, a stream or an IConfigurator, and
 * later shut down. In between it writes messages at four severities, each tagged with a module
 * name, a detail level and a numeric id, and it can hand out per-module ILogger instances.
 */
using System.IO;
using Melbevia.Retail.IntegrationAgent.Platform.Configuration;

namespace Melbevia.Retail.IntegrationAgent.Platform
{
    public enum LoggingLevel
    { 
        /// <summary>
        /// The values rise from IMPORTANT to TRACE, so levels can be compared numerically.
        /// </summary>
        IMPORTANT=1,
        STD=64,
        TRACE=127
    }

    /// <summary>
    /// Because this interface extends IConfigurable, the provider itself can be the target passed
    /// to an IConfigurator's Configure.
    /// </summary>
    public interface ILoggingProvider : IConfigurable
    {
        // initialization and shutdown
        bool InitializeLogging();
        bool InitializeLogging(string configFileName);
        bool InitializeLogging(Stream configStream);
        bool InitializeLogging(IConfigurator configurator);
        void Shutdown();

        // output methods
        void InfoMessage(string moduleName, LoggingLevel detailLevel, int messageId, string messageText, params object[] args);
        void WarningMessage(string moduleName, LoggingLevel detailLevel, int messageId, string messageText, params object[] args);
        void ErrorMessage(string moduleName, LoggingLevel detailLevel, int messageId, string messageText, params object[] args);
        void DebugMessage(string moduleName, LoggingLevel detailLevel, int messageId, string messageText, params object[] args);

        // logger instance
        ILogger GetLogger(string moduleName);
    }
}
