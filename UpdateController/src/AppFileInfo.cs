/*
 * Describes one file handled by the updater: its name, its optional directory, a hash string, and
 * read-only and replace-existing flags. The full path is built from the directory and the name.
 */
using System.IO;
namespace Melbevia.Retail.IntegrationAgent.Updater
{
    public class AppFileInfo
    {
        public override string ToString()
        {
            return FullPathName;
        }
        /// <summary>
        /// Returns a shallow copy of the argument, not of this instance, so the copy's strings are
        /// shared with the source.
        /// </summary>
        public AppFileInfo CreateClone(AppFileInfo fileSyncInfoSrc)
        {
            var appFileInfo = (AppFileInfo)fileSyncInfoSrc.MemberwiseClone();
            return appFileInfo;
        }
        public string Name
        {
            get;
            set;
        }
        public string Directory
        {
            get;
            set;
        }
        public string FullPathName
        {
            get
            {
                // For example, a Directory of "Bin" and a Name of "a.dll" give "Bin\a.dll" on
                // Windows. A null or empty Directory yields Name alone.
                return !string.IsNullOrEmpty(Directory) ? Path.Combine(Directory, Name) : Name;
            }
        }
        public bool ReadOnly
        {
            get;
            set;
        }
        public bool ReplaceExisting
        {
            get;
            set;
        }
        public string FileHash
        {
            get;
            set;
        }
    }
}
