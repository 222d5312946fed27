/*
 * Keeps the data access configurations by alias and creates the connection for a name: the alias is
 * "<domain>-<name>", the domain being the DomainAlias of the thread's OperatorIdentity ("default" without
 * one), so GetConnection("IxsaVan") uses the config "default-IxsaVan". The connection and accessor are the
 * classes the config names, created from the assemblies it names. The default manager starts with the
 * configs of the application's "DataConnectionManager" section (Melbevia.Platform.Configuration.XmlNodeSectionHandler),
 * one DataAccessConfig element each, whose attributes set the DataAccessConfig properties of the same name:
 *   <DataAccessConfig DataAccessAlias="default-IxsaVan" DataAccessEngineType="SqlCe" FullConnectionString="Data Source=Connect.sdf" />
 */
using System;
using System.Collections;
using System.Reflection;
using System.Xml;

using Melbevia.Platform.DataAccess.SqlCe;
using Melbevia.Platform.DataAccess.SqlServer;
using Melbevia.Platform.Security;

namespace Melbevia.Platform.DataAccess
{
	public class DataConnectionManager
	{
		private const string SECTION_NAME = "DataConnectionManager";
		private const string DEFAULT_DOMAIN = "default";

		private static readonly object s_Lock = new object();
		private static DataConnectionManager s_DefaultManager;

		private Hashtable m_Configs = Hashtable.Synchronized(new Hashtable(StringComparer.OrdinalIgnoreCase));

		public static DataConnectionManager GetDefaultManager()
		{
			lock (s_Lock)
			{
				if (s_DefaultManager == null)
				{
					DataConnectionManager manager = new DataConnectionManager();
					manager.LoadConfigurationSection();
					s_DefaultManager = manager;
				}
				return s_DefaultManager;
			}
		}

		/// <summary>
		/// Returns the config with the given alias, or null.
		/// </summary>
		public DataAccessConfig GetConfig(string alias)
		{
			return (DataAccessConfig) m_Configs[alias];
		}

		/// <summary>
		/// Adds the config under its alias, replacing one with the same alias.
		/// </summary>
		public void LoadConfiguration(DataAccessConfig config)
		{
			m_Configs[config.DataAccessAlias] = config;
		}

		/// <summary>
		/// Creates a new (closed) connection, with its accessor, for the config "&lt;domain&gt;-&lt;name&gt;";
		/// null when there is no such config.
		/// </summary>
		public IBaseDBConnection GetConnection(string name)
		{
			OperatorIdentity identity = OperatorIdentity.GetThreadIdentity();
			string domain = (identity == null) ? DEFAULT_DOMAIN : identity.DomainAlias;

			DataAccessConfig config = GetConfig(domain + "-" + name);
			if (config == null)
			{
				return null;
			}

			IBaseDBConnection connection = (IBaseDBConnection) Activator.CreateInstance(config.ConnectionAssembly, config.ConnectionClass).Unwrap();
			connection.ServerName = config.ConnectionServer;
			connection.DbName = config.ConnectionDbName;
			connection.FullConnectionString = config.FullConnectionString;
			connection.UseIntegratedSecurity = (String.Compare(config.AuthenticationMode, "Integrated", StringComparison.OrdinalIgnoreCase) == 0);
			connection.DataAccessor = (IDataAccessor) Activator.CreateInstance(config.AccessorAssembly, config.AccessorClass).Unwrap();

			return connection;
		}

		private void LoadConfigurationSection()
		{
			XmlNode section = System.Configuration.ConfigurationManager.GetSection(SECTION_NAME) as XmlNode;
			if (section == null)
			{
				return;
			}

			foreach (XmlElement element in section.SelectNodes("DataAccessConfig"))
			{
				DataAccessConfig config;
				switch (element.GetAttribute("DataAccessEngineType"))
				{
					case "SqlCe":
						config = new SqlCeDataAccessConfig();
						break;
					case "SqlServer":
						config = new SqlServerDataAccessConfig();
						break;
					default:
						config = new DataAccessConfig();
						break;
				}

				foreach (XmlAttribute attribute in element.Attributes)
				{
					PropertyInfo property = typeof(DataAccessConfig).GetProperty(attribute.Name);
					object value = property.PropertyType.IsEnum ? Enum.Parse(property.PropertyType, attribute.Value) : attribute.Value;
					property.SetValue(config, value, null);
				}
				LoadConfiguration(config);
			}
		}
	}
}
