/*
 * Describes one protocol provider by a numeric type id, a name and a provider type name, with an
 * optional last-modified time. The parameterless constructor leaves every field at its default,
 * and the two-argument constructor fills only the id and the name. The three strings and the id
 * are required on the wire, while the timestamp is sent only when it has a value.
 */
namespace Melbevia.Connect
{
    using System;
    using System.Runtime.Serialization;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// Protocol Provider
    /// </summary>
    [Serializable]
    [DataContract]
    public class ProtocolProvider
    {
        /// <summary>
        /// ProtocolTypeId.
        /// </summary>
        private int _ProtocolTypeId;

        /// <summary>
        /// Name.
        /// </summary>
        private string _Name = string.Empty ;

        /// <summary>
        /// ProviderTypeName.
        /// </summary>
        private string _ProviderTypeName = string.Empty ;

        /// <summary>
        /// LastModifiedTimeStamp.
        /// </summary>
        private Nullable<DateTime> _LastModifiedTimeStamp;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProtocolProvider"/> class. 
        /// </summary>
        public ProtocolProvider()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProtocolProvider"/> class.
        /// </summary>
        /// <param name="ProtocolTypeId">
        /// ProtocolTypeId.
        /// </param>
        /// <param name="Name">
        /// Name.
        /// </param>
        public ProtocolProvider(int ProtocolTypeId, string Name )
        {
            // ProviderTypeName keeps its string.Empty default and the timestamp stays null. A null
            // Name argument is stored as null.
            _ProtocolTypeId = ProtocolTypeId;
            _Name = Name;
        }

        /// <summary>
        /// Gets or sets ProtocolTypeId.
        /// </summary>
        [DataMember(IsRequired = true)]    
        public int ProtocolTypeId
        {
            get
            {
                return this._ProtocolTypeId;
            }

            set
            {
                // Required on the wire, yet any int, including zero or a negative number, is
                // accepted.
                this._ProtocolTypeId = value;
            }
        }

        /// <summary>
        /// Gets or sets Name.
        /// </summary>
        [DataMember(IsRequired = true)]    
        public string Name
        {
            get
            {
                return this._Name;
            }

            set
            {
                this._Name = value;
            }
        }

        /// <summary>
        /// Gets or sets ProviderTypeName.
        /// </summary>
        [DataMember(IsRequired = true)]    
        public string ProviderTypeName
        {
            get
            {
                return this._ProviderTypeName;
            }

            set
            {
                this._ProviderTypeName = value;
            }
        }

        /// <summary>
        /// Gets or sets LastModifiedTimeStamp.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]    
        public DateTime? LastModifiedTimeStamp
        {
            get
            {
                return this._LastModifiedTimeStamp;
            }

            set
            {
                // A null timestamp is omitted from the serialized message because EmitDefaultValue
                // is false, and a receiver that finds no element leaves it null.
                this._LastModifiedTimeStamp = value;
            }
        }
    }
}
