using System.Collections.Generic;
using System.Xml.Linq;

namespace Melbevia.Retail.CounterPointCore.Platform.Utility
{
    /// <summary>
    /// Manages a directory and the files monitored within it
    /// </summary>
    public interface IDirectoryManager
    {
        List<IFileManager> FileManagers { get; set; }

        string Path { get; set; }

        /// <summary>
        /// Determines if directory exists
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        bool Exists(string path);

        void Start();

        void Stop();

        void SynchFiles();

        /// <summary>
        /// Configures the directory manager
        /// </summary>
        /// <param name="configElem">XML configuration</param>
        void Configure(XElement configElem);
    }
}
