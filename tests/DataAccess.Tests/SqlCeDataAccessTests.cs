/*
 * Tests the SqlCe data access layer through DataConnectionManager's shared default manager. Each
 * test registers a config with the alias "default-<name>" that points at a new .sdf file, then
 * gets a connection by name, opens it and creates an Item table. Execute, Parameters, Select and
 * SingleRow wrap the accessor calls and turn flat name/value argument lists into parameters.
 * Because the default manager is shared across tests, each test uses its own connection name.
 */
using System;
using System.Data;
using System.IO;
using System.Security.Principal;
using System.Threading;
using System.Transactions;
using Melbevia.Platform.DataAccess;
using Melbevia.Platform.DataAccess.SqlCe;
using Melbevia.Platform.Security;
using Xunit;

public class SqlCeDataAccessTests
{
    // A connection from a SqlCe config (by "<domain>-<name>"), opened on a new database file holding one
    // SQL CE table with an identity column.
    private static IBaseDBConnection OpenConnection(string name)
    {
        // File.Create opens a handle; Close releases it, leaving an empty file in place before the
        // connection opens it.
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".sdf");
        File.Create(file).Close();
        SqlCeDataAccessConfig config = new SqlCeDataAccessConfig();
        // GetConnection(name) below finds this config under "default-<name>" when the thread has
        // no operator domain.
        config.DataAccessAlias = "default-" + name;
        config.FullConnectionString = "Data Source=" + file + ";Max Database Size=4000;";
        DataConnectionManager.GetDefaultManager().LoadConfiguration(config);

