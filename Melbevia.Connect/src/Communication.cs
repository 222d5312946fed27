/*
 * Data objects exchanged with the local service and transport plugins: file send requests,
 * processor results, session settings, message retrieval results and package status queries. The
 * plain [Serializable] classes carry no wire rules. The [DataContract] ones mark which members
 * must be present and which are left out when null. Strings start empty and lists start as new
 * empty lists, so a fresh object has no null members except fields declared nullable or left
 * without a default.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using Melbevia.Platform.WcfTransport;
using Melbevia.Connect.Wcf.Bindings;
using Melbevia.Platform;

namespace Melbevia.Connect
{
  // local communication interfaces and structures

  [Serializable]
  public class SendFileRequest
  {
    /// <summary>
    /// Identity and transfer options for one file sent through IProtocolProvider.SendFile; every
    /// property is a plain get/set over a private field with no checks.
    /// </summary>
    public string SenderId
    {
      get { return _senderId; }
      set { _senderId = value; }
    }

    public string SessionId
    {
      get { return _sessionId; }
      set { _sessionId = value; }
    }

    public Guid PackageId
    {
      get { return _packageId; }
      set { _packageId = value; }
    }

    public string FileName
    {
      get { return _fileName; }
      set { _fileName = value; }
    }

    public string PackageTypeName
    {
      get { return _packageTypeName; }
      set { _packageTypeName = value; }
    }

    public bool IsResumeTransfer
    {
      get { return _isResumeTransfer; }
      set { _isResumeTransfer = value; }
    }

    public bool IsForceReplace
    {
      get { return _isForceReplace; }
      set { _isForceReplace = value; }
    }

    /// <summary>
    /// FileLength, the two payload sizes and Md5Hash are stored as given; nothing here checks them
    /// against each other or against the file.
    /// </summary>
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

    #region private
    /// <summary>
    /// Guid.Empty, empty strings, false and zero mark unset values, so no string property returns
    /// null unless a caller assigns null.
    /// </summary>
    private Guid _packageId = Guid.Empty;
    private string _senderId = string.Empty;
    private string _sessionId = string.Empty;
    private string _fileName = string.Empty;
    private string _packageTypeName = string.Empty;
    private bool _isResumeTransfer;
    private bool _isForceReplace;
    private long _fileLength;
    private string _md5Hash = string.Empty;
    private bool _isCompressed;
    private bool _isEncrypted;
    private long _compressedPayloadSize;
    private long _uncompressedPayloadSize;
    #endregion
  }

  /// <summary>
  /// Result returned by IPackageProcessor.ProcessPackage; both ids start as Guid.Empty, Status at
  /// the enum's zero value and RetryRequired false.
  /// </summary>
  [Serializable]
  public class PackageProcessorResponse
  {
    public Guid PackageId
    {
      get { return _packageId; }
      set { _packageId = value; }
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

    public Guid ReceiptId
    {
      get { return _receiptId; }
      set { _receiptId = value; }
    }

    public bool RetryRequired
    {
      get { return _retryRequired; }
      set { _retryRequired = value; }
    }

    #region private
    Guid _packageId;
    Guid _receiptId;
    string _message = string.Empty;
    PackageStatusType _status;
    bool _retryRequired;
    #endregion
  }

  /// <summary>
  /// Status of a package at one destination; IsRequired members make deserialization fail when they
  /// are missing from the incoming data.
  /// </summary>
  [Serializable]
  [DataContract]
  public class PackageInfoStatus
  {
    [DataMember(IsRequired = true)]
    public string DestinationName
    {
      get
      {
        return _destinationName;
      }
      set
      {
        _destinationName = value;
      }
    }

    [DataMember(IsRequired = true)]
    public int DestinationId
    {
      get
      {
        return _destinationId;
      }
      set
      {
        _destinationId = value;
      }
    }

    [DataMember(IsRequired = true)]
    public PackageStatusType Status
    {
      get
      {
        return _status;
      }
      set
      {
        _status = value;
      }
    }

    /// <summary>
    /// Null until a receipt is set; EmitDefaultValue false leaves the member out of the serialized
    /// data while it is null.
    /// </summary>
    [DataMember(EmitDefaultValue = false)]
    public Guid? ReceiptId
    {
      get
      {
        return _receiptId;
      }
      set
      {
        _receiptId = value;
      }
    }

    [DataMember(IsRequired = true)]
    public DateTime LastModifiedTimeStamp
    {
      get
      {
        return _lastModifiedTimeStamp;
      }
      set
      {
        _lastModifiedTimeStamp = value;
      }
    }

    /// <summary>
    /// Starts as an empty list and stays non-null unless a caller assigns null.
    /// </summary>
    [DataMember(IsRequired = true)]
    public IList<PackageInfoHistory> History
    {
      get
      {
        return _history;
      }
      set
      {
        _history = value;
      }
    }

    #region private
    private string _destinationName = String.Empty;
    private int _destinationId;
    private PackageStatusType _status;
    private Guid? _receiptId = new Guid?();
    private DateTime _lastModifiedTimeStamp;
    private IList<PackageInfoHistory> _history = new List<PackageInfoHistory>();
    #endregion
  }

  /// <summary>
  /// Query passed to IPackageServices.GetPackageInfo; Direction and PackageId start null and are
  /// omitted from the serialized data until set.
  /// </summary>
  [Serializable]
  [DataContract]
  public class PackageInfoRequest
  {
    [DataMember(EmitDefaultValue = false)]
    public PackageInfoDirection? Direction
    {
      get
      {
        return _direction;
      }
      set
      {
        _direction = value;
      }
    }

    [DataMember(EmitDefaultValue = false)]
    public Guid? PackageId
    {
      get
      {
        return _packageId;
      }
      set
      {
        _packageId = value;
      }
    }

    /// <summary>
    /// The lists start empty rather than null, so EmitDefaultValue false omits them only after a
    /// caller sets them to null; an empty list is still serialized.
    /// </summary>
    [DataMember(EmitDefaultValue = false)]
    public List<string> PackageTypeNames
    {
      get
      {
        return _packageTypeNames;
      }
      set
      {
        _packageTypeNames = value;
      }
    }

    [DataMember(EmitDefaultValue = false)]
    public List<string> DestinationNames
    {
      get
      {
        return _destinationNames;
      }
      set
      {
        _destinationNames = value;
      }
    }

    [DataMember(EmitDefaultValue = false)]
    public List<PackageStatusType> PackageStatus
    {
      get
      {
        return _packageStatus;
      }
      set
      {
        _packageStatus = value;
      }
    }

    /// <summary>
    /// Defaults to true, so history is requested unless the caller turns it off.
    /// </summary>
    [DataMember(IsRequired = true)]
    public bool IncludeHistory
    {
      get
      {
        return _includeHistory;
      }
      set
      {
        _includeHistory = value;
      }
    }

    #region private
    private PackageInfoDirection? _direction = new PackageInfoDirection?();
    private Guid? _packageId = new Guid?();
    private List<string> _packageTypeNames = new List<string>();
    private List<string> _destinationNames = new List<string>();
    private List<PackageStatusType> _packageStatus = new List<PackageStatusType>();
    private bool _includeHistory = true;
    #endregion
  }

  /// <summary>
  /// Passed to IProtocolProvider.InitiateSession to say which sender, destination and address a
  /// session is for.
  /// </summary>
  [Serializable]
  public class RemoteSessionSettings
  {
    public string SenderId
    {
      get
      {
        return _senderId;
      }

      set
      {
        _senderId = value;
      }
    }

    public string DestinationName
    {
      get
      {
        return _destinationName;
      }

      set
      {
        _destinationName = value;
      }
    }

    public Uri DestinationAddress
    {
      get { return _destinationAddress; }
      set { _destinationAddress = value; }
    }

    #region Private
    private string _senderId = string.Empty;
    private string _destinationName = string.Empty;
    /// <summary>
    /// Has no default, so DestinationAddress is null until set, unlike the two strings.
    /// </summary>
    private Uri _destinationAddress;
    #endregion
  }

  /// <summary>
  /// Returned by IProtocolProvider.GetMessage. The parameterless constructor leaves Package null.
  /// The other constructor sets only Package, leaving Message empty, Status at its zero value and
  /// IsEncrypted false.
  /// </summary>
  [Serializable]
  [DataContract]
  public class GetMessageResponse
  {
    public GetMessageResponse()
    {
    }

    public GetMessageResponse(Package package)
    {
      _package = package;
    }

    [DataMember(IsRequired = true)]
    public Package Package
    {
      get
      {
        return _package;
      }

      set
      {
        _package = value;
      }
    }

    [DataMember(IsRequired = true)]
    public string Message
    {
      get
      {
        return _message;
      }

      set
      {
        _message = value;
      }
    }

    [DataMember(IsRequired = true)]
    public PackageStatusType Status
    {
      get
      {
        return _status;
      }

      set
      {
        _status = value;
      }
    }

    [DataMember(IsRequired = true)]
    public bool IsEncrypted
    {
      get { return _isEncrypted; }
      set { _isEncrypted = value; }
    }

    #region private
    private Package _package;
    private string _message = string.Empty;
    private PackageStatusType _status;
    private bool _isEncrypted;
    #endregion
  }
}
