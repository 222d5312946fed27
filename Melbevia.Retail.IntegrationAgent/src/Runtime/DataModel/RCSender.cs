/*
 * Defines the sender entity of the IntegrationAgentModel, keyed by an integer id and carrying a
 * required sender identifier, name and last-modified time. It follows the same tracking pattern as
 * the package type: every setter reports the change to Entity Framework around the assignment, and
 * the factory sets all four properties.
 */
using System;
using System.Data.EntityClient;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Melbevia.Retail.IntegrationAgent.Runtime.DataModel
{
    [Serializable()]
    [DataContract(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="IntegrationAgentModel", Name="RCSender")]
    public class RCSender : EntityObject
    {
        /// <summary>
        /// All four properties are non-nullable, so the factory covers the whole entity; a null
        /// senderId or name throws in its setter.
        /// </summary>
        public static RCSender CreateRCSender(global::System.Int32 id, global::System.String senderId, global::System.String name, global::System.DateTime lastModifiedTimeStamp)
        {
            RCSender rCSender = new RCSender();
            rCSender.id = id;
            rCSender.SenderId = senderId;
            rCSender.Name = name;
            rCSender.LastModifiedTimeStamp = lastModifiedTimeStamp;
            return rCSender;
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 id
        {
            get
            {
                return _id;
            }
            set
            {
                // Only the key checks for equality, so assigning the same id again raises no
                // notifications.
                if (_id != value)
                {
                    ReportPropertyChanging("id");
                    _id = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("id");
                }
            }
        }
        private global::System.Int32 _id;
        private global::System.String _SenderId;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String SenderId
        {
            get
            {
                return _SenderId;
            }
            set
            {
                ReportPropertyChanging("SenderId");
                // Passing false rejects null, so a null sender identifier throws here.
                _SenderId = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("SenderId");
            }
        }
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
                _Name = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("Name");
            }
        }
        private global::System.DateTime _LastModifiedTimeStamp;

        /// <summary>
        /// A non-nullable DateTime, so it holds DateTime.MinValue unless the factory or this setter
        /// assigns a value.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime LastModifiedTimeStamp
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
    }
}
