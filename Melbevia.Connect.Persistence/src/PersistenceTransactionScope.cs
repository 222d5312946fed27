using System;
using System.Transactions;

namespace Melbevia.Connect.Persistence
{
    /// <summary>
    /// Wraps the transaction scope an IPersistenceContext hands out, so callers
    /// complete or abandon their unit of work without knowing its kind.
    /// </summary>
    public class PersistenceTransactionScope : IDisposable
    {
        private TransactionScope _scope;

        public PersistenceTransactionScope(TransactionScope scope)
        {
            _scope = scope;
        }

        /// <summary>
        /// Marks the work as done; it is committed when the scope is disposed.
        /// </summary>
        public void Complete()
        {
            _scope.Complete();
        }

        public void Dispose()
        {
            if (_scope != null)
            {
                _scope.Dispose();
                _scope = null;
            }
        }
    }
}
