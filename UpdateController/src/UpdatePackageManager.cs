/*
 * This is the update controller's copy of the package manager. It unpacks an update zip into a
 * working directory for the service app, lists the unpacked files, and copies them over the
 * installation base directory under the manifest's replace and read-only flags, then removes
 * obsolete files and directories. StreamHelper performs the byte copying during extraction. Paths
 * in the file list are relative and are joined to both the working directory and BaseDirectory.
 * The list must be filled by ExtractUpdateFiles or PopulateFilesToCopy before the access check or
 * the copy, and the working directory must be set before either.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using Melbevia.Retail.IntegrationAgent.Platform;

namespace Melbevia.Retail.IntegrationAgent.Updater {
    internal class UpdatePackageManager {
        public const string UpdatePackageTypeName = "UpdatePackage";
        /// <summary>
        /// Wait in milliseconds after the first failed access attempt; it doubles for each later
        /// retry.
        /// </summary>
        private const int FILE_ACCESS_BACKOFF = 15000;

        private IDirectoryConfig _directoryConfig;
        private UpdatePackage _updatePackage;
        private IFileHelper _fileHelper;
        private IDirectoryHelper _directoryHelper;
        private IList<FileToCopyInfo> _filesToCopy;
        /// <summary>
        /// Message of the last IOException met while probing destinations, or of the last
        /// extraction failure.
        /// </summary>
        private string _lastErrorMsg;
        /// <summary>
        /// Set by SetUpdateDir, either directly or from the payload constructor; it stays unset
        /// after the first constructor until then.
        /// </summary>
        private string _updateBaseDir;

        private static ILogger _logger;

        public UpdatePackageManager(IDirectoryConfig dirConfig, IFileHelper fileHelper, IDirectoryHelper directoryHelper) {
            _directoryConfig = dirConfig;
            _fileHelper = fileHelper;
            _directoryHelper = directoryHelper;
            _filesToCopy = new List<FileToCopyInfo>();
            _updatePackage = new UpdatePackage(_fileHelper, _directoryHelper);
        }

        public UpdatePackageManager(string payloadPath, IDirectoryConfig dirConfig, IFileHelper fileHelper, IDirectoryHelper directoryHelper) {
            _directoryConfig = dirConfig;
            _fileHelper = fileHelper;
            _directoryHelper = directoryHelper;
            _filesToCopy = new List<FileToCopyInfo>();
            _updatePackage = new UpdatePackage(payloadPath, _fileHelper, _directoryHelper);
            SetUpdateDir(ServiceAppName);
        }

        public string ServiceAppName {
            get {
                return _updatePackage.ServiceAppName;
            }
        }

        public string LastErrorMsg {
            get {
                return _lastErrorMsg;
            }
        }

        public void SetUpdateDir(string serviceAppName) {
            _updateBaseDir = UpdateEnvironment.GetServiceAppUpdatesWorkingDirectory(_directoryConfig, serviceAppName);
        }

        public void Cleanup() {
            UpdateEnvironment.RemoveServiceAppUpdatesWorkingDir(_directoryConfig, _directoryHelper, ServiceAppName);
            DeleteFile(_updatePackage.FullFileName);
        }

        public void ExtractUpdateFiles() {
            UpdateEnvironment.RemoveServiceAppUpdatesWorkingDir(_directoryConfig, _directoryHelper, ServiceAppName);
            // Cleared together with the working directory, so a second extraction starts from an
            // empty list.
            _filesToCopy.Clear();

            _updatePackage.ExtractUpdateFiles(ExtractUpdateFile);
        }

        /// <summary>
        /// Called by UpdatePackage for each zip entry; folder entries are ignored. A failure is
        /// logged, kept in _lastErrorMsg and rethrown, which ends the extraction.
        /// </summary>
        private void ExtractUpdateFile(ZipInputStream zipInputStream, ZipEntry entry) {
            try {
                if (entry.IsFile) {
                    // Joined with a backslash rather than Path.Combine. The containment check
                    // below normalizes the path, so '..' segments in the entry name are resolved
                    // before it is tested.
                    string targetFileName = _updateBaseDir + @"\" + entry.Name;
                    if (!IsWithinUpdateDir(targetFileName)) {
                        Log.Warn("Skipping package entry [{0}] - it resolves outside of the update directory.", entry.Name);
                        return;
                    }

                    // Folder for the entry: the entry bin/a.dll gives the working directory plus
                    // bin, which is created if it is missing.
                    string directoryName = Path.Combine(_updateBaseDir, Path.GetDirectoryName(entry.Name));
                    if (!_directoryHelper.Exists(directoryName)) {
                        _directoryHelper.CreateDirectory(directoryName);
                    }

                    // FileMode.Create truncates an existing file of the same name.
                    using (FileStream stream = new FileStream(targetFileName, FileMode.Create, FileAccess.Write, FileShare.None)) {
                        CopyStream(zipInputStream, stream);
                    }

                    // Zip names use '/', which is converted to backslashes, the form the rest of
                    // the list uses.
                    AddFileToCopyInfo(entry.Name.Replace("/", @"\"), entry.DateTime);
                }
            } catch (Exception ex) {
                Log.Error("Error extracting package entry [{0}]: {1}", entry.Name, ex.Message);
                _lastErrorMsg = ex.Message;
                throw;
            }
        }

        /// <summary>
        /// An empty working directory falls back to '.', the current directory. One separator is
        /// appended to the base so that, for example, C:\W\App2\x does not pass for base C:\W\App.
        /// Case is ignored.
        /// </summary>
        private bool IsWithinUpdateDir(string path) {
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(_updateBaseDir) ? "." : _updateBaseDir)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        public void LoadManifest() {
            _updatePackage.LoadManifest(_updateBaseDir);
        }

        public void PopulateFilesToCopy() {
            var di = new DirectoryInfo(_updateBaseDir);
            foreach (var file in di.EnumerateFiles("*", SearchOption.AllDirectories)) {
                // Removes the base and one separator: base C:\W\App and file C:\W\App\bin\a.dll
                // give bin\a.dll. The list is not cleared first.
                string fileName = file.FullName.Substring((_updateBaseDir.Length + 1));
                AddFileToCopyInfo(fileName, file.LastWriteTime);
            }
        }

        private void AddFileToCopyInfo(string fileName, DateTime timeStamp) {
            // Case-insensitive match against the manifest's name, at the top level only. A
            // manifest name under a folder is kept.
            if (String.Compare(fileName.ToLower(), UpdatePackageManifest.ManifestFileName.ToLower()) != 0) {
                FileToCopyInfo info = new FileToCopyInfo {
                    FileName = fileName,
                    TimestampUtc = timeStamp
                };

                _filesToCopy.Add(info);
            }
        }

        /// <summary>
        /// InstallDir is taken relative to BaseDirectory; without it, the app goes to BinDirectory
        /// plus ServiceAppName.
        /// </summary>
        public string GetTargetDir() {
            if (!string.IsNullOrEmpty(_updatePackage.InstallDir)) {
                return Path.Combine(_directoryConfig.BaseDirectory, _updatePackage.InstallDir);
            }

            return Path.Combine(_directoryConfig.BinDirectory, ServiceAppName);
        }

        public bool CheckDestinationFileAccess() {
            var isSuccess = false;
            // At most four attempts, with i at 15000, 30000, 60000 and 120000 ms. After each
            // failure the thread waits i milliseconds before moving to the next value, so a fourth
            // failure still waits 120 seconds before false is returned. The worst case is about
            // 225 seconds.
            for (var i = FILE_ACCESS_BACKOFF; i <= 120000; i *= 2) {
                isSuccess = GetDestinationFileAccess();
                if (isSuccess) {
                    break;
                }
                Log.Warn("Could not gain access to all destination files - waiting {0} seconds before trying again", (i / 1000));
                Thread.Sleep(i);
            }

            return isSuccess;
        }

        /// <summary>
        /// Opens each existing destination exclusively for read/write to detect a lock held by
        /// another process. Attributes are set to Normal for the open and restored afterwards. The
        /// first IOException ends the probe and returns false; other exceptions propagate.
        /// </summary>
        private bool GetDestinationFileAccess() {
            var isSuccess = false;

            try {
                foreach (var fileToCopyInfo in _filesToCopy) {
                    string destinationFileName = Path.Combine(_directoryConfig.BaseDirectory, fileToCopyInfo.FileName);
                    if (File.Exists(destinationFileName)) {
                        var fileAttributes = _fileHelper.GetAttributes(destinationFileName);
                        _fileHelper.SetAttributes(destinationFileName, FileAttributes.Normal);
                        var destinationFile = File.Open(destinationFileName, FileMode.Open,
                            FileAccess.ReadWrite, FileShare.None);
                        destinationFile.Close();
                        _fileHelper.SetAttributes(destinationFileName, fileAttributes);
                    }
                }

                isSuccess = true;
            } catch (IOException ex) {
                Log.Error("Error accessing file: {0}", ex.Message);
                _lastErrorMsg = ex.Message;
                isSuccess = false;
            }

            return isSuccess;
        }

        public void CopyNewFiles() {
            // Manifest flags are looked up by bare file name, so files with the same name in
            // different folders share them.
            foreach (var fileToCopyInfo in _filesToCopy) {
                var appFileInfo = _updatePackage.GetAppFileInfo(Path.GetFileName(fileToCopyInfo.FileName));
                if (!appFileInfo.ReplaceExisting) {
                    Log.Info(@"Will not replace existing {0} file with version from upgrade package due to condition in manifest file.", Path.GetFileName(fileToCopyInfo.FileName));
                    continue;
                }

                var sourceFileName = Path.Combine(_updateBaseDir, fileToCopyInfo.FileName);
                var destinationFileName = Path.Combine(_directoryConfig.BaseDirectory, fileToCopyInfo.FileName);
                Log.Info("Copying {0} to {1}...", sourceFileName, destinationFileName);

                if (!_directoryHelper.Exists(Path.GetDirectoryName(destinationFileName))) {
                    _directoryHelper.CreateDirectory(Path.GetDirectoryName(destinationFileName));
                }

                // Removing the old file first, with its attributes cleared, keeps a read-only
                // target from blocking the copy.
                DeleteFile(destinationFileName);

                _fileHelper.CopyFile(sourceFileName, destinationFileName);
                // The copy gets the timestamp recorded in the list, not the time of copying.
                _fileHelper.SetLastWriteTime(destinationFileName, fileToCopyInfo.TimestampUtc);
                // now set the attributes
                if (appFileInfo.ReadOnly) {
                    var fileAttributes = _fileHelper.GetAttributes(destinationFileName);
                    // Adds ReadOnly while keeping the copy's other attributes; otherwise the
                    // attributes are reset to Normal.
                    fileAttributes = fileAttributes | FileAttributes.ReadOnly;
                    _fileHelper.SetAttributes(destinationFileName, fileAttributes);
                } else {
                    _fileHelper.SetAttributes(destinationFileName, FileAttributes.Normal);
                }
            }
        }

        /// <summary>
        /// Paths are relative to BaseDirectory. A null list means there is nothing to delete, and
        /// files that are already gone are skipped.
        /// </summary>
        public void DeleteObsoleteFiles() {
            var obsoleteFiles = _updatePackage.GetObsoleteFiles();
            if (obsoleteFiles != null) {
                foreach (var obsoleteFile in obsoleteFiles) {
                    var fileName = Path.Combine(_directoryConfig.BaseDirectory, obsoleteFile);
                    DeleteFile(fileName);
                }
            }
        }

        /// <summary>
        /// Each listed directory that exists is deleted recursively.
        /// </summary>
        public void DeleteObsoleteDirectories() {
            var obsoleteDirectories = _updatePackage.GetObsoleteDirectories();
            if (obsoleteDirectories != null) {
                foreach (var obsoleteDirectory in obsoleteDirectories) {
                    var directoryName = Path.Combine(_directoryConfig.BaseDirectory, obsoleteDirectory);
                    if (_directoryHelper.Exists(directoryName)) {
                        _directoryHelper.Delete(directoryName, true);
                    }
                }
            }
        }

        /// <summary>
        /// Attributes are set to Normal first, since a read-only file cannot be deleted.
        /// </summary>
        private void DeleteFile(string fileName) {
            if (_fileHelper.Exists(fileName)) {
                _fileHelper.SetAttributes(fileName, FileAttributes.Normal);
                _fileHelper.Delete(fileName);
            }
        }

        /// <summary>
        /// Reads from the first argument and writes to the second, because StreamHelper.Copy takes
        /// the destination first, whatever these parameter names say.
        /// </summary>
        private void CopyStream(Stream sourceFileStream, Stream zipOutputStream) {
            StreamHelper.Copy(zipOutputStream, sourceFileStream);
        }

        /// <summary>
        /// The logger is created on first use and shared by all instances.
        /// </summary>
        private static ILogger Log {
            get {
                if (_logger == null) {
                    _logger = LoggingFactory.GetLogger();
                }

                return _logger;
            }
        }
    }

    /// <summary>
    /// A file to copy: its relative path and the timestamp to apply to the copy.
    /// </summary>
    internal class FileToCopyInfo {
        public string FileName {
            get;
            set;
        }

        public DateTime TimestampUtc {
            get;
            set;
        }
    }

    /// <summary>
    /// Copies data between streams through a fixed 4096-byte buffer.
    /// </summary>
    public static class StreamHelper {
        public static void Copy(Stream destinationStream, Stream sourceStream) {
            var buffer = new byte[4096];
            Copy(destinationStream, sourceStream, buffer);
        }

        /// <summary>
        /// Opens the file read-only, allowing other readers to share it, and copies it into
        /// destinationStream; the file is closed afterwards.
        /// </summary>
        public static void Copy(Stream destinationStream, String fileName) {
            using (Stream file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                Copy(destinationStream, file);
            }
        }

        /// <summary>
        /// Reads until Read returns 0, writing exactly the number of bytes read each time, since a
        /// read may fill less than the whole buffer. Neither stream is rewound or closed.
        /// </summary>
        private static void Copy(Stream destinationStream, Stream sourceStream, byte[] buffer) {
            int read;
            while ((read = sourceStream.Read(buffer, 0, buffer.Length)) > 0) {
                destinationStream.Write(buffer, 0, read);
            }
        }
    }
}
