/*
 * Requests one file download and identifies the caller by sender and session id and the target by
 * package id and path. IsResumeTransfer and PartialFileLength describe a transfer that continues
 * from bytes already held. A separate group of Last* fields carries a package id, path, status,
 * receipt id and message for an earlier file. The class is marked only [Serializable], so
 * serializers that honour that attribute write these private fields rather than the properties.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.ServiceModel;
using System.ServiceModel.Configuration;

namespace Melbevia.Connect
{
    [Serializable]
    public class GetFileRequest
    {
        private Guid _packageId = Guid.Empty;
        private string _senderId = string.Empty;
        private string _sessionId = string.Empty;
        private string _filePath = string.Empty;
        /// <summary>
        /// Resume flag and partial length are independent; nothing here checks that
        /// PartialFileLength is non-zero when resuming.
        /// </summary>
        private bool _isResumeTransfer = false;
        /// <summary>
        /// The length is a byte count starting at 0, meaning nothing has been received yet.
        /// </summary>
        private long _partialFileLength = 0;
        private bool _isCompressed = false;
        /// <summary>
        /// Guid.Empty and empty strings in the Last* fields mean no earlier file is reported.
        /// </summary>
        private Guid _lastFilePackageId = Guid.Empty;
        private string _lastFilePath = string.Empty;
        /// <summary>
        /// LastFileStatus holds the enum's zero value until assigned.
        /// </summary>
        private PackageStatusType _lastFileStatus;
        private Guid _lastFileReceiptId = Guid.Empty;
        private string _lastFileMessage = string.Empty;

        #region Constructors

        public GetFileRequest()
        {

        }

        #endregion

        /// <summary>
        /// Gets or sets the SenderId.
        /// </summary>
        /// <value>SenderId</value>
        public string SenderId
        {
            get { return _senderId; }
            set { _senderId = value; }
        }

        /// <summary>
        /// Gets or sets the Session ID.
        /// </summary>
        /// <value>Session ID</value>
        public string SessionId
        {
            get { return _sessionId; }
            set { _sessionId = value; }
        }

        /// <summary>
        /// Gets or sets the package id.
        /// </summary>
        /// <value>Package ID</value>
        public Guid PackageId
        {
            get { return _packageId; }
            set { _packageId = value; }
        }
        /// <summary>
        /// Gets or sets the file path.
        /// </summary>
        /// <value>File Path</value>
        public string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }

        /// <summary>
        /// {Resume transfer}
        /// </summary>
        public bool IsResumeTransfer
        {
            get { return _isResumeTransfer; }
            set {
                _isResumeTransfer = value;
            }
        }

        public long PartialFileLength
        {
            get { return _partialFileLength; }
            set { _partialFileLength = value; }
        }

        public bool IsCompressed
        {
            get { return _isCompressed; }
            set { _isCompressed = value; }
        }

        public Guid LastFilePackageId
        {
            get { return _lastFilePackageId; }
            set { _lastFilePackageId = value; }
        }

        public string LastFilePath
        {
            get { return _lastFilePath; }
            set { _lastFilePath = value; }
        }

        public PackageStatusType LastFileStatus
        {
            get { return _lastFileStatus; }
            set { _lastFileStatus = value; }
        }

        public Guid LastFileReceiptId
        {
            get { return _lastFileReceiptId; }
            set { _lastFileReceiptId = value; }
        }

        public string LastFileMessage
        {
            get { return _lastFileMessage; }
            set { _lastFileMessage = value; }
        }

    }
}
