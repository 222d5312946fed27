using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Policy;
using System.Threading;
using Melbevia.Retail.IntegrationAgent.Packages;
using Melbevia.Retail.IntegrationAgent.Platform;
using Melbevia.Retail.IntegrationAgent.Runtime;

namespace Melbevia.Retail.IntegrationAgent.Management
{
    /// <summary>
    /// This class manages the running of individual service applications.
    /// This is the central management console and be used to manage application, get status etc
    /// 
    /// </summary>
    internal class ServiceAppSystemManager
    {
        private GlobalContext _globalContext;
        private IFileHelper _fileHelper;
        private IncomingPackageManager _incomingPackageManager;

        // The root service application controller is the integration agent
        private ServiceAppControlManager _rootServiceAppControlManager;

        // currently all service application controllers are stored in this list
        [GuardedBy("self")]
        private List<ServiceAppControlManager> _serviceAppControlManagers = new List<ServiceAppControlManager>();

        // wait handle that should be used to ensure all service applications are initialized and started
        // before other items can be run
        private ManualResetEvent _allAppsInitializedAndStartedWaitHandle = new ManualResetEvent(false);

        // counters for tracking the number of successful init and start, and init and stop/unload invocations
        private long _serviceAppControlManagerInitAndStartedCount = 0;
        private long _serviceAppControlManagerStopAndUnloadCount = 0;

        public ServiceAppSystemManager(GlobalContext globalContext, IFileHelper fileHelper)
        {
            _globalContext = globalContext;
            _fileHelper = fileHelper;
        }

        /// <summary>
        /// Complete initialization of the agent framework.
        /// </summary>
        public void Initialize()
        {
            // initialize package management before initializing service applications; this is the mechanism
            // by which the agent intializes and starts other service applications.
            _incomingPackageManager = new IncomingPackageManager(_globalContext);
            _incomingPackageManager.Initialize();

            // initialize config for the system
            var systemPackageProcessor = new SystemPackageProcessor(_globalContext);
            systemPackageProcessor.InitializeConfig();
            systemPackageProcessor = null;

            // find service applications in the host's service application directory (app config and assembly )
            var discoveredApps = this.DiscoverApps(_globalContext.DirectoryConfig.BinDirectory);

            // create service application controllers
            this.CreateServiceAppControlManagers(discoveredApps);
        }

        /// <summary>
        /// Tell all service applications to start
        /// </summary>
        public void Start()
        {
            _incomingPackageManager.Start();
            this.InitializeAndStartServiceApps();
        }

        /// <summary>
        /// Tell all service applications to stop  and unload
        /// </summary>
        public void Stop()
        {
            this.StopAndUnloadAllApps();
            _incomingPackageManager.Stop();
        }

        /// <summary>
        /// Discover the service apps available in the host's system apps directory
        /// </summary>
        internal ServiceAppMetadata[] DiscoverApps(string path)
        {
            var currentMethodName = Diag.GetMethodName();
            Diag.LogDebugEnter(Log, currentMethodName);

            List<ServiceAppMetadata> discoveredApps = new List<ServiceAppMetadata>();

            try
            {
                discoveredApps = ServiceAppDiscoveryManager.DiscoverInSecondaryAppDomain(_globalContext, path).ToList();

                // locate referenced app names (meaning, any service apps discovered that represent referenced assemblies
                // and need to be merged into the referenced service app).
                var referencedAppNames = discoveredApps.Where(o => o.IsReferencingAssembly).ToArray();
                foreach (var referencingApp in referencedAppNames)
                {
                    var referencedServiceApp = discoveredApps.SingleOrDefault(o => o.AppName == referencingApp.ReferencedServiceAppName);
                    if (referencedServiceApp == null)
                    {
                        Log.Error("Service modules in assembly [{0}] reference non-existent [{1}] service application - removing...", referencingApp.AssemblyFileName, referencingApp.ReferencedServiceAppName);
                        discoveredApps.Remove(referencingApp);
                    }
                    else
                    {
                        // the service application is referenced, so merge into referenced app and delete reference entry
                        referencedServiceApp.DiscoveredServiceModules.AddRange(referencingApp.DiscoveredServiceModules);
                        discoveredApps.Remove(referencingApp);
                    }
                }

                Diag.LogDebugExit(Log, currentMethodName);
            }
            catch (Exception ex)
            {
                Log.LogException(currentMethodName, ex);
            }

            return discoveredApps.ToArray();
        }

