/*
 * Supports logging of Windows Forms UI events through a named logger. Sender details are read by
 * reflection: the Name property labels the control, and a nonzero PasswordChar replaces the
 * parameter text with a placeholder. The logger name, the enabled flag and the logger instance are
 * static, so they are shared across the process.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Reflection;

namespace Melbevia.Platform.Logging
{
	public class EventCapture
	{
		/// <summary>
		/// Default logger name, which GetLogger looks up in the logging factory.
		/// </summary>
		static string s_LoggerName = "UIEventLog";
		static bool s_LoggingEnabled = false;
		static ILogger s_Logger = null;

		/// <summary>
		/// Gets & sets the logger name.
		/// </summary>
		public static string LoggerName
		{
			get { return s_LoggerName; }
			set { s_LoggerName = value; }
		}

		/// <summary>
		/// Gets & sets the logging enabled indicator.
		/// </summary>
		public static bool LoggingEnabled
		{
			get { return s_LoggingEnabled; }
			set { s_LoggingEnabled = value; }
		}

		/// <summary>
		/// Logs a UI event of the sender, when logging is enabled, as the text of a :UI: line of the log
		/// viewer: "Sender:name, EventAction:event, SenderType:type, Location:x,y, SenderParams:params".
		/// It is written raw (at debug level, without the message id prefix) so that the viewer can split it.
		/// </summary>
		/// <param name="sender">The control that raised the event.</param>
		/// <param name="eventType">The event raised.</param>
		/// <param name="parameters">The event's parameters, e.g. the key pressed.</param>
		public static void LogEvent( object sender, EventCaptureEventType eventType, params object[] parameters )
		{
			if ( !s_LoggingEnabled )
			{
				return;
			}

			if ( s_Logger == null )
			{
				s_Logger = GetLogger();
			}

			if ( s_Logger != null )
			{
				Type senderType = ( sender != null ) ? sender.GetType() : null;
				Control control = sender as Control;
				System.Drawing.Point location = ( control != null ) ? control.Location : System.Drawing.Point.Empty;

				s_Logger.Raw( "Sender:{0}, EventAction:{1}, SenderType:{2}, Location:{3},{4}, SenderParams:{5}",
					GetSenderObjectName( sender, senderType ), eventType, ( senderType != null ) ? senderType.FullName : "Unknown",
					location.X, location.Y, FormatParameters( sender, senderType, parameters ) );
			}
		}

		/// <summary>
		/// Gets a logger using the name set in the properties, if any.
		/// </summary>
		/// <returns>Logger instance, if any.</returns>
		private static ILogger GetLogger()
		{
			ILogger logger = null;

			// Get the logger.
			logger = LoggingFactory.GetLogger( s_LoggerName );

			// If the logger is not defined for Info, retain a null.
			if ( logger != null )
			{
				// A logger that would drop Info messages is treated as no logger, so callers need
				// only a null check.
				if ( !logger.IsInfoEnabled )
				{
					logger = null;
				}
			}

			// Return with whatever we collected.
			return logger;
		}

		/// <summary>
		/// Formats the parameters of an event for logging. Determines whether or not
		/// formatting is even to take place based upon the sender.
		/// </summary>
		private static string FormatParameters( object sender, Type senderType, object[] parameters )
		{
			if ( parameters != null )
			{
				// This check comes before any formatting, so a control with a password character
				// yields the placeholder whenever parameters are given. Without one, an empty
				// array formats to an empty string.
				if ( GetSenderPasswordChar( sender, senderType ) != 0 )
				{
					return "SUPPRESSED";
				}

				StringBuilder sbParms = new StringBuilder( 100 );
				foreach ( object parameter in parameters )
				{ 
					if ( sbParms.Length > 0 )
					{
						sbParms.Append( "," );
					}

					// Each value is bracketed and comma separated; for example the parameters "a"
					// and 5 produce <a>,<5>.
					sbParms.Append( "<" + parameter.ToString() + ">" );
				}

				return sbParms.ToString();
			}

			return "none"; // No parameters to format.
		}

		/// <summary>
		/// Returns the assumed sender control name or "unknown".
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="senderType"></param>
		/// <returns></returns>
		private static string GetSenderObjectName( object sender, Type senderType )
		{
			string objectName = "Unknown";

			try
			{
				if ( senderType != null )
				{
					// The type filter means only a string-typed Name property matches; a missing
					// property leaves the Unknown default.
					PropertyInfo property = senderType.GetProperty( "Name", typeof( string ) );
					if ( property != null )
					{
						objectName = (string)property.GetValue( sender, null );
					}
				}
			}
			catch ( ArgumentNullException )
			{}
			catch ( System.Reflection.AmbiguousMatchException )
			{}
			catch ( ArgumentException )
			{}
			catch ( System.Reflection.TargetException )
			{}
			catch ( System.Reflection.TargetParameterCountException )
			{}
			catch ( MethodAccessException )
			{}

			// Reflection failures are caught above, so the method falls back to Unknown instead of
			// throwing while logging.
			return objectName;
		}

		/// <summary>
		/// Returns the assumed sender "PasswordChar" or empty if not specified or not available.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="senderType"></param>
		/// <returns></returns>
		private static char GetSenderPasswordChar( object sender, Type senderType )
		{
			char passwordChar = '\0';

			try
			{
				if ( senderType != null )
				{
					// Only a char-typed PasswordChar property counts; controls without one return
					// the null character, which FormatParameters treats as having no password.
					PropertyInfo property = senderType.GetProperty( "PasswordChar", typeof( char ) );
					if ( property != null )
					{
						passwordChar = (char)property.GetValue( sender, null );
					}
				}
			}
			catch ( ArgumentNullException )
			{}
			catch ( System.Reflection.AmbiguousMatchException )
			{}
			catch ( ArgumentException )
			{}
			catch ( System.Reflection.TargetException )
			{}
			catch ( System.Reflection.TargetParameterCountException )
			{}
			catch ( MethodAccessException )
			{}

			return passwordChar;
		}
	}
}
