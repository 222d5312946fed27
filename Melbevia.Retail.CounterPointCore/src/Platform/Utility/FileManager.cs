using System;
using System.Text;
using Melbevia.Retail.IntegrationAgent;

namespace Melbevia.Retail.CounterPointCore.Platform.Utility
{
    /// <summary>
    /// Provides a base for various types of file monitor managers.
    /// </summary>
    public abstract class FileManager : IFileManager
    {
        protected IServiceModuleContext _serviceModuleContext = null;
        protected string _fileHash;

        /// <summary>
        /// Initializes a new instance of the FileManager class.
        /// </summary>
        /// <param name="serviceModuleContext">Object used to access resources supplied by the
        /// CP Core service host application.</param>
        public FileManager(IServiceModuleContext serviceModuleContext) {
            _serviceModuleContext = serviceModuleContext;
            _fileHash = string.Empty;

            this.FileMonitor = new FileMonitor();
            LastReadTime = DateTime.MinValue;
        }

        /// <summary>
        /// Gets or sets the object used to monitor file changes.
        /// </summary>
        public IFileMonitor FileMonitor { get; set; }

        /// <summary>
        /// Gets or sets the last time the monitored file was read.
        /// </summary>
        public DateTime LastReadTime { get; set; }

        /// <summary>
        /// Gets or sets the path for the file being monitored.
        /// </summary>
        public string PathToMonitor { get; set; }

        /// <summary>
        /// Gets or sets the name of the file to monitor.
        /// </summary>
        public string FileToMonitor { get; set; }

        /// <summary>
        /// Configures the file monitor using values specified by the consuming class.
        /// </summary>
        public void ConfigureFileMonitor() {
            this.FileMonitor.PathToMonitor = this.PathToMonitor; 
            this.FileMonitor.FileFilter = this.FileToMonitor;
            this.FileMonitor.FileProcessor = ProcessFile;
            this.FileMonitor.FilePostProcessor = PostProcessFile;
        }

        /// <summary>
        /// Determines if the file needs to be (re)loaded - and if so, performs that operation;
        /// then determines if the post processing operation (if any) needs to be performed -
        /// and if so, performs that operation.
        /// </summary>
        public void SynchFile() {
            try {
                // Has the file not yet been read?
                // OR...
                // Has it been more than an hour since the file was
                // last read?
                if (DateTime.MinValue == this.FileMonitor.LastReadTime  ||
                    DateTime.Now.Subtract(this.LastReadTime).TotalHours > 1) {
                    // Tell the File Monitor to attempt to load the file
                    FileMonitor.ProcessFile(System.IO.Path.Combine(PathToMonitor, FileToMonitor),
                        new FileHelper());
                }

                // Has the file been re-read?
                if (0 < DateTime.Compare(this.FileMonitor.LastReadTime, this.LastReadTime)) {
                    FileMonitor.PostProcessFile();
                }
            }
            catch(Exception exception) {
                this.LogException(string.Format("Exception synching file [{0}]:",
                    System.IO.Path.Combine(PathToMonitor, FileToMonitor)), exception);
            }
        }

        /// <summary>
        /// Called to process the monitored file; calls the LoadFileContents
        /// method to perform the file-specific load.
        /// </summary>
        /// <param name="fullPath">Full path and filename to the file to process.</param>
        /// <param name="fileHelper">Object used to perform file operations.</param>
        /// <returns>true, if the method succeeds; otherwise, false.</returns>
        public bool ProcessFile(string fullPath, IFileHelper fileHelper) {
            bool success = false;

            try {
                if (fileHelper.Exists(fullPath)) {
                    string fileHash = MD5Helper.GetMD5HashForFile(fullPath);

                    if (0 != string.Compare(this._fileHash, fileHash)) {
                        this._fileHash = fileHash;
                        this.LoadFileContents(fullPath);
                        success = true;
                    } 
                    else {
                        // File has been previously loaded and the hash hasn't changed,
                        // synch the last read times
                        this.LastReadTime = this.FileMonitor.LastReadTime;
                    }
                }
                else {
                    Log.Error("Could not load [{0}] file - file does not exist!", fullPath);
                }
            }
            catch(Exception e) {
                this.LogException(string.Format("Exception processing file [{0}]:", fullPath), e);
            }

            return success;
        }

        /// <summary>
        /// Called to perform any post-processing operation that should be performed
        /// when the monitored file has been updated; this default implementation
        /// synchronizes the last read time with the file monitor.
        /// </summary>
        /// <returns>true, if the method succeeds; otherwise, false.</returns>
        public virtual bool PostProcessFile() {
            this.LastReadTime = this.FileMonitor.LastReadTime;
            return true;
        }

        /// <summary>
        /// This method MUST be overloaded by classes extending FileManager; 
        /// it should contain all file-specific content retrieval logic.
        /// </summary>
        /// <param name="fullPath">Full path and filename to the file being monitored.</param>
        protected virtual void LoadFileContents(string fullPath) {
            throw new NotImplementedException("LoadFileContents() not implemented!");
        }

        /// <summary>
        /// Gets the CounterPoint Core Service host application's
        /// logging mechanism; eliminates the need to repeatedly use the longer
        /// pathname (i.e. _serviceModuleContext.GetLogger()).
        /// </summary>
        private IRetailLogger Log {
            get { return _serviceModuleContext.GetLogger(); }
        }

        /// <summary>
        /// Logs exceptions thrown throughout the code.
        /// </summary>
        /// <param name="message">The message to log.</param>
        /// <param name="exception">The exception to be logged.</param>
        private void LogException(string message, Exception exception) {
            StringBuilder errorBuilder = new StringBuilder(message);

            errorBuilder.Append(" Exception:");
            errorBuilder.Append(exception.Message);

            Exception innerException = exception.InnerException;
            while (null != innerException) {
                errorBuilder.Append(" InnerException:");
                errorBuilder.Append(innerException.Message);
                innerException = innerException.InnerException;
            }

            Log.Error(errorBuilder.ToString());
        }
    }
}
