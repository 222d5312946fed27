/*
 * Site types of a top level directory, as written in the Type attribute of Companies.xml. A single
 * company site (0) keeps one active company; the store sites that SingleCompanyModel discovers are
 * single company sites, which it saves with Type="0".
 */
namespace CompanyEditor
{
    public static class Common
    {
        public enum SITE_TYPE
        {
            SINGLECO = 0
        }
    }

    public static class EnumTopLevelSiteType
    {
        public const int Store = (int)Common.SITE_TYPE.SINGLECO;
    }
}
