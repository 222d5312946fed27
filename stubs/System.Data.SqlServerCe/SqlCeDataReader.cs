/*
 * Stand-in for System.Data.SqlServerCe.SqlCeDataReader: reads the rows of a SQLite statement with the types
 * SQL CE gives them. The declared column types (int, bit, uniqueidentifier, datetime, nvarchar, ...) already
 * give those types; SQLite's whole numbers that are not declared bigint (INTEGER identity columns,
 * COUNT(*), @@IDENTITY, ...) come back as int, as in SQL CE.
 */
using System.Collections;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	/// <summary>
	/// Reads its rows from a Mono.Data.Sqlite reader, not from a SQL CE engine. Only GetFieldType,
	/// GetValue, GetValues, the indexers and GetSchemaTable narrow whole numbers to int; GetInt32,
	/// GetInt64 and the other typed getters pass straight to SQLite.
	/// </summary>
	public sealed class SqlCeDataReader : DbDataReader
	{
		private readonly SqliteDataReader m_Reader;
		private readonly SqliteCommand m_Command;

		internal SqlCeDataReader(SqliteDataReader reader, SqliteCommand command)
		{
			m_Reader = reader;
			m_Command = command;
		}

		public override int Depth
		{
			get { return m_Reader.Depth; }
		}

		public override int FieldCount
		{
			get { return m_Reader.FieldCount; }
		}

		public override bool HasRows
		{
			get { return m_Reader.HasRows; }
		}

		public override bool IsClosed
		{
			get { return m_Reader.IsClosed; }
		}

		public override int RecordsAffected
		{
			get { return m_Reader.RecordsAffected; }
		}

		public override object this[int ordinal]
		{
			get { return GetValue(ordinal); }
		}

		public override object this[string name]
		{
			get { return GetValue(GetOrdinal(name)); }
		}

		public override bool Read()
		{
			return SqlCeCommand.Run(() => m_Reader.Read());
		}

		public override bool NextResult()
		{
			return SqlCeCommand.Run(() => m_Reader.NextResult());
		}

		public override void Close()
		{
			m_Reader.Close();
			// Closing the reader also disposes the SQLite command it was made with.
			m_Command.Dispose();
		}

		public override DataTable GetSchemaTable()
		{
			DataTable schema = m_Reader.GetSchemaTable();
			foreach (DataRow row in schema.Rows)
			{
				row["DataType"] = GetFieldType((int) row["ColumnOrdinal"]);
			}
			return schema;
		}

		public override Type GetFieldType(int ordinal)
		{
			Type type = m_Reader.GetFieldType(ordinal);
			if (type == typeof(long) && !m_Reader.GetDataTypeName(ordinal).StartsWith("bigint", StringComparison.OrdinalIgnoreCase))
			{
				return typeof(int);
			}
			return type;
		}

		public override object GetValue(int ordinal)
		{
			object value = m_Reader.GetValue(ordinal);
			if (value is long && GetFieldType(ordinal) == typeof(int))
			{
				// The cast is checked, so a stored whole number outside the int range throws
				// OverflowException here.
				return checked((int) (long) value);
			}
			return value;
		}

		public override int GetValues(object[] values)
		{
			int count = Math.Min(values.Length, FieldCount);
			for (int i = 0; i < count; i++)
			{
				values[i] = GetValue(i);
			}
			return count;
		}

		public override string GetDataTypeName(int ordinal)
		{
			return m_Reader.GetDataTypeName(ordinal);
		}

		public override string GetName(int ordinal)
		{
			return m_Reader.GetName(ordinal);
		}

		public override int GetOrdinal(string name)
		{
			return m_Reader.GetOrdinal(name);
		}

		public override bool IsDBNull(int ordinal)
		{
			return m_Reader.IsDBNull(ordinal);
		}

		public override bool GetBoolean(int ordinal)
		{
			return m_Reader.GetBoolean(ordinal);
		}

		public override byte GetByte(int ordinal)
		{
			return m_Reader.GetByte(ordinal);
		}

		public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
		{
			return m_Reader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
		}

		public override char GetChar(int ordinal)
		{
			return m_Reader.GetChar(ordinal);
		}

		public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
		{
			return m_Reader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
		}

		public override DateTime GetDateTime(int ordinal)
		{
			return m_Reader.GetDateTime(ordinal);
		}

		public override decimal GetDecimal(int ordinal)
		{
			return m_Reader.GetDecimal(ordinal);
		}

		public override double GetDouble(int ordinal)
		{
			return m_Reader.GetDouble(ordinal);
		}

		public override float GetFloat(int ordinal)
		{
			return m_Reader.GetFloat(ordinal);
		}

		public override Guid GetGuid(int ordinal)
		{
			return m_Reader.GetGuid(ordinal);
		}

		public override short GetInt16(int ordinal)
		{
			return m_Reader.GetInt16(ordinal);
		}

		public override int GetInt32(int ordinal)
		{
			return m_Reader.GetInt32(ordinal);
		}

		public override long GetInt64(int ordinal)
		{
			return m_Reader.GetInt64(ordinal);
		}

		public override string GetString(int ordinal)
		{
			return m_Reader.GetString(ordinal);
		}

		public override IEnumerator GetEnumerator()
		{
			return new DbEnumerator(this);
		}
	}
}
