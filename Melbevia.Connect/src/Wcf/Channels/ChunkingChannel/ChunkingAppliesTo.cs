/*
 * Which messages of an operation ChunkingBehavior chunks: the request, the reply, or both.
 */
using System;

namespace Melbevia.Connect.Wcf.Channels.ChunkingChannel
{
  [Flags]
  public enum ChunkingAppliesTo
  {
    InMessage = 1,
    OutMessage = 2
  }
}
