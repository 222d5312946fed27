/*
 * Calls one delegate against the callback objects that clients have subscribed for TInterfaceType
 * in SubscriptionManager, choosing all of them, only the client whose request is being served, all
 * the others, or one client found by id or tag. Each call runs on a pool work item, or on a new
 * thread when free pool workers run low, and carries a ManualResetEvent. The Invoke variants wait
 * on those events up to a timeout and only log when it runs out; the BeginInvoke variants return
 * right after queuing. A callback that throws gets its client removed from SubscriptionManager
 * under a lock on that instance.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Melbevia.Platform.Logging;
using Melbevia.Platform.Runtime;
using Melbevia.Platform.WcfTransport.Client;

namespace Melbevia.Platform.WcfTransport.Server
{
    /// <summary>
    /// TInterfaceType is both the key passed to SubscriptionManager and the type every stored
    /// callback object is cast to.
    /// </summary>
    public class CallbackWrapper<TInterfaceType>
    {
        /// <summary>
        /// Timeout in milliseconds, 30 seconds, used by the overloads that take none.
        /// </summary>
        private const int DEFAULT_TIMEOUT = 30000;
        /// <summary>
        /// At or below this many free pool workers, QueueCallback starts a dedicated thread instead
        /// of using the pool.
        /// </summary>
        private const int WORKER_THREAD_MIN = 15;

        /// <summary>
        /// Run once per selected subscriber, possibly on several threads at the same time.
        /// </summary>
        CallbackMethodDelegate<TInterfaceType> _cbDelegate;
        ILogger _logger;

        /// <summary>
        /// Selects subscribers relative to the client id of the request being served on the calling
        /// thread.
        /// </summary>
        private enum CallbackBehavior
        { 
            AllClients,
            OriginatingClient,
            NotOriginatingClient
        }

        /// <summary>
        /// The delegate is stored as given and later called on callback threads.
        /// </summary>
        public CallbackWrapper(CallbackMethodDelegate<TInterfaceType> cbDelegate)
        {
            _cbDelegate = cbDelegate;
        }

        #region Public Invoke Methods

        /// <summary>
        /// Invoke overloads pass true for waiting: the caller blocks until every selected callback
        /// finishes or the timeout runs out, and a timeout is logged, not thrown.
        /// </summary>
        public void Invoke()
        {
            InvokeCallbacks(DEFAULT_TIMEOUT, CallbackBehavior.AllClients, true);
        }

        public void Invoke(int timeoutMilliseconds)
        {
            InvokeCallbacks(timeoutMilliseconds, CallbackBehavior.AllClients, true);
        }

        public void InvokeOriginatingClient()
        {
            InvokeCallbacks(DEFAULT_TIMEOUT, CallbackBehavior.OriginatingClient, true);
        }

        public void InvokeOriginatingClient(int timeoutMilliseconds)
        {
            InvokeCallbacks(timeoutMilliseconds, CallbackBehavior.OriginatingClient, true);
        }

        public void InvokeNotOriginatingClient()
        {
            InvokeCallbacks(DEFAULT_TIMEOUT, CallbackBehavior.NotOriginatingClient, true);
        }

        public void InvokeNotOriginatingClient(int timeoutMilliseconds)
        {
            InvokeCallbacks(timeoutMilliseconds, CallbackBehavior.NotOriginatingClient, true);
        }

        /// <summary>
        /// Single-client overloads look the callback up by id or tag; if no callback object is
        /// stored, nothing is queued and nothing waits.
        /// </summary>
        public void InvokeClient(Guid clientId)
        {
            InvokeCallback(clientId, DEFAULT_TIMEOUT, true);
        }

        public void InvokeClient(Guid clientId, int timeoutMilliseconds)
        {
            InvokeCallback(clientId, timeoutMilliseconds, true);
        }

        public void InvokeClient(string clientTag)
        {
            InvokeCallback(clientTag, DEFAULT_TIMEOUT, true);
        }

        public void InvokeClient(string clientTag, int timeoutMilliseconds)
        {
            InvokeCallback(clientTag, timeoutMilliseconds, true);
        }

        #endregion

        #region Public BeginInvoke Methods
        
        /// <summary>
        /// BeginInvoke overloads pass false: callbacks are queued, the method returns at once, and
        /// the events are closed without ever being set.
        /// </summary>
        public void BeginInvoke()
        {
            InvokeCallbacks(DEFAULT_TIMEOUT, CallbackBehavior.AllClients, false);
        }

        public void BeginInvoke(int timeoutMilliseconds)
        {
            InvokeCallbacks(timeoutMilliseconds, CallbackBehavior.AllClients, false);
        }

        public void BeginInvokeOriginatingClient()
        {
            InvokeCallbacks(DEFAULT_TIMEOUT, CallbackBehavior.OriginatingClient, false);
        }

        public void BeginInvokeOriginatingClient(int timeoutMilliseconds)
        {
            InvokeCallbacks(timeoutMilliseconds, CallbackBehavior.OriginatingClient, false);
        }

        public void BeginInvokeNotOriginatingClient()
        {
            InvokeCallbacks(DEFAULT_TIMEOUT, CallbackBehavior.NotOriginatingClient, false);
        }

        public void BeginInvokeNotOriginatingClient(int timeoutMilliseconds)
        {
            InvokeCallbacks(timeoutMilliseconds, CallbackBehavior.NotOriginatingClient, false);
        }

        public void BeginInvokeClient(Guid clientId)
        {
            InvokeCallback(clientId, DEFAULT_TIMEOUT, false);
        }

        public void BeginInvokeClient(Guid clientId, int timeoutMilliseconds)
        {
            InvokeCallback(clientId, timeoutMilliseconds, false);
        }

        public void BeginInvokeClient(string clientTag)
        {
            InvokeCallback(clientTag, DEFAULT_TIMEOUT, false);
        }

        public void BeginInvokeClient(string clientTag, int timeoutMilliseconds)
        {
            InvokeCallback(clientTag, timeoutMilliseconds, false);
        }

        #endregion

        #region Private DoInvoke Methods

        private void InvokeCallbacks(int timeoutMilliseconds, CallbackBehavior behavior, bool waitForCallbacks)
        {
            // Every queued callback's handle goes here, even when not waiting, so the finally
            // block can close each one.
            List<WaitHandle> waitHandles = new List<WaitHandle>();

            try
            {
                // Read once on the calling thread, before any work is queued, so every subscriber
                // is compared with the same id.
                Guid originator = ServerTransportOperations.CurrentClientId;

                foreach (KeyValuePair<Guid, object> pair in SubscriptionManager.Instance.GetEnumerator(typeof(TInterfaceType)))
                {
                    // Entries without a callback object are skipped and get no handle.
                    if (pair.Value != null)
                    {
                        switch (behavior)
                        {
                            case CallbackBehavior.OriginatingClient:
                                if (pair.Key == originator)
                                    waitHandles.Add(QueueCallback(pair.Key, (TInterfaceType)pair.Value, waitForCallbacks)); // The client that generated the callback
                                break;
                            case CallbackBehavior.NotOriginatingClient:
                                if (pair.Key != originator)
                                    waitHandles.Add(QueueCallback(pair.Key, (TInterfaceType)pair.Value, waitForCallbacks));
                                break;
                            // An unknown behavior value falls through to the all-clients case.
                            default:
                            case CallbackBehavior.AllClients:
                                waitHandles.Add(QueueCallback(pair.Key, (TInterfaceType)pair.Value, waitForCallbacks));
                                break;
                        }
                    }
                }

                // Nothing to wait for when no subscriber matched or when called from a BeginInvoke
                // overload.
                if (waitForCallbacks && waitHandles.Count > 0)
                {
                    WaitHandle[] handleArray = new WaitHandle[waitHandles.Count];
                    waitHandles.CopyTo(handleArray);

                    // The timeout is one budget for all handles together, measured from here, not
                    // a limit per handle.
                    int start = Environment.TickCount;
                    bool allSignalled = true;
                    foreach (WaitHandle handle in handleArray)
                    {
                        // Example: with 30000 ms and 12000 ms already spent, the next handle gets
                        // 18000; once the budget is used up each wait gets 0, which only tests the
                        // current state, and Timeout.Infinite stays infinite.
                        int remaining = timeoutMilliseconds == Timeout.Infinite ? Timeout.Infinite : Math.Max(0, timeoutMilliseconds - (Environment.TickCount - start));
                        if (!handle.WaitOne(remaining, false))
                        {
                            allSignalled = false;
                            // The first missed handle ends the loop; the remaining ones are not
                            // checked.
                            break;
                        }
                    }

                    // A missed wait only logs; the method still returns normally.
                    if (!allSignalled)
                        Log.Error("Timeout in WaitAll during callbacks. One or more handles did not signal completion");
                }
            }
            catch (Exception e)
            {
                // Logs the message chain, then rethrows to the caller.
                LogException(e, "InvokeCallbacks");
                throw e;
            }
            finally
            {
                // Handles are closed here even after a timeout, while their callbacks may still be
                // running; CallbackThreadProc guards its Set against that.
                if (waitHandles.Count > 0)
                    foreach (WaitHandle handle in waitHandles)
                        handle.Close();
            }
        }

        private void InvokeCallback(Guid clientId, int timeoutMilliseconds, bool waitForCallback)
        {
            try
            {
                // Lookup by client id and interface type; a null result means no callback is
                // queued further down.
                TInterfaceType callback = (TInterfaceType)SubscriptionManager.Instance[clientId, typeof(TInterfaceType)];
                InvokeCallback(clientId, callback, timeoutMilliseconds, waitForCallback);
            }
            catch (Exception e)
            {
                LogException(e, "InvokeCallback");
                throw;
            }
        }

        private void InvokeCallback(string clientTag, int timeoutMilliseconds, bool waitForCallback)
        {
            try
            {
                // The tag resolves to both the client id and the callback object used for the
                // call.
                CallbackInfo cbInfo = SubscriptionManager.Instance.GetCallbackInfoForClient(clientTag, typeof(TInterfaceType));

                InvokeCallback(cbInfo.ClientId, (TInterfaceType) cbInfo.CallbackObject, timeoutMilliseconds, waitForCallback);
            }
            catch (Exception e)
            {
                LogException(e, "InvokeCallback");
                throw;
            }
        }

        private void InvokeCallback(Guid clientId, TInterfaceType callback, int timeoutMilliseconds, bool waitForCallback)
        {
            WaitHandle waitHandle = null;

            try
            {
                if (callback != null) waitHandle = QueueCallback(clientId, callback, waitForCallback);

                // A single callback gets the full timeout rather than a shared budget; a miss is
                // logged, not thrown.
                if (waitForCallback && waitHandle != null && !waitHandle.WaitOne(timeoutMilliseconds, false))
                    Log.Error("Timeout in Wait during callback. The callback handle did not signal completion");
            }
            catch (Exception e)
            {
                LogException(e, "InvokeCallback");
                throw;
            }
            finally
            {
                // Closed whether or not the wait succeeded.
                if (waitHandle != null) waitHandle.Close();
            }
        }

        #endregion

        private void LogException(Exception e, string message)
        {
            if (e != null)
            {
                // Only messages are logged, the outer one first and then each inner exception in
                // order, without stack traces.
                Log.Error("Exception in {0}: {1}", message, e.Message);
                Exception inner;
                for (inner = e.InnerException; inner != null; inner = inner.InnerException)
                {
                    Log.Error("InnerException in {0}: {1}", message, inner.Message);
                }
            }
        }

        private WaitHandle QueueCallback(Guid key, TInterfaceType value, bool waitForCallbacks)
        {
            int workerThreads, ioThreads;

            // Free worker count, used both for the logs and for the choice below.
            ThreadPool.GetAvailableThreads(out workerThreads, out ioThreads);
            Log.Debug("About to queue callback for interface {0}, client {1}, workerThreads={2}", value, key.ToString(), workerThreads);

            // Create an event to wait on for the callback to complete
            ManualResetEvent wait = new ManualResetEvent(false);

            try
            {
                // Example: with 15 free workers a new thread runs the callback; with 16 it is
                // queued on the pool.
                if (workerThreads <= WORKER_THREAD_MIN)
                {
                    Log.Warn("QueueCallback - Thread pool count is getting low ({0}). Spawning thread to handle callback.", workerThreads);
                    
                    // Queue the waitHandle to be set by the callback thread when we're done
                    Thread cbThread = new Thread(new ParameterizedThreadStart(CallbackThreadProc));
                    cbThread.Start(new CallbackParameters(key, value, wait, waitForCallbacks));
                }
                else if (!ThreadPool.QueueUserWorkItem(new WaitCallback(CallbackThreadProc), new CallbackParameters(key, value, wait, waitForCallbacks)))
                {
                    // The event is still returned in this case, but nothing will set it, so a
                    // waiting caller runs into its timeout.
                    Log.Error("QueueUserWorkItem returned false for interface {0}, client {1}", value, key.ToString());
                }

                ThreadPool.GetAvailableThreads(out workerThreads, out ioThreads);
                Log.Debug("Queued callback for interface {0}, client {1}, workerThreads={2}", value, key.ToString(), workerThreads);
            }
            catch (Exception e)
            {
                LogException(e, "QueueCallback");
                throw e;
            }

            // Returned unset; only CallbackThreadProc sets it, and the caller owns and closes it.
            return wait;
        }

        private void CallbackThreadProc(object data)
        {
            // Any state other than CallbackParameters is ignored.
            CallbackParameters param = data as CallbackParameters;
            if (param != null)
            {
                try
                {
                    int workerThreads, ioThreads;

                    ThreadPool.GetAvailableThreads(out workerThreads, out ioThreads);
                    Log.Debug("About to invoke callback for interface {0}, client {1}, workerThreads={2}", param.Callback, param.ClientId.ToString(), workerThreads);

                    // Now make the callback
                    _cbDelegate(param.Callback);
                
                    ThreadPool.GetAvailableThreads(out workerThreads, out ioThreads);
                    Log.Debug("Returned from callback for interface {0}, client {1}, workerThreads={2}", param.Callback, param.ClientId.ToString(), workerThreads);
                }
                catch (Exception e)
                {
                    // A throwing callback is treated as a lost client: the exception is logged and
                    // the client is removed by its id.
                    LogException(e, "CallbackThreadProc");

                    // Locks the shared SubscriptionManager instance so the removal is serialized
                    // with other code that locks it.
                    lock (SubscriptionManager.Instance)
                    {
                        SubscriptionManager.Instance.RemoveClient(param.ClientId);
                    }
                }
                finally
                {
                    // The invoking thread may already have closed the event after its timeout; the
                    // empty catch below swallows the error that Set then raises.
                    try
                    {
                        // Signalled only when a caller waits; for BeginInvoke calls the event is
                        // left unset.
                        if (param.WaitForCallbacks)
                        {
                            param.Wait.Set();
                        }
                    }
                    catch {}
                }
            }
        }

        #region Private Members

        private ILogger Log
        {
            get
            {
                // Fetched on first use and kept for the life of this wrapper.
                if (_logger == null) _logger = LoggingFactory.GetLogger();
                return _logger;
            }
        }

        #endregion

        #region private class CallbackParameters

        /// <summary>
        /// This class encapsulates the values that are thrown into the callback thread.
        /// </summary>
        private class CallbackParameters
        {
            /// <summary>
            /// One CallbackParameters bundles what a callback thread needs, since both
            /// ParameterizedThreadStart and WaitCallback take a single object.
            /// </summary>
            private Guid _clientId;
            private bool _waitForCallbacks;
            private TInterfaceType _callback;
            private ManualResetEvent _wait;

            #region Getters/Setters

            public bool WaitForCallbacks { get { return _waitForCallbacks; } set { _waitForCallbacks = value; } }
            public Guid ClientId { get { return _clientId; } set { _clientId = value; } }
            public TInterfaceType Callback { get { return _callback; } set { _callback = value; } }
            public ManualResetEvent Wait { get { return _wait; } set { _wait = value; } }

            #endregion

            #region Constructors

            public CallbackParameters(Guid clientId, TInterfaceType callback, ManualResetEvent wait, bool waitForCallbacks)
            {
                _clientId = clientId;
                _callback = callback;
                _wait = wait;
                _waitForCallbacks = waitForCallbacks;
            }

            #endregion
        }

        #endregion
    }
}
