/*
 * Holds the outcome of a file download for one package. It carries the package id, type name, file
 * path and length, an MD5 hash string, a status with a message, and compression and encryption
 * flags with compressed and uncompressed sizes. The class is marked only [Serializable] and has no
 * data contract. Serializers that honour that attribute therefore write its private fields, so
 * renaming a field changes the serialized form.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.ServiceModel;
using System.ServiceModel.Configuration;

namespace Melbevia.Connect
{
    [Serializable]
    public class GetFileResponse
    {
        private Guid _packageId = Guid.Empty;
        private string _packageTypeName = string.Empty;
        private string _filePath = string.Empty;
        private long _fileLength = 0;
        private string _message = string.Empty;
        /// <summary>
        /// Status holds the enum's zero value until assigned.
        /// </summary>
        private PackageStatusType _status;
        /// <summary>
        /// An empty string means no hash has been set.
        /// </summary>
        private string _md5Hash = string.Empty;
        private bool _isCompressed = false;
        /// <summary>
        /// Both sizes stay 0 until set and are not checked against IsCompressed or FileLength.
        /// </summary>
        private long _compressedPayloadSize = 0;
        private long _uncompressedPayloadSize = 0;
        private bool _isEncrypted = false;

        #region Constructors

        public GetFileResponse()
        {

        }


        #endregion
        /// <summary>
        /// Gets or sets the package id.
        /// </summary>
        /// <value>Package ID</value>
        public Guid PackageId
        {
            get { return _packageId; }
            set { _packageId = value; }
        }

        public string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }

        public string PackageTypeName
        {
            get { return _packageTypeName; }
            set { _packageTypeName = value; }
        }

        public long FileLength
        {
            get { return _fileLength; }
            set { _fileLength = value; }
        }

        public string Md5Hash
        {
            get { return _md5Hash; }
            set { _md5Hash = value; }
        }

        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        public PackageStatusType Status
        {
            get { return _status; }
            set { _status = value; }
        }


        public bool IsCompressed
        {
            get { return _isCompressed; }
            set { _isCompressed = value; }
        }

        public long CompressedPayloadSize
        {
            get { return _compressedPayloadSize; }
            set { _compressedPayloadSize = value; }
        }

        public long UncompressedPayloadSize
        {
            get { return _uncompressedPayloadSize; }
            set { _uncompressedPayloadSize = value; }
        }

        public bool IsEncrypted
        {
            get { return _isEncrypted; }
            set { _isEncrypted = value; }
        }

    }
}
