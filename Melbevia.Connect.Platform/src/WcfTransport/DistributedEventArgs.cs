using System;

namespace Melbevia.Platform.WcfTransport
{
	/// <summary>
	/// Event arguments carrying the server, client and workflow IDs of a distributed event.
	/// </summary>
	[Serializable]
	public class DistributedEventArgs : EventArgs
	{
		private Guid _serverId = Guid.Empty;
		private Guid _clientId = Guid.Empty;
		private Guid _workflowId = Guid.Empty;

		/// <summary>
		/// Default ctor
		/// </summary>
		public DistributedEventArgs()
		{
		}

		/// <summary>
		/// Ctor with serverId and clientId
		/// </summary>
		/// <param name="serverId"></param>
		/// <param name="clientId"></param>
		public DistributedEventArgs( Guid serverId, Guid clientId )
		{
			ServerId = serverId;
			ClientId = clientId;
		}

		/// <summary>
		/// Ctor with serverId, clientId, and workflowId.
		/// </summary>
		/// <param name="serverId"></param>
		/// <param name="clientId"></param>
		/// <param name="workflowId"></param>
		public DistributedEventArgs( Guid serverId, Guid clientId, Guid workflowId )
		{
			ServerId = serverId;
			ClientId = clientId;
			WorkflowId = workflowId;
		}

		/// <summary>
		/// Server's instance ID.
		/// </summary>
		public Guid ServerId
		{
			get
			{
				return _serverId;
			}
			set
			{
				_serverId = value;
			}
		}

		/// <summary>
		/// Client's instance ID
		/// </summary>
		public Guid ClientId
		{
			get
			{
				return _clientId;
			}
			set
			{
				_clientId = value;
			}
		}

		/// <summary>
		/// The workflow ID as defined on the AppServer.
		/// </summary>
		public Guid WorkflowId
		{
			get
			{
				return _workflowId;
			}
			set
			{
				_workflowId = value;
			}
		}
	}
}
