using System;
using System.Diagnostics;
using System.Collections;

namespace Melbevia.Platform.Logging
{
	/// <summary>
	/// Deals with logging detail and error messages.
	/// </summary>
	public class TraceLogger
	{
		private static bool m_LogToConsole = false;
		private static TextWriterTraceListener m_ConsoleListener;

		/// <summary>
		/// Calling this at the beginning of the program will set up
		/// logging from the given configuration file.
		/// </summary>
		public static void Initialize( String filename )
		{
			DotNetLoggingManager.Configure( filename );
			LoggingFactory.InitializeLogging( typeof( DotNetLoggingProvider ).Assembly.FullName, typeof( DotNetLoggingProvider ).FullName );
		}

		/// <summary>
		/// Logs a warning message
		/// </summary>
		/// <param name="warning"></param>
		public static void LogWarning( string warning ) 
		{
			LoggingFactory.GetLogger().Warn( warning );
		}
		
		/// <summary>
		/// Logs a warning message
		/// </summary>
		/// <param name="format"></param>
		/// <param name="args"></param>
		public static void LogWarning( string format, params object[] args ) 
		{
			LoggingFactory.GetLogger().Warn( format, args );
		}

		/// <summary>
		/// Logs an error message
		/// </summary>
		/// <param name="error"></param>
		public static void LogError( string error ) 
		{
			LoggingFactory.GetLogger().Error( error );
		}

		/// <summary>
		/// Logs an error message
		/// </summary>
		/// <param name="format"></param>
		/// <param name="args"></param>
		public static void LogError( string format, params object[] args ) 
		{
			LoggingFactory.GetLogger().Error( format, args );
		}

		/// <summary>
		/// Logs an information message
		/// </summary>
		/// <param name="info"></param>
		public static void LogInfo( string info )
		{
            ILogger instance = LoggingFactory.GetLogger();
            if (instance is DotNetLogger)
            {
                ((DotNetLogger)instance).Message(info);
            }
            else
            {
                instance.Info(info);
            }
		}

		/// <summary>
		/// Logs an information message
		/// </summary>
		/// <param name="format"></param>
		/// <param name="args"></param>
		public static void LogInfo( string format, params object[] args ) 
		{
			ILogger instance = LoggingFactory.GetLogger();
            if (instance is DotNetLogger)
            {
                ((DotNetLogger)instance).Message(format, args);
            }
            else
            {
                instance.Info(format, args);
            }
		}

		/// <summary>
		/// Logs a fatal information message
		/// </summary>
		/// <param name="info"></param>
		public static void LogFatal( string info )
		{
			LoggingFactory.GetLogger().Fatal( info );
		}

		/// <summary>
		/// Logs a fatal information message
		/// </summary>
		/// <param name="format"></param>
		/// <param name="args"></param>
		public static void LogFatal( string format, params object[] args )
		{
			LoggingFactory.GetLogger().Fatal( format, args );
		}

		/// <summary>
		/// Logs a detailed message
		/// </summary>
		public static void LogDetail( string detail )
		{
			LoggingFactory.GetLogger().Debug( detail );
		}

		/// <summary>
		/// Logs a detailed message
		/// </summary>
		public static void LogDetail( string format, params object[] args )
		{
			LoggingFactory.GetLogger().Debug( format, args );
		}

		/// <summary>
		/// Determines if Log messages are output to the console
		/// </summary>
		public static bool LogToConsole
		{
			get
			{
				return m_LogToConsole;
			}
			set
			{
				m_LogToConsole = value;
				if ( m_LogToConsole )
				{
					if(m_ConsoleListener != null)
					{
						Trace.Listeners.Remove(m_ConsoleListener);
						m_ConsoleListener.Close();
						m_ConsoleListener = null;
					}
					m_ConsoleListener = new TextWriterTraceListener(Console.OpenStandardOutput());
					Trace.Listeners.Add(m_ConsoleListener);
				}
				else
				{
					if(m_ConsoleListener != null)
					{
						Trace.Listeners.Remove(m_ConsoleListener);
						m_ConsoleListener.Close();
					}
				}
			}
		}

		static private Hashtable s_SwitchTable;
		static private readonly object s_SwitchLock = new object();
		/// <summary>
		/// Allow easy custom logging for a specified module.
		/// </summary>
		/// <param name="switchName">Switch name that the calling module will have in Web/App/Win.Config file</param>
		/// <param name="detail">Message to log</param>
		public static void LogCustomDetail(  string switchName, string detail  ) 
		{
			lock (s_SwitchLock)
			{
				if (s_SwitchTable == null)  s_SwitchTable = new Hashtable();
				if (!s_SwitchTable.Contains(switchName)) s_SwitchTable.Add(switchName, new TraceSwitch(switchName, switchName ));
			}

			if (((TraceSwitch)s_SwitchTable[switchName]).Level != TraceLevel.Off)
				Trace.WriteLine(detail, switchName + " CUSTOM DETAIL");
		}
	}
}
