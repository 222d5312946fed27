/*
 * Registers header assemblies from XML settings on a ConfigurationManager, after the base XML
 * configurator has applied its own settings. The object-keyed hashtable behind the indexer starts
 * with one entry, this instance under the ConfigurationManager type.
 */
using System.Collections;
using System.Xml;

namespace Melbevia.Platform.Configuration
{
	public class ConfigurationManagerConfigurator : XmlConfigurator
	{
		private Hashtable m_Configurators = new Hashtable();

		public ConfigurationManagerConfigurator(string xml) : base(xml)
		{
			m_Configurators[typeof(ConfigurationManager)] = this;

		}

		// Methods
        public override void Configure(IConfigurable configurable)
        {
            // Only a ConfigurationManager is accepted; any other IConfigurable ends in a
            // ConfigurationException naming the expected and the actual type.
            ConfigurationManager configManager = configurable as ConfigurationManager;
            if (configManager != null)
            {
                base.Configure(configurable);

                // The path searches the whole document, so HeaderAssembly entries are found under
                // any HeaderAssemblies element at any depth.
                XmlNodeList headerConfigManagers = this.Xml.SelectNodes("//HeaderAssemblies/HeaderAssembly");
                if (headerConfigManagers.Count > 0)
                {
                    foreach (XmlNode config in headerConfigManagers)
                    {
                        XmlNode assembly = config.SelectSingleNode("Name");
                        // An entry without a Name child is skipped, and the name's surrounding
                        // whitespace is trimmed before it is added.
                        if (assembly != null)
                        {
                            HeaderAssemblyConfig headerAssemblyConfig = new HeaderAssemblyConfig(assembly.InnerText.Trim());
                            configManager.AddHeaderAssemblyConfig(headerAssemblyConfig);
                        }
                    }
                }

            }
            else
            {
                throw new ConfigurationException(
                    "Expected {0}, got {1}",
                    typeof(ConfigurationManager),
                    configurable.GetType());
            }
        }

		public object this[object key]
		{
			get 
			{
				return m_Configurators[key];
			}
			set 
			{
				m_Configurators[key] = value;
			}
		}
	}
}
