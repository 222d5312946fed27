/*
 * Builds and caches the connection strings for the agent's local SQL Server Compact database, and
 * creates the database file on demand by copying a copy held as a resource in the executing
 * assembly. The ADO string points Data Source at IntegrationAgent.sdf in the configured data
 * directory. The Entity Framework string wraps that same ADO string with the model's metadata
 * resources and the provider name. VerifyDatabase reports readiness as a bool instead of throwing,
 * so callers decide what to do when it returns false.
 */
namespace Melbevia.Retail.IntegrationAgent.Runtime.DataModel
{
    using System;
    using System.Data.EntityClient;
    using System.IO;
    using System.Reflection;
    using Melbevia.Retail.IntegrationAgent.Platform;

    internal class DatabaseManager : IDatabaseManager
    {
        public DatabaseManager(IGlobalContext globalContext, IFileHelper fileHelper)
        {
            _globalContext = globalContext;
            _fileHelper = fileHelper;
        }

        public string EntityFrameworkConnectionString
        {
            get
            {
                // Built on first read and then reused by this instance, so a data directory
                // changed after the first read does not reach this value.
                if (_entityFrameworkConnectionString == null)
                    _entityFrameworkConnectionString = GetEfConnectionString();

                return _entityFrameworkConnectionString;
            }
        }

        private string GetEfConnectionString()
        {
            var connectionBuilder = new EntityConnectionStringBuilder();

            connectionBuilder.Metadata = "res://*/Data Access.IntegrationAgent.csdl|" +
                                         "res://*/Data Access.IntegrationAgent.ssdl|" +
                                         "res://*/Data Access.IntegrationAgent.msl";

            connectionBuilder.Provider = "System.Data.SqlServerCe.3.5";

            // Reading AdoConnectionString here also fills its cache, so both strings always name
            // the same Data Source path.
            connectionBuilder.ProviderConnectionString = AdoConnectionString;

            return connectionBuilder.ConnectionString;
        }

        public string AdoConnectionString
        {
            get
            {
                if (_adoConnectionString == null)
                    _adoConnectionString = GetAdoConnectionString();

                return _adoConnectionString;
            }
        }

        private string GetAdoConnectionString()
        {
            // For a data directory D:\Agent\Data this gives "Data
            // Source=D:\Agent\Data\IntegrationAgent.sdf;Max Database Size=4000;".
            string connectString =
                String.Format("Data Source={0};" +
                              "Max Database Size={1};", DbPathFileName, MAX_SQL_CE_DB_SIZE);

            return connectString;
        }

        private string DbPathFileName
        {
            get
            {
                return Path.Combine(_globalContext.DirectoryConfig.DataDirectory,
                                    DatabaseFileName);
            }
        }

        public bool VerifyDatabase()
        {
            bool databaseReady = false;

            try
            {
                // An existing file counts as ready and its content is not checked; only a missing
                // file leads to the copy below.
                if (!_fileHelper.Exists(DbPathFileName))
                {
                    Log.Info("Creating Integration Agent database [{0}].", DbPathFileName);

                    string resource = typeof (AgentRuntimeApp).Namespace + ".Data_Access.IntegrationAgent.sdf";

                    using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource))
                    {
                        if (stream != null)
                        {
                            // The whole resource is read into one buffer in a single call, with
                            // its length cast to int.
                            var data = new BinaryReader(stream).ReadBytes((int) stream.Length);

                            IDirectoryHelper dirHelper = new DirectoryHelper();

                            // The directory is created before the write, so the write does not
                            // fail on a new machine where the data folder is missing.
                            if (!dirHelper.Exists(_globalContext.DirectoryConfig.DataDirectory))
                                dirHelper.CreateDirectory(_globalContext.DirectoryConfig.DataDirectory);

                            _fileHelper.WriteByteArrayToFile(data, DbPathFileName);

                            databaseReady = true;
                        }
                        else
                        {
                            Log.Error("Unable to create database - could not find embedded resource [{0}]", resource);
                        }
                    }
                }
                else
                {
                    Log.Debug("Integration Agent database [{0}] already exists.", DbPathFileName);
                    databaseReady = true;
                }
            }
            catch (Exception e)
            {
                // Any exception, including an I/O failure partway through the copy, is logged and
                // turned into false rather than rethrown.
                Log.LogException("VerifyDatabase", e);
                databaseReady = false;
            }

            return databaseReady;
        }

        private static ILogger Log
        {
            get
            {
                // The logger is static, so all instances share one logger, fetched from the
                // factory on first use.
                if (_logger == null)
                    _logger = LoggingFactory.GetLogger();

                return _logger;
            }
        }

        private IGlobalContext _globalContext;
        private IFileHelper _fileHelper;
        private const string DatabaseFileName = "IntegrationAgent.sdf";

        private const int MAX_SQL_CE_DB_SIZE = 4000;

        private string _entityFrameworkConnectionString;
        private string _adoConnectionString;

        private static ILogger _logger;
    }
}
