/*
 * Handler object passed to RegisterPackageHandler with a type name; it receives a Package.
 */
using Melbevia.Connect;

namespace Melbevia.Retail.IntegrationAgent
{
    public interface IPackageHandler
    {
        void HandlePackage(Package package);
    }
}