        /// <summary>
        /// Create service application controllers for the list of discovered apps
        /// 
        /// NOTE:  this must be called after service applications are discovered (DiscoverApps()).
        /// </summary>
        /// <param name="discoveredApps"></param>
        internal void CreateServiceAppControlManagers(ServiceAppMetadata[] discoveredApps)
        {
            Log.Info("Creating service application hierarchy...");

            lock (_serviceAppControlManagers)
            {
                // create new app control manager - this essentially does initial setup...next step is to create the 
                // service application domain and bootstrap the application itself if is in a secondary domain.
                foreach (var discoveredApp in discoveredApps)
                {
                    var serviceAppControlManager = new ServiceAppControlManager(_globalContext, _incomingPackageManager, discoveredApp);
                    _serviceAppControlManagers.Add(serviceAppControlManager);

                    if (IsIntegrationAgentServiceApp(serviceAppControlManager.ServiceAppDiscoveryInfo.AppName))
                        _rootServiceAppControlManager = serviceAppControlManager;
                }

                // inspect whether application has dependencies on other applications - resolve to single root service app controller
                foreach (var serviceControlManager in _serviceAppControlManagers)
                {
                    // Note: there may be multiple dependenct applications, but the first one found becomes the service app parent
                    // if service app has dependencies, first one found becomes the app control manager's parent
                    ServiceAppControlManager parentServiceAppControlManager = null;
                    if (serviceControlManager.ServiceAppDiscoveryInfo.DependencyServiceApplicationNames.Count() > 0)
                    {
                        foreach (var parentAppName in serviceControlManager.ServiceAppDiscoveryInfo.DependencyServiceApplicationNames)
                        {
                            parentServiceAppControlManager = GetServiceAppControlManagerByName(parentAppName);
                            if (parentServiceAppControlManager != null)
                                break;
                        }
                    }
                    // if app has no dependencies, make it a child of the agent service application
                    else if (!IsIntegrationAgentServiceApp(serviceControlManager.ServiceAppDiscoveryInfo.AppName))
                    {
                        parentServiceAppControlManager = _rootServiceAppControlManager;
                    }
                    
                    // set the service app's parent property
                    if (parentServiceAppControlManager != null)
                    {
                        serviceControlManager.Parent = parentServiceAppControlManager;
                        Log.Info("The {0} service application is dependent on the {1} service application.", 
                            serviceControlManager.ServiceAppDiscoveryInfo.AppName, 
                            parentServiceAppControlManager.ServiceAppDiscoveryInfo.AppName);
                    }
                }
            }
        }

        /// <summary>
        /// Query and return the value of a given context key from 
        /// the service application whose name has been supplied.
        /// 
        /// NOTE:
        /// This does not return a disposable ServiceAppManager 
        /// adapter since it can't - the service app may exist in a 
        /// different AppDomain and this activates within the same app
        /// domain as the caller.  This returns null if the 
        /// supplied service is not loaded.
        /// </summary>
        /// <param name="serviceAppName"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        internal string GetContext(string serviceAppName, string key)
        {
            ServiceAppControlManager controlManager = null;
            string result = null;

            lock (_serviceAppControlManagers)
            {
                controlManager = _serviceAppControlManagers.SingleOrDefault(o => o.ServiceAppDiscoveryInfo.AppName == serviceAppName);
            }

            if (controlManager != null)
            {
                if (controlManager.ServiceAppManager != null)
                {
                    result = controlManager.ServiceAppManager.GetApplicationVariable(key);
                }
            }

            return result;
        }

