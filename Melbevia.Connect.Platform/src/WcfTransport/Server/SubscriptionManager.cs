/*
 * Keeps one callback object per client id and callback type, in a dictionary of per-type
 * dictionaries that also serves as the single lock object for adding, removing and counting.
 * AddClient inserts or replaces an entry and raises ClientAdded or ClientUpdated. Inside a WCF
 * operation it also hooks the channel's Faulted and Closing events, so a dying channel removes its
 * own entries. RemoveClient and ClearAllSubscriptions close channels with a short timeout and fall
 * back to Abort. Dispose, and ClearSingleton through it, closes every registered channel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Melbevia.Platform.Logging;
using System.ServiceModel;
using System.ServiceModel.Channels;
// ReSharper disable RedundantUsingDirective

namespace Melbevia.Platform.WcfTransport.Server
{
    /// <summary>
    ///     For possible future enhancement - notify client proxy when subscription status changes (not sure it
    ///     could actually be used for anything at all...)
    /// </summary>
    public class SubscriptionManager : IDisposable
    {
        /// <summary>
        /// Client-id map for one callback type; it remembers that type so RemoveClient can report
        /// it in ClientRemoved without knowing the outer key.
        /// </summary>
        private class SubscriptionsByClient : Dictionary<Guid, CallbackInfo>
        {
            private Type _callbackInterface;
            public SubscriptionsByClient(Type callbackInterface)
            {
                _callbackInterface = callbackInterface;
            }

            public Type CallbackInterface
            {
                get { return _callbackInterface; }
            }

        }
        private class SubscriptionsByInterface : Dictionary<Type, SubscriptionsByClient>
        {
            /* nothing to do here */
        }

        //holds sub-dictionaries by Client subscription Guid id key
        private SubscriptionsByInterface _subscriptions = new SubscriptionsByInterface();

        /// <summary>
        /// All three events are raised synchronously on the calling thread while the lock on
        /// _subscriptions is held, so handlers run inside that lock.
        /// </summary>
        public event EventHandler<SubscriptionEventArgs> ClientAdded;
        public event EventHandler<SubscriptionEventArgs> ClientUpdated;
        public event EventHandler<SubscriptionEventArgs> ClientRemoved;

        /// <summary>
        /// Created lazily by Instance and reset to null by ClearSingleton.
        /// </summary>
        private static SubscriptionManager _instance = null;
        private static readonly object _instanceLock = new object();

        private ILogger _logger;

        private SubscriptionManager()
        {
            /* nothing to do here */
        }

        /// <summary>
        ///     Singleton instance
        /// </summary>
        public static SubscriptionManager Instance
        {
            get
            {
                // The first read creates the instance; later reads return the same one until
                // ClearSingleton runs.
                lock (_instanceLock)
                {
                    if (_instance == null)
                    {
                        _instance = new SubscriptionManager();
                    }
                    return _instance;
                }
            }
        }

        //for testing and enhanced memory management
        public static void ClearSingleton()
        {
            if (_instance != null)
            {
                // Dispose closes every registered callback channel before the reference is
                // dropped.
                _instance.Dispose();
            }
            // clear to allow tests to create new instance
            _instance = null;
        }

        /// <summary>
        ///     Adds or updates a new subscription
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="callbackType"></param>
        /// <param name="callback"></param>
        public void AddClient(Guid clientId, Type callbackType, object callback)
        {
            // Delegates with a null tag, so log lines and events for this client carry only the
            // Guid.
            AddClient(clientId, null, callbackType, callback);
        }

        public void AddClient(Guid clientId, string clientTag, Type callbackType, object callback)
        {
            lock (_subscriptions)
            {
                // GetSubscriptionsByInterface never returns null; it creates an empty map for an
                // unseen type, so the check below always passes.
                SubscriptionsByClient subscriptions = GetSubscriptionsByInterface(callbackType);

                if (subscriptions != null)
                {
                    if (!subscriptions.ContainsKey(clientId))
                    {
                        subscriptions.Add(clientId, new CallbackInfo(clientId, clientTag, callback));
                        FireClientAddedEvent(clientId, clientTag, callbackType);
                        if (!String.IsNullOrEmpty(clientTag))
                        {
                            Log.Info("Subscription added for Client {0}:{1} and Interface Type {2}", clientTag, clientId, callbackType.Name);
                        }
                        else
                        {
                            Log.Info("Subscription added for Client {0} and Interface Type {1}", clientId, callbackType.Name);
                        }
                    }
                    else
                    {
                        // A repeat id replaces the whole CallbackInfo, so a new tag or callback
                        // object overwrites the old one rather than adding a second entry.
                        subscriptions[clientId] = new CallbackInfo(clientId, clientTag, callback);
                        FireClientUpdatedEvent(clientId, clientTag, callbackType);
                        if (!String.IsNullOrEmpty(clientTag))
                        {
                            Log.Info("Subscription updated for Client {0}:{1} and Interface Type {2}", clientTag, clientId, callbackType.Name);
                        }
                        else
                        {
                            Log.Info("Subscription updated for Client {0} and Interface Type {1}", clientId, callbackType.Name);
                        }
                    }

                    // Only inside a WCF operation is the callback cast to IChannel and hooked;
                    // there the object must implement IChannel or the cast throws
                    // InvalidCastException. Outside an operation, entries are removed only by
                    // RemoveClient.
                    if (OperationContext.Current != null)
                    {
                        ((IChannel)callback).Faulted += CallbackChannel_Faulted;
                        ((IChannel)callback).Closing += CallbackChannel_Closing;
                    }
                }
            }
        }

        public void RemoveClient(Guid clientId)
        {
            lock (_subscriptions)
            {
                // The id is searched under every callback type, so a client registered for several
                // types is closed and removed from each.
                foreach (SubscriptionsByClient subscriptions in _subscriptions.Values)
                {
                    if (subscriptions.ContainsKey(clientId))
                    {
                        string clientTag = subscriptions[clientId].ClientTag;
                        if (!String.IsNullOrEmpty(clientTag))
                        {
                            Log.Info("Removing Client {0}:{1} Subscription", clientTag, clientId);
                        }
                        else
                        {
                            Log.Info("Removing Client {0} Subscription", clientId);
                        }

                        CallbackInfo callbackInfo = subscriptions[clientId];
                        // Closing the channel may raise its Closing event on this thread; the lock
                        // is re-entrant, so that handler can run and remove entries during this
                        // step.
                        CloseChannel(callbackInfo.CallbackObject);

                        // The entry is checked again because it may already have been removed
                        // while the channel was closing, and the removed event should fire once.
                        if (subscriptions.ContainsKey(clientId))
                        {
                            subscriptions.Remove(clientId);
                            FireClientRemovedEvent(clientId, clientTag, subscriptions.CallbackInterface);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Closes every callback channel but does not remove entries itself; entries go away only
        /// through the Faulted and Closing handlers hooked in AddClient.
        /// </summary>
        public void ClearAllSubscriptions()
        {
            //lock, not in dispose to allow cleanup by other classes inbetween
            lock (_subscriptions)
            {
                Log.Debug("Clearing all subscriptions");
                foreach (SubscriptionsByClient subscriptions in _subscriptions.Values)
                {
                    // The values are copied first because closing a channel can run the Closing
                    // handler, which removes entries from this dictionary during the loop.
                    List<CallbackInfo> list = new List<CallbackInfo>(subscriptions.Values);
                    foreach (CallbackInfo callbackInfo in list)
                    {
                        CloseChannel(callbackInfo.CallbackObject);
                    }
                }
            }
        }

        public int Count
        {
            get
            {
                // Total across all callback types; for example, two clients on one type and one on
                // another give 3.
                int count = 0;
                
                lock(_subscriptions)
                {
                    //count subscriptions on all registered interfaces
                    foreach (SubscriptionsByClient key in _subscriptions.Values)
                    {
                        count += key.Count;
                    }
                }

                return count;
            }
        }

        /// <summary>
        /// An unknown type returns 0 and also leaves an empty map registered for that type.
        /// </summary>
        public int GetCount(Type key)
        {
            int count = 0;
            SubscriptionsByClient subscriptions;

            lock(_subscriptions)
            {
                subscriptions = GetSubscriptionsByInterface(key);
                if (subscriptions != null)
                {
                    count = subscriptions.Count;
                }
            }
            return count;
        }

        public object this[Guid clientId, Type callbackType]
        {
            get
            {
                // Returns null when the type or client id is not registered.
                object result = null;

                lock (_subscriptions)
                {
                    SubscriptionsByClient subscriptions = GetSubscriptionsByInterface(callbackType);
                    if (subscriptions != null && subscriptions.ContainsKey(clientId))
                    {
                        result = subscriptions[clientId].CallbackObject;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Returns the first entry whose tag equals clientTag in dictionary enumeration order, or
        /// null. A null clientTag matches clients added without a tag.
        /// </summary>
        public CallbackInfo GetCallbackInfoForClient(string clientTag, Type callbackType)
        {
            CallbackInfo theCallbackInfo = null;
            lock (_subscriptions)
            {
                SubscriptionsByClient subscriptions = GetSubscriptionsByInterface(callbackType);
                if(subscriptions != null)
                {
                    foreach(var pair in subscriptions)
                    {
                        if (pair.Value.ClientTag == clientTag)
                        {
                            theCallbackInfo = pair.Value;
                            break;
                        }
                    }
                }
            }

            return theCallbackInfo;
        }
        
        //NOTE: callbacks are not the expected interface to guarantee type safety by client

        public ReadOnlyCollection<object> this[Type callbackType]
        {
            get
            {
                // Returns a read-only snapshot of the callback objects, so later adds and removes
                // do not change a collection already returned. An unknown type gives an empty
                // collection.
                lock (_subscriptions)
                {
                    SubscriptionsByClient subscriptions = GetSubscriptionsByInterface(callbackType);
                    if (subscriptions != null)
                    {
                        List<object> list = new List<object>();
                        foreach (CallbackInfo callbackInfo in subscriptions.Values)
                        {
                            list.Add(callbackInfo.CallbackObject);
                        }
                        return new ReadOnlyCollection<object>(list);
                    }
                    else
                    {
                        return new ReadOnlyCollection<object>(new List<object>());
                    }
                }
            }
        }

        /// <summary>
        /// Like the type indexer, this builds a read-only snapshot, here of client id and callback
        /// pairs.
        /// </summary>
        public IEnumerable<KeyValuePair<Guid, object>> GetEnumerator(Type callbackType)
        {
            lock (_subscriptions)
            {
                SubscriptionsByClient subscriptions = GetSubscriptionsByInterface(callbackType);
                if (subscriptions != null)
                {
                    List<KeyValuePair<Guid, object>> list = new List<KeyValuePair<Guid, object>>();
                    foreach (CallbackInfo callbackInfo in subscriptions.Values)
                    {
                        list.Add(new KeyValuePair<Guid, object>(callbackInfo.ClientId, callbackInfo.CallbackObject));
                    }
                    return new ReadOnlyCollection<KeyValuePair<Guid,object>>(list);
                }
                else
                {
                    return new ReadOnlyCollection<KeyValuePair<Guid, object>>(new List<KeyValuePair<Guid,object>>());
                }
            }
        }

        /// <summary>
        ///     Gets a collection of subscriptions for an interface type.  Must already be owned to lock calls!
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private SubscriptionsByClient GetSubscriptionsByInterface(Type key)
        {
            // The lookup has the side effect of registering an empty map for any new key, which is
            // why callers can skip null handling.
            SubscriptionsByClient subscriptions = null;
            if (_subscriptions.ContainsKey(key))
            {
                subscriptions = _subscriptions[key];
            }
            else
            {
                subscriptions = new SubscriptionsByClient(key);
                _subscriptions.Add(key, subscriptions);
            }
            return subscriptions;
        }

        void CallbackChannel_Faulted(object sender, EventArgs e)
        {
            // Raised by WCF when a hooked callback channel faults.
            RemoveClientByCallbackObject(sender, "Faulted");
        }

        void CallbackChannel_Closing(object sender, EventArgs e)
        {
            // Raised when a hooked channel begins closing, including closes started by
            // CloseChannel in this class.
            RemoveClientByCallbackObject(sender, "Closing");
        }

        private void RemoveClientByCallbackObject(object callback, string reason)
        {
            // The map is chosen by the runtime type of the channel object, not by the callback
            // type passed to AddClient, so entries are found only where these two types are the
            // same.
            Type interfaceType = callback.GetType();
            lock (_subscriptions)
            {
                SubscriptionsByClient subscriptions = GetSubscriptionsByInterface(interfaceType);
                // Matches are gathered first and removed in a second loop, because removing while
                // enumerating the dictionary would throw.
                List<CallbackInfo> list = new List<CallbackInfo>();
                foreach (KeyValuePair<Guid, CallbackInfo> pair in subscriptions)
                {
                    // Reference comparison, so every client id registered with this same channel
                    // object is removed.
                    if (pair.Value.CallbackObject == callback)
                    {
                        list.Add(pair.Value);
                    }
                }
                foreach (CallbackInfo callbackInfo in list)
                {
                    subscriptions.Remove(callbackInfo.ClientId);
                    // ClientRemoved reports the runtime type of the channel object as the
                    // interface.
                    FireClientRemovedEvent(callbackInfo.ClientId, callbackInfo.ClientTag, interfaceType);
                    if (!String.IsNullOrEmpty(callbackInfo.ClientTag))
                    {
                        Log.Info("Callback channel removed for Client {0}:{1}, Interface {2} - Reason: {3}", callbackInfo.ClientTag, callbackInfo.ClientId, interfaceType.Name, reason);
                    }
                    else
                    {
                        Log.Info("Callback channel removed for Client {0}, Interface {1} - Reason: {2}", callbackInfo.ClientId, interfaceType.Name, reason);
                    }
                }
            }
        }

        /// <summary>
        ///     Convenience method to fire "client added" event passing sender, clientId and interface type in event args.
        /// </summary>
        /// <param name="clientId"></param>
        private void FireClientAddedEvent(Guid clientId, string clientTag, Type callbackInterface)
        {
            // Raised only when at least one handler is attached; the event args carry the id, tag
            // and callback type.
            if (ClientAdded != null)
            {
                ClientAdded(this, new SubscriptionEventArgs(clientId, clientTag, callbackInterface));
            }
        }

        /// <summary>
        ///     Convenience method to fire "client updated" event passing sender, clientId and interface type in event args.
        /// </summary>
        /// <param name="clientId"></param>
        private void FireClientUpdatedEvent(Guid clientId, string clientTag, Type callbackInterface)
        {
            // Raised on re-registration of an existing id, after the entry has been replaced.
            if (ClientUpdated != null)
            {
                ClientUpdated(this, new SubscriptionEventArgs(clientId, clientTag, callbackInterface));
            }
        }

        /// <summary>
        ///     Convenience method to fire "client removed" event passing sender, clientId and interface type in event args.
        /// </summary>
        private void FireClientRemovedEvent(Guid clientId, string clientTag, Type callbackInterface)
        {
            // Called from both removal paths, each time after the entry has left the dictionary.
            if (ClientRemoved != null)
            {
                ClientRemoved(this, new SubscriptionEventArgs(clientId, clientTag, callbackInterface));
            }
        }

        private void CloseChannel(Object channel)
        {
            // Non-channel objects and null are ignored, so plain callback objects are left
            // untouched.
            if (channel != null && channel is IChannel)
            {
                // Two-second limit for a graceful close before the channel is aborted.
                TimeSpan timeout = new TimeSpan(0, 0, 2);
                try
                {
                    ((IChannel)channel).Close(timeout);
                }
                catch (CommunicationException)
                {
                    ((IChannel)channel).Abort();
                }
                catch (TimeoutException)
                {
                    ((IChannel)channel).Abort();
                }
                catch (Exception)
                {
                    ((IChannel)channel).Abort();

                    // Other exceptions abort the channel and then propagate to the caller;
                    // communication and timeout failures are swallowed after Abort.
                    throw;
                }
            }
        }

        public void Dispose()
        {
            // Closes all channels without taking the entries out directly; removal depends on the
            // channel event handlers.
            ClearAllSubscriptions();
        }

        private ILogger Log
        {
            get
            {
                // The logger is fetched from LoggingFactory on first use and cached.
                if (_logger == null)
                {
                    _logger = LoggingFactory.GetLogger();
                }
                return _logger;
            }
        }
    }
}
