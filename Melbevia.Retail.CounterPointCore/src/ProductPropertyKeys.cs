/*
 * Upper-case property keys for the top-level directory, company alias and database version.
 */
namespace Melbevia.Retail.CounterPointCore
{
    internal class ProductPropertyKeys
    {
        public const string TopLevelDir = "TOP_LEVEL_DIR";
        public const string CompanyAlias = "COMPANY_ALIAS";
        public const string DbVersion = "DB_VERSION";
    }
}
