/*
 * Static helpers that compute, create and remove the updates working directory under the config's
 * temp folder, and a per-application subfolder inside it. Paths come from an IDirectoryConfig, and
 * all disk checks and changes go through an IDirectoryHelper. Each create or remove checks
 * existence first, so a repeated call does nothing and logs nothing. Removing the top directory
 * also deletes every per-application folder beneath it, because the delete is recursive.
 */
using System.IO;
using Melbevia.Retail.IntegrationAgent.Platform;
namespace Melbevia.Retail.IntegrationAgent.Updater
{
    public class UpdateEnvironment
    {
        public const string UpdatesWorkingDirName = "Updates";
        /// <summary>
        /// Declared here but not read by any code in this class.
        /// </summary>
        public const string UpdateControllerFileName = "UpdateController.exe";
        private static ILogger _logger;
        public static string GetUpdatesWorkingDir(IDirectoryConfig directoryConfig)
        {
            // For example, a TempDirectory of "C:\Agent\Temp" gives "C:\Agent\Temp\Updates".
            return Path.Combine(directoryConfig.TempDirectory, "Updates");
        }
        public static void CreateUpdatesWorkingDir(IDirectoryConfig directoryConfig, IDirectoryHelper directoryHelper)
        {
            string updatesWorkingDir = UpdateEnvironment.GetUpdatesWorkingDir(directoryConfig);
            if (!directoryHelper.Exists(updatesWorkingDir))
            {
                UpdateEnvironment.Log.Info("Creating updates directory: {0}", new object[]
				{
					updatesWorkingDir
				});
                directoryHelper.CreateDirectory(updatesWorkingDir);
            }
        }
        public static void RemoveUpdatesWorkingDirectory(IDirectoryConfig directoryConfig, IDirectoryHelper directoryHelper)
        {
            string updatesWorkingDir = UpdateEnvironment.GetUpdatesWorkingDir(directoryConfig);
            if (directoryHelper.Exists(updatesWorkingDir))
            {
                UpdateEnvironment.Log.Info("Removing updates directory: {0}", new object[]
				{
					updatesWorkingDir
				});
                // The true argument requests a recursive delete, so all staged files and
                // subfolders are removed along with the directory.
                directoryHelper.Delete(updatesWorkingDir, true);
            }
        }
        /// <summary>
        /// The application name becomes a child of the updates directory, for example
        /// "C:\Agent\Temp\Updates\MelbeviaIntegrationAgent".
        /// </summary>
        public static string GetServiceAppUpdatesWorkingDirectory(IDirectoryConfig directoryConfig, string serviceApplicationName)
        {
            return Path.Combine(UpdateEnvironment.GetUpdatesWorkingDir(directoryConfig), serviceApplicationName);
        }
        /// <summary>
        /// Creates only the per-application folder, after logging it. Whether missing parent
        /// folders are created as well depends on the IDirectoryHelper implementation.
        /// </summary>
        public static void CreateServiceAppUpdatesWorkingDir(IDirectoryConfig directoryConfig, IDirectoryHelper directoryHelper, string serviceApplicationName)
        {
            string serviceAppUpdatesWorkingDirectory = UpdateEnvironment.GetServiceAppUpdatesWorkingDirectory(directoryConfig, serviceApplicationName);
            if (!directoryHelper.Exists(serviceAppUpdatesWorkingDirectory))
            {
                UpdateEnvironment.Log.Info("Creating updates directory for service app {0}: {1}", new object[]
				{
					serviceApplicationName, 
					serviceAppUpdatesWorkingDirectory
				});
                directoryHelper.CreateDirectory(serviceAppUpdatesWorkingDirectory);
            }
        }
        /// <summary>
        /// Removes just this application's folder and its contents, leaving the shared updates
        /// directory and any sibling folders in place.
        /// </summary>
        public static void RemoveServiceAppUpdatesWorkingDir(IDirectoryConfig directoryConfig, IDirectoryHelper directoryHelper, string serviceApplicationName)
        {
            string serviceAppUpdatesWorkingDirectory = UpdateEnvironment.GetServiceAppUpdatesWorkingDirectory(directoryConfig, serviceApplicationName);
            if (directoryHelper.Exists(serviceAppUpdatesWorkingDirectory))
            {
                UpdateEnvironment.Log.Info("Removing updates directory for service app {0}: {1}", new object[]
				{
					serviceApplicationName, 
					serviceAppUpdatesWorkingDirectory
				});
                directoryHelper.Delete(serviceAppUpdatesWorkingDirectory, true);
            }
        }
        /// <summary>
        /// The logger is fetched from LoggingFactory on the first log call and then reused by all
        /// of the static methods.
        /// </summary>
        private static ILogger Log
        {
            get
            {
                if (UpdateEnvironment._logger == null)
                {
                    UpdateEnvironment._logger = LoggingFactory.GetLogger();
                }
                return UpdateEnvironment._logger;
            }
        }
    }
}
