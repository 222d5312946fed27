using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;

namespace Melbevia.Connect.Persistence
{
    /// <summary>
    /// Where package payload files live (the Inbound, Outbound and Temporary
    /// folders of the local options) and the file work done on them.
    /// </summary>
    public static class FilePersistenceUtilities
    {
        #region Paths

        /// <summary>
        /// File that holds the message payload of a received package.
        /// </summary>
        public static string GetInboundPackageMessagePath(Package package)
        {
            return Path.Combine(GetInboundFolder(package.SenderId), package.PackageId + ".msg");
        }

        /// <summary>
        /// File that holds the message payload of a dispatched package.
        /// </summary>
        public static string GetOutboundPackageMessagePath(Package package)
        {
            return Path.Combine(OutboundFolder, package.PackageId + ".msg");
        }

        /// <summary>
        /// Where a file received from a destination is stored.
        /// </summary>
        public static string GetInboundPackageFilePath(string destinationName, Guid packageId, string fileName)
        {
            return Path.Combine(GetInboundFolder(destinationName), fileName);
        }

        /// <summary>
        /// Full path of an outbound payload file: the path as given when the file is there, else under the Outbound folder.
        /// </summary>
        public static string GetOutboundPackageFilePath(string filePath)
        {
            return File.Exists(filePath) ? Path.GetFullPath(filePath) : GetFixedPathFromRelativeOutboundFilePath(filePath);
        }

        /// <summary>
        /// Path of an outbound payload file relative to the Outbound folder; a file outside it gives its name.
        /// </summary>
        public static string GetOutboundPackageRelativeFilePath(string filePath)
        {
            string outboundFolder = OutboundFolder + Path.DirectorySeparatorChar;
            string fullPath = GetOutboundPackageFilePath(filePath);

            if (fullPath.StartsWith(outboundFolder, StringComparison.OrdinalIgnoreCase))
            {
                return fullPath.Substring(outboundFolder.Length);
            }

            return Path.GetFileName(fullPath);
        }

        public static string GetFixedPathFromRelativeOutboundFilePath(string relativeFilePath)
        {
            return Path.Combine(OutboundFolder, relativeFilePath);
        }

        /// <summary>
        /// Work file for a compressed download.
        /// </summary>
        public static string GetInboundCompressedPath(string filePath)
        {
            return GetTemporaryPath(filePath) + ".gz";
        }

        /// <summary>
        /// Work file for a compressed upload.
        /// </summary>
        public static string GetOutboundCompressedPath(string filePath)
        {
            return GetTemporaryPath(filePath) + ".out.gz";
        }

        public static string GetTemporaryPath(string filePath)
        {
            return Path.Combine(LocalOptions.FullTemporaryPath, Path.GetFileName(filePath));
        }

        #endregion

        #region File operations

        /// <summary>
        /// MD5 of the stream from its current position to its end, as Base64.
        /// </summary>
        public static string GetMd5Hash(Stream stream)
        {
            using (MD5 md5 = MD5.Create())
            {
                return Convert.ToBase64String(md5.ComputeHash(stream));
            }
        }

        public static string GetMd5Hash(string filePath)
        {
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                return GetMd5Hash(stream);
            }
        }

        public static long GetFileLength(string filePath)
        {
            return new FileInfo(filePath).Length;
        }

        /// <summary>
        /// Gzips sourcePath into destinationPath and returns the compressed length.
        /// </summary>
        public static long CompressFile(string sourcePath, string destinationPath)
        {
            using (FileStream source = new FileStream(sourcePath, FileMode.Open, FileAccess.Read))
            using (FileStream destination = new FileStream(destinationPath, FileMode.Create, FileAccess.Write))
            using (GZipStream zip = new GZipStream(destination, CompressionMode.Compress))
            {
                source.CopyTo(zip);
            }

            return GetFileLength(destinationPath);
        }

        /// <summary>
        /// Unzips the gzip file sourcePath into destinationPath.
        /// </summary>
        public static void UncompressFile(string destinationPath, string sourcePath)
        {
            using (FileStream source = new FileStream(sourcePath, FileMode.Open, FileAccess.Read))
            using (GZipStream zip = new GZipStream(source, CompressionMode.Decompress))
            using (FileStream destination = new FileStream(destinationPath, FileMode.Create, FileAccess.Write))
            {
                zip.CopyTo(destination);
            }
        }

        /// <summary>
        /// Moves a file, creating the target folder; an existing target is replaced when overwrite is set.
        /// </summary>
        public static void RenameFile(string sourcePath, string destinationPath, bool overwrite)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(destinationPath)));

            if (overwrite && File.Exists(destinationPath))
            {
                File.Delete(destinationPath);
            }

            File.Move(sourcePath, destinationPath);
        }

        #endregion

        #region Helpers

        private static LocalConfigurationOptions LocalOptions
        {
            get
            {
                IConfigurationPersistence configPersist = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();

                using (IPersistenceContext context = ProviderFactory.Instance.CreateProvider<IPersistenceContext>())
                {
                    return configPersist.GetLocalOptions(context);
                }
            }
        }

        private static string OutboundFolder
        {
            get { return Path.GetFullPath(LocalOptions.OutboundPackagePath); }
        }

        /// <summary>
        /// The Inbound folder, or the sender's folder in it when InboundFoldersBySender is set; created if missing.
        /// </summary>
        private static string GetInboundFolder(string senderId)
        {
            LocalConfigurationOptions options = LocalOptions;
            string folder = Path.GetFullPath(options.InboundPackagePath);

            if (options.InboundFoldersBySender && !String.IsNullOrEmpty(senderId))
            {
                folder = Path.Combine(folder, senderId);
            }

            Directory.CreateDirectory(folder);

            return folder;
        }

        #endregion
    }
}
