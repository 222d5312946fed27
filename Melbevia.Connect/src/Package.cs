/*
 * One package: its payload (a message or the path of a file), who sent it, its type and status.
 * It travels over WCF as a data contract and between the agent's AppDomains as [Serializable].
 */
using System;
using System.Runtime.Serialization;

namespace Melbevia.Connect
{
    /// <summary>
    /// Both attributes matter. DataContractSerializer over WCF writes only the DataMember
    /// properties, while the [Serializable] path copies every private field, so a new field crosses
    /// AppDomains even without DataMember.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Package
    {
        #region Fields

        /// <summary>
        /// Initial values apply only to instances built with new. A WCF-deserialized package gets
        /// null for any string member absent from the message, not string.Empty.
        /// </summary>
        private Guid _packageId = Guid.Empty;
        private string _senderId = string.Empty;
        /// <summary>
        /// Null until set. PackageTypeName is a separate field, and nothing here keeps the two in
        /// step.
        /// </summary>
        private int? _packageTypeId;
        private string _packageTypeName = string.Empty;
        private PayloadType _payloadTypeId;
        /// <summary>
        /// Both start null. The class neither requires either one nor checks that they agree with
        /// PayloadTypeId.
        /// </summary>
        private string _payload;
        private string _payloadPath;
        private Guid? _receiptId;
        private PackageStatusType _status;
        private bool _isSystemPackage;
        /// <summary>
        /// Starts at 0, and nothing here increments or caps it.
        /// </summary>
        private int _retryCount;
        private bool _isCompressed;
        private bool _isCompressionRequested;
        /// <summary>
        /// Sizes are not computed here: both start at 0 and keep whatever the caller stores.
        /// </summary>
        private long _compressedPayloadSize;
        private long _uncompressedPayloadSize;
        /// <summary>
        /// Null until set, whereas LastModifiedTimeStamp is not nullable and starts at
        /// DateTime.MinValue.
        /// </summary>
        private DateTime? _dispatchTimeStamp;
        private DateTime _lastModifiedTimeStamp;

        #endregion

        #region Properties

        [DataMember]
        public Guid PackageId
        {
            get { return this._packageId; }
            set { this._packageId = value; }
        }

        [DataMember]
        public string SenderId
        {
            get { return this._senderId; }
            set { this._senderId = value; }
        }

        [DataMember]
        public int? PackageTypeId
        {
            get { return this._packageTypeId; }
            set { this._packageTypeId = value; }
        }

        [DataMember]
        public string PackageTypeName
        {
            get { return this._packageTypeName; }
            set { this._packageTypeName = value; }
        }

        [DataMember]
        public PayloadType PayloadTypeId
        {
            get { return this._payloadTypeId; }
            set { this._payloadTypeId = value; }
        }

        [DataMember]
        public string Payload
        {
            get { return this._payload; }
            set { this._payload = value; }
        }

        [DataMember]
        public string PayloadPath
        {
            get { return this._payloadPath; }
            set { this._payloadPath = value; }
        }

        [DataMember]
        public Guid? ReceiptId
        {
            get { return this._receiptId; }
            set { this._receiptId = value; }
        }

        [DataMember]
        public PackageStatusType Status
        {
            get { return this._status; }
            set { this._status = value; }
        }

        [DataMember]
        public bool IsSystemPackage
        {
            get { return this._isSystemPackage; }
            set { this._isSystemPackage = value; }
        }

        [DataMember]
        public int RetryCount
        {
            get { return this._retryCount; }
            set { this._retryCount = value; }
        }

        /// <summary>
        /// True while Payload holds the compressed form.
        /// </summary>
        [DataMember]
        public bool IsCompressed
        {
            get { return this._isCompressed; }
            set { this._isCompressed = value; }
        }

        /// <summary>
        /// The package type asks for compression when the file is sent.
        /// </summary>
        [DataMember]
        public bool IsCompressionRequested
        {
            get { return this._isCompressionRequested; }
            set { this._isCompressionRequested = value; }
        }

        [DataMember]
        public long CompressedPayloadSize
        {
            get { return this._compressedPayloadSize; }
            set { this._compressedPayloadSize = value; }
        }

        [DataMember]
        public long UncompressedPayloadSize
        {
            get { return this._uncompressedPayloadSize; }
            set { this._uncompressedPayloadSize = value; }
        }

        [DataMember]
        public DateTime? DispatchTimeStamp
        {
            get { return this._dispatchTimeStamp; }
            set { this._dispatchTimeStamp = value; }
        }

        [DataMember]
        public DateTime LastModifiedTimeStamp
        {
            get { return this._lastModifiedTimeStamp; }
            set { this._lastModifiedTimeStamp = value; }
        }

        #endregion

        /// <summary>
        /// The outbound status a package gets from what its destination answered: accepted there
        /// means Delivered, no answer keeps the package's status (so it is sent again), anything
        /// else is kept as the destination said it.
        /// </summary>
        public static PackageStatusType TranslateDestinationStatus(PackageStatusType packageStatus, PackageStatusType destinationStatus)
        {
            // A pure function of its two arguments, touching no fields. packageStatus is consulted
            // only when the destination gives no usable answer.
            switch (destinationStatus)
            {
                case PackageStatusType.Success:
                case PackageStatusType.Received:
                    // Either form of acceptance at the destination counts as delivery. For
                    // example, packageStatus Received with destinationStatus Success gives
                    // Delivered, whatever the package held.
                    return PackageStatusType.Delivered;

                case PackageStatusType.None:
                case PackageStatusType.Unknown:
                    // For example, packageStatus Received with destinationStatus Unknown returns
                    // Received unchanged.
                    return packageStatus;

                default:
                    // Any other member passes through as is, including members added to the enum
                    // later. For example, destinationStatus Accepted returns Accepted.
                    return destinationStatus;
            }
        }
    }
}
