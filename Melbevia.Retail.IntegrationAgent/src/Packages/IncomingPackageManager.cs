/*
 * Polls the inbound package table on a timer and hands each package whose Status is New to a
 * registrar that dispatches it by package type name, oldest LastModifiedTimeStamp first. Start
 * creates the timer. Its callback uses a volatile flag to skip a tick while an earlier pass is
 * still running. The flag is cleared in a finally block, so a failed pass does not block later
 * ticks. The interval is read only when Start builds the timer, so changing
 * IncomingPackageTimerSec afterwards does not change the running timer's period.
 */
using System;
using System.Linq;
using System.Threading;
using Melbevia.Connect;
using Melbevia.Retail.IntegrationAgent.Platform;
using Melbevia.Retail.IntegrationAgent.Runtime;
using Melbevia.Retail.IntegrationAgent.Runtime.DataModel;

namespace Melbevia.Retail.IntegrationAgent.Packages
{
    internal class IncomingPackageManager
    {
        private IGlobalContext _globalContext;
        private PackageHandlerRegistrar _packageHandlerRegistrar;
        private Timer _incomingPackageCheckTimer;
        /// <summary>
        /// Polling period in seconds; Start multiplies it by 1000, so the default 60 gives a 60000
        /// ms timer period.
        /// </summary>
        private int _incomingPackageTimerSec = 60;
        private static ILogger _logger;
        private volatile bool _processingPendingPackages = false;

        public IncomingPackageManager(IGlobalContext globalContext)
        {
            _globalContext = globalContext;
            _packageHandlerRegistrar = new PackageHandlerRegistrar();
        }

        internal PackageHandlerRegistrar PackageHandlerRegistrar
        {
            get { return _packageHandlerRegistrar; }
        }

        public int IncomingPackageTimerSec
        {
            get { return _incomingPackageTimerSec; }
            set { _incomingPackageTimerSec = value; }
        }

        public void Initialize()
        {
        }

        public void Start()
        {
            // The first check runs 15000 ms after Start, then every IncomingPackageTimerSec*1000
            // ms; holding the Timer in a field keeps it reachable while the manager lives.
            _incomingPackageCheckTimer = new Timer(CheckIncomingPackages, null, 15000, IncomingPackageTimerSec*1000);
            Log.Info("Incoming Package Manager started (interval={0} seconds)", IncomingPackageTimerSec);
        }

        private void CheckIncomingPackages(object stateInfo)
        {
            var traceMessage = Diag.GetMethodName();
            Diag.LogDebugEnter(Log, traceMessage);

            // If an earlier callback is still working through packages, this tick returns without
            // querying and the next tick tries again.
            if (_processingPendingPackages)
            {
                // we have already initiated process pending packages - strange - its normal to receive a new heartbeat from timer - 
                //but we currently have not completed - lets wait for the next heartbeat - or the timer will be reset
                Log.Debug("{0}: pending packages are currently being processed - exiting...", traceMessage);
                return;
            }
            _processingPendingPackages = true;

            try
            {
                int cnt = 0;
                // The context is disposed when the block ends, after every package from this pass
                // has been handed to the registrar.
                using (var entities = new IntegrationAgentEntities(_globalContext.DatabaseManager.EntityFrameworkConnectionString))
                {
                    // Only rows with Status equal to PackageStatusType.New are read; a null
                    // RetryCount becomes 0 and a null LastModifiedTimeStamp becomes
                    // default(DateTime).
                    var pendingPackages = from o in entities.RCPackageInbounds
                                          where o.Status == (int)PackageStatusType.New
                                          orderby o.LastModifiedTimeStamp
                                          select new Package
                                          {
                                              PackageId = o.PackageId,
                                              PayloadTypeId = (PayloadType)o.PayloadTypeId,
                                              SenderId = o.SenderId,
                                              ReceiptId = o.ReceiptId,
                                              Status = (PackageStatusType)o.Status,
                                              PackageTypeId = o.PackageTypeId,
                                              PackageTypeName = o.RCPackageType.Name,
                                              Payload = o.Payload,
                                              PayloadPath = o.PayloadPath,
                                              RetryCount = o.RetryCount ?? default(int),
                                              DispatchTimeStamp = o.DispatchTimeStamp,
                                              LastModifiedTimeStamp = o.LastModifiedTimeStamp ?? default(DateTime)
                                          };
                    // Count() runs the query once for the log line and the foreach below runs it
                    // again, so cnt reflects the first run, not necessarily the packages handled.
                    cnt = pendingPackages.Count();
                    foreach (var package in pendingPackages)
                    {
                        // Nothing here changes a package's Status, so a package stays New and is
                        // read again on later ticks unless its handler changes it.
                        HandlePackage(package);
                    }
                }


                Log.Debug("{0} exit: queued packages={1}", traceMessage, cnt);
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the timer keeps firing; packages
                // after the failing one wait for the next tick.
                Log.LogException("CheckIncomingPackages", ex);
            }
            finally
            {
                _processingPendingPackages = false;
            }
        }

        internal void HandlePackage(Package package)
        {
            _packageHandlerRegistrar.HandlePackage(package);
        }

        public void Stop()
        {
        }

        private static ILogger Log
        {
            get
            {
                if (_logger == null)
                    _logger = LoggingFactory.GetLogger();

                return _logger;
            }
        }
    }
}
