/*
 * Declares the read-only directory paths a component needs: base, binaries, data, temp and package
 * outbox. UpdateControllerDirectoryConfig implements it by combining fixed folder names with a
 * base directory.
 */
namespace Melbevia.Retail.IntegrationAgent
{
    public interface IDirectoryConfig
    {
        string BaseDirectory
        {
            get;
        }
        string BinDirectory
        {
            get;
        }
        string DataDirectory
        {
            get;
        }
        string TempDirectory
        {
            get;
        }
        string PackageOutboxDirectory
        {
            get;
        }
    }
}
