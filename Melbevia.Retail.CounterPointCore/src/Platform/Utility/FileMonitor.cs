using System;
using System.IO;

namespace Melbevia.Retail.CounterPointCore.Platform.Utility
{
    /// <summary>
    /// Monitors a directory for changes to one file and hands the file to its processor
    /// </summary>
    public class FileMonitor : IFileMonitor
    {
        private readonly object _processLock = new object();

        public FileMonitor()
        {
            LastReadTime = DateTime.MinValue;
        }

        public string PathToMonitor { get; set; }

        public string FileFilter { get; set; }

        public DateTime LastReadTime { get; private set; }

        public FileSystemWatcher Watcher { get; private set; }

        public Func<string, IFileHelper, bool> FileProcessor { get; set; }

        public Func<bool> FilePostProcessor { get; set; }

        /// <summary>
        /// Starts watching the file for changes
        /// </summary>
        public void Start()
        {
            if (Watcher == null)
            {
                Watcher = new FileSystemWatcher(PathToMonitor, FileFilter);
                Watcher.Changed += OnFileChanged;
                Watcher.Created += OnFileChanged;
                Watcher.Renamed += OnFileChanged;
            }
            Watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Stops watching the file
        /// </summary>
        public void Stop()
        {
            if (Watcher != null)
            {
                Watcher.EnableRaisingEvents = false;
            }
        }

        public void OnFileChanged(object sender, FileSystemEventArgs e)
        {
            ProcessFile(Path.Combine(PathToMonitor, e.Name), new FileHelper());
        }

        /// <summary>
        /// Reads the file through the file processor and notes the time it was read
        /// </summary>
        public void ProcessFile(string fullPath, IFileHelper fileHelper)
        {
            lock (_processLock)
            {
                FileProcessor(fullPath, fileHelper);
                LastReadTime = DateTime.Now;
            }
        }

        /// <summary>
        /// Runs the post processor after the file has been read
        /// </summary>
        public void PostProcessFile()
        {
            FilePostProcessor();
        }
    }
}
