/*
 * Maps each SQL Server call onto DbHelper, creating a new SqlCommand per call and, for
 * FillDataset, a new SqlDataAdapter, and casts the returned DbDataReader back to SqlDataReader.
 * The transaction overloads run on transaction.Connection inside that transaction.
 * ExecuteXmlReader is the one call handled here rather than in DbHelper: only its command
 * preparation is shared, and its cleanup differs from ExecuteReader's.
 */
using System.Data;
using System.Data.SqlClient;
using System.Xml;

namespace Microsoft.ApplicationBlocks.Data
{
	/// <summary>
	/// The SqlHelper of the Data Access Application Block in the form the data accessors call it: on a
	/// connection or within a transaction, with a commandTimeout in seconds after the command text
	/// (-1 keeps the default).
	/// </summary>
	public sealed class SqlHelper
	{
		/// <summary>
		/// With the constructor private, only the static members can be used from outside.
		/// </summary>
		private SqlHelper() {}

		/// <summary>
		/// tableNames names the result sets in order; {"Orders", "Lines"} fills Orders from "Table"
		/// and Lines from "Table1". A null or empty entry throws ArgumentException.
		/// </summary>
		public static void FillDataset(SqlConnection connection, CommandType commandType, string commandText, DataSet dataSet, string[] tableNames, int commandTimeout, params SqlParameter[] commandParameters)
		{
			DbHelper.FillDataset(new SqlDataAdapter(), new SqlCommand(), connection, null, commandType, commandText, dataSet, tableNames, commandTimeout, commandParameters);
		}

		public static void FillDataset(SqlTransaction transaction, CommandType commandType, string commandText, DataSet dataSet, string[] tableNames, int commandTimeout, params SqlParameter[] commandParameters)
		{
			DbHelper.FillDataset(new SqlDataAdapter(), new SqlCommand(), transaction.Connection, transaction, commandType, commandText, dataSet, tableNames, commandTimeout, commandParameters);
		}

		/// <summary>
		/// Returns the affected-row count from SqlCommand.ExecuteNonQuery; the parameters are
		/// detached in a finally block even when execution throws.
		/// </summary>
		public static int ExecuteNonQuery(SqlConnection connection, CommandType commandType, string commandText, int commandTimeout, params SqlParameter[] commandParameters)
		{
			return DbHelper.ExecuteNonQuery(new SqlCommand(), connection, null, commandType, commandText, commandTimeout, commandParameters);
		}

		public static int ExecuteNonQuery(SqlTransaction transaction, CommandType commandType, string commandText, int commandTimeout, params SqlParameter[] commandParameters)
		{
			return DbHelper.ExecuteNonQuery(new SqlCommand(), transaction.Connection, transaction, commandType, commandText, commandTimeout, commandParameters);
		}

		/// <summary>
		/// Returns the first column of the first row, or null when there are no rows; a database
		/// NULL comes back as DBNull.Value.
		/// </summary>
		public static object ExecuteScalar(SqlConnection connection, CommandType commandType, string commandText, int commandTimeout, params SqlParameter[] commandParameters)
		{
			return DbHelper.ExecuteScalar(new SqlCommand(), connection, null, commandType, commandText, commandTimeout, commandParameters);
		}

		public static object ExecuteScalar(SqlTransaction transaction, CommandType commandType, string commandText, int commandTimeout, params SqlParameter[] commandParameters)
		{
			return DbHelper.ExecuteScalar(new SqlCommand(), transaction.Connection, transaction, commandType, commandText, commandTimeout, commandParameters);
		}

		/// <summary>
		/// If the connection was closed, closing the returned reader also closes the connection;
		/// output parameters stay attached until then.
		/// </summary>
		public static SqlDataReader ExecuteReader(SqlConnection connection, CommandType commandType, string commandText, int commandTimeout, params SqlParameter[] commandParameters)
		{
			return (SqlDataReader) DbHelper.ExecuteReader(new SqlCommand(), connection, null, commandType, commandText, commandTimeout, commandParameters);
		}

		public static SqlDataReader ExecuteReader(SqlTransaction transaction, CommandType commandType, string commandText, int commandTimeout, params SqlParameter[] commandParameters)
		{
			return (SqlDataReader) DbHelper.ExecuteReader(new SqlCommand(), transaction.Connection, transaction, commandType, commandText, commandTimeout, commandParameters);
		}

		/// <summary>
		/// Both public XML overloads funnel into the private one, the connection overload passing a
		/// null transaction.
		/// </summary>
		public static XmlReader ExecuteXmlReader(SqlConnection connection, CommandType commandType, string commandText, int commandTimeout, params SqlParameter[] commandParameters)
		{
			return ExecuteXmlReader(connection, null, commandType, commandText, commandTimeout, commandParameters);
		}

		public static XmlReader ExecuteXmlReader(SqlTransaction transaction, CommandType commandType, string commandText, int commandTimeout, params SqlParameter[] commandParameters)
		{
			return ExecuteXmlReader(transaction.Connection, transaction, commandType, commandText, commandTimeout, commandParameters);
		}

		private static XmlReader ExecuteXmlReader(SqlConnection connection, SqlTransaction transaction, CommandType commandType, string commandText, int commandTimeout, SqlParameter[] commandParameters)
		{
			// The reader (a FOR XML result) needs the connection, so a connection opened here stays open.
			SqlCommand command = new SqlCommand();
			// PrepareCommand throws ArgumentNullException for a null connection or an empty
			// commandText, and it reports whether it opened the connection itself.
			bool mustCloseConnection = DbHelper.PrepareCommand(command, connection, transaction, commandType, commandText, commandTimeout, commandParameters);
			try
			{
				XmlReader reader = command.ExecuteXmlReader();
				// Parameters are detached as soon as the reader exists, whatever their direction.
				command.Parameters.Clear();
				return reader;
			}
			catch
			{
				// On failure, a connection that PrepareCommand opened is closed before rethrowing,
				// so a failed call leaves the connection in the state the caller passed it in.
				if (mustCloseConnection)
				{
					connection.Close();
				}
				throw;
			}
		}
	}
}
