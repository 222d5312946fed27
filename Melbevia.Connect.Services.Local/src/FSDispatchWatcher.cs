/*
 * Watches one folder for created or changed files and hands the files that match configured
 * package types to a package service. The constructor wires a FileSystemWatcher and resolves the
 * configuration, package and context providers plus a service activator. StartWatcher runs one
 * full scan before turning on events, and each event then runs the same scan. ProcessFiles lets
 * one caller in at a time through a mutex, gathers the files that match each package type's
 * filter, moves each file that can be opened exclusively into the outbound package path, and sends
 * a SendReady package that points at the moved file. DispatchFile carries one candidate's source,
 * destination, FileInfo and package type between those steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Melbevia.Connect.Persistence;
using Melbevia.Platform.Logging;
using System.ServiceModel;
using Melbevia.Platform.WcfTransport.Client;
using System.ServiceModel.Configuration;

using System.Threading;

namespace Melbevia.Connect.Services.Local
{
    public class FileSystemDispatchWatcher : IDisposable
    {
        public FileSystemDispatchWatcher(FileSystemDispatch fileSystemDispatch)
        {

            _fileSystemDispatch = fileSystemDispatch;
           
            _watcher = new FileSystemWatcher();
            // Setting Path to a folder that does not exist throws ArgumentException, so a bad
            // FolderToWatch fails the constructor here.
            _watcher.Path = _fileSystemDispatch.FolderToWatch;
            // Only top-level files raise events, which matches ProcessFiles, since it scans one
            // directory without recursion.
            _watcher.IncludeSubdirectories = false;
            _watcher.Filter = "*.*";
            _watcher.NotifyFilter = NotifyFilters.LastAccess | NotifyFilters.LastWrite
                | NotifyFilters.FileName | NotifyFilters.DirectoryName;
            // Created and Changed share one handler; a single write can raise several events, and
            // each one runs a full scan.
            _watcher.Changed += new FileSystemEventHandler(OnChanged);
            _watcher.Created += new FileSystemEventHandler(OnChanged);


            // Providers are resolved before any event can arrive, because EnableRaisingEvents
            // stays false until StartWatcher.
            Initialize();
            Log.Info("FileSystemDispatchWatcher[Watching {0}]", _fileSystemDispatch.FolderToWatch);

        
        }

        /// <summary>
        /// Serializes ProcessFiles between the startup scan and watcher event threads, since the
        /// two lists below are shared and reused by every call.
        /// </summary>
        Mutex _mut = new Mutex();
        List<DispatchFile> _listFilesToDispatch = new List<DispatchFile>();
        List<string> _listCopiedFiles = new List<string>();
        /// <summary>
        /// When true, the next StartWatcher scans the folder first; StopWatcher sets it again so a
        /// restart picks up files that arrived while stopped.
        /// </summary>
        bool _forceProcess = true;

        public void StartWatcher()
        {
            if (_forceProcess == true)
            {
                _forceProcess = false;
                // Null event args make ProcessFiles scan the configured folder; the scan finishes
                // before events are enabled below.
                ProcessFiles(null); //force to process all items
            }


            Log.Info("FileSystemDispatchWatcher:StartWatcher");
            _watcher.EnableRaisingEvents = true;
        }

        public void StopWatcher()
        {
            _forceProcess = true;
            Log.Info("FileSystemDispatchWatcher:StopWatcher");
            _watcher.EnableRaisingEvents = false;
        }

        /// <summary>
        /// Returns early when no sender or activator is available, and throws when the outbound
        /// path is empty. Every exception is caught, logged by message only and not rethrown.
        /// </summary>
        public void ProcessFiles(FileSystemEventArgs e)
        {
            try
            {

                Log.Debug("FileSystemDispatchWatcher:ProcessFiles:Start");
                 // Blocks until any other ProcessFiles call finishes; the finally block releases
                 // the mutex on the early returns as well.
                 _mut.WaitOne();

                LocalConfigurationOptions options = _cfgProvider.GetLocalOptions(_context);
                
                Sender sender = _cfgProvider.GetSender(_context);
                if (sender == null)
                {
                    Log.Error("Sender not configured.  Unable to process files");
                    return;
                }

                if (_activator == null)
                {
                    Log.Error("Activator is still NULL.");
                    return;
                }


                if (options.OutboundPackagePath == string.Empty)
                {
                    throw new Exception("Outbound Package Path not specified.");
                }


                string sFolderToWatch = "";
                if (e != null)
                {
                    // e.Name is relative to the watcher path, so Path "C:\in" with Name "a.xml"
                    // combines to "C:\in\a.xml", and its directory is "C:\in".
                    sFolderToWatch = Path.GetDirectoryName(Path.Combine(_watcher.Path, e.Name));
                }
                else
                {
                    sFolderToWatch = _fileSystemDispatch.FolderToWatch;
                }

                Log.Debug("FileSystemDispatchWatcher:ProcessFiles[Looking For Files]");
                // Each pass moves the files it handles out of the folder, so the loop repeats
                // until a scan finds no candidates.
                bool bKeepGoing = true;
                while (bKeepGoing == true)
                {
                    //Clear files to dispatch
                    _listFilesToDispatch.Clear();
                    _listCopiedFiles.Clear();


                    //get a list of package types
                    List<PackageType> listPackageTypes = _cfgProvider.GetPackageTypes(_context);
                    if (listPackageTypes != null)
                    {
                        foreach (PackageType pkgType in listPackageTypes)
                        {
                            // Package types without a filter are skipped; a file that matches two
                            // types' filters is listed once for each type.
                            if (string.IsNullOrEmpty(pkgType.FileNameFilter)) continue;
                            string[] sFiles = Directory.GetFiles(sFolderToWatch, pkgType.FileNameFilter);
                            if (sFiles != null)
                            {
                                foreach (string sSourceFile in sFiles)
                                {
                                    // Excludes any file whose extension contains "DUP" in any
                                    // case, such as ".dup" or ".xdup".
                                    if (Path.GetExtension(sSourceFile).ToUpper().Contains("DUP") == false)
                                    {
                                        string sDestinationFile = Path.Combine(options.OutboundPackagePath, Path.GetFileName(sSourceFile));
                                        DispatchFile df = new DispatchFile();
                                        df.SourceFile = sSourceFile;
                                        df.DestinationFile = sDestinationFile;
                                        df.Info = new FileInfo(sSourceFile);
                                        df.PackageType = pkgType;
                                        _listFilesToDispatch.Add(df);
                                    }
                                }
                            }
                        }
                    }

                    //determine if file has been closed
                    foreach (DispatchFile item in _listFilesToDispatch)
                    {
                        // A source already moved in this pass, for example one listed under two
                        // package types, is not moved again, but a package is still built for it
                        // below.
                        if (_listCopiedFiles.Contains(item.SourceFile) == false)
                        {
                            try
                            {
                                // Opening with FileShare.None fails while another process holds
                                // the file, so a file still being written is skipped without being
                                // dispatched and is picked up by a later pass or event.
                                FileStream fsTest = File.Open(item.SourceFile, FileMode.Open, FileAccess.Read, FileShare.None);
                                fsTest.Close();
                            }
                            catch
                            {
                                Log.Debug("File {0} is In Use", item.SourceFile);
                                continue;
                            }

                            // File.Move throws when the destination exists, so an earlier payload
                            // with the same name is deleted and replaced.
                            if (File.Exists(item.DestinationFile) == true)
                            {
                                File.Delete(item.DestinationFile);
                            }
                            File.Move(item.SourceFile, item.DestinationFile);
                            Log.Debug("FileSystemDispatchWatcher:ProcessFiles[File {0} moved to {1}]", item.SourceFile, item.DestinationFile);
                            _listCopiedFiles.Add(item.SourceFile);
                        }




                        // Each dispatched item gets a new PackageId, so two entries for the same
                        // file produce two packages with the same PayloadPath.
                        Package pkgTemp = new Package();
                        pkgTemp.PackageId = Guid.NewGuid();
                        pkgTemp.SenderId = sender.SenderId;
                        pkgTemp.PackageTypeId = item.PackageType.PackageTypeId;
                        pkgTemp.PackageTypeName = item.PackageType.Name;
                        pkgTemp.PayloadPath = item.DestinationFile;
                        pkgTemp.PayloadTypeId = PayloadType.File;
                        pkgTemp.Status = PackageStatusType.SendReady;

                        Log.Info("FileSystemDispatchWatcher:ProcessFiles:Dispatching Package[SenderId={0}; PackageTypeId={1}; PackageTypeName={2}; PayloadPath={3}]",
                            pkgTemp.SenderId, pkgTemp.PackageTypeId, pkgTemp.PackageTypeName, pkgTemp.PayloadPath = item.DestinationFile);

                        if (_activator != null)
                        {
                            _activator.Proxy.DispatchPackage(pkgTemp);
                        }
                        else
                        {
                            Log.Error("Activator is still NULL.");
                        }
                        
                    }

                    // Continues only while the last scan found candidates.
                    bKeepGoing = _listFilesToDispatch.Count > 0;
                }

            }
            catch (Exception ex)
            {
                // An exception ends the whole call, and the files still in the folder wait for the
                // next event or the next StartWatcher.
                Log.Error("FileSystemDispatchWatcher:ProcessFiles[{0}]", ex.Message);
            }
            finally
            {
                _mut.ReleaseMutex();
            }
           
        }


        /// <summary>
        /// Runs on watcher threads, so events that overlap queue on the mutex inside ProcessFiles.
        /// </summary>
        private  void OnChanged(object source, FileSystemEventArgs e)
        {

            Log.Debug("FileSystemDispatchWatcher:OnChanged[{0}]", e.FullPath); 
            ProcessFiles(e);
        }


        /// <summary>
        /// These four are set by Initialize and stay null when creation fails, because that failure
        /// is only logged.
        /// </summary>
        private GenericActivator<IPackageServices> _activator;
        private IConfigurationPersistence _cfgProvider;
        private IPackagePersistence _pkgProvider;
        private IPersistenceContext _context;
        private FileSystemWatcher _watcher;
        private FileSystemDispatch _fileSystemDispatch;
        public FileSystemDispatch DispatchSettings
        {
            get
            {
                return _fileSystemDispatch;
            }
        }

        private ILogger _logger;
        /// <summary>
        /// The logger is created on first use, so even the constructor's own logging resolves it
        /// lazily.
        /// </summary>
        private ILogger Log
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
        /// <summary>
        /// Creation failures are logged rather than thrown, so the constructor completes and
        /// ProcessFiles later returns early when the activator is null.
        /// </summary>
        private void Initialize()
        {
            _cfgProvider = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();
            if (_cfgProvider == null)
            {
                Log.Error("Unable to create IConfigurationPersistence provider");
            }

            _pkgProvider = ProviderFactory.Instance.CreateProvider<IPackagePersistence>();
            if (_pkgProvider == null)
            {
                Log.Error("Unable to create IPackagePersistence provider");
            }

            _context = ProviderFactory.Instance.CreateProvider<IPersistenceContext>();
            if (_context == null)
            {
                Log.Error("could not create _context object");
            }

            _activator =
                    WcfClientRegistry.Instance.GetActivator<IPackageServices>();
            if (_activator == null)
            {
                Log.Error("Could not get activator");
            }
        }



        /// <summary>
        /// StopWatcher disables events and sets _forceProcess before the watcher is released.
        /// </summary>
        public void Dispose()
        {
            Write("FileSystemDispatchWatcher:Disposing");
            if (_watcher != null)
            {
                StopWatcher();
                _watcher.Dispose();
            }
            Write("FileSystemDispatchWatcher:Disposed");
        }
 


        public void Write(string msg)
        {
            Log.Info(msg);
        }

    }
    /// <summary>
    /// One candidate file from a scan: where it is, where it will be moved, and which package type
    /// matched it.
    /// </summary>
    internal class DispatchFile
    {
        private string _srcFile = string.Empty;
        private string _dstFile = string.Empty;
        private FileInfo _fi;
        private PackageType _pkgType;
        public string SourceFile
        {
            get
            {
                return _srcFile;
            }
            set
            {
                _srcFile = value;
            }
        }

        public string DestinationFile
        {
            get
            {
                return _dstFile;
            }
            set
            {
                _dstFile = value;
            }
        }
        public FileInfo Info
        {
            get
            {
                return _fi;
            }
            set
            {
                _fi = value;
            }
        }
        public PackageType PackageType
        {
            get
            {
                return _pkgType;
            }
            set
            {
                _pkgType = value;
            }
        }

    }
}
