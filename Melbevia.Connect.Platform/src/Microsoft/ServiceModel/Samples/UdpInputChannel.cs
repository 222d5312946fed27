/*
 * The receiving channel of UdpChannelListener: the listener dispatches decoded messages into its
 * queue, and WCF reads them through Receive/TryReceive. The IAsyncResult of BeginTryReceive carries
 * the caller's state unchanged (Mono's dispatcher reads the channel back from it).
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Microsoft.ServiceModel.Samples
{
    /// <summary>
    /// Input channel created by UdpChannelListener; messages sit in messageQueue until read, and
    /// closing or aborting shuts the queue down.
    /// </summary>
    class UdpInputChannel : ChannelBase, IInputChannel
    {
        EndpointAddress localAddress;
        /// <summary>
        /// Exists from construction, so the listener can dispatch into it before the channel is
        /// opened.
        /// </summary>
        InputQueue<Message> messageQueue = new InputQueue<Message>();

        internal UdpInputChannel(UdpChannelListener listener)
            : base(listener)
        {
            // The address is the listener's Uri at the time this channel was created.
            this.localAddress = new EndpointAddress(listener.Uri);
        }

        public EndpointAddress LocalAddress
        {
            get { return this.localAddress; }
        }

        internal void Dispatch(Message message)
        {
            // Called on the listener's receive callback thread, not on the reader's thread.
            this.messageQueue.EnqueueAndDispatch(message);
        }

        public Message Receive()
        {
            // DefaultReceiveTimeout comes from ChannelBase, which takes it from the listener
            // passed to the constructor.
            return Receive(DefaultReceiveTimeout);
        }

        public Message Receive(TimeSpan timeout)
        {
            Message message;
            // Receive is TryReceive with a timeout turned into TimeoutException; EndReceive does
            // the same for the async pair.
            if (!TryReceive(timeout, out message))
            {
                throw new TimeoutException(string.Format("No message was received within {0}.", timeout));
            }
            return message;
        }

        public IAsyncResult BeginReceive(AsyncCallback callback, object state)
        {
            return BeginReceive(DefaultReceiveTimeout, callback, state);
        }

        public IAsyncResult BeginReceive(TimeSpan timeout, AsyncCallback callback, object state)
        {
            return BeginTryReceive(timeout, callback, state);
        }

        public Message EndReceive(IAsyncResult result)
        {
            Message message;
            if (!EndTryReceive(result, out message))
            {
                throw new TimeoutException("No message was received in time.");
            }
            return message;
        }

        public bool TryReceive(TimeSpan timeout, out Message message)
        {
            // Returns false when no message arrives within the timeout.
            return this.messageQueue.Dequeue(timeout, out message);
        }

        public IAsyncResult BeginTryReceive(TimeSpan timeout, AsyncCallback callback, object state)
        {
            return this.messageQueue.BeginDequeue(timeout, callback, state);
        }

        public bool EndTryReceive(IAsyncResult result, out Message message)
        {
            return this.messageQueue.EndDequeue(result, out message);
        }

        public bool WaitForMessage(TimeSpan timeout)
        {
            return this.messageQueue.WaitForItem(timeout);
        }

        public IAsyncResult BeginWaitForMessage(TimeSpan timeout, AsyncCallback callback, object state)
        {
            return this.messageQueue.BeginWaitForItem(timeout, callback, state);
        }

        public bool EndWaitForMessage(IAsyncResult result)
        {
            return this.messageQueue.EndWaitForItem(result);
        }

        protected override void OnAbort()
        {
            this.messageQueue.Shutdown();
        }

        /// <summary>
        /// After this the base raises Closed, and the listener's handler clears its current
        /// channel, so the next datagram creates a new one.
        /// </summary>
        protected override void OnClose(TimeSpan timeout)
        {
            this.messageQueue.Shutdown();
        }

        protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state)
        {
            OnClose(timeout);
            return new CompletedAsyncResult(callback, state);
        }

        protected override void OnEndClose(IAsyncResult result)
        {
            CompletedAsyncResult.End(result);
        }

        /// <summary>
        /// There is nothing to open; the queue is ready from construction.
        /// </summary>
        protected override void OnOpen(TimeSpan timeout)
        {
        }

        protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state)
        {
            return new CompletedAsyncResult(callback, state);
        }

        protected override void OnEndOpen(IAsyncResult result)
        {
            CompletedAsyncResult.End(result);
        }
    }
}
