/*
 * Stand-in for System.Data.SqlServerCe.SqlCeConnection (Microsoft SQL Server Compact 3.5, not available here).
 * "Data Source=<file>" opens that file as a SQLite database through Mono.Data.Sqlite; the other SQL CE keys
 * (Max Database Size, Password, ...) have no SQLite counterpart and are ignored. As with SQL CE, a missing
 * file is an error (SqlCeException), not a new database. Opened inside a TransactionScope, it enlists in it
 * (Mono.Data.Sqlite does), as SQL CE 3.5 does. Guids are stored as text, so that a Guid column compares
 * equal to the Guid's string form, as SQL CE converts it.
 */
using System.Data;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	public sealed class SqlCeConnection : DbConnection
	{
		private string m_ConnectionString;
		private SqliteConnection m_Connection;

		public SqlCeConnection() : this(string.Empty)
		{
		}

		public SqlCeConnection(string connectionString)
		{
			m_ConnectionString = connectionString ?? string.Empty;
		}

		public override string ConnectionString
		{
			get { return m_ConnectionString; }
			set { m_ConnectionString = value ?? string.Empty; }
		}

		public override string Database
		{
			get { return DataSource; }
		}

		public override string DataSource
		{
			get
			{
				DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
				builder.ConnectionString = m_ConnectionString;
				object source;
				return builder.TryGetValue("Data Source", out source) ? Convert.ToString(source) : string.Empty;
			}
		}

		public override string ServerVersion
		{
			get { return Inner.ServerVersion; }
		}

		public override ConnectionState State
		{
			get { return m_Connection == null ? ConnectionState.Closed : m_Connection.State; }
		}

		public override void Open()
		{
			if (State == ConnectionState.Open)
			{
				throw new InvalidOperationException("The connection is already open.");
			}

			string path = DataSource.Replace('\\', Path.DirectorySeparatorChar);
			m_Connection = new SqliteConnection("Data Source=" + path + ";FailIfMissing=True;BinaryGUID=False");
			try
			{
				m_Connection.Open();
			}
			catch (SqliteException e)
			{
				m_Connection = null;
				throw new SqlCeException(e.Message + " (" + path + ")", e);
			}
		}

		public override void Close()
		{
			if (m_Connection != null)
			{
				m_Connection.Close();
				m_Connection = null;
			}
		}

		public override void ChangeDatabase(string databaseName)
		{
			throw new NotSupportedException("SQL Server Compact has one database per connection.");
		}

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			// SQLite knows ReadCommitted and Serializable; SQL CE's RepeatableRead is the nearest to Serializable.
			IsolationLevel level = (isolationLevel == IsolationLevel.Unspecified || isolationLevel == IsolationLevel.ReadCommitted)
				? IsolationLevel.ReadCommitted : IsolationLevel.Serializable;
			return new SqlCeTransaction(this, SqlCeCommand.Run(() => Inner.BeginTransaction(level)), isolationLevel);
		}

		protected override DbProviderFactory DbProviderFactory
		{
			get { return SqlCeProviderFactory.Instance; }
		}

		protected override DbCommand CreateDbCommand()
		{
			SqlCeCommand command = new SqlCeCommand();
			command.Connection = this;
			return command;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Close();
			}
			base.Dispose(disposing);
		}

		internal SqliteConnection Inner
		{
			get
			{
				if (State != ConnectionState.Open)
				{
					throw new InvalidOperationException("The connection is not open.");
				}
				return m_Connection;
			}
		}
	}
}
