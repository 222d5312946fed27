using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using Melbevia.Retail.IntegrationAgent;
using Melbevia.Retail.CounterPointCore.Platform;
using Melbevia.Retail.CounterPointCore.Platform.Utility;

namespace Melbevia.Retail.CounterPointCore
{
    /// <summary>
    /// The CounterPointCore Service Module for the RetailServices Integration Agent
    /// </summary>
    [ServiceModule(ServiceModuleName)]
    public class CounterPointCoreServiceModule :IServiceModule
    {
        /// <summary>
        /// The name of this service module.
        /// </summary>
        private const string ServiceModuleName = "CounterPointCore";

        /// <summary>
        /// The service module context information.
        /// </summary>
        private IServiceModuleContext _serviceModuleContext;

        /// <summary>
        /// Manages obtaining the config from the web service
        /// </summary>
        private CounterPointCoreConfigMgr _configManager;

        /// <summary>
        /// Manages the companies xml file for the service app
        /// </summary>
        private CompaniesXmlFileMgr _companiesXmlFileMgr;

        /// <summary>
        /// The last time features were checked.
        /// </summary>
        private DateTime _lastFeatureCheckTimeStamp;

        /// <summary>
        /// Initializes the service module.
        /// For Service Modules this method is executed only once when the service application is started.          
        /// </summary>
        /// <param name="serviceModuleContext"></param>
        /// <returns></returns>
        public bool Initialize(IServiceModuleContext serviceModuleContext)
        {
            try
            {
                _serviceModuleContext = serviceModuleContext;
                Log.Info("Initializing {0} service module.", _serviceModuleContext.ServiceModuleName);

                _lastFeatureCheckTimeStamp = DateTime.MinValue;

                //We do not want to use the cron schedule
                _serviceModuleContext.SchedulerConfig.UseCronSchedule = false;
                //We want to run after 1 minute.  (This should override a setting in the config file.)
                _serviceModuleContext.SchedulerConfig.IntervalMinutes = 1;
                //We want to run right after the interval has passed.
                _serviceModuleContext.SchedulerConfig.IntervalRunImmediately = true;


                //Create and load the config
                _configManager = new CounterPointCoreConfigMgr(_serviceModuleContext);
                _configManager.LoadConfig();

                //Create our companies xml *** File Manager***
                _companiesXmlFileMgr = new CompaniesXmlFileMgr(_serviceModuleContext);
                //Allow the file manager to monitor for changes to the directory
                _companiesXmlFileMgr.PathToMonitor = _serviceModuleContext.AppContext.ServiceAppBinDirectory;
                _companiesXmlFileMgr.ConfigureFileMonitor();

                
                return true;
            }
            catch (Exception e)
            {
                LogException("Initialize:", e);
                return false;
            }
        }

        /// <summary>
        /// Starts operation of the service module.
        /// For Service Modules this method is executed only once when the service application is started.          
        /// </summary>
        /// <returns>true if successfully started, otherwise false.</returns>
        public bool Start()
        {            
            //Start the companies xml file manager
            _companiesXmlFileMgr.FileMonitor.Start();

            RefreshConfig();

            return true;
        }

        /// <summary>
        /// Stops operation of the service module.
        /// </summary>
        /// <returns>true if successfully stopped, otherwise false.</returns>
        public bool Stop()
        {
            //Stop the companies xml file manager
            _companiesXmlFileMgr.FileMonitor.Stop();
            //Stop all the console apps
            _companiesXmlFileMgr.TopLevelManagers.ForEach(x => x.Stop());

            return true;
        }

        /// <summary>
        /// Executes a configured task within the service module.
        /// This method may get called on a frequent basis, if the <code>_serviceModuleContext.SchedulerConfig.IntervalMinutes</code> value is less than 60,
        /// otherwise this method only gets executed after the <code>_serviceModuleContext.SchedulerConfig.IntervalMinutes</code> value minutes has elapsed.
        /// For Service Modules this method is executed on a frequent poll.         
        /// </summary>
        /// <param name="state">Object that was passed in to the callback delegate when the thread was created.</param>
        public void Execute(object state)
        {
            try
            {
                RefreshConfig();
            }
            catch (Exception e)
            {
                LogException("Execute:", e);
            }
        }