        /// <summary>
        /// Set a context key's value on a named service application
        /// 
        /// NOTE:
        /// This does not return a disposable ServiceAppManager 
        /// adapter since it can't - the service app may exist in a 
        /// different AppDomain and this activates within the same app
        /// domain as the caller.
        /// </summary>
        /// <param name="serviceAppName"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        internal void SetContext(string serviceAppName, string key, string value)
        {
            ServiceAppControlManager controlManager = null;

            lock (_serviceAppControlManagers)
            {
                controlManager = _serviceAppControlManagers.SingleOrDefault(o => o.ServiceAppDiscoveryInfo.AppName == serviceAppName);
            }

            if (controlManager != null)
            {
                if (controlManager.ServiceAppManager != null)
                {
                    controlManager.ServiceAppManager.SetApplicationVariable(key, value);
                }
            }
        }

        /// <summary>
        /// Return a single instance of a complicated object containing:
        /// 1. the array of service application's dependency relationships (hierarchy)
        /// 2. the version of each service application.
        /// </summary>
        /// <returns></returns>
        public Contracts.ServiceAppInfo[] GetServiceApps()
        {
            Contracts.ServiceAppInfo[] result = null;

            // wait until service apps are initialized and started, and return results.
            _allAppsInitializedAndStartedWaitHandle.WaitOne();

            lock (_serviceAppControlManagers)
            {
                var managers =
                _serviceAppControlManagers.ByHierarchy(
                o => o == _rootServiceAppControlManager,
                (p, c) => c.Parent == p);

                result = managers.Select
                (
                    o =>
                    new Contracts.ServiceAppInfo()
                    {
                        ServiceAppName = o.Item.ServiceAppDiscoveryInfo.AppName,
                        VersionString = o.Item.ServiceAppDiscoveryInfo.Version.ToString()
                    }
                ).ToArray();
            }

            return result;            
        }

        #region Internally used service app manager methods

        /// <summary>
        /// Tell all service apps to Initialize and Start
        /// </summary>
        internal void InitializeAndStartServiceApps()
        {
            _allAppsInitializedAndStartedWaitHandle.Reset();

            var appCount = _serviceAppControlManagers.Count();
            Log.Info("Initializing and starting {0} service applications...", appCount);

            InitAndStartServiceAppTree(_rootServiceAppControlManager);

            _allAppsInitializedAndStartedWaitHandle.Set();
        }

        /// <summary>
        /// Multi-threaded recursion over the dependency tree
        /// 
        /// </summary>
        /// <param name="currentNode"></param>
        private void InitAndStartServiceAppTree(ServiceAppControlManager currentNode)
        {
            Log.Debug("Initializing and starting service apps for dependency tree node {0}", ()=> currentNode.ServiceAppDiscoveryInfo.AppName);

            if (InitializeAndStartServiceApp(currentNode))
            {
                // get a list of nodes that are children of the current node
                var nodes = _serviceAppControlManagers.ByHierarchy(o => o == currentNode, (p, c) => c.Parent == p);
                var children = nodes.Where(o => o.Level == 1);

                // if there are no child nodes, then we have reached the leaf on this branch of the tree, simply exit
                if (children.Count() == 0)
                {
                    Log.Debug("At leaf in dependency tree node {0}.  No more recursions.", () => currentNode.ServiceAppDiscoveryInfo.AppName);
                }

                // if there's only one child node, simply recurse with it using normal execution 
                // (the work done to init/start the app is less than the work to async it)
                else if (children.Count() == 1)
                {
                    InitAndStartServiceAppTree(children.First().Item);
                }

                // otherwise, invoke asynchronously on children for maximum throughput
                else
                {
                    children
                    .AsParallel().WithDegreeOfParallelism(children.Count())
                    .ForAll(o => InitAndStartServiceAppTree(o.Item));
                }
            }
            else
            {
                Log.Debug("Initializing failed at dependency tree node {0}.  Exiting from this node.", ()=> currentNode.ServiceAppDiscoveryInfo.AppName);    
            }
        }

        internal bool InitializeAndStartServiceApp(ServiceAppControlManager serviceAppControlManager)
        {
            var result = false;

            try
            {
                // init
                if (serviceAppControlManager.Initialize())
                {
                    result = serviceAppControlManager.Start();
                }
            }
            catch (Exception ex)
            {
                Log.LogException(string.Format("InitializeAndStartServiceApp [{0}]", serviceAppControlManager.ServiceAppDiscoveryInfo.AppName), ex);
            }
            finally
            {
                System.Threading.Interlocked.Increment(ref _serviceAppControlManagerInitAndStartedCount);
                Log.Debug("Initialized and started {0} service app.  Current sequence = {1}",
                    serviceAppControlManager.ServiceAppDiscoveryInfo.AppName,
                    System.Threading.Interlocked.Read(ref _serviceAppControlManagerInitAndStartedCount));
            }

            return result;
        }

