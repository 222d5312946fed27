/*
 * Base for async results that carry a T value: subclasses store the value and signal completion in
 * one call, and End returns the stored value.
 */
using System;

namespace Microsoft.ServiceModel.Samples
{
    abstract class TypedAsyncResult<T> : AsyncResult
    {
        T data;

        protected TypedAsyncResult(AsyncCallback callback, object state)
            : base(callback, state)
        {
        }

        public T Data
        {
            get
            {
                return this.data;
            }
        }

        protected void Complete(T data, bool completedSynchronously)
        {
            // The value is set before completion is signalled, so a caller woken by completion
            // sees it rather than default(T).
            this.data = data;
            Complete(completedSynchronously);
        }

        public static T End(IAsyncResult result)
        {
            TypedAsyncResult<T> typedResult = AsyncResult.End<TypedAsyncResult<T>>(result);
            return typedResult.Data;
        }
    }
}
