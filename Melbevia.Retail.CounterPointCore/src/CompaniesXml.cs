/*
 * Element and attribute names for a companies XML file, where top-level directory elements hold a
 * Companies list of Company elements, each with alias, name, serial number and feature flags.
 */
namespace Melbevia.Retail.CounterPointCore
{
    internal class CompaniesXml
    {
        public const string FileName = "Companies.xml";

        public const string TopLevelDirectoriesElem = "TopLevelDirectories";
        public const string TopLevelDirElem = "TopLevelDir";
        public const string CompaniesElem = "Companies";
        public const string CompanyElem = "Company";

        public const string PathAttr = "Path";
        /// <summary>
        /// TopLevelDirectoryManager.Configure reads this attribute as an integer site type on the
        /// top-level directory element.
        /// </summary>
        public const string TypeAttr = "Type";
        public const string AliasAttr = "Alias";
        public const string NameAttr = "Name";
        public const string SerialNumberAttr = "SerialNumber";
        public const string CustomerConnectFlagAttr = "CustomerConnect";
        public const string SmartAlertsFlagAttr = "SmartAlerts";
        public const string NROIntegrationFlagAttr = "NROIntegration";
    }
}
