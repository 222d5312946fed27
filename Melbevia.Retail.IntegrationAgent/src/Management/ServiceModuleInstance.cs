/*
 * Hosts one named instance of a service module and serves as the context the module sees.
 * InitializeServiceModuleInstance creates the module from its assembly file and calls its
 * Initialize with this context, where the module can fill SchedulerConfig and the concurrency
 * settings. Start then calls the module's Start and registers Execute with SystemScheduler under
 * the instance's ToString name, and Stop removes that job before stopping the module. Execute runs
 * the module once per scheduled run, or once for each item of a collection in parallel.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Melbevia.Retail.IntegrationAgent.Platform;
using Melbevia.Retail.IntegrationAgent.Platform.Scheduling;

namespace Melbevia.Retail.IntegrationAgent.Management
{
    //--------------------------------------------------------------------------
    // ServiceModuleInstance
    //--------------------------------------------------------------------------
    //! One named instance of a service module: it creates the module, is the module's context, and runs
    //! the module's Execute on the AppDomain's SystemScheduler as the module's SchedulerConfig asks.
    internal class ServiceModuleInstance : IServiceModuleContext
    {
        private static ILogger _logger;
        private IServiceModule _serviceModule;
        private IRetailLogger _serviceModuleLog;

        public ServiceModuleInstance(ServiceModuleManager serviceModuleManager, string instanceName)
        {
            ServiceModuleManager = serviceModuleManager;
            InstanceName = instanceName;
            // Until the module changes it, UseCronSchedule is false and IntervalMinutes is 0, so
            // Start would schedule nothing.
            SchedulerConfig = new SchedulerConfig();
            ConcurrencyThreadCount = 1;
        }

        /// <summary>
        /// Custom ToString() output for the service module instance.
        /// </summary>
        public override string ToString()
        {
            // Gives names like Sales:Export:Nightly; Start and Stop use it as the scheduler job
            // name, so its parts must not change between the two calls, and Log uses it as its
            // logger name.
            return ServiceModuleManager.ServiceAppManager.AppName + ":" + ServiceModuleName + ":" + InstanceName;
        }

        //======================================================================
        // Public
        //======================================================================
        //! The service module manager that owns this instance
        public ServiceModuleManager ServiceModuleManager { get; private set; }

        //! True once the module has been created and its Initialize returned true
        public bool IsLoaded { get; private set; }

        #region IServiceModuleContext Members

        public IGlobalContext GlobalContext
        {
            get { return ServiceModuleManager.ServiceAppManager.GlobalContext; }
        }

        public IServiceApplicationContext AppContext
        {
            get { return ServiceModuleManager.ServiceAppManager; }
        }

        public IAgentServices AgentServices
        {
            get { return GlobalContext.AgentServices; }
        }

        public IRetailLogger Log
        {
            // Created on first use and kept for later calls.
            get { return _serviceModuleLog ?? (_serviceModuleLog = ServiceModuleManager.ServiceAppManager.GetLogger(ToString())); }
        }

        public IRetailLogger GetLogger()
        {
            // Frame 1 is the method that called GetLogger, so a call from a class Poller in app
            // Sales yields a logger named Sales:Poller.
            StackFrame frame = new StackTrace().GetFrame(1);
            return ServiceModuleManager.ServiceAppManager.GetLogger(AppContext.AppName + ":" + frame.GetMethod().DeclaringType.Name);
        }

        public string ServiceModuleName
        {
            get { return ServiceModuleManager.ServiceModuleName; }
        }

        public string InstanceName { get; private set; }

        public XElement InstanceConfig { get; private set; }

        public ISchedulerConfig SchedulerConfig { get; private set; }

        public string TempDirectory
        {
            get { return AppContext.TempDirectory; }
        }

        public int ConcurrencyThreadCount { get; set; }

        public Func<IEnumerable> ConcurrencyCollectionFactory { get; set; }

        #endregion

        //======================================================================
        // Implementation
        //======================================================================
        internal void InitializeServiceModuleInstance(XElement instanceConfig)
        {
            InstanceConfig = instanceConfig;
            try
            {
                // CreateInstanceFrom takes the assembly file path and returns a handle; Unwrap
                // gives the module object itself.
                _serviceModule = (IServiceModule)Activator.CreateInstanceFrom(ServiceModuleManager.AssemblyName, ServiceModuleManager.ClassName).Unwrap();

                // The module gets this object as its context and may set SchedulerConfig,
                // ConcurrencyThreadCount and ConcurrencyCollectionFactory here, before Start and
                // Execute read them.
                IsLoaded = _serviceModule.Initialize(this);
                if (IsLoaded)
                    PlatformLog.Info("Initialized service module instance => {0}", this);
                else
                    PlatformLog.Warn("Service module instance [{0}] initialization returned false - it will not be started.", this);
            }
            catch (Exception ex)
            {
                // If creation or Initialize throws, IsLoaded stays false and the exception does
                // not reach the caller.
                PlatformLog.LogException(String.Format("InitializeServiceModuleInstance [{0}]", this), ex);
            }
        }

        internal void Start()
        {
            try
            {
                // A module whose Start returns false gets no job, so Execute is never scheduled
                // for it.
                if (!_serviceModule.Start())
                {
                    PlatformLog.Warn("Service module instance [{0}] could not start - it will not be scheduled.", this);
                    return;
                }

                TimeSpan startDelay = TimeSpan.FromMinutes(SchedulerConfig.StartDelayMinutes);
                // A cron schedule takes precedence over an interval; with neither cron nor a
                // positive interval the module is started but never scheduled. With
                // IntervalMinutes 15 and StartDelayMinutes 2, the job is registered with a 2
                // minute delay and a 15 minute interval.
                if (SchedulerConfig.UseCronSchedule)
                    SystemScheduler.Instance.ScheduleJob(ToString(), Execute, null, startDelay, SchedulerConfig.CronSchedule);
                else if (SchedulerConfig.IntervalMinutes > 0)
                    SystemScheduler.Instance.ScheduleJob(ToString(), Execute, null, startDelay, TimeSpan.FromMinutes(SchedulerConfig.IntervalMinutes), SchedulerConfig.IntervalRunImmediately);

                PlatformLog.Info("Started service module instance => {0}", this);
            }
            catch (Exception ex)
            {
                PlatformLog.LogException(String.Format("Start [{0}]", this), ex);
            }
        }

        internal void Stop()
        {
            try
            {
                // The job is removed before the module is stopped; the module's Stop is only
                // called if its Initialize returned true.
                SystemScheduler.Instance.UnscheduleJob(ToString());
                if (IsLoaded)
                    _serviceModule.Stop();

                PlatformLog.Info("Stopped service module instance => {0}", this);
            }
            catch (Exception ex)
            {
                PlatformLog.LogException(String.Format("Stop [{0}]", this), ex);
            }
        }

        /// <summary>
        /// The scheduled job: one Execute, or one Execute per item of the module's concurrency collection.
        /// </summary>
        private void Execute(object state)
        {
            // The factory is called on every run, so the collection can differ from run to run.
            // Each item is passed to the module's Execute in place of the scheduler state, with at
            // most ConcurrencyThreadCount at once; a count of 0 or below is raised to 1, and 10
            // items with a count of 4 run at most 4 at a time. Parallel.ForEach returns only when
            // all items have finished.
            if (ConcurrencyCollectionFactory == null)
                _serviceModule.Execute(state);
            else
                Parallel.ForEach(ConcurrencyCollectionFactory().Cast<object>(), new ParallelOptions() { MaxDegreeOfParallelism = Math.Max(1, ConcurrencyThreadCount) }, o => _serviceModule.Execute(o));
        }

        /// <summary>
        /// Platform log shared by all instances in this AppDomain, separate from each instance's
        /// Log, which writes to the service application's log.
        /// </summary>
        private static ILogger PlatformLog
        {
            get
            {
                if (_logger == null)
                    _logger = LoggingFactory.GetLogger();

                return _logger;
            }
        }
    }

    /// <summary>
    /// The schedule a service module sets in its Initialize; read when the module instance starts.
    /// </summary>
    internal class SchedulerConfig : ISchedulerConfig
    {
        /// <summary>
        /// When true, CronSchedule is used and the interval settings are not read.
        /// </summary>
        public bool UseCronSchedule { get; set; }

        public string CronSchedule { get; set; }

        public int StartDelayMinutes { get; set; }

        public int IntervalMinutes { get; set; }

        public bool IntervalRunImmediately { get; set; }
    }
}
