/*
 * Runs as an installer custom action that, once installation finishes, makes sure a companies file
 * exists in the integration agent's Bin\CounterPointCore folder. OnAfterInstall checks for the
 * file and reads the UILevel context parameter. Attended installs start the company editor and
 * wait for it to close; silent installs call GenerateCompaniesXml. That method fills the shared
 * fields _topLevelDir and _companyAlias from the hosted-app settings file, or from the registry
 * and a services config file, then passes both to CreateCompaniesXmlFile. Every step logs through
 * one lazily opened writer that OnAfterInstall closes at the end, and failures are logged rather
 * than thrown.
 */
using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.ComponentModel;
using System.Diagnostics;
using System.Collections;
using System.Configuration.Install;
using Microsoft.Win32;

namespace CyriTo.CustomAction
{
    /// <summary>
    /// RunInstaller(true) lets the installer tooling find and run this class as a custom action,
    /// with its Context.Parameters filled from the install's custom action data.
    /// </summary>
    [RunInstaller(true)]
    public class CyriToCustomAction : Installer
    {
        #region CONSTANTS

        /// <summary>
        /// Keys of Context.Parameters that OnAfterInstall reads; the same strings also appear as
        /// literals there.
        /// </summary>
        internal class MsiProperty
        {
            public const string ASSEMBLY_PATH_CONTEXT_PARAM = "assemblypath";
            public const string UI_LEVEL_CONTEXT_PARAM = "UILevel";
        }

        /// <summary>
        /// Element and attribute names for the generated companies file; CreateCompaniesXmlFile
        /// nests TopLevelDirectories, TopLevelDir, Companies and Company in that order.
        /// </summary>
        internal class CompaniesXml
        {
            public const string FileName = "Companies.xml";
            public const string RootElem = "CounterPointInfo";
            public const string TopLevelDirectoriesElem = "TopLevelDirectories";
            public const string TopLevelDirElem = "TopLevelDir";
            public const string CompaniesElem = "Companies";
            public const string CompanyElem = "Company";
            // Attributes
            public const string PathAttr = "Path";
            public const string TypeAttr = "Type";
            public const string AliasAttr = "Alias";
            public const string SerialNumberAttr = "SerialNumber";
            public const string CustomerConnectFlagAttr = "CustomerConnect";
            public const string SmartAlertsFlagAttr = "SmartAlerts";
            public const string NROIntegrationFlagAttr = "NROIntegration";
        }

        /// <summary>
        /// Describes the hosted-app settings file. Dir is relative and is joined under
        /// ProgramFilesDir, and the two key names pick the add entries whose value attributes
        /// become the top-level dir and the company alias.
        /// </summary>
        internal class AppSettingsXml
        {
            public const string Dir = @"Melbevia Systems\CounterPoint\HostedApps";
            public const string FileName = "HostedServiceAppSettings.config";
            public const string AppSettingsElem = "appSettings";
            public const string AddElem = "add";
            // Attributes
            public const string KeyAttr = "key";
            public const string ValueAttr = "value";
            // Known Key Names
            public const string TopLevelDirKey = "topLevelDir";
            public const string CompanyAliasKey = "companyAlias";
        }

        /// <summary>
        /// HKLM subkey paths and value names. Each _x64 variant sits under Wow6432Node and is
        /// chosen only when the ProgramFiles(x86) environment variable is set.
        /// </summary>
        internal class CPSQLRegistry
        {
            public const string OptionsKey = @"SOFTWARE\Jaldato\CounterPoint\8.0\Options\";
            public const string OptionsKey_x64 = @"SOFTWARE\Wow6432Node\Jaldato\CounterPoint\8.0\Options\"; // 64-bit / Win7+
            public const string CPInstance = "CPInstance";
            public const string InstallPathKey = @"SOFTWARE\Jaldato\CounterPoint\8.0";
            public const string InstallPathKey_x64 = @"SOFTWARE\Wow6432Node\Jaldato\CounterPoint\8.0"; // 64-bit / Win7+
            public const string InstallPath = "InstallPath";
        }

