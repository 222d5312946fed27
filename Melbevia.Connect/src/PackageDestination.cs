/*
 * A place packages are sent to and fetched from: its name, address (Url), the protocol provider
 * that reaches it, the credentials it is contacted with and its contact schedule.
 */
using System;
using System.Runtime.Serialization;

namespace Melbevia.Connect
{
    /// <summary>
    /// Both attributes apply. DataContractSerializer writes only the [DataMember] properties, while
    /// [Serializable] lets binary serialization copy the private fields directly.
    /// </summary>
    [Serializable]
    [DataContract]
    public class PackageDestination
    {
        private int _destinationId;
        /// <summary>
        /// The string fields start as string.Empty, but DataContractSerializer does not run field
        /// initializers. A string member missing from the incoming data therefore comes back null,
        /// not empty.
        /// </summary>
        private string _destinationName = string.Empty;
        private string _url = string.Empty;
        /// <summary>
        /// With EmitDefaultValue = false on ProtocolTypeId, a null value is left out of the
        /// serialized data entirely.
        /// </summary>
        private int? _protocolTypeId;
        private string _contactCredentials = string.Empty;
        private string _contactPassword = string.Empty;
        /// <summary>
        /// Null means the destination is contacted only on request.
        /// </summary>
        private string _contactSchedule;
        /// <summary>
        /// These timestamps stay null until set. Like ProtocolTypeId, a null timestamp is omitted
        /// when serialized and reads back as null.
        /// </summary>
        private DateTime? _creationTimestamp;
        private DateTime? _firstContactTimestamp;
        private DateTime? _lastContactTimestamp;
        private DateTime? _lastModifiedTimeStamp;

        /// <summary>
        /// IsRequired = true means that deserializing data without this member fails instead of
        /// leaving the default id.
        /// </summary>
        [DataMember(IsRequired = true)]
        public int DestinationId
        {
            get { return this._destinationId; }
            set { this._destinationId = value; }
        }

        [DataMember(IsRequired = true)]
        public string DestinationName
        {
            get { return this._destinationName; }
            set { this._destinationName = value; }
        }

        /// <summary>
        /// Url has no EmitDefaultValue setting, so it is written even when its value is null.
        /// </summary>
        [DataMember]
        public string Url
        {
            get { return this._url; }
            set { this._url = value; }
        }

        [DataMember(EmitDefaultValue = false)]
        public int? ProtocolTypeId
        {
            get { return this._protocolTypeId; }
            set { this._protocolTypeId = value; }
        }

        [DataMember]
        public string ContactCredentials
        {
            get { return this._contactCredentials; }
            set { this._contactCredentials = value; }
        }

        [DataMember]
        public string ContactPassword
        {
            get { return this._contactPassword; }
            set { this._contactPassword = value; }
        }

        /// <summary>
        /// A null schedule (contact on request) is omitted from the data, and an absent element
        /// reads back as null, so that meaning survives a round trip.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string ContactSchedule
        {
            get { return this._contactSchedule; }
            set { this._contactSchedule = value; }
        }

        [DataMember(EmitDefaultValue = false)]
        public DateTime? CreationTimestamp
        {
            get { return this._creationTimestamp; }
            set { this._creationTimestamp = value; }
        }

        [DataMember(EmitDefaultValue = false)]
        public DateTime? FirstContactTimestamp
        {
            get { return this._firstContactTimestamp; }
            set { this._firstContactTimestamp = value; }
        }

        [DataMember(EmitDefaultValue = false)]
        public DateTime? LastContactTimestamp
        {
            get { return this._lastContactTimestamp; }
            set { this._lastContactTimestamp = value; }
        }

        [DataMember(EmitDefaultValue = false)]
        public DateTime? LastModifiedTimeStamp
        {
            get { return this._lastModifiedTimeStamp; }
            set { this._lastModifiedTimeStamp = value; }
        }
    }
}
