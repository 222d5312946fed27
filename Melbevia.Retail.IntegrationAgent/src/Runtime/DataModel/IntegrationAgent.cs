/*
 * Declares an Entity Framework ObjectContext for the agent's database and the RCPackageInbound
 * entity it tracks. The context exposes three entity sets, each built on first access and then
 * reused. It also has AddTo methods that queue new objects under the same set names; writing them
 * to the database is left to the base context's SaveChanges. Each RCPackageInbound setter runs its
 * steps in a fixed order: a partial Changing hook, a change report to the context's tracker,
 * validation and storage, a completion report, then a Changed hook. The RCPackageType link has no
 * backing field and is read through the relationship manager by association name on every access.
 */
namespace Melbevia.Retail.IntegrationAgent.Runtime.DataModel {
    using System;
    using System.ComponentModel;
    using System.Data.EntityClient;
    using System.Data.Objects;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    
    #region Contexts
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    public class IntegrationAgentEntities : ObjectContext {
        #region Constructors
    
        /// <summary>
        /// Initializes a new IntegrationAgentEntities object using the connection string found in the 'IntegrationAgentEntities' section of the application configuration file.
        /// </summary>
        public IntegrationAgentEntities() : 
                base("name=IntegrationAgentEntities", "IntegrationAgentEntities") {
            // With lazy loading on, reading a navigation property such as RCPackageType on an
            // attached entity can load its target without an explicit Load call. All three
            // constructors set it, so the behaviour is the same whichever one is used.
            this.ContextOptions.LazyLoadingEnabled = true;
        }

        /// <summary>
        /// Initialize a new IntegrationAgentEntities object.
        /// </summary>
        public IntegrationAgentEntities(string connectionString) : 
                base(connectionString, "IntegrationAgentEntities") {
            // Takes a full EntityClient connection string with metadata, provider and provider
            // connection string, such as the one DatabaseManager.EntityFrameworkConnectionString
            // returns. The second argument names the default container, so set names like
            // "RCSenders" resolve without a container prefix.
            this.ContextOptions.LazyLoadingEnabled = true;
        }

        /// <summary>
        /// Initialize a new IntegrationAgentEntities object.
        /// </summary>
        public IntegrationAgentEntities(EntityConnection connection) : 
                base(connection, "IntegrationAgentEntities") {
            // Uses an existing EntityConnection, so the context takes its metadata and store
            // connection from that object instead of parsing a string.
            this.ContextOptions.LazyLoadingEnabled = true;
        }
        #endregion

        #region ObjectSet Properties
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public ObjectSet<RCSender> RCSenders {
            get {
                // The set is built once per context and cached, so repeated reads of RCSenders
                // return the same ObjectSet. The name passed must match an entity set in the
                // model, or CreateObjectSet throws.
                if ((_RCSenders == null)) {
                    _RCSenders = CreateObjectSet<RCSender>("RCSenders");
                }
                return _RCSenders;
            }
        }
        /// <summary>
        /// Stays null until RCSenders is first read.
        /// </summary>
        private ObjectSet<RCSender> _RCSenders;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public ObjectSet<RCPackageInbound> RCPackageInbounds {
            get {
                // Queries made through RCPackageInbounds on this context all go through this one
                // cached set.
                if ((_RCPackageInbounds == null)) {
                    _RCPackageInbounds = CreateObjectSet<RCPackageInbound>("RCPackageInbounds");
                }
                return _RCPackageInbounds;
            }
        }
        private ObjectSet<RCPackageInbound> _RCPackageInbounds;

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public ObjectSet<RCPackageType> RCPackageTypes {
            get {
                // Same once-per-context pattern as the other two sets, keyed by the
                // "RCPackageTypes" entity set name.
                if ((_RCPackageTypes == null)) {
                    _RCPackageTypes = CreateObjectSet<RCPackageType>("RCPackageTypes");
                }
                return _RCPackageTypes;
            }
        }
        private ObjectSet<RCPackageType> _RCPackageTypes;

        #endregion
        #region AddTo Methods
    
        /// <summary>
        /// Deprecated Method for adding a new object to the RCSenders EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToRCSenders(RCSender rCSender) {
            // AddObject puts the entity in the Added state under the named set; nothing reaches
            // the database until SaveChanges is called on this context.
            base.AddObject("RCSenders", rCSender);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the RCPackageInbounds EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToRCPackageInbounds(RCPackageInbound rCPackageInbound) {
            // Puts the package in the Added state; its PackageId is the entity key, so two added
            // packages with the same Guid clash when the context tracks them.
            base.AddObject("RCPackageInbounds", rCPackageInbound);
        }

        /// <summary>
        /// Deprecated Method for adding a new object to the RCPackageTypes EntitySet. Consider using the .Add method of the associated ObjectSet&lt;T&gt; property instead.
        /// </summary>
        public void AddToRCPackageTypes(RCPackageType rCPackageType) {
            // Same as the other AddTo methods: the type is only marked Added here and is written
            // on SaveChanges.
            base.AddObject("RCPackageTypes", rCPackageType);
        }

        #endregion
    }

