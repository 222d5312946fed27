using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;
using Melbevia.Retail.CounterPointCore.Platform;
using Melbevia.Retail.CounterPointCore.Platform.Utility;
using Microsoft.Win32;
using System.ServiceModel;
using Melbevia.Retail.CounterPointCoreServiceApplication.IntegrationAgentServiceReference;
using Melbevia.Retail.IntegrationAgent;

namespace Melbevia.Retail.CounterPointCore
{
    internal class CompaniesXmlFileGenerator
    {
        IServiceModuleContext _serviceModuleContext = null;
        string _topLevelDir;
        string _companyAlias;
        Dictionary<string, bool> _features;
        string _integrationAgentWebServiceUri;

        /// <summary>
        /// Initializes a new instance of the CompaniesXmlFileGenerator class.
        /// </summary>
        /// <param name="serviceModuleContext">Object used to access resources supplied by the
        /// CP Core Agent service host application.</param>
        /// <param name="integrationAgentWebServiceUri">URI to the Integration Agent web service.</param>
        public CompaniesXmlFileGenerator(IServiceModuleContext serviceModuleContext
            , string integrationAgentWebServiceUri) {

            this._serviceModuleContext = serviceModuleContext;
            this._integrationAgentWebServiceUri = integrationAgentWebServiceUri;
            this._features = new Dictionary<string, bool>();
        }

        /// <summary>
        /// Gets the pathname to the HostedApps folder by determining whether the OS is
        /// a 32-bit OS or a 64-bit OS.
        /// </summary>
        private string HostedAppsDir {
            get {
                if(!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("ProgramFiles(x86)"))) {
                    return Path.Combine(Environment.GetEnvironmentVariable("ProgramFiles(x86)"), @"Melbevia Systems\CounterPoint\HostedApps");
                }
                else {
                    return Path.Combine(Environment.GetEnvironmentVariable("ProgramFiles"), @"Melbevia Systems\CounterPoint\HostedApps");
                }
            }

        }

