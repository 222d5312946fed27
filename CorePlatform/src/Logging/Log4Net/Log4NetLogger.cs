using System;
using System.Linq;
using System.Text;
using log4net;
using log4net.Core;
using System.Diagnostics;

namespace Melbevia.Retail.IntegrationAgent.Platform.Logging.Log4Net
{
    /// <summary>
    /// Default provider's logger for the Log4Net third party framework
    /// </summary>
    public class Log4NetLogger : ILogger
    {
        /// <summary>
        /// Internal handle to the log4net logger object.
        /// </summary>
        private ILog internalLog;

        /// <summary>
        /// Initializes a new instance of the <see cref="Log4NetLogger"/> class.
        /// </summary>
        /// <param name="internalLog">The internal log.</param>
        public Log4NetLogger(ILog internalLog)
        {
            this.internalLog = internalLog;
        }

        /// <summary>
        /// Write a debug level message
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void Debug(string format, params object[] args)
        {
            if (IsDebugEnabled)
            {
                internalLog.Debug(LoggingFactory.FormatLoggingMessage(0, format, args));
            }
        }

        /// <summary>
        /// Write a debug level message; the args are only evaluated when debug logging is enabled
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void Debug(string format, params Func<object>[] args)
        {
            if (IsDebugEnabled)
            {
                Debug(format, args.Select(o => o()).ToArray());
            }
        }

        /// <summary>
        /// Write an info level message
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void Info(string format, params object[] args)
        {
            if (IsInfoEnabled)
            {
                internalLog.Info(LoggingFactory.FormatLoggingMessage(0, format, args));
            }
        }

        /// <summary>
        /// Write a warning level message
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void Warn(string format, params object[] args)
        {
            if (IsWarnEnabled)
            {
                internalLog.Warn(LoggingFactory.FormatLoggingMessage(0, format, args));
            }
        }

        /// <summary>
        /// Write an error level message
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void Error(string format, params object[] args)
        {
            if (IsErrorEnabled)
            {
                internalLog.Error(LoggingFactory.FormatLoggingMessage(0, format, args));
            }
        }

        /// <summary>
        /// Returns true if Debug logging is enabled
        /// </summary>
        public bool IsDebugEnabled
        {
            get 
            {
                return internalLog != null && internalLog.IsDebugEnabled; 
            }
        }

        /// <summary>
        /// Returns true if Info logging is enabled
        /// </summary>
        public bool IsInfoEnabled
        {
            get 
            {
                return internalLog != null && internalLog.IsInfoEnabled;
            }
        }

        /// <summary>
        /// Returns true if Warn logging is enabled
        /// </summary>
        public bool IsWarnEnabled
        {
            get 
            {
                return internalLog != null && internalLog.IsWarnEnabled;
            }
        }

        /// <summary>
        /// Returns true if Error logging is enabled
        /// </summary>
        public bool IsErrorEnabled
        {
            get 
            {
                return internalLog != null && internalLog.IsErrorEnabled;
            }
        }

        /// <summary>
        /// Write an exception log event
        /// </summary>
        /// <param name="message"></param>
        /// <param name="exception"></param>
        public void LogException(string message, Exception exception)
        {
            StringBuilder buff = new StringBuilder(message);
            buff.Append(" Exception:").Append(exception.Message);
            for( Exception cause = exception.InnerException; cause != null; cause = cause.InnerException )
            {
                buff.Append(" InnerException:").Append(cause.Message);
            }
            if( !String.IsNullOrEmpty(exception.StackTrace) )
            {
                buff.Append(exception.StackTrace);
            }

            Error(buff.ToString());

        }
    }
}
