using System;
using System.Data;
using System.Data.Common;

namespace Microsoft.ApplicationBlocks.Data
{
	/// <summary>
	/// The command handling that SqlHelper and SqlCeHelper share, as the Data Access Application Block does
	/// it: a closed connection is opened for the call and closed after it (a reader closes it when it is
	/// closed), input parameters without a value are sent as DBNull, a commandTimeout of -1 keeps the
	/// provider's default, and the parameters are detached afterwards so that they can be used again.
	/// </summary>
	internal static class DbHelper
	{
		private const int DEFAULT_TIMEOUT = -1;

		internal static int ExecuteNonQuery(DbCommand command, DbConnection connection, DbTransaction transaction, CommandType commandType, string commandText, int commandTimeout, DbParameter[] commandParameters)
		{
			bool mustCloseConnection = PrepareCommand(command, connection, transaction, commandType, commandText, commandTimeout, commandParameters);
			try
			{
				return command.ExecuteNonQuery();
			}
			finally
			{
				command.Parameters.Clear();
				if (mustCloseConnection)
				{
					connection.Close();
				}
			}
		}

		internal static object ExecuteScalar(DbCommand command, DbConnection connection, DbTransaction transaction, CommandType commandType, string commandText, int commandTimeout, DbParameter[] commandParameters)
		{
			bool mustCloseConnection = PrepareCommand(command, connection, transaction, commandType, commandText, commandTimeout, commandParameters);
			try
			{
				return command.ExecuteScalar();
			}
			finally
			{
				command.Parameters.Clear();
				if (mustCloseConnection)
				{
					connection.Close();
				}
			}
		}

		internal static DbDataReader ExecuteReader(DbCommand command, DbConnection connection, DbTransaction transaction, CommandType commandType, string commandText, int commandTimeout, DbParameter[] commandParameters)
		{
			bool mustCloseConnection = PrepareCommand(command, connection, transaction, commandType, commandText, commandTimeout, commandParameters);
			try
			{
				DbDataReader reader = command.ExecuteReader(mustCloseConnection ? CommandBehavior.CloseConnection : CommandBehavior.Default);

				// Output parameters get their values when the reader is closed, so they stay attached.
				bool canClear = true;
				foreach (DbParameter parameter in command.Parameters)
				{
					if (parameter.Direction != ParameterDirection.Input)
					{
						canClear = false;
					}
				}
				if (canClear)
				{
					command.Parameters.Clear();
				}
				return reader;
			}
			catch
			{
				if (mustCloseConnection)
				{
					connection.Close();
				}
				throw;
			}
		}

		internal static void FillDataset(DbDataAdapter dataAdapter, DbCommand command, DbConnection connection, DbTransaction transaction, CommandType commandType, string commandText, DataSet dataSet, string[] tableNames, int commandTimeout, DbParameter[] commandParameters)
		{
			if (dataSet == null)
			{
				throw new ArgumentNullException("dataSet");
			}

			bool mustCloseConnection = PrepareCommand(command, connection, transaction, commandType, commandText, commandTimeout, commandParameters);
			try
			{
				dataAdapter.SelectCommand = command;

				// The result sets "Table", "Table1", ... fill the named tables in order.
				if (tableNames != null)
				{
					for (int index = 0; index < tableNames.Length; index++)
					{
						if (tableNames[index] == null || tableNames[index].Length == 0)
						{
							throw new ArgumentException("The tableNames parameter must contain a list of tables, a value was provided as null or empty string.", "tableNames");
						}
						dataAdapter.TableMappings.Add((index == 0) ? "Table" : "Table" + index, tableNames[index]);
					}
				}

				dataAdapter.Fill(dataSet);
			}
			finally
			{
				command.Parameters.Clear();
				dataAdapter.Dispose();
				if (mustCloseConnection)
				{
					connection.Close();
				}
			}
		}

		/// <summary>
		/// Sets up the command; returns true when it opened the connection, which the caller then closes.
		/// </summary>
		internal static bool PrepareCommand(DbCommand command, DbConnection connection, DbTransaction transaction, CommandType commandType, string commandText, int commandTimeout, DbParameter[] commandParameters)
		{
			if (connection == null)
			{
				throw new ArgumentNullException("connection");
			}
			if (commandText == null || commandText.Length == 0)
			{
				throw new ArgumentNullException("commandText");
			}

			bool mustCloseConnection = false;
			if (connection.State != ConnectionState.Open)
			{
				mustCloseConnection = true;
				connection.Open();
			}

			command.Connection = connection;
			command.CommandText = commandText;
			command.CommandType = commandType;
			if (transaction != null)
			{
				command.Transaction = transaction;
			}
			if (commandTimeout != DEFAULT_TIMEOUT)
			{
				command.CommandTimeout = commandTimeout;
			}

			if (commandParameters != null)
			{
				foreach (DbParameter parameter in commandParameters)
				{
					if (parameter != null)
					{
						if ((parameter.Direction == ParameterDirection.InputOutput || parameter.Direction == ParameterDirection.Input) && parameter.Value == null)
						{
							parameter.Value = DBNull.Value;
						}
						command.Parameters.Add(parameter);
					}
				}
			}
			return mustCloseConnection;
		}
	}
}
