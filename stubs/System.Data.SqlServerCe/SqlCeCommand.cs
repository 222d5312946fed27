/*
 * Stand-in for System.Data.SqlServerCe.SqlCeCommand: runs the statement on the connection's SQLite database.
 * Before it runs, the SQL CE forms that SQLite reads otherwise are rewritten (outside string literals):
 *   GETDATE() / CURRENT_TIMESTAMP      -> the local time, as a parameter (stored like any DateTime parameter);
 *   GETDATE() - n                      -> the local time n days earlier (datetime minus a number of days);
 *   @@IDENTITY                         -> last_insert_rowid();
 *   int IDENTITY(s,i) [NOT NULL] [PRIMARY KEY] -> INTEGER PRIMARY KEY AUTOINCREMENT (the row id is the identity);
 *   DELETE [T] WHERE ...               -> DELETE FROM [T] WHERE ...;
 *   SELECT TOP (n) ...                 -> SELECT ... LIMIT n (a statement that starts with it).
 * [bracket] quoting and @name parameters are SQLite's own. A batch of statements runs as SQLite runs it.
 */
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	public sealed class SqlCeCommand : DbCommand, ICloneable
	{
		private static readonly Regex s_Literals = new Regex("('(?:[^']|'')*')");
		private static readonly Regex s_Now = new Regex(@"(?:\bGETDATE\s*\(\s*\)|\bCURRENT_TIMESTAMP\b)(?:\s*-\s*(\d+(?:\.\d+)?)\b)?", RegexOptions.IgnoreCase);
		private static readonly Regex s_Identity = new Regex(@"@@IDENTITY\b", RegexOptions.IgnoreCase);
		private static readonly Regex s_IdentityColumn = new Regex(@"\b(?:int|integer)\s+IDENTITY\s*(?:\(\s*\d+\s*,\s*\d+\s*\))?(?:\s+NOT\s+NULL)?(?:\s+PRIMARY\s+KEY)?", RegexOptions.IgnoreCase);
		private static readonly Regex s_DeleteWithoutFrom = new Regex(@"(^|;)(\s*)DELETE(?!\s+FROM\b)\s+", RegexOptions.IgnoreCase);
		private static readonly Regex s_SelectTop = new Regex(@"^\s*SELECT\s+TOP\s*(?:\(\s*(\d+)\s*\)|(\d+))", RegexOptions.IgnoreCase);

		private SqlCeConnection m_Connection;
		private SqlCeTransaction m_Transaction;
		private readonly SqlCeParameterCollection m_Parameters = new SqlCeParameterCollection();
		private string m_CommandText = string.Empty;
		private CommandType m_CommandType = CommandType.Text;

		public SqlCeCommand()
		{
		}

		public override string CommandText
		{
			get { return m_CommandText; }
			set { m_CommandText = value ?? string.Empty; }
		}

		public override int CommandTimeout { get; set; }

		public override CommandType CommandType
		{
			get { return m_CommandType; }
			set { m_CommandType = value; }
		}

		public override bool DesignTimeVisible { get; set; }

		public override UpdateRowSource UpdatedRowSource { get; set; }

		protected override DbConnection DbConnection
		{
			get { return m_Connection; }
			set { m_Connection = (SqlCeConnection) value; }
		}

		protected override DbParameterCollection DbParameterCollection
		{
			get { return m_Parameters; }
		}

		protected override DbTransaction DbTransaction
		{
			get { return m_Transaction; }
			set { m_Transaction = (SqlCeTransaction) value; }
		}

		public override void Cancel()
		{
		}

		public override void Prepare()
		{
		}

		protected override DbParameter CreateDbParameter()
		{
			return new SqlCeParameter();
		}

		// A copy with copies of the parameters (Entity Framework makes its commands from a prototype so)
		public object Clone()
		{
			SqlCeCommand command = new SqlCeCommand();
			command.CommandText = m_CommandText;
			command.CommandType = m_CommandType;
			command.CommandTimeout = CommandTimeout;
			command.m_Connection = m_Connection;
			command.m_Transaction = m_Transaction;
			foreach (SqlCeParameter parameter in m_Parameters)
			{
				command.m_Parameters.Add(parameter.Clone());
			}
			return command;
		}

		public override int ExecuteNonQuery()
		{
			using (SqliteCommand command = CreateSqliteCommand())
			{
				return Run(() => command.ExecuteNonQuery());
			}
		}

		public override object ExecuteScalar()
		{
			using (DbDataReader reader = ExecuteDbDataReader(CommandBehavior.Default))
			{
				return reader.Read() ? reader.GetValue(0) : null;
			}
		}

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			SqliteCommand command = CreateSqliteCommand();
			try
			{
				return new SqlCeDataReader(Run(() => command.ExecuteReader(behavior)), command);
			}
			catch
			{
				command.Dispose();
				throw;
			}
		}

		private SqliteCommand CreateSqliteCommand()
		{
			if (m_Connection == null)
			{
				throw new InvalidOperationException("ExecuteReader: Connection property has not been initialized.");
			}

			SqliteCommand command = m_Connection.Inner.CreateCommand();
			if (m_Transaction != null)
			{
				command.Transaction = m_Transaction.Inner;
			}
			if (CommandTimeout > 0)
			{
				command.CommandTimeout = CommandTimeout;
			}
			foreach (SqlCeParameter parameter in m_Parameters)
			{
				command.Parameters.Add(parameter.ToSqlite());
			}
			command.CommandText = Translate(m_CommandText, command.Parameters);
			return command;
		}

		internal static string Translate(string sql, SqliteParameterCollection parameters)
		{
			string[] parts = s_Literals.Split(sql);
			for (int i = 0; i < parts.Length; i += 2)
			{
				string part = s_Now.Replace(parts[i], delegate(Match match)
				{
					DateTime now = DateTime.Now;
					if (match.Groups[1].Success)
					{
						now = now.AddDays(-double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture));
					}
					string name = "@GETDATE_" + parameters.Count;
					parameters.Add(new SqliteParameter(name, DbType.DateTime) { Value = now });
					return name;
				});
				part = s_Identity.Replace(part, "last_insert_rowid()");
				part = s_IdentityColumn.Replace(part, "INTEGER PRIMARY KEY AUTOINCREMENT");
				parts[i] = s_DeleteWithoutFrom.Replace(part, "$1$2DELETE FROM ");
			}
			sql = string.Concat(parts);

			Match top = s_SelectTop.Match(sql);
			if (top.Success)
			{
				string count = top.Groups[1].Success ? top.Groups[1].Value : top.Groups[2].Value;
				sql = "SELECT " + sql.Substring(top.Length).TrimEnd(' ', '\t', '\r', '\n', ';') + " LIMIT " + count;
			}
			return sql;
		}

		internal static T Run<T>(Func<T> action)
		{
			try
			{
				return action();
			}
			catch (SqliteException e)
			{
				throw new SqlCeException(e.Message, e);
			}
		}
	}
}
