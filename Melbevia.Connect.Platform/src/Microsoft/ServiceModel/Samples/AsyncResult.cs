/*
 * Base for the IAsyncResult objects of the UDP transport: a subclass calls Complete once its work is
 * done (or failed), and its End method calls End<T>, which waits for completion and rethrows the
 * failure on the caller's thread.
 */
using System;
using System.Threading;

namespace Microsoft.ServiceModel.Samples
{
    /// <summary>
    /// The wait handle is created lazily, so a result that completes before anyone asks for
    /// AsyncWaitHandle never allocates an event.
    /// </summary>
    abstract class AsyncResult : IAsyncResult
    {
        AsyncCallback callback;
        object state;
        bool completedSynchronously;
        bool endCalled;
        Exception exception;
        bool isCompleted;
        ManualResetEvent manualResetEvent;
        /// <summary>
        /// Guards isCompleted together with manualResetEvent, so creating the event and completing
        /// cannot interleave.
        /// </summary>
        object thisLock = new object();

        protected AsyncResult(AsyncCallback callback, object state)
        {
            this.callback = callback;
            this.state = state;
        }

        public object AsyncState
        {
            get { return this.state; }
        }

        public WaitHandle AsyncWaitHandle
        {
            get
            {
                lock (this.thisLock)
                {
                    if (this.manualResetEvent == null)
                    {
                        // An event created after completion starts signalled, so a late waiter
                        // does not block.
                        this.manualResetEvent = new ManualResetEvent(this.isCompleted);
                    }
                    return this.manualResetEvent;
                }
            }
        }

        public bool CompletedSynchronously
        {
            get { return this.completedSynchronously; }
        }

        public bool IsCompleted
        {
            get { return this.isCompleted; }
        }

        protected void Complete(bool completedSynchronously)
        {
            if (this.isCompleted)
            {
                // A second Complete throws here instead of running the callback again.
                throw new InvalidOperationException("Cannot call Complete twice.");
            }

            this.completedSynchronously = completedSynchronously;
            // Because the flag is set under the lock that AsyncWaitHandle uses, an event is either
            // created already signalled or set here, never missed.
            lock (this.thisLock)
            {
                this.isCompleted = true;
                if (this.manualResetEvent != null)
                {
                    this.manualResetEvent.Set();
                }
            }

            if (this.callback != null)
            {
                // The callback runs on the completing thread after isCompleted is true, so a
                // callback that calls End returns without waiting.
                this.callback(this);
            }
        }

        protected void Complete(bool completedSynchronously, Exception exception)
        {
            // The exception is stored before completion is signalled, so End sees it however it is
            // woken.
            this.exception = exception;
            Complete(completedSynchronously);
        }

        protected static TAsyncResult End<TAsyncResult>(IAsyncResult result)
            where TAsyncResult : AsyncResult
        {
            if (result == null)
            {
                throw new ArgumentNullException("result");
            }

            TAsyncResult asyncResult = result as TAsyncResult;
            if (asyncResult == null)
            {
                throw new ArgumentException("Invalid async result.", "result");
            }

            if (asyncResult.endCalled)
            {
                throw new InvalidOperationException("Async object already ended.");
            }
            // Marking End as called before waiting makes any later End throw, even while this one
            // is still blocked.
            asyncResult.endCalled = true;

            if (!asyncResult.isCompleted)
            {
                asyncResult.AsyncWaitHandle.WaitOne();
            }

            if (asyncResult.manualResetEvent != null)
            {
                // Closing the event once End has consumed the result releases its OS handle.
                asyncResult.manualResetEvent.Close();
            }

            if (asyncResult.exception != null)
            {
                throw asyncResult.exception;
            }

            return asyncResult;
        }
    }
}
