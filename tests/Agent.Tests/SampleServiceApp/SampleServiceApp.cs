/*
 * Defines a service application that, when initialized, keeps its context and registers one
 * package handler for "SampleOrder" packages and one system message processor; Start and Stop only
 * log. The handler marks each received order as processed and then dispatches a new package of the
 * same type whose payload is a receipt naming the original package id. The processor succeeds only
 * for the "Echo" command. A scheduled module copies a value from its instance configuration into
 * another application's variable. Every member uses the context stored by its Initialize, so
 * Initialize must run before Start, Stop, HandlePackage or Execute.
 */
using System;
using System.Xml.Linq;
using Melbevia.Connect;
using Melbevia.Retail.IntegrationAgent;

namespace Melbevia.Retail.SampleServiceApp
{
    [ServiceApplication("SampleServiceApp")]
    class SampleServiceApplication : IServiceApplication
    {
        /// <summary>
        /// Assigned only in Initialize; Start and Stop dereference it, so calling them first
        /// throws.
        /// </summary>
        IServiceApplicationContext _appContext;

        public bool Initialize(IServiceApplicationContext appContext)
        {
            _appContext = appContext;
            _appContext.Log.Info("=====> {0} service application [{1}] - INITIALIZING in AppDomain [{2}] <=====", _appContext.AppName, _appContext.Version, AppDomain.CurrentDomain.FriendlyName);
            // The handler is keyed by package type name, and HandlePackage reuses the same name
            // for the answer it dispatches.
            _appContext.RegisterPackageHandler("SampleOrder", new SampleOrderHandler(_appContext));
            _appContext.RegisterSystemMessageProcessor(new SampleSystemMessageProcessor(_appContext));
            return true;
        }

        public bool Start()
        {
            _appContext.Log.Info("=====> {0} service application - STARTING <=====", _appContext.AppName);
            return true;
        }

        public bool Stop()
        {
            _appContext.Log.Info("=====> {0} service application - STOPPING <=====", _appContext.AppName);
            return true;
        }
    }

    /// <summary>
    /// Acknowledges each SampleOrder package and answers the host with a SampleOrderReceipt (of the same package type).
    /// </summary>
    class SampleOrderHandler : IPackageHandler
    {
        IServiceApplicationContext _appContext;

        public SampleOrderHandler(IServiceApplicationContext appContext)
        {
            _appContext = appContext;
        }

        public void HandlePackage(Package package)
        {
            _appContext.Log.Info("SampleOrder package [{0}] received: {1}", package.PackageId, package.Payload);
            // The status is set before the answer is dispatched, so the inbound package is already
            // acknowledged as succeeded even if DispatchPackage then throws.
            _appContext.GlobalContext.AgentServices.SetPackageProcessingStatus(package.PackageId, true, "SampleOrder handled");
            // Only id, type and payload are set; for an incoming id g the payload is
            // <SampleOrderReceipt PackageId="g" />, with g in the Guid's default hyphenated form.
            _appContext.GlobalContext.AgentServices.DispatchPackage(new Package
            {
                PackageId = Guid.NewGuid(),
                PackageTypeName = "SampleOrder",
                PayloadTypeId = PayloadType.Message,
                Payload = new XElement("SampleOrderReceipt", new XAttribute("PackageId", package.PackageId)).ToString()
            });
        }
    }

    /// <summary>
    /// Answers the system message &lt;SampleServiceApp Command="Echo"&gt;; refuses other commands.
    /// </summary>
    class SampleSystemMessageProcessor : ISystemMessageProcessor
    {
        IServiceApplicationContext _appContext;

        public SampleSystemMessageProcessor(IServiceApplicationContext appContext)
        {
            _appContext = appContext;
        }

        public ISystemMessageResult ProcessSystemMessage(string command, XElement systemMessageParameters)
        {
            _appContext.Log.Info("System message [{0}] received", command);
            // One case-sensitive comparison drives both arguments: "Echo" with an empty Parameters
            // element gives (true, "Echo: <Parameters />"), while "echo" or any other command
            // gives false and "Unknown command echo".
            return _appContext.CreateSystemMessageResult(command == "Echo", command == "Echo" ? "Echo: " + systemMessageParameters : "Unknown command " + command);
        }
    }

    /// <summary>
    /// Hands its instance's site key list to the agent's application, as CounterPointCore does for the Updater.
    /// </summary>
    [ServiceModule("SiteKeys")]
    public class SiteKeysServiceModule : IServiceModule
    {
        IServiceModuleContext _context;

        public bool Initialize(IServiceModuleContext serviceModuleContext)
        {
            _context = serviceModuleContext;
            // An interval schedule rather than a cron one: Execute runs once right away and then
            // every minute.
            _context.SchedulerConfig.UseCronSchedule = false;
            _context.SchedulerConfig.IntervalMinutes = 1;
            _context.SchedulerConfig.IntervalRunImmediately = true;
            return true;
        }

        public bool Start()
        {
            return true;
        }

        public bool Stop()
        {
            return true;
        }

        public void Execute(object state)
        {
            // The instance configuration needs a SiteKeyList child; without one, Element returns
            // null and reading Value throws. Value is the element's text only, so any child
            // elements contribute their text, not their markup.
            string siteKeyList = _context.InstanceConfig.Element("SiteKeyList").Value;
            _context.AppContext.SetApplicationVariable("MelbeviaIntegrationAgent", "SiteKeyList", siteKeyList);
            // The variable is read back rather than the local being logged, so the log shows what
            // the application holds after the set.
            _context.Log.Info("MelbeviaIntegrationAgent/SiteKeyList is now [{0}]", _context.AppContext.GetApplicationVariable("MelbeviaIntegrationAgent", "SiteKeyList"));
        }
    }
}
