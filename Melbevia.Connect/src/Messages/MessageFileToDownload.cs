/*
 * Tells the receiver that a file of a package is ready to be fetched from FileRetrievalPath.
 */
using System;
using System.Runtime.Serialization;

namespace Melbevia.Connect.Messages
{
    /// <summary>
    /// Listed as a KnownType on MessageBase. Serialize and Desserialize use a
    /// DataContractSerializer for the base type, and that serializer can only write or read this
    /// subclass through that listing.
    /// </summary>
    [Serializable]
    [DataContract]
    public class MessageFileToDownload : MessageBase
    {
        /// <summary>
        /// Defaults are Guid.Empty and empty strings for new instances. A deserialized instance
        /// gets null for any string member absent from the XML.
        /// </summary>
        private Guid _packageId = Guid.Empty;
        private string _fileName = string.Empty;
        private string _fileTypeName = string.Empty;
        private bool _isCompressed;
        private string _fileRetrievalPath = string.Empty;

        public override Type ProcessorType
        {
            // Names the IPackageProcessorFileToDownload contract rather than an instance. It is
            // not a DataMember, so it is fixed by the class and never carried in the XML.
            get { return typeof(IPackageProcessorFileToDownload); }
        }

        [DataMember]
        public Guid PackageId
        {
            get { return this._packageId; }
            set { this._packageId = value; }
        }

        [DataMember]
        public string FileName
        {
            get { return this._fileName; }
            set { this._fileName = value; }
        }

        [DataMember]
        public string FileTypeName
        {
            get { return this._fileTypeName; }
            set { this._fileTypeName = value; }
        }

        [DataMember]
        public bool IsCompressed
        {
            get { return this._isCompressed; }
            set { this._isCompressed = value; }
        }

        [DataMember]
        public string FileRetrievalPath
        {
            get { return this._fileRetrievalPath; }
            set { this._fileRetrievalPath = value; }
        }
    }
}
