/*
 * Gives a module its view of the host: global and application contexts, agent services, logging,
 * names, instance XML and scheduling settings.
 */
namespace Melbevia.Retail.IntegrationAgent
{
    using System;
    using System.Collections;
    using System.Xml.Linq;

    public interface IServiceModuleContext
    {
        IGlobalContext GlobalContext { get; }

        IServiceApplicationContext AppContext { get; }

        IAgentServices AgentServices { get; }

        IRetailLogger Log { get; }

        IRetailLogger GetLogger();

        string ServiceModuleName { get; }

        string InstanceName { get; }

        XElement InstanceConfig { get; }

        ISchedulerConfig SchedulerConfig { get; }

        string TempDirectory { get; }

        /// <summary>
        /// This member and the factory below are the only settable ones here, so the module can
        /// write them as well as read them.
        /// </summary>
        int ConcurrencyThreadCount { get; set; }

        Func<IEnumerable> ConcurrencyCollectionFactory { get; set; }
    }
}
