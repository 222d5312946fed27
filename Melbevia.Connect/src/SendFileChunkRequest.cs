/*
 * Carries one piece of a file upload: the session and file it belongs to, the raw chunk bytes and
 * whether those bytes are encrypted. All four members are required on the wire.
 */
using System;
using System.Runtime.Serialization;

namespace Melbevia.Connect
{
    [Serializable]
    [DataContract]
    public class SendFileChunkRequest 
    {
        Guid _fileId = Guid.Empty;

        string _sessionId = string.Empty;

        bool _isEncrypted = false;

        /// <summary>
        /// Has no initializer, so FileChunk is null until assigned.
        /// </summary>
        byte[] _fileChunk;

        [DataMember(IsRequired=true)]
        public string SessionId
        {
            get { return this._sessionId; }
            set { this._sessionId = value; }
        }

        [DataMember(IsRequired = true)]
        public Guid FileId
        {
            get { return this._fileId; }
            set { this._fileId = value; }
        }

        [DataMember(IsRequired = true)]
        public bool IsEncrypted
        {
            get { return this._isEncrypted; }
            set { this._isEncrypted = value; }
        }

        [DataMember(IsRequired = true)]
        public byte[] FileChunk
        {
            get { return this._fileChunk; }
            set { this._fileChunk = value; }
        }
    }    
}
