/*
 * The package processor that handles a MessagePackageStatus.
 */
namespace Melbevia.Connect.Messages
{
    public interface IPackageProcessorPackageStatus : IPackageProcessor
    {
    }
}
