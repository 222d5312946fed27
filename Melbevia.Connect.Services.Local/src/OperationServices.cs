/*
 * Exposes a session-scoped WCF service that starts contact runs through the ContactManager
 * singleton, either for every destination or for one named destination, and reports failures
 * through FaultHelper.ThrowServiceFault.
 */
using System;
using System.ServiceModel;
using Melbevia.Connect.Core;
using Melbevia.Platform.Logging;
using Melbevia.Platform.WcfTransport;

namespace Melbevia.Connect.Services.Local
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class OperationServices: IOperationServices
    {
        private ILogger _logger;

        public bool ContactAllDestinations()
        {
            var result = false;
            try
            {
                result = ContactManager.Instance.ContactAllDestinations();
            }
            catch (Exception ex)
            {
                // The fault is labelled "ContactAllNow", not with the method's name.
                FaultHelper.ThrowServiceFault("ContactAllNow", ex);
            }
            return result;
        }

        public bool ContactDestination(string destinationName)
        {
            var result = false;
            try
            {
                // A null or empty name throws ArgumentException, which the catch below turns into
                // a service fault like any ContactManager error.
                if (!string.IsNullOrEmpty(destinationName))
                    result = ContactManager.Instance.ContactDestination(destinationName);
                else
                    throw new ArgumentException("destination name must be provided");
            }
            catch (Exception ex)
            {
                FaultHelper.ThrowServiceFault("ContactDestination", ex);
            }
            return result;
        }

        /// <summary>
        /// Creates the logger on first read.
        /// </summary>
        private ILogger Log
        {
            get { return _logger ?? (_logger = LoggingFactory.GetLogger()); }
        }
    }
}
