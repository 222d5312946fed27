/*
 * Describes one package as it moves through the system, serialized as a data contract. It holds
 * the package's id, type name and id, and payload type. The payload is carried either inline or as
 * a path. It also holds modification and dispatch times, a system-package flag, a retry count, a
 * direction and compression details with both sizes. A list of PackageInfoStatus entries gives the
 * package's state at each destination. Every member is marked required, so a message must carry
 * all of them to deserialize. The defaults below apply only to objects built with the constructor,
 * not to deserialized ones.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Melbevia.Connect
{
    [Serializable]
    [DataContract]
    public class PackageInfo
    {
        private Guid _packageId= Guid.Empty;
        private string _packageTypeName=string.Empty;
        private int _packageTypeId= 0;
        /// <summary>
        /// Without an initializer this holds the enum's zero value until set.
        /// </summary>
        private PayloadType _payloadTypeId;
        /// <summary>
        /// Payload and PayloadPath both start empty; nothing here enforces that exactly one of them
        /// is filled.
        /// </summary>
        private string _payload= string.Empty;
        private string _payloadPath= string.Empty;
        /// <summary>
        /// This stays at DateTime.MinValue until assigned.
        /// </summary>
        private DateTime _lastModifiedTimeStamp;
        /// <summary>
        /// The dispatch time defaults to the local time at construction, not UTC.
        /// </summary>
        private DateTime _dispatchTimeStamp = DateTime.Now;
        private bool _isSystemPackage= false ;
        private int _retryCount = 0;
        /// <summary>
        /// The two sizes start at 0 and are set independently; nothing here ties them to
        /// IsCompressed.
        /// </summary>
        private long _compressedPayloadSize = 0;
        private long _uncompressedPayloadSize = 0;
        private bool _isCompressed = false;
        private PackageInfoDirection _direction = PackageInfoDirection.Inbound;
        /// <summary>
        /// The setter stores whatever list is passed, including null, without copying it.
        /// </summary>
        private IList<PackageInfoStatus> _destinations = new List<PackageInfoStatus>();

        public PackageInfo()
        {
        }

        [DataMember(IsRequired = true)]
        public Guid PackageId
        {
            get { return _packageId; }
            set { _packageId = value; }
        }
        
        [DataMember(IsRequired = true)]
        public string PackageTypeName
        {
            get { return _packageTypeName; }
            set { _packageTypeName = value; }
        }

        [DataMember(IsRequired = true)]
        public int PackageTypeId
        {
            get { return _packageTypeId; }
            set { _packageTypeId = value; }
        }

        [DataMember(IsRequired = true)]
        public PayloadType PayloadTypeId
        {
            get { return _payloadTypeId; }
            set { _payloadTypeId = value; }
        }

        [DataMember(IsRequired = true)]
        public string Payload
        {
            get { return _payload; }
            set { _payload = value; }
        }

        [DataMember(IsRequired = true)]
        public string PayloadPath
        {
            get { return _payloadPath; }
            set { _payloadPath = value; }
        }
        [DataMember(IsRequired = true)]
        public DateTime LastModifiedTimeStamp
        {
            get { return _lastModifiedTimeStamp; }
            set { _lastModifiedTimeStamp = value; }
        }

        [DataMember(IsRequired = true)]
        public bool IsSystemPackage
        {
            get { return _isSystemPackage; }
            set { _isSystemPackage = value; }
        }

        [DataMember(IsRequired = true)]
        public DateTime DispatchTimeStamp
        {
            get { return _dispatchTimeStamp; }
            set { _dispatchTimeStamp = value; }
        }

        [DataMember(IsRequired = true)]
        public int RetryCount
        {
            get { return _retryCount; }
            set { _retryCount = value; }
        }

        [DataMember(IsRequired = true)]
        public PackageInfoDirection Direction
        {
            get { return _direction; }
            set { _direction = value; }
        }

        [DataMember(IsRequired = true)]
        public bool IsCompressed
        {
            get { return _isCompressed; }
            set { _isCompressed = value; }
        }

        [DataMember(IsRequired = true)]
        public long CompressedPayloadSize
        {
            get { return _compressedPayloadSize; }
            set { _compressedPayloadSize = value; }
        }

        [DataMember(IsRequired = true)]
        public long UncompressedPayloadSize
        {
            get { return _uncompressedPayloadSize; }
            set { _uncompressedPayloadSize = value; }
        }
               
        [DataMember(IsRequired = true)]
        public IList<PackageInfoStatus> Destinations
        {
            get { return _destinations; }
            set { _destinations = value; }
        }

    }
}
