/*
 * Fills a ServiceAssemblyManager with service assembly settings found by scanning the given
 * assemblies for IServiceAssemblyConfiguration implementations. The base scan creates each one and
 * passes it to ConfigureFromObject, which appends every ServiceAssemblyConfig it returns to
 * manager.Assemblies.
 */
using Melbevia.Platform.Configuration;

namespace Melbevia.Platform.WcfTransport
{
	public class ServiceAssemblyManagerConfigurator : AssemblyConfigurator
	{
		/// <summary>
		/// 
		/// </summary>
		/// <param name="assemblyName"></param>
		public ServiceAssemblyManagerConfigurator( params string[] assemblyName ) : base( typeof(IServiceAssemblyConfiguration), assemblyName )
		{
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="configurable"></param>
		public override void Configure(IConfigurable configurable)
		{
			ServiceAssemblyManager manager = configurable as ServiceAssemblyManager;
			// The type check comes before base.Configure, so no assembly is loaded or scanned for
			// a target of the wrong type.
			if (null == manager)
				throw new ConfigurationException("Expected {0}, got {1}", 
					typeof(ServiceAssemblyManager), configurable.GetType());

			base.Configure (configurable);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="configurable"></param>
		/// <param name="obj"></param>
		protected override void ConfigureFromObject(IConfigurable configurable, object obj)
		{
			ServiceAssemblyManager manager = configurable as ServiceAssemblyManager;
			if (null != manager)
			{
				IServiceAssemblyConfiguration svConfig = obj as IServiceAssemblyConfiguration;

				if( null != svConfig )
				{
					foreach (ServiceAssemblyConfig svcConfig in svConfig.GetAssemblies())
					{
						manager.Assemblies.Add(svcConfig);
					}
				}
			}
		}
	}
}
