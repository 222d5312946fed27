/*
 * Stores and loads the connector's configuration in a SQL CE database through the inherited
 * data-access helpers: package types with their destination links, package destinations,
 * destination groups with their members, protocol providers and a single sender record. Every
 * method takes an IPersistenceContext and runs its SQL on context.DBConnection. Only the four Add
 * methods for types, destinations, groups and providers create a transaction scope and open the
 * connection themselves; the other methods use the connection in whatever state the context holds
 * it. Reads fill a DataSet and turn rows into objects through the Populate helpers, and writes
 * build their parameters through a parameter manager. Link tables are rewritten by deleting every
 * row for an owner and inserting the supplied list again, while local options live only in a
 * static field and never reach the database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

using Melbevia.Platform.DataAccess;
using Melbevia.Platform.DataAccess.SqlCe;
using Melbevia.Platform.Logging;

namespace Melbevia.Connect.Persistence
{
    /// <summary>
    /// Every catch block in this class logs the failure and then rethrows, so callers still receive
    /// the exception after it has been logged.
    /// </summary>
    public class SqlCeConfigurationPersistence : SqlCeDataAccessor, IConfigurationPersistence {

        /**************************************************************
         * Static Member Variables
         * 
         *************************************************************/
        private static LocalConfigurationOptions _localConfigOptions;

        /**************************************************************
         * Member Variables
         * 
         *************************************************************/

        private ILogger _logger = null;

        #region Package Type

        /// <summary>
        /// Inserts the type, reads back its new identity, and then inserts one link row per
        /// destination using that id, all inside one transaction scope. Returns the new id, or 0
        /// when the INSERT affected no rows. In that case no destinations are written, but
        /// ts.Complete is still reached.
        /// </summary>
        public int AddPackageType(IPersistenceContext context, PackageType packageType) {
            int newPackageTypeId = 0;

            try {
                using (PersistenceTransactionScope ts = context.CreateTransactionScope()) {
                    // Opening the connection inside the scope keeps the INSERT, the @@IDENTITY
                    // read and the link inserts on the same connection.
                    context.OpenDBConnection();

                    // Insert package type
                    string sSql = @"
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
                            GETDATE())";

                    // SetupPackageTypeParameters also adds @PackageTypeId and
                    // @OrigLastModifiedTimeStamp, which this INSERT does not reference. The stored
                    // id is read back afterwards instead.
                    IDataParameterManager pm = GetParameterManager();
                    SetupPackageTypeParameters(pm, packageType);
                    // Only the row count is used here. Any value above 0 means the type row exists
                    // and its identity can be read.
                    int rowsAffected = ExecuteNonQuery(context.DBConnection, CommandType.Text, sSql, pm.GetParameters());

                    if (rowsAffected > 0) {
                        // Must come straight after the INSERT on the same connection, because
                        // @@IDENTITY reports the last identity generated there. Another insert
                        // placed in between would change the value read.
                        newPackageTypeId = GetIdentityValue(context);

                        if (packageType.Destinations != null) {
                            // Add destinations
                            foreach (PackageTypeDestination dest in packageType.Destinations) {
                                // Writes the new id into the caller's destination objects. They
                                // keep it even if a later link insert throws.
                                dest.PackageTypeId = newPackageTypeId;
                                bool success = AddPackageTypeDestination(context, dest);
                                if (!success) {
                                    // A link insert that writes no row becomes an exception, so
                                    // ts.Complete is skipped. The catch below logs it and
                                    // rethrows.
                                    throw new InvalidOperationException(string.Format("Error adding PackageTypeDestinations for {0}, {1}", dest.PackageTypeId, dest.DestinationId));
                                }
                            }
                        }
                    }

                    // Reached only when nothing above threw. Leaving the using block without this
                    // call disposes the scope uncompleted.
                    ts.Complete();
                }
            }
            catch (Exception ex) {
                LogException("AddPackageType", ex);
                throw ex;
            }
            return newPackageTypeId;
        }

        /// <summary>
        /// Uses optimistic concurrency: the row is updated only if its LastModifiedTimeStamp still
        /// equals the value the caller loaded. Example: the caller loaded the type at T1 and
        /// another writer saved it at T2, so this UPDATE matches 0 rows and false is returned with
        /// the destinations untouched. No transaction scope is created and no connection is opened
        /// here.
        /// </summary>
        public bool UpdatePackageType(IPersistenceContext context, PackageType packageType) {
            bool success = false;
            try {
                string sSql = @"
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
                          ,[LastModifiedTimeStamp] = GETDATE()
                     WHERE [PackageTypeId] = @PackageTypeId 
                      AND  [LastModifiedTimeStamp] = @OrigLastModifiedTimeStamp ";

                // One parameter set serves both the UPDATE and the later DELETE, which uses only
                // @PackageTypeId from it.
                IDataParameterManager pm = GetParameterManager();
                SetupPackageTypeParameters(pm, packageType);

                int rowsAffected = ExecuteNonQuery(context.DBConnection, CommandType.Text, sSql, pm.GetParameters());

                // Links are replaced only after the main row matched, so a concurrency miss leaves
                // the old link rows in place.
                if (rowsAffected > 0) {
                    // Delete existing destinations
                    sSql = @"
                        DELETE FROM [RCPackageTypeDestinations]
                        WHERE [PackageTypeId] = @PackageTypeId;";

                    // Replaces the whole link list by deleting every row for the id and inserting
                    // the supplied list again. A null Destinations list therefore leaves the type
                    // with no links.
                    ExecuteNonQuery(context.DBConnection, CommandType.Text, sSql, pm.GetParameters());

                    // Add destinations
                    if (packageType.Destinations != null) {
                        foreach (PackageTypeDestination dest in packageType.Destinations) {
                            // Links take their id from packageType.PackageTypeId, the same value
                            // the UPDATE matched on.
                            dest.PackageTypeId = packageType.PackageTypeId;
                            bool addSuccess = AddPackageTypeDestination(context, dest);
                            if (!addSuccess) {
                                throw new InvalidOperationException(string.Format("Error adding PackageTypeDestinations for {0}, {1}", dest.PackageTypeId, dest.DestinationId));
                            }
                        }
                    }

                    // True means the row passed the timestamp check and all links were rewritten.
                    // Any link failure throws instead of returning false.
                    success = true; ;
                }
            }
            catch (Exception ex) {
                LogException("UpdatePackageType", ex);
                throw ex;

            }
            return success;
        }

        /// <summary>
        /// Resolves the name to an id first. An unknown name resolves to 0, and the id overload
        /// then runs a lookup for id 0.
        /// </summary>
        public PackageType GetPackageType(IPersistenceContext context, string packageTypeName) {
            int packageTypeId = GetPackageTypeIdFromName(context, packageTypeName);
            return GetPackageType(context, packageTypeId);
 
        }
        /// <summary>
        /// Runs two SELECTs in one batch: the type row, then its destination links ordered by
        /// DestinationId. packageType stays null unless a type row is found.
        /// </summary>
        public PackageType GetPackageType(IPersistenceContext context, int packageTypeId) {
            PackageType packageType = null;
            try {
                string sSql = @"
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

                DataSet packageTypes = new DataSet();
                IDataParameterManager pm = GetParameterManager();
                pm.Add("@PackageTypeId", packageTypeId);
                // The table names are listed in the order of the two SELECT statements. The
                // lookups below find each result set by these names.
                FillDataset(context.DBConnection, CommandType.Text, sSql, packageTypes, new string[] { "RCPackageType", "RCPackageTypeDestinations" }, pm.GetParameters());

                // Only the first row is read, since PackageTypeId identifies a single type.
                if (packageTypes.Tables.Count > 0 && packageTypes.Tables["RCPackageType"].Rows.Count > 0) {
                    DataRow row = packageTypes.Tables["RCPackageType"].Rows[0];
                    packageType = PopulatePackageTypeObject(row);
                }

                if (packageTypes.Tables.Count > 1 && packageTypes.Tables["RCPackageTypeDestinations"].Rows.Count > 0) {
                    foreach (DataRow row in packageTypes.Tables["RCPackageTypeDestinations"].Rows) {
                        // Adds to the Destinations list that the new PackageType already holds,
                        // because nothing in this method creates one.
                        packageType.Destinations.Add(PopulatePackageTypeDestinationObject(row));
                    }
                }

            }
            catch (Exception ex) {
                LogException("GetPackageType", ex);
                throw ex;
            }


            return packageType;
        }
        /// <summary>
        /// Loads all types and all links as two ordered result sets and joins them in memory
        /// through a DataRelation, so one round trip serves every type. Returns an empty list when
        /// there are no types.
        /// </summary>
        public List<PackageType> GetPackageTypes(IPersistenceContext context) {
            List<PackageType> packageTypes = new List<PackageType>();
            try {
                string sSql = @"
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

                DataSet pTypes = new DataSet();
                // No parameters are sent, because both statements read whole tables.
                FillDataset(context.DBConnection, CommandType.Text, sSql, pTypes, new string[] { "RCPackageType", "RCPackageTypeDestinations" });

                if (pTypes.Tables.Count > 0) {

                    // This DataRelation constructor creates constraints by default. Type ids must
                    // therefore be unique, and every link row's PackageTypeId must match a type
                    // row, or Relations.Add throws.
                    if (pTypes.Tables.Count > 1) {
                        // Build relation over column in the two tables
                        pTypes.Relations.Add(
                            new DataRelation("DestinationRelation",
                                pTypes.Tables["RCPackageType"].Columns["PackageTypeId"],
                                pTypes.Tables["RCPackageTypeDestinations"].Columns["PackageTypeId"]));

                    }
                    
                    // Iterate Type Rows
                    foreach (DataRow row in pTypes.Tables["RCPackageType"].Rows) {
                        // Each type object is built first, and then its child link rows are
                        // attached.
                        PackageType pType = PopulatePackageTypeObject(row);
                        
                        if (pTypes.Tables.Count > 1) {
                            // Returns the link rows whose PackageTypeId equals this row's, in
                            // loaded order, which is by DestinationId.
                            DataRow[] destRows = row.GetChildRows("DestinationRelation");
                            if (destRows != null) {
                                foreach (DataRow destRow in destRows) {
                                    pType.Destinations.Add(PopulatePackageTypeDestinationObject(destRow));
                                }
                            }
                        }

                        packageTypes.Add(pType);
                    }

                }

            }
            catch (Exception ex) {
                LogException("GetPackageTypes", ex);
                throw ex;
            }

            return packageTypes;
        }

        /// <summary>
        /// Deletes the links first, then the type row. The result reflects only the second DELETE,
        /// so an id that has links but no type row has its links removed and returns false.
        /// </summary>
        public bool DeletePackageType(IPersistenceContext context, int packageTypeId) {
            bool success = false;
            try {
                string sSql = @"
                    DELETE FROM [RCPackageTypeDestinations]
                    WHERE [PackageTypeId] = @PackageTypeId;";

                IDataParameterManager pm = GetParameterManager();
                // One parameter set is reused for both statements, since both filter on
                // @PackageTypeId.
                pm.Add("@PackageTypeId", packageTypeId);
                int rowsAffected = ExecuteNonQuery(context.DBConnection, CommandType.Text, sSql, pm.GetParameters());

                sSql = @"
                    DELETE FROM [RCPackageType]
                    WHERE [PackageTypeId] = @PackageTypeId; ";

                rowsAffected = ExecuteNonQuery(context.DBConnection, CommandType.Text, sSql, pm.GetParameters());

                // rowsAffected now holds only the count from the type-row DELETE.
                success = rowsAffected > 0;

            }
            catch (Exception ex) {
                LogException("DeletePackageType", ex);
                throw ex;
            }

            return success;
        }
        /// <summary>
        /// Inserts one link row and returns true when a row was written. AddPackageType and
        /// UpdatePackageType turn false into an exception.
        /// </summary>
        private bool AddPackageTypeDestination(IPersistenceContext context, PackageTypeDestination destination) {
            bool success = false;

            try {
                string sSql = @"
                    INSERT INTO [RCPackageTypeDestinations]
                               ([PackageTypeId]
                               ,[DestinationId]
                               ,[LastModifiedTimeStamp])
                         VALUES
                               (@PackageTypeId, @DestinationId, GETDATE()) ";

                IDataParameterManager pm = GetParameterManager();
                pm.Add("@PackageTypeId", destination.PackageTypeId);
                pm.Add("@DestinationId", destination.DestinationId);

                int rowsAffected = ExecuteNonQuery(context.DBConnection, CommandType.Text, sSql, pm.GetParameters());

                // Any positive count counts as success. A single-row INSERT gives 1.
                success = rowsAffected > 0;

            }
            catch (Exception ex) {
                LogException("AddPackageTypeDestination", ex);
                throw ex;
            }

            return success;
        }
        /// <summary>
        /// Reads with a data reader rather than a DataSet. Columns are read by position, so the
        /// SELECT must keep PackageTypeId first and DestinationId second, both readable as 32-bit
        /// ints. The query has no ORDER BY, and an unknown id gives an empty list.
        /// </summary>
        public List<PackageTypeDestination> GetPackageTypeDestinations(IPersistenceContext context, int nPkgTypeId) {
            List<PackageTypeDestination> destinations = new List<PackageTypeDestination>();

            StringBuilder sSql = new StringBuilder();

            try {
                sSql.Append(@"
                    SELECT  [PackageTypeId],[DestinationId]
                    FROM    [RCPackageTypeDestinations]
                    WHERE   [PackageTypeId] = @PackageTypeId");

                IDataParameterManager pm = GetParameterManager();
                pm.Add("@PackageTypeId", nPkgTypeId);

                using (IDataReader dReader = this.ExecuteReader(context.DBConnection, CommandType.Text, sSql.ToString(), pm.GetParameters())) {
                    // A null reader is treated as having no rows, and the empty list is returned.
                    if (dReader != null) {

                        while (dReader.Read()) {
                            destinations.Add(new PackageTypeDestination(dReader.GetInt32(0), dReader.GetInt32(1)));
                        }

                        dReader.Close();
                    }
                }
            }
            catch (Exception ex) {

                LogException("GetPackageTypeDestination", ex);
                throw ex;
            }

            return destinations;
        }
        private void SetupPackageTypeParameters(IDataParameterManager pm, PackageType packageType) {
            pm.Add("@PackageTypeId", packageType.PackageTypeId);
            pm.Add("@Name", packageType.Name);
            pm.Add("@Description", packageType.Description);
            pm.Add("@FileNameFilter", packageType.FileNameFilter);
            pm.Add("@InboundPurgableStatus", packageType.InboundPurgableStatus);
            pm.Add("@OutboundPurgableStatus", packageType.OutboundPurgableStatus);
            pm.Add("@IsCompressionEnabled", packageType.IsCompressionEnabled);
            pm.Add("@FileSendChunkSleepMs", packageType.FileSendChunkSleepMs);
            pm.Add("@FileReceiveChunkSleepMs", packageType.FileReceiveChunkSleepMs);
            pm.Add("@Partition", packageType.Partition);
            // Set before to the date time supplied without update the last modified timestamp
            if (packageType.LastModifiedTimeStamp.HasValue) {
                pm.Add("@OrigLastModifiedTimeStamp", packageType.LastModifiedTimeStamp.Value);
            } else {
                // With DBNull, the UPDATE's equality test on LastModifiedTimeStamp is never true
                // in SQL. A type that carries no timestamp therefore matches no row and its update
                // returns false.
                pm.Add("@OrigLastModifiedTimeStamp", DBNull.Value);
            }			
        }
        /// <summary>
        /// Maps one row to a PackageType. PackageTypeId must be non-null. Every other column is
        /// copied only when it is not DBNull, so otherwise the object keeps its default. Both type
        /// SELECTs supply all the columns read here.
        /// </summary>
        private PackageType PopulatePackageTypeObject(DataRow row) {
            PackageType packageType = new PackageType();

            packageType.PackageTypeId = (int)(row["PackageTypeId"]);

            if (!row.IsNull("Name")) {
                packageType.Name = (string)(row["Name"]);
            }
            if (!row.IsNull("Description")) {
                packageType.Description = (string)(row["Description"]);
            }
            if (!row.IsNull("FileNameFilter")) {
                packageType.FileNameFilter = (string)(row["FileNameFilter"]);
            }

            if (!row.IsNull("InboundPurgableStatus")) {
                int status = (int)(row["InboundPurgableStatus"]);

                // Stored numbers that PackageStatusType does not define are skipped rather than
                // cast. Example: an undefined number leaves InboundPurgableStatus at its default,
                // while a defined one is parsed from its decimal text into that member.
                if (Enum.IsDefined(typeof(PackageStatusType), status)) {
                    packageType.InboundPurgableStatus = (PackageStatusType)Enum.Parse(typeof(PackageStatusType), ((int)(row["InboundPurgableStatus"])).ToString());
                }
            }
            if (!row.IsNull("OutboundPurgableStatus")) {
                int status = (int)(row["OutboundPurgableStatus"]);

                if (Enum.IsDefined(typeof(PackageStatusType), status)) {
                    // Same check as the inbound status. An undefined number leaves
                    // OutboundPurgableStatus at its default.
                    packageType.OutboundPurgableStatus = (PackageStatusType)Enum.Parse(typeof(PackageStatusType), ((int)(row["OutboundPurgableStatus"])).ToString());
                }
            }
            if (!row.IsNull("LastModifiedTimeStamp")) {
                packageType.LastModifiedTimeStamp = (DateTime)(row["LastModifiedTimeStamp"]);
            }

            if (!row.IsNull("IsCompressionEnabled")) {
                packageType.IsCompressionEnabled = (bool)(row["IsCompressionEnabled"]);
            }
            if (!row.IsNull("FileSendChunkSleepMs")) {
                // The (int?) cast unboxes the stored value, so the column must hold an int rather
                // than another numeric type.
                packageType.FileSendChunkSleepMs = (int?)(row["FileSendChunkSleepMs"]);
            }
            if (!row.IsNull("FileReceiveChunkSleepMs")) {
                packageType.FileReceiveChunkSleepMs = (int?)(row["FileReceiveChunkSleepMs"]);
            }

            if (!row.IsNull("Partition")) {
                // ToString accepts whatever type the Partition column holds and stores its text.
                packageType.Partition = row["Partition"].ToString();
            }

            return packageType;
        }
        /// <summary>
        /// Both columns must hold non-null ints, because the casts do not accept DBNull.
        /// </summary>
        private PackageTypeDestination PopulatePackageTypeDestinationObject(DataRow row) {
            PackageTypeDestination packageTypeDestination = new PackageTypeDestination();

            packageTypeDestination.PackageTypeId = (int)(row["PackageTypeId"]);
            packageTypeDestination.DestinationId = (int)(row["DestinationId"]);

            return packageTypeDestination;
        }

        #endregion

        #region Package Destination

        /// <summary>
        /// Inserts one destination inside its own transaction scope and returns the new identity,
        /// or 0 if no row was written. CreationTimestamp and LastModifiedTimeStamp both come from
        /// GETDATE. The first-contact and last-contact columns are not written here;
        /// UpdatePackageDestinationTimestamp fills them later.
        /// </summary>
        public int AddPackageDestination(IPersistenceContext context, PackageDestination packageDest) {
            int newDestId = 0;

            try {
                using (PersistenceTransactionScope ts = context.CreateTransactionScope()) {
                    context.OpenDBConnection();

                    // Insert package destination
                    string sSql = @"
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
                           ,GETDATE()
                           ,GETDATE())";

                    IDataParameterManager pm = GetParameterManager();
                    pm.Add("@DestinationName", packageDest.DestinationName);
                    pm.Add("@Url", packageDest.Url);
                    // ProtocolTypeId is optional, and a missing value is added as a null parameter
                    // value instead of a number.
                    if (packageDest.ProtocolTypeId.HasValue) {
                        pm.Add("@ProtocolTypeId", packageDest.ProtocolTypeId.Value);
                    } else {
                        pm.Add("@ProtocolTypeId", null);
                    }
                    
                    pm.Add("@ContactCredentials", packageDest.ContactCredentials);
                    pm.Add("@ContactPassword", packageDest.ContactPassword);
                    pm.Add("@ContactSchedule", packageDest.ContactSchedule);

                    int rowsAffected = ExecuteNonQuery(context.DBConnection, CommandType.Text, sSql, pm.GetParameters());

                    if (rowsAffected > 0) {
                        // Read right after the INSERT on the same connection so that @@IDENTITY
                        // refers to this row.
                        newDestId = GetIdentityValue(context);
                    }

                    ts.Complete();
                }
            }
            catch (Exception ex) {
                // This catch logs at warning level and writes to the console instead of calling
                // LogException, so inner-exception messages are not recorded.
                Log.Warn(ex.Message);
                Console.WriteLine(ex.Message);
                throw ex;
            }

            return newDestId;
        }
        private int GetIdentityValue(IPersistenceContext context) {
            int returnValue = 0;
            string sqlStatement = "SELECT @@IDENTITY";

            object objIdentity = ExecuteScalar(context.DBConnection, CommandType.Text, sqlStatement);

            returnValue = System.Int32.Parse(objIdentity.ToString());

            return returnValue;
        }
        /// <summary>
        /// Returns the destination whose DestinationName equals destName, or null when none
        /// matches. With duplicate names only the first returned row is used.
        /// </summary>
        public PackageDestination GetPackageDestinationByName(IPersistenceContext context, string destName) {
            PackageDestination packageDestination = null;
            try {
                string sSql = @"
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

                IDataParameterManager pm = GetParameterManager();
                pm.Add("@DestinationName", destName);

                DataSet pDest = new DataSet();
                FillDataset(context.DBConnection, CommandType.Text, sSql, pDest, new string[] { "RCPackageDestination" }, pm.GetParameters());

                // Only the first row is mapped.
                if (pDest.Tables.Count > 0 && pDest.Tables["RCPackageDestination"].Rows.Count > 0) {
                    DataRow row = pDest.Tables["RCPackageDestination"].Rows[0];
                    packageDestination = PopulatePackageDestinationObject(row);
                }

            }
            catch (Exception ex) {
                LogException("GetPackageDestinationByName", ex);
                throw ex;
            }


            return packageDestination;
        }
        /// <summary>
        /// Looks up one destination by its id and returns null when the id does not exist.
        /// </summary>
        public PackageDestination GetPackageDestinationById(IPersistenceContext context, int destId) {
            PackageDestination packageDestination = null;
            try {
                string sSql = @"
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

                IDataParameterManager pm = GetParameterManager();
                pm.Add("@DestinationId", destId);

                DataSet pDest = new DataSet();
                FillDataset(context.DBConnection, CommandType.Text, sSql, pDest, new string[] { "RCPackageDestination" }, pm.GetParameters());

                if (pDest.Tables.Count > 0 && pDest.Tables["RCPackageDestination"].Rows.Count > 0) {
                    DataRow row = pDest.Tables["RCPackageDestination"].Rows[0];
                    packageDestination = PopulatePackageDestinationObject(row);
                }

            }
            catch (Exception ex) {
                LogException("GetPackageDestinations", ex);
                throw ex;
            }


            return packageDestination;
        }
        /// <summary>
        /// Overwrites all editable columns of the destination with the given id. Unlike
        /// UpdatePackageType it makes no timestamp check, so the last write wins. A null argument
        /// throws, and an id of 0 returns false before any SQL runs.
        /// </summary>
        public bool UpdatePackageDestination(IPersistenceContext context, PackageDestination packageDest) {
            bool success = false;
            
            try {

                if (packageDest == null) {
                    // This exception is thrown inside the try, so the catch below logs it and
                    // rethrows it.
                    throw new Exception("UpdatePackageDestination:PackageDestination parameter was null");
                }

                if (packageDest.DestinationId == 0) {
                    return false;
                }

                string sSql = @"
                    UPDATE  [RCPackageDestination]
                       SET  [DestinationName] = @DestinationName
                           ,[Url] = @Url
                           ,[ProtocolTypeId] = @ProtocolTypeId
                           ,[ContactCredentials] = @ContactCredentials
                           ,[ContactPassword] = @ContactPassword
                           ,[ContactSchedule] = @ContactSchedule
                           ,[LastModifiedTimeStamp] = GETDATE()
                     WHERE  [DestinationId] = @DestinationId;";

                IDataParameterManager pm = GetParameterManager();
                pm.Add("@DestinationId", packageDest.DestinationId);
                pm.Add("@DestinationName", packageDest.DestinationName);
                pm.Add("@Url", packageDest.Url);
                if (packageDest.ProtocolTypeId.HasValue) {
                    pm.Add("@ProtocolTypeId", packageDest.ProtocolTypeId.Value);
                } else {
                    pm.Add("@ProtocolTypeId", null);
                }
                pm.Add("@ContactCredentials", packageDest.ContactCredentials);
                pm.Add("@ContactPassword", packageDest.ContactPassword);
                pm.Add("@ContactSchedule", packageDest.ContactSchedule);

                // A missing id updates 0 rows, so false is returned.
                int nUpdates = ExecuteNonQuery(context.DBConnection, CommandType.Text, sSql, pm.GetParameters());

                if (nUpdates > 0) {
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
        /// Removes a destination in three steps: strips it from every group's member list, deletes
        /// its package-type links, then deletes the destination row. These run as separate
        /// statements with no scope of their own. Returns true whenever no exception occurs, even
        /// if the id did not exist.
        /// </summary>
        public bool DeletePackageDestination(IPersistenceContext context, int id) {
            bool success = false;
            try {

                // First we need to remove this destination from any groups it is in
                List<PackageDestinationGroup> destGroups = GetPackageDestinationGroups(context);
                if (destGroups != null) {
                    // Every group with a non-null member list is rewritten through
                    // UpdatePackageDestinationGroup, even when the destination is not one of its
                    // members. With G such groups, that is G renames plus G delete-and-reinsert
                    // rounds.
                    foreach (PackageDestinationGroup destGroup in destGroups) {
                        List<PackageDestinationGroupDestination> dests = destGroup.Destinations;
                        if (dests != null) {
                            List<PackageDestinationGroupDestination> updatedDestList = new List<PackageDestinationGroupDestination>();
                            foreach (PackageDestinationGroupDestination dest in dests) {
                                // Keeps every member except the destination being deleted.
                                // Duplicate entries for it are dropped as well.
                                if (dest.DestinationId != id) {
                                    updatedDestList.Add(dest);
                                }
                            }
                            destGroup.Destinations = updatedDestList;
                            // The rewrite deletes all of the group's member rows and inserts the
                            // filtered list, which removes this destination's membership.
                            UpdatePackageDestinationGroup(context, destGroup);
                        }
                    }
                }


                // The package-type links are removed before the destination row, so no link row is
                // left pointing at the deleted id.
                string sSql = @"
                    DELETE  [RCPackageTypeDestinations]
                     WHERE  [DestinationId] = @DestinationId";

                IDataParameterManager pm = GetParameterManager();
                pm.Add("@DestinationId", id);
                int nDeleted = ExecuteNonQuery(context.DBConnection, CommandType.Text, sSql, pm.GetParameters());

                sSql = @"
                    DELETE  [RCPackageDestination]
                     WHERE  [DestinationId] = @DestinationId";

                // A fresh parameter manager is used for the second statement, again holding only
                // @DestinationId.
                pm = GetParameterManager();
                pm.Add("@DestinationId", id);
                nDeleted = this.ExecuteNonQuery(context.DBConnection, CommandType.Text, sSql, pm.GetParameters());

                // Set without looking at nDeleted, so deleting an unknown id also returns true.
                success = true;


            }catch (Exception ex) {
                Log.Error(ex.Message);
                Console.WriteLine(ex.Message);
                throw ex;
            }

            return success;
        }
        /// <summary>
        /// Returns every destination ordered by DestinationId, or an empty list when there are
        /// none.
        /// </summary>
        public List<PackageDestination> GetPackageDestinations(IPersistenceContext context) {
            List<PackageDestination> destinations = new List<PackageDestination>();
            try {
                string sSql = @"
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

                DataSet pDest = new DataSet();
                // No parameters are sent, because the query reads the whole table.
                FillDataset(context.DBConnection, CommandType.Text, sSql, pDest, new string[] { "RCPackageDestination" });

                if (pDest.Tables.Count > 0) {

                    // Iterate Destination Rows
                    foreach (DataRow row in pDest.Tables["RCPackageDestination"].Rows) {

                        PackageDestination pkgDest = PopulatePackageDestinationObject(row);
                        destinations.Add(pkgDest);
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
        /// Records a contact with a destination. LastContactTimestamp is set on every call, and
        /// FirstContactTimestamp is set only on the first contact. Example: a new destination has
        /// FirstContactTimestamp NULL, so the count is 1 and both are set; on later calls the count
        /// is 0 and only the last-contact and modified times change. An id of 0 returns false at
        /// once.
        /// </summary>
        public bool UpdatePackageDestinationTimestamp(IPersistenceContext context, int destId) {
            bool success = false;
            StringBuilder sSql = new StringBuilder();
            try {
                if (destId == 0) {
                    return false;
                }

                IDataParameterManager pm = GetParameterManager();
                pm.Add("@DestinationId", destId);

                sSql.Append(@"
                    SELECT  COUNT(*) 
                    FROM    [RCPackageDestination]
                    WHERE   [DestinationId] = @DestinationId
                            AND [FirstContactTimestamp] IS NULL;");

                // The count is 0 when the id is missing or has already been contacted. A null
                // scalar is treated as 0.
                int? contactCount = (int?)ExecuteScalar(context.DBConnection, CommandType.Text, sSql.ToString(), pm.GetParameters());
                if (!contactCount.HasValue) {
                    contactCount = 0;
                }

                // A new builder replaces the query text, while the same parameter set is reused
                // for the UPDATE.
                sSql = new StringBuilder();

                if (contactCount.Value > 0) {
                    sSql.Append(@"
                    UPDATE  [RCPackageDestination]
                       SET  [LastContactTimestamp]  = GETDATE()
                           ,[FirstContactTimestamp] = GETDATE()
                           ,[LastModifiedTimeStamp] = GETDATE()
                     WHERE  [DestinationId] = @DestinationId;");

                } else {
                    sSql.AppendFormat(@"
                    UPDATE  [RCPackageDestination]
                       SET  [LastContactTimestamp]  = GETDATE()
                           ,[LastModifiedTimeStamp] = GETDATE()
                     WHERE  [DestinationId] = @DestinationId;");
                }

                // An unknown id takes the count-0 branch and updates no rows, so false is
                // returned.
                int rowsAffected = ExecuteNonQuery(context.DBConnection, CommandType.Text, sSql.ToString(), pm.GetParameters());

                if (rowsAffected > 0) {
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
        /// Maps one destination row. DestinationId must be non-null, and the other ten columns are
        /// copied only when not DBNull. All three destination SELECTs list every one of these
        /// eleven columns.
        /// </summary>
        private PackageDestination PopulatePackageDestinationObject(DataRow row) {
            PackageDestination packageDestination = new PackageDestination();

            packageDestination.DestinationId = (int)(row["DestinationId"]);

            if (!row.IsNull("DestinationName")) {
                packageDestination.DestinationName = (string)(row["DestinationName"]);
            }
            
            if (!row.IsNull("Url")) {
                packageDestination.Url = (string)(row["Url"]);
            }
            
            if (!row.IsNull("ProtocolTypeId")) {
                // The (int?) cast unboxes the stored value, so the column must hold an int.
                packageDestination.ProtocolTypeId = (int?)(row["ProtocolTypeId"]);
            }


            if (!row.IsNull("ContactCredentials")) {
                packageDestination.ContactCredentials = (string)(row["ContactCredentials"]);
            }
            if (!row.IsNull("ContactPassword")) {
                packageDestination.ContactPassword = (string)(row["ContactPassword"]);
            }
            if (!row.IsNull("ContactSchedule")) {
                packageDestination.ContactSchedule = (string)(row["ContactSchedule"]);
            }
            if (!row.IsNull("CreationTimestamp")) {
                packageDestination.CreationTimestamp = (DateTime)(row["CreationTimestamp"]);
            }
            if (!row.IsNull("FirstContactTimestamp")) {
                packageDestination.FirstContactTimestamp = (DateTime)(row["FirstContactTimestamp"]);
            }
            if (!row.IsNull("LastContactTimestamp")) {
                packageDestination.LastContactTimestamp = (DateTime)(row["LastContactTimestamp"]);
            }
            if (!row.IsNull("LastModifiedTimeStamp")) {
                packageDestination.LastModifiedTimeStamp = (DateTime)(row["LastModifiedTimeStamp"]);
            }

            return packageDestination;
        }

        #endregion

        #region Package Destination Group

        /// <summary>
        /// Inserts the group row, reads its identity, clears any member rows already stored under
        /// that id, and inserts the supplied members, all in one scope. ts.Complete is called only
        /// inside the rowsAffected &gt; 0 branch. When the INSERT writes nothing, the scope is
        /// disposed without completion and 0 is returned.
        /// </summary>
        public int AddPackageDestinationGroup(IPersistenceContext context, PackageDestinationGroup destGroup) {
            int newGroupId = 0;

            try {
                using (PersistenceTransactionScope ts = context.CreateTransactionScope()) {
                    context.OpenDBConnection();

                    // Insert package destination group
                    string sSql = @"
                INSERT INTO [RCPackageDestinationGroup]
                            ([DestinationGroupName]
                            ,[LastModifiedTimeStamp])
                VALUES
                            (@DestinationGroupName
                            ,GETDATE());";

                    IDataParameterManager pm = GetParameterManager();
                    pm.Add("@DestinationGroupName", destGroup.DestinationGroupName);

                    int rowsAffected = ExecuteNonQuery(context.DBConnection, CommandType.Text, sSql, pm.GetParameters());

                    if (rowsAffected > 0) {
                        // Read straight after the group INSERT, before the member statements run
                        // on the same connection.
                        newGroupId = GetIdentityValue(context);

                        // Delete existing destinations
                        sSql = @"
                    DELETE FROM [RCPackageDestinationGroupDestinations]
                    WHERE [DestinationGroupId] = @DestinationGroupId;";
                        // Clear drops @DestinationGroupName, so the DELETE receives only
                        // @DestinationGroupId.
                        pm.Clear();
                        pm.Add("@DestinationGroupId", newGroupId);
                        // Removes any member rows that already carry the new id, so the group ends
                        // up with exactly the supplied list.
                        ExecuteNonQuery(context.DBConnection, CommandType.Text, sSql, pm.GetParameters());

                        // Add destinations
                        if (destGroup.Destinations != null) {
                            foreach (PackageDestinationGroupDestination dest in destGroup.Destinations) {
                                // Stamps the new group id onto the caller's member objects before
                                // each one is inserted.
                                dest.DestinationGroupId = newGroupId;
                                bool success = AddPackageDestinationGroupDestination(context, dest);
                                if (!success) {
                                    // Throwing here skips ts.Complete, so the group and its
                                    // members are not committed by this scope.
                                    throw new InvalidOperationException(string.Format("Error adding PackageDestinationGroupDestinations for {0}, {1}", dest.DestinationGroupId, dest.DestinationId));
                                }
                            }
                        }

                        ts.Complete();
                    }

                }
            }
            catch (Exception ex) {
                Log.Error(ex.Message);
                throw ex;
            }

            return newGroupId;
        }
        /// <summary>
        /// Renames the group and replaces its members by deleting and then inserting them. If no
        /// group row has the id, nothing else changes and false is returned. There is no timestamp
        /// check and no transaction scope, and a null Destinations list leaves the group with no
        /// members.
        /// </summary>
        public bool UpdatePackageDestinationGroup(IPersistenceContext context, PackageDestinationGroup destGroup) {
            bool success = false;
            try {
                string sSql = @"
                    UPDATE [RCPackageDestinationGroup]
                       SET [DestinationGroupName]  = @DestinationGroupName
                          ,[LastModifiedTimeStamp] = GETDATE()
                     WHERE DestinationGroupId = @DestinationGroupId;                    
                    ";

                IDataParameterManager pm = GetParameterManager();
                pm.Add("@DestinationGroupId", destGroup.DestinationGroupId);
                pm.Add("@DestinationGroupName", destGroup.DestinationGroupName);

                int rowsAffected = ExecuteNonQuery(context.DBConnection, CommandType.Text, sSql, pm.GetParameters());

                if (rowsAffected > 0) {
                    // Delete existing destinations
                    sSql = @"
                        DELETE FROM [RCPackageDestinationGroupDestinations]
                        WHERE [DestinationGroupId] = @DestinationGroupId;";

                    // Reuses the parameter set; the DELETE takes only @DestinationGroupId from it.
                    ExecuteNonQuery(context.DBConnection, CommandType.Text, sSql, pm.GetParameters());

                    // Add destinations
                    if (destGroup.Destinations != null) {
                        foreach (PackageDestinationGroupDestination dest in destGroup.Destinations) {
                            // Members take the group's existing id, which the UPDATE has just
                            // matched.
                            dest.DestinationGroupId = destGroup.DestinationGroupId;
                            bool addSuccess = AddPackageDestinationGroupDestination(context, dest);
                            if (!addSuccess) {
                                throw new InvalidOperationException(string.Format("Error adding PackageDestinationGroupDestinations for {0}, {1}", dest.DestinationGroupId, dest.DestinationId));
                            }
                        }
                    }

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
        /// Loads the group row, then its members with a second query. Returns null when the id does
        /// not exist. Destinations is assigned only when the member query returns a list.
        /// </summary>
        public PackageDestinationGroup GetPackageDestinationGroup(IPersistenceContext context, int destinationGroupId) {
            PackageDestinationGroup destGroup = null;

            try {
                string sSql = @"
                    SELECT [DestinationGroupId]
                          ,[DestinationGroupName]
                          ,[LastModifiedTimeStamp]
                      FROM [RCPackageDestinationGroup]
                     WHERE [DestinationGroupId] = @DestinationGroupId;";

                IDataParameterManager pm = GetParameterManager();
                pm.Add("@DestinationGroupId", destinationGroupId);

                DataSet destGroupDataSet = new DataSet();
                FillDataset(context.DBConnection, CommandType.Text, sSql, destGroupDataSet, new string[] { "RCPackageDestinationGroup" }, pm.GetParameters());

                if (destGroupDataSet.Tables.Count > 0 && destGroupDataSet.Tables["RCPackageDestinationGroup"].Rows.Count > 0) {
                    DataRow row = destGroupDataSet.Tables["RCPackageDestinationGroup"].Rows[0];

                    destGroup = new PackageDestinationGroup();

                    destGroup.DestinationGroupId = (int)row["DestinationGroupId"];
                    
                    if (!row.IsNull("DestinationGroupName")) {
                        destGroup.DestinationGroupName = (string)row["DestinationGroupName"];
                    }
                    if (!row.IsNull("LastModifiedTimeStamp")) {
                        destGroup.LastModifiedTimeStamp = (DateTime)(row["LastModifiedTimeStamp"]);
                    }

                    // A separate query per group fills the member list from the link table.
                    List<PackageDestinationGroupDestination> groupDests = GetPackageDestinationGroupDestinations(context, destGroup.DestinationGroupId);
                    if (groupDests != null) {
                        destGroup.Destinations = groupDests;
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
        /// Uses the same mapping as the id overload but matches on DestinationGroupName. With
        /// several groups of that name, only the first returned row is used.
        /// </summary>
        public PackageDestinationGroup GetPackageDestinationGroup(IPersistenceContext context, string destinationGroupName) {
            PackageDestinationGroup destGroup = null;

            try {
                string sSql = @"
                    SELECT [DestinationGroupId]
                          ,[DestinationGroupName]
                          ,[LastModifiedTimeStamp]
                      FROM [RCPackageDestinationGroup]
                     WHERE [DestinationGroupName] = @DestinationGroupName";

                IDataParameterManager pm = GetParameterManager();
                pm.Add("@DestinationGroupName", destinationGroupName);

                DataSet destGroupDataSet = new DataSet();
                FillDataset(context.DBConnection, CommandType.Text, sSql, destGroupDataSet, new string[] { "RCPackageDestinationGroup" }, pm.GetParameters());

                if (destGroupDataSet.Tables.Count > 0 && destGroupDataSet.Tables["RCPackageDestinationGroup"].Rows.Count > 0) {
                    DataRow row = destGroupDataSet.Tables["RCPackageDestinationGroup"].Rows[0];

                    destGroup = new PackageDestinationGroup();

                    destGroup.DestinationGroupId = (int)row["DestinationGroupId"];

                    if (!row.IsNull("DestinationGroupName")) {
                        destGroup.DestinationGroupName = (string)row["DestinationGroupName"];
                    }
                    if (!row.IsNull("LastModifiedTimeStamp")) {
                        destGroup.LastModifiedTimeStamp = (DateTime)(row["LastModifiedTimeStamp"]);
                    }

                    List<PackageDestinationGroupDestination> groupDests = GetPackageDestinationGroupDestinations(context, destGroup.DestinationGroupId);
                    if (groupDests != null) {
                        destGroup.Destinations = groupDests;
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
        /// Loads every group and runs one member query per group, so N groups cost N+1 queries. The
        /// query has no ORDER BY, so the list order is whatever the database returns.
        /// </summary>
        public List<PackageDestinationGroup> GetPackageDestinationGroups(IPersistenceContext context) {
            List<PackageDestinationGroup> destGroups = new List<PackageDestinationGroup>();
            try {
                string sSql = @"
                    SELECT [DestinationGroupId]
                          ,[DestinationGroupName]
                          ,[LastModifiedTimeStamp]
                      FROM [RCPackageDestinationGroup]";

                DataSet destGroupDataSet = new DataSet();
                // No parameters are sent, because every group row is read.
                FillDataset(context.DBConnection, CommandType.Text, sSql, destGroupDataSet, new string[] { "RCPackageDestinationGroup" });

                if (destGroupDataSet.Tables.Count > 0) {
                    foreach (DataRow row in destGroupDataSet.Tables["RCPackageDestinationGroup"].Rows) {
                        PackageDestinationGroup destGroup = new PackageDestinationGroup();
                        destGroup.DestinationGroupId = (int)row["DestinationGroupId"];
                        
                        if (!row.IsNull("DestinationGroupName")) {
                            destGroup.DestinationGroupName = (string)row["DestinationGroupName"];
                        }
                        if (!row.IsNull("LastModifiedTimeStamp")) {
                            destGroup.LastModifiedTimeStamp = (DateTime)(row["LastModifiedTimeStamp"]);
                        }

                        List<PackageDestinationGroupDestination> groupDests = GetPackageDestinationGroupDestinations(context, destGroup.DestinationGroupId);
                        if (groupDests != null) {
                            destGroup.Destinations = groupDests;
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
        /// Inserts one member row and returns true when a row was written. Both callers turn false
        /// into an exception.
        /// </summary>
        private bool AddPackageDestinationGroupDestination(IPersistenceContext context, PackageDestinationGroupDestination destination) {
            bool success = false;

            try {
                string sSql = @"
                    INSERT INTO [RCPackageDestinationGroupDestinations]
                               ([DestinationGroupId]
                               ,[DestinationId]
                               ,[LastModifiedTimeStamp])
                         VALUES
                               (@DestinationGroupId
                               ,@DestinationId
                               ,GETDATE());";

                IDataParameterManager pm = GetParameterManager();
                pm.Add("@DestinationGroupId", destination.DestinationGroupId);
                pm.Add("@DestinationId", destination.DestinationId);

                int rowsAffected = ExecuteNonQuery(context.DBConnection, CommandType.Text, sSql, pm.GetParameters());

                success = rowsAffected > 0;

            }
            catch (Exception ex) {
                LogException("AddPackageDestinationGroupDestination", ex);
                throw ex;
            }

            return success;
        }
        /// <summary>
        /// Returns the member rows for one group, or an empty list when there are none. The table
        /// name passed to FillDataset is the same string looked up below, so the two must stay
        /// identical.
        /// </summary>
        private List<PackageDestinationGroupDestination> GetPackageDestinationGroupDestinations(IPersistenceContext context, int destGroupId) {
            List<PackageDestinationGroupDestination> destinations = new List<PackageDestinationGroupDestination>();

            StringBuilder sSql = new StringBuilder();

            try {
                sSql.Append(@"
                    SELECT [DestinationGroupId]
                          ,[DestinationId]
                          ,[LastModifiedTimeStamp]
                      FROM [RCPackageDestinationGroupDestinations]
                     WHERE [DestinationGroupId] = @DestinationGroupId;");

                IDataParameterManager pm = GetParameterManager();
                pm.Add("@DestinationGroupId", destGroupId);

                DataSet pDGroup = new DataSet();
                FillDataset(context.DBConnection, CommandType.Text, sSql.ToString(), pDGroup, new string[] { "RCPackageDestinationGroupDestination" }, pm.GetParameters());

                if (pDGroup.Tables["RCPackageDestinationGroupDestination"].Rows.Count > 0) {
                    foreach (DataRow row in pDGroup.Tables["RCPackageDestinationGroupDestination"].Rows) {
                        PackageDestinationGroupDestination dest = new PackageDestinationGroupDestination();
                        dest.DestinationGroupId = (int)row["DestinationGroupId"];
                        
                        // A member whose DestinationId is null keeps the object's default for it.
                        if (!row.IsNull("DestinationId")) {
                            dest.DestinationId = (int)row["DestinationId"];
                        }
                       
                        if (!row.IsNull("LastModifiedTimeStamp")) {
                            dest.LastModifiedTimeStamp = (DateTime)(row["LastModifiedTimeStamp"]);
                        }
                        destinations.Add(dest);
              
                    }
                }
            }catch(Exception ex){
                LogException("GetPackageDestinationGroupDestinations", ex);
                throw ex;
            }

            return destinations;
        }

        /// <summary>
        /// Deletes the members first, then the group row. Only the group DELETE decides the result,
        /// so an id with members but no group row returns false after its members are removed.
        /// </summary>
        public bool DeletePackageDestinationGroup(IPersistenceContext context, int destGroupId) {
            bool success = false;
            try {

                string sSql = @"
                    DELETE FROM [RCPackageDestinationGroupDestinations]
                    WHERE [DestinationGroupId] = @DestinationGroupId;";

                IDataParameterManager pm = GetParameterManager();
                pm.Add("@DestinationGroupId", destGroupId);

                // Both statements share the single @DestinationGroupId parameter.
                int rowsAffected = ExecuteNonQuery(context.DBConnection, CommandType.Text, sSql, pm.GetParameters());

                sSql = @"
                    DELETE FROM [RCPackageDestinationGroup]
                    WHERE DestinationGroupId = @DestinationGroupId;";

                rowsAffected = ExecuteNonQuery(context.DBConnection, CommandType.Text, sSql, pm.GetParameters());

                if (rowsAffected > 0) { 
                    success = true; 
                }

            } catch (Exception ex) {
                Log.Error(ex.Message);
                throw ex;
            }

            return success;
        }

        #endregion

        #region Protocol Provider

        /// <summary>
        /// Returns the provider with this ProtocolTypeId, or null when none exists.
        /// </summary>
        public ProtocolProvider GetProtocolProvider(IPersistenceContext context, int protocolTypeId) {
            ProtocolProvider protocolProvider = null;
            try {
                string sSql = @"
                    SELECT [ProtocolTypeId]
                          ,[Name]
                          ,[ProviderTypeName]
                          ,[LastModifiedTimeStamp]
                      FROM [RCProtocolProvider]
                     WHERE [ProtocolTypeId] = @ProtocolTypeId";

                DataSet protocolDataSet = new DataSet();
                IDataParameterManager pm = GetParameterManager();
                pm.Add("@ProtocolTypeId", protocolTypeId);
                FillDataset(context.DBConnection, CommandType.Text, sSql, protocolDataSet, new string[] { "RCProtocolProvider" }, pm.GetParameters());

                if (protocolDataSet.Tables.Count > 0 && protocolDataSet.Tables["RCProtocolProvider"].Rows.Count > 0) {
                    DataRow row = protocolDataSet.Tables["RCProtocolProvider"].Rows[0];
                    protocolProvider = PopulateProtocolProviderObject(row);
                }

            }
            catch (Exception ex) {
                LogException("GetProtocolProvider", ex);
                throw ex;
            }

            return protocolProvider;

        }
        /// <summary>
        /// Returns all providers ordered by ProtocolTypeId, or an empty list when there are none.
        /// </summary>
        public List<ProtocolProvider> GetProtocolProviders(IPersistenceContext context) {
            List<ProtocolProvider> protocolProviders = new List<ProtocolProvider>();
            try {
                string sSql = @"
                    SELECT [ProtocolTypeId]
                          ,[Name]
                          ,[ProviderTypeName]
                          ,[LastModifiedTimeStamp]
                      FROM [RCProtocolProvider]
                    ORDER BY [ProtocolTypeId]";

                DataSet protocolDataSet = new DataSet();
                // No parameters are sent, because the whole table is read.
                FillDataset(context.DBConnection, CommandType.Text, sSql, protocolDataSet, new string[] { "RCProtocolProvider" });

                if (protocolDataSet.Tables.Count > 0) {
                    foreach (DataRow row in protocolDataSet.Tables["RCProtocolProvider"].Rows) {
                        ProtocolProvider protocolProvider = PopulateProtocolProviderObject(row);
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
        /// Inserts a provider in its own scope and returns the new identity, or 0 when nothing was
        /// written. Its LastModifiedTimeStamp is the client's DateTime.Now from
        /// SetupProtocolProviderParameters, not GETDATE as in the other tables.
        /// </summary>
        public int AddProtocolProvider(IPersistenceContext context, ProtocolProvider protocolProvider) {
            int newProtocolProviderId = 0;

            try {
                using (PersistenceTransactionScope ts = context.CreateTransactionScope()) {
                    context.OpenDBConnection();

                    string sSql = @"
                INSERT INTO [RCProtocolProvider]
                            ([Name]
                            ,[ProviderTypeName]
                            ,[LastModifiedTimeStamp])
                        VALUES
                            (@Name, @ProviderTypeName, @LastModifiedTimeStamp)
                ";

                    IDataParameterManager pm = GetParameterManager();
                    SetupProtocolProviderParameters(pm, protocolProvider);

                    int rowsAffected = ExecuteNonQuery(context.DBConnection, CommandType.Text, sSql, pm.GetParameters());

                    if (rowsAffected > 0) {
                        // Read right after the INSERT on the same connection, before the scope
                        // completes.
                        newProtocolProviderId = GetIdentityValue(context);
                    }
                    ts.Complete();
                }
            }
            catch (Exception ex) {
                LogException("AddProtocolProvider", ex);
                throw ex;
            }
            return newProtocolProviderId;
        }
        /// <summary>
        /// Uses optimistic concurrency like UpdatePackageType: the row matches only if its stored
        /// timestamp still equals the one the caller loaded, and a new client-side DateTime.Now is
        /// written. A provider with no loaded timestamp sends DBNull and matches no row.
        /// </summary>
        public bool UpdateProtocolProvider(IPersistenceContext context, ProtocolProvider protocolProvider) {
            bool success = false;
            try {
                string sSql = @"
                    UPDATE [RCProtocolProvider]
                       SET [Name] = @Name
                          ,[ProviderTypeName] = @ProviderTypeName
                          ,[LastModifiedTimeStamp] = @LastModifiedTimeStamp
                     WHERE [ProtocolTypeId] = @ProtocolTypeId 
                      AND  [LastModifiedTimeStamp] = @OrigLastModifiedTimeStamp ";

                IDataParameterManager pm = GetParameterManager();
                SetupProtocolProviderParameters(pm, protocolProvider);

                int rowsAffected = ExecuteNonQuery(context.DBConnection, CommandType.Text, sSql, pm.GetParameters());

                // Zero rows means either the id is unknown or the row changed since it was loaded;
                // the two cases are not told apart.
                success = rowsAffected > 0;
            }
            catch (Exception ex) {
                LogException("UpdateProtocolProvider", ex);
                throw ex;

            }
            return success;
        }
        /// <summary>
        /// Deletes only the provider row. Destinations whose ProtocolTypeId refers to it are not
        /// changed here.
        /// </summary>
        public bool DeleteProtocolProvider(IPersistenceContext context, int protocolTypeId) {
            bool success = false;
            try {
                string sSql = @"
                    DELETE [RCProtocolProvider]
                     WHERE [ProtocolTypeId] = @ProtocolTypeId ";

                IDataParameterManager pm = GetParameterManager();
                pm.Add("@ProtocolTypeId", protocolTypeId);

                int rowsAffected = ExecuteNonQuery(context.DBConnection, CommandType.Text, sSql, pm.GetParameters());

                success = rowsAffected > 0;

            }
            catch (Exception ex) {
                LogException("DeleteProtocolProvider", ex);
                throw ex;
            }

            return success;
        }
        private void SetupProtocolProviderParameters(IDataParameterManager pm, ProtocolProvider protocolProvider) {
            pm.Add("@ProtocolTypeId", protocolProvider.ProtocolTypeId);
            pm.Add("@Name", protocolProvider.Name);
            pm.Add("@ProviderTypeName", protocolProvider.ProviderTypeName);
            pm.Add("@LastModifiedTimeStamp", DateTime.Now);
            if (protocolProvider.LastModifiedTimeStamp.HasValue) {
                pm.Add("@OrigLastModifiedTimeStamp", protocolProvider.LastModifiedTimeStamp.Value);
            } else {
                pm.Add("@OrigLastModifiedTimeStamp", DBNull.Value);
            }
        }
        /// <summary>
        /// ProtocolTypeId must be non-null. Name, ProviderTypeName and the timestamp are copied
        /// only when they are not DBNull.
        /// </summary>
        private ProtocolProvider PopulateProtocolProviderObject(DataRow row) {
            ProtocolProvider protocolProvider = new ProtocolProvider();

            protocolProvider.ProtocolTypeId = (int)row["ProtocolTypeId"];
            if (!row.IsNull("Name")) {
                protocolProvider.Name = (string)row["Name"];
            }
            if (!row.IsNull("ProviderTypeName")) {
                protocolProvider.ProviderTypeName = (string)row["ProviderTypeName"];
            }
            if (!row.IsNull("LastModifiedTimeStamp")) {
                protocolProvider.LastModifiedTimeStamp = (DateTime)(row["LastModifiedTimeStamp"]);
            }

            return protocolProvider;
        }

        #endregion


        #region Data Access Helper methods

        /// <summary>
        /// Returns the id of the type with this Name, or 0 when none matches, because ExecuteScalar
        /// then gives no value and the cast yields null. With duplicate names, the first row the
        /// scalar reports is used.
        /// </summary>
        private int GetPackageTypeIdFromName(IPersistenceContext context, string typeName) {
            int typeId = 0;

            try {
                string sSql = "SELECT PackageTypeId FROM RCPackageType WHERE [Name] = @Name";
                IDataParameterManager pm = GetParameterManager();
                pm.Add("@Name", typeName);

                int? nResult = (int?)ExecuteScalar(context.DBConnection, CommandType.Text, sSql, pm.GetParameters());
                if (nResult != null && nResult.HasValue) {
                    typeId = nResult.Value;
                }
            }
            catch (Exception ex) {
                Log.Error(ex.Message);
                throw ex;
            }

            return typeId;
        }
        /// <summary>
        /// Joins the operation name with the message of the exception and of each nested inner
        /// exception. Example: outer "A" wrapping inner "B" gives "AddPackageType Exception:A
        /// InnerException:B".
        /// </summary>
        private void LogException(string message, Exception exception) {
            // Write exception
            StringBuilder log = new StringBuilder(message);
            log.Append(" Exception:");
            log.Append(exception.Message);

            Exception inner = exception.InnerException;
            // Follows the InnerException chain until it ends, so nesting of any depth is logged.
            while (inner != null) {
                log.Append(" InnerException:");
                log.Append(inner.Message);

                inner = inner.InnerException;
            }

            Log.Error(log.ToString());

        }

        /// <summary>
        /// Creates the logger on first access and then returns the same instance for the life of
        /// this object.
        /// </summary>
        private ILogger Log {
            get {
                if (_logger == null) {
                    _logger = LoggingFactory.GetLogger();
                }
                return _logger;
            }
        }

        #endregion


        #region Sender

        /// <summary>
        /// The sender is stored as a single row with id 1, and null is returned when that row does
        /// not exist. SenderId, Name and LastModifiedTimeStamp are cast directly, so that row must
        /// have non-null values in all three.
        /// </summary>
        public Sender GetSender(IPersistenceContext context) {
            Sender sender = null;
            try {
                string sSql = @"
                    SELECT [id]
                          ,[SenderId]
                          ,[Name]
                          ,[LastModifiedTimeStamp]
                    FROM   [RCSender]
                    WHERE  [id] = 1";

                DataSet senderDataSet = new DataSet();
                FillDataset(context.DBConnection, CommandType.Text, sSql, senderDataSet, new string[] { "RCSender" });

                if (senderDataSet.Tables.Count > 0 && senderDataSet.Tables["RCSender"].Rows.Count > 0) {
                    DataRow row = senderDataSet.Tables["RCSender"].Rows[0];
                    
                    sender = new Sender();
                    sender.ID = (int)row["id"];
                    sender.Name = (string)row["Name"];
                    sender.SenderId = (string)row["SenderId"];
                    sender.LastModifiedTimeStamp = (DateTime)row["LastModifiedTimeStamp"];
                }

            }
            catch (Exception ex) {
                LogException("GetSender", ex);
                throw ex;
            }

            return sender;

        }
        /// <summary>
        /// Upserts the single id-1 row: an INSERT when GetSender finds no row, otherwise an UPDATE.
        /// The sender's ID and LastModifiedTimeStamp properties are not used, because the id is
        /// fixed at 1 and the time comes from GETDATE.
        /// </summary>
        public void UpdateSender(IPersistenceContext context, Sender sender) {
            try {
                string sSql = "";

                // Calling GetSender first decides between the two statements. Its direct casts
                // also require any existing row to have non-null values.
                if (GetSender(context) == null) {
                    // Insert
                    sSql = @"INSERT INTO [RCSender]
                               ([ID]
                               ,[SenderId]
                               ,[Name]
                               ,[LastModifiedTimeStamp])
                            VALUES
                               (1
                               ,@SenderId
                               ,@Name
                               ,GETDATE())";

                } else {
                    // Update
                    sSql = @"UPDATE [RCSender]
                               SET [Name] = @Name
                                  ,[SenderId] = @SenderId
                                  ,[LastModifiedTimeStamp] = GETDATE()
                             WHERE [id] = 1";
                }

                IDataParameterManager pm = GetParameterManager();
                pm.Add("@SenderId", sender.SenderId);
                pm.Add("@Name", sender.Name);

                // The row count is not checked, so an UPDATE that matches nothing passes silently.
                ExecuteNonQuery(context.DBConnection, CommandType.Text, sSql, pm.GetParameters());

            }
            catch (Exception ex) {
                LogException("UpdateSender", ex);
                throw ex;
            }
        }

        #endregion


        #region Local Options

        /// <summary>
        /// Returns the static in-memory options and creates a default instance on first call. The
        /// context is not used, and nothing is read from the database.
        /// </summary>
        public LocalConfigurationOptions GetLocalOptions(IPersistenceContext context) {
            if (_localConfigOptions == null) {
                _localConfigOptions = new LocalConfigurationOptions();
            }
            return _localConfigOptions;
        }
        /// <summary>
        /// Replaces the options shared by every instance. Passing null makes the next
        /// GetLocalOptions create a fresh default.
        /// </summary>
        public void UpdateLocalOptions(IPersistenceContext context, LocalConfigurationOptions options) {
            _localConfigOptions = options;
        }

        #endregion


        #region Default Data

        /// <summary>
        /// Seeds defaults. It generates a sender unless a sender with a non-empty SenderId already
        /// exists, and it adds the native and local-file-copy protocol providers when no stored
        /// provider's type name contains their class names. Once these exist, running it again adds
        /// nothing.
        /// </summary>
        public void PopulateDefaultConfigurationData(IPersistenceContext context) {
            try {
                bool configNeedsUpdate = false;

                // Are we missing the Sender ID?
                Sender mySender = this.GetSender(context);
                // configNeedsUpdate ends up true when a sender with a non-empty SenderId already
                // exists. The generation block below runs only when it is false.
                if (mySender != null && !string.IsNullOrEmpty(mySender.SenderId)) {
                    configNeedsUpdate = true;
                }


                // Populate Sender ID
                if (!configNeedsUpdate) {

                    // The generated value is the machine name, a dot and a new GUID, and it serves
                    // as both SenderId and Name.
                    string newSenderId = String.Format("{0}.{1}", Environment.MachineName, Guid.NewGuid());
                    mySender = new Sender();
                    mySender.SenderId = newSenderId;
                    mySender.Name = newSenderId;

                    // UpdateSender inserts the id-1 row, or overwrites an existing row whose
                    // SenderId was empty.
                    this.UpdateSender(context, mySender);
                    Log.Info("SenderId set to default value of {0}", newSenderId);
                }


                // Create default protocol providers
                bool nativeProtocolFound = false;
                bool fileCopyProtocolFound = false;

                // Get all existing protocol type providers
                List<ProtocolProvider> protocalTypeProviders = GetProtocolProviders(context);

                if (protocalTypeProviders != null) {
                    foreach (ProtocolProvider provider in protocalTypeProviders) {
                        // Matching is by substring of ProviderTypeName, so any stored type name
                        // that contains these class names counts. The else-if lets one provider
                        // satisfy at most one of the two checks.
                        if (provider.ProviderTypeName.Contains("NativeProtocolProvider")) {
                            nativeProtocolFound = true;
                        } else if (provider.ProviderTypeName.Contains("LocalFileCopyProtocolProvider")) {
                            fileCopyProtocolFound = true;
                        }
                    }
                }


                if (!nativeProtocolFound) {
                    // Add our native WCF protocol type provider
                    ProtocolProvider nativeProvider = new ProtocolProvider();
                    nativeProvider.Name = "Native WCF protocol provider";
                    // Stored in "Type,Assembly" form as an assembly-qualified type name.
                    nativeProvider.ProviderTypeName = "Melbevia.Connect.Core.NativeProtocolProvider,Melbevia.Connect.Core";

                    int nativeProtocolTypeId = AddProtocolProvider(context, nativeProvider);
                    // Any non-negative returned id is treated as success and logged.
                    if (nativeProtocolTypeId >= 0) {
                        Log.Info("Default native protocol provider added - Id={0}", nativeProtocolTypeId);
                    } else {
                        throw new InvalidOperationException("Unable to add default native protocol provider");
                    }

                }

                if (!fileCopyProtocolFound) {
                    // Add our local file copy protocol type provider
                    ProtocolProvider localCopyFileProvider = new ProtocolProvider();
                    localCopyFileProvider.Name = "Local File Copy protocol provider";
                    // Same "Type,Assembly" form as the native provider's type name.
                    localCopyFileProvider.ProviderTypeName = "Melbevia.Connect.Core.LocalFileCopyProtocolProvider,Melbevia.Connect.Core";

                    int localCopyFileProtocolTypeId = AddProtocolProvider(context, localCopyFileProvider);
                    // As with the native provider, any non-negative returned id counts as success.
                    if (localCopyFileProtocolTypeId >= 0) {
                        Log.Info("Default local file copy protocol provider added - Id={0}", localCopyFileProtocolTypeId);
                    } else {
                        throw new InvalidOperationException("Unable to add default local file copy protocol provider");
                    }

                }

            }
            catch (Exception ex) {
                LogException("PopulateDefaultConfigurationData", ex);
                throw ex;
            }
        }

        #endregion

    }
}
