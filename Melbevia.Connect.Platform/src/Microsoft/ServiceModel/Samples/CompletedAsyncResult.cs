/*
 * Wraps a Begin call whose work is already done: the constructor marks it complete synchronously,
 * and End returns nothing.
 */
using System;

namespace Microsoft.ServiceModel.Samples
{
    class CompletedAsyncResult : AsyncResult
    {
        public CompletedAsyncResult(AsyncCallback callback, object state)
            : base(callback, state)
        {
            Complete(true);
        }

        public static void End(IAsyncResult result)
        {
            AsyncResult.End<CompletedAsyncResult>(result);
        }
    }
}
