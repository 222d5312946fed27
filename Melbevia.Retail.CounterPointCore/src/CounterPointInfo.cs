/*
 * Shared string keys, mostly named after per-company or per-site values. They cover the site type,
 * store queries, the run conditions for the three features, serial number, top-level directory,
 * company alias, connection string, hub flag, server role and database version, plus the service
 * application name.
 */
namespace Melbevia.Retail.CounterPointCore
{
    internal class CounterPointInfo
    {
        public const string ServiceAppName = "CounterPointCore";

        public const string Key = "Key";
        public const string SiteType = "SiteType";
        public const string StoreQuery = "StoreQuery";
        public const string StoreInfoQuery = "StoreInfoQuery";
        public const string ProductProperties = "ProductProperties";
        public const string SmartAlertsRunCondition = "SmartAlertsRunCondition";
        public const string CustomerConnectRunCondition = "CustomerConnectRunCondition";
        public const string NROIntegrationRunCondition = "NROIntegrationRunCondition";
        public const string SerialNumber = "SerialNumber";
        public const string TopLevelDir = "TopLevelDir";
        public const string CompanyAlias = "CompanyAlias";
        public const string ConnectionString = "ConnectionString";
        public const string IsHub = "IsHub";
        public const string ServerRole = "ServerRole";
        public const string DbVersion = "DbVersion";

        /// <summary>
        /// The value of this key is "ExecutionInstanceInfo", not the constant's own name, so
        /// lookups must use the value.
        /// </summary>
        public const string CompanyInfo = "ExecutionInstanceInfo";

        public const string SiteKeyList = "SiteKeyList";
    }
}
