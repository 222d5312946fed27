/*
 * Extends the base sender credentials with a user id and a password. A serialized instance carries
 * the sender id, public key, user id and password together, and all four must be present for
 * deserialization to succeed.
 */
using System;

namespace Melbevia.Connect.Security
{
    using System.Runtime.Serialization;

    /// <summary>
    /// User Id and Password sender credentials.
    /// </summary>
    [Serializable]
    [DataContract]
    public class UserIdAndPasswordSenderCredentials : SenderCredentials
    {
        /// <summary>
        /// Gets or sets UserId.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string UserId
        {
            get
            {
                return this._userId;
            }

            set
            {
                this._userId = value;
            }
        }

        /// <summary>
        /// Gets or sets Password.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string Password
        {
            get
            {
                return this._password;
            }

            set
            {
                // The setter stores any value, including null. The string.Empty initializers below
                // apply only to objects created with new, because the DataContractSerializer
                // builds objects without running field initializers.
                this._password = value;
            }
        }

        /// <summary>
        /// The user id.
        /// </summary>
        private string _userId = string.Empty;

        /// <summary>
        /// The password.
        /// </summary>
        private string _password = string.Empty;
    }
}
