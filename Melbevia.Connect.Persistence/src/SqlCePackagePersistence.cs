/*
 * Stores and reads message packages in SQL CE tables through the inherited data-access helpers,
 * with every call running on the connection of the IPersistenceContext it is given. Dispatch
 * writes one RCPackageOutbound row and then a NotSent status row plus a history row for each
 * chosen destination; receipt resolves or creates the package type, inserts or updates the
 * RCPackageInbound row, adds an inbound history row and registers the sender as a destination. The
 * read methods rebuild Package or PackageInfo objects from rows, and the purge methods delete old
 * rows per package inside transaction scopes and remove outbound files no pending package names.
 * Type and destination lookups go through an IConfigurationPersistence provider from
 * ProviderFactory, and the only state kept between calls is a lazily created logger.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.Data;
using System.Reflection;
using System.Threading;

using Melbevia.Platform.DataAccess;
using Melbevia.Platform.DataAccess.SqlCe;
using Melbevia.Platform.Logging;

namespace Melbevia.Connect.Persistence
{
    /// <summary>
    ///     Sql CE Package Persistence Service
    /// </summary>
    public class SqlCePackagePersistence : SqlCeDataAccessor, IPackagePersistence
    {
        /// <summary>
        /// Holds the logger once the Log property has created it; it is null until the first log
        /// call.
        /// </summary>
        ILogger _logger;

        #region IPackagePersistence method implementations ...

        /// <summary>
        /// Method for Dispatching Outbound Packages 
        /// </summary>
        public bool DispatchPackage(IPersistenceContext context, Package package)
        {
            // Initialize return value
            bool retVal = false;

            // The outbound row is written first because UpdatePackageOutbound may give the package
            // a new PackageId and resolves PackageTypeId from the name, and the status step reads
            // both values to choose destinations by package type.
            try
            {
                // Update Outbound Package Tables
                UpdatePackageOutbound(context, ref package);

                // Update Outbound Package Status (to include Destination)
                UpdateOutboundStatus(context, package);

                // Assign Successful Return value
                retVal = true;
            }
            catch (Exception e)
            {
                // Only the top-level message is logged here; LogException, used elsewhere in this
                // class, also appends every inner exception message.
                Log.Error(e.Message);
                throw e;
            }

            // Failures are logged and rethrown rather than reported through this value, so when
            // the method returns it returns true.
            return retVal;
        }

        /// <summary>
        /// Method for Dispatching Outbound Packages 
        /// </summary>
        public bool DispatchPackage(IPersistenceContext context, Package package, string destinationName)
        {
            // Initialize return value
            bool retVal = false;

            // Sends the package to one named destination rather than to the destinations
            // configured for its package type.
            try
            {
                // The provider is used only to turn the destination name into its DestinationId.
                IConfigurationPersistence configPersist = null;

                // Create the configuration provider
                configPersist = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();

                // Update Outbound Package Tables
                UpdatePackageOutbound(context, ref package);

                // Get the Package Destination from name
                PackageDestination pkgDestination = configPersist.GetPackageDestinationByName(context, destinationName);
                // The lookup runs after the outbound row has been inserted, so an unknown name
                // raises InvalidOperationException after that row has already been written on the
                // context's connection.
                if (pkgDestination == null)
                {
                    // The exception is caught below, logged and rethrown to the caller.
                    throw new InvalidOperationException(string.Format("Unable to Retrieve Destination by Name {0}", destinationName));
                }

                // Update Outbound Package Status (to include Destination)
                UpdateOutboundStatus(context, package, pkgDestination.DestinationId);

                // Assign Successful Return value
                retVal = true;
            }
            catch (Exception e)
            {
                // Logs the message of either the lookup failure above or any database error from
                // the two update steps.
                Log.Error(e.Message);
                throw e;
            }

            // Reached only when both the outbound row and the destination status were written, so
            // the value is true here.
            return retVal;
        }


        /// <summary>
        /// Dispatches to every destination listed in the group; for a group holding destination ids
        /// 3 and 7 the package gets one RCPackageOutbound row, two NotSent status rows and two
        /// history rows.
        /// </summary>
        public bool DispatchPackage(IPersistenceContext context, Package package, PackageDestinationGroup packageDestGroup)
        {
            // Initialize return value
            bool retVal = false;

            // Any failure in the insert or in one of the per-destination status writes ends the
            // loop, is logged and is rethrown; status rows written before the failure are not
            // removed here.
            try
            {
                // Create the configuration provider
                ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();

                // Update Outbound Package Tables
                UpdatePackageOutbound(context, ref package);

                // Each destination goes through the id overload of UpdateOutboundStatus, which
                // skips ids of zero or below, so such entries in the group add no status row.
                foreach (PackageDestinationGroupDestination destination in packageDestGroup.Destinations)
                {
                    // Update Outbound Package Status (to include Destination)
                    UpdateOutboundStatus(context, package, destination.DestinationId);
                }

                // Assign Successful Return value
                retVal = true;
            }
            catch (Exception e)
            {
                // Logs only the exception message before rethrowing.
                Log.Error(e.Message);
                throw e;
            }

            // True whenever the method returns, since every failure path throws.
            return retVal;
        }

        /// <summary>
        /// Method for Dispatching Outbound Packages 
        /// </summary>
        public bool DispatchPackageAll(IPersistenceContext context, Package package)
        {
            // Initialize return value
            bool retVal = false;

            // Unlike the package-type routing of the first overload, passing true sends the
            // package to every destination returned by GetPackageDestinations, whatever its type.
            try
            {
                // Update Outbound Package Tables
                UpdatePackageOutbound(context, ref package);

                // Update Outbound Package Status (to include Destination)
                UpdateOutboundStatus(context, package, true);

                // Assign Successful Return value
                retVal = true;
            }
            catch (Exception e)
            {
                // Same log-and-rethrow handling as the other dispatch overloads.
                Log.Error(e.Message);
                throw e;
            }

            // Returned only after the outbound row and all status rows were written.
            return retVal;
        }

        /// <summary>
        /// Method for Receiving Incoming Packages 
        /// </summary>
        public Guid ReceivePackage(IPersistenceContext context, Package package)
        {
            // Stays Guid.Empty unless the inbound row was written; since the inner update either
            // returns true or throws, a normal return carries the new receipt id.
            Guid receiptId = Guid.Empty;

            // Status is defaulted to Received only when the caller left it NotDefined, so a status
            // set by the caller is stored as given; a fresh ReceiptId is made on every call, so
            // receiving the same PackageId again replaces the stored ReceiptId.
            try
            {
                // Assign New Status
                if (package.Status == PackageStatusType.NotDefined)
                {
                    package.Status = PackageStatusType.Received;
                }

                // Assign New ReceiptId
                package.ReceiptId = Guid.NewGuid();

                // Resolves the package type and then inserts or updates the RCPackageInbound row
                // keyed by PackageId; the package object may come back with PackageTypeId and
                // PackageTypeName changed to the stored values.
                bool updateRetVal = InternalUpdatePackageInbound(context, package);
                if (updateRetVal)
                {
                    // The history row records the status just stored; MessageText is left unset on
                    // this path.
                    PackageStatusHistory pkgInboundStatusHistory = new PackageStatusHistory();
                    pkgInboundStatusHistory.PackageId = package.PackageId;
                    pkgInboundStatusHistory.Status = package.Status;

                    //Update Package Inbound Status History
                    UpdatePackageInboundStatusHistory(context, pkgInboundStatusHistory);

                    // Registers the sender name as a package destination if it is not known yet;
                    // the inbound filters in BuildPackageInfoInboundSql join RCPackageDestination
                    // on DestinationName equal to SenderId.
                    UpdateSenderDestination(context, package.SenderId);

                    // ReceiptId was assigned a new Guid above, so Value holds it here.
                    receiptId = package.ReceiptId.Value;
                }
            }
            catch (Exception e)
            {
                // LogException writes the method label with the full chain of inner exception
                // messages before the rethrow.
                LogException("ReceivePackage", e);
                throw e;
            }

            return receiptId;
        }

        /// <summary>
        /// Method for Updating Incoming Packages 
        /// </summary>
        public bool UpdatePackageInbound(IPersistenceContext context, Package package, string message)
        {
            // Stays false only when the inner update returns false; otherwise it becomes true or
            // an exception is thrown.
            bool retVal = false;

            try
            {
                // Unlike ReceivePackage, the status and ReceiptId on the package are stored as
                // they are, with no default status and no new receipt id.
                retVal = InternalUpdatePackageInbound(context, package);
                if (retVal)
                {
                    //Update Package Inbound Status History
                    PackageStatusHistory pkgStatusHistory = new PackageStatusHistory();
                    // The history row records the status that was just written to the inbound row.
                    pkgStatusHistory.PackageId = package.PackageId;
                    pkgStatusHistory.Status = package.Status;
                    // The caller's message goes into the history row, so each status change can
                    // carry its own explanation.
                    pkgStatusHistory.MessageText = message;

                    //Update Package Inbound Status History
                    UpdatePackageInboundStatusHistory(context, pkgStatusHistory);
                }
            }
            catch (Exception e)
            {
                // The label names this method so the log shows which public entry failed.
                LogException("UpdatePackageInbound", e);
                throw e;
            }

            // True when the inbound row and its history row were written.
            return retVal;
        }

        /// <summary>
        /// Changes only RetryCount and the modified timestamp; GetInboundRetryPackages selects rows
        /// with RetryCount above zero, so storing 0 takes a package off that list.
        /// </summary>
        public bool UpdatePackageInboundRetryStatus(IPersistenceContext context, Guid packageId, int retryCount)
        {
            // Reports whether any row matched the PackageId.
            bool retVal = false;

            try
            {
                //Update Package Inbound Retry Count
                const string SQL_UPDATE_PACKAGE_INBOUND_RETRYCOUNT = @"
                    UPDATE [RCPackageInbound]
                       SET [RetryCount] = @RetryCount
                          ,[LastModifiedTimeStamp] = GETDATE()
                     WHERE [PackageId] = @PackageId ";

                // A fresh parameter manager per call, so no parameters carry over from other
                // queries.
                IDataParameterManager paramMan = GetParameterManager();
                paramMan.Add("@PackageId", packageId);
                paramMan.Add("@RetryCount", retryCount);

                // The number of rows changed tells whether the package exists.
                int numRows = ExecuteNonQuery(context.DBConnection, CommandType.Text,
                    SQL_UPDATE_PACKAGE_INBOUND_RETRYCOUNT, paramMan.GetParameters());

                // Zero rows means no RCPackageInbound row has this PackageId, and the method
                // returns false without an exception.
                retVal = numRows > 0;
            }
            catch (Exception e)
            {
                // Database errors are logged with their inner exceptions and rethrown.
                LogException("UpdatePackageInboundRetryStatus", e);
                throw e;
            }

            return retVal;
        }


        /// <summary>
        /// Shared by ReceivePackage and UpdatePackageInbound: it makes sure the package type
        /// exists, creating it by name if needed, then inserts the inbound row when the PackageId
        /// is new or updates all stored columns when it is not.
        /// </summary>
        private bool InternalUpdatePackageInbound(IPersistenceContext context, Package package)
        {
            // True only after the insert or update ran; every failure throws instead.
            bool retVal = false;
            // The same manager is used for the count query and the write, and is cleared in
            // between.
            IDataParameterManager paramMan = GetParameterManager();
            string strSql = string.Empty;

            // The configuration provider is created per call and used for the type lookups and any
            // type creation below.
            try
            {
                // Create the configuration provider
                IConfigurationPersistence configPersist = null;
                // Provides GetPackageType by id or by name and AddPackageType.
                configPersist = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();

                //Verify PackageType Exists
                PackageType pkgType = null;

                // Rejects a package that has no type id and an empty name; only the empty string
                // is compared, so a null name with no id passes this check and reaches the name
                // lookup below.
                if (package.PackageTypeId == null &&
                    (string.Empty == package.PackageTypeName))
                {
                    throw new Exception("A PackageTypeId or PackageTypeName value must be provided");
                }

                // Set once a stored type has been matched or created; if it stays false the method
                // throws below.
                bool processOk = false;
                // The id path is tried first.
                if (package.PackageTypeId != null)
                {
                    // Looks up the stored type for the given id.
                    pkgType = configPersist.GetPackageType(context, package.PackageTypeId.Value);
                    // The id is accepted when the type exists and the package name is empty or
                    // equals the stored name ignoring case; for stored name Orders with package
                    // name orders the match holds and the name is rewritten to Orders, while
                    // package name Invoices falls through to the name lookup.
                    if (pkgType != null &&
                        (string.IsNullOrEmpty(package.PackageTypeName) ||
                        (pkgType.Name.ToLower().Equals(package.PackageTypeName.ToLower()))))
                    {
                        package.PackageTypeId = pkgType.PackageTypeId;
                        package.PackageTypeName = pkgType.Name;
                        // Marks the id match so the name lookup and creation below are skipped.
                        processOk = true;
                    }
                }
                // Reached when there was no id or the id did not match the name.
                if (!processOk &&
                    package.PackageTypeName != string.Empty)
                {
                    // Looks up the type by the given name.
                    pkgType = configPersist.GetPackageType(context, package.PackageTypeName);
                    // A name match replaces any mismatched id on the package with the stored id.
                    if (pkgType != null)
                    {
                        package.PackageTypeId = pkgType.PackageTypeId;
                        package.PackageTypeName = pkgType.Name;
                        // Marks the name match so no new type is created.
                        processOk = true;
                    }
                    // No stored type has this name, so a new type is registered with the name also
                    // used as its description.
                    if (!processOk)
                    {
                        // Only Name and Description are set on the new type; AddPackageType
                        // returns its id, which is written onto the package.
                        pkgType = new PackageType();
                        pkgType.Name = package.PackageTypeName;
                        pkgType.Description = package.PackageTypeName;
                        package.PackageTypeId = configPersist.AddPackageType(context, pkgType);
                        // An id of 0 from AddPackageType is treated as a failed creation, leaving
                        // processOk false.
                        if (package.PackageTypeId != 0)
                        {
                            // The newly created type is accepted.
                            processOk = true;
                        }
                    }
                }
                // Neither a matching id, a matching name nor a newly created type was found.
                if (!processOk)
                {
                    // Stops before any inbound row is touched.
                    throw new Exception("Unable to Verfiy PackageType Data");
                }


                // Counting rows for this PackageId decides between the insert and the update
                // statement below.
                strSql = @"
                    SELECT  COUNT(*) 
                    FROM    [RCPackageInbound] 
                    WHERE   [PackageId] = @PackageId";

                // Add package parameters.
                paramMan.Add("@PackageId", package.PackageId);
                // The scalar result is cast to a nullable int, and a null result is treated as no
                // rows.
                int? count = (int?)ExecuteScalar(context.DBConnection, CommandType.Text,
                    strSql, paramMan.GetParameters());
                // Guards the comparison below against a null scalar result.
                if (!count.HasValue)
                {
                    // Treats a missing count as zero, which leads to the insert.
                    count = 0;
                }

                // A new PackageId gets an insert that also stores DispatchTimeStamp; the update
                // branch leaves DispatchTimeStamp as it was first stored, even though the
                // parameter is still added below.
                if (count == 0)
                {
                    // Define new Package
                    strSql = @"                
                    INSERT INTO [RCPackageInbound]
                           ([PackageId]
                           ,[SenderId]
                           ,[PackageTypeId]
                           ,[PayloadTypeId]
                           ,[Payload]
                           ,[PayloadPath]
                           ,[ReceiptId]
                           ,[Status]
                           ,[IsSystemPackage]
                           ,[RetryCount]
                           ,[IsCompressed]
                           ,[CompressedPayloadSize]
                           ,[UncompressedPayloadSize]
	                       ,[DispatchTimeStamp]
                           ,[LastModifiedTimeStamp])
                     VALUES
                           (@PackageId
                           ,@SenderId
                           ,@PackageTypeId
                           ,@PayloadTypeId
                           ,@Payload
                           ,@PayloadPath
                           ,@ReceiptId
                           ,@Status
                           ,@IsSystemPackage
                           ,@RetryCount
                           ,@IsCompressed
                           ,@CompressedPayloadSize
                           ,@UncompressedPayloadSize
	                       ,@DispatchTimeStamp
                           ,GETDATE())";
                }
                else
                {
                    // Update Temporary Package Payload
                    strSql = @"                
                    UPDATE [RCPackageInbound]
                       SET [SenderId] = @SenderId
                          ,[PackageTypeId] = @PackageTypeId
                          ,[PayloadTypeId] = @PayloadTypeId
                          ,[Payload] = @Payload
                          ,[PayloadPath] = @PayloadPath
                          ,[ReceiptId] = @ReceiptId
                          ,[Status] = @Status
                          ,[IsSystemPackage] = @IsSystemPackage
                          ,[RetryCount] = @RetryCount
                          ,[IsCompressed] = @IsCompressed
                          ,[CompressedPayloadSize] = @CompressedPayloadSize
                          ,[UncompressedPayloadSize] = @UncompressedPayloadSize
                          ,[LastModifiedTimeStamp] = GETDATE()
                     WHERE [PackageId] = @PackageId";
                }

                //Ensure that PackageTypeId is set
                pkgType = null;

                // A second guard on the type id: when it is still missing or not above zero, it is
                // looked up again by name. The explicit null test is needed because a comparison
                // with a null nullable int is false.
                if ((package.PackageTypeId <= 0 || (package.PackageTypeId == null)))
                {
                    // With no name there is nothing to look up and the id is written as it is.
                    if (!string.IsNullOrEmpty(package.PackageTypeName))
                    {
                        // Returns the stored type for the name, or null when none exists.
                        pkgType = configPersist.GetPackageType(context, package.PackageTypeName);
                        // Throws with a ReceivePackage prefix even when the caller was
                        // UpdatePackageInbound.
                        if (pkgType == null)
                        {
                            // The message names the missing lookup so the log shows which step
                            // failed.
                            throw new Exception("ReceivePackage:Unable to retreive PackageType from PackageTypeName");
                        }
                        package.PackageTypeId = pkgType.PackageTypeId;
                    }
                }

                // Add package parameters.
                paramMan.Clear();
                // The manager was cleared just above, so the @PackageId added for the count query
                // is not present twice.
                paramMan.Add("@PackageId", package.PackageId);
                // The same parameter set serves both the insert and the update text.
                paramMan.Add("@SenderId", package.SenderId);
                // By this point the id comes from the type resolution above.
                paramMan.Add("@PackageTypeId", package.PackageTypeId);
                // Written exactly as set on the package.
                paramMan.Add("@PayloadTypeId", package.PayloadTypeId);
                // The payload goes through the virtual ReceivePackagePayload, so a subclass can
                // change what is stored in the Payload column.
                paramMan.Add("@Payload", ReceivePackagePayload(package));
                // Stored as given; the payload-path lookup matches on its file name.
                paramMan.Add("@PayloadPath", package.PayloadPath);
                // ReceivePackage sets this before the call; UpdatePackageInbound stores whatever
                // the package holds.
                paramMan.Add("@ReceiptId", package.ReceiptId);
                // The enum is stored as its int value, and PopulateInboundPackageObject reads it
                // back with the same cast.
                paramMan.Add("@Status", (int)package.Status);
                // Written in both the insert and the update.
                paramMan.Add("@IsSystemPackage", package.IsSystemPackage);
                // Written in both branches, so an update also resets the stored retry count to the
                // package's value.
                paramMan.Add("@RetryCount", package.RetryCount);
                // Used only by the insert statement.
                paramMan.Add("@DispatchTimeStamp", package.DispatchTimeStamp);
                // Compression details are stored with the row in both branches.
                paramMan.Add("@IsCompressed", package.IsCompressed);
                // The PackageInfo mapping reads this column back as an int before widening it to
                // long.
                paramMan.Add("@CompressedPayloadSize", package.CompressedPayloadSize);
                // Read back the same way as the compressed size.
                paramMan.Add("@UncompressedPayloadSize", package.UncompressedPayloadSize);

                // Update Package Inbound record
                ExecuteNonQuery(context.DBConnection, CommandType.Text, strSql, paramMan.GetParameters());

                // Reached only after the write completed.
                retVal = true;
            }
            catch (Exception e)
            {
                // Logs the message and rethrows to the public caller, which logs again with its
                // own label.
                Log.Error(e.Message);
                throw e;
            }

            return retVal;
        }

        /// <summary>
        /// Appends one row to RCPackageInboundStatusHistory; the history is never updated, so each
        /// call adds a row.
        /// </summary>
        private void UpdatePackageInboundStatusHistory(IPersistenceContext context, PackageStatusHistory pkgStatusHistory)
        {
            // The outer handler logs once after the retries below have given up.
            try
            {
                // One manager is reused across attempts and cleared at the start of each.
                IDataParameterManager paramMan = GetParameterManager();

                // Define Package Status History 
                const string SQL_INSERT_PACKAGE_INBOUND_HISTORY = @"
                    INSERT INTO [RCPackageInboundStatusHistory]
                               ([PackageId]
                               ,[Status]
                               ,[MessageText]
                               ,[LastModifiedTimeStamp])
                         VALUES
                               (@PackageId
                               ,@Status
                               ,@MessageText
                               ,GETDATE())";

                // The insert is tried up to five times with a 3 ms pause between tries; after the
                // fifth failure the counter reaches 0 and the last exception is rethrown.
                int retrys = 5;
                // Ends either through the success path setting the counter to 0 or through the
                // rethrow.
                while (retrys > 0)
                {
                    // Parameters are rebuilt on every attempt because the manager is cleared
                    // first.
                    try
                    {
                        // Add Status History parameters.
                        paramMan.Clear();
                        // Links the history row to the inbound package.
                        paramMan.Add("@PackageId", pkgStatusHistory.PackageId);
                        // Stored as the int value of the enum.
                        paramMan.Add("@Status", (int)pkgStatusHistory.Status);
                        // A null message is passed on as null and any other text as it is.
                        paramMan.Add("@MessageText", pkgStatusHistory.MessageText == string.Empty ? "" : pkgStatusHistory.MessageText);

                        // Update Status History record
                        ExecuteNonQuery(context.DBConnection, CommandType.Text, SQL_INSERT_PACKAGE_INBOUND_HISTORY,
                            paramMan.GetParameters());
                        // Setting the counter to 0 ends the loop after a successful insert.
                        retrys = 0;
                    }
                    catch
                    {
                        // Counts down the remaining attempts.
                        retrys--;
                        // With no attempts left the last error goes to the outer handler.
                        if (retrys == 0)
                        {
                            // A bare throw keeps the original exception for the outer catch.
                            throw;
                        }
                        // Pauses 3 milliseconds before the next attempt.
                        Thread.Sleep(3);
                    }
                }
            }
            catch (Exception e)
            {
                // Logs the message of the final failure before rethrowing.
                Log.Error(e.Message);
                throw e;
            }
        }

        /// <summary>
        /// Method for Updating Sender Destination (if not already defined)
        /// </summary>
        private bool UpdateSenderDestination(IPersistenceContext context, string senderId)
        {
            // Initialize return value
            bool retVal = false;

            // Returns true once the destination exists or was added; any failure is logged and
            // rethrown.
            try
            {
                // The provider gives access to the destination lookup and insert.
                IConfigurationPersistence configPersist = null;

                // Create the configuration provider
                configPersist = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();

                // Get the Package Destination from name
                PackageDestination pkgDestination = null;
                // The sender id is used directly as the destination name.
                pkgDestination = configPersist.GetPackageDestinationByName(context, senderId);
                // Only a sender with no destination of that name is added, so repeated receipts
                // from one sender create one destination.
                if (pkgDestination == null)
                {
                    // If it doesn't exist - add it.
                    pkgDestination = new PackageDestination();
                    // The destination takes the sender id as its name; DestinationId is left for
                    // AddPackageDestination to assign.
                    pkgDestination.DestinationName = senderId;
                    // Uses local time.
                    pkgDestination.CreationTimestamp = DateTime.Now;
                    // The returned value, if any, is not used here.
                    configPersist.AddPackageDestination(context, pkgDestination);
                }

                // Assign Successful Return value
                retVal = true;
            }
            catch (Exception e)
            {
                // Logs only the message before rethrowing.
                Log.Error(e.Message);
                throw e;
            }

            // True whenever the method returns.
            return retVal;
        }

        #region Overrideable Methods
        /// <summary>
        /// Virtual method for Retrieving Package Payload
        /// </summary>
        protected virtual string ReceivePackagePayload(Package package)
        {
            // The base version stores the payload text unchanged.
            return package.Payload;
        }
        #endregion


        /// <summary>
        /// Method for Updating Package Dispatch Status
        /// </summary>
        public void UpdatePackageOutboundStatus(IPersistenceContext context, Guid packageId, int destinationId, PackageStatusType status, string MessageText)
        {
            // Guid.Empty here means no receipt, which the main overload writes as a null
            // ReceiptId.
            UpdatePackageOutboundStatus(context, packageId, destinationId, status, MessageText, Guid.Empty);
        }

        /// <summary>
        /// Method for Updating Package Dispatch Status
        /// </summary>
        public void UpdatePackageOutboundStatus(IPersistenceContext context, Guid packageId, int destinationId, PackageStatusType status, string MessageText, Guid receiptId)
        {
            // Holds the status statement first and then the history insert.
            string strSql = string.Empty;

            // Status and history are written in two separate statements; only the history insert
            // is retried.
            try
            {
                // Reused for both statements, cleared before each.
                IDataParameterManager paramMan = GetParameterManager();

                // The existing row for this package and destination decides between insert and
                // update, so each pair keeps one status row while history grows by one row per
                // call.
                PackageStatus packageStatusType = GetPackageOutboundStatus(context, packageId, destinationId);
                // No status row yet for this pair, so one is inserted.
                if (packageStatusType == null)
                {
                    // Used on the first status for the pair, such as NotSent at dispatch time.
                    strSql = @"
                    INSERT INTO [RCPackageOutboundStatus]
                               ([PackageId]
                               ,[DestinationId]
                               ,[Status]
                               ,[ReceiptId]
                               ,[LastModifiedTimeStamp])
                         VALUES
                               (@PackageId
                               ,@DestinationId
                               ,@Status
                               ,@ReceiptId
                               ,GETDATE())";
                }
                else
                {
                    // Later changes overwrite Status and ReceiptId on the existing row.
                    strSql = @"
                    UPDATE [RCPackageOutboundStatus]
                       SET [Status] = @Status
                          ,[ReceiptId] = @ReceiptId
                          ,[LastModifiedTimeStamp] = GETDATE()
                     WHERE ([PackageId] = @PackageId AND [DestinationId] = @DestinationId)";
                }

                // Add Status parameters.
                paramMan.Clear();
                // The key pair identifies the status row in both statements.
                paramMan.Add("@PackageId", packageId);
                // Part of the same key.
                paramMan.Add("@DestinationId", destinationId);
                // Stored as the int value of the enum.
                paramMan.Add("@Status", (int)status);
                // Guid.Empty is the no-receipt marker, so it is added as null instead of as the
                // empty Guid.
                if (receiptId == Guid.Empty)
                {
                    // Null here leaves the ReceiptId column empty for this status.
                    paramMan.Add("@ReceiptId", null);
                }
                else
                {
                    // A real receipt id is stored with the status.
                    paramMan.Add("@ReceiptId", receiptId);
                }

                // The status row is written once, without the retry loop used for history.
                ExecuteNonQuery(context.DBConnection, CommandType.Text, strSql, paramMan.GetParameters());

                // Define PackageStatusHistory for Outbound Package
                strSql = @"
                    INSERT INTO [RCPackageOutboundStatusHistory]
                               ([PackageId]
                               ,[DestinationId]
                               ,[Status]
                               ,[MessageText]
                               ,[ReceiptId]
                               ,[LastModifiedTimeStamp])
                         VALUES
                               (@PackageId
                               ,@DestinationId
                               ,@Status
                               ,@MessageText
                               ,@ReceiptId
                               ,GETDATE())";

                // Same five-attempt, 3 ms retry as the inbound history insert; the status row
                // above stays written even if all five history attempts fail.
                int retrys = 5;
                // Stops after a successful insert or after the final failure is rethrown.
                while (retrys > 0)
                {
                    // Parameters are rebuilt on each attempt because the manager is cleared first.
                    try
                    {
                        // Add Status History parameters.
                        paramMan.Clear();
                        // The history row copies the key pair.
                        paramMan.Add("@PackageId", packageId);
                        // Lets history be filtered per destination later.
                        paramMan.Add("@DestinationId", destinationId);
                        // Stored as int, like the status row.
                        paramMan.Add("@Status", (int)status);
                        // A null message is passed on as null and any other text as it is.
                        paramMan.Add("@MessageText", MessageText == string.Empty ? "" : MessageText);
                        // The same empty-Guid-to-null rule as for the status row.
                        if (receiptId == Guid.Empty)
                        {
                            // No receipt for this history entry.
                            paramMan.Add("@ReceiptId", null);
                        }
                        else
                        {
                            // The receipt id is kept alongside the history entry.
                            paramMan.Add("@ReceiptId", receiptId);
                        }

                        // Update Status History record
                        ExecuteNonQuery(context.DBConnection, CommandType.Text, strSql, paramMan.GetParameters());

                        // Ends the loop after success.
                        retrys = 0;
                    }
                    catch
                    {
                        // One attempt fewer remains.
                        retrys--;
                        // On the last attempt the error goes to the outer handler.
                        if (retrys == 0)
                        {
                            // Rethrows the original exception unchanged.
                            throw;
                        }
                        // Brief pause before retrying.
                        Thread.Sleep(3);
                    }
                }
            }
            catch (Exception e)
            {
                // Log Exception
                Log.Error(e.Message);
                // Logged once above and then passed to the caller.
                throw e;
            }
        }

        /// <summary>
        /// Method for Retrieving Package Dispatch Status
        /// </summary>
        public PackageStatus GetPackageOutboundStatus(IPersistenceContext context, Guid packageId, int destinationId)
        {
            // Null is returned when the pair has no status row, which UpdatePackageOutboundStatus
            // takes as the signal to insert.
            PackageStatus packageStatusType = null;

            // Create sql string
            const string SQL = @"
                SELECT [PackageId]
                      ,[DestinationId]
                      ,[Status]
                      ,[ReceiptId]
                      ,[LastModifiedTimeStamp]
                  FROM [RCPackageOutboundStatus]
                WHERE [PackageId] = @PackageId AND [DestinationId] = @DestinationId;";

            // Any read or cast error is logged and rethrown.
            try
            {
                // Add the selection parameters.
                IDataParameterManager paramMan = GetParameterManager();
                // Both parts of the key are needed to find the row.
                paramMan.Add("@PackageId", packageId);
                // The destination half of the key.
                paramMan.Add("@DestinationId", destinationId);

                // The result table is named Status through the table-name array passed to
                // FillDataset.
                DataSet ds = new DataSet();
                // Fills one table named Status from the select.
                FillDataset(context.DBConnection, CommandType.Text, SQL, ds, new string[] { "Status" },
                    paramMan.GetParameters());

                // Only the first row is read; an empty table leaves the result null.
                if (ds.Tables["Status"].Rows.Count > 0)
                {
                    // The first matching row is the one mapped.
                    DataRow dr = ds.Tables["Status"].Rows[0];

                    // Created only when a row was found.
                    packageStatusType = new PackageStatus();
                    // Columns are unboxed directly, so their stored types must be Guid, int and
                    // DateTime.
                    packageStatusType.PackageId = (System.Guid)dr["PackageId"];
                    // Must be non-null for this cast.
                    packageStatusType.DestinationId = (int)dr["DestinationId"];
                    // Unboxed as int and then cast to the enum with no check that the value is
                    // defined.
                    packageStatusType.Status = (PackageStatusType)(int)dr["Status"];
                    // ReceiptId is stored as null when there was no receipt, so it is read only
                    // when present.
                    if (!dr.IsNull("ReceiptId"))
                    {
                        // Set only when a receipt exists.
                        packageStatusType.ReceiptId = (System.Guid)dr["ReceiptId"];
                    }
                    // Must be non-null for this cast.
                    packageStatusType.LastModifiedTimeStamp = (DateTime)dr["LastModifiedTimeStamp"];
                }
            }
            catch (Exception e)
            {
                // Log Exception
                Log.Error(e.Message);
                // Logged and rethrown.
                throw e;
            }

            // Null or the mapped status row.
            return packageStatusType;
        }

        /// <summary>
        /// Method for Retrieving Package Dispatch Status History
        /// </summary>
        public List<PackageStatusHistory> GetPackageOutboundStatusHistory(IPersistenceContext context, Guid packageId)
        {
            // Returned empty when the package has no history; the query has no ORDER BY, so rows
            // come in whatever order the engine returns.
            List<PackageStatusHistory> pkgStatusHistoryTypeList = new List<PackageStatusHistory>();

            // Create sql string
            const string SQL = @"
                SELECT [PackageId]
                      ,[DestinationId]
                      ,[Status]
                      ,[MessageText]
                      ,[LastModifiedTimeStamp]
                  FROM [RCPackageOutboundStatusHistory]
                WHERE [PackageId] = @PackageId;";

            // Errors are logged and rethrown.
            try
            {
                // Add the selection parameters.
                IDataParameterManager paramMan = GetParameterManager();
                // Only the package filters this query, so history for all its destinations is
                // returned.
                paramMan.Add("@PackageId", packageId);

                // The table is named after the history table.
                DataSet ds = new DataSet();
                // Fills the result under the table name looked up just below.
                FillDataset(context.DBConnection, CommandType.Text, SQL, ds, new string[] { "RCPackageOutboundStatusHistory" },
                    paramMan.GetParameters());

                // Maps each history row to one object in row order.
                foreach (DataRow dr in ds.Tables["RCPackageOutboundStatusHistory"].Rows)
                {
                    // One object per row.
                    PackageStatusHistory pkgStatusHistoryType = new PackageStatusHistory();
                    // Direct unboxing; non-null columns are required here.
                    pkgStatusHistoryType.PackageId = (System.Guid)dr["PackageId"];
                    // The destination that this history entry belongs to.
                    pkgStatusHistoryType.DestinationId = (int)dr["DestinationId"];
                    // Cast to the enum without checking that the value is defined.
                    pkgStatusHistoryType.Status = (PackageStatusType)(int)dr["Status"];
                    // MessageText may be null in storage, so it is copied only when present.
                    if (!dr.IsNull("MessageText"))
                    {
                        // Copied as stored.
                        pkgStatusHistoryType.MessageText = (string)dr["MessageText"];
                    }
                    // Must be non-null for this cast.
                    pkgStatusHistoryType.LastModifiedTimeStamp = (DateTime)dr["LastModifiedTimeStamp"];
                    // Keeps the row order returned by the query.
                    pkgStatusHistoryTypeList.Add(pkgStatusHistoryType);
                }
            }
            catch (Exception e)
            {
                // Log Exception
                Log.Error(e.Message);
                // Logged and rethrown.
                throw e;
            }

            // The list may be empty but is never null.
            return pkgStatusHistoryTypeList;
        }

        /// <summary>
        /// Method for Retrieving Package Dispatch Status History by Destination
        /// </summary>
        public List<PackageStatusHistory> GetPackageOutboundStatusHistoryForDestination(IPersistenceContext context, Guid packageId, int DestinationId)
        {
            // Same mapping as GetPackageOutboundStatusHistory, narrowed to one destination.
            List<PackageStatusHistory> pkgStatusHistoryTypeList = new List<PackageStatusHistory>();

            // Create sql string
            const string SQL = @"
                SELECT [PackageId]
                      ,[DestinationId]
                      ,[Status]
                      ,[MessageText]
                      ,[LastModifiedTimeStamp]
                  FROM [RCPackageOutboundStatusHistory]
                WHERE  [PackageId] = @PackageId 
                       AND [DestinationId] = @DestinationId;";

            // Errors are logged and rethrown.
            try
            {
                // Add the selection parameters.
                IDataParameterManager paramMan = GetParameterManager();
                // The package half of the filter.
                paramMan.Add("@PackageId", packageId);
                // The extra filter on DestinationId.
                paramMan.Add("@DestinationId", DestinationId);

                // Filled under the same table name as the unfiltered history query.
                DataSet ds = new DataSet();
                // Fills one table from the filtered select.
                FillDataset(context.DBConnection, CommandType.Text, SQL, ds, new string[] { "RCPackageOutboundStatusHistory" },
                    paramMan.GetParameters());

                // Each row becomes one history entry.
                foreach (DataRow dr in ds.Tables["RCPackageOutboundStatusHistory"].Rows)
                {
                    // One object per row.
                    PackageStatusHistory pkgStatusHistoryType = new PackageStatusHistory();
                    // Direct unboxing of non-null columns.
                    pkgStatusHistoryType.PackageId = (System.Guid)dr["PackageId"];
                    // Always the requested destination because of the filter.
                    pkgStatusHistoryType.DestinationId = (int)dr["DestinationId"];
                    // Cast to the enum without a defined-value check.
                    pkgStatusHistoryType.Status = (PackageStatusType)(int)dr["Status"];
                    // Only non-null messages are copied.
                    if (!dr.IsNull("MessageText"))
                    {
                        // Copied as stored.
                        pkgStatusHistoryType.MessageText = (string)dr["MessageText"];
                    }
                    // Must be non-null.
                    pkgStatusHistoryType.LastModifiedTimeStamp = (DateTime)dr["LastModifiedTimeStamp"];
                    // Added in query order.
                    pkgStatusHistoryTypeList.Add(pkgStatusHistoryType);
                }
            }
            catch (Exception e)
            {
                // Log Exception
                Log.Error(e.Message);
                // Logged and rethrown.
                throw e;
            }

            // Empty when nothing matched.
            return pkgStatusHistoryTypeList;
        }

        /// <summary>
        /// Method for Retrieving Package Inbound Status History
        /// </summary>
        public List<PackageStatusHistory> GetPackageInboundStatusHistory(IPersistenceContext context, Guid packageId)
        {
            // Unlike the outbound history reads, this one orders rows oldest first and reads them
            // with a data reader instead of a DataSet.
            List<PackageStatusHistory> pkgStatusHistoryTypeList = new List<PackageStatusHistory>();

            // Create sql string
            const string SQL = @"
                SELECT [PackageId]
                      ,[Status]
                      ,[MessageText]
                      ,[LastModifiedTimeStamp]
                FROM   [RCPackageInboundStatusHistory]
                WHERE  [PackageId] = @PackageId
                ORDER BY [LastModifiedTimeStamp] ASC;";

            // Errors are logged and rethrown.
            try
            {
                // Add the selection parameters.
                IDataParameterManager paramMan = GetParameterManager();
                // The only filter is the package id.
                paramMan.Add("@PackageId", packageId);

                // The reader is disposed by the using block even if mapping throws.
                using (IDataReader dr = 
                    ExecuteReader(context.DBConnection, CommandType.Text, 
                    SQL, paramMan.GetParameters()))
                {
                    // A null reader leaves the list empty.
                    if (dr != null)
                    {
                        // Reads forward, one history entry per row.
                        while (dr.Read())
                        {
                            // Fields are read by position, so the column order in the SELECT
                            // (PackageId, Status, MessageText, LastModifiedTimeStamp) must stay as
                            // it is.
                            PackageStatusHistory pkgStatusHistoryType = 
                                new PackageStatusHistory();
                            // Column 0 is PackageId.
                            pkgStatusHistoryType.PackageId = dr.GetGuid(0);
                            // Column 1 is the status int.
                            pkgStatusHistoryType.Status = (PackageStatusType)dr.GetInt32(1);
                            // Column 2, MessageText, may be null.
                            if (!dr.IsDBNull(2))
                            {
                                // Copied only when not null.
                                pkgStatusHistoryType.MessageText = dr.GetString(2);
                            }
                            // Column 3 is the timestamp.
                            pkgStatusHistoryType.LastModifiedTimeStamp = dr.GetDateTime(3);
                            // Appended in timestamp order.
                            pkgStatusHistoryTypeList.Add(pkgStatusHistoryType);
                        }
                        // Closes the reader before the using block disposes it.
                        dr.Close();
                    }
                }
            }
            catch (Exception e)
            {
                // Log Exception
                Log.Error(e.Message);
                // Logged and rethrown.
                throw e;
            }

            // Entries are oldest first.
            return pkgStatusHistoryTypeList;
        }

        /// <summary>
        /// Method for Retrieving Packages to Dispatch by destination
        /// </summary>
        public List<Package> GetOutboundPackages(IPersistenceContext context, PackageStatusType status, int destinationId)
        {
            // One entry per package whose status row for this destination has the requested
            // status, oldest modification first.
            List<Package> packageList = new List<Package>();

            // Failures are logged with their inner exceptions and rethrown.
            try
            {
                // Create sql string
                const string SQL = @"
                    SELECT po.PackageId
                          ,po.PackageTypeId
                          ,po.PayloadTypeId
                          ,po.Payload
                          ,po.PayloadPath
                          ,po.IsSystemPackage
                          ,po.DispatchTimeStamp
                          ,po.LastModifiedTimeStamp
						  ,pt.Name as PackageTypeName
                          ,pt.IsCompressionEnabled
                      FROM RCPackageOutbound po
                      JOIN RCPackageOutboundStatus pos
                        ON po.PackageId = pos.PackageId
                      LEFT OUTER JOIN RCPackageType pt
                        ON po.PackageTypeId = pt.PackageTypeId
                     WHERE pos.Status = @Status
                      AND  pos.DestinationId = @DestinationId
                     ORDER BY po.LastModifiedTimestamp";

                // Add the selection parameters.
                IDataParameterManager paramMan = GetParameterManager();
                // The enum is compared as its int value.
                paramMan.Add("@Status", (int)status);
                // Restricts the join to one destination's status rows.
                paramMan.Add("@DestinationId", destinationId);

                // Filled under the table name RCPackageOutbound.
                DataSet ds = new DataSet();
                // The LEFT JOIN keeps packages whose type row is missing, leaving PackageTypeName
                // and IsCompressionEnabled null.
                FillDataset(context.DBConnection, CommandType.Text, SQL, ds, new string[] { "RCPackageOutbound" },
                    paramMan.GetParameters());

                // Guards against a DataSet with no tables.
                if (ds.Tables.Count > 0)
                {
                    // Each row is mapped through the shared outbound mapper.
                    foreach (DataRow dr in ds.Tables["RCPackageOutbound"].Rows)
                    {
                        // The status given as the filter is stamped on the package, since the
                        // query does not select the status column.
                        Package package = PopulateOutboundPackageObject(dr, status);

                        // Add the Package to the list
                        if (package != null)
                        {
                            // Only non-null packages are added.
                            packageList.Add(package);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Logged with its inner exceptions and rethrown.
                LogException("GetOutboundPackages", e);
                throw e;
            }

            // Empty when nothing matched.
            return packageList;
        }

        /// <summary>
        /// Delegates with a null partition.
        /// </summary>
        public Package GetNextOutboundPackage(IPersistenceContext context, PackageStatusType status,
            string destinationName, PayloadType payloadType)
        {
            // The partition argument is null on this path.
            return GetNextOutboundPackage(context, status, destinationName, payloadType, null);
        }

        /// <summary>
        /// Returns the single oldest matching outbound package for a destination found by name, or
        /// null when none matches.
        /// </summary>
        public Package GetNextOutboundPackage(IPersistenceContext context, PackageStatusType status, 
            string destinationName, PayloadType payloadType, string partition)
        {
            // Stays null when no row matches.
            Package package = null;

            // Failures are logged with inner messages and rethrown.
            try
            {
                // Create sql string
                const string SQL = @"
                    SELECT TOP(1) 
						   po.PackageId
                          ,po.PackageTypeId
                          ,po.PayloadTypeId
                          ,po.Payload
                          ,po.PayloadPath
                          ,po.IsSystemPackage
                          ,po.DispatchTimeStamp
                          ,po.LastModifiedTimeStamp
						  ,pt.Name as PackageTypeName
                          ,pt.IsCompressionEnabled
                      FROM RCPackageOutbound po
                      JOIN RCPackageOutboundStatus pos
                        ON po.PackageId = pos.PackageId
                      JOIN RCPackageDestination pd
                        ON pos.DestinationId = pd.DestinationId
                      LEFT OUTER JOIN RCPackageType pt
                        ON po.PackageTypeId = pt.PackageTypeId
                     WHERE pos.Status = @Status
                      AND  po.PayloadTypeId = @PayloadTypeId
					  AND  pd.DestinationName = @DestinationName
                     ORDER BY po.LastModifiedTimestamp";

                // Add the selection parameters.
                IDataParameterManager paramMan = GetParameterManager();
                // Compared as the int value of the enum.
                paramMan.Add("@Status", (int)status);
                // Only packages of this payload type are considered.
                paramMan.Add("@PayloadTypeId", (int)payloadType);
                // The destination is matched by name through the join with RCPackageDestination.
                paramMan.Add("@DestinationName", destinationName);
                paramMan.Add("@Partition", partition);

                // Filled under the table name RCPackageOutbound.
                DataSet ds = new DataSet();
                // TOP(1) with ORDER BY LastModifiedTimestamp gives the least recently modified
                // match.
                FillDataset(context.DBConnection, CommandType.Text, SQL, ds, new string[] { "RCPackageOutbound" },
                    paramMan.GetParameters());

                // Both checks prevent indexing an empty result.
                if (ds.Tables.Count > 0 && ds.Tables["RCPackageOutbound"].Rows.Count > 0)
                {
                    package = PopulateOutboundPackageObject(ds.Tables["RCPackageOutbound"].Rows[0], status);
                }
            }
            catch (Exception e)
            {
                // Logged with its inner exceptions and rethrown.
                LogException("GetNextOutboundPackage", e);
                throw e;
            }

            // Null when no package matched.
            return package;
        }

        /// <summary>
        /// Method for Retrieving Incoming Packages 
        /// </summary>
        public Package GetPackageInbound(IPersistenceContext context, Guid packageId)
        {
            // Null when no inbound row has this PackageId.
            Package package = null;

            // Failures are logged and rethrown.
            try
            {
                // Create sql string
                const string SQL = @"
                    SELECT pi.PackageId
                          ,pi.SenderId
                          ,pi.PackageTypeId
                          ,pi.PayloadTypeId
                          ,pi.Payload
                          ,pi.PayloadPath
                          ,pi.ReceiptId
                          ,pi.Status
                          ,pi.IsSystemPackage
                          ,pi.RetryCount
                          ,pi.DispatchTimeStamp
                          ,pi.LastModifiedTimeStamp
	                      ,pt.Name as PackageTypeName
                      FROM RCPackageInbound pi
                      LEFT OUTER JOIN RCPackageType pt
                        ON pi.PackageTypeId = pt.PackageTypeId
                     WHERE pi.PackageId = @PackageId ";

                // Add the selection parameters.
                IDataParameterManager paramMan = GetParameterManager();
                // The single key of the inbound table.
                paramMan.Add("@PackageId", packageId);

                // Filled under the table name RCPackageInbound.
                DataSet ds = new DataSet();
                // The LEFT JOIN keeps the package even if its type row is missing.
                FillDataset(context.DBConnection, CommandType.Text, SQL, ds, new string[] { "RCPackageInbound" },
                    paramMan.GetParameters());

                // Both checks guard the row lookup below.
                if (ds.Tables.Count > 0 && ds.Tables["RCPackageInbound"].Rows.Count > 0)
                {
                    // PackageId identifies the row, so the first row is the package.
                    DataRow dr = ds.Tables["RCPackageInbound"].Rows[0];
                    package = PopulateInboundPackageObject(dr);
                }
            }
            catch (Exception e)
            {
                // Logged with its inner exceptions and rethrown.
                LogException("GetInboundPackage", e);
                throw e;
            }

            // Null or the mapped package.
            return package;
        }

        /// <summary>
        /// Returns every inbound package whose RetryCount is above zero, in no stated order.
        /// </summary>
        public List<Package> GetInboundRetryPackages(IPersistenceContext context)
        {
            // Empty when no package awaits a retry.
            List<Package> packageList = new List<Package>();

            // Failures are logged and rethrown.
            try
            {
                // Create sql string
                const string SQL = @"
                    SELECT pi.PackageId
                          ,pi.SenderId
                          ,pi.PackageTypeId
                          ,pi.PayloadTypeId
                          ,pi.Payload
                          ,pi.PayloadPath
                          ,pi.ReceiptId
                          ,pi.Status
                          ,pi.IsSystemPackage
                          ,pi.RetryCount
                          ,pi.DispatchTimeStamp
                          ,pi.LastModifiedTimeStamp
	                      ,pt.Name as PackageTypeName
                      FROM RCPackageInbound pi
                      LEFT OUTER JOIN RCPackageType pt
                        ON pi.PackageTypeId = pt.PackageTypeId
                     WHERE pi.RetryCount > 0 ";

                // The query takes no parameters, so the FillDataset overload without them is used.
                DataSet ds = new DataSet();
                // Filled under the table name RCPackageInbound.
                FillDataset(context.DBConnection, CommandType.Text, SQL, ds, new string[] { "RCPackageInbound" });

                // Guards the row iteration below.
                if (ds.Tables.Count > 0 && ds.Tables["RCPackageInbound"].Rows.Count > 0)
                {
                    // Each row goes through the shared inbound mapper.
                    foreach (DataRow dr in ds.Tables["RCPackageInbound"].Rows)
                    {
                        // The mapper also runs the PopulatePackagePayload hook.
                        Package package = PopulateInboundPackageObject(dr);
                        // Every mapped row is added.
                        packageList.Add(package);
                    }
                }
            }
            catch (Exception e)
            {
                // Logged with its inner exceptions and rethrown.
                LogException("GetInboundRetryPackages", e);
                throw e;
            }

            // Empty when no rows matched.
            return packageList;
        }

        /// <summary>
        /// Finds inbound packages by file name alone, so the same name stored under any folder
        /// matches.
        /// </summary>
        public List<Package> GetInboundPackagesByPayloadPath(IPersistenceContext context, string payloadPath)
        {
            // Empty when nothing matched.
            List<Package> packageList = new List<Package>();

            // Failures are logged and rethrown.
            try
            {
                // Create sql string
                const string SQL = @"
                    SELECT pi.PackageId
                          ,pi.SenderId
                          ,pi.PackageTypeId
                          ,pi.PayloadTypeId
                          ,pi.Payload
                          ,pi.PayloadPath
                          ,pi.ReceiptId
                          ,pi.Status
                          ,pi.IsSystemPackage
                          ,pi.RetryCount
                          ,pi.DispatchTimeStamp
                          ,pi.LastModifiedTimeStamp
	                      ,pt.Name as PackageTypeName
                      FROM RCPackageInbound pi
                      LEFT OUTER JOIN RCPackageType pt
                        ON pi.PackageTypeId = pt.PackageTypeId
                     WHERE pi.PayloadPath LIKE @PayloadPath 
                     ORDER BY pi.DispatchTimeStamp ";

                // Add the selection parameters.
                IDataParameterManager paramMan = GetParameterManager();
                // Keeps only the file name and puts a LIKE wildcard before it; for
                // C:\in\a\data.xml the pattern is %data.xml, which also matches a stored path
                // ending in olddata.xml, and any % or _ in the name acts as a wildcard too.
                string payload = string.Format("%{0}", Path.GetFileName(payloadPath));
                // The pattern is passed as a parameter rather than inlined.
                paramMan.Add("@PayloadPath", payload);

                // Filled under the table name RCPackageInbound.
                DataSet ds = new DataSet();
                // Rows come ordered by DispatchTimeStamp, oldest first.
                FillDataset(context.DBConnection, CommandType.Text, SQL, ds, new string[] { "RCPackageInbound" },
                    paramMan.GetParameters());

                // Guards the iteration below.
                if (ds.Tables.Count > 0 && ds.Tables["RCPackageInbound"].Rows.Count > 0)
                {
                    // Each match becomes a Package.
                    foreach (DataRow dr in ds.Tables["RCPackageInbound"].Rows)
                    {
                        // Shared inbound mapping.
                        Package package = PopulateInboundPackageObject(dr);
                        // Added in dispatch order.
                        packageList.Add(package);
                    }
                }
            }
            catch (Exception e)
            {
                // Logged with its inner exceptions and rethrown.
                LogException("GetInboundRetryPackages", e);
                throw e;
            }

            // Empty when nothing matched.
            return packageList;
        }

        /// <summary>
        /// Method for Purging Old Inbound Packages
        /// </summary>
        public bool PurgeInboundPackages(IPersistenceContext context, int purgeThreshold, bool nonComplete)
        {
            // Unlike the other methods, failures are reported by returning false instead of by
            // throwing.
            bool retVal = true;

            // Any exception ends the purge at that point and sets the result to false.
            try
            {
                // The threshold is written into the SQL text rather than passed as a parameter.
                StringBuilder sql = new StringBuilder();
                // When nonComplete is false only rows whose status equals their type's
                // InboundPurgableStatus qualify; when true, every row older than the threshold
                // qualifies whatever its status.
                if (!nonComplete)
                {
                    // With a threshold of 30 the condition reads LastModifiedTimeStamp <
                    // (GETDATE() - 30).
                    sql.AppendFormat(@"
                    SELECT   RCPackageInbound.PackageId, 
                             RCPackageInbound.Status
                    FROM     RCPackageInbound INNER JOIN
                             RCPackageType ON RCPackageInbound.PackageTypeId = RCPackageType.PackageTypeId AND 
                             RCPackageInbound.Status = RCPackageType.InboundPurgableStatus
                    WHERE    RCPackageInbound.LastModifiedTimeStamp < (GETDATE() - {0})
                    GROUP BY RCPackageInbound.PackageId, RCPackageInbound.Status"
                    , purgeThreshold);
                }
                else
                {
                    // No join with RCPackageType, so rows are picked on age alone.
                    sql.AppendFormat(@"
                    SELECT   RCPackageInbound.PackageId, 
                             RCPackageInbound.Status
                    FROM     RCPackageInbound 
                    WHERE    RCPackageInbound.LastModifiedTimeStamp < (GETDATE() - {0})
                    GROUP BY RCPackageInbound.PackageId, RCPackageInbound.Status"
                    , purgeThreshold);
                }

                // Filled under the table name Packages.
                DataSet ds = new DataSet();
                // Runs the selection built above.
                FillDataset(context.DBConnection, CommandType.Text, sql.ToString(), ds, new string[] { "Packages" });

                // With no old rows nothing is deleted and the result stays true.
                if (ds.Tables["Packages"].Rows.Count > 0)
                {
                    // Each package is deleted in its own transaction, so packages already purged
                    // stay deleted if a later one fails.
                    foreach (DataRow dr in ds.Tables["Packages"].Rows)
                    {
                        // A new manager per package, holding only @PackageId.
                        IDataParameterManager paramMan = GetParameterManager();
                        // The id is passed as its string form.
                        paramMan.Add("@PackageId", dr["PackageId"].ToString());

                        // History and the package row are removed together or not at all.
                        using (PersistenceTransactionScope trxScope = context.CreateTransactionScope())
                        {
                            // Delete The Package Status History Record(s)
                            sql = new StringBuilder();
                            // History rows are deleted before the package row they refer to.
                            sql.Append(@"
                            DELETE  FROM [RCPackageInboundStatusHistory]
                            WHERE   [PackageId] = @PackageId");
                            // Deletes every history row of the package.
                            ExecuteNonQuery(context.DBConnection, CommandType.Text, sql.ToString(),
                                paramMan.GetParameters());

                            // Delete The Package Record
                            sql = new StringBuilder();
                            // Then the inbound row itself.
                            sql.Append(@"
                            DELETE  FROM [RCPackageInbound]
                            WHERE   [PackageId] = @PackageId");
                            // Uses the same @PackageId parameter.
                            ExecuteNonQuery(context.DBConnection, CommandType.Text, sql.ToString(),
                                paramMan.GetParameters());

                            // Marks the scope complete so both deletes are kept when it is
                            // disposed.
                            trxScope.Complete();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Logged with its inner exceptions; the exception is not rethrown.
                LogException("PurgeInboundPackages", e);
                // Signals the failure to the caller.
                retVal = false;
            }

            // True when every selected package was purged.
            return retVal;
        }

        /// <summary>
        /// Method for Purging Old Outbound Packages
        /// </summary>
        public bool PurgeOutboundPackages(IPersistenceContext context, int purgeThreshold, bool nonComplete)
        {
            // Failures give false instead of an exception.
            bool retVal = true;

            // Works per package and destination pair, since each destination has its own status.
            try
            {
                // The threshold is written into the SQL text.
                StringBuilder sql = new StringBuilder();
                // When nonComplete is false a pair qualifies only if its status equals the type's
                // OutboundPurgableStatus; when true any status row older than the threshold
                // qualifies.
                if (!nonComplete)
                {
                    // Ages are measured on the status row's timestamp, not on the package row's.
                    sql.AppendFormat(
                        @"
                    SELECT		po.PackageId, 
			                    pos.DestinationId
                    FROM		RCPackageOutbound po INNER JOIN
			                    RCPackageOutboundStatus pos ON po.PackageId = pos.PackageId INNER JOIN
			                    RCPackageType pt ON po.PackageTypeId = pt.PackageTypeId AND 
			                    pos.Status = pt.OutboundPurgableStatus
                    WHERE		pos.LastModifiedTimeStamp < (GETDATE() - {0})
                    GROUP BY	po.PackageId, pos.DestinationId", purgeThreshold);
                }
                else
                {
                    // Reads only the status table, so packages without a type row are included
                    // too.
                    sql.AppendFormat(@"
                    SELECT		pos.PackageId, 
			                    pos.DestinationId
                    FROM		RCPackageOutboundStatus pos
                    WHERE		pos.LastModifiedTimeStamp < (GETDATE() - {0})
                    GROUP BY	pos.PackageId, pos.DestinationId", purgeThreshold);
                }

                // Filled under the table name Packages.
                DataSet ds = new DataSet();
                // Runs the selection built above.
                FillDataset(context.DBConnection, CommandType.Text, sql.ToString(), ds, new string[] { "Packages" });

                // With no qualifying pairs nothing is deleted.
                if (ds.Tables["Packages"].Rows.Count > 0)
                {
                    // Each pair is handled on its own.
                    foreach (DataRow dr in ds.Tables["Packages"].Rows)
                    {
                        // Holds both key parts for the deletes and the count below.
                        IDataParameterManager paramMan = GetParameterManager();
                        // Passed as the string form of the id.
                        paramMan.Add("@PackageId", dr["PackageId"].ToString());
                        // The destination part of the key, also as a string.
                        paramMan.Add("@DestinationId", dr["DestinationId"].ToString());

                        // The pair's history and status rows are removed together.
                        using (PersistenceTransactionScope trxScope = context.CreateTransactionScope())
                        {
                            // Delete The Package Status History Record(s)
                            sql = new StringBuilder();
                            // History first, limited to this destination.
                            sql.Append(@"
                            DELETE  FROM [RCPackageOutboundStatusHistory]
                            WHERE   [PackageId] = @PackageId AND
                                    [DestinationId] = @DestinationId");
                            // Deletes the pair's history rows.
                            ExecuteNonQuery(context.DBConnection, CommandType.Text, sql.ToString(),
                                paramMan.GetParameters());

                            // Delete The Package Status Record
                            sql = new StringBuilder();
                            // Then the status row for the same pair.
                            sql.Append(@"
                            DELETE  FROM [RCPackageOutboundStatus]
                            WHERE   [PackageId] = @PackageId AND
                                    [DestinationId] = @DestinationId");
                            // Same parameters as the history delete.
                            ExecuteNonQuery(context.DBConnection, CommandType.Text, sql.ToString(),
                                paramMan.GetParameters());

                            // Keeps both deletes when the scope is disposed.
                            trxScope.Complete();
                        }

                        // The package row is kept while any destination still has a status row;
                        // for a package sent to destinations 3 and 7 where only 3 qualified, one
                        // status row remains and the package row stays.
                        sql = new StringBuilder();
                        sql.Append(@"
                            SELECT COUNT(*) FROM [RCPackageOutboundStatus]
                            WHERE   [PackageId] = @PackageId");
                        // Counts the status rows left for this package.
                        int? count = (int?)ExecuteScalar(context.DBConnection, CommandType.Text, sql.ToString(),
                            paramMan.GetParameters());

                        // A null count leaves the package row in place.
                        if (count != null && (count == 0))
                        {
                            // The package row is deleted in its own scope once no destination
                            // refers to it.
                            using (PersistenceTransactionScope trxScope = context.CreateTransactionScope())
                            {
                                // Delete the Package Record
                                sql = new StringBuilder();
                                // Removes the outbound row itself.
                                sql.Append(@"
                                    DELETE  FROM [RCPackageOutbound]
                                    WHERE   [PackageId] = @PackageId");
                                // Deletes by PackageId.
                                ExecuteNonQuery(context.DBConnection, CommandType.Text, sql.ToString(),
                                    paramMan.GetParameters());

                                // Keeps the delete when the scope is disposed.
                                trxScope.Complete();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Logged with its inner exceptions; not rethrown.
                LogException("PurgeOutboundPackages", e);
                // Signals the failure to the caller.
                retVal = false;
            }

            // True when all qualifying pairs were purged.
            return retVal;
        }

        /// <summary>
        /// Method for Purging Outbound Files no longer referenced by pending Packages
        /// </summary>
        public int PurgeOutboundFiles(IPersistenceContext context, string outboundFileLocation)
        {
            // Counts only files actually deleted; on an exception the count reached so far is
            // returned.
            int fileDeleteCount = 0;

            // Exceptions are logged and not rethrown.
            try
            {
                // Collects file-payload packages whose status has not yet reached the purgeable
                // state; their files must stay.
                StringBuilder sql = new StringBuilder();

                // The payload type is inlined as the int value of PayloadType.File.
                sql.AppendFormat(@"
                    SELECT	  pos.PackageId
		                    , pos.DestinationId
		                    , pos.Status
		                    , po.PayloadPath
                            , pt.OutboundPurgableStatus
		                    , pos.LastModifiedTimeStamp
                    FROM      RCPackageOutbound po 
                    INNER JOIN RCPackageType pt
                            ON pt.PackageTypeId = po.PackageTypeId
                    INNER JOIN RCPackageOutboundStatus pos 
                            ON po.PackageId = pos.PackageId
                    WHERE    (po.PayloadTypeId = {0}) AND
                             (pos.Status != pt.OutboundPurgableStatus)
                    ORDER BY  pos.PackageId, pos.DestinationId"
                , (int)PayloadType.File);

                // Filled under the table name Packages.
                DataSet ds = new DataSet();
                // Runs the pending-file query once for all files.
                FillDataset(context.DBConnection, CommandType.Text, sql.ToString(), ds, new string[] { "Packages" });

                // Looks through every file under the folder, including subfolders.
                string[] files = Directory.GetFiles(outboundFileLocation, "*.*", SearchOption.AllDirectories);
                // Guards the loop below.
                if (files != null)
                {
                    // Each file is kept or deleted on its own.
                    foreach (string file in files)
                    {
                        // Files are deleted unless a pending package refers to them.
                        bool fileDeleteOk = true;

                        // With no pending rows every file in the folder becomes a delete
                        // candidate.
                        if (ds.Tables["Packages"].Rows.Count > 0)
                        {
                            // Matches on file name alone, doubling single quotes for the filter
                            // literal; o'neil.dat becomes the filter PayloadPath LIKE
                            // '%o''neil.dat'.
                            DataRow[] rows = ds.Tables["Packages"].Select(
                                string.Format("PayloadPath LIKE '%{0}'", Path.GetFileName(file).Replace("'", "''")));

                            // Any pending match keeps the file.
                            if (rows.Length > 0)
                            {
                                // The file is still referenced, so it is kept.
                                fileDeleteOk = false;
                            }
                        }

                        // Only unreferenced files reach the attribute checks.
                        if (fileDeleteOk)
                        {
                            // Attributes are read fresh for each file.
                            FileInfo fi = new FileInfo(file);
                            // System, read-only and hidden files are skipped with a warning and
                            // not counted.
                            if ((fi.Attributes & FileAttributes.System) == FileAttributes.System)
                            {
                                // Logs the path and moves on without deleting.
                                Log.Warn("Attempt to delete System file [{0}]", file);
                                // Continues with the next file.
                                continue;
                            }
                            else if ((fi.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                            {
                                // Read-only files are left in place.
                                Log.Warn("Attempt to delete ReadOnly file [{0}]", file);
                                // Continues with the next file.
                                continue;
                            }
                            else if ((fi.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                            {
                                // Hidden files are left in place.
                                Log.Warn("Attempt to delete Hidden file [{0}]", file);
                                // Continues with the next file.
                                continue;
                            }

                            // Deletes a file that no pending package names.
                            File.Delete(file);
                            // Each deletion is logged.
                            Log.Info("Outbound File [{0}] Deleted", file);
                            // Counted only after a successful delete.
                            fileDeleteCount++;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Logged; the method still returns the count so far.
                LogException("PurgeOutboundFiles", e);
            }

            // Number of files removed.
            return fileDeleteCount;
        }

        /// <summary>
        /// Method for Retrieving Packages infortmation from Persistence Storage
        /// </summary>
        public IList<PackageInfo> GetPackageInfo(IPersistenceContext context, PackageInfoRequest request)
        {
            // Outbound results are added first, then inbound ones, all into this one list.
            List<PackageInfo> packages = new List<PackageInfo>();

            // Failures are logged with their inner exceptions and rethrown.
            try
            {
                // These flags select which directions are queried.
                bool inbound = false;
                // Set together with inbound from the request direction below.
                bool outbound = false;

                // Determine which directions to query
                if (request.Direction != null)
                {
                    // A set direction selects exactly one side.
                    inbound = (request.Direction == PackageInfoDirection.Inbound);
                    // Only one of the two flags can be true here.
                    outbound = (request.Direction == PackageInfoDirection.Outbound);
                }
                else
                {
                    // With no direction both sides are queried.
                    inbound = true;
                    // Outbound is queried as well.
                    outbound = true;
                }

                // Outbound packages are queried first.
                if (outbound)
                {
                    // This builder is passed to the SQL builder, which does not use it.
                    StringBuilder sql = new StringBuilder(1000);

                    // The builder adds its filter parameters to this manager, and the same set is
                    // passed to each query.
                    IDataParameterManager paramMan = GetParameterManager();
                    // Returns two or three statements sharing one filter, or null when the request
                    // has no filter.
                    string[] sqlList = BuildPackageInfoOutboundSql(request, sql, paramMan);

                    // A null list means no filters were given.
                    if (sqlList != null)
                    {
                        // Collects the result tables under fixed names for the relations built
                        // later.
                        DataSet ds = new DataSet();

                        // Index 0 fills Package, 1 fills PackageStatus and 2 fills PackageHistory
                        // when history was asked for.
                        for (byte idx = 0; idx < sqlList.Length; idx++)
                        {
                            // A new DataSet is used for each statement.
                            DataSet dsTemp = new DataSet();

                            // Assign the table name
                            string tableName = null;
                            // The first statement selects the packages.
                            if (idx == 0)
                            {
                                // Table name used for the package rows.
                                tableName = "Package";
                            }
                            else if (idx == 1)
                            {
                                // Table name used for the status rows.
                                tableName = "PackageStatus";
                            }
                            else if (idx == 2)
                            {
                                // Table name used for the history rows.
                                tableName = "PackageHistory";
                            }

                            // Every statement uses the same WHERE text, so the full parameter set
                            // applies to each.
                            FillDataset(context.DBConnection, CommandType.Text, sqlList[idx],
                                dsTemp, new string[] { tableName }, paramMan.GetParameters());

                            // A DataTable can belong to only one DataSet, so a copy is added to
                            // the combined set.
                            ds.Tables.Add(dsTemp.Tables[tableName].Copy());
                        }

                        // Builds outbound PackageInfo objects from the combined tables.
                        ProcessPackageInfoResults(packages, ds, true);
                    }
                    else
                    {
                        // Logged only; no outbound rows are added and no exception is thrown.
                        Log.Error("GetPackageInfo: No selection parameters provided for query");
                    }
                }

                // Inbound packages follow the outbound ones in the result list.
                if (inbound)
                {
                    // Passed on but not used by the builder.
                    StringBuilder sql = new StringBuilder(1000);

                    // A new manager, so outbound parameters do not carry over.
                    IDataParameterManager paramMan = GetParameterManager();
                    // Same shape as the outbound statements but over the inbound tables.
                    string[] sqlList = BuildPackageInfoInboundSql(request, sql, paramMan);

                    // Null when the request had no filter.
                    if (sqlList != null)
                    {
                        // Combined set for the inbound tables.
                        DataSet ds = new DataSet();

                        // Same index-to-table naming as the outbound loop.
                        for (byte idx = 0; idx < sqlList.Length; idx++)
                        {
                            // New DataSet per statement.
                            DataSet dsTemp = new DataSet();

                            // Assign the table name
                            string tableName = null;
                            // Package rows.
                            if (idx == 0)
                            {
                                // Table name for inbound package rows.
                                tableName = "Package";
                            }
                            else if (idx == 1)
                            {
                                // Table name for the sender status rows.
                                tableName = "PackageStatus";
                            }
                            else if (idx == 2)
                            {
                                // Table name for inbound history rows.
                                tableName = "PackageHistory";
                            }

                            // All inbound statements share the same parameters.
                            FillDataset(context.DBConnection, CommandType.Text, sqlList[idx],
                                dsTemp, new string[] { tableName }, paramMan.GetParameters());

                            // The copy is needed because the temporary set still owns the original
                            // table.
                            ds.Tables.Add(dsTemp.Tables[tableName].Copy());
                        }

                        // Builds inbound PackageInfo objects.
                        ProcessPackageInfoResults(packages, ds, false);
                    }
                    else
                    {
                        // Logged only; no exception is thrown.
                        Log.Error("GetPackageInfo: No selection parameters provided for query");
                    }
                }
            }
            catch (Exception e)
            {
                LogException("GetPackageInfo", e);
                throw e;
            }

            // Outbound entries first, then inbound ones.
            return packages;
        }

        /// <summary>
        /// Builds one WHERE fragment from the request, joining filters with AND, and uses it for
        /// every statement; each statement aliases its main table as p so p.PackageId resolves in
        /// all of them.
        /// </summary>
        private string[] BuildPackageInfoOutboundSql(PackageInfoRequest request, StringBuilder sql, IDataParameterManager parameters)
        {
            // Stays null when the request has no filters.
            List<string> sqlList = null;
            // Collects the AND-joined filter text.
            StringBuilder selectStatement = new StringBuilder(500);

            // Stays true while no filter has been added; it controls the AND separators and
            // whether any SQL is returned.
            bool firstParameter = true;
            // The package id filter, when present, is always first.
            if (request.PackageId != null)
            {
                // The first condition needs no AND before it.
                selectStatement.Append(" (p.PackageId = @PackageId) ");
                // Passed as a parameter.
                parameters.Add("@PackageId", request.PackageId.Value);
                // Later filters will need an AND before them.
                firstParameter = false;
            }
            // Filters to packages sent to any named destination; since the test is on PackageId,
            // the status query still returns all destinations of a matching package, not only the
            // named ones.
            if (request.DestinationNames != null && request.DestinationNames.Count > 0)
            {
                // An AND is needed when a condition already exists.
                if (!firstParameter)
                {
                    // Joins this filter to the previous one.
                    selectStatement.Append(" AND ");
                }
                // Marks that a condition exists.
                firstParameter = false;

                // Opens a subquery over status rows joined to destinations by id.
                selectStatement.Append(@"(p.PackageId IN (
                            SELECT PackageId from RCPackageOutboundStatus pos
                              JOIN RCPackageDestination pd
                                ON pd.DestinationId = pos.DestinationId
                             WHERE pd.DestinationName IN (");

                // Controls the comma before each name after the first.
                bool firstDestination = true;
                // Gives each name its own numbered parameter.
                int destinationIndex = 0;
                // Names A and B produce IN (@DestinationName0 ,@DestinationName1 ).
                foreach (string destinationName in request.DestinationNames)
                {
                    // Numbered parameter names keep the values apart.
                    string paramName = string.Format("@DestinationName{0}", destinationIndex++);
                    // A null name is passed as the empty string.
                    parameters.Add(paramName, destinationName ?? string.Empty);
                    // The first name has no leading comma.
                    if (firstDestination)
                    {
                        // Appends the first parameter name.
                        selectStatement.AppendFormat("{0} ", paramName);
                        // Later names get a comma.
                        firstDestination = false;
                    }
                    else
                    {
                        // Appends a comma and the next parameter name.
                        selectStatement.AppendFormat(",{0} ", paramName);
                    }
                }

                // Closes the IN list, the subquery and the condition.
                selectStatement.Append(") ) ) \r\n");
            }

            // Filters by package type name through a subquery on the outbound table.
            if (request.PackageTypeNames != null && request.PackageTypeNames.Count > 0)
            {
                // Adds AND when a condition already exists.
                if (!firstParameter)
                {
                    // Joins with the previous condition.
                    selectStatement.Append(" AND ");
                }
                // Marks that a condition exists.
                firstParameter = false;

                // Subquery joining outbound packages to their types.
                selectStatement.Append(@"(p.PackageId IN (
                            SELECT PackageId from RCPackageOutbound po
                              JOIN RCPackageType pt
                                ON pt.PackageTypeId = po.PackageTypeId
                             WHERE pt.Name IN (");

                // Controls commas between type parameters.
                bool firstType = true;
                // Numbers the type parameters.
                int typeIndex = 0;
                // Each name becomes @PackageTypeName0, @PackageTypeName1 and so on.
                foreach (string typeName in request.PackageTypeNames)
                {
                    // The numbered parameter name for this type.
                    string paramName = string.Format("@PackageTypeName{0}", typeIndex++);
                    // A null type name is passed as the empty string.
                    parameters.Add(paramName, typeName ?? string.Empty);
                    // No comma before the first.
                    if (firstType)
                    {
                        // Appends the first parameter name.
                        selectStatement.AppendFormat("{0} ", paramName);
                        // Later names get a comma.
                        firstType = false;
                    }
                    else
                    {
                        // Appends a comma and the next parameter name.
                        selectStatement.AppendFormat(",{0} ", paramName);
                    }
                }

                // Closes the IN list, the subquery and the condition.
                selectStatement.Append(") ) ) \r\n");
            }

            // Selects packages with at least one destination in any listed status; the statuses
            // are written into the text as ints, not passed as parameters.
            if (request.PackageStatus != null && request.PackageStatus.Count > 0)
            {
                // Adds AND when a condition already exists.
                if (!firstParameter)
                {
                    // Joins with the previous condition.
                    selectStatement.Append(" AND ");
                }
                // Marks that a condition exists.
                firstParameter = false;

                // Subquery over the outbound status rows.
                selectStatement.Append(@"(p.PackageId IN (
                            SELECT PackageId from RCPackageOutboundStatus pos
                             WHERE pos.Status IN (");

                // Controls commas between status values.
                bool firstStatus = true;
                // Statuses Sent and Failed would append their two int values separated by a comma.
                foreach (PackageStatusType status in request.PackageStatus)
                {
                    // No comma before the first value.
                    if (firstStatus)
                    {
                        // The enum's int value goes straight into the text.
                        selectStatement.AppendFormat("{0} ", (int)status);
                        // Later values get a comma.
                        firstStatus = false;
                    }
                    else
                    {
                        // Appends a comma and the next int value.
                        selectStatement.AppendFormat(",{0} ", (int)status);
                    }
                }

                // Closes the IN list, the subquery and the condition.
                selectStatement.Append(") ) ) \r\n");
            }

            // Statements are built only when at least one filter was added.
            if (!firstParameter)
            {
                // Holds the two or three statements in table order.
                sqlList = new List<string>();

                // Create sql string
                sqlList.Add(string.Format(
                    @"
                    SELECT p.PackageId
                          ,p.PackageTypeId
                          ,p.PayloadTypeId
                          ,p.Payload
                          ,p.PayloadPath
                          ,p.IsSystemPackage
                          ,p.DispatchTimeStamp
                          ,p.LastModifiedTimeStamp
                          ,pt.Name as PackageTypeName
                      FROM RCPackageOutbound p
                      LEFT OUTER JOIN RCPackageType pt
                        ON p.PackageTypeId = pt.PackageTypeId
                     WHERE {0}
                     ORDER BY p.DispatchTimeStamp, p.PackageId; ", selectStatement.ToString()));

                // Create sql string
                sqlList.Add(string.Format(
                    @"
                    SELECT p.PackageId
                          ,p.DestinationId
                          ,p.Status
                          ,p.ReceiptId
                          ,p.LastModifiedTimeStamp
                          ,pd.DestinationName
                      FROM RCPackageOutboundStatus p
                      LEFT OUTER JOIN RCPackageDestination pd
                        ON pd.DestinationId = p.DestinationId
                     WHERE {0}
                     ORDER BY p.PackageId, p.DestinationId; ", selectStatement.ToString()));

                // The history statement is added only on request, which decides whether the
                // DataSet has two or three tables.
                if (request.IncludeHistory)
                {
                    // Create sql string
                    sqlList.Add(string.Format(@"                
                    SELECT p.PackageId
                          ,p.DestinationId
                          ,p.LastModifiedTimeStamp
                          ,p.Status
                          ,p.MessageText
                          ,p.ReceiptId
                      FROM RCPackageOutboundStatusHistory p
                     WHERE {0}
                     ORDER BY p.PackageId, p.DestinationId, p.LastModifiedTimeStamp; ", selectStatement.ToString()));
                }
            }

            // Null tells GetPackageInfo that no filter was given.
            return ((sqlList != null) ? sqlList.ToArray() : null);
        }

        /// <summary>
        /// Inbound counterpart of the outbound builder; senders stand in for destinations, matched
        /// by name to RCPackageDestination.
        /// </summary>
        private string[] BuildPackageInfoInboundSql(PackageInfoRequest request, StringBuilder sql, IDataParameterManager parameters)
        {
            // Stays null without filters.
            List<string> sqlList = null;
            // Collects the AND-joined filter text.
            StringBuilder selectStatement = new StringBuilder(500);

            // Tracks whether any condition has been added.
            bool firstParameter = true;
            // The package id filter comes first when present.
            if (request.PackageId != null)
            {
                // First condition, no AND needed.
                selectStatement.Append(" (p.PackageId = @PackageId) ");
                // Passed as a parameter.
                parameters.Add("@PackageId", request.PackageId.Value);
                // Later filters get an AND.
                firstParameter = false;
            }
            // Matches packages whose SenderId equals one of the named destinations.
            if (request.DestinationNames != null && request.DestinationNames.Count > 0)
            {
                // Adds AND when a condition exists.
                if (!firstParameter)
                {
                    // Joins with the previous condition.
                    selectStatement.Append(" AND ");
                }
                // Marks that a condition exists.
                firstParameter = false;

                // The join on DestinationName equal to SenderId relies on senders being registered
                // by name on receipt.
                selectStatement.Append(@"(p.PackageId IN (
                            SELECT PackageId from RCPackageInbound ps
                              JOIN RCPackageDestination pd
                                ON pd.DestinationName = ps.SenderId
                             WHERE pd.DestinationName IN (");

                // Controls commas between names.
                bool firstDestination = true;
                // Numbers the name parameters.
                int destinationIndex = 0;
                // One parameter per listed name.
                foreach (string destinationName in request.DestinationNames)
                {
                    // Same numbered names as in the outbound builder.
                    string paramName = string.Format("@DestinationName{0}", destinationIndex++);
                    // A null name becomes the empty string.
                    parameters.Add(paramName, destinationName ?? string.Empty);
                    // No comma before the first.
                    if (firstDestination)
                    {
                        // Appends the first parameter name.
                        selectStatement.AppendFormat("{0} ", paramName);
                        // Later names get a comma.
                        firstDestination = false;
                    }
                    else
                    {
                        // Appends a comma and the next parameter name.
                        selectStatement.AppendFormat(",{0} ", paramName);
                    }
                }

                // Closes the IN list, the subquery and the condition.
                selectStatement.Append(") ) ) \r\n");
            }

            // Filters by package type name over the inbound table.
            if (request.PackageTypeNames != null && request.PackageTypeNames.Count > 0)
            {
                // Adds AND when needed.
                if (!firstParameter)
                {
                    // Joins with the previous condition.
                    selectStatement.Append(" AND ");
                }
                // Marks that a condition exists.
                firstParameter = false;

                // Subquery joining inbound packages to their types.
                selectStatement.Append(@"(p.PackageId IN (
                            SELECT PackageId from RCPackageInbound pi
                              JOIN RCPackageType pt
                                ON pt.PackageTypeId = pi.PackageTypeId
                             WHERE pt.Name IN (");

                // Controls commas between type parameters.
                bool firstType = true;
                // Numbers the type parameters.
                int typeIndex = 0;
                // One parameter per type name.
                foreach (string typeName in request.PackageTypeNames)
                {
                    // The numbered parameter name for this type.
                    string paramName = string.Format("@PackageTypeName{0}", typeIndex++);
                    // A null name becomes the empty string.
                    parameters.Add(paramName, typeName ?? string.Empty);
                    // No comma before the first.
                    if (firstType)
                    {
                        // Appends the first parameter name.
                        selectStatement.AppendFormat("{0} ", paramName);
                        // Later names get a comma.
                        firstType = false;
                    }
                    else
                    {
                        // Appends a comma and the next parameter name.
                        selectStatement.AppendFormat(",{0} ", paramName);
                    }
                }

                // Closes the IN list, the subquery and the condition.
                selectStatement.Append(") ) ) \r\n");
            }

            // Inbound status lives on the package row itself, so this filter tests the row's own
            // status.
            if (request.PackageStatus != null && request.PackageStatus.Count > 0)
            {
                // Adds AND when needed.
                if (!firstParameter)
                {
                    // Joins with the previous condition.
                    selectStatement.Append(" AND ");
                }
                // Marks that a condition exists.
                firstParameter = false;

                // Subquery over the inbound rows.
                selectStatement.Append(@"(p.PackageId IN (
                            SELECT PackageId from RCPackageInbound pi
                             WHERE pi.Status IN (");

                // Controls commas between values.
                bool firstStatus = true;
                // Each status is written as its int value.
                foreach (PackageStatusType status in request.PackageStatus)
                {
                    // No comma before the first.
                    if (firstStatus)
                    {
                        // Appends the first int value.
                        selectStatement.AppendFormat("{0} ", (int)status);
                        // Later values get a comma.
                        firstStatus = false;
                    }
                    else
                    {
                        // Appends a comma and the next int value.
                        selectStatement.AppendFormat(",{0} ", (int)status);
                    }
                }

                // Closes the IN list, the subquery and the condition.
                selectStatement.Append(") ) ) \r\n");
            }

            // Statements are built only when some filter was added.
            if (!firstParameter)
            {
                // Holds the statements in table order.
                sqlList = new List<string>();

                // Create sql string
                sqlList.Add(string.Format(
                    @"
                    SELECT p.PackageId
                          ,p.PackageTypeId
                          ,p.PayloadTypeId
                          ,p.Payload
                          ,p.PayloadPath
                          ,p.IsSystemPackage
                          ,p.RetryCount
                          ,p.IsCompressed
                          ,p.CompressedPayloadSize
                          ,p.UncompressedPayloadSize
                          ,p.DispatchTimeStamp
                          ,p.LastModifiedTimeStamp
                          ,pt.Name as PackageTypeName
                      FROM RCPackageInbound p
                      LEFT OUTER JOIN RCPackageType pt
                        ON p.PackageTypeId = pt.PackageTypeId
                     WHERE {0}
                     ORDER BY p.DispatchTimeStamp, p.PackageId; ", selectStatement.ToString()));

                // Create sql string
                sqlList.Add(string.Format(
                    @"
                    SELECT p.PackageId
                          ,p.SenderId as DestinationName
                          ,p.Status
                          ,p.ReceiptId
                          ,p.LastModifiedTimeStamp
                          ,pd.DestinationId
                      FROM RCPackageInbound p
                      LEFT OUTER JOIN RCPackageDestination pd
                        ON pd.DestinationName = p.SenderId
                     WHERE {0}
                     ORDER BY p.PackageId, p.SenderId; ", selectStatement.ToString()));

                // Inbound history has no DestinationId, so ProcessPackageInfoResults links it to
                // the status rows by PackageId alone.
                if (request.IncludeHistory)
                {
                    // Create sql string
                    sqlList.Add(string.Format(@"                
                    SELECT p.PackageId
                          ,p.LastModifiedTimeStamp
                          ,p.Status
                          ,p.MessageText
                      FROM RCPackageInboundStatusHistory p
                     WHERE {0}
                     ORDER BY p.PackageId, p.LastModifiedTimeStamp; ", selectStatement.ToString()));
                }
            }

            // Null when the request had no filters.
            return ((sqlList != null) ? sqlList.ToArray() : null);
        }

        /// <summary>
        /// Turns the Package, PackageStatus and optional PackageHistory tables into PackageInfo
        /// objects, nesting status rows under packages and history rows under statuses through
        /// DataRelations.
        /// </summary>
        private void ProcessPackageInfoResults(List<PackageInfo> packages, DataSet ds, bool outboundPackages)
        {
            // At least the package and status tables must be present.
            if (ds.Tables.Count >= 2)
            {
                // The package table drives the output.
                DataTable pkgTable = ds.Tables["Package"];
                // Relations are created only when packages were found; each relation also adds a
                // unique constraint on its parent columns, so Package.PackageId must be unique and
                // so must the parent key of the history relation.
                if (pkgTable.Rows.Count > 0)
                {
                    // Rows exist so define relations
                    ds.Relations.Add(new DataRelation("StatusRelation",
                        ds.Tables["Package"].Columns["PackageId"],
                        ds.Tables["PackageStatus"].Columns["PackageId"]));

                    // If 3 tables will be returned then define the History relation
                    if (ds.Tables.Count == 3)
                    {
                        // Outbound history belongs to one package and destination pair, so the
                        // relation uses both columns.
                        if (outboundPackages)
                        {
                            ds.Relations.Add(new DataRelation("HistoryRelation",
                                new DataColumn[]{ds.Tables["PackageStatus"].Columns["PackageId"],
                                    ds.Tables["PackageStatus"].Columns["DestinationId"]},
                                new DataColumn[]{ds.Tables["PackageHistory"].Columns["PackageId"],
                                    ds.Tables["PackageHistory"].Columns["DestinationId"]}));
                        }
                        else
                        {
                            // Inbound has one status row per package, so PackageId alone links
                            // history to it.
                            ds.Relations.Add(new DataRelation("HistoryRelation",
                                ds.Tables["PackageStatus"].Columns["PackageId"],
                                ds.Tables["PackageHistory"].Columns["PackageId"]));
                        }
                    }

                    // One PackageInfo per package row, in the query's dispatch order.
                    foreach (DataRow pkgRow in pkgTable.Rows)
                    {
                        // A new object for each package row.
                        PackageInfo package = new PackageInfo();
                        // Copies the package columns, including the ones only the inbound query
                        // returns.
                        PopulatePackageInfoObject(pkgRow, package);

                        // The status rows of this package become its Destinations.
                        foreach (DataRow statusRow in pkgRow.GetChildRows("StatusRelation"))
                        {
                            // A new status object per child row.
                            PackageInfoStatus status = new PackageInfoStatus();
                            // Copies destination, status, receipt and timestamp.
                            PopulatePackageInfoStatusObject(statusRow, status);

                            // If 3 tables exist returned then process history
                            if (ds.Tables.Count == 3)
                            {
                                // Adds the history entries that belong to this status.
                                foreach (DataRow historyRow in statusRow.GetChildRows("HistoryRelation"))
                                {
                                    // A new history object per child row.
                                    PackageInfoHistory history = new PackageInfoHistory();
                                    // Copies timestamp, status, receipt and message.
                                    PopulatePackageInfoHistoryObject(historyRow, history);
                                    // Added to the status it belongs to.
                                    status.History.Add(history);
                                }
                            }

                            // Add the status to the list
                            package.Destinations.Add(status);
                        }

                        // The direction comes from which builder produced the tables, not from a
                        // column.
                        if (outboundPackages)
                        {
                            package.Direction = PackageInfoDirection.Outbound;
                        }
                        else
                        {
                            package.Direction = PackageInfoDirection.Inbound;
                        }
                        // Appended after any packages already in the list.
                        packages.Add(package);
                    }
                }
            }
        }

        /// <summary>
        /// Serves both directions; columns selected only by the inbound query are read only when
        /// the table has them.
        /// </summary>
        private void PopulatePackageInfoObject(DataRow row, PackageInfo package)
        {
            package.PackageId = (System.Guid)row["PackageId"];
            package.PayloadTypeId = (PayloadType)row["PayloadTypeId"];

            // Packages may have no type, so the id is optional.
            if (!row.IsNull("PackageTypeId"))
            {
                package.PackageTypeId = (int)row["PackageTypeId"];
            }
            // Null when the type row was missing from the LEFT JOIN.
            if (!row.IsNull("PackageTypeName"))
            {
                package.PackageTypeName = (string)row["PackageTypeName"];
            }
            // Payload text may be null.
            if (!row.IsNull("Payload"))
            {
                package.Payload = (string)row["Payload"];
            }
            // The path may be null.
            if (!row.IsNull("PayloadPath"))
            {
                package.PayloadPath = (string)row["PayloadPath"];
            }

            // Assigned again only when the stored value is a defined member of PayloadType.
            if (!row.IsNull("PayloadTypeId"))
            {
                // The stored value must be an int.
                int payloadTypeId = (int)row["PayloadTypeId"];
                // Undefined ints are not assigned here.
                if (Enum.IsDefined(typeof(PayloadType), payloadTypeId))
                {
                    package.PayloadTypeId = (PayloadType)payloadTypeId;
                }
            }

            // Copied only when present.
            if (!row.IsNull("LastModifiedTimeStamp"))
            {
                package.LastModifiedTimeStamp = (DateTime)row["LastModifiedTimeStamp"];
            }
            // Copied only when present.
            if (!row.IsNull("DispatchTimeStamp"))
            {
                package.DispatchTimeStamp = (DateTime)row["DispatchTimeStamp"];
            }

            package.IsSystemPackage = (bool)row["IsSystemPackage"];

            // RetryCount is selected only by the inbound package query, so the column test keeps
            // outbound rows from failing.
            if (row.Table.Columns.Contains("RetryCount") && !row.IsNull("RetryCount"))
            {
                package.RetryCount = (int)row["RetryCount"];
            }
            // Present only in inbound rows.
            if (row.Table.Columns.Contains("IsCompressed") && !row.IsNull("IsCompressed"))
            {
                package.IsCompressed = (bool)row["IsCompressed"];
            }
            // The column is read as int and widened to long; unboxing needs the exact stored type.
            if (row.Table.Columns.Contains("CompressedPayloadSize") && !row.IsNull("CompressedPayloadSize"))
            {
                package.CompressedPayloadSize = (long)(int)row["CompressedPayloadSize"];
            }
            // Same int-to-long widening as the compressed size.
            if (row.Table.Columns.Contains("UncompressedPayloadSize") && !row.IsNull("UncompressedPayloadSize"))
            {
                package.UncompressedPayloadSize = (long)(int)row["UncompressedPayloadSize"];
            }
        }

        /// <summary>
        /// For outbound rows DestinationName comes from the destination join; for inbound rows it
        /// is the SenderId under an alias.
        /// </summary>
        private void PopulatePackageInfoStatusObject(DataRow row, PackageInfoStatus status)
        {
            // Null when no destination row matched.
            if (!row.IsNull("DestinationName"))
            {
                // Copied as stored.
                status.DestinationName = (string)row["DestinationName"];
            }
            // Unboxed directly, so the column must hold an int.
            status.DestinationId = (int)row["DestinationId"];
            // Status is assigned only when stored and defined in the enum.
            if (!row.IsNull("Status"))
            {
                // The stored value must be an int.
                int statusTypeId = (int)row["Status"];
                // Undefined values leave the status at its default.
                if (Enum.IsDefined(typeof(PackageStatusType), statusTypeId))
                {
                    // Assigned only for a defined value.
                    status.Status = (PackageStatusType)statusTypeId;
                }
            }
            // Receipt ids may be null.
            if (!row.IsNull("ReceiptId"))
            {
                // Copied as a nullable Guid.
                status.ReceiptId = (System.Guid?)row["ReceiptId"];
            }
            // Copied only when present.
            if (!row.IsNull("LastModifiedTimeStamp"))
            {
                // Copied as stored.
                status.LastModifiedTimeStamp = (DateTime)row["LastModifiedTimeStamp"];
            }
        }

        /// <summary>
        /// Copies one history row; inbound history rows have no ReceiptId column.
        /// </summary>
        private void PopulatePackageInfoHistoryObject(DataRow row, PackageInfoHistory history)
        {
            // Copied only when present.
            if (!row.IsNull("LastModifiedTimeStamp"))
            {
                // Copied as stored.
                history.LastModifiedTimeStamp = (DateTime)row["LastModifiedTimeStamp"];
            }
            // Status is assigned only when stored and defined.
            if (!row.IsNull("Status"))
            {
                // The stored value must be an int.
                int statusTypeId = (int)row["Status"];
                // Undefined values are ignored.
                if (Enum.IsDefined(typeof(PackageStatusType), statusTypeId))
                {
                    // Assigned only for a defined value.
                    history.Status = (PackageStatusType)statusTypeId;
                }
            }
            // Checks the column first because only the outbound history query selects ReceiptId.
            if (row.Table.Columns.Contains("ReceiptId") && !row.IsNull("ReceiptId"))
            {
                // Copied as a nullable Guid.
                history.ReceiptId = (System.Guid?)row["ReceiptId"];
            }
            // Messages may be null.
            if (!row.IsNull("MessageText"))
            {
                // Copied into the Message property.
                history.Message = (string)row["MessageText"];
            }
        }

        /// <summary>
        /// Virtual method for Retrieving Package Payload
        /// </summary>
        protected virtual void PopulatePackagePayload(Package package)
        {
            // Empty in the base class; it runs after the row mappers have filled every column, so
            // an override can fill or change the payload there.
            return;
        }

        /// <summary>
        /// Maps an outbound row; the status comes from the caller's filter because the outbound
        /// queries do not select it.
        /// </summary>
        private Package PopulateOutboundPackageObject(DataRow dr, 
            PackageStatusType status)
        {
            // One new package per row.
            Package package = new Package();

            package.PackageId = (System.Guid)dr["PackageId"];
            package.PayloadTypeId = (PayloadType)dr["PayloadTypeId"];
            // The type id is optional on outbound rows.
            if (!dr.IsNull("PackageTypeId"))
            {
                package.PackageTypeId = (int)dr["PackageTypeId"];
            }
            // Null when the LEFT JOIN found no type.
            if (!dr.IsNull("PackageTypeName"))
            {
                package.PackageTypeName = (string)dr["PackageTypeName"];
            }
            // Copied only when present.
            if (!dr.IsNull("Payload"))
            {
                package.Payload = (string)dr["Payload"];
            }
            // Copied only when present.
            if (!dr.IsNull("PayloadPath"))
            {
                package.PayloadPath = (string)dr["PayloadPath"];
            }
            // Copied only when present.
            if (!dr.IsNull("LastModifiedTimeStamp")) 
            {
                package.LastModifiedTimeStamp = (DateTime)dr["LastModifiedTimeStamp"];
            }
            // Copied only when present.
            if (!dr.IsNull("DispatchTimeStamp"))
            {
                package.DispatchTimeStamp = (DateTime)dr["DispatchTimeStamp"];
            }
            package.Status = status;
            package.IsSystemPackage = (bool)dr["IsSystemPackage"];
            // Comes from the package type, so a missing type leaves IsCompressionRequested at its
            // default.
            if (!dr.IsNull("IsCompressionEnabled"))
            {
                package.IsCompressionRequested = (bool)dr["IsCompressionEnabled"];
            }

            // The payload hook runs last, after every column has been copied.
            PopulatePackagePayload(package);

            // Never null.
            return package;
        }

        /// <summary>
        /// Maps an inbound row; unlike the outbound mapper it reads the stored status and sender.
        /// </summary>
        private Package PopulateInboundPackageObject(DataRow dr)
        {
            // One new package per row.
            Package package = new Package();

            package.PackageId = (System.Guid)dr["PackageId"];
            package.PayloadTypeId = (PayloadType)dr["PayloadTypeId"];
            // The sender may be null.
            if (!dr.IsNull("SenderId"))
            {
                package.SenderId = (string)dr["SenderId"];
            }
            // A receipt id may be null.
            if (!dr.IsNull("ReceiptId"))
            {
                package.ReceiptId = (System.Guid?)dr["ReceiptId"];
            }
            // Status must be stored as a non-null int; undefined values leave the default status.
            int statusTypeId = (int)dr["Status"];
            // Checks the value against the enum.
            if (Enum.IsDefined(typeof(PackageStatusType), statusTypeId))
            {
                package.Status = (PackageStatusType)statusTypeId;
            }
            // Optional type id.
            if (!dr.IsNull("PackageTypeId"))
            {
                package.PackageTypeId = (int)dr["PackageTypeId"];
            }
            // Null when the LEFT JOIN found no type.
            if (!dr.IsNull("PackageTypeName"))
            {
                package.PackageTypeName = (string)dr["PackageTypeName"];
            }
            // Copied only when present.
            if (!dr.IsNull("Payload"))
            {
                package.Payload = (string)dr["Payload"];
            }
            // Copied only when present.
            if (!dr.IsNull("PayloadPath"))
            {
                package.PayloadPath = (string)dr["PayloadPath"];
            }
            // Copied only when present.
            if (!dr.IsNull("RetryCount")) 
            {
                package.RetryCount = (int)dr["RetryCount"];
            }
            // Copied only when present.
            if (!dr.IsNull("DispatchTimeStamp"))
            {
                package.DispatchTimeStamp = (DateTime)dr["DispatchTimeStamp"];
            }
            // Copied only when present.
            if (!dr.IsNull("LastModifiedTimeStamp"))
            {
                package.LastModifiedTimeStamp = (DateTime)dr["LastModifiedTimeStamp"];
            }
            package.IsSystemPackage = (bool)dr["IsSystemPackage"];

            // Same hook as the outbound mapper, run after all columns.
            PopulatePackagePayload(package);

            // Never null.
            return package;
        }

        /// <summary>
        /// Inserts the outbound row only; destinations are written afterwards by
        /// UpdateOutboundStatus.
        /// </summary>
        private void UpdatePackageOutbound(IPersistenceContext context, ref Package package)
        {
            // Holds the insert text.
            StringBuilder strSql = new StringBuilder();

            // Failures are logged and rethrown.
            try
            {
                // Create sql string
                strSql.Append(@"
                    INSERT INTO [RCPackageOutbound]
                           ([PackageId]
                           ,[PackageTypeId]
                           ,[PayloadTypeId]
                           ,[Payload]
                           ,[PayloadPath]
                           ,[IsSystemPackage]
                           ,[DispatchTimeStamp] 
                           ,[LastModifiedTimeStamp])
                     VALUES
                           (@PackageId
                           ,@PackageTypeId
                           ,@PayloadTypeId
                           ,@Payload
                           ,@PayloadPath
                           ,@IsSystemPackage
                           ,@DispatchTimeStamp
                           ,GETDATE())");

                package.PackageId = package.PackageId == System.Guid.Empty ?
                    Guid.NewGuid() : package.PackageId;

                // By here an empty PackageId has been replaced with a new Guid on the package
                // object itself, so the status step that follows sees the id that was stored.
                IConfigurationPersistence configPersist = null;

                // Create the configuration provider
                configPersist = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();

                // Resolve PackageTypeId from PackageTypeName
                PackageType pkgType;
                // A given type name takes precedence and overwrites any PackageTypeId; with no
                // name the id is stored as the caller set it, which may be null.
                if (!string.IsNullOrEmpty(package.PackageTypeName))
                {
                    // Looks up the type by name.
                    pkgType = configPersist.GetPackageType(context, package.PackageTypeName);
                    // An unknown name stops the dispatch before anything is written.
                    if (pkgType == null)
                    {
                        // Thrown before the insert.
                        throw new Exception("Unable to Retrieve Package Type from Name");
                    }
                    package.PackageTypeId = pkgType.PackageTypeId;
                }

                // A new manager for the insert.
                IDataParameterManager paramMan = GetParameterManager();
                // Either the caller's id or the one generated above.
                paramMan.Add("@PackageId", package.PackageId);
                // Either the caller's id or the one resolved from the name.
                paramMan.Add("@PackageTypeId", package.PackageTypeId);
                // Stored as given.
                paramMan.Add("@PayloadTypeId", package.PayloadTypeId);
                // Passed through the virtual DispatchPackagePayload, so a subclass decides what
                // text is stored.
                paramMan.Add("@Payload", DispatchPackagePayload(package));
                // Stored as given.
                paramMan.Add("@PayloadPath", package.PayloadPath);
                // Stored as given.
                paramMan.Add("@IsSystemPackage", package.IsSystemPackage);
                // The dispatch time is taken here in local time, not from the package.
                paramMan.Add("@DispatchTimeStamp", DateTime.Now);

                // Writes the outbound row.
                ExecuteNonQuery(context.DBConnection, CommandType.Text, strSql.ToString(), paramMan.GetParameters());
            }
            catch (Exception e)
            {
                // Logged and rethrown to the dispatch method, which logs again.
                Log.Error(e.Message);
                throw e;
            }
        }

        /// <summary>
        /// Virtual method for Retrieving Package Payload
        /// </summary>
        protected virtual string DispatchPackagePayload(Package package)
        {
            // The base version stores the payload unchanged.
            return package.Payload;
        }


        /// <summary>
        /// Writes one NotSent status, with the status name as history message, for a single known
        /// destination id.
        /// </summary>
        private void UpdateOutboundStatus(IPersistenceContext context, Package package, int destinationId)
        {
            // Create the configuration provider
            ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();

            // An id of zero or below adds no status row and raises no error.
            if (destinationId > 0)
            {
                // The message text is the enum name, NotSent.
                UpdatePackageOutboundStatus(context, package.PackageId, destinationId,
                    PackageStatusType.NotSent, PackageStatusType.NotSent.ToString());
            }
        }

        /// <summary>
        /// The default routing sends the package to the destinations configured for its package
        /// type.
        /// </summary>
        private void UpdateOutboundStatus(IPersistenceContext context, Package package)
        {
            // False selects routing by package type.
            UpdateOutboundStatus(context, package, false);
        }

        /// <summary>
        /// Picks the destination list and writes one NotSent status and history row for each entry.
        /// </summary>
        private void UpdateOutboundStatus(IPersistenceContext context, Package package, bool allDestinations)
        {
            // The provider supplies the destination lists.
            IConfigurationPersistence configPersist = null;

            // Create the configuration provider
            configPersist = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();

            // True sends to every configured destination.
            if (allDestinations)
            {
                // Filled from the configuration just below.
                List<PackageDestination> pkgDestList = null;

                // Resolve destinations
                pkgDestList = configPersist.GetPackageDestinations(context);

                // Assign the packages to the desintations
                foreach (PackageDestination pkgDest in pkgDestList)
                {
                    // One NotSent status per destination.
                    UpdatePackageOutboundStatus(context, package.PackageId, pkgDest.DestinationId,
                        PackageStatusType.NotSent, PackageStatusType.NotSent.ToString());
                }
            }
            else
            {
                // A package without a type id gets no status rows, so its outbound row is stored
                // but listed for no destination.
                if (package.PackageTypeId != null)
                {
                    // Filled from the type's routing below.
                    List<PackageTypeDestination> pkgTypeDestinationList = null;

                    // Resolve destinations
                    pkgTypeDestinationList = configPersist.GetPackageTypeDestinations(context, 
                        package.PackageTypeId.Value);

                    // Assign the packages to the desintations
                    foreach (PackageTypeDestination pkgTypeDest in pkgTypeDestinationList)
                    {
                        // One NotSent status per destination configured for the type.
                        UpdatePackageOutboundStatus(context, package.PackageId, pkgTypeDest.DestinationId,
                            PackageStatusType.NotSent, PackageStatusType.NotSent.ToString());
                    }
                }
            }
        }

        #endregion

        #region Utility Methods ...
        /// <summary>
        /// Builds one log line from a label, the exception message and every inner message; an
        /// exception A wrapping B, logged from ReceivePackage, gives ReceivePackage Exception:A
        /// InnerException:B.
        /// </summary>
        void LogException(string message, Exception exception)
        {
            // The label starts the line.
            StringBuilder msg = new StringBuilder(message);
            // Separates the label from the message.
            msg.Append(" Exception:");
            // The outermost message comes first.
            msg.Append(exception.Message);
            // Walks the inner chain from the outermost to the innermost.
            Exception inner = exception.InnerException;
            // Stops at the innermost exception.
            while (inner != null)
            {
                // Each inner message gets its own prefix.
                msg.Append(" InnerException:");
                // Appends this inner message.
                msg.Append(inner.Message);
                // Moves one level deeper.
                inner = inner.InnerException;
            }
            // Written as a single error entry.
            Log.Error(msg.ToString());
        }
        #endregion

        /// <summary>
        /// Creates the logger on first use and reuses it afterwards.
        /// </summary>
        private ILogger Log
        {
            // Each log call in this class goes through this getter.
            get
            {
                // Only the first call creates the logger.
                if (_logger == null)
                {
                    // The factory result is cached in the field.
                    _logger = LoggingFactory.GetLogger();
                }
                // The cached logger.
                return _logger;
            }
        }
    }
}
