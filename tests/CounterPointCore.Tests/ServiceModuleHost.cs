/*
 * One object plays the service module context, the application context, the scheduler config and
 * the logger; its context properties return itself, null or fixed values, and its log and
 * registration methods ignore their input. Application variables live in one dictionary keyed
 * "app/key". The one-key overloads use AppName, so a module's own variables and the ones it sets
 * for another app, such as a site key list, can both be read back by tests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;
using Melbevia.Retail.IntegrationAgent;

// What the agent gives a service module: its module and app context and scheduler config (no AppDomain, no scheduler, no log).
class ServiceModuleHost : IServiceModuleContext, IServiceApplicationContext, ISchedulerConfig, IRetailLogger
{
    /// <summary>
    /// Public so tests can inspect it; every read and write locks on the dictionary itself, so
    /// calls from different threads do not interleave.
    /// </summary>
    public readonly Dictionary<string, string> Variables = new Dictionary<string, string>();

    public ServiceModuleHost(string binDirectory, XElement instanceConfig)
    {
        ServiceAppBinDirectory = binDirectory;
        InstanceConfig = instanceConfig;
    }

    public void SetApplicationVariable(string key, string value) { SetApplicationVariable(AppName, key, value); }
    /// <summary>
    /// Setting an existing key replaces its value.
    /// </summary>
    public void SetApplicationVariable(string serviceAppName, string key, string value) { lock (Variables) Variables[serviceAppName + "/" + key] = value; }
    public string GetApplicationVariable(string key) { return GetApplicationVariable(AppName, key); }
    /// <summary>
    /// A missing key returns null rather than throwing.
    /// </summary>
    public string GetApplicationVariable(string serviceAppName, string key) { lock (Variables) return Variables.TryGetValue(serviceAppName + "/" + key, out var v) ? v : null; }

    /// <summary>
    /// GlobalContext and AgentServices are null, so module code that dereferences them throws under
    /// this host.
    /// </summary>
    public IGlobalContext GlobalContext => null;
    public IServiceApplicationContext AppContext => this;
    public IAgentServices AgentServices => null;
    public IRetailLogger Log => this;
    public IRetailLogger GetLogger() => this;
    public string ServiceModuleName => "CounterPointCore";
    public string InstanceName => "default";
    public XElement InstanceConfig { get; }
    public ISchedulerConfig SchedulerConfig => this;
    public string TempDirectory => System.IO.Path.GetTempPath();
    public int ConcurrencyThreadCount { get; set; }
    public Func<IEnumerable> ConcurrencyCollectionFactory { get; set; }
    /// <summary>
    /// A new Version 1.0 is built on each read.
    /// </summary>
    public Version Version => new Version(1, 0);
    public string AppName => "CounterPointCore";
    public XElement ConfigurationXml => null;
    public object Configuration { get; set; }
    public string ServiceAppBinDirectory { get; }
    /// <summary>
    /// Package handlers and system message processors are accepted and dropped;
    /// CreateSystemMessageResult returns null.
    /// </summary>
    public void RegisterPackageHandler(string packageTypeName, IPackageHandler packageHandler) { }
    public void RegisterSystemMessageProcessor(ISystemMessageProcessor systemMessageProcessor) { }
    public ISystemMessageResult CreateSystemMessageResult(bool isSuccess, string result) => null;

    /// <summary>
    /// Scheduler settings keep their defaults (false, null, 0) unless a test sets them.
    /// </summary>
    public bool UseCronSchedule { get; set; }
    public string CronSchedule { get; set; }
    public int StartDelayMinutes { get; set; }
    public int IntervalMinutes { get; set; }
    public bool IntervalRunImmediately { get; set; }

    /// <summary>
    /// Every logging call discards its arguments; a Func argument is never invoked.
    /// </summary>
    public void Debug(string format, params object[] args) { }
    public void Debug(string format, params Func<object>[] args) { }
    public void Info(string format, params object[] args) { }
    public void Warn(string format, params object[] args) { }
    public void Error(string format, params object[] args) { }
    public void LogException(string message, Exception exception) { }
}
