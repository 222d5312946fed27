using System;
using System.ServiceModel;

namespace Melbevia.Platform.WcfTransport.Client
{
	/// <summary>
	/// A delegate used for activating an object.
	/// </summary>
	public delegate void ActivatorDelegate();

	/// <summary>
	/// Provides a mechanism for the client application to close and create WCF Service Channels base upon the state of the channel or an exception.
	/// </summary>
	public interface IActivator
	{
		/// <summary>
		/// Property that will be set when the server is not available.
		/// Type of service state that the activator object manages.
		/// </summary>
		bool ServerIsInDoubt { get; set;}
		/// <summary>
		/// Method to close and open the channel.
		/// </summary>
		void Close();
		/// <summary>
		/// Method to reset variables if the server returns to service.
		/// </summary>
		void Reset();
	}

	/// <summary>
	/// A delegate that allows client applications to access the service in a more maintainable way.
	/// </summary>
	/// <typeparam name="T">The wrapped type to activate.</typeparam>
	/// <param name="serviceType">The service type.</param>
	public delegate void InvokeServiceDelegate<T>(T serviceType);

	/// <summary>
	/// This is the service state type enumeration values.
	/// </summary>
	public enum ServiceState
	{
		/// <summary>State is not set</summary>
		Unknown = 0,
		/// <summary>Indicates that the service is responding to requests.</summary>
		Connected = 1,
		/// <summary>Indicates that the service is not responding to requests.</summary>
		InDoubt = 2
	}
}
