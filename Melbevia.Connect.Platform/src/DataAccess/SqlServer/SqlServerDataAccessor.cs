/*
 * Runs SQL Server commands through SqlHelper and writes DataSet changes back through
 * SqlDataAdapter, turning framework and SQL errors into DataAccessException. Each execute method
 * sends its command through the connection's open transaction when IBaseDBConnection.InTransaction
 * is set, and through the bare SqlConnection otherwise, passing the connection's CommandTimeout
 * along. Every UpdateDataset overload ends in the adapter-array InternalUpdateDataset. That method
 * requires a transaction, binds each adapter's commands to it, then applies deletes, updates and
 * inserts in a fixed order. When the application role is above store and a ConfiguratorContext
 * exists, a data-exchange capture object loaded by name is initialized before those writes and
 * finalized after them.
 */
using System;
using System.Xml;
using System.Data;
using System.Data.SqlClient;

using System.Reflection;
using System.Security.Policy;
using System.Runtime.Remoting;

using Microsoft.ApplicationBlocks.Data;
using Melbevia.Platform;
using Melbevia.Platform.Configuration;
using Melbevia.Platform.Runtime;

namespace Melbevia.Platform.DataAccess.SqlServer
{
	/// <summary>
	/// Accesses SQLServer data source.
	/// </summary>
	public class SqlServerDataAccessor : BaseDataAccessor, IDataAccessor
	{
		#region private members

		/// <summary>
		/// Type name and assembly name that GetDataExchangeCapture passes to
		/// Activator.CreateInstance; the type is resolved only at run time, so a wrong value
		/// surfaces as an InvalidOperationException during an update rather than at build.
		/// </summary>
		private const string DX_COMPONENTNAME = "Melbevia.CMFramework.DataExchange.DataExchangeCapture";
		private const string DX_ASSEMBLYNAME = "CMFrameworkBusinessClasses";

