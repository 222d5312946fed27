using System;
using System.IO;
using System.Security.Cryptography;

namespace Melbevia.Retail.CounterPointCore.Platform.Utility
{
    /// <summary>
    /// MD5 hashes used to tell whether a monitored file's contents have changed
    /// </summary>
    public static class MD5Helper
    {
        /// <summary>
        /// Gets the MD5 hash of a file's contents as a hexadecimal string
        /// </summary>
        /// <param name="fileName">Full path and filename of the file to hash.</param>
        /// <returns>The hash.</returns>
        public static string GetMD5HashForFile(string fileName)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(fileName))
            {
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty);
            }
        }
    }
}
