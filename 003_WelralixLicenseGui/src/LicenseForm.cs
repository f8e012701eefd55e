/*
 * A dialog that activates a license file against a chosen licensed executable or DLL. Choosing the
 * assembly loads it, requires a LicensingStrategyAttribute with the Adaptive strategy, creates the
 * key provider type named by that attribute, and fills in the current activation key, system info
 * and evaluation days. Accept goes through the same doAccessLicense path, then reads the .lic file
 * and activates it. The two selection flags, set by the file pickers' FileChanged events, decide
 * whether Accept is enabled. On Accept, failures appear in a message box; on an assembly change
 * they are only logged.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using log4net;
using System.Reflection;
using Welralix.License.Core;
using Welralix.License.Gui.Utils;
using LicenseManager.Properties;	


namespace Welralix.License.Gui
{
	public class LicenseForm : XtraForm
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Callback shape used by doAccessLicense. It receives the license built for the selected
        /// assembly and the key provider that produced it.
        /// </summary>
        protected delegate void LicenseAccessDelegate(Manco.Licensing.License license, ILicenseKeyProviderEx licenseKeyProvider);

        private System.ComponentModel.IContainer components;
        private DevExpress.XtraLayout.LayoutControl layoutControl;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroup1;
        private SimpleButton acceptButton;
        private TextEdit systemInfoTextEdit;
        private MemoEdit activationKeyMemoEdit;
        private SelectFileControl selectLicenseFile;
        private SelectFileControl selectProtectedAssembly;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem1;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem2;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem3;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem4;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem5;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem1;
        private SimpleButton cancelButton;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem6;
        private DevExpress.XtraLayout.SimpleLabelItem expirationInfoLabel;

        /// <summary>
        /// Set only by the FileChanged handlers. Accept is enabled only while both this flag and
        /// isLicenseFileSelected are true.
        /// </summary>
        private bool isProtectedAssemblySelected;
        private bool isLicenseFileSelected;

	    public LicenseForm()
		{
			InitializeComponent();
            // Runs after InitializeComponent so that acceptButton exists. Both flags start false,
            // so Accept starts disabled.
            updateItemsState();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out, from the top: the assembly picker, the license file picker, the evaluation
        /// label, the key memo and the read-only system info, with Accept and Cancel in the bottom
        /// row. The label stays hidden outside layout customization until updateLicenseInfo shows
        /// it. Accept and Cancel also carry the DialogResult values OK and Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(LicenseForm));
            this.layoutControl = new DevExpress.XtraLayout.LayoutControl();
            this.acceptButton = new SimpleButton();
            this.systemInfoTextEdit = new TextEdit();
            this.activationKeyMemoEdit = new MemoEdit();
            this.cancelButton = new SimpleButton();
            this.layoutControlGroup1 = new DevExpress.XtraLayout.LayoutControlGroup();
            this.emptySpaceItem1 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.expirationInfoLabel = new DevExpress.XtraLayout.SimpleLabelItem();
            this.selectLicenseFile = new SelectFileControl();
            this.selectProtectedAssembly = new SelectFileControl();
            this.layoutControlItem1 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem2 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem3 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem4 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem5 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem6 = new DevExpress.XtraLayout.LayoutControlItem();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControl)).BeginInit();
            this.layoutControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.systemInfoTextEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.activationKeyMemoEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.expirationInfoLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem6)).BeginInit();
            this.SuspendLayout();
            // 
            // layoutControl
            // 
            this.layoutControl.AllowCustomizationMenu = false;
            this.layoutControl.Controls.Add(this.acceptButton);
            this.layoutControl.Controls.Add(this.systemInfoTextEdit);
            this.layoutControl.Controls.Add(this.activationKeyMemoEdit);
            this.layoutControl.Controls.Add(this.selectLicenseFile);
            this.layoutControl.Controls.Add(this.cancelButton);
            this.layoutControl.Controls.Add(this.selectProtectedAssembly);
            resources.ApplyResources(this.layoutControl, "layoutControl");
            this.layoutControl.Name = "layoutControl";
            this.layoutControl.Root = this.layoutControlGroup1;
            // 
            // acceptButton
            // 
            this.acceptButton.DialogResult = DialogResult.OK;
            resources.ApplyResources(this.acceptButton, "acceptButton");
            this.acceptButton.Name = "acceptButton";
            this.acceptButton.StyleController = this.layoutControl;
            this.acceptButton.Click += new EventHandler(this.acceptButton_Click);
            // 
            // systemInfoTextEdit
            // 
            resources.ApplyResources(this.systemInfoTextEdit, "systemInfoTextEdit");
            this.systemInfoTextEdit.Name = "systemInfoTextEdit";
            this.systemInfoTextEdit.Properties.ReadOnly = true;
            this.systemInfoTextEdit.StyleController = this.layoutControl;
            // 
            // activationKeyMemoEdit
            // 
            resources.ApplyResources(this.activationKeyMemoEdit, "activationKeyMemoEdit");
            this.activationKeyMemoEdit.Name = "activationKeyMemoEdit";
            this.activationKeyMemoEdit.StyleController = this.layoutControl;
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = DialogResult.Cancel;
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.StyleController = this.layoutControl;
            this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
            // 
            // layoutControlGroup1
            // 
            resources.ApplyResources(this.layoutControlGroup1, "layoutControlGroup1");
            this.layoutControlGroup1.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
                this.layoutControlItem1,
                this.layoutControlItem2,
                this.layoutControlItem3,
                this.layoutControlItem4,
                this.layoutControlItem5,
                this.emptySpaceItem1,
                this.layoutControlItem6,
                this.expirationInfoLabel});
            this.layoutControlGroup1.Location = new Point(0, 0);
            this.layoutControlGroup1.Name = "Root";
            this.layoutControlGroup1.Size = new Size(592, 366);
            this.layoutControlGroup1.Spacing = new DevExpress.XtraLayout.Utils.Padding(0, 0, 0, 0);
            this.layoutControlGroup1.TextVisible = false;
            // 
            // emptySpaceItem1
            // 
            resources.ApplyResources(this.emptySpaceItem1, "emptySpaceItem1");
            this.emptySpaceItem1.Location = new Point(0, 331);
            this.emptySpaceItem1.Name = "emptySpaceItem1";
            this.emptySpaceItem1.Size = new Size(366, 33);
            this.emptySpaceItem1.TextSize = new Size(0, 0);
            // 
            // expirationInfoLabel
            // 
            resources.ApplyResources(this.expirationInfoLabel, "expirationInfoLabel");
            this.expirationInfoLabel.Location = new Point(0, 62);
            this.expirationInfoLabel.Name = "expirationInfoLabel";
            this.expirationInfoLabel.Size = new Size(590, 30);
            this.expirationInfoLabel.TextAlignMode = DevExpress.XtraLayout.TextAlignModeItem.AutoSize;
            this.expirationInfoLabel.TextSize = new Size(118, 20);
            this.expirationInfoLabel.TrimClientAreaToControl = false;
            this.expirationInfoLabel.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.OnlyInCustomization;
            // 
            // selectLicenseFile
            // 
            resources.ApplyResources(this.selectLicenseFile, "selectLicenseFile");
            this.selectLicenseFile.Name = "selectLicenseFile";
            this.selectLicenseFile.SelectFileDialogFilter = "Файл лицензии (*.lic) | *.lic";
            this.selectLicenseFile.SelectFileDialogTitle = "Выберите файл лицензии";
            this.selectLicenseFile.SetLabelError = false;
            this.selectLicenseFile.ShowError = true;
            this.selectLicenseFile.UseSaveFileDialog = false;
            this.selectLicenseFile.FileChanged += new EventHandler(this.selectLicenseFile_FileChanged);
            // 
            // selectProtectedAssembly
            // 
            resources.ApplyResources(this.selectProtectedAssembly, "selectProtectedAssembly");
            this.selectProtectedAssembly.Name = "selectProtectedAssembly";
            this.selectProtectedAssembly.SelectFileDialogFilter = "Исполняемое приложение (*.exe)|*.exe|Сборка (*.dll)|*.dll";
            this.selectProtectedAssembly.SelectFileDialogTitle = "Выберите лицензионный продукт";
            this.selectProtectedAssembly.SetLabelError = false;
            this.selectProtectedAssembly.ShowError = true;
            this.selectProtectedAssembly.UseSaveFileDialog = false;
            this.selectProtectedAssembly.FileChanged += new EventHandler(this.selectProtectedAssembly_FileChanged);
            // 
            // layoutControlItem1
            // 
            this.layoutControlItem1.Control = this.selectProtectedAssembly;
            resources.ApplyResources(this.layoutControlItem1, "layoutControlItem1");
            this.layoutControlItem1.Location = new Point(0, 0);
            this.layoutControlItem1.Name = "layoutControlItem1";
            this.layoutControlItem1.Size = new Size(590, 31);
            this.layoutControlItem1.TextLocation = DevExpress.Utils.Locations.Left;
            this.layoutControlItem1.TextSize = new Size(93, 20);
            // 
            // layoutControlItem2
            // 
            this.layoutControlItem2.Control = this.selectLicenseFile;
            resources.ApplyResources(this.layoutControlItem2, "layoutControlItem2");
            this.layoutControlItem2.Location = new Point(0, 31);
            this.layoutControlItem2.Name = "layoutControlItem2";
            this.layoutControlItem2.Size = new Size(590, 31);
            this.layoutControlItem2.TextLocation = DevExpress.Utils.Locations.Left;
            this.layoutControlItem2.TextSize = new Size(93, 20);
            // 
            // layoutControlItem3
            // 
            this.layoutControlItem3.Control = this.activationKeyMemoEdit;
            resources.ApplyResources(this.layoutControlItem3, "layoutControlItem3");
            this.layoutControlItem3.Location = new Point(0, 92);
            this.layoutControlItem3.Name = "layoutControlItem3";
            this.layoutControlItem3.Size = new Size(590, 208);
            this.layoutControlItem3.TextLocation = DevExpress.Utils.Locations.Left;
            this.layoutControlItem3.TextSize = new Size(93, 20);
            // 
            // layoutControlItem4
            // 
            this.layoutControlItem4.Control = this.systemInfoTextEdit;
            resources.ApplyResources(this.layoutControlItem4, "layoutControlItem4");
            this.layoutControlItem4.Location = new Point(0, 300);
            this.layoutControlItem4.Name = "layoutControlItem4";
            this.layoutControlItem4.Size = new Size(590, 31);
            this.layoutControlItem4.TextLocation = DevExpress.Utils.Locations.Left;
            this.layoutControlItem4.TextSize = new Size(93, 20);
            // 
            // layoutControlItem5
            // 
            this.layoutControlItem5.Control = this.acceptButton;
            resources.ApplyResources(this.layoutControlItem5, "layoutControlItem5");
            this.layoutControlItem5.Location = new Point(366, 331);
            this.layoutControlItem5.Name = "layoutControlItem5";
            this.layoutControlItem5.Size = new Size(111, 33);
            this.layoutControlItem5.TextLocation = DevExpress.Utils.Locations.Left;
            this.layoutControlItem5.TextSize = new Size(0, 0);
            this.layoutControlItem5.TextToControlDistance = 0;
            this.layoutControlItem5.TextVisible = false;
            // 
            // layoutControlItem6
            // 
            this.layoutControlItem6.Control = this.cancelButton;
            resources.ApplyResources(this.layoutControlItem6, "layoutControlItem6");
            this.layoutControlItem6.Location = new Point(477, 331);
            this.layoutControlItem6.Name = "layoutControlItem6";
            this.layoutControlItem6.Size = new Size(113, 33);
            this.layoutControlItem6.TextLocation = DevExpress.Utils.Locations.Left;
            this.layoutControlItem6.TextSize = new Size(0, 0);
            this.layoutControlItem6.TextToControlDistance = 0;
            this.layoutControlItem6.TextVisible = false;
            // 
            // LicenseForm
            // 
            this.AcceptButton = this.acceptButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.layoutControl);
            this.MaximizeBox = false;
            this.Name = "LicenseForm";
            ((System.ComponentModel.ISupportInitialize)(this.layoutControl)).EndInit();
            this.layoutControl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.systemInfoTextEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.activationKeyMemoEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.expirationInfoLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem6)).EndInit();
            this.ResumeLayout(false);
        }

		private void cancelButton_Click(object sender, EventArgs e)
		{
		    Close();
		}

		private void acceptButton_Click(object sender, EventArgs e)
		{
			// Set only after the whole wait block returns. The success box therefore appears only
			// when no step threw; on failure the catch shows its own box instead.
			var licenseApplied = false;
			try
			{
			    CursorUtils.WaitProcess(() =>
			    {
			        doAccessLicense((license, licenseKeyProvider) =>
			        {
			            // The order matters. The file is checked, its bytes are read, and
			            // activateLicense may replace the license through ref. The UI is then
			            // refreshed from the possibly replaced license.
			            checkFile(selectLicenseFile.File, Resource.LICENSE_FILE_NOT_EXISTS);
			            log.Info("Считываем файл лицензии");
			            byte[] licenseContent = readFile(selectLicenseFile.File.FullName);
			            log.Info("Пытаемся активировать его");
			            activateLicense(ref license, licenseKeyProvider, licenseContent);
			            updateLicenseInfo(license);
			        });
			    });
			    licenseApplied = true;
			}
			catch (Exception ex)
			{
			    // A LicenseException message is shown as it is. Any other exception message is
			    // wrapped in the LICENSE_APPLIED_ERROR template.
			    var exceptionMsg = ex is LicenseException ? ex.Message : string.Format(Resource.LICENSE_APPLIED_ERROR, ex.Message);
                log.Error(ex.Message, ex);
                XtraMessageBox.Show(this, exceptionMsg, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			if (licenseApplied)
			{
                XtraMessageBox.Show(this, Resource.LICENSE_APPLIED_COMPLETED, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

        public string ActivationKey
		{
            // Strips line feeds, carriage returns and spaces. A key pasted as "AB CD\r\nEF" yields
            // "ABCDEF"; tabs and other whitespace remain.
            get { return activationKeyMemoEdit.Text.Replace("\n", "").Replace("\r", "").Replace(" ", ""); }
		}

        private void selectProtectedAssembly_FileChanged(object sender, EventArgs e)
        {
            var file = selectProtectedAssembly.File;
            // Clearing the picker clears the flag and skips the reload; only the button state is
            // updated.
            isProtectedAssemblySelected = file != null;

            if (isProtectedAssemblySelected)
            {
                CursorUtils.WaitProcess(() =>
                {
                    try
                    {
                        // Errors here are only logged. The key, system info and label then keep
                        // their previous contents, because updateLicenseInfo runs only on success.
                        doAccessLicense((license, licenseKeyProvider) =>
                        {
                            updateLicenseInfo(license);
                        });
                    }
                    catch (Exception ex)
                    {
                        log.Error("Поптыка перечитать ключ активации при смене продукта: " + ex.Message, ex);
                    }
                });
            }

            updateItemsState();
        }

        private void selectLicenseFile_FileChanged(object sender, EventArgs e)
        {
            isLicenseFileSelected = selectLicenseFile.File != null;
            updateItemsState();
        }

        private void updateItemsState()
        {
            acceptButton.Enabled = isProtectedAssemblySelected && isLicenseFileSelected;
        }

        /// <summary>
        /// Shared by the assembly picker and Accept. It checks that the file exists, loads it with
        /// Assembly.LoadFile, validates the attribute and builds the license, then calls the
        /// handler synchronously. Any failure throws before the handler runs.
        /// </summary>
        private void doAccessLicense(LicenseAccessDelegate handler)
        {
            checkFile(selectProtectedAssembly.File, Resource.ASSEMBLY_FILE_NOT_EXISTS);
            var asmFileName = selectProtectedAssembly.File.FullName;

            log.Info("Загружаем защищаемую сборку в память");
            var asm = Assembly.LoadFile(asmFileName);
            log.Info("Проверяем, что это лицензируемая сборка");
            checkAssemblyAttributes(asm);

            log.Info("Создаём лицензию");
            ILicenseKeyProviderEx licenseKeyProvider;
            Manco.Licensing.License license = tryGetLicense(asm, out licenseKeyProvider);

            handler(license, licenseKeyProvider);
        }

        private static AppDomain createTmpDomain(string asmFileName)
		{
			var setup = new AppDomainSetup();
			setup.ApplicationBase = Path.GetDirectoryName(asmFileName);
			var ev = new System.Security.Policy.Evidence(AppDomain.CurrentDomain.Evidence);
			return AppDomain.CreateDomain("newDomain", ev, setup);
		}

        private static byte[] readFile(string filename)
        {
            var fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
            var content = new Byte[(int)fs.Length];
            fs.Read(content, 0, content.Length);
            fs.Close();
            return content;
        }

		/// <summary>
		/// Missing attribute and non-Adaptive strategy both throw ApplicationException with the
		/// same UNLICENSED_PRODUCT message; only the log entry tells them apart.
		/// </summary>
		private static void checkAssemblyAttributes(Assembly asm)
		{
            if (Attribute.IsDefined(asm, typeof(LicensingStrategyAttribute)))
            {
                LicensingStrategyAttribute attr = (LicensingStrategyAttribute)Attribute.GetCustomAttribute(asm, typeof(LicensingStrategyAttribute));
                if (attr.Strategy != LicensingStrategy.Adaptive)
                {
                    log.Error(Resource.UNLICENSED_PRODUCT + " неподдерживаемая стратегия лицензирования.");
                    throw new ApplicationException(Resource.UNLICENSED_PRODUCT);
                }
            }
            else
            {
                log.Error(Resource.UNLICENSED_PRODUCT + " Не найден атрибут, определяющий что это продукт, защищаемый нашей схемой лицензирования.");
                throw new ApplicationException(Resource.UNLICENSED_PRODUCT);
            }
		}

        /// <summary>
        /// A null FileSystemInfo and a path that does not exist on disk both throw
        /// ApplicationException carrying the message the caller passed in.
        /// </summary>
        private static void checkFile(FileSystemInfo file, string error)
        {
            if (file == null || !File.Exists(file.FullName))
            {
                throw new ApplicationException(error);
            }
        }

        /// <summary>
        /// Depends on checkAssemblyAttributes having run first, because attr is used without a null
        /// check. The provider is created from the attribute's type name via asm.CreateInstance and
        /// must implement ILicenseKeyProviderEx. Every exception inside the try, including the
        /// non-implementing case, becomes ApplicationException with UNLICENSED_PRODUCT. The
        /// original exception is therefore visible only in the log.
        /// </summary>
        private static Manco.Licensing.License tryGetLicense(Assembly asm, out ILicenseKeyProviderEx licenseKeyProvider)
        {
            licenseKeyProvider = null;

            Manco.Licensing.License license;

            var attr = (LicensingStrategyAttribute)Attribute.GetCustomAttribute(asm, typeof(LicensingStrategyAttribute));
            var licenseProviderType = attr.LicenseProviderType;

            try
            {
                log.Info("Создаём инстанс ILicenseKeyProviderEx");
                var provider = asm.CreateInstance(licenseProviderType.ToString());
                if (typeof(ILicenseKeyProviderEx).IsAssignableFrom(provider.GetType()))
                {
                    licenseKeyProvider = (ILicenseKeyProviderEx)provider;
                    license = Welralix.License.Core.LicenseManager.CreateLicense(licenseKeyProvider);
                }
                else
                {
                    log.Error(Resource.UNLICENSED_PRODUCT + " Указанный в атрибуте тип не поддерживает ILicenseKeyProviderEx.");
                    throw new Exception(Resource.UNLICENSED_PRODUCT);
                }
            }
            catch (Exception ex)
            {
                log.Error("При попытке создать лицензию " + ex.Message, ex);
                throw new ApplicationException(Resource.UNLICENSED_PRODUCT);
            }
            return license;
        }

        /// <summary>
        /// Up to two attempts. If the memo holds a non-empty key, SetNewLicense is tried with it,
        /// and its failure is logged and swallowed. If there was no key, or that attempt failed,
        /// ActivateNewLicense runs. A LicenseException from it propagates to acceptButton_Click,
        /// and a non-empty returned key is written into the memo.
        /// </summary>
        private void activateLicense(ref Manco.Licensing.License license, ILicenseKeyProviderEx licenseKeyProvider, byte[] licenseContent)
        {
            var activationKey = ActivationKey;
            var activated = false;
            if (!string.IsNullOrEmpty(activationKey))
            {
                try
                {
                    Welralix.License.Core.LicenseManager.SetNewLicense(ref license, licenseKeyProvider, licenseContent, activationKey);

                    activated = true;
                }
                catch (Exception ex)
                {
                    log.Error("При попытке активироваться с введённым ключом " + ex.Message, ex);
                }
            }

            if (!activated)
            {
                var newActivationKey = "NOT SETTED";
                try
                {
                    newActivationKey = Welralix.License.Core.LicenseManager.ActivateNewLicense(ref license, licenseKeyProvider, licenseContent);
                }
                catch (LicenseException ex)
                {
                    log.Error("При попытке активироваться через сервис активации " + ex.Message, ex);
                    throw;
                }
                if (!string.IsNullOrEmpty(newActivationKey))
                {
                    activationKeyMemoEdit.Text = newActivationKey;
                }
            }
        }

        /// <summary>
        /// Refreshes the key memo and system info from the license. The expiry label becomes
        /// visible only for evaluation licenses; otherwise it returns to customization-only
        /// visibility.
        /// </summary>
        private void updateLicenseInfo(Manco.Licensing.License license)
        {
            activationKeyMemoEdit.Text = license.ActivationKey;
            systemInfoTextEdit.Text = license.SystemInfo;
            if (license.IsEvaluation)
            {
                // Negative remaining time is clamped to zero, so -3.5 days shows 0 while 12.25
                // days is passed through unchanged to the template.
                var expirationDays = license.DaysLeft.TotalDays < 0 ? 0 : license.DaysLeft.TotalDays;
                expirationInfoLabel.Text = string.Format(Resource.EXPITATION_INFO_TEMPLATE, expirationDays);

                expirationInfoLabel.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
            }
            else
            {
                expirationInfoLabel.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.OnlyInCustomization;
            }
        }
	}
}
