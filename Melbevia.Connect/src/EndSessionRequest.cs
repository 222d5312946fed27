/*
 * Asks the remote host to close the session with the given id.
 */
using System;
using System.Runtime.Serialization;

namespace Melbevia.Connect
{
    [Serializable]
    [DataContract]
    public class EndSessionRequest
    {
        private string _sessionId = string.Empty;

        [DataMember(IsRequired = true)]
        public string SessionId
        {
            get { return this._sessionId; }
            set { this._sessionId = value; }
        }
    }
}
