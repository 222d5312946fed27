/*
 * Reads an update package's XML manifest and turns its root attributes and child lists into values
 * the updater can use. An instance is built either from a directory, where Manifest.xml is loaded
 * from disk, or through Load from an XDocument already in memory. Both paths apply the same
 * attribute rules, so the same XML gives the same property values. The query methods then read the
 * stored document again on each call and never modify it. RootDir is assigned by neither path.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using Melbevia.Retail.IntegrationAgent.Platform;

namespace Melbevia.Retail.IntegrationAgent.Updater
{
    /// <summary>
    /// Class responsible for processing an update package's manifest - 
    /// typically named "Manifest.xml"
    /// </summary>
    internal class UpdatePackageManifest
    {

        #region Static Strings

        public static readonly string ManifestFileName = "Manifest.xml";
        public static readonly string ServiceApplicationNameAttr = "ServiceApplicationName";
        public static readonly string ManifestIdAttr = "ManifestId";
        public static readonly string InstallDirAttr = "InstallDir";

        #endregion

        #region Private Members

        /// <summary>
        /// Static, so it is shared by all instances; the Log property creates it on first use.
        /// </summary>
        private static ILogger _logger;
        internal bool _suppressHash = false;

        #endregion

        #region Public Properties

        /// <summary>
        /// Every query method reads this, and the parameterless constructor leaves it null until
        /// Load assigns it.
        /// </summary>
        public XDocument ManifestDocument { get; private set; }
        public string ServiceAppName { get; private set; }
        /// <summary>
        /// Empty string, not null, when the root has no InstallDir attribute.
        /// </summary>
        public string InstallDir { get; private set; }
        public string RootDir { get; set; }

        #endregion

        #region CTORs

        /// <summary>
        /// Leaves every property unset; Load uses it and fills them in afterwards.
        /// </summary>
        public UpdatePackageManifest()
        {

        }

        /// <summary>
        /// ServiceApplicationName is required, because reading Value on a missing attribute throws
        /// NullReferenceException, while a missing InstallDir gives an empty string. A missing file
        /// or malformed XML surfaces as the exception thrown by XDocument.Load.
        /// </summary>
        public UpdatePackageManifest(string directoryName)
        {

            ManifestDocument = XDocument.Load(Path.Combine(directoryName, ManifestFileName));
            ServiceAppName = ManifestDocument.Root.Attribute(ServiceApplicationNameAttr).Value;
            InstallDir = ManifestDocument.Root.Attribute(InstallDirAttr) != null ? (string)ManifestDocument.Root.Attribute(InstallDirAttr) : string.Empty;
            
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Applies the same reading rules as the directory constructor to an already parsed
        /// document, keeping a reference to the document passed in.
        /// </summary>
        public static UpdatePackageManifest Load(XDocument manifestDoc)
        {
            UpdatePackageManifest manifest = new UpdatePackageManifest();
            manifest.ManifestDocument = manifestDoc;
            manifest.ServiceAppName = manifestDoc.Root.Attribute(ServiceApplicationNameAttr).Value;
            manifest.InstallDir = manifestDoc.Root.Attribute(InstallDirAttr) != null ? (string)manifestDoc.Root.Attribute(InstallDirAttr) : string.Empty;
            return manifest;
        }

        /// <summary>
        /// Returns null rather than an empty array when there is no Files element or it has no File
        /// children. Missing attributes get defaults: Name, Directory and Hash become empty
        /// strings, ReadOnly false and ReplaceExisting true. For example, a File with only Name
        /// a.dll and ReadOnly true yields a.dll, empty Directory, ReadOnly true, ReplaceExisting
        /// true and an empty Hash. The bool casts follow XML boolean rules, so a value such as yes
        /// throws FormatException.
        /// </summary>
        public AppFileInfo[] GetFiles()
        {
            AppFileInfo[] appFiles = null;

            if (ManifestDocument.Root.Element(FilesElem) != null && ManifestDocument.Root.Element(FilesElem).Elements(FileElem).Count() > 0)
            {

                appFiles = (from o in ManifestDocument.Root.Element(FilesElem).Elements(FileElem)
                            select new AppFileInfo()
                            {
                                Name = o.Attribute(NameAttr) != null ? (string)o.Attribute(NameAttr) : string.Empty,
                                Directory = o.Attribute(DirectoryAttr) != null ? (string)o.Attribute(DirectoryAttr) : string.Empty,
                                ReadOnly = o.Attribute(ReadOnlyAttr) != null ? (bool)o.Attribute(ReadOnlyAttr) : false,
                                ReplaceExisting = o.Attribute(ReplaceExistingAttr) != null ? (bool)o.Attribute(ReplaceExistingAttr) : true,
                                FileHash = o.Attribute(HashAttr) != null ? (string)o.Attribute(HashAttr) : string.Empty
                            }).ToArray();
            }
            return appFiles;
        }

        /// <summary>
        /// Matches the Name attribute ignoring case, so a.DLL finds a.dll, and returns null when
        /// nothing matches. SingleOrDefault throws InvalidOperationException if two File elements
        /// share a name, and a File without a Name attribute throws NullReferenceException during
        /// the search.
        /// </summary>
        public AppFileInfo GetFile(string fileName)
        {
            AppFileInfo fileInfo = null;

            if (ManifestDocument.Root.Element(FilesElem) != null && ManifestDocument.Root.Element(FilesElem).Elements(FileElem).Count() > 0)
            {
                XElement fileElem = (from x in ManifestDocument.Root.Element(FilesElem).Elements(FileElem)
                                     where x.Attribute(NameAttr).Value.Equals(fileName, StringComparison.OrdinalIgnoreCase)
                                     select x).SingleOrDefault();

                if (fileElem != null)
                {
                    fileInfo = new AppFileInfo()
                    {
                        Name = fileElem.Attribute(NameAttr) != null ? (string)fileElem.Attribute(NameAttr) : string.Empty,
                        Directory = fileElem.Attribute(DirectoryAttr) != null ? (string)fileElem.Attribute(DirectoryAttr) : string.Empty,
                        ReadOnly = fileElem.Attribute(ReadOnlyAttr) != null ? (bool)fileElem.Attribute(ReadOnlyAttr) : false,
                        ReplaceExisting = fileElem.Attribute(ReplaceExistingAttr) != null ? (bool)fileElem.Attribute(ReplaceExistingAttr) : true,
                        FileHash = fileElem.Attribute(HashAttr) != null ? (string)fileElem.Attribute(HashAttr) : string.Empty
                    };
                }
            }

            return fileInfo;
        }

        /// <summary>
        /// Collects the Name of each ObsoleteFile under ObsoleteFiles, or returns null when that
        /// list is absent or empty; an entry without Name throws NullReferenceException.
        /// </summary>
        public string[] GetObsoleteFiles()
        {
            string[] obsoleteFileNames = null;

            if (ManifestDocument.Root.Element(ObsoleteFilesElem) != null && ManifestDocument.Root.Element(ObsoleteFilesElem).Elements(ObsoleteFileElem).Count() > 0)
            {
                obsoleteFileNames = (from o in ManifestDocument.Root.Element(ObsoleteFilesElem).Elements(ObsoleteFileElem)
                                     select o.Attribute(NameAttr).Value).ToArray();
            }

            return obsoleteFileNames;
        }

        /// <summary>
        /// Follows the same pattern for ObsoleteDirectory entries under ObsoleteDirectories, and
        /// also returns null when there are none.
        /// </summary>
        public string[] GetObsoleteDirectories()
        {
            string[] obsoleteDirectories = null;

            if (ManifestDocument.Root.Element(ObsoleteDirectoriesElem) != null && ManifestDocument.Root.Element(ObsoleteDirectoriesElem).Elements(ObsoleteDirectoryElem).Count() > 0)
            {
                obsoleteDirectories = (from o in ManifestDocument.Root.Element(ObsoleteDirectoriesElem).Elements(ObsoleteDirectoryElem)
                                       select o.Attribute(NameAttr).Value).ToArray();
            }

            return obsoleteDirectories;
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// Asks LoggingFactory for a logger the first time it is read, then reuses it.
        /// </summary>
        private static ILogger Log
        {
            get
            {
                if (_logger == null)
                {
                    _logger = LoggingFactory.GetLogger();
                }

                return _logger;
            }
        }

        #endregion

        #region Elements and Attributes
        /// <summary>
        /// Element and attribute names are matched case-sensitively, as XML names are; GetFile's
        /// ignore-case comparison applies only to Name values.
        /// </summary>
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
        #endregion
    }

}
