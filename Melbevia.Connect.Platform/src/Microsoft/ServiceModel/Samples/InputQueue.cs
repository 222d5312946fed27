/*
 * A queue that hands items (received messages, accepted channels) to readers that wait for them,
 * synchronously or through Begin/End calls with a timeout. A read that times out returns false; after
 * Shutdown the queued items are still handed out and then every read returns true with a null item,
 * which tells WCF that the channel or listener is done.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Microsoft.ServiceModel.Samples
{
    /// <summary>
    /// One lock guards items, readers, waiters and isShutdown. Every Set call, and so every user
    /// callback, is made after that lock is released.
    /// </summary>
    class InputQueue<T> where T : class
    {
        Queue<T> items = new Queue<T>();
        /// <summary>
        /// Readers each receive one item; waiters in the next list only learn that an item is
        /// there.
        /// </summary>
        List<WaitAsyncResult> readers = new List<WaitAsyncResult>();
        List<WaitAsyncResult> waiters = new List<WaitAsyncResult>();
        bool isShutdown;
        object thisLock = new object();

        public void EnqueueAndDispatch(T item)
        {
            WaitAsyncResult reader = null;
            List<WaitAsyncResult> itemWaiters = null;

            lock (this.thisLock)
            {
                // Items that arrive after Shutdown are dropped.
                if (this.isShutdown)
                {
                    return;
                }

                // The oldest waiting reader takes the item directly, so it never enters the queue
                // and waiters are not woken.
                if (this.readers.Count > 0)
                {
                    reader = this.readers[0];
                    this.readers.RemoveAt(0);
                }
                else
                {
                    this.items.Enqueue(item);
                    // All waiters are woken from a copy taken under the lock; one of them may then
                    // find the item already taken by a reader.
                    itemWaiters = new List<WaitAsyncResult>(this.waiters);
                    this.waiters.Clear();
                }
            }

            if (reader != null)
            {
                reader.Set(true, item);
            }
            if (itemWaiters != null)
            {
                foreach (WaitAsyncResult waiter in itemWaiters)
                {
                    waiter.Set(true, null);
                }
            }
        }

        public bool Dequeue(TimeSpan timeout, out T item)
        {
            return EndDequeue(BeginDequeue(timeout, null, null), out item);
        }

        public IAsyncResult BeginDequeue(TimeSpan timeout, AsyncCallback callback, object state)
        {
            // The result only joins the readers list, through Register, when nothing is ready.
            WaitAsyncResult result = new WaitAsyncResult(this, this.readers, callback, state);
            T item = null;
            bool ready;

            lock (this.thisLock)
            {
                // Ready when an item is queued or the queue is shut down; with an empty queue
                // after Shutdown, item stays null and the read still returns true.
                ready = this.items.Count > 0 || this.isShutdown;
                if (this.items.Count > 0)
                {
                    item = this.items.Dequeue();
                }
                else if (!ready)
                {
                    result.Register(timeout);
                }
            }

            if (ready)
            {
                // Completing here passes completedSynchronously as true, since the callback runs
                // on the caller's thread.
                result.Set(true, item, true);
            }
            return result;
        }

        public bool EndDequeue(IAsyncResult result, out T item)
        {
            return WaitAsyncResult.End(result, out item);
        }

        public bool WaitForItem(TimeSpan timeout)
        {
            return EndWaitForItem(BeginWaitForItem(timeout, null, null));
        }

        public IAsyncResult BeginWaitForItem(TimeSpan timeout, AsyncCallback callback, object state)
        {
            WaitAsyncResult result = new WaitAsyncResult(this, this.waiters, callback, state);
            bool ready;

            lock (this.thisLock)
            {
                // Waiting only checks for an item and never removes one.
                ready = this.items.Count > 0 || this.isShutdown;
                if (!ready)
                {
                    result.Register(timeout);
                }
            }

            if (ready)
            {
                result.Set(true, null, true);
            }
            return result;
        }

        public bool EndWaitForItem(IAsyncResult result)
        {
            T item;
            return WaitAsyncResult.End(result, out item);
        }

        public void Shutdown()
        {
            List<WaitAsyncResult> pending = new List<WaitAsyncResult>();

            lock (this.thisLock)
            {
                this.isShutdown = true;
                // Readers and waiters are both collected and cleared under the lock, then each is
                // completed outside it with true and a null item.
                pending.AddRange(this.readers);
                pending.AddRange(this.waiters);
                this.readers.Clear();
                this.waiters.Clear();
            }

            foreach (WaitAsyncResult result in pending)
            {
                result.Set(true, null);
            }
        }

        class WaitAsyncResult : AsyncResult
        {
            InputQueue<T> queue;
            List<WaitAsyncResult> list;
            Timer timer;
            bool result;
            T item;

            public WaitAsyncResult(InputQueue<T> queue, List<WaitAsyncResult> list, AsyncCallback callback, object state)
                : base(callback, state)
            {
                this.queue = queue;
                this.list = list;
            }

            // Called under the queue's lock, so Set (which follows a removal under the same lock)
            // always sees the timer.
            public void Register(TimeSpan timeout)
            {
                this.list.Add(this);
                // TimeSpan.MaxValue, or a timeout too large for int milliseconds, gets no timer
                // and waits for an item or Shutdown; 30 seconds gives a one-shot 30000 ms timer,
                // since the period is Timeout.Infinite.
                if (timeout != TimeSpan.MaxValue && timeout.TotalMilliseconds < int.MaxValue)
                {
                    this.timer = new Timer(OnTimeout, null, (int)timeout.TotalMilliseconds, Timeout.Infinite);
                }
            }

            public void Set(bool result, T item)
            {
                Set(result, item, false);
            }

            public void Set(bool result, T item, bool completedSynchronously)
            {
                if (this.timer != null)
                {
                    // Disposing the timer cancels a pending timeout; a callback that fires anyway
                    // finds this result gone from the list and does nothing.
                    this.timer.Dispose();
                }
                this.result = result;
                this.item = item;
                Complete(completedSynchronously);
            }

            void OnTimeout(object state)
            {
                bool removed;
                lock (this.queue.thisLock)
                {
                    // Removing the result under the queue lock settles the race with
                    // EnqueueAndDispatch and Shutdown: only the side that takes it out of the list
                    // completes it, so Complete runs once.
                    removed = this.list.Remove(this);
                }
                if (removed)
                {
                    // A timeout completes with false and a null item, which Dequeue and
                    // WaitForItem return as false.
                    Set(false, null);
                }
            }

            public static bool End(IAsyncResult result, out T item)
            {
                // AsyncResult.End waits for completion and throws on a second End or a foreign
                // result before the item is read.
                WaitAsyncResult waitResult = AsyncResult.End<WaitAsyncResult>(result);
                item = waitResult.item;
                return waitResult.result;
            }
        }
    }
}
