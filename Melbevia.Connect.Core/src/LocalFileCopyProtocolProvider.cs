/*
 * Delivers outbound packages by writing them into a directory taken from the session's destination
 * address. InitiateSession must run first: it stores the session settings, takes the destination
 * directory from the address's LocalPath and loads local configuration options through persistence
 * providers. SendMessage writes a package payload into that directory, and SendFile copies an
 * outbound package file there. Both stamp the request with the session's sender id and check
 * afterward that the target file exists. They report Sending on success, or Unknown when a file is
 * missing or an exception occurs, logging the problem instead of rethrowing it. Receiving is
 * answered with NotSupported.
 */
using System;
using System.IO;
using System.Text;
using Melbevia.Connect.Persistence;
using Melbevia.Platform.Logging;

namespace Melbevia.Connect.Core
{
    public class LocalFileCopyProtocolProvider : IProtocolProvider, IDisposable
    {
        /// <summary>
        /// Starts empty, so a send made before InitiateSession, or with an empty LocalPath, fails
        /// the IsNullOrEmpty check and returns Unknown.
        /// </summary>
        private string _destinationPath = String.Empty;

        public LocalFileCopyProtocolProvider ()
        {
        }

        /// <summary>
        /// Initiates a session for sending or receiving files
        /// </summary>
        public bool InitiateSession (RemoteSessionSettings sessionSettings)
        {
            // Settings are stored before the null check, so a null argument leaves the field null
            // and later sends fail their own session check.
            _sessionSettings = sessionSettings;

            if (_sessionSettings == null)
            {
                throw new NullReferenceException ("sessionSetting cannot be null");
            }

            _destinationPath = sessionSettings.DestinationAddress.LocalPath;
            var configPersist = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();
            // The persistence context is disposed right after the options are read; only the
            // options object is kept.
            using (IPersistenceContext context = ProviderFactory.Instance.CreateProvider<IPersistenceContext>())
            {
                _localOptions = configPersist.GetLocalOptions (context);
            }

            if (_localOptions == null)
            {
                throw new NullReferenceException ("Could not get local configuration options");
            }

            return true;
        }

        /// <summary>
        /// When the payload is null or empty, nothing is written and the freshly constructed
        /// response comes back with no fields set.
        /// </summary>
        public SendMessageResponse SendMessage (SendMessageRequest request)
        {
            SendMessageResponse response = new SendMessageResponse ();

            try
            {
                if (_sessionSettings == null)
                {
                    throw new NullReferenceException ("InitiateSession must be called before calling SendFile");
                }

                if (String.IsNullOrEmpty (_destinationPath))
                {
                    throw new NullReferenceException ("DestinationAddress must be set for this destination");
                }

                // Replaces any sender id the caller set with the one from the session.
                request.SenderId = _sessionSettings.SenderId;

                // If the package has a message (payload) we will send it
                if (!String.IsNullOrEmpty(request.Package.Payload))
                {
                    string localMessagePath = FilePersistenceUtilities.GetInboundPackageMessagePath(request.Package);
                    // Only the file name of the inbound message path is kept, so a message whose
                    // local path ends in abc.msg lands directly at the destination directory
                    // joined with abc.msg, with no subfolders.
                    string destinationMessagePath = Path.Combine(_destinationPath, Path.GetFileName(localMessagePath));

                    var dest = Path.GetDirectoryName(destinationMessagePath);
                    if (!Directory.Exists(dest))
                    {
                        Directory.CreateDirectory(dest);
                    }
                    // The false argument truncates any existing file at that path instead of
                    // appending to it.
                    using (var streamWriter = new StreamWriter(destinationMessagePath, false))
                    {
                        streamWriter.Write(request.Package.Payload);
                        streamWriter.Flush();
                    }

                    // The file's presence after writing is the only success test; its contents are
                    // not compared.
                    if (!File.Exists(destinationMessagePath))
                    {
                        Log.Error("SendFile:  Message for package {0} not copied to target path {1}. Message not sent.",
                                  request.Package.PackageId, destinationMessagePath);
                        response.PackageId = request.Package.PackageId;
                        response.Message = "File not copied";
                        response.Status = PackageStatusType.Unknown;
                        return response;
                    }

                    response.PackageId = request.Package.PackageId;
                    response.Message = String.Empty;
                    response.Status = PackageStatusType.Sending;
                }
            }
            catch (Exception exception)
            {
                // Every exception thrown in the try block, including the two setup checks, ends up
                // here and becomes an Unknown response instead of propagating.
                LogException ("SendMessage", exception);

                response.PackageId = request.Package.PackageId;
                response.Message = "Exception copying file";
                response.Status = PackageStatusType.Unknown;
            }

            return response;
        }

