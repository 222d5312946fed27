using System;

namespace Melbevia.Retail.IntegrationAgent.Platform
{
    /// <summary>
    /// Exception that is wrapped for non-specialized exceptions that may be thrown by the loggin PAL.
    /// </summary>
    public class LoggingException : System.ApplicationException
    {
        /// <summary>
        /// Creates a LoggingException using the args as a formatter for the message.
        /// </summary>
        /// <param name="message">message to delimit space to place items specified in the params array.</param>
        /// <param name="args">params array to fill in the message.</param>
        public LoggingException(String message, params Object[] args) : base(string.Format(message, args)) { }
    }
}
