/*
 * Applies an update zip to a temporary Base/Bin/SampleServiceApp folder and checks the updater's
 * refusal of downloads whose MD5 does not match. The constructor seeds version "v1" files for each
 * test and Dispose deletes the whole base folder. MakeZip builds the package, with a manifest that
 * keeps Keep.config and lists Old.dll as obsolete. UpdatePackageManager is driven through extract,
 * access check, copy, obsolete delete and cleanup, in that order. The download check calls a
 * private UpdaterServiceModule method by reflection, after its log and context fields are filled
 * in by hand.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Melbevia.Retail.IntegrationAgent.Management;
using Melbevia.Retail.IntegrationAgent.Runtime;
using Melbevia.Retail.IntegrationAgent.Updater;
using Melbevia.Retail.IntegrationAgent.Platform;
using Xunit;

namespace Updater.Tests
{
    /// <summary>
    /// An update package applied to a temporary Base/Bin/&lt;App&gt; layout, as UpdatePackageHandler applies it
    /// once the app is stopped and unloaded; and the updater's MD5 check of a downloaded package.
    /// </summary>
    public class UpdatePackageTests : IDisposable
    {
        /// <summary>
        /// Keep.config is marked not to replace an existing copy, and the obsolete file is named by
        /// its path relative to the base folder.
        /// </summary>
        private const string Manifest =
            "<UpdatePackage ServiceApplicationName=\"SampleServiceApp\"><Files><File Name=\"Keep.config\" ReplaceExisting=\"false\"/></Files>" +
            "<ObsoleteFiles><ObsoleteFile Name=\"Bin/SampleServiceApp/Old.dll\"/></ObsoleteFiles></UpdatePackage>";

        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own GUID-named base
        /// folder.
        /// </summary>
        private readonly string _base = Path.Combine(Path.GetTempPath(), "Updater.Tests." + Guid.NewGuid().ToString("N"));
        private readonly string _appDir;

        public UpdatePackageTests()
        {
            _appDir = Path.Combine(_base, "Bin", "SampleServiceApp");
            Directory.CreateDirectory(_appDir);
            File.WriteAllText(Path.Combine(_appDir, "SampleServiceApp.dll"), "v1");
            File.WriteAllText(Path.Combine(_appDir, "Old.dll"), "v1");
            File.WriteAllText(Path.Combine(_appDir, "Keep.config"), "v1");
        }

        public void Dispose()
        {
            Directory.Delete(_base, true);
        }

        /// <summary>
        /// With no entries given, it writes the manifest plus a "v2" app dll and Keep.config. The
        /// zip path is fixed, so a second call in one test overwrites the first zip.
        /// </summary>
        private string MakeZip(params Tuple<string, string>[] entries)
        {
            string zipPath = Path.Combine(_base, "SampleServiceApp_2.0.zip");
            using (var zip = new ZipOutputStream(File.Create(zipPath)))
            {
                foreach (var entry in entries.Length > 0 ? entries : new[] { Tuple.Create("Manifest.xml", Manifest), Tuple.Create("Bin/SampleServiceApp/SampleServiceApp.dll", "v2"), Tuple.Create("Bin/SampleServiceApp/Keep.config", "v2") })
                {
                    zip.PutNextEntry(new ZipEntry(entry.Item1));
                    byte[] bytes = Encoding.UTF8.GetBytes(entry.Item2);
                    zip.Write(bytes, 0, bytes.Length);
                }
            }
            return zipPath;
        }

        [Fact]
        public void AppliesAnUpdatePackageToTheAppFolder()
        {
            var dirConfig = new DirectoryConfig { BinDirectory = Path.Combine(_base, "Bin") };
            var manager = new UpdatePackageManager(MakeZip(), dirConfig, new FileHelper(), new DirectoryHelper());

            // The steps run in this order: extract, check that the targets can be written, copy,
            // delete obsolete files, then clean up.
            manager.ExtractUpdateFiles();
            Assert.True(manager.CheckDestinationFileAccess());
            manager.CopyNewFiles();
            manager.DeleteObsoleteFiles();
            manager.Cleanup();

            Assert.Equal("SampleServiceApp", manager.ServiceAppName);
            Assert.Equal(_appDir, manager.GetTargetDir());
            // The dll is replaced, while Keep.config keeps "v1" because of
            // ReplaceExisting="false"; Old.dll is removed and no extraction folder is left under
            // the base.
            Assert.Equal("v2", File.ReadAllText(Path.Combine(_appDir, "SampleServiceApp.dll")));
            Assert.Equal("v1", File.ReadAllText(Path.Combine(_appDir, "Keep.config")));
            Assert.False(File.Exists(Path.Combine(_appDir, "Old.dll")));
            Assert.False(Directory.Exists(Path.Combine(_base, "Temp", "Updates", "SampleServiceApp")));
        }

        [Fact]
        public void AnEntryThatCannotBeExtractedFailsTheUpdate()
        {
            // "Sub" is written as a file first, so the folder that "Sub/New.dll" needs cannot be made
            string zipPath = MakeZip(Tuple.Create("Manifest.xml", Manifest), Tuple.Create("Bin/SampleServiceApp/Sub", "x"), Tuple.Create("Bin/SampleServiceApp/Sub/New.dll", "v2"));
            var dirConfig = new DirectoryConfig { BinDirectory = Path.Combine(_base, "Bin") };
            var manager = new UpdatePackageManager(zipPath, dirConfig, new FileHelper(), new DirectoryHelper());

            // ThrowsAny also accepts subclasses of IOException, whichever one the blocked folder
            // raises.
            Assert.ThrowsAny<IOException>(() => manager.ExtractUpdateFiles());
        }

        [Fact]
        public void RefusesADownloadWhoseChecksumDoesNotMatch()
        {
            string zipPath = MakeZip();
            string downloadPath = Path.Combine(_base, "downloaded.zip");
            // DownloadUpgradePackage is private and instance-level, so it is reached through
            // reflection.
            MethodInfo download = typeof(UpdaterServiceModule).GetMethod("DownloadUpgradePackage", BindingFlags.Instance | BindingFlags.NonPublic);

            var module = new UpdaterServiceModule();
            var context = new ServiceModuleInstance(null, "default");
            // The module is not started by a host here, so a logger and module context are put
            // into its private fields by hand before the call.
            typeof(ServiceModuleInstance).GetField("_serviceModuleLog", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(context, new RetailLogger(log4net.LogManager.GetLogger("Updater")));
            typeof(UpdaterServiceModule).GetField("_serviceModuleContext", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(module, context);

            // The local zip is passed as a file URI, together with a checksum that does not match
            // the zip's MD5.
            bool accepted = (bool)download.Invoke(module, new object[] { new Uri(zipPath).AbsoluteUri, downloadPath, "00000000000000000000000000000000" });

            Assert.False(accepted);
            // A refused download leaves no file at the target path.
            Assert.False(File.Exists(downloadPath));
            // nor one that comes without a checksum
            Assert.False((bool)download.Invoke(module, new object[] { new Uri(zipPath).AbsoluteUri, downloadPath, "" }));
            Assert.False(File.Exists(downloadPath));
        }
    }
}
