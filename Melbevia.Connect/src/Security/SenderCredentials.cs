/*
 * Carries a sender's id and RSA public key as a data contract. The KnownType attribute lets the
 * DataContractSerializer accept a UserIdAndPasswordSenderCredentials instance wherever this base
 * type is declared, so callers can pass either form through the same member.
 */
using System;

namespace Melbevia.Connect.Security
{
    using System.Runtime.Serialization;
    using System.Security.Cryptography;

    /// <summary>
    /// Sender side credentials.
    /// </summary>
    [Serializable]
    [KnownType(typeof(UserIdAndPasswordSenderCredentials))] 
    [DataContract]
    public class SenderCredentials
    {
        /// <summary>
        /// A struct field, so a new instance holds an RSAParameters whose byte arrays are null
        /// until a key is assigned. Both members are required, so a message missing either one
        /// fails to deserialize.
        /// </summary>
        private RSAParameters _publicKey;

        /// <summary>
        /// Gets or sets SenderId.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string SenderId
        {
            get
            {
                return this.senderId;
            }

            set
            {
                this.senderId = value;
            }
        }

        /// <summary>
        /// Gets or sets PublicKey.
        /// </summary>
        [DataMember(IsRequired = true)]
        public RSAParameters PublicKey
        {
            get
            {
                return this._publicKey;
            }

            set
            {
                this._publicKey = value;
            }
        }

        /// <summary>
        /// The sender id.
        /// </summary>
        private string senderId = string.Empty;
    }
}
