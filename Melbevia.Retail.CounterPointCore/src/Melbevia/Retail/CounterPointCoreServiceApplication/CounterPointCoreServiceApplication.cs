/*
 * Service application entry point registered under the CounterPointCore name. Initialize stores
 * the host's context, and Start and Stop only log banners with the app name, version and current
 * time. Initialize returns false after logging any failure. Start, Stop and all logging read the
 * stored context, so Initialize must have run first.
 */
using System;
using System.Text;
using Melbevia.Retail.IntegrationAgent;

namespace Melbevia.Retail.CounterPointCoreServiceApplication
{
    [ServiceApplication("CounterPointCore")]
    class CounterPointCoreServiceApplication : IServiceApplication
    {
        /// <summary>
        /// Null until Initialize assigns it; the Log property and both Start and Stop read it.
        /// </summary>
        IServiceApplicationContext _appContext;

        public bool Initialize(IServiceApplicationContext appContext)
        {
            bool ret = false;
            try
            {
                _appContext = appContext;
                Log.Info("=====> {0} service application [{1}] - INITIALIZING at [{2}] <=====", _appContext.AppName, _appContext.Version, DateTime.Now.ToString());
                ret = true;
            }
            catch (Exception ex)
            {
                LogException("Initialize:", ex);
            }
            return (ret);
        }

        public bool Start()
        {
            Log.Info("=====> {0} service application [{1}] - STARTING at [{2}] <=====", _appContext.AppName, _appContext.Version, DateTime.Now.ToString());
            // Always reports success; no work is started here.
            return (true);
        }

        public bool Stop()
        {
            Log.Info("=====> {0} service application [{1}] - STOPPING at [{2}] <=====", _appContext.AppName, _appContext.Version, DateTime.Now.ToString());
            return (true);
        }

        #region Logging
        private IRetailLogger Log
        {
            get { return _appContext.Log; }
        }

        /// <summary>
        /// Flattens the exception chain into one error line: the outer message, then each inner
        /// message in order.
        /// </summary>
        private void LogException(string message, Exception exception)
        {
            var errorMessage = new StringBuilder(message);
            errorMessage.Append(" Exception:");
            errorMessage.Append(exception.Message);
            var inner = exception.InnerException;
            while (inner != null)
            {
                errorMessage.Append(" InnerException:");
                errorMessage.Append(inner.Message);
                inner = inner.InnerException;
            }
            Log.Error(errorMessage.ToString());
        }
        #endregion
    }
}
