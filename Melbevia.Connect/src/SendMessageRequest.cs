/*
 * Carries one package send from a sender and session, with flags for encryption, primary contact
 * manager and partition use, and a partition name. The convenience constructor stamps the sender
 * id onto the package.
 */
using System;
using System.Runtime.Serialization;

namespace Melbevia.Connect
{
	[Serializable]
	[DataContract]
    public class SendMessageRequest
    {
        private string _senderId = string.Empty;
        private string _sessionId = string.Empty;
        private Package _package = null;
        private bool _isEncrypted = false;
        /// <summary>
        /// This defaults to true for objects built here. Because its member skips default values,
        /// false is omitted from the message and reads back as false.
        /// </summary>
        private bool _isPrimary = true;
        private bool _usesPartitions = false;
        private string _partition = string.Empty;

        public SendMessageRequest()
        {
        }

        /// <summary>
        /// The sender id is copied into the package only here. Setting SenderId later does not
        /// update the package, and a null package is left null.
        /// </summary>
        public SendMessageRequest(string senderId, Package package)
        {
            _senderId = senderId;
            _package = package;
            if (_package != null)
            {
                _package.SenderId = _senderId;
            }
        }

        [DataMember(IsRequired = true)]
        public string SenderId
        {
            get { return _senderId; }
            set { _senderId = value; }
        }

        [DataMember(IsRequired = true)]
        public string SessionId
        {
            get { return _sessionId; }
            set { _sessionId = value; }
        }

        [DataMember(IsRequired = true)]
        public bool IsEncrypted
        {
            get { return _isEncrypted; }
            set { _isEncrypted = value; }
        }

        [DataMember(IsRequired = true)]
        public Package Package
        {
            get { return _package; }
            set { _package = value; }
        }

        [DataMember(EmitDefaultValue = false)]
        public bool IsPrimaryContactMgr
        {
            get { return _isPrimary; }
            set { _isPrimary = value; }
        }

        /// <summary>
        /// As with IsPrimaryContactMgr, a false value is not written to the message.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool UsesPartitions
        {
            get { return _usesPartitions; }
            set { _usesPartitions = value; }
        }

        [DataMember]
        public string Partition
        {
            get
            {
                return _partition;
            }
            set
            {
                _partition = value;
            }
        }
    }    
 }
