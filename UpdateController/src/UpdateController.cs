/*
 * Performs an in-place update of the "Melbevia Integration Agent" Windows service and records the
 * outcome. Run stops the service, then drives an UpdatePackageManager through loading the
 * manifest, listing files, checking destination access, copying new files and deleting obsolete
 * directories and files. The service is restarted whether the update completed, failed its access
 * check or threw. One local error message carries the outcome: it stays empty on success, and
 * WriteUpdateResultXml turns it into a result file holding the package id, a success flag and the
 * message.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Melbevia.Retail.IntegrationAgent.Platform;

namespace Melbevia.Retail.IntegrationAgent.Updater {
    internal class UpdateController {
        private const string ManifestFileName = "Manifest.xml";

        private const string UpdateResultFileName = "IntegrationAgentUpdateResult.xml";
        private const string UpdateResultElemName = "UpdateResult";
        private const string UpdateResultPackageIdAttrName = "PackageId";
        private const string UpdateResultSuccessAttrName = "IsUpdateSuccess";
        private const string UpdateResultMessageAttrName = "Message";

        private Guid _packageId;
        private UpdateControllerDirectoryConfig _directoryConfig;
        private IDirectoryHelper _directoryHelper;
        private IFileHelper _fileHelper;
        private IntegrationAgentServiceManager _integrationAgentServiceMgr;

        private static ILogger _logger;

        /// <summary>
        /// The service manager is bound to a fixed service name here, so every stop and start in
        /// this class targets that one service.
        /// </summary>
        public UpdateController(Guid pacakgeId, UpdateControllerDirectoryConfig directoryConfig, IDirectoryHelper directoryHelper, IFileHelper fileHelper) {
            _packageId = pacakgeId;
            _directoryConfig = directoryConfig;
            _directoryHelper = directoryHelper;
            _fileHelper = fileHelper;
            _integrationAgentServiceMgr = new IntegrationAgentServiceManager(new ServiceControllerHelper("Melbevia Integration Agent"));
        }

        public void Run() {
            string errorMsg = string.Empty;

            // Need to stop the integration agent here.
            if (StopIntegrationAgentService()) {
                // Service is stopped - do the update.
                try {
                    Log.Info("Updating the Integration Agent...");

                    var updMgr = new UpdatePackageManager(_directoryConfig, new FileHelper(), new DirectoryHelper());
                    updMgr.SetUpdateDir("MelbeviaIntegrationAgent");
                    updMgr.LoadManifest();
                    updMgr.PopulateFilesToCopy();

                    // Access to the destination files is checked before anything is changed, so
                    // when the check fails no file is copied or deleted and only the error message
                    // is recorded.
                    if (updMgr.CheckDestinationFileAccess()) {
                        updMgr.CopyNewFiles();
                        updMgr.DeleteObsoleteDirectories();
                        updMgr.DeleteObsoleteFiles();
                    } else {
                        errorMsg = String.Format("Unable to update {0} service application: {1}", updMgr.ServiceAppName, updMgr.LastErrorMsg);
                    }

                    // The restart runs after both outcomes of the access check; a failed restart
                    // is only logged and does not touch errorMsg, so the result file can still
                    // report success.
                    if (!StartIntegrationAgentService()) {
                        Log.Error("Unable to start {0} service!", "Melbevia Integration Agent");
                    }
                } catch (Exception ex) {
                    // Any exception from the update steps lands here; the service is still
                    // restarted so it is not left stopped after a partial update.
                    errorMsg = String.Format("Exception updating Integration Agent: {0}", ex.Message);
                    if (!StartIntegrationAgentService()) {
                        Log.Error("Unable to start {0} service!", "Melbevia Integration Agent");
                    }
                }
            } else {
                // The service could not be stopped, so nothing is updated and no restart is
                // attempted.
                errorMsg = "Unable to ugprade Integration Agent - unable to stop service!";
            }

            // Success is derived from errorMsg alone: a failed access check gives IsUpdateSuccess
            // false with the "Unable to update" message, while a clean run gives true and no
            // Message attribute.
            WriteUpdateResultXml(string.IsNullOrEmpty(errorMsg), errorMsg);

            if (!string.IsNullOrEmpty(errorMsg)) {
                Log.Error(errorMsg);
            } else {
                Log.Info("Finished updating the Integration Agent.");
            }
        }

        /// <summary>
        /// Tries StopService up to three times in a row and returns at the first true; an exception
        /// ends the attempts and is logged, and the method then returns false because a true result
        /// would already have ended the loop.
        /// </summary>
        private bool StopIntegrationAgentService() {
            bool result = false;

            try {
                for (var i = 0; i < 3; i++) {
                    result = _integrationAgentServiceMgr.StopService();
                    if (result) {
                        break;
                    }
                }
            } catch (Exception ex) {
                Log.Error("Exception stopping {0} service: {1}", "Melbevia Integration Agent", ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Same three-attempt pattern as StopIntegrationAgentService, applied to StartService.
        /// </summary>
        private bool StartIntegrationAgentService() {
            bool result = false;

            try {
                for (var i = 0; i < 3; i++) {
                    result = _integrationAgentServiceMgr.StartService();
                    if (result) {
                        break;
                    }
                }
            } catch (Exception ex) {
                Log.Error("Exception starting {0} service: {1}", "Melbevia Integration Agent", ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Writes one UpdateResult element without formatting into BinDirectory, replacing any file
        /// of that name; the Message attribute is left out when the message is empty, and save
        /// failures are not caught here.
        /// </summary>
        private void WriteUpdateResultXml(bool result, string message) {
            var resultsXml = new XElement(UpdateResultElemName);
            resultsXml.SetAttributeValue(UpdateResultPackageIdAttrName, _packageId);
            resultsXml.SetAttributeValue(UpdateResultSuccessAttrName, result);

            if (!string.IsNullOrEmpty(message)) {
                resultsXml.SetAttributeValue(UpdateResultMessageAttrName, message);
            }

            resultsXml.Save(Path.Combine(_directoryConfig.BinDirectory, UpdateResultFileName), SaveOptions.DisableFormatting);
        }

        private static ILogger Log {
            get {
                if (_logger == null) {
                    _logger = LoggingFactory.GetLogger();
                }

                return _logger;
            }
        }
    }
}
