/*
 * Stores and retrieves message packages in SQL Server tables for both directions of travel.
 * Outbound dispatch inserts one RCPackageOutbound row, then writes one current-status row and one
 * history row for each chosen destination. Inbound receipt resolves or creates the package type,
 * inserts or updates an RCPackageInbound row, appends inbound history and registers the sender as
 * a destination. Query methods map result rows back into Package and PackageInfo objects, passing
 * each loaded Package through virtual payload hooks that a subclass can override. Purge methods
 * delete aged rows per package inside transaction scopes and delete outbound files that no active
 * package still refers to.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.IO;
using System.Transactions;

using Melbevia.Platform.DataAccess;
using Melbevia.Platform.DataAccess.SqlServer;
using Melbevia.Platform.Logging;

namespace Melbevia.Connect.Persistence
{
    /// <summary>
    /// Inherits the command helpers used throughout (GetParameterManager, ExecuteNonQuery,
    /// ExecuteScalar, ExecuteReader, FillDataset) from SqlServerDataAccessor. Every command runs on
    /// context.DBConnection, so the caller's connection and any transaction scope it opens govern
    /// the work done here.
    /// </summary>
    public class SqlPackagePersistence : SqlServerDataAccessor, IPackagePersistence
    {
        #region variables
        /// <summary>
        /// Backing field for the Log property; it stays null until the first log call creates the
        /// logger.
        /// </summary>
        ILogger _logger;
        #endregion

        #region IPackagePersistence Members

        /// <summary>
        /// Dispatch the package (single) to all destinations configured for the package type.
        /// </summary>
        /// <param name="context">The People persistence context to execute the call under.</param>
        /// <param name="package">The Package to be sent.</param>
        /// <returns>True indicates the send was successfull to the entire cluster.</returns>
        public bool DispatchPackage(IPersistenceContext context, Package package)
        {
            // Returns true or throws: false is never returned, because a failure in either step is
            // logged and rethrown.
            bool retVal = false;
            try
            {
                // The package row must be written first. This call assigns a new PackageId when it
                // is Guid.Empty and resolves PackageTypeId from PackageTypeName, and the status
                // step below reads both values.
                UpdatePackageOutbound(context, ref package);
                // Fans out to the destinations configured for the package's type. A null
                // PackageTypeId writes no status rows, leaving a stored package with no
                // destinations.
                UpdateOutboundStatus(context, package);
                retVal = true;
            }
            catch (Exception ex)
            {
                // Only the top-level message is logged here, without inner exceptions, before the
                // exception goes back to the caller.
                Log.Error(ex.Message);
                throw ex;
            }
            return retVal;
        }

        /// <summary>
        /// Dispatch the package (single) to a specific destination by destination name.
        /// </summary>
        /// <param name="context">The People persistence context to execute the call under.</param>
        /// <param name="package">The Package to be sent.</param>
        /// <param name="destinationName">The destination name to send to.</param>
        /// <returns>True if dispatched to cluster.</returns>
        public bool DispatchPackage(IPersistenceContext context, Package package, string destinationName)
        {
            bool retVal = false;
            try
            {
                // Resolved from the provider factory on each call; here it is used only to look
                // the destination up by name.
                IConfigurationPersistence configurationProvider = null;
                configurationProvider = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();

                // The package row is inserted before the destination lookup below, so an unknown
                // destination name throws after that insert has already run.
                UpdatePackageOutbound(context, ref package);

                
                // A name with no configured destination is treated as an error, unlike the fan-out
                // overloads, which write nothing for an empty destination set.
                PackageDestination packageDestination = configurationProvider.GetPackageDestinationByName(context, destinationName);
                if(packageDestination == null)
                {
                    throw new InvalidOperationException(string.Format("Unable to Retrieve Destination by Name {0}", destinationName));
                }

                // Writes one Dispatched status row and one history row for the named destination;
                // the called overload skips a DestinationId of zero or less without error.
                UpdateOutboundStatus(context, package, packageDestination.DestinationId);
                retVal = true;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                throw ex;
            }
            return retVal;
        }

        /// <summary>
        /// Dispatch the package (single) to a destination group.
        /// </summary>
        /// <param name="context">The People persistence context to execute the call under.</param>
        /// <param name="package">The Package to be sent.</param>
        /// <param name="packageDestGroup">The destination group to use.</param>
        /// <returns>
        /// True indicates the package was dispatched to the destinations of the group.
        /// </returns>
        public bool DispatchPackage(IPersistenceContext context, Package package, PackageDestinationGroup packageDestGroup)
        {
            bool retVal = false;
            try
            {
                IConfigurationPersistence configurationProvider = null;
                configurationProvider = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();

                UpdatePackageOutbound(context, ref package);

                // Each destination in the group gets its own status row, and an empty group leaves
                // the package row stored with no status rows. A destination listed twice is
                // written twice: the second pass takes the UPDATE branch and appends another
                // history row.
                foreach(PackageDestinationGroupDestination item in packageDestGroup.Destinations)
                {
                    UpdateOutboundStatus(context, package, item.DestinationId);	
                }

                retVal = true;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                throw ex;
            }
            return retVal;
        }

        /// <summary>
        /// Dispatch the package (single) to ALL destinations in the destinations table.
        /// </summary>
        /// <param name="context">The People persistence context to execute the call under.</param>
        /// <param name="package">The Package to be sent.</param>
        /// <returns>True if the package was accepted by the the cluster.</returns>
        public bool DispatchPackageAll(IPersistenceContext context, Package package)
        {
            bool retVal = false;
            try
            {
                UpdatePackageOutbound(context, ref package);
                // Passing true targets every destination returned by GetPackageDestinations,
                // whatever the package type.
                UpdateOutboundStatus(context, package, true);
                
                retVal = true;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                throw ex;
            }
            return retVal;
        }

        /// <summary>
        /// Receive the package.
        /// </summary>
        /// <param name="context">The People persistence context to execute the call under.</param>
        /// <param name="package">The Package to be sent.</param>
        /// <returns>
        /// Returns a receipient acknowledgement.
        /// This acknowledgement is sent to the origination systems sendConfirm() method, and is used to lookup the package upon a retry.
        /// </returns>
        public Guid ReceivePackage(IPersistenceContext context, Package package)
        {
            Guid retVal = Guid.Empty;
            try
            {
                // update package and status
                if (package.Status == PackageStatusType.NotSet)
                {
                    package.Status = PackageStatusType.Inbound;
                } 

                package.ReceiptId = Guid.NewGuid();

                // Inserts or updates the inbound row. This helper returns true or throws, so the
                // branch below runs whenever no exception occurs, and the method returns either a
                // receipt id or an exception.
                bool updateSuccess = this.InternalUpdatePackageInbound(context, package);

                if (updateSuccess)
                {
                    // update status history
                    PackageStatusHistory status = new PackageStatusHistory();
                    status.PackageId = package.PackageId;
                    status.Status = package.Status;
                    this.UpdatePackageInboundStatusHistory(context, status);

                    // update sender destination
                    this.UpdateSenderDestination(context, package.SenderId);

                    // set return value
                    retVal = package.ReceiptId.Value;
                }
            }
            catch (Exception ex)
            {
                // LogException includes the chain of inner exception messages, unlike the
                // Log.Error(ex.Message) calls used elsewhere.
                this.LogException("ReceivePackage", ex);
                throw ex;
            }

            return retVal;
        }

        /// <summary>
        /// Updates an inbound package. 
        /// </summary>
        /// <param name="context">The People persistence context to execute the call under.</param>
        /// <param name="package">The package.</param>
        /// <param name="message">An informational message concerning status (or error)</param>
        /// <returns>Success if updated.</returns>
        /// <remarks>Use this mthod when you want to update an inbound package.</remarks>
        public bool UpdatePackageInbound(
            IPersistenceContext context,
            Package package,
            string message)
        {
            bool retVal = false;
            try
            {
                // Runs the same type resolution and insert-or-update as ReceivePackage, but keeps
                // the Status and ReceiptId the caller set instead of generating new ones.
                retVal = this.InternalUpdatePackageInbound(context, package);

                if (retVal)
                {
                    PackageStatusHistory status = new PackageStatusHistory();
                    status.PackageId = package.PackageId;
                    status.Status = package.Status;
                    // The caller's message is stored with the history row, next to the package's
                    // current status.
                    status.MessageText = message;
                    this.UpdatePackageInboundStatusHistory(context, status);
                }
            }
            catch (Exception ex)
            {
                this.LogException("UpdatePackageInbound", ex);
                throw ex;
            }

            return retVal;
        }

        /// <summary>
        /// Updates the package inbound retry status.
        /// </summary>
        /// <param name="context">The People persistence context to execute the call under.</param>
        /// <param name="packageId">The package identifier.</param>
        /// <param name="retryCount">The retry count.</param>
        /// <returns>If the package status update is accepted, true if the operation was successfull.</returns>
        public bool UpdatePackageInboundRetryStatus(IPersistenceContext context, Guid packageId, int retryCount)
        {
            bool retVal = false;
            try
            {
                // Changes only the retry counter and the modification time. Status, payload and
                // receipt stay as they are.
                string sql =
                @"
                    UPDATE [RCPackageInbound]
                       SET [RetryCount] = @RetryCount
                          ,[LastModifiedTimeStamp] = CURRENT_TIMESTAMP
                     WHERE [PackageId] = @PackageId ";

                IDataParameterManager dpm = base.GetParameterManager();
                dpm.Add("@PackageId", packageId);
                dpm.Add("@RetryCount", retryCount);

                int affectedRows = ExecuteNonQuery(context.DBConnection, CommandType.Text, sql, dpm.GetParameters());
                // False means no inbound row has this PackageId; this method never inserts one.
                retVal = (affectedRows > 0);
            }
            catch (Exception ex)
            {
                LogException("UpdatePackageInboundRetryStatus", ex);
                throw ex;
            }
            return retVal;
        }
        
        /// <summary>
        /// Updates the package inbound status.
        /// </summary>
        /// <param name="context">The People persistence context.</param>
        /// <param name="package">The package.</param>
        /// <returns>True, if update succeeds.</returns>
        private bool InternalUpdatePackageInbound(
            IPersistenceContext context,
            Package package)
        {
            // Returns true or throws. The work has two stages. First it resolves the package type
            // to a consistent id and name pair, creating the type when only an unknown name is
            // given. Then it chooses between INSERT and UPDATE by counting the existing rows with
            // this PackageId.
            bool retVal = false;

            // init var;s
            IDataParameterManager dpm = base.GetParameterManager();
            string sql = string.Empty;

            try
            {
                IConfigurationPersistence configurationProvider = null;
                configurationProvider = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();

	            PackageType packageType = null;

                // Do the names/ids match?
	            //
	            if ((package.PackageTypeId == null) && (package.PackageTypeName == string.Empty))
	            {
		            throw new Exception("A PackageTypeId or PackageTypeName value must be provided");
	            }
	
	            // Set once the id and name on the package are known to agree with a stored type;
	            // each later branch runs only while it is still false.
	            bool AreTypesValidatedAndSet = false;
	            if (package.PackageTypeId != null)
	            {
		            // When no type has this id, the provider gives null and resolution falls
		            // through to the name lookup below.
		            packageType = configurationProvider.GetPackageType(context, package.PackageTypeId.Value);
		            if (packageType != null)
		            {
			            // An existing id is accepted when PackageTypeName is empty or equal to the
			            // stored name, ignoring case. Example: id 4 named 'Orders' with
			            // PackageTypeName 'orders' is accepted and the name becomes 'Orders'; with
			            // 'Invoices' it falls through to the lookup by name.
			            if (string.IsNullOrEmpty(package.PackageTypeName) || packageType.Name.ToLower().Equals(package.PackageTypeName.ToLower()))
			            {
				            package.PackageTypeId = packageType.PackageTypeId;
				            package.PackageTypeName = packageType.Name;
				            AreTypesValidatedAndSet = true; // All Set!
			            }
		            }
	            }

	            // Did we find it and set it?
	            //
	            if (!AreTypesValidatedAndSet)
	            {
		            // The name lookup decides when the id was absent, unknown or mismatched. On
		            // success the package's id is overwritten with the stored type's id.
		            if (package.PackageTypeName != string.Empty)
		            {
			            packageType = configurationProvider.GetPackageType(context, package.PackageTypeName);
			            if (packageType != null)
			            {
				            package.PackageTypeId = packageType.PackageTypeId;
				            package.PackageTypeName = packageType.Name;
				            AreTypesValidatedAndSet = true; // All Set!
			            }

			            if (!AreTypesValidatedAndSet)
			            {
				            // An unknown name creates a new package type whose description is the
				            // same text, and the id returned by AddPackageType is stored on the
				            // package.
				            packageType = new PackageType();
				            packageType.Name = package.PackageTypeName;
				            packageType.Description = package.PackageTypeName;
				            package.PackageTypeId = configurationProvider.AddPackageType(context, packageType);

				            if ((package.PackageTypeId != 0) || (package.PackageTypeId == null))
				            {
					            AreTypesValidatedAndSet = true; // All Set!
				            }
			            }
		            }
	            }

	            if (!AreTypesValidatedAndSet)
	            {
		            // Reached only when no id matched and the name was empty or could neither be
		            // found nor added.
		            throw new Exception("Unable to Verfiy PackageType Data");
	            }

	            // is it an insert or update?
	            sql = @"
                    SELECT  COUNT(*) 
                    FROM    [RCPackageInbound] 
                    WHERE   [PackageId] = @PackageId";
                // The count chooses between the INSERT and UPDATE texts below; a null scalar
                // result is treated as no existing row.
                dpm.Add("@PackageId", package.PackageId);
                int? count = (int?)ExecuteScalar(context.DBConnection, CommandType.Text, sql, dpm.GetParameters());
                if (count == null)
                    count = 0;
                // A new row stores the package's DispatchTimeStamp. The UPDATE text below leaves
                // that column out, so an existing row keeps its first dispatch time.
                if (count == 0)
                {
                    // insert new package
                    sql = @"                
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
                           ,CURRENT_TIMESTAMP)";
                }
                else
                {
                    // update existing package
                    sql = @"                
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
                          ,[LastModifiedTimeStamp] = CURRENT_TIMESTAMP
                     WHERE [PackageId] = @PackageId";
                }

	            	

	            // Save the package type in order to update destinations (in all pathways)
	            PackageType ptype = null;
	            // A second lookup by name covers an id that is still zero, negative or null after
	            // the stage above; a name that still cannot be found aborts before any write.
	            if ((package.PackageTypeId <= 0) || (package.PackageTypeId == null))
	            {
		            if (!string.IsNullOrEmpty(package.PackageTypeName))
		            {
			            // Okay, we'll find it for this guy...
			            ptype = configurationProvider.GetPackageType(context, package.PackageTypeName);
			            if (ptype == null)
			            {
				            throw new Exception("ReceivePackage:Unable to retreive PackageType from PackageTypeName");
			            }

			            package.PackageTypeId = ptype.PackageTypeId;
		            }
	            }

	            // execute
                dpm.Clear();
                // The parameter list is rebuilt after Clear has removed the @PackageId added for
                // the count query. The INSERT uses every parameter; the UPDATE uses all of them
                // except @DispatchTimeStamp.
                dpm.Add("@PackageId", package.PackageId);
                dpm.Add("@SenderId", package.SenderId);
                dpm.Add("@PackageTypeId", package.PackageTypeId);
                dpm.Add("@PayloadTypeId", package.PayloadTypeId);
                // The stored payload comes from the virtual ReceivePackagePayload hook, which by
                // default returns package.Payload unchanged.
                dpm.Add("@Payload", this.ReceivePackagePayload(package));
                dpm.Add("@PayloadPath", package.PayloadPath);
                dpm.Add("@ReceiptId", package.ReceiptId);
                // Status is stored as its integer enum value, matching the (int) casts used when
                // rows are read back.
                dpm.Add("@Status", (int)package.Status);
                dpm.Add("@IsSystemPackage", package.IsSystemPackage);
                dpm.Add("@RetryCount", package.RetryCount);
                dpm.Add("@DispatchTimeStamp", package.DispatchTimeStamp);
                dpm.Add("@IsCompressed", package.IsCompressed);
                dpm.Add("@CompressedPayloadSize", package.CompressedPayloadSize);
                dpm.Add("@UncompressedPayloadSize", package.UncompressedPayloadSize);
                // The affected-row count is not checked; reaching the next line means only that
                // the command did not throw.
                ExecuteNonQuery(context.DBConnection, CommandType.Text, sql, dpm.GetParameters());

                retVal = true;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                throw ex;
            }
            return retVal;
        }

        /// <summary>
        /// Updates the package inbound package status.
        /// </summary>
        /// <param name="context">The People persistence context to execute the call under.</param>
        /// <param name="pkgStatusHistory">The package status to update.</param>
        private void UpdatePackageInboundStatusHistory(
            IPersistenceContext context,
            PackageStatusHistory pkgStatusHistory)
        {
            // Appends a row rather than updating one, so each call adds another entry to the
            // package's inbound history.
            try
            {
                IDataParameterManager dpm = base.GetParameterManager();

                string sql = @"
                    INSERT INTO [RCPackageInboundStatusHistory]
                               ([PackageId]
                               ,[Status]
                               ,[MessageText]
                               ,[LastModifiedTimeStamp])
                         VALUES
                               (@PackageId
                               ,@Status
                               ,@MessageText
                               ,CURRENT_TIMESTAMP)";
                // Up to five attempts. Each failure decrements the counter and waits before
                // retrying, and the fifth failure rethrows. Example: failures on attempts 1 and 2
                // leave count at 3, then success on the third attempt sets it to 0 and ends the
                // loop.
                int count = 5;

                while (count > 0)
                {
                    try
                    {
                        // Parameters are cleared and added again on every attempt so that a retry
                        // never sends duplicates.
                        dpm.Clear();
                        dpm.Add("@PackageId", pkgStatusHistory.PackageId);
                        dpm.Add("@Status", (int)pkgStatusHistory.Status);
                        dpm.Add("@MessageText", (pkgStatusHistory.MessageText == string.Empty) ? "" : pkgStatusHistory.MessageText);

                        ExecuteNonQuery(context.DBConnection, CommandType.Text, sql, dpm.GetParameters());
                        count = 0;
                    }
                    catch
                    {
                        count--;
                        if (count == 0)
                        {
                            throw;
                        }
                        // Thread.Sleep takes milliseconds, so the pause between attempts is only 3
                        // ms.
                        System.Threading.Thread.Sleep(3);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                // Reached after the last retry fails; the error is logged here and rethrown.
                throw ex;
            }
        }

        /// <summary>
        /// Updates the sender destination.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="senderId">The sender id.</param>
        private bool UpdateSenderDestination(IPersistenceContext context, string senderId)
        {
            bool retVal = false;
            try
            {
                IConfigurationPersistence configurationProvider = null;
                configurationProvider = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();

                PackageDestination packageDestination = null;

                // Is this packageDestination name already in the packageDestination table?
                packageDestination = configurationProvider.GetPackageDestinationByName(context, senderId);
                if (packageDestination == null)
                {
                    packageDestination = new PackageDestination();
                    packageDestination.DestinationName = senderId;
                    // The creation time is the local clock of this process, from DateTime.Now.
                    packageDestination.CreationTimestamp = DateTime.Now;
                    configurationProvider.AddPackageDestination(context, packageDestination);
                }

                // Returns true or throws; nothing in this method produces false.
                retVal = true;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                throw ex;
            }
            return retVal;
        }

        /// <summary>
        /// Called by ReceivePackage.
        /// </summary>
        /// <param name="package">The package.</param>
        /// <returns>A possibly modified or expanded payload</returns>
        protected virtual string ReceivePackagePayload(Package package)
        {
            // The default hook passes the payload through; an override can return a different
            // string to be stored in the inbound Payload column.
            return package.Payload;
        }

        /// <summary>
        /// Updates the package status.
        /// </summary>
        /// <param name="context">The People persistence context.</param>
        /// <param name="packageId">The package identifier.</param>
        /// <param name="destinationId">The destination identifier.</param>
        /// <param name="status">The status.</param>
        public void UpdatePackageOutboundStatus(
            IPersistenceContext context,
            Guid packageId,
            int destinationId,
            PackageStatusType status,
            string MessageText)
        {
            // Delegates with Guid.Empty, which the full overload stores as a NULL ReceiptId, so on
            // an existing status row this clears any receipt recorded earlier.
            UpdatePackageOutboundStatus(context, packageId, destinationId, status, MessageText, Guid.Empty);
        }

        /// <summary>
        /// Updates the package status.
        /// </summary>
        /// <param name="context">The People persistence context.</param>
        /// <param name="packageId">The package identifier.</param>
        /// <param name="destinationId">The destination identifier.</param>
        /// <param name="status">The status.</param>
        public void UpdatePackageOutboundStatus(
            IPersistenceContext context, 
            Guid packageId, 
            int destinationId, 
            PackageStatusType status,
            string MessageText,
            Guid receiptId)
        {
            string sql = string.Empty;

            try
            {
                IDataParameterManager dpm = base.GetParameterManager();

                // Insert-or-update keyed on the (PackageId, DestinationId) pair. The existing row
                // is read first and decides between INSERT and UPDATE; the read and the write are
                // separate commands.
                if (null == this.GetPackageOutboundStatus(context, packageId, destinationId)) 
                {
                    sql = @"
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
                               ,CURRENT_TIMESTAMP)";
                }
                else
                {
                    sql = @"
                    UPDATE [RCPackageOutboundStatus]
                       SET [Status] = @Status
                          ,[ReceiptId] = @ReceiptId
                          ,[LastModifiedTimeStamp] = CURRENT_TIMESTAMP
                     WHERE ([PackageId] = @PackageId AND [DestinationId] = @DestinationId)";
                }

                dpm.Clear();
                dpm.Add("@PackageId", packageId);
                dpm.Add("@DestinationId", destinationId);
                dpm.Add("@Status", (int)status);
                // Guid.Empty means no receipt and is sent as NULL; any other value is stored as
                // given.
                if(receiptId == Guid.Empty)
                {
                    // no receiptId so make it null.
                    dpm.Add("@ReceiptId", null);
                }
                else
                {
                    dpm.Add("@ReceiptId", receiptId);
                }

                // The current-status row is written once, without retry; only the history insert
                // below is retried.
                ExecuteNonQuery(context.DBConnection, CommandType.Text, sql, dpm.GetParameters());

                sql = @"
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
                               ,CURRENT_TIMESTAMP)";

                // The same five-attempt, 3 ms retry as the inbound history insert. Every call
                // appends a history row, even when the status has not changed.
                int count = 5;
                while (count > 0)
                {
                    try
                    {
                        dpm.Clear();
                        dpm.Add("@PackageId", packageId);
                        dpm.Add("@DestinationId", destinationId);
                        dpm.Add("@Status", (int)status);
                        dpm.Add("@MessageText", (MessageText == string.Empty) ? "" : MessageText);

                        if(receiptId == Guid.Empty)
                        {
                            // no receiptId so make it null.
                            dpm.Add("@ReceiptId", null);
                        }
                        else
                        {
                            dpm.Add("@ReceiptId", receiptId);
                        }
                        ExecuteNonQuery(context.DBConnection, CommandType.Text, sql, dpm.GetParameters());
                        count = 0;
                    }
                    catch
                    {
                        count--;
                        if (count == 0)
                        {
                            throw;
                        }
                        System.Threading.Thread.Sleep(3);
                    }
               }

            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Gets the destination status from RCPackageOutboundStatus table
        /// </summary>
        /// <param name="context">The People persistence context.</param>
        /// <param name="packageId">The package identifier.</param>
        /// <param name="destinationId">The destination id.</param>
        /// <returns>PackageStatus or NULL</returns>
        public PackageStatus GetPackageOutboundStatus(IPersistenceContext context, Guid packageId, int destinationId)
        {
            PackageStatus retVal = null;
            string sql = @"
                SELECT [PackageId]
                      ,[DestinationId]
                      ,[Status]
                      ,[ReceiptId]
                      ,[LastModifiedTimeStamp]
                  FROM [RCPackageOutboundStatus]
                WHERE [PackageId] = @PackageId AND [DestinationId] = @DestinationId;";

            try
            {
                IDataParameterManager dpm = base.GetParameterManager();
                dpm.Add("@PackageId", packageId);
                dpm.Add("@DestinationId", destinationId);

                DataSet ds = new DataSet();
                FillDataset(context.DBConnection, CommandType.Text, sql, ds, new string[] { "Status" }, dpm.GetParameters());
                // Returns null when no status row exists, and UpdatePackageOutboundStatus relies
                // on that to choose INSERT; otherwise only the first row is mapped.
                if (ds.Tables["Status"].Rows.Count > 0)
                {
                    DataRow row = ds.Tables["Status"].Rows[0];
                    retVal = new PackageStatus();
                    retVal.PackageId = (Guid)row["PackageId"];
                    retVal.DestinationId = (int)row["DestinationId"];
                    retVal.Status = (PackageStatusType)(int)row["Status"];

                    // ReceiptId can be NULL in the table because Guid.Empty receipts are stored
                    // that way. A NULL leaves the object's ReceiptId at its default.
                    if (!row.IsNull("ReceiptId"))
                    {
                        retVal.ReceiptId = (Guid)row["ReceiptId"];
                    }
                                                            
                    retVal.LastModifiedTimeStamp = (DateTime)row["LastModifiedTimeStamp"];
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                throw ex;
            }
            return retVal;
        }

        /// <summary>
        /// Get all Package status history.
        /// </summary>
        /// <param name="context">The People persistence context.</param>
        /// <param name="packageId">The package identifier.</param>
        public List<PackageStatusHistory> GetPackageOutboundStatusHistory(
            IPersistenceContext context, 
            Guid packageId)
        {
            List<PackageStatusHistory> statusCollection = new List<PackageStatusHistory>();
            // Returns history for every destination of the package. The query has no ORDER BY, so
            // rows come back in whatever order the server produces.
            string sql = @"
                SELECT [PackageId]
                      ,[DestinationId]
                      ,[Status]
                      ,[MessageText]
                      ,[LastModifiedTimeStamp]
                  FROM [RCPackageOutboundStatusHistory]
                WHERE [PackageId] = @PackageId;";

            try
            {
                IDataParameterManager dpm = base.GetParameterManager();
                dpm.Add("@PackageId", packageId);

                DataSet ds = new DataSet();
                FillDataset(context.DBConnection, CommandType.Text, sql, ds, new string[] { "RCPackageOutboundStatusHistory" }, dpm.GetParameters());

                foreach (DataRow row in ds.Tables["RCPackageOutboundStatusHistory"].Rows)
                {
                    PackageStatusHistory status = new PackageStatusHistory();
                    status.PackageId = (Guid)row["PackageId"];
                    status.DestinationId = (int)row["DestinationId"];
                    status.Status = (PackageStatusType)(int)row["Status"];
                    // A NULL MessageText leaves the property unset on the object.
                    if (!row.IsNull("MessageText"))
                    {
                        status.MessageText = (string)row["MessageText"];
                    }
                    status.LastModifiedTimeStamp = (DateTime)row["LastModifiedTimeStamp"];

                    statusCollection.Add(status);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                throw ex;
            }

            return statusCollection;
        }

        /// <summary>
        /// Get outbound Package status history for a specific destination.
        /// </summary>
        /// <param name="context">The People persistence context.</param>
        /// <param name="packageId">The package identifier.</param>
        /// <param name="DestinationId">The destination id.</param>
        public List<PackageStatusHistory> GetPackageOutboundStatusHistoryForDestination(
            IPersistenceContext context,
            Guid packageId,  
            int DestinationId)
        {
            List<PackageStatusHistory> statusCollection = new List<PackageStatusHistory>();
            // Same mapping as GetPackageOutboundStatusHistory, limited to one destination.
            string sql = @"
                SELECT [PackageId]
                      ,[DestinationId]
                      ,[Status]
                      ,[MessageText]
                      ,[LastModifiedTimeStamp]
                  FROM [RCPackageOutboundStatusHistory]
                WHERE  [PackageId] = @PackageId 
                       AND [DestinationId] = @DestinationId;";

            try
            {
                IDataParameterManager dpm = base.GetParameterManager();
                dpm.Add("@PackageId", packageId);
                dpm.Add("@DestinationId", DestinationId);

                DataSet ds = new DataSet();
                FillDataset(context.DBConnection, CommandType.Text, sql, ds, new string[] { "RCPackageOutboundStatusHistory" }, dpm.GetParameters());

                foreach (DataRow row in ds.Tables["RCPackageOutboundStatusHistory"].Rows)
                {
                    PackageStatusHistory status = new PackageStatusHistory();
                    status.PackageId = (Guid)row["PackageId"];
                    status.DestinationId = (int)row["DestinationId"];
                    status.Status = (PackageStatusType)(int)row["Status"];
                    if (!row.IsNull("MessageText"))
                    {
                        status.MessageText = (string)row["MessageText"];
                    }
                    status.LastModifiedTimeStamp = (DateTime)row["LastModifiedTimeStamp"];

                    statusCollection.Add(status);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                throw ex;
            }

            return statusCollection;
        }

        /// <summary>
        /// Reads inbound history in timestamp order with a data reader instead of a DataSet; an
        /// unknown PackageId gives an empty list.
        /// </summary>
        public List<PackageStatusHistory> GetPackageInboundStatusHistory(
            IPersistenceContext context, 
            Guid packageId)
        {
            List<PackageStatusHistory> list = new List<PackageStatusHistory>();

            string sql = @"
                SELECT [PackageId]
                      ,[Status]
                      ,[MessageText]
                      ,[LastModifiedTimeStamp]
                FROM   [RCPackageInboundStatusHistory]
                WHERE  [PackageId] = @PackageId
                ORDER BY [LastModifiedTimeStamp] ASC;";

            try
            {
                IDataParameterManager dpm = base.GetParameterManager();
                dpm.Add("@PackageId", packageId);

                using (IDataReader rdr = ExecuteReader(context.DBConnection, CommandType.Text, sql, dpm.GetParameters()))
                {
                    if (null != rdr)
                    {
                        while (rdr.Read())
                        {
                            PackageStatusHistory status = new PackageStatusHistory();

                            // The ordinals follow the SELECT column order: 0 PackageId, 1 Status,
                            // 2 MessageText, 3 LastModifiedTimeStamp. Reordering the query means
                            // changing these indexes.
                            status.PackageId = rdr.GetGuid(0);
                            status.Status = (PackageStatusType)rdr.GetInt32(1);
                            // MessageText is checked for NULL before it is read; the other columns
                            // are read directly.
                            if (!rdr.IsDBNull(2))
                                status.MessageText = rdr.GetString(2);
                            status.LastModifiedTimeStamp = rdr.GetDateTime(3);

                            list.Add(status);
                        }
                        rdr.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                throw ex;
            }

            return list;
        }

        /// <summary>
        /// Gets an outbound package.
        /// </summary>
        /// <param name="context">The People persistence context to execute the call under.</param>
        /// <param name="status">The outbound package status.</param>
        /// <param name="destinationId">The destination id.</param>
        public List<Package> GetOutboundPackages(
            IPersistenceContext context, 
            PackageStatusType status, 
            int destinationId)
        {
            List<Package> pkgList = new List<Package>();

            try
            {
                // The inner join to status returns the packages that have the requested status at
                // the given destination. The left join keeps packages whose type row is absent,
                // giving a NULL type name and compression flag. Results come back oldest
                // modification first.
                string sql = @"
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

                IDataParameterManager dpm = base.GetParameterManager();
                dpm.Add("@Status", (int)status);
                dpm.Add("@DestinationId", destinationId);

                DataSet ds = new DataSet();
                FillDataset(context.DBConnection, CommandType.Text, sql, ds, new string[] { "RCPackageOutbound" }, dpm.GetParameters());

                if (ds.Tables.Count > 0)
                {
                    foreach (DataRow row in ds.Tables["RCPackageOutbound"].Rows)
                    {
                        // Each package is given the requested status passed in, because the query
                        // filters on pos.Status without selecting it.
                        Package package = this.PopulateOutboundPackageObject(row, status);
                        if (package != null)
                        {
                            pkgList.Add(package);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogException("GetOutboundPackages", ex);
                throw ex;
            }
            return pkgList;
        }

        /// <summary>
        /// Overload without a partition; passing null removes the partition filter.
        /// </summary>
        public Package GetNextOutboundPackage(
            IPersistenceContext context, 
            PackageStatusType status, 
            string destinationName, 
            PayloadType payloadType)
        {
            return this.GetNextOutboundPackage(context, status, destinationName, payloadType, null);
        }

        /// <summary>
        /// Picks the single oldest-modified outbound package with the given status and payload type
        /// for the destination named destinationName, and returns null when none matches.
        /// </summary>
        public Package GetNextOutboundPackage(
            IPersistenceContext context,
            PackageStatusType status,
            string destinationName,
            PayloadType payloadType,
            string partition)
        {
            Package package = null;

            try
            {
                string sql = @"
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
                      AND  ((@Partition IS NULL) OR ((@Partition IS NOT NULL) AND (pt.Partition IS NOT NULL) AND (pt.Partition = @Partition)))
                     ORDER BY po.LastModifiedTimestamp";

                IDataParameterManager dpm = base.GetParameterManager();
                dpm.Add("@Status", (int)status);
                dpm.Add("@PayloadTypeId", (int)payloadType);
                dpm.Add("@DestinationName", destinationName);
                // When partition is null, the first OR branch of the WHERE clause matches every
                // row. Otherwise only packages whose type has exactly that Partition qualify, and
                // types with a NULL Partition are left out.
                dpm.Add("@Partition", partition);

                DataSet ds = new DataSet();
                FillDataset(context.DBConnection, CommandType.Text, sql, ds, new string[] { "RCPackageOutbound" }, dpm.GetParameters());

                // Only the first row is mapped; TOP(1) limits the result to one row in any case.
                if (ds.Tables.Count > 0 && (ds.Tables["RCPackageOutbound"].Rows.Count > 0))
                {
                    package = this.PopulateOutboundPackageObject(ds.Tables["RCPackageOutbound"].Rows[0], status);
                }
            }
            catch (Exception ex)
            {
                LogException("GetNextOutboundPackage", ex);
                throw ex;
            }
            return package;
        }

        /// <summary>
        /// Gets an inbound package.
        /// </summary>
        /// <param name="context">The People persistence context to execute the call under.</param>
        /// <param name="packageId">The package identifier.</param>
        public Package GetPackageInbound(
            IPersistenceContext context, 
            Guid packageId)
        {
            // Returns null when no inbound row has this PackageId.
            Package retVal = null;

            try
            {
                string sql = @"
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
                          ,pi.IsCompressed
                          ,pi.CompressedPayloadSize
                          ,pi.UncompressedPayloadSize
	                      ,pt.Name as PackageTypeName
                      FROM RCPackageInbound pi
                      LEFT OUTER JOIN RCPackageType pt
                        ON pi.PackageTypeId = pt.PackageTypeId
                     WHERE pi.PackageId = @PackageId ";

                IDataParameterManager dpm = base.GetParameterManager();
                dpm.Add("@PackageId", packageId);

                DataSet ds = new DataSet();
                FillDataset(context.DBConnection, CommandType.Text, sql, ds, new string[] { "RCPackageInbound" }, dpm.GetParameters());

                if (ds.Tables.Count > 0 && (ds.Tables["RCPackageInbound"].Rows.Count > 0))
                {
                    DataRow row = ds.Tables["RCPackageInbound"].Rows[0];
                    retVal = this.PopulateInboundPackageObject(row);
                }
            }
            catch (Exception ex)
            {
                this.LogException("GetInboundPackage", ex);
                throw ex;
            }

            return retVal;
        }

        /// <summary>
        /// Gets list of the retry packages.
        /// </summary>
        /// <param name="context">The People persistence context to execute the call under.</param>
        public List<Package> GetInboundRetryPackages(IPersistenceContext context)
        {
            List<Package> retVal = new List<Package>();

            try
            {
                // Selects every inbound package with a positive RetryCount, across all senders and
                // with no ordering; a count of zero or less is left out.
                string sql = @"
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
                          ,pi.IsCompressed
                          ,pi.CompressedPayloadSize
                          ,pi.UncompressedPayloadSize
	                      ,pt.Name as PackageTypeName
                      FROM RCPackageInbound pi
                      LEFT OUTER JOIN RCPackageType pt
                        ON pi.PackageTypeId = pt.PackageTypeId
                     WHERE pi.RetryCount > 0 ";

                DataSet ds = new DataSet();
                // The query has no parameters, so null is passed for the parameter array.
                FillDataset(context.DBConnection, CommandType.Text, sql, ds, new string[] { "RCPackageInbound" }, null);

                if (ds.Tables.Count > 0 && (ds.Tables["RCPackageInbound"].Rows.Count > 0))
                {
                    foreach (DataRow row in ds.Tables["RCPackageInbound"].Rows)
                    {
                        Package pkg = this.PopulateInboundPackageObject(row);

                        retVal.Add(pkg);
                    }
                }
            }
            catch (Exception ex)
            {
                this.LogException("GetInboundRetryPackages", ex);
                throw ex;
            }

            return retVal;        
        }

        /// <summary>
        /// Finds inbound packages whose stored PayloadPath ends with the file-name part of
        /// payloadPath, ordered by dispatch time.
        /// </summary>
        public List<Package> GetInboundPackagesByPayloadPath(IPersistenceContext context, string payloadPath)
        {
            List<Package> retVal = new List<Package>();

            try
            {
                string sql = @"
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
                          ,pi.IsCompressed
                          ,pi.CompressedPayloadSize
                          ,pi.UncompressedPayloadSize
	                      ,pt.Name as PackageTypeName
                      FROM RCPackageInbound pi
                      LEFT OUTER JOIN RCPackageType pt
                        ON pi.PackageTypeId = pt.PackageTypeId
                     WHERE pi.PayloadPath LIKE @PayloadPath 
                     ORDER BY pi.DispatchTimeStamp ";

                IDataParameterManager dpm = base.GetParameterManager();
                // Only the file name is kept, with % in front, so directories are ignored.
                // Example: 'D:\drop\a\orders.xml' becomes '%orders.xml', which also matches a
                // stored path ending in 'old_orders.xml'. Underscore or percent characters in the
                // name act as LIKE wildcards.
                string fileName = "%" + System.IO.Path.GetFileName(payloadPath);
                dpm.Add("@PayloadPath", fileName);

                DataSet ds = new DataSet();
                FillDataset(context.DBConnection, CommandType.Text, sql, ds, new string[] { "RCPackageInbound" }, dpm.GetParameters());

                if (ds.Tables.Count > 0 && (ds.Tables["RCPackageInbound"].Rows.Count > 0))
                {
                    foreach (DataRow row in ds.Tables["RCPackageInbound"].Rows)
                    {
                        Package pkg = this.PopulateInboundPackageObject(row);

                        retVal.Add(pkg);
                    }
                }
            }
            catch (Exception ex)
            {
                this.LogException("GetInboundRetryPackages", ex);
                throw ex;
            }

            return retVal;
        }

        
        /// <summary>
        /// Purges the inbound packages.
        /// </summary>
        /// <param name="context">The People persistence context.</param>
        /// <param name="purgeThreshold">The purge threshold.</param>
        /// <returns>True, if successful.</returns>
        public bool PurgeInboundPackages(IPersistenceContext context, int purgeThreshold, bool nonComplete)
        {
            // Starts as true and turns false only when an exception is caught; failures are logged
            // and never thrown to the caller.
            bool retVal = true;

            try
            {
                // get packages
                StringBuilder sql = new StringBuilder();
                // Without nonComplete, a package is eligible only when its current Status equals
                // its type's InboundPurgableStatus, and the inner join skips packages with no
                // matching type row. With nonComplete, every package past the age threshold is
                // eligible, whatever its status.
                if (!nonComplete)
                {
                    // purgeThreshold is formatted into the SQL text. Subtracting an integer from a
                    // SQL Server datetime subtracts days, so a threshold of 7 selects rows last
                    // modified more than seven days ago.
                    sql.AppendFormat(@"
                    SELECT   RCPackageInbound.PackageId, 
                             RCPackageInbound.Status
                    FROM     RCPackageInbound INNER JOIN
                             RCPackageType ON RCPackageInbound.PackageTypeId = RCPackageType.PackageTypeId AND 
                             RCPackageInbound.Status = RCPackageType.InboundPurgableStatus
                    WHERE    RCPackageInbound.LastModifiedTimeStamp < (CURRENT_TIMESTAMP - {0})
                    GROUP BY RCPackageInbound.PackageId, RCPackageInbound.Status", purgeThreshold);
                }
                else
                {
                    sql.AppendFormat(@"
                    SELECT   RCPackageInbound.PackageId, 
                             RCPackageInbound.Status
                    FROM     RCPackageInbound 
                    WHERE    RCPackageInbound.LastModifiedTimeStamp < (CURRENT_TIMESTAMP - {0})
                    GROUP BY RCPackageInbound.PackageId, RCPackageInbound.Status", purgeThreshold);
                }

                DataSet ds = new DataSet();
                FillDataset(context.DBConnection, CommandType.Text, sql.ToString(), ds, new string[] { "Packages" }, null);

                if (ds.Tables["Packages"].Rows.Count > 0)
                {
                    // Each package is deleted in its own transaction scope. Packages purged before
                    // a failure stay deleted, while the failing package's scope is left without
                    // Complete.
                    foreach (DataRow row in ds.Tables["Packages"].Rows)
                    {
                        IDataParameterManager dpm = base.GetParameterManager();
                        // The id is passed as its string form, and the same parameter set serves
                        // both DELETE statements.
                        dpm.Add("@PackageId", row["PackageId"].ToString());

                        using(PersistenceTransactionScope scope = context.CreateTransactionScope())
                        {
                             // delete history.
                            sql = new StringBuilder();
                            // History rows are deleted first, before the package row they refer
                            // to.
                            sql.Append(@"
                            DELETE  FROM [RCPackageInboundStatusHistory]
                            WHERE   [PackageId] = @PackageId");

                            ExecuteNonQuery(context.DBConnection, CommandType.Text, sql.ToString(), dpm.GetParameters());

                             // delete packages.
                            sql = new StringBuilder();
                            sql.Append(@"
                            DELETE  FROM [RCPackageInbound]
                            WHERE   [PackageId] = @PackageId");

                            ExecuteNonQuery(context.DBConnection, CommandType.Text, sql.ToString(), dpm.GetParameters());
                            // Complete is called only after both deletes have succeeded.
                            scope.Complete();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.LogException("PurgeInboundPackages", ex);
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Purges the outbound packages.
        /// </summary>
        /// <param name="context">The People persistence context.</param>
        /// <param name="purgeThreshold">The purge threshold.</param>
        /// <returns>True, is successfull.</returns>
        public bool PurgeOutboundPackages(IPersistenceContext context, int purgeThreshold, bool nonComplete)
        {
            bool retVal = true;

            try
            {
                // query out all package/destionations whose mod timestamp is over the purge threshold
                // and whose CURRENT status is in the RCPackageType OutboundPurgableStatus
                StringBuilder sql = new StringBuilder();
                // Selection is per package and destination pair. Without nonComplete, the status
                // at that destination must equal the type's OutboundPurgableStatus. With
                // nonComplete, any status row older than the threshold qualifies.
                if (!nonComplete)
                {
                    sql.AppendFormat(@"
                    SELECT		po.PackageId, 
			                    pos.DestinationId
                    FROM		RCPackageOutbound po INNER JOIN
			                    RCPackageOutboundStatus pos ON po.PackageId = pos.PackageId INNER JOIN
			                    RCPackageType pt ON po.PackageTypeId = pt.PackageTypeId AND 
			                    pos.Status = pt.OutboundPurgableStatus
                    WHERE		pos.LastModifiedTimeStamp < (CURRENT_TIMESTAMP - {0})
                    GROUP BY	po.PackageId, pos.DestinationId", purgeThreshold);
                }
                else
                {
                    // Reads only the status table, so it also selects status rows that have no
                    // matching package row.
                    sql.AppendFormat(@"
                    SELECT		pos.PackageId, 
			                    pos.DestinationId
                    FROM		RCPackageOutboundStatus pos
                    WHERE		pos.LastModifiedTimeStamp < (CURRENT_TIMESTAMP - {0})
                    GROUP BY	pos.PackageId, pos.DestinationId", purgeThreshold);
                }

                DataSet ds = new DataSet();
                FillDataset(context.DBConnection, CommandType.Text, sql.ToString(), ds, new string[] { "Packages" }, null);

                if (ds.Tables["Packages"].Rows.Count > 0)
                {
                    // A package sent to three destinations can be purged one destination at a
                    // time. Its status and history go pair by pair, and the package row stays
                    // until no status row is left.
                    foreach (DataRow row in ds.Tables["Packages"].Rows)
                    {
                        IDataParameterManager dpm = base.GetParameterManager();
                        dpm.Add("@PackageId", row["PackageId"].ToString());
                        dpm.Add("@DestinationId", row["DestinationId"].ToString());

                        // History and current status for the pair are removed together in one
                        // scope.
                        using (PersistenceTransactionScope scope = context.CreateTransactionScope())
                        {
                            sql = new StringBuilder();
                            sql.Append(@"
                            DELETE  FROM [RCPackageOutboundStatusHistory]
                            WHERE   [PackageId] = @PackageId AND
                                    [DestinationId] = @DestinationId");

                            ExecuteNonQuery(context.DBConnection, CommandType.Text, sql.ToString(), dpm.GetParameters());

                            sql = new StringBuilder();
                            sql.Append(@"
                            DELETE  FROM [RCPackageOutboundStatus]
                            WHERE   [PackageId] = @PackageId AND
                                    [DestinationId] = @DestinationId");

                            ExecuteNonQuery(context.DBConnection, CommandType.Text, sql.ToString(), dpm.GetParameters());
                            scope.Complete();
                        }

                        // query for count of existing package/destination rows
                        sql = new StringBuilder();
                        sql.Append(@"
                            SELECT COUNT(*) FROM [RCPackageOutboundStatus]
                            WHERE   [PackageId] = @PackageId");

                        // Counted after the scope closes, reusing the same parameter set; this
                        // query does not refer to the extra @DestinationId parameter.
                        int? count = (int?)ExecuteScalar(context.DBConnection, CommandType.Text, sql.ToString(), dpm.GetParameters());
                        if (count.HasValue)
                        {
                            // Zero remaining status rows means no destination refers to the
                            // package any more, so its outbound row is deleted in a separate
                            // scope. A null count leaves the package row in place.
                            if (count.Value == 0)
                            {
                                using (PersistenceTransactionScope scope = context.CreateTransactionScope())
                                {
                                    // no more status or history remnants for this package, delete the package
                                    sql = new StringBuilder();
                                    sql.Append(@"
                                    DELETE  FROM [RCPackageOutbound]
                                    WHERE   [PackageId] = @PackageId");

                                    ExecuteNonQuery(context.DBConnection, CommandType.Text, sql.ToString(), dpm.GetParameters());
                                    scope.Complete();

                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.LogException("PurgeOutboundPackages", ex);
                // Deletions already completed for earlier pairs stay in place when false is
                // returned.
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Purges the outbound files.
        /// </summary>
        /// <param name="context">The People persistence context.</param>
        /// <param name="outboundFileLocation">The outbound file location.</param>
        /// <returns>The number of files deleted.</returns>
        public int PurgeOutboundFiles(IPersistenceContext context, string outboundFileLocation)
        {
            // Returns the number of files deleted. On an exception, the count reached so far is
            // returned and the error is only logged.
            int deleteCount = 0;

            try
            {
                // query out all packages that are not in purgeable status and allocate to a set
                string sql = string.Format(@"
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
                    ORDER BY  pos.PackageId, pos.DestinationId", (int)PayloadType.File);

                DataSet ds = new DataSet();
                FillDataset(context.DBConnection, CommandType.Text, sql, ds, new string[] { "Packages" }, null);

                // Every file under outboundFileLocation, including all subdirectories, is a
                // candidate. A directory that does not exist throws here and ends the method with
                // a count of zero.
                string[] files = System.IO.Directory.GetFiles(outboundFileLocation, "*.*", System.IO.SearchOption.AllDirectories);
                if (files != null)
                {
                    foreach (string file in files)
                    {
                        // db records actively being used by packages to deliver files are skipped from deletion
                        // we'll assume its kosher to purge the file
                        bool purgeFile = true;

                         // An empty table means no file is protected, so the filter step is
                         // skipped.
                         if (ds.Tables["Packages"].Rows.Count > 0)
                         {
                             // Matches by file-name suffix using the DataTable filter syntax, with
                             // single quotes doubled so a name such as O'Neil.txt keeps the
                             // expression valid. Example: a row with PayloadPath
                             // 'X:\out\a\rep.csv' protects every file named rep.csv in any
                             // subdirectory.
                             DataRow[] foundRows = ds.Tables["Packages"].Select(string.Format(@"PayloadPath LIKE '%{0}'", Path.GetFileName(file).Replace("'", "''")));
                             if (foundRows.Length > 0)
                             {
                                 // One matching active row is enough to keep the file.
                                 purgeFile = false;
                             }
                         }

                         if (purgeFile)
                         {
                               // Files with the System, ReadOnly or Hidden attribute are logged as
                               // warnings and kept, and they do not count toward the result.
                               FileInfo info = new FileInfo(file);

                               // make sure we aren't deleting system, read-only or hidden files
                               if ((info.Attributes & FileAttributes.System) == FileAttributes.System)
                               {
                                   Log.Warn("Attempt to delete System file [{0}]", file);
                               }
                               else if ((info.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                               {
                                   Log.Warn("Attempt to delete ReadOnly file [{0}]", file);
                               }
                               else if ((info.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                               {
                                   Log.Warn("Attempt to delete Hidden file [{0}]", file);
                               }
                               else
                               {
                                   // File.Delete runs outside any transaction, so a later
                                   // exception cannot bring back files that were already deleted.
                                   File.Delete(file);
                                   Log.Info("Outbound File [{0}] Deleted", file);
                                   deleteCount++;
                               }
                         }
                    }
                }
            }
            catch (Exception ex)
            {
                this.LogException("PurgeOutboundFiles", ex);
            }
            return deleteCount;
        }

        /// <summary>
        /// Combines outbound and inbound results into one list, outbound first. Each direction runs
        /// its own batched query built from the same request.
        /// </summary>
        public IList<PackageInfo> GetPackageInfo(IPersistenceContext context, PackageInfoRequest request)
        {
            List<PackageInfo> packages = new List<PackageInfo>();
            try
            {
                bool doInbound = false;
                bool doOutbound = false;

                // A null Direction means both directions; otherwise only the flag matching the
                // requested direction is set.
                if (request.Direction.HasValue)
                {
                    doInbound = request.Direction.GetValueOrDefault() == PackageInfoDirection.Inbound ? true: false;
                    doOutbound = request.Direction.GetValueOrDefault() == PackageInfoDirection.Outbound;
                }
                else
                {
                    doInbound = true;
                    doOutbound = true;
                }

                if (doOutbound)
                {
                    // get all outbound packages that meet the criteria and return them
                    StringBuilder sb = new StringBuilder(1000);
                    // Each direction gets a fresh parameter manager, so the two batches do not
                    // share parameters even though both builders add the same names.
                    IDataParameterManager dpm = base.GetParameterManager();
                    // The builder returns false when the request sets no filter at all. The
                    // direction is then skipped with only an error logged, instead of returning
                    // every package.
                    if (BuildPackageInfoOutboundSql(request, sb, dpm))
                    {
                        DataSet ds = new DataSet();
                        // The batch returns up to three result sets, which FillDataset maps in
                        // order to the names Package, PackageStatus and PackageHistory;
                        // ProcessPackageInfoResults relies on these names.
                        FillDataset(context.DBConnection, CommandType.Text, sb.ToString(), ds, new string[] { "Package", "PackageStatus", "PackageHistory" }, dpm.GetParameters());

                        // process the results.
                        ProcessPackageInfoResults(packages, ds, true);
                    }
                    else
                    {
                        Log.Error("GetPackageInfo: No selection parameters provided for query");
                    }
                }

                if (doInbound)
                {
                    // get all inbound packages that meet the criteria and return them
                    StringBuilder sb2 = new StringBuilder(1000);
                    IDataParameterManager dpm2 = base.GetParameterManager();
                    if (BuildPackageInfoInboundSql(request, sb2, dpm2))
                    {
                        DataSet ds = new DataSet();
                        FillDataset(context.DBConnection, CommandType.Text, sb2.ToString(), ds, new string[] { "Package", "PackageStatus", "PackageHistory" }, dpm2.GetParameters());

                        // process the results.
                        ProcessPackageInfoResults(packages, ds, false);
                    }
                    else
                    {
                        Log.Error("GetPackageInfo: No selection parameters provided for query");
                    }
                }
            }
            catch (Exception ex)
            {
                this.LogException("GetPackageInfo", ex);
                throw ex;
            }

            return packages;
        }

        /// <summary>
        /// Builds one WHERE fragment from the request's filters, joined with AND, and reuses it for
        /// the package, status and optional history queries. Each of those queries aliases its
        /// table as p, and every filter refers only to p.PackageId, so the same fragment fits all
        /// three tables.
        /// </summary>
        private bool BuildPackageInfoOutboundSql(
            PackageInfoRequest request,
            StringBuilder sql,
            IDataParameterManager parameters)
        {
            StringBuilder sbWhere = new StringBuilder(500);
            // True while no condition has been appended. It decides whether AND is needed and, at
            // the end, whether any query is produced.
            bool initial = true;

            if (request.PackageId.HasValue)
            {
                sbWhere.Append(" (p.PackageId = @PackageId) ");
                parameters.Add("@PackageId", request.PackageId.Value);
                initial = false;
            }

            // Names are sent as numbered parameters. Example: ['A','B'] adds @DestinationName0='A'
            // and @DestinationName1='B' and appends 'IN (@DestinationName0 ,@DestinationName1 ) )
            // )'. A null or empty list adds no condition.
            if ((request.DestinationNames != null) && (request.DestinationNames.Count > 0))
            {
                if (!initial) sbWhere.Append(" AND ");
                initial = false;

                // generate inner join to destinnation...
                sbWhere.Append(@"(p.PackageId IN (
                            SELECT PackageId from RCPackageOutboundStatus pos
                              JOIN RCPackageDestination pd
                                ON pd.DestinationId = pos.DestinationId
                             WHERE pd.DestinationName IN (");

                bool first  = true;
                int index = 0;
                foreach (string item in request.DestinationNames)
                {
                    string parameterName = "@DestinationName" + index++;
                    parameters.Add(parameterName, item);
                    if (first)
                    {
                        sbWhere.AppendFormat("{0} ", parameterName);
                        first = false;
                    }
                    else
                    {
                        sbWhere.AppendFormat(",{0} ", parameterName);
                    }
                }
                // Closes the IN list, the subquery and the outer parenthesis opened above.
                sbWhere.Append(") ) ) \r\n");
            }

            // Type names are matched against RCPackageType.Name through a subquery, using
            // @PackageTypeName0, @PackageTypeName1 and so on.
            if ((request.PackageTypeNames != null) && (request.PackageTypeNames.Count > 0))
            {
                if (!initial) sbWhere.Append(" AND ");
                initial = false;

                // generate inner join to package type...
                sbWhere.Append(@"(p.PackageId IN (
                            SELECT PackageId from RCPackageOutbound po
                              JOIN RCPackageType pt
                                ON pt.PackageTypeId = po.PackageTypeId
                             WHERE pt.Name IN (");

                bool first = true;
                int index = 0;
                foreach (string item in request.PackageTypeNames)
                {
                    string parameterName = "@PackageTypeName" + index++;
                    parameters.Add(parameterName, item);
                    if (first)
                    {
                        sbWhere.AppendFormat("{0} ", parameterName);
                        first = false;
                    }
                    else
                    {
                        sbWhere.AppendFormat(",{0} ", parameterName);
                    }
                }
                sbWhere.Append(") ) ) \r\n");
            }

            // A package matches when any of its destinations has one of the listed statuses.
            if ((request.PackageStatus != null) && (request.PackageStatus.Count > 0))
            {
                if (!initial) sbWhere.Append(" AND ");
                initial = false;

                // generate inner join to package status...
                sbWhere.Append(@"(p.PackageId IN (
                            SELECT PackageId from RCPackageOutboundStatus pos
                             WHERE pos.Status IN (");

                bool first = true;
                foreach (PackageStatusType item in request.PackageStatus)
                {
                    if (first)
                    {
                        // Status values are written into the SQL text as enum integers rather than
                        // sent as parameters.
                        sbWhere.AppendFormat("{0} ", (int)item);
                        first = false;
                    }
                    else
                    {
                        sbWhere.AppendFormat(",{0} ", (int)item);
                    }
                }
                sbWhere.Append(") ) ) \r\n");
            }

 
            if (!initial)
            {
                // First result set: the packages themselves, ordered by dispatch time and then by
                // id.
                sql.AppendFormat(@"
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
                     ORDER BY p.DispatchTimeStamp, p.PackageId; ", sbWhere.ToString());

                // Second result set: every destination status row of the selected packages, with
                // the destination name added through a left join.
                sql.AppendFormat(@"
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
                     ORDER BY p.PackageId, p.DestinationId; ", sbWhere.ToString());

                // The third result set is added only when IncludeHistory is set;
                // ProcessPackageInfoResults links it to status rows by package and destination.
                if (request.IncludeHistory)
                {

                    sql.AppendFormat(@"                
                    SELECT p.PackageId
                          ,p.DestinationId
                          ,p.LastModifiedTimeStamp
                          ,p.Status
                          ,p.MessageText
                          ,p.ReceiptId
                      FROM RCPackageOutboundStatusHistory p
                     WHERE {0}
                     ORDER BY p.PackageId, p.DestinationId, p.LastModifiedTimeStamp; ", sbWhere.ToString());
                }
                return true;
            }
            // False tells GetPackageInfo that no filter was given, and sql is left untouched.
            return false;
        }

        /// <summary>
        /// Same structure as the outbound builder, but the sender takes the place of the
        /// destination. Destination names are matched against SenderId through
        /// RCPackageDestination, and status is read from the inbound row itself.
        /// </summary>
        private bool BuildPackageInfoInboundSql(
            PackageInfoRequest request, 
            StringBuilder sql, 
            IDataParameterManager parameters)
        {
            StringBuilder sbWhere = new StringBuilder(500);
            bool initial = true;

            if (request.PackageId.HasValue)
            {
                sbWhere.Append(" (p.PackageId = @PackageId) ");
                parameters.Add("@PackageId", request.PackageId.Value);
                initial = false;
            }

            // A package matches when its SenderId equals the name of a destination in the list, so
            // a sender never registered as a destination does not match.
            if ((request.DestinationNames != null) && (request.DestinationNames.Count > 0))
            {
                if (!initial) sbWhere.Append(" AND ");
                initial = false;

                // generate inner join to destinnation...
                sbWhere.Append(@"(p.PackageId IN (
                            SELECT PackageId from RCPackageInbound ps
                              JOIN RCPackageDestination pd
                                ON pd.DestinationName = ps.SenderId
                             WHERE pd.DestinationName IN (");

                bool first = true;
                int index = 0;
                foreach (string item in request.DestinationNames)
                {
                    string parameterName = "@DestinationName" + index++;
                    parameters.Add(parameterName, item);
                    if (first)
                    {
                        sbWhere.AppendFormat("{0} ", parameterName);
                        first = false;
                    }
                    else
                    {
                        sbWhere.AppendFormat(",{0} ", parameterName);
                    }
                }
                sbWhere.Append(") ) ) \r\n");
            }

            if ((request.PackageTypeNames != null) && (request.PackageTypeNames.Count > 0))
            {
                if (!initial) sbWhere.Append(" AND ");
                initial = false;

                // generate inner join to package type...
                sbWhere.Append(@"(p.PackageId IN (
                            SELECT PackageId from RCPackageInbound pi
                              JOIN RCPackageType pt
                                ON pt.PackageTypeId = pi.PackageTypeId
                             WHERE pt.Name IN (");

                bool first = true;
                int index = 0;
                foreach (string item in request.PackageTypeNames)
                {
                    string parameterName = "@PackageTypeName" + index++;
                    parameters.Add(parameterName, item);
                    if (first)
                    {
                        sbWhere.AppendFormat("{0} ", parameterName);
                        first = false;
                    }
                    else
                    {
                        sbWhere.AppendFormat(",{0} ", parameterName);
                    }
                }
                sbWhere.Append(") ) ) \r\n");
            }

            // An inbound package has a single status column, so this filter tests the package row
            // directly.
            if ((request.PackageStatus != null) && (request.PackageStatus.Count > 0))
            {
                if (!initial) sbWhere.Append(" AND ");
                initial = false;

                // generate inner join to package status...
                sbWhere.Append(@"(p.PackageId IN (
                            SELECT PackageId from RCPackageInbound pi
                             WHERE pi.Status IN (");

                bool first = true;
                foreach (PackageStatusType item in request.PackageStatus)
                {
                    if (first)
                    {
                        sbWhere.AppendFormat("{0} ", (int)item);
                        first = false;
                    }
                    else
                    {
                        sbWhere.AppendFormat(",{0} ", (int)item);
                    }
                }
                sbWhere.Append(") ) ) \r\n");
            }

            if (!initial)
            {
                sql.AppendFormat(@"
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
                     ORDER BY p.DispatchTimeStamp, p.PackageId; ", sbWhere.ToString());

                // For inbound packages the status set is the package row itself. SenderId is
                // renamed DestinationName and DestinationId comes from the destination of that
                // name, so PopulatePackageInfoStatusObject reads both directions the same way.
                sql.AppendFormat(@"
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
                     ORDER BY p.PackageId, p.SenderId; ", sbWhere.ToString());

                if (request.IncludeHistory)
                {

                    // Inbound history has no destination column, so it is later related to status
                    // rows by PackageId alone.
                    sql.AppendFormat(@"                
                    SELECT p.PackageId
                          ,p.LastModifiedTimeStamp
                          ,p.Status
                          ,p.MessageText
                      FROM RCPackageInboundStatusHistory p
                     WHERE {0}
                     ORDER BY p.PackageId, p.LastModifiedTimeStamp; ", sbWhere.ToString());
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Turns the result tables into PackageInfo trees: one per Package row, with its status
        /// rows as Destinations and, when present, history under each status. Results are appended
        /// to packages, so the outbound and inbound calls fill the same list.
        /// </summary>
        private void ProcessPackageInfoResults(
            List<PackageInfo> packages,
            DataSet ds,
            bool outboundPackages)
        {
            // Fewer than two tables means there is nothing to relate, and nothing is added.
            if (ds.Tables.Count >= 2)
            {
                DataTable rootTable = ds.Tables["Package"];

                // Relations are added only when there is at least one package row.
                if (rootTable.Rows.Count  > 0)
                {
                        // This DataRelation constructor also creates a unique constraint on the
                        // parent column, so PackageId values in the Package table must be
                        // distinct.
                        ds.Relations.Add(new DataRelation("StatusRelation",
                            ds.Tables["Package"].Columns["PackageId"],
                            ds.Tables["PackageStatus"].Columns["PackageId"]));

                        // A third table exists only when history was requested.
                        if (ds.Tables.Count == 3)
                        {
                            if (outboundPackages)
                            {
                                // Outbound history belongs to one package and destination pair, so
                                // the relation uses both columns.
                                ds.Relations.Add(new DataRelation("HistoryRelation",
                                    new DataColumn[] { 
                                        ds.Tables["PackageStatus"].Columns["PackageId"],
                                        ds.Tables["PackageStatus"].Columns["DestinationId"]},
                                    new DataColumn[] { 
                                        ds.Tables["PackageHistory"].Columns["PackageId"], 
                                        ds.Tables["PackageHistory"].Columns["DestinationId"]} )	);
                            }
                            else
                            {
                                ds.Relations.Add(new DataRelation("HistoryRelation",
                                    ds.Tables["PackageStatus"].Columns["PackageId"],
                                    ds.Tables["PackageHistory"].Columns["PackageId"]));
                            }

                        }
                    
                        foreach (DataRow packageRow in rootTable.Rows)
                        {
                            PackageInfo package = new PackageInfo();
                            PopulatePackageInfoObject(packageRow, package);

                            // GetChildRows returns the status rows whose PackageId matches this
                            // package; a package with no status rows gets an empty Destinations
                            // list.
                            foreach (DataRow statusRow in packageRow.GetChildRows("StatusRelation"))
                            {
                                PackageInfoStatus status = new PackageInfoStatus();
                                PopulatePackageInfoStatusObject(statusRow, status);

                                if (ds.Tables.Count == 3)
                                {
                                    foreach (DataRow historyRow in statusRow.GetChildRows("HistoryRelation"))
                                    {
                                        PackageInfoHistory history = new PackageInfoHistory();
                                        PopulatePackageInfoHistoryObject(historyRow, history);
                                        status.History.Add(history);
                                    }
                                }
                                package.Destinations.Add(status);
                            }

                            if (outboundPackages)
                            {
                                package.Direction = PackageInfoDirection.Outbound;
                            }
                            else
                            {
                                package.Direction = PackageInfoDirection.Inbound;
                            }

                            packages.Add(package);
                        }
                }
            }
        }

        /// <summary>
        /// Copies a Package-table row into a PackageInfo. Nullable columns are copied only when not
        /// NULL, and the inbound-only columns are first checked with Columns.Contains because the
        /// outbound query does not select them.
        /// </summary>
        private void PopulatePackageInfoObject(DataRow row, PackageInfo package)
        {
            package.PackageId = (Guid)row["PackageId"];
            package.PayloadTypeId = (PayloadType)((int)row["PayloadTypeId"]);

            if (!row.IsNull("PackageTypeId"))
            {
                package.PackageTypeId = ((int)row["PackageTypeId"]);
            }

            if (!row.IsNull("PackageTypeName"))
            {
                package.PackageTypeName = (string)row["PackageTypeName"];
            }

            if (!row.IsNull("Payload"))
            {
                package.Payload = (string)row["Payload"];
            }

            if (!row.IsNull("PayloadPath"))
            {
                package.PayloadPath = (string)row["PayloadPath"];
            }

            // A number not defined in PayloadType is not assigned here, leaving the value set by
            // the cast at the top of the method.
            if (!row.IsNull("PayloadTypeId"))
            {
                int payloadType = (int)row["PayloadTypeId"];
                if (System.Enum.IsDefined(typeof(PayloadType), payloadType))
                {
                    package.PayloadTypeId = (PayloadType)payloadType;
                }
            }

            if (!row.IsNull("LastModifiedTimeStamp"))
            {
                package.LastModifiedTimeStamp = (DateTime)row["LastModifiedTimeStamp"];
            }

            if (!row.IsNull("DispatchTimeStamp"))
            {
                package.DispatchTimeStamp = (DateTime)row["DispatchTimeStamp"];
            }

            package.IsSystemPackage = (bool)row["IsSystemPackage"];

            if (row.Table.Columns.Contains("RetryCount") && !row.IsNull("RetryCount"))
            {
                package.RetryCount = (int)row["RetryCount"];
            }

            if (row.Table.Columns.Contains("IsCompressed") && !row.IsNull("IsCompressed"))
            {
                package.IsCompressed = (bool)row["IsCompressed"];
            }

            // The unboxing cast to int requires the column to hold a 32-bit integer before it is
            // widened to Int64.
            if (row.Table.Columns.Contains("CompressedPayloadSize") && !row.IsNull("CompressedPayloadSize"))
            {
                package.CompressedPayloadSize = (Int64)(int)row["CompressedPayloadSize"];
            }
            if (row.Table.Columns.Contains("UncompressedPayloadSize") && !row.IsNull("UncompressedPayloadSize"))
            {
                package.UncompressedPayloadSize = (Int64)(int)row["UncompressedPayloadSize"];
            }
        }

        /// <summary>
        /// Shared by both directions: outbound rows come from RCPackageOutboundStatus and inbound
        /// rows from RCPackageInbound, both shaped into the same column names.
        /// </summary>
        private void PopulatePackageInfoStatusObject(
            DataRow row,
            PackageInfoStatus status)
        {
            if (!row.IsNull("DestinationName"))
            {
                status.DestinationName = (string)row["DestinationName"];
            }
   

            status.DestinationId = (int)row["DestinationId"];
            
            if (!row.IsNull("Status"))
            {
                int intStatus = (int)row["Status"];
                // An undefined status number leaves Status at its default instead of storing an
                // out-of-range enum value.
                if (System.Enum.IsDefined(typeof(PackageStatusType), intStatus))
                {
                    status.Status = (PackageStatusType)intStatus ;
                }
            }

            if (!row.IsNull("ReceiptId"))
            {
                status.ReceiptId = (Guid)row["ReceiptId"];
            }
            if (!row.IsNull("LastModifiedTimeStamp"))
            {
                status.LastModifiedTimeStamp = (DateTime)row["LastModifiedTimeStamp"];
            }

            
        }

        /// <summary>
        /// Maps a history row. ReceiptId is first checked with Columns.Contains because only the
        /// outbound history query selects it.
        /// </summary>
        private void PopulatePackageInfoHistoryObject(DataRow row, PackageInfoHistory history)
        {
            if (!row.IsNull("LastModifiedTimeStamp"))
            {
                history.LastModifiedTimeStamp = (DateTime)row["LastModifiedTimeStamp"];
            }

            if (!row.IsNull("Status"))
            {
                int intStatus = (int)row["Status"];
                if (System.Enum.IsDefined(typeof(PackageStatusType), intStatus))
                {
                    history.Status = (PackageStatusType)intStatus;
                }
            }
            
            if (row.Table.Columns.Contains("ReceiptId") && !row.IsNull("ReceiptId"))
            {
                history.ReceiptId = (Guid)row["ReceiptId"];
            }

            // MessageText is stored in PackageInfoHistory.Message.
            if (!row.IsNull("MessageText"))
            {
                history.Message = (string)row["MessageText"];
            }
        }


        /// <summary>
        /// Populates the outbound package object.
        /// </summary>
        /// <param name="row">The datarow to use to populate.</param>
        private Package PopulateOutboundPackageObject(DataRow row, PackageStatusType status)
        {
            // Builds a Package from an outbound query row. The status comes from the caller
            // because these queries filter on status without selecting it, and the type's
            // IsCompressionEnabled becomes IsCompressionRequested.
            Package package = new Package();

            package.PackageId = (Guid)row["PackageId"];
            package.PayloadTypeId = (PayloadType)((int)row["PayloadTypeId"]);
            if (!row.IsNull("PackageTypeId"))
            {
                package.PackageTypeId = (int)row["PackageTypeId"];
            }

            if (!row.IsNull("PackageTypeName"))
            {
                package.PackageTypeName = (string)row["PackageTypeName"];
            }

            if (!row.IsNull("Payload"))
            {
                package.Payload = (string)row["Payload"];
            }

            if (!row.IsNull("PayloadPath"))
            {
                package.PayloadPath = (string)row["PayloadPath"];
            }

            if (!row.IsNull("LastModifiedTimeStamp"))
            {
                package.LastModifiedTimeStamp = (DateTime)row["LastModifiedTimeStamp"];
            }


            if (!row.IsNull("DispatchTimeStamp"))
            {
                package.DispatchTimeStamp = (DateTime)row["DispatchTimeStamp"];
            }
            package.Status = status;
            package.IsSystemPackage = (bool)row["IsSystemPackage"];

            if (!row.IsNull("IsCompressionEnabled"))
            {
                package.IsCompressionRequested = (bool)row["IsCompressionEnabled"];
            }

            // Runs after all columns are copied, so an override of PopulatePackagePayload sees the
            // stored Payload and PayloadPath.
            this.PopulatePackagePayload(package);

            return package;
        }

        /// <summary>
        /// Populates the inbound package object.
        /// </summary>
        /// <param name="row">The data row.</param>
        private Package PopulateInboundPackageObject(DataRow row)
        {
            // Maps the inbound columns, including the sender, receipt, retry and compression
            // fields that outbound rows lack.
            Package package = new Package();

            package.PackageId = (Guid)row["PackageId"];
            package.PayloadTypeId = (PayloadType)((int)row["PayloadTypeId"]);

            if (!row.IsNull("SenderId"))
            {
                package.SenderId = (string)row["SenderId"];
            }
            if (!row.IsNull("ReceiptId"))
            {
                package.ReceiptId = (Guid)row["ReceiptId"];
            }
            
            // An undefined status number leaves the package's Status at its default.
            int intStatus = (int)row["Status"];
            if (System.Enum.IsDefined(typeof(PackageStatusType), intStatus))
            {
                package.Status = (PackageStatusType)intStatus;
            }
            if (!row.IsNull("PackageTypeId"))
            {
                package.PackageTypeId = (int)row["PackageTypeId"];
            }

            if (!row.IsNull("PackageTypeName"))
            {
                package.PackageTypeName = (string)row["PackageTypeName"];
            }

            if (!row.IsNull("Payload"))
            {
                package.Payload = (string)row["Payload"];
            }

            if (!row.IsNull("PayloadPath"))
            {
                package.PayloadPath = (string)row["PayloadPath"];
            }

            if (!row.IsNull("RetryCount"))
            {
                package.RetryCount = (int)row["RetryCount"];
            }

            if (!row.IsNull("DispatchTimeStamp"))
            {
                package.DispatchTimeStamp = (DateTime)row["DispatchTimeStamp"];
            }

            if (!row.IsNull("LastModifiedTimeStamp"))
            {
                package.LastModifiedTimeStamp = (DateTime)row["LastModifiedTimeStamp"];
            }

            if (!row.IsNull("IsCompressed"))
            {
                package.IsCompressed = (bool)row["IsCompressed"];
            }

            // Convert.ToInt64 accepts either an int or a bigint column, unlike the unboxing casts
            // in PopulatePackageInfoObject.
            if (!row.IsNull("CompressedPayloadSize"))
            {
                package.CompressedPayloadSize = Convert.ToInt64(row["CompressedPayloadSize"]);
            }

            if (!row.IsNull("UncompressedPayloadSize"))
            {
                package.UncompressedPayloadSize = Convert.ToInt64(row["UncompressedPayloadSize"]);
            }

            package.IsSystemPackage = (bool)row["IsSystemPackage"];

            // Same payload hook as for outbound packages, run after every column is copied.
            this.PopulatePackagePayload(package);

            return package;
        }

        /// <summary>
        /// Populates the package payload for infos and gets.
        /// </summary>
        /// <param name="package">The package.</param>
        protected virtual void PopulatePackagePayload(Package package)
        {
        }

        /// <summary>
        /// Updates the package outbound.
        /// </summary>
        /// <param name="context">The People persistence context.</param>
        /// <param name="package">The package.</param>
        private void UpdatePackageOutbound(IPersistenceContext context, ref Package package)
        {
            // Always inserts; there is no update path, so each dispatch call writes the package
            // row once.
            StringBuilder sql = new StringBuilder();

            try
            {
                // Save Package
                sql.Append(@"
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
                           ,CURRENT_TIMESTAMP)");

                // init
                package.PackageId = (package.PackageId == Guid.Empty) ? Guid.NewGuid() : package.PackageId;

                // Package type ID is sent as reference first.
                IConfigurationPersistence configurationProvider = null;
                configurationProvider = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();
                // When a type name is given, its id replaces any PackageTypeId already on the
                // package, and an unknown name throws before the insert.
                if (!string.IsNullOrEmpty(package.PackageTypeName))
                {
                    PackageType packageType = configurationProvider.GetPackageType(context, package.PackageTypeName);
                    if(packageType == null)
                    {
                        throw new Exception("Unable to Retrieve Package Type from Name");
                    }

                    package.PackageTypeId = packageType.PackageTypeId;
                }

                // execute 
                IDataParameterManager dpm = base.GetParameterManager();
                dpm.Add("@PackageId", package.PackageId);
                dpm.Add("@PackageTypeId", package.PackageTypeId);
                dpm.Add("@PayloadTypeId", package.PayloadTypeId);
                // The stored payload comes from the virtual DispatchPackagePayload hook.
                dpm.Add("@Payload", this.DispatchPackagePayload(package));
                dpm.Add("@PayloadPath", package.PayloadPath);
                dpm.Add("@IsSystemPackage", package.IsSystemPackage);
                // DispatchTimeStamp is set to the local time of this call; the package's own
                // DispatchTimeStamp value is not read here.
                dpm.Add("@DispatchTimeStamp", DateTime.Now);

                ExecuteNonQuery(context.DBConnection, CommandType.Text, sql.ToString(), dpm.GetParameters());
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Called by DispatchPackage.
        /// </summary>
        /// <param name="package">The package.</param>
        /// <returns>A possibly modified or expanded payload</returns>
        protected virtual string DispatchPackagePayload(Package package)
        {
            // The default hook returns the payload unchanged; an override can return a different
            // string for the outbound Payload column.
            return package.Payload;
        }

        /// <summary>
        /// Updates the outbound status.
        /// </summary>
        /// <param name="context">The People persistence context.</param>
        /// <param name="package">The package.</param>
        /// <param name="destinationId">The destination id.</param>
        private void UpdateOutboundStatus(IPersistenceContext context, Package package, int destinationId)
        {
            IConfigurationPersistence configurationProvider = null;
            configurationProvider = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();

            // A DestinationId of zero or less is skipped without error, so nothing is written for
            // it.
            if (destinationId > 0)
            {
                // The enum name 'Dispatched' is stored as the history message text.
                UpdatePackageOutboundStatus(
                    context, 
                    package.PackageId, 
                    destinationId, 
                    PackageStatusType.Dispatched,
                    PackageStatusType.Dispatched.ToString());
            }
        }

        /// <summary>
        /// Updates the outbound status.
        /// </summary>
        /// <param name="context">The People persistence context.</param>
        /// <param name="package">The package.</param>
        private void UpdateOutboundStatus(IPersistenceContext context, Package package)
        {
            // false selects the destinations configured for the package's type.
            UpdateOutboundStatus(context, package, false);
        }

        /// <summary>
        /// Updates the outbound status.
        /// </summary>
        /// <param name="context">The People persistence context.</param>
        /// <param name="package">The package.</param>
        /// <param name="allDestinations">if set to <c>true</c> then update all destinations.</param>
        private void UpdateOutboundStatus(
            IPersistenceContext context, 
            Package package,
            bool allDestinations)
        {
            IConfigurationPersistence configurationProvider = null;
            configurationProvider = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();

            if (allDestinations)
            {
                List<PackageDestination> packageDestinationCollection = null;
                // Every configured destination gets a Dispatched status row and a history row, one
                // UpdatePackageOutboundStatus call each.
                packageDestinationCollection = configurationProvider.GetPackageDestinations(context);
                foreach (PackageDestination packageDestination in packageDestinationCollection)
                {
                    UpdatePackageOutboundStatus(
                        context,
                        package.PackageId,
                        packageDestination.DestinationId,
                        PackageStatusType.Dispatched,
                        PackageStatusType.Dispatched.ToString());
                }
            }
            else
            {
                // Without a PackageTypeId no type destinations can be looked up, and no status
                // rows are written.
                if (package.PackageTypeId != null)
                {
                    List<PackageTypeDestination> packageTypeDestinationCollection = null;
                    packageTypeDestinationCollection = configurationProvider.GetPackageTypeDestinations(
                        context,
                        package.PackageTypeId.Value);
                    foreach (PackageTypeDestination packageTypeDestination in packageTypeDestinationCollection)
                    {
                        UpdatePackageOutboundStatus(
                            context,
                            package.PackageId,
                            packageTypeDestination.DestinationId,
                            PackageStatusType.Dispatched,
                            PackageStatusType.Dispatched.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Joins the message chain into one log line. Example: 'Timeout' wrapping 'Network', logged
        /// under 'GetPackageInfo', gives 'GetPackageInfo Exception:Timeout InnerException:Network'.
        /// </summary>
        private void LogException(string message, Exception exception)
        {
            StringBuilder b = new StringBuilder(message);
            b.Append(" Exception:");
            b.Append(exception.Message);
            Exception inner = exception.InnerException;
            while (inner != null)
            {
                b.Append(" InnerException:");
                b.Append(inner.Message);
                inner = inner.InnerException;
            }
            
            Log.Error(b.ToString());
        }
        #endregion

        #region private properties

        /// <summary>
        /// Creates the logger on first use and reuses it afterwards.
        /// </summary>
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
