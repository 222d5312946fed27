/*
 * Stand-in for System.Data.SqlServerCe.SqlCeParameter: a named value that SqlCeCommand binds to its SQLite
 * statement. A DbType that was never set is taken from the value, as SQL CE does; a null value binds NULL.
 */
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	public sealed class SqlCeParameter : DbParameter, ICloneable
	{
		private DbType? m_DbType;

		public SqlCeParameter()
		{
			ParameterName = string.Empty;
			SourceColumn = string.Empty;
			SourceVersion = DataRowVersion.Current;
			Direction = ParameterDirection.Input;
		}

		public override DbType DbType
		{
			get { return m_DbType ?? ToSqlite().DbType; }
			set { m_DbType = value; }
		}

		public override ParameterDirection Direction { get; set; }

		public override bool IsNullable { get; set; }

		public override string ParameterName { get; set; }

		public override int Size { get; set; }

		public override string SourceColumn { get; set; }

		public override bool SourceColumnNullMapping { get; set; }

		public override DataRowVersion SourceVersion { get; set; }

		public override object Value { get; set; }

		public override void ResetDbType()
		{
			m_DbType = null;
		}

		public object Clone()
		{
			return MemberwiseClone();
		}

		internal SqliteParameter ToSqlite()
		{
			SqliteParameter parameter = new SqliteParameter(ParameterName, Value ?? DBNull.Value);
			if (m_DbType.HasValue)
			{
				parameter.DbType = m_DbType.Value;
			}
			return parameter;
		}
	}
}
