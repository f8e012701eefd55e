/*
 * Tests the core license manager and file helpers against a product whose license folder is a
 * unique temp directory. TempFolderProduct supplies the settings read by CreateLicense,
 * SetNewLicense, ActivateNewLicense and the LicenseUtils and FileUtils checks. xUnit builds a new
 * LicenseCoreTests, and so a new product and folder name, for every test, and Dispose removes the
 * folder afterwards. Several tests create the folder only part-way through, so they can first
 * check behaviour while it is still missing.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using Welralix.License.Core;
using Welralix.License.Core.Utils;
using Xunit;
using LicenseException = Welralix.License.Core.LicenseException;

namespace Welralix.Tests
{
    [LicenseProvider(typeof(Manco.Licensing.LicenseProvider))]
    public class TempFolderProduct : ILicenseKeyProviderEx
    {
        /// <summary>
        /// A new GUID per instance gives each test its own folder name. The folder is not created
        /// here, so a test sees no folder until it creates one.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "wlx-lic-" + Guid.NewGuid().ToString("N"));
        public string GetLicensePath() { return Folder; }
        public string LicenseParameters { get { return "TEST"; } }
        public string LicenseKey { get { return "TEST"; } }
        /// <summary>
        /// SetNewLicense works on this file name. HasUserLicense looks for "license.lic" instead,
        /// as UserLicenseIsTheLicenseFileInTheProductFolder asserts.
        /// </summary>
        public string LicenseFileName { get { return "product.lic"; } }
        public bool BypassExpirationCheck { get { return false; } }
        public bool UseMachineKeyStore { get { return false; } }
        public bool EmbeddedOnly { get { return false; } }
        public bool BypassSignatureForEmbedded { get { return false; } }
        public int ServiceIndex { get { return 1; } }
        public int ProtectedStorage { get { return 0; } }
        public Assembly EmbeddedLicenseAssembly { get { return GetType().Assembly; } }
        public bool UseMachineProtectedStorage { get { return false; } }
    }

    public class LicenseCoreTests : IDisposable
    {
        private readonly TempFolderProduct product = new TempFolderProduct();

        public void Dispose()
        {
            // Guarded because tests that never create the folder leave nothing to delete. The
            // recursive delete also removes any license files the test wrote.
            if (Directory.Exists(product.Folder)) Directory.Delete(product.Folder, true);
        }

        [Fact]
        public void CreatedLicenseIsAnInvalidEvaluationOne()
        {
            var license = Welralix.License.Core.LicenseManager.CreateLicense(product);
            Assert.False(license.IsValid);
            Assert.True(license.IsEvaluation);
            Assert.False(string.IsNullOrEmpty(license.SystemInfo));
        }

        [Fact]
        public void SetNewLicenseRefusesAKeyAndRestoresTheEarlierFile()
        {
            Directory.CreateDirectory(product.Folder);
            string path = Path.Combine(product.Folder, product.LicenseFileName);
            File.WriteAllText(path, "old");
            var license = Welralix.License.Core.LicenseManager.CreateLicense(product);
            // Keeps the reference so Assert.Same can show that the failed call left the ref
            // argument unchanged.
            var before = license;

            Assert.Throws<LicenseException>(() => Welralix.License.Core.LicenseManager.SetNewLicense(ref license, product, new byte[] { 1, 2 }, "ABCD-EFGH"));
            Assert.Same(before, license);
            // A refused key must leave the earlier license file in place with its contents.
            Assert.Equal("old", File.ReadAllText(path));

            // Second round: with no earlier file present, a refused key must not leave a new file
            // behind.
            File.Delete(path);
            Assert.Throws<LicenseException>(() => Welralix.License.Core.LicenseManager.SetNewLicense(ref license, product, new byte[] { 1, 2 }, "ABCD-EFGH"));
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void ActivationIsRefused()
        {
            var license = Welralix.License.Core.LicenseManager.CreateLicense(product);
            var before = license;
            Assert.Throws<LicenseException>(() => Welralix.License.Core.LicenseManager.ActivateNewLicense(ref license, product, new byte[] { 1 }));
            Assert.Same(before, license);
        }

        [Fact]
        public void UserLicenseIsTheLicenseFileInTheProductFolder()
        {
            // Checked before the folder exists, so a missing folder counts as having no user
            // license and raises no error.
            Assert.False(LicenseUtils.HasUserLicense(product));
            Directory.CreateDirectory(product.Folder);
            File.WriteAllText(Path.Combine(product.Folder, "license.lic"), "x");
            Assert.True(LicenseUtils.HasUserLicense(product));
            Assert.Equal(Path.Combine(product.Folder, "license.lic"), LicenseUtils.GetUserLicenseInfo(product).FullName);
        }

        [Fact]
        public void FileNameChecks()
        {
            // Three names are refused: an empty name, a name ending in a separator, and one
            // holding a null character. A relative path with a directory part is accepted.
            Assert.False(FileUtils.IsFileNameValid(""));
            Assert.False(FileUtils.IsFileNameValid("dir/"));
            Assert.False(FileUtils.IsFileNameValid("a\0b"));
            Assert.True(FileUtils.IsFileNameValid("dir/a.lic"));

            // A target inside a folder that does not exist yet is refused. Once the folder exists
            // the same path passes, and the check creates no file.
            Assert.False(FileUtils.IsTargetFileValid(Path.Combine(product.Folder, "a.lic")));
            Directory.CreateDirectory(product.Folder);
            string target = Path.Combine(product.Folder, "a.lic");
            Assert.True(FileUtils.IsTargetFileValid(target));
            Assert.False(File.Exists(target));
        }
    }
}
