/*
 * Holds the pair of names that identify one extra text resource to register with the resource
 * manager: a base resource name and an assembly name. Both default to empty strings rather than
 * null and can be set through the constructor or the properties.
 */
namespace Melbevia.Platform.Localization
{
	/// <summary>
	/// Contains definition for a text resource. Used by an application to register
	/// an additional text resource with the Resource Manager that contains
	/// resources not already present.
	/// </summary>
	public class TextResourceDefinition
	{
		private string m_AssemblyName = string.Empty;
		private string m_BaseResourceName = string.Empty;

		public TextResourceDefinition()
		{
		}

		/// <summary>
		/// Construct using the two parms.
		/// </summary>
		/// <param name="baseResourceName"></param>
		/// <param name="assemblyName"></param>
		public TextResourceDefinition( string baseResourceName, string assemblyName )
		{
			m_BaseResourceName = baseResourceName;
			m_AssemblyName = assemblyName;
		}

		public string AssemblyName
		{
			get { return m_AssemblyName; }
			set { m_AssemblyName = value; }
		}

		public string BaseResourceName
		{
			get { return m_BaseResourceName; }
			set { m_BaseResourceName = value; }
		}
	}
}
