/*
 * Defines the package-type record that is exchanged as a data contract between the service and its
 * callers. It carries the type's id, name, description, file-name filter, purge statuses for each
 * direction, a compression switch, optional chunk pause times, a partition and its list of
 * destination links. The only behaviour is in the PackageTypeId setter. Assigning an id there
 * fills it into any attached destination that still has id 0, so the id and the Destinations list
 * are tied together.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Runtime.Serialization;

namespace Melbevia.Connect
{
	[Serializable]
	[DataContract]
	public class PackageType
	{
		private int _PackageTypeId;
		private string _Name = string.Empty;
		private string _Description = string.Empty;
		private DateTime? _LastModifiedTimeStamp;
        private string _FileNameFilter = string.Empty;
        /// <summary>
        /// Inbound packages of this type default to being purgeable once they reach Received, and
        /// outbound ones once they reach Delivered.
        /// </summary>
        private PackageStatusType _InboundPurgableStatus = PackageStatusType.Received;
        private PackageStatusType _OutboundPurgableStatus = PackageStatusType.Delivered;
        private bool _IsCompressionEnabled = false;
		private List<PackageTypeDestination> _Destinations = new List<PackageTypeDestination>();
        /// <summary>
        /// Null means no pause value was given; a value is a time in milliseconds.
        /// </summary>
        private int? _fileSendChunkSleepMs = null;
        private int? _fileReceiveChunkSleepMs = null;
        private string _partition;


		/// <summary>
		/// The field already defaults to 0, so the explicit assignment just makes the "new,
		/// unsaved" id visible.
		/// </summary>
		public PackageType()
		{
			_PackageTypeId = 0;
		}
		public PackageType(int PackageTypeId, string Name, string Description, DateTime LastModifiedTimeStamp)
		{
			_PackageTypeId = PackageTypeId;
			_Name = Name;
			_Description = Description;
			_LastModifiedTimeStamp = LastModifiedTimeStamp;
		}

        /// <summary>
        /// With IsRequired, deserialization fails if the element is missing from the message.
        /// </summary>
        [DataMember(IsRequired = true)]
		public int PackageTypeId
		{
            get { return _PackageTypeId; }
			// Destinations that already carry a non-zero id keep it. For example, with
			// destinations holding 0 and 7, setting 12 changes only the first to 12. Destinations
			// added after this setter runs are not updated. If Destinations has been set to null,
			// the loop throws.
			set
			{ 
				_PackageTypeId = value;
                //If this has destinations, then their PackageType may not be set. If they are 0, we want
                //to change it to the new value set.
                foreach (PackageTypeDestination ptd in _Destinations)
                {
                    if (ptd.PackageTypeId == 0)
                        ptd.PackageTypeId = value;
                }
                
			}
		}
        [DataMember(IsRequired = true)]
		public string Name
		{
			get { return _Name; }
			set { _Name = value; }
		}

		[DataMember(IsRequired = true)]
		public string Description
		{
			get { return _Description; }
			set { _Description = value; }
		}

        /// <summary>
        /// A null timestamp is left out of the serialized message rather than sent as an empty
        /// element.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
		public DateTime? LastModifiedTimeStamp
		{
			get { return _LastModifiedTimeStamp; }
			set { _LastModifiedTimeStamp = value; }
		}

        [DataMember(IsRequired = true)]
        public string FileNameFilter
        {
            get { return _FileNameFilter; }
            set { _FileNameFilter = value; }
        }

        [DataMember(IsRequired = true)]
        public PackageStatusType InboundPurgableStatus
        {
            get { return _InboundPurgableStatus; }
            set { _InboundPurgableStatus = value; }
        }

        [DataMember(IsRequired = true)]
        public PackageStatusType OutboundPurgableStatus
        {
            get { return _OutboundPurgableStatus; }
            set { _OutboundPurgableStatus = value; }
        }

        [DataMember(IsRequired = true)]
        public bool IsCompressionEnabled
        {
            get { return _IsCompressionEnabled; }
            set { _IsCompressionEnabled = value; }
        }

		[DataMember(IsRequired = true)]
		public List<PackageTypeDestination> Destinations
		{ 
			get{return _Destinations;} 
			set{_Destinations=value;} 
		}

        /// <summary>
        /// These three members are not required, so older or partial messages without them
        /// deserialize with null values.
        /// </summary>
        [DataMember]
        public int? FileSendChunkSleepMs
        {
            get { return _fileSendChunkSleepMs; }
            set { _fileSendChunkSleepMs = value; }
        }

        [DataMember]
        public int? FileReceiveChunkSleepMs
        {
            get { return _fileReceiveChunkSleepMs; }
            set { _fileReceiveChunkSleepMs = value; }
        }

        [DataMember]
        public string Partition
        {
            get { return _partition; }
            set { _partition = value; }
        }
	}

    
}
