namespace Melbevia.Platform.DataAccess.SqlServer
{
	/// <summary>
	/// This is a configuration object to be used with the SqlServerDataAccessFactory class.
	/// It will create the necessary connection and accessor object to perfrom database maintenance on a SQL Server/MSDE database.
	/// </summary>
	public class SqlServerDataAccessConfig : DataAccessConfig
	{
		/// <summary>
		/// Constructs a new instance of the SqlServerDataAccessConfig class.
		/// </summary>
		public SqlServerDataAccessConfig()
		{
			DataAccessEngineType = DataAccessEngineType.SqlServer;
			// Create default connection assembly and class name
			DataAccessAlias = "default-default";
            ConnectionAssembly = "Melbevia.Connect.Platform";
			ConnectionClass = "Melbevia.Platform.DataAccess.SqlServer.SqlServerDBConnection";
			AccessorAssembly = "Melbevia.Connect.Platform";
			AccessorClass = "Melbevia.Platform.DataAccess.SqlServer.SqlServerDataAccessor";
		}
	}
}
