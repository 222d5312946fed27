/*
 * Stand-in for the outside hub's service code: the assembly Melbevia.Connect.Services.Remote that a Connect service
 * hosts (MelbeviaConnect.ConfigureRemoteServiceRegistry) when its app setting RemoteServiceHost is set. The real one
 * is not in the tree. This one routes packages between the senders (Connect services) that contact it, for real,
 * in memory plus a folder for files (RemoteFiles under the current directory):
 * - InitiateSession opens a session for the sender with contract version 1.2.0.0 and new session keys; the keys go
 *   back encrypted (RSA OAEP) with the sender's public key, the hub keeps them in the clear.
 * - SendMessage decrypts the payload with the sender's session keys (a compressed payload stays compressed) and
 *   queues the package for every other sender; a MessagePackageStatus goes only to the sender of the package it
 *   names.
 * - GetMessage hands out, re-encrypted with the caller's session keys, each package queued for the caller that it
 *   has not acknowledged (once per session), then NoPendingMessages. The LastRetrievedMessage* fields acknowledge
 *   a package handed out before: each new status of it is queued for its sender as a MessagePackageStatus. A
 *   status-only call answers StatusUpdateComplete.
 * - A file upload (SendFilePreparation, SendFileChunk, SendFileFinalize) is kept in the folder as it came
 *   (compressed or not) and announced to every other sender as a MessageFileToDownload with the file's package
 *   id; they fetch it with GetFilePreparation and GetFileChunk.
 * Left out: sender authentication (any credentials are accepted), partitions, and keeping messages over a restart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Melbevia.Connect.Messages;
using Melbevia.Connect.Persistence;
using Melbevia.Connect.Security;
using Melbevia.Platform.Logging;

namespace Melbevia.Connect.Services.Remote
{
    internal static class RemoteHub
    {
        public const int FileChunkSize = 8192;

        public static readonly object Lock = new object();
        public static readonly Dictionary<string, HubSession> Sessions = new Dictionary<string, HubSession>();
        public static readonly List<HubMessage> Messages = new List<HubMessage>();
        public static readonly Dictionary<Guid, HubFile> Files = new Dictionary<Guid, HubFile>();
        public static readonly Dictionary<Guid, HubDownload> Downloads = new Dictionary<Guid, HubDownload>();
        public static readonly ILogger Log = LoggingFactory.GetLogger("RemoteHub");

        public static string FileFolder
        {
            get { return Path.GetFullPath("RemoteFiles"); }
        }

        public static HubSession GetSession(string sessionId)
        {
            HubSession session;
            if (sessionId == null || !Sessions.TryGetValue(sessionId, out session))
            {
                throw new InvalidOperationException(string.Format("Unknown session {0}", sessionId));
            }
            return session;
        }

        public static ISecurityProvider CreateSecurityProvider()
        {
            ISecurityProvider securityProvider = ProviderFactory.Instance.CreateProvider<ISecurityProvider>();
            if (securityProvider == null)
            {
                throw new NullReferenceException("Unable to get ISecurityProvider provider");
            }
            return securityProvider;
        }

        /// <summary>
        /// Queues a package from a sender: a status message for the sender of the package it names, anything else
        /// for every other sender.
        /// </summary>
        public static void Queue(Package package, string from)
        {
            HubMessage message = new HubMessage();
            message.Package = package;
            message.From = from;
            if (package.IsSystemPackage && !string.IsNullOrEmpty(package.Payload))
            {
                MessagePackageStatus status = MessageBase.Desserialize(package.IsCompressed ? PackageUtilities.UncompressString(package.Payload) : package.Payload) as MessagePackageStatus;
                if (status != null)
                {
                    HubMessage original = Messages.FirstOrDefault(m => m.Package.PackageId == status.PackageId && !m.IsStatus);
                    message.IsStatus = true;
                    message.To = original == null ? null : original.From;
                    if (message.To == null)
                    {
                        Log.Warn("Status of unknown package {0} from {1} dropped", status.PackageId, from);
                        return;
                    }
                }
            }
            Messages.Add(message);
            Log.Info("Queued package {0} ({1}) from {2} for {3}", package.PackageId, package.PackageTypeName, from, message.To ?? "every other sender");
        }

        public static void QueueStatus(HubMessage acknowledged, PackageStatusType status, string text, string from)
        {
            MessagePackageStatus statusMessage = new MessagePackageStatus();
            statusMessage.PackageId = acknowledged.Package.PackageId;
            statusMessage.Status = status;
            statusMessage.Message = text;

            Package package = new Package();
            package.PackageId = Guid.NewGuid();
            package.SenderId = from;
            package.IsSystemPackage = true;
            package.PayloadTypeId = PayloadType.Message;
            package.Payload = statusMessage.Serialize();
            Queue(package, from);
        }

        /// <summary>
        /// Records a receiver's acknowledgement of a package handed out to it; a new status goes back to the
        /// package's sender.
        /// </summary>
        public static void Acknowledge(string receiver, GetMessageRequest request)
        {
            HubMessage message = Messages.FirstOrDefault(m => m.Package.PackageId == request.LastRetrievedMessageId && m.IsFor(receiver));
            if (message == null)
            {
                return;
            }
            PackageStatusType previous;
            bool isNew = !message.Acknowledged.TryGetValue(receiver, out previous) || previous != request.LastRetrievedMessageStatus;
            message.Acknowledged[receiver] = request.LastRetrievedMessageStatus;
            if (isNew && !message.IsStatus)
            {
                Log.Info("Package {0} has status {1} at {2}", message.Package.PackageId, request.LastRetrievedMessageStatus, receiver);
                QueueStatus(message, request.LastRetrievedMessageStatus, request.LastRetrievedMessageMessage, receiver);
            }
        }

        public static SessionInfo NewSessionKeys(SenderCredentials credentials, out SessionInfo hubCopy)
        {
            hubCopy = new SessionInfo();
            SessionInfo sent = new SessionInfo();
            using (RijndaelManaged aes = new RijndaelManaged())
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                aes.GenerateKey();
                aes.GenerateIV();
                hubCopy.Key = aes.Key;
                hubCopy.IV = aes.IV;
                rsa.ImportParameters(credentials.PublicKey);
                sent.EncryptedKey = rsa.Encrypt(aes.Key, true);
                sent.EncryptedIV = rsa.Encrypt(aes.IV, true);
            }
            return sent;
        }
    }

    internal class HubSession
    {
        public string SenderId;
        public SessionInfo SessionInfo;
    }

    internal class HubMessage
    {
        /// <summary>
        /// The package as its sender sent it, decrypted.
        /// </summary>
        public Package Package;
        public string From;
        /// <summary>
        /// The one receiver; null for every sender but From.
        /// </summary>
        public string To;
        public bool IsStatus;
        /// <summary>
        /// Receiver → the session it was handed out in.
        /// </summary>
        public Dictionary<string, string> HandedOut = new Dictionary<string, string>();
        /// <summary>
        /// Receiver → the last status it acknowledged.
        /// </summary>
        public Dictionary<string, PackageStatusType> Acknowledged = new Dictionary<string, PackageStatusType>();

        public bool IsFor(string receiver)
        {
            return To == null ? From != receiver : To == receiver;
        }
    }

    internal class HubFile
    {
        public Guid FileId;
        public Guid PackageId;
        public string SenderId;
        public string FileName;
        public string RelativePath;
        public bool IsCompressed;
        public bool IsComplete;
        public long FileLength;
        public string Md5Hash;
        public string PackageTypeName;

        public string FullPath
        {
            get { return Path.Combine(RemoteHub.FileFolder, RelativePath); }
        }
    }

    internal class HubDownload
    {
        public HubFile File;
        public long Position;
    }
}
