/*
 * Hosts WCF services on a base URI built from a transport scheme, host and port. A ServiceHost is
 * created and opened at once for each registered service class and contract pair. The constructor
 * caches named service behaviors from the executable's system.serviceModel configuration, and
 * AddServiceBehavior adds named behavior lists from code; both are looked up while a host is
 * built, so they must be registered before the services that name them. Singleton contracts and
 * local services share one object per concrete type in _singletonServices, which
 * FinalInitialization and Dispose walk. The query methods scan the endpoints of hosts that opened.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;

using Melbevia.Platform.Configuration;
using Melbevia.Platform.Logging;
using Melbevia.Platform.Runtime;

namespace Melbevia.Platform.WcfTransport.Server
{
	public class WcfServiceRegistry : ServiceRegistry, IServiceRegistry, IInitializable
	{
		/// <summary>
		/// Base address fixed by the constructor; addresses that are not set in appSettings are
		/// derived from it.
		/// </summary>
		private Uri _serviceUri;
		/// <summary>
		/// Holds only hosts whose Open succeeded, in registration order; StopServices locks this
		/// list while closing them.
		/// </summary>
		private List<ServiceHost> _services = new List<ServiceHost>();
		/// <summary>
		/// Keyed by concrete service type, so two contracts implemented by the same class share one
		/// object and one record.
		/// </summary>
		private Dictionary<Type, SingletonService> _singletonServices = new Dictionary<Type, SingletonService>();
		/// <summary>
		/// Behavior elements from the config file, keyed by name; on a duplicate name the first
		/// element read is kept.
		/// </summary>
		private Dictionary<string, ServiceBehaviorElement> _serviceBehaviorElements = new Dictionary<string, ServiceBehaviorElement>();
		private Dictionary<string, ServiceBehaviorList> _serviceBehaviors = new Dictionary<string, ServiceBehaviorList>();

		public WcfServiceRegistry(string transportScheme, string hostAddress, int port)
		{
			_log = LoggingFactory.GetLogger("WcfServiceRegistry");

			_serviceUri = UriResolver.ResolveUri(transportScheme, hostAddress, port);
			_log.Info("Registering services on {0}", _serviceUri);
			// If the section group is not a ServiceModelSectionGroup, nothing is cached, and any
			// config-named behavior is later reported as not provided.
			System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
			if (config != null)
			{
				ConfigurationSectionGroup sectionGroup = config.GetSectionGroup("system.serviceModel");
				if (sectionGroup is ServiceModelSectionGroup)
				{
					ServiceModelSectionGroup serviceSectionGroup = sectionGroup as ServiceModelSectionGroup;
					foreach (ServiceBehaviorElement element in serviceSectionGroup.Behaviors.ServiceBehaviors)
					{
						if (!_serviceBehaviorElements.ContainsKey(element.Name))
						{
							_serviceBehaviorElements.Add(element.Name, element);
						}
					}
				}
			}
		}

		#region IDisposable Members

		public override void Dispose()
		{
			base.Dispose();
			// Hosts are closed and awaited before the singleton objects are disposed, so no open
			// host still dispatches to a disposed object.
			StopServices();

			foreach (SingletonService singleton in _singletonServices.Values)
			{
				// Objects passed to RegisterLocalServices have AllowDisposal false and are left
				// for their owner to dispose.
				if (singleton.AllowDisposal)
				{
					IDisposable disposeable = singleton.ServiceObject as IDisposable;
					if (disposeable != null)
					{
						disposeable.Dispose();
					}
				}
			}
			SubscriptionManager.Instance.Dispose();
			_singletonServices.Clear();
		}

		#endregion

		#region IInitializable Members

		/// <summary>
		/// Forwards the call only to singleton and local service objects that implement
		/// IInitializable; per-call instances that WCF creates itself are not reached.
		/// </summary>
		public void FinalInitialization()
		{
			foreach (SingletonService singleton in _singletonServices.Values)
			{
				IInitializable initializable = singleton.ServiceObject as IInitializable;
				if (initializable != null)
				{
					initializable.FinalInitialization();
				}
			}
		}

		#endregion

		public override ServiceAssemblyRegistryUsage RegistryUsage
		{
			get
			{
				return ServiceAssemblyRegistryUsage.ServerRegistry;
			}
		}

		public int ServiceCount
		{
			get
			{
				return _services.Count;
			}
		}

		public Uri ServiceUri
		{
			get
			{
				return _serviceUri;
			}
		}

		/// <summary>
		/// The key is the concrete class, not the contract interface; an unregistered type yields
		/// null.
		/// </summary>
		public object GetSingletonService(Type serviceType)
		{
			object serviceObject = null;

			if (_singletonServices.ContainsKey(serviceType))
			{
				serviceObject = _singletonServices[serviceType].ServiceObject;
			}
			return serviceObject;
		}

		/// <summary>
		/// Compares against each endpoint's contract full name; the break leaves only the inner
		/// loop, but result stays true once set.
		/// </summary>
		public bool IsServiceSupported(string fullServiceName)
		{
			bool result = false;

			foreach (ServiceHost service in _services)
			{
				foreach (ServiceEndpoint endpoint in service.Description.Endpoints)
				{
					if (endpoint.Contract.ContractType.FullName == fullServiceName)
					{
						result = true;
						break;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Because the break exits only the inner loop, the outer loop keeps scanning, so the
		/// result describes the last host in registration order with a matching endpoint; null if
		/// none match.
		/// </summary>
		public SupportedService GetSupportedService(string fullServiceName)
		{
			SupportedService result = null;

			foreach (ServiceHost service in _services)
			{
				foreach (ServiceEndpoint endpoint in service.Description.Endpoints)
				{
					if (endpoint.Contract.ContractType.FullName == fullServiceName)
					{
						result = new SupportedService(endpoint.Address.Uri, 
							endpoint.Contract.ContractType.FullName, 
							endpoint.Contract.ContractType.AssemblyQualifiedName);
						break;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// One entry per endpoint of every opened host.
		/// </summary>
		public IList<SupportedService> GetSupportedServices()
		{
			IList<SupportedService> result = new List<SupportedService>();

			foreach (ServiceHost service in _services)
			{
				foreach (ServiceEndpoint endpoint in service.Description.Endpoints)
				{
                    result.Add(new SupportedService(endpoint.Address.Uri,
	                    endpoint.Contract.ContractType.FullName,
	                    endpoint.Contract.ContractType.AssemblyQualifiedName));
				}
			}
			return result;
		}

		public override void PerformServiceRegistration(Type serviceClass, Type serviceInterface)
		{
            // Ordinary registrations honour the ignore attribute and become singletons only when
            // the interface attribute asks for it.
            AddService(serviceClass, serviceInterface, false);
		}

		private void AddService(Type serviceType, Type serviceInterface, bool isLocalFailOverService)
		{
			try
			{
				// Null types are skipped silently rather than logged.
				if (serviceType == null || serviceInterface == null)
				{
					return;
				}

				ServiceInterfaceAttribute interfaceAttribute = GetServiceInterfaceAttribute(serviceInterface);
				if (interfaceAttribute == null)
				{
					_log.Error("Error in AddService. {0} does not contain ServiceInterfaceAttribute", serviceInterface.Name);
					return;
				}
				// Callback contracts are implemented by clients, so no host is created for them.
				if (interfaceAttribute.IsCallback)
				{
					return;
				}
                // Local services bypass the ignore check, since the caller supplied them
                // explicitly.
                if (!isLocalFailOverService && HasIgnoreServiceAttribute(serviceType))
                {
                    return;
                }

				Binding binding = null;
				if (interfaceAttribute.BindingType == null)
				{
					_log.Error("Error in AddService. {0} does not define a BindingType", serviceInterface.Name);
					return;
				}

				Uri address = null;

				//Check for App.Config address mapping
				string newAddress = System.Configuration.ConfigurationManager.AppSettings[serviceInterface.FullName];
				// The override key is the contract's full name, then the same name with ".Service"
				// appended; for contract A.IFoo the keys are "A.IFoo" and then "A.IFoo.Service".
				if (newAddress == null)
				{
					newAddress = System.Configuration.ConfigurationManager.AppSettings[serviceInterface.FullName + ".Service"];
				}

				if (newAddress != null)
				{
					//Strip off any base address from newAddress
					UriBuilder newAddressBuilder = new UriBuilder(newAddress);
					// Only scheme, host and port are taken from the setting; any path it carries
					// is dropped, and the contract's full name is resolved relative to the
					// resolved base.
					address = new Uri(UriResolver.ResolveUri(newAddressBuilder.Scheme, newAddressBuilder.Host, newAddressBuilder.Port), serviceInterface.FullName);
				}
				else
				{
					//Construct a new address
					UriBuilder builder = new UriBuilder(_serviceUri);
					// The contract's default scheme replaces the base URI's scheme, and the port
					// is adjusted for it, while the host stays as configured.
					builder.Scheme = interfaceAttribute.DefaultScheme;
					builder.Port = GetAdjustedPortForScheme(builder.Scheme, builder.Port);
					address = new Uri(builder.Uri, serviceInterface.FullName);
				}
                // Broadcast contracts keep host, port and path but switch to the soap.udp scheme.
                if (interfaceAttribute.IsBroadcast)
                {
					UriBuilder builder = new UriBuilder(address);
					builder.Scheme = "soap.udp";
					address = builder.Uri;
                }
				ServiceHost service = null;
                // Local services are always hosted as singletons so the host serves the object the
                // caller passed in.
                if (interfaceAttribute.IsSingleton || isLocalFailOverService)
				{
					//Only one instance can be created for the entire service in singleton
					service = CreateSingletonService(serviceType, address);
				}
				else
				{
					service = new ServiceHost(serviceType, address);
				}

				// A binding that cannot be built aborts registration with an exception, which the
				// catch below logs and rethrows.
				binding = GetBinding(interfaceAttribute.BindingType, interfaceAttribute.BindingConfigName);
				if (binding == null)
				{
					string errMsg = string.Format("Unable to create binding for {0}", serviceInterface.Name);
					_log.Error(errMsg);
					throw new NullReferenceException(errMsg);
				}
				// Mono's HttpListener listens on every address for a wildcard host: listen on the configured host only
				CustomBinding exactHost = new CustomBinding(binding);
				// Type.GetType("Mono.Runtime") is non-null only when running on Mono; elsewhere,
				// or without an HTTP transport, the original binding is kept and the CustomBinding
				// copy is discarded.
				if (Type.GetType("Mono.Runtime") != null && exactHost.Elements.Find<HttpTransportBindingElement>() != null)
				{
					exactHost.Elements.Find<HttpTransportBindingElement>().HostNameComparisonMode = HostNameComparisonMode.Exact;
					binding = exactHost;
				}

				// The endpoint listens at the same address passed to the host as its base address.
				service.AddServiceEndpoint(serviceInterface, binding, address);

				// Behaviors must be in the description before Open, because WCF applies them while
				// opening and ignores later changes.
				AddServiceBehaviors(interfaceAttribute, service, binding);

				// A host is recorded only after Open succeeds, so a failed host is neither queried
				// nor stopped later.
				service.Open();
				_services.Add(service);
				// Endpoints[0] is the endpoint added above; each host built here has exactly that
				// one.
				_log.Info("Registered Service:{0} Uri:{1} Contract:{2} Binding:{3} Config:{4} Open:{5} Send:{6} Receive:{7} Close:{8}",
							service.Description.Name,
							service.Description.Endpoints[0].ListenUri,
							service.Description.Endpoints[0].Contract.ContractType.Name,
							service.Description.Endpoints[0].Binding.GetType().Name,
							interfaceAttribute.BindingConfigName,
							service.Description.Endpoints[0].Binding.OpenTimeout,
							service.Description.Endpoints[0].Binding.SendTimeout,
							service.Description.Endpoints[0].Binding.ReceiveTimeout,
							service.Description.Endpoints[0].Binding.CloseTimeout);
			}
			catch (Exception ex)
			{
				_log.Error("Exception in AddService: {0}: {1}", serviceType.ToString(), ex.Message);
				throw ex;
			}
		}

		private void AddServiceBehaviors(ServiceInterfaceAttribute attribute, ServiceHost service, Binding binding)
		{
            // With no behavior name, only the session and metadata behaviors below are considered.
            if (!string.IsNullOrEmpty(attribute.ServiceBehaviorConfigName))
            {
                bool found = false;
                // A config-file behavior takes precedence over a code-supplied list registered
                // under the same name.
                if (_serviceBehaviorElements.ContainsKey(attribute.ServiceBehaviorConfigName))
                {
                    found = true;
                    _log.Info("Adding Service behavior {0} to {1}", attribute.ServiceBehaviorConfigName, service.Description.Name);
                    ServiceBehaviorElement behaviorElement = _serviceBehaviorElements[attribute.ServiceBehaviorConfigName];
                    foreach (BehaviorExtensionElement element in behaviorElement)
                    {
                        // Extension elements whose behavior type lacks a public parameterless
                        // constructor are skipped.
                        System.Reflection.ConstructorInfo ctor = element.BehaviorType.GetConstructor(new Type[] { });
                        if (ctor != null)
                        {
                            // CreateBehavior is not public on BehaviorExtensionElement, so it is
                            // reached by reflection; an element that produces something other than
                            // an IServiceBehavior yields null here.
                            IServiceBehavior behavior = element.GetType().GetMethod("CreateBehavior", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(element, null) as IServiceBehavior;
                            // Throttling limits are copied from the element onto the created
                            // behavior explicitly.
                            if (element is ServiceThrottlingElement && behavior is ServiceThrottlingBehavior)
                            {
                                (behavior as ServiceThrottlingBehavior).MaxConcurrentCalls = (element as ServiceThrottlingElement).MaxConcurrentCalls;
                                (behavior as ServiceThrottlingBehavior).MaxConcurrentInstances = (element as ServiceThrottlingElement).MaxConcurrentInstances;
                                (behavior as ServiceThrottlingBehavior).MaxConcurrentSessions = (element as ServiceThrottlingElement).MaxConcurrentSessions;
                            }

                            // ServiceHost already holds a default ServiceDebugBehavior (and authorization
                            // behavior); the configured one replaces it, as in the branch below.
                            if (behavior != null && service.Description.Behaviors.Contains(behavior.GetType()))
                            {
                                service.Description.Behaviors.Remove(behavior.GetType());
                            }
                            service.Description.Behaviors.Add(behavior);
                        }
                    }
                    _log.Info("ServiceBehavior {0} added to {1}", attribute.ServiceBehaviorConfigName, service.Description.Name);
                }
                else if (_serviceBehaviors.ContainsKey(attribute.ServiceBehaviorConfigName))
                {
                    found = true;
                    _log.Info("Adding Service behavior {0} to {1}", attribute.ServiceBehaviorConfigName, service.Description.Name);
                    ServiceBehaviorList list = _serviceBehaviors[attribute.ServiceBehaviorConfigName];
                    foreach (IServiceBehavior behavior in list)
                    {
                        // The behaviors collection allows one entry per type and throws on a
                        // second Add of the same type, so an existing one is removed first; within
                        // one list, the last behavior of a type wins.
                        if (service.Description.Behaviors.Contains(behavior.GetType()))
                        {
                            service.Description.Behaviors.Remove(behavior.GetType());
                        }
                        service.Description.Behaviors.Add(behavior);
                    }
                }

                // A missing behavior is only warned about; the host still opens without it.
                if (!found)
                {
                    _log.Warn("Service behavior {0} required by {1} but not provided", attribute.ServiceBehaviorConfigName, service.Description.Name);
                }
            }

            // Only non-broadcast hosts receive the session behavior.
            if (!attribute.IsBroadcast)
            {
                service.Description.Behaviors.Add(new ServerSessionBehavior());
            }

            //Only include metadata for http connections
            if (attribute.ExposeMetadata && binding.Scheme == "http" && !service.Description.Behaviors.Contains(typeof(ServiceMetadataBehavior)))
            {
                //This allows a WSDL to be retrieved if the service is hosted over http
                ServiceMetadataBehavior metadataBehavior = new ServiceMetadataBehavior();
                // With no HttpGetUrl set, metadata is served at the host's HTTP base address.
                metadataBehavior.HttpGetEnabled = true;
                service.Description.Behaviors.Add(metadataBehavior);
            }
		}

		/// <summary>
		/// Reuses the object already registered for the type, for example by RegisterLocalServices;
		/// otherwise builds one with the parameterless constructor and returns null if there is
		/// none.
		/// </summary>
		private ServiceHost CreateSingletonService(Type serviceType, Uri address)
		{
			ServiceHost service = null;
			object serviceObject = null;
			if (_singletonServices.ContainsKey(serviceType))
			{
				serviceObject = _singletonServices[serviceType].ServiceObject;
			}
			else
			{
				//Only the default constructor is used to create the service object
				System.Reflection.ConstructorInfo ctor = serviceType.GetConstructor(new Type[] { });
				if (ctor != null)
				{
					serviceObject = ctor.Invoke(new object[] { });
					SingletonService singleton = new SingletonService();
					singleton.ServiceObject = serviceObject;
					_singletonServices.Add(serviceType, singleton);
				}
			}

			if (serviceObject != null)
			{
			    // WCF accepts a service instance here only if the class is marked
			    // InstanceContextMode.Single; otherwise opening the host fails.
			    service = new ServiceHost(serviceObject, new Uri[] { address });
			}

			return service;
		}

		/// <summary>
		/// Two passes: the first records every object by concrete type so that
		/// CreateSingletonService reuses it instead of constructing a new one, and the second hosts
		/// each contract; if IA and IB map to the same object, one record and two hosts result.
		/// </summary>
		public void RegisterLocalServices(IDictionary<Type, object> localServices)
		{
			foreach (KeyValuePair<Type, object> kvp in localServices)
			{
				Type concreteType = kvp.Value.GetType();
				// When two entries have the same concrete type, the first object is kept and both
				// contracts are served by it.
				if (!_singletonServices.ContainsKey(concreteType))
				{
					SingletonService singleton = new SingletonService();
					singleton.ServiceObject = kvp.Value;
					//Local services may be referenced after disposal since
					//they are not registered
					singleton.AllowDisposal = false;
					_singletonServices.Add(concreteType, singleton);
				}
			}

			foreach (KeyValuePair<Type, object> kvp in localServices)
			{
				Type concreteType = kvp.Value.GetType();
				AddService(concreteType, kvp.Key, true);
			}
		}

        /// <summary>
        /// Lists accumulate per name and are read when a service is added, so calls must precede
        /// the registrations that use the name.
        /// </summary>
        public void AddServiceBehavior(string behaviorConfigName, IServiceBehavior behavior)
        {
            if (!_serviceBehaviors.ContainsKey(behaviorConfigName))
            {
                _serviceBehaviors.Add(behaviorConfigName, new ServiceBehaviorList());
            }
            _serviceBehaviors[behaviorConfigName].Add(behavior);
        }

		private void StopServices()
		{
			List<IAsyncResult> list = new List<IAsyncResult>();
			bool lockCheck = false;
			try
			{
				// The lock is held through the whole wait below, not just while closes are
				// started.
				Monitor.Enter(_services, ref lockCheck);
				foreach (ServiceHost service in _services)
				{
                    // Hosts already closed are skipped; hosts in any other state, including
                    // faulted, are closed.
                    if (service.State != CommunicationState.Closed)
					{
						try
						{
							foreach (ChannelDispatcher dispatcher in service.ChannelDispatchers)
							{
								try
								{
									// Dispatchers are closed asynchronously ahead of their host; a
									// failure on one aborts only that dispatcher, and the others
									// continue.
									list.Add(CloseCommunicationObject(dispatcher));
								}
								catch (Exception ex)
								{
									dispatcher.Abort();
									_log.Error("Exception closing ChannelDispatcher: {0}: {1}", service.Description, ex.Message);
								}
							}
							list.Add(CloseCommunicationObject(service));
						}
						catch (Exception ex)
						{
							// If closing fails, the host is aborted so shutdown can still proceed
							// to the next host.
							service.Abort();
							_log.Error("Exception closing ServiceHost: {0}: {1}", service.Description, ex.Message);
						}
					}
				}
				// Starting at 1 enters the loop; each pass waits up to 500 ms on every incomplete
				// close and repeats until a pass finds none, with no overall timeout.
				int waiting = 1;
				while (waiting > 0)
				{
					waiting = 0;
					foreach (IAsyncResult result in list)
					{
						if (result != null && !result.IsCompleted)
						{
							waiting++;
							result.AsyncWaitHandle.WaitOne(500, false);
						}
					}
				}
			}
			finally
			{
				if (lockCheck)
				{
					Monitor.Exit(_services);
				}
			}
		}

		private class ServiceBehaviorList : List<IServiceBehavior>
		{
		}

		/// <summary>
		/// AllowDisposal defaults to true; only local services set it to false.
		/// </summary>
		private class SingletonService
		{
			public object ServiceObject;
			public bool AllowDisposal = true;
		}
	}
}
