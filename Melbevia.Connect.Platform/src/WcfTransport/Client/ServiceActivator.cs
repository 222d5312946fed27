/*
 * Base for service activators: it holds a WCF channel factory, derives the endpoint and host
 * addresses from it, keeps an optional local fail-over object, and tracks an in-doubt flag whose
 * changes raise ServiceStateChange. Reset, BeginClose, RebuildChannelFactory and Dispose do
 * nothing here and are meant to be overridden, and SetEndpointUri depends on the Reset override to
 * rebuild the channel for the new address. Invoke runs a delegate on a new thread while the caller
 * waits, using one wait handle and one exception field shared between Invoke and ThreadProc.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;

namespace Melbevia.Platform.WcfTransport.Client
{
    public class ServiceActivator : IDisposable
    {
        private bool _isBroadcast;
        private bool _serverIsInDoubt;
        private Type _serviceInterface;
        private bool _localFailOverServiceOverride;
        private object _localFailOverService;

        public event EventHandler<ServiceStateEventArgs> ServiceStateChange;
        protected ChannelFactory _baseChannelFactory;

        protected AutoResetEvent _waitHandle;
        protected Exception _exception;

        public ServiceActivator()
        {
            _waitHandle = new AutoResetEvent(false);
        }

        public bool IsBroadcast { get { return _isBroadcast; } set { _isBroadcast = value; } }
        public ChannelFactory BaseChannelFactory { get { return _baseChannelFactory; } }

        public Type ServiceInterface
        {
            get { return _serviceInterface; }
            set { _serviceInterface = value; }
        }

        public bool ServerIsInDoubt
        {
            get { return _serverIsInDoubt; }
            set
            {
                // Events fire only on a real change, so setting the same value twice raises
                // nothing; true raises InDoubt and false raises Connected.
                if (value != _serverIsInDoubt)
                {
                    _serverIsInDoubt = value;

                    if (_serverIsInDoubt)
                        OnServiceStateChange(ServiceState.InDoubt);
                    else
                        OnServiceStateChange(ServiceState.Connected);
                }
            }
        }

        public object LocalFailOverService
        {
            get { return _localFailOverService; }
            set { _localFailOverService = value; }
        }

        public bool LocalFailOverServiceOverride
        {
            get { return _localFailOverServiceOverride; }
            set { _localFailOverServiceOverride = value; }
        }

        public Uri GetEndpointUri()
        {
            Uri uri = null;

            if (_baseChannelFactory != null)
                uri = _baseChannelFactory.Endpoint.Address.Uri;

            return uri;
        }

        public Uri GetEndpointHostUri()
        {
            Uri hostUri = null;

            Uri endpointUri = GetEndpointUri();
            if (endpointUri != null)
            {
                UriBuilder uriBuilder = new UriBuilder(endpointUri);
                uriBuilder.Path = string.Empty;
                hostUri = uriBuilder.Uri;
            }

            return hostUri;
        }

        public bool SetEndpointUri(Uri newUri)
        {
            bool uriChanged = false;

            if (_baseChannelFactory != null)
            {
                // newUri must not be null, because AbsoluteUri is read without a check. Reset then
                // runs so that a derived activator drops the channel built for the old address,
                // and clearing the in-doubt flag raises Connected only if the server was in doubt.
                _baseChannelFactory.Endpoint.Address = new EndpointAddress(newUri.AbsoluteUri);
                Reset();
                ServerIsInDoubt = false;
                uriChanged = true;
            }

            // The result is false and nothing is touched when no factory exists.
            return uriChanged;
        }

        public virtual void Reset()
        {
        }

        public virtual List<IAsyncResult> BeginClose()
        {
            return null;
        }

        public void Invoke(ActivatorDelegate activatorDelegate)
        {
            lock (_waitHandle)
            {
                Thread thread = new Thread(ThreadProc);

                // Clearing the field first stops an error left by an earlier call from being rethrown
                // here.
                _exception = null;
                thread.Start(activatorDelegate);
                // This blocks until ThreadProc signals in its finally block, so it returns even when
                // the delegate throws, and the exception is then rethrown on the caller's thread.
                _waitHandle.WaitOne();

                if (_exception != null)
                    throw _exception;
            }
        }

        public virtual bool RebuildChannelFactory()
        {
            return true;
        }

        protected void ThreadProc(object methodDelegate)
        {
            try
            {
                // An argument that is not an ActivatorDelegate runs nothing, but the handle is
                // still set, so Invoke never hangs.
                ActivatorDelegate invoker = methodDelegate as ActivatorDelegate;

                if (invoker != null)
                    invoker.Invoke();
            }
            catch (Exception ex)
            {
                _exception = ex;
            }
            finally
            {
                _waitHandle.Set();
            }
        }

        /// <summary>
        /// Handlers run synchronously on whichever thread changed the state.
        /// </summary>
        protected void OnServiceStateChange(ServiceState serviceState)
        {
            if (ServiceStateChange != null)
                ServiceStateChange(this, new ServiceStateEventArgs(serviceState));
        }

        public virtual void Dispose()
        {
        }
    }
}
