using System;

namespace Melbevia.Platform.WcfTransport
{
	/// <summary>
	/// An attribute that should be applied to all Service Contracts to include them in REPL-WCF white listing for Broadcast services.
	/// Contracts marked with this attribute should only return data and cannot be guaranteed to actually execute the call from the Service Contract, e.g. actually update a database.
	/// This approach is being taken to minimize temporary fixes from being applied to the WCF layer.
	/// </summary>
	[AttributeUsage(AttributeTargets.Interface, Inherited = false, AllowMultiple = false)]
	public class ServiceInterfaceWhiteListAttribute : System.Attribute
	{
		/// <summary>
		/// Constructs a new instance of the ServiceInterfaceWhiteListAttribute class. 
		/// The interface that contains this attribute will only be considered a Broadcast Service Interface, and no other.
		/// </summary>
		public ServiceInterfaceWhiteListAttribute()
		{
		}
	}
}
