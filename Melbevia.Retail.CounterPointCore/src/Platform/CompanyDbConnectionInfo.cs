/*
 * Keeps a company's connection settings in a DbConnectionStringBuilder that Update replaces,
 * folding in the password. ConnectionString hands out a copy with the application name added, and
 * DatabaseName and DatabaseServer each accept either of two key synonyms. Before Update runs, the
 * builder is empty, so all three return empty strings and Initialized is false.
 */
using System.Data.Common;
using Melbevia.Retail.IntegrationAgent;

namespace Melbevia.Retail.CounterPointCore.Platform
{
    /// <summary>
    /// Database connection information for a company, from its section of Companies.ini
    /// (ConnectionString, DBPassword)
    /// </summary>
    public class CompanyDbConnectionInfo : IDbConnectionInfo
    {
        private readonly IServiceModuleContext _serviceModuleContext;
        /// <summary>
        /// Starts empty, and Update swaps in a new builder rather than editing this one.
        /// </summary>
        private DbConnectionStringBuilder _builder = new DbConnectionStringBuilder();

        public CompanyDbConnectionInfo(IServiceModuleContext serviceModuleContext)
        {
            _serviceModuleContext = serviceModuleContext;
        }

        public string ApplicationName { get; set; }

        /// <summary>
        /// The company's connection string with its password (and the application name, if set)
        /// </summary>
        public string ConnectionString
        {
            get
            {
                // This works on a copy, so adding Application Name never changes _builder and
                // repeated reads do not pile up the key.
                var builder = new DbConnectionStringBuilder { ConnectionString = _builder.ConnectionString };
                if (!string.IsNullOrEmpty(ApplicationName))
                {
                    // The indexer overwrites an Application Name already present in the stored
                    // string.
                    builder["Application Name"] = ApplicationName;
                }
                return builder.ConnectionString;
            }
        }

        public string DatabaseName
        {
            get { return GetValue("Initial Catalog", "Database"); }
        }

        public string DatabaseServer
        {
            get { return GetValue("Data Source", "Server"); }
        }

        public bool Initialized { get; set; }

        /// <summary>
        /// Updates the connection information
        /// </summary>
        /// <param name="companyAlias"></param>
        /// <param name="connectionString"></param>
        /// <param name="dbPassword"></param>
        public void Update(string companyAlias, string connectionString, string dbPassword)
        {
            // Assigning ConnectionString parses the text, so a malformed string throws here,
            // before _builder or Initialized change.
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            // A null or empty dbPassword keeps whatever Password the connection string already
            // holds.
            if (!string.IsNullOrEmpty(dbPassword))
            {
                builder["Password"] = dbPassword;
            }
            _builder = builder;
            Initialized = true;

            _serviceModuleContext.GetLogger().Debug("Updated database connection info for company [{0}] - server [{1}], database [{2}]", companyAlias, DatabaseServer, DatabaseName);
        }

        private string GetValue(params string[] keys)
        {
            object value;
            foreach (var key in keys)
            {
                // Keys are tried in order and the first one present wins, with case-insensitive
                // lookup. A string holding both Data Source and Server returns the Data Source
                // value, and one holding neither yields string.Empty.
                if (_builder.TryGetValue(key, out value))
                {
                    return value.ToString();
                }
            }
            return string.Empty;
        }
    }
}
