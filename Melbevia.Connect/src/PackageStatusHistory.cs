/*
 * Carries the status reported for one package at one destination as a WCF data contract whose six
 * members are all required. An instance is filled either through the five-argument constructor or
 * one property at a time, and ReceiptId can only be set through its property.
 */
using System;
using System.Runtime.Serialization;

namespace Melbevia.Connect
{
    /// <summary>
    /// Used to describe the results of a Read or Write operation 
    /// performed by the Melbevia Connect Messaging Service.
    /// </summary>
    [Serializable]
    [DataContract]
    public class PackageStatusHistory
    {
        #region Fields

        PackageStatusType _Status;

        Guid _PackageId = Guid.Empty;

        /// <summary>
        /// Starts at int.MinValue rather than 0, so an instance from the parameterless constructor
        /// holds int.MinValue until a destination is assigned.
        /// </summary>
        int _DestinationId = int.MinValue;

        string _MessageText = string.Empty;

        Guid _ReceiptId = Guid.Empty;

        DateTime _LastModifiedTimeStamp = DateTime.MinValue;

        #endregion

        public PackageStatusHistory()
        {
        }

        /// <summary>
        /// Sets every field except ReceiptId, which keeps Guid.Empty until its setter is called;
        /// MessageText is stored as given, so passing null replaces the empty-string default.
        /// </summary>
        public PackageStatusHistory(Guid PackageId, int DestinationId, PackageStatusType Status, 
                                    string MessageText, DateTime LastModifiedTimeStamp)
        {
            this._PackageId = PackageId;
            this._DestinationId = DestinationId;
            this._Status = Status;
            this._MessageText = MessageText;
            this._LastModifiedTimeStamp = LastModifiedTimeStamp;
        }

        #region Properties

        /// <summary>
        /// IsRequired makes DataContractSerializer reject an incoming message that omits this
        /// member, and the same holds for every member of this class.
        /// </summary>
        [DataMember(IsRequired=true)]
        public Guid PackageId
        {
            get { return this._PackageId; }
            set { this._PackageId = value; }
        }

        [DataMember(IsRequired=true)]
        public int DestinationId
        {
            get { return this._DestinationId; }
            set { this._DestinationId = value; }
        }

        [DataMember(IsRequired=true)]
        public PackageStatusType Status
        {
            get { return this._Status; }
            set { this._Status = value; }
        }
        
        [DataMember(IsRequired=true)]
        public string MessageText
        {
            get { return this._MessageText; }
            set { this._MessageText = value; }
        }

        [DataMember(IsRequired = true)]
        public Guid ReceiptId
        {
            get { return this._ReceiptId; }
            set { this._ReceiptId = value; }
        }

        [DataMember(IsRequired = true)]
        public DateTime LastModifiedTimeStamp
        {
            get { return this._LastModifiedTimeStamp; }
            set { this._LastModifiedTimeStamp = value; }
        }

        #endregion
    }
}
