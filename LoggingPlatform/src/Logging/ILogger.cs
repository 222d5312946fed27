using System;

namespace Melbevia.Platform.Logging
{
    /// <summary>
    /// Interface for wrapper logging adapters that provide trace functionality
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Gets the name of the module calling the logger.
        /// </summary>
        /// <value>The name of the module.</value>
        string ModuleName { get; }

        /// <summary>
        /// Write a debug level message
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        void Debug(string format, params Object[] args);

        /// <summary>
        /// Write an info level message
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        void Info(string format, params Object[] args);

        /// <summary>
        /// Write a warning level message
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        void Warn(string format, params Object[] args);

        /// <summary>
        /// Write an error level message
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        void Error(string format, params Object[] args);

        /// <summary>
        /// Write a fatal level message
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        void Fatal(string format, params Object[] args);

        /// <summary>
        /// Writes a raw message without the message id prefix.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The args.</param>
        void Raw(string format, params Object[] args);

        /// <summary>
        /// Returns true if Debug logging is enabled
        /// </summary>
        bool IsDebugEnabled { get; }

        /// <summary>
        /// Returns true if Info logging is enabled
        /// </summary>
        bool IsInfoEnabled { get; }

        /// <summary>
        /// Returns true if Warn logging is enabled
        /// </summary>
        bool IsWarnEnabled { get; }

        /// <summary>
        /// Returns true if Error logging is enabled
        /// </summary>
        bool IsErrorEnabled { get; }

        /// <summary>
        /// Returns true if Fatal logging is enabled
        /// </summary>
        bool IsFatalEnabled { get; }

        /// <summary>
        /// Write an exception log event
        /// </summary>
        /// <param name="message"></param>
        /// <param name="exception"></param>
        void LogException(String message, Exception exception);
    }
}
