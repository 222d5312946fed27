/*
 * One entry in a package's status history: when the status changed, what it became, a message and
 * an optional receipt id. Every member except ReceiptId is required, so a missing one fails
 * deserialization, while a null ReceiptId is left out of the message.
 */
namespace Melbevia.Connect
{
    using System;
    using System.Runtime.Serialization;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// Package Info History.
    /// </summary>
    [Serializable]
    [DataContract]
    public class PackageInfoHistory
    {
        /// <summary>
        /// LastModifiedTimeStamp.
        /// </summary>
        private DateTime _lastModifiedTimeStamp;

        /// <summary>
        /// Message.
        /// </summary>
        private string _message = string.Empty ;

        /// <summary>
        /// Status.
        /// </summary>
        private PackageStatusType _status;

        /// <summary>
        /// ReceiptId.
        /// </summary>
        private Nullable<Guid> _receiptId;

        /// <summary>
        /// Gets or sets LastModifiedTimeStamp.
        /// </summary>
        [DataMember(IsRequired = true)]    
        public DateTime LastModifiedTimeStamp
        {
            get
            {
                return this._lastModifiedTimeStamp;
            }

            set
            {
                // A plain DateTime, not nullable, so an entry that was never set carries
                // DateTime.MinValue and is still serialized.
                this._lastModifiedTimeStamp = value;
            }
        }

        /// <summary>
        /// Gets or sets Status.
        /// </summary>
        [DataMember(IsRequired = true)]    
        public PackageStatusType Status
        {
            get
            {
                return this._status;
            }

            set
            {
                this._status = value;
            }
        }

        /// <summary>
        /// Gets or sets ReceiptId.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]    
        public Guid? ReceiptId
        {
            get
            {
                return this._receiptId;
            }

            set
            {
                // Stays null until a receipt is attached. Because EmitDefaultValue is false, a
                // null value is not written and reads back as null.
                this._receiptId = value;
            }
        }

        /// <summary>
        /// Gets or sets Message.
        /// </summary>
        [DataMember(IsRequired = true)]    
        public string Message
        {
            get
            {
                return this._message;
            }

            set
            {
                this._message = value;
            }
        }
    }
}
