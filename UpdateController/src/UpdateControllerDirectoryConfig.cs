/*
 * Maps the agent base directory to its standard subfolders by combining fixed names. The updater's
 * staging area is nested as Temp, then Updates, then MelbeviaIntegrationAgent. The paths are
 * recomputed on each read and depend only on BaseDirectory, which is set once in the constructor.
 */
using System.IO;
namespace Melbevia.Retail.IntegrationAgent.Updater
{
    internal class UpdateControllerDirectoryConfig : IDirectoryConfig
    {
        public const string BinDirectoryName = "Bin";
        public const string DataDirectoryName = "Data";
        public const string TempDirectoryName = "Temp";
        /// <summary>
        /// The name embeds a backslash, so the two-level path is Windows style whatever the
        /// platform separator is.
        /// </summary>
        public const string PackageOutboxDirectoryName = "Packages\\Outbox";
        public const string UpdatesDirectoryName = "Updates";
        public const string StagingDirectoryName = "MelbeviaIntegrationAgent";
        public string BaseDirectory
        {
            get;
            private set;
        }
        public string BinDirectory
        {
            get
            {
                return Path.Combine(this.BaseDirectory, "Bin");
            }
        }
        public string DataDirectory
        {
            get
            {
                return Path.Combine(this.BaseDirectory, "Data");
            }
        }
        public string TempDirectory
        {
            get
            {
                return Path.Combine(this.BaseDirectory, "Temp");
            }
        }
        public string PackageOutboxDirectory
        {
            get
            {
                return Path.Combine(this.BaseDirectory, "Packages\\Outbox");
            }
        }
        /// <summary>
        /// Gives the same path as UpdateEnvironment.GetUpdatesWorkingDir for this config, since
        /// both combine TempDirectory with "Updates".
        /// </summary>
        public string UpdatesDirectory
        {
            get
            {
                return Path.Combine(this.TempDirectory, "Updates");
            }
        }
        /// <summary>
        /// For example, a base of "C:\Agent" gives
        /// "C:\Agent\Temp\Updates\MelbeviaIntegrationAgent".
        /// </summary>
        public string IntegrationAgentStagingDirectory
        {
            get
            {
                return Path.Combine(this.UpdatesDirectory, "MelbeviaIntegrationAgent");
            }
        }
        /// <summary>
        /// The base is stored as given, with no existence or null check. A null base makes
        /// Path.Combine throw when a path property is read.
        /// </summary>
        public UpdateControllerDirectoryConfig(string baseDirectory)
        {
            this.BaseDirectory = baseDirectory;
        }
    }
}
