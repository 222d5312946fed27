/*
 * Sends each message as one datagram to the host and port of the Via address. The To header is set
 * directly, because EndpointAddress.ApplyTo is not implemented on Mono.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Microsoft.ServiceModel.Samples
{
    /// <summary>
    /// Output channel with one socket per channel, created in the constructor and closed by OnClose
    /// or OnAbort.
    /// </summary>
    class UdpOutputChannel : ChannelBase, IOutputChannel
    {
        UdpChannelFactory factory;
        EndpointAddress remoteAddress;
        Uri via;
        IPEndPoint remoteEndPoint;
        Socket socket;

        internal UdpOutputChannel(UdpChannelFactory factory, EndpointAddress remoteAddress, Uri via)
            : base(factory)
        {
            this.factory = factory;
            this.remoteAddress = remoteAddress;
            this.via = via;
            // The destination comes from the Via Uri, not from remoteAddress, so the To header and
            // the actual destination can differ.
            this.remoteEndPoint = UdpChannelHelpers.GetEndPoint(via);
            this.socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            if (factory.Multicast)
            {
                // Multicast datagrams may cross up to 16 router hops.
                this.socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 16);
            }
        }

        public EndpointAddress RemoteAddress
        {
            get { return this.remoteAddress; }
        }

        public Uri Via
        {
            get { return this.via; }
        }

        public void Send(Message message)
        {
            Send(message, DefaultSendTimeout);
        }

        public void Send(Message message, TimeSpan timeout)
        {
            // Throws unless the channel is Opened, so sending after Close fails here rather than
            // on the closed socket.
            ThrowIfDisposedOrNotOpen();

            // With ManualAddressing the caller supplies the To header itself.
            if (!this.factory.ManualAddressing)
            {
                message.Headers.To = this.remoteAddress.Uri;
            }

            // Mono's buffered WriteMessage reports the size of the pooled buffer, not of the message
            MemoryStream stream = new MemoryStream();
            this.factory.MessageEncoderFactory.Encoder.WriteMessage(message, stream);
            try
            {
                // GetBuffer returns the whole backing array, which can be larger than the data;
                // for example, 300 bytes written into a 512-byte array send only 300.
                this.socket.SendTo(stream.GetBuffer(), 0, (int)stream.Length, SocketFlags.None, this.remoteEndPoint);
            }
            catch (SocketException e)
            {
                // Socket errors surface as CommunicationException, the exception type WCF callers
                // handle for transport failures.
                throw new CommunicationException(e.Message, e);
            }
        }

        public IAsyncResult BeginSend(Message message, AsyncCallback callback, object state)
        {
            return BeginSend(message, DefaultSendTimeout, callback, state);
        }

        public IAsyncResult BeginSend(Message message, TimeSpan timeout, AsyncCallback callback, object state)
        {
            // The send has already finished when BeginSend returns; EndSend only ends that
            // completed result.
            Send(message, timeout);
            return new CompletedAsyncResult(callback, state);
        }

        public void EndSend(IAsyncResult result)
        {
            CompletedAsyncResult.End(result);
        }

        protected override void OnAbort()
        {
            this.socket.Close();
        }

        protected override void OnClose(TimeSpan timeout)
        {
            this.socket.Close();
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
        /// Nothing to open; the socket already exists from the constructor.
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
