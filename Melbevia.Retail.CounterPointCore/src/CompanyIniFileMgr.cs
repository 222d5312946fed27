using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Melbevia.Retail.CounterPointCore.Platform;
using Melbevia.Retail.CounterPointCore.Platform.Utility;
using Melbevia.Retail.IntegrationAgent;

namespace Melbevia.Retail.CounterPointCore
{
    /// <summary>
    /// This class is used to manage reading and saving the Companies.ini file.
    /// </summary>
    public class CompanyIniFileMgr : FileManager
    {
        public const string COMPANIES_INI_FILENAME = "Companies.ini";
        private const string COMPANIES_SECTION = "Companies";
        private const string CONNECTION_STRING_KEY = "ConnectionString";
        private const string DB_PASSWORD_KEY = "DBPassword";

        private Dictionary<string, IDbConnectionInfo> _companyDict = null;

        /// <summary>
        /// Allows for indexing into the dictionary object which holds
        /// the companies found in the Companies.ini file.
        /// </summary>
        /// <param name="companyAlias">Alias for the desired company's database connection info.</param>
        /// <returns>Database connection information or null if it does not exist.</returns>
        public IDbConnectionInfo this[string companyAlias] {
            get {
                IDbConnectionInfo connectionInfo = null;
                try {
                    if (_companyDict.ContainsKey(companyAlias)) {
                        connectionInfo = _companyDict[companyAlias];
                    }
                }
                catch (Exception e) {
                    LogException("Indexer:", e);
                    connectionInfo = null;
                }
                return connectionInfo;
            }
        }

        /// <summary>
        /// Initializes a new instance of the CompanyIniFileMgr class.
        /// </summary>
        /// <param name="serviceModuleContext">Object used to access resources supplied by the
        /// CP Core service host application.</param>
        public CompanyIniFileMgr(IServiceModuleContext serviceModuleContext) : base(serviceModuleContext) {
            this.FileToMonitor = CompanyIniFileMgr.COMPANIES_INI_FILENAME;
            this._companyDict = new Dictionary<string, IDbConnectionInfo>(StringComparer.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Loads the files contents into objects used to track CounterPoint companies.
        /// </summary>
        /// <param name="fullPath">Full path and filename to the file being monitored.</param>
        protected override void LoadFileContents(string fullPath) {
            IniFileReader iniFileReader = new IniFileReader(fullPath);
            Log.Info("Loading [{0}] file...", fullPath);

            List<string> keyValues = iniFileReader.GetKeys(COMPANIES_SECTION);
            string connectionString = string.Empty;
            string dbPassword = string.Empty;

            foreach (string companyAlias in keyValues) {
                connectionString = iniFileReader.GetValue(companyAlias, CONNECTION_STRING_KEY, string.Empty);
                dbPassword = iniFileReader.GetValue(companyAlias, DB_PASSWORD_KEY, string.Empty);

                this.LoadCompany(companyAlias, connectionString, dbPassword);
            }
            Log.Info("Loaded [{0}] file...", fullPath);

            /*
             * Determine if any company aliases present in the instance variable have been removed
             * from the file and, if so, remove them from the object.
             */
            // First, get the existing company aliases from the dictionary...
            List<string> existingAliases = _companyDict.Select(x => x.Key).ToList();
            // Now, remove company aliases from each list and you will be left with the
            // aliases that have been removed...
            existingAliases.Except(keyValues, StringComparer.CurrentCultureIgnoreCase).ToList().ForEach(x => RemoveCompanyAlias(x));

            Log.Info("The [{0}] file contains {1} companies", fullPath, _companyDict.Count);
        }

        /// <summary>
        /// Removes the specified company from the internal object.
        /// </summary>
        /// <param name="companyAlias">Alias of the company to remove.</param>
        private void RemoveCompanyAlias(string companyAlias) {
            if(true == this._companyDict.Remove(companyAlias)) {
                Log.Debug("Removed [{0}] company alias from list", companyAlias);
            }
        }

        /// <summary>
        /// Loads the specified company into an object used to track CounterPoint companies;
        /// if the company already exists in the object then only the connection infomration
        /// is updated.
        /// </summary>
        /// <param name="companyAlias">Alias of the company to load.</param>
        /// <param name="connectionString">Database connection string for the company.</param>
        /// <param name="dbPassword">Database password for the company.</param>
        private void LoadCompany(string companyAlias, string connectionString, string dbPassword) {
            try {
                if (false == string.IsNullOrEmpty(connectionString)) {
                    // Check to see if the company is already in the internal list.
                    IDbConnectionInfo connectionInfo = this[companyAlias];
                    if (null == connectionInfo) {
                        // Company doesn't exist in the internal list, add it...
                        connectionInfo = new CompanyDbConnectionInfo(this._serviceModuleContext);

                        this._companyDict.Add(companyAlias, connectionInfo);

                        Log.Info("Loaded [{0}] company alias from [{1}]",
                            companyAlias, System.IO.Path.Combine(this.PathToMonitor, this.FileToMonitor));
                    }
                    connectionInfo.Update(companyAlias, connectionString, dbPassword);
                }
                else {
                    // We require that the companies.ini file have a connection string
                    Log.Warn("Unable to add company alias [{0}] - no connection string specified!", companyAlias);
                }
            }
            catch (Exception e) {
                LogException("LoadCompany:", e);
            }
        }

        /// <summary>
        /// Gets the CounterPoint Core Service host application's
        /// logging mechanism; eliminates the need to repeatedly use the longer
        /// pathname (i.e. _serviceModuleContext.GetLogger()).
        /// </summary>
        private IRetailLogger Log {
            get { return this._serviceModuleContext.GetLogger(); }
        }

        /// <summary>
        /// Logs exceptions thrown throughout the code.
        /// </summary>
        /// <param name="message">The message to log.</param>
        /// <param name="exception">The exception to be logged.</param>
        private void LogException(string message, Exception exception) {
            StringBuilder errorBuilder = new StringBuilder(message);

            errorBuilder.Append(" Exception:");
            errorBuilder.Append(exception.Message);

            Exception innerException = exception.InnerException;
            while (null != innerException) {
                errorBuilder.Append(" InnerException:");
                errorBuilder.Append(innerException.Message);
                innerException = innerException.InnerException;
            }

            Log.Error(errorBuilder.ToString());
        }
    }
}
