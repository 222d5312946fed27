/*
 * Contract of the remote host a Connect service contacts: open a session, send and fetch
 * messages, close the session. The client registry learns it from this assembly.
 */
using System;
using System.ServiceModel;
using Melbevia.Platform.WcfTransport;
using Melbevia.Connect.Wcf.Bindings;

namespace Melbevia.Connect
{
    [ServiceInterface(BindingType = typeof(RemoteWSHttpBinding), ServiceBehaviorConfigName = "RemoteServiceBehavior")]
    [ServiceContract(Namespace = "http://Melbevia.Connect.Services.Remote")]
    public interface IRemoteServices
    {
        [OperationContract]
        [FaultContract(typeof(Exception))]
        InitiateSessionResponse InitiateSession(InitiateSessionRequest request);

        [OperationContract]
        [FaultContract(typeof(Exception))]
        EndSessionResponse EndSession(EndSessionRequest request);

        [OperationContract]
        [FaultContract(typeof(Exception))]
        SendMessageResponse SendMessage(SendMessageRequest request);

        [OperationContract]
        [FaultContract(typeof(Exception))]
        GetMessageResponse GetMessage(GetMessageRequest request);
    }
}
