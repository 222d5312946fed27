/*
 * Gives the IFileHelper members their file work by passing each call straight to System.IO.File,
 * or to XElement.Load for XML, without catching anything. Any failure, such as a missing file or
 * denied access, reaches the caller as the library's exception.
 */
using System;
using System.Xml.Linq;
using System.IO;

namespace Melbevia.Retail.IntegrationAgent.Platform
{
    public class FileHelper : IFileHelper
    {
        public bool Exists(string path)
        {
            return (File.Exists(path));
        }

        public void Delete(string target)
        {
            File.Delete(target);
        }

        public bool MoveFile(string sourceFileName, string destFileName)
        {
            // File.Move throws if the destination already exists, so true comes back only after a
            // completed move and false never does.
            File.Move(sourceFileName, destFileName);
            return (true);
        }

        public bool CopyFile(string sourceFileName, string destFileName)
        {
            // Passing true replaces an existing destination file instead of throwing.
            File.Copy(sourceFileName, destFileName, true);
            return (true);
        }

        public byte[] ReadFileToByteArray(string fileName)
        {
            return (File.ReadAllBytes(fileName));
        }

        public void WriteByteArrayToFile(byte[] byteArray, string fileName)
        {
            // Creates the file or overwrites it entirely.
            File.WriteAllBytes(fileName, byteArray);
        }

        public DateTime GetLastWriteTime(string path)
        {
            return (File.GetLastWriteTime(path));
        }

        public void SetLastWriteTime(string path, DateTime lastWriteTimeUtc)
        {
            // File.SetLastWriteTime reads the value as local time; SetLastWriteTimeUtc below takes
            // UTC.
            File.SetLastWriteTime(path, lastWriteTimeUtc);
        }

        public DateTime GetLastWriteTimeUtc(string path)
        {
            return (File.GetLastWriteTimeUtc(path));
        }

        public void SetLastWriteTimeUtc(string path, DateTime lastWriteTimeUtc)
        {
            File.SetLastWriteTimeUtc(path, lastWriteTimeUtc);
        }

        public FileAttributes GetAttributes(string path)
        {
            return (File.GetAttributes(path));
        }

        public void SetAttributes(string path, FileAttributes fileAttributes)
        {
            File.SetAttributes(path, fileAttributes);
        }

        public void WriteAllText(string path, string contents)
        {
            File.WriteAllText(path, contents);
        }

        public XElement LoadXmlFile(string path)
        {
            // Parses the whole file and returns its root element; malformed XML throws.
            return (XElement.Load(path));
        }
    }
}
