/*
 * Turns strings into uppercase hex DES ciphertext and back, with UTF-8 for the text bytes and one
 * fixed key and IV held in static fields, so Decrypt reverses only text produced by Encrypt with
 * that same key and IV.
 */
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Melbevia.Platform.Security
{
    public class Encryption
    {
        private static readonly byte[] _desKey = new byte[] { 0x01, 0x23, 0x45, 0x67, 0x89, 0xAB, 0xCD, 0xEF };
        private static readonly byte[] _desIV = new byte[] { 0xFE, 0xDC, 0xBA, 0x98, 0x76, 0x54, 0x32, 0x10 };
        /// <summary>
        /// Shared by both methods, which each create a fresh transform from it on every call.
        /// </summary>
        private static readonly DES _des = new DESCryptoServiceProvider();

        public static string Encrypt(string clear)
        {
            MemoryStream outputBuffer = new MemoryStream();

            CryptoStream stream = new CryptoStream(
                outputBuffer,
                _des.CreateEncryptor(_desKey, _desIV),
                CryptoStreamMode.Write);

            byte[] inputBuffer = Encoding.UTF8.GetBytes(clear);
            stream.Write(inputBuffer, 0, inputBuffer.Length);

            stream.Flush();
            // Close writes the final padded block, so the buffer is read only afterwards; a
            // nine-byte input yields sixteen bytes, which is 32 hex digits.
            stream.Close();

            return (BytesToHex(outputBuffer.ToArray()));
        }

        public static string Decrypt(string crypted)
        {
            MemoryStream outputBuffer = new MemoryStream();

            CryptoStream stream = new CryptoStream(
                outputBuffer,
                _des.CreateDecryptor(_desKey, _desIV),
                CryptoStreamMode.Write);

            byte[] inputBuffer = HexToBytes(crypted);
            stream.Write(inputBuffer, 0, inputBuffer.Length);

            stream.Flush();
            stream.Close();

            return (Encoding.UTF8.GetString(outputBuffer.ToArray()));
        }

        public static string BytesToHex(byte[] bytes)
        {
            StringBuilder builder = new StringBuilder();
            foreach (byte b in bytes)
            {
                // Two uppercase digits per byte, so 10 becomes 0A.
                builder.AppendFormat("{0:X2}", b);
            }
            return (builder.ToString());
        }

        public static byte[] HexToBytes(string str)
        {
            // An odd-length string drops its last character: "A1F" gives one byte, 0xA1.
            byte[] bytes = new byte[str.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = byte.Parse(str.Substring(i * 2, 2), NumberStyles.AllowHexSpecifier);
            }
            return (bytes);
        }
    }
}
