using System;
using System.Text;
using log4net;
using log4net.Core;
using System.Diagnostics;

// Melbevia.Connect.Platform's IxsaVanLoggingProvider hands out this logger too
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Melbevia.Connect.Platform")]

namespace Melbevia.Platform.Logging.Log4Net
{
    /// <summary>
    /// Default provider's logger for the Log4Net third party framework
    /// </summary>
    class Log4NetLogger : ILogger
    {
        /// <summary>
        /// Internal handle to the log4net logger object.
        /// </summary>
        private ILog internalLog;

        /// <summary>
        /// Initializes a new instance of the <see cref="Log4NetLogger"/> class.
        /// </summary>
        /// <param name="internalLog">The internal log.</param>
        internal Log4NetLogger(ILog internalLog)
        {
            this.internalLog = internalLog;
        }

        /// <summary>
        /// Gets the name of the module calling the logger.
        /// </summary>
        /// <value>The name of the module.</value>
        public string ModuleName
        {
            get
            {
                string result = "";
                if (internalLog != null)
                {
                    result = internalLog.Logger.Name;
                }
                return result;
            }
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
        /// Write a fatal level message
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void Fatal(string format, params object[] args)
        {
            if (IsFatalEnabled)
            {
                internalLog.Fatal(LoggingFactory.FormatLoggingMessage(0, format, args));
            }
        }

        /// <summary>
        /// Writes a raw message, without the message id prefix, at debug level.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The args.</param>
        public void Raw(string format, params object[] args)
        {
            string message = String.Empty;

            if (args != null)
            {
                try
                {
                    message += String.Format(format, args);
                }
                catch (FormatException)
                {
                    message = format + " [FORMATTING ERROR]";
                }
            }
            else
            {
                message = format;
            }
            internalLog.Debug(message);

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
        /// Returns true if Fatal logging is enabled
        /// </summary>
        public bool IsFatalEnabled
        {
            get 
            {
                return internalLog != null && internalLog.IsFatalEnabled;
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
