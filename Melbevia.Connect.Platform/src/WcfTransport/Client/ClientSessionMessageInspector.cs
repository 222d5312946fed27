/*
 * Stamps each outgoing service request with the client's id and, when one is set, its tag. Both go
 * as SOAP headers whose names and namespace must match those the server inspector looks up.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace Melbevia.Platform.WcfTransport.Client
{
    public class ClientSessionMessageInspector : 
		System.ServiceModel.Dispatcher.IClientMessageInspector
	{
		/// <summary>
		/// Adds client identification just before it is about to be sent to the service.
		/// </summary>
		/// <param name="request"></param>
		/// <param name="channel"></param>
		/// <returns></returns>
		public object BeforeSendRequest(
			ref Message request,
			IClientChannel channel)
		{
			MessageHeader transportHeader = MessageHeader.CreateHeader("TransportClientId", "http://Melbevia.Platform.WcfTransport", TransportOperations.Instance.ClientId);
			request.Headers.Add(transportHeader);

			// A null tag adds no header, so the server side leaves ClientTag unset.
			if (TransportOperations.Instance.ClientTag != null)
			{
				transportHeader = MessageHeader.CreateHeader("TransportClientTag", "http://Melbevia.Platform.WcfTransport", TransportOperations.Instance.ClientTag);
				request.Headers.Add(transportHeader);
			}

			// No correlation state is needed, so AfterReceiveReply receives null and leaves the
			// reply untouched.
			return null;
		}

		public void AfterReceiveReply(
			ref Message reply,
			Object correlationState)
		{
			return; 
		}
	}
}
