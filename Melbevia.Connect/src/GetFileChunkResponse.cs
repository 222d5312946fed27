/*
 * One chunk of a file being downloaded; SendNextChunk means the chunk is good, IsLastChunk ends
 * the download.
 */
using System;
using System.Runtime.Serialization;

namespace Melbevia.Connect
{
    /// <summary>
    /// Data contract for one download chunk. Status and IsLastChunk are required, so
    /// deserialization fails if either is missing. Message and FileChunk are omitted when null.
    /// </summary>
    [Serializable]
    [DataContract]
    public class GetFileChunkResponse
    {
        private PackageStatusType _status;
        /// <summary>
        /// Starts as an empty string rather than null, so it is serialized unless it is set to
        /// null.
        /// </summary>
        private string _message = string.Empty;
        private byte[] _fileChunk;
        private bool _isLastChunk;

        [DataMember(IsRequired = true)]
        public PackageStatusType Status
        {
            get { return this._status; }
            set { this._status = value; }
        }

        [DataMember(EmitDefaultValue = false)]
        public string Message
        {
            get { return this._message; }
            set { this._message = value; }
        }

        [DataMember(EmitDefaultValue = false)]
        public byte[] FileChunk
        {
            get { return this._fileChunk; }
            set { this._fileChunk = value; }
        }

        [DataMember(IsRequired = true)]
        public bool IsLastChunk
        {
            get { return this._isLastChunk; }
            set { this._isLastChunk = value; }
        }
    }
}
