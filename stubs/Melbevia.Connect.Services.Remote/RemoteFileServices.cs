/*
 * The hub's IRemoteFileServices (see RemoteHub.cs): chunked upload into the RemoteFiles folder and chunked download.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Melbevia.Connect.Messages;
using Melbevia.Connect.Security;

namespace Melbevia.Connect.Services.Remote
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class RemoteFileServices : IRemoteFileServices
    {
        public SendFilePreparationResponse SendFilePreparation(SendFilePreparationRequest request)
        {
            SendFilePreparationResponse response = new SendFilePreparationResponse();
            lock (RemoteHub.Lock)
            {
                HubSession session = RemoteHub.GetSession(request.SessionId);
                HubFile file = RemoteHub.Files.Values.FirstOrDefault(f => f.PackageId == request.PackageId && f.SenderId == session.SenderId && !f.IsComplete);
                if (file != null && !request.IsForceReplace && File.Exists(file.FullPath) && new FileInfo(file.FullPath).Length > 0)
                {
                    response.Status = PackageStatusType.PartiallyReceived;
                    response.PartialFileLength = new FileInfo(file.FullPath).Length;
                }
                else
                {
                    if (file == null)
                    {
                        file = new HubFile();
                        file.FileId = Guid.NewGuid();
                        file.PackageId = request.PackageId;
                        file.SenderId = session.SenderId;
                        file.FileName = Path.GetFileName(request.FileName);
                        file.RelativePath = Path.Combine(file.FileId.ToString("N"), file.FileName);
                        RemoteHub.Files.Add(file.FileId, file);
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(file.FullPath));
                    File.Create(file.FullPath).Close();
                    response.Status = PackageStatusType.ReadyForTransfer;
                }
                response.FileId = file.FileId;
                response.PackageId = request.PackageId;
            }
            return response;
        }

        public SendFileChunkResponse SendFileChunk(SendFileChunkRequest request)
        {
            SendFileChunkResponse response = new SendFileChunkResponse();
            lock (RemoteHub.Lock)
            {
                HubSession session = RemoteHub.GetSession(request.SessionId);
                HubFile file = RemoteHub.Files[request.FileId];
                byte[] chunk = request.FileChunk;
                if (request.IsEncrypted)
                {
                    using (ISecurityProvider securityProvider = RemoteHub.CreateSecurityProvider())
                    {
                        chunk = securityProvider.Decrypt(session.SessionInfo, chunk);
                    }
                }
                using (FileStream stream = new FileStream(file.FullPath, FileMode.Append, FileAccess.Write))
                {
                    stream.Write(chunk, 0, chunk.Length);
                }
                response.FileId = file.FileId;
                response.Status = PackageStatusType.Success;
            }
            return response;
        }

        public SendFileFinalizeResponse SendFileFinalize(SendFileFinalizeRequest request)
        {
            SendFileFinalizeResponse response = new SendFileFinalizeResponse();
            lock (RemoteHub.Lock)
            {
                HubSession session = RemoteHub.GetSession(request.SessionId);
                HubFile file = RemoteHub.Files[request.FileId];
                file.IsComplete = true;
                file.IsCompressed = request.IsCompressed;
                file.FileLength = request.FileLength;
                file.Md5Hash = request.Md5Hash;
                file.PackageTypeName = request.PackageTypeName;

                MessageFileToDownload notification = new MessageFileToDownload();
                notification.PackageId = file.PackageId;
                notification.FileName = file.FileName;
                notification.FileTypeName = file.PackageTypeName;
                notification.IsCompressed = file.IsCompressed;
                notification.FileRetrievalPath = file.RelativePath;

                Package package = new Package();
                package.PackageId = file.PackageId;
                package.SenderId = session.SenderId;
                package.PackageTypeName = file.PackageTypeName;
                package.IsSystemPackage = true;
                package.PayloadTypeId = PayloadType.Message;
                package.Payload = notification.Serialize();
                RemoteHub.Queue(package, session.SenderId);

                response.PackageId = file.PackageId;
                response.ReceiptId = Guid.NewGuid();
                response.Status = PackageStatusType.Success;
            }
            return response;
        }

        public GetFilePreparationResponse GetFilePreparation(GetFilePreparationRequest request)
        {
            GetFilePreparationResponse response = new GetFilePreparationResponse();
            lock (RemoteHub.Lock)
            {
                RemoteHub.GetSession(request.SessionId);
                HubFile file = RemoteHub.Files.Values.FirstOrDefault(f => f.RelativePath == request.FilePath && f.IsComplete);
                if (file == null)
                {
                    response.Status = PackageStatusType.Failed;
                    response.Message = string.Format("No file {0} on the hub", request.FilePath);
                    return response;
                }
                HubDownload download = new HubDownload();
                download.File = file;
                download.Position = request.IsResumeTransfer ? request.PartialFileLength : 0;
                response.FileId = Guid.NewGuid();
                RemoteHub.Downloads.Add(response.FileId, download);

                long storedLength = new FileInfo(file.FullPath).Length;
                response.PackageId = file.PackageId;
                response.PackageTypeName = file.PackageTypeName;
                response.FilePath = file.RelativePath;
                response.FileLength = file.FileLength;
                response.Md5Hash = file.Md5Hash;
                response.IsCompressed = file.IsCompressed;
                response.IsEncrypted = request.IsEncrypted;
                response.CompressedPayloadSize = file.IsCompressed ? storedLength : 0;
                response.UncompressedPayloadSize = file.FileLength;
                response.Status = PackageStatusType.Success;
            }
            return response;
        }

        public GetFileChunkResponse GetFileChunk(GetFileChunkRequest request)
        {
            GetFileChunkResponse response = new GetFileChunkResponse();
            lock (RemoteHub.Lock)
            {
                HubSession session = RemoteHub.GetSession(request.SessionId);
                HubDownload download = RemoteHub.Downloads[request.FileId];
                byte[] chunk = new byte[RemoteHub.FileChunkSize];
                int read;
                using (FileStream stream = new FileStream(download.File.FullPath, FileMode.Open, FileAccess.Read))
                {
                    stream.Position = download.Position;
                    read = stream.Read(chunk, 0, chunk.Length);
                    download.Position += read;
                    response.IsLastChunk = download.Position >= stream.Length;
                }
                Array.Resize(ref chunk, read);
                if (request.IsEncrypted && read > 0)
                {
                    using (ISecurityProvider securityProvider = RemoteHub.CreateSecurityProvider())
                    {
                        chunk = securityProvider.Encrypt(session.SessionInfo, chunk);
                    }
                }
                if (response.IsLastChunk)
                {
                    RemoteHub.Downloads.Remove(request.FileId);
                }
                response.FileChunk = chunk;
                response.Status = PackageStatusType.SendNextChunk;
            }
            return response;
        }
    }
}
