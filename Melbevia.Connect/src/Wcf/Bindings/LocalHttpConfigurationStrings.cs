/*
 * Declares an empty internal class that has only a parameterless constructor and no members.
 */
using System.Security.Permissions;
using System.ServiceModel;
using System.ServiceModel.Configuration;

namespace Melbevia.Connect.Wcf.Bindings
{
    internal class LocalHttpConfigurationStrings
    {
        public LocalHttpConfigurationStrings()
        {
        }
    }
}
