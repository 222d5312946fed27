/*
 * Stand-in for System.Data.SqlServerCe.SqlCeTransaction: a transaction on the connection's SQLite database.
 */
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	/// <summary>
	/// Wraps a SqliteTransaction. Connection gives null once Commit, Rollback or Dispose has
	/// cleared Inner.
	/// </summary>
	public sealed class SqlCeTransaction : DbTransaction
	{
		private readonly SqlCeConnection m_Connection;
		private readonly IsolationLevel m_IsolationLevel;

		internal SqlCeTransaction(SqlCeConnection connection, SqliteTransaction inner, IsolationLevel isolationLevel)
		{
			m_Connection = connection;
			Inner = inner;
			m_IsolationLevel = isolationLevel;
		}

		internal SqliteTransaction Inner { get; private set; }

		protected override DbConnection DbConnection
		{
			get { return Inner == null ? null : m_Connection; }
		}

		public override IsolationLevel IsolationLevel
		{
			get { return m_IsolationLevel; }
		}

		public override void Commit()
		{
			SqlCeCommand.Run(() => { Inner.Commit(); return 0; });
			Inner = null;
		}

		public override void Rollback()
		{
			SqlCeCommand.Run(() => { Inner.Rollback(); return 0; });
			Inner = null;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && Inner != null)
			{
				Inner.Dispose();
				Inner = null;
			}
			base.Dispose(disposing);
		}
	}
}
