/*
 * Tells the sender of a package what became of it at the receiver (its acknowledgement).
 */
using System;
using System.Runtime.Serialization;

namespace Melbevia.Connect.Messages
{
    [Serializable]
    [DataContract]
    public class MessagePackageStatus : MessageBase
    {
        private Guid _packageId = Guid.Empty;
        /// <summary>
        /// Unset, it holds the enum's zero value, whether the message was built with new or
        /// deserialized without a Status element.
        /// </summary>
        private PackageStatusType _status;
        /// <summary>
        /// Empty for new instances, but null if the message is deserialized without a Message
        /// element.
        /// </summary>
        private string _message = string.Empty;

        public override Type ProcessorType
        {
            // Fixed by the class and not serialized, this pairs the message with
            // IPackageProcessorPackageStatus.
            get { return typeof(IPackageProcessorPackageStatus); }
        }

        [DataMember]
        public Guid PackageId
        {
            get { return this._packageId; }
            set { this._packageId = value; }
        }

        [DataMember]
        public PackageStatusType Status
        {
            get { return this._status; }
            set { this._status = value; }
        }

        [DataMember]
        public string Message
        {
            get { return this._message; }
            set { this._message = value; }
        }
    }
}
