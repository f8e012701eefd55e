// Stand-in for the DevExpress WinForms editors (not served by any registry): each type is a thin
// subclass of the Windows Forms control that does the same job, with only the members that
// Welralix calls.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors
{
    public class XtraForm : Form
    {
    }

    public class XtraUserControl : UserControl
    {
    }

    public class LabelControl : Label
    {
        public LabelControl()
        {
            AutoSize = true;
        }
    }

    public class SimpleButton : Button
    {
        public DevExpress.XtraLayout.LayoutControl StyleController { get; set; }
    }

    /// <summary>Editor settings; BeginInit/EndInit bracket their loading.</summary>
    public class RepositoryItem : ISupportInitialize
    {
        private readonly EditorButtonCollection buttons = new EditorButtonCollection();
        private readonly MaskProperties mask = new MaskProperties();
        private bool readOnly;

        internal event EventHandler Changed;

        public bool ReadOnly
        {
            get { return readOnly; }
            set
            {
                readOnly = value;
                if (Changed != null) Changed(this, EventArgs.Empty);
            }
        }

        public bool AutoHeight { get; set; }

        public EditorButtonCollection Buttons
        {
            get { return buttons; }
        }

        public MaskProperties Mask
        {
            get { return mask; }
        }

        /// <summary>
        /// Empty in this stub, so nothing is deferred and ReadOnly applies at once; DevExpress
        /// batches property changes between BeginInit and EndInit.
        /// </summary>
        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    public class TextEdit : TextBox
    {
        private readonly RepositoryItem properties = new RepositoryItem();

        public TextEdit()
        {
            properties.Changed += delegate { ReadOnly = properties.ReadOnly; };
        }

        public RepositoryItem Properties
        {
            get { return properties; }
        }

        public DevExpress.XtraLayout.LayoutControl StyleController { get; set; }

        public event EventHandler EditValueChanged
        {
            add { TextChanged += value; }
            remove { TextChanged -= value; }
        }
    }

    public class MemoEdit : TextEdit
    {
        public MemoEdit()
        {
            Multiline = true;
            ScrollBars = ScrollBars.Vertical;
        }
    }

    /// <summary>A text field with buttons on its right; a click on one raises ButtonClick.</summary>
    public class ButtonEdit : TextEdit
    {
        public ButtonEdit()
        {
            Properties.Buttons.Added += addButton;
        }

        public event ButtonPressedEventHandler ButtonClick;

        private void addButton(EditorButton button)
        {
            Button control = new Button();
            control.Text = "...";
            control.Cursor = Cursors.Default;
            control.Dock = DockStyle.Right;
            control.Width = 24;
            control.Click += delegate
            {
                if (ButtonClick != null) ButtonClick(this, new ButtonPressedEventArgs(button));
            };
            Controls.Add(control);
        }
    }

    public static class XtraMessageBox
    {
        /// <summary>A modal message form: the text, an icon's name in the caption line and the buttons.</summary>
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            using (XtraForm form = new XtraForm())
            {
                form.Text = caption;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterParent;
                form.MinimizeBox = form.MaximizeBox = false;
                form.ClientSize = new Size(420, 130);
                LabelControl label = new LabelControl();
                label.AutoSize = false;
                label.Text = text;
                label.Name = "messageLabel";
                // In this stub the icon is only kept in Tag and never drawn, unlike DevExpress,
                // which shows it.
                label.Tag = icon;
                label.SetBounds(12, 12, 396, 70);
                form.Controls.Add(label);
                SimpleButton ok = new SimpleButton();
                // In this stub there is one button that returns OK for any buttons value, with the
                // enum name, such as YesNo, as its caption. DevExpress shows one button per choice
                // and returns the one clicked.
                ok.Text = buttons == MessageBoxButtons.OK ? "OK" : buttons.ToString();
                ok.DialogResult = DialogResult.OK;
                ok.SetBounds(320, 92, 88, 26);
                form.Controls.Add(ok);
                form.AcceptButton = ok;
                return form.ShowDialog(owner);
            }
        }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public class EditorButton
    {
    }

    public class ButtonPressedEventArgs : EventArgs
    {
        public ButtonPressedEventArgs(EditorButton button)
        {
            Button = button;
        }

        public EditorButton Button { get; private set; }
    }

    public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);

    public class EditorButtonCollection
    {
        internal event Action<EditorButton> Added;

        public void AddRange(EditorButton[] buttons)
        {
            foreach (EditorButton button in buttons)
            {
                if (Added != null) Added(button);
            }
        }
    }

    /// <summary>Input mask settings; the stand-in keeps them and applies no mask.</summary>
    public class MaskProperties
    {
        public string EditMask { get; set; }
        public bool IgnoreMaskBlank { get; set; }
        public bool SaveLiteral { get; set; }
        public bool ShowPlaceHolders { get; set; }
    }
}

namespace DevExpress.XtraEditors.DXErrorProvider
{
    public enum ErrorType
    {
        None,
        Default,
        Information,
        Warning,
        Critical
    }

    /// <summary>Marks a control in error with an icon and the message as its tool tip.</summary>
    public class DXErrorProvider : ErrorProvider
    {
        /// <summary>
        /// In this stub errorType is ignored and every error gets the standard ErrorProvider icon;
        /// DevExpress picks the icon by ErrorType.
        /// </summary>
        public void SetError(Control control, string errorText, ErrorType errorType)
        {
            SetError(control, errorText);
        }
    }
}
