using System;
using System.ServiceModel;

namespace Melbevia.Platform.WcfTransport.Server
{
	/// <summary>
	/// Holds the client id and tag that ServerSessionMessageInspector reads from the headers of
	/// the current request, as an extension of the current OperationContext.
	/// </summary>
	public class ServerTransportOperations : IExtension<OperationContext>
	{
		private Guid _clientId = Guid.Empty;
		private string _clientTag;

		public Guid ClientId
		{
			get { return _clientId; }
			set { _clientId = value; }
		}

		public string ClientTag
		{
			get { return _clientTag; }
			set { _clientTag = value; }
		}

		/// <summary>
		/// The client id of the request being served, or Guid.Empty outside a request or when the
		/// client sent none.
		/// </summary>
		public static Guid CurrentClientId
		{
			get
			{
				Guid clientId = Guid.Empty;
				if (OperationContext.Current != null)
				{
					ServerTransportOperations transport = OperationContext.Current.Extensions.Find<ServerTransportOperations>();
					if (transport != null)
					{
						clientId = transport.ClientId;
					}
				}
				return clientId;
			}
		}

		#region IExtension<OperationContext> Members

		public void Attach(OperationContext owner)
		{
		}

		public void Detach(OperationContext owner)
		{
		}

		#endregion
	}
}
