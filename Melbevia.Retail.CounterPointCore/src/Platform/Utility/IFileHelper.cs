/*
 * Abstracts file-system access (delete, existence checks, moving, byte and XML reads, timestamps,
 * saving text) so file processors can receive it as a dependency.
 */
using System;
using System.Xml.Linq;

namespace Melbevia.Retail.CounterPointCore.Platform.Utility
{
    /// <summary>
    /// File utilities
    /// </summary>
    public interface IFileHelper
    {
        void Delete(string target);

        bool Exists(string path);

        /// <summary>
        /// Reports its outcome as a bool, unlike Delete and Save, which return nothing.
        /// </summary>
        bool MoveFile(string source, string target);

        byte[] ReadFileToByteArray(string fileName);

        DateTime GetLastWriteTime(string path);

        XElement LoadXmlFile(string path);

        void Save(string path, string contents);
    }
}
