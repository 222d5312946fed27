/*
 * Tells a notification provider that a package changed status at a destination.
 */
using System;

namespace Melbevia.Connect
{
    /// <summary>
    /// Each value arrives through the constructor and every property is read-only, so an instance
    /// does not change after it is built.
    /// </summary>
    [Serializable]
    public class StatusNotificationRequest
    {
        private Guid _packageId;
        private PackageInfoDirection _direction;
        private string _destinationName;
        private PackageStatusType _status;
        private DateTime _statusTimeStamp;

        /// <summary>
        /// The arguments are stored without checks, so destinationName may be null.
        /// </summary>
        public StatusNotificationRequest(Guid packageId, PackageInfoDirection direction, string destinationName, PackageStatusType status, DateTime statusTimeStamp)
        {
            this._packageId = packageId;
            this._direction = direction;
            this._destinationName = destinationName;
            this._status = status;
            this._statusTimeStamp = statusTimeStamp;
        }

        public Guid PackageId
        {
            get { return this._packageId; }
        }

        public PackageInfoDirection Direction
        {
            get { return this._direction; }
        }

        public string DestinationName
        {
            get { return this._destinationName; }
        }

        /// <summary>
        /// Aliased values compare equal here. A Status of Received equals New, since both are 6.
        /// </summary>
        public PackageStatusType Status
        {
            get { return this._status; }
        }

        public DateTime StatusTimeStamp
        {
            get { return this._statusTimeStamp; }
        }
    }
}
