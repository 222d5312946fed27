/*
 * Keeps one process-wide list of header assembly settings. The single Instance is built once by
 * the private constructor. Callers append entries with AddHeaderAssemblyConfig or empty the list
 * with ClearHeaderAssemblies. Both read properties return new arrays in insertion order.
 */
using System.Collections;
using System.Configuration;

namespace Melbevia.Platform.Configuration
{
	public class ConfigurationManager : IConfigurable
	{
		#region Static Instance Member
		public static readonly ConfigurationManager Instance = new ConfigurationManager();
		#endregion

		private ArrayList m_HeaderAssemblies = new ArrayList();

		private ConfigurationManager()
		{
		}

		public HeaderAssemblyConfig[] HeaderAssemblies
		{
			get
			{
				return (HeaderAssemblyConfig[])m_HeaderAssemblies.ToArray( typeof(HeaderAssemblyConfig) );
			}
		}
        
        public string[] HeaderAssembliesNames
        {
            get
            {
                // The array is sized from the current count, so the names line up index for index
                // with HeaderAssemblies. A null entry makes this loop throw when it reads
                // AssemblyName.
                string[] strings = new string[m_HeaderAssemblies.Count];
                int i = 0;

                foreach (HeaderAssemblyConfig header in m_HeaderAssemblies)
                {
                    strings[i] = header.AssemblyName;
                    i++;
                }

                return strings;
            }
        }

		public void ClearHeaderAssemblies()
		{
			m_HeaderAssemblies.Clear();
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="config"></param>
		public void AddHeaderAssemblyConfig( HeaderAssemblyConfig config )
		{
			m_HeaderAssemblies.Add( config );
		}
	}
}
