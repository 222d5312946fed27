using System.ServiceProcess;

namespace Melbevia.Retail.IntegrationAgent.Platform
{
    /// <summary>
    /// A ServiceController behind IServiceControllerHelper (callers cast it back to ServiceController to wait for a status).
    /// </summary>
    public class ServiceControllerHelper : ServiceController, IServiceControllerHelper
    {
        public ServiceControllerHelper(string name)
            : base(name)
        {
        }
    }
}
