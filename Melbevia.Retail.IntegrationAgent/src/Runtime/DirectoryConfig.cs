/*
 * Derives the agent's working directories from the one settable BinDirectory. Its parent is the
 * base, which holds Temp, Data and Packages, and Packages holds Inbox and Outbox. Paths are
 * recomputed on each read, so they follow BinDirectory, and nothing here creates a directory.
 */
using System.IO;
using Melbevia.Retail.IntegrationAgent.Platform;

namespace Melbevia.Retail.IntegrationAgent.Runtime
{
    internal class DirectoryConfig : IDirectoryConfig
    {
        private const string TempDirectoryName = "Temp";
        private const string DataDirectoryName = "Data";
        private const string PackageDirectoryName = "Packages";
        private const string InboxDirectoryName = "Inbox";
        private const string OutboxDirectoryName = "Outbox";

        /// <summary>
        /// For example, "C:\Agent\bin" gives "C:\Agent". With a trailing separator, "C:\Agent\bin\"
        /// gives "C:\Agent\bin" instead. BinDirectory must be set before any path is read.
        /// </summary>
        public string BaseDirectory { get { return Path.GetDirectoryName(BinDirectory); } }

        public string BinDirectory { get; internal set; }

        public string TempDirectory { get { return Path.Combine(BaseDirectory, TempDirectoryName); } }

        public string DataDirectory { get { return Path.Combine(BaseDirectory, DataDirectoryName); } }

        public string PackageDirectory { get { return Path.Combine(BaseDirectory, PackageDirectoryName); } }

        public string PackageInboxDirectory { get { return Path.Combine(PackageDirectory, InboxDirectoryName); } }

        public string PackageOutboxDirectory { get { return Path.Combine(PackageDirectory, OutboxDirectoryName); } }
    }
}
