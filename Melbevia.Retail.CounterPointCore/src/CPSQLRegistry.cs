namespace Melbevia.Retail.CounterPointCore
{
    internal class CPSQLRegistry
    {
        // needed for 32bit registry querying of 64 bit machines
        public const string InstallPathKey = @"SOFTWARE\Synchronics\CounterPoint\8.0";
        public const string InstallPathKey_x64 = @"SOFTWARE\Wow6432Node\Synchronics\CounterPoint\8.0";

        public const string InstallPath = "InstallPath";
    }
}
