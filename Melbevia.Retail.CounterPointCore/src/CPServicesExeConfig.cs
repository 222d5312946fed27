/*
 * Names for finding a company alias attribute on a CoreServiceConfig element in a service
 * executable's config file.
 */
namespace Melbevia.Retail.CounterPointCore
{
    internal class CPServicesExeConfig
    {
        public const string FileName = "CpSvcs.exe.config";

        public const string XPATH_CORE_SERVICE_CONFIG = "./CoreServiceConfig";

        public const string COMPANY_ALIAS_ATTR = "CompanyAlias";
    }

}
