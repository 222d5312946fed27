using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace Melbevia.Platform.WcfTransport.Server
{
	public class ServerSessionMessageInspector : 
		System.ServiceModel.Dispatcher.IDispatchMessageInspector
	{
		/// <summary>
		/// When a service request is intercepted by this inspector, it grabs out the headers
		/// used to identify the Client ID and Client Tag and adds them to the current
		/// operation context.
		/// </summary>
		/// <param name="request"></param>
		/// <param name="channel"></param>
		/// <param name="instanceContext"></param>
		/// <returns></returns>
		public object AfterReceiveRequest(
			ref Message request,
			IClientChannel channel,
			InstanceContext instanceContext)
		{
			try
			{
				int index;

				index = request.Headers.FindHeader("TransportClientId", "http://Melbevia.Platform.WcfTransport");
				if (index >= 0)
				{
					// Set the client id and tag into the operations object of the current operation.
					ServerTransportOperations transport = new ServerTransportOperations();
					transport.ClientId = OperationContext.Current.IncomingMessageHeaders.GetHeader<Guid>(index);
					index = request.Headers.FindHeader("TransportClientTag", "http://Melbevia.Platform.WcfTransport");
					if (index >= 0)
					{
						transport.ClientTag = OperationContext.Current.IncomingMessageHeaders.GetHeader<string>(index);
					}
					OperationContext.Current.Extensions.Add(transport);
				}
			}
			catch(Exception)
			{
				throw;
			}
			return null;
		}

		public void BeforeSendReply(
			ref Message reply,
			object correlationState)
		{
			return;
		}
	}
}
