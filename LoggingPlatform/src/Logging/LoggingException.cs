using System;

namespace Melbevia.Platform.Logging
{
    /// <summary>
    /// Exception that is wrapped for non-specialized exceptions that may be thrown by the loggin PAL.
    /// </summary>
	public class LoggingException : System.ApplicationException
	{
        /// <summary>
        /// Creates a LoggingException with the specified message.
        /// </summary>
        /// <param name="message">exception message.</param>
        public LoggingException(string message) : base(message) { }

        /// <summary>
        /// Creates a LoggingException with the specified message and associated exception.
        /// </summary>
        /// <param name="message">exception message.</param>
        /// <param name="e">original exception.</param>
        public LoggingException(string message, Exception e) : base(message, e) { }

        /// <summary>
        /// Creates a LoggingException using the args as a formatter for the message.
        /// </summary>
        /// <param name="message">message to delimit space to place items specified in the params array.</param>
        /// <param name="args">params array to fill in the message.</param>
        public LoggingException(String message, params Object[] args) : this(string.Format(message, args)) { }

        /// <summary>
        /// Creates a LoggingException using the args as a formatter for the message and associates a given exception.
        /// </summary>
        /// <param name="message">message to delimit space to place items specified in the params array.</param>
        /// <param name="args">params array to fill in the message.</param>
        /// <param name="e">original exception.</param>
        public LoggingException(String message, Object[] args, Exception e) : this(string.Format(message, args), e) { }
    }
}