        /// <summary>
        /// Gets the pathname to the 840 Server's bin folder by determining whether the OS is
        /// a 32-bit OS or a 64-bit OS and checking the registry for the install location.
        /// </summary>
        private string CPSQL840BinDir {
            get {
                string regKeyName;
                if(!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("ProgramFiles(x86)"))) {
                    regKeyName = @"SOFTWARE\Wow6432Node\Jaldato\CounterPoint\8.0";
                }
                else {
                    regKeyName = @"SOFTWARE\Jaldato\CounterPoint\8.0";
                }
                string installDir = GetValueFromRegistry(regKeyName, "InstallPath", string.Empty);
                if(installDir.EndsWith("Station", StringComparison.InvariantCultureIgnoreCase)) {
                    installDir = installDir.Remove(installDir.LastIndexOf('-')).TrimEnd();
                }
                return Path.Combine(installDir, "Bin");
            }
        }

        /// <summary>
        /// Gets the full path and filename of the Companies.xml file this object
        /// manages.
        /// </summary>
        private string CompaniesXmlFileNameAndPath {
            get { return Path.Combine(this._serviceModuleContext.AppContext.ServiceAppBinDirectory, 
                "Companies.xml"); }
        }

        /// <summary>
        /// Generates the companies xml file by determining if the configuration information
        /// is found within the CounterPoint 8.5.x HostedServiceAppSetting file.
        /// </summary>
        /// <param name="fileHelper">The file helper.</param>
        public void GenerateCompaniesXml(IFileHelper fileHelper) {
            try {
                /*
                 * Check to see if HostedServiceSettings.AppSettings file exists - determines whether
                 * this is upgrading from 8.5.x
                 */
                string appSettingsFileNameAndPath = Path.Combine(HostedAppsDir,
                    "HostedServiceAppSettings.config");

                if(fileHelper.Exists(appSettingsFileNameAndPath)) {
                    // Can attempt to read the appSettings values into the file...
                    GenerateFileFromAppSettings(fileHelper, appSettingsFileNameAndPath);
                }
                else {
                    /*
                     * Missing file - need to check for 8.4.x...        
                     */
                    Log.Info("The [{0}] file doesn't exist - assuming this is a new install on an 8.4.x system...", appSettingsFileNameAndPath);

                    // Check to see if CPSQL 840 app config file exists - determines whether
                    // this is upgrading from 8.4.x
                    string appStationConfigFileNameAndPath = Path.Combine(CPSQL840BinDir, "CpSvcs.exe.config");
                    if(fileHelper.Exists(appStationConfigFileNameAndPath)) {
                        // Can attempt to read the app config values into the file...
                        GenerateFileFromAppConfig(fileHelper, appStationConfigFileNameAndPath);
                    }
                    else {
                        Log.Info("The [{0}] file doesn't exist - cannot extract values from 8.4.x configuration.", "CpSvcs.exe.config");
                    }
                }

                // Get the features installed for the configured company
                GetFeaturesForCompany();

                // Create the Comapnies.xml file with the values determined above...
                CreateConfigFile(CompaniesXmlFileNameAndPath, _topLevelDir
                    , _companyAlias);

            }
            catch(Exception e) {
                LogException("GenerateCompaniesXml:", e);
            }
        }

        /// <summary>
        /// Generates a file based on the data found in the CounterPoint 8.5 HostedServiceAppSettings file.
        /// </summary>
        /// <param name="fileHelper">The file helper.</param>
        /// <param name="appSettingsFileNameAndPath">The app settings file name and path.</param>
        private void GenerateFileFromAppSettings(IFileHelper fileHelper, string appSettingsFileNameAndPath) {
            try {
                Log.Info("Attempting to migrate values from [{0}] file...", appSettingsFileNameAndPath);

                // Load the config file...
                XElement rootElem = fileHelper.LoadXmlFile(appSettingsFileNameAndPath);

                // Get the appSettings element 
                IEnumerable<XElement> appSettingsElem = rootElem.Elements("add")
                    .Select(x => x);
                if(appSettingsElem.Count() > 0) {
                    this._topLevelDir = appSettingsElem
                        .SingleOrDefault(x => x.Attribute("key").Value == "topLevelDir")
                        .Attribute("value").Value;
                    this._companyAlias = appSettingsElem
                        .SingleOrDefault(x => x.Attribute("key").Value == "companyAlias")
                        .Attribute("value").Value;

                    Log.Info("Extracted values from [{0}] file - [TopLevelDir={1}] [CompanyAlias={2}]", appSettingsFileNameAndPath, this._topLevelDir,
                        this._companyAlias);
                }
                else {
                    Log.Warn("<{0}> tag specified, but does not contain any <{1}> elements!", "appSettings", "add");
                }
            }
            catch(Exception e) {
                LogException("GenerateFileFromAppSettings:", e);
            }
        }

        /// <summary>
        /// Generates an XML file based on 8.4.7 hosted service config file.
        /// </summary>
        /// <param name="fileHelper">The file helper.</param>
        /// <param name="appConfigFileNameAndPath">The app config file name and path.</param>
        private void GenerateFileFromAppConfig(IFileHelper fileHelper, string appConfigFileNameAndPath) {
            try {
                Log.Info("Attempting to migrate values from [{0}] file...", appConfigFileNameAndPath);

                // Load the config file...
                XElement rootElem = fileHelper.LoadXmlFile(appConfigFileNameAndPath);

                // Get the CoreServiceConfig element 
                XElement coreServiceConfigElem = rootElem.XPathSelectElement("./CoreServiceConfig");

                _companyAlias = coreServiceConfigElem.Attribute("CompanyAlias").Value;

                // Replace the trailing "Bin" directory with "TopLevel" to get
                // the Top Level Directory
                string currentBinDir = Path.GetDirectoryName(appConfigFileNameAndPath);

                if(currentBinDir.EndsWith("Bin", StringComparison.InvariantCultureIgnoreCase)) {
                    int binLoc = currentBinDir.LastIndexOf("Bin", StringComparison.InvariantCultureIgnoreCase);
                    
                    _topLevelDir = currentBinDir.Remove(binLoc).Insert(binLoc, "TopLevel");
                }

                Log.Info("Extracted values from [{0}] file - [TopLevelDir={1}] [CompanyAlias={2}]", appConfigFileNameAndPath, _topLevelDir,
                    _companyAlias);
            }
            catch(Exception e) {
                LogException("GenerateFileFromAppConfig:", e);
            }
        }

        /// <summary>
        /// Gets the features for company.
        /// </summary>
        private void GetFeaturesForCompany() {
            try {
                using(IntegrationAgentSoapClient webSvcClient = CreateWebServiceClient()) {
                    string serialNumber = this.GetSerialNumber();
                    _features.Add("CustomerConnect", IsProductRegistered(webSvcClient, serialNumber, "CC"));
                    _features.Add("SmartAlerts", IsProductRegistered(webSvcClient, serialNumber, "SA"));
                    _features.Add("NROIntegration", IsProductRegistered(webSvcClient, serialNumber, "NRO"));
                }
            }
            catch(Exception e) {
                LogException("GetFeaturesForCompany:", e);
            }
        }

        /// <summary>
        /// Creates the web service client.
        /// </summary>
        /// <returns>A reference to the IntegrationAgentSoapClient if successful; otherwise, null</returns>
        private IntegrationAgentSoapClient CreateWebServiceClient() {
            IntegrationAgentSoapClient webSvcClient = null;

            try {
                BasicHttpBinding httpBinding = new BasicHttpBinding();
                EndpointAddress endpointAddress = new EndpointAddress(this._integrationAgentWebServiceUri);

                webSvcClient = new IntegrationAgentSoapClient(
                        httpBinding, endpointAddress);

            }
            catch(Exception e) {
                LogException("CreateWebServiceClient:", e);
                webSvcClient = null;
            }

            return webSvcClient;
        }

        /// <summary>
        /// Gets the serial number read from the CP Core/Station Registration.ini file.
        /// </summary>
        /// <returns>Product serial number.</returns>
        private string GetSerialNumber() {
            string serialNumber = string.Empty;
            try {
                if(!string.IsNullOrEmpty(this._topLevelDir)) {
                    IniFileReader iniFileReader = new IniFileReader(
                        Path.Combine(this._topLevelDir, "Registration.ini"));
                    serialNumber = iniFileReader.GetValue("Registration", "SerialNumber", string.Empty);
                }
            }
            catch(Exception e) {
                LogException("GetSerialNumber:", e);
            }
            return serialNumber;
        }

        /// <summary>
        /// Calls the web service to determine if the specified product is registered. 
        /// </summary>
        /// <param name="webSvcClient">Reference to the web service client connection.</param>
        /// <param name="serialNumber">Serial number of the product.</param>
        /// <param name="featureCode">Feature code of the product.</param>
        /// <returns>A value of true if the product is registered; otherwise, false.</returns>
        private bool IsProductRegistered(IntegrationAgentSoapClient webSvcClient
            , string serialNumber
            , string featureCode) {
            bool productRegistered = false;
            try {
                int isRegistered = webSvcClient.IsProductRegistered(serialNumber, featureCode);
                productRegistered = (1 == isRegistered);
            }
            catch(Exception e) {
                LogException("IsProductRegistered:", e);
                productRegistered = false;
            }
            return productRegistered;
        }

        private string GetValueFromRegistry(string regKeyName, string regValueName
            , string defaultRegValueData) {
            try {
                string regValueData = defaultRegValueData;

                RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regKeyName);
                if(null != key) {
                    object objValue = key.GetValue(regValueName, regValueData);

                    if(null != objValue &&
                        !string.IsNullOrEmpty(System.Convert.ToString(objValue)))
                        regValueData = System.Convert.ToString(objValue);

                    key.Close();
                }
                return regValueData;
            }
            catch(Exception exc) {
                this.Log.Error("GetValueFromRegistry: Exception: {0}", exc.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// Creates the companies.xml file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="topLevelDir">The top level dir.</param>
        /// <param name="companyAlias">The company alias.</param>
        private void CreateConfigFile(string fileName
            , string topLevelDir, string companyAlias) {

            try {
                if(string.IsNullOrEmpty(fileName)) {
                    throw new ArgumentNullException("fileName", "The fileName parameter cannot be null!");
                }
                if(string.IsNullOrEmpty(topLevelDir)) {
                    throw new ArgumentNullException("topLevelDir", "The topLevelDir parameter cannot be null!");
                }
                if(string.IsNullOrEmpty(companyAlias)) {
                    throw new ArgumentNullException("companyAlias", "The companyAlias parameter cannot be null!");
                }

                // <TopLevelDirectories>
                //     <TopLevelDir Path="">
                //         <Companies>
                //             <Company Alias="0517">
                //             </Company>
                //         </Companies>
                //     </TopLevelDir>
                // </TopLevelDirectories>

                XElement tldElem = new XElement("TopLevelDirectories");

                XElement tldDirElem = new XElement("TopLevelDir");
                tldDirElem.Add(new XAttribute("Path", topLevelDir));
                tldDirElem.Add(new XAttribute("Type", 0));

                // <Companies>
                //     <Company Alias="0517">
                //     </Company>
                // </Companies>
                XElement companiesElem = new XElement("Companies");
                XElement companyElem = new XElement("Company");
                companyElem.Add(new XAttribute("Alias", companyAlias));

                foreach(KeyValuePair<string, bool> kvp in _features) {
                    companyElem.Add(new XAttribute(kvp.Key, kvp.Value));
                }

                companiesElem.Add(companyElem);
                tldDirElem.Add(companiesElem);

                tldElem.Add(tldDirElem);

                tldElem.Save(fileName);
            }
            catch(Exception e) {
                LogException("CreateConfigFile:", e);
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
            while(null != innerException) {
                errorBuilder.Append(" InnerException:");
                errorBuilder.Append(innerException.Message);
                innerException = innerException.InnerException;
            }

            Log.Error(errorBuilder.ToString());
        }
    }
}
