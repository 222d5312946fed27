using System;

namespace Melbevia.Platform.Configuration
{
    /// <summary>
    /// Exception that is wrapped for non-specialized exceptions that may be thrown during configuration.
    /// </summary>
    public class ConfigurationException : System.ApplicationException
    {
        /// <summary>
        /// Creates a ConfigurationException with the specified message.
        /// </summary>
        /// <param name="message">exception message.</param>
        public ConfigurationException(string message) : base(message) { }

        /// <summary>
        /// Creates a ConfigurationException using the args as a formatter for the message.
        /// </summary>
        /// <param name="message">message to delimit space to place items specified in the params array.</param>
        /// <param name="args">params array to fill in the message.</param>
        public ConfigurationException(String message, params Object[] args) : this(string.Format(message, args)) { }

    }
}
