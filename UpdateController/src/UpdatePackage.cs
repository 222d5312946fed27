/*
 * Represents one update package, a zip archive on disk, together with the manifest that describes
 * it. The path constructor opens the archive and reads its manifest at once, so an unreadable
 * archive fails at construction; the other constructor starts with no manifest, which LoadManifest
 * can later read from an already extracted directory. Queries for the service name, install
 * directory, obsolete entries and per-file settings are passed on to the manifest and fall back to
 * empty or null values while none is loaded. ExtractUpdateFiles walks every archive entry and
 * hands it to a caller-supplied action.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Melbevia.Retail.IntegrationAgent.Platform;

namespace Melbevia.Retail.IntegrationAgent.Updater {
    /// <summary>
    /// Class that encapsulates the "package" mode of the update process.
    /// Processing in this class handles extracting the update payload and converting
    /// that payload to an "extracted" update.
    /// </summary>
    internal class UpdatePackage {
        private IFileHelper _fileHelper;
        private IDirectoryHelper _directoryHelper;
        private UpdatePackageManifest _manifest;

        private static ILogger _logger;

        public UpdatePackage(IFileHelper fileHelper, IDirectoryHelper directoryHelper) {
            _fileHelper = fileHelper;
            _directoryHelper = directoryHelper;
        }

        /// <summary>
        /// An archive that opens but holds no matching manifest entry does not throw; the package
        /// is then built with no manifest.
        /// </summary>
        public UpdatePackage(string packagePath, IFileHelper fileHelper, IDirectoryHelper directoryHelper) {
            FullFileName = packagePath;
            _fileHelper = fileHelper;
            _directoryHelper = directoryHelper;

            _manifest = ExtractManifest();
        }

        public string ServiceAppName {
            get {
                if (_manifest == null) {
                    return string.Empty;
                }

                return _manifest.ServiceAppName;
            }
        }

        public string InstallDir {
            get {
                if (_manifest == null) {
                    return string.Empty;
                }

                return _manifest.InstallDir;
            }
        }

        public string[] GetObsoleteFiles() {
            if (_manifest == null) {
                return null;
            }

            return _manifest.GetObsoleteFiles();
        }

        public string[] GetObsoleteDirectories() {
            if (_manifest == null) {
                return null;
            }

            return _manifest.GetObsoleteDirectories();
        }

        /// <summary>
        /// Returns null for a null or empty name; a name the manifest does not list, or any name
        /// when no manifest is loaded, gets default settings of ReplaceExisting true and ReadOnly
        /// false.
        /// </summary>
        public AppFileInfo GetAppFileInfo(string fileName) {
            AppFileInfo result = null;

            if (!string.IsNullOrEmpty(fileName)) {
                if (_manifest != null) {
                    result = _manifest.GetFile(fileName);
                }

                if (result == null) {
                    result = new AppFileInfo {
                        Name = fileName,
                        ReplaceExisting = true,
                        ReadOnly = false
                    };
                }
            }

            return result;
        }

        // Note:  This method also validates the package by reading the manifest from the update package.
        // An exception will be thrown after we try to "Extract" the manifest if the package is invalid.
        public UpdatePackageManifest ExtractManifest() {
            try {
                Log.Debug("Extracting manifest file from [{0}] update package.", FullFileName);

                // FileShare.Read lets other readers keep the package open while the manifest is
                // read.
                using (var fileStream = new FileStream(FullFileName, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                    using (var zipInputStream = new ZipInputStream(fileStream)) {
                        return ExtractManifest(zipInputStream);
                    }
                }
            } catch (Exception ex) {
                Log.Error("ExtractManifest: Exception: {0}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Entries are read in archive order and the first whose name matches case-insensitively is
        /// parsed straight from the zip stream, which is positioned at that entry's data; for
        /// example "MANIFEST.XML" matches, but "Update/Manifest.xml" does not, because the entry
        /// name includes its folder. Returns null when no entry matches.
        /// </summary>
        private UpdatePackageManifest ExtractManifest(ZipInputStream zipInputStream) {
            UpdatePackageManifest result = null;

            ZipEntry entry;
            while ((entry = zipInputStream.GetNextEntry()) != null) {
                if (String.Compare(entry.Name.ToLower(), UpdatePackageManifest.ManifestFileName.ToLower()) == 0) {
                    result = UpdatePackageManifest.Load(XDocument.Load(XmlReader.Create(zipInputStream)));
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// When the directory holds no manifest file, the previous manifest, possibly null, is kept
        /// instead of throwing.
        /// </summary>
        public void LoadManifest(string manifestDir) {
            string manifestFileName = Path.Combine(manifestDir, UpdatePackageManifest.ManifestFileName);
            if (File.Exists(manifestFileName)) {
                _manifest = UpdatePackageManifest.Load(XDocument.Load(manifestFileName));
            }
        }

        /// <summary>
        /// Empty when the package was built without a path.
        /// </summary>
        public string DirectoryName {
            get {
                if (string.IsNullOrEmpty(FullFileName)) {
                    return string.Empty;
                }

                return Path.GetDirectoryName(FullFileName);
            }
        }

        public string FileName {
            get {
                if (string.IsNullOrEmpty(FullFileName)) {
                    return string.Empty;
                }

                return Path.GetFileName(FullFileName);
            }
        }

        public string FullFileName {
            get;
            private set;
        }

        /// <summary>
        /// Every entry, including the manifest and any folder entries, is passed with the stream
        /// positioned at its data; the action has to read what it needs before returning, since the
        /// next GetNextEntry moves past that data.
        /// </summary>
        public void ExtractUpdateFiles(Action<ZipInputStream, ZipEntry> extractUpdateFileAction) {
            using (var fileStream = new FileStream(FullFileName, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                using (var zipInputStream = new ZipInputStream(fileStream)) {
                    ZipEntry entry;
                    while ((entry = zipInputStream.GetNextEntry()) != null) {
                        extractUpdateFileAction(zipInputStream, entry);
                    }
                }
            }
        }

        private void CopyStream(Stream sourceFileStream, Stream zipOutputStream) {
            StreamHelper.Copy(zipOutputStream, sourceFileStream);
        }

        private static ILogger Log {
            get {
                if (_logger == null) {
                    _logger = LoggingFactory.GetLogger();
                }

                return _logger;
            }
        }
    }
}
