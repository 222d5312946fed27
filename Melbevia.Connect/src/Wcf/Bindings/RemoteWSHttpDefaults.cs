/*
 * Declares an internal class that has no fields, properties or methods.
 */
using System.Security.Authentication;
using System.ServiceModel;

namespace Melbevia.Connect.Wcf.Bindings
{
    class RemoteWSHttpDefaults
    {
    }
}
