/*
 * The remote host's answer to a download preparation: the file id to fetch chunks with, and the
 * file's length, MD5 hash, compression and package details to check the download against.
 */
using System;
using System.Runtime.Serialization;

namespace Melbevia.Connect
{
    /// <summary>
    /// Data contract for the preparation answer. Members marked IsRequired must be present or
    /// deserialization fails; the others keep their initial values when absent.
    /// </summary>
    [Serializable]
    [DataContract]
    public class GetFilePreparationResponse
    {
        /// <summary>
        /// Guid.Empty until it is set; required, so it is always sent.
        /// </summary>
        private Guid _fileId = Guid.Empty;
        private Guid _packageId = Guid.Empty;
        private string _packageTypeName = string.Empty;
        private string _filePath = string.Empty;
        private long _fileLength;
        private string _md5Hash = string.Empty;
        private bool _isCompressed;
        private bool _isEncrypted;
        /// <summary>
        /// This size and UncompressedPayloadSize are optional and read as 0 when absent.
        /// </summary>
        private long _compressedPayloadSize;
        private long _uncompressedPayloadSize;
        private PackageStatusType _status;
        private string _message = string.Empty;

        [DataMember(IsRequired = true)]
        public Guid FileId
        {
            get { return this._fileId; }
            set { this._fileId = value; }
        }

        [DataMember(IsRequired = true)]
        public Guid PackageId
        {
            get { return this._packageId; }
            set { this._packageId = value; }
        }

        [DataMember]
        public string PackageTypeName
        {
            get { return this._packageTypeName; }
            set { this._packageTypeName = value; }
        }

        [DataMember]
        public string FilePath
        {
            get { return this._filePath; }
            set { this._filePath = value; }
        }

        [DataMember(IsRequired = true)]
        public long FileLength
        {
            get { return this._fileLength; }
            set { this._fileLength = value; }
        }

        [DataMember]
        public string Md5Hash
        {
            get { return this._md5Hash; }
            set { this._md5Hash = value; }
        }

        [DataMember(IsRequired = true)]
        public bool IsCompressed
        {
            get { return this._isCompressed; }
            set { this._isCompressed = value; }
        }

        [DataMember(IsRequired = true)]
        public bool IsEncrypted
        {
            get { return this._isEncrypted; }
            set { this._isEncrypted = value; }
        }

        [DataMember]
        public long CompressedPayloadSize
        {
            get { return this._compressedPayloadSize; }
            set { this._compressedPayloadSize = value; }
        }

        [DataMember]
        public long UncompressedPayloadSize
        {
            get { return this._uncompressedPayloadSize; }
            set { this._uncompressedPayloadSize = value; }
        }

        [DataMember(IsRequired = true)]
        public PackageStatusType Status
        {
            get { return this._status; }
            set { this._status = value; }
        }

        /// <summary>
        /// Starts as an empty string, which is not the default for a string, so EmitDefaultValue
        /// leaves it out only when it is null.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Message
        {
            get { return this._message; }
            set { this._message = value; }
        }
    }
}
