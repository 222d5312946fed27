/*
 * Carries subscriber identity for server-side callback subscriptions. SubscriptionEventArgs is the
 * payload raised when a client subscribes, holding the client Guid, its tag and the callback
 * interface type. CallbackInfo keeps the Guid and tag alongside the callback object itself. Both
 * are plain mutable holders, and every value can be replaced through its property after
 * construction.
 */
using System;

namespace Melbevia.Platform.WcfTransport.Server
{
	/// <summary>
	/// The SubscriptionEventArgs class is a standard EventArg that includes only
	/// 3 values:
	/// 
	/// 1) The GUID (clientId) that the component knows the client by.
	/// 2) The client Tag which is the (string) client name that is associated with the GUID.
	/// 3) The Type representing the interface that the client supplied as the callback
	///		contract.
	/// 
	/// Overview
	/// 
	/// This class is used by the service event classes when they raise an event on the
	/// server side to notify any subsription based components that a (wcf) client has
	/// subscribed for callbacks associated with the events.
	/// 
	/// </summary>
	public class SubscriptionEventArgs : EventArgs
	{
		/// <summary>
		/// Guid that identifies the subscribing client; the constructor stores it without a check,
		/// so Guid.Empty is accepted.
		/// </summary>
		private Guid _clientId;
		private Type _callbackInterface;
		private string _clientTag;

		/// <summary>
		/// Constructor.  Sets this object up with the proper values.
		/// 
		/// </summary>
		/// <param name="clientId">Guid.  A globally unique identifier that distinguishes one
		/// client from all other clients.
		/// </param>
		/// <param name="clientTag">String.  A client friendly name that is associated
		/// with the Guid that identifies the client.
		/// </param>
		/// <param name="callbackInterface">Type.  The type of interface that the client calls
		/// back on.  This is used to create an instance of a proxy that is used
		/// to call back to the provider.
		/// </param>
		public SubscriptionEventArgs( Guid clientId, string clientTag, Type callbackInterface )
		{
			_clientId = clientId;
			_clientTag = clientTag;
			// The callback type is stored as given, including null; nothing here checks that it is
			// an interface.
			_callbackInterface = callbackInterface;
		}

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

		public Type CallbackInterface
		{
			get { return _callbackInterface; }
			set { _callbackInterface = value; }
		}
	}

	/// <summary>
	/// Contains the data members needed to support a subscription callback
	/// </summary>
	public class CallbackInfo
	{
		/// <summary>
		/// Starts as Guid.Empty, so an instance from the parameterless constructor reports
		/// Guid.Empty until the id is set.
		/// </summary>
		private Guid _clientId = Guid.Empty;
		private string _clientTag;
		/// <summary>
		/// Typed as object, so callers must cast it to the callback contract before use.
		/// </summary>
		private object _callbackObject;

		public CallbackInfo()
		{ }

		public CallbackInfo( Guid clientId, string clientTag, object callback )
		{
			_clientId = clientId;
			_clientTag = clientTag;
			// No validation takes place here: a null tag or callback is stored as is.
			_callbackObject = callback;
		}

		/// <summary>
		/// ClientId
		/// 
		/// The GUID assigned to the client connection
		/// </summary>
		public Guid ClientId
		{
			get { return _clientId; }
			set { _clientId = value; }
		}

		/// <summary>
		/// ClientTag
		/// 
		///	The name provided by the client responsible for the building of the ClientGUID property
		///	
		///	The Client Tag is just a helpful, human-readable string that helps the server code
		///	to identify the client. A Client Tag must be provided by the client when they connect
		///	
		/// </summary>
		public string ClientTag
		{
			get { return _clientTag; }
			set { _clientTag = value; }
		}

		public object CallbackObject
		{
			get { return _callbackObject; }
			set { _callbackObject = value; }
		}
	}
}
