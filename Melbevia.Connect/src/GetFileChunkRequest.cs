/*
 * Asks for one chunk of a file within a session, naming the file by GUID and stating whether
 * encryption applies. All three members are required in the data contract, so each is always
 * serialized.
 */
using System;
using System.Runtime.Serialization;


namespace Melbevia.Connect {

    /// <summary>
    /// Data contract for get file chunk request.
    /// </summary>
    [DataContract]
    [Serializable]
    public class GetFileChunkRequest {

        #region " Constructors "

        /// <summary>
        /// Default class constructor.
        /// </summary>
        public GetFileChunkRequest() {
        }

        #endregion


        /// <value>The session id</value>
        [DataMember(IsRequired = true)]
        public string SessionId {
            get { return _sessionId; }
            set { _sessionId = value; }
        }

        /// <value>The file id</value>
        [DataMember(IsRequired = true)]
        public Guid FileId {
            get { return _fileId; }
            set { _fileId = value; }
        }

        /// <value>The encryption setting</value>
        [DataMember(IsRequired = true)]
        public bool IsEncrypted {
            get { return _isEncrypted; }
            set { _isEncrypted = value; }
        }

        #region " Variables "

        /// <summary>
        /// Starts as an empty GUID, and the session id as an empty string, so an unset request
        /// still serializes, carrying those default values.
        /// </summary>
        private Guid _fileId = Guid.Empty;
        private string _sessionId = string.Empty;
        private bool _isEncrypted;

        #endregion

    }
}
