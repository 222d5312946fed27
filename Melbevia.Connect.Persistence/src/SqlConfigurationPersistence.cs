/*
 * Stores and loads the service's configuration in SQL Server: package types with their destination
 * links, package destinations, destination groups with their member links, protocol providers, and
 * a single sender row. Local options are kept only in a static field. The database methods run
 * parameterized text SQL on the caller's context.DBConnection through inherited accessor helpers
 * and map result rows with the Populate helpers. Inserts read generated ids back from
 * SCOPE_IDENTITY through InputOutput parameters, and link tables are rewritten by deleting and
 * then reinserting rows. Package type and protocol provider updates only match rows whose
 * last-modified timestamp is unchanged, and failures are logged and rethrown.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Data;
using System.Data.SqlClient;

using Melbevia.Platform.Logging;
using Melbevia.Platform.DataAccess.SqlServer;
using Melbevia.Platform.DataAccess;

#endregion Namespaces

namespace Melbevia.Connect.Persistence {
    /// <summary>
    /// Implements IConfigurationPersistence using native Sqlserver methods.
    /// </summary>
    public class SqlConfigurationPersistence : SqlServerDataAccessor,
                                               IConfigurationPersistence {

        #region Private Fields

        /// <summary>
        /// Static, so one options object is shared by every instance in the process. It is never
        /// read from or written to the database; it is only created on the first GetLocalOptions
        /// call or replaced by UpdateLocalOptions.
        /// </summary>
        private static LocalConfigurationOptions _localConfigOptions;
        /// <summary>
        /// Stays null until some path logs; the Log property fills it on first use and reuses it
        /// afterwards.
        /// </summary>
        private ILogger _logger;

        #endregion Private Fields

        #region IConfigurationPersistence Members

        #region PackageType

        /// <summary>
        /// Adds the specified package type to the persistence system.
        /// Returns the package type's id on success.
        /// </summary>
        /// <param name="packageType">Package type to add.</param>
        /// <returns>
        /// Id generated for the added package type 
        /// after successful insert.
        /// </returns>
        public int AddPackageType(IPersistenceContext context, PackageType packageType) {
            // Stays 0 when the insert reports no affected rows, so callers get 0 rather than an id
            // in that case.
            int packageTypeId = 0;
            try {
                // The batch inserts the row with a server-side timestamp and then copies the
                // identity it generated into @PackageTypeId. SCOPE_IDENTITY is limited to the
                // current scope, so an identity produced by an insert in another scope, such as a
                // trigger, is not picked up.
                string sql = @"
                    INSERT INTO [RCPackageType]
                               ([Name]
                               ,[Description]
                               ,[FileNameFilter]
                               ,[InboundPurgableStatus]
                               ,[OutboundPurgableStatus]
                               ,[IsCompressionEnabled]
                               ,[FileSendChunkSleepMs]
                               ,[FileReceiveChunkSleepMs]
                               ,[Partition]
                               ,[LastModifiedTimeStamp])
                         VALUES
                               (@Name, @Description, @FileNameFilter, 
                                @InboundPurgableStatus, @OutboundPurgableStatus, 
                                @IsCompressionEnabled,
                                @FileSendChunkSleepMs, @FileReceiveChunkSleepMs,
                                @Partition,
                                CURRENT_TIMESTAMP)
                    SET @PackageTypeId = SCOPE_IDENTITY() ";
                IDataParameterManager pm = base.GetParameterManager();
                // The shared setup adds every column parameter and returns @PackageTypeId marked
                // InputOutput, which is how the SET in the batch hands the new id back to this
                // method. The @OrigLastModifiedTimeStamp parameter it also adds is not referenced
                // by the insert.
                IDataParameter paramPackageTypeId = SetupPackageTypeParameters(pm, packageType);

                // The SET statement affects no rows, so count reflects the INSERT alone: one
                // inserted row gives 1.
                int count = base.ExecuteNonQuery(context.DBConnection, CommandType.Text,
                    sql, pm.GetParameters());

                if (count > 0) {
                    // Read only after execution, when the output value has replaced the input
                    // PackageTypeId the caller passed in. Example: a new PackageType with
                    // PackageTypeId 0 comes back with the generated identity, say 12.
                    packageTypeId = (int)paramPackageTypeId.Value;
                    if (packageType.Destinations != null) {
                        // Each destination is stamped with the new id before it is inserted, so
                        // the caller's Destinations objects are changed in place to point at the
                        // new row.
                        foreach (PackageTypeDestination dest in packageType.Destinations) {
                            dest.PackageTypeId = packageTypeId;
                            // A false return becomes an InvalidOperationException, which the catch
                            // below logs and rethrows. Rows already inserted earlier in this
                            // method are not removed here.
                            if (!AddPackageTypeDestination(context, dest)) {
                                throw new InvalidOperationException(
                                    string.Format("Error adding PackageTypeDestinations for {0}, {1}",
                                    dest.PackageTypeId, dest.DestinationId));
                            }
                        }
                    }
                }
            }
            catch (Exception ex) {
                // Logs the method label together with the whole message chain (see LogException)
                // before the exception leaves the method.
                LogException("AddPackageType", ex);
                throw ex;
            }
            return packageTypeId;
        }

        /// <summary>
        /// Updates the specified package type to the persistence 
        /// system.
        /// </summary>
        /// <param name="packageType">Package type to update.</param>
        /// <returns>
        /// True on success
        /// </returns>
        public bool UpdatePackageType(IPersistenceContext context, PackageType packageType) {
            bool success = false;
            try {
                // Optimistic concurrency: the row is only updated while its stored
                // LastModifiedTimeStamp still equals the one the caller loaded, and the update
                // then sets a new server timestamp. If another writer changed the row in between,
                // the WHERE matches nothing, and the method returns false without touching the
                // destinations.
                string sql = @"
                    UPDATE [RCPackageType]
                       SET [Name] = @Name 
                          ,[Description] = @Description
                          ,[FileNameFilter] = @FileNameFilter
                          ,[InboundPurgableStatus] = @InboundPurgableStatus
                          ,[OutboundPurgableStatus] = @OutboundPurgableStatus
                          ,[IsCompressionEnabled] = @IsCompressionEnabled
                          ,[FileSendChunkSleepMs] = @FileSendChunkSleepMs
                          ,[FileReceiveChunkSleepMs] = @FileReceiveChunkSleepMs
                          ,[Partition] = @Partition
                          ,[LastModifiedTimeStamp] = CURRENT_TIMESTAMP
                     WHERE [PackageTypeId] = @PackageTypeId 
                      AND  [LastModifiedTimeStamp] = @OrigLastModifiedTimeStamp ";
                IDataParameterManager pm = base.GetParameterManager();
                // Uses the same parameters as the insert. Here @PackageTypeId is the key to
                // update, and @OrigLastModifiedTimeStamp carries the caller's loaded timestamp, or
                // DBNull when the object has none.
                SetupPackageTypeParameters(pm, packageType);

                int count = base.ExecuteNonQuery(context.DBConnection, CommandType.Text,
                    sql, pm.GetParameters());
                // Destinations are only rewritten after the parent row update succeeded, so a
                // stale timestamp leaves the link rows untouched.
                if (count > 0) {
                    // The link rows are replaced wholesale: every existing link for this type is
                    // deleted and the current Destinations list is inserted again. As a result,
                    // both a null and an empty list leave the type with no destinations.
                    sql = @"
                        DELETE FROM [RCPackageTypeDestinations]
                        WHERE [PackageTypeId] = @PackageTypeId;";

                    // The full parameter set is passed again; this DELETE only references
                    // @PackageTypeId.
                    ExecuteNonQuery(context.DBConnection, CommandType.Text,
                        sql, pm.GetParameters());
                    if (packageType.Destinations != null) {
                        foreach (PackageTypeDestination dest
                            in packageType.Destinations) {
                            // Uses the caller's PackageTypeId, which the WHERE above has already
                            // matched, rather than a value read back from the database.
                            dest.PackageTypeId = packageType.PackageTypeId;
                            if (!AddPackageTypeDestination(context, dest)) {
                                throw new InvalidOperationException(
                                    string.Format("Error adding PackageTypeDestinations for {0}, {1}",
                                    dest.PackageTypeId, dest.DestinationId));
                            }
                        }
                    }
                    // Set only after every link row was inserted; a failed link insert throws
                    // before reaching this line.
                    success = true;
                }
            }
            catch (Exception ex) {
                LogException("UpdatePackageType", ex);
                throw;
            }
            return success;
        }

        /// <summary>
        /// Gets the specifed package type from the persistence system.
        /// </summary>
        /// <param name="packageTypeName">Unique name of the package type
        /// to retrieve.</param>
        /// <returns>
        /// Instance of the package type retrieved from the persistence 
        /// system.
        /// </returns>
        public PackageType GetPackageType(IPersistenceContext context, string packageTypeName) {
            // A name that matches no row yields id 0, which is then looked up like any other id.
            int packageTypeId = this.GetPackageTypeIdFromName(context, packageTypeName);

            return GetPackageType(context, packageTypeId);
        }

        /// <summary>
        /// Gets the specifed package type from the persistence system.
        /// </summary>
        /// <param name="packageTypeId">Unique id of the package type
        /// to retrieve.</param>
        /// <returns>
        /// Instance of the package type retrieved from the persistence 
        /// system.
        /// </returns>
        public PackageType GetPackageType(IPersistenceContext context, int packageTypeId) {
            // Remains null when no row has the requested id.
            PackageType packageType = null;

            try {
                // Two result sets come back in one round trip: first the type row, then its
                // destination links ordered by DestinationId.
                string sql = @"
                    SELECT [PackageTypeId]
                          ,[Name]
                          ,[Description]
                          ,[FileNameFilter]
                          ,[InboundPurgableStatus]
                          ,[OutboundPurgableStatus]
                          ,[IsCompressionEnabled]
                          ,[FileSendChunkSleepMs]
                          ,[FileReceiveChunkSleepMs]
                          ,[Partition]
                          ,[LastModifiedTimeStamp]
                      FROM [RCPackageType]
                     WHERE [PackageTypeId] = @PackageTypeId;
                    SELECT [PackageTypeId]
                          ,[DestinationId]
                      FROM [RCPackageTypeDestinations]
                    WHERE [PackageTypeId] = @PackageTypeId
                    ORDER BY [DestinationId]; ";
                // Starts empty; the fill below adds one named table per result set.
                DataSet ds = new DataSet();
                IDataParameterManager pm = base.GetParameterManager();
                pm.Add("@PackageTypeId", packageTypeId);

                // The table-name array maps result sets by position, so the first SELECT fills
                // "RCPackageType" and the second fills "RCPackageTypeDestinations". The lookups
                // below depend on this order.
                base.FillDataset(context.DBConnection, CommandType.Text, sql, ds,
                    new string[] { "RCPackageType", "RCPackageTypeDestinations" },
                    pm.GetParameters());
                // Only the first row is used; the key is matched by equality, so at most one row
                // is expected.
                if(ds.Tables.Count>0 && ds.Tables["RCPackageType"].Rows.Count > 0) {
                    DataRow row = ds.Tables["RCPackageType"].Rows[0];
                    packageType = this.PopulatePackageTypeObject(row);
                }
                if (ds.Tables.Count > 1 && ds.Tables["RCPackageTypeDestinations"].Rows.Count > 0)
                {
                    // Links are appended to the Destinations collection the new PackageType
                    // already holds, in the DestinationId order set by the query.
                    foreach (DataRow row in ds.Tables["RCPackageTypeDestinations"].Rows)
                    {
                        packageType.Destinations.Add(
                            this.PopulatePackageTypeDestinationObject(row));
                    }
                }
            }
            catch (Exception ex) {
                this.LogException("GetPackageType", ex);
                throw ex;
            }
            return packageType;
        }

        /// <summary>
        /// Gets the list of package types from the persistence system.
        /// </summary>
        /// <returns></returns>
        public List<PackageType> GetPackageTypes(IPersistenceContext context) {
            // Returned empty, not null, when the table has no rows.
            List<PackageType> pkgTypes = new List<PackageType>();
            try {
                // Both result sets are ordered, so types come out by id and each type's links come
                // out by DestinationId.
                string sql = @"
                    SELECT   [PackageTypeId]
                            ,[Name]
                            ,[Description]
                            ,[FileNameFilter]
                            ,[InboundPurgableStatus]
                            ,[OutboundPurgableStatus]
                            ,[IsCompressionEnabled]
                            ,[FileSendChunkSleepMs]
                            ,[FileReceiveChunkSleepMs]
                            ,[Partition]
                            ,[LastModifiedTimeStamp]
                      FROM   [RCPackageType]
                    ORDER BY [PackageTypeId]
                    ;
                    SELECT   [PackageTypeId]
                            ,[DestinationId]
                      FROM   [RCPackageTypeDestinations]
                    ORDER BY [PackageTypeId], [DestinationId]; ";
                DataSet ds = new DataSet();
                // Passes null for the parameters because neither SELECT uses any.
                base.FillDataset(context.DBConnection, CommandType.Text, sql, ds,
                    new string[] { "RCPackageType", "RCPackageTypeDestinations" }, null);
                // With no table at all, the empty list is returned.
                if(ds.Tables.Count>0) {
                    if (ds.Tables.Count > 1) {
                        // The relation ties each link row to its type row by PackageTypeId, so
                        // GetChildRows finds a type's links without scanning the whole second
                        // table. By default, adding a DataRelation also creates unique and foreign
                        // key constraints, so each link row needs a matching type row in the first
                        // table.
                        ds.Relations.Add(
                            "DestinationRelation",
                            ds.Tables["RCPackageType"].Columns["PackageTypeId"],
                            ds.Tables["RCPackageTypeDestinations"].Columns["PackageTypeId"]);
                    }
                    foreach(DataRow row in ds.Tables["RCPackageType"].Rows) {
                        PackageType nextType = PopulatePackageTypeObject(row);
                        // When the second table is absent, types are returned without destinations
                        // instead of failing.
                        if (ds.Tables.Count > 1) {
                            // Example: types 1 and 2 with link rows (1,5), (1,7) and (2,5) give
                            // type 1 the destinations 5 and 7, and type 2 the destination 5.
                            DataRow[] destinations =
                                row.GetChildRows("DestinationRelation");
                            // GetChildRows returns an array, which is empty for a type with no
                            // links, so a type without destinations simply adds nothing.
                            if (destinations != null) {
                                foreach (DataRow destination in destinations) {
                                    nextType.Destinations.Add(
                                        PopulatePackageTypeDestinationObject(destination));
                                }
                            }
                        }
                        // Types are added in PackageTypeId order, as the first SELECT sorts them.
                        pkgTypes.Add(nextType);
                    }
                }
            }
            catch (Exception ex) {
                LogException("GetPackageTypes", ex);
                throw ex;
            }
            return pkgTypes;
        }

        /// <summary>
        /// Delete the specified package type from the persistence
        /// layer.
        /// </summary>
        /// <param name="packageTypeId">Id of the package type to delete.</param>
        /// <returns>
        /// True if the delete was successfull.
        /// </returns>
        public bool DeletePackageType(IPersistenceContext context, int packageTypeId) {
            bool success = false;
            try {
                // Links are deleted first so no RCPackageTypeDestinations row is left pointing at
                // a removed type. Both deletes run in one batch.
                string sql = @"
                    DELETE FROM [RCPackageTypeDestinations]
                    WHERE [PackageTypeId] = @PackageTypeId;
                    DELETE FROM [RCPackageType]
                    WHERE [PackageTypeId] = @PackageTypeId; ";
                IDataParameterManager pm = base.GetParameterManager();
                pm.Add("@PackageTypeId", packageTypeId);
                int ret = ExecuteNonQuery(context.DBConnection, CommandType.Text, sql, pm.GetParameters());
                // Success only requires a nonzero affected-row count from the batch.
                success = ret > 0;
            }
            catch (Exception ex) {
                LogException("DeletePackageType", ex);
                throw ex;
            }
            return success;
        }

        /// <summary>
        /// Adds a destination for a package type
        /// </summary>
        /// <param name="destination">Destination to add</param>
        /// <returns>True if successful</returns>
        private bool AddPackageTypeDestination(IPersistenceContext context, PackageTypeDestination destination) {
            bool success = false;
            try {
                // Inserts one link row per call, stamped with server time.
                string sql = @"
                    INSERT INTO [RCPackageTypeDestinations]
                               ([PackageTypeId]
                               ,[DestinationId]
                               ,[LastModifiedTimeStamp])
                         VALUES
                               (@PackageTypeId, @DestinationId, CURRENT_TIMESTAMP) ";
                IDataParameterManager pm = base.GetParameterManager();
                // PackageTypeId must already be set; AddPackageType and UpdatePackageType assign
                // it just before calling.
                pm.Add("@PackageTypeId",destination.PackageTypeId);
                pm.Add("@DestinationId",destination.DestinationId);
                int ret = this.ExecuteNonQuery(context.DBConnection, CommandType.Text,
                    sql, pm.GetParameters());
                // A zero row count becomes false, which both callers turn into an
                // InvalidOperationException.
                success = ret > 0;
            }
            catch (Exception ex) {
                LogException("AddPackageTypeDestination", ex);
                throw ex;
            }
            return success;
        }

        /// <summary>
        /// Gets the list of valid destinations for a package type from
        /// the persistence system.
        /// </summary>
        /// <param name="nPkgTypeId">Id of the package type to get 
        /// destinations for.</param>
        /// <returns></returns>
        public List<PackageTypeDestination> GetPackageTypeDestinations(
            IPersistenceContext context, int nPkgTypeId) {
            // Returned empty when the type has no links or the reader comes back null.
            List<PackageTypeDestination> destinations = 
                new List<PackageTypeDestination>();
            StringBuilder sql = new StringBuilder();

            try {
                // There is no ORDER BY, so links come back in whatever order the server returns
                // them, unlike GetPackageType, which sorts by DestinationId.
                sql.Append(@"
                    SELECT  [PackageTypeId],[DestinationId]
                    FROM    [RCPackageTypeDestinations]
                    WHERE   [PackageTypeId] = @PackageTypeId");
                IDataParameterManager pm = base.GetParameterManager();
                pm.Add("@PackageTypeId", nPkgTypeId);
                // The using block disposes the reader even if reading throws. Columns are read by
                // ordinal, so the SELECT order of PackageTypeId and then DestinationId must match
                // the two GetInt32 calls.
                using (IDataReader rdr = ExecuteReader(context.DBConnection, 
                    CommandType.Text, sql.ToString(), pm.GetParameters())) {
                    if (rdr != null) {
                        while (rdr.Read()) {
                            // Arguments are passed in column order: PackageTypeId first, then
                            // DestinationId.
                            destinations.Add(new PackageTypeDestination(
                                rdr.GetInt32(0), rdr.GetInt32(1)));
                        }
                        rdr.Close();
                    }
                }
            }
            catch (Exception ex) {
                LogException("GetPackageTypeDestination", ex);
                throw ex;
            }
            return destinations;
        }

        private IDataParameter SetupPackageTypeParameters(IDataParameterManager pm,
            PackageType packageType) {
            IDataParameter paramPackageTypeId = pm.Add("@PackageTypeId",
                    packageType.PackageTypeId);
            // InputOutput lets the insert batch overwrite the value with SCOPE_IDENTITY, while the
            // update batch only reads it as its key.
            paramPackageTypeId.Direction = ParameterDirection.InputOutput;
            pm.Add("@Name", packageType.Name);
            pm.Add("@Description", packageType.Description);
            pm.Add("@FileNameFilter", packageType.FileNameFilter);
            pm.Add("@InboundPurgableStatus", packageType.InboundPurgableStatus);
            pm.Add("@OutboundPurgableStatus", packageType.OutboundPurgableStatus);
            pm.Add("@IsCompressionEnabled", packageType.IsCompressionEnabled);
            pm.Add("@FileSendChunkSleepMs", packageType.FileSendChunkSleepMs);
            pm.Add("@FileReceiveChunkSleepMs", packageType.FileReceiveChunkSleepMs);
            pm.Add("@Partition", packageType.Partition);
            // A type that was never loaded from the database has no timestamp, so DBNull is sent
            // instead. Only the update statement uses this parameter.
            if (packageType.LastModifiedTimeStamp.HasValue) {
                pm.Add("@OrigLastModifiedTimeStamp", packageType.LastModifiedTimeStamp.Value);
            }
            else {
                pm.Add("@OrigLastModifiedTimeStamp", DBNull.Value);
            }
            return paramPackageTypeId;
        }

        /// <summary>
        /// Builds a PackageType from one RCPackageType row. A NULL column leaves the matching
        /// property at the value a new PackageType starts with.
        /// </summary>
        private PackageType PopulatePackageTypeObject(DataRow row) {
            PackageType nextType = new PackageType();

            // PackageTypeId is read without a null check, so the column must be present.
            nextType.PackageTypeId = (int)row["PackageTypeId"];
            if (!row.IsNull("Name")) {
                nextType.Name = (string)row["Name"];
            }
            if (!row.IsNull("Description")) {
                nextType.Description = (string)row["Description"];
            }
            if (!row.IsNull("FileNameFilter")) {
                nextType.FileNameFilter = (string)row["FileNameFilter"];
            }
            // The status columns are stored as integers, and only values defined in
            // PackageStatusType are applied. Example: a stored number that matches a member sets
            // the property, while a number with no matching member leaves the property at its
            // default instead of throwing.
            if (!row.IsNull("InboundPurgableStatus")) {
                int nStatus = (int)row["InboundPurgableStatus"];
                // Enum.Parse on the number's string form yields the member with that value.
                if(Enum.IsDefined(typeof(PackageStatusType), nStatus)) {
                    nextType.InboundPurgableStatus =
                        (PackageStatusType)Enum.Parse(typeof(PackageStatusType),
                        nStatus.ToString());
                }
            }
            // Follows the same rule as the inbound status.
            if (!row.IsNull("OutboundPurgableStatus")) {
                int nStatus = (int)row["OutboundPurgableStatus"];
                if (Enum.IsDefined(typeof(PackageStatusType), nStatus)) {
                    nextType.OutboundPurgableStatus =
                        (PackageStatusType)Enum.Parse(typeof(PackageStatusType),
                        nStatus.ToString());
                }
            }
            // Keeping the loaded timestamp is what lets a later UpdatePackageType match this exact
            // row version.
            if (!row.IsNull("LastModifiedTimeStamp")) {
                nextType.LastModifiedTimeStamp =
                    (DateTime)row["LastModifiedTimeStamp"];
            }
            if (!row.IsNull("IsCompressionEnabled")) {
                nextType.IsCompressionEnabled =
                    (bool)row["IsCompressionEnabled"];
            }
            if (!row.IsNull("FileSendChunkSleepMs")) {
                nextType.FileSendChunkSleepMs =
                    (int)row["FileSendChunkSleepMs"];
            }
            if (!row.IsNull("FileReceiveChunkSleepMs")) {
                nextType.FileReceiveChunkSleepMs =
                    (int)row["FileReceiveChunkSleepMs"];
            }
            // Partition goes through ToString, so the property receives the column's text form
            // whatever its database type.
            if (!row.IsNull("Partition")) {
                nextType.Partition = row["Partition"].ToString();
            }
            return nextType;
        }

        /// <summary>
        /// Both ids are required columns here, and neither is checked for NULL.
        /// </summary>
        private PackageTypeDestination PopulatePackageTypeDestinationObject(
            DataRow row) {
            PackageTypeDestination destination = new PackageTypeDestination();
            destination.PackageTypeId = (int)row["PackageTypeId"];
            destination.DestinationId = (int)row["DestinationId"];

            return destination;
        }
        #endregion PackageType

        #region PackageDestination

        /// <summary>
        /// Adds the specified package destination to the persistence system.
        /// Returns the package destination's id on success.
        /// </summary>
        /// <param name="packageDest">Package destination to add.</param>
        /// <returns>
        /// Id generated for the added package destination 
        /// after successful insert.
        /// </returns>
        public int AddPackageDestination(IPersistenceContext context, PackageDestination packageDest) {
            // Stays 0 when no row was inserted.
            int packageDestId = 0;
            try {
                // The batch stamps both the creation and the modification time with server time,
                // and returns the new identity in @DestinationId. First and last contact times are
                // not set here; UpdatePackageDestinationTimestamp fills them later.
                string sql = @"
                    INSERT INTO [RCPackageDestination]
                           ([DestinationName]
                           ,[Url]
                           ,[ProtocolTypeId]
                           ,[ContactCredentials]
                           ,[ContactPassword]
                           ,[ContactSchedule]
                           ,[CreationTimestamp]
                           ,[LastModifiedTimeStamp])
                     VALUES
                           (@DestinationName
                           ,@Url
                           ,@ProtocolTypeId
                           ,@ContactCredentials
                           ,@ContactPassword
                           ,@ContactSchedule
                           ,CURRENT_TIMESTAMP
                           ,CURRENT_TIMESTAMP);                     
                     SET @DestinationId = SCOPE_IDENTITY()";
                IDataParameterManager pm = base.GetParameterManager();
                pm.Add("@DestinationName", packageDest.DestinationName);
                pm.Add("@Url", packageDest.Url);
                // A missing protocol type is passed as null rather than as a number.
                if (packageDest.ProtocolTypeId.HasValue) {
                    pm.Add("@ProtocolTypeId", packageDest.ProtocolTypeId.Value);
                }
                else {
                    pm.Add("@ProtocolTypeId", null);
                }
                // Starts at 0 and is marked InputOutput so the SET in the batch can return the
                // generated id.
                IDataParameter paramId = pm.Add("@DestinationId", 0);
                paramId.Direction = ParameterDirection.InputOutput;
                pm.Add("@ContactCredentials", packageDest.ContactCredentials);
                pm.Add("@ContactPassword", packageDest.ContactPassword);
                pm.Add("@ContactSchedule", packageDest.ContactSchedule);

                int count = base.ExecuteNonQuery(context.DBConnection, CommandType.Text,
                    sql, pm.GetParameters());

                if (count > 0) {
                    // The id is read only after a successful insert, once the batch has replaced
                    // the initial 0.
                    packageDestId = (int)paramId.Value;
                }
            }
            catch (Exception ex) {
                // Logs only the message, to both the logger and the console, then rethrows the
                // same exception to the caller.
                Log.Warn(ex.Message);
                Console.WriteLine(ex.Message);
                throw;
            }
            return packageDestId;
        }

        /// <summary>
        /// Gets the specified <see cref="PackageDestination"/> from
        /// the known configuration.
        /// </summary>
        /// <param name="destName">Name of the destination.</param>
        /// <returns>
        /// Package destination associated with the specified destination 
        /// name.
        /// </returns>
        public PackageDestination GetPackageDestinationByName(
            IPersistenceContext context, string destName) {
            // Stays null when no destination has that name.
            PackageDestination destination = null;

            try {
                string sql = @"
                    SELECT [DestinationId]
                          ,[DestinationName]
                          ,[Url]
                          ,[ProtocolTypeId]
                          ,[ContactCredentials]
                          ,[ContactPassword]
                          ,[ContactSchedule]
                          ,[CreationTimestamp]
                          ,[FirstContactTimestamp]
                          ,[LastContactTimestamp]    
                          ,[LastModifiedTimeStamp]
                      FROM [RCPackageDestination]
                    WHERE  [DestinationName] = @DestinationName";
                IDataParameterManager pm = base.GetParameterManager();
                pm.Add("@DestinationName", destName);
                DataSet ds = new DataSet();
                base.FillDataset(context.DBConnection, CommandType.Text, sql, ds,
                    new string[] { "RCPackageDestination" }, pm.GetParameters());
                // Only the first matching row is mapped, so if several destinations share a name
                // the others are ignored.
                if (ds.Tables.Count > 0 && ds.Tables["RCPackageDestination"].Rows.Count > 0) {
                    DataRow row = ds.Tables["RCPackageDestination"].Rows[0];
                    destination = this.PopulatePackageDestinationObject(row);
                }
            }
            catch (Exception ex) {
                LogException("GetPackageDestinationByName", ex);
                throw ex;
            }
            return destination;
        }

        /// <summary>
        /// Gets the specified <see cref="PackageDestination"/> from
        /// the known configuration.
        /// </summary>
        /// <param name="destId">Id of the destination.</param>
        /// <returns>
        /// Package destination associated with the specified destination 
        /// id.
        /// </returns>
        public PackageDestination GetPackageDestinationById(
            IPersistenceContext context, int destId) {
            // Stays null when no destination has that id.
            PackageDestination destination = null;

            try {
                string sql = @"
                    SELECT [DestinationId]
                          ,[DestinationName]
                          ,[Url]
                          ,[ProtocolTypeId]
                          ,[ContactCredentials]
                          ,[ContactPassword]
                          ,[ContactSchedule]
                          ,[CreationTimestamp]
                          ,[FirstContactTimestamp]
                          ,[LastContactTimestamp]    
                          ,[LastModifiedTimeStamp]
                      FROM [RCPackageDestination]
                    WHERE  [DestinationId] = @DestinationId";
                IDataParameterManager pm = base.GetParameterManager();
                pm.Add("@DestinationId", destId);
                DataSet ds = new DataSet();
                base.FillDataset(context.DBConnection, CommandType.Text, sql, ds,
                    new string[] { "RCPackageDestination" }, pm.GetParameters());
                // A missing id leaves destination null; the row is otherwise mapped by the same
                // helper the name lookup uses.
                if (ds.Tables.Count > 0 && ds.Tables["RCPackageDestination"].Rows.Count > 0) {
                    DataRow row = ds.Tables["RCPackageDestination"].Rows[0];
                    destination = this.PopulatePackageDestinationObject(row);
                }
            }
            catch (Exception ex) {
                LogException("GetPackageDestinations", ex);
                throw ex;
            }
            return destination;
        }

        /// <summary>
        /// Updates the specified <see cref="PackageDestination"/> to the
        /// persistence system.
        /// </summary>
        /// <param name="packageDest">Package destination to update.</param>
        /// <returns>True on success.</returns>
        public bool UpdatePackageDestination(IPersistenceContext context, 
            PackageDestination packageDest) {
            bool success = false;
            try {
                // This check throws inside the try, so the exception is also logged by the catch
                // before it reaches the caller.
                if (packageDest == null) {
                    throw new Exception("UpdatePackageDestination:PackageDestination parameter was null");
                }
                //if unassigned (0), then return false
                if (packageDest.DestinationId == 0) {
                    return false;
                }
                // Unlike the package type update, this statement has no timestamp condition, so
                // whichever caller writes last wins. It only refreshes LastModifiedTimeStamp with
                // server time.
                string sql = @"
                    UPDATE  [RCPackageDestination]
                       SET  [DestinationName] = @DestinationName
                           ,[Url] = @Url
                           ,[ProtocolTypeId] = @ProtocolTypeId
                           ,[ContactCredentials] = @ContactCredentials
                           ,[ContactPassword] = @ContactPassword
                           ,[ContactSchedule] = @ContactSchedule
                           ,[LastModifiedTimeStamp] = CURRENT_TIMESTAMP
                     WHERE  [DestinationId] = @DestinationId;";
                IDataParameterManager pm = base.GetParameterManager();
                pm.Add("@DestinationId", packageDest.DestinationId);
                pm.Add("@DestinationName", packageDest.DestinationName);
                pm.Add("@Url", packageDest.Url);
                // As in AddPackageDestination, a missing protocol type is sent as null.
                if (packageDest.ProtocolTypeId.HasValue) {
                    pm.Add("@ProtocolTypeId", packageDest.ProtocolTypeId.Value);
                }
                else {
                    pm.Add("@ProtocolTypeId", null);
                }
                pm.Add("@ContactCredentials", packageDest.ContactCredentials);
                pm.Add("@ContactPassword", packageDest.ContactPassword);
                pm.Add("@ContactSchedule", packageDest.ContactSchedule);

                int ret = base.ExecuteNonQuery(context.DBConnection, CommandType.Text,
                    sql, pm.GetParameters());
                // No destination with that id means 0 affected rows, so the method returns false.
                if (ret > 0) {
                    success = true;
                }
            }
            catch (Exception ex) {
                Log.Error(ex.Message);
                throw;
            }
            return success;
        }

        /// <summary>
        /// Deletes the specified package destination from the persistence
        /// system.
        /// </summary>
        /// <param name="id">Id of the destination to delete.</param>
        /// <returns>True on success.</returns>
        public bool DeletePackageDestination(IPersistenceContext context, int id) {
            bool success = false;
            try {
                // Before the destination row is deleted, every group is reloaded and saved back
                // without it. Saving goes through UpdatePackageDestinationGroup, which deletes and
                // reinserts each group's link rows and refreshes its timestamp, even for groups
                // that never held this id.
                List<PackageDestinationGroup> destinationGroups = 
                    this.GetPackageDestinationGroups(context);
                if (destinationGroups != null) {
                    foreach (PackageDestinationGroup group in destinationGroups) {
                        List<PackageDestinationGroupDestination> destinations =
                            group.Destinations;
                        if (destinations != null) {
                            List<PackageDestinationGroupDestination> newDestinations =
                                new List<PackageDestinationGroupDestination>();
                            // Example: a group holding destinations 4 and 7, when id 7 is being
                            // deleted, is saved back holding only 4.
                            foreach (PackageDestinationGroupDestination dest in destinations) {
                                if (dest.DestinationId != id) {
                                    newDestinations.Add(dest);
                                }
                            }
                            group.Destinations = newDestinations;
                            this.UpdatePackageDestinationGroup(context, group);
                        }
                    }
                }
                // Package type links are removed in the same batch as the destination row itself,
                // so no RCPackageTypeDestinations row keeps the deleted id.
                string sql = @"
                    DELETE  [RCPackageTypeDestinations]
                     WHERE  [DestinationId] = @DestinationId;
                    DELETE  [RCPackageDestination]
                     WHERE  [DestinationId] = @DestinationId";
                IDataParameterManager pm = base.GetParameterManager();
                pm.Add("@DestinationId", id);
                base.ExecuteNonQuery(context.DBConnection, CommandType.Text,
                    sql, pm.GetParameters());
                // Success is set whenever the batch ran without throwing, even when no row had
                // that id.
                success = true;
            }
            catch (Exception ex) {
                Log.Error(ex.Message);
                Console.WriteLine(ex.Message);
                throw ex;
            }
            return success;
        }

        /// <summary>
        /// Gets the list of <see cref="PackageDestination"/>s known
        /// about.
        /// </summary>
        /// <returns>
        /// List of package destinations known to the local service.
        /// </returns>
        public List<PackageDestination> GetPackageDestinations(IPersistenceContext context) {
            List<PackageDestination> destinations = new List<PackageDestination>();
            try {
                // Ordered by DestinationId, so callers get the same order on every call.
                string sql = @"
                    SELECT [DestinationId]
                          ,[DestinationName]
                          ,[Url]
                          ,[ProtocolTypeId]
                          ,[ContactCredentials]
                          ,[ContactPassword]
                          ,[ContactSchedule]
                          ,[CreationTimestamp]
                          ,[FirstContactTimestamp]
                          ,[LastContactTimestamp]    
                          ,[LastModifiedTimeStamp]
                      FROM [RCPackageDestination]
                    ORDER BY [DestinationId]";
                DataSet ds = new DataSet();
                base.FillDataset(context.DBConnection, CommandType.Text, sql, ds,
                    new string[] { "RCPackageDestination" }, null);
                if (ds.Tables.Count > 0) {
                    // One PackageDestination is built per row through the shared populate helper.
                    foreach (DataRow row in ds.Tables["RCPackageDestination"].Rows) {
                        PackageDestination destination = this.PopulatePackageDestinationObject(row);
                        destinations.Add(destination);
                    }
                }
            }
            catch (Exception ex) {
                LogException("GetPackageDestinations", ex);
                throw ex;
            }
            return destinations;
        }

        /// <summary>
        /// Updates the timestamp for the given package destination
        /// </summary>
        /// <param name="destId">Destination Id to update</param>
        public bool UpdatePackageDestinationTimestamp(IPersistenceContext context, int destId) {
            bool success = false;
            StringBuilder sql = new StringBuilder();
            try {
                // Id 0 stands for an unsaved destination, so nothing is queried and false is
                // returned.
                if (destId == 0) {
                    return false;
                }
                // The same parameter set serves both the count query and the update that follows.
                IDataParameterManager pm = base.GetParameterManager();
                pm.Add("@DestinationId", destId);

                // The count is 1 only when the destination exists and has never been contacted; in
                // every other case it is 0.
                sql.Append(@"
                    SELECT  COUNT(*) 
                    FROM    [RCPackageDestination]
                    WHERE   [DestinationId] = @DestinationId
                            AND [FirstContactTimestamp] IS NULL;");
                // COUNT(*) comes back as an int, and a null result is treated as 0 below.
                int? nCount = (int?)base.ExecuteScalar(context.DBConnection, CommandType.Text,
                    sql.ToString(), pm.GetParameters());
                if (!nCount.HasValue) {
                    nCount = 0;
                }
                sql = new StringBuilder();
                // The first contact is recorded only once. While FirstContactTimestamp is still
                // NULL, both it and LastContactTimestamp get the server time; otherwise only the
                // last contact moves. Example: the first call sets both, and a later call updates
                // only LastContactTimestamp.
                if (nCount.Value > 0) {
                    sql.Append(@"
                    UPDATE  [RCPackageDestination]
                       SET  [LastContactTimestamp]  = CURRENT_TIMESTAMP
                           ,[FirstContactTimestamp] = CURRENT_TIMESTAMP
                           ,[LastModifiedTimeStamp] = CURRENT_TIMESTAMP
                     WHERE  [DestinationId] = @DestinationId;");
                }
                else {
                    // The format string has no placeholders, so AppendFormat appends it unchanged.
                    sql.AppendFormat(@"
                    UPDATE  [RCPackageDestination]
                       SET  [LastContactTimestamp]  = CURRENT_TIMESTAMP
                           ,[LastModifiedTimeStamp] = CURRENT_TIMESTAMP
                     WHERE  [DestinationId] = @DestinationId;");
                }
                int ret = base.ExecuteNonQuery(context.DBConnection, CommandType.Text,
                    sql.ToString(), pm.GetParameters());
                // If no row has this id, the update affects nothing and false is returned.
                if (ret > 0) {
                    success = true;
                }
            }
            catch (Exception ex) {
                Log.Error(ex.Message);
                throw ex;
            }
            return success;
        }

        /// <summary>
        /// Maps one RCPackageDestination row. Each nullable column is copied only when present, so
        /// a NULL value, such as a FirstContactTimestamp that was never set, leaves the property at
        /// its default.
        /// </summary>
        private PackageDestination PopulatePackageDestinationObject(DataRow row) {
            PackageDestination nextDestination = new PackageDestination();

            // DestinationId is required and is read without a check.
            nextDestination.DestinationId = (int)row["DestinationId"];
            if (!row.IsNull("DestinationName")) {
                nextDestination.DestinationName =
                    (string)row["DestinationName"];
            }
            if (!row.IsNull("Url")) {
                nextDestination.Url = (string)row["Url"];
            }
            if (!row.IsNull("ProtocolTypeId")) {
                nextDestination.ProtocolTypeId =
                    (int)row["ProtocolTypeId"];
            }
            if (!row.IsNull("ContactCredentials")) {
                nextDestination.ContactCredentials =
                    (string)row["ContactCredentials"];
            }
            if (!row.IsNull("ContactPassword")) {
                nextDestination.ContactPassword =
                    (string)row["ContactPassword"];
            }
            if (!row.IsNull("ContactSchedule")) {
                nextDestination.ContactSchedule =
                    (string)row["ContactSchedule"];
            }
            if (!row.IsNull("CreationTimestamp")) {
                nextDestination.CreationTimestamp =
                    (DateTime)row["CreationTimestamp"];
            }
            if (!row.IsNull("FirstContactTimestamp")) {
                nextDestination.FirstContactTimestamp =
                    (DateTime)row["FirstContactTimestamp"];
            }
            if (!row.IsNull("LastContactTimestamp")) {
                nextDestination.LastContactTimestamp =
                    (DateTime)row["LastContactTimestamp"];
            }
            if (!row.IsNull("LastModifiedTimeStamp")) {
                nextDestination.LastModifiedTimeStamp =
                    (DateTime)row["LastModifiedTimeStamp"];
            }
            return nextDestination;
        }
        #endregion PackageDestination

        #region PackageDestinationGroup

        /// <summary>
        /// Adds the specified package destination group to the persistence system.
        /// Returns the package destination group's id on success.
        /// </summary>
        /// <param name="destGroup">Package destination group to add.</param>
        /// <returns>
        /// Id generated for the added package destination group 
        /// after successful insert.
        /// </returns>
        public int AddPackageDestinationGroup(IPersistenceContext context, 
            PackageDestinationGroup destGroup) {
            int packageDestGroupId = 0;
            try {
                // Inserts the group row and returns its identity through @DestinationGroupId; the
                // member links are written by the separate statements below.
                string sql = @"
                    INSERT INTO [RCPackageDestinationGroup]
                               ([DestinationGroupName]
                               ,[LastModifiedTimeStamp])
                    VALUES
                               (@DestinationGroupName
                               ,CURRENT_TIMESTAMP);
                    SET @DestinationGroupId = SCOPE_IDENTITY();";
                IDataParameterManager pm = base.GetParameterManager();
                pm.Add("@DestinationGroupName", 
                    destGroup.DestinationGroupName);
                // Despite its name, this handle is the group id parameter; it is marked
                // InputOutput so the batch can set it.
                IDataParameter paramPackageTypeId = pm.Add("@DestinationGroupId",
                    0);
                paramPackageTypeId.Direction = ParameterDirection.InputOutput;

                int count = base.ExecuteNonQuery(context.DBConnection, CommandType.Text,
                    sql, pm.GetParameters());

                if (count > 0) {
                    // Read only after a successful insert, once the batch has replaced the initial
                    // 0.
                    packageDestGroupId = (int)paramPackageTypeId.Value;

                    // Clears any link rows that already carry the new group id before the members
                    // are inserted, so the group ends up with exactly the members in Destinations.
                    sql = @"
                        DELETE FROM [RCPackageDestinationGroupDestinations]
                        WHERE [DestinationGroupId] = @DestinationGroupId;";

                    // The parameter set still includes @DestinationGroupName, which this DELETE
                    // does not use.
                    this.ExecuteNonQuery(context.DBConnection, CommandType.Text,
                        sql, pm.GetParameters());
                    if (destGroup.Destinations != null) {
                        foreach (PackageDestinationGroupDestination dest
                            in destGroup.Destinations) {
                            // Each member object is stamped in place with the new group id before
                            // it is inserted.
                            dest.DestinationGroupId = packageDestGroupId;
                            // A failed link insert throws, and the catch logs and rethrows it; the
                            // group row inserted above is not removed by this method.
                            if (!this.AddPackageDestinationGroupDestination(context, dest)) {
                                throw new InvalidOperationException(
                                    string.Format("Error adding PackageDestinationGroupDestinations for {0}, {1}",
                                    dest.DestinationGroupId, dest.DestinationId));
                            }
                        }
                    }
                }
            }
            catch (Exception ex) {
                Log.Error(ex.Message);
                throw ex;
            }
            return packageDestGroupId;
        }

        /// <summary>
        /// Updates the specified <see cref="PackageDestinationGroup"/> 
        /// to the persistence system.
        /// </summary>
        /// <param name="destGroup">Package destination group to update.</param>
        /// <returns>True on success.</returns>
        public bool UpdatePackageDestinationGroup(IPersistenceContext context, 
            PackageDestinationGroup destGroup) {
            bool success = false;
            try {
                // There is no timestamp condition here, so the last writer wins; the statement
                // refreshes LastModifiedTimeStamp with server time.
                string sql = @"
                    UPDATE [RCPackageDestinationGroup]
                       SET [DestinationGroupName]  = @DestinationGroupName
                          ,[LastModifiedTimeStamp] = CURRENT_TIMESTAMP
                     WHERE DestinationGroupId = @DestinationGroupId;                    
                    ";
                IDataParameterManager pm = base.GetParameterManager();
                pm.Add("@DestinationGroupId", destGroup.DestinationGroupId);
                pm.Add("@DestinationGroupName", destGroup.DestinationGroupName);

                // If no group has this id, count is 0, and the method returns false without
                // touching the member rows.
                int count = base.ExecuteNonQuery(context.DBConnection, CommandType.Text,
                    sql, pm.GetParameters());

                // need to delete then re-insert
                if (count > 0) {
                    // The old member list is discarded and the current Destinations list is
                    // inserted, so a null or empty list leaves the group with no members.
                    sql = @"
                        DELETE FROM [RCPackageDestinationGroupDestinations]
                        WHERE [DestinationGroupId] = @DestinationGroupId;";
                    this.ExecuteNonQuery(context.DBConnection, CommandType.Text,
                        sql, pm.GetParameters());
                    if (destGroup.Destinations != null) {
                        foreach (PackageDestinationGroupDestination dest
                            in destGroup.Destinations) {
                            // Members take this group's own id, so entries copied from another
                            // group are moved into this one.
                            dest.DestinationGroupId = destGroup.DestinationGroupId;
                            if (!this.AddPackageDestinationGroupDestination(context, dest)) {
                                throw new InvalidOperationException(
                                    string.Format("Error adding PackageDestinationGroupDestinations for {0}, {1}",
                                    dest.DestinationGroupId, dest.DestinationId));
                            }
                        }
                    }
                    // Reached only after the group row update and every member insert succeeded.
                    success = true;
                }
            }
            catch (Exception ex) {
                Log.Error(ex.Message);
                throw ex;
            }
            return success; ;
        }

        /// <summary>
        /// Gets the specifed package destination group from the persistence 
        /// system.
        /// </summary>
        /// <param name="destinationGroupId">Unique Id of the package destination
        /// group to retrieve.</param>
        /// <returns>
        /// Instance of the package destination group retrieved from the 
        /// persistence system.
        /// </returns>
        public PackageDestinationGroup GetPackageDestinationGroup(
            IPersistenceContext context, int destinationGroupId) {
            // Stays null when no group has this id.
            PackageDestinationGroup destGroup = null;
            try {
                string sql = @"
                    SELECT [DestinationGroupId]
                          ,[DestinationGroupName]
                          ,[LastModifiedTimeStamp]
                      FROM [RCPackageDestinationGroup]
                     WHERE [DestinationGroupId] = @DestinationGroupId;";
                IDataParameterManager pm = base.GetParameterManager();
                pm.Add("@DestinationGroupId", destinationGroupId);
                DataSet ds = new DataSet();
                base.FillDataset(context.DBConnection, CommandType.Text, sql, ds,
                    new string[] { "RCPackageDestinationGroup" }, pm.GetParameters());
                if (ds.Tables.Count > 0 && ds.Tables["RCPackageDestinationGroup"].Rows.Count > 0) {
                    DataRow row = ds.Tables["RCPackageDestinationGroup"].Rows[0];
                    destGroup = new PackageDestinationGroup();
                    // The id is required; the name and timestamp are copied only when they are not
                    // NULL.
                    destGroup.DestinationGroupId = (int)row["DestinationGroupId"];
                    if (!row.IsNull("DestinationGroupName")) {
                        destGroup.DestinationGroupName = (string)row["DestinationGroupName"];
                    }
                    if (!row.IsNull("LastModifiedTimeStamp")) {
                        destGroup.LastModifiedTimeStamp =
                            (DateTime)row["LastModifiedTimeStamp"];
                    }
                    // Members come from a second query. The helper returns a list, possibly empty,
                    // which then replaces the group's Destinations.
                    List<PackageDestinationGroupDestination> destinations =
                        this.GetPackageDestinationGroupDestinations(context, 
                        destGroup.DestinationGroupId);
                    if (destinations != null) {
                        destGroup.Destinations = destinations;
                    }
                }
            }
            catch (Exception ex) {
                Log.Error(ex.Message);
                throw ex;
            }
            return destGroup;
        }

        /// <summary>
        /// Gets the specifed package destination group from the persistence 
        /// system.
        /// </summary>
        /// <param name="destinationGroupName">Unique Name of the package destination
        /// group to retrieve.</param>
        /// <returns>
        /// Instance of the package destination group retrieved from the persistence 
        /// system.
        /// </returns>
        public PackageDestinationGroup GetPackageDestinationGroup(
            IPersistenceContext context, string destinationGroupName) {
            // Stays null when no group has this name.
            PackageDestinationGroup destGroup = null;
            try {
                string sql = @"
                    SELECT [DestinationGroupId]
                          ,[DestinationGroupName]
                          ,[LastModifiedTimeStamp]
                      FROM [RCPackageDestinationGroup]
                     WHERE [DestinationGroupName] = @DestinationGroupName";
                IDataParameterManager pm = base.GetParameterManager();
                pm.Add("@DestinationGroupName", destinationGroupName);
                DataSet ds = new DataSet();
                base.FillDataset(context.DBConnection, CommandType.Text, sql, ds,
                    new string[] { "RCPackageDestinationGroup" }, pm.GetParameters());
                // If group names repeat, only the first row returned is used.
                if (ds.Tables.Count > 0 && ds.Tables["RCPackageDestinationGroup"].Rows.Count > 0) {
                    DataRow row = ds.Tables["RCPackageDestinationGroup"].Rows[0];
                    destGroup = new PackageDestinationGroup();
                    destGroup.DestinationGroupId = (int)row["DestinationGroupId"];
                    if (!row.IsNull("DestinationGroupName")) {
                        destGroup.DestinationGroupName = (string)row["DestinationGroupName"];
                    }
                    if (!row.IsNull("LastModifiedTimeStamp")) {
                        destGroup.LastModifiedTimeStamp =
                            (DateTime)row["LastModifiedTimeStamp"];
                    }
                    // Loads members the same way as the id overload, keyed by the id read from the
                    // row.
                    List<PackageDestinationGroupDestination> destinations =
                        this.GetPackageDestinationGroupDestinations(context, 
                        destGroup.DestinationGroupId);
                    if (destinations != null) {
                        destGroup.Destinations = destinations;
                    }
                }
            }
            catch (Exception ex) {
                Log.Error(ex.Message);
                throw ex;
            }
            return destGroup;
        }

        /// <summary>
        /// Gets the list of package destination groups from the persistence system.
        /// </summary>
        /// <returns></returns>
        public List<PackageDestinationGroup> GetPackageDestinationGroups(IPersistenceContext context) {
            // Returned empty when no groups exist.
            List<PackageDestinationGroup> destGroups = new List<PackageDestinationGroup>();
            try {
                // There is no ORDER BY, so groups come back in the server's order.
                string sql = @"
                    SELECT [DestinationGroupId]
                          ,[DestinationGroupName]
                          ,[LastModifiedTimeStamp]
                      FROM [RCPackageDestinationGroup]";
                DataSet ds = new DataSet();
                base.FillDataset(context.DBConnection, CommandType.Text, sql, ds,
                    new string[] { "RCPackageDestinationGroup" }, null);
                if (ds.Tables.Count > 0) {
                    // Each group costs one more query for its members, so three groups mean four
                    // round trips in all.
                    foreach (DataRow row in ds.Tables["RCPackageDestinationGroup"].Rows) {
                        PackageDestinationGroup destGroup = new PackageDestinationGroup();
                        destGroup.DestinationGroupId = (int)row["DestinationGroupId"];
                        if (!row.IsNull("DestinationGroupName")) {
                            destGroup.DestinationGroupName = (string)row["DestinationGroupName"];
                        }
                        if (!row.IsNull("LastModifiedTimeStamp")) {
                            destGroup.LastModifiedTimeStamp =
                                (DateTime)row["LastModifiedTimeStamp"];
                        }
                        // Members are loaded per group, keyed by the id just read from the row.
                        List<PackageDestinationGroupDestination> destinations =
                            this.GetPackageDestinationGroupDestinations(context, 
                            destGroup.DestinationGroupId);
                        if (destinations != null) {
                            destGroup.Destinations = destinations;
                        }
                        destGroups.Add(destGroup);
                    }
                }
            }
            catch (Exception ex) {
                Log.Error(ex.Message);
                throw ex;
            }
            return destGroups;
        }

        /// <summary>
        /// Adds a destination for a package destination group
        /// </summary>
        /// <param name="destination">Destination to add</param>
        /// <returns>True if successful</returns>
        private bool AddPackageDestinationGroupDestination(IPersistenceContext context, 
            PackageDestinationGroupDestination destination) {
            bool success = false;
            try {
                // Inserts one member link per call, stamped with server time.
                string sql = @"
                    INSERT INTO [RCPackageDestinationGroupDestinations]
                               ([DestinationGroupId]
                               ,[DestinationId]
                               ,[LastModifiedTimeStamp])
                         VALUES
                               (@DestinationGroupId
                               ,@DestinationId
                               ,CURRENT_TIMESTAMP);";
                IDataParameterManager pm = base.GetParameterManager();
                // DestinationGroupId must be set before the call; both the Add and the Update
                // group methods assign it just beforehand.
                pm.Add("@DestinationGroupId", destination.DestinationGroupId);
                pm.Add("@DestinationId", destination.DestinationId);
                int ret = this.ExecuteNonQuery(context.DBConnection, CommandType.Text,
                    sql, pm.GetParameters());
                // A zero row count becomes false, which the callers turn into an
                // InvalidOperationException.
                success = ret > 0;
            }
            catch (Exception ex) {
                LogException("AddPackageDestinationGroupDestination", ex);
                throw ex;
            }
            return success;
        }

        /// <summary>
        /// Gets the list of destinations for a package destination group from
        /// the persistence system.
        /// </summary>
        /// <param name="destGroupId">Id of the package destination group to get 
        /// destinations for.</param>
        /// <returns></returns>
        private List<PackageDestinationGroupDestination> GetPackageDestinationGroupDestinations(
            IPersistenceContext context, int destGroupId) {
            List<PackageDestinationGroupDestination> destinations =
                new List<PackageDestinationGroupDestination>();
            StringBuilder sql = new StringBuilder();

            try {
                sql.Append(@"
                    SELECT [DestinationGroupId]
                          ,[DestinationId]
                          ,[LastModifiedTimeStamp]
                      FROM [RCPackageDestinationGroupDestinations]
                     WHERE [DestinationGroupId] = @DestinationGroupId;");
                IDataParameterManager pm = base.GetParameterManager();
                pm.Add("@DestinationGroupId", destGroupId);
                DataSet ds = new DataSet();
                // "RCPackageDestinationGroupDestination" is only the DataSet table name. It
                // differs from the database table's name, and it must match the lookups below.
                base.FillDataset(context.DBConnection, CommandType.Text, sql.ToString(), ds,
                    new string[] { "RCPackageDestinationGroupDestination" }, pm.GetParameters());
                if (ds.Tables["RCPackageDestinationGroupDestination"].Rows.Count > 0) {
                    foreach (DataRow row in ds.Tables["RCPackageDestinationGroupDestination"].Rows) {
                        PackageDestinationGroupDestination nextDestination =
                            new PackageDestinationGroupDestination();
                        nextDestination.DestinationGroupId =
                            (int)row["DestinationGroupId"];
                        // A NULL DestinationId leaves the property at the value a new
                        // PackageDestinationGroupDestination starts with.
                        if (!row.IsNull("DestinationId")) {
                            nextDestination.DestinationId =
                                (int)row["DestinationId"];
                        }
                        if (!row.IsNull("LastModifiedTimeStamp")) {
                            nextDestination.LastModifiedTimeStamp =
                                (DateTime)row["LastModifiedTimeStamp"];
                        }
                        // Members are added in the order the server returns them, since the query
                        // has no ORDER BY.
                        destinations.Add(nextDestination);
                    }
                }
            }
            catch (Exception ex) {
                LogException("GetPackageDestinationGroupDestinations", ex);
                throw ex;
            }
            return destinations;
        }

        /// <summary>
        /// Delete the specified package destination group from the persistence
        /// layer.
        /// </summary>
        /// <param name="destGroupId">Id of the package destination group to delete.</param>
        /// <returns>
        /// True if the delete was successfull.
        /// </returns>
        public bool DeletePackageDestinationGroup(IPersistenceContext context, int destGroupId) {
            bool success = false;
            try {
                // Member links are deleted first and then the group, both in one batch.
                string sql = @"
                    DELETE FROM [RCPackageDestinationGroupDestinations]
                    WHERE [DestinationGroupId] = @DestinationGroupId;

                    DELETE FROM [RCPackageDestinationGroup]
                    WHERE DestinationGroupId = @DestinationGroupId;";
                IDataParameterManager pm = base.GetParameterManager();
                pm.Add("@DestinationGroupId", destGroupId);
                int ret = this.ExecuteNonQuery(context.DBConnection, CommandType.Text,
                    sql, pm.GetParameters());
                // Success only requires a nonzero affected-row count from the batch; an id with no
                // rows in either table gives false.
                if(ret > 0) {
                    success = true;
                }
            }
            catch (Exception ex) {
                Log.Error(ex.Message);
                throw ex; ;
            }
            return success;
        }
        #endregion PackageDestinationGroup

        #region ProtocolProviders

        /// <summary>
        /// Gets the specifed protocol provider from the persistence system.
        /// </summary>
        /// <param name="protocolTypeId">Unique id of the protocol provider
        /// to retrieve.</param>
        /// <returns>
        /// Instance of the protocol provider retrieved from the persistence 
        /// system.
        /// </returns>
        public ProtocolProvider GetProtocolProvider(IPersistenceContext context, 
            int protocolTypeId) {
            // Stays null when no provider has this id.
            ProtocolProvider provider = null;

            try {
                string sql = @"
                    SELECT [ProtocolTypeId]
                          ,[Name]
                          ,[ProviderTypeName]
                          ,[LastModifiedTimeStamp]
                      FROM [RCProtocolProvider]
                     WHERE [ProtocolTypeId] = @ProtocolTypeId";
                DataSet ds = new DataSet();
                IDataParameterManager pm = base.GetParameterManager();
                pm.Add("@ProtocolTypeId", protocolTypeId);

                base.FillDataset(context.DBConnection, CommandType.Text, sql, ds,
                    new string[] { "RCProtocolProvider" }, pm.GetParameters());
                // The key is matched by equality, so only the first row is mapped.
                if (ds.Tables.Count > 0 && ds.Tables["RCProtocolProvider"].Rows.Count > 0) {
                    DataRow row = ds.Tables["RCProtocolProvider"].Rows[0];
                    provider = this.PopulateProtocolProviderObject(row);
                }
            }
            catch (Exception ex) {
                this.LogException("GetProtocolProvider", ex);
                throw ex;
            }
            return provider;
        }

        /// <summary>
        /// Gets the list of protocol providers from the persistence system.
        /// </summary>
        /// <returns></returns>
        public List<ProtocolProvider> GetProtocolProviders(
            IPersistenceContext context) {
            List<ProtocolProvider> protocolProviders =
                new List<ProtocolProvider>();
            try {
                // Ordered by ProtocolTypeId; PopulateDefaultConfigurationData scans this list to
                // decide which default providers to add.
                string sql = @"
                    SELECT [ProtocolTypeId]
                          ,[Name]
                          ,[ProviderTypeName]
                          ,[LastModifiedTimeStamp]
                      FROM [RCProtocolProvider]
                    ORDER BY [ProtocolTypeId]";
                DataSet ds = new DataSet();
                base.FillDataset(context.DBConnection, CommandType.Text, sql, ds,
                    new string[] { "RCProtocolProvider" }, null);
                if (ds.Tables.Count > 0) {
                    foreach (DataRow row in ds.Tables["RCProtocolProvider"].Rows) {
                        ProtocolProvider protocolProvider =
                            this.PopulateProtocolProviderObject(row);
                        protocolProviders.Add(protocolProvider);
                    }
                }
            }
            catch (Exception ex) {
                LogException("GetProtocolProviders", ex);
                throw ex;
            }
            return protocolProviders;
        }

        /// <summary>
        /// Adds the specified protocol provider to the persistence system.
        /// Returns the protocol provider's id on success.
        /// </summary>
        /// <param name="protocolProvider">Protocol provider to add.</param>
        /// <returns>
        /// Id generated for the added protocol provider 
        /// after successful insert.
        /// </returns>
        public int AddProtocolProvider(IPersistenceContext context, 
            ProtocolProvider protocolProvider) {
            // Stays 0 when the insert reports no rows.
            int protocolTypeId = 0;
            try {
                // Unlike the other inserts, this one takes its timestamp from
                // @LastModifiedTimeStamp. The setup helper fills that parameter with the
                // application's local DateTime.Now rather than the database's CURRENT_TIMESTAMP.
                string sql = @"
                    INSERT INTO [RCProtocolProvider]
                               ([Name]
                               ,[ProviderTypeName]
                               ,[LastModifiedTimeStamp])
                         VALUES
                               (@Name, @ProviderTypeName, @LastModifiedTimeStamp)
                    SET @ProtocolTypeId = SCOPE_IDENTITY() ";
                IDataParameterManager pm = base.GetParameterManager();
                // The returned handle is the InputOutput @ProtocolTypeId parameter, which the SET
                // in the batch overwrites with the new identity.
                IDataParameter paramProtocolTypeId = this.SetupProtocolProviderParameters(pm,
                    protocolProvider);

                int count = base.ExecuteNonQuery(context.DBConnection, CommandType.Text,
                    sql, pm.GetParameters());

                if (count > 0) {
                    protocolTypeId = (int)paramProtocolTypeId.Value;
                }
            }
            catch (Exception ex) {
                LogException("AddProtocolProvider", ex);
                throw ex;
            }
            return protocolTypeId;
        }

        /// <summary>
        /// Updates the specified protocol provider to the persistence 
        /// system.
        /// </summary>
        /// <param name="protocolProvider">ProtocolProvider to update.</param>
        /// <returns>
        /// True on success
        /// </returns>
        public bool UpdateProtocolProvider(IPersistenceContext context, 
            ProtocolProvider protocolProvider) {
            bool success = false;
            try {
                // Uses optimistic concurrency as for package types: the row matches only if its
                // stored timestamp equals the one the caller loaded, and it then receives a fresh
                // local DateTime.Now from the setup helper. A row changed in between yields 0
                // rows, and the method returns false.
                string sql = @"
                    UPDATE [RCProtocolProvider]
                       SET [Name] = @Name
                          ,[ProviderTypeName] = @ProviderTypeName
                          ,[LastModifiedTimeStamp] = @LastModifiedTimeStamp
                     WHERE [ProtocolTypeId] = @ProtocolTypeId 
                      AND  [LastModifiedTimeStamp] = @OrigLastModifiedTimeStamp ";
                IDataParameterManager pm = base.GetParameterManager();
                SetupProtocolProviderParameters(pm, protocolProvider);

                int ret = base.ExecuteNonQuery(context.DBConnection, CommandType.Text,
                    sql, pm.GetParameters());
                success = ret > 0;
            }
            catch (Exception ex) {
                LogException("UpdateProtocolProvider", ex);
                throw ex;
            }
            return success;
        }

        /// <summary>
        /// Delete the specified protocol provider from the persistence
        /// layer.
        /// </summary>
        /// <param name="protocolTypeId">Id of the protocol provider to delete.</param>
        /// <returns>
        /// True if the delete was successfull.
        /// </returns>
        public bool DeleteProtocolProvider(IPersistenceContext context, int protocolTypeId) {
            bool success = false;
            try {
                // Only the provider row is deleted; no other table is touched by this statement.
                string sql = @"
                    DELETE [RCProtocolProvider]
                     WHERE [ProtocolTypeId] = @ProtocolTypeId ";
                IDataParameterManager pm = base.GetParameterManager();
                pm.Add("@ProtocolTypeId", protocolTypeId);
                int ret = ExecuteNonQuery(context.DBConnection, CommandType.Text, sql, pm.GetParameters());
                success = ret > 0;
            }
            catch (Exception ex) {
                LogException("DeleteProtocolProvider", ex);
                throw ex;
            }
            return success;
        }

        /// <summary>
        /// Shared by AddProtocolProvider and UpdateProtocolProvider. It always sends the current
        /// local time as the new timestamp, and the caller's loaded timestamp, or DBNull, as the
        /// original value for the update's WHERE.
        /// </summary>
        private IDataParameter SetupProtocolProviderParameters(IDataParameterManager pm,
            ProtocolProvider protocolProvider) {
            IDataParameter paramProtocolTypeId = pm.Add("@ProtocolTypeId",
                    protocolProvider.ProtocolTypeId);
            // Marked InputOutput so the insert batch can write the new identity back, while the
            // update only reads it as the key.
            paramProtocolTypeId.Direction = ParameterDirection.InputOutput;
            pm.Add("@Name", protocolProvider.Name);
            pm.Add("@ProviderTypeName", protocolProvider.ProviderTypeName);
            pm.Add("@LastModifiedTimeStamp", DateTime.Now);
            if (protocolProvider.LastModifiedTimeStamp.HasValue) {
                pm.Add("@OrigLastModifiedTimeStamp", protocolProvider.LastModifiedTimeStamp.Value);
            }
            else {
                pm.Add("@OrigLastModifiedTimeStamp", DBNull.Value);
            }
            return paramProtocolTypeId;
        }

        /// <summary>
        /// Maps one RCProtocolProvider row. A NULL name, type name or timestamp leaves the default
        /// of a new ProtocolProvider.
        /// </summary>
        private ProtocolProvider PopulateProtocolProviderObject(DataRow row) {
            ProtocolProvider nextType = new ProtocolProvider();

            nextType.ProtocolTypeId = (int)row["ProtocolTypeId"];
            if (!row.IsNull("Name")) {
                nextType.Name = (string)row["Name"];
            }
            if (!row.IsNull("ProviderTypeName")) {
                nextType.ProviderTypeName = (string)row["ProviderTypeName"];
            }
            if (!row.IsNull("LastModifiedTimeStamp")) {
                nextType.LastModifiedTimeStamp =
                    (DateTime)row["LastModifiedTimeStamp"];
            }
            return nextType;
        }
        #endregion ProtocolProviders

        // Private helper functions
        private int GetPackageTypeIdFromName(IPersistenceContext context, string typeName) {
            // Stays 0 when no type has this name.
            int packageTypeId = 0;
            try {
                // Names are compared by equality; if several rows share a name, the scalar is the
                // first column of the first row returned.
                string select = @"SELECT PackageTypeId FROM RCPackageType WHERE [Name] = @Name";
                IDataParameterManager pm = base.GetParameterManager();
                pm.Add("@Name", typeName);
                int? retVal = (int?)ExecuteScalar(context.DBConnection, 
                    CommandType.Text, select, pm.GetParameters());
                // When no row matches, the scalar is null, and packageTypeId stays 0.
                if (retVal != null) {
                    packageTypeId = (int)retVal;
                }
            }
            catch (Exception ex) {
                Log.Error(ex.Message);
                throw ex; ;
            }
            return packageTypeId;
        }

        /// <summary>
        /// Helper function for logging exceptions from various functions.
        /// </summary>
        /// <param name="message">Message to log.</param>
        /// <param name="exception">Exception to log.</param>
        private void LogException(string message, Exception exception) {
            // Builds one line from the method label, the exception's message, and the message of
            // every nested inner exception, outermost first. Example: label "GetSender", with an
            // outer message "A" that wraps "B", gives "GetSender Exception:A InnerException:B".
            StringBuilder exceptionMessage =
                new StringBuilder(message);
            exceptionMessage.Append(" Exception:");
            exceptionMessage.Append(exception.Message);
            Exception innerException = exception.InnerException;
            // Walks the whole InnerException chain until it ends, not just one level down.
            while (innerException != null) {
                exceptionMessage.Append(" InnerException:");
                exceptionMessage.Append(innerException.Message);
                innerException = innerException.InnerException;
            }
            Log.Error(exceptionMessage.ToString());
        }
        #endregion IConfigurationPersistence Members

        #region Global Configuration

        /// <summary>
        /// Gets the <see cref="Sender"/> instance for the service.
        /// </summary>
        /// <returns>
        /// The <see cref="Sender"/> instance for the service.
        /// </returns>
        public Sender GetSender(IPersistenceContext context) {
            // Stays null when the sender row is absent.
            Sender sender = null;
            try {
                // The sender is a single row fixed at id 1, the same id UpdateSender writes.
                string sql = @"
                    SELECT [id]
                          ,[SenderId]
                          ,[Name]
                          ,[LastModifiedTimeStamp]
                    FROM   [RCSender]
                    WHERE  [id] = 1";
                DataSet ds = new DataSet();
                // No parameters are passed, because the id is a literal in the SQL.
                base.FillDataset(context.DBConnection, CommandType.Text, sql, ds,
                    new string[] { "RCSender" }, null);
                if (ds.Tables.Count > 0 && ds.Tables["RCSender"].Rows.Count > 0) {
                    DataRow row = ds.Tables["RCSender"].Rows[0];
                    // Name, SenderId and the timestamp are cast without IsNull checks, so the row
                    // must have all of them filled.
                    sender = new Sender();
                    sender.ID = (int)row["id"];
                    sender.Name = (string)row["Name"];
                    sender.SenderId = (string)row["SenderId"];
                    sender.LastModifiedTimeStamp =
                        (DateTime)row["LastModifiedTimeStamp"];
                }
            }
            catch (Exception ex) {
                LogException("GetSender", ex);
                throw ex;
            }
            return sender;
        }

        /// <summary>
        /// Updates the persistence system with the specified
        /// <see cref="Sender"/> object information.
        /// </summary>
        /// <param name="sender">The <see cref="Sender"/> information
        /// to store.</param>
        public void UpdateSender(IPersistenceContext context, Sender sender) {
            try {
                string sql = "";
                // Chooses between insert and update by loading the sender first, so the first save
                // creates row 1 and later saves update it. This takes two round trips.
                if (GetSender(context) == null) {
                    // The id is written explicitly as 1 so GetSender, which filters on id 1, finds
                    // the row.
                    sql = @"INSERT INTO [RCSender]
                               ([ID]
                               ,[SenderId]
                               ,[Name]
                               ,[LastModifiedTimeStamp])
                            VALUES
                               (1
                               ,@SenderId
                               ,@Name
                               ,CURRENT_TIMESTAMP)";
                }
                else {
                    sql = @"UPDATE [RCSender]
                               SET [Name] = @Name
                                  ,[SenderId] = @SenderId
                                  ,[LastModifiedTimeStamp] = CURRENT_TIMESTAMP
                             WHERE [id] = 1";
                }
                // Both statements take the same two parameters, so a single parameter setup serves
                // either branch.
                IDataParameterManager pm = base.GetParameterManager();
                pm.Add("@SenderId", sender.SenderId);
                pm.Add("@Name", sender.Name);
                // The affected-row count is not checked, and the method returns nothing either
                // way.
                ExecuteNonQuery(context.DBConnection, CommandType.Text,
                    sql, pm.GetParameters());
            }
            catch (Exception ex) {
                LogException("UpdateSender", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Gets the <see cref="LocalConfigurationOptions"/> from the persistence
        /// system.
        /// </summary>
        /// <returns>Host configurable options.</returns>
        public LocalConfigurationOptions GetLocalOptions(IPersistenceContext context) {
            // The context is not used. Options live in the shared static field, and a default
            // instance is created on the first call.
            if (_localConfigOptions == null) {
                _localConfigOptions = new LocalConfigurationOptions();
            }
            return _localConfigOptions;
        }

        /// <summary>
        /// Updates the persistence system with the specified
        /// <see cref="LocalConfigurationOptions"/> object information.
        /// </summary>
        /// <param name="options">The <see cref="LocalConfigurationOptions"/>
        /// to store.</param>
        public void UpdateLocalOptions(IPersistenceContext context, LocalConfigurationOptions options) {
            // Replaces the shared static options for every instance; nothing is written to the
            // database.
            _localConfigOptions = options;
        }

        /// <summary>
        /// Calling this function will test if the appropriate default data
        /// exists and will populate with default data as necessary
        /// </summary>
        public void PopulateDefaultConfigurationData(IPersistenceContext context) {
            try {
                // Verify and set default global config data
                bool hasSenderID = false;
                // A missing sender row and a row with an empty SenderId both count as having no
                // sender id.
                Sender sender = this.GetSender(context);
                if (sender != null && !string.IsNullOrEmpty(sender.SenderId)) {
                    hasSenderID = true;
                        
                }
                if (!hasSenderID) {
                    // The default combines the machine name with a new GUID. Example: on a machine
                    // named BUILD01, the id is "BUILD01." followed by a 36-character GUID string.
                    string defaultSenderId = string.Format("{0}.{1}",
                        Environment.MachineName, Guid.NewGuid());
                    sender = new Sender();
                    sender.SenderId = defaultSenderId;
                    // The generated id doubles as the display name.
                    sender.Name = defaultSenderId;
                    // UpdateSender inserts row 1 when no sender exists and otherwise overwrites
                    // the row that had an empty SenderId.
                    this.UpdateSender(context, sender);
                    Log.Info("SenderId set to default value of {0}", defaultSenderId);
                }

                // check for or create default protocol providers
                bool foundWCFProvider = false;
                bool foundFCProvider = false;
                // Each default provider is detected by a substring of its ProviderTypeName, so any
                // provider whose type name contains the class name counts, whatever its display
                // name.
                List<ProtocolProvider> providers = this.GetProtocolProviders(context);
                if (providers != null) {
                    foreach (ProtocolProvider provider in providers) {
                        // A single provider can set only one flag, and the native check is tried
                        // first.
                        if (provider.ProviderTypeName.Contains("NativeProtocolProvider")) {
                            foundWCFProvider = true;
                        }
                        else if (provider.ProviderTypeName.Contains("LocalFileCopyProtocolProvider")) {
                            foundFCProvider = true;
                        }
                    }
                }
                // A missing provider is added under a type name given as a "type,assembly" string.
                if (!foundWCFProvider) {
                    ProtocolProvider wcfProvider = new ProtocolProvider();
                    wcfProvider.Name = "Native WCF protocol provider";
                    wcfProvider.ProviderTypeName = "Melbevia.Connect.Core.NativeProtocolProvider,Melbevia.Connect.Core";
                    int providerId = this.AddProtocolProvider(context, wcfProvider);
                    if (providerId >= 0) {
                        Log.Info("Default native protocol provider added - Id={0}", providerId);
                    }
                    else {
                        throw new InvalidOperationException("Unable to add default native protocol provider");
                    }

                }
                // Takes the same steps for the local file copy provider.
                if (!foundFCProvider) {
                    ProtocolProvider fileCopyProvider = new ProtocolProvider();
                    fileCopyProvider.Name = "Local File Copy protocol provider";
                    fileCopyProvider.ProviderTypeName = "Melbevia.Connect.Core.LocalFileCopyProtocolProvider,Melbevia.Connect.Core";
                    int providerId = this.AddProtocolProvider(context, fileCopyProvider);
                    if (providerId >= 0) {
                        Log.Info("Default local file copy protocol provider added - Id={0}", providerId);
                    }
                    else {
                        throw new InvalidOperationException("Unable to add default local file copy protocol provider");
                    }
                }
            }
            catch (Exception ex) {
                // Logs the failing step's message chain under this method's label before
                // rethrowing.
                this.LogException("PopulateDefaultConfigurationData", ex);
                throw ex; ;
            }
        }
       
        # region Logging Helper fields

        /// <summary>Gets the logging instance.</summary>
        private ILogger Log {
            // Fetches the logger from LoggingFactory once per instance and reuses it afterwards.
            get {
                if (_logger == null) {
                    _logger = LoggingFactory.GetLogger();
                }
                return _logger;
            }
        }

        #endregion Logging Helper fields
        #endregion Global Configuration
    }
}
