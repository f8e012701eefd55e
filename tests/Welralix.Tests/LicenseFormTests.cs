/*
 * Drives the license form through its private controls, which Gui.Field finds by field name, and
 * checks what the form shows and reports. Each test gets a form that is already shown and a fresh
 * temp file, and Dispose removes both. pick sets a file selector's File, and accept clicks the
 * accept button and returns the text of the single message raised. The assembly attribute
 * registers TempFolderProduct with the adaptive licensing strategy. Tests in the GUI collection do
 * not run in parallel with one another.
 */
using System;
using System.IO;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.DXErrorProvider;
using Welralix.License.Core;
using Welralix.License.Gui;
using Xunit;

[assembly: LicensingStrategy(LicensingStrategy.Adaptive, typeof(Welralix.Tests.TempFolderProduct))]

namespace Welralix.Tests
{
    [Collection("GUI")]
    public class LicenseFormTests : IDisposable
    {
        private readonly LicenseForm form = new LicenseForm();
        /// <summary>
        /// GetTempFileName creates an empty file, so the path exists until a test deletes it.
        /// </summary>
        private readonly string licenseFile = Path.GetTempFileName();

        public LicenseFormTests() { form.Show(); }

        public void Dispose()
        {
            form.Dispose();
            // File.Delete does not throw for a missing file, so tests that already removed it
            // still dispose cleanly.
            File.Delete(licenseFile);
        }

        private void pick(string field, string path)
        {
            Gui.Field<SelectFileControl>(form, field).File = new FileInfo(path);
        }

        private string accept()
        {
            var messages = Gui.Messages(() => Gui.Field<SimpleButton>(form, "acceptButton").PerformClick());
            // Assert.Single fails the test unless the click raised exactly one message, and it
            // returns that message's text.
            return Assert.Single(messages);
        }

        [Fact]
        public void ActivationKeyDropsLineBreaksAndSpacesButKeepsTabs()
        {
            Gui.Field<MemoEdit>(form, "activationKeyMemoEdit").Text = "AB CD\r\nEF\tG";
            // "AB CD\r\nEF\tG" loses the space, the CR and the LF but keeps the tab, which gives
            // "ABCDEF\tG".
            Assert.Equal("ABCDEF\tG", form.ActivationKey);
        }

        [Fact]
        public void AMissingFileGivesNoFileAndTheErrorMark()
        {
            var control = Gui.Field<SelectFileControl>(form, "selectLicenseFile");
            // The selector rejects a path that does not exist: File reads back null and the name
            // field gets the incorrect-file-name error.
            control.File = new FileInfo(licenseFile + ".missing");
            Assert.Null(control.File);
            var field = Gui.Field<ButtonEdit>(control, "fileNameButtonEdit");
            Assert.Equal(Welralix.License.Core.Utils.Resource.INCORRECT_FILE_NAME, Gui.Field<DXErrorProvider>(control, "dxErrorProvider").GetError(field));
        }

        [Fact]
        public void AcceptWithALicenseFileDeletedSinceItWasPickedSaysItIsMissing()
        {
            pick("selectProtectedAssembly", typeof(LicenseFormTests).Assembly.Location);
            pick("selectLicenseFile", licenseFile);
            // The file is deleted after it was picked, so accept must check again that it exists
            // rather than rely on the earlier pick.
            File.Delete(licenseFile);
            Assert.Contains("Файл лицензии не выбран или не существует.", accept());
        }

        [Fact]
        public void TheGeneratorShowsItsTrialLicenceAndActivationIsRefused()
        {
            // Picking the generator executable fills the form from its trial licence. The
            // activation key is empty, the system info matches that of a new license, and the
            // days-left label shows 0 and is visible.
            pick("selectProtectedAssembly", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Welralix.Olap.exe"));
            Assert.Equal("", Gui.Field<MemoEdit>(form, "activationKeyMemoEdit").Text);
            Assert.Equal(new Manco.Licensing.License().SystemInfo, Gui.Field<TextEdit>(form, "systemInfoTextEdit").Text);
            var expiration = Gui.Field<DevExpress.XtraLayout.SimpleLabelItem>(form, "expirationInfoLabel");
            Assert.Equal("Дней до окончания пробного периода: 0", expiration.Text);
            Assert.Equal(DevExpress.XtraLayout.Utils.LayoutVisibility.Always, expiration.Visibility);

            pick("selectLicenseFile", licenseFile);
            Gui.Field<MemoEdit>(form, "activationKeyMemoEdit").Text = "ABCD-EFGH";
            string message = accept();
            // The activation attempt must report failure, and the success text must not appear in
            // the same message.
            Assert.StartsWith("Активация не выполнена.", message);
            Assert.DoesNotContain("Лицензия успешно применена.", message);
        }

        [Fact]
        public void AnAssemblyWithoutTheLicensingAttributeIsRefused()
        {
            // This control-library assembly carries no licensing attribute, so the form refuses
            // it.
            pick("selectProtectedAssembly", typeof(SimpleButton).Assembly.Location);
            pick("selectLicenseFile", licenseFile);
            Assert.Contains("Выбранный файл не является лицензируемым продуктом.", accept());
        }
    }
}
