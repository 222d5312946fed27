/*
 * Copies everything from one stream into another in 4096-byte chunks, taking either a caller's
 * open stream or a file opened for shared reading. Both public overloads end in the private buffer
 * loop.
 */
using System.IO;

namespace Melbevia.Retail.IntegrationAgent.Updater
{
    public static class StreamHelper
    {
        /// <summary>
        /// Copies streams using standard approach
        /// </summary>
        /// <param name="destinationStream"></param>
        /// <param name="sourceStream"></param>
        public static void Copy(Stream destinationStream, Stream sourceStream)
        {
            byte[] buffer = new byte[4096];
            Copy(destinationStream, sourceStream, buffer);
        }

        /// <summary>
        /// Copies the specified file to the stream.
        /// </summary>
        /// <param name="destinationStream"></param>
        /// <param name="fileName"></param>
        public static void Copy(Stream destinationStream, string fileName)
        {
            // FileShare.Read lets other readers keep the file open during the copy; the finally
            // block closes only this source stream, and the destination stays open for the caller.
            Stream sourceStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);

            try
            {
                Copy(destinationStream, sourceStream);
            }
            finally
            {
                sourceStream.Close();
                sourceStream.Dispose();
            }
        }

        private static void Copy(Stream destinationStream, Stream sourceStream, byte[] buffer)
        {
            int bytesRead = 0;

            // Read returns 0 only at end of stream, and each write uses bytesRead, so a 10000-byte
            // source is written as 4096, 4096 and 1808 bytes, starting from each stream's current
            // position.
            while ((bytesRead = sourceStream.Read(buffer, 0, buffer.Length)) > 0)
                destinationStream.Write(buffer, 0, bytesRead);
        }
    }
}
