using System.ServiceModel;

namespace Melbevia.Platform.WcfTransport.Server
{
	/// <summary>
	/// A delegate for allowing client application safe access to duplex callbacks.
	/// </summary>
	/// <typeparam name="TInterfaceType">The type of the callback associated with the service.</typeparam>
	/// <param name="callback">The callback associated with the service.</param>
	public delegate void CallbackMethodDelegate<TInterfaceType>(TInterfaceType callback);
}
