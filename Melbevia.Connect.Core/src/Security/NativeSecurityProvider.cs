using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

using Melbevia.Connect.Security;

namespace Melbevia.Connect.Core.Security
{
	/// <summary>
	/// The sender's RSA key pair lives in the key container named by SessionInfo; its public
	/// key goes out with the credentials, the destination answers with session keys encrypted
	/// with it (SessionInfo.DecryptKeys), and payloads are encrypted with those session keys (AES).
	/// </summary>
	public class NativeSecurityProvider : ISecurityProvider
	{
		public SenderCredentials GetSenderCredentials(PackageDestination destination)
		{
			UserIdAndPasswordSenderCredentials credentials = new UserIdAndPasswordSenderCredentials();
			credentials.UserId = destination.ContactCredentials;
			credentials.Password = destination.ContactPassword;

			using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(new CspParameters { KeyContainerName = SessionInfo.KeyContainerName }))
			{
				credentials.PublicKey = rsa.ExportParameters(false);
			}

			return credentials;
		}

		public string Encrypt(SessionInfo sessionInfo, string data)
		{
			return Convert.ToBase64String(Encrypt(sessionInfo, Encoding.UTF8.GetBytes(data)));
		}

		public byte[] Encrypt(SessionInfo sessionInfo, byte[] data)
		{
			using (SymmetricAlgorithm aes = CreateAlgorithm(sessionInfo))
			using (ICryptoTransform transform = aes.CreateEncryptor())
			{
				return transform.TransformFinalBlock(data, 0, data.Length);
			}
		}

		public string Decrypt(SessionInfo sessionInfo, string data)
		{
			return Encoding.UTF8.GetString(Decrypt(sessionInfo, Convert.FromBase64String(data)));
		}

		public byte[] Decrypt(SessionInfo sessionInfo, byte[] data)
		{
			using (SymmetricAlgorithm aes = CreateAlgorithm(sessionInfo))
			using (ICryptoTransform transform = aes.CreateDecryptor())
			{
				return transform.TransformFinalBlock(data, 0, data.Length);
			}
		}

		public void Dispose()
		{
		}

		private static SymmetricAlgorithm CreateAlgorithm(SessionInfo sessionInfo)
		{
			RijndaelManaged aes = new RijndaelManaged();
			aes.Mode = CipherMode.CBC;
			aes.Padding = PaddingMode.PKCS7;
			aes.Key = sessionInfo.Key;
			aes.IV = sessionInfo.IV;
			return aes;
		}
	}
}
