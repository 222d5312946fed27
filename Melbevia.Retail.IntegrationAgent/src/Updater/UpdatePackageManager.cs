/*
 * Applies an update package to an installation: zip entries are unpacked into a working directory
 * for the service app, their relative paths and timestamps are collected in _filesToCopy, and
 * those files are then copied over the installation's base directory. The UpdatePackage object
 * supplies the zip, the service app name, the install directory, per-file manifest flags and the
 * lists of obsolete files and directories. The working directory must be set, by the payload
 * constructor or by SetUpdateDir, before extraction. The file list must be filled by
 * ExtractUpdateFiles or PopulateFilesToCopy before CheckDestinationFileAccess or CopyNewFiles,
 * since both walk only that list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using Melbevia.Retail.IntegrationAgent.Platform;

namespace Melbevia.Retail.IntegrationAgent.Updater
{
    internal class UpdatePackageManager
    {
        public const string UpdatePackageTypeName = "UpdatePackage";
        /// <summary>
        /// First wait between access attempts; CheckDestinationFileAccess doubles it after every
        /// failure.
        /// </summary>
        private const int FILE_ACCESS_BACKOFF = 15000; // in milliseconds

        private IDirectoryConfig _directoryConfig;
        private UpdatePackage _updatePackage;

        private IFileHelper _fileHelper;
        private IDirectoryHelper _directoryHelper;

        /// <summary>
        /// Each entry holds a path relative to both the working directory and BaseDirectory; the
        /// manifest file is never added.
        /// </summary>
        private IList<FileToCopyInfo> _filesToCopy;

        /// <summary>
        /// Message of the most recent IOException seen while probing destination files.
        /// </summary>
        private string _lastErrorMsg;

        /// <summary>
        /// Working directory the package is unpacked into. With the first constructor it stays null
        /// until SetUpdateDir is called, and every path-building method reads it.
        /// </summary>
        private string _updateBaseDir;

        private static ILogger _logger;

        /// <summary>
        /// Leaves the working directory unset, so SetUpdateDir must be called before extraction,
        /// manifest loading or PopulateFilesToCopy.
        /// </summary>
        public UpdatePackageManager(IDirectoryConfig dirConfig, IFileHelper fileHelper, IDirectoryHelper directoryHelper)
        {
            _directoryConfig = dirConfig;
            _fileHelper = fileHelper;
            _directoryHelper = directoryHelper;

            _filesToCopy = new List<FileToCopyInfo>();
            _updatePackage = new UpdatePackage(_fileHelper, _directoryHelper);
        }

        /// <summary>
        /// Opens the package at payloadPath and derives the working directory from the service app
        /// name that the package reports.
        /// </summary>
        public UpdatePackageManager(string payloadPath, IDirectoryConfig dirConfig, IFileHelper fileHelper, IDirectoryHelper directoryHelper)
        {
            _directoryConfig = dirConfig;
            _fileHelper = fileHelper;
            _directoryHelper = directoryHelper;

            _filesToCopy = new List<FileToCopyInfo>();
            _updatePackage = new UpdatePackage(payloadPath, _fileHelper, _directoryHelper);

            SetUpdateDir(ServiceAppName);
        }

        public string ServiceAppName { get { return _updatePackage.ServiceAppName; } }
        public string LastErrorMsg { get { return _lastErrorMsg; } }

        public void SetUpdateDir(string serviceAppName)
        {
            _updateBaseDir = UpdateEnvironment.GetServiceAppUpdatesWorkingDirectory(_directoryConfig, serviceAppName);
        }

        /// <summary>
        /// Removes the working directory and then the package file itself. DeleteFile clears the
        /// file's attributes first.
        /// </summary>
        public void Cleanup()
        {
            UpdateEnvironment.RemoveServiceAppUpdatesWorkingDir(_directoryConfig, _directoryHelper, ServiceAppName);
            DeleteFile(_updatePackage.FullFileName);
        }

        public void ExtractUpdateFiles()
        {
            //clear out old files first
            UpdateEnvironment.RemoveServiceAppUpdatesWorkingDir(_directoryConfig, _directoryHelper, ServiceAppName);

            // Cleared together with the working directory, so a repeated extraction does not list
            // any file twice.
            _filesToCopy.Clear();

            // UpdatePackage hands each zip entry, together with the input stream, to
            // ExtractUpdateFile.
            _updatePackage.ExtractUpdateFiles(ExtractUpdateFile);
        }

        /// <summary>
        /// Directory entries are ignored. A file entry is written under the working directory, its
        /// missing folders are created, and its relative name is recorded. Any exception is logged
        /// and rethrown, which stops the extraction.
        /// </summary>
        private void ExtractUpdateFile(ZipInputStream zipInputStream, ZipEntry entry)
        {
            try
            {
                if (entry.IsFile)
                {
                    // GetFullPath resolves '..' segments, so an entry such as ../../x.dll yields a
                    // path outside the working directory and is rejected by the next check.
                    string targetFile = Path.GetFullPath(Path.Combine(_updateBaseDir, entry.Name));
                    if (!IsInsideDirectory(targetFile, _updateBaseDir))
                    {
                        Log.Warn("Skipping update package entry {0} located outside of the update directory", entry.Name);
                        return;
                    }

                    string targetDir = Path.GetDirectoryName(targetFile);
                    if (!_directoryHelper.Exists(targetDir))
                        _directoryHelper.CreateDirectory(targetDir);

                    // FileMode.Create overwrites a file already written under the same name.
                    using (FileStream fileStreamer = new FileStream(targetFile, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        CopyStream(zipInputStream, fileStreamer);
                    }

                    // store in _filesToCopy
                    AddFileToCopyInfo(entry.Name.Replace('/', Path.DirectorySeparatorChar), entry.DateTime);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error extracting update package entry {0}: {1}", entry.Name, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Appending one separator to the normalized base makes the prefix test match whole
        /// folders. With base C:\Upd\App, C:\Upd\App\a.dll passes but C:\Upd\App2\a.dll does not.
        /// Case is ignored.
        /// </summary>
        private static bool IsInsideDirectory(string fullPath, string baseDir)
        {
            string basePath = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The manifest is read from the working directory, which is where extraction places the
        /// package's files.
        /// </summary>
        public void LoadManifest()
        {
            _updatePackage.LoadManifest(_updateBaseDir);
        }

        /// <summary>
        /// Builds the list from files already in the working directory instead of from the zip,
        /// using each file's last write time. The list is not cleared first, so the new entries are
        /// added to any already present.
        /// </summary>
        public void PopulateFilesToCopy()
        {
            DirectoryInfo di = new DirectoryInfo(_updateBaseDir);
            foreach (FileInfo fileInfo in di.EnumerateFiles("*", SearchOption.AllDirectories))
            {
                // Strips the base path and the separator after it. For example, base C:\W\App and
                // file C:\W\App\bin\a.dll give bin\a.dll. This relies on the base having no
                // trailing separator.
                string relativeFileName = fileInfo.FullName.Substring(_updateBaseDir.Length + 1);
                    AddFileToCopyInfo(relativeFileName, fileInfo.LastWriteTime);
            }
        }

        private void AddFileToCopyInfo(string fileName, DateTime timeStamp)
        {
            // The lower-cased comparison skips only a manifest at the top level. A name that
            // includes a folder, such as sub\ followed by the manifest name, differs and is kept.
            if (string.Compare(fileName.ToLower(), UpdatePackageManifest.ManifestFileName.ToLower()) != 0)
            {
                FileToCopyInfo aFileToCopyInfo = new FileToCopyInfo()
                {
                    FileName = fileName,
                    TimestampUtc = timeStamp
                };

                _filesToCopy.Add(aFileToCopyInfo);
            }
        }

        /// <summary>
        /// Example: InstallDir Tools gives BaseDirectory\Tools. With no InstallDir and the app name
        /// Agent, the result is BinDirectory\Agent.
        /// </summary>
        public string GetTargetDir()
        {
            // If InstallDir is not specified then the service app goes into its own folder under the bin dir
            return !string.IsNullOrEmpty(_updatePackage.InstallDir) 
                   ? Path.Combine(_directoryConfig.BaseDirectory, _updatePackage.InstallDir) 
                   : Path.Combine(_directoryConfig.BinDirectory, ServiceAppName);
        }

        /// <summary>
        /// Probes up to five times. Inside the loop it waits 15, 30, 60 and 120 seconds after the
        /// successive failures; when the value doubles to 240000 the loop ends and one last probe
        /// runs. It returns true as soon as a probe succeeds, and in the worst case blocks the
        /// thread for about 225 seconds.
        /// </summary>
        public bool CheckDestinationFileAccess()
        {
            //make sure that we have access to all the destination files that we are going
            //to overwrite by opening them exclusively and then closing them
            bool fileAccessErr = false;

            int backOfTime = FILE_ACCESS_BACKOFF;

            // try accessing the file
            while (backOfTime <= 120000) // max 2 minutes
            {
                fileAccessErr = !GetDestinationFileAccess();

                // if successfull stop
                if (!fileAccessErr)
                {
                    break;
                }

                // otherwise wait and try again
                Log.Warn("Could not gain access to all destination files - waiting {0} seconds before trying again", (backOfTime / 1000));
                Thread.Sleep(backOfTime);
                backOfTime *= 2;
            }

            // try once more after the last wait
            if (fileAccessErr)
                fileAccessErr = !GetDestinationFileAccess();

            return !fileAccessErr;
        }

        /// <summary>
        /// Opens each existing destination file exclusively for read/write and closes it again, so
        /// a file held by another process raises an IOException. Attributes are set to Normal for
        /// the open, because a read-only file cannot be opened for writing, and are restored
        /// afterwards. The first IOException ends the probe and is kept in _lastErrorMsg;
        /// exceptions of other types are not caught.
        /// </summary>
        private bool GetDestinationFileAccess()
        {
            bool fileAccessErr = false;

            try
            {
                foreach (FileToCopyInfo testFileToCopyInfo in _filesToCopy)
                {
                    // Destination paths are the relative names joined to BaseDirectory, the same
                    // rule CopyNewFiles uses.
                    string destFileName = Path.Combine(_directoryConfig.BaseDirectory, testFileToCopyInfo.FileName);

                    if (File.Exists(destFileName))
                    {
                        FileAttributes fileAttributes = _fileHelper.GetAttributes(destFileName);
                        _fileHelper.SetAttributes(destFileName, FileAttributes.Normal);
                        using (FileStream fileStreamer = File.Open(destFileName,
                            FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                        {
                            fileStreamer.Close();
                        }
                        _fileHelper.SetAttributes(destFileName, fileAttributes);
                    }
                }
            }
            catch (IOException ioex)
            {
                Log.Error("Error accessing file: {0}", ioex.Message);
                _lastErrorMsg = ioex.Message;

                fileAccessErr = true;
            }

            return !fileAccessErr;
        }

        /// <summary>
        /// For each listed file, the manifest entry is looked up by file name alone, so files with
        /// the same name in different folders share one entry, and that entry decides whether the
        /// file is replaced. A replaced file gets the listed timestamp and then either a read-only
        /// flag or Normal attributes.
        /// </summary>
        public void CopyNewFiles()
        {
                foreach (FileToCopyInfo fileToCopyInfo in _filesToCopy)
                {
                    AppFileInfo appFileInfo = _updatePackage.GetAppFileInfo(Path.GetFileName(fileToCopyInfo.FileName));
                    if (appFileInfo.ReplaceExisting)
                    {
                        string sourceFileName = Path.Combine(_updateBaseDir, fileToCopyInfo.FileName);
                        string destFileName = Path.Combine(_directoryConfig.BaseDirectory, fileToCopyInfo.FileName);

                        Log.Info("Copying {0} to {1}...", sourceFileName, destFileName);

                        // Creates any subfolder beneath BaseDirectory that the package adds.
                        if (!_directoryHelper.Exists(Path.GetDirectoryName(destFileName)))
                            _directoryHelper.CreateDirectory(Path.GetDirectoryName(destFileName));

                        //delete if it already exists
                        DeleteFile(destFileName);

                        // The delete just before this cleared any read-only flag on the old file,
                        // so the copy never meets a read-only target.
                        _fileHelper.CopyFile(sourceFileName, destFileName);

                        // The destination gets the timestamp from the zip entry or the working
                        // file, not the time of copying.
                        _fileHelper.SetLastWriteTime(destFileName, fileToCopyInfo.TimestampUtc);

                        if (appFileInfo.ReadOnly)
                        {
                            //set as read only in the file system
                            FileAttributes fa = _fileHelper.GetAttributes(destFileName);
                            // ReadOnly is added to the attributes the copy already has, keeping
                            // the others.
                            fa = fa | FileAttributes.ReadOnly;
                            _fileHelper.SetAttributes(destFileName, fa);
                        }
                        else
                        {
                            //set back to normal
                            _fileHelper.SetAttributes(destFileName, FileAttributes.Normal);
                        }

                    }
                    else
                    {
                        Log.Info("Will not replace existing {0} file with version from upgrade package due to condition in manifest file.", Path.GetFileName(fileToCopyInfo.FileName));
                    }
                }
        }

        /// <summary>
        /// Entries are paths relative to BaseDirectory. A null list means nothing to delete, and
        /// DeleteFile skips files that do not exist.
        /// </summary>
        public void DeleteObsoleteFiles()
        {
            string[] obsoleteFiles = _updatePackage.GetObsoleteFiles();

            if (obsoleteFiles != null)
            {
                foreach (string obsoleteFile in obsoleteFiles)
                {
                    string destFileName = Path.Combine(_directoryConfig.BaseDirectory, obsoleteFile);
                    DeleteFile(destFileName);
                }
            }
        }

        /// <summary>
        /// Each listed directory that exists is removed together with all its contents.
        /// </summary>
        public void DeleteObsoleteDirectories()
        {
            string[] obsoleteDirs = _updatePackage.GetObsoleteDirectories();

            if (obsoleteDirs != null)
            {
                foreach (string obsoleteDir in obsoleteDirs)
                {
                    string destDirName = Path.Combine(_directoryConfig.BaseDirectory, obsoleteDir);

                    if (_directoryHelper.Exists(destDirName))
                        _directoryHelper.Delete(destDirName, true);
                }
            }
        }

        /// <summary>
        /// Attributes are reset to Normal first, because deleting a read-only file fails.
        /// </summary>
        private void DeleteFile(string fileName)
        {
            if (_fileHelper.Exists(fileName))
            {
                _fileHelper.SetAttributes(fileName, FileAttributes.Normal);
                _fileHelper.Delete(fileName);
            }
        }

        private void CopyStream(Stream sourceFileStream, Stream zipOutputStream)
        {
            StreamHelper.Copy(zipOutputStream, sourceFileStream);
        }


        /// <summary>
        /// The logger is created on first use and shared by all instances through the static field.
        /// </summary>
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

    /// <summary>
    /// One file to copy: its path relative to both the working directory and BaseDirectory, and the
    /// timestamp to give the copy.
    /// </summary>
    internal class FileToCopyInfo
    {
        public string FileName { get; set; }
        public DateTime TimestampUtc { get; set; }
    }
}
