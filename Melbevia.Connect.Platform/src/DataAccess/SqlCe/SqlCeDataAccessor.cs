/*
 * Runs SQL Server Compact commands for the platform's data-access layer. Each public method takes
 * an IBaseDBConnection and uses its open transaction when one is active, or its raw connection
 * otherwise. It converts the generic parameters to SqlCeParameter and hands the call to
 * SqlCeHelper. ArgumentException, InvalidOperationException, SqlCeException or any other
 * SystemException raised on that path is rethrown wrapped in a DataAccessException. The
 * UpdateDataset overloads all funnel into one private routine that requires an active transaction
 * and binds every adapter's commands to it. It then writes deletions in reverse adapter order,
 * followed by modifications and additions in forward order.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlServerCe;
using System.Runtime.Remoting;
using System.Reflection;
using System.Xml;

using Melbevia.Platform.Security;
using Melbevia.Platform.Configuration;
using DataAccessHelper = Microsoft.ApplicationBlocks.Data.SqlCeHelper;

namespace Melbevia.Platform.DataAccess.SqlCe
{
	/// <summary>
	/// Holds no instance fields; everything a call needs comes from the IBaseDBConnection argument.
	/// </summary>
	public class SqlCeDataAccessor : BaseDataAccessor, IDataAccessor
	{
		/// <summary>
		/// Type and assembly names that GetDataExchangeCapture uses to create its capture service
		/// by reflection at run time.
		/// </summary>
		private const string DX_COMPONENTNAME = "Melbevia.CMFramework.DataExchange.DataExchangeCapture";
		private const string DX_ASSEMBLYNAME = "CMFrameworkBusinessClasses";

		/// <summary>
		/// In InternalUpdateDataset, a connection whose CommandTimeout equals this value leaves
		/// each adapter command's own CommandTimeout untouched; any other value overwrites it.
		/// </summary>
		private static int DEFAULT_TIMEOUT = -1;

		/// <summary>
		/// Returns the count reported by SqlCeHelper.ExecuteNonQuery; a null connection raises
		/// DataAccessException before any command runs.
		/// </summary>
		public int ExecuteNonQuery(IBaseDBConnection connection, CommandType commandType, string commandText, IDataParameter[] commandParameters)
		{
			int count = 0;
			try
			{
				if (connection == null)
				{
					throw new DataAccessException("Exception in ExecuteNonQuery: IBaseDBConnection is null");
				}

				if (connection != null)
				{
					// Inside a transaction the helper gets the SqlCeTransaction rather than the
					// connection, so the command joins that transaction. If the wrapped objects
					// are not SqlCe types, the casts throw InvalidCastException, which the
					// SystemException handler wraps.
					if (connection.InTransaction)
					{
						count = DataAccessHelper.ExecuteNonQuery((SqlCeTransaction) connection.Transaction, commandType, commandText, connection.CommandTimeout, ConvertParameters(commandParameters));
					}
					else
					{
						count = DataAccessHelper.ExecuteNonQuery((SqlCeConnection) connection.Connection, commandType, commandText, connection.CommandTimeout, ConvertParameters(commandParameters));
					}
				}
			}
			catch (ArgumentNullException ex)
			{
				// ArgumentNullException must be caught ahead of ArgumentException, its base class.
				// Every handler wraps the cause the same way, with the method name in the message.
				throw DataAccessException.Create("Exception in ExecuteNonQuery", ex);
			}
			catch (InvalidOperationException ex)
			{
				throw DataAccessException.Create("Exception in ExecuteNonQuery", ex);
			}
			catch (ArgumentException ex)
			{
				throw DataAccessException.Create("Exception in ExecuteNonQuery", ex);
			}
			catch (SqlCeException ex)
			{
				throw DataAccessException.Create("Exception in ExecuteNonQuery", ex);
			}
			catch (SystemException ex)
			{
				throw DataAccessException.Create("Exception in ExecuteNonQuery", ex);
			}

			return count;
		}

		/// <summary>
		/// The reader is handed back exactly as the helper created it; nothing here closes or
		/// disposes it, so that is left to the caller.
		/// </summary>
		public virtual IDataReader ExecuteReader(IBaseDBConnection connection, CommandType commandType, string commandText, IDataParameter[] commandParameters)
		{
			IDataReader reader = null;

			try
			{
				if (connection == null)
				{
					throw new DataAccessException("Exception in ExecuteReader: IBaseDBConnection is null");
				}

				if (connection != null)
				{
					if (connection.InTransaction)
					{
						reader = DataAccessHelper.ExecuteReader((SqlCeTransaction) connection.Transaction, commandType, commandText, connection.CommandTimeout, ConvertParameters(commandParameters));
					}
					else
					{
						reader = DataAccessHelper.ExecuteReader((SqlCeConnection) connection.Connection, commandType, commandText, connection.CommandTimeout, ConvertParameters(commandParameters));
					}
				}
			}
			catch (ArgumentNullException ex)
			{
				throw DataAccessException.Create("Exception in ExecuteReader", ex);
			}
			catch (InvalidOperationException ex)
			{
				throw DataAccessException.Create("Exception in ExecuteReader", ex);
			}
			catch (ArgumentException ex)
			{
				throw DataAccessException.Create("Exception in ExecuteReader", ex);
			}
			catch (SqlCeException ex)
			{
				throw DataAccessException.Create("Exception in ExecuteReader", ex);
			}
			catch (SystemException ex)
			{
				throw DataAccessException.Create("Exception in ExecuteReader", ex);
			}

			return reader;
		}

		/// <summary>
		/// The helper's result is passed through uncast, so callers convert it themselves.
		/// </summary>
		public virtual object ExecuteScalar(IBaseDBConnection connection, CommandType commandType, string commandText, IDataParameter[] commandParameters)
		{
			object returnValue = null;

			try
			{
				if (connection == null)
				{
					throw new DataAccessException("Exception in ExecuteScalar: IBaseDBConnection is null");
				}

				if (connection != null)
				{
					if (connection.InTransaction)
					{
						returnValue = DataAccessHelper.ExecuteScalar((SqlCeTransaction) connection.Transaction, commandType, commandText, connection.CommandTimeout, ConvertParameters(commandParameters));
					}
					else
					{
						returnValue = DataAccessHelper.ExecuteScalar((SqlCeConnection) connection.Connection, commandType, commandText, connection.CommandTimeout, ConvertParameters(commandParameters));
					}
				}
			}
			catch (ArgumentNullException ex)
			{
				throw DataAccessException.Create("Exception in ExecuteScalar", ex);
			}
			catch (InvalidOperationException ex)
			{
				throw DataAccessException.Create("Exception in ExecuteScalar", ex);
			}
			catch (ArgumentException ex)
			{
				throw DataAccessException.Create("Exception in ExecuteScalar", ex);
			}
			catch (SqlCeException ex)
			{
				throw DataAccessException.Create("Exception in ExecuteScalar", ex);
			}
			catch (SystemException ex)
			{
				throw DataAccessException.Create("Exception in ExecuteScalar", ex);
			}

			return returnValue;
		}

		/// <summary>
		/// Uses the same connection-or-transaction dispatch as ExecuteReader; the returned
		/// XmlReader is not closed here.
		/// </summary>
		public XmlReader ExecuteXmlReader(IBaseDBConnection connection, CommandType commandType, string commandText, IDataParameter[] commandParameters)
		{
			XmlReader reader = null;

			try
			{
				if (connection == null)
				{
					throw new DataAccessException("Exception in ExecuteXmlReader: IBaseDBConnection is null");
				}

				if (connection != null)
				{
					if (connection.InTransaction)
					{
						reader = DataAccessHelper.ExecuteXmlReader((SqlCeTransaction) connection.Transaction, commandType, commandText, connection.CommandTimeout, ConvertParameters(commandParameters));
					}
					else
					{
						reader = DataAccessHelper.ExecuteXmlReader((SqlCeConnection) connection.Connection, commandType, commandText, connection.CommandTimeout, ConvertParameters(commandParameters));
					}
				}
			}
			catch (ArgumentNullException ex)
			{
				throw DataAccessException.Create("Exception in ExecuteXmlReader", ex);
			}
			catch (InvalidOperationException ex)
			{
				throw DataAccessException.Create("Exception in ExecuteXmlReader", ex);
			}
			catch (ArgumentException ex)
			{
				throw DataAccessException.Create("Exception in ExecuteXmlReader", ex);
			}
			catch (SqlCeException ex)
			{
				throw DataAccessException.Create("Exception in ExecuteXmlReader", ex);
			}
			catch (SystemException ex)
			{
				throw DataAccessException.Create("Exception in ExecuteXmlReader", ex);
			}

			return reader;
		}

		/// <summary>
		/// Fills the caller's DataSet in place; tableNames is passed to the helper unchanged.
		/// </summary>
		public virtual void FillDataset(IBaseDBConnection connection, CommandType commandType, string commandText, DataSet dataSet, string[] tableNames, IDataParameter[] commandParameters)
		{
			try
			{
				if (connection == null)
				{
					throw new DataAccessException("Exception in FillDataset: IBaseDBConnection is null");
				}

				if (connection != null)
				{
					if (connection.InTransaction)
					{
						DataAccessHelper.FillDataset((SqlCeTransaction) connection.Transaction, commandType, commandText, dataSet, tableNames, connection.CommandTimeout, ConvertParameters(commandParameters));
					}
					else
					{
						DataAccessHelper.FillDataset((SqlCeConnection) connection.Connection, commandType, commandText, dataSet, tableNames, connection.CommandTimeout, ConvertParameters(commandParameters));
					}
				}
			}
			catch (ArgumentNullException ex)
			{
				throw DataAccessException.Create("Exception in FillDataset", ex);
			}
			catch (InvalidOperationException ex)
			{
				throw DataAccessException.Create("Exception in FillDataset", ex);
			}
			catch (ArgumentException ex)
			{
				throw DataAccessException.Create("Exception in FillDataset", ex);
			}
			catch (SqlCeException ex)
			{
				throw DataAccessException.Create("Exception in FillDataset", ex);
			}
			catch (SystemException ex)
			{
				throw DataAccessException.Create("Exception in FillDataset", ex);
			}

		}

		/// <summary>
		/// Creates a new manager on every call; nothing is cached or shared between callers.
		/// </summary>
		public IDataParameterManager GetParameterManager()
		{
			return new SqlCeParameterManager();
		}

		/// <summary>
		/// Builds a temporary SqlCeDataAdapter from the three commands and supplies no
		/// ConfiguratorContext.
		/// </summary>
		[Obsolete("This method has not been tested with a SqlCe database")]
		public virtual void UpdateDataset(IBaseDBConnection connection, IDbCommand insertCommand, IDbCommand deleteCommand, IDbCommand updateCommand, DataSet dataSet, string tableName)
		{
			this.InternalUpdateDataset(connection, insertCommand, deleteCommand, updateCommand, dataSet, tableName, null);
		}

		[Obsolete("This method has not been tested with a SqlCe database")]
		public virtual void UpdateDatasetForDistribution(IBaseDBConnection connection, IDbCommand insertCommand, IDbCommand deleteCommand, IDbCommand updateCommand, DataSet dataSet, string tableName, ConfiguratorContext configContext)
		{
			// A null context is replaced by one from CreateConfiguratorContext, so on this path
			// the internal update always receives a non-null context.
			ConfiguratorContext contextParm = configContext;

			if (contextParm == null)
			{
				contextParm = this.CreateConfiguratorContext();
			}

			this.InternalUpdateDataset(connection, insertCommand, deleteCommand, updateCommand, dataSet, tableName, contextParm);
		}

		[Obsolete("This method has not been tested with a SqlCe database")]
		public virtual void UpdateDataset(IBaseDBConnection connection, IDataAdapter dataAdapter, DataSet dataSet, string tableName)
		{
			// Wraps the single adapter and table name in one-element arrays, so the array
			// overload's validation and write order apply unchanged.
			this.InternalUpdateDataset(connection, new IDataAdapter[] {dataAdapter}, dataSet, new string[] {tableName}, null);
		}

		[Obsolete("This method has not been tested with a SqlCe database")]
		public virtual void UpdateDataset(IBaseDBConnection connection, IDataAdapter[] dataAdapters, DataSet dataSet, string[] tableNames)
		{
			this.InternalUpdateDataset(connection, dataAdapters, dataSet, tableNames, null);
		}

		#region Internal Helper Methods

		/// <summary>
		/// Commands that are not SqlCeCommand become null and are then skipped when the commands
		/// are bound to the connection.
		/// </summary>
		private void InternalUpdateDataset(IBaseDBConnection connection, IDbCommand insertCommand, IDbCommand deleteCommand, IDbCommand updateCommand, DataSet dataSet, string tableName, ConfiguratorContext configContext)
		{
			try
			{
				// The using block disposes the temporary adapter once the update finishes or
				// throws.
				using (SqlCeDataAdapter dataAdapter = new SqlCeDataAdapter())
				{
					dataAdapter.UpdateCommand = this.ConvertCommand(updateCommand);
					dataAdapter.InsertCommand = this.ConvertCommand(insertCommand);
					dataAdapter.DeleteCommand = this.ConvertCommand(deleteCommand);

					this.InternalUpdateDataset(connection, new IDataAdapter[] {dataAdapter}, dataSet, new string[] {tableName}, configContext);
				}
			}
			catch (ArgumentNullException ex)
			{
				throw DataAccessException.Create("Exception in UpdateDataset", ex);
			}
			catch (InvalidOperationException ex)
			{
				throw DataAccessException.Create("Exception in UpdateDataset", ex);
			}
			catch (ArgumentException ex)
			{
				throw DataAccessException.Create("Exception in UpdateDataset", ex);
			}
			catch (SqlCeException ex)
			{
				throw DataAccessException.Create("Exception in UpdateDataset", ex);
			}
			catch (SystemException ex)
			{
				throw DataAccessException.Create("Exception in UpdateDataset", ex);
			}
		}

		/// <summary>
		/// Adapters and table names pair up by index: adapter i writes table tableNames[i]. Every
		/// validation check runs before any row is written, so a rejected argument leaves the
		/// database unchanged.
		/// </summary>
		private void InternalUpdateDataset(IBaseDBConnection connection, IDataAdapter[] dataAdapters, DataSet dataSet, string[] tableNames, ConfiguratorContext configContext)
		{
			try
			{
				if (connection == null)
				{
					throw new DataAccessException("Exception in UpdateDataset: IBaseDBConnection is null");
				}

				if (dataSet == null)
				{
					throw new DataAccessException("Exception in UpdateDataset: Dataset is null");
				}

				if (dataAdapters.Length != tableNames.Length)
				{
					throw new DataAccessException("Exception in UpdateDataset: Number of DataAdapters is different than number of Tables.");
				}

				// Every adapter command below is bound to connection.Transaction, so an active
				// transaction is mandatory. Nothing here commits or rolls it back.
				if (!connection.InTransaction)
				{
					throw new DataAccessException("A transaction is required for UpdateDataset");
				}

				// The first pass validates each pair and attaches the connection, transaction and
				// timeout to whichever of the adapter's update, insert and delete commands are
				// set.
				for (int i = 0; i < dataAdapters.Length; i++)
				{
					SqlCeDataAdapter dataAdapter = this.ConvertDataAdapter(dataAdapters[i]);
					string tableName = tableNames[i];

					// ConvertDataAdapter yields null for any adapter that is not a
					// SqlCeDataAdapter, so this check guarantees the later loops get non-null
					// adapters.
					if (dataAdapter == null)
					{
						throw new DataAccessException("Exception in UpdateDataset: Passed DataAdapter cannot be used with SQL Server.");
					}

					if (tableName == null)
					{
						throw new DataAccessException("Exception in UpdateDataset: tableName is null");
					}

					if (tableName.Length == 0)
					{
						throw new DataAccessException("Exception in UpdateDataset: tableName is empty");
					}

					if (dataAdapter.UpdateCommand != null)
					{
						dataAdapter.UpdateCommand.Connection = (SqlCeConnection) connection.Connection;
						dataAdapter.UpdateCommand.Transaction = (SqlCeTransaction) connection.Transaction;

						// Example: a CommandTimeout of 30 is copied to the command, while -1
						// leaves the command's existing timeout.
						if (connection.CommandTimeout != DEFAULT_TIMEOUT)
						{
							dataAdapter.UpdateCommand.CommandTimeout = connection.CommandTimeout;
						}
					}

					if (dataAdapter.InsertCommand != null)
					{
						dataAdapter.InsertCommand.Connection = (SqlCeConnection) connection.Connection;
						dataAdapter.InsertCommand.Transaction = (SqlCeTransaction) connection.Transaction;

						if (connection.CommandTimeout != DEFAULT_TIMEOUT)
						{
							dataAdapter.InsertCommand.CommandTimeout = connection.CommandTimeout;
						}
					}

					if (dataAdapter.DeleteCommand != null)
					{
						dataAdapter.DeleteCommand.Connection = (SqlCeConnection) connection.Connection;
						dataAdapter.DeleteCommand.Transaction = (SqlCeTransaction) connection.Transaction;

						if (connection.CommandTimeout != DEFAULT_TIMEOUT)
						{
							dataAdapter.DeleteCommand.CommandTimeout = connection.CommandTimeout;
						}
					}
				}

				// Deletions run in reverse adapter order before any other change. With tables [A,
				// B], B's deleted rows are written first, then A's.
				for (int i = dataAdapters.Length - 1; i >= 0; i--)
				{
					SqlCeDataAdapter dataAdapter = this.ConvertDataAdapter(dataAdapters[i]);
					string tableName = tableNames[i];

					dataAdapter.Update(this.GetDeletedRows(dataSet.Tables[tableName]));
				}

				// Next, in forward order, each table writes its modified rows and then its added
				// rows. For [A, B] the sequence is A modified, A added, B modified, B added.
				for (int i = 0; i < dataAdapters.Length; i++)
				{
					SqlCeDataAdapter dataAdapter = this.ConvertDataAdapter(dataAdapters[i]);
					string tableName = tableNames[i];

					// Select with no filter or sort and ModifiedCurrent returns the current
					// version of rows whose state is Modified.
					dataAdapter.Update(dataSet.Tables[tableName].Select(null, null, DataViewRowState.ModifiedCurrent));
					dataAdapter.Update(dataSet.Tables[tableName].Select(null, null, DataViewRowState.Added));
				}
			}
			catch (ArgumentNullException ex)
			{
				throw DataAccessException.Create("Exception in UpdateDataset", ex);
			}
			catch (InvalidOperationException ex)
			{
				throw DataAccessException.Create("Exception in UpdateDataset", ex);
			}
			catch (ArgumentException ex)
			{
				throw DataAccessException.Create("Exception in UpdateDataset", ex);
			}
			catch (SqlCeException ex)
			{
				throw DataAccessException.Create("Exception in UpdateDataset", ex);
			}
			catch (SystemException ex)
			{
				throw DataAccessException.Create("Exception in UpdateDataset", ex);
			}
		}
		#endregion

		#region Convert Helper Methods
		/// <summary>
		/// Returns null when the array is null, empty, or its first element is not a
		/// SqlCeParameter. Only that first element's type is tested, and CopyTo requires every
		/// element to be a SqlCeParameter.
		/// </summary>
		private SqlCeParameter[] ConvertParameters(IDataParameter[] parameters)
		{
			SqlCeParameter[] sqlCeParameters = null;

			if (parameters != null && parameters.Length > 0 && parameters[0] is SqlCeParameter)
			{
				sqlCeParameters = new SqlCeParameter[parameters.Length];
				parameters.CopyTo(sqlCeParameters, 0);
			}

			return sqlCeParameters;
		}

		/// <summary>
		/// Returns null instead of throwing when the command belongs to another provider.
		/// </summary>
		private SqlCeCommand ConvertCommand(IDbCommand command)
		{
			return command as SqlCeCommand;
		}

		/// <summary>
		/// Same as ConvertCommand, for data adapters.
		/// </summary>
		private SqlCeDataAdapter ConvertDataAdapter(IDataAdapter dataAdapter)
		{
			return dataAdapter as SqlCeDataAdapter;
		}

		/// <summary>
		/// Returns null for a missing table. Otherwise the rows come from Select with the Deleted
		/// state.
		/// </summary>
		private DataRow[] GetDeletedRows(DataTable dt)
		{
			if (dt == null)
			{
				return null;
			}

			DataRow[] rows = dt.Select(null, null, DataViewRowState.Deleted);

			if (rows.Length == 0 || rows[0] != null)
			{
				return rows;
			}

			// Reached only when Select returned a non-empty array whose first slot is null. The
			// array is then refilled in place by walking Rows and copying each row whose RowState
			// is Deleted, in table order.
			int j = 0;
			for (int i = 0; i < dt.Rows.Count; i++)
			{
				if (dt.Rows[i].RowState == DataRowState.Deleted)
				{
					rows[j++] = dt.Rows[i];
				}
			}

			return rows;
		}
		#endregion

		#region Helper Methods
		/// <summary>
		/// Marks the context to be closed and stamps it with the current operator's id when
		/// BaseOperator reports one; otherwise OperatorId keeps its default.
		/// </summary>
		private ConfiguratorContext CreateConfiguratorContext()
		{
			ConfiguratorContext configContext = new ConfiguratorContext();
			configContext.CloseContext = true;

			IOperator oper = BaseOperator.CurrentOperator;

			if (oper != null)
			{
				configContext.OperatorId = oper.OperatorId;
			}

			return configContext;
		}

		/// <summary>
		/// Loads the capture type by assembly and type name, with ignoreCase true and the default
		/// constructor, then unwraps the ObjectHandle. Any failure, including a failed cast to
		/// IDataExchangeCapture, is rethrown as InvalidOperationException naming the component, the
		/// assembly and the original message.
		/// </summary>
		private IDataExchangeCapture GetDataExchangeCapture()
		{
			IDataExchangeCapture service = null;

			try
			{
				ObjectHandle handle = Activator.CreateInstance(DX_ASSEMBLYNAME, DX_COMPONENTNAME, true, BindingFlags.Default, null, null, null, null);
				service = (IDataExchangeCapture) handle.Unwrap();
			}
			catch (Exception ex)
			{
				string message = String.Format("Error loading IDataExchangeCapture object: {0}, {1}, {2}", DX_COMPONENTNAME, DX_ASSEMBLYNAME, ex.Message);
				throw new InvalidOperationException(message, ex);
			}

			return service;
		}
		#endregion
	}
}
