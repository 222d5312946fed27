/*
 * Applies an update package: it extracts the package through UpdatePackageManager, then either
 * replaces an ordinary service application in place or hands the agent's own update to a
 * separately launched update controller. For a service app, the app is stopped and removed, files
 * are copied and obsolete files and directories deleted, then the app is rediscovered and
 * restarted. The outcome goes to the agent services as a package status. Errors are logged and
 * reported as failed status rather than propagated, except ThreadAbortException, which is
 * rethrown.
 */
using Melbevia.Connect;
using Melbevia.Retail.IntegrationAgent.Management;
using Melbevia.Retail.IntegrationAgent.Platform;
using Melbevia.Retail.IntegrationAgent.Runtime;
using System;
using System.IO;
using System.Threading;


namespace Melbevia.Retail.IntegrationAgent.Updater
{
    /// <summary>
    /// Handles applying an update package.
    /// </summary>
    internal class UpdatePackageHandler : IPackageHandler
    {
        /// <summary>
        /// Supplies DirectoryConfig for the update paths and AgentServices for reporting package
        /// status.
        /// </summary>
        private IGlobalContext _globalContext;

        private static ILogger _logger;

        public UpdatePackageHandler(IGlobalContext globalContext)
        {
            _globalContext = globalContext;
        }

        public void HandlePackage(Package package)
        {
            try
            {
                // Files are extracted before branching, and the service app name is read from the
                // manager afterwards, so it drives the choice below.
                var updateManager = new UpdatePackageManager(package.PayloadPath, _globalContext.DirectoryConfig, new FileHelper(), new DirectoryHelper());
                updateManager.ExtractUpdateFiles();
                string serviceAppName = updateManager.ServiceAppName;

                if(!ServiceAppSystemManager.IsIntegrationAgentServiceApp(serviceAppName))
                    UpdateServiceApp(serviceAppName, package, updateManager);
                else
                    UpdateIntegrationAgent(package);
            }
            catch (ThreadAbortException)
            {
                // the agent is stopping (for its own update UpdateController acknowledges the package): no acknowledgement here
                throw;
            }
            catch (Exception e)
            {
                // The report sits in its own try with an empty catch, so a failure there cannot
                // stop the exception from being logged next.
                try
                {
                    string msg = string.Format("Update package {0} could not be applied: {1}", Path.GetFileName(package.PayloadPath), e.Message);
                    UpdatePackageStatus(package.PackageId, false, msg); // update the Control Panel
                }
                catch { }

                Log.LogException(string.Format("Exception handling update package [{0}]", package.PayloadPath), e);
            }
        }

        private void UpdatePackageStatus(Guid packageId, bool processedSuccessfully, string statusMsg)
        {
            try
            {
                // Success is logged at Info and failure at Error, with the message passed as the
                // format string.
                if (processedSuccessfully)
                    Log.Info(statusMsg, "");
                else
                    Log.Error(statusMsg, "");

                // Any exception from this call is caught below and only logged, so callers
                // continue whatever the remote result.
                _globalContext.AgentServices.SetPackageProcessingStatus(packageId, processedSuccessfully, statusMsg);
            }
            catch (Exception e)
            {
                Log.LogException(string.Format("Exception updating status for package {0}", packageId.ToString()), e);
            }
        }

        private void UpdateServiceApp(string serviceAppName, Package package, UpdatePackageManager updatePackageManager)
        {
            try
            {
                // When this is null, the app is neither stopped nor restarted, but the files are
                // still copied.
                ServiceAppSystemManager serviceAppSystemManager = AgentRuntimeApp.AgentRuntimeAppSingleton.ServiceAppSystemManager;

                if (serviceAppSystemManager != null)
                {
                    if (serviceAppSystemManager.ServiceAppExists(serviceAppName))
                    {
                        // The running app is stopped and removed before any file is replaced.
                        serviceAppSystemManager.StopAndUnloadServiceApp(serviceAppName);
                        serviceAppSystemManager.RemoveServiceApp(serviceAppName);
                    }
                }

                // On a failed access check nothing is copied and LastErrorMsg is reported, yet the
                // block further down still runs, so the app is loaded and started again from the
                // target directory.
                if (updatePackageManager.CheckDestinationFileAccess())
                {
                    // Order matters: new files first, then obsolete files, then obsolete
                    // directories.
                    updatePackageManager.CopyNewFiles();
                    updatePackageManager.DeleteObsoleteFiles();
                    updatePackageManager.DeleteObsoleteDirectories();

                    string msg = string.Format("Update package {0} was successfully applied for {1} service application.", Path.GetFileName(package.PayloadPath), serviceAppName);
                    UpdatePackageStatus(package.PackageId, true, msg); // update the Control Panel
                }
                else
                {
                    string msg = string.Format("Update package {0} could not be applied for {1} service application: {2}", Path.GetFileName(package.PayloadPath), serviceAppName, updatePackageManager.LastErrorMsg);
                    UpdatePackageStatus(package.PackageId, false, msg); // update the Control Panel
                }

                if (serviceAppSystemManager != null)
                {
                    // discover and load the new service app
                    if (!serviceAppSystemManager.ServiceAppExists(serviceAppName))
                    {
                        // An app removed above, or one new with this package, is found again by
                        // scanning the target directory.
                        ServiceAppMetadata[] appMetadata = serviceAppSystemManager.DiscoverApps(updatePackageManager.GetTargetDir());

                        serviceAppSystemManager.CreateServiceAppControlManagers(appMetadata);
                    }

                    // start the service app
                    serviceAppSystemManager.InitializeAndStartServiceApp(serviceAppName);
                }
            }
            catch (Exception e)
            {
                string msg = string.Format("Update package {0} could not be applied for {1} service application: {2}", Path.GetFileName(package.PayloadPath), serviceAppName, e.Message);
                UpdatePackageStatus(package.PackageId, false, msg); // update the Control Panel

                Log.LogException(string.Format("Exception updating service app [{0}] with package [{1}]", serviceAppName, package.PayloadPath), e);
            }
            finally
            {
                // Runs after success, failure and exception alike.
                updatePackageManager.Cleanup();
            }
        }

        private void UpdateIntegrationAgent(Package package)
        {
            // ProcessHelper is passed as a factory, so the manager creates its own instance when
            // it needs one.
            UpdatePreparationManager updatePreparationManager = new UpdatePreparationManager(_globalContext.DirectoryConfig, new FileHelper(), new DirectoryHelper(), () => new ProcessHelper());

            updatePreparationManager.CopyUpdateController();

            // The package id goes to the controller, which then reports this package's status
            // itself.
            updatePreparationManager.LaunchUpdateController(package.PackageId);

            // 300000 ms is five minutes; if the process is not ended within that time, the method
            // returns normally and no status is reported here.
            Thread.Sleep(300000); // wait for the controller to terminate this process
        }

        private static ILogger Log
        {
            get
            {
                if (_logger == null)
                {
                    _logger = LoggingFactory.GetLogger();
                }

                return _logger;
            }
        }
    }
}
