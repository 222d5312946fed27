using System; // For IDisposable
using Melbevia.Platform.DataAccess;

namespace Melbevia.Connect.Persistence
{
    /// <summary>
    /// This object is used to maintain state for the persistance of an object graph.
    /// </summary>
    public interface IPersistenceContext : IDisposable
    {
        IBaseDBConnection DBConnection { get; set; }

        void OpenDBConnection();

        /// <summary>
        /// Creates a new transaction scope object used to control & synchronize transactions.
        /// </summary>
        PersistenceTransactionScope CreateTransactionScope();
    }
}
