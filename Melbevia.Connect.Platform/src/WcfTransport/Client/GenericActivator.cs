/*
 * Typed activator that owns a ChannelFactory<TProxyInterface> and a proxy channel that is created
 * lazily. The Proxy getter creates a channel on first use or after a fault, and it opens the
 * factory once beforehand, adding ClientSessionBehavior unless the endpoint is a broadcast. Every
 * channel's Faulted event calls Reset, which closes the channel and creates a new one and is
 * guarded against re-entry. RebuildChannelFactory replaces the whole factory, copying its binding,
 * address and behaviors. Shutdown is either synchronous through Dispose, with 2-second timeouts,
 * or asynchronous through BeginClose, with 3-second timeouts and returned async results, and in
 * both cases an object is aborted when its close fails.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Text;

using Melbevia.Platform.Logging;

namespace Melbevia.Platform.WcfTransport.Client
{
    public class GenericActivator<TProxyInterface> : ServiceActivator
    {
        protected ILogger _log = LoggingFactory.GetLogger();
        private TProxyInterface _proxy;
        /// <summary>
        /// This is set only after the factory opens without error, so a failed initialization is
        /// retried on the next channel creation. It stays true across RebuildChannelFactory, which
        /// opens the new factory and copies its behaviors itself.
        /// </summary>
        private bool _channelFactoryInitialized;
        /// <summary>
        /// A Reset that arrives while another is running, such as one from a Faulted handler,
        /// returns at once.
        /// </summary>
        private bool _inReset;
        /// <summary>
        /// Serializes channel replacement between the Proxy getter and Reset.
        /// </summary>
        private readonly object _proxyLock = new object();

        protected ChannelFactory<TProxyInterface> _channelFactory;

        public GenericActivator()
        {
            // This constructor can be used to create a broadcast endpoint (or a full identity endpoint)
            _channelFactory = new ChannelFactory<TProxyInterface>(string.Empty);
            // Both constructors also set the base field, so the base-class endpoint methods see
            // the same factory.
            _baseChannelFactory = _channelFactory;
        }

        public GenericActivator(ChannelFactory<TProxyInterface> cf)
        {
            _channelFactory = cf;
            _baseChannelFactory = _channelFactory;
        }

        protected virtual void InitializeChannelFactory()
        {
            try
            {
                if (!IsBroadcast)
                {
                    // Endpoint behaviors are keyed by type, and adding a second
                    // ClientSessionBehavior would throw, so the check keeps a repeat call
                    // harmless.
                    if (!_channelFactory.Endpoint.Behaviors.Contains(typeof(ClientSessionBehavior)))
                        _channelFactory.Endpoint.Behaviors.Add(new ClientSessionBehavior());
                }

                if (_channelFactory.State != CommunicationState.Opened)
                    _channelFactory.Open();
                _channelFactoryInitialized = true;
            }
            catch (Exception ex)
            {
                // The failure is logged rather than thrown, and CreateChannel still goes on to ask
                // the factory for a channel afterwards.
                _log.Error("Exception in InitializeChannelFactory for {0}: {1}", _channelFactory.Endpoint.Address.ToString(), ex.Message);
            }
        }

        public TProxyInterface Proxy
        {
            get
            {
                lock (_proxyLock)
                {
                    if (_proxy == null)
                        CreateChannel();
                    // A faulted proxy is replaced rather than handed out; the cast relies on
                    // factory-created proxies implementing IChannel.
                    if (((IChannel)_proxy).State == CommunicationState.Faulted)
                        CreateChannel();

                    return _proxy;
                }
            }
        }

        public override void Reset()
        {
            lock (_proxyLock)
            {
            if (!_inReset)
            {
                try
                {
                    _inReset = true;
                    base.Reset();

                    if (_proxy != null)
                        CloseChannel();

                    // The new channel is always created, even if none existed; the finally block
                    // clears the flag even when creation throws, so later resets are not locked
                    // out.
                    CreateChannel();
                }
                finally
                {
                    _inReset = false;
                }
            }
            }
        }

        /// <summary>
        /// Only the channel is closed and the factory stays open, so the next Proxy access builds a
        /// new channel from the same factory.
        /// </summary>
        public void Close()
        {
            CloseChannel();
            _proxy = default(TProxyInterface);
        }

        public ChannelFactory<TProxyInterface> ChannelFactory
        {
            get { return _channelFactory; }
            // The setter keeps the base field in step, so GetEndpointUri and SetEndpointUri act on
            // the replacement factory.
            protected set
            {
                _channelFactory = value;
                _baseChannelFactory = _channelFactory;
            }
        }

        /// <summary>
        /// This method will get the implementation of the local fail-over service interface
        /// </summary>
        public TProxyInterface GetLocalFailOverService()
        {
            // The result is the default value, null for reference types, when no fail-over object
            // is set or it does not implement the interface; no exception is raised.
            TProxyInterface interfaceImpl = default(TProxyInterface);

            // The interface of the provided type parameter must be the same as the interface that's defined by
            // the ChannelFactory that was provided in the constructor.
            if (this.LocalFailOverService is TProxyInterface)
                interfaceImpl = (TProxyInterface)this.LocalFailOverService;

            return interfaceImpl;
        }

        /// <summary>
        /// This method is used if the CommunicationState faults.
        /// It will close the ChannelFactory and create a new one using the existing object's state.
        /// </summary>
        /// <returns>True if the ChannelFactory was rebuilt.</returns>
        public override bool RebuildChannelFactory()
        {
            bool wasRebuilt = false;

            try
            {
                ChannelFactory<TProxyInterface> cachedFactory = this.ChannelFactory;

                if (cachedFactory != null)
                {
                    // The order is close the proxy, build and open the new factory, and only then
                    // close the old one. If any step throws, the method returns false, yet the
                    // property may already point to the new factory.
                    Close();

                    EndpointAddress endpointAddress = cachedFactory.Endpoint.Address;
                    Binding binding = cachedFactory.Endpoint.Binding;

                    // Create a new factory
                    ChannelFactory = new ChannelFactory<TProxyInterface>(binding, endpointAddress);
                    // A freshly built factory can already hold default behaviors, such as
                    // ClientCredentials, that the old factory also has, and adding the same type
                    // twice would throw, so the collection is emptied before copying.
                    ChannelFactory.Endpoint.Behaviors.Clear();

                    // The same behavior instances are added to the new factory; they are not
                    // copied.
                    foreach (IEndpointBehavior behavior in cachedFactory.Endpoint.Behaviors)
                        ChannelFactory.Endpoint.Behaviors.Add(behavior);

                    ChannelFactory.Open();

                    // Close the old and, hopefully, broken factory
                    cachedFactory.Close();
                    wasRebuilt = true;
                }
            }
            catch (Exception ex)
            {
                _log.Error("RebuildChannelFactory - Exception occurred: {0}", ex.Message);
            }

            return wasRebuilt;
        }

        private void CreateChannel()
        {
            if (_channelFactory != null)
            {
                // The factory itself is the lock, so two threads cannot both initialize it, and a
                // rebuilt factory gets a new lock.
                lock (_channelFactory)
                {
                    if (!_channelFactoryInitialized)
                        InitializeChannelFactory();
                }
            }

            _proxy = _channelFactory.CreateChannel();

            // Create a channel and capture the Faulted event.
            ((IChannel)_proxy).Faulted += new EventHandler(Channel_Faulted);
        }

        /// <summary>
        /// WCF sends a Faulted event to this method when it loses connection to the remote server due to network outage.
        /// </summary>
        private void Channel_Faulted(object sender, EventArgs e)
        {
            // The sender is not checked, so a fault from any subscribed channel resets the current
            // proxy.
            Reset();
        }

        public override void Dispose()
        {
            base.Dispose();
            // The channel is closed before the factory, each with a 2-second timeout; the proxy
            // field is not cleared here.
            CloseChannel();
            CloseChannelFactory();
        }
        
        public override List<IAsyncResult> BeginClose()
        {
            // The base result is always null and is ignored.
            base.BeginClose();

            // Returning the handles lets a caller wait on several activators at once; the list may
            // be empty if nothing was open or every begin call threw and was aborted.
            List<IAsyncResult> results = new List<IAsyncResult>();
            TimeSpan closeTimeout = new TimeSpan(0, 0, 3);   // 3 seconds

            if (_proxy != null)
            {
                try
                {
                    // The proxy is passed as state so that the callback ends the close on this
                    // exact channel, even if _proxy is replaced in the meantime.
                    IAsyncResult closeProxyChannelResult = ((IChannel)_proxy).BeginClose(closeTimeout, new AsyncCallback(CloseChannelCompleted), _proxy);
                    results.Add(closeProxyChannelResult);
                }
                catch (Exception ex)
                {
                    ((IChannel) _proxy).Abort();
                    _log.Warn("Exception in BeginClose for Channel: {0}", ex.Message);
                }
            }

            // Unlike the proxy, the factory is closed only when it is in the Opened state.
            if (_channelFactory != null && _channelFactory.State == CommunicationState.Opened)
            {
                try
                {
                    IAsyncResult result = _channelFactory.BeginClose(closeTimeout, new AsyncCallback(CloseCommunicationObjectCompleted), _channelFactory);
                    results.Add(result);
                }
                catch (Exception ex)
                {
                    _channelFactory.Abort();
                    _log.Error("Exception in BeginClose for ChannelFactory: {0}", ex.Message);
                }
            }

            return results;
        }

        /// <summary>
        /// Any failure in EndClose aborts the channel so it does not linger half-closed; only
        /// unexpected exception types are logged, and nothing is rethrown from the callback.
        /// </summary>
        protected virtual void CloseChannelCompleted(IAsyncResult ar)
        {
            try
            {
                if (ar != null)
                    (ar.AsyncState as IChannel).EndClose(ar);
            }
            catch (CommunicationException)
            {
                (ar.AsyncState as IChannel).Abort();
            }
            catch (TimeoutException)
            {
                (ar.AsyncState as IChannel).Abort();
            }
            catch (Exception ex)
            {
                (ar.AsyncState as IChannel).Abort();
                _log.Error("Exception in CloseChannelCompleted: {0}", ex.Message);
            }
        }

        /// <summary>
        /// This is the same pattern for the factory, which WCF derives from CommunicationObject.
        /// </summary>
        protected virtual void CloseCommunicationObjectCompleted(IAsyncResult ar)
        {
            try
            {
                if (ar != null)
                    (ar.AsyncState as CommunicationObject).EndClose(ar);
            }
            catch (CommunicationException)
            {
                (ar.AsyncState as CommunicationObject).Abort();
            }
            catch (TimeoutException)
            {
                (ar.AsyncState as CommunicationObject).Abort();
            }
            catch (Exception ex)
            {
                (ar.AsyncState as CommunicationObject).Abort();
                _log.Error("Exception in CloseCommunicationObjectCompleted: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Communication and timeout errors are logged and then the factory is aborted; any other
        /// exception also aborts it but is rethrown to the caller, for example to Dispose.
        /// </summary>
        private void CloseChannelFactory()
        {
            if (_channelFactory != null && _channelFactory.State == CommunicationState.Opened)
            {
                TimeSpan closeTimeout = new TimeSpan(0, 0, 2);   // 2 seconds
                try
                {
                    _channelFactory.Close(closeTimeout);
                }
                catch (CommunicationException ex)
                {
                    LogExceptionDetails(ex, "CloseChannelFactory");
                    _channelFactory.Abort();
                }
                catch (TimeoutException ex)
                {
                    LogExceptionDetails(ex, "CloseChannelFactory");
                    _channelFactory.Abort();
                }
                catch (Exception ex)
                {
                    LogExceptionDetails(ex, "CloseChannelFactory");
                    _channelFactory.Abort();
                    throw;
                }
            }
        }

        /// <summary>
        /// This mirrors CloseChannelFactory, except that it closes the channel in any state, not
        /// just Opened.
        /// </summary>
        private void CloseChannel()
        {
            if (_proxy != null)
            {
                TimeSpan closeTimeout = new TimeSpan(0, 0, 2);   // 2 seconds

                try
                {
                    ((IChannel)_proxy).Close(closeTimeout);
                }
                catch (CommunicationException ex)
                {
                    LogExceptionDetails(ex, "CloseChannel");
                    ((IChannel)_proxy).Abort();
                }
                catch (TimeoutException ex)
                {
                    LogExceptionDetails(ex, "CloseChannel");
                    ((IChannel)_proxy).Abort();
                }
                catch (Exception ex)
                {
                    LogExceptionDetails(ex, "CloseChannel");
                    ((IChannel)_proxy).Abort();
                    throw;
                }
            }
        }

        /// <summary>
        /// Inner messages are joined with no separator, and the growing text is logged after each
        /// step. With two inner exceptions A and B, the log shows "A", then "AB", then
        /// "CloseChannel: Type=TimeoutException, Message=... AB". A null exception logs nothing.
        /// </summary>
        private void LogExceptionDetails(Exception exception, string message)
        {
            string ExceptionDetail = string.Empty;

            if (exception != null)
            {
                StringBuilder sb = new StringBuilder(100);
                Exception innerException = exception.InnerException;

                while (innerException != null)
                {
                    sb.Append(innerException.Message);
                    innerException = innerException.InnerException;
                    _log.Warn(sb.ToString());
                }

                ExceptionDetail = string.Format("{0}: Type={1}, Message={2} {3}",
                                                message, exception.GetType().Name,
                                                exception.Message, sb.ToString());

                _log.Warn(ExceptionDetail);
            }
        }
    }
}
