/*
 * Reply to an end-session call. Result is always written to the message, while Message is left out
 * when it is null.
 */
namespace Melbevia.Connect
{
    using System;
    using System.Runtime.Serialization;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// The end session response.
    /// </summary>
    [Serializable]
    [DataContract]
    public class EndSessionResponse
    {
        /// <summary>
        /// Gets or sets Result.
        /// </summary>
        [DataMember(IsRequired = true)]
        public bool Result
        {
            get
            {
                return this._result;
            }

            set
            {
                this._result = value;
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
                // The field starts as string.Empty, so a new instance still emits an empty message
                // unless the caller sets it to null. Only null counts as the default value that
                // EmitDefaultValue false skips.
                this._message = value;
            }
        }

        /// <summary>
        /// The result.
        /// </summary>
        private bool _result;

        /// <summary>
        /// The message.
        /// </summary>
        private string _message = string.Empty;
    }
}