        /// <summary>
        /// Receiving messages is not offered by this provider; the status is always NotSupported.
        /// </summary>
        public GetMessageResponse GetMessage (GetMessageRequest request)
        {
            GetMessageResponse response = new GetMessageResponse ();

            try
            {
                response.Status = PackageStatusType.NotSupported;
            }
            catch (Exception exp)
            {
                LogException ("GetMessage", exp);
                throw exp;
            }

            return response;
        }

        public SendFileResponse SendFile (SendFileRequest request)
        {
            SendFileResponse response = new SendFileResponse ();
            
            try
            {
                if (_sessionSettings == null)
                {
                    throw new NullReferenceException ("InitiateSession must be called before calling SendFile");
                }

                if (String.IsNullOrEmpty (_destinationPath))
                {
                    throw new NullReferenceException ("DestinationAddress must be set for this destination");
                }

                request.SenderId = _sessionSettings.SenderId;

                // Make sure source file exists
                string sourceFileName = FilePersistenceUtilities.GetOutboundPackageFilePath(request.FileName);

                if (!File.Exists (sourceFileName))
                {
                    Log.Error ("SendFile:  File {0} does not exist for package {1}.  File not sent.", sourceFileName, request.PackageId);
                    response.PackageId = request.PackageId;
                    response.Message = "File does not exist";
                    response.Status = PackageStatusType.Unknown;
                    return response;
                }

                // Unlike SendMessage, the destination keeps the file's relative outbound path, so
                // its subfolders are recreated under the destination directory.
                string destFileName = Path.Combine (_destinationPath, FilePersistenceUtilities.GetOutboundPackageRelativeFilePath (request.FileName));
                string destDirectory = Path.GetDirectoryName (destFileName);

                if (!Directory.Exists (destDirectory))
                {
                    Directory.CreateDirectory (destDirectory);
                }

                // The true argument overwrites an existing destination file, so resending the same
                // package replaces the earlier copy.
                File.Copy (sourceFileName, destFileName, true);

                if (!File.Exists(destFileName))
                {
                    Log.Error ("SendFile:  File {0} for package {1} not copied to target path {2}.  File not sent.", sourceFileName, request.PackageId, destFileName);
                    response.PackageId = request.PackageId;
                    response.Message = "File not copied";
                    response.Status = PackageStatusType.Unknown;
                    return response;
                }

                response.PackageId = request.PackageId;
                response.Message = String.Empty;
                response.Status = PackageStatusType.Sending;
            }
            catch (Exception exp)
            {
                LogException ("SendFile", exp);

                response.PackageId = request.PackageId;
                response.Message = "Exception copying file";
                response.Status = PackageStatusType.Unknown;
            }

            return response;
        }

        /// <summary>
        /// Receiving files is not offered either; the status is always NotSupported.
        /// </summary>
        public GetFileResponse GetFile (GetFileRequest request)
        {
            GetFileResponse response = new GetFileResponse ();

            try
            {
                response.Status = PackageStatusType.NotSupported;
            }
            catch (Exception exp)
            {
                LogException ("GetFile", exp);
                throw exp;
            }

            return response;
        }

        /// <summary>
        /// Holds no per-session resource and clears no fields, so sends still work after this
        /// returns true.
        /// </summary>
        public bool EndSession ()
        {
            return true;
        }

        public void Dispose ()
        {
            EndSession ();
        }

        /// <summary>
        /// Builds one log line from the outer message and then each inner message in nesting order,
        /// for example "SendFile Exception:A InnerException:B".
        /// </summary>
        private void LogException (string message, Exception exception)
        {
            StringBuilder sb = new StringBuilder (message);

            sb.Append (" Exception:");
            sb.Append (exception.Message);

            for (Exception inner = exception.InnerException; inner != null; inner = inner.InnerException)
            {
                sb.Append (" InnerException:");
                sb.Append (inner.Message);
            }

            Log.Error (sb.ToString ());
        }

        /// <summary>
        /// The logger is fetched on first use and cached in _logger for later calls.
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
        /// Set by InitiateSession; both send methods treat null here as meaning the session has not
        /// started.
        /// </summary>
        private RemoteSessionSettings _sessionSettings;
        /// <summary>
        /// Loaded in InitiateSession, where a null result makes InitiateSession throw.
        /// </summary>
        private LocalConfigurationOptions _localOptions;
        private ILogger _logger;
    }
}
