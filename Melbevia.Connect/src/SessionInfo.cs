/*
 * The keys of one session with a remote host. The host sends the symmetric Key and IV encrypted
 * (RSA, OAEP padding) with the sender's public key from SenderCredentials; DecryptKeys restores
 * them with the sender's key pair, kept in the key container KeyContainerName. Key and IV never
 * travel in the clear.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Cryptography;

namespace Melbevia.Connect
{
    [Serializable]
    [DataContract]
    public class SessionInfo
    {
        /// <summary>
        /// The key container that holds the sender's RSA key pair.
        /// </summary>
        public const string KeyContainerName = "Melbevia.Connect";

        private byte[] _encryptedKey;
        private byte[] _encryptedIV;
        private byte[] _key;
        private byte[] _iv;

        [DataMember(EmitDefaultValue = false)]
        public byte[] EncryptedKey
        {
            get { return this._encryptedKey; }
            set { this._encryptedKey = value; }
        }

        [DataMember(EmitDefaultValue = false)]
        public byte[] EncryptedIV
        {
            get { return this._encryptedIV; }
            set { this._encryptedIV = value; }
        }

        public byte[] Key
        {
            get { return this._key; }
            set { this._key = value; }
        }

        public byte[] IV
        {
            get { return this._iv; }
            set { this._iv = value; }
        }

        public void DecryptKeys()
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(new CspParameters { KeyContainerName = KeyContainerName }))
            {
                this._key = rsa.Decrypt(this._encryptedKey, true);
                this._iv = rsa.Decrypt(this._encryptedIV, true);
            }
        }
    }
}
