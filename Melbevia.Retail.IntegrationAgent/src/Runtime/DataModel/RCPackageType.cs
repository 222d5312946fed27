/*
 * Defines the package type entity of the IntegrationAgentModel, which Entity Framework tracks and
 * WCF can serialize. The factory fills only the three required properties, so every nullable
 * property starts as null. Each setter wraps its assignment in ReportPropertyChanging and
 * ReportPropertyChanged so the object context can record the old value and learn of the change.
 * Inbound packages of this type are not held in a field but reached through the entity's
 * relationship manager.
 */
using System;
using System.Data.EntityClient;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Melbevia.Retail.IntegrationAgent.Runtime.DataModel
{
    /// <summary>
    /// IsReference=true makes the data contract serializer keep object identity, so an entity
    /// reached twice, or through a cycle via its inbound packages, is written once and then
    /// referenced.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="IntegrationAgentModel", Name="RCPackageType")]
    public class RCPackageType : EntityObject
    {
        /// <summary>
        /// Sets exactly the non-nullable properties, and sets them through their setters so
        /// validation still applies; a null name throws from the Name setter.
        /// </summary>
        public static RCPackageType CreateRCPackageType(global::System.Int32 packageTypeId, global::System.String name, global::System.Boolean isCompressionEnabled)
        {
            RCPackageType rCPackageType = new RCPackageType();
            rCPackageType.PackageTypeId = packageTypeId;
            rCPackageType.Name = name;
            rCPackageType.IsCompressionEnabled = isCompressionEnabled;
            return rCPackageType;
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 PackageTypeId
        {
            get
            {
                return _PackageTypeId;
            }
            set
            {
                // Only the key setter compares before notifying, so assigning the same key again
                // raises no notifications, while Entity Framework rejects a different key on an
                // entity the context already tracks.
                if (_PackageTypeId != value)
                {
                    // Changing must be reported before the field is written so the tracker can
                    // capture the original value; Changed after the write completes the
                    // notification pair.
                    ReportPropertyChanging("PackageTypeId");
                    _PackageTypeId = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("PackageTypeId");
                }
            }
        }
        private global::System.Int32 _PackageTypeId;
        private global::System.String _Name;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                ReportPropertyChanging("Name");
                // Passing false declares the value non-nullable, so assigning null throws here
                // instead of failing later when the context saves.
                _Name = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("Name");
            }
        }
        private global::System.String _Description;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Description
        {
            get
            {
                return _Description;
            }
            set
            {
                ReportPropertyChanging("Description");
                // Passing true allows null, so Description can be cleared.
                _Description = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("Description");
            }
        }
        private global::System.String _FileNameFilter;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String FileNameFilter
        {
            get
            {
                return _FileNameFilter;
            }
            set
            {
                ReportPropertyChanging("FileNameFilter");
                _FileNameFilter = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FileNameFilter");
            }
        }
        /// <summary>
        /// Stored as a nullable int, so an absent value is kept as null rather than zero.
        /// </summary>
        private global::System.Nullable<global::System.Int32> _InboundPurgableStatus;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> InboundPurgableStatus
        {
            get
            {
                return _InboundPurgableStatus;
            }
            set
            {
                ReportPropertyChanging("InboundPurgableStatus");
                _InboundPurgableStatus = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("InboundPurgableStatus");
            }
        }
        private global::System.Nullable<global::System.Int32> _OutboundPurgableStatus;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> OutboundPurgableStatus
        {
            get
            {
                return _OutboundPurgableStatus;
            }
            set
            {
                ReportPropertyChanging("OutboundPurgableStatus");
                _OutboundPurgableStatus = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("OutboundPurgableStatus");
            }
        }
        private global::System.Boolean _IsCompressionEnabled;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean IsCompressionEnabled
        {
            get
            {
                return _IsCompressionEnabled;
            }
            set
            {
                // Unlike the key setter, this setter has no equality check, so writing the same
                // value still raises both notifications.
                ReportPropertyChanging("IsCompressionEnabled");
                _IsCompressionEnabled = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("IsCompressionEnabled");
            }
        }
        /// <summary>
        /// Nullable, so a package type can exist without a modification time, unlike the sender
        /// entity where the timestamp is required.
        /// </summary>
        private global::System.Nullable<global::System.DateTime> _LastModifiedTimeStamp;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.DateTime> LastModifiedTimeStamp
        {
            get
            {
                return _LastModifiedTimeStamp;
            }
            set
            {
                ReportPropertyChanging("LastModifiedTimeStamp");
                _LastModifiedTimeStamp = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("LastModifiedTimeStamp");
            }
        }
        /// <summary>
        /// Nullable, so null and zero are distinct values for callers that read it.
        /// </summary>
        private global::System.Nullable<global::System.Int32> _FileSendChunkSleepMs;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> FileSendChunkSleepMs
        {
            get
            {
                return _FileSendChunkSleepMs;
            }
            set
            {
                ReportPropertyChanging("FileSendChunkSleepMs");
                _FileSendChunkSleepMs = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("FileSendChunkSleepMs");
            }
        }
        private global::System.Nullable<global::System.Int32> _FileReceiveChunkSleepMs;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> FileReceiveChunkSleepMs
        {
            get
            {
                return _FileReceiveChunkSleepMs;
            }
            set
            {
                ReportPropertyChanging("FileReceiveChunkSleepMs");
                _FileReceiveChunkSleepMs = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("FileReceiveChunkSleepMs");
            }
        }
        /// <summary>
        /// Nullable string validated with true below, so null is accepted.
        /// </summary>
        private global::System.String _Partition;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Partition
        {
            get
            {
                return _Partition;
            }
            set
            {
                ReportPropertyChanging("Partition");
                _Partition = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("Partition");
            }
        }

        /// <summary>
        /// XmlIgnore and SoapIgnore keep this collection out of XML and SOAP serialization, while
        /// DataMember still includes it for data contract serialization, where IsReference handles
        /// the back-reference.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("IntegrationAgentModel", "RCPackageTypeRCPackageInbound", "RCPackageInbound")]
        public EntityCollection<RCPackageInbound> RCPackageInbounds
        {
            get
            {
                // Each call asks the relationship manager for the collection bound to this
                // relationship and role, so no copy is cached in the class; it holds only the
                // related inbounds that have been loaded or added.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<RCPackageInbound>("IntegrationAgentModel.RCPackageTypeRCPackageInbound", "RCPackageInbound");
            }
            set
            {
                // A null assignment is ignored and leaves the current collection in place; a
                // non-null one is wired in through InitializeRelatedCollection, which is how a
                // deserialized collection gets attached to this entity.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<RCPackageInbound>("IntegrationAgentModel.RCPackageTypeRCPackageInbound", "RCPackageInbound", value);
                }
            }
        }
    }
}
