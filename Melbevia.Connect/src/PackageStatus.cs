/*
 * The status of one outbound package at one destination, as read from RCPackageOutboundStatus.
 */
using System;

namespace Melbevia.Connect
{
    /// <summary>
    /// Unlike PackageDestination this has no DataContract, so only binary serialization of the
    /// private fields applies.
    /// </summary>
    [Serializable]
    public class PackageStatus
    {
        private Guid _packageId = Guid.Empty;
        private int _destinationId;
        /// <summary>
        /// The default value 0 is the shared number of None, NotSet and NotDefined.
        /// </summary>
        private PackageStatusType _status;
        /// <summary>
        /// Nullable, so a status without a receipt keeps null here.
        /// </summary>
        private Guid? _receiptId;
        /// <summary>
        /// Not nullable, so an unset value reads as DateTime.MinValue.
        /// </summary>
        private DateTime _lastModifiedTimeStamp;

        public Guid PackageId
        {
            get { return this._packageId; }
            set { this._packageId = value; }
        }

        public int DestinationId
        {
            get { return this._destinationId; }
            set { this._destinationId = value; }
        }

        public PackageStatusType Status
        {
            get { return this._status; }
            set { this._status = value; }
        }

        public Guid? ReceiptId
        {
            get { return this._receiptId; }
            set { this._receiptId = value; }
        }

        public DateTime LastModifiedTimeStamp
        {
            get { return this._lastModifiedTimeStamp; }
            set { this._lastModifiedTimeStamp = value; }
        }
    }
}
