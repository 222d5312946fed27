/*
 * Ways to organise file-system dispatch; Unknown is the zero default.
 */
using System;

namespace Melbevia.Connect
{
  [Serializable]
  public enum FileSystemDispatchType
  {
    Unknown,
    ByDestination,
    ByPackageType
  }
}
