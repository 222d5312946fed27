/*
 * Checks that the agent's entity model writes and reads a SQL Server Compact database laid out by
 * the RC* schema script. Each test instance creates its own temporary .sdf file, builds the tables
 * by running RCTables.sql statement by statement, and seeds one sender and two package types.
 * Execute runs raw SQL on a new connection per call, for seeding and for checking stored columns;
 * OpenEntities opens an Entity Framework context over the same file. The test writes a row through
 * the entities, checks it with raw SQL, then reads it back through the pending-package query.
 */
using System;
using System.Data.EntityClient;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using Melbevia.Connect;
using Melbevia.Retail.IntegrationAgent.Runtime.DataModel;
using Xunit;

public class AgentDataTests
{
    /// <summary>
    /// The "N" format is 32 hex digits without hyphens, giving each test instance a separate
    /// database file.
    /// </summary>
    private readonly string m_File = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".sdf");

    // A database as Connect creates it (its RC* schema), with a sender and the package types "UpdatePackage" (1)
    // and "OrderExport" (2)
    public AgentDataTests()
    {
        // Close releases the handle that File.Create keeps open, so the connections that follow
        // can open the file.
        File.Create(m_File).Close();
        // Splitting at every ';' requires that no statement in the script has a semicolon inside a
        // literal; "A;B;" yields "A", "B" and "", and the empty piece is skipped below.
        foreach (string statement in File.ReadAllText("RCTables.sql").Split(';'))
        {
            if (statement.Trim().Length > 0)
            {
                Execute(statement);
            }
        }
        // The sender's id is given explicitly; the package types get identity ids in insert order,
        // so "UpdatePackage" is 1, which the raw check in the test expects.
        Execute("INSERT INTO [RCSender] ([id], [SenderId], [Name], [LastModifiedTimeStamp]) VALUES (1, 'SITE-0042', 'Store 42', GETDATE())");
        Execute("INSERT INTO [RCPackageType] ([Name], [IsCompressionEnabled]) VALUES ('UpdatePackage', 0)");
        Execute("INSERT INTO [RCPackageType] ([Name], [IsCompressionEnabled]) VALUES ('OrderExport', 0)");
    }

    private object Execute(string sql, params object[] nameValues)
    {
        using (SqlCeConnection connection = new SqlCeConnection("Data Source=" + m_File))
        using (SqlCeCommand command = (SqlCeCommand) connection.CreateCommand())
        {
            connection.Open();
            command.CommandText = sql;
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                command.Parameters.Add(new SqlCeParameter { ParameterName = (string) nameValues[i], Value = nameValues[i + 1] });
            }
            return command.ExecuteScalar();
        }
    }

    private IntegrationAgentEntities OpenEntities()
    {
        EntityConnectionStringBuilder builder = new EntityConnectionStringBuilder();
        builder.Metadata = "res://*/Data Access.IntegrationAgent.csdl|res://*/Data Access.IntegrationAgent.ssdl|res://*/Data Access.IntegrationAgent.msl";
        builder.Provider = "System.Data.SqlServerCe.3.5";
        // Max Database Size is in megabytes.
        builder.ProviderConnectionString = "Data Source=" + m_File + ";Max Database Size=4000;";
        return new IntegrationAgentEntities(builder.ConnectionString);
    }

    // IncomingPackageManager.CheckIncomingPackages' query
    private static IQueryable<Package> PendingPackages(IntegrationAgentEntities entities)
    {
        // Only New rows, oldest LastModifiedTimeStamp first; a null RetryCount becomes 0 and a
        // null LastModifiedTimeStamp becomes DateTime.MinValue.
        return from o in entities.RCPackageInbounds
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
    }

    // E: the Updater reads its sender id and queues a downloaded update package as an inbound package of type
    // "UpdatePackage" (UpdaterServiceModule.SetSenderId and AddRCPackageInboundsEntry); the agent's poll then
    // hands it out
    [Fact]
    public void QueuedUpdatePackageIsStoredAndThenPending()
    {
        Guid packageId = Guid.NewGuid();
        using (IntegrationAgentEntities entities = OpenEntities())
        {
            Assert.Equal("SITE-0042", entities.RCSenders.FirstOrDefault().SenderId);

            // Status is stored as the number of ReceiptResponseStatus.Queued, and the pending
            // query filters on PackageStatusType.New; the row is found only because both have the
            // same value.
            entities.RCPackageInbounds.AddObject(new RCPackageInbound()
            {
                PackageId = packageId,
                SenderId = "MelbeviaHost",
                PackageTypeId = entities.RCPackageTypes.First(o => o.Name == "UpdatePackage").PackageTypeId,
                PayloadTypeId = (int)PayloadType.URI,
                PayloadPath = "/base/Packages/Inbox/Update.zip",
                ReceiptId = Guid.NewGuid(),
                Status = (int)ReceiptResponseStatus.Queued,
                IsSystemPackage = false,
                RetryCount = 0,
                IsCompressed = false,
                CompressedPayloadSize = 0,
                UncompressedPayloadSize = 0,
                DispatchTimeStamp = DateTime.Now,
                LastModifiedTimeStamp = DateTime.Now
            });
            entities.SaveChanges();
        }

        // The (int) unbox needs the column to come back as int; this confirms the id looked up
        // through the entities is the one stored.
        Assert.Equal(1, (int) Execute("SELECT [PackageTypeId] FROM [RCPackageInbound] WHERE [PackageId] = @id", "@id", packageId));
        using (IntegrationAgentEntities entities = OpenEntities())
        {
            // Single needs exactly one New row; the fresh per-instance database makes this one the
            // only one.
            Package package = PendingPackages(entities).Single();
            Assert.Equal(packageId, package.PackageId);
            Assert.Equal("UpdatePackage", package.PackageTypeName);
            Assert.Equal("/base/Packages/Inbox/Update.zip", package.PayloadPath);
        }
    }
}