        /// <summary>
        /// Tell all service apps to stop and unload
        /// </summary>
        internal void StopAndUnloadAllApps()
        {
            var appCount = _serviceAppControlManagers.Count();
            Log.Info("Stopping and unloading {0} service applications...", appCount);

            StopAndUnloadServiceAppTree(_rootServiceAppControlManager);
        }

        private void StopAndUnloadServiceAppTree(ServiceAppControlManager currentNode)
        {
            if (currentNode.State != ServiceApplicationState.Started)
            {
                Log.Debug("Current node ({0}) is not started, so cannot stop.", () => currentNode.ServiceAppDiscoveryInfo.AppName);
                return;
            }

            Log.Debug("Stopping and unloading service apps for dependency tree node {0}", () => currentNode.ServiceAppDiscoveryInfo.AppName);

            // get a list of nodes that are children of the current node
            var nodes = _serviceAppControlManagers.ByHierarchy(o => o == currentNode, (p, c) => c.Parent == p);
            var children = nodes.Where(o => o.Level == 1);

            // if there are no child nodes, then we have reached the leaf on this branch of the tree, simply exit
            if (children.Count() == 0)
            {
                Log.Debug("At leaf in dependency tree node {0}.  No more recursions.", () => currentNode.ServiceAppDiscoveryInfo.AppName);
            }

            // if there's only one child node, simply recurse with it using normal execution 
            // (the work done to stop/unload the app is less than the work to async it)
            else if (children.Count() == 1)
            {
                StopAndUnloadServiceAppTree(children.First().Item);
            }

            // otherwise, invoke asynchronously on children for maximum throughput
            else
            {
                children
                .AsParallel().WithDegreeOfParallelism(children.Count())
                .ForAll(o => StopAndUnloadServiceAppTree(o.Item));
            }

            try
            {
                currentNode.StopAndUnload();
            }
            catch (Exception ex)
            {
                Log.LogException(string.Format("StopAndUnload [{0}]", currentNode.ServiceAppDiscoveryInfo.AppName), ex);
            }
            finally
            {
                System.Threading.Interlocked.Increment(ref _serviceAppControlManagerStopAndUnloadCount);
                Log.Debug("Stopped and unloaded {0} service app.  Current sequence = {1}",
                    currentNode.ServiceAppDiscoveryInfo.AppName,
                    System.Threading.Interlocked.Read(ref _serviceAppControlManagerStopAndUnloadCount));
            }
        }


        /// <summary>
        /// Return whether supplied service app name exists based on the IA's service app assembly discovery logic
        /// </summary>
        /// <param name="serviceAppName"></param>
        /// <returns></returns>
        public bool ServiceAppExists(string serviceAppName)
        {
            // try and locate the service application manager
            return (GetServiceAppControlManagerByName(serviceAppName) != null);
        }

        /// <summary>
        /// Tell the supplied service application to stop.
        /// </summary>
        /// <param name="serviceAppName"></param>
        /// <returns></returns>
        public bool StopServiceApp(string serviceAppName)
        {
            bool result = false;

            // try and locate the service application manager
            var serviceAppControlManager = GetServiceAppControlManagerByName(serviceAppName);
            if (serviceAppControlManager != null)
            {
                serviceAppControlManager.ServiceAppManager.Stop();
                result = true;
            }
            else
            {
                Log.Warn("Could not stop service application - {0} service application could not be found!", serviceAppName);                
            }
            
            return result;
        }

        /// <summary>
        /// Tell the supplied service application to stop, and unload the AppDomain
        /// NOTE: this means the service application will have to be initialized again
        /// if it needs to be started.
        /// </summary>
        /// <param name="serviceAppName"></param>
        /// <returns></returns>
        public bool StopAndUnloadServiceApp(string serviceAppName)
        {
            bool result = false;

            // try and locate the service application manager
            var serviceAppControlManager = GetServiceAppControlManagerByName(serviceAppName);
            if (serviceAppControlManager != null)
            {
                 serviceAppControlManager.StopAndUnload();
                result = true;
            }
            else
            {
                Log.Warn("Could not stop and unload service application - {0} service application could not be found!", serviceAppName);                
            }

            return result;
        }