        /// <summary>
        /// Names used to pull the primary company alias from the services executable's config file,
        /// which must sit in the Bin folder of the POS install path.
        /// </summary>
        internal class CPServicesExeConfig
        {
            public const string FileName = "CpSvcs.exe.config";
            public const string ConfigurationElem = "configuration";
            public const string CoreServiceConfigElem = "CoreServiceConfig";
            public const string CompanyAliasAttr = "CompanyAlias";
        }

        /// <summary>
        /// Subfolder names joined under the registry install path: TopLevel becomes the top-level
        /// dir, and Bin holds the services config file.
        /// </summary>
        internal class CPSQL840Dirs
        {
            public const string BinDir = "Bin";
            public const string TopLevelDir = "TopLevel";
        }

        internal const string COMPANY_EDITOR_EXE = "CompanyEditor.exe";
        internal const string COMPANY_EDITOR_INSTALL_SWITCH = "/install";
        private const string LOG_FILE_NAME = "CyriToCustomAction.log";
        /// <summary>
        /// 2 * 1024 * 1024 = 2,097,152 bytes; TruncateLogFile deletes the log only when its length
        /// is strictly greater than this.
        /// </summary>
        private const long MAX_LOG_FILE_SIZE = 2 * 1024 * 1024; // 2 MB

        #endregion CONSTANTS


        #region PROPERTIES

        // Member Variables
        private StreamWriter _logger = null;
        /// <summary>
        /// Designer container, created in InitializeComponent and disposed in Dispose.
        /// </summary>
        private IContainer components;

        // Working Properties used after Install
        private string _topLevelDir { get; set; }
        /// <summary>
        /// Both working values start null and are set only by GenerateFileFromAppSettings or
        /// GenerateFileFromCPSQL840. GenerateCompaniesXml reads them afterwards, so they must be
        /// filled before CreateCompaniesXmlFile runs.
        /// </summary>
        private string _companyAlias { get; set; }
        private StringBuilder LogFile { get; set; }

        #endregion PROPERTIES

        public CyriToCustomAction()
        {
            InitializeComponent();

            // Write log boundary markers
            LogMessage(string.Format("{0} v{1}", Assembly.GetExecutingAssembly().GetName().Name,
                Assembly.GetExecutingAssembly().GetName().Version.ToString()));
            CloseLog();
        }

        /// <summary>
        /// This override and the other lifecycle overrides apart from OnAfterInstall only forward
        /// to the base class; all of this class's own work happens after install.
        /// </summary>
        protected override void OnBeforeInstall(IDictionary savedState)
        {
            base.OnBeforeInstall(savedState);
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
        }

