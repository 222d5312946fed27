/*
 * Short product codes sent with a serial number to the integration agent to check each feature's
 * registration.
 */
namespace Melbevia.Retail.CounterPointCore
{
    internal class ProductCodes
    {
        public const string SmartAlerts = "SA";
        public const string CustomerConnect = "CC";
        public const string NROIntegration = "NRO";
    }
}
