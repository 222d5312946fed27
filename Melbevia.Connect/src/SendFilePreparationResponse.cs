/*
 * Returns the result of preparing a file upload: package id, file id, status, message and
 * PartialFileLength. Everything but FileId is required on the wire.
 */
using System;
using System.Runtime.Serialization;

namespace Melbevia.Connect
{
    [DataContract]
    public class SendFilePreparationResponse
    {
        private Guid _packageId = Guid.Empty;
        private string _message = string.Empty;
        private Guid _fileId = Guid.Empty;
        private long _partialFileLength = 0;
        /// <summary>
        /// Has no initializer, so it holds PackageStatusType's default until set.
        /// </summary>
        PackageStatusType _status;

        [DataMember(IsRequired = true)]
        public Guid PackageId
        {
            get { return this._packageId; }
            set { this._packageId = value; }
        }

        [DataMember(IsRequired = true)]
        public string Message
        {
            get { return this._message; }
            set { this._message = value; }
        }

        [DataMember(IsRequired=true)]
        public PackageStatusType Status
        {
            get { return this._status; }
            set { this._status = value; }
        }

        /// <summary>
        /// Starts at 0 and is required, so 0 is sent when no length was assigned.
        /// </summary>
        [DataMember(IsRequired = true)]
        public long PartialFileLength
        {
            get { return this._partialFileLength; }
            set { this._partialFileLength = value; }
        }

        /// <summary>
        /// Omitted from the serialized message when it is Guid.Empty, and a reader that finds it
        /// missing gets Guid.Empty back.
        /// </summary>
        [DataMember(EmitDefaultValue=false)]
        public Guid FileId
        {
            get { return this._fileId; }
            set { this._fileId = value; }
        }
    }
}