        protected override void OnAfterInstall(IDictionary savedState)
        {
            // The base call runs first so the standard AfterInstall handling completes before the
            // companies file is checked or created.
            base.OnAfterInstall(savedState);

            // Every exception in this step is logged and swallowed, so a failure here never aborts
            // or rolls back the install.
            try
            {
                LogMessage(@"=====> OnAfterInstall()");

                // Do we need to create the Companies.xml file?
                if (!File.Exists(CompaniesXmlFileNameAndPath))
                {
                    // Parsing must succeed before any site setup happens: a missing or non-numeric
                    // value such as "" or "full" is only logged, and the file is not created.
                    string uiLevelStr = Context.Parameters["UILevel"];
                    LogMessage(string.Format("UILevel=[{0}]", uiLevelStr));
                    Int32 uiLevel = 0;
                    // Any parsed value other than 2 counts as attended, so 3, 4 or 5 open the
                    // editor, and only exactly 2 takes the silent path.
                    if (Int32.TryParse(uiLevelStr, out uiLevel))
                    {
                        // Get the install directory on the custom action assembly
                        string targetDir = Path.GetDirectoryName(Context.Parameters["assemblypath"]);
                        // targetDir comes from the custom action assembly's own path.
                        // LaunchCompanyEditor receives it but looks for the editor under
                        // CounterPointCoreDir.
                        LogMessage(string.Format("targetDir=[{0}]", targetDir));

                        // Check if this is an attended install (UILevel != INSTALLUILEVEL_NONE)
                        if (uiLevel != 2)
                        {
                            // Launch the Company Editor when this is an attended install...
                            LogMessage(string.Format(@"Attended install detected - launching {0} to create {1} file", COMPANY_EDITOR_EXE, CompaniesXml.FileName));
                            LaunchCompanyEditor(targetDir);
                        }
                        else
                        {
                            // Generate the Companities.xml file for silent (or GPO) installs...
                            LogMessage(string.Format(@"Silent install detected - will attempt to create {0} file from well-known settings", CompaniesXml.FileName));
                            // GenerateCompaniesXml takes no input from the install context; it
                            // finds its values only from files and registry keys already on the
                            // machine.
                            GenerateCompaniesXml();
                        }
                    }
                    else
                    {
                        LogMessage(string.Format("Error parsing UILevel parameter [{0}] - skipping site setup!", uiLevelStr));
                    }
                }
                else
                {
                    LogMessage(string.Format("Companies.xml file already exists - will not attempt to create a new one."));
                }

                // Reaching this exit marker means no exception escaped; the log still gets closed
                // by the finally block when one does.
                LogMessage(@"<===== OnAfterInstall()");
            }
            catch (Exception ex)
            {
                LogException("OnAfterInstall: ", ex);
            }
            finally
            {
                // Ensures log file is closed...
                CloseLog();
            }
        }

        protected override void OnCommitting(IDictionary savedState)
        {
            base.OnCommitting(savedState);
        }

        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
        }

        protected override void OnCommitted(IDictionary savedState)
        {
            base.OnCommitted(savedState);
        }

        protected override void OnBeforeRollback(IDictionary savedState)
        {
            base.OnBeforeRollback(savedState);
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
        }

        protected override void OnAfterRollback(IDictionary savedState)
        {
            base.OnAfterRollback(savedState);
        }

