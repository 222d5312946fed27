using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Melbevia.Platform.WcfTransport.Server
{
	/// <summary>
	/// This service behavior adds the ServerSessionMessageInspector to every endpoint of a service,
	/// so that the client id and tag sent by the clients reach the operation context.
	/// </summary>
	public class ServerSessionBehavior : IServiceBehavior
	{
		#region IServiceBehavior Members

		public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
		{
			foreach (ChannelDispatcherBase channelDispatcherBase in serviceHostBase.ChannelDispatchers)
			{
				ChannelDispatcher channelDispatcher = channelDispatcherBase as ChannelDispatcher;
				if (channelDispatcher != null)
				{
					foreach (EndpointDispatcher endpointDispatcher in channelDispatcher.Endpoints)
					{
						endpointDispatcher.DispatchRuntime.MessageInspectors.Add(new ServerSessionMessageInspector());
					}
				}
			}
		}

		public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters) { }
		public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase) { }

		#endregion
	}
}
