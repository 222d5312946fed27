/*
 * The hub's IRemoteServices (see RemoteHub.cs): sessions, sending and fetching packages.
 */
using System;
using System.Linq;
using System.ServiceModel;
using Melbevia.Connect.Security;

namespace Melbevia.Connect.Services.Remote
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class RemoteServices : IRemoteServices
    {
        public InitiateSessionResponse InitiateSession(InitiateSessionRequest request)
        {
            InitiateSessionResponse response = new InitiateSessionResponse();
            if (request.Credentials == null || string.IsNullOrEmpty(request.Credentials.SenderId))
            {
                response.Message = "Sender credentials are required";
                return response;
            }
            HubSession session = new HubSession();
            session.SenderId = request.Credentials.SenderId;
            response.SessionInfo = RemoteHub.NewSessionKeys(request.Credentials, out session.SessionInfo);
            response.SessionId = Guid.NewGuid().ToString();
            response.Version = new Version(1, 2, 0, 0);
            lock (RemoteHub.Lock)
            {
                RemoteHub.Sessions.Add(response.SessionId, session);
            }
            RemoteHub.Log.Info("Session {0} opened for {1}", response.SessionId, session.SenderId);
            return response;
        }

        public EndSessionResponse EndSession(EndSessionRequest request)
        {
            EndSessionResponse response = new EndSessionResponse();
            lock (RemoteHub.Lock)
            {
                response.Result = RemoteHub.Sessions.Remove(request.SessionId);
            }
            return response;
        }

        public SendMessageResponse SendMessage(SendMessageRequest request)
        {
            lock (RemoteHub.Lock)
            {
                HubSession session = RemoteHub.GetSession(request.SessionId);
                Package package = request.Package;
                if (request.IsEncrypted && package.Payload != null)
                {
                    using (ISecurityProvider securityProvider = RemoteHub.CreateSecurityProvider())
                    {
                        package.Payload = securityProvider.Decrypt(session.SessionInfo, package.Payload);
                    }
                }
                package.SenderId = session.SenderId;
                RemoteHub.Queue(package, session.SenderId);
                return new SendMessageResponse(package.PackageId, Guid.NewGuid(), PackageStatusType.Success);
            }
        }

        public GetMessageResponse GetMessage(GetMessageRequest request)
        {
            GetMessageResponse response = new GetMessageResponse();
            lock (RemoteHub.Lock)
            {
                HubSession session = RemoteHub.GetSession(request.SessionId);
                if (request.LastRetrievedMessageId != Guid.Empty)
                {
                    RemoteHub.Acknowledge(session.SenderId, request);
                }
                if (request.IsStatusUpdateOnly)
                {
                    response.Status = PackageStatusType.StatusUpdateComplete;
                    return response;
                }
                string handedOutIn;
                HubMessage message = RemoteHub.Messages.FirstOrDefault(m => m.IsFor(session.SenderId)
                    && !m.Acknowledged.ContainsKey(session.SenderId)
                    && !(m.HandedOut.TryGetValue(session.SenderId, out handedOutIn) && handedOutIn == request.SessionId));
                if (message == null)
                {
                    response.Status = PackageStatusType.NoPendingMessages;
                    return response;
                }
                message.HandedOut[session.SenderId] = request.SessionId;

                Package package = message.Package;
                response.Package = new Package();
                response.Package.PackageId = package.PackageId;
                response.Package.SenderId = package.SenderId;
                response.Package.PackageTypeName = package.PackageTypeName;
                response.Package.PayloadTypeId = package.PayloadTypeId;
                response.Package.Payload = package.Payload;
                response.Package.IsSystemPackage = package.IsSystemPackage;
                response.Package.IsCompressed = package.IsCompressed;
                response.Package.DispatchTimeStamp = package.DispatchTimeStamp;
                if (package.Payload != null)
                {
                    using (ISecurityProvider securityProvider = RemoteHub.CreateSecurityProvider())
                    {
                        response.Package.Payload = securityProvider.Encrypt(session.SessionInfo, package.Payload);
                    }
                    response.IsEncrypted = true;
                }
                response.Status = PackageStatusType.Success;
                RemoteHub.Log.Info("Package {0} handed out to {1}", package.PackageId, session.SenderId);
            }
            return response;
        }
    }
}
