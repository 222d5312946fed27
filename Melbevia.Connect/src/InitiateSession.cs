/*
 * Defines the request and response for opening a session: the request carries sender credentials,
 * and the response returns a session id, a version, an optional message and session information.
 * The response defaults apply only to instances created with new, because DataContractSerializer
 * does not run field initializers when it reads a message.
 */
using System;
using System.Runtime.Serialization;
using Melbevia.Connect.Security;

namespace Melbevia.Connect
{
    /// <summary>
    /// Represents a request to start a new session with melbevia connect.
    /// </summary>
    [Serializable]
    [DataContract]
    public class InitiateSessionRequest
    {
        /// <summary>
        /// Has no initializer, so Credentials is null until set, even though the member is required
        /// on the wire.
        /// </summary>
        SenderCredentials _credentials;

        [DataMember(IsRequired=true)]
        public SenderCredentials Credentials
        {
            get { return _credentials; }
            set { _credentials = value; }
        }
    }

    /// <summary>
    /// Represents the outcome of a request to start a new session
    /// with melbevia connect.
    /// </summary>
    [Serializable]
    [DataContract]
    public class InitiateSessionResponse
    {
        string _sessionId = String.Empty;

        string _message = String.Empty;

        Version _version = new Version(1,0,0,0);

        SessionInfo _sessionInfo = new SessionInfo();

        [DataMember(IsRequired=true)]
        public string SessionId
        {
            get { return _sessionId; }
            set { _sessionId = value; }
        }

        [DataMember(IsRequired=true)]
        public Version Version
        {
            get { return _version; }
            set { _version = value; }
        }

        /// <summary>
        /// Left out of the message only when null; the string.Empty default is still sent.
        /// </summary>
        [DataMember(EmitDefaultValue=false)]
        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        [DataMember(IsRequired=true)]
        public SessionInfo SessionInfo
        {
            get { return _sessionInfo; }
            set { _sessionInfo = value; }
        }
    }
}
