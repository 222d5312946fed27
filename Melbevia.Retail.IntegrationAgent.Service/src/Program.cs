/*
 * Entry point that hands one CyleFen instance to ServiceBase.Run, which blocks while the service
 * control manager drives its start and stop callbacks.
 */
using System.ServiceProcess;

namespace Melbevia.Retail.IntegrationAgent.Service
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [System.LoaderOptimization(System.LoaderOptimization.MultiDomainHost)]
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
            { 
                new CyleFen() 
            };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
