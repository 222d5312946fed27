/*
 * Moves messages and files between this node and a remote destination over WCF proxies, within a
 * session. InitiateSession loads local options and the named destination from persistence, gets
 * sender credentials, opens a session through the message service and checks its contract version.
 * SendMessage, GetMessage, SendFile and GetFile need that call first, and each stamps its request
 * with the stored sender and session ids. Message payloads are compressed and then encrypted on
 * send, and decrypted and then uncompressed on receipt. Files move in a prepare, chunk, finalize
 * sequence through a new file-service activator on each call, while the message activator and
 * security provider are kept until EndSession, which Dispose also calls.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Melbevia.Connect.Persistence;
using Melbevia.Connect.Security;
using Melbevia.Platform.Logging;
using Melbevia.Platform.WcfTransport;
using Melbevia.Platform.WcfTransport.Client;

namespace Melbevia.Connect.Core
{
	/// <summary>
	/// Keeps the session, credentials and cached message activator in fields, so one instance
	/// serves one session at a time and a new InitiateSession overwrites the previous state.
	/// </summary>
	public class NativeProtocolProvider : IProtocolProvider, IDisposable
	{
		/// <summary>
		/// Set by InitiateSession and cleared by EndSession; the other public methods treat a null
		/// value as meaning no session has been started.
		/// </summary>
		private RemoteSessionSettings _sessionSettings;
		private LocalConfigurationOptions _localOptions;
		/// <summary>
		/// Bytes read from the outbound stream per chunk, so each SendFileChunk call carries at
		/// most 8192 bytes before optional encryption.
		/// </summary>
		private readonly int _sendFileChunkSize = 8192;
		/// <summary>
		/// Minimum contract version the destination must report; InitiateSession rejects a session
		/// whose Version compares lower, for example 1.1.0.0.
		/// </summary>
		private readonly Version _requiredContractVersion = new Version(1,2,0,0);
		/// <summary>
		/// Created by the first GetMessageActivator call and reused by every message call until
		/// EndSession disposes it.
		/// </summary>
		private GenericActivator<IRemoteServices> _messageActivator = null;
		/// <summary>
		/// Created in InitiateSession and reused to encrypt outgoing message payloads and file
		/// chunks; the decryption paths create their own provider instead.
		/// </summary>
		private ISecurityProvider _securityProvider;
		private SenderCredentials _credentials;
		/// <summary>
		/// Returned by the destination; its SessionId and SessionInfo are passed with every later
		/// request.
		/// </summary>
		private InitiateSessionResponse _session;
		private ILogger _logger;

		public bool InitiateSession(RemoteSessionSettings sessionSettings)
		{
			// The field is assigned before the null check, so a null argument also leaves the
			// field null.
			_sessionSettings = sessionSettings;
			if (_sessionSettings == null)
			{
				throw new NullReferenceException("sessionSetting cannot be null");
			}
			// Constructing a UriBuilder throws when DestinationAddress is not a valid URI, so a
			// malformed address fails here before any persistence work; the instance itself is
			// discarded.
			new UriBuilder(_sessionSettings.DestinationAddress);
			var configurationProvider = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();
			PackageDestination packageDestination = null;

			// The context is disposed right after both reads; only the returned options and
			// destination are used after this block.
			using (var persistenceContext = ProviderFactory.Instance.CreateProvider<IPersistenceContext>())
			{
				_localOptions = configurationProvider.GetLocalOptions(persistenceContext);
				packageDestination = configurationProvider.GetPackageDestinationByName(persistenceContext, _sessionSettings.DestinationName);
			}
			if (_localOptions == null)
			{
				throw new NullReferenceException("Could not get local configuration options");				
			}
			if (packageDestination == null)
			{
				throw new NullReferenceException(String.Format("Could not get destination: {0}",  _sessionSettings.DestinationName));				
			}
			
			GenericActivator<IRemoteServices> genericActivator = null;
			try
			{
				_securityProvider = ProviderFactory.Instance.CreateProvider<ISecurityProvider>();
				if (_securityProvider == null)
				{
					throw new NullReferenceException("Unable to get ISecurityProvider provider");
				}
				// Credentials come from the destination's configuration, but their SenderId is
				// overwritten with the one from the session settings.
				_credentials = _securityProvider.GetSenderCredentials(packageDestination);
				_credentials.SenderId = _sessionSettings.SenderId;

				// This activator is cached in _messageActivator, so later message calls reuse the
				// same proxy.
				genericActivator = GetMessageActivator(_sessionSettings);

				var request = new InitiateSessionRequest();
				request.Credentials = _credentials;
				_session = genericActivator.Proxy.InitiateSession(request);
				
				// An empty SessionId means no session was granted; the response's Message is
				// included in the error text.
				if (string.IsNullOrEmpty(_session.SessionId))
				{
					throw new InvalidOperationException(String.Format("Did not receive a valid session from destination {0}:{1}: {2}", packageDestination.DestinationId, packageDestination.DestinationName, _session.Message));
				}
				else
				{
					if (_session.Version < _requiredContractVersion)
					{
						throw new InvalidOperationException(String.Format("Destination {0}:{1} does not support version {2} of the remote service contract", packageDestination.DestinationId, packageDestination.DestinationName, _requiredContractVersion));
					}
				}

				// Keys are decrypted once here, and later Encrypt and Decrypt calls receive this
				// same SessionInfo.
				_session.SessionInfo.DecryptKeys();
			}
			catch (Exception ex)
			{
				// Every failure, including the null and version checks above, is logged with its
				// inner exception messages and then rethrown.
				LogException("InitiateSession", ex);
				throw ex;
			}
			// Success is reported as true; failures surface only as exceptions, never as false.
			return true;
		}

		/// <summary>
		/// Ends the session on a best-effort basis. A failed remote EndSession is only logged and
		/// local state is released anyway, so the method always returns true and can be called
		/// again. When _session is already null, no service call is made.
		/// </summary>
		public bool EndSession()
		{
			Log.Info("EndSession for protocol provider");
			try
			{
				GenericActivator<IRemoteServices> genericActivator = null;
				try
				{
					// Skipped when no session was established, for example after a failed
					// InitiateSession or on a second call.
					if (_session != null && !String.IsNullOrEmpty(_session.SessionId))
					{
						genericActivator = GetMessageActivator(_sessionSettings);
						var request = new EndSessionRequest();
						request.SessionId = _session.SessionId;
						var response = genericActivator.Proxy.EndSession(request);
						if (!response.Result) { Log.Error("Error calling EndSession:  SessionId: {0}", _session.SessionId); }
					}
				}
				catch (Exception ex)
				{
					LogException("EndSession service call", ex);
				}
				// Only the cached message activator is disposed here; file activators are disposed
				// by the methods that create them.
				if (_messageActivator != null)
				{
					_messageActivator.Dispose();
					_messageActivator = null;
				}
				if (_session != null)
				{
					_session = null;
				}
				if (_credentials != null)
				{
					_credentials = null;
				}
				if (_securityProvider != null)
				{
					_securityProvider.Dispose();
					_securityProvider = null;
				}
			}
			catch (Exception ex)
			{
				LogException("EndSession", ex);
			}

			// Cleared last, so the send and get methods throw until InitiateSession runs again.
			_sessionSettings = null;
			return true;
		}

		/// <summary>
		/// Changes the caller's request in place: Payload, IsCompressed, SenderId and SessionId are
		/// all overwritten before sending.
		/// </summary>
		public SendMessageResponse SendMessage(SendMessageRequest request)
		{
			var response = new SendMessageResponse();
			GenericActivator<IRemoteServices> genericActivator = null;
			try
			{
				if (_sessionSettings == null)
				{
					throw new NullReferenceException("InitiateSession must be called before calling SendMessage");
				}
				// Reset first, so a reused request that was compressed earlier is not flagged when
				// its payload is now too short to compress.
				request.Package.IsCompressed = false;
				// Payloads shorter than PackageUtilities.MinimumCompressionStringLength are sent
				// uncompressed, and null or empty payloads are never compressed.
				if (!String.IsNullOrEmpty(request.Package.Payload) && request.Package.Payload.Length >= PackageUtilities.MinimumCompressionStringLength)
				{
					request.Package.Payload = PackageUtilities.CompressString(request.Package.Payload);
					request.Package.IsCompressed = true;
				}
				// Encryption runs on the already compressed text, the reverse of GetMessage, which
				// decrypts before it uncompresses.
				if (request.IsEncrypted)
				{
					request.Package.Payload = _securityProvider.Encrypt(_session.SessionInfo, request.Package.Payload);
				}

				genericActivator = GetMessageActivator(_sessionSettings);
				request.SenderId = _sessionSettings.SenderId;
				request.SessionId = _session.SessionId;					
				response = genericActivator.Proxy.SendMessage(request);
            }
            catch (Exception ex)
            {
				LogException("SendMessage", ex);
				throw ex;
            }
            return response;
		}
		
		/// <summary>
		/// Returns the package in plain form, clearing IsEncrypted and IsCompressed once the
		/// payload has been decrypted and uncompressed. A response without a package is returned as
		/// received.
		/// </summary>
		public GetMessageResponse GetMessage(GetMessageRequest request)
		{
			var response = new GetMessageResponse();
			GenericActivator<IRemoteServices> genericActivator = null;
			try
			{
				if (_sessionSettings == null)
				{
					throw new NullReferenceException("InitiateSession must be called before calling GetMessage");
				}
				genericActivator = GetMessageActivator(_sessionSettings);
				request.SenderId = _sessionSettings.SenderId;
				request.SessionId = _session.SessionId;					
				response = genericActivator.Proxy.GetMessage(request);
				if (response.Package != null)
				{
					if (response.IsEncrypted)
					{
						// A provider is created and disposed for this one decryption instead of
						// using the session's _securityProvider.
						using (var securityProvider = ProviderFactory.Instance.CreateProvider<ISecurityProvider>())
						{
						if (securityProvider == null)
						{
							throw new NullReferenceException("Unable to get ISecurityProvider provider");
						}
						response.Package.Payload = securityProvider.Decrypt(_session.SessionInfo, response.Package.Payload);
						}
						response.IsEncrypted = false;
					}
					// An empty payload flagged as compressed is left as is, and its IsCompressed
					// flag stays true.
					if (response.Package.IsCompressed && !String.IsNullOrEmpty(response.Package.Payload))
					{
						response.Package.Payload = PackageUtilities.UncompressString(response.Package.Payload);
						response.Package.IsCompressed = false;
					}
				}
            }
            catch (Exception ex)
            {
				LogException("GetMessage", ex);
				throw ex;
            }
			return response;
		}

		/// <summary>
		/// Sends the outbound file named by request.FileName. A missing file returns an Error
		/// status without contacting the destination, and other failures throw. Any compressed copy
		/// is deleted in the finally block whether or not the transfer succeeded.
		/// </summary>
		public SendFileResponse SendFile(SendFileRequest request)
		{
			var response = new SendFileResponse();
			var compressedFilePath = String.Empty;
			GenericActivator<IRemoteFileServices> fileActivator = null;
			Guid fileId = Guid.Empty;
			FileStream fileStream = null;
			try
			{
				if (_sessionSettings == null)
				{
					throw new NullReferenceException("InitiateSession must be called before calling SendFile");
				}

				request.SenderId = _sessionSettings.SenderId;
				request.SessionId = _session.SessionId;
				var filePath = FilePersistenceUtilities.GetOutboundPackageFilePath(request.FileName);
				if (!File.Exists(filePath))
				{
					Log.Error("SendFile:  File {0} does not exist for package {1}.  File not sent.", filePath, request.PackageId);
					response.PackageId = request.PackageId;
					response.Message = "File does not exist";
					response.Status = PackageStatusType.Error;
					return response;
				}
				fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
				// FileLength and Md5Hash always describe the uncompressed file, even when the
				// compressed copy is what gets streamed.
				request.FileLength = fileStream.Length;
				request.Md5Hash = FilePersistenceUtilities.GetMd5Hash(fileStream);
				// Hashing reads through the stream, so its position is reset before any chunk is
				// read.
				fileStream.Position = 0;
				// Only the bare file name is sent to the destination, without the local directory.
				request.FileName = Path.GetFileName(request.FileName);

				if (request.IsCompressed)
				{
					compressedFilePath = FilePersistenceUtilities.GetOutboundCompressedPath(filePath);
					try
					{
						long compressedFileLength = FilePersistenceUtilities.CompressFile(filePath, compressedFilePath);
                    	request.UncompressedPayloadSize = request.FileLength;
                    	request.CompressedPayloadSize = compressedFileLength;
						// The original stream is replaced by one over the compressed copy, so
						// every later read, length and resume offset refers to the compressed
						// bytes.
						fileStream.Close();
						fileStream.Dispose();
						fileStream = new FileStream(compressedFilePath, FileMode.Open, FileAccess.Read);
					}
					catch (Exception ex)
					{
						LogException(string.Format("SendFile - Compressing file {0}", filePath), ex);
						throw ex;
					}
            	}

				var preparationRequest = new SendFilePreparationRequest();
				preparationRequest.SessionId = _session.SessionId;
				preparationRequest.PackageId = request.PackageId;
				
				preparationRequest.FileName = request.FileName;
				preparationRequest.FileLength = request.FileLength;
				preparationRequest.SenderId = request.SenderId;
				preparationRequest.IsForceReplace = request.IsForceReplace;
				preparationRequest.IsCompressed = request.IsCompressed;

				
				var preparationResponse = new SendFilePreparationResponse();
				fileActivator = GetFileActivator(_sessionSettings);
				// The status chooses the path: ReadyForTransfer streams from the start,
				// PartiallyReceived resumes, Success sends nothing, and any other status is
				// returned with the destination's message.
				preparationResponse = fileActivator.Proxy.SendFilePreparation(preparationRequest);
				fileId = preparationResponse.FileId;

				var packageType = GetPackageType(request.PackageId);
				// Null when the package or its type cannot be found, in which case chunks are sent
				// with no pause.
				int? fileSendChunkSleepMs = packageType == null ? null as int? : packageType.FileSendChunkSleepMs;

				switch (preparationResponse.Status)
				{
				case PackageStatusType.ReadyForTransfer:
					SendFileChunksAndFinalize(fileStream, request, response, fileActivator, fileId, filePath, fileSendChunkSleepMs);
					break;
				case PackageStatusType.PartiallyReceived:
					// Resumes at the byte count the destination already holds; for example, 16384
					// of a 40000-byte stream starts reading at offset 16384, the third 8192-byte
					// chunk.
					if (preparationResponse.PartialFileLength <= fileStream.Length)
					{
						fileStream.Position = preparationResponse.PartialFileLength;
						request.IsResumeTransfer = true;
        				SendFileChunksAndFinalize(fileStream, request, response, fileActivator, fileId, filePath, fileSendChunkSleepMs);
					}
					else
					{
						response.Status = PackageStatusType.Error;
						response.Message =  string.Format("PartiallyReceived status returned, but length of {0} matches", preparationResponse.PartialFileLength);
					}
					// A chunk failure throws out of SendFile instead of reaching this point, so
					// this retry runs only after a non-success finalize status or the failed
					// length check. It repeats preparation with IsForceReplace set and uses the
					// new FileId it returns.
					if (response.Status != PackageStatusType.Success) {
						//if not success, force overwrite
						fileStream.Close();
						fileStream.Dispose();
						// Reopens whichever file was streamed, which is the compressed copy when
						// IsCompressed is set, so the retry starts from byte 0.
						fileStream = new FileStream(request.IsCompressed ? compressedFilePath : filePath, FileMode.Open, FileAccess.Read);
						fileStream.Position = 0;
						request.IsForceReplace = true;
						preparationRequest.IsForceReplace = request.IsForceReplace;
						preparationResponse = fileActivator.Proxy.SendFilePreparation(preparationRequest);
						fileId = preparationResponse.FileId;
	        			SendFileChunksAndFinalize(fileStream, request, response, fileActivator, fileId, filePath, fileSendChunkSleepMs);
					}
					break;
				// Nothing is sent, and only Status is set on the response.
				case PackageStatusType.Success:
					response.Status = preparationResponse.Status;
					break;
				default:
					response.Status = preparationResponse.Status;
					response.Message = preparationResponse.Message;
					break;
				}
			}
			catch (Exception ex)
			{
				LogException("SendFile", ex);
				throw ex;
			}
			finally
			{
				// Runs on every exit, including the early return for a missing file, releasing the
				// stream and the file activator.
				if (fileStream != null)
				{
					fileStream.Close();
					fileStream.Dispose();
					fileStream = null;
				}
				if (fileActivator != null)
				{
					fileActivator.Dispose();
					fileActivator = null;
				}

				// Delete failures are only logged, so they cannot replace the transfer result or
				// the original exception.
				if (!String.IsNullOrEmpty(compressedFilePath))
				{
					try {					
						File.Delete(compressedFilePath);
					}
					catch (Exception ex)
					{
						LogException(string.Format("SendFile - Delete compressed file: {0}", compressedFilePath), ex);
					}
				}
			}
			return response;
		}

		/// <summary>
		/// Reads the stream from its current position to the end and sends each block in order with
		/// one SendFileChunk call. It then finalizes using the metadata in request and copies the
		/// finalize Status, PackageId, ReceiptId and Message into response. Throws on the first
		/// chunk whose status is not Success.
		/// </summary>
		private void SendFileChunksAndFinalize(FileStream stream, SendFileRequest request, SendFileResponse response, GenericActivator<IRemoteFileServices> fileActivator, Guid fileId, string filePath, int? fileSendChunkSleepMs)
		{
			int bytesRead = 0;
			var buffer = new byte[_sendFileChunkSize];
			SendFileChunkResponse chunkResponse = null;
			SendFileChunkRequest chunkRequest = new SendFileChunkRequest();
			chunkRequest.FileId = fileId;
			chunkRequest.FileChunk =  new byte[_sendFileChunkSize];
			// Reading stops only when Read returns 0, so an empty stream, or one positioned at its
			// end, goes straight to finalize.
			while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) != 0)
			{
				// A short read shrinks the buffer, so an encrypted chunk covers only the bytes
				// actually read; for example, a 3000-byte tail encrypts 3000 bytes, not 8192.
				if (bytesRead < buffer.Length)
				{
					Array.Resize(ref buffer, bytesRead);
				}
				if (request.IsEncrypted) 
				{
					chunkRequest.FileChunk = _securityProvider.Encrypt(_session.SessionInfo, buffer);
				}
				else 
				{
					// Unencrypted chunks get a fresh array because the buffer is reused by the
					// next read.
					chunkRequest.FileChunk = new byte[bytesRead];
					Array.Copy(buffer, chunkRequest.FileChunk, bytesRead);
				}
				chunkRequest.IsEncrypted = request.IsEncrypted;
				chunkRequest.SessionId = request.SessionId;
				chunkResponse = fileActivator.Proxy.SendFileChunk(chunkRequest);
				if (chunkResponse.Status != PackageStatusType.Success)
				{
					throw new InvalidOperationException(String.Format(
						"Error sending file chunk for file {0} to destination {1} - {2}", filePath, 
						_sessionSettings.DestinationName, chunkResponse.Message));
				}
				// The pause comes from the package type's FileSendChunkSleepMs and applies after
				// each accepted chunk, including the last one.
				if (fileSendChunkSleepMs != null)
				{
					Log.Debug("SendFileChunksAndFinalize: sleeping for {0} ms", fileSendChunkSleepMs.Value);
					Thread.Sleep(fileSendChunkSleepMs.Value);
				}
			}
			SendFileFinalizeResponse finalResponse = null;
			var finalRequest = new SendFileFinalizeRequest();
			finalRequest.FileId = fileId;
			finalRequest.SessionId = _session.SessionId;
			finalRequest.PackageId = request.PackageId;
			finalRequest.PackageTypeName = request.PackageTypeName;
			finalRequest.FileName = request.FileName;
			finalRequest.FileLength = request.FileLength;
			finalRequest.SenderId = request.SenderId;
			finalRequest.IsForceReplace = request.IsForceReplace;
			finalRequest.IsCompressed = request.IsCompressed;
			finalRequest.IsEncrypted = request.IsEncrypted;
			finalRequest.Md5Hash = request.Md5Hash;
			finalResponse = fileActivator.Proxy.SendFileFinalize(finalRequest);
			response.Status = finalResponse.Status;
			response.PackageId = finalResponse.PackageId;
			response.ReceiptId = finalResponse.ReceiptId;
			response.Message = finalResponse.Message;
		}	
		
		/// <summary>
		/// Downloads a package's file into the inbound folder for the destination. Data first lands
		/// in a temporary or compressed work file, which is renamed to the final path only after
		/// its length and MD5 match the preparation response. Preparation, chunk or validation
		/// problems set a Failed status, and exceptions are logged and rethrown.
		/// </summary>
		public GetFileResponse GetFile(GetFileRequest request)
		{
			var response = new GetFileResponse();
			GenericActivator<IRemoteFileServices> fileActivator = null;
			try
			{
				if (_sessionSettings == null)
				{
					throw new NullReferenceException("InitiateSession must be called before calling GetFile");
				}

				request.SenderId = _sessionSettings.SenderId;
				request.SessionId = _session.SessionId;
				string workFilePath = String.Empty;
				string filePath = String.Empty;
				string compressedFilePath = String.Empty;

				// With no FilePath, only preparation runs, and the response carries its fields
				// without any download.
				if (!String.IsNullOrEmpty(request.FilePath))
				{
					filePath = FilePersistenceUtilities.GetInboundPackageFilePath(_sessionSettings.DestinationName, request.PackageId, Path.GetFileName(request.FilePath));
                	// Compressed downloads go to a separate compressed path, which is deleted once
                	// the uncompressed file is in place.
                	if (request.IsCompressed)
				    {
						workFilePath = FilePersistenceUtilities.GetInboundCompressedPath(filePath);
				        compressedFilePath = workFilePath;
                    }
                    else
		            {
						workFilePath = FilePersistenceUtilities.GetTemporaryPath(filePath);
                    }
				}

				var preparationRequest = new GetFilePreparationRequest();
				preparationRequest.FilePath = request.FilePath;
				preparationRequest.IsCompressed = request.IsCompressed;
				preparationRequest.IsResumeTransfer = request.IsResumeTransfer;
				preparationRequest.PackageId = request.PackageId;
				preparationRequest.PartialFileLength = request.PartialFileLength;
				preparationRequest.SenderId = request.SenderId;
				preparationRequest.SessionId = request.SessionId;
				// Always asks for encrypted chunks; whether chunks are actually encrypted is read
				// from the preparation response's IsEncrypted.
				preparationRequest.IsEncrypted = true;

				// Resuming happens only when the caller asks; SetupResumeRequest then replaces
				// PartialFileLength with the size of the existing work file, if there is one.
				if (preparationRequest.IsResumeTransfer)
				{
					SetupResumeRequest(preparationRequest, workFilePath);
				}

				Log.Info("GetFile: Starting download of file: {0} for PackageId: {1} - Compression = {2}", request.FilePath, request.PackageId, request.IsCompressed);
				
				var preparationResponse = new GetFilePreparationResponse();
				fileActivator = GetFileActivator(_sessionSettings);
				preparationResponse = fileActivator.Proxy.GetFilePreparation(preparationRequest);
				// The response is filled from preparation first, so later steps override only
				// Status, Message and FilePath.
				response.CompressedPayloadSize = preparationResponse.CompressedPayloadSize;
				response.FileLength = preparationResponse.FileLength;
				response.FilePath = preparationResponse.FilePath;
				response.IsCompressed = preparationResponse.IsCompressed;
				response.IsEncrypted = preparationResponse.IsEncrypted;
				response.Md5Hash = preparationResponse.Md5Hash;
				response.Message = preparationResponse.Message;
				response.PackageId = preparationResponse.PackageId;
				response.PackageTypeName = preparationResponse.PackageTypeName;
				response.Status = preparationResponse.Status;
				response.UncompressedPayloadSize = preparationResponse.UncompressedPayloadSize;

				var packageType = GetPackageType(request.PackageId);
				int? fileReceiveChunkSleepMs = packageType == null ? null as int? : packageType.FileReceiveChunkSleepMs;

				if (!String.IsNullOrEmpty(preparationRequest.FilePath))
				{
					if (preparationResponse.Status == PackageStatusType.Success)
					{
						//retrieve file chunks
						if (GetFileChunks(preparationResponse, fileActivator, workFilePath, preparationRequest.IsResumeTransfer, fileReceiveChunkSleepMs))
						{
							//fetch chunks success
							if (preparationRequest.IsCompressed)
							{
								//uncompress the received file
								try
								{
									// On success, workFilePath switches to the uncompressed
									// temporary file; on failure, the error is only logged and
									// validation runs against the compressed file.
									var uncompressedPath = FilePersistenceUtilities.GetTemporaryPath(filePath);
									FilePersistenceUtilities.UncompressFile(uncompressedPath, workFilePath);
									workFilePath = uncompressedPath;
								}
								catch (Exception ex)
								{
									LogException(string.Format("GetFile - Uncompressing file {0}", workFilePath), ex);
								}
							}
							// A length or MD5 mismatch leaves the work file in place and reports
							// Failed.
							if (ValidateLocalFile(preparationResponse, workFilePath))
							{
								// The final path is written only through this rename, so a file
								// that fails validation never reaches it.
								FilePersistenceUtilities.RenameFile(workFilePath, filePath, true);
								response.FilePath = System.IO.Path.GetFullPath(filePath);
								if (preparationRequest.IsCompressed && !String.IsNullOrEmpty(compressedFilePath) && File.Exists(compressedFilePath))
								{
									Log.Debug("About to delete compressed file {0}", compressedFilePath);
									File.Delete(compressedFilePath);
									Log.Debug("Deleted compressed file {0}", compressedFilePath);
								}
								// LastPartReceived is the status reported for a completed,
								// validated download.
								response.Status = PackageStatusType.LastPartReceived;
							}
							else
							{
								response.Status = PackageStatusType.Failed;
							}
						}
						else
						{
							//fetch chunks failed with error
							Log.Error("Unexpected status from GetFileChunk for PackageId: {0}, File: {1}", preparationRequest.PackageId, preparationRequest.FilePath);
							response.Status = PackageStatusType.Failed;
							response.Message = "Unexpected status from GetFileChunk";
						}
					}
					else
					{
						//preparation failed
						Log.Error("Unexpected status from GetFilePrepartion for PackageId: {0}, File: {1}", preparationRequest.PackageId, preparationRequest.FilePath);
						response.Status = PackageStatusType.Failed;
						response.Message = "Unexpected status from GetFilePrepartion";
					}
				}
            }
            catch (Exception ex)
            {
				LogException("GetFile", ex);
				throw ex;
            }
			finally
			{
				// Disposal errors are logged, so they cannot replace the method's result or its
				// exception.
				try {
					if (fileActivator != null)
					{
						fileActivator.Dispose();
						fileActivator = null;
					}
				}
				catch (Exception ex)
				{
					LogException("GetFile dispose activator", ex);
				}
			}
			return response;
		}
		
		
		/// <summary>
		/// Looks up the package's configured type in persistence and returns null unless exactly
		/// one package matches packageId. The type supplies the per-chunk sleep settings used by
		/// SendFile and GetFile.
		/// </summary>
		private PackageType GetPackageType(Guid packageId)
		{
			PackageType packageType = null;
			using (var persistenceContext = ProviderFactory.Instance.CreateProvider<IPersistenceContext>())
			{
				persistenceContext.OpenDBConnection();
				PackageInfoRequest request = new PackageInfoRequest();
				request.PackageId = packageId;
				var packagePersistence = ProviderFactory.Instance.CreateProvider<IPackagePersistence>();
				var packages = packagePersistence.GetPackageInfo(persistenceContext, request);
				if (packages != null && packages.Count == 1)
				{
					var configurationProvider = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();
					packageType = configurationProvider.GetPackageType(persistenceContext, packages[0].PackageTypeId);
				}
			}
			return packageType;
		}
		
		/// <summary>
		/// Length is checked first, so the MD5 of a file with the wrong size is never computed.
		/// </summary>
		private static bool ValidateLocalFile(GetFilePreparationResponse response, string localFilePath)
		{
			var isValid = FilePersistenceUtilities.GetFileLength(localFilePath) == response.FileLength;
            if (isValid)
			{
				isValid = FilePersistenceUtilities.GetMd5Hash(localFilePath) == response.Md5Hash;
            }
			return isValid;
		}

		/// <summary>
		/// Leaves the request unchanged when no work file exists, so the caller's PartialFileLength
		/// is sent as given.
		/// </summary>
		private static void SetupResumeRequest(GetFilePreparationRequest request, string localFilePath)
		{
			if (File.Exists(localFilePath))
			{
				var localFileLength = FilePersistenceUtilities.GetFileLength(localFilePath);
				request.IsResumeTransfer = true;
				request.PartialFileLength = localFileLength;
			}
		}
		
		/// <summary>
		/// Writes chunks from the file service into localFilePath until one is flagged IsLastChunk,
		/// decrypting each when the preparation reported encryption. Returns true on completion,
		/// and any status other than SendNextChunk throws. The stream and security provider are
		/// released either way.
		/// </summary>
		private bool GetFileChunks(GetFilePreparationResponse response, GenericActivator<IRemoteFileServices> fileActivator, string localFilePath, bool isResumeTransfer, int? fileReceiveChunkSleepMs)
		{
			FileStream fileStream = null;
			ISecurityProvider securityProvider = null;
			bool result = false;
			try
			{
				securityProvider = ProviderFactory.Instance.CreateProvider<ISecurityProvider>();
				if (securityProvider == null)
				{
					throw new NullReferenceException("Unable to get ISecurityProvider provider");
				}
				var localFileExists = File.Exists(localFilePath);
            	// A resumed download appends only when the local file is still shorter than the
            	// full length; an equal or longer file is truncated and downloaded again. For
            	// example, 5000 of 12000 bytes appends, while 12000 of 12000 restarts.
            	if (localFileExists && isResumeTransfer)
				{
					if (FilePersistenceUtilities.GetFileLength(localFilePath) < response.FileLength)
					{
						fileStream = new FileStream(localFilePath, FileMode.Append, FileAccess.Write);
					}
					else
					{
						fileStream = new FileStream(localFilePath, FileMode.Create, FileAccess.Write);
					}
				}
				else
				{
                    fileStream = new FileStream(localFilePath, FileMode.Create, FileAccess.Write);
            	}
				bool isComplete = false;
				GetFileChunkResponse chunkResponse = null;
				GetFileChunkRequest chunkRequest = new GetFileChunkRequest();
				chunkRequest.FileId = response.FileId;
				chunkRequest.SessionId = _session.SessionId;
				chunkRequest.IsEncrypted = response.IsEncrypted;

				while(!isComplete)
				{
					chunkResponse = fileActivator.Proxy.GetFileChunk(chunkRequest);
					if (chunkResponse.Status == PackageStatusType.SendNextChunk)
					{
						// An empty chunk is accepted and writes nothing, and its IsLastChunk flag
						// is still honored.
						if (chunkResponse.FileChunk != null && chunkResponse.FileChunk.Length > 0)
						{
							if (response.IsEncrypted)
							{
								var buffer = securityProvider.Decrypt(_session.SessionInfo, chunkResponse.FileChunk);
								fileStream.Write(buffer, 0, buffer.Length);
							}
							else
							{							
								fileStream.Write(chunkResponse.FileChunk, 0, chunkResponse.FileChunk.Length);
							}
							// Flushing after every chunk keeps the on-disk length current, which a
							// later resume reads through SetupResumeRequest.
							fileStream.Flush();
						}
						if (chunkResponse.IsLastChunk)
						{
							isComplete = true;
						}
						else
						{
							// There is no pause after the last chunk.
							if (fileReceiveChunkSleepMs != null)
							{
								Log.Debug("GetFileChunks: sleeping for {0} ms", fileReceiveChunkSleepMs.Value);
								Thread.Sleep(fileReceiveChunkSleepMs.Value);
							}
						}
					}
					else
					{
						throw new InvalidOperationException(string.Format("Error retrieving file chunk for file: {0} - {1}, {2}", response.FilePath, chunkResponse.Status, chunkResponse.Message));
					}
				}
				result = true;
			}
            finally
            {
                try {					
                    if (fileStream != null)
                    {
                        fileStream.Close();
                        fileStream.Dispose();
                        fileStream = null;
                    }
				}
				catch (Exception ex)
				{
					LogException("GetFileChunks Close local stream", ex);
				}
				if (securityProvider != null)
				{
					securityProvider.Dispose();
				}
            }
			return result;
		}

		/// <summary>
		/// Builds the URI from the destination's host and path, the scheme of the registered
		/// IRemoteServices endpoint, and a port adjusted for that scheme. The activator is cached
		/// after the first call. Reads the _sessionSettings field rather than the parameter.
		/// </summary>
		private GenericActivator<IRemoteServices> GetMessageActivator(RemoteSessionSettings sessionSettings)
		{
			if (_messageActivator == null)
			{
				var uri = new UriBuilder(_sessionSettings.DestinationAddress);
				var wcfUri = new UriBuilder(WcfClientRegistry.Instance.GetEndpointUriForService(typeof(IRemoteServices)));
				uri = new UriBuilder(wcfUri.Scheme, uri.Host, UriResolver.GetAdjustedPortForScheme(wcfUri.Scheme, uri.Port), uri.Path);
				_messageActivator = WcfClientRegistry.Instance.CreateNewActivator<IRemoteServices>(uri.Host, uri.Port, AdjustPath(uri));
			}
			if (_messageActivator == null)
			{
				throw new NullReferenceException("Could not get activator for IRemoteServices");
			}
			return _messageActivator;
		}

		/// <summary>
		/// Turns the root path "/" into an empty string and appends "/bogus" to any other path; for
		/// example, "/svc" becomes "/svc/bogus".
		/// </summary>
		private static string AdjustPath(UriBuilder uri)
		{
			string path = uri.Path;
			if (path == "/")
			{
				path = "";
			}
			else
			{
				path += "/bogus";
			}
			return path;
		}

		/// <summary>
		/// Uses the same address logic as GetMessageActivator but for IRemoteFileServices, and
		/// creates a new activator on every call, which the caller must dispose.
		/// </summary>
		private GenericActivator<IRemoteFileServices> GetFileActivator(RemoteSessionSettings sessionSettings)
		{
			var uri = new UriBuilder(_sessionSettings.DestinationAddress);
			var wcfUri = new UriBuilder(WcfClientRegistry.Instance.GetEndpointUriForService(typeof(IRemoteFileServices)));
			uri = new UriBuilder(wcfUri.Scheme, uri.Host, UriResolver.GetAdjustedPortForScheme(wcfUri.Scheme, uri.Port), uri.Path);
			var result = WcfClientRegistry.Instance.CreateNewActivator<IRemoteFileServices>(uri.Host, uri.Port, AdjustPath(uri));
			if (result == null)
			{
				throw new NullReferenceException("Could not create activator for IRemoteFileServices");
			}
			return result;
		}
		
		/// <summary>
		/// Flattens the exception chain into one error line, for example "SendFile Exception:outer
		/// InnerException:inner".
		/// </summary>
		private void LogException(string message, Exception exception)
		{
			var msg = new StringBuilder(message);
			msg.Append(" Exception:");
			msg.Append(exception.Message);
			var inner = exception.InnerException;
			while (inner != null)
			{
				msg.Append(" InnerException:");
				msg.Append(inner.Message);
				inner = inner.InnerException;
			}
			Log.Error(msg.ToString());
		}
	    /// <summary>
	    /// Ends the session, so disposing also releases the cached activator and the security
	    /// provider.
	    /// </summary>
	    public void Dispose()
	    {
	       this.EndSession();

	    }
	    /// <summary>
	    /// The logger is fetched on first use and then kept.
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
	}
}
