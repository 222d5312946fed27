using System;
using System.Reflection;

namespace Melbevia.Platform.Configuration
{
	/// <summary>
	/// Abstract base class that implements assembly searching for
	/// configuration objects that match a given interface type.
	/// Derived classes implement the specific configuration to be done.
	/// </summary>
	public abstract class AssemblyConfigurator  : Configurator
	{
		/// <summary>
		/// 
		/// </summary>
		/// <param name="configurable"></param>
		/// <param name="obj"></param>
		protected abstract void ConfigureFromObject(IConfigurable configurable, object obj);
		protected string[] m_Assemblies;
		protected Type m_RequestedInterfaceType;
		/// <summary>
		/// 
		/// </summary>
		/// <param name="interfaceType"></param>
		/// <param name="assemblyName"></param>
		public AssemblyConfigurator(Type interfaceType, params string[] assemblyName) 
		{
			m_RequestedInterfaceType = interfaceType;
			m_Assemblies =  (string[])assemblyName.Clone();
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="configurable"></param>
		public override void Configure(IConfigurable configurable)
		{
			base.Configure (configurable);

			// for each configured assembly
			foreach (string assemblyName in m_Assemblies)
			{
				try
				{
					// Load assembly
					Assembly assembly = Assembly.Load(assemblyName);
					if (assembly != null)
					{
						//get all the types in the assembly
						foreach (Type type in assembly.GetTypes())
						{
							if (! type.IsAbstract
								&& type.GetInterface(m_RequestedInterfaceType.FullName) != null)
							{
								// instantiate the type into a new object
								ConstructorInfo cFacInfo = type.GetConstructor(Type.EmptyTypes);
								object configObject = cFacInfo.Invoke(null);

								ConfigureFromObject(configurable, configObject);
							}
						}
					}
				}
				catch (Exception e)
				{
					throw new InvalidOperationException(
						string.Format("Errors loading config from assembly {0} in AssemblyConfigurator.Configure: {1}", assemblyName, e.Message), e);
				}
			}
		}
	}
}
