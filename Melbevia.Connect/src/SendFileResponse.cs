/*
 * Holds the outcome of sending a file: package id, receipt id, status and message text. Unlike the
 * other response types it has no DataContract attribute and is marked only [Serializable], so
 * serializers that honour that attribute work on its private fields rather than on its properties.
 */
using System;

namespace Melbevia.Connect
{
    /// <summary>
    /// This object describes the outcome of a call to the SendFile() method. 
    /// </summary>
    [Serializable]
    public class SendFileResponse
    {
        /// <summary>
        /// new PackageStatusType() yields that type's default value, the same value an
        /// uninitialised field would hold.
        /// </summary>
        private PackageStatusType _status = new PackageStatusType();

        private Guid _packageId = Guid.Empty;

        private Guid _receiptId = Guid.Empty;

        private string _message = string.Empty;

        public SendFileResponse()
        {
        }


        /// <summary>
        /// Leaves Message as string.Empty; the four-argument form supplies the text.
        /// </summary>
        public SendFileResponse(Guid packageId, Guid receiptId, PackageStatusType status)
        {
            _packageId = packageId;
            _receiptId = receiptId;
            _status = status;
        }

        public SendFileResponse(Guid packageId, Guid receiptId, PackageStatusType status, string message)
        {
            _packageId = packageId;
            _receiptId = receiptId;
            _status = status;
            _message = message;
        }

        public Guid PackageId
        {
            get { return this._packageId; }
            set { this._packageId = value; }
        }

        public Guid ReceiptId
        {
            get { return this._receiptId; }
            set { this._receiptId = value; }
        }

        public string Message
        {
            get { return this._message; }
            set { this._message = value; }
        }

        public PackageStatusType Status
        {
            get { return this._status; }
            set { this._status = value; }
        }
    }
}
