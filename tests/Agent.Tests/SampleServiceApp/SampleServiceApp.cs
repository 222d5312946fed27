using System;
using Melbevia.Retail.IntegrationAgent;

namespace Melbevia.Retail.SampleServiceApp
{
    [ServiceApplication("SampleServiceApp")]
    class SampleServiceApplication : IServiceApplication
    {
        IServiceApplicationContext _appContext;

        public bool Initialize(IServiceApplicationContext appContext)
        {
            _appContext = appContext;
            _appContext.Log.Info("=====> {0} service application [{1}] - INITIALIZING in AppDomain [{2}] <=====", _appContext.AppName, _appContext.Version, AppDomain.CurrentDomain.FriendlyName);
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
    /// Hands its instance's site key list to the agent's application, as CounterPointCore does for the Updater.
    /// </summary>
    [ServiceModule("SiteKeys")]
    public class SiteKeysServiceModule : IServiceModule
    {
        IServiceModuleContext _context;

        public bool Initialize(IServiceModuleContext serviceModuleContext)
        {
            _context = serviceModuleContext;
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
            string siteKeyList = _context.InstanceConfig.Element("SiteKeyList").Value;
            _context.AppContext.SetApplicationVariable("MelbeviaIntegrationAgent", "SiteKeyList", siteKeyList);
            _context.Log.Info("MelbeviaIntegrationAgent/SiteKeyList is now [{0}]", _context.AppContext.GetApplicationVariable("MelbeviaIntegrationAgent", "SiteKeyList"));
        }
    }
}
