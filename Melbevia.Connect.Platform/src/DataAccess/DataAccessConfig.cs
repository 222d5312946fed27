using Melbevia.Platform.Configuration;

namespace Melbevia.Platform.DataAccess
{
	/// <summary>
	/// Describes one database that <see cref="DataConnectionManager"/> connects to: its alias ("domain-name"),
	/// the engine, the connection and accessor classes to create (assembly and class names), and where the
	/// database is (server and database name, or the full connection string).
	/// </summary>
	public class DataAccessConfig : IConfigurable
	{
		private DataAccessEngineType m_DataAccessEngineType = DataAccessEngineType.Unknown;
		private string m_DataAccessAlias = string.Empty;
		private string m_ConnectionAssembly = string.Empty;
		private string m_ConnectionClass = string.Empty;
		private string m_AccessorAssembly = string.Empty;
		private string m_AccessorClass = string.Empty;
		private string m_ConnectionServer = string.Empty;
		private string m_ConnectionDbName = string.Empty;
		private string m_AuthenticationMode = string.Empty;
		private string m_FullConnectionString = string.Empty;

		public DataAccessEngineType DataAccessEngineType
		{
			get { return m_DataAccessEngineType; }
			set { m_DataAccessEngineType = value; }
		}

		public string DataAccessAlias
		{
			get { return m_DataAccessAlias; }
			set { m_DataAccessAlias = value; }
		}

		public string ConnectionAssembly
		{
			get { return m_ConnectionAssembly; }
			set { m_ConnectionAssembly = value; }
		}

		public string ConnectionClass
		{
			get { return m_ConnectionClass; }
			set { m_ConnectionClass = value; }
		}

		public string AccessorAssembly
		{
			get { return m_AccessorAssembly; }
			set { m_AccessorAssembly = value; }
		}

		public string AccessorClass
		{
			get { return m_AccessorClass; }
			set { m_AccessorClass = value; }
		}

		public string ConnectionServer
		{
			get { return m_ConnectionServer; }
			set { m_ConnectionServer = value; }
		}

		public string ConnectionDbName
		{
			get { return m_ConnectionDbName; }
			set { m_ConnectionDbName = value; }
		}

		/// <summary>"Integrated" for Windows authentication.</summary>
		public string AuthenticationMode
		{
			get { return m_AuthenticationMode; }
			set { m_AuthenticationMode = value; }
		}

		public string FullConnectionString
		{
			get { return m_FullConnectionString; }
			set { m_FullConnectionString = value; }
		}
	}
}
