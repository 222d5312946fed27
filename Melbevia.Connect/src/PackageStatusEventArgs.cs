/*
 * Carries a status notification in the one-way broadcast of INotificationServices.
 */
using System;
using Melbevia.Platform.WcfTransport;

namespace Melbevia.Connect
{
    [Serializable]
    public class PackageStatusEventArgs : DistributedEventArgs
    {
        /// <summary>
        /// This is set only by the constructor, and there is no setter, so the carried request
        /// cannot be replaced after construction.
        /// </summary>
        private StatusNotificationRequest _request;

        public PackageStatusEventArgs(StatusNotificationRequest request)
        {
            this._request = request;
        }

        public StatusNotificationRequest Request
        {
            get { return this._request; }
        }
    }
}
