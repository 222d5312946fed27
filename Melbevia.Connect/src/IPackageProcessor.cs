/*
 * Contract that takes a package request and returns its processing result.
 */
namespace Melbevia.Connect
{
  public interface IPackageProcessor
  {
    PackageProcessorResponse ProcessPackage(PackageProcessorRequest request);
  }
}
