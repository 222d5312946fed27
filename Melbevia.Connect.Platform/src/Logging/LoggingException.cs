using System;

namespace Melbevia.Platform.Logging
{
	/// <summary>
	/// Exception that gets thrown when there are logging issues
	/// </summary>
	public class LoggingException : System.ApplicationException
	{
		/// <summary>
		/// Constructor that will build the exception based on the given message
		/// </summary>
		/// <param name="message"></param>
		public LoggingException(string message): base(message) {}

		/// <summary>
		/// Constructor that will build the exception based on the given message and inner exception
		/// </summary>
		/// <param name="message"></param>
		/// <param name="e"></param>
		public LoggingException(string message, Exception e): base(message, e) {}

		/// <summary>
		/// Constructor that will build the exception based on the given message and arguments for the message
		/// </summary>
		/// <param name="message"></param>
		/// <param name="args"></param>
		public LoggingException(string message, params object[] args): this(string.Format(message, args)) {}

		/// <summary>
		/// Constructor that will build the exception based on the given message, arguments for the message, and inner exception.
		/// </summary>
		/// <param name="message"></param>
		/// <param name="args"></param>
		/// <param name="e"></param>
		public LoggingException(string message, object[] args, Exception e): this(string.Format(message, args), e){}
	}
}
