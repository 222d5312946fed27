/*
 * Binds a UDP socket to the host and port of the listen address (or joins the multicast group) and
 * decodes every datagram into a message for the current UdpInputChannel. The channel is made when
 * the first datagram arrives and handed to WCF through AcceptChannel; once it is closed, the next
 * datagram makes a new one.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Microsoft.ServiceModel.Samples
{
    /// <summary>
    /// Listener that hands out one UdpInputChannel at a time: OnOpen creates and binds the socket,
    /// OnOpened starts the receive loop, and each decoded datagram goes to the current channel,
    /// which is created on demand and queued for AcceptChannel.
    /// </summary>
    class UdpChannelListener : ChannelListenerBase<IInputChannel>
    {
        /// <summary>
        /// Pool whose largest buffer is maxMessageSize; each decoded message gets its bytes from
        /// here, and ReadMessage is handed the same pool.
        /// </summary>
        BufferManager bufferManager;
        MessageEncoderFactory messageEncoderFactory;
        bool multicast;
        int maxMessageSize;
        Uri uri;
        Socket socket;
        /// <summary>
        /// A single buffer reused by every receive. This only works because one BeginReceiveFrom is
        /// pending at a time: the next one is posted only at the end of OnReceive.
        /// </summary>
        byte[] receiveBuffer;
        /// <summary>
        /// Reset before each receive and filled with the sender by EndReceiveFrom; nothing else
        /// reads it.
        /// </summary>
        EndPoint remoteEndPoint;
        /// <summary>
        /// Holds newly created channels until AcceptChannel or BeginAcceptChannel dequeues them.
        /// </summary>
        InputQueue<IInputChannel> channelQueue = new InputQueue<IInputChannel>();
        /// <summary>
        /// The channel that receives dispatched messages, or null before the first datagram and
        /// after it closes; read and written only under currentChannelLock.
        /// </summary>
        UdpInputChannel currentChannel;
        object currentChannelLock = new object();

        internal UdpChannelListener(UdpTransportBindingElement bindingElement, BindingContext context)
            : base(context.Binding)
        {
            this.multicast = bindingElement.Multicast;
            // Datagrams are received into a buffer of this many bytes.
            this.maxMessageSize = (int)bindingElement.MaxReceivedMessageSize;
            this.bufferManager = BufferManager.CreateBufferManager(bindingElement.MaxBufferPoolSize, this.maxMessageSize);
            this.messageEncoderFactory = UdpChannelHelpers.GetEncoderFactory(context);

            string baseAddress = context.ListenUriBaseAddress.AbsoluteUri;
            string relativeAddress = context.ListenUriRelativeAddress;
            if (!string.IsNullOrEmpty(relativeAddress) && !baseAddress.EndsWith("/"))
            {
                baseAddress += "/";
            }
            this.uri = new Uri(new Uri(baseAddress), relativeAddress ?? string.Empty);
        }

        public override Uri Uri
        {
            get { return this.uri; }
        }

        public override T GetProperty<T>()
        {
            // The message version comes from the encoder, so layers above match the format this
            // listener decodes.
            if (typeof(T) == typeof(MessageVersion))
            {
                return (T)(object)this.messageEncoderFactory.Encoder.MessageVersion;
            }
            return base.GetProperty<T>();
        }

        protected override void OnOpen(TimeSpan timeout)
        {
            IPEndPoint localEndPoint = UdpChannelHelpers.GetEndPoint(this.uri);
            this.socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            if (this.multicast)
            {
                // ReuseAddress must be set before Bind so several sockets on the machine can share
                // the port. The socket binds to all interfaces on that port and then joins the
                // group named by the Uri's host.
                this.socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                this.socket.Bind(new IPEndPoint(IPAddress.Any, localEndPoint.Port));
                this.socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(localEndPoint.Address));
            }
            else
            {
                this.socket.Bind(localEndPoint);
            }
            // Allocated here, but nothing is received until OnOpened calls StartReceiving.
            this.receiveBuffer = new byte[this.maxMessageSize];
        }

        protected override void OnOpened()
        {
            base.OnOpened();
            // Receiving starts only after the base has moved the listener to Opened.
            StartReceiving();
        }

        void StartReceiving()
        {
            try
            {
                // A fresh any-address placeholder for each receive; EndReceiveFrom overwrites it.
                this.remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
                // OnReceive runs on a callback thread and calls StartReceiving again, so this is
                // one step of a loop that ends when the closed socket throws
                // ObjectDisposedException.
                this.socket.BeginReceiveFrom(this.receiveBuffer, 0, this.receiveBuffer.Length, SocketFlags.None,
                    ref this.remoteEndPoint, new AsyncCallback(OnReceive), null);
            }
            catch (ObjectDisposedException)
            {
                // the listener was closed
            }
        }

        void OnReceive(IAsyncResult result)
        {
            Message message = null;
            try
            {
                int count = this.socket.EndReceiveFrom(result, ref this.remoteEndPoint);
                // The datagram is copied out because receiveBuffer is reused by the next receive.
                // TakeBuffer may return a larger array, so the segment is limited to count.
                byte[] buffer = this.bufferManager.TakeBuffer(count);
                Buffer.BlockCopy(this.receiveBuffer, 0, buffer, 0, count);
                message = this.messageEncoderFactory.Encoder.ReadMessage(new ArraySegment<byte>(buffer, 0, count), this.bufferManager);
            }
            catch (ObjectDisposedException)
            {
                // the listener was closed
                return;
            }
            catch (Exception)
            {
                // a datagram that is not a message is dropped, as UDP drops what it cannot deliver
            }

            // The message is null when decoding failed; the loop still continues below.
            if (message != null)
            {
                // Dispatch runs before the next receive is posted, so messages reach the channel
                // in arrival order.
                GetOrCreateChannel().Dispatch(message);
            }
            StartReceiving();
        }

        /// <summary>
        /// Creates the channel under the lock but enqueues it for accepting after the lock is
        /// released, so the lock guards only currentChannel.
        /// </summary>
        UdpInputChannel GetOrCreateChannel()
        {
            UdpInputChannel channel;
            bool created = false;
            lock (this.currentChannelLock)
            {
                channel = this.currentChannel;
                if (channel == null)
                {
                    channel = new UdpInputChannel(this);
                    // Subscribed before the channel is published, so its closing always clears
                    // currentChannel.
                    channel.Closed += new EventHandler(OnChannelClosed);
                    this.currentChannel = channel;
                    created = true;
                }
            }
            if (created)
            {
                this.channelQueue.EnqueueAndDispatch(channel);
            }
            return channel;
        }

        void OnChannelClosed(object sender, EventArgs e)
        {
            lock (this.currentChannelLock)
            {
                // Only the current channel clears the field; an older channel that closes late
                // cannot drop a newer one.
                if (this.currentChannel == sender)
                {
                    this.currentChannel = null;
                }
            }
        }

        protected override IInputChannel OnAcceptChannel(TimeSpan timeout)
        {
            IInputChannel channel;
            // Dequeue returns false on timeout, which becomes a TimeoutException here.
            if (!this.channelQueue.Dequeue(timeout, out channel))
            {
                throw new TimeoutException(string.Format("No channel was accepted within {0}.", timeout));
            }
            return channel;
        }

        protected override IAsyncResult OnBeginAcceptChannel(TimeSpan timeout, AsyncCallback callback, object state)
        {
            return this.channelQueue.BeginDequeue(timeout, callback, state);
        }

        protected override IInputChannel OnEndAcceptChannel(IAsyncResult result)
        {
            IInputChannel channel;
            if (!this.channelQueue.EndDequeue(result, out channel))
            {
                throw new TimeoutException("No channel was accepted in time.");
            }
            return channel;
        }

        protected override bool OnWaitForChannel(TimeSpan timeout)
        {
            return this.channelQueue.WaitForItem(timeout);
        }

        protected override IAsyncResult OnBeginWaitForChannel(TimeSpan timeout, AsyncCallback callback, object state)
        {
            return this.channelQueue.BeginWaitForItem(timeout, callback, state);
        }

        protected override bool OnEndWaitForChannel(IAsyncResult result)
        {
            return this.channelQueue.EndWaitForItem(result);
        }

        protected override void OnAbort()
        {
            // Abort reuses the close path with a zero timeout.
            OnClose(TimeSpan.Zero);
        }

        protected override void OnClose(TimeSpan timeout)
        {
            if (this.socket != null)
            {
                // The socket is null if OnOpen never ran. Closing it makes the pending receive end
                // with ObjectDisposedException, which stops the loop.
                this.socket.Close();
            }
            this.channelQueue.Shutdown();
        }

        protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state)
        {
            // Close and open run synchronously; the returned result has already completed.
            OnClose(timeout);
            return new CompletedAsyncResult(callback, state);
        }

        protected override void OnEndClose(IAsyncResult result)
        {
            CompletedAsyncResult.End(result);
        }

        protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state)
        {
            OnOpen(timeout);
            return new CompletedAsyncResult(callback, state);
        }

        protected override void OnEndOpen(IAsyncResult result)
        {
            CompletedAsyncResult.End(result);
        }
    }
}
