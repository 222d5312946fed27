/*
 * Boots and runs a messaging service host. Construction sets the working directory, logging,
 * persistence providers, the database connection and the stored local options. Unless the instance
 * is web-hosted, it also builds WCF service registries for the remote and local endpoints, and in
 * both modes it then populates default configuration data. Start re-reads the stored options,
 * creates the inbound and outbound folders, starts one folder watcher per configured dispatch
 * entry and starts the shared ContactManager singleton; Stop and Dispose shut these down. Every
 * storage step uses providers from ProviderFactory, which RegisterProviders fills, so the call
 * order inside Initialize matters.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel.Description;
using System.Text;
using System.Xml;

using Melbevia.Connect.Services.Local;
using Melbevia.Connect.Persistence;
using Melbevia.Connect.Security;
using Melbevia.Connect.Core;
using Melbevia.Connect.Logging;
using Melbevia.Connect.Wcf.Bindings;
using Melbevia.Platform.DataAccess;
using Melbevia.Platform.Logging;
using Melbevia.Platform.WcfTransport;
using Melbevia.Platform.WcfTransport.Client;
using Melbevia.Platform.WcfTransport.Server;

namespace Melbevia.Connect.Service
{
    /// <summary>
    /// Holds the running flag, the watchers created by Start and the two registries built during
    /// Initialize. It drives the process-wide ContactManager singleton and the static UseSsl flags
    /// of the binding types, so every live instance shares them.
    /// </summary>
    public class MelbeviaConnect : IDisposable
    {
        #region Constructors

        /// <summary>
        /// Instantiates a new MelbeviaConnect instance
        /// </summary>
        public MelbeviaConnect()
        {
            // The parameterless form leaves _isWebHost false, so Initialize also builds both
            // service registries.
            Initialize();
        }

        /// <summary>
        /// Passing true makes Initialize skip both WCF registries and makes Start and Stop skip the
        /// watchers and the ContactManager; Start then never sets _isRunning, so IsRunning stays
        /// false for a web host.
        /// </summary>
        public MelbeviaConnect(bool isWebHost)
        {
            _isWebHost = isWebHost;
            // The flag must be assigned before Initialize runs, because Initialize reads it to
            // decide whether to configure the registries.
            Initialize();
        }

        /// <summary>
        /// Public and called by both constructors; calling it again on a live instance repeats
        /// every step, including provider registration and building new registries into the
        /// existing fields.
        /// </summary>
        public void Initialize()
        {
            try
            {
                // Runs first so that relative paths used later, such as the default Inbound and
                // Outbound folders and an SQL CE data source, resolve against the executable's
                // folder rather than the launcher's working directory.
                SetupCurrentDirectory();
                
                // Logging is set up before the provider and database steps so that their failures
                // can be written by the catch block below.
                InitializeLogging();

                // Must come before any step that calls ProviderFactory.Instance.CreateProvider,
                // which includes CreateSqlCeDatabase, ConfigureLocalOptions, the local registry's
                // destination lookup and PopulateDefaultConfigurationData.
                RegisterProviders();

                // The data access configuration, plus the SQL CE file if one is named, has to
                // exist before ConfigureLocalOptions reads and writes options through the
                // persistence providers.
                ConfigureDatabaseConnection();

                ConfigureLocalOptions();
                
                // Both registry steps assign RemoteWSHttpBinding.UseSsl and
                // RemoteFileHttpBinding.UseSsl; the local step runs second, so the value it
                // derives from the stored package destinations is the one that remains.
                if (!_isWebHost)
                {
                    ConfigureRemoteServiceRegistry();
                    ConfigureLocalServiceRegistry();
                }

                // Runs in both hosting modes, after the database and the local options are in
                // place.
                PopulateDefaultConfigurationData();
            }
            catch (Exception e)
            {
                // Collects the messages of the inner exception chain only; the outer exception's
                // own message is formatted separately below.
                StringBuilder messageToIgnore = new StringBuilder(200);
                // Exception initialization can be quite long and complex, lets log the errors
                Exception lastException = e.InnerException;
                // Follows InnerException links until null, and each pass logs the text collected
                // so far with leading and trailing braces trimmed. For an outer exception with
                // inner A whose inner is B, it logs "A" and then "AB".
                while (lastException != null)
                {
                    messageToIgnore.Append(lastException.Message);
                    lastException = lastException.InnerException;
                    Log.Error(messageToIgnore.ToString().Trim('{','}'));
                }

                // The final text holds the outer type name, its message and the joined inner
                // messages, in that order.
                string message = string.Format("Exception thrown in constructor: Type={0}, Message={1} {2}", e.GetType().Name, e.Message, messageToIgnore.ToString());
                Log.Error(message);
                // Rethrows with the original exception as the inner one, so any failing step
                // aborts construction of the instance.
                throw new InvalidOperationException(message, e);
            }
        }

        #endregion
        
        /// <summary>
        /// Starts the default MelbeviaConnect instance
        /// </summary>
        public void Start()
        {
            try
            {
                // Once running, repeated Start calls do nothing. For a web host only
                // SetFinalRuntimeProperties runs and the flag stays false, so every Start call
                // repeats it.
                if (!_isRunning)
                {
                    SetFinalRuntimeProperties();
                    if (!_isWebHost)
                    {
                        // Watchers start before the ContactManager, and _isRunning is set only
                        // after both calls return, so an exception from either leaves IsRunning
                        // false.
                        StartFileSystemDispatchWatchers();
                        StartContactManager();
                        _isRunning = true;
                    }
                }
            }
            catch (Exception e)
            {
                // Same inner-message collection as in Initialize.
                StringBuilder messageToIgnore = new StringBuilder(200);
                // Exception initialization can be quite long and complex, lets log the errors
                Exception lastException = e.InnerException;
                while (lastException != null)
                {
                    messageToIgnore.Append(lastException.Message);
                    lastException = lastException.InnerException;
                    Log.Error(messageToIgnore.ToString().Trim('{', '}'));
                }

                string message = string.Format("Exception thrown from Start: Type={0}, Message={1} {2}", e.GetType().Name, e.Message, messageToIgnore.ToString());
                Log.Error(message);
                // Unlike Initialize, the wrapped exception carries only the message text and not
                // the original exception as its inner exception.
                throw new InvalidOperationException(message);
            }
        }

        /// <summary>
        /// Stops the default MelbeviaConnect instance
        /// </summary>
        public void Stop()
        {
            try
            {
                // Nothing happens unless a self-hosted Start completed, so a web-host instance or
                // one whose Start threw returns without stopping anything.
                if (_isRunning)
                {
                    if (!_isWebHost)
                    {
                        // Watchers are stopped but kept in _dispatchWatchers; Dispose disposes and
                        // clears them, and the next Start clears the list and builds new ones.
                        foreach (FileSystemDispatchWatcher watcher in _dispatchWatchers)
                        {
                            watcher.StopWatcher();
                        }
                        ContactManager.Instance.Stop();
                    }

                    _isRunning = false;
                }
            }
            catch (Exception e)
            {
                // Errors here are only logged, never rethrown, so a failing Stop does not stop
                // Dispose from running its own cleanup afterwards.
                StringBuilder messageToIgnore = new StringBuilder(200);
                // Exception initialization can be quite long and complex, lets log the errors
                Exception lastException = e.InnerException;
                while (lastException != null)
                {
                    messageToIgnore.Append(lastException.Message);
                    lastException = lastException.InnerException;
                    Log.Error(messageToIgnore.ToString().Trim('{', '}'));
                }

                string message = string.Format("Exception thrown from Stop: Type={0}, Message={1} {2}", e.GetType().Name, e.Message, messageToIgnore.ToString());
                Log.Error(message);
            }
        }

        #region Properties
        /// <summary>
        /// Gets a value that indicates whether the default MelbeviaConnect instance is being hosted by a running
        /// WindowsService
        /// </summary>
        public bool IsRunning
        {
            // True only between a self-hosted Start that finished both its steps and the next
            // Stop.
            get { return _isRunning; }
        }
        
        /// <summary>
        /// Path where to place incoming messages
        /// </summary>
        public String InboundPackagePath
        {
            get
            {
                // Each read loads the options from storage through a fresh persistence context, so
                // it returns the latest stored value rather than a cached one.
                LocalConfigurationOptions localOptions = GetLocalOptions();
                return localOptions.InboundPackagePath;
            }
            set
            {
                // Reloads the whole options object, changes this one field and writes the whole
                // object back. ConfigureLocalOptions overwrites this path on every Initialize,
                // either from the InboundPath setting or with "Inbound", and the folder itself is
                // only created at the next Start.
                LocalConfigurationOptions localOptions = GetLocalOptions();
                localOptions.InboundPackagePath = value;
                UpdateLocalOptions(localOptions);
            }
        }

        /// <summary>
        /// Path to look for messages to send or pickup
        /// </summary>
        public String OutboundPackagePath
        {
            get
            {
                // Same fresh load per read as InboundPackagePath. ConfigureLocalOptions replaces
                // the stored value on each Initialize, with the OutboundPath setting or
                // "Outbound".
                LocalConfigurationOptions localOptions = GetLocalOptions();
                return localOptions.OutboundPackagePath;
            }
            set
            {
                LocalConfigurationOptions localOptions = GetLocalOptions();
                localOptions.OutboundPackagePath = value;
                UpdateLocalOptions(localOptions);
            }
        }

        /// <summary>
        /// Indicates whether messages are to be placed into their own subfolder under the inbound path
        /// </summary>
        public Boolean InboundFoldersBySender
        {
            // Unlike the two paths, ConfigureLocalOptions changes this flag only when the
            // InboundFoldersBySender setting is present, so a value set here survives Initialize
            // when that setting is absent.
            get
            {
                LocalConfigurationOptions localOptions = GetLocalOptions();
                return localOptions.InboundFoldersBySender;
            }
            set
            {
                LocalConfigurationOptions localOptions = GetLocalOptions();
                localOptions.InboundFoldersBySender = value;
                UpdateLocalOptions(localOptions);
            }
        }
        #endregion
        
        /// <summary>
        /// Stops first, then disposes every watcher and the shared ContactManager, then whichever
        /// registries were built.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Stop();
                foreach (FileSystemDispatchWatcher watcher in _dispatchWatchers)
                {
                    watcher.Dispose();
                }
                _dispatchWatchers.Clear();

                // Disposed in both hosting modes, even though only a self-hosted Start starts it.
                ContactManager.Instance.Dispose();

                // The remote registry stays null for a web host or when RemoteServiceHost is
                // unset, and the local one stays null for a web host, hence the null checks.
                if (_remoteServiceRegistry != null)
                {
                    _remoteServiceRegistry.Dispose();
                }
                if (_localServiceRegistry != null)
                {
                    _localServiceRegistry.Dispose();
                }
            }
            catch (Exception exc)
            {
                StringBuilder messageToIgnore = new StringBuilder(200);
                // Initialization can be quite long and complex, lets log the errors
                Exception lastException = exc.InnerException;
                while (lastException != null)
                {
                    messageToIgnore.Append(lastException.Message);
                    lastException = lastException.InnerException;
                    Log.Error(messageToIgnore.ToString().Trim('{', '}'));
                }

                string message = string.Format("Exception thrown from Dispose: Type={0}, Message={1} {2}", exc.GetType().Name, exc.Message, messageToIgnore.ToString());
                Log.Error(message);
            }
        }
            /// <summary>
            /// GetEntryAssembly returns null when the process was not started from a managed entry
            /// point, for example under a web server, so the executing assembly's location is used
            /// as the fallback.
            /// </summary>
            private void SetupCurrentDirectory()
        {
            string location = String.Empty;
            Assembly myAssembly = System.Reflection.Assembly.GetEntryAssembly();

            if (myAssembly != null)
            {
                location = myAssembly.Location;
            }
            else
            {
                myAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                if (myAssembly != null)
                {
                    location = myAssembly.Location;
                }
            }

            Environment.CurrentDirectory = System.IO.Path.GetDirectoryName(location);
        }

        private void InitializeLogging()
        {
            // Skipped once LoggingFactory reports logging enabled, so later instances in the same
            // process leave the existing setup as it is.
            if (!LoggingFactory.LoggingEnabled)
            {
                var log4netNodeContents = string.Empty;
                // A section named IxsaVanLog4Net is preferred. Its child nodes are copied under a
                // new log4net root, so the configurator receives the same shape as a plain log4net
                // section.
                var log4netSection = ConfigurationManager.GetSection("IxsaVanLog4Net") as XmlNode;
                if (log4netSection != null)
                {
                    var log4netNode = new XmlDocument();
                    log4netNode.LoadXml("<log4net/>");

                    foreach (XmlNode innerNode in log4netSection.ChildNodes)
                    {
                        // ImportNode with deep set to true copies the node and its subtree into
                        // the new document; a node owned by the configuration document cannot be
                        // appended to another document directly.
                        XmlNode importedNode = log4netNode.ImportNode(innerNode, true);
                        log4netNode.DocumentElement.AppendChild(importedNode);
                    }
                    log4netNodeContents = log4netNode.DocumentElement.OuterXml;
                }
                else
                {
                    // Otherwise a standard log4net section is passed through unchanged; with
                    // neither section present, the configurator receives an empty string.
                    log4netSection = ConfigurationManager.GetSection("log4net") as XmlNode;
                    if (log4netSection != null)
                    {
                        log4netNodeContents = log4netSection.OuterXml;
                    }
                }
                var configurator = new IxsaVanLoggingConfigurator(log4netNodeContents);
                LoggingFactory.InitializeLogging("Melbevia.Connect.Platform", "Melbevia.Connect.Logging.IxsaVanLoggingProvider", configurator);
            }
        }

        /// <summary>
        /// Builds the local HTTP service host and points the client registry at it. It chooses SSL
        /// for the remote bindings from the stored destinations, registers the client endpoints
        /// and, when any SSL is in use, installs thumbprint checking for outgoing HTTPS
        /// connections.
        /// </summary>
        private void ConfigureLocalServiceRegistry()
        {
            string scheme = "http";
            string localhost = ConfigurationManager.AppSettings["LocalServiceHost"];
            string localPortConfig = ConfigurationManager.AppSettings["LocalServicePort"];
            // The port falls back to 8000 when LocalServicePort is missing or not an integer;
            // TryParse writes 0 on failure, hence the reassignment.
            int localPort = 8000;
            if (!int.TryParse(localPortConfig, out localPort))
                localPort = 8000;

            // Only the text true, in any letter case, enables SSL; a missing key or any other
            // value leaves it off.
            bool isSslLocal = false;
            if (ConfigurationManager.AppSettings["LocalServiceUseSsl"] != null &&
                        ConfigurationManager.AppSettings["LocalServiceUseSsl"].ToLower() == "true")
            {
                isSslLocal = true;
            }
            // A static flag on the binding type, so it applies to every local binding built in
            // this process from now on.
            LocalHttpBinding.UseSsl = isSslLocal;

            string discoveryPortConfig = ConfigurationManager.AppSettings["ServiceDiscoveryPort"];
            int discoveryPort = localPort;
            int.TryParse(discoveryPortConfig, out discoveryPort);
            _localServiceRegistry = new WcfServiceRegistry(scheme, localhost, localPort);

            // Need to set the BaseAddress so that we can connect to the Local Contact Service
            WcfClientRegistry.Instance.BaseAddress = UriResolver.ResolveUri(scheme, localhost, localPort);

            // Add behaviors that will be used when building the ServiceRegistry
            AddServiceBehaviors(_localServiceRegistry);

            ServiceAssemblyManager manager = new ServiceAssemblyManager(ServiceAssemblyDeploymentLocation.BIN);
            ServiceAssemblyManagerConfigurator configurator = new ServiceAssemblyManagerConfigurator(
                new string[] {Assembly.GetExecutingAssembly().FullName}
            );
            configurator.Configure(manager);
            // The same manager registers services into the local host here and client endpoints
            // into WcfClientRegistry.Instance further down.
            manager.RegisterAssemblies(_localServiceRegistry);
            // Mono's ServiceHost.Open leaves an open transaction scope as the thread's ambient transaction; the
            // database connections opened later on this thread would join it and hold their locks for good
            System.Transactions.Transaction.Current = null;

            bool useSslRemote = false;
            IConfigurationPersistence configurationPersistence = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();
            IPersistenceContext persistenceContext = ProviderFactory.Instance.CreateProvider<IPersistenceContext>();
            // The finally block releases the connection opened here even if the destination lookup
            // throws.
            try
            {
                persistenceContext.OpenDBConnection();
                List<PackageDestination> packageDestinations = configurationPersistence.GetPackageDestinations(persistenceContext);
                foreach (PackageDestination destination in packageDestinations)
                {
                    if (!string.IsNullOrEmpty(destination.Url))
                    {
                        useSslRemote = destination.Url.StartsWith("https");
                        break;
                    }
                }
            }
            finally
            {
                if (persistenceContext != null)
                {
                    persistenceContext.Dispose();
                }
            }

            // These assignments replace whatever ConfigureRemoteServiceRegistry set from
            // RemoteServiceUseSsl.
            RemoteWSHttpBinding.UseSsl = useSslRemote;
            RemoteFileHttpBinding.UseSsl = useSslRemote;
            if (useSslRemote)
            {
                Log.Info("Using SSL in WCF bindings used to connect with remote service and file transfer service");
            }

            // Now configure our remote client registry
            manager.RegisterAssemblies(WcfClientRegistry.Instance);

            // Certificate checking is installed when either side uses SSL, and only then is the
            // SslCertificateThumbprint setting read.
            if (useSslRemote || isSslLocal)
            {
                // Spaces are removed so that a thumbprint copied with spaced hex pairs compares
                // equal to the unspaced hash string.
                _sslCertificateThumbprint = ConfigurationManager.AppSettings["SslCertificateThumbprint"].Replace(" ", "");
                // ServicePointManager's callback is process-wide, so it governs every HTTPS
                // connection made through the framework's HTTP stack in this process.
                ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;
            }
        }

        private void ConfigureRemoteServiceRegistry()
        {
            // Without a RemoteServiceHost setting nothing is built and _remoteServiceRegistry
            // stays null.
            if (ConfigurationManager.AppSettings["RemoteServiceHost"] == null)
                return;

            string scheme = "http";
            string remoteHost = ConfigurationManager.AppSettings["RemoteServiceHost"];
            string remotePortConfig = ConfigurationManager.AppSettings["RemoteServicePort"];
            int remotePort = 8000;
            // Same 8000 fallback as the local port, because TryParse writes 0 when parsing fails.
            if (!int.TryParse(remotePortConfig, out remotePort))
                remotePort = 8000;
            _remoteServiceRegistry = new WcfServiceRegistry(scheme, remoteHost, remotePort);

            // Add behaviors that will be used when building the ServiceRegistry
            AddServiceBehaviors(_remoteServiceRegistry);

            // Uses the REMOTE_BIN deployment location, while the local registry uses BIN.
            ServiceAssemblyManager manager = new ServiceAssemblyManager(ServiceAssemblyDeploymentLocation.REMOTE_BIN);
            ServiceAssemblyManagerConfigurator configurator = new ServiceAssemblyManagerConfigurator(
                new string[] { Assembly.GetExecutingAssembly().FullName }
            );
            configurator.Configure(manager);

            bool isSslRemote = false;
            if(ConfigurationManager.AppSettings["RemoteServiceUseSsl"] != null && 
                ConfigurationManager.AppSettings["RemoteServiceUseSsl"].ToLower() == "true")
            {
                isSslRemote = true;
            }
            // Set before the services are registered below; ConfigureLocalServiceRegistry later
            // reassigns both flags when it runs.
            RemoteWSHttpBinding.UseSsl = isSslRemote;
            RemoteFileHttpBinding.UseSsl = isSslRemote;
            if (isSslRemote)
            {
                Log.Info("Using SSL for remote service and file transfer service");
            }

            manager.RegisterAssemblies(_remoteServiceRegistry);
            // Mono's ServiceHost.Open leaves an open transaction scope as the thread's ambient transaction
            System.Transactions.Transaction.Current = null;
        }

        /// <summary>
        /// Adds one shared throttling behavior under both behavior names, so services that name
        /// either behavior get the same limits, in the local and in the remote registry alike.
        /// </summary>
        private void AddServiceBehaviors(WcfServiceRegistry serviceRegistry)
        {
            // Configure the Service Throttling
            ServiceThrottlingBehavior throttle = new ServiceThrottlingBehavior();
            //LocalHost means a web server such as IIS which is hosting multiple service types
            //RemoteHost means a single WindowsService hosting a RemoteService type

            //MaxConcurrentCalls: calls to the service
            //MaxConcurrentInstances: all calls to all services
            //MaxConcurrentSessions: sessions per single service
            //   * Sessions *
            //   An agent will have one session open to RemoteService and multiple sessions to a single instance of Local Service (the agent doesn't know how many services there are). With
            //   a connected agent, it'll take 2 sessions for Remote+Local services if the agent is running on the same box as the service.
            //   With a thick client connecting to the remote service, each desktop will take 2 sessions.
            //MaxConcurrentInstances=(agents*2)+(desktops*1) You might need to double this for the web service if you have no desktops connecting to remote service

            throttle.MaxConcurrentCalls = 32;
            // By the sizing rule above, 50 instances fits 20 agents and 10 desktops, because
            // 20*2+10 = 50; calls are capped lower, at 32.
            throttle.MaxConcurrentInstances = 50;
            throttle.MaxConcurrentSessions = 50;
 
            // The same throttle object is registered under both names.
            serviceRegistry.AddServiceBehavior("LocalServiceBehavior", throttle);
            serviceRegistry.AddServiceBehavior("RemoteServiceBehavior", throttle);
        }

        /// <summary>
        /// Loads the stored local options, overlays the app settings, writes the result back once,
        /// and then creates the watched folders. The inbound and outbound paths and the purge
        /// schedule are replaced on every run; the other fields change only when their setting is
        /// present.
        /// </summary>
        private void ConfigureLocalOptions()
        {
            IConfigurationPersistence configurationPersistence = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();
            IPersistenceContext persistenceContext = ProviderFactory.Instance.CreateProvider<IPersistenceContext>();
            LocalConfigurationOptions localOptions = configurationPersistence.GetLocalOptions(persistenceContext);
            // A null result aborts Initialize through its catch block.
            if (localOptions == null)
                throw new NullReferenceException("Unable to retrieve Local Options");

            //overrides from settings
            string tempPath = ConfigurationManager.AppSettings["TemporaryPath"];
            // The temporary path is replaced only when the setting is non-empty, but its folder is
            // created in either case.
            if (!string.IsNullOrEmpty(tempPath))
            {
                localOptions.TemporaryPath = tempPath;
            }
            if (!System.IO.Directory.Exists(localOptions.FullTemporaryPath))
            {
                System.IO.Directory.CreateDirectory(localOptions.FullTemporaryPath);
            }

            string inboundPath = ConfigurationManager.AppSettings["InboundPath"];
            // The fallbacks are relative folder names, which resolve against the directory set by
            // SetupCurrentDirectory.
            if (string.IsNullOrEmpty(inboundPath))
            {
                localOptions.InboundPackagePath = "Inbound";
            }
            else
            {
                localOptions.InboundPackagePath = inboundPath;
            }

            string outboundPath = ConfigurationManager.AppSettings["OutboundPath"];
            if (string.IsNullOrEmpty(outboundPath))
            {
                localOptions.OutboundPackagePath = "Outbound";
            }
            else
            {
                localOptions.OutboundPackagePath = outboundPath;
            }

            // Any non-empty value other than true, in any letter case, stores false.
            string inboundFoldersBySender = ConfigurationManager.AppSettings["InboundFoldersBySender"];
            if (!string.IsNullOrEmpty(inboundFoldersBySender))
            {
                localOptions.InboundFoldersBySender = inboundFoldersBySender.ToLower() == "true";
            }

            #region Purge Options
            string inboundPurgeDaysValue = ConfigurationManager.AppSettings["InboundPurgeDays"];
            if (!string.IsNullOrEmpty(inboundPurgeDaysValue))
            {
                // The initial 3 is not a fallback: when parsing fails, the stored purge days are
                // left untouched.
                int purgeDays = 3;
                if (int.TryParse(inboundPurgeDaysValue, out purgeDays))
                {
                    localOptions.InboundPurgeDays = purgeDays;
                    Log.Debug("localOptions.InboundPurgeDays = [{0}]", localOptions.InboundPurgeDays);
                }
            }

            string outboundPurgeDaysValue = ConfigurationManager.AppSettings["OutboundPurgeDays"];
            if (!string.IsNullOrEmpty(outboundPurgeDaysValue))
            {
                // Same rule as the inbound count: unparsable text leaves the stored value
                // unchanged.
                int purgeDays = 3;
                if (int.TryParse(outboundPurgeDaysValue, out purgeDays))
                {
                    localOptions.OutboundPurgeDays = purgeDays;
                    Log.Debug("localOptions.OutboundPurgeDays = [{0}]", localOptions.OutboundPurgeDays);
                }
            }

            string notCompletedPurgeDaysValue = ConfigurationManager.AppSettings["NotCompletedPurgeDays"];
            if (!string.IsNullOrEmpty(notCompletedPurgeDaysValue))
            {
                // The initial 10 is likewise overwritten by TryParse, so unparsable text keeps the
                // stored value.
                int purgeDays = 10;
                if (int.TryParse(notCompletedPurgeDaysValue, out purgeDays))
                {
                    localOptions.NotCompletedPurgeDays = purgeDays;
                    Log.Debug("localOptions.NotCompletedPurgeDays = [{0}]", localOptions.NotCompletedPurgeDays);
                }
            }

            // A missing setting resets the schedule to the built-in default, replacing any stored
            // schedule.
            string purgeSchedule = ConfigurationManager.AppSettings["PurgeSchedule"];
            if (string.IsNullOrEmpty(purgeSchedule))
            {
                localOptions.PurgeSchedule = "30 4 1-31 * *"; // Default to 4:30 am every day
            }
            else
            {
                localOptions.PurgeSchedule = purgeSchedule;
            }

            
            #endregion

            #region FileSystemDispatch from config
            XmlElement fileDispatchSection = (XmlElement)ConfigurationManager.GetSection("fileSystemDispatch");
            if (fileDispatchSection != null)
            {
                // Each watch child element adds one dispatch entry.
                XmlNodeList watchList = fileDispatchSection.SelectNodes("watch");
                if (watchList != null)
                {
                    foreach (XmlNode watchNode in watchList)
                    {
                        string path = string.Empty;
                        // A watch element without a path attribute adds an entry with an empty
                        // folder name.
                        if (watchNode.SelectSingleNode("@path") != null) { path = watchNode.SelectSingleNode("@path").InnerText;}

                       
                        FileSystemDispatch fileDispatch = new FileSystemDispatch();
                        fileDispatch.FolderToWatch = path;
                        // Entries are appended to whatever list the stored options already hold.
                        localOptions.FileDispatchWatchList.Add(fileDispatch);
                       
                    }
                }
            }
            #endregion

            // Written back before the folder loop, so the stored options include the configured
            // watch entries even if creating a folder throws.
            configurationPersistence.UpdateLocalOptions(persistenceContext, localOptions);
            persistenceContext.Dispose();

            #region Log FileSystem Watch Configuration
            if (localOptions.FileDispatchWatchList.Count > 0)
            {
                Log.Info("Watching the following folder(s) for files");
                foreach (FileSystemDispatch fileDispatch in localOptions.FileDispatchWatchList)
                {
                    // Missing watch folders are created during Initialize, before Start launches
                    // the watchers that use them.
                    if (!System.IO.Directory.Exists(fileDispatch.FolderToWatch))
                    {
                        System.IO.Directory.CreateDirectory(fileDispatch.FolderToWatch);
                    }
                    Log.Info("     {0}", fileDispatch.FolderToWatch);
                }
            }
            #endregion
        }

        /// <summary>
        /// Maps each persistence, processing, notification and security interface to a type name of
        /// the form "Type,Assembly". An app setting named after the interface overrides the
        /// built-in default. Later CreateProvider calls resolve these names.
        /// </summary>
        private void RegisterProviders()
        {
            // The two persistence settings are read together, and each is then used for its own
            // registration.
            string customPackagePersistence = ConfigurationManager.AppSettings["IPackagePersistence"];

            string customConfigurationPersistence = ConfigurationManager.AppSettings["IConfigurationPersistence"];
            if (string.IsNullOrEmpty(customPackagePersistence))
            {
                ProviderFactory.Instance.RegisterProvider(typeof(IPackagePersistence), "Melbevia.Connect.Persistence.SqlPackagePersistence,Melbevia.Connect.Persistence");
            }
            else
            {
                ProviderFactory.Instance.RegisterProvider(typeof(IPackagePersistence), customPackagePersistence);
            }

            if (string.IsNullOrEmpty(customConfigurationPersistence))
            {
                ProviderFactory.Instance.RegisterProvider(typeof(IConfigurationPersistence), "Melbevia.Connect.Persistence.SqlConfigurationPersistence,Melbevia.Connect.Persistence");
            }
            else
            {
                ProviderFactory.Instance.RegisterProvider(typeof(IConfigurationPersistence), customConfigurationPersistence);
            }

            string customPurgeProcessor = ConfigurationManager.AppSettings["IPurgeProcessor"];
            if (string.IsNullOrEmpty(customPurgeProcessor))
            {
                ProviderFactory.Instance.RegisterProvider(typeof(IPurgeProcessor), "Melbevia.Connect.Persistence.PurgeManager,Melbevia.Connect.Persistence");
            }
            else
            {
                ProviderFactory.Instance.RegisterProvider(typeof(IPurgeProcessor), customPurgeProcessor);
            }

            string customPersistenceContext = ConfigurationManager.AppSettings["IPersistenceContext"];
            if (string.IsNullOrEmpty(customPersistenceContext))
            {
                ProviderFactory.Instance.RegisterProvider(typeof(IPersistenceContext), "Melbevia.Connect.Persistence.SqlPersistenceContext,Melbevia.Connect.Persistence");
            }
            else
            {
                ProviderFactory.Instance.RegisterProvider(typeof(IPersistenceContext), customPersistenceContext);
            }

            string customNotificationProvider = ConfigurationManager.AppSettings["INotificationProvider"];
            if (string.IsNullOrEmpty(customNotificationProvider))
            {
                ProviderFactory.Instance.RegisterProvider(typeof(INotificationProvider), "Melbevia.Connect.Services.Local.BroadcastNotificationProvider,Melbevia.Connect.Services.Local");
            }
            else
            {
                ProviderFactory.Instance.RegisterProvider(typeof(INotificationProvider), customNotificationProvider);
            }


            string customPackageProcessorPackageStatus = ConfigurationManager.AppSettings["IPackageProcessorPackageStatus"];
            if (string.IsNullOrEmpty(customPackageProcessorPackageStatus))
            {
                ProviderFactory.Instance.RegisterProvider(typeof(Messages.IPackageProcessorPackageStatus), "Melbevia.Connect.Core.Processors.PackageProcessorPackageStatus,Melbevia.Connect.Core");
            }
            else
            {
                ProviderFactory.Instance.RegisterProvider(typeof(Messages.IPackageProcessorPackageStatus), customPackageProcessorPackageStatus);
            }

            string customPackageProcessorFileToDownload = ConfigurationManager.AppSettings["IPackageProcessorFileToDownload"];
            if (string.IsNullOrEmpty(customPackageProcessorFileToDownload))
            {
                ProviderFactory.Instance.RegisterProvider(typeof(Messages.IPackageProcessorFileToDownload), "Melbevia.Connect.Core.Processors.PackageProcessorFileToDownload,Melbevia.Connect.Core");
            }
            else
            {
                ProviderFactory.Instance.RegisterProvider(typeof(Messages.IPackageProcessorFileToDownload), customPackageProcessorFileToDownload);
            }

            string customSecurityProvider = ConfigurationManager.AppSettings["ISecurityProvider"];
            if (string.IsNullOrEmpty(customSecurityProvider))
            {
                ProviderFactory.Instance.RegisterProvider(typeof(ISecurityProvider), "Melbevia.Connect.Core.Security.NativeSecurityProvider,Melbevia.Connect.Core");
            }
            else
            {
                ProviderFactory.Instance.RegisterProvider(typeof(ISecurityProvider), customSecurityProvider);
            }
        }

        /// <summary>
        /// Uses the first data access config found under default-IxsaVan, default or
        /// default-default, tried in that order. With none, it loads an SQL Server config built
        /// from DatabaseName and DatabaseServer with integrated authentication.
        /// </summary>
        private void ConfigureDatabaseConnection()
        {
            DataAccessConfig dac = DataConnectionManager.GetDefaultManager().GetConfig("default-IxsaVan");
            if (dac == null)
            {
                dac = DataConnectionManager.GetDefaultManager().GetConfig("default");
            }
            if (dac == null)
            {
                dac = DataConnectionManager.GetDefaultManager().GetConfig("default-default");
            }
            if (dac == null)
            {
                // A missing setting falls back to MelbeviaConnect, and a missing DatabaseServer
                // falls back to the local SQLEXPRESS instance.
                string databaseName = ConfigurationManager.AppSettings["DatabaseName"];
                if (string.IsNullOrEmpty(databaseName))
                {
                    databaseName = "MelbeviaConnect";
                }
                string databaseServer = ConfigurationManager.AppSettings["DatabaseServer"];
                if (string.IsNullOrEmpty(databaseServer))
                {
                    databaseServer = @"localhost\SQLEXPRESS";
                }
                var defaultConfig = new Melbevia.Platform.DataAccess.SqlServer.SqlServerDataAccessConfig();
                defaultConfig.ConnectionServer = databaseServer;
                defaultConfig.ConnectionDbName = databaseName;
                defaultConfig.AuthenticationMode = "Integrated";
                DataConnectionManager.GetDefaultManager().LoadConfiguration(defaultConfig);
            }
            else if (dac is Melbevia.Platform.DataAccess.SqlCe.SqlCeDataAccessConfig)
            {
                // A found SQL CE config gets its database file created and seeded; other found
                // configs are used as loaded.
                CreateSqlCeDatabase(dac);
            }
        }

        /// <summary>
        /// Creates the SQL CE database file that the config names, with the RC* tables of the schema that ships in
        /// Melbevia.Connect.Persistence, when the file does not exist yet or is empty (the agent's seed database)
        /// </summary>
        private void CreateSqlCeDatabase(DataAccessConfig dac)
        {
            var connectionString = new System.Data.Common.DbConnectionStringBuilder();
            connectionString.ConnectionString = dac.FullConnectionString;
            // DbConnectionStringBuilder parses the connection string so the file path can be read
            // by key; key lookup ignores case, and a missing Data Source key makes the indexer
            // throw.
            string databaseFile = (string)connectionString["Data Source"];
            // An existing non-empty file counts as already created and is left alone; a
            // zero-length file is seeded again.
            if (System.IO.File.Exists(databaseFile) && new System.IO.FileInfo(databaseFile).Length > 0)
            {
                return;
            }
            Log.Info("Creating database {0}", System.IO.Path.GetFullPath(databaseFile));
            // Opening with OpenOrCreate and closing at once leaves an empty file at the path
            // before the schema runs.
            System.IO.File.Open(databaseFile, System.IO.FileMode.OpenOrCreate).Close();

            string schema;
            // The schema is an embedded resource of the persistence assembly, found through the
            // assembly that defines IPackagePersistence.
            using (var schemaReader = new System.IO.StreamReader(typeof(IPackagePersistence).Assembly.GetManifestResourceStream("Melbevia.Connect.Persistence.Schema.RCTables.sql")))
            {
                schema = schemaReader.ReadToEnd();
            }
            using (IPersistenceContext persistenceContext = ProviderFactory.Instance.CreateProvider<IPersistenceContext>())
            {
                persistenceContext.OpenDBConnection();
                // The script is split on every semicolon and blank pieces are skipped, so it must
                // not contain semicolons inside a statement, such as in string literals.
                foreach (string statement in schema.Split(';'))
                {
                    if (statement.Trim().Length > 0)
                    {
                        persistenceContext.DBConnection.DataAccessor.ExecuteNonQuery(persistenceContext.DBConnection, System.Data.CommandType.Text, statement, null);
                    }
                }
            }
        }

        /// <summary>
        /// Both providers are checked for null before use; the context is disposed only after
        /// population returns.
        /// </summary>
        private void PopulateDefaultConfigurationData()
        {
            IConfigurationPersistence configurationPersistence = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();
            IPersistenceContext persistenceContext = ProviderFactory.Instance.CreateProvider<IPersistenceContext>();
            if (configurationPersistence == null || persistenceContext == null)
            {
                throw new NullReferenceException("Could not retrieve IConfigurationPersistence or IPersistenceContext");
            }
            configurationPersistence.PopulateDefaultConfigurationData(persistenceContext);
            persistenceContext.Dispose();
        }

        /// <summary>
        /// Reads the watch list fresh from storage, so it includes the entries written during
        /// Initialize, then starts one watcher per entry and keeps each one for Stop and Dispose.
        /// </summary>
        private void StartFileSystemDispatchWatchers()
        {
            IConfigurationPersistence configurationPersistence = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();
            IPersistenceContext persistenceContext = ProviderFactory.Instance.CreateProvider<IPersistenceContext>();
            LocalConfigurationOptions localOptions = configurationPersistence.GetLocalOptions(persistenceContext);
            // The context is released right after the read, since only the options object is
            // needed from here on.
            persistenceContext.Dispose();
            if (localOptions == null)
                throw new NullReferenceException("Unable to retrieve Local Options");

            // Clearing first means each Start builds the list anew instead of adding to earlier
            // watchers.
            _dispatchWatchers.Clear();
            foreach (FileSystemDispatch dispatch in localOptions.FileDispatchWatchList)
            {
                FileSystemDispatchWatcher dispatchWatcher = new FileSystemDispatchWatcher(dispatch);
                dispatchWatcher.StartWatcher();
                _dispatchWatchers.Add(dispatchWatcher);
            }
        }

        private void StartContactManager()
        {
            // Interval and retry values are applied only when they parse as integers; otherwise
            // the ContactManager keeps the values it already has.
            string activityIntervalValue = ConfigurationManager.AppSettings["ActivityIntervalMilliseconds"];
            int activityIntervalMilliseconds = 0;
            if (int.TryParse(activityIntervalValue, out activityIntervalMilliseconds))
            {
                ContactManager.Instance.ActivityIntervalMilliseconds = activityIntervalMilliseconds;
            }

            string retryDelayValue = ConfigurationManager.AppSettings["RetryDelaySeconds"];
            int retryDelaySeconds = 0;
            if (int.TryParse(retryDelayValue, out retryDelaySeconds))
            {
                ContactManager.Instance.RetryDelaySeconds = retryDelaySeconds;
            }

            // Now turn the ContactManager on
            ContactManager.Instance.Start();
        }

        /// <summary>
        /// Creates the stored inbound and outbound folders, with relative paths resolved against
        /// the working directory, and logs the effective paths; it runs in both hosting modes.
        /// </summary>
        private void SetFinalRuntimeProperties()
        {
            IConfigurationPersistence configurationPersistence = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();
            IPersistenceContext persistenceContext = ProviderFactory.Instance.CreateProvider<IPersistenceContext>();
            LocalConfigurationOptions localOptions = configurationPersistence.GetLocalOptions(persistenceContext);
            persistenceContext.Dispose();
            if (localOptions == null)
                throw new NullReferenceException("Unable to retrieve Local Options");

            // The Exists checks are not needed for correctness, because CreateDirectory also
            // returns normally when the folder is already there.
            if (!System.IO.Directory.Exists(localOptions.InboundPackagePath))
            {
                System.IO.Directory.CreateDirectory(localOptions.InboundPackagePath);
            }
            if (!System.IO.Directory.Exists(localOptions.OutboundPackagePath))
            {
                System.IO.Directory.CreateDirectory(localOptions.OutboundPackagePath);
            }
            Log.Info("Inbound path set to: {0}", localOptions.InboundPackagePath);
            Log.Info("Use inbound folders by sender: {0}", localOptions.InboundFoldersBySender);
            Log.Info("Outbound path set to: {0}", localOptions.OutboundPackagePath);
            Log.Info("Temporary path set to: {0}", localOptions.FullTemporaryPath);
        }

        /// <summary>
        /// Static helper for the properties. Each call creates its own providers and context and
        /// disposes the context before returning the options.
        /// </summary>
        private static LocalConfigurationOptions GetLocalOptions()
        {
            IConfigurationPersistence configurationPersistence = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();
            IPersistenceContext persistenceContext = ProviderFactory.Instance.CreateProvider<IPersistenceContext>();
            LocalConfigurationOptions localOptions = configurationPersistence.GetLocalOptions(persistenceContext);
            persistenceContext.Dispose();
            if (localOptions == null)
                throw new NullReferenceException("Unable to retrieve Local Options");
            return localOptions;
        }

        /// <summary>
        /// Rejects null with the same exception type and message as the read path, then writes
        /// through a fresh context.
        /// </summary>
        private static void UpdateLocalOptions(LocalConfigurationOptions localOptions)
        {
            if (localOptions == null)
                throw new NullReferenceException("Unable to retrieve Local Options");
            IConfigurationPersistence configurationPersistence = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();
            IPersistenceContext persistenceContext = ProviderFactory.Instance.CreateProvider<IPersistenceContext>();
            configurationPersistence.UpdateLocalOptions(persistenceContext, localOptions);
            persistenceContext.Dispose();
        }

        /// <summary>
        /// Accepts a server certificate only when its SHA-1 hash string equals the configured
        /// thumbprint, ignoring case; the match alone decides the result, whatever sslPolicyErrors
        /// reports.
        /// </summary>
        private bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            Log.Debug("ValidateServerCertificate: Expecting thumbprint #{0}", _sslCertificateThumbprint);
            // Only allow specific certificates to be used
            if (certificate.GetCertHashString().ToLower() == _sslCertificateThumbprint.ToLower())
            {
                Log.Info("The downloaded SSL certificate passed validation check");
                return true;
            }
            Log.Warn("Unexpected downloaded SSL certificate: thumbprint #{0}", certificate.GetCertHashString());
            return false;
        }

        #region privates
        /// <summary>
        /// Filled by Start, stopped by Stop, and disposed and emptied by Dispose.
        /// </summary>
        private List<FileSystemDispatchWatcher> _dispatchWatchers = new List<FileSystemDispatchWatcher>();
        /// <summary>
        /// Null for a web host; otherwise set by ConfigureLocalServiceRegistry.
        /// </summary>
        private WcfServiceRegistry _localServiceRegistry;
        private WcfServiceRegistry _remoteServiceRegistry;
        private string _sslCertificateThumbprint = "-1";
        private bool _isRunning;
        private bool _isWebHost;
        /// <summary>
        /// Backing field for Log, left null until the first log call.
        /// </summary>
        private ILogger _logger;
        #endregion
        #region privates: properties
        /// <summary>
        /// Gets access to the SystemLogger instance
        /// </summary>
        private ILogger Log
        {
            get
            {
                // Fetched lazily; in Initialize the first call comes after InitializeLogging has
                // run, unless an earlier step throws.
                if (_logger == null)
                {
                    _logger = LoggingFactory.GetLogger();
                }
                return _logger;
            }
        }
        #endregion
    }
}
