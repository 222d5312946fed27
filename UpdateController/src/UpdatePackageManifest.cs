/*
 * Reads an update manifest held as an XDocument and answers queries about it. Load takes the
 * service application name from a required root attribute and the install directory from an
 * optional one, defaulting to empty; the directory constructor instead loads Manifest.xml from
 * disk and takes the service name from the ManifestId attribute, leaving InstallDir null. The
 * query methods read the Files, ObsoleteFiles and ObsoleteDirectories sections of the root afresh
 * on each call, filling absent optional attributes with defaults.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml.Linq;
using Melbevia.Retail.IntegrationAgent.Platform;

namespace Melbevia.Retail.IntegrationAgent.Updater {
    internal class UpdatePackageManifest {
        public static readonly string ManifestFileName = "Manifest.xml";
        public static readonly string ServiceApplicationNameAttr = "ServiceApplicationName";
        public static readonly string ManifestIdAttr = "ManifestId";
        public static readonly string InstallDirAttr = "InstallDir";

        private static readonly string FilesElem = "Files";
        private static readonly string FileElem = "File";
        private static readonly string ObsoleteFilesElem = "ObsoleteFiles";
        private static readonly string ObsoleteFileElem = "ObsoleteFile";
        private static readonly string ObsoleteDirectoriesElem = "ObsoleteDirectories";
        private static readonly string ObsoleteDirectoryElem = "ObsoleteDirectory";

        private static readonly string NameAttr = "Name";
        private static readonly string DirectoryAttr = "Directory";
        private static readonly string ReadOnlyAttr = "ReadOnly";
        private static readonly string ReplaceExistingAttr = "ReplaceExisting";
        private static readonly string HashAttr = "Hash";

        internal bool _suppressHash = false;

        private static ILogger _logger;

        public XDocument ManifestDocument {
            get;
            private set;
        }

        public string ServiceAppName {
            get;
            private set;
        }

        public string InstallDir {
            get;
            private set;
        }

        public string RootDir { get; set; }

        public UpdatePackageManifest() {
        }

        public UpdatePackageManifest(string directoryName) {
            ManifestDocument = XDocument.Load(Path.Combine(directoryName, ManifestFileName));
            ServiceAppName = ManifestDocument.Root.Attribute(ManifestIdAttr).Value;
        }

        /// <summary>
        /// A root without ServiceApplicationName makes the Value access throw a
        /// NullReferenceException, so such a document cannot be loaded.
        /// </summary>
        public static UpdatePackageManifest Load(XDocument manifestDoc) {
            return new UpdatePackageManifest {
                ManifestDocument = manifestDoc,
                ServiceAppName = manifestDoc.Root.Attribute(ServiceApplicationNameAttr).Value,
                InstallDir = manifestDoc.Root.Attribute(InstallDirAttr) != null ? (string)manifestDoc.Root.Attribute(InstallDirAttr) : string.Empty,
            };
        }

        /// <summary>
        /// Returns null, not an empty array, when the Files section is missing or has no File
        /// elements. Missing attributes default to empty strings, ReadOnly false and
        /// ReplaceExisting true; a ReadOnly or ReplaceExisting value that is not a valid XML
        /// boolean such as "true" or "1" throws a FormatException.
        /// </summary>
        public AppFileInfo[] GetFiles() {
            AppFileInfo[] result = null;

            if ((ManifestDocument.Root.Element(FilesElem) != null) && (ManifestDocument.Root.Element(FilesElem).Elements(FileElem).Count() > 0)) {
                result = ManifestDocument.Root.Element(FilesElem).Elements(FileElem).Select(o => new AppFileInfo {
                    Name = o.Attribute(NameAttr) != null ? (string)o.Attribute(NameAttr) : string.Empty,
                    Directory = o.Attribute(DirectoryAttr) != null ? (string)o.Attribute(DirectoryAttr) : string.Empty,
                    ReadOnly = o.Attribute(ReadOnlyAttr) != null ? (bool)o.Attribute(ReadOnlyAttr) : false,
                    ReplaceExisting = o.Attribute(ReplaceExistingAttr) != null ? (bool)o.Attribute(ReplaceExistingAttr) : true,
                    FileHash = o.Attribute(HashAttr) != null ? (string)o.Attribute(HashAttr) : string.Empty,
                }).ToArray();
            }

            return result;
        }

        public AppFileInfo GetFile(string fileName) {
            AppFileInfo result = null;

            if ((ManifestDocument.Root.Element(FilesElem) != null) && (ManifestDocument.Root.Element(FilesElem).Elements(FileElem).Count() > 0)) {
                // Names compare ordinally ignoring case, so when two File entries differ only in
                // case, such as "App.dll" and "app.dll", looking up either name makes
                // SingleOrDefault throw an InvalidOperationException; a File element without a
                // Name attribute throws in the predicate for any lookup.
                XElement appFile = ManifestDocument.Root.Element(FilesElem).Elements(FileElem).SingleOrDefault(x => x.Attribute(NameAttr).Value.Equals(fileName, StringComparison.OrdinalIgnoreCase));

                // An unlisted name returns null, which UpdatePackage.GetAppFileInfo replaces with
                // default settings.
                if (appFile != null) {
                    result = new AppFileInfo {
                        Name = (appFile.Attribute(NameAttr) != null ? (string)appFile.Attribute(NameAttr) : string.Empty),
                        Directory = (appFile.Attribute(DirectoryAttr) != null ? (string)appFile.Attribute(DirectoryAttr) : string.Empty),
                        ReadOnly = (appFile.Attribute(ReadOnlyAttr) != null ? (bool)appFile.Attribute(ReadOnlyAttr) : false),
                        ReplaceExisting = (appFile.Attribute(ReplaceExistingAttr) != null ? (bool)appFile.Attribute(ReplaceExistingAttr) : true),
                        FileHash = (appFile.Attribute(HashAttr) != null ? (string)appFile.Attribute(HashAttr) : string.Empty)
                    };
                }
            }

            return result;
        }

        /// <summary>
        /// Yields each ObsoleteFile Name value as written, or null when the section is missing or
        /// empty; an entry without a Name attribute throws.
        /// </summary>
        public string[] GetObsoleteFiles() {
            string[] result = null;

            if ((ManifestDocument.Root.Element(ObsoleteFilesElem) != null) && (ManifestDocument.Root.Element(ObsoleteFilesElem).Elements(ObsoleteFileElem).Count() > 0)) {
                result = ManifestDocument.Root.Element(ObsoleteFilesElem).Elements(ObsoleteFileElem).Select(o => o.Attribute(NameAttr).Value).ToArray();
            }

            return result;
        }

        /// <summary>
        /// Same rules as GetObsoleteFiles, applied to ObsoleteDirectory entries.
        /// </summary>
        public string[] GetObsoleteDirectories() {
            string[] result = null;

            if ((ManifestDocument.Root.Element(ObsoleteDirectoriesElem) != null) && (ManifestDocument.Root.Element(ObsoleteDirectoriesElem).Elements(ObsoleteDirectoryElem).Count() > 0)) {
                result = ManifestDocument.Root.Element(ObsoleteDirectoriesElem).Elements(ObsoleteDirectoryElem).Select(o => o.Attribute(NameAttr).Value).ToArray();
            }

            return result;
        }

        /// <summary>
        /// Fetches the logger on first use and keeps it in a static field shared by all instances.
        /// </summary>
        private static ILogger Log {
            get {
                if (_logger == null) {
                    _logger = LoggingFactory.GetLogger();
                }

                return _logger;
            }
        }
    }
}
