using Melbevia.Retail.IntegrationAgent.Platform;

namespace Melbevia.Retail.IntegrationAgent
{
    /// <summary>
    /// The logger a service application or service module gets from its context; it writes to the
    /// service application's own log.
    /// </summary>
    public interface IRetailLogger : ILogger
    {
    }
}