    #endregion

    #region Entities
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="IntegrationAgentModel", Name="RCPackageInbound")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class RCPackageInbound : EntityObject {
        #region Factory Method
    
        /// <summary>
        /// Create a new RCPackageInbound object.
        /// </summary>
        /// <param name="packageId">Initial value of the PackageId property.</param>
        /// <param name="senderId">Initial value of the SenderId property.</param>
        /// <param name="payloadTypeId">Initial value of the PayloadTypeId property.</param>
        /// <param name="isSystemPackage">Initial value of the IsSystemPackage property.</param>
        /// <param name="isCompressed">Initial value of the IsCompressed property.</param>
        /// <param name="compressedPayloadSize">Initial value of the CompressedPayloadSize property.</param>
        /// <param name="uncompressedPayloadSize">Initial value of the UncompressedPayloadSize property.</param>
        public static RCPackageInbound CreateRCPackageInbound(global::System.Guid packageId, global::System.String senderId, global::System.Int32 payloadTypeId, global::System.Boolean isSystemPackage, global::System.Boolean isCompressed, global::System.Int32 compressedPayloadSize, global::System.Int32 uncompressedPayloadSize) {
            // Only the seven non-nullable properties are set. PackageTypeId, Payload, PayloadPath,
            // ReceiptId, Status, RetryCount and both timestamps stay null until assigned.
            RCPackageInbound rCPackageInbound = new RCPackageInbound();
            rCPackageInbound.PackageId = packageId;
            // The value goes through the SenderId setter, so a null senderId throws here, while
            // the object is being built, rather than later at save time.
            rCPackageInbound.SenderId = senderId;
            rCPackageInbound.PayloadTypeId = payloadTypeId;
            rCPackageInbound.IsSystemPackage = isSystemPackage;
            rCPackageInbound.IsCompressed = isCompressed;
            rCPackageInbound.CompressedPayloadSize = compressedPayloadSize;
            rCPackageInbound.UncompressedPayloadSize = uncompressedPayloadSize;
            return rCPackageInbound;
        }
        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Guid PackageId {
            get {
                // Reads return the backing field directly and do not involve the change tracker.
                return _PackageId;
            }
            set {
                // Only this key setter skips equal values. Assigning the same PackageId to a
                // tracked entity reports nothing, while the other setters report a change even
                // when the new value equals the old one.
                if (_PackageId != value) {
                    // The Changing hook runs before the tracker is told and before the field
                    // changes, so it sees the incoming value while the property still holds the
                    // old one.
                    OnPackageIdChanging(value);
                    ReportPropertyChanging("PackageId");
                    // Guid has no null case, so validation passes the value through unchanged.
                    _PackageId = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("PackageId");
                    // The Changed hook runs last, after the field and the tracker already hold the
                    // new key.
                    OnPackageIdChanged();
                }
            }
        }
        private global::System.Guid _PackageId;
        /// <summary>
        /// Under C# rules, a call to a partial method that has no implementation is removed. These
        /// hooks therefore do nothing unless another part of the class implements them.
        /// </summary>
        partial void OnPackageIdChanging(global::System.Guid value);
        partial void OnPackageIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String SenderId {
            get {
                return _SenderId;
            }
            set {
                OnSenderIdChanging(value);
                ReportPropertyChanging("SenderId");
                // The false argument marks the value as non-nullable, so assigning null throws a
                // ConstraintException before _SenderId is changed.
                _SenderId = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("SenderId");
                OnSenderIdChanged();
            }
        }
        private global::System.String _SenderId;
        partial void OnSenderIdChanging(global::System.String value);
        partial void OnSenderIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> PackageTypeId {
            get {
                return _PackageTypeId;
            }
            set {
                OnPackageTypeIdChanging(value);
                ReportPropertyChanging("PackageTypeId");
                // Null is accepted here because the column is nullable; no range or existence
                // check is made on the number.
                _PackageTypeId = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("PackageTypeId");
                OnPackageTypeIdChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _PackageTypeId;
        partial void OnPackageTypeIdChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnPackageTypeIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 PayloadTypeId {
            get {
                return _PayloadTypeId;
            }
            set {
                OnPayloadTypeIdChanging(value);
                ReportPropertyChanging("PayloadTypeId");
                // PayloadTypeId is a plain Int32, so any value, including 0 or a negative number,
                // is stored as given.
                _PayloadTypeId = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("PayloadTypeId");
                OnPayloadTypeIdChanged();
            }
        }
        private global::System.Int32 _PayloadTypeId;
        partial void OnPayloadTypeIdChanging(global::System.Int32 value);
        partial void OnPayloadTypeIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String Payload {
            get {
                return _Payload;
            }
            set {
                OnPayloadChanging(value);
                ReportPropertyChanging("Payload");
                // The true argument allows null, so a package may have no Payload. PayloadPath
                // below follows the same rule, and this class does not require either one to be
                // set.
                _Payload = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("Payload");
                OnPayloadChanged();
            }
        }
        private global::System.String _Payload;
        partial void OnPayloadChanging(global::System.String value);
        partial void OnPayloadChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String PayloadPath {
            get {
                return _PayloadPath;
            }
            set {
                OnPayloadPathChanging(value);
                ReportPropertyChanging("PayloadPath");
                // Stored as given; the setter does not check that the path exists or has any
                // particular form.
                _PayloadPath = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("PayloadPath");
                OnPayloadPathChanged();
            }
        }
        private global::System.String _PayloadPath;
        partial void OnPayloadPathChanging(global::System.String value);
        partial void OnPayloadPathChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.Guid> ReceiptId {
            get {
                return _ReceiptId;
            }
            set {
                OnReceiptIdChanging(value);
                ReportPropertyChanging("ReceiptId");
                // Starts as null on objects from CreateRCPackageInbound, unlike the key PackageId,
                // which the factory always sets.
                _ReceiptId = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("ReceiptId");
                OnReceiptIdChanged();
            }
        }
        private global::System.Nullable<global::System.Guid> _ReceiptId;
        partial void OnReceiptIdChanging(global::System.Nullable<global::System.Guid> value);
        partial void OnReceiptIdChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> Status {
            get {
                return _Status;
            }
            set {
                OnStatusChanging(value);
                ReportPropertyChanging("Status");
                // Any int or null is accepted; the setter does not check the value against a known
                // set.
                _Status = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Status");
                OnStatusChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _Status;
        partial void OnStatusChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnStatusChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean IsSystemPackage {
            get {
                return _IsSystemPackage;
            }
            set {
                OnIsSystemPackageChanging(value);
                ReportPropertyChanging("IsSystemPackage");
                // A non-nullable bool, so it is false on a new object unless the factory or caller
                // sets it.
                _IsSystemPackage = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("IsSystemPackage");
                OnIsSystemPackageChanged();
            }
        }
        private global::System.Boolean _IsSystemPackage;
        partial void OnIsSystemPackageChanging(global::System.Boolean value);
        partial void OnIsSystemPackageChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> RetryCount {
            get {
                return _RetryCount;
            }
            set {
                OnRetryCountChanging(value);
                ReportPropertyChanging("RetryCount");
                // Starts as null on objects from the factory, not 0. Lifted arithmetic keeps null,
                // so RetryCount = RetryCount + 1 leaves it null; code that counts retries must
                // handle null first.
                _RetryCount = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("RetryCount");
                OnRetryCountChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _RetryCount;
        partial void OnRetryCountChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnRetryCountChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean IsCompressed {
            get {
                return _IsCompressed;
            }
            set {
                OnIsCompressedChanging(value);
                ReportPropertyChanging("IsCompressed");
                // Nothing here ties IsCompressed to the two size fields. For example, IsCompressed
                // can be false while CompressedPayloadSize differs from UncompressedPayloadSize.
                _IsCompressed = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("IsCompressed");
                OnIsCompressedChanged();
            }
        }
        private global::System.Boolean _IsCompressed;
        partial void OnIsCompressedChanging(global::System.Boolean value);
        partial void OnIsCompressedChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 CompressedPayloadSize {
            get {
                return _CompressedPayloadSize;
            }
            set {
                OnCompressedPayloadSizeChanging(value);
                ReportPropertyChanging("CompressedPayloadSize");
                // Int32 with no check, so a negative size is stored as given.
                _CompressedPayloadSize = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("CompressedPayloadSize");
                OnCompressedPayloadSizeChanged();
            }
        }
        private global::System.Int32 _CompressedPayloadSize;
        partial void OnCompressedPayloadSizeChanging(global::System.Int32 value);
        partial void OnCompressedPayloadSizeChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 UncompressedPayloadSize {
            get {
                return _UncompressedPayloadSize;
            }
            set {
                OnUncompressedPayloadSizeChanging(value);
                ReportPropertyChanging("UncompressedPayloadSize");
                // Also unchecked; CompressedPayloadSize may even exceed this value without any
                // error from the entity.
                _UncompressedPayloadSize = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("UncompressedPayloadSize");
                OnUncompressedPayloadSizeChanged();
            }
        }
        private global::System.Int32 _UncompressedPayloadSize;
        partial void OnUncompressedPayloadSizeChanging(global::System.Int32 value);
        partial void OnUncompressedPayloadSizeChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.DateTime> DispatchTimeStamp {
            get {
                return _DispatchTimeStamp;
            }
            set {
                OnDispatchTimeStampChanging(value);
                ReportPropertyChanging("DispatchTimeStamp");
                // The entity neither sets nor converts this time; callers assign DispatchTimeStamp
                // themselves, and it stays null until then.
                _DispatchTimeStamp = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("DispatchTimeStamp");
                OnDispatchTimeStampChanged();
            }
        }
        private global::System.Nullable<global::System.DateTime> _DispatchTimeStamp;
        partial void OnDispatchTimeStampChanging(global::System.Nullable<global::System.DateTime> value);
        partial void OnDispatchTimeStampChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Nullable<global::System.DateTime> LastModifiedTimeStamp {
            get {
                return _LastModifiedTimeStamp;
            }
            set {
                OnLastModifiedTimeStampChanging(value);
                ReportPropertyChanging("LastModifiedTimeStamp");
                // Not updated when other properties change; it moves only when this setter is
                // called.
                _LastModifiedTimeStamp = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("LastModifiedTimeStamp");
                OnLastModifiedTimeStampChanged();
            }
        }
        private global::System.Nullable<global::System.DateTime> _LastModifiedTimeStamp;
        partial void OnLastModifiedTimeStampChanging(global::System.Nullable<global::System.DateTime> value);
        partial void OnLastModifiedTimeStampChanged();

        #endregion

        #region Navigation Properties

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("IntegrationAgentModel", "RCPackageTypeRCPackageInbound", "RCPackageType")]
        public RCPackageType RCPackageType {
            get {
                // The reference is looked up each time by the association
                // "IntegrationAgentModel.RCPackageTypeRCPackageInbound" and the role
                // "RCPackageType". On an attached entity with lazy loading on, reading Value can
                // query the database; on a detached one it returns only what was set earlier, or
                // null.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<RCPackageType>("IntegrationAgentModel.RCPackageTypeRCPackageInbound", "RCPackageType").Value;
            }
            set {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<RCPackageType>("IntegrationAgentModel.RCPackageTypeRCPackageInbound", "RCPackageType").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<RCPackageType> RCPackageTypeReference {
            get {
                // Returns the EntityReference itself rather than the related object, so callers
                // can call Load, test IsLoaded or work with its EntityKey without reading Value.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<RCPackageType>("IntegrationAgentModel.RCPackageTypeRCPackageInbound", "RCPackageType");
            }
            set {
                // A null assignment is ignored and keeps the current reference. A non-null
                // reference is attached to this entity through InitializeRelatedReference, which
                // is how a reference carried as a DataMember is restored after deserialization.
                if ((value != null)) {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<RCPackageType>("IntegrationAgentModel.RCPackageTypeRCPackageInbound", "RCPackageType", value);
                }
            }
        }

        #endregion
    }

    #endregion

    
}
