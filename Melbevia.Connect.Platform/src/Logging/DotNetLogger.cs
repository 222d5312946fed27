using System;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace Melbevia.Platform.Logging
{
	/// <summary>
	/// Logger of the .NET logging provider: writes each message as a line through System.Diagnostics.Trace,
	/// with a listener on the log file (so TraceLogger.LogToConsole copies the lines to the console).
	/// Lines have the log viewer's format: ":STD: date LEVEL thread logger (id) text".
	/// </summary>
	public class DotNetLogger : ILogger
	{
		private string m_Name;

		/// <summary>Constructs a logger writing to the file under the given module name</summary>
		/// <param name="fileName">Name of the log file</param>
		/// <param name="name">Name of the module</param>
		public DotNetLogger(string fileName, string name)
		{
			m_Name = name;
			Trace.Listeners.Add(new TextWriterTraceListener(fileName, fileName));
			Trace.AutoFlush = true;
		}

		#region Message Methods
		/// <summary>Writes an information message as it is</summary>
		public void Message(string message)
		{
			WriteLine("INFO", LoggingFactory.FormatLoggingMessage(0, message, null));
		}

		/// <summary>Writes an information message formatted with the arguments</summary>
		public void Message(string format, params object[] args)
		{
			WriteLine("INFO", LoggingFactory.FormatLoggingMessage(0, format, args));
		}

		/// <summary>Writes one line at the given level</summary>
		internal void WriteLine(string level, string message)
		{
			Trace.WriteLine(string.Format(":STD: {0:yyyy-MM-ddTHH:mm:ss.fffff} {1} {2} {3} {4}",
				DateTime.Now, level, Thread.CurrentThread.ManagedThreadId, m_Name, message));
		}
		#endregion

		#region ILogger Members
		public string ModuleName
		{
			get { return m_Name; }
		}

		public void Debug(string format, params object[] args)
		{
			WriteLine("DEBUG", LoggingFactory.FormatLoggingMessage(0, format, args));
		}

		public void Info(string format, params object[] args)
		{
			WriteLine("INFO", LoggingFactory.FormatLoggingMessage(0, format, args));
		}

		public void Warn(string format, params object[] args)
		{
			WriteLine("WARN", LoggingFactory.FormatLoggingMessage(0, format, args));
		}

		public void Error(string format, params object[] args)
		{
			WriteLine("ERROR", LoggingFactory.FormatLoggingMessage(0, format, args));
		}

		public void Fatal(string format, params object[] args)
		{
			WriteLine("FATAL", LoggingFactory.FormatLoggingMessage(0, format, args));
		}

		public void Raw(string format, params object[] args)
		{
			WriteLine("DEBUG", (args != null && args.Length > 0) ? string.Format(format, args) : format);
		}

		public bool IsDebugEnabled { get { return true; } }
		public bool IsInfoEnabled { get { return true; } }
		public bool IsWarnEnabled { get { return true; } }
		public bool IsErrorEnabled { get { return true; } }
		public bool IsFatalEnabled { get { return true; } }

		public void LogException(string message, Exception exception)
		{
			StringBuilder buff = new StringBuilder(message);
			for (Exception cause = exception; cause != null; cause = cause.InnerException)
			{
				buff.Append(cause == exception ? " Exception:" : " InnerException:").Append(cause.Message);
			}
			buff.Append(exception.StackTrace);
			WriteLine("ERROR", LoggingFactory.FormatLoggingMessage(0, buff.ToString(), null));
		}
		#endregion
	}
}
