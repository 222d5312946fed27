/*
 * Sends a package status change on to the INotificationServices WCF client held by
 * WcfClientRegistry by wrapping the request in PackageStatusEventArgs and calling the proxy's
 * PackageStatusChanged. Exceptions are caught and logged with their inner exception chain through
 * a lazily created logger, not rethrown.
 */
using System;
using System.Text;
using Melbevia.Platform.Logging;
using Melbevia.Platform.WcfTransport;
using Melbevia.Platform.WcfTransport.Client;

namespace Melbevia.Connect.Services.Local
{
    /// <summary>
    /// Notification provider implementation to broadcast via WCF NotificationWcfService
    /// </summary>
    public class BroadcastNotificationProvider : INotificationProvider, IDisposable
    {
        /// <summary>
        /// Stays null until the first read of the Log property creates it.
        /// </summary>
        private ILogger _logger;

        #region INotificationProvider Implementation

        /// <summary>
        /// Returns true whenever no exception occurs, including when no activator is registered and
        /// nothing is sent; false only after an exception was caught and logged.
        /// </summary>
        public bool OnPackageStatusChange(StatusNotificationRequest request)
        {
            var result = false;

            try
            {
                var activator = WcfClientRegistry.Instance.GetActivator<INotificationServices>();

                if (activator == null)
                {
                    Log.Debug("Could not get INotificationServices activator");
                }
                else
                {
                    // Wrap request in event args accessor for strongly typed callback wrapper
                    var eventArgs = new PackageStatusEventArgs(request);

                    activator.Proxy.PackageStatusChanged(eventArgs);                    
                }

                result = true;
            }
            catch (Exception exception)
            {
                LogException("OnPackageStatusChange", exception);
            }

            return result;
        }

        #endregion

        /// <summary>
        /// Empty body, so disposing has no effect and the cached logger is kept.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Log exception with inner exceptions
        /// </summary>
        /// <param name="message">Custom message</param>
        /// <param name="exception">General exception</param>
        private void LogException(string message, Exception exception)
        {
            var builder = new StringBuilder(message);
            builder.Append(" Exception:");
            builder.Append(exception.Message);

            var inner = exception.InnerException;

            // Appends every inner exception to the end of the chain, e.g. outer "A" wrapping "B"
            // gives "OnPackageStatusChange Exception:A InnerException:B".
            while (inner != null)
            {
                builder.Append(" InnerException:");
                builder.Append(inner.Message);
                inner = inner.InnerException;
            }

            Log.Error(builder.ToString());
        }

        #region Private Properties

        private ILogger Log
        {
            get
            {
                if (_logger == null)
                {
                    _logger = LoggingFactory.GetLogger();
                }

                return _logger;
            }
        }

        #endregion
    }
}
