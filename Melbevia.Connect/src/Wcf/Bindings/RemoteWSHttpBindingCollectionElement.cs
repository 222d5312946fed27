/*
 * Lets configuration files declare named RemoteWSHttpBinding instances through
 * RemoteWSHttpBindingElement.
 */
using System.ServiceModel.Configuration;

namespace Melbevia.Connect.Wcf.Bindings
{
    public class RemoteWSHttpBindingCollectionElement :
            StandardBindingCollectionElement
            <RemoteWSHttpBinding, RemoteWSHttpBindingElement>
    {
    }
}
