using System;
using System.IO;

namespace Melbevia.Retail.CounterPointCore.Platform.Utility
{
    /// <summary>
    /// Monitors a directory for file changes
    /// </summary>
    public interface IFileMonitor
    {
        /// <summary>
        /// the directory to monitor
        /// </summary>
        string PathToMonitor { get; set; }

        /// <summary>
        /// Filter to only capture required events
        /// </summary>
        string FileFilter { get; set; }

        /// <summary>
        /// date/time that file last read
        /// </summary>
        DateTime LastReadTime { get; }

        FileSystemWatcher Watcher { get; }

        /// <summary>
        /// File processor function
        /// </summary>
        Func<string, IFileHelper, bool> FileProcessor { get; set; }

        /// <summary>
        /// Function to execute after processing the file
        /// </summary>
        Func<bool> FilePostProcessor { get; set; }

        void Start();

        void Stop();

        void OnFileChanged(object sender, FileSystemEventArgs e);

        void ProcessFile(string fullPath, IFileHelper fileHelper);

        void PostProcessFile();
    }
}
