/*
 * Whether a package came in or goes out.
 */
using System;

namespace Melbevia.Connect
{
    [Serializable]
    public enum PackageInfoDirection
    {
        Inbound = 0,
        Outbound = 1
    }
}
