/*
 * Holds one lazily created database connection for a unit of persistence work. On first access,
 * DBConnection looks the connection up by name and reuses it until Dispose releases it and clears
 * the field, so a later access looks it up again. CreateTransactionScope wraps a new ambient
 * TransactionScope.
 */
using System;
using System.Transactions;
using Melbevia.Platform.DataAccess;
using Melbevia.Platform.Logging;

namespace Melbevia.Connect.Persistence
{
	public class SqlPersistenceContext : IPersistenceContext
	{
		IBaseDBConnection _dbConnection = null;
		private Melbevia.Platform.Logging.ILogger _logger;

		#region IPersistenceContext Members

		public IBaseDBConnection DBConnection
		{
			get
			{
				try
				{
					if (_dbConnection == null)
					{
						_dbConnection = DataConnectionManager.GetDefaultManager().GetConnection("IxsaVan");
						// Falls back to the "default" connection when the first lookup returns
						// null.
						if (_dbConnection == null)
						{
							_dbConnection = DataConnectionManager.GetDefaultManager().GetConnection("default");
						}
						if (_dbConnection == null)
						{
							throw new NullReferenceException("Unable to create database connection in SqlPersistenceContext");
						}
					}
					return _dbConnection;
				}
				catch (Exception ex)
				{
					Log.Error("Unhandled Exception getting DataAccessConnection: {0}", ex.Message);
					// The bare throw keeps the original stack trace after logging.
					throw;
				}
			}
			// Replaces the cached connection without disposing the old one; Dispose then acts on
			// the new value.
			set { _dbConnection = value; }
		}

		public PersistenceTransactionScope CreateTransactionScope()
		{
			return new PersistenceTransactionScope(new TransactionScope());
		}
		public void OpenDBConnection()
		{
			if (DBConnection != null)
			{
				DBConnection.Open();
			}
		}

		#endregion

		private Melbevia.Platform.Logging.ILogger Log
		{
			get
			{
				if (_logger == null)
				{
					_logger = LoggingFactory.GetLogger();
				}
				return _logger;
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			if (_dbConnection != null)
			{
				_dbConnection.Dispose();
				_dbConnection = null;
			}
		}

		#endregion
	}

}//end of namespace