		/// <summary>
		/// Sentinel compared with the connection's CommandTimeout in InternalUpdateDataset: at -1
		/// each adapter command keeps its own CommandTimeout, while any other value, e.g. 120, is
		/// copied onto every bound insert, update and delete command.
		/// </summary>
		private static int DEFAULT_TIMEOUT = -1;
		/// <summary>
		/// Fills a DataSet using a command in a SQL database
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
					// With a local transaction pending, ADO.NET refuses a command that is not
					// enlisted in it, so the command must go through the SqlTransaction to join
					// the caller's unit of work.
					if (connection.InTransaction)
					{
						// ConvertParameters yields null unless the first parameter is a
						// SqlParameter, so parameters from another provider are not passed on.
						SqlHelper.FillDataset((SqlTransaction) connection.Transaction, 
											  commandType, commandText, 
											  dataSet, tableNames, 
											  connection.CommandTimeout,
											  ConvertParameters(commandParameters));
					}
					else
					{
						SqlHelper.FillDataset((SqlConnection)connection.Connection, 
											  commandType, commandText, 
											  dataSet, tableNames, 
											  connection.CommandTimeout,
											  ConvertParameters( commandParameters ));
					}
				}
			}
			catch (ArgumentNullException e)
			{
				// Every handler wraps the same way; the specific ones sit ahead of SystemException
				// because C# rejects a base-type catch placed before a derived one, and
				// SqlException and the argument exceptions all derive from SystemException.
				throw DataAccessException.Create("Exception in FillDataset", e);
			}
			catch (InvalidOperationException e)
			{
				throw DataAccessException.Create("Exception in FillDataset", e);
			}
			catch (ArgumentException e)
			{
				throw DataAccessException.Create("Exception in FillDataset", e);
			}
			catch (SqlException e)
			{
				throw DataAccessException.Create("Exception in FillDataset", e);
			}
			catch (SystemException e)
			{
				throw DataAccessException.Create("Exception in FillDataset", e);
			}		
		}

		/// <summary>
		/// Executes a non query command in a SQL database.
		/// </summary>
		public virtual int ExecuteNonQuery(IBaseDBConnection connection, CommandType commandType, string commandText, IDataParameter[] commandParameters)
		{
			int retVal = 0;

			try
			{
				if (connection == null)
				{
					throw new DataAccessException("Exception in ExecuteNonQuery: IBaseDBConnection is null");
				}

				if (connection != null)
				{
					// Same transaction-versus-connection choice as FillDataset; the count returned
					// is whatever SqlHelper reports for the command.
					if (connection.InTransaction)
					{
						retVal = SqlHelper.ExecuteNonQuery((SqlTransaction) connection.Transaction, 
														   commandType, 
														   commandText, 
														   connection.CommandTimeout,
														   ConvertParameters(commandParameters));
					}
					else
					{
						retVal = SqlHelper.ExecuteNonQuery((SqlConnection)connection.Connection, 
														   commandType, 
														   commandText, 
														   connection.CommandTimeout,
														   ConvertParameters(commandParameters));
					}
				}
			}
			catch (ArgumentNullException e)
			{
				throw DataAccessException.Create("Exception in ExecuteNonQuery", e);
			}
			catch (InvalidOperationException e)
			{
				throw DataAccessException.Create("Exception in ExecuteNonQuery", e);
			}
			catch (ArgumentException e)
			{
				throw DataAccessException.Create("Exception in ExecuteNonQuery", e);
			}
			catch (SqlException e)
			{
				throw DataAccessException.Create("Exception in ExecuteNonQuery", e);
			}
			catch (SystemException e)
			{
				throw DataAccessException.Create("Exception in ExecuteNonQuery", e);
			}

			return retVal;		
		}

		/// <summary>
		/// Executes a scalar command in a SQL database
		/// </summary>
		public virtual object ExecuteScalar(IBaseDBConnection connection, CommandType commandType, string commandText, IDataParameter[] commandParameters)
		{
			object retVal = null;

			try
			{
				if (connection == null)
				{
					throw new DataAccessException("Exception in ExecuteScalar: IBaseDBConnection is null");
				}

				if (connection != null)
				{
					// Transaction or bare connection is chosen exactly as in FillDataset; the
					// first column of the first row comes back as an untyped object.
					if (connection.InTransaction)
					{
						retVal = SqlHelper.ExecuteScalar((SqlTransaction) connection.Transaction, 
													     commandType, 
													     commandText, 
														 connection.CommandTimeout,
														 ConvertParameters(commandParameters));
					}
					else
					{
						retVal = SqlHelper.ExecuteScalar((SqlConnection)connection.Connection, 
													     commandType, 
													     commandText,
														 connection.CommandTimeout,
														 ConvertParameters(commandParameters));
					}
				}
			}
			catch (ArgumentNullException e)
			{
				throw DataAccessException.Create("Exception in ExecuteScalar", e);
			}
			catch (InvalidOperationException e)
			{
				throw DataAccessException.Create("Exception in ExecuteScalar", e);
			}
			catch (ArgumentException e)
			{
				throw DataAccessException.Create("Exception in ExecuteScalar", e);
			}
			catch (SqlException e)
			{
				throw DataAccessException.Create("Exception in ExecuteScalar", e);
			}
			catch (SystemException e)
			{
				throw DataAccessException.Create("Exception in ExecuteScalar", e);
			}
			
			return retVal;
		}

		/// <summary>
		/// Executes a data reader command in a SQL database
		/// </summary>
		public virtual IDataReader ExecuteReader(IBaseDBConnection connection, CommandType commandType, string commandText, IDataParameter[] commandParameters)
		{
			IDataReader retVal = null;
			try
			{
				if (connection == null)
				{
					throw new DataAccessException("Exception in ExecuteReader: IBaseDBConnection is null");
				}

				if (connection != null)
				{
					// The reader is returned open to the caller, who must close it when done.
					if (connection.InTransaction)
					{
						retVal = SqlHelper.ExecuteReader((SqlTransaction) connection.Transaction, 
													     commandType, 
													     commandText, 
														 connection.CommandTimeout,
														 ConvertParameters(commandParameters));
					}
					else
					{
						retVal = SqlHelper.ExecuteReader((SqlConnection)connection.Connection, 
													     commandType, 
													     commandText,
														 connection.CommandTimeout,
														 ConvertParameters(commandParameters));
					}
				}
			}
			catch (ArgumentNullException e)
			{
				throw DataAccessException.Create("Exception in ExecuteReader", e);
			}
			catch (InvalidOperationException e)
			{
				throw DataAccessException.Create("Exception in ExecuteReader", e);
			}
			catch (ArgumentException e)
			{
				throw DataAccessException.Create("Exception in ExecuteReader", e);
			}
			catch (SqlException e)
			{
				throw DataAccessException.Create("Exception in ExecuteReader", e);
			}
			catch (SystemException e)
			{
				throw DataAccessException.Create("Exception in ExecuteReader", e);
			}		

			return retVal;
		}

		/// <summary>
		/// Executes an xml reader command in a SQL database
		/// </summary>
		public XmlReader ExecuteXmlReader( IBaseDBConnection connection, CommandType commandType, string commandText, IDataParameter[] commandParameters )
		{
			// Unlike the other execute methods this one is not virtual, so a subclass cannot
			// override it.
			XmlReader retVal = null;
			try 
			{
				if ( connection == null )
				{
					throw new DataAccessException( "Exception in ExecuteXmlReader: IBaseDBConnection is null" );
				}

				if ( connection != null )
				{
					if ( connection.InTransaction )
					{
						retVal = SqlHelper.ExecuteXmlReader( ( SqlTransaction ) connection.Transaction,
															 commandType,
															 commandText,
															 connection.CommandTimeout,
															 ConvertParameters( commandParameters ) );
					}
					else
					{
						retVal = SqlHelper.ExecuteXmlReader( ( SqlConnection ) connection.Connection,
															 commandType,
															 commandText,
															 connection.CommandTimeout,
															 ConvertParameters( commandParameters ) );
					}
				}
			}
			catch ( ArgumentNullException arge )
			{
				throw DataAccessException.Create( "Exception in ExecuteXmlReader", arge );
				
			}
			catch( InvalidOperationException ioe )
			{
				throw DataAccessException.Create( "Exception in ExecuteXmlReader", ioe );
			}
			catch( ArgumentException ae )
			{
				throw DataAccessException.Create( "Exception in ExecuteXmlReader", ae );
			}
			catch( SqlException sqe )
			{
				throw DataAccessException.Create( "Exception in ExecuteXmlReader", sqe );
			}
			catch( SystemException sye )
			{
				throw DataAccessException.Create( "Exception in ExecuteXmlReader", sye );
			}			
			return retVal;
		}

		/// <summary>
		/// Update a DataTable using a command in a SQL database
		/// </summary>
		public virtual void UpdateDataset(IBaseDBConnection connection, IDbCommand insertCommand, IDbCommand deleteCommand, IDbCommand updateCommand, DataSet dataSet, string tableName) 
		{
			// Passes a null context, so no change capture happens even in an above-store role;
			// UpdateDatasetForDistribution is the route that captures.
			InternalUpdateDataset(connection, insertCommand, deleteCommand, updateCommand, dataSet, tableName, null);
		}

		/// <summary>
		/// Updates a dataset and exposes database changes for collaboration or distribution.
		/// </summary>
		public virtual void UpdateDatasetForDistribution(IBaseDBConnection connection,
			IDbCommand insertCommand,
			IDbCommand deleteCommand,
			IDbCommand updateCommand,
			DataSet dataSet,
			string tableName,
			ConfiguratorContext configContext)
		{
			// Because the context handed on is never null, whether capture happens here depends
			// only on AppRole.IsAboveStore.
			ConfiguratorContext configCtx = configContext;

			// if we're not given the context then we need to create one.
			if (configCtx == null)
				configCtx = CreateConfiguratorContext();

			// move forward to the internal update.
			InternalUpdateDataset(connection, insertCommand, deleteCommand, updateCommand, dataSet, tableName, configCtx);
		}

		/// <summary>
		/// Update a DataSet using a command in a SQL database
		/// </summary>
		public virtual void UpdateDataset(IBaseDBConnection connection, IDataAdapter dataAdapter, DataSet dataSet, string tableName) 
		{
			// Wraps the single adapter and table name in one-element arrays so they follow the
			// same validated path as the multi-table overload.
			InternalUpdateDataset(connection, new IDataAdapter[1] {dataAdapter},dataSet, new string[1] {tableName}, null);
		}

		/// <summary>
		/// Update a DataSet using a list of IDataAdapters with one-to-one references to the indexed tables in a DataSet
		/// Note!!! Only SqlDataAdapters are accepted; any other kind of data adapter
		/// (like the SQLCEDataAdapter) causes a DataAccessException.
		/// </summary>
		public virtual void UpdateDataset(IBaseDBConnection connection, IDataAdapter[] dataAdapters, DataSet dataSet, string[] tableNames) 
		{
			InternalUpdateDataset(connection,dataAdapters,dataSet,tableNames, null);
		}

		/// <summary>
		/// Builds a temporary SqlDataAdapter from the three commands and hands it to the array
		/// overload; ConvertCommand turns any command that is not a SqlCommand into null, so that
		/// kind of row change is left without a command.
		/// </summary>
		private void InternalUpdateDataset(IBaseDBConnection connection, IDbCommand insertCommand, IDbCommand deleteCommand, IDbCommand updateCommand, DataSet dataSet, string tableName, ConfiguratorContext configContext) 
		{

			try 
			{
				using (SqlDataAdapter dataAdapter = new SqlDataAdapter()) 
				{ 
					dataAdapter.UpdateCommand = ConvertCommand(updateCommand);
					dataAdapter.InsertCommand = ConvertCommand(insertCommand);
					dataAdapter.DeleteCommand = ConvertCommand(deleteCommand);

					InternalUpdateDataset(connection,new IDataAdapter[1] {dataAdapter},dataSet, new string[1] {tableName}, configContext);
				}
			}
			catch (ArgumentNullException e)
			{
				throw DataAccessException.Create("Exception in UpdateDataset", e);
			}
			catch (InvalidOperationException e)
			{
				throw DataAccessException.Create("Exception in UpdateDataset", e);
			}
			catch (ArgumentException e)
			{
				throw DataAccessException.Create("Exception in UpdateDataset", e);
			}
			catch (SqlException e)
			{
				throw DataAccessException.Create("Exception in UpdateDataset", e);
			}
			catch (SystemException e)
			{
				throw DataAccessException.Create("Exception in UpdateDataset", e);
			}			
		}
		
		/// <summary>
		/// Checks run before the database is touched: connection and DataSet must be non-null,
		/// adapters and table names must pair one-to-one by index, and a transaction must already
		/// be open so every write joins the caller's transaction.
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

				// Checked before any loop so tableNames[idx] is always in range; a null array
				// fails here with a NullReferenceException, which the SystemException handler
				// wraps.
				if(dataAdapters.Length != tableNames.Length)
				{
					throw new DataAccessException("Exception in UpdateDataset: Number of DataAdapters is different than number of Tables.");
				}

				// Updates never run outside a transaction, unlike the execute methods, which fall
				// back to the bare connection.
				if ( !connection.InTransaction )
				{
					throw new DataAccessException( "A transaction is required for UpdateDataset" );
				}

				// Stays null outside above-store roles or without a context, and that null is what
				// skips both the initialize and finalize passes below.
				IDataExchangeCapture[] dximports = null;

				if ( ( AppRole.IsAboveStore ) && ( configContext != null ) )
				{
					dximports = new IDataExchangeCapture[ dataAdapters.Length ];
				}

				// First pass validates every adapter and binds its commands to the caller's
				// connection and transaction; doing this for all adapters before any write means a
				// non-SQL adapter or bad table name fails the call before any row is sent.
				for ( int idx = 0 ; idx < dataAdapters.Length ; idx++ )
				{
					SqlDataAdapter sqlDataAdapter = ConvertDataAdapter(dataAdapters[idx]);
					string tableName = tableNames[idx];

					// Validate input parameters
					if (sqlDataAdapter == null)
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

					if (sqlDataAdapter.UpdateCommand != null)
					{
						sqlDataAdapter.UpdateCommand.Connection = (SqlConnection)connection.Connection;
						sqlDataAdapter.UpdateCommand.Transaction = (SqlTransaction)connection.Transaction;
						if (connection.CommandTimeout != DEFAULT_TIMEOUT)
						{
							sqlDataAdapter.UpdateCommand.CommandTimeout = connection.CommandTimeout;
						}
					}

					if (sqlDataAdapter.InsertCommand != null)
					{
						sqlDataAdapter.InsertCommand.Connection = (SqlConnection)connection.Connection;
						sqlDataAdapter.InsertCommand.Transaction = (SqlTransaction)connection.Transaction;
						if (connection.CommandTimeout != DEFAULT_TIMEOUT)
						{
							sqlDataAdapter.InsertCommand.CommandTimeout = connection.CommandTimeout;
						}
					}
					if (sqlDataAdapter.DeleteCommand != null)
					{
						sqlDataAdapter.DeleteCommand.Connection = (SqlConnection)connection.Connection;
						sqlDataAdapter.DeleteCommand.Transaction = (SqlTransaction)connection.Transaction;
						if (connection.CommandTimeout != DEFAULT_TIMEOUT)
						{
							sqlDataAdapter.DeleteCommand.CommandTimeout = connection.CommandTimeout;
						}
					}
				}

				// Perform the pre-update initialization. This will calculate
				// original values that need to be preserved for change data capture.
				if ( ( AppRole.IsAboveStore ) && ( configContext != null ) )
				{
					for ( int idx = 0 ; idx < dataAdapters.Length ; idx++ )
					{
						SqlDataAdapter sqlDataAdapter = ConvertDataAdapter( dataAdapters[ idx ] );
						string tableName = tableNames[ idx ];

						// make an "import capture" object
						dximports[ idx ] = GetDataExchangeCapture();

						// init (if defined)
						if ( dximports[ idx ] != null )
						{
							// Each capture gets the adapter, table name and context for its own
							// index, so dximports[idx] lines up with tableNames[idx].
							dximports[ idx ].Initialize( connection, sqlDataAdapter, dataSet, tableName, configContext );
						}
					}
				}

				//Update Dataset (start with deletes because of key constraints)
				for (int idx = dataAdapters.Length-1 ; idx >= 0  ; idx--)
				{
					// Deletes run from the last adapter back to the first, while updates and
					// inserts below run first to last, so tables should be listed parent before
					// child: with [A, B] where B references A, B's rows are deleted before A's and
					// A's rows are inserted before B's.
					SqlDataAdapter sqlDataAdapter = ConvertDataAdapter(dataAdapters[idx]);
					string tableName = tableNames[idx];

					// Only rows in Deleted state are handed over, so this pass issues just DELETE
					// statements.
					sqlDataAdapter.Update(GetDeletedRows(dataSet.Tables[tableName]));
					
				}

				for (int idx = 0 ; idx < dataAdapters.Length ; idx++)
				{
					SqlDataAdapter sqlDataAdapter = ConvertDataAdapter(dataAdapters[idx]);
					string tableName = tableNames[idx];

					// Modified rows go before added rows within each table, and each table's
					// changes finish before the next table starts.
					sqlDataAdapter.Update(dataSet.Tables[tableName].Select(null, null, DataViewRowState.ModifiedCurrent));
					sqlDataAdapter.Update(dataSet.Tables[tableName].Select(null, null, DataViewRowState.Added));
				}

				// Perform the post-update initialization.  This will capture the data that was
				// modified and write the file out for collaboration and distribution.
				if ( dximports != null )
				{
					// Reached only after every delete, update and insert has succeeded; any
					// exception above skips finalization.
					foreach ( IDataExchangeCapture dximport in dximports )
					{
						if ( dximport != null )
						{
							dximport.Finalize();
						}
					}
				}
			}
			catch (ArgumentNullException e)
			{
				throw DataAccessException.Create("Exception in UpdateDataset", e);
			}
			catch (InvalidOperationException e)
			{
				throw DataAccessException.Create("Exception in UpdateDataset", e);
			}
			catch (ArgumentException e)
			{
				throw DataAccessException.Create("Exception in UpdateDataset", e);
			}
			catch (SqlException e)
			{
				throw DataAccessException.Create("Exception in UpdateDataset", e);
			}
			catch (SystemException e)
			{
				throw DataAccessException.Create("Exception in UpdateDataset", e);
			}	
		}

		/// <summary>
		/// Copies the array into a SqlParameter[] only when its first element is a SqlParameter;
		/// null, empty or other-provider input yields null. A later element of another type makes
		/// CopyTo throw InvalidCastException, which the callers wrap as DataAccessException.
		/// </summary>
		private SqlParameter[] ConvertParameters(IDataParameter[] parameters)
		{
			SqlParameter[] retVal = null;

			if (parameters != null && parameters.Length > 0 && parameters[0] is SqlParameter)
			{
				retVal = new SqlParameter[parameters.Length];
				parameters.CopyTo(retVal, 0);
			}

			return retVal;
		}

		private SqlCommand ConvertCommand(IDbCommand command)
		{
			return command as SqlCommand;
		}

		/// <summary>
		/// The as-cast returns null for another provider's adapter; InternalUpdateDataset treats
		/// that null as an adapter it cannot use and throws.
		/// </summary>
		private SqlDataAdapter ConvertDataAdapter(IDataAdapter dataAdapter)
		{
			return dataAdapter as SqlDataAdapter;
		}

		/// <summary>
		/// Returns the table's rows in Deleted state, or null for a null table. The array from
		/// Select is returned as is when it is empty or its first slot holds a row; only when that
		/// first slot is null does the loop refill it from index 0 with each Deleted row met while
		/// walking dt.Rows in order.
		/// </summary>
		private DataRow[] GetDeletedRows(DataTable dt)
		{
			if (dt == null)
			{
				return null;
			}

			DataRow[] delRows = dt.Select(null, null, DataViewRowState.Deleted);
			if (delRows == null || delRows.Length == 0 || delRows[0] != null) 
			{
				// If all rows are deleted, Sqlclient.Select returns DataRow array of 0 length
				// If there are deleted rows, Sqlclient.Select returns DataRow array with NULL and DataRow items
				// Both cases are handled below
				return delRows;
			}
			
			// now copy the rows to an Array pointing to the rows of the DataTable object
			int j = 0;
			for (int i = 0; i < dt.Rows.Count; i++)
			{
				if (dt.Rows[i].RowState == DataRowState.Deleted)
				{
					delRows[j++] = dt.Rows[i];
				}
			}
			
			return delRows;
		}

		/// <summary>
		/// Creates a configurator context object.
		/// </summary>
		/// <returns></returns>
		private ConfiguratorContext CreateConfiguratorContext()
		{
			// Every context made here has CloseContext set to true; OperatorId stays unset when no
			// operator is current.
			ConfiguratorContext configCtx = new ConfiguratorContext();

			configCtx.CloseContext = true;

			Melbevia.Platform.Security.IOperator op = Melbevia.Platform.Security.BaseOperator.CurrentOperator;

			if ( op != null )
			{
				configCtx.OperatorId = op.OperatorId;
			}

			return configCtx;
		}

		private IDataExchangeCapture GetDataExchangeCapture()
		{
			IDataExchangeCapture dx = null;

			try
			{
				// Creates the capture type by name with case-insensitive lookup (the true
				// argument), default binding and no constructor arguments, culture or activation
				// attributes, so the type needs a parameterless constructor.
				ObjectHandle handle = Activator.CreateInstance( DX_ASSEMBLYNAME,
					DX_COMPONENTNAME,
					true,
					BindingFlags.Default,
					null,
					null,
					null,
					null,
					null );

				// unwrap it from the ObjectHandle class
				dx = ( IDataExchangeCapture ) handle.Unwrap();
			}
			catch ( Exception e )
			{
				// Any load, construction or cast failure becomes an InvalidOperationException
				// naming the type and assembly, which the update's InvalidOperationException
				// handler then wraps as DataAccessException.
				String fmtstr = "Error loading IDataExchangeCapture object: {0}, {1}, {2}";
				String msg = String.Format( fmtstr, DX_COMPONENTNAME, DX_ASSEMBLYNAME, e.Message );

				throw new InvalidOperationException( msg, e );
			}

			return dx;
		}

        public IDataParameterManager GetParameterManager()
        {
            // A new parameter manager is built on every call; nothing is cached.
            return new SqlServerParameterManager();
        }
		#endregion
	}
}
