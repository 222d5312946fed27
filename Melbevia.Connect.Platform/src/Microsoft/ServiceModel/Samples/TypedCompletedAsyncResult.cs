/*
 * Returns an already-known value through the Begin/End pattern: the constructor completes
 * synchronously with the data, and End unwraps it.
 */
using System;

namespace Microsoft.ServiceModel.Samples
{
    class TypedCompletedAsyncResult<T> : TypedAsyncResult<T>
    {
        public TypedCompletedAsyncResult(T data, AsyncCallback callback, object state)
            : base(callback, state)
        {
            Complete(data, true);
        }

        public new static T End(IAsyncResult result)
        {
            TypedCompletedAsyncResult<T> completedResult = result as TypedCompletedAsyncResult<T>;
            // Rejects results of any other type, including null, before passing the result to the
            // base End.
            if (completedResult == null)
            {
                throw new ArgumentException("Invalid async result.", "result");
            }
            return TypedAsyncResult<T>.End(completedResult);
        }
    }
}
