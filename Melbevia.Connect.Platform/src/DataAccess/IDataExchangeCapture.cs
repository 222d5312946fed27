using System.Data;
using System.Data.Common;

using Melbevia.Platform.Configuration;

namespace Melbevia.Platform.DataAccess
{
	/// <summary>
	/// Interface to be supported by data exchange components.
	/// </summary>
	public interface IDataExchangeCapture
	{	
		/// <summary>
		/// This method will attept to pick up and configure any extraneous data masked by
		/// the DataAdapter's predefined commands. It will return a boolean value of true if it was
		/// successful at attempting to configure them, and a value of false if it was not successful.
		/// </summary>
		/// <param name="appConnection">The application database connection object</param>
		/// <param name="dataAdapter">The SQL Adapter the the commands should be configured for</param>
		/// <param name="dataSet">Dataset that will possibly be distributed</param>
		/// <param name="tableName">Table name to verify that we are currently working on</param>
        /// <param name="configContext">Configurator Context containing distribution info</param>
		bool Initialize(IBaseDBConnection appConnection, 
			DbDataAdapter dataAdapter,
            DataSet dataSet,
			string tableName,
            ConfiguratorContext configContext);

		/// <summary>
		/// Cleanup method to be called when Configuration manager loses scope.
		/// </summary>
		void Finalize();
	}
}
