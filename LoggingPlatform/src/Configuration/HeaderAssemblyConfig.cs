using System;

namespace Melbevia.Platform.Configuration
{
	public class HeaderAssemblyConfig
	{
		private string m_AssemblyName = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="HeaderAssemblyConfig"/> class.
        /// </summary>
        public HeaderAssemblyConfig()
		{
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="HeaderAssemblyConfig"/> class.
        /// </summary>
        /// <param name="assemblyName">Name of the assembly.</param>
        public HeaderAssemblyConfig(string assemblyName)
		{
			m_AssemblyName = assemblyName;
		}
		
        /// <summary>
        /// Gets or sets the name of the assembly.
        /// </summary>
        /// <value>The name of the assembly.</value>
        public string AssemblyName
        {
            get { return m_AssemblyName; }
            set { m_AssemblyName = value; }
        }

        /// <summary>
        /// Returns a <see cref="T:System.String"></see> that represents the current <see cref="T:System.Object"></see>.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"></see> that represents the current <see cref="T:System.Object"></see>.
        /// </returns>
        public override string ToString()
        {
            return m_AssemblyName;
        }
	}
}
