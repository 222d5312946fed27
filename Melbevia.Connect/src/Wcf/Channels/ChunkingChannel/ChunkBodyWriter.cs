/*
 * Lets a chunking channel write a message body through a supplied callback: the constructor stores
 * the callback and a state object, and each time the body is written both are handed to the
 * callback along with the writer.
 */
using System;
using System.ServiceModel.Channels;
using System.Xml;
using Melbevia.Connect;

namespace Melbevia.Connect.Wcf.Channels.ChunkingChannel {
    internal class ChunkBodyWriter : BodyWriter {

        #region delegate

        internal delegate void WriteBody(XmlDictionaryWriter writer, Object state);

        #endregion


        #region " Variables "

        private WriteBody writeBodyCallback;
        private Object state;

        #endregion

        protected override void OnWriteBodyContents(XmlDictionaryWriter writer) {
            writeBodyCallback(writer, state);
        }

        /// <summary>
        /// Passing true to the base marks the body as buffered, so WCF may write it more than once.
        /// </summary>
        internal ChunkBodyWriter(WriteBody writeBodyCallback, Object state)
            : base(true) {
            this.writeBodyCallback = writeBodyCallback;
            this.state = state;
        }

    }
}
