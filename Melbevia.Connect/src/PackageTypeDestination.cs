/*
 * Pairs a package type id with a destination id as one serializable value, and both ids are
 * required in its data contract. Any id a constructor does not set is 0.
 */
using System;
using System.Runtime.Serialization;

namespace Melbevia.Connect
{
    /// <summary>
    /// Represents the combination of PackageType and 
    /// Destination together as a single entity. PacakgeTypes
    /// and Destinations form a many-to-many relationship. The 
    /// purpose of this class is to more easily represent that that
    /// relationship to other components (e.g. MessageData, Monitor, etc.)
    /// </summary>
    [Serializable]
    [DataContract]
    public class PackageTypeDestination
    {
        #region Fields
        private int _nPackageTypeId;
        private int _nDestinationId;
        #endregion

        #region Constructors
        public PackageTypeDestination()
        {
            this._nPackageTypeId = 0;
            this._nDestinationId = 0;
        }

        /// <summary>
        /// Sets only the destination; the package type stays 0, as with the parameterless
        /// constructor.
        /// </summary>
        public PackageTypeDestination(int nDestinationId)
        {
            this._nPackageTypeId = 0;
            this._nDestinationId = nDestinationId;
        }

        /// <summary>
        /// The package type comes first here, whereas in the one-argument form the single int is
        /// the destination, not the package type.
        /// </summary>
        public PackageTypeDestination(int nPackageTypeId, int nDestinationId)
        {
            this._nPackageTypeId = nPackageTypeId;
            this._nDestinationId = nDestinationId;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// No range checks are made, so 0 or negative ids are stored as given.
        /// </summary>
        [DataMember(IsRequired=true)]
        public int PackageTypeId
        {
            get { return this._nPackageTypeId; }
            set { this._nPackageTypeId = value; }
        }

        [DataMember(IsRequired = true)]
        public int DestinationId
        {
            get { return this._nDestinationId; }
            set { this._nDestinationId = value; }
        }

        #endregion
    }
}
