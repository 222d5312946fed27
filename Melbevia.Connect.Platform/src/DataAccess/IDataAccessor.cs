using System.Data;
using System.Xml;
using System.Data.Common;

namespace Melbevia.Platform.DataAccess
{
	/// <summary>
	/// Summary description for IDataAccessor.
	/// </summary>
	public interface IDataAccessor
	{
		void FillDataset(IBaseDBConnection connection,
			CommandType commandType,
			string commandText,
			DataSet dataSet,
			string[] tableNames,
			IDataParameter[] commandParameters);

#region Database Insert/Update/Delete Methods

		int ExecuteNonQuery(IBaseDBConnection connection,
							CommandType commandType,
							string commandText,
							IDataParameter[] commandParameters);

		object ExecuteScalar(IBaseDBConnection connection,
							CommandType commandType,
							string commandText,
							IDataParameter[] commandParameters);

		IDataReader ExecuteReader(IBaseDBConnection connection,
							CommandType commandType,
							string commandText,
							IDataParameter[] commandParameters);

		XmlReader ExecuteXmlReader(IBaseDBConnection connection,
						   CommandType commandType,
						   string commandText,
						   IDataParameter[] commandParameters);

		void UpdateDataset(IBaseDBConnection connection,
			IDbCommand insertCommand,
			IDbCommand deleteCommand,
			IDbCommand updateCommand,
			DataSet dataSet,
			string tableName);


        /// <summary>
        /// Method that will update dataset taking distribution info into account. This method is an alternative
        /// for UpdateDataset.
        /// </summary>
        /// <param name="connection">Database connection</param>
        /// <param name="insertCommand">SQL Insert Command object</param>
        /// <param name="deleteCommand">SQL Delete Command object</param>
        /// <param name="updateCommand">SQL Update Command object</param>
        /// <param name="dataSet">Dataset with distributed data</param>
        /// <param name="tableName">Name of table to update</param>
        void UpdateDatasetForDistribution(IBaseDBConnection connection,
            IDbCommand insertCommand,
            IDbCommand deleteCommand,
            IDbCommand updateCommand,
            DataSet dataSet,
            string tableName,
            Melbevia.Platform.Configuration.ConfiguratorContext configContext);

		void UpdateDataset(IBaseDBConnection connection,
			IDataAdapter dataAdapter,
			DataSet dataSet,
			string tableName);

		void UpdateDataset(IBaseDBConnection connection,
			IDataAdapter[] dataAdapters,
			DataSet dataSet,
			string[] tableNames);

#endregion

		IDataParameter FindParameter(IDataParameter[] commandParameters, string paramName);

		bool DoesParameterExist(IDataParameter[] commandParameters, string paramName);

		/// <summary>
		/// This method will provide a way for the caller to generate stored procedure parameters without
		/// directly referencing the .NET parameters object.
		/// </summary>
		/// <returns>A parameter manager instance for the current data access engine type</returns>
		IDataParameterManager GetParameterManager();
	}
}
