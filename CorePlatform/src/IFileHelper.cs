/*
 * File operations that callers reach through an interface instead of static System.IO calls, so
 * the implementation can be swapped.
 */
using System;
using System.Xml.Linq;
using System.IO;

namespace Melbevia.Retail.IntegrationAgent.Platform
{
    public interface IFileHelper
    {
        bool Exists(string path);
        void Delete(string target);


        /// <summary>
        /// Move and copy report their outcome as a bool. Which failures give false rather than an
        /// exception depends on the implementation.
        /// </summary>
        bool MoveFile(string sourceFileName, string destFileName);

        bool CopyFile(string sourceFileName, string destFileName);

        byte[] ReadFileToByteArray(string fileName);
        void WriteByteArrayToFile(byte[] byteArray, string fileName);

        DateTime GetLastWriteTime(string path);
        void SetLastWriteTime(string path, DateTime lastWriteTimeUtc);

        DateTime GetLastWriteTimeUtc(string path);
        void SetLastWriteTimeUtc(string path, DateTime lastWriteTimeUtc);

        FileAttributes GetAttributes(string path);
        void SetAttributes(string path, FileAttributes fileAttributes);

        void WriteAllText(string path, string contents);

        /// <summary>
        /// Returns the file's content as a LINQ to XML element tree.
        /// </summary>
        XElement LoadXmlFile(string path);
    }
}
