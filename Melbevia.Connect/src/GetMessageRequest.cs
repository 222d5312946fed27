/*
 * Describes one polling request for the next message: who is asking, in which session, and what
 * happened to the message retrieved last time. Callers build it with one of three constructors and
 * then set the remaining properties. No constructor sets SessionId. SenderId, SessionId and the
 * three last-retrieved values are required on the wire, while the message text and the boolean
 * flags are left out of the serialized form when they hold their type defaults.
 */
using System;
using System.Runtime.Serialization;

namespace Melbevia.Connect
{
    [Serializable]
    [DataContract]
    public class GetMessageRequest
    {
        #region Fields

        /// <summary>
        /// new Guid() equals Guid.Empty, so a request built without details of a previous message
        /// reports Guid.Empty as its id and receipt.
        /// </summary>
        private Guid _lastRetrievedMessageId = new Guid();
        
        /// <summary>
        /// new PackageStatusType() yields that type's default value, the same value an
        /// uninitialised field would hold.
        /// </summary>
        private PackageStatusType _lastRetrievedMessageStatus = new PackageStatusType();

        private Guid _lastRetrievedMessageReceiptId = new Guid(); 

        private bool _isStatusUpdateOnly = false;
        
        private bool _usesPartitions = false;

        private string _senderId = string.Empty;
        
        private string _lastRetrievedMessageMessage = string.Empty;

        private string _sessionId = string.Empty;

        private string _partition = string.Empty;

        /// <summary>
        /// Defaults to true, but IsPrimaryContactMgr is marked EmitDefaultValue=false, so only true
        /// is written; a false value is omitted and the receiver ends up with the bool default,
        /// false.
        /// </summary>
        bool _isPrimary = true;
        #endregion

        #region Constructors

        public GetMessageRequest()
        {
        }

        public GetMessageRequest(string senderId)
        {
            this._senderId = senderId;
        }

        /// <summary>
        /// Sends the id, status and receipt of the previously retrieved message together with the
        /// sender; the message text, session id and flags keep their defaults.
        /// </summary>
        public GetMessageRequest(string senderId, Guid lastMessageId, PackageStatusType lastMessageStatus,
                                 Guid lastReceiptId)
        {
            this._senderId = senderId;
            this._lastRetrievedMessageId = lastMessageId;
            this._lastRetrievedMessageStatus = lastMessageStatus;
            this._lastRetrievedMessageReceiptId = lastReceiptId;
        }

        #endregion

        #region Public Properties

        [DataMember(IsRequired = true)]
        public string SenderId
        {
            get
            {
                return this._senderId;
            }
            set
            {
                this._senderId = value;
            }
        }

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

        [DataMember(IsRequired = true)]
        public Guid LastRetrievedMessageId
        {
            get { return this._lastRetrievedMessageId; }
            set { this._lastRetrievedMessageId = value; }
        }

        [DataMember(IsRequired = true)]
        public PackageStatusType LastRetrievedMessageStatus
        {
            get { return this._lastRetrievedMessageStatus; }
            set { this._lastRetrievedMessageStatus = value; }
        }

        [DataMember(IsRequired = true)]
        public Guid LastRetrievedMessageReceiptId
        {
            get { return this._lastRetrievedMessageReceiptId; }
            set { this._lastRetrievedMessageReceiptId = value; }
        }

        /// <summary>
        /// With EmitDefaultValue=false only null is left out, because null is the default for a
        /// string; the string.Empty initial value is still written.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string LastRetrievedMessageMessage
        {
            get { return this._lastRetrievedMessageMessage; }
            set { this._lastRetrievedMessageMessage = value; }
        }

        [DataMember(EmitDefaultValue = false)]
        public bool IsStatusUpdateOnly
        {
            get { return this._isStatusUpdateOnly; }
            set { this._isStatusUpdateOnly = value; }
        }

        [DataMember(EmitDefaultValue = false)]
        public bool IsPrimaryContactMgr
        {
            get { return this._isPrimary; }
            set { this._isPrimary = value; }
        }

        [DataMember(EmitDefaultValue = false)]
        public bool UsesPartitions
        {
            get { return this._usesPartitions; }
            set { this._usesPartitions = value; }
        }

        /// <summary>
        /// Partition has neither IsRequired nor EmitDefaultValue=false, so it is always written,
        /// even when UsesPartitions is false.
        /// </summary>
        [DataMember()]
        public string Partition
        {
            get { return this._partition; }
            set { this._partition = value; }
        }

        #endregion
    }
}
