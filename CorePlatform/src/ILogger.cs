using System;

namespace Melbevia.Retail.IntegrationAgent.Platform
{
    /// <summary>
    /// Interface for wrapper logging adapters that provide trace functionality
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Write a debug level message
        /// </summary>
        void Debug(string format, params Object[] args);

        /// <summary>
        /// Write a debug level message whose args are only evaluated when debug logging is enabled
        /// </summary>
        void Debug(string format, params Func<Object>[] args);

        /// <summary>
        /// Write an info level message
        /// </summary>
        void Info(string format, params Object[] args);

        /// <summary>
        /// Write a warning level message
        /// </summary>
        void Warn(string format, params Object[] args);

        /// <summary>
        /// Write an error level message
        /// </summary>
        void Error(string format, params Object[] args);

        /// <summary>
        /// Write an exception log event
        /// </summary>
        void LogException(String message, Exception exception);
    }
}
