/*
 * Lists the lifecycle states of the service application; Unknown is zero, so an unset value reads
 * as Unknown.
 */
using Melbevia.Connect.Services;
using Melbevia.Connect.Services.Local;
using Melbevia.Retail.IntegrationAgent.Runtime.DataModel;

namespace Melbevia.Retail.IntegrationAgent.Management
{
    internal enum ServiceApplicationState
    {
        Unknown = 0,
        Initialized,
        InitializationFailed,
        Started,
        StartupFailed,
        Stopped,
        StopFailed
    }
}
