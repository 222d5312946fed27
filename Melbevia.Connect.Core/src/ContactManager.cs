using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Collections;

using Melbevia.Platform.Logging;
using Melbevia.Connect.Messages;
using Melbevia.Connect.Persistence;

using Melbevia.Connect.Core.Operations;

namespace Melbevia.Connect.Core
{
    /// <summary>
    /// Implements a singleton that act as the connection point for all transactions
    /// with other systems
    /// </summary>
    public class ContactManager : IDisposable
    {
        #region Private members and properties
        /// <summary>
        /// Background processing thread
        /// </summary>
        private Thread _processingThread = null;

        /// <summary>
        /// Flag to determine if it is time to stop the background processing thread
        /// </summary>
        private bool _timeToStopProcessingThread = false;

        /// <summary>
        /// Flag to indicate that the decision to retrieve packages to retry has been done
        /// </summary>
        private bool _initialDataLoaded = false;

        /// <summary>
        /// Stores the current protocol provider
        /// </summary>
        private IProtocolProvider _currentProtocolProvider = null;

        /// <summary>
        /// Stores the package status notification provider
        /// </summary>
        private INotificationProvider _notificationProvider = null;

        /// <summary>
        /// Stores all the secondary contact managers
        /// </summary>
        private static List<ContactManager> _secondaryContactManagers = null;

        /// <summary>
        /// True only for the instance built by Instance; secondaries keep false. It decides which
        /// outbound packages SendAllPackages picks, whether global queues are worked, whether a
        /// purge schedule is loaded and which logger name is used, and it is copied into each
        /// SendMessageRequest and GetMessageRequest built here.
        /// </summary>
        private bool _isPrimaryContactMgr;

        /// <summary>
        /// Static, so the primary and its secondaries share one value. The primary's constructor
        /// sets it to true when the package types span more than one distinct partition, and it is
        /// copied into each SendMessageRequest and GetMessageRequest.
        /// </summary>
        private static bool _usesPartitions = false;

        /// <summary>
        /// Partition served by a secondary, assigned by the primary's constructor right after
        /// creating it; the primary leaves it null. A secondary's value can itself be null when
        /// package types carry no partition, and the logger then names it empty.
        /// </summary>
        private string _partition = null;

        /// <summary>
        /// Package type ids whose Partition equals this secondary's _partition; SendAllPackages
        /// sends a non-system package that has a type id only when that id is listed here. The
        /// primary neither assigns nor reads it.
        /// </summary>
        private List<int> _packageTypeFilters;

        /// <summary>
        /// Singleton instance
        /// </summary>
        private static ContactManager _instance;

        /// <summary>
        /// Logger instance
        /// </summary>
        private ILogger _logger;

        /// <summary>
        /// Signal used to wake the background processing thread
        /// </summary>
        private AutoResetEvent _activitySignal = new AutoResetEvent(false);

        /// <summary>
        /// Pending requests per destination
        /// </summary>
        private Dictionary<string, DestinationRequests> _destinationRequests = new Dictionary<string, DestinationRequests>();

        /// <summary>
        /// Longest wait of the processing thread between passes when nothing sets _activitySignal;
        /// with 2000, a request that becomes due without a signal, such as a delayed retry, is
        /// picked up within about two seconds of its due time, plus whatever the previous pass
        /// spent.
        /// </summary>
        private int _activityIntervalMilliseconds = 2000;

        /// <summary>
        /// Seconds added to the current time to set RequestDue of a re-queued request in
        /// AddRetryRequest; 300 makes a failed request wait five minutes. The RetryDelaySeconds
        /// setter changes only this instance, so secondaries keep their own value.
        /// </summary>
        private int _retryDelaySeconds = 300;

        /// <summary>
        /// Scheduled operations
        /// </summary>
        private List<ScheduledOperation> _scheduledOperations = new List<ScheduledOperation>();

        /// <summary>
        /// Key under which global operations are queued
        /// </summary>
        private readonly Guid _globalOperationId = Guid.NewGuid();

        private List<int> PackageTypeFilters
        {
            get { return _packageTypeFilters; }
            set { _packageTypeFilters = value; }
        }

        /// <summary>
        /// True for the primary when its constructor found at most one distinct partition and so
        /// created no secondaries. A secondary returns false without reading the static list.
        /// </summary>
        private bool IsPrimaryContactMgrWithoutSecondary
        {
            get { return _isPrimaryContactMgr && _secondaryContactManagers.Count == 0; }
        }
        private bool IsPrimaryContactMgr
        {
            get { return _isPrimaryContactMgr; }
        }
        private bool IsSecondaryContactMgr
        {
            get { return !_isPrimaryContactMgr; }
        }
        #endregion

