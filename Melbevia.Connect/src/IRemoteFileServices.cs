/*
 * Contract of the remote host for files: an upload is prepared, sent in chunks and finalized; a
 * download is prepared and fetched in chunks.
 */
using System;
using System.ServiceModel;
using Melbevia.Platform.WcfTransport;
using Melbevia.Connect.Wcf.Bindings;

namespace Melbevia.Connect
{
    [ServiceInterface(BindingType = typeof(RemoteFileHttpBinding), ServiceBehaviorConfigName = "RemoteServiceBehavior")]
    [ServiceContract(Namespace = "http://Melbevia.Connect.Services.Remote")]
    public interface IRemoteFileServices
    {
        [OperationContract]
        [FaultContract(typeof(Exception))]
        SendFilePreparationResponse SendFilePreparation(SendFilePreparationRequest request);

        [OperationContract]
        [FaultContract(typeof(Exception))]
        SendFileChunkResponse SendFileChunk(SendFileChunkRequest request);

        [OperationContract]
        [FaultContract(typeof(Exception))]
        SendFileFinalizeResponse SendFileFinalize(SendFileFinalizeRequest request);

        [OperationContract]
        [FaultContract(typeof(Exception))]
        GetFilePreparationResponse GetFilePreparation(GetFilePreparationRequest request);

        [OperationContract]
        [FaultContract(typeof(Exception))]
        GetFileChunkResponse GetFileChunk(GetFileChunkRequest request);
    }
}