        IBaseDBConnection connection = DataConnectionManager.GetDefaultManager().GetConnection(name);
        connection.Open();
        // IDENTITY(1,1) numbers rows from 1 in steps of 1, so the first insert gets ItemId 1 and
        // the second gets 2.
        Execute(connection, "CREATE TABLE [Item] ([ItemId] int IDENTITY(1,1) NOT NULL PRIMARY KEY, [Name] nvarchar(50) NULL, " +
            "[Ref] uniqueidentifier NULL, [Stamp] datetime NOT NULL)");
        return connection;
    }

    /// <summary>
    /// Returns the number of rows the statement affected.
    /// </summary>
    private static int Execute(IBaseDBConnection connection, string sql, params object[] nameValues)
    {
        return connection.DataAccessor.ExecuteNonQuery(connection, CommandType.Text, sql, Parameters(connection, nameValues));
    }

    /// <summary>
    /// nameValues alternates names and values; an odd count throws IndexOutOfRangeException when it
    /// reads nameValues[i + 1]. No arguments means no parameters are added.
    /// </summary>
    private static IDataParameter[] Parameters(IBaseDBConnection connection, params object[] nameValues)
    {
        IDataParameterManager parameters = connection.DataAccessor.GetParameterManager();
        for (int i = 0; i < nameValues.Length; i += 2)
        {
            parameters.Add((string) nameValues[i], nameValues[i + 1]);
        }
        return parameters.GetParameters();
    }

    private static DataTable Select(IBaseDBConnection connection, string sql, params object[] nameValues)
    {
        DataSet dataSet = new DataSet();
        // The result table is mapped to the name "Item", so it is found by that name whatever the
        // query selects.
        connection.DataAccessor.FillDataset(connection, CommandType.Text, sql, dataSet, new[] { "Item" }, Parameters(connection, nameValues));
        return dataSet.Tables["Item"];
    }

    /// <summary>
    /// Fails the test unless the table has exactly one row.
    /// </summary>
    private static DataRow SingleRow(DataTable table)
    {
        Assert.Equal(1, table.Rows.Count);
        return table.Rows[0];
    }

    // Through DataConnectionManager and SqlCeDataAccessor, rows are inserted, read back, updated and
    // deleted in a transaction on the SQLite file; a rolled-back transaction leaves no row.
    [Fact]
    public void SqlCeConnectionWritesAndReadsRowsInTransactions()
    {
        using (IBaseDBConnection connection = OpenConnection("SqlCeJob"))
        {
            Assert.IsType<SqlCeDataAccessor>(connection.DataAccessor);

            // Both inserts, the update and the delete run in one explicit transaction that is
            // committed below.
            connection.BeginTransaction();
            Execute(connection, "INSERT INTO [Item] ([Name], [Stamp]) VALUES (@Name, GETDATE())", "@Name", "first");
            Execute(connection, "INSERT INTO [Item] ([Name], [Stamp]) VALUES (@Name, GETDATE())", "@Name", "second");
            // ItemId 1 is the "first" row, so exactly one row is renamed.
            Assert.Equal(1, Execute(connection, "UPDATE [Item] SET [Name] = @Name WHERE [ItemId] = @ItemId", "@Name", "renamed", "@ItemId", 1));
            // Removes "second" (ItemId 2) and leaves only the renamed row.
            Assert.Equal(1, Execute(connection, "DELETE FROM [Item] WHERE [Name] = @Name", "@Name", "second"));
            connection.Commit();

            DataTable rows = Select(connection, "SELECT [ItemId], [Name], [Stamp] FROM [Item]");
            Assert.Equal(1, rows.Rows.Count);
            // The identity column must come back as a boxed int for this cast.
            Assert.Equal(1, (int) rows.Rows[0]["ItemId"]);
            Assert.Equal("renamed", rows.Rows[0]["Name"]);
            // GETDATE() stamped the row, so it falls within the last minute of local time.
            Assert.InRange((DateTime) rows.Rows[0]["Stamp"], DateTime.Now.AddMinutes(-1), DateTime.Now);

            connection.BeginTransaction();
            Execute(connection, "INSERT INTO [Item] ([Name], [Stamp]) VALUES (@Name, GETDATE())", "@Name", "undone");
            connection.Rollback();
            // Rollback discards the insert, so the lookup finds no "undone" row.
            Assert.Equal(0, Select(connection, "SELECT [Name] FROM [Item] WHERE [Name] = @Name", "@Name", "undone").Rows.Count);
        }
    }

    // The SqlCe persistence classes open the connection in a TransactionScope: it commits with the scope.
    [Fact]
    public void ConnectionOpenedInATransactionScopeFollowsTheScope()
    {
        using (IBaseDBConnection connection = OpenConnection("SqlCeScope"))
        {
            // Closed first, so each Open below happens inside a scope and takes part in it.
            connection.Close();
            // The false pass disposes its scope without Complete, which rolls back "undone"; the
            // true pass completes and keeps its row.
            foreach (bool complete in new[] { false, true })
            {
                using (TransactionScope scope = new TransactionScope())
                {
                    connection.Open();
                    Execute(connection, "INSERT INTO [Item] ([Name], [Stamp]) VALUES (@Name, GETDATE())", "@Name", complete ? "kept" : "undone");
                    if (complete)
                    {
                        scope.Complete();
                    }
                }
                connection.Close();
            }
            // SingleRow also proves that the "undone" insert left no row.
            Assert.Equal("kept", SingleRow(Select(connection, "SELECT [Name] FROM [Item]"))["Name"]);
        }
    }

    // The SQL Server forms that 011's SqlCe persistence classes send: @@IDENTITY after an insert, COUNT(*)
    // read as int, TOP(1), DELETE without FROM.
    [Fact]
    public void IdentityCountTopAndDeleteRunAsInSqlCe()
    {
        using (IBaseDBConnection connection = OpenConnection("SqlCeForms"))
        {
            SqlCeDataAccessor accessor = (SqlCeDataAccessor) connection.DataAccessor;
            Execute(connection, "INSERT INTO [Item] ([Name], [Stamp]) VALUES ('a', GETDATE())");
            Execute(connection, "INSERT INTO [Item] ([Name], [Stamp]) VALUES ('b', GETDATE())");
            // After two inserts the last identity is 2; comparing strings avoids depending on the
            // numeric type returned.
            Assert.Equal("2", accessor.ExecuteScalar(connection, CommandType.Text, "SELECT @@IDENTITY").ToString());

            // The cast to int? needs the scalar boxed as int; any other numeric type makes it
            // throw.
            int? count = (int?) accessor.ExecuteScalar(connection, CommandType.Text, "SELECT COUNT(*) FROM [Item] WHERE [Name] <> @Name", Parameters(connection, "@Name", "x"));
            // Neither "a" nor "b" equals "x", so both rows count.
            Assert.Equal(2, count);

            // The trailing semicolon must be accepted; descending order puts ItemId 2, "b", first.
            DataTable top = Select(connection, "SELECT TOP(1) [Name] FROM [Item] ORDER BY [ItemId] DESC;");
            Assert.Equal("b", SingleRow(top)["Name"]);

            // DELETE without FROM, with extra spaces and a line break, removes ItemId 1, "a".
            Execute(connection, "DELETE  [Item]\r\n WHERE  [ItemId] = @ItemId", "@ItemId", 1);
            Assert.Equal("b", SingleRow(Select(connection, "SELECT [Name] FROM [Item]"))["Name"]);
        }
    }

    // Purge and package look-ups: GETDATE() - n is n days back, a Guid column matches the Guid's string,
    // a null parameter stores NULL.
    [Fact]
    public void DatesGuidsAndNullsCompareAsInSqlCe()
    {
        using (IBaseDBConnection connection = OpenConnection("SqlCeValues"))
        {
            Guid reference = Guid.NewGuid();
            // This row is stamped three days back, with a Guid in Ref.
            Execute(connection, "INSERT INTO [Item] ([Name], [Ref], [Stamp]) VALUES (@Name, @Ref, @Stamp)", "@Name", "old", "@Ref", reference, "@Stamp", DateTime.Now.AddDays(-3));
            // Null parameter values must store NULL in Name and Ref.
            Execute(connection, "INSERT INTO [Item] ([Name], [Ref], [Stamp]) VALUES (@Name, @Ref, GETDATE())", "@Name", null, "@Ref", null);

            // GETDATE() - 2 is two days back: the three-day-old row is older than that, and the
            // new row is not.
            DataTable old = Select(connection, "SELECT [Name], [Ref] FROM [Item] WHERE [Stamp] < (GETDATE() - 2)");
            Assert.Equal(reference, (Guid) SingleRow(old)["Ref"]);
            // The Guid column must match the Guid's string form passed as a parameter.
            Assert.Single(Select(connection, "SELECT [Name] FROM [Item] WHERE [Ref] = @Ref", "@Ref", reference.ToString()).Rows);
            // The row stamped now is the one stored with a NULL Name.
            Assert.True(SingleRow(Select(connection, "SELECT [Name] FROM [Item] WHERE [Stamp] > (GETDATE() - 2)")).IsNull("Name"));
        }
    }

    // SqlPersistenceContext asks for "IxsaVan", then "default": the alias is "<domain>-<name>", the domain is
    // the thread operator's, and a name without a config gives null.
    [Fact]
    public void ConnectionAliasTakesTheOperatorDomain()
    {
        DataConnectionManager manager = DataConnectionManager.GetDefaultManager();
        SqlCeDataAccessConfig config = new SqlCeDataAccessConfig();
        config.DataAccessAlias = "store7-Alias";
        manager.LoadConfiguration(config);
        // With no operator on the thread, the lookup uses "default-Alias", which has no config, so
        // it returns null.
        Assert.Null(manager.GetConnection("Alias"));

        // Thread.CurrentPrincipal is thread state, so the old principal is put back in the finally
        // block for later tests on this thread.
        IPrincipal previous = Thread.CurrentPrincipal;
        OperatorIdentity identity = new OperatorIdentity(null);
        identity.DomainAlias = "store7";
        Thread.CurrentPrincipal = new GenericPrincipal(identity, new string[0]);
        try
        {
            // With domain "store7" the lookup uses "store7-Alias"; the connection is returned
            // unopened, so the config needs no connection string here.
            Assert.IsType<SqlCeDBConnection>(manager.GetConnection("Alias"));
        }
        finally
        {
            Thread.CurrentPrincipal = previous;
        }
    }

    // The default manager starts with the configs of the application's DataConnectionManager section.
    [Fact]
    public void DefaultManagerLoadsConfigsFromTheConfigFile()
    {
        // Depends on the test assembly's configuration file declaring "default-Configured".
        DataAccessConfig config = DataConnectionManager.GetDefaultManager().GetConfig("default-Configured");
        Assert.IsType<SqlCeDataAccessConfig>(config);
        Assert.Equal("Data Source=Configured.sdf", config.FullConnectionString);
    }
}
