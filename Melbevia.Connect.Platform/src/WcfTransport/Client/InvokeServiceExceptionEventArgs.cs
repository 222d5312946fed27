using System;

namespace Melbevia.Platform.WcfTransport.Client
{
	/// <summary>
	/// Raised by WcfClientRegistry.InvokeService when the services of a server are marked in doubt.
	/// </summary>
	public class InvokeServiceExceptionEventArgs : EventArgs
	{
		private Uri _serverUri;

		public InvokeServiceExceptionEventArgs(Uri serverUri)
		{
			_serverUri = serverUri;
		}

		/// <summary>
		/// The base Uri of the server in doubt
		/// </summary>
		public Uri ServerUri
		{
			get { return _serverUri; }
		}
	}
}