        /// <summary>
        /// Remove the supplied service application from management by ServiceAppControlManager.
        /// </summary>
        /// <param name="serviceAppName"></param>
        /// <returns></returns>
        public bool RemoveServiceApp(string serviceAppName)
        {
            bool result = false;

            // try and locate the service application manager
            var serviceAppControlManager = GetServiceAppControlManagerByName(serviceAppName);
            if (serviceAppControlManager != null)
            {
                lock (_serviceAppControlManagers)
                {
                    result = _serviceAppControlManagers.Remove(serviceAppControlManager);
                }
                if (result)
                    Log.Info("Removed service app => {0} ", serviceAppName);
            }
            else
            {
                Log.Warn("Could not remove service application - {0} service application could not be found!", serviceAppName);
            }

            return result;
        }

        /// <summary>
        /// Tell the supplied application to initialize
        /// </summary>
        /// <param name="serviceAppName"></param>
        /// <returns></returns>
        public bool InitializeServiceApp(string serviceAppName)
        {
            bool result = false;

            // try and locate the service application manager
            var serviceAppControlManager = GetServiceAppControlManagerByName(serviceAppName);
            if (serviceAppControlManager != null)
            {
                serviceAppControlManager.Initialize();
                result = true;
            }
            else
            {
                Log.Warn("Could not initialize service application - {0} service application could not be found!", serviceAppName);                
            }

            return result;
        }

        /// <summary>
        /// Tell the supplied application to start
        /// 
        /// NOTE:  the application will fail to start unless it has already been initialized
        /// </summary>
        /// <param name="serviceAppName"></param>
        /// <returns></returns>
        public bool StartServiceApp(string serviceAppName)
        {
            bool result = false;

            // try and locate the service application manager
            var serviceAppControlManager = GetServiceAppControlManagerByName(serviceAppName);
            if (serviceAppControlManager != null)
            {
                serviceAppControlManager.Start();
                result = true;
            }
            else
            {
                 Log.Warn("Could not start service application - {0} service application could not be found!", serviceAppName);                
            }

            return result;
        }

        /// <summary>
        /// Tell the supplied service application to initialize and start
        /// </summary>
        /// <param name="serviceAppName"></param>
        /// <returns></returns>
        public bool InitializeAndStartServiceApp(string serviceAppName)
        {
            bool result = false;

            // try and locate the service application manager
            var serviceAppControlManager = GetServiceAppControlManagerByName(serviceAppName);
            if (serviceAppControlManager != null)
            {
                InitializeAndStartServiceApp(serviceAppControlManager);
                result = true;
            }
            else
            {
                Log.Warn("Could not initialize and start service application - {0} service application could not be found!", serviceAppName);                
            }

            return result;
        }

        /// <summary>
        /// Commonly used service application retrieval method by name
        /// </summary>
        /// <param name="serviceAppName"></param>
        /// <returns></returns>
        private ServiceAppControlManager GetServiceAppControlManagerByName(string serviceAppName)
        {
            ServiceAppControlManager result = null;

            lock (_serviceAppControlManagers)
            {
                result = _serviceAppControlManagers.SingleOrDefault(o => o.ServiceAppDiscoveryInfo.AppName.Equals(serviceAppName, StringComparison.OrdinalIgnoreCase));
            }
            
            return result;
        }

        /// <summary>
        /// Return whether the supplied service app name is the Integration Agent by comparing it to the known name.
        /// </summary>
        /// <param name="serviceAppName"></param>
        /// <returns></returns>
        public static bool IsIntegrationAgentServiceApp(string serviceAppName)
        {
            return serviceAppName.Equals("MelbeviaIntegrationAgent", StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Logging and fields/properties

        static ILogger _logger;
        static ILogger Log
        {
            get
            {
                if (_logger == null) _logger = LoggingFactory.GetLogger();
                return _logger;
            }
        }

        #endregion        
    }
}
