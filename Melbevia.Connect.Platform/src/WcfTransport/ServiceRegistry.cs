using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Xml;
using Melbevia.Platform.Logging;


namespace Melbevia.Platform.WcfTransport
{
	/// <summary>
	/// This class provides support for the ServiceHost use cases.  It uses
	/// a simple xml based configuration format that specifies the assemblies
	/// to be loaded and the classes located within them.
	/// </summary>
	/// <remarks>
	/// Formatting of the xml:
	/// <para><code>
	/// &lt;Service>
	///		&lt;ServiceAssembly name="service.assembly.name"/>
	///		&lt;ServiceClass assembly="service.assembly.name" name="service.class.name/>
	/// &lt;/Service>
	/// </code></para>
	/// </remarks>
	public abstract class ServiceRegistry : IDisposable, IRegistry
	{
		#region fields

		/// <summary>
		/// ILogger
		/// </summary>
		protected ILogger _log = LoggingFactory.GetLogger();
		protected string _assemblyPath;
		protected ArrayList _whiteListedInterfaces = new ArrayList();

		#endregion fields

		public ServiceRegistry()
		{
		}

		#region properties
		public abstract ServiceAssemblyRegistryUsage RegistryUsage
		{
			get;
		}

		public string AssemblySearchPath
		{
			get{ return _assemblyPath; }
			set{ _assemblyPath = value; }
		}

		public string[] WhiteListInterfaces
		{
			get
			{
				string[] mcInterfaces = null;

				mcInterfaces = (string[])_whiteListedInterfaces.ToArray(typeof(string));

				return mcInterfaces;
			}
		}

		#endregion properties

		/// <summary>
		/// Performs the actual registration of a service class and interface.
		/// </summary>
		/// <param name="serviceClass"></param>
		/// <param name="serviceInterface"></param>
		public abstract void PerformServiceRegistration(Type serviceClass, Type serviceInterface);

		#region IRegistry Members

		public void RegisterAssemblies(ICollection assemblyNamesOrAssemblies)
		{
			foreach (Object o in assemblyNamesOrAssemblies)
			{
				if (o is string)
				{
					RegisterAssembly(o as string);
				}
				else if (o is Assembly)
				{
					RegisterAssembly(o as Assembly);
				}
				else
				{
					throw new InvalidOperationException(
						"Assembly names or assemblies must be passed in the collection.");
				}
			}
		}

		/// <summary>
		/// Registers the specified assembly, with a registry filter of
		/// All
		/// </summary>
		/// <param name="assemblyName"></param>
		public void RegisterAssembly(string assemblyName)
		{
			try
			{
				Assembly asm = LoadAssembly(assemblyName);
				RegisterAssembly(asm);
			}
			catch(Exception e)
			{
				string msg = string.Format("Unable to load assembly: {0}", assemblyName);
				_log.Error(msg);
				throw new InvalidOperationException(msg, e);
			}
		}

		public void RegisterAssembly(Assembly assembly)
		{
			RegisterAssembly(assembly, ServiceRegistryFilter.All);
		}

		/// <summary>
		/// Registers all "service" interfaces defined as the combination of
		//  the ServiceInterfaceAttribute attribute on the interface and a 
		//  specified ServiceRegistryFilter.
		/// </summary>
		/// <param name="assembly"></param>
		/// <param name="filter"></param>
		/// <returns></returns>
		public void RegisterAssembly(Assembly assembly, 
			ServiceRegistryFilter filter)
		{
			Type[] types = assembly.GetTypes();

			foreach (Type type in types)
			{
				ServiceInterfaceAttribute svcInterface = 
					(ServiceInterfaceAttribute) Attribute.GetCustomAttribute(
						type, typeof(ServiceInterfaceAttribute));

				if (null == svcInterface || !svcInterface.RequireExplicitRegistration)
				{
					if (type.IsInterface)
					{
						RegisterService(type, filter);
					}
					else
					{
						foreach (Type interfaceType in type.GetInterfaces())
						{
							ServiceInterfaceAttribute ifaceAttr = GetServiceInterfaceAttribute(interfaceType);
							if (null == ifaceAttr || !ifaceAttr.RequireExplicitRegistration)
							{
								RegisterSingleService(type, interfaceType, filter);
							}
						}
					}
				}
			}
		}

		public void RegisterAssembly(string assemblyName, 
			ServiceRegistryFilter filter)
		{
			try
			{
				Assembly asm = LoadAssembly(assemblyName);
				RegisterAssembly(asm, filter);
			}
			catch(Exception e)
			{
				string msg = string.Format("Unable to load assembly: {0}", assemblyName);
				_log.Error(msg);
				throw new InvalidOperationException(msg, e);
			}
		}

		public void RegisterServices(ICollection serviceClasses)
		{
			foreach (Object o in serviceClasses)
			{
				if (o is Type)
				{
					RegisterService(o as Type);
				}
				else
				{
					throw new InvalidOperationException(
						"Service classes types must be passed in the collection.");
				}
			}
		}

