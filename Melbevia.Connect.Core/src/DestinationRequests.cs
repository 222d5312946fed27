/*
 * Queues operation requests for one named destination and tracks the earliest due time among them.
 * Requests live in a sorted list keyed by numeric request type and Id, and every change to the
 * list or the due time happens under a lock on that list. Adding a request lowers the due time if
 * the new request is earlier. Removing one recomputes the due time from the requests that remain,
 * and clearing restores DateTime.MaxValue, which means nothing is due.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Melbevia.Connect.Core.Operations;

namespace Melbevia.Connect.Core
{
    /// <summary>
    /// Maintains a collection of all operations that must occur for a
    /// given destination.
    /// </summary>
    public class DestinationRequests
    {
        // default to false.
        private bool _isGlobalOperation = false;

        private string _destinationName = string.Empty;

        /// <summary>
        /// Map to hold a list of destination messages to be sent, keyed by
        /// the request type and request Id
        /// </summary>
        private SortedList<string, OperationRequest> _requests
            = new SortedList<string, OperationRequest>();

        /// <summary>
        /// Earliest RequestDue among queued requests, or DateTime.MaxValue while none is queued.
        /// </summary>
        private DateTime _nextRequestDue = DateTime.MaxValue;

        public DestinationRequests(string destinationName)
        {
            _destinationName = destinationName;
        }

        public string DestinationName
        {
            get { return _destinationName; }
            set { _destinationName = value; }
        }
        

        public DateTime NextRequestDue
        {
            get { return _nextRequestDue; }
        }

        /// <summary>
        /// Retrieve a copy of the list of requests.
        /// </summary>
        public IList<OperationRequest> Requests
        {
            get
            {
                lock (_requests)
                {
                    // The values are copied into a fresh array under the lock, so callers get a
                    // snapshot in key order that later adds or removals do not change.
                    OperationRequest[] requests = new OperationRequest[_requests.Count];
                    _requests.Values.CopyTo(requests, 0);
                    return new ReadOnlyCollection<OperationRequest>(requests);
                }
            }
        }

        /// <summary>
        /// The number of queued requests.
        /// </summary>
        public int RequestCount
        {
            get { return _requests.Count; }
        }

        /// <summary>
        /// All operation requests will also have the content last delivered
        /// datetime associated with it.
        /// </summary>
        public bool IsGlobalOperation
        {
            get { return _isGlobalOperation; }
            set { _isGlobalOperation = value; }
        }

        public void ClearAllRequests()
        {
            lock (_requests)
            {
                _requests.Clear();
                _nextRequestDue = DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Add the supplied request to the list of requests.
        /// </summary>
        /// <param name="request"></param>
        public bool AddRequest(OperationRequest request)
        {
            bool itemAdded = false;
            lock (_requests)
            {
                // With duplicates allowed, several requests of one type may queue, but each must
                // have a different Id, because SortedList.Add throws ArgumentException when the
                // key already exists.
                if (request.AllowDuplicateRequests)
                {
                    _requests.Add(
                        GetKey(request),
                        request);

                    SetDueDateTime(request.RequestDue);

                    itemAdded = true;
                }
                else
                {
                    bool itemExists = false;
                    // Otherwise the request is refused, and false is returned, when any queued
                    // request has the same RequestType, whatever its Id; for example, a second
                    // ExecutePurgeProcessing request is rejected while one is waiting.
                    foreach (OperationRequest singleRequest in _requests.Values) 
                        if (singleRequest.RequestType == request.RequestType)
                        {
                            itemExists = true;
                            break;
                        }

                    if (!itemExists)
                    {   
                        _requests.Add(
                            GetKey(request),
                            request);

                        SetDueDateTime(request.RequestDue);

                        itemAdded = true;
                    }
                }
            }

            return itemAdded;
        }

        private string GetKey(OperationRequest request)
        {
            // The key is the enum's integer value, a dot, then the Id, so ExecutePackageProcessor
            // with Id 7 becomes "2.7" and the sorted list orders requests by type first.
            return string.Format(@"{0}.{1}", ((int)request.RequestType).ToString(), request.Id);
        }

        public void RemoveRequest(OperationRequest request)
        {
            lock (_requests)
            {
                // Nothing happens unless this request is among the queued values; if it is, the
                // entry is deleted under the key computed from it.
                if (_requests.ContainsValue(request))
                {
                    _requests.Remove(GetKey(request));

                    // The removed request may have been the earliest, so the due time is rebuilt
                    // from all remaining requests.
                    ResetDueDateTime();
                }
            }
        }

        public void ResetDueDateTime()
        {
            lock (_requests)
            {
                // Starting at MaxValue and keeping the minimum means an empty list leaves
                // MaxValue.
                _nextRequestDue = DateTime.MaxValue;

                if (_requests.Count > 0)
                {
                    foreach (OperationRequest request in _requests.Values)
                    {
                        if (request.RequestDue < _nextRequestDue)
                            _nextRequestDue = request.RequestDue;
                    }
                }
            }
        }

        private void SetDueDateTime(DateTime requestDueDateTime)
        {
            // This only ever lowers the due time: with 10:00 queued, a new request due 09:55 gives
            // 09:55, while one due 10:05 leaves 10:00. Callers already hold the lock on _requests.
            if (requestDueDateTime < _nextRequestDue)
                _nextRequestDue = requestDueDateTime;
        }

    }
}
