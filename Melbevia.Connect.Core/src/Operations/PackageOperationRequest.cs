/*
 * An operation request that also carries a package and a system message, both plain settable
 * properties that stay null until assigned; the constructor passes only the request type to the
 * base class.
 */
using System;


namespace Melbevia.Connect.Core.Operations
{
    [Serializable()]
    public class PackageOperationRequest : OperationRequest
    {
        private Package _package;
        private Melbevia.Connect.Messages.MessageBase _systemMessage;

        public PackageOperationRequest(OperationRequestType requestType)
            : base(requestType)
        {
        }

        public Package Package
        {
            get { return _package; }
            set { _package = value; }
        }

        public Melbevia.Connect.Messages.MessageBase SystemMessage
        {
            get { return _systemMessage; }
            set { _systemMessage = value; }
        }
    }
}
