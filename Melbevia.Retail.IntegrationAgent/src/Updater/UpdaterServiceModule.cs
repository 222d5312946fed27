/*
 * Runs on a scheduler as the updater service module. Each run reports the versions of the
 * installed service applications to a host SOAP web service, downloads the upgrade packages the
 * host lists, checks each one's MD5 checksum and queues it in the RCPackageInbounds table, and
 * then purges old update package entries. Initialize must run first, because it stores the module
 * context that the Log property and every later step read, sets the schedule, looks up the sender
 * id and loads the web service and download URIs. Start and Stop only return true, and Execute's
 * steps log failures rather than throwing them to the scheduler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Linq;
using System.Diagnostics;
using System.Net;
using System.IO;
using System.Security.Cryptography;
using Melbevia.Retail.IntegrationAgent.Contracts;
using Melbevia.Retail.IntegrationAgent.Platform;
using Melbevia.Retail.IntegrationAgent.Runtime;
using static Melbevia.Retail.IntegrationAgent.Runtime.AgentRuntimeApp;
using Melbevia.Retail.IntegrationAgent.Runtime.DataModel;
using System.ServiceModel;
using Melbevia.Retail.IntegrationAgent.Runtime.IntegrationAgentWebService;
using System.Xml.Serialization;

using Melbevia.Connect;
using Melbevia.Connect.Persistence;

namespace Melbevia.Retail.IntegrationAgent.Updater
{
    [ServiceModule("Updater")]
    public class UpdaterServiceModule : IServiceModule
    {
        #region Constants

        private const string SITE_KEY_LIST_APPLICATION_VAR = "SiteKeyList";
        /// <summary>
        /// These defaults apply unless the instance config holds a non-empty override; see
        /// LoadConfig.
        /// </summary>
        private const string DEFAULT_INTEGRATION_AGENT_WEB_SERVICE_URI = "https://www.agentupdates.example/IntegrationAgent/Services/IntegrationAgent.asmx";
        private const string INTEGRATION_AGENT_WEB_SERVICE_URI_ELEM = "IntegrationAgentWebServiceUri";
        /// <summary>
        /// The download URI is joined to package file names by plain concatenation, so it needs a
        /// trailing slash.
        /// </summary>
        private const string DEFAULT_DOWNLOAD_URI = "http://www.agentupdates.example/IntegrationAgent/Updates/";
        private const string DOWNLOAD_URI_ELEM = "DownloadUri";
        /// <summary>
        /// Queued packages carry this sender, while the id read from the database goes to the web
        /// service request.
        /// </summary>
        private const string DEFAULT_RC_SENDER = "MelbeviaHost";
        private const string XML_NODE_SERVICE_APPLICATIONS = "ServiceApplications";
        private const string XML_NODE_SERVICE_APPLICATION = "ServiceApplication";
        private const string XML_NODE_UPGRADE_PACKAGES = "UpgradePackages";
        private const string XML_NODE_UPGRADE_PACKAGE = "UpgradePackage";
        private const string XML_ATTR_NAME = "Name";
        private const string XML_ATTR_VERSION = "Version";
        private const string XML_ATTR_CHECKSUM = "Checksum";

        #endregion

        #region Private Members

        private IServiceModuleContext _serviceModuleContext;
        private string _integrationAgentWebServiceUri;
        private string _downloadUri;
        /// <summary>
        /// Read from the first RCSenders row in SetSenderId and sent with each version report; it
        /// stays null if that lookup fails.
        /// </summary>
        private string _senderId;

        #endregion

        #region Public Methods

        /// <summary>
        /// Sets a fixed 360-minute interval, which is 6 hours, instead of a cron schedule. Returns
        /// true even when the sender lookup fails, because SetSenderId logs and swallows its
        /// errors. Creating the working directory and LoadConfig are not guarded, so their
        /// exceptions escape.
        /// </summary>
        public bool Initialize(IServiceModuleContext serviceModuleContext)
        {

            _serviceModuleContext = serviceModuleContext;

            Log.Info("Initializing {0} service module.", _serviceModuleContext.ServiceModuleName);

            _serviceModuleContext.SchedulerConfig.UseCronSchedule = false;
            _serviceModuleContext.SchedulerConfig.IntervalMinutes = 360;
            _serviceModuleContext.SchedulerConfig.IntervalRunImmediately = false;
            _serviceModuleContext.SchedulerConfig.StartDelayMinutes = 1;

            UpdateEnvironment.CreateUpdatesWorkingDir(_serviceModuleContext.AppContext.GlobalContext.DirectoryConfig, new DirectoryHelper());
            SetSenderId();
            LoadConfig(_serviceModuleContext);

            return true;
        }

        /// <summary>
        /// When there are no RCSenders rows, FirstOrDefault returns null and reading SenderId
        /// throws NullReferenceException. That exception is caught and logged, and _senderId is
        /// left null.
        /// </summary>
        private void SetSenderId()
        {
            try
            {
                using (IntegrationAgentEntities entities = new IntegrationAgentEntities(_serviceModuleContext.GlobalContext.DatabaseManager.EntityFrameworkConnectionString))
                {
                    RCSender senderConfig = entities.RCSenders.FirstOrDefault();
                    _senderId = senderConfig.SenderId;
                }
            }
            catch (Exception e)
            {
                Log.LogException("SetSenderId", e);
            }
        }

        /// <summary>
        /// Each URI starts at its default and is replaced only by a non-empty element of the same
        /// name in the instance config. An element that is present but empty keeps the default and
        /// logs a warning, and a null instance config keeps both defaults.
        /// </summary>
        private void LoadConfig(IServiceModuleContext serviceModuleContext)
        {

            //Set default first
            _integrationAgentWebServiceUri = DEFAULT_INTEGRATION_AGENT_WEB_SERVICE_URI;
            Log.Info("Integration Agent Web Service URI - Default is [{0}]", _integrationAgentWebServiceUri);

            _downloadUri = DEFAULT_DOWNLOAD_URI;
            Log.Info("Download URI - Default is [{0}]", _downloadUri);

            //Override from instance config if present
            XElement instanceConfig = serviceModuleContext.InstanceConfig;

            if (instanceConfig != null)
            {
                XElement integrationAgentWebServiceUri = instanceConfig.Element(INTEGRATION_AGENT_WEB_SERVICE_URI_ELEM);

                if (integrationAgentWebServiceUri != null)
                {
                    if (!string.IsNullOrEmpty(integrationAgentWebServiceUri.Value))
                    {
                        _integrationAgentWebServiceUri = integrationAgentWebServiceUri.Value;
                        Log.Info("Integration Agent Web Service URI - Overriding to [{0}]", _integrationAgentWebServiceUri);
                    }
                    else
                    {
                        Log.Warn("<{0}> tag specified, but does not contain a value!", INTEGRATION_AGENT_WEB_SERVICE_URI_ELEM);
                    }

                }

                XElement downloadUri = instanceConfig.Element(DOWNLOAD_URI_ELEM);

                if (downloadUri != null)
                {
                    if (!string.IsNullOrEmpty(downloadUri.Value))
                    {
                        _downloadUri = downloadUri.Value;
                        Log.Info("Download URI - Overriding to [{0}]", _downloadUri);
                    }
                    else
                    {
                        Log.Warn("<{0}> tag specified, but does not contain a value!", DOWNLOAD_URI_ELEM);

                    }
                }
            }
        }

        public bool Start()
        {
            
            return true;
        }

        public bool Stop()
        {
            return true;

        }

        /// <summary>
        /// Reports service application versions to the host and purges old update packages.
        /// </summary>
        /// <param name="state"></param>
        public void Execute(object state)
        {
            // Each step catches its own exceptions, so purging still runs when the version report
            // fails.
            SendServiceAppVersionInfoToHost();
            PurgeUpdatePackages();

        }

        /// <summary>
        /// Always returns true, even after a logged failure, so the result cannot show whether the
        /// host was reached. An empty site key list is only warned about, and the request is still
        /// sent with it.
        /// </summary>
        [CodeQuality(NeedsRewriteForTestability = true)]
        public bool SendServiceAppVersionInfoToHost()
        {

            try
            {
                Log.Info("Checking for the latest service application versions.", "");
                IGlobalContext context = _serviceModuleContext.GlobalContext;
                string siteKeyList = _serviceModuleContext.AppContext.GetApplicationVariable(SITE_KEY_LIST_APPLICATION_VAR);

                if (string.IsNullOrEmpty(siteKeyList))
                    Log.Warn("No site keys present!", "");

                // If building the version list fails, this is an empty string and the request
                // still goes out.
                string serviceAppVersionInfo = GetServiceAppVersionInfo();

                //Query the host web service for available update packages
                BasicHttpBinding binding = new BasicHttpBinding();
                // Transport security sends the call over HTTPS, so the endpoint URI needs the
                // https scheme.
                binding.Security.Mode = BasicHttpSecurityMode.Transport;

                // Removing the handler before adding it keeps repeated runs from registering it
                // twice. ServicePointManager settings are process-wide, so this callback and
                // protocol list affect every HTTP connection the process makes.
                ServicePointManager.ServerCertificateValidationCallback -= ValidateRemoteCertificate;
                ServicePointManager.ServerCertificateValidationCallback += ValidateRemoteCertificate;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                EndpointAddress endPoint = new EndpointAddress(_integrationAgentWebServiceUri);
                string _getServiceAppUpdateInfoResponse = string.Empty;
                using (IntegrationAgentSoapClient soapClient = new IntegrationAgentSoapClient(binding, endPoint))
                {

                    _getServiceAppUpdateInfoResponse = soapClient.GetServiceAppUpdateInfo(_senderId, siteKeyList, serviceAppVersionInfo);

                    Log.Debug("Service App Update Info Response {0}:", _getServiceAppUpdateInfoResponse);
                }

                // Runs after the client is disposed, using the captured response string; a parse
                // failure here is caught by the outer handler.
                ProcessGetServiceAppUpdateInfoResponse(_getServiceAppUpdateInfoResponse);
            }
            catch (Exception e)
            {
                Log.LogException("SendServiceAppVersionInfoToHost", e);
            }

            return true;
        }

        /// <summary>
        /// Accepts a server certificate only when the platform reports no SSL policy errors and the
        /// subject contains agentupdates; any other certificate fails the connection.
        /// </summary>
        private bool ValidateRemoteCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            Log.Debug("Analyzing SSL cert from {0} via CounterPointCoreServiceApplication", certificate.Subject);
            bool valid = sslPolicyErrors == System.Net.Security.SslPolicyErrors.None && certificate.Subject.Contains("agentupdates");

            return valid;
        }

        /// <summary>
        /// Serializes the name and version of each service application with XmlSerializer, giving a
        /// root element ArrayOfServiceAppVersionInfo. On any exception it logs and returns an empty
        /// string.
        /// </summary>
        private string GetServiceAppVersionInfo()
        {
            string serviceAppVersionInfo = string.Empty;

            try
            {
                List<ServiceAppVersionInfo> serviceAppInfo = AgentRuntimeAppSingleton.ServiceAppSystemManager.GetServiceApps()
                    .Select(o => new ServiceAppVersionInfo
                        {
                            ServiceAppName = o.ServiceAppName,
                            Version = o.VersionString
                        }).ToList();

                using (StringWriter textWriter = new StringWriter())
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(List<ServiceAppVersionInfo>));
                    serializer.Serialize(textWriter, serviceAppInfo);
                    serviceAppVersionInfo = textWriter.ToString();
                    textWriter.Close();
                }

                Log.Info("There are {0} service applications available for upgrade...", serviceAppInfo.Count);
            }
            catch (Exception e)
            {

                Log.LogException("GetServiceAppVersionInfo", e);
            }

            return serviceAppVersionInfo;
        }

        /// <summary>
        /// The root must be named UpgradePackages, compared ignoring case, or nothing is processed.
        /// Children are handled in document order, and an exception from one, such as a database
        /// error while queuing, stops the rest. An empty or malformed response makes XElement.Parse
        /// throw.
        /// </summary>
        private void ProcessGetServiceAppUpdateInfoResponse(string versionCheckResponse)
        {
            XElement upgradePackages = XElement.Parse(versionCheckResponse);

            if (string.Compare(upgradePackages.Name.ToString(), XML_NODE_UPGRADE_PACKAGES, true) == 0)
            {
                if (upgradePackages.HasElements)
                {
                    upgradePackages.Elements().ToList().ForEach(x => ProcessUpgradePackage(x));
                }
                else
                {
                    Log.Info("No update packages to process...", "");
                }
                
            }
            else
            {
                Log.Error("Skipping processing of upgrade packages - root node <{0}> is invalid!", upgradePackages.Name);
            }
        }

        /// <summary>
        /// Children that are not UpgradePackage, or that have no Name, are skipped with a warning.
        /// A missing Checksum becomes an empty string, which DownloadUpgradePackage rejects, so
        /// such a package is downloaded and then deleted. Each queued package gets new random
        /// package and receipt ids.
        /// </summary>
        private void ProcessUpgradePackage(XElement upgradePackageElem)
        {
            
            if (string.Compare(upgradePackageElem.Name.ToString(), XML_NODE_UPGRADE_PACKAGE, true) == 0)
            {
                if (upgradePackageElem.Attribute(XML_ATTR_NAME) != null)
                {
                    string fileName = upgradePackageElem.Attribute(XML_ATTR_NAME).Value;
                    string checksum = string.Empty;
                    if (upgradePackageElem.Attribute(XML_ATTR_CHECKSUM) != null)
                        checksum = upgradePackageElem.Attribute(XML_ATTR_CHECKSUM).Value;

                    // The as cast gives null for any other IDirectoryConfig implementation, and
                    // the next line would then throw NullReferenceException.
                    DirectoryConfig dirConfig = _serviceModuleContext.GlobalContext.DirectoryConfig as DirectoryConfig;
                    //may have to create
                    if (!Directory.Exists(dirConfig.PackageInboxDirectory))
                        Directory.CreateDirectory(dirConfig.PackageInboxDirectory);

                    // Example: with the default download URI and Name Pkg.zip, the request goes to
                    // the default URI followed directly by Pkg.zip, and the file is saved as
                    // Pkg.zip in the package inbox.
                    string downloadUri = string.Format("{0}{1}", _downloadUri, fileName);
                    string downloadPath = Path.Combine(dirConfig.PackageInboxDirectory, fileName);

                    if (DownloadUpgradePackage(downloadUri, downloadPath, checksum))
                    {
                        AddRCPackageInboundsEntry(downloadPath, Guid.NewGuid(), Guid.NewGuid(), DEFAULT_RC_SENDER);
                    }
                    else
                    {
                        Log.Error("Error downloading [{0}] upgrade package!", fileName);
                    }
                }
                else
                {
                    Log.Warn("Cannot process <{0}> node - Name attribute not found!", upgradePackageElem.Name);
                }
            }
            else
            {
                Log.Warn("Cannot process <{0}> node - unrecognized node type!", upgradePackageElem.Name);
            }
        }

        /// <summary>
        /// Returns true only when the downloaded file's MD5 matches the expected checksum. A failed
        /// download, a mismatch or an empty checksum returns false.
        /// </summary>
        private bool DownloadUpgradePackage(string downloadUri, string downloadPath, string checksum)
        {
            bool returnValue = false;

            try
            {
                // An existing file of the same name is removed first, with its attributes cleared
                // by DeleteUpgradePackage.
                if (File.Exists(downloadPath))
                {
                    Log.Info("Deleting previous upgrade package [{0}]", downloadPath);
                    DeleteUpgradePackage(downloadPath);
                }
                
                using (WebClient webClient = new WebClient())
                {
                    webClient.DownloadFile(downloadUri, downloadPath);
                    Log.Info("Successfully downloaded upgrade package {0} from {1}", Path.GetFileName(downloadPath), downloadUri);
                }

                using (MD5 md5 = MD5.Create())
                {
                    string computedHash = string.Empty;

                    using (FileStream packageDataStream = File.OpenRead(downloadPath))
                    {
                        // Hash bytes become lowercase hex without separators: bytes 0xAB and 0x0F
                        // give AB-0F from BitConverter, then ab0f. The comparison below also
                        // ignores case and trims the expected value, so an uppercase checksum with
                        // trailing spaces still matches.
                        computedHash = BitConverter.ToString(md5.ComputeHash(packageDataStream)).Replace("-", "").ToLower();
                    }

                    if (string.IsNullOrEmpty(checksum) || !string.Equals(computedHash, checksum.Trim(), StringComparison.OrdinalIgnoreCase))
                    {
                        Log.Error("Checksum mismatch for upgrade package [{0}] - expected [{1}], computed [{2}]", downloadPath, checksum, computedHash);
                        DeleteUpgradePackage(downloadPath);
                        return false;
                    }

                    returnValue = true;
                }
            }
            catch (Exception e)
            {
                Log.LogException(string.Format("DownloadUpgradePackage failed at URL {0} with exception: ", downloadUri), e);
            }

            return returnValue;
        }

        /// <summary>
        /// Adds one Queued row whose payload is the local file path, marked with payload type URI.
        /// First throws InvalidOperationException if no RCPackageTypes row is named UpdatePackage,
        /// and nothing is saved in that case. Timestamps are in local time.
        /// </summary>
        private void AddRCPackageInboundsEntry(string payloadPath, Guid packageId, Guid receiptId, string senderId)
        {
            Log.Info("Queuing package [{0}] for upgrade...", payloadPath);

            using (IntegrationAgentEntities entities = new IntegrationAgentEntities(_serviceModuleContext.GlobalContext.DatabaseManager.EntityFrameworkConnectionString))
            {
                entities.RCPackageInbounds.AddObject(new RCPackageInbound()
                {
                    PackageId = packageId,
                    SenderId = senderId,
                    PackageTypeId = entities.RCPackageTypes.First(o => o.Name == "UpdatePackage").PackageTypeId,
                    PayloadTypeId = (int)PayloadType.URI,
                    PayloadPath = payloadPath,
                    ReceiptId = receiptId,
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
        }

        /// <summary>
        /// Attributes are reset to Normal first so that a read-only flag cannot block the delete.
        /// </summary>
        private void DeleteUpgradePackage(string downloadPath)
        {
            IFileHelper fileHelper = new FileHelper();
            fileHelper.SetAttributes(downloadPath, FileAttributes.Normal);
            fileHelper.Delete(downloadPath);
        }

        /// <summary>
        /// The purge processor comes from ProviderFactory and may be null, in which case the purge
        /// is skipped with a warning.
        /// </summary>
        private void PurgeUpdatePackages()
        {
            try
            {
                Log.Info("Purging update package entries from database.", "");

                IPurgeProcessor purgeProcessor = ProviderFactory.Instance.CreateProvider<IPurgeProcessor>();

                if (purgeProcessor != null)
                {
                    purgeProcessor.PurgeProcessing();
                }
                else
                {
                    Log.Warn("No purge processor defined - unable to remove old update package entries from database!", "");
                }

                
            }
            catch (Exception e)
            {
                Log.LogException("PurgeUpdatePackages", e);
            }
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// Local Context getter
        /// </summary>
        private IRetailLogger Log
        {
            // Reads the logger from the module context, so logging before Initialize stores that
            // context throws NullReferenceException.
            get
            {
                return _serviceModuleContext.Log;
            }
        }

        #endregion

    }

    /// <summary>
    /// Shape of each item in the version list sent to the host; XmlSerializer writes its two public
    /// properties as child elements.
    /// </summary>
    [Serializable()]
    public class ServiceAppVersionInfo
    {

        public string ServiceAppName { get; set; }
        public string Version { get; set; }

    }
}