        protected override void OnBeforeUninstall(IDictionary savedState)
        {
            base.OnBeforeUninstall(savedState);
        }

        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
        }

        protected override void OnAfterUninstall(IDictionary savedState)
        {
            base.OnAfterUninstall(savedState);
        }

        /// <summary>
        /// Starts the editor with the /install switch and blocks the installer until the user
        /// closes it. The editor, not this class, is then expected to write the companies file.
        /// </summary>
        private void LaunchCompanyEditor(string targetDir)
        {
            try
            {
                // Full path and filename to the Integration Agent's Company Editor utility...
                string companyEditorExePath = Path.Combine(CounterPointCoreDir, COMPANY_EDITOR_EXE);
                LogMessage(string.Format("companyEditorExePath=[{0}]", companyEditorExePath));

                // A missing executable is logged and the method returns without starting anything,
                // so an attended install then ends with no companies file.
                if (File.Exists(companyEditorExePath))
                {
                    using (Process proc = new Process())
                    {
                        proc.StartInfo.FileName = companyEditorExePath;
                        proc.StartInfo.Arguments = string.Format("{0}", COMPANY_EDITOR_INSTALL_SWITCH);

                        LogMessage(string.Format("Starting [{0}] utility with arguments [{1}].", proc.StartInfo.FileName, proc.StartInfo.Arguments));
                        proc.Start();
                        // Waiting for input idle and then for exit keeps the install from finishing
                        // while the editor is still open.
                        proc.WaitForInputIdle();
                        proc.WaitForExit();
                        LogMessage("Company Editor utility exited.");
                    }
                }
                else
                {
                    LogMessage(string.Format(@"Could not locate the Company Editor utility [{0}]!", companyEditorExePath));
                }
            }
            catch (Exception ex)
            {
                LogException("LaunchCompanyEditor:", ex);
            }
        }

        /// <summary>
        /// Picks one source for the two working values and then always tries to write the file.
        /// When neither source yields both values, the empty-value check in CreateCompaniesXmlFile
        /// throws; that is caught and logged there, so no file is written.
        /// </summary>
        private void GenerateCompaniesXml()
        {
            try
            {
                LogMessage(@"Attempting to generate Companies.xml file...");

                // Assume base dir of Integration Agent install on a v16 Hosted App system
                const string DataDir = AppSettingsXml.Dir;

                // Check for file that we can use to lookup StoreID value
                string appSettingsFileNameAndPath = Path.Combine(ProgramFilesDir, DataDir, AppSettingsXml.FileName);
                // The hosted-app settings file takes priority; the registry route is tried only
                // when that file is absent.
                if (File.Exists(appSettingsFileNameAndPath))
                {
                    LogMessage(string.Format(@"The [{0}] file exists - looks like this is a system that had HostedApps v17 installed...", appSettingsFileNameAndPath));
                    GenerateFileFromAppSettings(appSettingsFileNameAndPath);
                }
                else
                {
                    LogMessage(string.Format(@"The [{0}] file doesn't exist - let's see if we are installing on an 8.4.x system...", appSettingsFileNameAndPath));

                    string cpInstancePath = GetCPSQLInstancePathFromRegistry();
                    // GetCPSQLInstancePathFromRegistry returns an empty string both when the value
                    // is missing and when the lookup fails, so either case takes the branch below
                    // that skips creation.
                    if (!string.IsNullOrEmpty(cpInstancePath))
                    {
                        LogMessage(string.Format(@"Found the CPSQL Instance [{0}] in the registry - assuming this is a new install on an 8.4.x system...", cpInstancePath));
                        GenerateFileFromCPSQL840();
                    }
                    else
                    {
                        LogMessage(@"This is an 8.3.9 or below system - cannot create the Companies.xml file during a silent install!");
                    }
                }

                // This runs whichever branch was taken, using whatever the working fields hold at
                // this point, including their initial nulls.
                CreateCompaniesXmlFile(CompaniesXmlFileNameAndPath, _topLevelDir, _companyAlias);
            }
            catch (Exception ex)
            {
                LogException("GenerateCompaniesXml:", ex);
            }
        }

        /// <summary>
        /// Reads the add entries that are direct children of the file's root element, so the root
        /// itself must be the appSettings element. The matching values go into the shared working
        /// fields.
        /// </summary>
        private void GenerateFileFromAppSettings(string appSettingsFileNameAndPath)
        {
            try
            {
                LogMessage(string.Format(@"Attempting to migrate values from [{0}] file...", appSettingsFileNameAndPath));

                var appSettings =
                    from appSetting in
                        LoadXml(appSettingsFileNameAndPath).Elements(AppSettingsXml.AddElem)
                    select
                        appSetting;

                // Count() enumerates the query once here, and each SingleOrDefault below
                // enumerates it again; the file is loaded every time.
                if (appSettings.Count() > 0)
                {
                    // SingleOrDefault needs exactly one entry with the key. A missing key gives
                    // null, and calling Attribute on null throws; a repeated key throws as well.
                    // Both cases land in the catch below, and _topLevelDir is set only when its
                    // own lookup succeeds, before _companyAlias is tried.
                    _topLevelDir = appSettings.SingleOrDefault(x => x.Attribute(AppSettingsXml.KeyAttr).Value == AppSettingsXml.TopLevelDirKey).Attribute(AppSettingsXml.ValueAttr).Value;
                    _companyAlias = appSettings.SingleOrDefault(x => x.Attribute(AppSettingsXml.KeyAttr).Value == AppSettingsXml.CompanyAliasKey).Attribute(AppSettingsXml.ValueAttr).Value;
                    LogMessage(string.Format(@"Extracted values from [{0}] file - [TopLevelDir={1}] [CompanyAlias={2}]",
                        appSettingsFileNameAndPath, _topLevelDir, _companyAlias));
                }
                else
                {
                    LogMessage(string.Format(@"<{0}> tag specified, but does not contain any <{1}> elements!", AppSettingsXml.AppSettingsElem, AppSettingsXml.AddElem));
                }
            }
            catch (Exception ex)
            {
                LogException("GenerateFileFromAppSettings:", ex);
            }
        }

        /// <summary>
        /// Builds the top-level dir and the config path from the registry install path. For an
        /// install path of D:\Pos, _topLevelDir becomes D:\Pos\TopLevel and the config file is
        /// D:\Pos\Bin\CpSvcs.exe.config.
        /// </summary>
        private void GenerateFileFromCPSQL840()
        {
            try
            {
                LogMessage(@"Attempting to migrate values from well-known CPSQL 8.4.x locations...");
                string cpSqlInstallDir = GetCPSQLInstallPathFromRegistry();
                // An empty install path leaves both working fields untouched, so
                // CreateCompaniesXmlFile later rejects them.
                if (!string.IsNullOrEmpty(cpSqlInstallDir))
                {
                    _topLevelDir = Path.Combine(cpSqlInstallDir, CPSQL840Dirs.TopLevelDir);
                    LogMessage(string.Format(@"8.4.x top level dir is [{0}].", _topLevelDir));

                    // Path to CPServices config file containing CompanyAlias
                    string cpServicesConfigFileNameAndPath = Path.Combine(cpSqlInstallDir, CPSQL840Dirs.BinDir, CPServicesExeConfig.FileName);
                    _companyAlias = GetPrimaryCompanyAliasFor840(cpServicesConfigFileNameAndPath);

                    LogMessage(string.Format(@"8.4.x company alias is [{0}].", _companyAlias));
                }
                else
                {
                    LogMessage(string.Format(@"Could not retrieve CPSQL install directory from registry - cannot migrate values from well-known CPSQL 8.4.x locations!"));
                }
            }
            catch (Exception ex)
            {
                LogException("GenerateFileFromCPSQL840:", ex);
            }
        }

        // This method will read in the 8.4.x CP Services configuration file and retrieve the <CompanyAlias>
        // attribute from the main <configuration><CoreServiceConfig> element - this attribute value is the
        // value configured in CP Services Configuration Manager utility for the Primary company.
        private string GetPrimaryCompanyAliasFor840(string cpServicesConfigFile)
        {
            // Starts empty so every failure path, including a missing file, a missing element or
            // attribute, or a parse error, returns an empty string rather than null.
            string companyAlias = string.Empty;

            try
            {
                if (string.IsNullOrEmpty(cpServicesConfigFile))
                {
                    // This throw is caught by the handler below, so the caller gets an empty alias
                    // and a log entry rather than an exception.
                    throw new ArgumentNullException(@"cpServicesConfigFile", @"The CPServices config file parameter cannot be null!");
                }

                if (File.Exists(cpServicesConfigFile))
                {
                    LogMessage(string.Format(@"Retrieving company alias from [{0}] file...", cpServicesConfigFile));

                    XElement config = LoadXml(cpServicesConfigFile);
                    if (config != null)
                    {
                        // Element looks only at direct children of the root, so CoreServiceConfig
                        // must sit directly under the configuration root.
                        XElement coreSvcConfig = config.Element(CPServicesExeConfig.CoreServiceConfigElem);
                        if ((coreSvcConfig != null) &&
                            (coreSvcConfig.Attribute(CPServicesExeConfig.CompanyAliasAttr) != null))
                        {
                            companyAlias = coreSvcConfig.Attribute(CPServicesExeConfig.CompanyAliasAttr).Value;
                        }
                    }
                }
                else
                {
                    LogMessage(string.Format(@"Could not determine company alias - [{0}] file does not exist!", cpServicesConfigFile));
                }

                return companyAlias;
            }
            catch (Exception ex)
            {
                LogException("GetPrimaryCompanyAliasFor840: ", ex);
                return companyAlias;
            }
        }

        /// <summary>
        /// Loads the file as an XElement rooted at the document element. DTDs are prohibited and no
        /// resolver is set, so a file that contains a DTD raises an XmlException instead of being
        /// processed. The using block closes the reader before the element is returned.
        /// </summary>
        private static XElement LoadXml(string fileName)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            using (XmlReader reader = XmlReader.Create(fileName, settings))
            {
                return XElement.Load(reader);
            }
        }

        /// <summary>
        /// Reads the CPInstance value from the Options key. Callers only test it for emptiness, to
        /// tell whether the POS system's newer layout is present.
        /// </summary>
        private string GetCPSQLInstancePathFromRegistry()
        {
            string cpInstancePath = string.Empty;
            try
            {
                string regKeyName;
                // A set ProgramFiles(x86) variable marks 64-bit Windows, where the Wow6432Node
                // copy of the key is read instead.
                if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(@"ProgramFiles(x86)")))
                {
                    regKeyName = CPSQLRegistry.OptionsKey;
                }
                else
                {
                    regKeyName = CPSQLRegistry.OptionsKey_x64;
                }
                string regValueName = CPSQLRegistry.CPInstance;
                cpInstancePath = GetValueFromRegistry(regKeyName, regValueName, string.Empty);

                return cpInstancePath;
            }
            catch (Exception ex)
            {
                LogException("GetCPSQLInstancePathFromRegistry:", ex);
                return cpInstancePath;
            }
        }

        /// <summary>
        /// Returns the POS install folder from the registry, with the same 64-bit key choice as
        /// GetCPSQLInstancePathFromRegistry.
        /// </summary>
        private string GetCPSQLInstallPathFromRegistry()
        {
            string cpInstallPath = string.Empty;
            try
            {
                string regKeyName;
                if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(@"ProgramFiles(x86)")))
                {
                    regKeyName = CPSQLRegistry.InstallPathKey;
                }
                else
                {
                    regKeyName = CPSQLRegistry.InstallPathKey_x64;
                }
                string regValueName = CPSQLRegistry.InstallPath;
                cpInstallPath = GetValueFromRegistry(regKeyName, regValueName, string.Empty);
                // A path ending in "Station", compared without regard to case, is cut at its last
                // hyphen and trailing spaces are trimmed, so "D:\Pos - Station" becomes "D:\Pos".
                // A path with no hyphen makes Remove(-1) throw; the handler then returns the
                // untrimmed value already stored in cpInstallPath.
                if (cpInstallPath.EndsWith("Station", StringComparison.InvariantCultureIgnoreCase))
                {
                    cpInstallPath = cpInstallPath.Remove(cpInstallPath.LastIndexOf('-')).TrimEnd();
                }

                return cpInstallPath;
            }
            catch (Exception ex)
            {
                LogException("GetCPSQLInstallPathFromRegistry:", ex);
                return cpInstallPath;
            }
        }

        /// <summary>
        /// Opens the key under HKEY_LOCAL_MACHINE read-only and returns the value as a string. A
        /// missing key, a missing value, or a value whose string form is empty all give the
        /// default, and any exception gives an empty string instead.
        /// </summary>
        private string GetValueFromRegistry(string regKeyName, string regValueName, string defaultRegValueData)
        {
            try
            {
                string regValueData = defaultRegValueData;
                RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regKeyName);
                if (regKey != null)
                {
                    object val = regKey.GetValue(regValueName, defaultRegValueData);
                    if ((val != null) &&
                        (!string.IsNullOrEmpty(Convert.ToString(val))))
                    {
                        regValueData = Convert.ToString(val);
                    }
                    regKey.Close();
                }

                return regValueData;
            }
            catch (Exception ex)
            {
                LogException("GetValueFromRegistry: ", ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// All three arguments must be non-empty; otherwise the thrown ArgumentNullException is
        /// caught below and logged, and nothing is written.
        /// </summary>
        private void CreateCompaniesXmlFile(string fileName, string topLevelDir, string companyAlias)
        {
            try
            {
                if (string.IsNullOrEmpty(fileName))
                {
                    throw new ArgumentNullException(@"fileName", @"The fileName parameter cannot be null!");
                }

                if (string.IsNullOrEmpty(topLevelDir))
                {
                    throw new ArgumentNullException(@"topLevelDir", @"The topLevelDir parameter cannot be null!");
                }

                if (string.IsNullOrEmpty(companyAlias))
                {
                    throw new ArgumentNullException(@"companyAlias", @"The companyAlias parameter cannot be null!");
                }

                // Produces a TopLevelDirectories root holding one TopLevelDir with Path and
                // Type="0". That element contains Companies holding one Company with the alias and
                // the three flags.
                XElement root = new XElement(CompaniesXml.TopLevelDirectoriesElem);
                XElement topLevelDirNode = new XElement(CompaniesXml.TopLevelDirElem);
                topLevelDirNode.Add(new XAttribute(CompaniesXml.PathAttr, topLevelDir));
                topLevelDirNode.Add(new XAttribute(CompaniesXml.TypeAttr, 0)); // 0 = CounterPointSQL

                XElement companies = new XElement(CompaniesXml.CompaniesElem);
                XElement company = new XElement(CompaniesXml.CompanyElem);
                company.Add(new XAttribute(CompaniesXml.AliasAttr, companyAlias));
                // Boolean attributes are written as "true", so the one generated company starts
                // with all three flags on.
                company.Add(new XAttribute(CompaniesXml.CustomerConnectFlagAttr, true));
                company.Add(new XAttribute(CompaniesXml.SmartAlertsFlagAttr, true));
                company.Add(new XAttribute(CompaniesXml.NROIntegrationFlagAttr, true));

                companies.Add(company);
                topLevelDirNode.Add(companies);
                root.Add(topLevelDirNode);
                // Save creates or overwrites the file. It throws if the folder does not exist, and
                // that exception is caught and logged below.
                root.Save(fileName);

                LogMessage(string.Format(@"Successfully created [{0}] file...", fileName));
            }
            catch (Exception ex)
            {
                LogException("CreateCompaniesXmlFile: ", ex);
            }
        }

        /// <summary>
        /// Puts the log in the Install folder. When the base dir resolves to empty, this becomes
        /// the relative path Install\CyriToCustomAction.log, resolved against the process's
        /// current directory.
        /// </summary>
        private string LogFileName
        {
            get
            {
                return Path.Combine(InstallDir, LOG_FILE_NAME);
            }
        }

        /// <summary>
        /// Prefers the 32-bit Program Files folder on 64-bit Windows, so every path built here
        /// points at the same location whatever the machine's bitness. It can return null when
        /// neither variable is set.
        /// </summary>
        private string ProgramFilesDir
        {
            get
            {
                // If valid, use x86 version of Program Files folder...
                if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable(@"ProgramFiles(x86)")))
                {
                    return Environment.GetEnvironmentVariable(@"ProgramFiles(x86)");
                }
                // Otherwise attempt to return Program Files folder
                else
                {
                    return Environment.GetEnvironmentVariable(@"ProgramFiles");
                }
            }
        }

        private string IntegrationAgentBaseDir
        {
            get
            {
                string integrationAgentBaseDir = string.Empty;
                try
                {
                    // If ProgramFilesDir is null, Path.Combine throws, and the catch leaves this
                    // as an empty string; every path built on it then becomes relative.
                    integrationAgentBaseDir = Path.Combine(ProgramFilesDir, @"Melbevia Systems\Integration Agent");
                }
                catch (Exception)
                {
                    // Ignore errors...
                }

                return integrationAgentBaseDir;
            }
        }

        /// <summary>
        /// InstallDir and CounterPointCoreDir follow the same pattern: they return an empty string
        /// on any Path.Combine failure, never null.
        /// </summary>
        private string InstallDir
        {
            get
            {
                string installDir = string.Empty;

                try
                {
                    installDir = Path.Combine(IntegrationAgentBaseDir, @"Install");
                }
                catch (Exception)
                {
                    // Ignore errors...
                }

                return installDir;
            }
        }

        private string CounterPointCoreDir
        {
            get
            {
                string counterPointCoreDir = string.Empty;
                try
                {
                    counterPointCoreDir = Path.Combine(IntegrationAgentBaseDir, @"Bin\CounterPointCore");
                }
                catch (Exception)
                {
                    // Ignore errors...
                }

                return counterPointCoreDir;
            }
        }

        /// <summary>
        /// Resolves to IntegrationAgentBaseDir\Bin\CounterPointCore\Companies.xml. Both the
        /// existence check and the generated file use this one path.
        /// </summary>
        private string CompaniesXmlFileNameAndPath
        {
            get
            {
                string companiesXmlFileNameAndPath = string.Empty;
                try
                {
                    companiesXmlFileNameAndPath = Path.Combine(CounterPointCoreDir, CompaniesXml.FileName);
                }
                catch (Exception)
                {
                    // Ignore errors...
                }

                return companiesXmlFileNameAndPath;
            }
        }

        private void TruncateLogFile()
        {
            try
            {
                // The length check runs only after File.Exists, and an oversized log is deleted
                // outright, not shortened.
                if ((File.Exists(LogFileName)) &&
                    (new FileInfo(LogFileName).Length > MAX_LOG_FILE_SIZE))
                {
                    File.Delete(LogFileName);
                }
            }
            catch (Exception)
            {
                // Swallow the error
            }
        }

        /// <summary>
        /// Opens the writer in append mode on first use and keeps it open, so all entries from one
        /// run go to one handle. If opening fails, _logger stays null and the next call tries
        /// again.
        /// </summary>
        private void LogMessage(string message)
        {
            try
            {
                if (_logger == null)
                {
                    _logger = new StreamWriter(LogFileName, true);
                }

                // Each line is stamped with the local short date and long time. Flushing after
                // every line keeps entries on disk even if the process ends before CloseLog runs.
                _logger.WriteLine("{0} {1} - {2}", DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString(), message);
                _logger.Flush();
            }
            catch (Exception)
            {
                // Swallow the error
            }
        }

        /// <summary>
        /// Appends each inner exception's message in turn, giving lines such as "Load: Exception:
        /// outer InnerException: inner", so the whole chain fits on one log line.
        /// </summary>
        private void LogException(string message, Exception exception)
        {
            try
            {
                StringBuilder msg = new StringBuilder(message);
                msg.Append(@" Exception: ");
                msg.Append(exception.Message);
                Exception inner = exception.InnerException;
                while (inner != null)
                {
                    msg.Append(@" InnerException: ");
                    msg.Append(inner.Message);
                    inner = inner.InnerException;
                }

                LogMessage(msg.ToString());
            }
            catch (Exception)
            {
                // Swallow the error
            }
        }

        /// <summary>
        /// Closes the writer opened by LogMessage. OnAfterInstall calls this in its finally block
        /// so the file handle is released when the step ends.
        /// </summary>
        private void CloseLog()
        {
            try
            {
                if (_logger != null)
                {
                    _logger.Close();
                    _logger = null;
                }
            }
            catch (Exception)
            {
                // Ignore errors
            }
        }

        #region AUTOGENERATED CODE

        // Clean up any resources being used.
        protected override void Dispose(bool disposing)
        {
            // Only a dispose from managed code releases the container; a finalizer call passes the
            // request on to the base class alone.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        // Required method for Designer support - do not modify
        // the contents of this method with the code editor.
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

        #endregion AUTOGENERATED CODE

    }
}
