/*
 * Finds store data directories on the machine, picks a default directory and company, and writes
 * the chosen pair with its add-on flags to the companies XML. Initialize first attaches the change
 * handlers. It then scans the drive this tool runs from and each 8.4 instance folder for
 * directories holding both ini files, and reads defaults from a hosted-apps settings file or,
 * without it, from the 8.4 registry and service config. Last, it selects a directory. Selecting a
 * directory raises a change that refills Companies and picks a company, so the handlers must be
 * attached before any selection. Before saving, the service is asked about each product for the
 * selected directory's serial number, and CreateCompaniesXml emits only the selected directory and
 * company.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Linq;
using System.ServiceModel;
using Microsoft.Win32;
using CompanyEditor.IntegrationAgentServiceReference;
using System.Reflection;

namespace CompanyEditor.Model
{
    /// <summary>
    /// Holds some basic settings information and the list of available companies for a given top leve directory.
    /// </summary>
    public class SingleCompanyModel : BaseCompanyModel
    {
        /// <summary>
        /// The list of available companies.
        /// </summary>
        public ObservableCollection<Company> Companies { get; private set; }

        private Company _selectedCompanyAlias;
        /// <summary>
        /// The selected company alias.
        /// </summary>
        public Company SelectedCompanyAlias
        {
            get { return _selectedCompanyAlias; }
            set
            {
                // Reference comparison: assigning the same Company instance again raises no
                // notification.
                if (value == _selectedCompanyAlias)
                    return;

                _selectedCompanyAlias = value;
                OnNotifyPropertyChanged("SelectedCompanyAlias");
            }
        }

        private string _serialNumber;
        /// <summary>
        /// The serial number.
        /// </summary>
        public string SerialNumber
        {
            get { return _serialNumber; }
            set
            {
                // Ordinary string equality, so setting identical text again raises no
                // notification.
                if (value == _serialNumber)
                    return;

                _serialNumber = value;
                OnNotifyPropertyChanged("SerialNumber");
            }
        }

        /// <summary>
        /// Filled by GetDefaultConfigValues and matched exactly against TldPath in
        /// SetTopLevelDirectory; unlike the properties above, setting it raises no notification.
        /// </summary>
        private string _defaultTopLevelDirPath;
        /// <summary>
        /// The default TLD that we should select upon launch.
        /// </summary>
        public string DefaultTopLevelDirPath
        {
            get { return _defaultTopLevelDirPath; }
            set { _defaultTopLevelDirPath = value; }
        }

        /// <summary>
        /// Filled by the same default lookup and matched exactly against Company.Alias in
        /// SetCompanyAlias; setting it raises no notification.
        /// </summary>
        private string _defaultCompanyAlias;
        /// <summary>
        /// The default company alias that we should select upon launch.
        /// </summary>
        public string DefaultCompanyAlias
        {
            get { return _defaultCompanyAlias; }
            set { _defaultCompanyAlias = value; }
        }

        private string CounterPoint840BaseDir
        {
            // Each immediate subfolder of this directory is treated as one 8.4 instance and
            // scanned for data directories by BuildTopLevelDirList.
            get { return Path.Combine(ProgramFilesDir, @"SytaFen\CounterPoint"); }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="logger"></param>
        public SingleCompanyModel(StreamWriter logger)
            : base(logger)
        {
            // Created here so Initialize can subscribe to it; the shown code only clears and
            // refills this instance and never replaces it, so bindings to it stay attached.
            Companies = new ObservableCollection<Company>();
        }

        /// <summary>
        /// Provides a way for inheriting classes to inject custom initialization logic.
        /// </summary>
        public override void Initialize()
        {
            // The handlers must be attached before SetTopLevelDirectory runs, because its
            // selection is what fills Companies and picks a company; attached later, Companies
            // would stay empty.
            PropertyChanged += OnPropertyChanged;
            Companies.CollectionChanged += OnCompaniesCollectionChanged;

            // Order matters: both the directory list and the defaults must exist before
            // SetTopLevelDirectory matches one against the other.
            BuildTopLevelDirList();

            GetDefaultConfigValues();

            // Since every change to Companies, including the Clear in the refill, sets IsDirty,
            // the model is already marked dirty once a directory has been selected here.
            SetTopLevelDirectory();
        }

        /// <summary>
        /// Tries to get the default TLD and default company alias to display in the UI.  This is done by either
        /// looking at the CPSQL v17 HostedServiceAppSettings.config file, or if not found, looking at the CPSQL v8.4 registry
        /// settings for CPInstance, and subsequently the v8.4 cpservices config for Company Alias.
        /// </summary>
        void GetDefaultConfigValues()
        {
            try
            {
                var appSettingsFileName = "HostedServiceAppSettings.config";
                var appSettingsFileNameAndPath = Path.Combine(ProgramFilesDir, @"Melbevia Systems\CounterPoint\HostedApps", appSettingsFileName);
                // The hosted-apps settings file wins whenever it exists, even if it yields no
                // values; the 8.4 registry route is tried only when the file is absent.
                if (File.Exists(appSettingsFileNameAndPath))
                {
                    GetDefaultValuesFromAppSettings(appSettingsFileNameAndPath);
                }
                else
                {
                    GetDefaultValuesFromCPSQL840();
                }
            }
            catch (Exception ex)
            {
                // A failure only leaves the defaults unset, and the later selection then falls
                // back to the first directory and first company.
                LogException("GetDefaultConfigValues:", ex);
            }
        }

        /// <summary>
        /// Attempt to get the default TLD and company alias by looking at the v17 HostedServiceAppSettings.config file.
        /// </summary>
        void GetDefaultValuesFromAppSettings(string appSettingsFileNameAndPath)
        {
            try
            {
                LogMessage(string.Format("Configuring default settings from the [{0}] HostedApps v17 settings file...", appSettingsFileNameAndPath));

                XElement xmlRoot;
                // The reader throws on a document that carries a DTD, so such a file ends in the
                // catch below with no defaults set.
                using (var reader = XmlReader.Create(appSettingsFileNameAndPath, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    xmlRoot = XElement.Load(reader);
                }

                // select the node from config file
                var appSettings = from elem in xmlRoot.Elements("add")
                                  select elem;

                // if we found any settings, grab the values
                if (appSettings.Count() > 0)
                {
                    // Only direct add children of the root are read. Each key must appear at most
                    // once and carry a value attribute: a repeated key makes SingleOrDefault throw
                    // and a missing key yields null, and either way the catch logs it. If
                    // topLevelDir is read but companyAlias fails, only the directory default is
                    // kept.
                    this.DefaultTopLevelDirPath = appSettings.SingleOrDefault(x => x.Attribute("key").Value == "topLevelDir").Attribute("value").Value;
                    LogMessage(string.Format("Detected AppSettings Top Level Directory of [{0}]", this.DefaultTopLevelDirPath));

                    this.DefaultCompanyAlias = appSettings.SingleOrDefault(x => x.Attribute("key").Value == "companyAlias").Attribute("value").Value;
                    LogMessage(string.Format("Detected AppSettings Company Alias of [{0}]", this.DefaultCompanyAlias));
                }
                else
                {
                    LogMessage(string.Format("<{0}> tag specified, but does not contain any <{1}> elements!", "appSettings", "add"));
                }
            }
            catch (Exception ex)
            {
                LogException("GetDefaultValuesFromAppSettings:", ex);
            }
        }

        /// <summary>
        /// Attempt to set the selected TLD encapsulated by the model, based upon the model's DefaultTopLevelDirPath property.  
        /// This should be the TLD appearing in the config file registry setting above.
        /// </summary>
        void SetTopLevelDirectory()
        {
            // Check to see if the default TLD exists in our list of available TLDs
            this.SelectedTopLevelDir = this.TopLevelDirectories.SingleOrDefault(x => x.TldPath == this.DefaultTopLevelDirPath);

            // If we can't find the default one, then just select the first one in the list
            if (this.SelectedTopLevelDir == null)
            {
                // Matching is exact and case-sensitive: a default of C:\Data\Store1 does not match
                // a discovered C:\data\Store1, so the first discovered directory is chosen
                // instead.
                this.SelectedTopLevelDir = this.TopLevelDirectories.Count > 0 ? this.TopLevelDirectories[0] : null;
            }
        }

        /// <summary>
        /// Attempt to set the selected company alias encapsulated by the model, based upon the model's DefaultCompanyAlias property.  
        /// This should be the TLD appearing in the config file registry setting above
        /// </summary>
        void SetCompanyAlias()
        {
            // Check to see if the default alias exists in our list of available companies
            this.SelectedCompanyAlias = this.Companies.SingleOrDefault(x => x.Alias == this.DefaultCompanyAlias);

            // If we can't find the default one, then just select the first one in the list
            if (this.SelectedCompanyAlias == null)
            {
                // Same fallback for companies: an alias not found exactly picks the first company,
                // and an empty list leaves no company selected. This runs after each refill of
                // Companies, so it replaces whatever the add handler selected during the refill.
                this.SelectedCompanyAlias = this.Companies.Count > 0 ? this.Companies[0] : null;
            }
        }

        /// <summary>
        /// Finds all available top level dirs and adds them to the list to display in the UI
        /// </summary>
        void BuildTopLevelDirList()
        {
            // Get the base drive where this tool is being executed from
            var driveRoot = Path.GetPathRoot(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));

            // Discover any TLDs on this drive
            this.DiscoverTopLevelDirs(driveRoot);

            // Discover any 8.4 TLDs
            if (Directory.Exists(CounterPoint840BaseDir))
            {
                // Together with the drive scan above, which for a tool run from D:\Tools tests
                // only the immediate subfolders of D:\, each instance folder here is tested one
                // level down, so a folder like Instance1\Store1 under the 8.4 base can be found.
                var psmDir = new DirectoryInfo(CounterPoint840BaseDir);
                var psmInstances = psmDir.GetDirectories();

                // For each CPSQL instance found, locate and process the TopLevel sub-directory
                foreach (var psm in psmInstances)
                {
                    this.DiscoverTopLevelDirs(psm.FullName);
                }
            }
        }

        /// <summary>
        /// Inspects the give path for subdirectories which are considered top level directories
        /// 
        /// INPUT: The folder path to inspect for top level directories
        /// </summary>
        void DiscoverTopLevelDirs(string pathToSearch)
        {
            // Only the immediate subfolders of pathToSearch are tested, never deeper ones; every
            // match is recorded as a store site through AddTopLevelDir.
            DirectoryInfo driveRoot = new DirectoryInfo(pathToSearch);

            // Discover any directories that contain both a Companies.ini and Registration.ini file.
            foreach (DirectoryInfo dirInfo in driveRoot.GetDirectories())
            {
                if (VerifyTopLevelDir(dirInfo.FullName))
                {
                    var tld = new TopLevelDirectory(dirInfo.FullName) { SiteType = EnumTopLevelSiteType.Store };
                    this.AddTopLevelDir(tld);
                }
            }
        }

        /// <summary>
        /// Verifies that the given TLD path includes the reqiured ini files to classify it as such
        /// 
        /// INPUT: The TLD path to check the TLD validity of
        /// </summary>
        bool VerifyTopLevelDir(string tldPath)
        {
            bool IsValidTopLevelDir = false;

            string companiesIniFileNameAndPath = Path.Combine(tldPath, "Companies.ini");
            string registrationIniFileNameAndPath = Path.Combine(tldPath, "Registration.ini");

            // Both ini files must sit directly in the folder; a folder holding only Companies.ini
            // is rejected.
            if (File.Exists(companiesIniFileNameAndPath) && File.Exists(registrationIniFileNameAndPath))
            {
                IsValidTopLevelDir = true;
            }

            return IsValidTopLevelDir;
        }

        /// <summary>
        /// Keeps the selection in step with list edits and marks the model dirty on any change,
        /// including Clear, which sends a reset with neither new nor old items.
        /// </summary>
        void OnCompaniesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // try to select the newly re-assigned position, otherwise just re-assign it to
            // the same old company...
            if (e.NewItems != null && e.NewItems.Count > 0)
            {
                // During a refill each Add selects the item just added, so the last company would
                // stay selected if SetCompanyAlias did not run afterwards.
                this.SelectedCompanyAlias = e.NewItems[0] as Company;
            }
            if (e.OldItems != null && e.OldItems.Count > 0)
            {
                // After a removal the item before the removed one is selected: removing index 2
                // selects Companies[1], while removing index 0 gives position -1 and clears the
                // selection.
                int position = e.OldStartingIndex - 1;
                this.SelectedCompanyAlias = position >= 0 ? Companies[position] : null;
            }

            IsDirty = true;
        }

        void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The name comparison ignores case. A directory change discards the current list and
            // copies that directory's companies in one by one, firing the add handler for each,
            // before SetCompanyAlias applies the default alias.
            if (e.PropertyName.ToUpper().CompareTo("SelectedTopLevelDir".ToUpper()) == 0)
            {
                Companies.Clear();
                SelectedTopLevelDir.Companies.ToList().ForEach(x => Companies.Add(x));
                SetCompanyAlias();
            }
        }
        /// <summary>
        /// Loads the Companies.ini and Registration.ini files for the selected top level directory.
        /// </summary>
        public override void LoadFile()
        {
            try
            {
                // The path comes from the base class's CompaniesXmlFileNameAndPath; a load failure
                // is logged and not rethrown.
                this.InternalLoadFile(this.CompaniesXmlFileNameAndPath);
            }
            catch (Exception ex)
            {
                LogException("LoadFile:", ex);
            }
        }

        protected override void OnBeforeSaveFile()
        {
            // The flags fetched here become the CustomerConnect, SmartAlerts and NROIntegration
            // attributes that CreateCompaniesXml writes for the selected company.
            this.SetFeaturesForCompany();
        }

        /// <summary>
        /// Creates the Companies.ini XDocument.
        /// </summary>
        /// <returns></returns>
        protected override XElement CreateCompaniesXml()
        {
            XElement rootElement = null;

            try
            {
                // Output shape: a TopLevelDirectories root holding one TopLevelDir with Path and
                // Type attributes, which holds a Companies element with at most one Company. With
                // no selected directory the root is returned empty.
                rootElement = new XElement("TopLevelDirectories");

                // If the Top Level Dir and Company Alias are specified, then update the Companies.ini file content.
                XElement topLevelDir;
                if (SelectedTopLevelDir != null)
                {
                    topLevelDir = new XElement("TopLevelDir");
                    AddAttribute(topLevelDir, "Path", SelectedTopLevelDir.TldPath);
                    AddAttribute(topLevelDir, "Type", "0");

                    // Add just the single, selected Company element
                    XElement companies = new XElement("Companies");
                    if (this.SelectedCompanyAlias != null)
                    {
                        XElement company = new XElement("Company");
                        AddAttribute(company, "Alias", SelectedCompanyAlias.Alias);
                        AddAttribute(company, "Name", SelectedCompanyAlias.Name);
                        // bool.ToString writes each flag as True or False.
                        AddAttribute(company, "CustomerConnect", SelectedCompanyAlias.UseCustomerConnect.ToString());
                        AddAttribute(company, "SmartAlerts", SelectedCompanyAlias.UseSmartAlerts.ToString());
                        AddAttribute(company, "NROIntegration", SelectedCompanyAlias.UseNROIntegration.ToString());

                        companies.Add(company);
                    }
                    else
                    {
                        // The directory is still written, with an empty Companies element.
                        LogMessage("No company alias selected!");
                    }

                    topLevelDir.Add(companies);

                    // Add the top level dir element to the root element
                    rootElement.Add(topLevelDir);
                }
                else
                {
                    // Bail because we don't have a top level dir value for a single company editor to work with!
                    LogMessage("No top level directory selected!");
                }
            }
            catch (Exception ex)
            {
                // On failure the root built so far is returned, possibly without its TopLevelDir
                // child.
                LogException("CreateSingleCompanyXml:", ex);
            }

            return rootElement;
        }

        /// <summary>
        /// Updates the features in use for the currently selected company.
        /// </summary>
        void SetFeaturesForCompany()
        {
            if (this.SelectedCompanyAlias != null)
            {
                // One client serves all three queries. If CreateWebServiceClient returns null, the
                // using block accepts it, each call then throws inside IsProductRegistered, which
                // logs and yields false, so all three flags end up false.
                using (IntegrationAgentSoapClient webSvcClient = this.CreateWebServiceClient())
                {
                    // The serial number comes from the selected directory, not from this model's
                    // SerialNumber property; the codes CC, SA and NRO map in that order to the
                    // three flags.
                    this.SelectedCompanyAlias.UseCustomerConnect = this.IsProductRegistered(webSvcClient, this.SelectedTopLevelDir.SerialNumber, "CC");
                    this.SelectedCompanyAlias.UseSmartAlerts = this.IsProductRegistered(webSvcClient, this.SelectedTopLevelDir.SerialNumber, "SA");
                    this.SelectedCompanyAlias.UseNROIntegration = this.IsProductRegistered(webSvcClient, this.SelectedTopLevelDir.SerialNumber, "NRO");
                }
            }
        }

        /// <summary>
        /// Creates the web service client, using the app.config file settings when that file exists, or a default configuration otherwise.
        /// </summary>
        IntegrationAgentSoapClient CreateWebServiceClient()
        {
            try
            {
                // The check looks for the entry assembly's own config file, such as
                // C:\Tools\CompanyEditor.exe.config next to C:\Tools\CompanyEditor.exe. When it
                // exists, it must define the endpoint named IntegrationAgentSoap, or construction
                // throws and null is returned.
                if (File.Exists(System.Reflection.Assembly.GetEntryAssembly().Location + ".config"))
                {
                    // The security mode and endpoint address must be configured in the app.config file
                    LogMessage("Using web service configuration from app.config file...");

                    return new IntegrationAgentSoapClient("IntegrationAgentSoap");
                }
                else
                {
                    LogMessage("Using default web service configuration...");

                    // Without a config file, a plain BasicHttpBinding to the built-in address is
                    // used.
                    BasicHttpBinding binding = new BasicHttpBinding();
                    EndpointAddress endPointAddress = new EndpointAddress("http://integrationagent.example/IntegrationAgent/Services/IntegrationAgent.asmx");

                    return new IntegrationAgentSoapClient(binding, endPointAddress);
                }
            }
            catch (Exception ex)
            {
                LogException("CreateWebServiceClient:", ex);
                // Null means no client; SetFeaturesForCompany then ends up treating every product
                // as unregistered.
                return null;
            }
        }

        /// <summary>
        /// Checks with the web service to see if the given product is activated.
        /// </summary>
        bool IsProductRegistered(IntegrationAgentSoapClient webSvcClient, string serialNumber, string productCode)
        {
            bool isCustConRegistered = false;

            try
            {
                // The service answers with an integer and only exactly 1 counts as registered, so
                // 0, 2 or -1 all give false, as does any exception from the call.
                int result = webSvcClient.IsProductRegistered(serialNumber, productCode);

                isCustConRegistered = (1 == result); // not registered if result == 0, registered if result == 1
            }
            catch (Exception ex)
            {
                LogException("IsProductRegistered:", ex);
                isCustConRegistered = false;
            }

            return isCustConRegistered;
        }

        /// <summary>
        /// CPSQL 8.4 - attempt to get the default TLD and company alias.
        /// </summary>
        void GetDefaultValuesFromCPSQL840()
        {
            try
            {
                LogMessage("Attempting to configure default settings from CPSQL 8.4.x settings...");

                // The instance value only decides whether this is an 8.4 system; its text is not
                // used further.
                var cpInstancePath = GetCPSQLInstancePathFromRegistry();
                if (!string.IsNullOrEmpty(cpInstancePath))
                {
                    LogMessage("This system IS an 8.4.x system - attempting to configure default TLD and company alias.");

                    var cpInstallPath = GetCPSQLInstallPathFromRegistry();
                    if (!string.IsNullOrEmpty(cpInstallPath))
                    {
                        // Both defaults derive from the install path: for an install path of
                        // C:\App84 the directory default is C:\App84\TopLevel, and the alias is
                        // read from C:\App84\Bin\CpSvcs.exe.config.
                        DefaultTopLevelDirPath = Path.Combine(cpInstallPath, "TopLevel");
                        LogMessage(string.Format("Detected 8.4.x Top Level Directory of [{0}]", DefaultTopLevelDirPath));

                        var cpServicesConfigFile = Path.Combine(cpInstallPath, "Bin", "CpSvcs.exe.config");
                        DefaultCompanyAlias = GetPrimaryCompanyAliasFor840(cpServicesConfigFile);
                        LogMessage(string.Format("Detected 8.4.x Company Alias of [{0}]", DefaultCompanyAlias));
                    }
                    else
                    {
                        LogMessage("Could not retrieve CPSQL install directory from registry - cannot configure default TLD and company alias!");
                    }
                }
                else
                {
                    LogMessage("This system IS NOT an 8.4.x system - will not attempt to configure default TLD and company alias.");
                }
            }
            catch (Exception ex)
            {
                LogException("GetDefaultValuesFromCPSQL840: ", ex);
            }
        }

        string GetCPSQLInstancePathFromRegistry()
        {
            string cpInstancePath = string.Empty;
            try
            {
                string registrySubKey = string.Empty;
                // A set ProgramFiles(x86) variable is taken to mean a 64-bit OS, which selects the
                // Wow6432Node branch of the same key.
                if (String.IsNullOrEmpty(Environment.GetEnvironmentVariable("ProgramFiles(x86)")))
                {
                    //we are running on a 32-bit OS - no Wow6423Node can exist
                    registrySubKey = @"SOFTWARE\Jaldato\CounterPoint\8.0\Options\";
                }
                else
                {
                    //we are running on a 64-bit OS - Wow6423Node must be used
                    registrySubKey = @"SOFTWARE\Wow6432Node\Jaldato\CounterPoint\8.0\Options\";
                }

                // A missing key or value yields the empty default, which the caller reads as not
                // an 8.4 system.
                cpInstancePath = GetValueFromRegistry(registrySubKey, "CPInstance", string.Empty);
            }
            catch (Exception ex)
            {
                LogException("GetCPInstancePathFromRegistry:", ex);
            }

            return cpInstancePath;
        }

        string GetCPSQLInstallPathFromRegistry()
        {
            string cpInstallPath = string.Empty;
            try
            {
                string registrySubKey = string.Empty;
                if (String.IsNullOrEmpty(Environment.GetEnvironmentVariable("ProgramFiles(x86)")))
                {
                    //we are running on a 32-bit OS - no Wow6423Node can exist
                    registrySubKey = @"SOFTWARE\Jaldato\CounterPoint\8.0";
                }
                else
                {
                    //we are running on a 64-bit OS - Wow6423Node must be used
                    registrySubKey = @"SOFTWARE\Wow6432Node\Jaldato\CounterPoint\8.0";
                }

                cpInstallPath = GetValueFromRegistry(registrySubKey, "InstallPath", string.Empty);
                // An install path ending in Station, in any case, is cut at its last hyphen and
                // trimmed, so C:\App84\Server - Station becomes C:\App84\Server. With no hyphen,
                // Remove(-1) throws, and the catch returns the untrimmed value read above.
                if (cpInstallPath.EndsWith("Station", StringComparison.InvariantCultureIgnoreCase))
                    cpInstallPath = cpInstallPath.Remove(cpInstallPath.LastIndexOf('-')).TrimEnd();
            }
            catch (Exception ex)
            {
                LogException("GetCPSQLInstallPathFromRegistry:", ex);
            }

            return cpInstallPath;
        }

        string GetValueFromRegistry(string regKeyName, string regValueName, string defaultRegValueData)
        {
            try
            {
                string regValue = defaultRegValueData;
                var regKey = Registry.LocalMachine.OpenSubKey(regKeyName);
                if (regKey != null)
                {
                    // The default is also passed to GetValue, so a missing value returns it, and a
                    // present but empty value keeps it as well. Non-string data such as a DWORD
                    // becomes its decimal text through Convert.ToString.
                    var obj = regKey.GetValue(regValueName, regValue);
                    if (obj != null && !string.IsNullOrEmpty(Convert.ToString(obj)))
                        regValue = Convert.ToString(obj);

                    regKey.Close();
                }

                return regValue;
            }
            catch (Exception ex)
            {
                LogException("GetValueFromRegistry:", ex);
                // On failure the result is an empty string, not the supplied default.
                return string.Empty;
            }
        }

        string GetPrimaryCompanyAliasFor840(string cpServicesConfigFile)
        {
            var companyAlias = string.Empty;
            try
            {
                // A null or empty path throws at once and is caught below, so an empty alias is
                // returned.
                if (string.IsNullOrEmpty(cpServicesConfigFile))
                    throw new ArgumentNullException("cpServicesConfigFile", @"The CPServices config file parameter cannot be null!");

                if (File.Exists(cpServicesConfigFile))
                {
                    LogMessage(string.Format("Retrieving company alias from [{0}] file...", cpServicesConfigFile));

                    XElement xRoot;
                    using (var reader = XmlReader.Create(cpServicesConfigFile, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                    {
                        xRoot = XElement.Load(reader);
                    }
                    if (xRoot != null)
                    {
                        // The alias is the CompanyAlias attribute of a CoreServiceConfig element
                        // directly under the root; a missing file, element or attribute leaves it
                        // empty.
                        var element = xRoot.Element("CoreServiceConfig");
                        if (element != null && element.Attribute("CompanyAlias") != null)
                            companyAlias = element.Attribute("CompanyAlias").Value;
                    }
                }
                else
                {
                    LogMessage(string.Format("Could not determine company alias - [{0}] file does not exist!", cpServicesConfigFile));
                }
            }
            catch (Exception ex)
            {
                LogException("GetPrimaryCompanyAliasFor840: ", ex);
            }

            return companyAlias;
        }
    }
}
