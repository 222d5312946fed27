/*
 * Declares one parameterless purge operation whose outcome is reported as a boolean.
 */
using Melbevia.Connect.Persistence;

namespace Melbevia.Connect.Persistence
{
    public interface IPurgeProcessor
    {
        bool PurgeProcessing();
    }
}
