/*
 * Implements the package API as a WCF service: each dispatch operation checks the package, stamps
 * it with the configured sender id, checks any file payload on disk, and then hands it to the
 * IPackagePersistence provider inside a persistence context and transaction scope. The
 * file-for-pickup operations turn a file package into a system message carrying a serialized
 * MessageFileToDownload, while AcknowledgeInboundPackage updates an inbound package's status and
 * sends a MessagePackageStatus back using its sender id. Every public operation catches its
 * exceptions and passes them to FaultHelper.ThrowServiceFault with the operation name. Providers
 * and contexts are created per call through ProviderFactory; the only instance state is the lazily
 * created logger.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using Melbevia.Connect.Messages;
using Melbevia.Connect.Persistence;
using Melbevia.Platform.Logging;
using Melbevia.Platform.WcfTransport;
using Melbevia.Platform.WcfTransport.Client;

namespace Melbevia.Connect.Services.Local
{
    /// <summary>
    /// The WCF service which provides the public API for operations on packages
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession,
                 ConcurrencyMode = ConcurrencyMode.Multiple,
                 UseSynchronizationContext = false)]
    public class PackageServices : IPackageServices
    {
        /// <summary>
        /// The only field, so calls running concurrently within one session share nothing else on
        /// the instance; filled on first use of Log.
        /// </summary>
        private ILogger _logger;

        //******************************************************************************************

        #region Dispatch Methods

        /// <summary>
        /// Dispatches a package to the destinations of its PackageType
        /// </summary>
        /// <param name="package">Package object containing information to dispatch</param>
        /// <returns>Boolean indicating success or failure</returns>
        public bool DispatchPackage(Package package)
        {
            var result = false;

            try
            {
                // A null package is raised as a NullReferenceException on purpose; the catch below
                // turns it into a service fault like every other failure in this try block.
                if (package == null)
                {
                    throw new NullReferenceException("Package cannot be null");
                }

                if (package.PackageId == Guid.Empty)
                {
                    throw new ArgumentException("PackageId must be assigned");
                }

                // Runs before any provider is fetched, so a missing sender id fails the call
                // first; it also overwrites whatever SenderId the caller sent with the configured
                // one.
                this.PreparePackageForDispatch(package);

                var packageProvider = ProviderFactory.Instance.CreateProvider<IPackagePersistence>();

                if (packageProvider == null)
                {
                    throw new NullReferenceException("Unable to get IPackagePersistence provider");
                }

                var configProvider = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();

                if (configProvider == null)
                {
                    throw new NullReferenceException("Unable to get IConfigurationPersistence provider");
                }

                // Call payload file processing here not in data provider
                this.FilePayloadDispatchProcessing(package, false);

                // The context and transaction are created only after the payload file check, so a
                // missing file or a File package with inline Payload fails without opening the
                // database.
                using (var context = ProviderFactory.Instance.CreateProvider<IPersistenceContext>())
                {
                    using (var transactionScope = context.CreateTransactionScope())
                    {
                        context.OpenDBConnection();

                        // The package type and its destinations are looked up only to validate
                        // them: an unknown type name or a type with zero destinations aborts
                        // before the persistence provider dispatches anything.
                        var packageType = configProvider.GetPackageType(context, package.PackageTypeName);

                        if (packageType == null)
                        {
                            throw new InvalidOperationException(string.Format("Could not retrieve PackageType:  {0}",
                                                             package.PackageTypeName));
                        }

                        var destinations = configProvider.GetPackageTypeDestinations(context, packageType.PackageTypeId);

                        if (destinations.Count == 0)
                        {
                            throw new InvalidOperationException(string.Format("No destinations for PackageType {0}. Unable to DispatchPackage", package.PackageTypeName));
                        }

                        // The provider's boolean is returned as is; unlike the file-for-pickup
                        // path, false is not turned into an exception and the transaction is still
                        // completed.
                        result = packageProvider.DispatchPackage(context, package);

                        // Reached only when every step above succeeded; an exception skips it and
                        // leaves the scope uncompleted when it is disposed.
                        transactionScope.Complete();                            
                    }
                }
            }
            catch (Exception exception)
            {
                // Falls back to the text "null" so the fault message can be built even when the
                // failure was the null-package check itself.
                var packageId = "null";

                if (package != null)
                {
                    packageId = package.PackageId.ToString();
                }

                FaultHelper.ThrowServiceFault(string.Format("DispatchPackage for: {0}", packageId), exception);
            }

            return result;
        }

        /// <summary>
        /// Dispatches a package to a single destination
        /// </summary>
        /// <param name="package">Package object containing information to dispatch</param>
        /// <param name="destinationName">The name of the destination to send package</param>
        public bool DispatchPackageSingleDestination(Package package, string destinationName)
        {
            var result = false;

            try
            {
                if (package == null)
                {
                    throw new NullReferenceException("Package cannot be null");
                }

                if (package.PackageId == Guid.Empty)
                {
                    throw new ArgumentException("PackageId must be assigned");
                }

                // Only the empty string is rejected here; a null name makes Equals throw a
                // NullReferenceException, which the catch also turns into a service fault. The
                // name is otherwise passed to the provider unchecked.
                if (destinationName.Equals(string.Empty))
                {
                    throw new ArgumentException("Invalid Destination name parameter value");
                }

                // Same order as the other dispatch methods, sender id first and then the file
                // check, but no package type or destination lookup is done before dispatching.
                this.PreparePackageForDispatch(package);

                this.FilePayloadDispatchProcessing(package, false);

                var packageProvider = ProviderFactory.Instance.CreateProvider<IPackagePersistence>();

                if (packageProvider == null)
                {
                    throw new NullReferenceException("Unable to get IPackagePersistence provider");
                }

                using (var context = ProviderFactory.Instance.CreateProvider<IPersistenceContext>())
                {
                    using (var transactionScope = context.CreateTransactionScope())
                    {
                        context.OpenDBConnection();

                        result = packageProvider.DispatchPackage(context, package, destinationName);

                        transactionScope.Complete();                            
                    }
                }
            }
            catch (Exception exception)
            {
                var packageId = "null";

                if (package != null)
                {
                    packageId = package.PackageId.ToString();
                }

                FaultHelper.ThrowServiceFault(string.Format("DispatchPackageSingleDestination for: {0}", packageId), exception);
            }

            return result;
        }

        /// <summary>
        /// Dispatches a package to all destinations
        /// </summary>
        /// <param name="package">Package object containing information to dispatch</param>        
        public bool DispatchPackageAllDestinations(Package package)
        {
            var result = false;

            try
            {
                if (package == null)
                {
                    throw new NullReferenceException("Package cannot be null");
                }

                if (package.PackageId == Guid.Empty)
                {
                    throw new ArgumentException("PackageId must be assigned");
                }

                this.PreparePackageForDispatch(package);

                this.FilePayloadDispatchProcessing(package, false);

                var packageProvider = ProviderFactory.Instance.CreateProvider<IPackagePersistence>();

                if (packageProvider == null)
                {
                    throw new NullReferenceException("Unable to get IPackagePersistence provider");
                }

                using (var context = ProviderFactory.Instance.CreateProvider<IPersistenceContext>())
                {
                    using (var transactionScope = context.CreateTransactionScope())
                    {
                        context.OpenDBConnection();

                        // No destination list is passed; which destinations count as all is
                        // decided inside DispatchPackageAll.
                        result = packageProvider.DispatchPackageAll(context, package);

                        transactionScope.Complete();                            
                    }
                }
            }
            catch (Exception exception)
            {
                var packageId = "null";

                if (package != null)
                {
                    packageId = package.PackageId.ToString();
                }

                FaultHelper.ThrowServiceFault(string.Format("DispatchPackageAllDestinations for: {0}", packageId), exception);
            }

            return result;
        }

        /// <summary>
        /// Dispatches a package to a group of destinations
        /// </summary>
        /// <param name="package">Package object containing information to dispatch</param>
        /// <param name="destGroupName">Destination group name</param>
        public bool DispatchPackageDestinationGroup(Package package, string destGroupName)
        {
            var result = false;

            try
            {
                if (package == null)
                {
                    throw new NullReferenceException("Package cannot be null");
                }

                if (package.PackageId == Guid.Empty)
                {
                    throw new ArgumentException("PackageId must be assigned");
                }

                // As in the single-destination method, only an empty group name is rejected here;
                // null surfaces from Equals as a NullReferenceException and becomes a fault.
                if (destGroupName.Equals(string.Empty))
                {
                    throw new ArgumentException("Invalid Destination name parameter value");
                }

                this.PreparePackageForDispatch(package);

                this.FilePayloadDispatchProcessing(package, false);

                var packageProvider = ProviderFactory.Instance.CreateProvider<IPackagePersistence>();

                if (packageProvider == null)
                {
                    throw new NullReferenceException("Unable to get IPackagePersistence provider");
                }

                var configProvider = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();

                if (configProvider == null)
                {
                    throw new NullReferenceException("Unable to get IConfigurationPersistence provider");
                }

                using (var context = ProviderFactory.Instance.CreateProvider<IPersistenceContext>())
                {
                    // The group is looked up before this method creates the transaction scope or
                    // opens the connection.
                    var destinationGroup = configProvider.GetPackageDestinationGroup(context, destGroupName);

                    if (destinationGroup != null)
                    {
                        using (var transactionScope = context.CreateTransactionScope())
                        {
                            context.OpenDBConnection();

                            result = packageProvider.DispatchPackage(context, package, destinationGroup);

                            transactionScope.Complete();                            
                        }
                    }
                    else
                    {
                        // An unknown group is only logged as a warning: no fault is raised and
                        // false is returned, whereas CommonDispatchFileForPickup throws in the
                        // same case.
                        Log.Warn("Could not retrieve DestinationGroup for name[{0}]", destGroupName);
                    }
                }
            }
            catch (Exception exception)
            {
                var packageId = "null";

                if (package != null)
                {
                    packageId = package.PackageId.ToString();
                }

                FaultHelper.ThrowServiceFault(string.Format("DispatchPackageDestinationGroup for: {0}", packageId), exception);
            }

            return result;
        }

        /// <summary>
        /// Sends a pickup notice for a file package to one named destination;
        /// CommonDispatchFileForPickup does the work and this wrapper only converts its exceptions
        /// into a service fault.
        /// </summary>
        public bool DispatchFileForPickupSingleDestination(Package package, string destinationName)
        {
            var result = false;

            try
            {
                result = this.CommonDispatchFileForPickup(package, destinationName, null);
            }
            catch (Exception exception)
            {
                var packageId = "null";

                if (package != null)
                {
                    packageId = package.PackageId.ToString();
                }

                FaultHelper.ThrowServiceFault(string.Format("DispatchFileForPickupSingleDestination for: {0}", packageId), exception);
            }

            return result;
        }

        /// <summary>
        /// Passes a null destination name so that only the group name selects the target.
        /// </summary>
        public bool DispatchFileForPickupDestinationGroup(Package package, string destGroupName)
        {
            var result = false;

            try
            {
                result = this.CommonDispatchFileForPickup(package, null, destGroupName);
            }
            catch (Exception exception)
            {
                var packageId = "null";

                if (package != null)
                {
                    packageId = package.PackageId.ToString();
                }

                FaultHelper.ThrowServiceFault(string.Format("DispatchFileForPickupDestinationGroup for: {0}", packageId), exception);
            }

            return result;
        }

        /// <summary>
        /// Passing both names as null makes CommonDispatchFileForPickup dispatch to all
        /// destinations.
        /// </summary>
        public bool DispatchFileForPickupAllDestinations(Package package)
        {
            var result = false;

            try
            {
                result = this.CommonDispatchFileForPickup(package, null, null);
            }
            catch (Exception exception)
            {
                var packageId = "null";

                if (package != null)
                {
                    packageId = package.PackageId.ToString();
                }

                FaultHelper.ThrowServiceFault(string.Format("DispatchFileForPickupAllDestinations for: {0}", packageId), exception);
            }

            return result;
        }

        /// <summary>
        /// Shared body of the three pickup operations. It accepts only a File package with a
        /// payload path, then within one transaction rewrites it into a system Message whose
        /// payload is a serialized MessageFileToDownload pointing at the file's relative outbound
        /// path, and dispatches that. It throws directly; the public callers convert exceptions to
        /// faults.
        /// </summary>
        private bool CommonDispatchFileForPickup(Package package, string destinationName, string destGroupName)
        {
            var result = false;
            var sendToSingle = false;
            var sendToGroup = false;
            var sendToAll = false;

            if (package == null)
            {
                throw new NullReferenceException("Package cannot be null");
            }

            if (package.PackageId == Guid.Empty)
            {
                throw new ArgumentException("PackageId must be assigned");
            }

            if (package.PayloadTypeId != PayloadType.File)
            {
                throw new ArgumentException("This method can only be used with a PayloadType of File");
            }

            if (string.IsNullOrEmpty(package.PayloadPath))
            {
                throw new ArgumentException("A payload file path must be specified");
            }

            // A non-empty destinationName wins, then a non-empty group name, else all: ("A", "G")
            // goes to destination A, (null, "G") to group G, and (null, "") or ("", null) to all
            // destinations.
            sendToSingle = !string.IsNullOrEmpty(destinationName);
            sendToGroup = !string.IsNullOrEmpty(destGroupName);

            if (!sendToSingle && !sendToGroup)
            {
                sendToAll = true;
            }

            if (!sendToSingle && !sendToGroup && !sendToAll)
            {
                throw new ArgumentException("No dispatching method chosen");
            }

            // The sender id is stamped before the transaction, through the separate context
            // PreparePackageForDispatch creates.
            this.PreparePackageForDispatch(package);

            var packageProvider = ProviderFactory.Instance.CreateProvider<IPackagePersistence>();

            if (packageProvider == null)
            {
                throw new NullReferenceException("Unable to get IPackagePersistence provider");
            }

            var configProvider = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();

            if (configProvider == null)
            {
                throw new NullReferenceException("Unable to get IConfigurationPersistence provider");
            }

            using (var context = ProviderFactory.Instance.CreateProvider<IPersistenceContext>())
            {
                using (var transactionScope = context.CreateTransactionScope())
                {
                    context.OpenDBConnection();

                    // The package type is needed for its IsCompressionEnabled flag, which the
                    // notification carries; an unknown type name aborts before the package is
                    // changed.
                    var packageType = configProvider.GetPackageType(context, package.PackageTypeName);

                    if (packageType == null)
                    {
                        throw new InvalidOperationException(string.Format("Could not retrieve PackageType:  {0}",
                                                         package.PackageTypeName));
                    }

                    // Assemble the file notification message
                    var notification = new MessageFileToDownload();
                    // The notification carries the same PackageId as the package it is dispatched
                    // in.
                    notification.PackageId = package.PackageId;
                    notification.FileName = Path.GetFileName(package.PayloadPath);
                    notification.FileTypeName = package.PackageTypeName;
                    notification.IsCompressed = packageType.IsCompressionEnabled;
                    // The order below matters: PayloadPath is switched to this relative path and
                    // FilePayloadDispatchProcessing runs with assumeRelativePath true while the
                    // package is still a File with no Payload, since that check rejects a File
                    // package that already has one; only then is Payload set to the serialized
                    // notice and the type switched to Message. The Package passed in is changed in
                    // place.
                    notification.FileRetrievalPath = FilePersistenceUtilities.GetOutboundPackageRelativeFilePath(package.PayloadPath);

                    // Use the relative retrieval path as the package payload path
                    package.PayloadPath = notification.FileRetrievalPath;
                    package.PayloadTypeId = PayloadType.File;

                    // Call payload file processing here not in data provider
                    // Use the relative path instead of the fixed path so FileTransfer can re-fix the path later on for reading
                    this.FilePayloadDispatchProcessing(package, true);

                    // Serialize the notification message
                    var serializedMessage = notification.Serialize();

                    // Set up the notification message package
                    package.Payload = serializedMessage;
                    package.IsSystemPackage = true;
                    package.PayloadTypeId = PayloadType.Message;

                    // Single destination and group are tried in that order; every other case falls
                    // to DispatchPackageAll.
                    if (sendToSingle)
                    {
                        result = packageProvider.DispatchPackage(context, package, destinationName);
                    }
                    else if (sendToGroup)
                    {
                        var destinationGroup = configProvider.GetPackageDestinationGroup(context, destGroupName);

                        if (destinationGroup != null)
                        {
                            result = packageProvider.DispatchPackage(context, package, destinationGroup);
                        }
                        else
                        {
                            // Unlike DispatchPackageDestinationGroup, an unknown group is an error
                            // here, so the scope is left uncompleted.
                            throw new InvalidOperationException(string.Format("Could not retrieve package destination group {0}", destGroupName));
                        }
                    }
                    else
                    {
                        result = packageProvider.DispatchPackageAll(context, package);
                    }

                    // A false result from the provider becomes an exception, so the transaction is
                    // completed only after a successful dispatch.
                    if (result == false)
                    {
                        throw new InvalidOperationException(string.Format("Unable to dispatch file for pickup package {0}", package.PackageId));
                    }
                    
                    transactionScope.Complete();                            
                }
            }

            return result;
        }

        #endregion

        //******************************************************************************************

        #region Package Inbound Methods

        public Guid AcknowledgeInboundPackage(Guid packageId, PackageStatusType status, string message)
        {
            // Stays Guid.Empty until the acknowledgement package has been dispatched.
            var result = Guid.Empty;

            try
            {
                if (packageId == Guid.Empty)
                {
                    throw new ArgumentException("PackageId must be assigned");
                }

                var packageProvider = ProviderFactory.Instance.CreateProvider<IPackagePersistence>();

                if (packageProvider == null)
                {
                    throw new NullReferenceException("Unable to get IPackagePersistence provider");
                }

                using (var context = ProviderFactory.Instance.CreateProvider<IPersistenceContext>())
                {
                    var updateStatus = false;

                    using (var transactionScope = context.CreateTransactionScope())
                    {
                        //*********************************************
                        // Get inbound package
                        //*********************************************
                        context.OpenDBConnection();
                        // The status update and the acknowledgement dispatch share this one
                        // transaction scope, so neither is committed without the other.
                        var inboundPackage = packageProvider.GetPackageInbound(context, packageId);

                        if (inboundPackage == null)
                        {
                            throw new InvalidOperationException(string.Format("Unable to retrieve inbound package Id {0}", packageId));
                        }

                        //*********************************************
                        // Set input status on inbound package
                        //*********************************************
                        inboundPackage.Status = status;

                        //*********************************************
                        // Update the inbound package status
                        //*********************************************
                        updateStatus = packageProvider.UpdatePackageInbound(context, inboundPackage, message);

                        // The provider reports failure through its return value; throwing here
                        // makes sure Complete is skipped.
                        if (updateStatus == false)
                        {
                            throw new InvalidOperationException(string.Format("Unable to update inbound package Id {0}", packageId));
                        }

                        //*********************************************
                        // Set up the acknowledgement package
                        //*********************************************

                        // Create package status message
                        var statusMessage = new MessagePackageStatus();
                        statusMessage.PackageId = inboundPackage.PackageId;
                        // Status and message are the caller's arguments, the same ones just
                        // written to the inbound package.
                        statusMessage.Status = status;
                        statusMessage.Message = message;

                        // Serialize the notification message
                        var serializedMessage = statusMessage.Serialize();

                        // Create acknowledgement package
                        var packageOut = new Package();
                        // The acknowledgement is a new system Message package; its PackageId is
                        // not set here, and the id returned below is whatever it holds after
                        // DispatchPackage.
                        packageOut.IsSystemPackage = true;
                        packageOut.Payload = serializedMessage;
                        packageOut.PayloadTypeId = PayloadType.Message;

                        //*********************************************
                        // Dispatch the acknowledgement package
                        //*********************************************
                        updateStatus = packageProvider.DispatchPackage(context, packageOut, inboundPackage.SenderId);

                        // The acknowledgement was routed by passing the inbound package's SenderId
                        // where other calls pass a destination name; a failed dispatch also drops
                        // the status update, since Complete is never reached.
                        if (updateStatus == false)
                        {
                            throw new InvalidOperationException(string.Format("Unable to dispatch acknowledgement package for original package Id {0}", packageId));
                        }

                        // Output the new package id
                        result = packageOut.PackageId;

                        // Everything looks good; commit the transaction
                        transactionScope.Complete();
                    }
                }

            }
            catch (Exception exception)
            {
                FaultHelper.ThrowServiceFault(string.Format("AcknowledgeInboundPackage for: {0}", packageId), exception);
            }

            return result;
        }

        /// <summary>
        /// Returns inbound packages with a PayloadTypeId of File having a file
        /// at the specified relative path
        /// Note: Don't return the actual payload file with the Package object b/c
        /// WCF does not allow large data structures by default
        /// </summary>
        /// <param name="payloadPath">Relative file path of payload file</param>
        /// <returns>Package indicating package info (and NOT payload file data)</returns>        
        public IList<Package> GetInboundPackagesByPayloadPath(string payloadPath)
        {
            // Starts as an empty list and is replaced by whatever the provider returns.
            IList<Package> result = new List<Package>();

            try
            {                
                var packageProvider = ProviderFactory.Instance.CreateProvider<IPackagePersistence>();

                if (packageProvider == null)
                {
                    throw new NullReferenceException("Unable to get IPackagePersistence provider");
                }

                using (var context = ProviderFactory.Instance.CreateProvider<IPersistenceContext>())
                {
                    // Read-only lookup: the connection is opened but no transaction scope is
                    // created, and payloadPath is passed to the provider unchecked.
                    context.OpenDBConnection();

                    // Get packages
                    result = packageProvider.GetInboundPackagesByPayloadPath(context, payloadPath);
                }

            }
            catch (Exception exception)
            {
                FaultHelper.ThrowServiceFault("GetInboundPackagesByPayloadPath", exception);
            }

            return result;
        }

        /// <summary>
        /// Checks only that the request is present; all filtering is left to
        /// IPackagePersistence.GetPackageInfo, run on an opened connection without a transaction
        /// scope.
        /// </summary>
        public IList<PackageInfo> GetPackageInfo(PackageInfoRequest request)
        {
            IList<PackageInfo> result = new List<PackageInfo> ();

            try
            {                 
                if (request == null)
                {
                    throw new NullReferenceException("The PackageInfoRequest cannot be null");
                }

                var packageProvider = ProviderFactory.Instance.CreateProvider<IPackagePersistence>();

                if (packageProvider == null)
                {
                    throw new NullReferenceException("Unable to get IPackagePersistence provider");
                }

                using (var context = ProviderFactory.Instance.CreateProvider<IPersistenceContext>())
                {
                    context.OpenDBConnection();

                    result = packageProvider.GetPackageInfo(context, request);
                }
            }
            catch (Exception exception)
            {
                FaultHelper.ThrowServiceFault("GetPackageInfo", exception);
            }

            return result;

        }

        #endregion

        //******************************************************************************************

        #region Private Instance Methods

        private void PreparePackageForDispatch(Package package)
        {
            // A null package is ignored here; each caller has already rejected null before
            // reaching this call.
            if (package == null)
            {
                return;
            }

            // Uses its own persistence context, created and disposed here, separate from the one
            // the caller later opens for its transaction.
            using (var context = ProviderFactory.Instance.CreateProvider<IPersistenceContext>())
            {
                // Validate sender Id
                var configProvider = this.GetConfigurationProvider();
                var sender = configProvider.GetSender(context);

                // A missing sender record and a sender with an empty id are both fatal, since
                // every dispatched package is stamped with this id.
                if (sender == null || string.IsNullOrEmpty(sender.SenderId))
                {
                    throw new InvalidOperationException("PreparePackageForDispatch: Sender Id has not been set");
                }

                package.SenderId = sender.SenderId;
            }
        }

        /// <summary>
        /// Validates a File payload before dispatch without changing the package: other payload
        /// types pass untouched, while a File package needs a PayloadPath that resolves to an
        /// existing file and an empty Payload. assumeRelativePath chooses how PayloadPath becomes a
        /// disk path: false treats it as an outbound path from the caller, true as the relative
        /// retrieval path built for pickup notices.
        /// </summary>
        private void FilePayloadDispatchProcessing(Package package, bool assumeRelativePath)
        {
            if (package.PayloadTypeId != PayloadType.File)
            {
                return;
            }

            // Check to see if there is a fully qualified path
            if (string.IsNullOrEmpty(package.PayloadPath))
            {
                throw new InvalidOperationException(
                    string.Format("PayloadPath not specified for package {0} with payload type of File",
                    package.PackageId));
            }

            var sourceFile = string.Empty;

            if (!assumeRelativePath)
            {
                // Check to see if the specified file exists
                sourceFile = FilePersistenceUtilities.GetOutboundPackageFilePath(package.PayloadPath);
            }
            else
            {
                // Backup approach, will check to see if the path is relative and if so,
                // fix it for checking the source file
                sourceFile = FilePersistenceUtilities.GetFixedPathFromRelativeOutboundFilePath(package.PayloadPath);
            }

            if (!File.Exists(sourceFile))
            {
                throw new FileNotFoundException(
                    string.Format("PayloadPath {0} not found for package {1}",
                    package.PayloadPath,
                    package.PackageId));
            }

            // Checked after the file lookup, so a File package that both lacks its file and
            // carries inline Payload reports FileNotFoundException.
            if (!string.IsNullOrEmpty(package.Payload))
            {
                throw new InvalidOperationException(
                    string.Format("Payload should not be specified for package {0} with payload type of File",
                    package.PackageId));
            }
        }

        /// <summary>
        /// Same null check as the inline provider lookups elsewhere, with its own message; only
        /// PreparePackageForDispatch calls it.
        /// </summary>
        private IConfigurationPersistence GetConfigurationProvider()
        {
            var configProvider = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();

            if (configProvider == null)
            {
                throw new NullReferenceException("Unable to retrieve IConfigurationPersistence provider");
            }

            return configProvider;
        }

        #endregion

        //******************************************************************************************

        #region Private Properties

        private ILogger Log
        {
            // Creates the logger on first read; in this class only the group-dispatch warning uses
            // it.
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