        /// <summary>
        /// Refreshes the config for the service application.
        /// </summary>
        private void RefreshConfig()
        {
            try
            {
                _companiesXmlFileMgr.SynchFile(); // should cause directory file managers to reinitialize if file contents have changed
                _companiesXmlFileMgr.TopLevelManagers.ForEach(x => x.SynchFiles());
                //Update company names, site keys(serial numbers), features, etc from companies.xml file and Console Apps.xml files
                UpdateCompanyInfo();
            }
            catch (Exception e)
            {
                LogException("RefreshConfig:", e);
            }            
        }

        /// <summary>
        /// Update company names, site keys(serial numbers), features, etc from companies.xml file and Console Apps.xml files
        /// </summary>
        private void UpdateCompanyInfo()
        {
            try
            {
                List<SerializableDictionary<string, string>> companyInfoList = new List<SerializableDictionary<string, string>>();

                //destroy and recreate key list
                var siteKeyList = new List<string>();

                _companiesXmlFileMgr.TopLevelManagers.ForEach(x => x.UpdateCompanyInfo());

                UpdateCompanyFeatures();

                foreach (var topLevelManager in _companiesXmlFileMgr.TopLevelManagers)
                {
                    foreach (var company in topLevelManager.Companies.Where(x => x.ConnectionInfo != null && !string.IsNullOrEmpty(x.SerialNumber)))
                    {
                        var companyInfo = new SerializableDictionary<string, string>();
                        string siteKey;
                        if (company.SiteType > (int)CounterPointSiteType.Single)
                        {//remote
                            siteKey = string.Format("{0}_{1}", company.SerialNumber, company.CompanyAlias);
                        }
                        else
                        {//not remote
                            siteKey = company.SerialNumber;
                        }
                        companyInfo.Add("Key", siteKey);
                        companyInfo.Add("SiteType", company.SiteType.ToString());
                        companyInfo.Add("StoreQuery", company.StoreQuery);
                        companyInfo.Add("StoreInfoQuery", company.StoreInfoQuery);
                        companyInfo.Add("ProductProperties", company.SerializedProperties);
                        
                        //if the SmartAlerts feature is set to true for the company
                        //; then we will consider a company not being a hub to be viable for SmartAlerts processing
                        bool runCondition = false;
                        if (company.Features["SmartAlerts"])
                        {
                            runCondition = !company.IsHub;
                        }
                        companyInfo.Add("SmartAlertsRunCondition", runCondition.ToString());

                        //if the CustomerConnect feature is set to true for the company
                        //; then we will consider a company to be viable for CustomerConnect processing
                        runCondition = false;
                        if (company.Features["CustomerConnect"])
                        {
                            //When using remotes: run from the hub
                            runCondition = company.IsHub || ServerRoleType.StandAlone == company.ServerRole;
                        }
                        companyInfo.Add("CustomerConnectRunCondition", runCondition.ToString());

                        //if the NROIntegration feature is set to true for the company
                        //; then we will consider a company to be viable for NROIntegration processing
                        runCondition = false;
                        if (company.Features["NROIntegration"])
                        {
                            //When using remotes: run from the hub
                            runCondition = company.IsHub || ServerRoleType.StandAlone == company.ServerRole;
                        }
                        companyInfo.Add("NROIntegrationRunCondition", runCondition.ToString());
                        
                        companyInfo.Add("SerialNumber", company.SerialNumber);
                        companyInfo.Add("TopLevelDir", company.TopLevelDir);
                        companyInfo.Add("CompanyAlias", company.CompanyAlias);
                        companyInfo.Add("ConnectionString", company.ConnectionString);
                        companyInfo.Add("IsHub", company.IsHub.ToString());
                        companyInfo.Add("ServerRole", company.ServerRole.ToString());
                        companyInfo.Add("DbVersion", company.DbVersion);

                        companyInfoList.Add(companyInfo);
                        //add the site key to the list
                        siteKeyList.Add(siteKey);                        
                    }//foreach
                }//foreach

                SetCompanyInfoAppVariable(companyInfoList);
                SetSiteKeysAppVariable(siteKeyList);
            }
            catch (Exception)
            {
                throw;
            }
        }        

