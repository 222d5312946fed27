/*
 * Keeps, per registry, a map from service interface type to a ServiceActivator that wraps a WCF
 * channel factory, which is built by reflection from the interface's ServiceInterfaceAttribute, a
 * binding, and an address taken from appSettings or derived from BaseAddress. Endpoint behaviors
 * and identities are looked up by config name only while an activator is created, so they must be
 * added before registration fills the map. InvokeService runs a caller's delegate against the
 * activator's proxy. On a communication or timeout failure it marks every activator on the same
 * host and port as in doubt, raises InvokeServiceExceptionRaised and, when allowed, reruns the
 * delegate against a shared local fail-over object. Later calls to an in-doubt interface go
 * straight to that object or throw ServiceInDoubtException, and Dispose closes all channels in
 * parallel and disposes the fail-over objects.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Reflection;
using Melbevia.Platform.Logging;
using Melbevia.Platform.Runtime;

namespace Melbevia.Platform.WcfTransport.Client
{
    /// <summary>
    /// WCF implementation of Client Registry
    /// </summary>
    public class WcfClientRegistry : ServiceRegistry,
        IInitializable
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        private WcfClientRegistry()
        {
            // Every constructor chains here, so the logger is set before any other member can use
            // it.
            _log = LoggingFactory.GetLogger("WcfClientRegistry");
        }

        /// <summary>
        /// Context-based constructor
        /// </summary>
        /// <param name="contextName">Name of the context.</param>
        public WcfClientRegistry(string contextName)
            : this ()
        {
            // Stored so Dispose can remove this registry from the shared context table; the
            // singleton leaves it null because it is never placed in that table.
            _contextName = contextName;
        }

        /// <summary>
        /// Singleton property
        /// </summary>
        public static WcfClientRegistry Instance
        {
            get
            {
                // Created on first read and reused until ClearSingleton sets the field back to
                // null.
                lock (_instanceLock)
                {
                    if (_instance == null)
                    {
                        _instance = new WcfClientRegistry();
                    }
                    return _instance;
                }
            }
        }

        /// <summary>
        /// Context-based accessor method
        /// </summary>
        public WcfClientRegistry this [string contextName]
        {
            get
            {
                // The table is static, so every registry's indexer reads the same one; the lookup
                // and the add run under its lock, and a given name returns the same instance until
                // that instance is disposed.
                lock (_contextInstances)
                {
                    if (!_contextInstances.ContainsKey(contextName))
                    {
                        _contextInstances.Add(contextName, new WcfClientRegistry(contextName));
                    }

                    return _contextInstances[contextName];
                }
            }
        }

        /// <summary>
        /// Clears the singleton object
        /// </summary>
        public static void ClearSingleton()
        {
            // Disposing closes every channel and fail-over object of the singleton; the next read
            // of Instance builds a new registry with empty maps and the default base address.
            if (_instance != null)
            {
                _instance.Dispose();
            }

            _instance = null;
        }

        #region IDisposable Members

        /// <summary>
        /// Perfoms Dispose routine of the registry
        /// </summary>
        public override void Dispose()
        {
            // Base cleanup runs first, then this registry leaves the context table, so a later
            // indexer read with the same name creates a fresh registry.
            base.Dispose();

            if (_contextName != null)
            {
                lock (_contextInstances)
                {
                    _contextInstances.Remove(_contextName);
                }
            }

            // Fail-over objects are shared by type across this registry's activators, so each one
            // is disposed once here rather than once per interface.
            foreach (object localFailOverService in _localFailOverServices.Values)
            {
                IDisposable failOverService = localFailOverService as IDisposable;
                if (failOverService != null)
                {
                    failOverService.Dispose();
                }
            }
            _localFailOverServices.Clear();

            // Channel closing comes last and blocks until every close that was started has
            // completed.
            DisposeActivators();
        }

        #endregion

        #region IInitializable Members

        /// <summary>
        /// Performs final initialization
        /// </summary>
        public void FinalInitialization ()
        {
            // Forwards final initialization to each fail-over object that supports it; an object
            // shared by several interfaces gets the call once because the table is keyed by
            // concrete type.
            foreach (object localFailOverService in _localFailOverServices.Values)
            {
                IInitializable failOverService = localFailOverService as IInitializable;
                if (failOverService != null)
                {
                    failOverService.FinalInitialization();
                }
            }
        }

        #endregion

        /// <summary>
        /// Gets the RegistryUsage as ClientRegistry
        /// </summary>
        public override ServiceAssemblyRegistryUsage RegistryUsage
        {
            get
            {
                return ServiceAssemblyRegistryUsage.ClientRegistry;
            }
        }

        /// <summary>
        /// Get/sets the base address used for building service URI
        /// </summary>
        public Uri BaseAddress
        {
            get
            {
                return _baseAddress;
            }
            set
            {
                // Read only while activators are created, so it has to be set before registration;
                // activators already built keep the address they were given.
                _baseAddress = value;
                // Only the path part is logged, so with the default base the message reads "/"
                // whatever the host and port are.
                _log.Info("BaseAddress set to {0}", _baseAddress.AbsolutePath);
            }
        }

        /// <summary>
        /// Gets the number of Service ActivatorObjects
        /// </summary>
        public int ServiceActivatorCount
        {
            get
            {
                // Counts only registered activators; those returned by CreateNewActivator are
                // never added to the map.
                return _activators.Count;
            }
        }

        /// <summary>
        /// Gets/sets the disable local fail-over property
        /// </summary>
        public bool DisableLocalFailOverService
        {
            set
            {
                // When true, InvokeService ignores the in-doubt flag and calls the remote proxy,
                // and HandleServiceException rethrows instead of failing over;
                // LocalFailOverServiceOverride on an activator still forces the local path.
                _disableLocalFailOverService = value;
            }
            get
            {
                return _disableLocalFailOverService;
            }
        }

        /// <summary>
        /// Gets/sets the create local fail-over services property
        /// </summary>
        public bool CreateLocalFailOverServices
        {
            set
            {
                // Checked only inside CreateLocalFailOverServiceObject, so it has to be set before
                // registration; turning it off later leaves existing fail-over objects in use.
                _createLocalFailOverServices = value;
                _log.Warn("CreateLocalFailOverServices set to {0}", value);
            }
            get
            {
                return _createLocalFailOverServices;
            }
        }

        /// <summary>
        /// Gets/sets the mark the server in doublt during a communication exception property
        /// </summary>
        public bool MarkServerInDoubtOnCommException
        {
            set
            {
                // When false, communication and timeout failures leave every in-doubt flag
                // unchanged and raise no event, but fail-over still runs if it is allowed.
                _markServerInDoubtOnCommException = value;
            }
            get
            {
                return _markServerInDoubtOnCommException;
            }
        }

        /// <summary>
        /// Event raised for exceptions on the InvokeService call
        /// </summary>
        public event EventHandler<InvokeServiceExceptionEventArgs> InvokeServiceExceptionRaised;

        /// <summary>
        /// Gets a service activator for the provided interface type
        /// </summary>
        /// <param name="interfaceType">Interface type of the service</param>
        /// <returns>The activator, or null if none is registered</returns>
        public ServiceActivator GetActivator(Type interfaceType)
        {
            // Returns null rather than throwing for an unregistered interface; InvokeService turns
            // that null into an InvalidOperationException.
            ServiceActivator retVal = null;
            if (_activators.ContainsKey(interfaceType))
            {
                retVal = _activators[interfaceType];
            }
            return retVal;
        }

        /// <summary>
        /// Gets a service activator for the provided interface type
        /// </summary>
        /// <typeparam name="T">Interface type of the service</typeparam>
        /// <returns>The activator, or null if none is registered</returns>
        public GenericActivator<T> GetActivator<T>()
        {
            GenericActivator<T> retValue = null;
            if (_activators.ContainsKey(typeof(T)))
            {
                // The as-cast also gives null when the stored activator is not a
                // GenericActivator<T>, so a registered interface can still come back null here.
                retValue = _activators[typeof(T)] as GenericActivator<T>;
            }
            return retValue;
        }

        /// <summary>
        /// Gets a service activator for the provided interface type
        /// </summary>
        /// <typeparam name="T">Interface type of the service</typeparam>
        /// <returns>The activator, or null if none is registered</returns>
        public GenericDuplexActivator<T, Tc> GetActivator<T, Tc>()
        {
            GenericDuplexActivator<T, Tc> retValue = null;
            if (_activators.ContainsKey(typeof(T)))
            {
                // Tc must be the callback handler type the activator was built with, because
                // CreateDuplexActivator closes the generic over that type; any other Tc gives
                // null.
                retValue = _activators[typeof(T)] as GenericDuplexActivator<T, Tc>;
            }
            return retValue;
        }

        /// <summary>
        /// Client-side service registration logic
        /// </summary>
        /// <param name="serviceClass">Service class; null on the client side</param>
        /// <param name="serviceInterface">Service interface to register</param>
        public override void PerformServiceRegistration(Type serviceClass, Type serviceInterface)
        {
            // Only interfaces with no service class are handled. Null activators (no attribute,
            // callback contract, no binding type) are not stored, and Dictionary.Add throws if the
            // same interface is registered twice.
            if (serviceClass == null)
            {
                ServiceActivator activator = CreateServiceActivator(serviceInterface, null);
                if (activator != null)
                {
                    _activators.Add(serviceInterface, activator);
                }
            }
        }

        /// <summary>
        /// Dynamic creating of client activators for the given service point
        /// </summary>
        /// <typeparam name="T">Interface type of the service</typeparam>
        /// <param name="host">Host name</param>
        /// <param name="port">Port number</param>
        /// <returns>The new activator</returns>
        public GenericActivator<T> CreateNewActivator<T>(string host, int port)
        {
            // Builds a separate activator aimed at host and port that is returned but never
            // stored, so GetActivator and InvokeService keep using the registered one.
            GenericActivator<T> retVal = null;
            UriBuilder builder = new UriBuilder("http", host, port);

            // Use the existing service contract if this type exists
            Type serviceInterface = null;
            // The contract type comes from the registered activator, so T must already be
            // registered; otherwise serviceInterface stays null and CreateServiceActivator returns
            // null.
            if (_activators.ContainsKey(typeof(T)))
            {
                GenericActivator<T> sourceActivator = _activators[typeof(T)] as GenericActivator<T>;
                serviceInterface = sourceActivator.ServiceInterface;
            }

            ServiceActivator activator = CreateServiceActivator(serviceInterface, builder.Uri);
            if (activator != null)
            {
                retVal = activator as GenericActivator<T>;
            }
            return retVal;
        }

        /// <summary>
        /// Dynamic creating of client activators for the given service point
        /// </summary>
        /// <typeparam name="T">Interface type of the service</typeparam>
        /// <param name="host">Host name</param>
        /// <param name="port">Port number</param>
        /// <param name="path">Path on the host</param>
        /// <returns>The new activator</returns>
        public GenericActivator<T> CreateNewActivator<T>(string host, int port, string path)
        {
            GenericActivator<T> retVal = null;
            UriBuilder builder = new UriBuilder("http", host, port, path);

            // Use the existing service contract if this type exists
            Type serviceInterface = null;
            if (_activators.ContainsKey(typeof(T)))
            {
                GenericActivator<T> sourceActivator = _activators[typeof(T)] as GenericActivator<T>;
                serviceInterface = sourceActivator.ServiceInterface;
            }

            ServiceActivator activator = CreateServiceActivator(serviceInterface, builder.Uri);
            if (activator != null)
            {
                retVal = activator as GenericActivator<T>;
            }
            return retVal;
        }

        /// <summary>
        /// Dynamic creating of client activators for the given service point
        /// </summary>
        /// <typeparam name="T">Interface type of the service</typeparam>
        /// <param name="host">Host name</param>
        /// <param name="port">Port number</param>
        /// <returns>The new activator</returns>
        public GenericDuplexActivator<T, Tc> CreateNewActivator<T, Tc> (string host, int port)
        {
            GenericDuplexActivator<T, Tc> retVal = null;
            // Duplex variant: the new activator also gets its own callback object and, for
            // WSDualHttpBinding, the callback address cached for the target host.
            UriBuilder builder = new UriBuilder ("http", host, port);

            // Use the existing service contract if this type exists
            Type serviceInterface = null;
            if (_activators.ContainsKey (typeof (T)))
            {
                GenericDuplexActivator<T, Tc> sourceActivator = _activators[typeof (T)] as GenericDuplexActivator<T, Tc>;
                serviceInterface = sourceActivator.ServiceInterface;
            }

            ServiceActivator activator = CreateServiceActivator (serviceInterface, builder.Uri);
            if (activator != null)
            {
                retVal = activator as GenericDuplexActivator<T, Tc>;
            }
            return retVal;
        }

        /// <summary>
        /// Gets the local fail-over service objects
        /// </summary>
        public IDictionary<Type, object> GetLocalFailOverServiceObjects ()
        {
            // A fresh map is built on each call and keyed by interface, so a fail-over object
            // shared by several interfaces appears once per interface; Add cannot collide because
            // the activator keys are unique.
            Dictionary<Type, object> retVal = new Dictionary<Type, object> ();
            foreach (ServiceActivator activator in _activators.Values)
            {
                if (activator.LocalFailOverService != null)
                {
                    retVal.Add (activator.ServiceInterface, activator.LocalFailOverService);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Provides channel-based service invocation
        /// </summary>
        /// <typeparam name="T">Service class to invoke</typeparam>
        /// <param name="serviceMethodDelegate">Service delegate for service invocation</param>
        /// <returns>True if success, else false</returns>
        public bool InvokeService<T>(InvokeServiceDelegate<T> serviceMethodDelegate)
        {
            // Fail-over is allowed by default.
            return InvokeService(serviceMethodDelegate, true);
        }

        /// <summary>
        /// Provides channel-based service invocation
        /// </summary>
        /// <typeparam name="T">Service class to invoke</typeparam>
        /// <param name="serviceMethodDelegate">Service delegate for service invocation</param>
        /// <param name="allowFailover">True if allowing failover, else false</param>
        /// <returns>True if success, else false</returns>
        public bool InvokeService<T>(InvokeServiceDelegate<T> serviceMethodDelegate, bool allowFailover)
        {
            // Stays true for a remote call and becomes false whenever the delegate ran against a
            // fail-over object, which lets callers tell the two apart.
            bool retVal = true;
            GenericActivator<T> activator = null;
            try
            {
                // These checks throw inside the try, so they reach the general catch, where they
                // are logged and rethrown.
                if (serviceMethodDelegate == null)
                {
                    throw new System.InvalidOperationException(string.Format("Service Method delegate must not be null for interface {0}", typeof(T).Name));
                }
                activator = GetActivator<T>();
                if (activator == null)
                {
                    throw new System.InvalidOperationException(string.Format("Unable to retrieve activator for interface {0}", typeof(T).Name));
                }

                // Parsed as (in doubt and fail-over not disabled) or override. Example: an
                // in-doubt server with fail-over disabled still goes to the remote proxy, while
                // override set goes local even when the server is healthy.
                if (activator.ServerIsInDoubt && _disableLocalFailOverService == false || activator.LocalFailOverServiceOverride)
                {
                    // Without a fail-over object, or with allowFailover false, an in-doubt
                    // interface is not tried remotely at all; ServiceInDoubtException is thrown
                    // naming the endpoint.
                    if (allowFailover == true && activator.GetLocalFailOverService() != null)
                    {
                        retVal = InvokeFailOverService(serviceMethodDelegate, activator);
                    }
                    else
                    {
                        throw new ServiceInDoubtException(string.Format("Service {0} status is currently in doubt", (activator.GetEndpointUri()).ToString()));
                    }
                }
                else
                {
                    serviceMethodDelegate(activator.Proxy);
                }
            }
            catch (FaultException  transFault)
            {
                // Faults are replies from the service itself, so they never mark the server in
                // doubt or trigger fail-over. This catch must stay before the
                // CommunicationException one, because FaultException derives from it.
                _log.Error ("FaultException in InvokeService for interface {0}: {1}", typeof (T).Name, transFault.Message);

                throw transFault;
            }
            catch (CommunicationException commFault)
            {
                // Transport and channel failures go through HandleServiceException, which may mark
                // the host in doubt and rerun the delegate locally.
                _log.Error ("CommunicationException Exception in InvokeService for interface {0}: {1}", typeof (T).Name, commFault.Message);

                retVal = HandleServiceException(serviceMethodDelegate, activator, commFault, allowFailover);
            }
            catch (TimeoutException timeoutFault)
            {
                // Timeouts are treated the same way as communication failures.
                _log.Error ("TimeoutException Exception in InvokeService for interface {0}: {1}", typeof (T).Name, timeoutFault.Message);

                retVal = HandleServiceException(serviceMethodDelegate, activator, timeoutFault, allowFailover);
            }
            catch (Exception e)
            {
                // Every other exception, including the null-delegate and missing-activator checks,
                // is logged and rethrown without any in-doubt marking.
                _log.Error ("Unhandled Exception in InvokeService for interface {0}: {1}", typeof (T).Name, e.Message);

                throw e;
            }
            return retVal;
        }

        /// <summary>
        /// Provides exception handler for service invokation
        /// </summary>
        /// <typeparam name="T">Service interface type</typeparam>
        /// <param name="serviceMethodDelegate">Service delegate for service invocation</param>
        /// <param name="activator">Activator of the failing service</param>
        /// <param name="e">Exception that occurred</param>
        /// <param name="allowFailover">True if allowing failover, else false</param>
        /// <returns>Result of the fail-over invocation</returns>
        private bool HandleServiceException<T>(InvokeServiceDelegate<T> serviceMethodDelegate, GenericActivator<T> activator, Exception e, bool allowFailover)
        {
            // The host is marked only while this activator's flag is still clear. Because the
            // marking covers every activator on that host and port, the event fires once per
            // server until the flags are cleared again.
            bool retVal = true;

            if (_markServerInDoubtOnCommException && activator.ServerIsInDoubt == false)
            {
                // The endpoint host URI is reduced to the server's base URI, and
                // SetInDoubtForServer then marks every activator on that host and port, not only
                // this interface.
                Uri serverUri = UriResolver.GetBaseHostUriFromServiceUri (activator.GetEndpointHostUri ());

                SetInDoubtForServer(serverUri);
                // Handlers run after the flags are set, so they already see the in-doubt state for
                // the affected interfaces.
                if (InvokeServiceExceptionRaised != null)
                {
                    InvokeServiceExceptionEventArgs args = new InvokeServiceExceptionEventArgs(serverUri);
                    InvokeServiceExceptionRaised (this, args);
                }
            }

            // When no fail-over is available, the original exception is rethrown out of
            // InvokeService to its caller.
            if (allowFailover == true && activator.GetLocalFailOverService() != null && _disableLocalFailOverService == false)
            {
                retVal = InvokeFailOverService (serviceMethodDelegate, activator);
            }
            else
            {
                throw e;
            }

            return retVal;
        }

        /// <summary>
        /// Invokes the failover
        /// </summary>
        /// <typeparam name="T">Service interface type</typeparam>
        /// <param name="serviceMethodDelegate">Service delegate for service invocation</param>
        /// <param name="activator">Activator holding the local fail-over service</param>
        /// <returns>Always false</returns>
        private bool InvokeFailOverService<T>(InvokeServiceDelegate<T> serviceMethodDelegate, GenericActivator<T> activator)
        {
            // Always returns false, whether or not the delegate ran, so InvokeService reports
            // false for every local call.
            bool retVal = false;
            // The object is fetched again here rather than relying on the caller's earlier
            // non-null check.
            T failOverServiceObject = activator.GetLocalFailOverService();
            if (failOverServiceObject != null)
            {
                serviceMethodDelegate(failOverServiceObject);
            }

            return retVal;
        }

        /// <summary>
        /// Adds an endpoint behavior to the registry
        /// </summary>
        /// <param name="behaviorConfigName">Name of the Config file entry that specified the behavior</param>
        /// <param name="behavior">An IEndpointBehavior to add to the registry</param>
        public void AddEndpointBehavior(string behaviorConfigName, IEndpointBehavior behavior)
        {
            // Several behaviors can accumulate under one config name. They are applied only when
            // an activator is created, so they must be added before the interfaces that name them
            // are registered.
            if (_endpointBehaviors.ContainsKey(behaviorConfigName) == false)
            {
                _endpointBehaviors.Add(behaviorConfigName, new EndpointBehaviorList());
            }

            _endpointBehaviors[behaviorConfigName].Add(behavior);
        }

        /// <summary>
        /// Adds an endpoint identity to the registry
        /// </summary>
        /// <param name="identityConfigName">Name of the Config file entry that specified the identity</param>
        /// <param name="identity">An EndpointIdentity to add to the registry</param>
        public void AddEndpointIdentity(string identityConfigName, EndpointIdentity identity)
        {
            // The identity is read while the activator's address is built, so it has to be added
            // before registration to take effect.
            if (_endpointIdentities.ContainsKey(identityConfigName) == false)
            {
                _endpointIdentities.Add(identityConfigName, new EndpointIdentityList());
            }

            _endpointIdentities[identityConfigName].Add(identity);
        }

        /// <summary>
        /// Gets the Uri for the specified interface
        /// </summary>
        /// <param name="interfaceType">Interface for which to retrieve the Uri</param>
        /// <returns>A Uri for the endpoint supporting the specified interface</returns>
        public Uri GetEndpointUriForService(Type interfaceType)
        {
            // Null for an unregistered interface.
            Uri retVal = null;

            if (_activators.ContainsKey (interfaceType))
            {
                retVal = _activators[interfaceType].GetEndpointUri ();
            }

            return retVal;
        }

        /// <summary>
        /// Returns true if the specified interface is currently in doubt 
        /// </summary>
        /// <param name="interfaceType">Type of the interface</param>
        /// <returns>True if the host for the interface is in doubt</returns>
        public bool GetInDoubtForService(Type interfaceType)
        {
            // False both for a healthy interface and for one that is not registered.
            bool retVal = false;
            if (_activators.ContainsKey(interfaceType))
            {
                retVal = _activators[interfaceType].ServerIsInDoubt;
            }

            return retVal;
        }

        /// <summary>
        /// Determines if any service is in doubt
        /// </summary>
        /// <returns>TRUE if we cannot contact at least one butinness tier component</returns>
        public bool AreAnyServicesInDoubt()
        {
            bool retVal = false;

            foreach (ServiceActivator activator in _activators.Values)
            {
                if (activator.ServerIsInDoubt)
                {
                    // exclude certain in-doubt services
                    string inDoubtService = activator.ServiceInterface.Name;
                    // The comparison uses the interface's short Name, so an interface with one of
                    // these names in any namespace is excluded. Broadcast activators are excluded
                    // as well, and the first qualifying activator ends the scan.
                    if (inDoubtService != "IRegistryServices" &&
                        inDoubtService != "IDiscoveryService" &&
                        activator.IsBroadcast == false)
                    {
                        retVal = true;
                        break;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Determines if any service that can use a local older's service on a server is in doubt
        /// </summary>
        /// <returns>TRUE if there is at least one server that is in doubt</returns>
        public bool AreAnyMasterCapableServicesInDoubt()
        {
            bool retVal = false;

            foreach (ServiceActivator activator in _activators.Values)
            {
                // Same exclusions as AreAnyServicesInDoubt, limited to activators that actually
                // hold a fail-over object.
                if (activator.LocalFailOverService != null && activator.ServerIsInDoubt)
                {
                    // exclude certain in-doubt services
                    string inDoubtService = activator.ServiceInterface.Name;
                    if (inDoubtService != "IRegistryServices" &&
                        inDoubtService != "IDiscoveryService" &&
                        activator.IsBroadcast == false)
                    {
                        retVal = true;
                        break;
                    }
                }
            }

            return retVal;
        }
        /// <summary>
        /// Sets the Uri for the specified interface, useful for setting dynamically to point to a cluster node
        /// </summary>
        /// <param name="interfaceType">Interface for which to set the Uri</param>
        /// <param name="newUri">New endpoint</param>
        /// <returns>true if new endpoint exists</returns>
        public bool SetEndpointUriForService(Type interfaceType, Uri newUri)
        {
            bool retVal = false;

            // Returns false and changes nothing for an unregistered interface.
            if (_activators.ContainsKey(interfaceType))
            {
                _activators[interfaceType].SetEndpointUri (newUri);
                _log.Info("Set new endpoint Uri for {0} to {1}", interfaceType.Name, newUri);
                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// Marks the services hosted on the specified server as "in doubt"
        /// </summary>
        /// <param name="serverUri">Uri of the server</param>
        public void SetInDoubtForServer (Uri serverUri)
        {
            foreach (ServiceActivator activator in _activators.Values)
            {
                // A new builder is made for each activator, so the port adjustment for one
                // activator's scheme does not carry into the next comparison.
                UriBuilder serverUriBuilder = new UriBuilder (serverUri);
                UriBuilder activatorHostUriBuilder = new UriBuilder (activator.GetEndpointHostUri ());

                // The server port is adjusted for each activator's scheme before comparing, so one
                // server URI can match activators that use different schemes on that host;
                // UriResolver decides the adjusted value.
                serverUriBuilder.Port = UriResolver.GetAdjustedPortForScheme (activatorHostUriBuilder.Scheme, serverUriBuilder.Port);
                // Matches on host and port only, ignoring scheme and path; the host strings must
                // be equal, so a name and an address for the same machine do not match.
                if (serverUriBuilder.Host == activatorHostUriBuilder.Host &&
                    serverUriBuilder.Port == activatorHostUriBuilder.Port)
                {
                    activator.ServerIsInDoubt = true;

                    _log.Warn ("Service status is in doubt for {0}", activator.GetEndpointUri ());
                }
            }
        }

        /// <summary>
        /// Marks all services status in doubt
        /// </summary>
        public void SetInDoubtForAllServices()
        {
            // Marks every activator, including broadcast ones and the excluded names, without
            // raising InvokeServiceExceptionRaised.
            foreach (ServiceActivator activator in _activators.Values)
            {
                activator.ServerIsInDoubt = true;
            }
        }

        #region Worker Methods

        /// <summary>
        /// Returns null without throwing when the interface is null, lacks
        /// ServiceInterfaceAttribute, is a callback contract or names no binding type; anything
        /// that throws later is logged and rethrown to the registering caller.
        /// </summary>
        private ServiceActivator CreateServiceActivator(Type serviceInterface, Uri staticUri)
        {
            ServiceActivator newActivator = null;

            try
            {
                if (serviceInterface == null)
                {
                    return newActivator;
                }

                ServiceInterfaceAttribute interfaceAttribute = GetServiceInterfaceAttribute(serviceInterface);
                if (interfaceAttribute == null)
                {
                    _log.Error ("Error in AddServiceActivator. {0} does not contain ServiceInterfaceAttribute", serviceInterface.Name);
                    return newActivator;
                }

                // Callback contracts get no activator and are skipped without logging.
                if (interfaceAttribute.IsCallback)
                {
                    return newActivator;
                }

                // Get Binding
                Binding binding = null;
                if (interfaceAttribute.BindingType == null)
                {
                    _log.Error("Error in AddServiceActivator. {0} does not define a BindingType", serviceInterface.Name);
                    return newActivator;
                }
                binding = GetBinding(interfaceAttribute.BindingType, interfaceAttribute.BindingConfigName);

                // Get Address
                Uri serviceUri = null;
                // Address resolution order: appSettings keyed by the interface's full name, then
                // by full name plus ".Client". Only when both are missing is the address built
                // from the service name and either BaseAddress or the caller's static URI.
                string serviceUriString = ConfigurationManager.AppSettings[serviceInterface.FullName];
                if (serviceUriString == null)
                {
                    serviceUriString = ConfigurationManager.AppSettings[serviceInterface.FullName + ".Client"];
                }
                if (serviceUriString != null)
                {
                        UriBuilder serviceUriBuilder = new UriBuilder (serviceUriString);
                        // Only scheme, host and port of the configured value reach UriResolver, so
                        // any path in it is dropped. The full interface name is appended and the
                        // name override below does not apply.
                        serviceUri = new Uri (UriResolver.ResolveUri(serviceUriBuilder.Scheme, serviceUriBuilder.Host, serviceUriBuilder.Port), serviceInterface.FullName);
                }
                else
                {
                    string serviceName = serviceInterface.FullName;
                    // The override changes only the final part of the address; the contract still
                    // comes from the interface type.
                    string serviceNameOverride = ConfigurationManager.AppSettings[serviceInterface.FullName + ".Client.ServiceNameOverride"];
                    if (serviceNameOverride != null)
                    {
                        serviceName = serviceNameOverride;
                    }

                    //  Local reference to service
                    if (staticUri == null)
                    {
                        // The base address's scheme is replaced by the interface's default scheme
                        // and its port is adjusted for it. Example: with the default base and
                        // service A.IFoo, the result is the default scheme, localhost, the
                        // adjusted port, then /A.IFoo.
                        UriBuilder serviceUriBuilder = new UriBuilder (_baseAddress);
                        serviceUriBuilder.Scheme = interfaceAttribute.DefaultScheme;
                        serviceUriBuilder.Port = GetAdjustedPortForScheme(serviceUriBuilder.Scheme, serviceUriBuilder.Port);

                        serviceUri = new Uri (serviceUriBuilder.Uri, serviceName);
                    }
                    else
                    { // Remote reference to service (dynamic)
                        // Host and port are kept as the caller gave them; unlike the BaseAddress
                        // branch, the port is not adjusted for the new scheme.
                        UriBuilder serviceUriBuilder = new UriBuilder(staticUri);
                        serviceUriBuilder.Scheme = interfaceAttribute.DefaultScheme;

                        serviceUri = new Uri(serviceUriBuilder.Uri, serviceName);
                    }
                }

                // Async service support if attribute requests
                if (interfaceAttribute.IsBroadcast)
                {
                    // Broadcast interfaces keep host, port and path but switch to the soap.udp
                    // scheme.
                    UriBuilder builder = new UriBuilder (serviceUri);
                    builder.Scheme = "soap.udp";
                    serviceUri = builder.Uri;
                }

                // create endpoint address with defined behaviors
                EndpointAddress address = null;
                // Without an identity the address is built from its string form. With one, the
                // identity is attached, so WCF checks the server's identity against it when
                // connecting.
                EndpointIdentity identity = GetEndpointIdentity(interfaceAttribute, serviceUri);
                if (identity == null)
                {
                    address = new EndpointAddress(serviceUri.AbsoluteUri);
                }
                else
                {
                    address = new EndpointAddress(serviceUri, identity, new AddressHeaderCollection());
                }

                // A callback handler type on the attribute selects a duplex channel factory;
                // otherwise a plain one is built.
                if (interfaceAttribute.CallbackHandlerType == null)
                {
                    newActivator = CreateNormalActivator(serviceInterface, binding, address, interfaceAttribute.IsBroadcast, interfaceAttribute);
                }
                else
                {
                    newActivator = CreateDuplexActivator(serviceInterface, binding, address, interfaceAttribute.CallbackHandlerType, interfaceAttribute.IsBroadcast, interfaceAttribute);
                }

                // Fail-over creation may do nothing (CreateLocalFailOverServices off) and only
                // logs its errors, so an activator can come back with no fail-over object even
                // when the attribute names one.
                if (interfaceAttribute.LocalFailOverServiceType != null || 
                    (string.IsNullOrEmpty(interfaceAttribute.LocalFailOverServiceTypeName) == false))
                {
                    CreateLocalFailOverServiceObject(serviceInterface, interfaceAttribute, newActivator);
                }

                if (newActivator != null)
                {
                    // The activator constructors receive only the factory, so ServiceInterface is
                    // filled in here; GetLocalFailOverServiceObjects, the in-doubt scans and
                    // CreateNewActivator all read it.
                    newActivator.ServiceInterface = serviceInterface;
                    _log.Info("Created Activator Interface:{0} Uri:{1} Contract:{2} Binding:{3} Config:{4} Open:{5} Send:{6} Receive:{7} Close:{8}",
                        serviceInterface.Name,
                        address.Uri,
                        serviceInterface.FullName,
                        binding.GetType().Name,
                        interfaceAttribute.BindingConfigName,
                        binding.OpenTimeout,
                        binding.SendTimeout,
                        binding.ReceiveTimeout,
                        binding.CloseTimeout);
                }
                else
                {
                    _log.Error("Unable to create Activator for Interface:{0} Uri:{1} Contract:{2} Binding:{3} Config:{4} Open:{5} Send:{6} Receive:{7} Close:{8}",
                        serviceInterface.Name,
                        address.Uri,
                        serviceInterface.FullName,
                        binding.GetType().Name,
                        interfaceAttribute.BindingConfigName,
                        binding.OpenTimeout,
                        binding.SendTimeout,
                        binding.ReceiveTimeout,
                        binding.CloseTimeout);
                }
            }
            catch (Exception e)
            {
                // Rethrown, so a failure here propagates out of PerformServiceRegistration or
                // CreateNewActivator.
                _log.Error ("Exception in AddServiceActivator: {0}: {1}", serviceInterface.ToString (), e.Message);

                throw e;
            }
            return newActivator;
        }

        private ServiceActivator CreateNormalActivator(Type serviceInterface, Binding binding, EndpointAddress address, bool isBroadcast, ServiceInterfaceAttribute attribute)
        {
            ServiceActivator retVal = null;

            Type genericChannelFactoryWithIntf = typeof(ChannelFactory<>);
            // ChannelFactory<T> is closed over the runtime interface, which is only known here as
            // a Type value.
            Type channelFactoryClassWithIntf = genericChannelFactoryWithIntf.MakeGenericType(serviceInterface);

            ConstructorInfo constInfo = channelFactoryClassWithIntf.GetConstructor(new Type[] { typeof(Binding), typeof(EndpointAddress) });
            object factoryObjectWithIntf = null;
            if (constInfo != null)
            {
                factoryObjectWithIntf = constInfo.Invoke(new object[] { binding, address });
            }

            Type genericActivator = typeof(GenericActivator<>);
            Type activatorClass = genericActivator.MakeGenericType(serviceInterface);
            // GenericActivator<T> must expose a constructor taking exactly ChannelFactory<T>;
            // without one, null is returned and CreateServiceActivator logs the failure.
            ConstructorInfo activatorCtorInfo = activatorClass.GetConstructor(new Type[] { channelFactoryClassWithIntf });
            if (activatorCtorInfo != null)
            {
                // The broadcast flag and the registered endpoint behaviors are applied to the new
                // activator before CreateServiceActivator receives it.
                object activatorObject = activatorCtorInfo.Invoke(new object[] { factoryObjectWithIntf });
                ((ServiceActivator)activatorObject).IsBroadcast = isBroadcast;

                // Check for and add behaviors
                AddEndpointBehaviors(attribute, activatorObject as ServiceActivator);

                retVal = activatorObject as ServiceActivator;
            }

            return retVal;
        }

        private ServiceActivator CreateDuplexActivator(Type serviceInterface, Binding binding, EndpointAddress address, Type callbackObjectType, bool isBroadcast, ServiceInterfaceAttribute attribute)
        {
            ServiceActivator retVal = null;

            // create new callback object since they no longer share the same reference
            ConstructorInfo callbackConstInfo = callbackObjectType.GetConstructor(System.Type.EmptyTypes);
            object callbackObject = null;
            if (callbackConstInfo != null)
            {
                // create callback object
                callbackObject = callbackConstInfo.Invoke (new object[] { });
            }

            // A handler type without a public parameterless constructor ends up here and throws,
            // which CreateServiceActivator logs and rethrows.
            if (callbackObject == null)
            {
                string error = string.Format("Unable to create callback object ob type: {0}", callbackObjectType.Name);
                _log.Error(error);
                throw new NullReferenceException(error);
            }

            // The instance context wraps the callback object so that the duplex factory routes
            // server callbacks to it.
            InstanceContext instContext = new InstanceContext(callbackObject);

            // WSDualHttpBinding needs a client-side address for callbacks. One is resolved per
            // server host and cached, so every duplex activator talking to that host shares the
            // same callback base address.
            if (binding is WSDualHttpBinding)
            {
                Uri callbackUri = null;
                if (_callbackBaseAddresses.ContainsKey(address.Uri.Host))
                {
                    callbackUri = _callbackBaseAddresses[address.Uri.Host];
                }
                else
                {
                    UriBuilder builder = new UriBuilder(address.Uri);
                    callbackUri = UriResolver.ResolveCallbackUri(builder.Scheme, builder.Host.ToString());
                    // The cache lives as long as the registry; Dispose does not clear it.
                    _callbackBaseAddresses.Add(address.Uri.Host, callbackUri);
                }

                ((WSDualHttpBinding)binding).ClientBaseAddress = callbackUri;
                _log.Info("Duplex channel ClientBaseAddress set to: {0}", callbackUri.ToString());
            }

            Type genericDuplexChannelFactoryWithInterface = typeof(DuplexChannelFactory<>);
            Type channelFactoryClassWithIntf = genericDuplexChannelFactoryWithInterface.MakeGenericType(serviceInterface);

            ConstructorInfo constInfo = channelFactoryClassWithIntf.GetConstructor(new Type[] { typeof(InstanceContext), typeof(Binding), typeof(EndpointAddress) });
            object factoryObjectWithIntf = null;
            if (constInfo != null)
            {
                factoryObjectWithIntf = constInfo.Invoke(new object[] { instContext, binding, address });
            }

            Type genericDuplexActivator = typeof(GenericDuplexActivator<,>);
            Type duplexActivatorClass = genericDuplexActivator.MakeGenericType(serviceInterface, callbackObjectType);
            // The duplex activator is closed over both the service type and the callback handler
            // type, and receives the factory, the callback object and the instance context.
            ConstructorInfo duplexActivatorCtorInfo = duplexActivatorClass.GetConstructor(new Type[] { channelFactoryClassWithIntf, callbackObjectType, typeof(InstanceContext) });
            if (duplexActivatorCtorInfo != null)
            {
                object activatorObject = duplexActivatorCtorInfo.Invoke (new object[] { factoryObjectWithIntf, callbackObject, instContext });
                ((ServiceActivator)activatorObject).IsBroadcast = isBroadcast;

                // Check for and add behaviors
                AddEndpointBehaviors(attribute, activatorObject as ServiceActivator);

                retVal = activatorObject as ServiceActivator;
                
            }

            return retVal;
        }

        /// <summary>
        /// Errors here are logged rather than thrown, so registration continues and the activator
        /// is simply left without a fail-over object.
        /// </summary>
        private void CreateLocalFailOverServiceObject(Type serviceInterface, ServiceInterfaceAttribute attribute, ServiceActivator activator)
        {
            try
            {
                if (_createLocalFailOverServices == false)
                {
                    return;
                }

                if (attribute.LocalFailOverServiceType == null &&
                    string.IsNullOrEmpty (attribute.LocalFailOverServiceTypeName))
                {
                    return;
                }

                Type failOverType = null;
                // A Type on the attribute wins over the type name. The name goes through
                // Type.GetType, so it must be assembly-qualified unless the type lives in the
                // calling assembly or mscorlib.
                if (attribute.LocalFailOverServiceType != null)
                {
                    failOverType = attribute.LocalFailOverServiceType;
                }
                else
                {
                    failOverType = Type.GetType (attribute.LocalFailOverServiceTypeName, false);
                    if (failOverType == null)
                    {
                        throw new System.InvalidOperationException(string.Format("Unable to load Type for {0}", attribute.LocalFailOverServiceTypeName));
                    }
                }
                // The fail-over object must implement the interface, because InvokeFailOverService
                // passes it to the delegate as T.
                if (serviceInterface.IsAssignableFrom(failOverType) == false)
                {
                    throw new System.InvalidOperationException(string.Format("{0} does not implement service interface of {1}", failOverType.Name, serviceInterface.Name));
                }

                // Instead of using a free-floating instance of a class, we need to check if another object already exists and
                // use that instance so that object-relationships are obeynded.

                if (_localFailOverServices.ContainsKey(failOverType))
                {
                    // Example: if IA and IB both name the same fail-over type, IB's activator
                    // receives the instance created while registering IA, so both interfaces route
                    // to one object.
                    activator.LocalFailOverService = _localFailOverServices[failOverType];
                }
                else
                {
                    // No existing instance, so we create a new one and store it in the root registry.
                    ConstructorInfo constInfo = failOverType.GetConstructor(System.Type.EmptyTypes);
                    // A type without a parameterless constructor leaves the activator with no
                    // fail-over object and writes no log entry.
                    if (constInfo != null)
                    {
                        object failOverService = constInfo.Invoke(new object[] { });
                        if (failOverService == null)
                        {
                            throw new NullReferenceException(string.Format("Unable to create instance of {0}", failOverType.Name));
                        }
                        activator.LocalFailOverService = failOverService;
                        // Stored by concrete type, so Dispose and FinalInitialization reach each
                        // object exactly once.
                        _localFailOverServices.Add (failOverType, failOverService);
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error ("Exception in CreateLocalFailOverServiceObject for {0}: {1}", activator.ToString (), e.Message);
            }
        }

        /// <summary>
        /// Every close is started before any waiting, so the channels close in parallel; a close
        /// that fails to start is logged and does not stop the others.
        /// </summary>
        private void DisposeActivators()
        {
            List<IAsyncResult> results = new List<IAsyncResult>();

            // Dispose all client channels
            foreach (ServiceActivator activator in _activators.Values)
            {
                try
                {
                    results.AddRange(activator.BeginClose());
                }
                catch (Exception ce)
                {
                    _log.Error ("Exception stopping client channel: {0}: {1}", activator.ToString(), ce.Message);
                }
            }

            // Polls until a full pass finds every close complete, waiting at most 500 ms on each
            // unfinished one per pass; with no results the loop ends after a single pass.
            int more = 1;
            while (more > 0)
            {
                more = 0;
                foreach (IAsyncResult result in results)
                {
                    if (result.IsCompleted == false)
                    {
                        more++;
                        result.AsyncWaitHandle.WaitOne (500, false);
                    }
                }
            }
        }

        /// <summary>
        /// Adds no members to List&lt;IEndpointBehavior&gt;; it is the per-name value type in
        /// _endpointBehaviors.
        /// </summary>
        private class EndpointBehaviorList : List<IEndpointBehavior>
        {
            public EndpointBehaviorList()
            {
            }
        }

        private class EndpointIdentityList : List<EndpointIdentity>
        {
            public EndpointIdentityList()
            {
            }
        }

        private void AddEndpointBehaviors(ServiceInterfaceAttribute attribute, ServiceActivator activator)
        {
            // Interfaces that name no behavior config are left untouched.
            if (string.IsNullOrEmpty(attribute.EndpointBehaviorConfigName) == false)
            {
                bool behaviorFound = false;
                if (_endpointBehaviors.ContainsKey(attribute.EndpointBehaviorConfigName))
                {
                    behaviorFound = true; 
                    _log.Info ("Adding Endpoint behavior {0} to {1}", attribute.EndpointBehaviorConfigName, activator.BaseChannelFactory.Endpoint.Name);
                    EndpointBehaviorList behaviorList = _endpointBehaviors[attribute.EndpointBehaviorConfigName];
                    foreach (IEndpointBehavior behavior in behaviorList)
                    {
                        // Endpoint behavior collections allow one entry per type, so an existing
                        // behavior of the same type, such as one from configuration, is removed
                        // first; a later list entry of a type replaces an earlier one.
                        if (activator.BaseChannelFactory.Endpoint.Behaviors.Contains(behavior.GetType()))
                        {
                            activator.BaseChannelFactory.Endpoint.Behaviors.Remove (behavior.GetType());
                        }

                        activator.BaseChannelFactory.Endpoint.Behaviors.Add(behavior);
                    }
                }

                // A missing name only produces a warning; the activator is still used without
                // those behaviors.
                if (behaviorFound == false)
                {
                    _log.Warn("Endpoint behavior {0} required by {1} but not provided", attribute.EndpointBehaviorConfigName, activator.BaseChannelFactory.Endpoint.Name);
                }
            }
        }

        private EndpointIdentity GetEndpointIdentity (ServiceInterfaceAttribute attribute, Uri serviceUri)
        {
            EndpointIdentity retVal = null;

            if (string.IsNullOrEmpty(attribute.EndpointIdentityConfigName) == false)
            {
                bool identityFound = false;
                if (_endpointIdentities.ContainsKey(attribute.EndpointIdentityConfigName))
                {
                    identityFound = true;
                    _log.Info("Adding Endpoint Identity {0} to {1}", attribute.EndpointIdentityConfigName, serviceUri.ToString ());
                    EndpointIdentityList identityList = _endpointIdentities[attribute.EndpointIdentityConfigName];
                    // Only the first identity registered under the name is used; later ones are
                    // ignored.
                    foreach (EndpointIdentity identity in identityList)
                    {
                        retVal = identity;
                        break;
                    }
                }

                // A missing name only produces a warning, and the address is then built without an
                // identity.
                if (identityFound == false)
                {
                    _log.Warn("Endpoint identity {0} required by {1} but not provided", attribute.EndpointIdentityConfigName, serviceUri.ToString());
                }
            }

            return retVal;
        }
        #endregion

        #region Private members

        /// <summary>
        /// Keyed by service interface and filled only by PerformServiceRegistration.
        /// </summary>
        private Dictionary<Type, ServiceActivator> _activators = new Dictionary<Type, ServiceActivator>();
        private bool _disableLocalFailOverService;
        /// <summary>
        /// Used when no appSettings entry names the interface; replace it through BaseAddress
        /// before registering.
        /// </summary>
        private Uri _baseAddress = new Uri("http://localhost:10001/");
        /// <summary>
        /// Callback base addresses keyed by server host name, shared by the duplex activators for
        /// that host.
        /// </summary>
        private Dictionary<string, Uri> _callbackBaseAddresses = new Dictionary<string, Uri>();
        private Dictionary<string, EndpointBehaviorList> _endpointBehaviors = new Dictionary<string, EndpointBehaviorList>();
        private Dictionary<string, EndpointIdentityList> _endpointIdentities = new Dictionary<string, EndpointIdentityList>();
        /// <summary>
        /// Fail-over objects keyed by concrete type and shared across interfaces within this
        /// registry.
        /// </summary>
        private Dictionary<Type, object> _localFailOverServices = new Dictionary<Type, object>();
        /// <summary>
        /// Both this flag and the next are on by default: a new registry builds fail-over objects
        /// and marks hosts in doubt on transport failures.
        /// </summary>
        private bool _createLocalFailOverServices = true;
        private bool _markServerInDoubtOnCommException = true;
        private string _contextName;

        private static WcfClientRegistry _instance = null;
        private static readonly object _instanceLock = new object();
        /// <summary>
        /// Holds only the named registries; the singleton in _instance is a separate object and is
        /// never stored here.
        /// </summary>
        private static Dictionary<string, WcfClientRegistry> _contextInstances = new Dictionary<string, WcfClientRegistry> ();
        #endregion
    }
}
