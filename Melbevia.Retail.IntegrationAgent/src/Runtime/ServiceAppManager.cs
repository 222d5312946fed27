/*
 * Hosts one service application inside an app domain. InitializeForAppDomain picks or builds the
 * runtime, then Initialize wires the package registrar, the queued package processor and the
 * system-message processor. It also reads the app's config file and builds a log4net repository,
 * then instantiates the app class and calls its Initialize. Only after that does it create service
 * module managers in parallel. Start and Stop drive the scheduler, the app and its module
 * instances. Incoming packages pass through the queue into the registrar. The same object is the
 * IServiceApplicationContext handed to the app, so its properties depend on Initialize having run.
 */
using Melbevia.Connect;
using Melbevia.Connect.Services.Local;
using Melbevia.Retail.IntegrationAgent.Contracts;
using Melbevia.Retail.IntegrationAgent.Management;
using Melbevia.Retail.IntegrationAgent.Packages;
using Melbevia.Retail.IntegrationAgent.Platform;
using Melbevia.Retail.IntegrationAgent.Platform.Scheduling;
using Melbevia.Retail.IntegrationAgent.Proxy.LocalAgentSvc;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace Melbevia.Retail.IntegrationAgent.Runtime
{
    /// <summary>
    /// Represents an application that is managed by the Melbevia Integration Agent.  A service application
    /// is a type of application that exposes one or more service modules.  
    /// </summary>
    internal class ServiceAppManager : MarshalByRefObject, IServiceApplicationContext
    {
        /// <summary>
        /// Handles SystemMessage packages. It is registered as a package handler in Initialize, and
        /// this app's processor is stored under AppName.
        /// </summary>
        private SystemPackageProcessor _systemPackageProcessor;
        /// <summary>
        /// Source of AppName, the assembly file, the class name and the config file name. It is
        /// null until Initialize, so ToString, AppName and the directory properties throw before
        /// then.
        /// </summary>
        private ServiceAppMetadata _appDiscoveryInfo;



        private IFileHelper _fileHelper;
        private IDirectoryHelper _directoryHelper;
        /// <summary>
        /// Maps package type names to handlers. ServiceAppPackageProcessor forwards each dequeued
        /// package here.
        /// </summary>
        private PackageHandlerRegistrar _packageHandlerRegistrar;
        private ServiceAppPackageProcessor _packageProcessor;
        /// <summary>
        /// Log exposed to the app through IServiceApplicationContext.Log. It is created after
        /// ConfigureApp, so the app's own log4net settings are already known.
        /// </summary>
        private IRetailLogger _serviceAppLog;

        /// <summary>
        /// Filled concurrently by Parallel.ForEach in Initialize, which is why every access locks
        /// the list itself.
        /// </summary>
        [GuardedBy("self")]
        internal List<ServiceModuleManager> _serviceModuleManagers;

        private IAgentServices _agentServices;

        /// <summary>
        /// Per-application key/value variables. Reads and writes lock the dictionary itself.
        /// </summary>
        [GuardedBy("self")]
        private Dictionary<string, string> _serviceAppContext = new Dictionary<string, string>();
        
        /// <summary>
        /// Static, so every ServiceAppManager in the same app domain shares one logger.
        /// </summary>
        private static ILogger _logger;

        /// <summary>
        /// With AppName "A" and ClassName "B", this yields "A (B)".
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0} ({1})", this.AppName, _appDiscoveryInfo.ClassName);
        }


        /// <summary>
        /// Instances are reached across app domains through MarshalByRefObject, so the proxy must
        /// not expire while the app is hosted.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            // "null" means live forever
            return null;
        }

        internal ServiceAppPackageProcessor PackageProcessor
        {
            get
            {
                return _packageProcessor;
            }
        }

        internal PackageHandlerRegistrar PackageHandlerRegistrar
        {
            get
            {
                return _packageHandlerRegistrar;
            }
        }

        /// <summary>
        /// Can be set from outside, then overridden by a Disabled attribute in the app config
        /// during ConfigureApp. Initialize, Start and Stop all skip the app when it is true.
        /// </summary>
        public bool IsDisabled { get; set; }

        /// <summary>
        /// Inserts or overwrites, so the latest value for a key wins.
        /// </summary>
        public void SetApplicationVariable(string key, string value)
        {
            lock (_serviceAppContext)
            {
                if (!_serviceAppContext.ContainsKey(key))
                    _serviceAppContext.Add(key, value);
                else
                    _serviceAppContext[key] = value;
            }
        }

        /// <summary>
        /// Cross-application variables are kept by AgentServices. The as cast gives null unless
        /// GlobalContext.AgentServices is an AgentServices instance, and the call then throws
        /// NullReferenceException.
        /// </summary>
        public void SetApplicationVariable(string serviceAppName, string key, string value)
        {
            (this.GlobalContext.AgentServices as AgentServices).SetCrossServiceApplicationContext(serviceAppName, key, value);
        }


        public string GetApplicationVariable(string serviceAppName, string key)
        {
            return (this.GlobalContext.AgentServices as AgentServices).GetCrossServiceApplicationContext(serviceAppName, key);
        }

        /// <summary>
        /// A missing key returns null rather than throwing.
        /// </summary>
        public string GetApplicationVariable(string key)
        {
            string result = null;
            lock (_serviceAppContext)
            {
                if (_serviceAppContext.ContainsKey(key))
                    result = _serviceAppContext[key];
            }
            return result;
        }

        public IGlobalContext GlobalContext { get; private set; }

        public string AppName
        {
            get
            {
                return _appDiscoveryInfo.AppName;
            }
        }

        public string AppConfigFileName
        {
            get
            {
                return _appDiscoveryInfo.AppConfigFileName;
            }
        }

        /// <summary>
        /// Set in ConfigureApp from the app assembly's name, and only when an assembly file name is
        /// given.
        /// </summary>
        public Version Version { get; internal set; }

        /// <summary>
        /// The relaxed IServiceApplicationContext usu. uses RetailLogger as the type
        /// </summary>
        IRetailLogger IServiceApplicationContext.Log
        {
            get
            {
                return _serviceAppLog;
            }
        }
        
        /// <summary>
        /// Frame 1 is the caller, so the logger is named after the calling type. A call from a
        /// class Exporter in app Sales gets the logger "Sales:Exporter".
        /// </summary>
        public IRetailLogger GetLogger()
        {
            StackFrame frame = new StackTrace().GetFrame(1);
            MethodBase methodBase = frame.GetMethod();
            String methodName = methodBase.DeclaringType.Name;

            IRetailLogger log = GetLogger(AppName + ":" + methodName);

            return log;
        }

        /// <summary>
        /// The &lt;Config&gt; child of the app config file. It stays null when the file is absent
        /// or has no such element.
        /// </summary>
        public XElement ConfigurationXml { get; internal set; }

        public object Configuration { get; set; }

        /// <summary>
        /// The service app's temp directory - it is created here if it doesn't already exist.
        /// </summary>
        public string TempDirectory
        {
            get
            {
                // For a temp root C:\T and app A, the result is C:\T\A. The existence check runs
                // on every read, so each access may touch the file system.
                string directory = Path.Combine(this.GlobalContext.DirectoryConfig.TempDirectory, this.AppName);
                if (!_directoryHelper.Exists(directory))
                    _directoryHelper.CreateDirectory(directory);
                return directory;
            }
        }

        public string ServiceAppBinDirectory
        {
            get
            {
                // Each app's binaries sit in a subfolder of the agent bin directory named after
                // the app.
                return Path.Combine(this.GlobalContext.DirectoryConfig.BinDirectory, _appDiscoveryInfo.AppName);

            }
        }

        /// <summary>
        /// The AgentServices package-type check runs before the handler is stored. The same as-cast
        /// requirement applies as for cross-application variables.
        /// </summary>
        public void RegisterPackageHandler(string packageTypeName, IPackageHandler packageHandler)
        {
            (this.GlobalContext.AgentServices as AgentServices).VerifyPackageType(packageTypeName);
            _packageHandlerRegistrar.RegisterPackageHandler(packageTypeName, packageHandler);
        }

        /// <summary>
        /// Keyed by AppName, so system messages whose root element name equals this app's name
        /// reach this processor. A second registration for the same app throws from Dictionary.Add.
        /// </summary>
        public void RegisterSystemMessageProcessor(ISystemMessageProcessor systemMessageProcessor)
        {
            _systemPackageProcessor.RegisterSystemMessageProcessor(AppName, systemMessageProcessor);
        }


        /// <summary>
        /// SystemPackageProcessor turns IsSuccess and the result string into the package's
        /// processing status.
        /// </summary>
        public ISystemMessageResult CreateSystemMessageResult(bool isSuccess, string result)
        {
            return new ProcessSystemMessageResult() { IsSuccess = isSuccess, MessageResultString = result };
        }


        

        /// <summary>
        /// Created by the first GetLogger(string) call and reused afterwards; one repository is
        /// named after the app.
        /// </summary>
        internal log4net.Repository.ILoggerRepository LoggerRepository { get; set; }
        /// <summary>
        /// The first call builds and configures the repository. It uses the log4net element of the
        /// app's config file if there is one. Otherwise it copies the process config's log4net
        /// section and redirects the MainAppLog file. Later calls only create a logger in that
        /// repository. An empty module name becomes UNKNOWN.
        /// </summary>
        internal IRetailLogger GetLogger(string theModuleName)
        {
            if (LoggerRepository == null)
            {
                log4net.Repository.ILoggerRepository rep = log4net.LogManager.CreateRepository(AppName);
                this.LoggerRepository = rep;
                XmlElement startupConfig = null;
                // FullAppConfigInfo is filled by ConfigureApp, which therefore has to run before
                // the first call.
                if (FullAppConfigInfo != null && FullAppConfigInfo.Element("log4net") != null)
                {
                    // The element is reparsed into an XmlDocument because
                    // XmlConfigurator.Configure takes an XmlElement, not an XElement.
                    string log4NetElement = FullAppConfigInfo.Element("log4net").ToString(SaveOptions.DisableFormatting);
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(log4NetElement);
                    startupConfig = doc.DocumentElement;
                }
                else
                {
                    XmlDocument doc = new XmlDocument();
                    var ele = System.Configuration.ConfigurationManager.GetSection("log4net") as XmlElement;
                    doc.AppendChild(doc.ImportNode(ele, true));

                    // in here, we can have AppName to set the log file
                    XmlNode node = doc.DocumentElement.SelectSingleNode("appender[@name='MainAppLog']");
                    XmlNode filenode = node.SelectSingleNode("param[@name='File']");
                    XmlAttribute atr = filenode.Attributes["value"];
                    string str = atr.Value;
                    // Only the file name is replaced. C:\logs\agent.log for app Sales becomes
                    // C:\logs\Sales.log. With no separator, ind is -1 and the value becomes just
                    // Sales.log.
                    int ind = str.LastIndexOfAny(new[] { '\\', '/' });
                    
                    string appName = AppName;
                    // The agent's own service application logs to IntegrationAgent_System.log
                    // instead of a file named after it.
                    if (ServiceAppSystemManager.IsIntegrationAgentServiceApp(AppName))
                        appName = "IntegrationAgent_System";

                    atr.Value = str.Substring(0, ind + 1) + appName + ".log";
                    startupConfig = doc.DocumentElement;
                }

                log4net.Config.XmlConfigurator.Configure(rep, startupConfig);                
            }
            string actualModuleName = null;
            if (String.IsNullOrEmpty(theModuleName))
                actualModuleName = "UNKNOWN";
            else
                actualModuleName = theModuleName;

            log4net.ILog thisLog = null;
            // Each call wraps the log4net logger in a new RetailLogger, so loggers are not cached
            // here.
            thisLog = log4net.LogManager.GetLogger(AppName, actualModuleName);
            IRetailLogger retailLog = new RetailLogger(thisLog);

            return retailLog;
            
        }

        internal XElement FullAppConfigInfo { get; set; }

        internal IServiceApplication ServiceAppInstance { get; set; }

        /// <summary>
        /// The app instance is created once, from the assembly file and class name, and cached, so
        /// Initialize, Start and Stop all talk to the same object. A creation failure is logged and
        /// returns null. A caller that then invokes the app hits a NullReferenceException, which
        /// each caller's own try block logs.
        /// </summary>
        internal IServiceApplication LoadModule()
        {
            try
            {
                IServiceApplication result = null;

                if (ServiceAppInstance != null)
                    result = ServiceAppInstance;
                else
                {
                 
                    ObjectHandle handle = Activator.CreateInstanceFrom(_appDiscoveryInfo.AssemblyFileName, _appDiscoveryInfo.ClassName);

                    result = (IServiceApplication)handle.Unwrap();
                    
                    ServiceAppInstance = result;
                }
                return result;
            }
            catch (Exception ex)
            {
                Log.LogException(String.Format("LoadModule [{0}]", AppName), ex);
                return null;
            }
        }

        /// <summary>
        /// In a secondary domain, this builds a fresh AgentRuntimeApp and injects the agent
        /// services and host base address. In the default domain, it reuses the singleton. It
        /// returns the registered package types and the version when Initialize succeeds, and null
        /// otherwise.
        /// </summary>
        public ServiceAppManagerInitInfo InitializeForAppDomain(string entryAssemblyFileName, IAgentServices agentServices, ServiceAppMetadata appDiscoveryInfo, string hostBaseAddressString)
        {
            ServiceAppManagerInitInfo initInfo = null;
           
            //hacking for now since we need to pass this back to the remote AppDomain via the IAgentServices
            //interface and we don't' have a contract yet.  The hack is to 
            //elevate the IAgentServices to a member.  We know that only this AppDomain will be using it.
            _agentServices = agentServices;

            AgentRuntimeApp agentRuntimeApp = null;
            if (AgentRuntimeApp.IsServiceAppDomain)
            {
                agentRuntimeApp = new AgentRuntimeApp(entryAssemblyFileName);
                agentRuntimeApp.Initialize();
                Log.Info("Initializing service application [{0}] in secondary app domain.", appDiscoveryInfo.AppName);
                var gbContext = agentRuntimeApp.GlobalContext;
                gbContext.AgentServices = _agentServices;
                gbContext.HostBaseAddressString = hostBaseAddressString;                
            }
            else
            {
                Log.Info("Initializing service application [{0}] in default app domain.", appDiscoveryInfo.AppName);
                agentRuntimeApp = AgentRuntimeApp.AgentRuntimeAppSingleton;
            }

            ServiceAppMetadata appDiscInfo = appDiscoveryInfo.CreateCopy();
            if (Initialize(agentRuntimeApp.GlobalContext, appDiscInfo, new FileHelper(), new DirectoryHelper()))
            {
                initInfo = new ServiceAppManagerInitInfo();
                initInfo.PackageTypes = this.PackageHandlerRegistrar.GetRegisteredPackageTypes();
                initInfo.VersionString = this.Version.ToString();
            }
            return initInfo;
        }


        /// <summary>
        /// The order matters: fields and processors first; then the SystemMessage handler
        /// registration; then ConfigureApp, which sets IsDisabled, the config and the version; then
        /// the logger, which reads that config; and only then the app. Module managers are created
        /// only when the app's Initialize returns true. The result is false when the app is
        /// disabled, returns false or throws.
        /// </summary>
        private bool Initialize(IGlobalContext globalContext, ServiceAppMetadata appDiscoveryInfo, IFileHelper fileHelper, IDirectoryHelper directoryHelper)
        {
            bool result = false;

            this.GlobalContext = globalContext;            
            _appDiscoveryInfo = appDiscoveryInfo;            
            _fileHelper = fileHelper;
            _directoryHelper = directoryHelper;
            _serviceModuleManagers = new List<ServiceModuleManager>();
            _packageHandlerRegistrar = new PackageHandlerRegistrar();
            _packageProcessor = new ServiceAppPackageProcessor(this);
            _systemPackageProcessor = new SystemPackageProcessor(globalContext);

            // Registered before the app adds its own handlers, so SystemMessage is always among
            // the package types reported back to the caller.
            this.RegisterPackageHandler(SystemPackageProcessor.SystemMsgPackageTypeName, _systemPackageProcessor);

            ConfigureApp();

            _serviceAppLog = GetLogger(_appDiscoveryInfo.AppName);

            if (!this.IsDisabled)
            {
                IServiceApplication serviceApplication = LoadModule();

                try
                {
                    result = serviceApplication.Initialize(this);

                    if (!result)
                        Log.Warn("The {0} service app's initialization returned false.  Service modules will not be loaded for this app.", AppName);
                }
                catch (Exception ex)
                {
                    Log.LogException(String.Format("Exception initializing service application [{0}]", AppName), ex);
                }

                //only continue if initialization was successful
                if (result && _appDiscoveryInfo.DiscoveredServiceModules.Any())
                {
                    // Module initializations run concurrently and each catches its own exception.
                    // One failing module does not stop the others, and their results do not change
                    // the return value.
                    Parallel.ForEach(_appDiscoveryInfo.DiscoveredServiceModules, o => InitializeServiceModuleManager(o));
                }
                                
                Log.Info("Initialized service app => {0}", AppName);
            }
            else
            {
                Log.Warn("The {0} app has been configured as disabled ({1}).  Service modules will not be loaded for this app.", AppName, _appDiscoveryInfo.AppConfigFileName);
            }

            return result;
        }

        /// <summary>
        /// Create an instance of a service module and bind it to an IAppEndpoint, which serves as 
        /// its connector to the Agent.
        /// </summary>
        private bool InitializeServiceModuleManager(ServiceModuleMetadata discoveredServiceModule)
        {
            bool result = false;
            try
            {
                ServiceModuleManager serviceModuleManager = new ServiceModuleManager(this, discoveredServiceModule);
                lock (_serviceModuleManagers)
                {
                    _serviceModuleManagers.Add(serviceModuleManager);
                }

                result = serviceModuleManager.Initialize();
            }
            catch (Exception ex)
            {
                Log.LogException(String.Format("InitializeServiceModuleManager [{0}]", discoveredServiceModule.ServiceModuleName), ex);
            }
            return result;
        }


        /// <summary>
        /// The agent's own service app reads its config from the agent bin directory; other apps
        /// read from their own bin subfolder. A missing file leaves the config properties null and
        /// IsDisabled unchanged. A Disabled value that bool.Parse rejects throws out of
        /// ConfigureApp and therefore out of Initialize.
        /// </summary>
        internal void ConfigureApp()
        {
            XElement appConfigXml = null;
            string binDir;

            if (ServiceAppSystemManager.IsIntegrationAgentServiceApp(this.AppName))
                binDir = GlobalContext.DirectoryConfig.BinDirectory;
            else
                binDir = ServiceAppBinDirectory;

            string appConfigFile = Path.Combine(binDir, _appDiscoveryInfo.AppConfigFileName);
            
            if (_fileHelper.Exists(appConfigFile))
            {
                Log.Info("Loading service app config file [{0}]", appConfigFile);
                appConfigXml = _fileHelper.LoadXmlFile(appConfigFile);
            }

            if (appConfigXml != null)
            {
                FullAppConfigInfo = appConfigXml;

                // Read the <Config> element.
                ConfigurationXml = appConfigXml.Element("Config");
            }

            // override the disabled flag if it's been set directly in the service app config file
            if (appConfigXml != null && appConfigXml.Attribute("Disabled") != null)
                IsDisabled = bool.Parse(appConfigXml.Attribute("Disabled").Value);

            if (IsDisabled)
                Log.Warn("Service application [{0}] is marked as disabled in {1} config file and WILL NOT be loaded. Service modules for this service application will also not be loaded.", AppName, _appDiscoveryInfo.AppConfigFileName);

            // Assembly.LoadFrom loads the app assembly into the current domain just to read its
            // version.
            if (!String.IsNullOrEmpty(_appDiscoveryInfo.AssemblyFileName))
                this.Version = Assembly.LoadFrom(_appDiscoveryInfo.AssemblyFileName).GetName().Version;
        }


        /// <summary>
        /// The scheduler starts before the app. Module instances start only if the app's Start
        /// returns true, and only those marked IsLoaded. Because result is set before the module
        /// loop, an exception from a module is logged and Start still returns true.
        /// </summary>
        internal bool Start()
        {
            bool result = false;
            try
            {
                //don't even call into the app if it's disabled
                if (!IsDisabled)
                {
                    // We will start up scheduling at the appdomain at the service application level.  Not sure
                    // if we should start and stop scheduling at the service module level, so, for now we start
                    // and stop at the serivce application level
                    SystemScheduler.Instance.Start();

                    IServiceApplication serviceApplication = LoadModule();

                    if (serviceApplication.Start())
                    {
                        result = true;

                        
                        lock (_serviceModuleManagers)
                        {
                            foreach (var serviceModulManager in from o in _serviceModuleManagers.SelectMany(o => o.Instances) where o.IsLoaded select o)
                                serviceModulManager.Start();
                        }

                        Log.Info("Started service app => {0}", AppName);
                    }
                    else
                    {
                        Log.Warn("Service application [{0}] could not start - service modules for this service application will not be started", AppName);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogException(String.Format("Start [{0}]", AppName), ex);
            }
            return result;
        }

        /// <summary>
        /// Stops the scheduler, then the app, then every module instance without an IsLoaded
        /// filter. An exception at any step is logged and skips the remaining steps.
        /// </summary>
        internal void Stop()
        {
            try
            {
                //don't even call into the app if it's disabled
                if (!IsDisabled)
                {
                    SystemScheduler.Instance.Stop();

                    IServiceApplication serviceApplication = LoadModule();
                    serviceApplication.Stop();
                    
                    lock (_serviceModuleManagers)
                    {
                        foreach (var serviceModulManager in _serviceModuleManagers.SelectMany(o => o.Instances))
                            serviceModulManager.Stop();
                    }

                    Log.Info("Stopped service app => {0}", AppName);
                }
            }
            catch (Exception ex)
            {
                Log.LogException(String.Format("Stop [{0}]", AppName), ex);
            }
        }

        /// <summary>
        /// Returns once the package is queued; the handling itself happens later on the processor's
        /// thread-pool worker.
        /// </summary>
        public void ProcessIncomingPackage(Package package)
        {
            PackageProcessor.HandlePackage(package);
        }

        private static ILogger Log
        {
            get
            {
                if (_logger == null)
                    _logger = LoggingFactory.GetLogger();
                return _logger;
            }
        }



        /// <summary>
        /// Processes packages off the queue.  Spins workers async to the
        /// service application manager's thread.
        /// </summary>
        internal class ServiceAppPackageProcessor : PackageProcessorBase
        {
            private ServiceAppManager _parent;

            public ServiceAppPackageProcessor(ServiceAppManager parent)
            {
                _parent = parent;
            }

            /// <summary>
            /// Runs on the base class's queue worker, one package at a time, and hands each package
            /// to the parent's registrar.
            /// </summary>
            protected override void ProcessPackage(Package package)
            {
                _parent.PackageHandlerRegistrar.HandlePackage(package);
            }
        }
    }

    /// <summary>
    /// Serializable so the result of InitializeForAppDomain crosses the app domain boundary by
    /// value.
    /// </summary>
    [Serializable]
    class ServiceAppManagerInitInfo
    {        
        public string[] PackageTypes { get; set; }
        public string VersionString { get; set; }
    }
}
