/*
 * Bundles what one processing pass over a package needs: the package, its destination, an optional
 * system message, a protocol provider and remote session settings, plus retry counters. The
 * two-argument constructor sets only the package and destination, and every other member stays
 * null, 0 or false until assigned. Because the class is [Serializable], a formatter that
 * serializes an instance also serializes every object it references, so each of those objects must
 * itself be serializable.
 */
using System;

namespace Melbevia.Connect
{
    [Serializable]
    public class PackageProcessorRequest
    {
        private Melbevia.Connect.Messages.MessageBase _systemMessage;
        private Package _package;
        private PackageDestination _destination;
        private IProtocolProvider _protocolProvider;
        private RemoteSessionSettings _sessionSettings;
        /// <summary>
        /// InitialRetryCount and RetryCount are separate fields that nothing here ties together or
        /// decrements, so callers keep them consistent.
        /// </summary>
        private int _initialRetryCount = 0;
        private int _retryCount = 0;
        /// <summary>
        /// Starts false, and no member derives it from RetryCount, so callers set it explicitly.
        /// </summary>
        private bool _isRetryRequest = false;

        public PackageProcessorRequest()
        {
        }

        public PackageProcessorRequest(Package package, PackageDestination destination)
        {
            this._package = package;
            this._destination = destination;
        }

        public Melbevia.Connect.Messages.MessageBase SystemMessage
        {
            get { return this._systemMessage; }
            set { this._systemMessage = value; }
        }

        public Package Package
        {
            get { return this._package; }
            set { this._package = value; }
        }

        public PackageDestination Destination
        {
            get { return this._destination; }
            set { this._destination = value; }
        }

        public IProtocolProvider ProtocolProvider
        {
            get
            {
                return this._protocolProvider;
            }
            set
            {
                this._protocolProvider = value ;
            }
        }

        public RemoteSessionSettings SessionSettings
        {
            get
            {
                return this._sessionSettings;
            }
            set
            {
                this._sessionSettings = value ;
            }
        }

        public bool IsRetryRequest
        {
            get { return this._isRetryRequest; }
            set { this._isRetryRequest = value; }
        }

        public int RetryCount
        {
            get { return this._retryCount; }
            set { this._retryCount = value; }
        }

        public int InitialRetryCount
        {
            get { return this._initialRetryCount; }
            set { this._initialRetryCount = value; }
        }
    }
}
