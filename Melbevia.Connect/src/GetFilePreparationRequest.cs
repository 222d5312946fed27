/*
 * Describes a request to prepare one file of a package for chunked transfer. It names who is
 * asking (sender and session), which package and file path, and whether to resume, compress or
 * encrypt. The class only holds these values and performs no checks. Every member is required by
 * the data contract, so a serialized request always carries all eight. Strings default to empty
 * and the package id to an empty GUID.
 */
using System;
using System.Runtime.Serialization;


namespace Melbevia.Connect {

    /// <summary>
    /// Data contract for get file preparation request.
    /// </summary>
    [DataContract]
    [Serializable]
    public class GetFilePreparationRequest {

        #region " Constructors "

        /// <summary>
        /// Default class constructor.
        /// </summary>
        public GetFilePreparationRequest() {
        }

        #endregion


        /// <value>The sender id</value>
        [DataMember(IsRequired = true)]
        public string SenderId {
            get { return _senderId; }
            set { _senderId = value; }
        }

        /// <value>The session id</value>
        [DataMember(IsRequired = true)]
        public string SessionId {
            get { return _sessionId; }
            set { _sessionId = value; }
        }

        /// <value>The package id</value>
        [DataMember(IsRequired = true)]
        public Guid PackageId {
            get { return _packageId; }
            set { _packageId = value; }
        }

        /// <value>The file path</value>
        [DataMember(IsRequired = true)]
        public string FilePath {
            // Stored as given; no path validation happens here.
            get { return _filePath; }
            set { _filePath = value; }
        }

        /// <value>Resume transfer setting</value>
        [DataMember(IsRequired = true)]
        public bool IsResumeTransfer {
            get { return _isResumeTransfer; }
            set { _isResumeTransfer = value; }
        }

        /// <value>The partial file length in bytes</value>
        [DataMember(IsRequired = true)]
        public long PartialFileLength {
            // Nothing ties this to IsResumeTransfer; the setter accepts any long, including a
            // negative one, and it stays zero unless set.
            get { return _partialFileLength; }
            set { _partialFileLength = value; }
        }

        /// <value>The compression setting</value>
        [DataMember(IsRequired = true)]
        public bool IsCompressed {
            get { return _isCompressed; }
            set { _isCompressed = value; }
        }

        /// <value>The encryption setting</value>
        [DataMember(IsRequired = true)]
        public bool IsEncrypted {
            get { return _isEncrypted; }
            set { _isEncrypted = value; }
        }

        #region " Variables "

        private Guid _packageId = Guid.Empty;
        private string _senderId = string.Empty;
        private string _sessionId = string.Empty;
        private string _filePath = string.Empty;
        /// <summary>
        /// These three flags default to false, so a request built without setting them asks for a
        /// transfer with no resume, compression or encryption.
        /// </summary>
        private bool _isResumeTransfer;
        private long _partialFileLength;
        private bool _isCompressed;
        private bool _isEncrypted;

        #endregion

    }
}
