namespace Melbevia.Platform.WcfTransport.Client
{
	/// <summary>
	/// The current state of the service.
	/// </summary>
	public enum ServiceState
	{
		Unknown,
		
		/// <summary>
		/// Service is unreachable.
		/// </summary>
		Unreachable,
		/// <summary>
		/// Service is reachable but not registered.
		/// </summary>
		Reachable,
		/// <summary>
		/// Service is registered.
		/// </summary>
		Registered
	}
}
