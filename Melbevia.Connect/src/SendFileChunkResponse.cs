/*
 * Reply to one uploaded chunk. It returns the Guid of the file the chunk belongs to, a status
 * value and an optional message. FileId and Status must be present in the message, while a null
 * Message is left out.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Cryptography;

namespace Melbevia.Connect
{
    /// <summary>
    /// The send file chunk response.
    /// </summary>
    [Serializable]
    [DataContract]
    public class SendFileChunkResponse
    {
        /// <summary>
        /// Gets or sets FileId.
        /// </summary>
        [DataMember(IsRequired = true)]
        public Guid FileId
        {
            get
            {
                return this._fileId;
            }

            set
            {
                this._fileId = value;
            }
        }

        /// <summary>
        /// Gets or sets Message.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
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

        /// <summary>
        /// Gets or sets Status.
        /// </summary>
        [DataMember(IsRequired = true)]
        public Melbevia.Connect.PackageStatusType Status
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
        /// The file id.
        /// </summary>
        private Guid _fileId = Guid.Empty;

        /// <summary>
        /// The message.
        /// </summary>
        private string _message = string.Empty;

        /// <summary>
        /// No initializer, so a new response holds the enum's zero value until Status is set. That
        /// value is still written, because Status is required.
        /// </summary>
        private PackageStatusType _status;
    }
}
