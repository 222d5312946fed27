/*
 * Carries the hub's reply to a send: the package and receipt identifiers, a status and an optional
 * message. WCF's data contract serializer handles it, and the class is also marked for binary
 * serialization. Fields start as empty GUIDs and an empty string. Every member is required, so all
 * four are always sent, including any left unset.
 */
using System;
using System.Runtime.Serialization;


namespace Melbevia.Connect {

    /// <summary>
    /// Data contract for send message hub service response.
    /// </summary>
    [DataContract]
    [Serializable]
    public class SendMessageResponse {

        #region " Variables "

        /// <summary>
        /// Left at the enum's zero value unless a constructor or the setter assigns it.
        /// </summary>
        private PackageStatusType _status;
        private Guid _packageId = Guid.Empty;
        private Guid _receiptId = Guid.Empty;
        private string _message = string.Empty;

        #endregion

        #region " Constructors "

        /// <summary>
        /// Default class constructor.
        /// </summary>
        public SendMessageResponse() {
        }

        /// <summary>
        /// Leaves Message as the empty string it was initialized with.
        /// </summary>
        public SendMessageResponse(Guid packageId, Guid receiptId, PackageStatusType status) {
            _packageId = packageId;
            _receiptId = receiptId;
            _status = status;
        }

        public SendMessageResponse(Guid packageId, Guid receiptId, PackageStatusType status, string message) {
            _packageId = packageId;
            _receiptId = receiptId;
            _status = status;
            _message = message;
        }

        #endregion

        /// <value>The Package Id</value>
        [DataMember(IsRequired = true)]
        public Guid PackageId {
            // Because the member is required, a reply without this element fails to deserialize
            // instead of falling back to an empty GUID.
            get { return _packageId; }
            set { _packageId = value; }
        }

        /// <value>The Receipit Id</value>
        [DataMember(IsRequired = true)]
        public Guid ReceiptId {
            get { return _receiptId; }
            set { _receiptId = value; }
        }

        /// <value>The Message</value>
        [DataMember(IsRequired = true)]
        public string Message {
            // The setter accepts null and does not restore the empty-string default.
            get { return _message; }
            set { _message = value; }
        }

        /// <value>The Status</value>
        [DataMember(IsRequired = true)]
        public PackageStatusType Status {
            get { return _status; }
            set { _status = value; }
        }
    }
}
