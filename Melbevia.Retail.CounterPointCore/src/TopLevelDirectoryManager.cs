/*
 * Manages one top-level directory and the companies configured under it. The constructor registers
 * file managers for the companies and registration INI files, and Start, Stop and SynchFiles drive
 * those managers together. Configure reads the site type and the Company elements from an XML
 * element, adding or updating companies by alias and dropping those no longer listed.
 * UpdateCompanyInfo then copies connection info and the serial number from the file managers onto
 * each company. UpdateFeatures asks the integration agent web service whether each company's
 * serial number has each of three products registered, and stores the enabled flags in the
 * company's Features map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Xml.Linq;
using Melbevia.Retail.CounterPointCore.Platform;
using Melbevia.Retail.CounterPointCore.Platform.Utility;
using Melbevia.Retail.CounterPointCoreServiceApplication.IntegrationAgentServiceReference;
using Melbevia.Retail.IntegrationAgent;

namespace Melbevia.Retail.CounterPointCore
{
    internal class TopLevelDirectoryManager : IDirectoryManager
    {
        IServiceModuleContext _serviceModuleContext;

        #region Properties
        public List<ICompany> Companies { get; set; }
        public List<IFileManager> FileManagers { get; set; }
        public string Path { get; set; }

        /// <summary>
        /// Starts at Single. Configure may replace it with any integer from the Type attribute, and
        /// any value above Single means every Company element is loaded.
        /// </summary>
        public int SiteType { get; private set; }

        #endregion

        public TopLevelDirectoryManager(IServiceModuleContext serviceModuleContext, string path)
        {
            // Rejects both null and empty paths.
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path", "Path cannot be null in constructor");
            }
            _serviceModuleContext = serviceModuleContext;
            Companies = new List<ICompany>();
            SiteType = (int)CounterPointSiteType.Single;
            // Path must be set before the AddFileManager calls below, because they copy Path into
            // each manager's PathToMonitor.
            Path = path;
            FileManagers = new List<IFileManager>();
            AddFileManager(new CompanyIniFileMgr(_serviceModuleContext));
            AddFileManager(new RegistrationIniFileMgr(_serviceModuleContext));
        }

        public void UpdateCompanyInfo()
        {
            // The constructor adds one manager for each file name, so each lookup finds exactly
            // that manager as long as the list keeps only those two.
            var companyIniFileMgr = (CompanyIniFileMgr) FileManagers.SingleOrDefault(x => x.FileToMonitor == CompanyIniFileMgr.COMPANIES_INI_FILENAME);
            var registrationIniFileMgr = (RegistrationIniFileMgr)FileManagers.SingleOrDefault(x => x.FileToMonitor == RegistrationIniFileMgr.REGISTRATION_INI_FILENAME);
            foreach (var company in Companies)
            {
                SetDbInfo(company, companyIniFileMgr); 
                SetSerialNumber(company, registrationIniFileMgr);
            }
        }
        /// <summary>
        /// Fills connection info only once, from the company INI manager's entry for the alias,
        /// then has the company refresh its info on every call.
        /// </summary>
        private void SetDbInfo(ICompany company, CompanyIniFileMgr fileMgr)
        {
            // An existing ConnectionInfo is kept, so later INI changes do not replace it here.
            if (company.ConnectionInfo == null)
            {
                company.ConnectionInfo = fileMgr[company.CompanyAlias];
            }
            company.UpdateInfo();
        }

        private void SetSerialNumber(ICompany company, RegistrationIniFileMgr fileMgr)
        {
            // Assigns only when the values differ. String.Compare orders null before any string
            // and treats two nulls as equal, so a null company value picks up a non-null file
            // value.
            if (String.Compare(company.SerialNumber, fileMgr.SerialNumber) != 0 )
            {
                company.SerialNumber = fileMgr.SerialNumber;
            }
        }

        /// <summary>
        /// Uses one web service client for the whole pass and disposes it after every company has
        /// been checked. Any exception that escapes ends the pass and is only logged.
        /// </summary>
        public void UpdateFeatures(string integrationAgentWebServiceUri)
        {
            try
            {
                Log.Debug("Updating features for all companies in [{0}]...", Path);

                // If creation failed, webSvcClient is null. The using block then skips disposal,
                // and each feature check throws inside IsProductRegistered, where the error is
                // logged and the feature counted as unregistered.
                using (var webSvcClient = CreateWebServiceClient(integrationAgentWebServiceUri))
                {
                    Companies.ForEach(x => UpdateFeaturesForCompany(x, webSvcClient));
                }
            }
            catch (Exception ex)
            {
                LogException("UpdateFeatures:", ex);
            }
        }

        /// <summary>
        /// Checks the three features in a fixed order, each as a separate web call keyed by serial
        /// number and product code.
        /// </summary>
        private void UpdateFeaturesForCompany(ICompany company, IntegrationAgentSoapClient webSvcClient)
        {
            Log.Info("Updating features for company [{0}:{1}]...", company.CompanyAlias, company.SerialNumber);
              
            // These feature-name keys equal the values of the CompaniesXml flag attribute
            // constants.
            UpdateFeatureForCompany(company, webSvcClient, "CustomerConnect", ProductCodes.CustomerConnect);
            UpdateFeatureForCompany(company, webSvcClient, "SmartAlerts", ProductCodes.SmartAlerts);
            UpdateFeatureForCompany(company, webSvcClient, "NROIntegration", ProductCodes.NROIntegration);
        }

        private void UpdateFeatureForCompany(ICompany company, IntegrationAgentSoapClient webSvcClient, string featureName, string productCode)
        {
            bool isRegistered;
            bool isEnabled;

            isRegistered = IsProductRegistered(webSvcClient, company.SerialNumber, productCode, out isEnabled);
            // On an error the existing Features entry is left as it was, so a failed call never
            // clears a stored flag.
            if (isRegistered)
            {
                Log.Info("Feature [{0}] is {1} for company [{2}:{3}]", featureName, isEnabled ? "enabled" : "NOT enabled ", company.CompanyAlias, company.SerialNumber);

                // Updates or inserts the flag, e.g. an enabled result sets Features["SmartAlerts"]
                // to true whether or not the key existed.
                if (company.Features.ContainsKey(featureName))
                {
                    company.Features[featureName] = isEnabled;
                }
                else
                {
                    company.Features.Add(featureName, isEnabled);
                }
            }
            else
            {
                Log.Warn("Error updating [{0}] feature for company [{1}:{2}]!", featureName, company.CompanyAlias, company.SerialNumber);
            }
        }

        /// <summary>
        /// Builds a client with a default BasicHttpBinding for the given address. If
        /// EndpointAddress rejects the URI, the error is logged and null is returned instead of an
        /// exception.
        /// </summary>
        private IntegrationAgentSoapClient CreateWebServiceClient(string integrationAgentWebServiceUri)
        {
            IntegrationAgentSoapClient webSvcClient = null;

            try
            {
                var basicHttpBinding = new BasicHttpBinding();
                var endpointAddress = new EndpointAddress(integrationAgentWebServiceUri);

                webSvcClient = new IntegrationAgentSoapClient(basicHttpBinding, endpointAddress);
            }
            catch (Exception ex)
            {
                LogException("CreateWebServiceClient:", ex);
                webSvcClient = null;
            }

            return webSvcClient;
        }

        /// <summary>
        /// Maps the service's integer result: a negative value is an error, 0 or more counts as
        /// registered, and only exactly 1 means enabled. For example, 1 gives registered and
        /// enabled, 0 or 2 give registered but not enabled, and -1 gives false with a warning.
        /// </summary>
        private bool IsProductRegistered(IntegrationAgentSoapClient webSvcClient, string serialNumber, string productCode, out bool isEnabled)
        {
            const int SuccessEnableCode = 1;

            bool isRegistered = false;

            isEnabled = false;

            try
            {
                var retVal = webSvcClient.IsProductRegistered(serialNumber, productCode);

                if (retVal >= 0)
                {
                    isEnabled = (SuccessEnableCode == retVal);
                    isRegistered = true;
                }
                else
                {
                    Log.Warn("IsProductRegistered web service call returned an error [{0}]!", retVal);
                }
            }
            catch (Exception ex)
            {
                // A failed call is treated like an error code, and isEnabled stays false.
                LogException("IsProductRegistered:", ex);
                isRegistered = false;
            }

            return isRegistered;
        }

        /// <summary>
        /// Checks the given path, not this manager's Path.
        /// </summary>
        public bool Exists(string path)
        {
            return Directory.Exists(path);
        }

        /// <summary>
        /// Start, Stop and SynchFiles each act on every registered file manager in the order they
        /// were added: company INI first, then registration INI.
        /// </summary>
        public void Start()
        {
            FileManagers.ForEach(x => x.FileMonitor.Start());
        }

        public void Stop()
        {
            FileManagers.ForEach(x => x.FileMonitor.Stop());
        }

        public void SynchFiles()
        {
            FileManagers.ForEach(x => x.SynchFile());
        }

        /// <summary>
        /// Expects a top-level directory element. The optional integer Type attribute sets SiteType
        /// before companies are loaded, because LoadCompanies uses it to decide how many Company
        /// elements to take. Exceptions, including those rethrown by LoadCompanies, are logged and
        /// not passed on, so a partly applied configuration can remain.
        /// </summary>
        public void Configure(XElement configElem)
        {
            try
            {
                var siteTypeAttr = configElem.Attribute(CompaniesXml.TypeAttr);
                if (siteTypeAttr != null)
                {
                    var type = 0;
                    // A non-numeric Type keeps the current SiteType: Single on first use, or the
                    // value from an earlier Configure call.
                    if (Int32.TryParse(siteTypeAttr.Value, out type))
                    {
                        SiteType = type;
                    }
                    else
                    {
                        Log.Warn("Invalid value [{0}] for {1} attribute!", siteTypeAttr.Value, CompaniesXml.TypeAttr);
                    }
                }
                // SingleOrDefault throws if the element has more than one direct Companies child,
                // and the catch below logs it.
                var companiesElem = configElem.Elements().SingleOrDefault(x => x.Name == CompaniesXml.CompaniesElem);

                if (companiesElem != null)
                {
                    LoadCompanies(companiesElem);
                }
                else
                {
                    Log.Warn("<{0}> tag specified, but does not contain any <{1}> elements!", CompaniesXml.TopLevelDirElem, CompaniesXml.CompaniesElem);
                }
            }
            catch (Exception ex)
            {
                LogException("Configure:", ex);
            }
        }

        /// <summary>
        /// Brings Companies in line with the XML: it adds or reconfigures the listed companies,
        /// then removes those whose alias is no longer listed. A Companies element with no Company
        /// children leaves the existing companies in place.
        /// </summary>
        private void LoadCompanies(XElement companiesElem)
        {
            IEnumerable<XElement> companyElems;
            List<string> companyAliasesToAdd;
            List<string> companyAliasesInStore;

            try
            {
                companyElems = from x in companiesElem.Elements(CompaniesXml.CompanyElem)
                               select x;

                // Single site mode takes only the first Company element; multi-site mode takes
                // them all.
                if (companyElems.Count() > 0)
                {
                    if (SiteType > (int)CounterPointSiteType.Single)
                    {
                        foreach (var companyElem in companyElems)
                        {
                            AddCompany(companyElem);
                        }
                    }
                    else
                    {
                        AddCompany(companyElems.First());
                        if (companyElems.Count() > 1)
                        {
                            Log.Warn("<{0}> tag contains multiple <{1}> elements for single site mode - only the first one [{2}] will be used!", CompaniesXml.CompaniesElem, CompaniesXml.CompanyElem, Companies[0].CompanyAlias);
                        }
                    }

                    // Builds the aliases the same way AddCompany does, so a missing Alias
                    // attribute maps to an empty string on both sides. For example, if the store
                    // holds A and B and the XML lists B and C, C is added above and A is removed
                    // here.
                    companyAliasesToAdd = (from x in (SiteType > (int)CounterPointSiteType.Single ? companyElems : companyElems.Take(1))
                                           select (x.Attribute(CompaniesXml.AliasAttr) != null) ? x.Attribute(CompaniesXml.AliasAttr).Value : string.Empty).ToList();

                    companyAliasesInStore = (from x in Companies
                                             select x.CompanyAlias).ToList();

                    var companyAliasesToRemove = companyAliasesInStore.Except(companyAliasesToAdd).ToList();

                    companyAliasesToRemove.ForEach(x => RemoveCompany(x));
                }
                else
                {
                    Log.Warn("<{0}> tag specified, but does not contain any <{1}> elements!", CompaniesXml.CompaniesElem, CompaniesXml.CompanyElem);
                }

                Log.Info("Top level directory [{0}] contains {1} companies", Path, Companies.Count);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Points the manager at this directory and sets up its monitor before adding it, so Start
        /// can later start every monitor.
        /// </summary>
        private void AddFileManager<T>(T fileManager)
            where T:IFileManager
        {
            fileManager.PathToMonitor = Path;
            fileManager.ConfigureFileMonitor();
            FileManagers.Add(fileManager);
        }

        /// <summary>
        /// Reuses an existing company with the same alias, so repeated Configure calls update
        /// companies rather than duplicate them. The directory and site type are set before
        /// company.Configure is called. A failure is logged and not rethrown, so a company added
        /// just before a failing Configure stays in the list.
        /// </summary>
        private void AddCompany(XElement companyElem)
        {
            try
            {
                string companyAlias = (companyElem.Attribute(CompaniesXml.AliasAttr) != null) ? companyElem.Attribute(CompaniesXml.AliasAttr).Value : string.Empty;
                var company = Companies.SingleOrDefault(x => x.CompanyAlias == companyAlias);
                if (company == null)
                {
                    company = new Company(companyAlias, _serviceModuleContext);
                    Companies.Add(company);
                    Log.Debug("Added company [{0}] to list of companies for [{1}] top level dir", companyAlias, Path);
                }
                company.TopLevelDir = Path;
                company.SiteType = SiteType;
                company.Configure(companyElem);
            }
            catch (Exception ex)
            {
                LogException("AddCompany:", ex);
            }

        }
        /// <summary>
        /// Removes every company with that alias, and logs only if one was removed.
        /// </summary>
        private void RemoveCompany(string companyAlias)
        {
            if (Companies.RemoveAll(x => x.CompanyAlias == companyAlias) > 0)
            {
                Log.Debug("Removed [{0}] company alias from [{1}] top level dir", companyAlias, Path);
            }
        }

        #region Logging
        private IRetailLogger Log
        {
            get { return _serviceModuleContext.GetLogger(); }
        }

        /// <summary>
        /// Flattens the exception chain into one error line, outer message first.
        /// </summary>
        private void LogException(string message, Exception exception)
        {
            var errorMessage = new StringBuilder(message);
            errorMessage.Append(" Exception:");
            errorMessage.Append(exception.Message);
            var inner = exception.InnerException;
            while (inner != null)
            {
                errorMessage.Append(" InnerException:");
                errorMessage.Append(inner.Message);
                inner = inner.InnerException;
            }
            Log.Error(errorMessage.ToString());
        }
        #endregion
    }
}
