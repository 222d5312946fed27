using System;
using System.Data;

namespace Melbevia.Platform.DataAccess
{
	/// <summary>
	/// Contract for a database connection used by the data access layer.
	/// </summary>
	public interface IBaseDBConnection : IDisposable
	{
		/// <summary>Name of the database server.</summary>
		string ServerName { get; set; }

		/// <summary>Name of the database.</summary>
		string DbName { get; set; }

		/// <summary>Credentials used to connect to the database.</summary>
		UserCredentials UserCredentials { get; set; }

		/// <summary>Additional connection parameters.</summary>
		string ConnectionParams { get; set; }

		/// <summary>The complete connection string.</summary>
		string FullConnectionString { get; set; }

		/// <summary>Isolation level used for transactions.</summary>
		IsolationLevel TransactionIsolationLevel { get; set; }

		/// <summary>Command timeout in seconds.</summary>
		int CommandTimeout { get; set; }

		/// <summary>The underlying database connection.</summary>
		IDbConnection Connection { get; }

		/// <summary>The current transaction.</summary>
		IDbTransaction Transaction { get; }

		/// <summary>Indicates whether transactions are supported.</summary>
		bool SupportsTransactions { get; }

		/// <summary>Indicates whether nested transactions are supported.</summary>
		bool SupportsNestedTransactions { get; }

		/// <summary>Indicates whether a transaction is in progress.</summary>
		bool InTransaction { get; }

		/// <summary>The data accessor used with this connection.</summary>
		IDataAccessor DataAccessor { get; set; }

		/// <summary>Indicates whether credentials have been supplied.</summary>
		bool CredentialsSupplied { get; }

		/// <summary>Indicates whether integrated security is used.</summary>
		bool UseIntegratedSecurity { get; set; }

		void BeginTransaction();
		void BeginTransaction(IsolationLevel level);
		void Commit();
		void Rollback();
		void Open();
		void Close();
		void AddDependentConnection(IBaseDBConnection dependentConn);
		void RemoveDependentConnection(IBaseDBConnection dependentConn);
	}
}
