/*
 * Reports the result of finalizing a file upload: the package id and status are always sent, while
 * the receipt id and message are omitted when they hold their defaults.
 */
using System;
using System.Runtime.Serialization;

namespace Melbevia.Connect
{
    [Serializable]
    [DataContract]
    public class SendFileFinalizeResponse
    {
        private Guid _packageId = Guid.Empty;
        private Guid _receiptId = Guid.Empty;
        private string _message = string.Empty;

        PackageStatusType _status;

        [DataMember(IsRequired = true)]
        public Guid PackageId
        {
            get { return this._packageId; }
            set { this._packageId = value; }
        }

        /// <summary>
        /// A response with no receipt sends no ReceiptId element, and the reader then gets
        /// Guid.Empty.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public Guid ReceiptId
        {
            get { return this._receiptId; }
            set { this._receiptId = value; }
        }

        /// <summary>
        /// Only null is omitted, because null is a string's default; string.Empty is still written.
        /// </summary>
        [DataMember(EmitDefaultValue=false)]
        public string Message
        {
            get { return this._message; }
            set { this._message = value; }
        }

        [DataMember(IsRequired = true)]
        public PackageStatusType Status
        {
            get { return this._status; }
            set { this._status = value; }
        }
    }
}
