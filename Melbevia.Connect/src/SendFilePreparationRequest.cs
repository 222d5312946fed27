/*
 * Describes a file before its chunks are uploaded: the sender and session making the request, the
 * package the file belongs to, the file's name and length, and whether it is compressed or should
 * replace an existing file. Every member is required, so a message that omits any of the seven
 * fails to deserialize on the receiving side. Unlike the other message classes it has no
 * Serializable attribute, so it travels only through its data contract.
 */
using System;
using System.Runtime.Serialization;

namespace Melbevia.Connect
{
    /// <summary>
    /// The send file preparation request.
    /// </summary>
    [DataContract]
    public class SendFilePreparationRequest
    {
        /// <summary>
        /// Gets or sets the SenderId.
        /// </summary>
        [DataMember(IsRequired = true)]    
        public string SenderId
        {
            get
            {
                // The DataContractSerializer does not run field initializers, so the string.Empty
                // defaults below hold only for requests built with new.
                return this._senderId;
            }

            set
            {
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
                // Guid.Empty stays the value of a new request until a package id is assigned, and
                // the setter accepts any Guid.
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
                // Stored as given, with no check for null, empty or path characters.
                this._fileName = value;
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
                // A long, so lengths above 2,147,483,647 bytes fit. The setter accepts any value,
                // including zero or negative numbers.
                this._fileLength = value;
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
                this._isCompressed = value;
            }
        }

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
        /// The length of the file.
        /// </summary>
        private long _fileLength;
        
        /// <summary>
        /// The is force replace flag.
        /// </summary>
        private bool _isForceReplace;

        /// <summary>
        /// The IsCompressed flag.
        /// </summary>
        private bool _isCompressed;
    }
}
