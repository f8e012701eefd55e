/*
 * Picks a file path through a ButtonEdit whose button opens either a save or an open dialog, and
 * raises FileChanged whenever the edit text changes. The text is only validated when File is read
 * or IsFileValid is called. That check also sets or clears the error marks on the edit box and,
 * optionally, on the label. Entering the edit box clears any shown error, so a mark stays until
 * focus returns or a later check passes.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.DXErrorProvider;
using Welralix.License.Core.Utils;
using Welralix.License.Gui.Utils;
using log4net;

namespace Welralix.License.Gui
{
    public class SelectFileControl : XtraUserControl
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly DXErrorProvider dxErrorProvider = new DXErrorProvider();

        private IContainer components;
        private LabelControl errorLabelControl;
        private ButtonEdit fileNameButtonEdit;

        private string selectFileDialogTitle = string.Empty;
        private string selectFileDialogFilter = string.Empty;
        /// <summary>
        /// Defaults to true and picks both the dialog type and the validation rule. Save mode
        /// passes the path to FileUtils.IsTargetFileValid, while open mode requires the file to
        /// exist already.
        /// </summary>
        private bool useSaveFileDialog = true;
        private bool showError = true;
        /// <summary>
        /// Both writing and clearing the label message depend on this flag, not only writing it.
        /// </summary>
        private bool setLabelError;

        public bool SetLabelError
        {
            set { setLabelError = value; }
            get { return setLabelError; }
        }

        public bool ShowError
        {
            set { showError = value; }
            get { return showError; }
        }

        public bool UseSaveFileDialog
        {
            set { useSaveFileDialog = value; }
            get { return useSaveFileDialog; }
        }

        /// <summary>
        /// The getter runs IsFileValid, so reading it updates the error marks and yields null for
        /// any invalid path. The setter writes FullName, and a null value empties the text.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public FileInfo File
        {
            get
            {
                FileInfo _result = null;
                if (IsFileValid())
                {
                    _result = new FileInfo(fileNameButtonEdit.Text.Trim());
                }
                return _result;
            }
            set
            {
                fileNameButtonEdit.Text = value != null ? value.FullName : string.Empty;
            }
        }

        public string SelectFileDialogTitle
        {
            set
            {
                this.selectFileDialogTitle = value;
            }
            get
            {
                return selectFileDialogTitle;
            }
        }

        public string SelectFileDialogFilter
        {
            set
            {
                this.selectFileDialogFilter = value;
            }
            get
            {
                return selectFileDialogFilter;
            }
        }

        public event EventHandler FileChanged;

        public SelectFileControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fires on each text change, for example each typed character, and does no validation of
        /// its own.
        /// </summary>
        private void fileNameButtonEdit_EditValueChanged(object sender, EventArgs e)
        {
            OnFileChanged();
        }

        protected void OnFileChanged()
        {
            if (FileChanged != null)
            {
                FileChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// In save mode an empty path stays false without calling FileUtils, and any exception from
        /// the check is logged and counts as invalid. For example, " C:\a.lic " is trimmed to
        /// "C:\a.lic", and in open mode the result is true only if that file exists. When showError
        /// is false, a failure leaves the marks unchanged, but a success still clears them.
        /// </summary>
        public bool IsFileValid()
        {
            bool _result = false;
            string _filePath = fileNameButtonEdit.Text.Trim();
            if (useSaveFileDialog)
            {
                if (!string.IsNullOrEmpty(_filePath))
                {
                    try
                    {
                        CursorUtils.WaitProcess(delegate
                        {
                            _result = FileUtils.IsTargetFileValid(_filePath);
                        });
                    }
                    catch (Exception exc)
                    {
                        log.Error(exc.Message, exc);
                    }
                }
            }
            else
            {
                _result = System.IO.File.Exists(_filePath);
            }
            if (_result)
            {
                resetError();
            }
            else if (showError)
            {
                // The icon on the edit box is set on every shown failure, while the label text is
                // added only when SetLabelError is true.
                dxErrorProvider.SetError(fileNameButtonEdit, Resource.INCORRECT_FILE_NAME, ErrorType.Critical);
                if (setLabelError)
                {
                    setError(Resource.INCORRECT_FILE_NAME);
                }
            }
            return _result;
        }

        private void setError(string errorMessage)
        {
            errorLabelControl.Text = errorMessage;
            dxErrorProvider.SetError(errorLabelControl, errorMessage, ErrorType.Critical);
        }

        /// <summary>
        /// The current path pre-fills the dialog only if FileUtils.IsFileNameValid accepts it. A
        /// cancelled dialog leaves the text as it was.
        /// </summary>
        private void fileNameButtonEdit_ButtonClick(object sender, ButtonPressedEventArgs e)
        {
            // The using block disposes the dialog once ShowDialog has returned and the chosen name
            // has been copied.
            using (FileDialog _fileDialog = getFileDialog())
            {
                _fileDialog.Title = SelectFileDialogTitle;
                _fileDialog.Filter = SelectFileDialogFilter;
                string _filePath = fileNameButtonEdit.Text.Trim();
                if (FileUtils.IsFileNameValid(_filePath))
                {
                    _fileDialog.FileName = _filePath;
                }
                if (_fileDialog.ShowDialog() == DialogResult.OK)
                {
                    fileNameButtonEdit.Text = _fileDialog.FileName;
                }
            }
        }

        private void fileNameButtonEdit_Enter(object sender, EventArgs e)
        {
            resetError();
        }

        /// <summary>
        /// Clearing passes an empty string to the provider, which removes the mark on the edit box.
        /// The label is cleared only when SetLabelError is true.
        /// </summary>
        private void resetError()
        {
            dxErrorProvider.SetError(fileNameButtonEdit, string.Empty);
            if (setLabelError)
            {
                errorLabelControl.Text = string.Empty;
                dxErrorProvider.SetError(errorLabelControl, string.Empty);
            }
        }

        /// <summary>
        /// Returns a new dialog that the caller owns and must dispose.
        /// </summary>
        private FileDialog getFileDialog()
        {
            FileDialog _result;
            if (useSaveFileDialog)
            {
                _result = new SaveFileDialog();
            }
            else
            {
                _result = new OpenFileDialog();
            }
            return _result;
        }

        /// <summary>
        /// components is disposed only when it is not null, and base disposal then handles the
        /// child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sizes, positions and mask flags come from the control's resources. The three edit
        /// handlers are wired here, so nothing is raised until the constructor has run this.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager _resources = new ComponentResourceManager(typeof(SelectFileControl));
            errorLabelControl = new LabelControl();
            fileNameButtonEdit = new ButtonEdit();
            ((ISupportInitialize)fileNameButtonEdit.Properties).BeginInit();
            SuspendLayout();
            _resources.ApplyResources(errorLabelControl, "errorLabelControl");
            errorLabelControl.Name = "errorLabelControl";
            _resources.ApplyResources(fileNameButtonEdit, "fileNameButtonEdit");
            fileNameButtonEdit.Name = "fileNameButtonEdit";
            fileNameButtonEdit.Properties.AutoHeight = (bool)_resources.GetObject("fileNameButtonEdit.Properties.AutoHeight");
            fileNameButtonEdit.Properties.Buttons.AddRange(new EditorButton[] { new EditorButton() });
            fileNameButtonEdit.Properties.Mask.EditMask = null;
            fileNameButtonEdit.Properties.Mask.IgnoreMaskBlank = (bool)_resources.GetObject("fileNameButtonEdit.Properties.Mask.IgnoreMaskBlank");
            fileNameButtonEdit.Properties.Mask.SaveLiteral = (bool)_resources.GetObject("fileNameButtonEdit.Properties.Mask.SaveLiteral");
            fileNameButtonEdit.Properties.Mask.ShowPlaceHolders = (bool)_resources.GetObject("fileNameButtonEdit.Properties.Mask.ShowPlaceHolders");
            fileNameButtonEdit.ButtonClick += new ButtonPressedEventHandler(fileNameButtonEdit_ButtonClick);
            fileNameButtonEdit.EditValueChanged += new EventHandler(fileNameButtonEdit_EditValueChanged);
            fileNameButtonEdit.Enter += new EventHandler(fileNameButtonEdit_Enter);
            _resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(fileNameButtonEdit);
            Controls.Add(errorLabelControl);
            Name = "SelectFileControl";
            ((ISupportInitialize)fileNameButtonEdit.Properties).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
