/*
 * Describes one watched file: its folder, name, monitor and last read time, plus the processing
 * steps run when it changes.
 */
using System;

namespace Melbevia.Retail.CounterPointCore.Platform.Utility
{
    /// <summary>
    /// Manages a monitored file
    /// </summary>
    public interface IFileManager
    {
        IFileMonitor FileMonitor { get; set; }

        DateTime LastReadTime { get; set; }

        string PathToMonitor { get; set; }

        string FileToMonitor { get; set; }

        void ConfigureFileMonitor();

        void SynchFile();

        /// <summary>
        /// These signatures match IFileMonitor's FileProcessor and FilePostProcessor delegates, so
        /// both methods can be assigned to them.
        /// </summary>
        bool ProcessFile(string fullPath, IFileHelper fileHelper);

        bool PostProcessFile();
    }
}