		/// <summary>
		/// Register the specified service using the current active binding configuration
		/// </summary>
		/// <param name="serviceClass"></param>
		public void RegisterService(Type serviceClass)
		{
			if (serviceClass.IsInterface)
			{
				RegisterSingleService(null, serviceClass, ServiceRegistryFilter.All);
			}
			else
			{
				foreach (Type interfaceType in serviceClass.GetInterfaces())
				{
					RegisterSingleService(serviceClass, interfaceType, ServiceRegistryFilter.All);
				}
			}
		}

		public void RegisterService(Type serviceClass, ServiceRegistryFilter filter)
		{
			if (serviceClass.IsInterface)
			{
				RegisterSingleService(null, serviceClass, filter);
			}
			else
			{
				foreach (Type interfaceType in serviceClass.GetInterfaces())
				{
					RegisterSingleService(serviceClass, interfaceType, filter);
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="serviceClass"></param>
		/// <param name="serviceInterface"></param>
		public void RegisterService(Type serviceClass, Type serviceInterface)
		{
			RegisterSingleService(serviceClass, serviceInterface, ServiceRegistryFilter.All);
		}

		/// <summary>
		/// Uses the filters registration performed with this service registry
		/// to registry a single interface
		/// </summary>
		/// <param name="serviceInterface"></param>
		/// <param name="filter"></param>
		private void RegisterSingleService(Type serviceClass, Type selectedType, ServiceRegistryFilter filter)
		{
			ServiceInterfaceAttribute svcInfo =
				(ServiceInterfaceAttribute)Attribute.GetCustomAttribute(selectedType,
					typeof(ServiceInterfaceAttribute));

			bool allowRegistration;

			if (null != svcInfo)
			{
				allowRegistration = false;

				switch (filter)
				{
					case ServiceRegistryFilter.All:
						allowRegistration = true;
						break;

					case ServiceRegistryFilter.BroadcastOnly:
						allowRegistration = svcInfo.IsBroadcast;
						break;

					case ServiceRegistryFilter.MulticastOnly:
						allowRegistration = svcInfo.IsMulticast;
						break;

					default:
						allowRegistration = true;
						break;
				}

				if (allowRegistration)
				{
					if (serviceClass != null)
					{
						_log.Info("Registering service class {0} with interface {1}",
							serviceClass.Name, selectedType.Name);
					}
					else
					{
						_log.Info("Registering interface {0}", selectedType.Name);
					}
					PerformServiceRegistration(serviceClass, selectedType);
				}
			}

			//See if the service has a white list attribute
			object[] ifaceWLAttribs =
				selectedType.GetCustomAttributes(
					typeof(ServiceInterfaceWhiteListAttribute), true);

			if (null != ifaceWLAttribs)
			{
				if (ifaceWLAttribs.Length > 0)
				{
					//
					//Add the interface name to the white list
					//
					if (!_whiteListedInterfaces.Contains(selectedType.Name))
					{
						_whiteListedInterfaces.Add(selectedType.Name);
					}
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="assemblyName"></param>
		/// <param name="serviceClassName"></param>
		public void RegisterService(string assemblyName, string serviceClassName)
		{
			try
			{
				Assembly asm = LoadAssembly(assemblyName);
				RegisterService(asm.GetType(serviceClassName));
			}
			catch(Exception e)
			{
				string msg = 
					string.Format("Unable to load or register assembly and class: {0}: {1}", 
					assemblyName, serviceClassName);

				_log.Error(msg);

				throw new InvalidOperationException(msg, e);
			}
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Override in derived class if necessary
		/// </summary>
		public virtual void Dispose()
		{
		}

		#endregion IDisposable Members

		#region Registration Support Functions

		/// <summary>
		/// A convenience function that processes registrations from a set of 
		/// well-defined xml that defines two types of registrations:
		/// <code>
		/// &lt;Services&gt;&lt;![CDATA[
		///		&lt;ServiceAssembly name="Assembly.name" /&gt;
		///		&lt;ServiceClass assembly="Assembly.name" name="class.name" /&gt;
		/// ]]&gt;&lt;/Services&gt;
		/// </code>
		/// </summary>
		/// <param name="element"></param>
		public void RegisterConfiguredServices (XmlElement element)
		{
			_log.Info("Registering services.");

			if (element == null)
			{
				_log.Error("No services configured");
				return;
			}

			try
			{
				foreach (XmlElement serviceElement in element.SelectNodes("./ServiceAssembly"))
				{
					string assemblyName = serviceElement.GetAttribute("name");
					try
					{
						_log.Info("Registering service assembly {0}", assemblyName);
						RegisterAssembly(assemblyName);
					}
					catch(Exception e)
					{
						_log.Error("Failed to register service assembly {0}: {1}",
							assemblyName, e);
					}
				}

				foreach (XmlElement serviceElement in element.SelectNodes("./ServiceClass"))
				{
					string assemblyName = serviceElement.GetAttribute("assembly");
					string className = serviceElement.GetAttribute("name");
					try
					{
						_log.Info("Registering service class {0}:{1}",
							assemblyName, className);
						RegisterService(assemblyName, className);
					}
					catch(Exception e)
					{
						_log.Error("Failed to register service class {0}:{1}: {2}",
							assemblyName, className, e);
					}
				}
			}
			catch(XmlException xe)
			{
				_log.Error("Invalid service config XML: {0}", xe);
			}
		}


		/// <summary>
		/// Attempts to load an assembly from the AssemblySearchPath, if it has been set,
		/// or loads it from the fusion path otherwhise.
		/// </summary>
		/// <param name="assemblyName"></param>
		/// <returns></returns>
		protected virtual Assembly LoadAssembly(string assemblyName)
		{
			Assembly asmLocation = null;
			
			if (AssemblySearchPath != null)
			{
				AssemblyName asmName = new AssemblyName(assemblyName);
				string asmFullPath = Path.Combine(AssemblySearchPath, asmName.Name);
				asmFullPath += ".dll";
				asmLocation = Assembly.LoadFrom(asmFullPath);
			}
			else
			{
				asmLocation = Assembly.Load(assemblyName);
			}

			return asmLocation;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="serviceInterface"></param>
		/// <returns></returns>
		protected virtual ServiceInterfaceAttribute 
			GetServiceInterfaceAttribute(Type serviceInterface)
		{
			ServiceInterfaceAttribute svcInfo = (ServiceInterfaceAttribute)
				Attribute.GetCustomAttribute(serviceInterface,
					typeof(ServiceInterfaceAttribute));

			return svcInfo;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="serviceType"></param>
		/// <returns></returns>
		protected virtual bool HasIgnoreServiceAttribute(Type serviceType)
		{
			bool svcIgnore = false;

			if (serviceType != null)
			{
				object objAtt = Attribute.GetCustomAttribute(serviceType,
					typeof(IgnoreServiceInterfaceAttribute));

				svcIgnore = (null != objAtt);
			}

			return svcIgnore;
		}

		/// <summary>
		/// Helper method to get a binding of the specified type		
		/// Binding uses the default config or a named config specified in the configured WcfService
		/// </summary>
		/// <param name="type"></param>
		/// <param name="configName"></param>
		/// <returns></returns>
		protected virtual Binding GetBinding(Type type, string configName)
		{
			Binding b = null;

			if (configName.Length == 0)
			{
				ConstructorInfo bindingCtor = type.GetConstructor(Type.EmptyTypes);

				if (bindingCtor == null)
				{
					_log.Error("Error in GetBinding. Unable to get constructor for binding {0}", type.Name);
					return null;
				}
				b = bindingCtor.Invoke(null) as Binding;
			}
			else
			{
				ConstructorInfo bindingCtor = type.GetConstructor(new Type[] {typeof(string)});
				if (bindingCtor == null)
				{
					_log.Error("Error in GetBinding. Unable to get parameter constructor for binding {0}", type.Name);
					return null;
				}
				b = bindingCtor.Invoke(new object[] {configName}) as Binding;
			}

			return b;
		}

		/// <summary>
		/// Returns the base port for the specified configured port for a given
		/// scheme (security).
		/// </summary>
		/// <param name="scheme"></param>
		/// <param name="basePort"></param>
		/// <returns></returns>
		protected virtual int GetAdjustedPortForScheme(string scheme, int basePort)
		{
			return UriResolver.GetAdjustedPortForScheme(scheme, basePort);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="commObject"></param>
		/// <returns></returns>
		protected virtual IAsyncResult CloseCommunicationObject(
			CommunicationObject commObject)
		{
			IAsyncResult rslt = null;
			TimeSpan tsCloseTimeout = new TimeSpan(0,0,3);

			try
			{
				rslt = commObject.BeginClose(tsCloseTimeout,
					new AsyncCallback(CloseCommunicationObjectCompleted),
					commObject);
			}
			catch(System.ServiceModel.CommunicationException)
			{
				commObject.Abort();
			}
			catch(System.TimeoutException)
			{
				commObject.Abort();
			}
			catch (Exception ex)
			{
				commObject.Abort();
				_log.Error("Exception in CloseCommunicationObject: {0}", ex.Message);
			}
			return rslt;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="ar"></param>
		protected virtual void CloseCommunicationObjectCompleted(IAsyncResult ar)
		{
			try
			{
				// the appropriate ar can sometimes be null, most likely due to race conditions.

				if (null != ar)
				{
					((CommunicationObject)ar.AsyncState).EndClose(ar);
				}
			}
			catch(System.ServiceModel.CommunicationException)
			{
				((CommunicationObject)ar.AsyncState).Abort();
			}
			catch(System.TimeoutException)
			{
				((CommunicationObject)ar.AsyncState).Abort();
			}
			catch(Exception ex)
			{
				((CommunicationObject)ar.AsyncState).Abort();
				_log.Error("Exception in CloseCommunicationObjectCompleted: {0}", ex.Message);
			}
		}
		#endregion
	}
}
