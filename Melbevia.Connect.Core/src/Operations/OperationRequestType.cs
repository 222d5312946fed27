/*
 * Kinds of operation request; their integer values begin the keys DestinationRequests uses to sort
 * queued requests.
 */
using System;

namespace Melbevia.Connect.Core.Operations
{
    [Serializable]
    public enum OperationRequestType
    {
        ContactAllDestinations = 0,
        ContactSingleDestination = 1,
        ExecutePackageProcessor = 2,
        ExecutePurgeProcessing = 3
    }
}
