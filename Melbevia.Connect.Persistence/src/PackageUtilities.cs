using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Melbevia.Connect.Persistence
{
    /// <summary>
    /// Compression of message payloads: gzip of the UTF-8 text, carried as Base64.
    /// </summary>
    public static class PackageUtilities
    {
        /// <summary>
        /// Payloads shorter than this are sent as they are.
        /// </summary>
        public const int MinimumCompressionStringLength = 1024;

        public static string CompressString(string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);

            using (MemoryStream output = new MemoryStream())
            {
                using (GZipStream zip = new GZipStream(output, CompressionMode.Compress))
                {
                    zip.Write(data, 0, data.Length);
                }

                return Convert.ToBase64String(output.ToArray());
            }
        }

        public static string UncompressString(string compressedText)
        {
            using (MemoryStream input = new MemoryStream(Convert.FromBase64String(compressedText)))
            using (GZipStream zip = new GZipStream(input, CompressionMode.Decompress))
            using (StreamReader reader = new StreamReader(zip, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
