namespace Melbevia.Retail.IntegrationAgent.Platform.Configuration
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
    }
}
