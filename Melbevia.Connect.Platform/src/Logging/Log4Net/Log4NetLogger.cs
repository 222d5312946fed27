/*
 * Adapts a log4net logger to the platform's ILogger. Each level method checks that level's enabled
 * flag first, so LoggingFactory.FormatLoggingMessage builds the text only when the entry will be
 * written. A null inner logger makes every level report disabled, and ModuleName returns an empty
 * string, so writes are then silently dropped.
 */
using log4net;

namespace Melbevia.Platform.Logging.Log4Net
{
	internal class Log4NetLogger : ILogger
	{
		private log4net.ILog internalLog;

		internal Log4NetLogger(log4net.ILog internalLog)
		{
			this.internalLog = internalLog;
		}

		#region ILogger Members

		public string ModuleName
		{
			get
			{
                // Returns the underlying log4net logger's name, or an empty string when no logger
                // was given.
                if (internalLog == null)
                    return "";
				return internalLog.Logger.Name;
			}
		}

		public void Debug(string format, params object[] args)
		{
			if (this.IsDebugEnabled)
			{
				// Formatting waits until after the enabled check, so disabled debug calls cost
				// only that check.
				this.internalLog.Debug(LoggingFactory.FormatLoggingMessage(0, format, args));
			}
		}

		public void Info(string format, params object[] args)
		{
			if (this.IsInfoEnabled)
			{
				this.internalLog.Info(LoggingFactory.FormatLoggingMessage(0, format, args));
			}
		}

        public void Warn(string format, params object[] args)
		{
			if (this.IsWarnEnabled)
			{
                this.internalLog.Warn(LoggingFactory.FormatLoggingMessage(0, format, args));
			}
		}

        public void Error(string format, params object[] args)
		{
			if (this.IsErrorEnabled)
			{
                this.internalLog.Error(LoggingFactory.FormatLoggingMessage(0, format, args));
			}
		}

        public void Fatal(string format, params object[] args)
		{
			if (this.IsFatalEnabled)
			{
                this.internalLog.Fatal(LoggingFactory.FormatLoggingMessage(0, format, args));
			}
		}

		public bool IsDebugEnabled
		{
			get
			{
				// The null check comes first, so a missing logger reads as disabled rather than
				// throwing.
				return this.internalLog != null && this.internalLog.IsDebugEnabled;
			}
		}

		public bool IsInfoEnabled
		{
			get
			{
				return this.internalLog != null && this.internalLog.IsInfoEnabled;
			}
		}

		public bool IsWarnEnabled
		{
			get
			{
				return this.internalLog != null && this.internalLog.IsWarnEnabled;
			}
		}

		public bool IsErrorEnabled
		{
			get
			{
				return this.internalLog != null && this.internalLog.IsErrorEnabled;
			}
		}

		public bool IsFatalEnabled
		{
			get
			{
				return this.internalLog != null && this.internalLog.IsFatalEnabled;
			}
		}

		#endregion
	}

}
