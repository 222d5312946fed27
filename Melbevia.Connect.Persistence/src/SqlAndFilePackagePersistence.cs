/*
 * Keeps non-XML package payloads in files rather than passing them to the SqlPackagePersistence
 * base. Receive and dispatch write a non-empty payload to an inbound or outbound path, record its
 * full path on the package and clear Payload. XML or empty payloads go to the base instead.
 * Populating reads the file named by PayloadPath back into Payload.
 */
using System.IO;

namespace Melbevia.Connect.Persistence{
    public class SqlAndFilePackagePersistence : SqlPackagePersistence
    {
        protected override string ReceivePackagePayload(Package package)
        {
            if (package.PayloadTypeId == PayloadType.Xml)
                return base.ReceivePackagePayload(package);

            if (string.IsNullOrEmpty(package.Payload)) // no data exists
                return base.ReceivePackagePayload(package);


            string filePath = FilePersistenceUtilities.GetInboundPackageMessagePath(package);

            // Passing false overwrites any file already at this path rather than appending to it.
            using (var writer = new StreamWriter(filePath, false))
            {
                writer.Write(package.Payload);
                writer.Flush();
            }

            package.PayloadPath = Path.GetFullPath(filePath);
            package.Payload = null;

            // This returns null because Payload was just cleared; the content now lives only in
            // the file at PayloadPath.
            return package.Payload;
        }

        protected override string DispatchPackagePayload(Package package)
        {
            if (package.PayloadTypeId == PayloadType.Xml)
                return base.DispatchPackagePayload(package);

            if (string.IsNullOrEmpty(package.Payload)) // no data exists
                return base.DispatchPackagePayload(package);

            string filePath = FilePersistenceUtilities.GetOutboundPackageMessagePath(package);

            using (var writer = new StreamWriter(filePath, false))
            {
                writer.Write(package.Payload);
                writer.Flush();
            }

            package.PayloadPath = Path.GetFullPath(filePath);
            package.Payload = null;

            // As on receive, this returns null and leaves the text only in the outbound file.
            return package.Payload;
        }

        protected override void PopulatePackagePayload(Package package)
        {
            // XML payloads always go to the base class, even when PayloadPath is set.
            if (package.PayloadTypeId == PayloadType.Xml)
                base.PopulatePackagePayload(package);

            else if (string.IsNullOrEmpty(package.PayloadPath)) // No payload file path exists
                base.PopulatePackagePayload(package);

            else if (File.Exists(package.PayloadPath)) // File Exists
            {
                // This is reached only when the file exists; a path with no file behind it leaves
                // Payload unchanged.
                using (var sr = new StreamReader(package.PayloadPath))
                    package.Payload = sr.ReadToEnd();
            }

        }

    }

}
