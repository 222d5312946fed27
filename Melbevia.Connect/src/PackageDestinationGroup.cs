/*
 * Holds a named destination group and its list of PackageDestinationGroupDestination entries. Each
 * time the DestinationGroupId property is set, the group copies the new id onto every entry in the
 * list. Both constructors start with an empty list; the three-argument constructor chains to the
 * parameterless one first, so the list exists before its fields are filled.
 */
namespace Melbevia.Connect
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// Package Destination Group
    /// </summary>
    [Serializable]
    [DataContract]
    public class PackageDestinationGroup
    {
        /// <summary>
        /// DestinationGroupId.
        /// </summary>
        private int _DestinationGroupId;

        /// <summary>
        /// DestinationGroupName.
        /// </summary>
        private string _DestinationGroupName = string.Empty ;

        /// <summary>
        /// LastModifiedTimeStamp.
        /// </summary>
        private Nullable<DateTime> _LastModifiedTimeStamp = null ;

        /// <summary>
        /// Destinations.
        /// </summary>
        private List<PackageDestinationGroupDestination> _Destinations;

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageDestinationGroup"/> class. 
        /// </summary>
        public PackageDestinationGroup()
        {
            // Created here so Destinations is never null on an object built with new.
            // Deserialization does not run constructors, so in that case the list comes from the
            // required Destinations element.
            _Destinations = new List<PackageDestinationGroupDestination>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageDestinationGroup"/> class.
        /// </summary>
        /// <param name="DestinationGroupId">
        /// DestinationGroupId.
        /// </param>
        /// <param name="DestinationGroupName">
        /// DestinationGroupName.
        /// </param>
        /// <param name="LastModifiedTimeStamp">
        /// LastModifiedTimeStamp.
        /// </param>
        public PackageDestinationGroup(int DestinationGroupId, string DestinationGroupName, DateTime LastModifiedTimeStamp ) : this()
        {
            // Assigns the field directly rather than through the property setter, so no
            // propagation runs; the list is still empty at this point.
            _DestinationGroupId = DestinationGroupId;
            _DestinationGroupName = DestinationGroupName;
            // A plain DateTime is widened to the nullable field, so this constructor always leaves
            // a timestamp set.
            _LastModifiedTimeStamp = LastModifiedTimeStamp ;
        }

        /// <summary>
        /// Gets or sets DestinationGroupId.
        /// </summary>
        [DataMember(IsRequired = true)]    
        public int DestinationGroupId
        {
            get
            {
                return this._DestinationGroupId;
            }

            set
            {
                // During DataContractSerializer deserialization the constructor does not run and
                // members are read in alphabetical order. This setter therefore fires before
                // Destinations is read, while the list is still null. The check below then skips
                // propagation, and the deserialized entries keep the ids they carried.
                this._DestinationGroupId = value;

                //An update to the DestinationGroupId also required an update to the DestinationGroupId associated with Destinations
                if (_Destinations != null)
                {
                    // Overwrites the DestinationGroupId of every entry. For example, setting 7 on
                    // a group holding three destinations leaves all three reporting 7. Entries
                    // added later are not touched, and a null entry in the list would throw
                    // NullReferenceException.
                    foreach (PackageDestinationGroupDestination PackageDestinationGroupDestination in _Destinations)
                    {
                        PackageDestinationGroupDestination.DestinationGroupId = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets DestinationGroupName.
        /// </summary>
        [DataMember(IsRequired = true)]    
        public string DestinationGroupName
        {
            get
            {
                return this._DestinationGroupName;
            }

            set
            {
                this._DestinationGroupName = value;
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
                this._LastModifiedTimeStamp = value;
            }
        }

        /// <summary>
        /// Gets or sets Destinations.
        /// </summary>
        [DataMember(IsRequired = true)]    
        public List<PackageDestinationGroupDestination> Destinations
        {
            get
            {
                return this._Destinations;
            }

            set
            {
                // Replacing the list does not realign the new entries' ids; only a later
                // DestinationGroupId assignment does that. Null is accepted, and the id setter
                // then skips propagation.
                this._Destinations = value;
            }
        }
    }
}
