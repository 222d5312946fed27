/*
 * The package processor that handles a MessageFileToDownload.
 */
namespace Melbevia.Connect.Messages
{
    public interface IPackageProcessorFileToDownload : IPackageProcessor
    {
    }
}
