/*
 * Log4NetLogger wrapper that also satisfies IRetailLogger, the log type that service applications
 * receive through their context.
 */
using log4net;
using Melbevia.Retail.IntegrationAgent.Platform.Logging.Log4Net;

namespace Melbevia.Retail.IntegrationAgent.Runtime
{    
    /// <summary>
    /// ILog implementation for Melbevia
    /// </summary>
    internal class RetailLogger : Log4NetLogger, IRetailLogger
    {
        internal RetailLogger(ILog internalLog)
            : base(internalLog)
        {            
        }               
    }
}
