/*
 * Lets configuration files declare named RemoteFileHttpBinding instances through
 * RemoteFileHttpBindingElement.
 */
using System.ServiceModel.Configuration;

namespace Melbevia.Connect.Wcf.Bindings
{
    public class RemoteFileHttpBindingCollectionElement :
            StandardBindingCollectionElement
            <RemoteFileHttpBinding, RemoteFileHttpBindingElement>
    {
    }
}
