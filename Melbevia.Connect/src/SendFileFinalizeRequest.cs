/*
 * Closes an upload by restating the identity of the file and package, together with what the
 * receiver needs to check and unpack the file: total length, an MD5 hash string, package type
 * name, and flags for resume, replace, compression and encryption with compressed and uncompressed
 * sizes. Every member is required, so an incomplete message fails to deserialize. Unlike the
 * preparation request, it carries the FileId Guid that SendFileChunkResponse also exposes, and it
 * is marked Serializable as well.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Cryptography;

namespace Melbevia.Connect
{
    /// <summary>
    /// The send file finalize request.
    /// </summary>
    [Serializable]
    [DataContract]
    public class SendFileFinalizeRequest
    {
        /// <summary>
        /// Gets or sets FileId.
        /// </summary>
        [DataMember(IsRequired = true)]
        public Guid FileId
        {
            get
            {
                return this._fileId;
            }

            set
            {
                // Stored as given; Guid.Empty remains the value of a new request until an id is
                // assigned.
                this._fileId = value;
            }
        }

        /// <summary>
        /// Gets or sets the SenderId.
        /// </summary>
        [DataMember(IsRequired = true)]    
        public string SenderId
        {
            get
            {
                return this._senderId;
            }

            set
            {
                // Together with SessionId, identifies who is finishing the upload. Both are plain
                // strings with no format checks here.
                this._senderId = value;
            }
        }

        /// <summary>
        /// Gets or sets the SessionId.
        /// </summary>
        [DataMember(IsRequired = true)]    
        public string SessionId
        {
            get
            {
                return this._sessionId;
            }

            set
            {
                this._sessionId = value;
            }
        }

        /// <summary>
        /// Gets or sets the PackageId.
        /// </summary>
        [DataMember(IsRequired = true)]    
        public Guid PackageId
        {
            get
            {
                return this._packageId;
            }

            set
            {
                // Accepts any Guid; nothing here compares it with the package id sent in the
                // preparation request.
                this._packageId = value;
            }
        }

        /// <summary>
        /// Gets or sets the FileName.
        /// </summary>
        [DataMember(IsRequired = true)]    
        public string FileName 
        {
            get
            {
                return this._fileName;
            }

            set
            {
                this._fileName = value;
            }
        }

        /// <summary>
        /// Gets or sets the PackageTypeName.
        /// </summary>
        [DataMember(IsRequired = true)]    
        public string PackageTypeName
        {
            get
            {
                return this._packageTypeName;
            }

            set
            {
                // Required on the wire and present only in this request; the preparation request
                // has no such member.
                this._packageTypeName = value;
            }
        }

        /// <summary>
        /// Gets or sets the IsResumeTransfer flag.
        /// </summary>
        [DataMember(IsRequired = true)]    
        public bool IsResumeTransfer
        {
            get
            {
                return this._isResumeTransfer;
            }

            set
            {
                // IsResumeTransfer and IsForceReplace are independent flags, and nothing here
                // prevents both from being true.
                this._isResumeTransfer = value;
            }
        }

        /// <summary>
        /// Gets or sets the IsForceReplace flag.
        /// </summary>
        [DataMember(IsRequired = true)]    
        public bool IsForceReplace
        {
            get
            {
                return this._isForceReplace;
            }

            set
            {
                this._isForceReplace = value;
            }
        }

        /// <summary>
        /// Gets or sets the file length.
        /// </summary>
        [DataMember(IsRequired = true)]    
        public long FileLength
        {
            get
            {
                return this._fileLength;
            }

            set
            {
                // A long, so files over 2,147,483,647 bytes fit.
                this._fileLength = value;
            }
        }

        /// <summary>
        /// Gets or sets the source MD5 hash.
        /// </summary>
        [DataMember(IsRequired = true)]    
        public string Md5Hash
        {
            get
            {
                return this._md5Hash;
            }

            set
            {
                // Carried as a string rather than as bytes. This class does not fix the encoding
                // of the digest, and a request built with new sends an empty string until the hash
                // is set.
                this._md5Hash = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsCompressed.
        /// </summary>
        [DataMember(IsRequired = true)]    
        public bool IsCompressed
        {
            get
            {
                return this._isCompressed;
            }

            set
            {
                // IsCompressed and the two payload sizes are separate members. Nothing here checks
                // that the sizes match the flag or agree with FileLength.
                this._isCompressed = value;
            }
        }

        /// <summary>
        /// Gets or sets the CompressedPayloadSize.
        /// </summary>
        [DataMember(IsRequired = true)]    
        public long CompressedPayloadSize
        {
            get
            {
                return this._compressedPayloadSize;
            }

            set
            {
                // For example, a request for an uncompressed file can still carry nonzero sizes;
                // all three values are sent exactly as set.
                this._compressedPayloadSize = value;
            }
        }

        /// <summary>
        /// Gets or sets the UncompressedPayloadSize.
        /// </summary>
        [DataMember(IsRequired = true)]    
        public long UncompressedPayloadSize
        {
            get
            {
                return this._uncompressedPayloadSize;
            }

            set
            {
                // Required like the compressed size, so both are always written, even when they
                // are zero.
                this._uncompressedPayloadSize = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsEncrypted.
        /// </summary>
        [DataMember(IsRequired = true)]    
        public bool IsEncrypted
        {
            get
            {
                return this._isEncrypted;
            }

            set
            {
                // Only a flag is sent here; the request carries no key material.
                this._isEncrypted = value;
            }
        }

        /// <summary>
        /// The file id.
        /// </summary>
        private Guid _fileId = Guid.Empty;

        /// <summary>
        /// The package id.
        /// </summary>
        private Guid _packageId = Guid.Empty;

        /// <summary>
        /// The SenderId.
        /// </summary>
        private string _senderId = string.Empty;

        /// <summary>
        /// The session id.
        /// </summary>
        private string _sessionId = string.Empty;

        /// <summary>
        /// The file name.
        /// </summary>
        private string _fileName = string.Empty;

        /// <summary>
        /// The package type name.
        /// </summary>
        private string _packageTypeName = string.Empty;

        /// <summary>
        /// The length of the file.
        /// </summary>
        private long _fileLength;

        /// <summary>
        /// The Md5 hash.
        /// </summary>
        private string _md5Hash = string.Empty;

        /// <summary>
        /// The is resume transfer flag.
        /// </summary>
        private bool _isResumeTransfer;

        /// <summary>
        /// The is force replace flag.
        /// </summary>
        private bool _isForceReplace;

        /// <summary>
        /// The IsCompressed flag.
        /// </summary>
        private bool _isCompressed;

        /// <summary>
        /// The Compressed Payload Size.
        /// </summary>
        private long _compressedPayloadSize;

        /// <summary>
        /// The Uncompressed Payload Size.
        /// </summary>
        private long _uncompressedPayloadSize;

        /// <summary>
        /// The IsEncrypted flag.
        /// </summary>
        private bool _isEncrypted;
    }
}
