/*
 * Wraps a SQL Server connection so that nested BeginTransaction and Commit pairs share one real
 * transaction, tracked by a depth counter that the overrides keep in step with the base class. The
 * connection string comes from integrated security, a full string or user credentials, in that
 * order of precedence.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Melbevia.Platform.DataAccess.SqlServer
{
	/// <summary>
	/// Database Connection for Microsoft SQL Server.
	/// </summary>
	public class SqlServerDBConnection : BaseDBConnection
	{
		/// <summary>
		/// Current nesting depth; zero means no real transaction is open.
		/// </summary>
		protected int m_NestedTransactionCount;

		public SqlServerDBConnection() : base()
		{

		}

		public override void BeginTransaction( IsolationLevel level )
		{
			// Only the outermost call opens a real transaction, so the isolation level passed on
			// inner calls is ignored; for example two Begin calls leave the depth at 2 with one
			// transaction.
			if ( m_NestedTransactionCount == 0 )
			{
				base.BeginTransaction( level );
				m_NestedTransactionCount = 1; //Torch the first Nest.
			}
			else
			{
				m_NestedTransactionCount++;
			}
		}

		public override void Commit()
		{
			// Inner commits only decrement: from depth 2 the first Commit leaves 1, and the second
			// performs the real commit and resets to 0.
			if ( m_NestedTransactionCount > 1 )
			{
				m_NestedTransactionCount--;
			}
			else
			{
				base.Commit();
				m_NestedTransactionCount = 0;
			}
		}

		public override void Rollback()
		{
			// A rollback at any depth discards the whole transaction, so the counter goes straight
			// to zero.
			m_NestedTransactionCount = 0;

			base.Rollback();
		}

		#region Accessors
		/// <summary>
		/// Subclasses must init this to indicate their ability to do transactions.
		/// </summary>
		public override bool SupportsTransactions
		{
			get
			{
				return true;
			}
		}

		public override bool SupportsNestedTransactions
		{
			get
			{
				return true;
			}
		}
		#endregion

		protected override IDbConnection GetConnection()
		{
			IDbConnection retVal = null;
			try
			{
				retVal = new SqlConnection( GetConnectionString() );
			}
			catch ( SqlException ex )
			{
				throw DataAccessException.Create( "Exception in GetConnection", ex );
			}
			return retVal;
		}

		protected override string GetConnectionString()
		{
			string connString = string.Empty;
			if ( UseIntegratedSecurity )
			{
				string connStrings = "Data Source={0};Initial Catalog={1}" +
					";Integrated Security=SSPI;";

				connString = string.Format( connStrings, this.GetServerName(), m_DbName );
			}
			else
			{
				// When integrated security is off, no full string is set and no credentials are
				// supplied, the method returns an empty string.
				if ( FullConnectionString != string.Empty )
					connString = FullConnectionString;
				else
				{
					if ( this.CredentialsSupplied )
					{
						string connStrings = "Data Source={0}" +
							";Initial Catalog={1}" +
							";User ID={2}" +
							";Password={3};";

						connString = string.Format( connStrings, this.GetServerName(),
							m_DbName, m_UserCredentials.UserId, m_UserCredentials.Password );
					}
				}
			}
			return connString;
		}
	}
}
