using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Melbevia.Retail.IntegrationAgent.Platform;


namespace Melbevia.Retail.IntegrationAgent.Updater
{
    /// <summary>
    /// File version and modification info for application module files
    /// </summary>
    public class AppFileInfo
    {
        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the directory of the file.
        /// </summary>
        /// <value>The directory.</value>
        public string Directory { get; set; }

        /// <summary>
        /// Gets the full path of the file
        /// (AppFileInfo is assumed to represent a file and not a directory).
        /// </summary>
        /// <value>The full path name of the file.</value>
        public string FullPathName
        {
            get
            {
                if (!String.IsNullOrEmpty(Directory)) 
                    return Path.Combine(Directory, Name);
                else
                    return Name;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this file should be read-only after the update.
        /// </summary>
        /// <value><c>true</c> if the installed file should be read-only; otherwise, <c>false</c>.</value>
        public bool ReadOnly { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this file should replace an existing file of the same name.
        /// </summary>
        /// <value><c>true</c> if this file should replace an existing file; otherwise, <c>false</c>.</value>
        public bool ReplaceExisting { get; set; }

        /// <summary>
        /// Gets or sets a hash of the file contents.
        /// </summary>
        /// <value>The file hash.</value>
        public string FileHash { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AppFileInfo"/> class.
        /// </summary>
        public AppFileInfo()
        {
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents this instance.</returns>
        public override string ToString()
        {
            return FullPathName;
        }

        /// <summary>
        /// Makes a copy of an AppFileInfo instance.
        /// </summary>
        /// <param name="fileSyncInfoSrc">The AppFileInfo instance to clone.</param>
        /// <returns></returns>
        public AppFileInfo CreateClone(AppFileInfo fileSyncInfoSrc)
        {
            AppFileInfo retVal = (AppFileInfo)fileSyncInfoSrc.MemberwiseClone();

            return retVal;
        }
    }


    //----------------------------------------------------------------------------------------
    internal class UpdatePackage
    {
        private IFileHelper _fileHelper;
        private IDirectoryHelper _directoryHelper;

        private UpdatePackageManifest _manifest;

        private static ILogger _logger;

        public UpdatePackage(IFileHelper fileHelper, IDirectoryHelper directoryHelper)
        {
            _fileHelper = fileHelper;
            _directoryHelper = directoryHelper;
        }

        public UpdatePackage(string packagePath, IFileHelper fileHelper, IDirectoryHelper directoryHelper) 
        {
            FullFileName = packagePath;
            _fileHelper = fileHelper;
            _directoryHelper = directoryHelper;
            _manifest = ExtractManifest();
        }

        public string ServiceAppName { get { return _manifest != null ? _manifest.ServiceAppName : string.Empty; } }
        public string InstallDir { get { return _manifest != null ? _manifest.InstallDir : string.Empty; } }

        public string[] GetObsoleteFiles()
        {
            return _manifest != null ? _manifest.GetObsoleteFiles() : null;
        }

        public string[] GetObsoleteDirectories()
        {
            return _manifest != null ? _manifest.GetObsoleteDirectories() : null;
        }

        /// <summary>
        /// Gets the application file info.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns></returns>
        public AppFileInfo GetAppFileInfo(string fileName)
        {
            AppFileInfo retVal = null;

            if(!string.IsNullOrEmpty(fileName))
            {
                if (_manifest != null)
                { 
                    retVal = _manifest.GetFile(fileName);
                }

                if (retVal == null) 
                {
                    retVal = new AppFileInfo { Name = fileName, ReplaceExisting = true, ReadOnly = false };
                }
            }

            return retVal;
        }

        public UpdatePackageManifest ExtractManifest()
        {
            try
            {
                Log.Debug("Extracting manifest file from [{0}] update package.", FullFileName);

                using (FileStream fileStream = new FileStream(FullFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (ZipInputStream zipInputStream = new ZipInputStream(fileStream))
                {
                    return ExtractManifest(zipInputStream);
                }
            }
            catch (Exception e)
            {
                Log.LogException(string.Format("Exception extracting manifest from [{0}] update package.", FullFileName), e);
                throw;
            }
        }

        private UpdatePackageManifest ExtractManifest(ZipInputStream zipInputStream)
        {
            UpdatePackageManifest retVal = null;
            ZipEntry entry;

            while ((entry = zipInputStream.GetNextEntry()) != null)
            {
                if(string.Compare(entry.Name.ToLower(), UpdatePackageManifest.ManifestFileName.ToLower()) == 0)
                {
                    retVal = UpdatePackageManifest.Load(XDocument.Load(XmlReader.Create(zipInputStream)));
                    break;
                }
            }

            return retVal;
        }

        public void LoadManifest(string manifestDir)
        {
            string manifestPath = Path.Combine(manifestDir, UpdatePackageManifest.ManifestFileName);

            if (File.Exists(manifestPath))
            {
                _manifest = UpdatePackageManifest.Load(XDocument.Load(manifestPath));
            }
        }

        public string DirectoryName
        {
            get { return !string.IsNullOrEmpty(FullFileName) ? Path.GetDirectoryName(FullFileName) : string.Empty; }
        }

        public string FileName
        {
            get    { return !string.IsNullOrEmpty(FullFileName) ? Path.GetFileName(FullFileName) : string.Empty; }
        }

        public string FullFileName { get; private set; }

        /// <summary>
        /// Extract the update package files and process via the supplied function
        /// </summary>
        /// <param name="extractUpdateFileAction"></param>
        public void ExtractUpdateFiles(Action<ZipInputStream, ZipEntry> extractUpdateFileAction)
        {
            using (FileStream fileStream = new FileStream(FullFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (ZipInputStream zipInputStream = new ZipInputStream(fileStream))
            {
                ZipEntry entry;

                while ((entry = zipInputStream.GetNextEntry()) != null) 
                    extractUpdateFileAction.Invoke(zipInputStream, entry);
            }
        }

        private void CopyStream(Stream sourceFileStream, Stream zipOutputStream)
        {
            StreamHelper.Copy(zipOutputStream, sourceFileStream);
        }

        private static ILogger Log
        {
            get
            {
                if (_logger == null)
                {
                    _logger = LoggingFactory.GetLogger();
                }

                return _logger;
            }
        }
    }
}
