/*
 * Shows a modal message dialog whose icon, buttons, text and height are chosen from string
 * properties the caller sets before the form loads. FrmErrorMsg_Load runs SetMessageBox once,
 * which reads MessageType, Error, DetailedError, FileName, IsDeleting and MsgTitel, so changing
 * them after Load has no effect on the layout. The text is passed through Wrap into the auto-sized
 * txtError label, and the form height follows that label's height. Each button sets DialogResult
 * and closes the form; the clipboard button copies the displayed text.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using SourceCode.MelneLin.Resources;
using MelneLin = SourceCode.MelneLin;

#endregion

namespace SourceCode.MelneLin
{
    /// <summary>
    /// Display Validation message in Tool Window
    /// </summary>
    public partial class frmErrorMsg : KryptonForm
    {
        private string _messagetype;
        private string _error = string.Empty;
        private string _detailederror = string.Empty;
        private string _msgTitel;

        /// <summary>
        /// Line width passed to Wrap in every case of SetMessageBox.
        /// </summary>
        private const int maxlength = 60;
        private string _filename;
        private bool _isdeleting;

        /// <summary>
        /// Each member's name matches one case label in SetMessageBox, so passing a member's
        /// ToString() as MessageType selects that case.
        /// </summary>
        public enum MesseageboxType
        {
            Info,
            Warning,
            OkCancel,
            YesNo,
            Ok,
            Error,
            FileReadOnly
        }

        public frmErrorMsg()
        {
            InitializeComponent();
            txtError.BackColor = Color.White;
            btnOK.Visible = true;
            // At this point Error is still empty and the designer height of the form is above 141,
            // so this call only clears the designer's "label1" text and hides lblDetial.
            btnDetails_Click(this, EventArgs.Empty);
        }

        /// <summary>
        /// Attached only to the button created at run time in the FileReadOnly case; the caller
        /// sees DialogResult.Yes.
        /// </summary>
        private void btnOverwrite_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Yes;
            Close();
        }


        private void btnOK_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        private void FrmErrorMsg_Load(object sender, EventArgs e)
        {
            SetMessageBox();
            // Handlers are attached after SetMessageBox so that focus landing on the message label
            // is passed to the hidden txtfake box.
            txtError.GotFocus += new EventHandler(txtError_GotFocus);
            txtfake.GotFocus += new EventHandler(txtfake_GotFocus);
        }

        private void txtfake_GotFocus(object sender, EventArgs e)
        {

        }

        private void txtError_GotFocus(object sender, EventArgs e)
        {
            txtfake.Focus();
        }


        private void btnDetails_Click(object sender, EventArgs e)
        {
            // Condition to diable "Detail" Button
            if (Height <= txtError.Height + 40 || Height <= 141)
            {
                lblDetial.Visible = true;
                return;
            }

            // To Make "Detail" Button Work
            txtError.Text = string.Empty;
            // Replaces the displayed text with the raw, unwrapped Error, dropping DetailedError
            // and line breaks added by Wrap.
            txtError.Text = Error;
            lblDetial.Visible = false;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void frmErrorMsg_Click(object sender, EventArgs e)
        {

        }

        private void btnclip_Click(object sender, EventArgs e)
        {
            try
            {
                // Copies the text as displayed, i.e. after wrapping and trimming.
                Clipboard.SetText(txtError.Text);
            }
            catch (Exception ex)
            {
                // Clipboard failures are published and swallowed, so the dialog stays open.
                using (K2ExceptionManager exmanager = new K2ExceptionManager())
                {
                    exmanager.PublishException(ex);
                }
            }
        }
        /// <summary>
        /// Normalises separators to single spaces, then packs words greedily into lines shorter
        /// than maxLength and joins them with CRLF. Tokens from one starting with "&lt;" up to one
        /// containing "&gt;" are kept on the current line and do not count towards its length. Each
        /// line built by appending starts with a space, so callers Trim the result.
        /// </summary>
        private string Wrap(string text, int maxLength)
        {
            text = text.Replace("\n", " ");
            text = text.Replace("\r", " ");
            text = text.Replace(".", ". ");
            text = text.Replace(">", "> ");
            text = text.Replace("\t", " ");
            text = text.Replace(",", ", ");
            text = text.Replace(";", "; ");
            text = text.Replace("<br>", " ");
            // Runs once, so three or more spaces can still leave empty tokens; the Length check
            // below skips them.
            text = text.Replace("  ", " ");

            string[] split = text.Split(' ');
            int lineLength = 0;
            ArrayList array = new ArrayList(text.Length / maxLength);
            string s = string.Empty;

            bool tagdetected = false;

            foreach (string s1 in split)
            {
                if (s1.Length > 0)
                {
                    if (s1.Substring(0, 1) == "<")
                        tagdetected = true;

                    if (tagdetected)
                    {
                        if (s.EndsWith("."))
                            s += s1;
                        else
                            s =  s + " " + s1;
                        if (s1.IndexOf(">") > -1)
                            tagdetected = false;

                    }
                    else if (lineLength + s1.Length + 1 < maxLength)
                    {
                        s = s + " " + s1;
                        lineLength = lineLength + s1.Length + 1;
                    }
                    else
                    {
                        array.Add(s);
                        s = s1;
                        lineLength = s1.Length;
                    }
                }
            }
            // Stores the last partial line; empty input yields an empty array and an empty result.
            if (s != "")
                array.Add(s);

            string[] lines = new string[array.Count];
            array.CopyTo(lines, 0);

            string wrappedtext = string.Empty;
            foreach (string s1 in lines)
            {
                if (wrappedtext != string.Empty)
                    wrappedtext = wrappedtext + "\r\n" + s1;
                else
                    wrappedtext = s1;
            }

            return wrappedtext;
        }


        private void SetMessageBox()
        {
            string _msgtype = MessageType;
            switch (_msgtype)
            {
                    // 1
                case "Info":
                    // Moving OK onto Cancel's position and bringing it to the front leaves a
                    // single visible button that returns OK.
                    btnOK.Location = new Point(btnCancel.Location.X, btnCancel.Location.Y);
                    btnOK.BringToFront();
                    picError.Image = Resource2.Image_Info_32x32;
                    // Info, Error and Warning append DetailedError after a blank line; the other
                    // types show only Error.
                    txtError.Text = Wrap(Error + "\r\n\r\n" + DetailedError, maxlength).Trim(); ;
                    txtfake.Text = "get focus";                    
                    // txtError is AutoSize, so its height already reflects the number of wrapped
                    // lines; 100 pixels leave room for the buttons and title bar.
                    Height = txtError.Height + 100;
                    break;
                    // 2
                case "Error":
                    btnOK.BringToFront();
                    btnOK.Location = new Point(btnCancel.Location.X, btnCancel.Location.Y);
                    picError.Image = Resource2.Image_Error_32x32;
                    txtError.Text = Wrap(Error + "\r\n\r\n" + DetailedError, maxlength).Trim(); ;
                    txtfake.Text = "get focus";                    
                    Height = txtError.Height + 100;
                    break;
                    // 3
                case "Warning":
                    btnOK.BringToFront();
                    btnOK.Location = new Point(btnCancel.Location.X, btnCancel.Location.Y);
                    picError.Image = Resource2.Image_Warning_64x64;
                    txtError.Text = Wrap(Error + "\r\n\r\n" + DetailedError, maxlength).Trim(); ;
                    txtfake.Text = "get focus";                    
                    Height = txtError.Height + 100;
                    break;
                    // 4
                case "OkCancel":
                    picError.Image = Resource2.Image_Info_32x32;
                    txtError.Text = Wrap(Error, maxlength).Trim(); ;
                    txtfake.Text = "get focus";                    
                    Height = txtError.Height + 100;
                    break;
                    // 5
                case "Ok":
                    btnOK.BringToFront();
                    btnOK.Location = new Point(btnCancel.Location.X, btnCancel.Location.Y);
                    picError.Image = Resource2.Image_Info_32x32;
                    txtError.Text = Wrap(Error, maxlength).Trim(); ;
                    txtfake.Text = "get focus";                    
                    Height = txtError.Height + 100;
                    break;
                    // 6
                case "YesNo":
                    picError.Image = Resource2.Image_Help_16x16;
                    txtError.Text = Wrap(Error, maxlength).Trim(); ;
                    txtfake.Text = "get focus";                    
                    Height = txtError.Height + 100;
                    break;

                    // 7
                case "FileReadOnly":
                    // Error is rebuilt from resource text and FileName, so any Error set by the
                    // caller is discarded for this type.
                    if (IsDeleting)
                    {
                        Error = Resource2.String_msg_DeleteReadonlyFile1 + " " + FileName + " " +
                            Resource2.String_msg_DeleteReadonlyFile2;
                    }
                    else
                    {
                        Error = Resource2.String_Msg_ReadOnly1 + " " + FileName + " " + Resource2.String_Msg_ReaOnly2;
                    }

                    picError.Image = Resource2.Image_Warning_16x16;
                    btnOK.Text = Resource2.String_MsgBox_Saveas;
                    btnOK.Visible = false;
                    // The overwrite button is created here and placed where OK was (x 266); OK is
                    // then hidden and shifted 84 pixels left to x 182.
                    KryptonButton btnOverwrite = new KryptonButton();
                    btnOverwrite.Text = Resource2.String_Msgbox_Overwrite;
                    btnOverwrite.Click += new EventHandler(btnOverwrite_Click);
                    kryptonPanel.Controls.Add(btnOverwrite);
                    btnOverwrite.Size = btnOK.Size;

                    btnOverwrite.Location = new Point(btnOK.Location.X, btnOK.Location.Y);
                    btnOverwrite.Anchor = AnchorStyles.Bottom;
                    btnOK.Location = new Point(btnOK.Location.X - 84, btnOK.Location.Y);

                    // The copy button is hidden only for this type.
                    btnclip.Visible = false;
                    txtError.Text = Wrap(Error, maxlength).Trim(); ;
                    Height = txtError.Height + 100;
                    break;

            }

            // Runs for every MessageType, including one that matches no case, which leaves the
            // designer layout and empty text.
            Text = MsgTitel;
        }
        public string FileName
        {
            get { return _filename; }
            set { _filename = value; }
        }

        /// <summary>
        /// Also read by btnDetails_Click and overwritten by SetMessageBox in the FileReadOnly case.
        /// </summary>
        public string Error
        {
            get { return _error; }
            set { _error = value; }
        }
        public string DetailedError
        {
            get { return _detailederror; }
            set { _detailederror = value; }
        }

        public string MessageType
        {
            get
            {
                return _messagetype;
            }
            set
            {
                _messagetype = value;
            }
        }
        public string MsgTitel
        {
            get
            {
                return _msgTitel;
            }
            set
            {
                _msgTitel = value;
            }
        }

        /// <summary>
        /// Chooses between the delete and save wording of the read-only message; used only for
        /// FileReadOnly.
        /// </summary>
        public bool IsDeleting
        {
            get { return _isdeleting; }
            set { _isdeleting = value; }
        }
    }
}
