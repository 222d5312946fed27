using System;
using System.Linq;
using System.Xml.Linq;
using Melbevia.Connect;
using Melbevia.Retail.IntegrationAgent.Contracts;
using Melbevia.Retail.IntegrationAgent.Packages;
using Melbevia.Retail.IntegrationAgent.Platform;
using Melbevia.Retail.IntegrationAgent.Runtime;

namespace Melbevia.Retail.IntegrationAgent.Management
{
    /// <summary>
    /// Represents a single service application and its domain.
    /// 
    /// This is responsible for managing a single service application within its 
    /// own domain (which is, by default, inherited from the main AppDomain).  This is the
    /// work horse of the application nesting mechanism.
    /// </summary>
    internal class ServiceAppControlManager : IPackageHandler
    {
        GlobalContext _globalContext;
        IncomingPackageManager _incomingPackageManager;
        public ServiceApplicationState State;

        /// <summary>
        /// NOTE:  this does very little - just holds app data for ease of use later.
        /// </summary>
        /// <param name="appDiscoveryInfo"></param>
        public ServiceAppControlManager(GlobalContext globalContext, IncomingPackageManager incomingPackageManager, ServiceAppMetadata appDiscoveryInfo)
        {
            _globalContext = globalContext;
            _incomingPackageManager = incomingPackageManager;
            this.ServiceAppDiscoveryInfo = appDiscoveryInfo;
        }

        /// <summary>
        /// Service app data loaded from discovery and definition process
        /// </summary>
        public ServiceAppMetadata ServiceAppDiscoveryInfo { get; private set; }

        /// <summary>
        /// Reference to the contained service application instance
        /// </summary>
        public ServiceAppManager ServiceAppManager { get; private set; }

        /// <summary>
        /// Reference to the service applications's application domain
        /// </summary>
        public AppDomain ServiceAppDomain { get; private set; }
        
        /// <summary>
        /// If one service application has a dependenc on another, this references the dependent service application
        /// that manages all child service applications.
        /// </summary>
        public ServiceAppControlManager Parent { get; set; }

        public bool Initialize()
        {
            Log.Info("Initializing service app => {0}", ServiceAppDiscoveryInfo.AppName);

            AppDomain applicationAppDomain = null;

            // instruct domain system to create a new application domain
            // unless the service application is the default integration agent AppDomain
            if (!ServiceAppSystemManager.IsIntegrationAgentServiceApp(ServiceAppDiscoveryInfo.AppName))
                applicationAppDomain = AppDomain.CreateDomain(ServiceAppDiscoveryInfo.AppName, null, AppDomain.CurrentDomain.SetupInformation);
            else
                applicationAppDomain = AppDomain.CurrentDomain;

            // if this is not the agent's own app domain, bootstrap manually
            if (applicationAppDomain != AppDomain.CurrentDomain)
            {
                applicationAppDomain.SetData(AgentRuntimeApp.ServiceAppDomainDataKey, ServiceAppDiscoveryInfo.AppName);

                // bootstrap the new domain with a new ServiceAppManager instance that activates within its own
                // domain.
                var serviceAppBootstrapper = (AppDomainBootstrapper) applicationAppDomain.CreateInstanceAndUnwrap(
                    typeof (AppDomainBootstrapper).Assembly.FullName,
                    typeof (AppDomainBootstrapper).FullName);

                // must be called in order to properly initialize serialization/deserialization aspects of the 2nd app domain.
                serviceAppBootstrapper.Initialize();
            }

            // create instance of servce app manager within domain of service app
            var serviceAppManager =
                (ServiceAppManager)
                applicationAppDomain.CreateInstanceAndUnwrap(
                    typeof (ServiceAppManager).Assembly.FullName, typeof (ServiceAppManager).FullName);

            this.ServiceAppManager = serviceAppManager;
            this.ServiceAppDomain = applicationAppDomain;
            
            // bootstrap
            ServiceAppManagerInitInfo serviceAppManagerInitInfo = this.ServiceAppManager.InitializeForAppDomain(
                _globalContext.EntryAssemblyFileName,
                _globalContext.AgentServices,
                this.ServiceAppDiscoveryInfo,
                _globalContext.HostBaseAddressString);
            
            if (serviceAppManagerInitInfo != null)
            {
                this.State = ServiceApplicationState.Initialized;

                // register message handlers
                if (serviceAppManagerInitInfo.PackageTypes != null)
                {
                    foreach (var supportedPackageType in serviceAppManagerInitInfo.PackageTypes)
                        _incomingPackageManager.PackageHandlerRegistrar.RegisterPackageHandler(supportedPackageType, this);
                }

                // store version to ServiceApp object
                ServiceAppDiscoveryInfo.Version = new Version(serviceAppManagerInitInfo.VersionString);
            }
            else
            {
                this.State = ServiceApplicationState.InitializationFailed;
            }

            return (State == ServiceApplicationState.Initialized);
        }

        public bool Start()
        {
            var currentMethodName = Diag.GetMethodName();
            Diag.LogDebugEnter(Log, currentMethodName);

            try
            {
                Log.Info("Starting service app => {0}", ServiceAppDiscoveryInfo.AppName);
                if (ServiceAppManager != null && ServiceAppManager.Start())
                    State = ServiceApplicationState.Started;
                else
                    State = ServiceApplicationState.StartupFailed;
                Diag.LogDebugExit(Log, currentMethodName);                
            }
            catch (Exception ex)
            {
                Log.LogException(currentMethodName, ex);
            }

            return (State == ServiceApplicationState.Started);
        }

        public void StopAndUnload()
        {
            // stop
            {
                if (ServiceAppManager != null)
                {
                    Log.Info("Stopping service app => {0}", ServiceAppDiscoveryInfo.AppName);
                    ServiceAppManager.Stop();
                    this.ServiceAppManager = null;
                }
            }

            // unload
            {
                if (ServiceAppDomain != null && ServiceAppDomain != AppDomain.CurrentDomain)
                {
                    AppDomain.Unload(ServiceAppDomain);
                    this.ServiceAppDomain = null;
                }
            }

        }

        #region IPackageHandler
        public void HandlePackage(Package package)
        {
            var doProcess = true;

            // system messages are only processed by the service application named in the payload
            if (package.PackageTypeName == "SystemMessage")
            {
                var message = XElement.Parse(package.Payload);
                var msgName = message.Name.LocalName;

                doProcess = msgName.Equals(ServiceAppDiscoveryInfo.AppName, StringComparison.OrdinalIgnoreCase);
            }

            if (doProcess)
            {
                if (ServiceAppManager != null)
                    ServiceAppManager.ProcessIncomingPackage(package);
            }
        }
        #endregion

        static ILogger _logger;
        static ILogger Log
        {
            get
            {
                if (_logger == null) _logger = LoggingFactory.GetLogger();
                return _logger;
            }
        }
    }
}