        /// <summary>
        /// Updates company features by polling integration agent when app first loads and at set intervals 
        /// </summary>
        private void UpdateCompanyFeatures()
        {
            var currentTimeStamp = DateTime.Now;

            var lapsedTime = currentTimeStamp.Subtract(_lastFeatureCheckTimeStamp);
            if (lapsedTime.TotalSeconds >= (_configManager.Config.FeatureCheckMinutes * 60))
            {
                var hubCompanies = _companiesXmlFileMgr.TopLevelManagers.Where(x => x.SiteType == (int)CounterPointSiteType.Single).ToList();
                if (hubCompanies.Count > 0)
                {
                    Log.Info("Updating features...");
                    hubCompanies.ForEach(x => x.UpdateFeatures(_configManager.Config.IntegrationAgentWebServiceUri));

                    Log.Debug("Saving companies.xml file with updated features...");
                    _companiesXmlFileMgr.WriteFile();
                    _lastFeatureCheckTimeStamp = currentTimeStamp;
                }
            }
        }   

        /// <summary>
        /// Sets the global application variable for threads to use
        /// </summary>
        /// <param name="companyInfoList"></param>
        private void SetCompanyInfoAppVariable(List<SerializableDictionary<string, string>> companyInfoList)
        {            
            try
            {
                if (companyInfoList.Count > 0)
                {
                    Log.Debug("Setting [{0}] service application variable with info for {1} companies", "ExecutionInstanceInfo", companyInfoList.Count);

                    //Add company info to application variable
                    StringWriter stringWriter = new StringWriter();
                    using (stringWriter)
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(List<SerializableDictionary<string, string>>));
                        serializer.Serialize(stringWriter, companyInfoList);
                        _serviceModuleContext.AppContext.SetApplicationVariable("ExecutionInstanceInfo", stringWriter.ToString());
                        stringWriter.Close();
                    }//using
                }//if
                else
                {
                    Log.Error("Cannot populate [{0}] service application variable - no companies available!", "ExecutionInstanceInfo");
                }
            }
            catch (Exception e)
            {
                LogException("SetCompanyInfoAppVariable:", e);
            }
        }

        /// <summary>
        /// Sets the global application variable for threads to use
        /// </summary>
        /// <param name="siteKeyList"></param>
        private void SetSiteKeysAppVariable(List<string> siteKeyList)
        {
            try
            {
                if (siteKeyList.Count > 0)
                {
                    Log.Debug("Setting [{0}] service application variable with {1} serial numbers", "SiteKeyList", siteKeyList.Count);

                    StringWriter stringWriter = new StringWriter();
                    using (stringWriter)
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(List<string>));
                        serializer.Serialize(stringWriter, siteKeyList);

                        _serviceModuleContext.AppContext.SetApplicationVariable("MelbeviaIntegrationAgent", "SiteKeyList", stringWriter.ToString());
                        stringWriter.Close();
                    }//using
                }//if
                else
                {
                    Log.Error("Cannot populate [{0}] service application variable - no serial numbers available!", "SiteKeyList");
                }
            }
            catch (Exception e)
            {
                LogException("SetSiteKeysAppVariable:", e);
            }
        }

        #region local to this service module templates

        /// <summary>
        /// Accessor to the retail logger for this service module.
        /// </summary>
        private IRetailLogger Log
        {
            get { return _serviceModuleContext.Log; }
        }

        /// <summary>
        /// Helper method for logging exceptions
        /// </summary>
        /// <param name="message"></param>
        /// <param name="exception"></param>
        private void LogException(string message, Exception exception)
        {
            //Log outer exception
            StringBuilder builder = new StringBuilder(message);
            builder.Append(" Exception:");
            builder.Append(exception.Message);

            //Log any inner exceptions as well
            Exception innerException = exception.InnerException;
            while (innerException != null)
            {
                builder.Append(" InnerException:");
                builder.Append(innerException.Message);
                innerException = innerException.InnerException;
            } //while

            Log.Error(builder.ToString());
        }

        #endregion
    }//class
}//namespace
