using System;

namespace Melbevia.Connect.Core.Operations
{
    /// <summary>
    /// A request for the contact manager to do one operation; it is due
    /// as soon as it is made unless RequestDue is moved on for a retry.
    /// </summary>
    [Serializable()]
    public class OperationRequest
    {
        /// <summary>
        /// Retries given to a failed request.
        /// </summary>
        public const int DefaultInitialRetryCount = 3;

        private OperationRequestType _requestType;
        private Guid _id = Guid.NewGuid();
        private string _destinationName;
        private bool _allowDuplicateRequests = false;
        private bool _isGlobalOperation = false;
        private int _retryCount = 0;
        private int _initialRetryCount = DefaultInitialRetryCount;
        private DateTime _requestDue = DateTime.Now;

        public OperationRequest(OperationRequestType requestType)
        {
            _requestType = requestType;
        }

        public OperationRequestType RequestType
        {
            get { return _requestType; }
        }

        /// <summary>
        /// Unique for every request.
        /// </summary>
        public Guid Id
        {
            get { return _id; }
        }

        public string DestinationName
        {
            get { return _destinationName; }
            set { _destinationName = value; }
        }

        public bool AllowDuplicateRequests
        {
            get { return _allowDuplicateRequests; }
            set { _allowDuplicateRequests = value; }
        }

        public bool IsGlobalOperation
        {
            get { return _isGlobalOperation; }
            set { _isGlobalOperation = value; }
        }

        /// <summary>
        /// Retries left; 0 when the request is not a retry.
        /// </summary>
        public int RetryCount
        {
            get { return _retryCount; }
            set { _retryCount = value; }
        }

        public int InitialRetryCount
        {
            get { return _initialRetryCount; }
            set { _initialRetryCount = value; }
        }

        public DateTime RequestDue
        {
            get { return _requestDue; }
            set { _requestDue = value; }
        }
    }
}
