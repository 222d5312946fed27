using System;
using System.ServiceProcess;

namespace Melbevia.Retail.IntegrationAgent.Platform
{
    public interface IServiceControllerHelper
    {
        // Methods
        void Start();
        void Stop();
        void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout);


        bool CanStop
        {
            get;
        }

        // Properties
        ServiceControllerStatus Status //Gets the status of the service.
        {
            get;
        }

        string DisplayName //Gets or sets the friendly name that identifies the service to the user.
        {
            get;
            set;
        }

        string ServiceName //Gets or sets the name that identifies the service to the system.
        {
            get;
            set;
        }
    }
}
