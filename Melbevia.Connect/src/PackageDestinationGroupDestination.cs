/*
 * Links a destination to a destination group by their integer ids, with an optional last-modified
 * time. Both ids are required when deserializing, but the timestamp is not.
 */
using System;
using System.Runtime.Serialization;

namespace Melbevia.Connect
{
	[Serializable]
	[DataContract]
	public class PackageDestinationGroupDestination
	{
		private int _DestinationGroupId;
		private int _DestinationId;
		/// <summary>
		/// Null, the default, means no timestamp. It is then omitted when serialized because of
		/// EmitDefaultValue = false.
		/// </summary>
		private DateTime? _LastModifiedTimeStamp = null;

		public PackageDestinationGroupDestination()
		{
		}

		public PackageDestinationGroupDestination(int DestinationGroupId, int DestinationId, DateTime LastModifiedTimeStamp)
		{
			_DestinationGroupId = DestinationGroupId;
			_DestinationId = DestinationId;
			_LastModifiedTimeStamp = LastModifiedTimeStamp;
		}

        [DataMember(IsRequired = true)]
		public int DestinationGroupId
		{
			get { return _DestinationGroupId; }
			set { _DestinationGroupId = value; }
		}

        [DataMember(IsRequired = true)]
		public int DestinationId
		{
			get { return _DestinationId; }
			set { _DestinationId = value; }
		}

        [DataMember(EmitDefaultValue = false)]
		public DateTime? LastModifiedTimeStamp
		{
			get { return _LastModifiedTimeStamp; }
			set { _LastModifiedTimeStamp = value; }
		}
	}
}
