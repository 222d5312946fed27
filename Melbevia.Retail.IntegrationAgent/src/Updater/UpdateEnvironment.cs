/*
 * Builds and manages the updates working directory under the configured temp directory, plus one
 * subdirectory per service application inside it. Create and remove methods check for existence
 * first, so a repeated call does nothing, and only an actual change is logged. The path getters
 * only combine strings and touch no disk, so they can be called before the directories exist.
 */
using Melbevia.Retail.IntegrationAgent.Platform;
using System.IO;

namespace Melbevia.Retail.IntegrationAgent.Updater
{
    public class UpdateEnvironment
    {
        public const string UpdatesWorkingDirName = "Updates";
        public const string UpdateControllerFileName = "UpdateController.exe";

        /// <summary>
        /// Shared by every static method through the Log property, which fills it on first use.
        /// </summary>
        private static ILogger _logger;

        /// <summary>
        /// Gets the updates working dir (which resides in the temp directory)
        /// </summary>
        /// <returns></returns>
        public static string GetUpdatesWorkingDir(IDirectoryConfig directoryConfig)
        {
            // For example, a TempDirectory of C:\Temp gives C:\Temp\Updates.
            return Path.Combine(directoryConfig.TempDirectory, UpdatesWorkingDirName);
        }

        public static void CreateUpdatesWorkingDir(IDirectoryConfig directoryConfig, IDirectoryHelper directoryHelper)
        {
            string workingDir = GetUpdatesWorkingDir(directoryConfig);
            if (!directoryHelper.Exists(workingDir))
            {
                Log.Info("Creating updates directory: {0}", workingDir);
                directoryHelper.CreateDirectory(workingDir);
            }
        }

        public static void RemoveUpdatesWorkingDirectory(IDirectoryConfig directoryConfig, IDirectoryHelper directoryHelper)
        {
            string updatesWorkingDir = GetUpdatesWorkingDir(directoryConfig);
            if (directoryHelper.Exists(updatesWorkingDir))
            {
                Log.Info("Removing updates directory: {0}", updatesWorkingDir);
                // The true argument asks for a recursive delete, so every service-app subdirectory
                // under Updates goes with it.
                directoryHelper.Delete(updatesWorkingDir, true);
            }
        }

        public static string GetServiceAppUpdatesWorkingDirectory(IDirectoryConfig directoryConfig, string serviceApplicationName)
        {
            // Nests under the shared directory, so an application named Pos gives
            // C:\Temp\Updates\Pos when TempDirectory is C:\Temp.
            return Path.Combine(GetUpdatesWorkingDir(directoryConfig), serviceApplicationName);
        }

        public static void CreateServiceAppUpdatesWorkingDir(IDirectoryConfig directoryConfig, IDirectoryHelper directoryHelper, string serviceApplicationName)
        {
            string workingDir = GetServiceAppUpdatesWorkingDirectory(directoryConfig, serviceApplicationName);
            if (!directoryHelper.Exists(workingDir))
            {
                Log.Info("Creating updates directory for service app {0}: {1}", serviceApplicationName, workingDir);
                directoryHelper.CreateDirectory(workingDir);
            }
        }

        public static void RemoveServiceAppUpdatesWorkingDir(IDirectoryConfig directoryConfig, IDirectoryHelper directoryHelper, string serviceApplicationName)
        {
            string workingDir = GetServiceAppUpdatesWorkingDirectory(directoryConfig, serviceApplicationName);
            if (directoryHelper.Exists(workingDir))
            {
                Log.Info("Removing updates directory for service app {0}: {1}", serviceApplicationName, workingDir);
                // Removes only this application's subdirectory, leaving the shared Updates
                // directory and other applications' subdirectories in place.
                directoryHelper.Delete(workingDir, true);
            }
        }

        /// <summary>
        /// The logger is fetched once from LoggingFactory and then reused for all later calls.
        /// </summary>
        private static ILogger Log
        {
            get
            {
                if (_logger == null)
                    _logger = LoggingFactory.GetLogger();

                return _logger;
            }
        }
    }
}
