/*
 * Registers LocalHttpBinding configuration entries so bindings can be declared in configuration.
 */
using System.ServiceModel.Configuration;

namespace Melbevia.Connect.Wcf.Bindings {
    public class LocalHttpBindingCollectionElement : StandardBindingCollectionElement<LocalHttpBinding, LocalHttpBindingElement> {
    }
}
