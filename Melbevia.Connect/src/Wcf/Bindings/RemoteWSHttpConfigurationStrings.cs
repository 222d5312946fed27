/*
 * Declares an internal class that has no fields, properties or methods.
 */
namespace Melbevia.Connect.Wcf.Bindings
{
    internal class RemoteWSHttpConfigurationStrings
    {
    }
}
