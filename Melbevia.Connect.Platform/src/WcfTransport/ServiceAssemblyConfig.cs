namespace Melbevia.Platform.WcfTransport
{
	/// <summary>
	/// Configuration information required by the WCFTransport
	/// for a given assembly--what is its deployment, usage,
	/// and what filters apply.
	/// </summary>
	public class ServiceAssemblyConfig
	{
		private string _assemblyName;
		private ServiceAssemblyDeploymentLocation _location;
		private ServiceAssemblyRegistryUsage _usage;
		private ServiceRegistryFilter[] _filters;

		/// <summary>
		/// Default ctor
		/// </summary>
		public ServiceAssemblyConfig()
		{
		}

		/// <summary>
		/// Full ctor
		/// </summary>
		/// <param name="assemblyName">name of the assembly</param>
		/// <param name="location">where does the assembly live?</param>
		/// <param name="usage">what's this assembly's purpose?</param>
		/// <param name="filters">filters for the assembly</param>
		public ServiceAssemblyConfig( 
			string assemblyName,
			ServiceAssemblyDeploymentLocation location,
			ServiceAssemblyRegistryUsage usage,
			params ServiceRegistryFilter[] filters)
		{
			_assemblyName = assemblyName;
			_location = location;
			_usage = usage;
			_filters = filters;
		}

		/// <summary>
		/// Name of the assembly
		/// </summary>
		public string AssemblyName
		{
			get
			{
				return _assemblyName;
			}
			set
			{
				_assemblyName = value;
			}
		}

		/// <summary>
		/// Where does the assembly live?
		/// </summary>
		public ServiceAssemblyDeploymentLocation Location
		{
			get
			{
				return _location;
			}
			set
			{
				_location = value;
			}
		}

		/// <summary>
		/// What does the assembly provide?
		/// </summary>
		public ServiceAssemblyRegistryUsage Usage
		{
			get
			{
				return _usage;
			}
			set
			{
				_usage = value;
			}
		}

		/// <summary>
		/// What are the filters for the assembly
		/// </summary>
		public ServiceRegistryFilter[] Filters
		{
			get
			{
				return _filters;
			}
			set
			{
				_filters = value;
			}
		}
	}
}
