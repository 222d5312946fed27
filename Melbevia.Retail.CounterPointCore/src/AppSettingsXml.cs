/*
 * Fixed names for finding and reading an appSettings-style XML config file: its relative install
 * folder, its file name, its element and attribute names, and two setting keys.
 */
namespace Melbevia.Retail.CounterPointCore
{
    internal class AppSettingsXml
    {
        public const string ProgramFilesPath = @"Melbevia Systems\CounterPoint\HostedApps";

        public const string FileName = "HostedServiceAppSettings.config";

        public const string AppSettingsElem = "appSettings";
        public const string AddElem = "add";

        public const string KeyAttr = "key";
        public const string ValueAttr = "value";

        public const string TopLevelDirKey = "topLevelDir";
        public const string CompanyAliasKey = "companyAlias";
    }
}
