/*
 * What a package's payload holds; stored as an integer in the PayloadTypeId columns.
 */
using System;

namespace Melbevia.Connect
{
    [Serializable]
    public enum PayloadType
    {
        Message = 0,
        File = 1,
        Xml = 2,
        URI = 3
    }
}
