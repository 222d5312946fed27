/*
 * Status of a package, stored as an integer in the Status and *PurgableStatus columns. The numbers
 * are fixed: names that writers and readers use for the same state share one number.
 * - None, NotSet, NotDefined: no status assigned yet.
 * - Pending, Dispatched, NotSent: an outbound package queued for sending (the dispatch writes
 *   Dispatched or NotSent, the contact manager sends what is Pending).
 * - New, Received, Inbound, ReceiveSucceeded: an inbound package received and not yet
 *   acknowledged (the receive paths write Received, Inbound or ReceiveSucceeded, the agent polls
 *   for New); ReceiptResponseStatus.Queued has the same number.
 */
using System;

namespace Melbevia.Connect
{
    [Serializable]
    public enum PackageStatusType
    {
        None = 0,
        NotSet = None,
        NotDefined = None,
        Unknown = 1,
        Pending = 2,
        Dispatched = Pending,
        NotSent = Pending,
        SendReady = 3,
        Sending = 4,
        Delivered = 5,
        New = 6,
        Received = New,
        Inbound = New,
        ReceiveSucceeded = New,
        Success = 7,
        Failure = 8,
        Failed = 9,
        Error = 10,
        UnexpectedError = 11,
        NotSupported = 12,
        NoPendingMessages = 13,
        RetrievalError = 14,
        ProcessingComplete = 15,
        ProcessingError = 16,
        StatusUpdateComplete = 17,
        ReadyForTransfer = 18,
        PartiallyReceived = 19,
        LastPartReceived = 20,
        SendNextChunk = 21
    }
}
