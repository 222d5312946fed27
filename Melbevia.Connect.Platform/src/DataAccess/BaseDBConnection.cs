/*
 * Abstract base for database connections. Subclasses supply the provider connection and its
 * connection string. The base creates the connection lazily, rebuilds the string on each open, and
 * tracks one transaction and a list of dependent connections that are committed or rolled back,
 * then closed, along with this one. The base reports SupportsTransactions as false, so
 * BeginTransaction, Commit and Rollback do nothing until a subclass overrides it. Provider
 * exceptions are rethrown wrapped in DataAccessException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace Melbevia.Platform.DataAccess
{
	public abstract class BaseDBConnection : MarshalByRefObject, IBaseDBConnection, IDisposable
	{
        /// <summary>
        /// Sub-Class Constructors must initialize the following instance variables:
        /// m_ServerName
        /// m_DbName
        /// m_UserCredentials (if applicable)
        /// m_ConnectionParams
        /// m_FullConnectionString
        /// m_IsolationLevel
        /// m_CommandTimeout
        /// m_DataAccessor
        /// </summary>
		public BaseDBConnection()
		{
			// Strings start empty rather than null, so the Length checks in GetServerName and
			// CredentialsSupplied can run before any value is set.
			m_ServerName = String.Empty;
			m_DbName = String.Empty;
			m_ConnectionParams = String.Empty;
			m_FullConnectionString = String.Empty;

			m_Connection = null;
			m_IsolationLevel = IsolationLevel.ReadCommitted;
			// -1 is the lowest value the CommandTimeout setter accepts.
			m_CommandTimeout = -1;
		}

		public virtual void Dispose()
		{
			// Close rolls back any open transaction before closing, so disposing discards
			// uncommitted work.
			this.Close();
		}

		// Properties
		public static string DefaultServerName 
		{
			// Static, so it is shared by every instance. GetServerName falls back to it only while
			// an instance's ServerName is empty.
			set 
			{
				s_DefaultServerName = value;
			}
			get
			{
				return s_DefaultServerName;
			}
		}

		public virtual string ServerName
		{
			get
			{
				return m_ServerName;
			}
			set
			{
				try
				{
					m_ServerName = value;
					// Only an already created connection gets the new string here; a connection
					// created later receives it when Open runs.
					if (m_Connection != null)
					{
						m_Connection.ConnectionString = GetConnectionString();
					}
				}
				catch (ArgumentException e)
				{
					throw DataAccessException.Create("Exception in setting ServerName property",e);
				}
			}
		}

		public string DbName
		{
			get 
			{
				return m_DbName;
			}
			set
			{
				m_DbName = value;
			}
		}

		public UserCredentials UserCredentials
		{
			get 
			{
				return m_UserCredentials;
			}
			set
			{
				m_UserCredentials = value;
			}
		}

		public string ConnectionParams
		{
			get 
			{
				return m_ConnectionParams;
			}
			set
			{
				m_ConnectionParams = value;
			}
		}

		public string FullConnectionString
		{
			get 
			{
				return m_FullConnectionString;
			}
			set
			{
				m_FullConnectionString = value;
			}
		}

		public virtual IsolationLevel TransactionIsolationLevel
		{
			set 
			{
				m_IsolationLevel = value;
			}
			get
			{
				return m_IsolationLevel;
			}
		}

		public virtual int CommandTimeout
		{
			set
			{
				// For example, 30 and -1 are stored, but -2 throws a plain ArgumentException, not
				// a DataAccessException.
				if (value >= -1)
				{
					m_CommandTimeout = value;
				}
				else
				{
					string message = "CommandTimeout value of {0} is invalid";
					object[] arg = {value.ToString()};
					throw new ArgumentException(String.Format(message, arg));
				}
			}
			get 
			{
				return m_CommandTimeout;
			}
		}
		
		public virtual IDbConnection Connection
		{
			get 
			{
				// The same lazy creation happens in Open, so whichever runs first creates the
				// connection.
				if (m_Connection == null)
				{
					m_Connection = GetConnection();
				}
				return m_Connection;
			}
		}

		public virtual IDbTransaction Transaction
		{
			get 
			{
				return m_Transaction;
			}
		}

		public virtual bool SupportsTransactions
		{
			get 
			{
				// With false here, the transaction methods skip all their work.
				return false;
			}
		}

		public virtual bool SupportsNestedTransactions
		{
			get 
			{
				return false;
			}
		}

		public virtual bool InTransaction
		{
			get 
			{
				return (m_Transaction != null);
			}
		}

		public IDataAccessor DataAccessor
		{ 
			get 
			{
				// This throws instead of returning null, so callers must assign an accessor first.
				if (m_DataAccessor == null)
				{
					throw new NullReferenceException("DataAccess is null for BaseDBConnection");
				}
				return m_DataAccessor;
			}
			set
			{
				m_DataAccessor = value;
			}		
		}
		
		public bool CredentialsSupplied
		{
			get
			{
				if (m_UserCredentials == null)
				{
					return false;
				}
				else
				{
					// All four values must be non-empty. The server name comes from GetServerName,
					// so an empty ServerName still passes when the shared default is set.
					return ((GetServerName().Length > 0) &&
						(m_DbName.Length > 0) &&
						(m_UserCredentials.UserId.Length > 0) &&
						(m_UserCredentials.Password.Length > 0));
				}
			}
		}

		public bool UseIntegratedSecurity
		{
			get
			{
				return m_UseIntegratedSecurity;
			}
			set
			{
				m_UseIntegratedSecurity = value;
			}
		}


		// Methods
		public virtual void Open()
		{
			if (m_Connection == null)
			{
				m_Connection = GetConnection();
			}
			if (m_Connection != null)
			{
				try
				{
					// The connection string is reassigned only while the connection is not open,
					// so changes to DbName or ConnectionParams take effect at the next Open after
					// a Close.
					if (m_Connection.State != ConnectionState.Open)
					{	
						m_Connection.ConnectionString = GetConnectionString();
						m_Connection.Open();
					}
				}
				catch (InvalidOperationException e)
				{
					// This catch comes first because InvalidOperationException derives from
					// SystemException; in the other order the general handler would catch it.
					throw DataAccessException.Create("InvalidOperationException in Open",e);
				}
				catch (SystemException e)
				{
					throw DataAccessException.Create("SystemException in Open",e);
				}
		
			}
		}

		public virtual void Close()
		{
			if (m_Connection != null)
			{
				try
				{
					// A pending transaction is rolled back before the close, so its work is not
					// kept.
					if (m_Transaction != null)
					{
						Rollback();
					}
					if (m_Connection.State == ConnectionState.Open)
					{
						m_Connection.Close();
					}
				}
				catch (SystemException e)
				{
					throw DataAccessException.Create("SystemException in Close",e);
				}
			}
		}

		public virtual void BeginTransaction()
		{
			// Uses the configured isolation level, which is ReadCommitted unless changed.
			BeginTransaction(m_IsolationLevel);
		}
		
		public virtual void BeginTransaction(
			IsolationLevel level)
		{
			// If the connection has not been created yet, nothing happens and no exception is
			// raised, so Open must run first.
			if (m_Connection != null)
			{
				if (SupportsTransactions)
				{
					try
					{
						if (m_Connection.State == ConnectionState.Open)
						{
							m_Transaction = m_Connection.BeginTransaction(level);
						}
						else
						{
							throw new DataAccessException("BeginTransaction invalid on a closed connection");
						}
					}
					catch (InvalidOperationException e)
					{
						throw DataAccessException.Create("Exception in BeginTransaction",e);
					}
				}
			}
		}

		public virtual void Commit()
		{
			if (SupportsTransactions)
			{
				if (m_Transaction != null)
				{
					try
					{
						// The transaction is committed, disposed and cleared first. Each dependent
						// is then committed and closed, and the list is emptied so it is not
						// processed again.
						m_Transaction.Commit();
						m_Transaction.Dispose();
						m_Transaction = null;
						if (m_DependentConnections != null)
						{
							foreach (BaseDBConnection conn in m_DependentConnections)
							{
								conn.Commit();
								conn.Close();
							}
						
							m_DependentConnections.Clear();
						}
					}
					catch (InvalidOperationException e)
					{
						throw DataAccessException.Create("InvalidOperationException in Commit",e);
					}
					catch (Exception e)
					{
						throw DataAccessException.Create("Exception in Commit",e);
					}			
				}
				else
				{
					// This is reached only when transactions are supported but none was begun.
					throw new DataAccessException("Commit invalid without a BeginTransaction first");
				}
			}
		}

		public virtual void Rollback()
		{
			if (SupportsTransactions)
			{
				if (m_Transaction != null)
				{
					try
					{
						// Mirrors Commit: this transaction is undone first, then each dependent is
						// rolled back and closed.
						m_Transaction.Rollback();
						m_Transaction.Dispose();
						m_Transaction = null;
						if (m_DependentConnections != null)
						{
							foreach (BaseDBConnection conn in m_DependentConnections)
							{
								conn.Rollback();
								conn.Close();
							}
						
							m_DependentConnections.Clear();
						}
					}
					catch (InvalidOperationException e)
					{
						throw DataAccessException.Create("InvalidOperationException in Rollback",e);
					}
					catch (Exception e)
					{
						throw DataAccessException.Create("Exception in Rollback",e);
					}			
				}
				else
				{
					throw new DataAccessException("Rollback invalid without a BeginTransaction first");
				}
			}
		}

		protected virtual string GetServerName()
		{
			// For example, an empty ServerName with the default left unchanged yields ".".
			if (m_ServerName.Length > 0)
			{
				return m_ServerName;
			}
			return s_DefaultServerName;
		}
		
		public virtual void AddDependentConnection(IBaseDBConnection dependentConn)
		{
			CheckDependentConnectionCollection();
			// Duplicates are ignored, so a connection is committed or rolled back at most once per
			// cascade.
			if (!m_DependentConnections.Contains(dependentConn))
			{
				m_DependentConnections.Add(dependentConn);
			}
		}

		public virtual void RemoveDependentConnection(IBaseDBConnection dependentConn)
		{
			CheckDependentConnectionCollection();
			if (m_DependentConnections.Contains(dependentConn))
			{
				m_DependentConnections.Remove(dependentConn);
			}
		}
		
		/// <summary>
		/// Creates the list on first use, so the add and remove methods never see it as null.
		/// </summary>
		protected void CheckDependentConnectionCollection()
		{
			if (m_DependentConnections == null)
			{
				m_DependentConnections = new ArrayList();
			}
			if (m_DependentConnections == null)
			{
				throw new DataAccessException("Could not create instance of ArrayList for m_DependentConnections");
			}		
		}

		// Abstract Methods
		protected abstract IDbConnection GetConnection();
		protected abstract string GetConnectionString();

		// Static data
		protected static string s_DefaultServerName = ".";

		// Data members
		protected IDbConnection m_Connection;
		protected IDbTransaction m_Transaction;
		protected string m_ServerName;
		protected string m_DbName;
		protected UserCredentials m_UserCredentials;
		protected string m_ConnectionParams;
		protected string m_FullConnectionString;
		protected IsolationLevel m_IsolationLevel;
		protected int m_CommandTimeout;
		protected ArrayList m_DependentConnections;
		protected IDataAccessor m_DataAccessor;
		protected bool m_UseIntegratedSecurity;
	}
}