        #region Constructors and Intialization
        /// <summary>
        /// Constructor performs initial setup and creates secondary contact managers when partitions are used.
        /// Private to prevent calling it.
        /// </summary>
        /// <param name="IsPrimary">True for the primary contact manager</param>
        private ContactManager(bool IsPrimary)
        {
            // Only the primary reads configuration here; each secondary is built with false and
            // skips this whole block, which keeps the constructor from recursing.
            if (IsPrimary)
            {
                _isPrimaryContactMgr = true;

                // Log resolves its logger on first use and picks the name by IsPrimaryContactMgr,
                // so the flag has to be set before this first call for the primary to get the
                // default logger.
                Log.Info("Creating primary Contact Manager");

                // The static list is replaced on each primary construction, so after
                // ClearSingleton and a new Instance read, secondaries of the old primary are no
                // longer held here.
                _secondaryContactManagers = new List<ContactManager>();

                // Create secondary contact managers if required
                IList<PackageType> packageTypes = null;

                // GetConfigurationProvider and GetPersistenceContext throw when the factory
                // returns nothing, so a missing provider makes this constructor, and with it the
                // Instance getter, throw.
                IConfigurationPersistence configProvider = GetConfigurationProvider();

                using (IPersistenceContext connection = GetPersistenceContext())
                {
                    connection.OpenDBConnection();
                    packageTypes = configProvider.GetPackageTypes(connection);
                }

                // Collects distinct partition values in first-seen order, with null counted as its
                // own value. Example: types with partitions A, B, A and null give the list A, B,
                // null, so three secondaries are made below.
                IList<string> partitionList = new List<string>();
                foreach (PackageType pt in packageTypes)
                {
                    if (!partitionList.Contains(pt.Partition))
                    {
                        partitionList.Add(pt.Partition);
                    }
                }

                // With one distinct partition, or no package types at all, no secondaries exist
                // and the primary sends every pending outbound package itself.
                if (partitionList.Count > 1)
                {
                    _usesPartitions = true;

                    foreach (string partition in partitionList)
                    {
                        Log.Info("Creating secondary Contact Manager for partition {0}", partition != null ? partition : "(empty)");

                        // Secondaries are held only in the static list, not in _instance, so they
                        // are started, stopped and disposed through the primary's Start, Stop and
                        // Dispose.
                        ContactManager contactMgr = new ContactManager(false);

                        contactMgr._partition = partition;

                        contactMgr.PackageTypeFilters = new List<int>();

                        _secondaryContactManagers.Add(contactMgr);

                        // Each package type lands in the filter of the secondary for its own
                        // partition. Example: type 1 in A, type 2 in B and type 3 in A give A the
                        // filter [1, 3] and B the filter [2].
                        foreach (PackageType pt in packageTypes)
                        {
                            if (pt.Partition == partition)
                            {
                                contactMgr.PackageTypeFilters.Add(pt.PackageTypeId);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Getter for singleton variable
        /// </summary>
        public static ContactManager Instance
        {
            get
            {
                // The primary is built on first access, and its constructor reads package types
                // from persistence, so the first read of Instance can throw; a failed construction
                // leaves _instance null and the next read tries again.
                if (_instance == null)
                {
                   _instance = new ContactManager(true);
                }

                return _instance;
            }
        }

        /// <summary>
        /// Clear singleton variable
        /// </summary>
        public static void ClearSingleton()
        {
            // Dispose on the primary stops its thread and, through Stop, those of its secondaries;
            // clearing the field makes the next Instance read build a fresh primary with new
            // secondaries.
            if (_instance != null)
            {
                _instance.Dispose();
            }

            _instance = null;
        }
        #endregion

        #region Background processing control
        /// <summary>
        /// Get/Set ActivityIntervalMilliseconds
        /// </summary>
        public int ActivityIntervalMilliseconds
        {
            get { return _activityIntervalMilliseconds; }
            set { _activityIntervalMilliseconds = value; }
        }

        /// <summary>
        /// Get/Set Retry Delay in Seconds
        /// </summary>
        public int RetryDelaySeconds
        {
            get { return _retryDelaySeconds; }
            set { _retryDelaySeconds = value; }
        }

        /// <summary>
        /// Start background contacting operations
        /// </summary>
        public void Start()
        {
            Log.Info("Starting background processing thread");
        
            // The first Start loads persisted inbound retry packages into the queues, builds the
            // schedules and creates the notification provider; later Starts skip this.
            // RetrievePendingInboundRetryPackages rethrows, so a failure there leaves the flag
            // false and Start throws before any thread starts.
            if (!_initialDataLoaded)
            {
                RetrievePendingInboundRetryPackages();

                RefreshScheduledOperations();

                _notificationProvider = ProviderFactory.Instance.CreateProvider<INotificationProvider>();

                _initialDataLoaded = true;
            }

            // Stop disposes and clears the notification provider while the block above runs once,
            // so a Start after Stop recreates the provider here.
            if (_notificationProvider == null)
            {
                _notificationProvider = ProviderFactory.Instance.CreateProvider<INotificationProvider>();
            }

            // A previous Stop whose 10 second Join timed out leaves the old thread referenced with
            // the stop flag set; Start waits for it without a limit before making a new one, so it
            // does not begin a second loop while the old one still runs.
            if (_processingThread != null && _timeToStopProcessingThread)
            {
                _processingThread.Join();

                _processingThread = null;
            }

            // The stop flag is cleared before the thread starts so its loop condition holds on the
            // first check.
            if (_processingThread == null)
            {
                _processingThread = new Thread(new ThreadStart(ProcessingThreadProc));

                _timeToStopProcessingThread = false;

                _processingThread.Start();
            }

            // Secondaries start after the primary's own thread; each one does its own first-time
            // load of retries, schedules and notification provider.
            if (_isPrimaryContactMgr)
            {
                foreach (ContactManager contactMgr in _secondaryContactManagers)
                {
                    contactMgr.Start();
                }
            }
        }

        /// <summary>
        /// Stop background processing thread
        /// </summary>
        public void Stop()
        {
            // Only an instance whose thread reference is set disposes its providers and raises the
            // stop flag. The flag is read at the top of the thread's loop, so the thread ends
            // after any pass in progress and its wait of up to ActivityIntervalMilliseconds, since
            // this method does not set _activitySignal.
            if (_processingThread != null)
            {
                Log.Info("Stopping background processing thread");

                if (_currentProtocolProvider != null)
                {
                    _currentProtocolProvider.Dispose();

                    _currentProtocolProvider = null;
                }

                if (_notificationProvider != null)
                {
                    _notificationProvider.Dispose();

                    _notificationProvider = null;
                }

                _timeToStopProcessingThread = true;

                // The reference is cleared only when the thread ends within 10 seconds; otherwise
                // it stays set, with the stop flag true, for the next Start to join.
                if (_processingThread.Join(10000))
                {
                    _processingThread = null;
                }
            }

            // The cascade runs even when this instance had no thread, so Stop on the primary
            // reaches every secondary.
            if (_isPrimaryContactMgr)
            {
                foreach (ContactManager contactMgr in _secondaryContactManagers)
                {
                    contactMgr.Stop();
                }
            }
        }
        #endregion

        #region Public Operational Functions
        /// <summary>
        /// Request contacting of all destinations as soon as possible
        /// </summary>
        public bool ContactAllDestinations()
        {
            // Queues a ContactSingleDestination request into this instance's own queues for every
            // destination that has a protocol type; destinations without one are skipped. True is
            // returned on every path that does not throw.
            bool result = false;

            Log.Info("Contact all destinations requested");

            try
            {
                IConfigurationPersistence configProvider = GetConfigurationProvider();

                using (IPersistenceContext connection = GetPersistenceContext())
                {
                    connection.OpenDBConnection();

                    IList<PackageDestination> destinations = configProvider.GetPackageDestinations(connection);

                    foreach (PackageDestination destination in destinations)
                    {
                        if (destination.ProtocolTypeId != null)
                        {
                            OperationRequest contactRequest = new OperationRequest(OperationRequestType.ContactSingleDestination);
                            contactRequest.DestinationName = destination.DestinationName;
                            // The AddOperationRequest result is not checked here, unlike in
                            // ContactDestination, which logs a false result as an ignored
                            // duplicate.
                            contactRequest.AllowDuplicateRequests = false;
                            AddOperationRequest(contactRequest.DestinationName, contactRequest);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A persistence failure is logged and rethrown, so the signal is not set and
                // requests queued before the failure wait for the next timed pass.
                LogException("ContactAllDestinations", e);

                throw e;
            }

            // Wakes the processing thread at once instead of after the interval; the thread still
            // works a queue only when its NextRequestDue has come.
            _activitySignal.Set();

            result = true;

            return result;
        }

        /// <summary>
        /// Request contacting an individual destination as soon as possible
        /// </summary>
        public bool ContactDestination(string destinationName)
        {
            // Checks the name against configuration before queueing and returns false only for an
            // unknown name. Scheduled contacts call this on the processing thread itself, in which
            // case the signal set below makes that thread's next wait return at once.
            IConfigurationPersistence configProvider = GetConfigurationProvider();

            using (IPersistenceContext connection = GetPersistenceContext())
            {
                connection.OpenDBConnection();

                PackageDestination destination = configProvider.GetPackageDestinationByName(connection, destinationName);
                if (destination == null)
                {
                    Log.Error("Destination {0} not defined. Cannot submit contact request", destinationName);

                    return false;
                }
            }

            OperationRequest contactRequest = new OperationRequest(OperationRequestType.ContactSingleDestination);
            contactRequest.DestinationName = destinationName;
            contactRequest.AllowDuplicateRequests = false;

            // A false result is logged as an ignored duplicate; true is returned in both cases.
            if (AddOperationRequest(destinationName, contactRequest))
            {
                Log.Info("Contact {0} destination requested", destinationName);
            }
            else
            {
                Log.Info("Duplicate contact {0} destination request ignored", destinationName);
            }

            _activitySignal.Set();

            return true;
        }

        /// <summary>
        /// Request Purge Processing
        /// </summary>
        public bool RequestPurgeProcessing()
        {
            // Purge is a global operation: it is keyed by this instance's _globalOperationId
            // string, which GetDestinationRequest recognizes to mark the queue as global, and the
            // request itself is flagged as global too.
            OperationRequest purgeRequest = new OperationRequest(OperationRequestType.ExecutePurgeProcessing);
            purgeRequest.DestinationName = _globalOperationId.ToString();
            purgeRequest.AllowDuplicateRequests = false;
            purgeRequest.IsGlobalOperation = true;

            if (AddOperationRequest(purgeRequest.DestinationName, purgeRequest))
            {
                Log.Info("Purge processing requested");
            }
            else
            {
                Log.Info("Duplicate purge processing request ignored");
            }

            _activitySignal.Set();

            return true;
        }
        #endregion

        #region Processing Thread Functions
        /// <summary>
        /// Background thread procedure for handling connections
        /// </summary>
        private void ProcessingThreadProc()
        {
            while (!_timeToStopProcessingThread)
            {
                // Returns either when a request method sets the signal or when the interval runs
                // out; the result is ignored, so both cases run the same pass.
                _activitySignal.WaitOne(_activityIntervalMilliseconds, false);

                // process scheduled operations
                lock (_scheduledOperations)
                {
                    // One timestamp per pass, so every scheduled operation is compared against the
                    // same instant.
                    DateTime checkTime = DateTime.Now;

                    foreach (ScheduledOperation operation in _scheduledOperations)
                    {
                        TimeSpan elapseTime = checkTime - operation.LastCheckedTime;

                        // Each operation is asked IsTimeForContact at most once per 60 seconds,
                        // with LastCheckedTime moved forward before asking. Example: with passes
                        // every 2 seconds, an operation last checked 58 seconds ago is skipped,
                        // and one last checked 60 or more seconds ago is evaluated.
                        if (elapseTime.TotalSeconds >= 60)
                        {
                            operation.LastCheckedTime = checkTime;

                            if (operation.IsTimeForContact(checkTime, new TimeSpan(0, 0, 0)))
                            {
                                // This runs while the _scheduledOperations lock is held;
                                // ProcessScheduledOperation only queues a request through the
                                // public request methods, and the contact itself happens when the
                                // queue scan below finds that queue due.
                                ProcessScheduledOperation(operation);
                            }
                        }
                    }
                }

                // Due queues are gathered under the lock and worked after it is released, so the
                // network work below does not block threads adding requests.
                List<DestinationRequests> copyRequests = new List<DestinationRequests>();

                lock (_destinationRequests)
                {
                    DateTime checkTime = DateTime.Now;

                    foreach (DestinationRequests requests in _destinationRequests.Values)
                    {
                        // A queue is due when its NextRequestDue is at or before the timestamp
                        // taken for this scan.
                        if (requests.NextRequestDue <= checkTime)
                        {
                            copyRequests.Add(requests);
                        }
                    }
                }

                // Process all pending requests
                foreach (DestinationRequests requests in copyRequests)
                {
                    // Global queues, which hold purge requests, are worked only by the primary;
                    // RefreshScheduledOperations loads no purge schedule on a secondary.
                    if (!requests.IsGlobalOperation)
                    {
                        ProcessSingleDestination(requests);
                    }
                    else
                    {
                        if (_isPrimaryContactMgr)
                        {
                            ProcessGlobalRequests(requests);
                        }
                    }
                }

                copyRequests.Clear();
            }

            Log.Info("Processing thread ending");
        }

        /// <summary>
        /// Process a scheduled operation
        /// </summary>
        private void ProcessScheduledOperation(ScheduledOperation operation)
        {
            // Turns a due schedule into the same request a caller would make through
            // ContactDestination or RequestPurgeProcessing, so scheduled work goes through the
            // normal queue path and its duplicate handling.
            switch (operation.RequestType)
            {
                case OperationRequestType.ContactSingleDestination:
                    {
                        Log.Info("Time for scheduled contact with destination {0}:{1}", operation.DestinationId, operation.DestinationName);

                        ContactDestination(operation.DestinationName);
                    }
                    break;

                case OperationRequestType.ExecutePurgeProcessing:
                    {
                        Log.Info("Time for scheduled purge processing");

                        RequestPurgeProcessing();
                    }
                    break;

                default:
                    {
                        Log.Error("Unhandled scheduled operation type of {0}", operation);
                    }
                    break;
            }
        }

        /// <summary>
        /// Process Single Destination
        /// </summary>
        private void ProcessSingleDestination(DestinationRequests requests)
        {
            // Works one due destination queue: it checks the destination's configuration, opens a
            // new protocol provider and session, then removes and handles each queued request in
            // turn. destination and protocolProvider are declared here so the finally block can
            // end the session.
            PackageDestination destination = null;

            IProtocolProvider protocolProvider = null;

            try
            {
                // Close the current protocol provider if one is open
                if (_currentProtocolProvider != null)
                {
                    // A provider left in the field from earlier is disposed first, so the field
                    // holds at most the provider of the current session, which Stop and Dispose
                    // can also close.
                    _currentProtocolProvider.Dispose();

                    _currentProtocolProvider = null;
                }

                IConfigurationPersistence configProvider = GetConfigurationProvider();
                IPackagePersistence packageProvider = GetPackageProvider();

                using (IPersistenceContext connection = GetPersistenceContext())
                {
                    connection.OpenDBConnection();

                    // The destination is read fresh on every pass. A missing destination, protocol
                    // type or URL clears the whole queue with no retry, because RemoveAllRequests
                    // drops the requests instead of passing them to AddRetryRequest.
                    destination = configProvider.GetPackageDestinationByName(connection, requests.DestinationName);

                    if (destination == null)
                    {
                        Log.Error("Destination {0} not defined. Cannot contact now", requests.DestinationName);

                        RemoveAllRequests(requests);

                        return;
                    }

                    if (destination.ProtocolTypeId == null)
                    {
                        Log.Error("Cannot contact destination: {0}:{1}.  No Protocol provider defined", destination.DestinationId, destination.DestinationName);

                        RemoveAllRequests(requests);

                        return;
                    }

                    if (String.IsNullOrEmpty(destination.Url))
                    {
                        Log.Error("Cannot contact destination: {0}:{1}.  No URI defined", destination.DestinationId, destination.DestinationName);

                        RemoveAllRequests(requests);

                        return;
                    }

                    Log.Info("Contacting destination: {0}:{1} at {2}; Request count: {3}", destination.DestinationId, destination.DestinationName, destination.Url, requests.Requests.Count);

                    // open a new protocol provider
                    protocolProvider = GetProtocolProvider((int)destination.ProtocolTypeId, configProvider, connection);

                    if (protocolProvider == null)
                    {
                        throw new NullReferenceException("Could not create Protocol Provider");
                    }

                    // Publishing the provider in the field lets Stop or Dispose close it while the
                    // session runs; the finally block disposes it and clears the field afterwards.
                    _currentProtocolProvider = protocolProvider;

                    Sender sender = configProvider.GetSender(connection);

                    // A missing sender id throws to the outer catch before any request is removed,
                    // so the queue stays as it was for a later pass.
                    if ((sender == null) || String.IsNullOrEmpty(sender.SenderId))
                    {
                        throw new InvalidOperationException("Sender Id has not been set");
                    }

                    RemoteSessionSettings sessionSettings = new RemoteSessionSettings();

                    sessionSettings.SenderId = sender.SenderId;
                    // The Uri constructor throws on a malformed URL; that also reaches the outer
                    // catch with the queue untouched.
                    sessionSettings.DestinationAddress = new Uri(destination.Url);
                    sessionSettings.DestinationName = destination.DestinationName;

                    Log.Info("Initiating session with destination: {0}:{1} at {2}", destination.DestinationId, destination.DestinationName, destination.Url);

                    // A failed or throwing session start moves every queued request to
                    // AddRetryRequest, which re-queues only those with retries left,
                    // RetryDelaySeconds ahead; the exception then goes on to the outer catch for
                    // logging.
                    try
                    {
                        // open a protocol session
                        if (!protocolProvider.InitiateSession(sessionSettings))
                        {
                            throw new InvalidOperationException(String.Format("Error calling InitiateSession for {0}", sessionSettings.DestinationAddress));
                        }

                        // The destination's timestamp is updated only after the session opened.
                        configProvider.UpdatePackageDestinationTimestamp(connection, destination.DestinationId);
                    }
                    catch (Exception ex)
                    {
                        foreach (OperationRequest request in requests.Requests)
                        {
                            requests.RemoveRequest(request);

                            AddRetryRequest(destination, request);
                        }

                        throw ex;
                    }

                    // Each request is removed from the queue when its turn comes, before it is
                    // handled, so a request that fails comes back only through AddRetryRequest.
                    IList<OperationRequest> copyRequests = requests.Requests;

                    Log.Info("Processing {0} requests for destination {1}:{2}", copyRequests.Count, destination.DestinationId, destination.DestinationName);

                    foreach (OperationRequest request in copyRequests)
                    {
                        Log.Info("Processing {0} request for destination {1}:{2}", request.RequestType, destination.DestinationId, destination.DestinationName);

                        // Remove the request since we are processing it
                        RemoveOperationRequest(requests, request);

                        // Both handlers catch their own exceptions, so one failing request does
                        // not stop the others; a request of any other type is removed and dropped.
                        switch (request.RequestType)
                        {
                            case OperationRequestType.ContactSingleDestination:
                                {
                                    ProcessContactSingleDestinationRequest(destination, protocolProvider, packageProvider, connection, sessionSettings, request);
                                }
                                break;

                            case OperationRequestType.ExecutePackageProcessor:
                                {
                                    ProcessExecutePackageProcessorRequest(destination, protocolProvider, packageProvider, connection, sessionSettings, request);
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Errors reaching here are only logged; requests not yet removed stay queued for a
                // later pass.
                LogException("ProcessSingleDestination", exception);
            }
            finally
            {
                // protocolProvider is set only after destination passed its checks, so destination
                // is non-null when logged here.
                if (protocolProvider != null)
                {
                    Log.Info("Ending session with destination: {0}:{1} at {2}", destination.DestinationId, destination.DestinationName, destination.Url);

                    // close the current protocol provider
                    protocolProvider.Dispose();

                    _currentProtocolProvider = null;
                }
            }
        }
        /// <summary>
        /// Process Contact Single Destination Request
        /// </summary>
        private void ProcessContactSingleDestinationRequest(PackageDestination destination, IProtocolProvider protocolProvider, IPackagePersistence packageProvider, IPersistenceContext context, RemoteSessionSettings session, OperationRequest operationRequest)
        {
            // Outbound packages go first; an exception while sending skips inbound retrieval for
            // this pass and hands the whole contact request to AddRetryRequest.
            try
            {
                Log.Info("Sending all packages to destination: {0}:{1} at {2}", destination.DestinationId, destination.DestinationName, destination.Url);

                // process all pending outbound packages for the destination
                SendAllPackages(packageProvider, context, destination, protocolProvider, session, operationRequest);

                Log.Info("Retrieving all packages from destination: {0}:{1} at {2}", destination.DestinationId, destination.DestinationName, destination.Url);

                // process all pending inbound packages from the destination
                GetAllMessages(packageProvider, context, destination, protocolProvider, session, operationRequest);
            }
            catch (Exception exception)
            {
                LogException("ContactSingleDestination operation", exception);

                AddRetryRequest(destination, operationRequest);
            }
        }

        /// <summary>
        /// Process ExecutePackageProcessor Request
        /// </summary>
        private void ProcessExecutePackageProcessorRequest(PackageDestination destination, IProtocolProvider protocolProvider, IPackagePersistence packageProvider, IPersistenceContext context, RemoteSessionSettings session, OperationRequest operationRequest)
        {
            // Reruns the package processor for a queued system package, then tells the partner the
            // outcome with a status-update-only GetMessage and expects StatusUpdateComplete back.
            // Retries are arranged inside InvokePackageProcessor, so this catch only logs.
            PackageProcessorResponse response = null;

            try
            {
                // Requests of this type come from InvokePackageProcessorRetryHandler and
                // RetrievePendingInboundRetryPackages, both of which build PackageOperationRequest
                // objects carrying the package.
                PackageOperationRequest request = operationRequest as PackageOperationRequest;

                if (request == null)
                {
                    throw new InvalidOperationException(String.Format("Expected request to be Type PackageOperationRequest but wasn't: {0}, {1}", operationRequest.RequestType, operationRequest.Id));
                }

                if (request.Package == null)
                {
                    throw new NullReferenceException(String.Format("Package must not be null for request {0}, {1}", operationRequest.RequestType, operationRequest.Id));
                }

                response = InvokePackageProcessor(request.Package, destination, protocolProvider, session, operationRequest);

                // A null response means the package is not a system package or has an empty
                // payload, and then no status is sent back.
                if (response != null)
                {
                    // send GetMessage request again to update the status to the partner
                    GetMessageRequest getRequest = new GetMessageRequest(session.SenderId);

                    getRequest.IsPrimaryContactMgr = _isPrimaryContactMgr;
                    getRequest.UsesPartitions = _usesPartitions;
                    getRequest.Partition = _partition;

                    // These LastRetrieved fields carry the processor's result for the package, the
                    // same fields GetAllMessages uses to acknowledge retrieved messages.
                    getRequest.LastRetrievedMessageId = response.PackageId;
                    getRequest.LastRetrievedMessageMessage = response.Message;
                    getRequest.LastRetrievedMessageReceiptId = response.ReceiptId;
                    getRequest.LastRetrievedMessageStatus = response.Status;
                    getRequest.IsStatusUpdateOnly = true;

                    GetMessageResponse getResponse = protocolProvider.GetMessage(getRequest);

                    if (getResponse == null)
                    {
                        throw new InvalidOperationException(String.Format("Error calling GetMessage for {0}. No response object returned.", session.DestinationAddress));
                    }

                    if (getResponse.Status != PackageStatusType.StatusUpdateComplete)
                    {
                        throw new InvalidOperationException(String.Format("Unexpected status of {0} returned from GetMessage for {1}", getResponse.Status, session.DestinationAddress));
                    }
                }
            }
            catch (Exception exception)
            {
                LogException("ProcessExecutePackageProcessorRequest", exception);
            }
        }

        /// <summary>
        /// Process Global requests
        /// </summary>
        private void ProcessGlobalRequests(DestinationRequests requests)
        {
            // Works the primary's global queue: each request is removed before it runs, only purge
            // requests are acted on and others are dropped. Errors are logged and not retried.
            try
            {
                IList<OperationRequest> copyRequests = requests.Requests;

                Log.Info("Processing {0} global system requests", copyRequests.Count);

                foreach (OperationRequest request in copyRequests)
                {
                    Log.Info("Processing {0} global system request", request.RequestType);

                    // Remove the request since we are processing it
                    RemoveOperationRequest(requests, request);

                    switch (request.RequestType)
                    {
                        case OperationRequestType.ExecutePurgeProcessing:
                            {
                                Log.Info("Starting purge processing");

                                // The purge processor comes from the factory for each request;
                                // when none is defined only a warning is logged.
                                IPurgeProcessor purgeProcessor = ProviderFactory.Instance.CreateProvider<IPurgeProcessor>();

                                if (purgeProcessor != null)
                                {
                                    purgeProcessor.PurgeProcessing();
                                }
                                else
                                {
                                    Log.Warn("IPurgeProcessor not defined. No purge processing executed");
                                }
                            }
                            break;
                    }
                }
            }
            catch (Exception exception)
            {
                LogException("ProcessGlobalRequests", exception);
            }
        }

        /// <summary>
        /// Send all pending outbound packages
        /// </summary>
        private void SendAllPackages(IPackagePersistence packageProvider, IPersistenceContext context, PackageDestination destination, IProtocolProvider protocolProvider, RemoteSessionSettings session, OperationRequest operationRequest)
        {
            // Filters this destination's pending outbound packages by role. A primary with
            // secondaries keeps only system packages; a secondary skips system packages and keeps
            // non-system ones whose type id is in its filter or is null; a primary without
            // secondaries keeps all. Example: with A=[1, 3] and B=[2], a type 3 package is sent by
            // A's secondary, a system package by the primary, and a package without a type id
            // passes the filters of both A and B.
            IList<Package> allPackages = null;
            IList<Package> packages = new List<Package>();
            allPackages = packageProvider.GetOutboundPackages(context, PackageStatusType.Pending, destination.DestinationId);

            foreach (Package package in allPackages)
            {
                bool shouldSkip = false;

                if (_isPrimaryContactMgr && _secondaryContactManagers.Count > 0)
                {
                    if (!package.IsSystemPackage)
                    {
                        shouldSkip = true;
                    }
                }
                else if (!_isPrimaryContactMgr)
                {
                    if (package.IsSystemPackage)
                    {
                        shouldSkip = true;
                    }
                    else
                    {
                        if (package.PackageTypeId != null)
                        {
                            if (!PackageTypeFilters.Contains((int)package.PackageTypeId))
                            {
                                shouldSkip = true;
                            }
                        }
                    }
                }

                if (!shouldSkip)
                {
                    packages.Add(package);
                }
            }

            Log.Info("Sending {0} packages to destination: {1}:{2}", packages.Count, destination.DestinationId, destination.DestinationName);

            foreach (Package package in packages)
            {
                // Only Message and File payloads are sent; a package with another payload type is
                // left untouched. A SendMessage exception is not caught here and ends the loop, so
                // the caller queues a retry of the contact request.
                switch (package.PayloadTypeId)
                {
                    case PayloadType.Message:
                        {
                            SendMessageRequest sendMessageRequest = new SendMessageRequest(session.SenderId, package);

                            sendMessageRequest.IsPrimaryContactMgr = _isPrimaryContactMgr;
                            sendMessageRequest.UsesPartitions = _usesPartitions;
                            sendMessageRequest.Partition = _partition;

                            // Both message and file sends set IsEncrypted to true.
                            sendMessageRequest.IsEncrypted = true;

                            Log.Info("Sending package {0} PayloadType {1} to destination: {2}:{3}", sendMessageRequest.Package.PackageId, sendMessageRequest.Package.PayloadTypeId, destination.DestinationId, destination.DestinationName);

                            SendMessageResponse sendMessageResponse = protocolProvider.SendMessage(sendMessageRequest);

                            Log.Info("Sent package {0} PayloadType {1} to destination: {2}:{3} - Status: {4} ReceiptId: {5}", sendMessageRequest.Package.PackageId, sendMessageRequest.Package.PayloadTypeId, destination.DestinationId, destination.DestinationName, sendMessageResponse.Status, sendMessageResponse.ReceiptId);

                            // The partner's status is merged with the package's current status in
                            // UpdatePackageOutboundStatus before it is stored.
                            UpdatePackageOutboundStatus(context, packageProvider, package, destination, sendMessageResponse.Status, sendMessageResponse.Message, sendMessageResponse.ReceiptId);

                        }
                        break;

                    case PayloadType.File:
                        {
                            try
                            {
                                SendFileRequest sendFileRequest = new SendFileRequest();

                                sendFileRequest.PackageId = package.PackageId;
                                sendFileRequest.PackageTypeName = package.PackageTypeName;
                                sendFileRequest.FileName = package.PayloadPath;
                                sendFileRequest.IsCompressed = package.IsCompressionRequested;
                                sendFileRequest.IsEncrypted = true;

                                Log.Info("Sending file: {0} for package {1}, PayloadType {2} to destination: {3}:{4} - compression: {5}", sendFileRequest.FileName, sendFileRequest.PackageId, package.PayloadTypeId, destination.DestinationId, destination.DestinationName, sendFileRequest.IsCompressed);

                                // The stopwatch only feeds the elapsed send time into the log line
                                // below.
                                System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
                                stopwatch.Start();

                                SendFileResponse sendFileResponse = protocolProvider.SendFile(sendFileRequest);

                                stopwatch.Stop();

                                Log.Info("Sent file: {0} for package {1}, PayloadType {2} to destination: {3}:{4} - Status: {5} ReceiptId: {6} - Elapsed time: {7}", sendFileRequest.FileName, sendFileRequest.PackageId, package.PayloadTypeId, destination.DestinationId, destination.DestinationName, sendFileResponse.Status, sendFileResponse.ReceiptId, stopwatch.Elapsed);

                                UpdatePackageOutboundStatus(context, packageProvider, package, destination, sendFileResponse.Status, sendFileResponse.Message, sendFileResponse.ReceiptId);
                            }
                            catch (Exception ex)
                            {
                                // A failed file send sets the package back to Pending with the
                                // exception text and an empty receipt, then rethrows, which ends
                                // sending for this pass and, through the caller, queues a retry of
                                // the contact.
                                LogException("SendFile", ex);

                                // Update status and rethrow the exception
                                UpdatePackageOutboundStatus(context, packageProvider, package, destination, PackageStatusType.Pending, ex.Message, Guid.Empty);
                                throw ex;
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Update package outbound status
        /// </summary>
        private void UpdatePackageOutboundStatus(IPersistenceContext context, IPackagePersistence packageProvider, Package package, PackageDestination destination, PackageStatusType status, string message, Guid receiptId)
        {
            // The stored status comes from Package.TranslateDestinationStatus, given the package's
            // current status and the partner's reported one. The update runs in its own
            // transaction scope, and the notification, when a provider exists, is sent after
            // Complete with the translated status.
            PackageStatusType newStatus = Package.TranslateDestinationStatus(package.Status, status);

            using (PersistenceTransactionScope tran = context.CreateTransactionScope())
            {
                packageProvider.UpdatePackageOutboundStatus(context, package.PackageId, destination.DestinationId, newStatus, message, receiptId);

                tran.Complete();
            }

            if (_notificationProvider != null)
            {
                _notificationProvider.OnPackageStatusChange(new StatusNotificationRequest(package.PackageId, PackageInfoDirection.Outbound, destination.DestinationName, newStatus, DateTime.Now));
            }
        }

        /// <summary>
        /// Get all pending inbound messages
        /// </summary>
        private void GetAllMessages(IPackagePersistence packageProvider, IPersistenceContext context, PackageDestination destination, IProtocolProvider protocolProvider, RemoteSessionSettings session, OperationRequest operationRequest)
        {
            // Pulls inbound messages one at a time with a single reused GetMessageRequest: the
            // handlers write the last message's id, receipt and status into it, so each following
            // call acknowledges the previous message while asking for the next.
            Log.Info("Retrieving messages from destination: {0}:{1}", destination.DestinationId, destination.DestinationName);

            GetMessageRequest getMessageRequest = new GetMessageRequest(session.SenderId);

            getMessageRequest.IsPrimaryContactMgr = _isPrimaryContactMgr;
            getMessageRequest.UsesPartitions = _usesPartitions;
            getMessageRequest.Partition = _partition;

            bool keepGoing = true;

            while (keepGoing)
            {
                GetMessageResponse getMessageResponse = protocolProvider.GetMessage(getMessageRequest);

                // A null response throws to ProcessContactSingleDestinationRequest, which queues a
                // retry of the contact request.
                if (getMessageResponse == null)
                {
                    throw new InvalidOperationException(String.Format("Error calling GetMessage for {0}. No response object returned.", session.DestinationAddress));
                }

                if (getMessageResponse.Package != null)
                {
                    Log.Info("Retrieved message {0} from destination: {1}:{2}", getMessageResponse.Package.PackageId, destination.DestinationId, destination.DestinationName);
                }

                // NotSupported and NoPendingMessages end the loop normally; RetrievalError ends it
                // and queues a retry of the contact request. Any other status with a package hands
                // the package on by IsSystemPackage; with no package, the same request is sent
                // again unchanged.
                switch (getMessageResponse.Status)
                {
                    case PackageStatusType.NotSupported:
                    case PackageStatusType.NoPendingMessages:
                        keepGoing = false;

                        Log.Info("No additional messages from destination: {0}:{1}", destination.DestinationId, destination.DestinationName);
                        break;

                    case PackageStatusType.RetrievalError:
                        keepGoing = false;

                        Log.Error("RetrievalError from GetMessage - Destination: {0}; {1}, Dest Message: {2}", destination.DestinationName, destination.Url, getMessageResponse.Message);

                        AddRetryRequest(destination, operationRequest);
                        break;

                    default:
                        if (getMessageResponse.Package != null)
                        {
                            if (getMessageResponse.Package.IsSystemPackage)
                            {
                                ProcessNewSystemMessage(packageProvider, context, destination, protocolProvider, session, getMessageRequest, getMessageResponse, operationRequest);
                            }
                            else
                            {
                                ReceiveNewMessage(packageProvider, context, destination, getMessageRequest, getMessageResponse, operationRequest);
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Receive New Message
        /// </summary>
        private void ReceiveNewMessage(IPackagePersistence packageProvider, IPersistenceContext context, PackageDestination destination, GetMessageRequest getRequest, GetMessageResponse response, OperationRequest operationRequest)
        {
            // Stores a non-system message as ReceiveSucceeded with its SenderId set to the
            // destination name; RetrievePendingInboundRetryPackages likewise looks destinations up
            // by a package's SenderId. The insert runs in its own transaction scope, and the
            // receipt it returns drives the acknowledgement.
            Guid receiptId = Guid.Empty;

            using (PersistenceTransactionScope tran = context.CreateTransactionScope())
            {
                if (response.Package != null)
                {
                    response.Package.SenderId = destination.DestinationName;
                    response.Package.Status = PackageStatusType.ReceiveSucceeded;

                    receiptId = packageProvider.ReceivePackage(context, response.Package);
                }

                tran.Complete();
            }

            // The acknowledgement fields are set only when the store returned a receipt.
            if (receiptId != Guid.Empty)
            {
                Log.Info("Acknowledging receipt of message {0} from destination: {1}:{2} with receipt {3}", response.Package.PackageId, destination.DestinationId, destination.DestinationName, receiptId);

                // subsequent calls to get messages must pass in the receipt id in the request
                getRequest.LastRetrievedMessageId = response.Package.PackageId;
                getRequest.LastRetrievedMessageReceiptId = receiptId;
                getRequest.LastRetrievedMessageStatus = PackageStatusType.ReceiveSucceeded;
                // Clears any text left on this reused request by an earlier system-message
                // acknowledgement.
                getRequest.LastRetrievedMessageMessage = String.Empty;
            }

            // The notification is sent whether or not a receipt was returned.
            if (_notificationProvider != null)
            {
                _notificationProvider.OnPackageStatusChange(new StatusNotificationRequest(response.Package.PackageId, PackageInfoDirection.Inbound, destination.DestinationName, PackageStatusType.ReceiveSucceeded, DateTime.Now));
            }
        }

        /// <summary>
        /// Process System Message
        /// </summary>
        private void ProcessNewSystemMessage(IPackagePersistence packageProvider, IPersistenceContext context, PackageDestination destination, IProtocolProvider protocolProvider, RemoteSessionSettings session, GetMessageRequest getRequest, GetMessageResponse getResponse, OperationRequest operationRequest)
        {
            // Runs the package processor for a system message and records its outcome in the
            // shared GetMessageRequest, so the next GetMessage in GetAllMessages reports it to the
            // partner.
            PackageProcessorResponse processorResponse = null;

            try
            {
                getRequest.LastRetrievedMessageId = getResponse.Package.PackageId;

                processorResponse = InvokePackageProcessor(getResponse.Package, destination, protocolProvider, session, operationRequest);

                // subsequent calls to get messages must pass in the receipt id in the request
                if (processorResponse != null)
                {
                    getRequest.LastRetrievedMessageStatus = processorResponse.Status;
                    getRequest.LastRetrievedMessageReceiptId = processorResponse.ReceiptId;
                    getRequest.LastRetrievedMessageMessage = processorResponse.Message;
                }
            }
            catch (Exception exception)
            {
                // If the processor call failed, the partner is told ProcessingError with an empty
                // receipt and the exception text, unless a processor response was already in hand,
                // whose status and receipt are then used.
                LogException("ProcessNewSystemMessage", exception);

                getRequest.LastRetrievedMessageMessage = exception.Message;

                // See if we have a processor response we can use for status and receipt id
                if (processorResponse != null)
                {
                    getRequest.LastRetrievedMessageStatus = processorResponse.Status;
                    getRequest.LastRetrievedMessageReceiptId = processorResponse.ReceiptId;
                }
                else
                {
                    getRequest.LastRetrievedMessageStatus = PackageStatusType.ProcessingError;
                    getRequest.LastRetrievedMessageReceiptId = Guid.Empty;
                }
            }
        }

        /// <summary>
        /// Invoke Package Processor
        /// </summary>
        private PackageProcessorResponse InvokePackageProcessor(Package package, PackageDestination destination, IProtocolProvider protocolProvider, RemoteSessionSettings session, OperationRequest operationRequest)
        {
            // The response is prefilled with the package id and ProcessingError, so an early
            // return after this point, such as a processor type the factory cannot create, reports
            // an error. A message without a ProcessorType also returns this prefilled response.
            PackageProcessorResponse response = new PackageProcessorResponse();
            MessageBase message = null;

            try
            {
                response.PackageId = package.PackageId;
                response.Status = PackageStatusType.ProcessingError;

                // All packages must be system packages
                if (!package.IsSystemPackage)
                {
                    // Non-system packages and empty payloads return null; callers then leave the
                    // status fields alone.
                    return null;
                }

                if (String.IsNullOrEmpty(package.Payload))
                {
                    return null;
                }

                // Desserialize is used as named; a null result throws into the catch below, which
                // asks for a retry.
                message = MessageBase.Desserialize(package.Payload);

                if (message == null)
                {
                    throw new NullReferenceException(String.Format("Unable to deserialize system message for package {0} from destination {1}", package.PackageId, destination.DestinationName));
                }

                // See if the message indicates a package processor should be invoked
                Type processorType = message.ProcessorType;
                if (processorType != null)
                {
                    // The processor type named by the message is created through the factory; a
                    // result that is not an IPackageProcessor counts as not created.
                    IPackageProcessor packageProcessor = ProviderFactory.Instance.CreateProvider(processorType) as IPackageProcessor;

                    if (packageProcessor == null)
                    {
                        Log.Error("Unable to create package processor {0} for package {1}", processorType.Name, package.PackageId);

                        return response;
                    }

                    Log.Info("Invoking package processor {0} for package {1} from destination: {2}:{3}", packageProcessor.GetType().Name, package.PackageId, destination.DestinationId, destination.DestinationName);

                    PackageProcessorRequest request = new PackageProcessorRequest(package, destination);
                    request.SystemMessage = message;
                    request.ProtocolProvider = protocolProvider;
                    request.SessionSettings = session;
                    // Retry details from the queued request are passed on, with IsRetryRequest
                    // true whenever RetryCount is above zero.
                    request.IsRetryRequest = (operationRequest.RetryCount > 0);
                    request.RetryCount = operationRequest.RetryCount;
                    request.InitialRetryCount = operationRequest.InitialRetryCount;

                    response = packageProcessor.ProcessPackage(request);

                    Log.Info("Invoked package processor {0} for package {1} from destination: {2}:{3}, Status: {4}", packageProcessor.GetType().Name, package.PackageId, destination.DestinationId, destination.DestinationName, response.Status);

                    // A processor asking for a retry goes to the retry handler and no notification
                    // is sent; otherwise a request whose RetryCount is above zero clears the
                    // package's stored retry count, and the final status is notified.
                    if (response.RetryRequired)
                    {
                        // Possibly add a retry request
                        InvokePackageProcessorRetryHandler(package, destination, operationRequest, message, true);
                    }
                    else
                    {
                        // if this is a retry, remove any existing retry fields for inbound packages
                        if (operationRequest.RetryCount > 0)
                        {
                            InvokePackageProcessorRetryHandler(package, destination, operationRequest, message, false);
                        }

                        if (_notificationProvider != null)
                        {
                            _notificationProvider.OnPackageStatusChange(new StatusNotificationRequest(package.PackageId, PackageInfoDirection.Inbound, destination.DestinationName, response.Status, DateTime.Now));
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Any failure, including deserialization, becomes a ProcessingError response with
                // the exception text and a retry request; message may still be null here. An
                // exception from the retry handler's persistence call escapes this catch to the
                // caller.
                LogException("InvokePackageProcessor", exception);

                response.PackageId = package.PackageId;
                response.Message = exception.Message;
                response.Status = PackageStatusType.ProcessingError;

                InvokePackageProcessorRetryHandler(package, destination, operationRequest, message, true);
            }

            return response;
        }

        /// <summary>
        /// Handle retry operation for package processor invocation
        /// </summary>
        private void InvokePackageProcessorRetryHandler(Package package, PackageDestination destination, OperationRequest operationRequest, MessageBase message, bool retryNeeded)
        {
            // For a retry, an existing PackageOperationRequest of the processor type is reused so
            // its RetryCount keeps counting down; otherwise a new one is built. After
            // AddRetryRequest the resulting count is stored on the package so a restart can reload
            // it. Example: a reused request with RetryCount 3 becomes 2, is queued
            // RetryDelaySeconds ahead and the package is stored with 2; with RetryCount 1 it
            // becomes 0, is not queued and 0 is stored.
            if (retryNeeded)
            {
                PackageOperationRequest processorRequest = null;

                if (operationRequest.RequestType == OperationRequestType.ExecutePackageProcessor && operationRequest is PackageOperationRequest)
                {
                    processorRequest = operationRequest as PackageOperationRequest;
                }
                else
                {
                    processorRequest = new PackageOperationRequest(OperationRequestType.ExecutePackageProcessor);
                }

                // Only save a request if it's a retry request
                processorRequest.DestinationName = destination.DestinationName;
                processorRequest.Package = package;
                processorRequest.SystemMessage = message;

                AddRetryRequest(destination, processorRequest);

                if (processorRequest.RetryCount > 0)
                {
                    if (package != null)
                    {
                        // Update the package with new retry count and time
                        UpdateInboundPackageRetryCount(package.PackageId, processorRequest.RetryCount);
                    }
                }
                else
                {
                    if (package != null)
                    {
                        // Update the package with no retry count
                        UpdateInboundPackageRetryCount(package.PackageId, 0);
                    }
                }
            }
            else
            {
                // No retry is needed, so the package's stored retry count is reset to 0.
                if (package != null)
                {
                    // Update the package with no retry count
                    UpdateInboundPackageRetryCount(package.PackageId, 0);
                }
            }
        }

        /// <summary>
        /// Add retry request
        /// </summary>
        private void AddRetryRequest(PackageDestination destination, OperationRequest request)
        {
            // Counts retries down and re-queues with a delay. Example with InitialRetryCount 3 and
            // RetryCount 0: the first failure sets RetryCount to 3 and queues; later failures give
            // 2 and 1, each queued; the next gives 0 and logs REQUEST FAILED without queuing. A
            // request with neither count positive is dropped without a log.
            if (request.RetryCount > 0)
            {
                request.RetryCount--;

                if (request.RetryCount > 0)
                {
                    // RequestDue lies RetryDelaySeconds ahead; with 300, a request failing now is
                    // due five minutes later.
                    request.RequestDue = DateTime.Now + new TimeSpan(0, 0, _retryDelaySeconds);

                    Log.Warn("Retry count {0} on {1} request for destination: {2}:{3} at {4}; RequestDue: {5}",
                        request.RetryCount, request.RequestType.ToString(), destination.DestinationId, destination.DestinationName, destination.Url, request.RequestDue);

                    AddOperationRequest(request.DestinationName, request);
                }
                else
                {
                    Log.Error("REQUEST FAILED: No retries remaining on {0} request for destination: {1}:{2} at {3}",
                        request.RequestType.ToString(), destination.DestinationId, destination.DestinationName, destination.Url);
                }
            }
            else if (request.InitialRetryCount > 0)
            {
                // A first failure starts the countdown at InitialRetryCount instead of
                // decrementing.
                request.RetryCount = request.InitialRetryCount;

                request.RequestDue = DateTime.Now + new TimeSpan(0, 0, _retryDelaySeconds);

                Log.Warn("Retry count {0} on {1} request for destination: {2}:{3} at {4}; RequestDue: {5}",
                    request.RetryCount, request.RequestType.ToString(), destination.DestinationId, destination.DestinationName, destination.Url, request.RequestDue);

                AddOperationRequest(request.DestinationName, request);
            }
        }

        /// <summary>
        /// Update inbound package retry count
        /// </summary>
        private void UpdateInboundPackageRetryCount(Guid packageId, int retryCount)
        {
            // Opens its own connection and transaction scope rather than using a session's
            // context. A false return only warns; exceptions are logged and rethrown, which makes
            // Start throw when reached from RetrievePendingInboundRetryPackages.
            try
            {
                IPackagePersistence packageProvider = GetPackageProvider();

                using (IPersistenceContext connection = GetPersistenceContext())
                {
                    connection.OpenDBConnection();

                    using (PersistenceTransactionScope transaction = connection.CreateTransactionScope())
                    {
                        bool ret = packageProvider.UpdatePackageInboundRetryStatus(connection, packageId, retryCount);

                        if (!ret)
                        {
                            Log.Warn("Unable to update retry count to {0} for package {1}", retryCount, packageId);
                        }

                        transaction.Complete();
                    }
                }
            }
            catch (Exception exception)
            {
                LogException("UpdateInboundPackageRetryCount", exception);

                throw exception;
            }
        }

        /// <summary>
        /// Retrieve all pending inbound retry packages from the persistent message store
        /// </summary>
        private void RetrievePendingInboundRetryPackages()
        {
            // Rebuilds processor retry requests from packages the store returns as inbound
            // retries. Each package's destination is found by its SenderId, and its stored count
            // is passed through AddRetryRequest. Example: a stored count of 3 is queued with 2,
            // RetryDelaySeconds ahead; a stored 1 becomes 0, is not queued and the stored count is
            // reset to 0. Packages whose destination is not found are only logged.
            try
            {
                IPackagePersistence packageProvider = GetPackageProvider();
                IConfigurationPersistence configProvider = GetConfigurationProvider();

                using (IPersistenceContext connection = GetPersistenceContext())
                {
                    connection.OpenDBConnection();

                    List<Package> packages = packageProvider.GetInboundRetryPackages(connection);

                    foreach (Package package in packages)
                    {
                        PackageOperationRequest request = new PackageOperationRequest(OperationRequestType.ExecutePackageProcessor);

                        // Need the destination name so we can put the request in the correct list
                        PackageDestination destination = configProvider.GetPackageDestinationByName(connection, package.SenderId);

                        if (destination != null)
                        {
                            request.Package = package;
                            request.DestinationName = destination.DestinationName;

                            if (package.IsSystemPackage)
                            {
                                // Only system packages get a deserialized message for the
                                // processor.
                                request.SystemMessage = MessageBase.Desserialize(package.Payload);
                            }

                            request.RetryCount = package.RetryCount;

                            AddRetryRequest(destination, request);

                            if (request.RetryCount == 0)
                            {
                                UpdateInboundPackageRetryCount(package.PackageId, 0);
                            }
                            else
                            {
                                Log.Info("Processed persisted inbound retry package: {0} for {1}; Dest: {2}", package.PackageId, request.RequestType, request.DestinationName);
                            }
                        }
                        else
                        {
                            Log.Error("ProcessPendingInboundRetryPackages - Could not retrieve destination {0}", package.SenderId);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Logged and rethrown, so Start fails before starting the thread and can be called
                // again to repeat the load.
                LogException("ProcessPendingInboundRetryPackages", exception);

                throw exception;
            }
        }

        /// <summary>
        /// Refresh scheduled operations
        /// </summary>
        public void RefreshScheduledOperations()
        {
            // Rebuilds this instance's schedules from configuration and does not reach
            // secondaries. The old ScheduledOperation objects, with their LastCheckedTime, are
            // discarded. Errors are logged and swallowed, so the list keeps whatever was added
            // before the failure.
            Log.Info("Refreshing all destination contact schedules");

            try
            {
                lock (_scheduledOperations)
                {
                    _scheduledOperations.Clear();
                }

                IConfigurationPersistence configProvider = GetConfigurationProvider();

                using (IPersistenceContext connection = GetPersistenceContext())
                {
                    connection.OpenDBConnection();

                    IList<PackageDestination> destinations = configProvider.GetPackageDestinations(connection);

                    foreach (PackageDestination destination in destinations)
                    {
                        if (!String.IsNullOrEmpty(destination.ContactSchedule))
                        {
                            Log.Info("Contact schedule loaded for Destination {0}:{1} - {2}", destination.DestinationId, destination.DestinationName, destination.ContactSchedule);

                            // One ContactSingleDestination schedule per destination with a
                            // non-empty ContactSchedule.
                            ScheduledOperation operation = new ScheduledOperation(OperationRequestType.ContactSingleDestination, destination.DestinationId, destination.DestinationName, destination.ContactSchedule);

                            lock (_scheduledOperations)
                            {
                                _scheduledOperations.Add(operation);
                            }
                        }
                    }

                    // The purge schedule is loaded only on the primary, matching the processing
                    // loop, which works global queues only there.
                    if (IsPrimaryContactMgr)
                    {
                        LocalConfigurationOptions options = configProvider.GetLocalOptions(connection);

                        if ((options != null) && !String.IsNullOrEmpty(options.PurgeSchedule))
                        {
                            Log.Info("Purge processing schedule loaded - {0}", options.PurgeSchedule);

                            ScheduledOperation operation = new ScheduledOperation(OperationRequestType.ExecutePurgeProcessing, options.PurgeSchedule);

                            lock (_scheduledOperations)
                            {
                                _scheduledOperations.Add(operation);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                LogException("RefreshScheduledOperations", exception);
            }
        }
        #endregion

        #region Helper functions
        /// <summary>
        /// Retrieve specified protocol provider using the Factory pattern.
        /// Must have a parameterless constructor.
        /// </summary>
        private IProtocolProvider GetProtocolProvider(int protocolTypeId, IConfigurationPersistence configProvider, IPersistenceContext context)
        {
            // Builds a new provider instance for each session from the type name stored for the
            // protocol type id. Type.GetType with false returns null instead of throwing, and
            // GetConstructor(Type.EmptyTypes) finds only a public parameterless constructor; each
            // failure throws, so ProcessSingleDestination logs it and leaves the queue in place.
            IProtocolProvider protocolProvider = null;

            ProtocolProvider config = configProvider.GetProtocolProvider(context, protocolTypeId);

            if (config != null)
            {
                Type providerType = Type.GetType(config.ProviderTypeName, false);

                if (providerType == null)
                {
                    throw new NullReferenceException(String.Format("Unable to retrieve ProtocolProvider Type: {0}", config.ProviderTypeName));
                }

                System.Reflection.ConstructorInfo ci = providerType.GetConstructor(Type.EmptyTypes);
                if (ci == null)
                {
                    throw new InvalidOperationException(String.Format("Unable to retrieve constructor for ProtocolProvider Type: {0}", providerType.Name));
                }

                protocolProvider = ci.Invoke(new object[0]) as IProtocolProvider;
                if (protocolProvider == null)
                {
                    throw new InvalidOperationException(String.Format("ProtocolProvider Type {0} does not implement IProtocolProvider or unable to create", providerType.Name));
                }
            }
            else
            {
                throw new NullReferenceException(String.Format("Unable to retrieve ProtocolProvider for Id {0}", protocolTypeId));
            }

            return protocolProvider;
        }

        /// <summary>
        /// Retrieve Configuration Provider
        /// </summary>
        private IConfigurationPersistence GetConfigurationProvider()
        {
            // Each call asks the factory again; a null result throws, so callers of this and the
            // two helpers below need no null check.
            IConfigurationPersistence configProvider = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();

            if (configProvider == null)
            {
                throw new NullReferenceException("Unable to retrieve IConfigurationPersistence provider");
            }

            return configProvider;
        }

        /// <summary>
        /// Retrieve Package Provider
        /// </summary>
        private IPackagePersistence GetPackageProvider()
        {
            IPackagePersistence packageProvider = ProviderFactory.Instance.CreateProvider<IPackagePersistence>();

            if (packageProvider == null)
            {
                throw new NullReferenceException("Unable to retrieve IPackagePersistence provider");
            }

            return packageProvider;
        }

        /// <summary>
        /// Retrieve Persistence Context
        /// </summary>
        private IPersistenceContext GetPersistenceContext()
        {
            // Callers dispose the context with using after each unit of work.
            IPersistenceContext connection = ProviderFactory.Instance.CreateProvider<IPersistenceContext>();

            if (connection == null)
            {
                throw new NullReferenceException("Unable to retrieve IPersistenceContext provider");
            }

            return connection;
        }

        /// <summary>
        /// Get Destination Request
        /// </summary>
        private DestinationRequests GetDestinationRequest(string destinationName)
        {
            // Creates the queue on first use under the lock and marks it global when the key is
            // this instance's _globalOperationId string. Queues stay in the dictionary once made;
            // RemoveAllRequests only empties them.
            lock (_destinationRequests)
            {
                if (!_destinationRequests.ContainsKey(destinationName))
                {
                    _destinationRequests.Add(destinationName, new DestinationRequests(destinationName));

                    if (destinationName == _globalOperationId.ToString())
                    {
                        _destinationRequests[destinationName].IsGlobalOperation = true;
                    }
                }

                return _destinationRequests[destinationName];
            }
        }

        /// <summary>
        /// Add Operation Request
        /// </summary>
        private bool AddOperationRequest(string destinationName, OperationRequest request)
        {
            // Returns AddRequest's result, which ContactDestination and RequestPurgeProcessing log
            // as an ignored duplicate when false.
            DestinationRequests destination = GetDestinationRequest(destinationName);

            return destination.AddRequest(request);
        }

        /// <summary>
        /// Remove Operation Request
        /// </summary>
        private void RemoveOperationRequest(DestinationRequests requests, OperationRequest request)
        {
            if (requests != null)
            {
                requests.RemoveRequest(request);
            }
        }

        /// <summary>
        /// Remove All Requests
        /// </summary>
        private void RemoveAllRequests(DestinationRequests requests)
        {
            if (requests != null)
            {
                requests.ClearAllRequests();
            }
        }

        /// <summary>
        /// Retrieve the ILogger instance
        /// </summary>
        private ILogger Log
        {
            // Built on first use and fixed afterwards. The primary uses the default logger; a
            // secondary uses ContactManager_ plus its partition with spaces turned into
            // underscores, or empty when the partition is null or empty. Example: partition North
            // East gives ContactManager_North_East. A secondary must have _partition set before
            // its first log call, which the primary's constructor does.
            get
            {
                if (_logger == null)
                {
                    if (IsPrimaryContactMgr)
                    {
                        _logger = LoggingFactory.GetLogger();
                    }
                    else
                    {
                        string partition = !String.IsNullOrEmpty(_partition) ? _partition : "empty";

                        _logger = LoggingFactory.GetLogger("ContactManager_" + partition.Replace(' ', '_'));
                    }
                }

                return _logger;
            }
        }

        /// <summary>
        /// Log exception message and any inner exception messages
        /// </summary>
        private void LogException(string message, Exception exception)
        {
            // Example: a call named SendFile with exception text A wrapping an inner exception B
            // logs SendFile Exception:A InnerException:B.
            StringBuilder str = new StringBuilder(message);

            str.Append(" Exception:");
            str.Append(exception.Message);

            for (Exception inner = exception.InnerException; inner != null; inner = inner.InnerException)
            {
                str.Append(" InnerException:");
                str.Append(inner.Message);
            }

            Log.Error(str.ToString());
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Implement IDisposable Pattern
        /// </summary>
        public void Dispose()
        {
            // Closes a session provider even when no thread is running; Stop then ends the thread,
            // disposes the notification provider and cascades to secondaries.
            if (_currentProtocolProvider != null)
            {
                _currentProtocolProvider.Dispose();

                _currentProtocolProvider = null;
            }

            Stop();
        }
        #endregion
    }
}
