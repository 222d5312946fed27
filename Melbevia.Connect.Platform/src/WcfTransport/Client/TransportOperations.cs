/*
 * Holds one process-wide client identity and tag, reached through Instance, which creates the
 * object the first time it is read. ClientId generates a new Guid the first time it is read while
 * still empty. ClearSingleton drops the instance, so the next read starts with a fresh identity
 * and no tag.
 */
using System;

namespace Melbevia.Platform.WcfTransport.Client
{
	public class TransportOperations: IDisposable
	{
		#region Declarations
		private Guid _clientId = Guid.Empty;
		private string _clientTag;
		#pragma warning disable
		private static TransportOperations _instance;
		private static readonly object _instanceLock = new object();
		#pragma warning restore
		#endregion

		public Guid ClientId
		{
			get
			{
				lock (_instanceLock)
				{
					// Setting ClientId to Guid.Empty makes the next read generate a new id.
					if (_clientId == Guid.Empty)
					{
						_clientId = Guid.NewGuid();
					}
					return _clientId;
				}
			}

			set { _clientId = value; }
		}

		/// <summary>
		/// This is a tag that helps the Transport Layer server identify 
		/// what a client is doing
		/// </summary>
		public string ClientTag
		{
			get { return _clientTag;}
			set { _clientTag = value;}
		}

		private TransportOperations()
		{
		}

		public static TransportOperations Instance 
		{
			get
			{
				lock (_instanceLock)
				{
					if(_instance == null)
					{
						_instance = new TransportOperations();
					}
					return _instance;
				}
			}
		}
        
		#region Singleton and Reset methods
		/// <summary>
		/// Disposes and discards the current instance so that the next access creates a new one.
		/// </summary>
		public static void ClearSingleton() 
		{
			if (_instance != null)
			{
				_instance.Dispose();
			}
			_instance = null;
		}

		#endregion
	
		#region IDisposable Members

		public void Dispose()
		{
		}

		#endregion
	}
}
