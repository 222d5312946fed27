using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace Melbevia.Platform.WcfTransport.Client
{
	/// <summary>
	/// Summary description for EventArgs.
	/// </summary>
	[Serializable()]
	[DataContract]
	public class ServiceStateEventArgs : EventArgs
	{
		private ServiceState _state;

		public ServiceStateEventArgs() : this(ServiceState.Unknown)
		{
		}

		public ServiceStateEventArgs(ServiceState state)
		{
			_state = state;
		}
		
		/// <summary>
		/// The current state of the service
		/// </summary>
		[DataMember]
		public ServiceState State
		{
			get{ return _state;}
			set{ _state = value;}
		}
	}
}
