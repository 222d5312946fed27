/*
 * Supplies the credentials a destination is contacted with and encrypts and decrypts payloads
 * and file chunks with a session's keys.
 */
using System;

namespace Melbevia.Connect.Security
{
    public interface ISecurityProvider : IDisposable
    {
        SenderCredentials GetSenderCredentials(PackageDestination destination);

        string Encrypt(SessionInfo sessionInfo, string data);

        byte[] Encrypt(SessionInfo sessionInfo, byte[] data);

        string Decrypt(SessionInfo sessionInfo, string data);

        byte[] Decrypt(SessionInfo sessionInfo, byte[] data);
    }
}
