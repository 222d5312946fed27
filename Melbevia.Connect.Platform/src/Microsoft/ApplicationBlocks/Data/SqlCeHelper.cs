/*
 * Maps each SqlCe call onto DbHelper, creating a new SqlCeCommand per call and, for FillDataset, a
 * new SqlCeDataAdapter that DbHelper disposes when the fill ends. The transaction overloads pass
 * transaction.Connection along with the transaction, so the command runs on the connection that
 * the transaction belongs to. The reader overloads cast DbHelper's DbDataReader back to
 * SqlCeDataReader, which holds because the command handed in is a SqlCeCommand.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Xml;

namespace Microsoft.ApplicationBlocks.Data
{
	/// <summary>
	/// The SqlHelper of the Data Access Application Block for a SqlCe database, in the form the data accessors
	/// call it: on a connection or within a transaction, with a commandTimeout in seconds after the command
	/// text (-1 keeps the default).
	/// </summary>
	public sealed class SqlCeHelper
	{
		/// <summary>
		/// With the constructor private, only the static members can be used from outside.
		/// </summary>
		private SqlCeHelper() {}

		/// <summary>
		/// tableNames maps result sets in order: {"Orders", "Lines"} fills Orders from the first
		/// result set ("Table") and Lines from the second ("Table1"). A null dataSet throws
		/// ArgumentNullException before the connection is touched, while a null or empty name
		/// throws ArgumentException after it has been opened.
		/// </summary>
		public static void FillDataset(SqlCeConnection connection, CommandType commandType, string commandText, DataSet dataSet, string[] tableNames, int commandTimeout, params SqlCeParameter[] commandParameters)
		{
			DbHelper.FillDataset(new SqlCeDataAdapter(), new SqlCeCommand(), connection, null, commandType, commandText, dataSet, tableNames, commandTimeout, commandParameters);
		}

		/// <summary>
		/// If the transaction's connection is already open, as it is for an active transaction, it
		/// stays open after the fill.
		/// </summary>
		public static void FillDataset(SqlCeTransaction transaction, CommandType commandType, string commandText, DataSet dataSet, string[] tableNames, int commandTimeout, params SqlCeParameter[] commandParameters)
		{
			DbHelper.FillDataset(new SqlCeDataAdapter(), new SqlCeCommand(), transaction.Connection, transaction, commandType, commandText, dataSet, tableNames, commandTimeout, commandParameters);
		}

		/// <summary>
		/// Returns the affected-row count reported by SqlCeCommand.ExecuteNonQuery; DbHelper clears
		/// the parameters in a finally block, so this happens even when execution throws.
		/// </summary>
		public static int ExecuteNonQuery(SqlCeConnection connection, CommandType commandType, string commandText, int commandTimeout, params SqlCeParameter[] commandParameters)
		{
			return DbHelper.ExecuteNonQuery(new SqlCeCommand(), connection, null, commandType, commandText, commandTimeout, commandParameters);
		}

		public static int ExecuteNonQuery(SqlCeTransaction transaction, CommandType commandType, string commandText, int commandTimeout, params SqlCeParameter[] commandParameters)
		{
			return DbHelper.ExecuteNonQuery(new SqlCeCommand(), transaction.Connection, transaction, commandType, commandText, commandTimeout, commandParameters);
		}

		/// <summary>
		/// Returns the first column of the first row, or null when there are no rows, as ADO.NET's
		/// ExecuteScalar does; a database NULL comes back as DBNull.Value.
		/// </summary>
		public static object ExecuteScalar(SqlCeConnection connection, CommandType commandType, string commandText, int commandTimeout, params SqlCeParameter[] commandParameters)
		{
			return DbHelper.ExecuteScalar(new SqlCeCommand(), connection, null, commandType, commandText, commandTimeout, commandParameters);
		}

		public static object ExecuteScalar(SqlCeTransaction transaction, CommandType commandType, string commandText, int commandTimeout, params SqlCeParameter[] commandParameters)
		{
			return DbHelper.ExecuteScalar(new SqlCeCommand(), transaction.Connection, transaction, commandType, commandText, commandTimeout, commandParameters);
		}

		/// <summary>
		/// If the connection was closed, the reader is opened with CloseConnection, so the caller
		/// must close or dispose the reader to release the connection; a connection that was
		/// already open stays under the caller's control.
		/// </summary>
		public static SqlCeDataReader ExecuteReader(SqlCeConnection connection, CommandType commandType, string commandText, int commandTimeout, params SqlCeParameter[] commandParameters)
		{
			return (SqlCeDataReader) DbHelper.ExecuteReader(new SqlCeCommand(), connection, null, commandType, commandText, commandTimeout, commandParameters);
		}

		/// <summary>
		/// Because an active transaction's connection is open, closing this reader does not close
		/// the connection.
		/// </summary>
		public static SqlCeDataReader ExecuteReader(SqlCeTransaction transaction, CommandType commandType, string commandText, int commandTimeout, params SqlCeParameter[] commandParameters)
		{
			return (SqlCeDataReader) DbHelper.ExecuteReader(new SqlCeCommand(), transaction.Connection, transaction, commandType, commandText, commandTimeout, commandParameters);
		}

		/// <summary>
		/// Not supported for a SqlCe database (it has no FOR XML); always throws.
		/// </summary>
		[Obsolete("XML queries not supported for a SqlCe database")]
		public static XmlReader ExecuteXmlReader(SqlCeConnection connection, CommandType commandType, string commandText, int commandTimeout, params SqlCeParameter[] commandParameters)
		{
			throw new NotImplementedException("Not implemented for SqlCe");
		}

		/// <summary>
		/// Not supported for a SqlCe database (it has no FOR XML); always throws.
		/// </summary>
		[Obsolete("XML queries not supported for a SqlCe database")]
		public static XmlReader ExecuteXmlReader(SqlCeTransaction transaction, CommandType commandType, string commandText, int commandTimeout, params SqlCeParameter[] commandParameters)
		{
			throw new NotImplementedException("Not implemented for SqlCe");
		}
	}
}
