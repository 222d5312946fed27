/*
 * Status the updater gives an inbound package it queues itself; Queued is the number of
 * PackageStatusType.New, so the agent picks the package up like any received one.
 */
using System;

namespace Melbevia.Connect
{
    [Serializable]
    public enum ReceiptResponseStatus
    {
        Queued = (int)PackageStatusType.New
    }
}
