/*
 * Contract a transport plugin implements to talk to a remote host. A caller opens a session with
 * InitiateSession, passing the sender id, destination name and address in RemoteSessionSettings.
 * It then exchanges small messages with SendMessage and GetMessage and whole files with SendFile
 * and GetFile, and closes the session with EndSession. Each transfer takes a request object and
 * returns a response object, while the session calls return Boolean success. Providers are
 * disposable, so whoever creates one also owns its release.
 */
using System;
using System.ServiceModel;
using Melbevia.Platform;

namespace Melbevia.Connect
{
    /// <summary>
    /// SendFile takes a SendFileRequest carrying package id, file name, lengths, MD5 hash and
    /// compression and encryption flags; GetMessage returns a GetMessageResponse holding the
    /// package, status and encryption flag.
    /// </summary>
    public interface IProtocolProvider : IDisposable
    {
      /// <summary>
      /// Initiates a session with the remote Melbevia Connect host at the specified address
      /// </summary>
      /// <param name="sessionSettings">Session settings (sender id, destination name, and destination address)</param>
      /// <returns>True if the session started, false otherwise</returns>
      Boolean InitiateSession(RemoteSessionSettings sessionSettings);

      /// <summary>
      /// Sends a single small message (often about .5 MB max) to the remote Melbevia Connect 
      /// host
      /// </summary>
      /// <param name="request">Message to be sent</param>
      /// <returns>True if the message was successfully sent, false otherwise</returns>
      SendMessageResponse SendMessage(SendMessageRequest request);

      /// <summary>
      /// Retrieves a small message (often less than .5 Mb) from the remote Melbevia Connect host
      /// </summary>
      /// <param name="request">Retrieve request</param>
      /// <returns>Retrieved message within the response</returns>
      GetMessageResponse GetMessage(GetMessageRequest request);

      /// <summary>
      /// Sends a file to the remote Melbevia Connect host
      /// </summary>
      /// <param name="request">File stream along with the meta data of the file being sent</param>
      /// <returns>Send response indicanting if the send request was successful and if so, 
      /// what was the MD5 Hash of the file on the remote machine prior to its serialization</returns>
      SendFileResponse SendFile(SendFileRequest request);

      /// <summary>
      /// Gets a file from the remote Melbevia Connect host
      /// </summary>
      /// <param name="request">File identification data (such as file name and session id)</param>
      /// <returns>Retrieved file stream and the meta-data</returns>
      GetFileResponse GetFile(GetFileRequest request);

      /// <summary>
      /// Ends the previously initiated session (See <see cref="InitiateSession"/>)
      /// </summary>
      /// <returns>True if the session was ended</returns>
      Boolean EndSession();
    }
}
