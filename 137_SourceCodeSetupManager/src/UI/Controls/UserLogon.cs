/*
 * Hosts a credential entry control that keeps the typed user name and password in fields and
 * checks them through UserAccounts. Every edit in either text box copies both boxes into _user and
 * _password and clears the cached _valid flag, so the next ValidateUser call checks again. Before
 * checking, adminUserIsValid qualifies a bare user name with a domain, unless SQLUM is set, in
 * which case both the domain step and the check are skipped. The password is kept in plain form
 * internally, and the Password property converts to and from the encrypted form with a "PASSWORD"
 * prefix.
 */
#region Using

using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using CD;
using SourceCode.Install.Common;
using SourceCode.Install.Common.Classes;
using SourceCode.SetupManager.Common.Diagnostics;
using SourceCode.SetupManager.UI.Common;
using Encryption = SourceCode.Install.Common.Encryption;

#endregion

namespace SourceCode.SetupManager.UI.Controls
{
    public class UserLogon : Control
    {
        /// <summary>
        /// Set true by any text edit and false after a successful ValidateUser; it is exposed only
        /// through Evaluate.
        /// </summary>
        private bool _evaluate = true;
        private string _testIncorrectPassword = "Incorrect Password, please enter a valid Password.";
        private string _testInvalidUser = "Incorrect User Name, please enter a valid User Name.";
        private string _testMessageSuccess = "User Name and Password is correct.";
        private string _user = "";
        /// <summary>
        /// When true, ensureDomain leaves the name untouched, adminUserIsValid returns true without
        /// checking, and UseExistingCredentials keeps the test button disabled.
        /// </summary>
        public bool SQLUM;
        private string _buttonText;
        private string _existingLabel;
        /// <summary>
        /// Plain-text password; the Password setter and SetPassword strip the encrypted form before
        /// storing here.
        /// </summary>
        private string _password;
        private string _passwordLabel;
        private bool _showExistingCheckbox;
        private string _title;
        private bool _useExistingCredentials;
        private string _userLabel;
        /// <summary>
        /// Caches the last successful validation; it is cleared by any text edit or by turning
        /// existing credentials off.
        /// </summary>
        private bool _valid;
        /// <summary>
        /// While true, ctrl_TextChanged skips resetting the edited box's colour and font.
        /// </summary>
        private bool internalChange;

        public UserLogon()
        {
            InitializeComponent();
        }

        public event UserValidatedEventHandler UserValidated;

        public string ButtonText
        {
            get { return _buttonText; }
            set
            {
                _buttonText = value;
                btnTest.text = value;
            }
        }

        public bool Evaluate
        {
            get { return _evaluate; }
            set { _evaluate = value; }
        }

        public string ExistingLabel
        {
            get { return _existingLabel; }
            set
            {
                _existingLabel = value;
                cbExisting.Text = value;
            }
        }

        /// <summary>
        /// The getter returns the encrypted, prefixed form; the setter accepts either that form or
        /// plain text, so Password = Password round-trips to the same plain value.
        /// </summary>
        public string Password
        {
            get { return GetEncryptedPassword(); }
            set
            {
                SetPassword(value);
                txtPass.Text = _password;
            }
        }

        public string PasswordLabel
        {
            get { return _passwordLabel; }
            set
            {
                _passwordLabel = value;
                lblPass.Text = value;
            }
        }

        public Point PwdLabelLocation
        {
            get { return lblPass.Location; }
            set { lblPass.Location = value; }
        }

        public Point PwdRibbonLocation
        {
            set { lblap.Location = value; }
        }

        public Point PwdTextLocation
        {
            set { txtPass.Location = value; }
        }

        /// <summary>
        /// Setting this also checks or unchecks the box, which raises CheckedChanged when the state
        /// changes and so sets UseExistingCredentials to the same value; the title drops to Top 14
        /// when the box is hidden.
        /// </summary>
        public bool ShowExistingCheckbox
        {
            get { return _showExistingCheckbox; }

            set
            {
                cbExisting.Checked = value;
                cbExisting.Visible = value;
                _showExistingCheckbox = value;
                if (!value)
                {
                    lblAdminAcc.Top = 14;
                }
                else
                {
                    lblAdminAcc.Top = 0;
                }
            }
        }

        public Point TestBtnLocation
        {
            set { btnTest.Location = value; }
        }

        public string TestIncorrectPassword
        {
            get { return _testIncorrectPassword; }
            set { _testIncorrectPassword = value; }
        }

        public string TestInvalidUser
        {
            get { return _testInvalidUser; }
            set { _testInvalidUser = value; }
        }

        public string TestMessageSuccess
        {
            get { return _testMessageSuccess; }
            set { _testMessageSuccess = value; }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                lblAdminAcc.Text = value;
            }
        }

        /// <summary>
        /// True disables entry and marks the control valid without any check; false clears _valid
        /// and, if a user name is present, validates at once, which can open the domain dialog or
        /// failure messages.
        /// </summary>
        public bool UseExistingCredentials
        {
            get { return _useExistingCredentials; }
            set
            {
                txtName.Enabled = !value;
                txtPass.Enabled = !value;
                if (false == SQLUM)
                {
                    btnTest.Enabled = !value;
                }
                else
                {
                    btnTest.Enabled = false;
                }
                _useExistingCredentials = value;
                if (value)
                {
                    _valid = true;
                }
                else
                {
                    _valid = false;
                    if (false == string.IsNullOrEmpty(_user))
                    {
                        ValidateUser();
                    }
                }
            }
        }

        public Point UseExistingLocation
        {
            set { cbExisting.Location = value; }
        }

        public string User
        {
            get { return _user; }
            set
            {
                _user = value;
                txtName.Text = value;
            }
        }

        public string UserLabel
        {
            get { return _userLabel; }
            set
            {
                _userLabel = value;
                lblName.Text = value;
            }
        }

        public Point UserLabelLocation
        {
            get { return lblName.Location; }
            set { lblName.Location = value; }
        }

        public Point UserRibbonLocation
        {
            set { lblau.Location = value; }
        }

        public Point UserTextLocation
        {
            set { txtName.Location = value; }
        }

        /// <summary>
        /// ensureDomain runs first and may rewrite txtName.Text; the TextChanged event then
        /// refreshes _user and _password before they are checked below.
        /// </summary>
        public bool adminUserIsValid(bool showSuccess)
        {
            Install.Common.Classes.SC_Trace.Write("Validate user");
            ensureDomain(txtName);
            bool valid = true;
            if (true == SQLUM)
            {
                return true;
            }

            // Only this call decides the result; the user-name test further down merely chooses
            // which failure message to show.
            bool isValidCredentials = UserAccounts.IsValidPassword(_user.Trim(), _password);

            if (false == isValidCredentials)
            {
                Install.Common.Classes.SC_Trace.Write("Invalid password");
                valid = false;
            }
            else
            {
                if (showSuccess)
                {
                    MsgBox.Show(GetParent(), _testMessageSuccess, MsgBoxType.Success);
                }
                return valid;
            }

            // A failed check always returns false here; focus moves to whichever box is judged
            // wrong so the user can retype it.
            if (string.IsNullOrEmpty(txtName.Text) || false == UserAccounts.IsValidUserName(txtName.Text.Trim()))
            {
                Install.Common.Classes.SC_Trace.Write("Invalid user: {0}", txtName.Text);
                txtName.Focus();
                txtName.SelectAll();
                MsgBox.Show(GetParent(), _testInvalidUser, MsgBoxType.Failure);
            }
            else
            {
                Install.Common.Classes.SC_Trace.Write("Incorrect password");
                txtPass.Focus();
                txtPass.SelectAll();
                MsgBox.Show(GetParent(), _testIncorrectPassword, MsgBoxType.Failure);
            }

            return valid;
        }

        /// <summary>
        /// The walk starts at the parent's parent and climbs until a Main is found; if the chain
        /// runs out, c becomes null, c.Parent throws, and null is returned so message boxes open
        /// without an owner.
        /// </summary>
        public Main GetParent()
        {
            Main parentMain = null;
            try
            {
                Control c = Parent;
                while (parentMain == null)
                {
                    c = c.Parent;
                    parentMain = c as Main;
                }
            }
            catch (Exception)
            {
                // not caught in a main form - return null and display
                // dialog without parent
                return null;
            }
            return parentMain;
        }

        public string GetDecryptedPassword()
        {
            return _password;
        }

        /// <summary>
        /// The prefix lets SetPassword tell a decrypted password apart from text that merely
        /// decrypts without error.
        /// </summary>
        public string GetEncryptedPassword()
        {
            return Encryption.Encrypt("PASSWORD" + _password);
        }

        public void ReadOnlyUser(bool state)
        {
            txtName.Enabled = state;
        }

        /// <summary>
        /// If decryption throws, or its result lacks the prefix, the input is taken as a plain
        /// password.
        /// </summary>
        public void SetPassword(string sPassword)
        {
            try
            {
                string sDecrypt = Encryption.Decrypt(sPassword);
                if (sDecrypt.StartsWith("PASSWORD"))
                {
                    _password = sDecrypt.Replace("PASSWORD", String.Empty);
                }
                else
                {
                    _password = sPassword;
                }
            }
            catch
            {
                _password = sPassword;
            }
            // Setting the box fires ctrl_TextChanged, which copies the box back into _password and
            // clears _valid.
            txtPass.Text = _password;
        }

        /// <summary>
        /// _user is refreshed from the box, and a cached or existing-credentials result returns
        /// true without a check; an exception thrown during validation counts as invalid.
        /// </summary>
        public bool ValidateUser()
        {
            _user = txtName.Text;
            if (_valid || _useExistingCredentials)
            {
                _evaluate = false;
                return true;
            }
            try
            {
                if (adminUserIsValid(false))
                {
                    _evaluate = false;
                    _valid = true;
                    return true;
                }
                _valid = false;
                return false;
            }
            catch
            {
                _valid = false;
                return false;
            }
        }

        /// <summary>
        /// Narrows the layout and is not idempotent, since each call shifts again. With designer
        /// values, txtPass and txtName become 310-77=233 wide, btnTest.Left becomes 430-100-77=253,
        /// and btnTest.Top becomes 70+22+10=102, below the password box.
        /// </summary>
        internal void SmallBox()
        {
            txtName.Left = txtName.Left - 100;
            txtPass.Left = txtPass.Left - 100;
            lblap.Left = lblap.Left - 100;
            lblau.Left = lblau.Left - 100;
            txtPass.Width = txtPass.Width - btnTest.Width;
            txtName.Width = txtPass.Width;
            btnTest.Left = btnTest.Left - 100 - btnTest.Width;
            btnTest.Top = txtPass.Top + txtPass.Height + 10;
            lblName.Left = lblName.Left - 40;
            lblPass.Left = lblPass.Left - 40;
            lblAdminAcc.Left = lblAdminAcc.Left - 40;
            lblAdminAcc.Top = lblAdminAcc.Top - 5;
            lblAdminAcc.Font = new Font(lblAdminAcc.Font.FontFamily, lblAdminAcc.Font.Size - 1.0f, FontStyle.Regular);
            btnTest.text = "&Test";
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);
        }

        /// <summary>
        /// Validation runs once, showing a success message on pass, and subscribers receive that
        /// same result instead of it being computed twice.
        /// </summary>
        private void btnAdminBrowse_Click(object sender, EventArgs e)
        {
            if (UserValidated != null)
            {
                UserValidated(new UserValidatedEventHandlerArgs(adminUserIsValid(true)));
                return;
            }
            adminUserIsValid(true);
        }

        /// <summary>
        /// Routes the checkbox through the property so the enabling and validity rules stay in one
        /// place.
        /// </summary>
        private void cbExisting_CheckedChanged(object sender, EventArgs e)
        {
            UseExistingCredentials = cbExisting.Checked;
        }

        private void ctrl_GotFocus(object sender, EventArgs e)
        {
            ((TextBox)sender).SelectAll();
        }

        /// <summary>
        /// Shared by both text boxes, so an edit to either one refreshes both stored values and
        /// invalidates the cached result.
        /// </summary>
        private void ctrl_TextChanged(object sender, EventArgs e)
        {
            _evaluate = true;
            Control c = (Control)sender;
            if (!internalChange)
            {
                c.ForeColor = Color.Black;
                c.Font = new Font(c.Font.FontFamily, c.Font.Size);
            }
            _user = txtName.Text;
            _password = txtPass.Text;
            _valid = false;
        }

        /// <summary>
        /// A name without a domain gets one prefixed. If lookup finds several domains, the user
        /// picks one in a dialog; with exactly one, that one is used; with none, or if lookup
        /// fails, Environment.UserDomainName is used. For example, "bob" with the single domain
        /// CORP becomes CORP\bob.
        /// </summary>
        private void ensureDomain(TextBox ctrl)
        {
            // CR 80788 SM: No domain required when using SQL auth
            if (true == SQLUM)
            {
                return;
            }

            try
            {
                if (false == userNameContainsDomainName(ctrl.Text.Trim()))
                {
                    string defaultDomain = Environment.UserDomainName;
                    try
                    {
                        // The domain list is fetched once and kept in Global.lDomains for later
                        // calls.
                        if (Global.lDomains == null)
                        {
                            Global.lDomains = Network.GetDomainList();
                        }
                        if (Global.lDomains.Count > 1)
                        {
                            Domain domain = new Domain(Global.lDomains);
                            domain.ShowDialog();
                            defaultDomain = domain.SelectedDomain;
                        }
                        else if (Global.lDomains.Count == 1)
                        {
                            defaultDomain = Global.lDomains[0];
                        }
                    }
                    catch (Exception d)
                    {
                        // A failed lookup is reported only on a domain-joined machine; in a
                        // workgroup it is silently ignored and the default domain is still
                        // applied.
                        if (Network.IsInDomain())
                        {
                            Error error = new Error(Global.GetString("DOMAIN_LOOKUP_FAILURE"), string.Empty, d);
                            error.ShowDialog();
                            error.Dispose();
                            SourceCodeLog.LogMsg(this.ToString(), "Could not display domain prompt due to a problem getting the list of domains: " + d.Message, 0, true);
                        }
                    }
                    // Stray separators are removed before prefixing, so "bob@" (which fails the
                    // domain test) becomes CORP\bob rather than CORP\bob@.
                    ctrl.Text = ctrl.Text.Trim().Replace("\\", string.Empty);
                    ctrl.Text = ctrl.Text.Replace("@", string.Empty);
                    ctrl.Text = defaultDomain + "\\" + ctrl.Text;
                }
            }
            catch (Exception ex)
            {
                Error error = new Error(Global.GetString("DOMAIN_LOOKUP_FAILURE"), string.Empty, ex);
                error.ShowDialog();
                error.Dispose();
                SourceCodeLog.LogMsg(this.ToString(), "Problem encountered when trying to load list of domains: " + ex.Message, 0, true);
            }
        }

        private void UserLogon_GotFocus(object sender, EventArgs e)
        {
            txtName.Focus();
        }

        /// <summary>
        /// Determines whether the user name contains a domain name.  It considers 2 possible syntax of domainq\user and usesr@domain.
        /// </summary>
        /// <param name="username">The username</param>
        /// <returns></returns>
        private bool userNameContainsDomainName(string username)
        {
            // "@" is tested before "\", and a name counts as qualified only if it splits into
            // exactly two non-empty parts: "bob@corp" passes, while "\bob" (one part) and "a\b\c"
            // (three parts) fail.
            string[] splitSeparator = new string[1];

            if (username.Contains("@"))
            {
                splitSeparator[0] = "@";
                return username.Split(splitSeparator, StringSplitOptions.RemoveEmptyEntries).Length == 2;
            }

            if (username.Contains(@"\"))
            {
                splitSeparator[0] = @"\";
                return username.Split(splitSeparator, StringSplitOptions.RemoveEmptyEntries).Length == 2;
            }

            return false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Windows Form Designer generated code
        /// <summary>
        /// lblap and lblau are 3-pixel red strips placed just left of the password and name boxes
        /// (x 193 against 197); both boxes share the same TextChanged and GotFocus handlers.
        /// </summary>
        private void InitializeComponent()
        {
            lblap = new System.Windows.Forms.Label();
            lblau = new System.Windows.Forms.Label();
            btnTest = new SC_Button.SC_Button();
            lblAdminAcc = new System.Windows.Forms.Label();
            txtPass = new System.Windows.Forms.TextBox();
            txtName = new System.Windows.Forms.TextBox();
            lblPass = new System.Windows.Forms.Label();
            lblName = new System.Windows.Forms.Label();
            cbExisting = new System.Windows.Forms.CheckBox();
            SuspendLayout();
            //
            // lblap
            //
            lblap.AutoSize = true;
            lblap.BackColor = System.Drawing.Color.Firebrick;
            lblap.Location = new System.Drawing.Point(193, 70);
            lblap.MaximumSize = new System.Drawing.Size(3, 22);
            lblap.MinimumSize = new System.Drawing.Size(3, 22);
            lblap.Name = "lblap";
            lblap.Size = new System.Drawing.Size(3, 22);
            lblap.TabIndex = 73;
            //
            // lblau
            //
            lblau.AutoSize = true;
            lblau.BackColor = System.Drawing.Color.Firebrick;
            lblau.Location = new System.Drawing.Point(193, 38);
            lblau.MaximumSize = new System.Drawing.Size(3, 22);
            lblau.MinimumSize = new System.Drawing.Size(3, 22);
            lblau.Name = "lblau";
            lblau.Size = new System.Drawing.Size(3, 22);
            lblau.TabIndex = 72;
            //
            // btnTest
            //
            btnTest.BackColor = System.Drawing.Color.Transparent;
            btnTest.ButtonBorderMask = Properties.Resources.buttonEdgeWhite;

            btnTest.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            btnTest.Cursor = System.Windows.Forms.Cursors.Hand;
            btnTest.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            btnTest.ForeColor = System.Drawing.Color.White;
            btnTest.Location = new System.Drawing.Point(430, 38);
            btnTest.Margin = new System.Windows.Forms.Padding(0);
            btnTest.Name = "btnTest";
            btnTest.Size = new System.Drawing.Size(77, 22);
            btnTest.TabIndex = 4;
            btnTest.Text = "&Search";

            btnTest.SC_Button_Clicked += new SC_Button.SC_Button.SC_Button_ClickEventr(btnAdminBrowse_Click);
            //
            // lblAdminAcc
            //
            lblAdminAcc.AutoSize = true;
            lblAdminAcc.BackColor = System.Drawing.Color.Transparent;
            lblAdminAcc.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            lblAdminAcc.Location = new System.Drawing.Point(42, 0);
            lblAdminAcc.Name = "lblAdminAcc";
            lblAdminAcc.Size = new System.Drawing.Size(240, 16);
            lblAdminAcc.TabIndex = 70;
            lblAdminAcc.Text = "CALRELIO BlackPoint Administrator Account";
            lblAdminAcc.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            //
            // txtPass
            //
            txtPass.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            txtPass.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            txtPass.Location = new System.Drawing.Point(197, 70);
            txtPass.Name = "txtPass";
            txtPass.PasswordChar = char.Parse("●");
            txtPass.Size = new System.Drawing.Size(310, 22);
            txtPass.TabIndex = 3;
            txtPass.TextChanged += new EventHandler(ctrl_TextChanged);
            txtPass.GotFocus += new EventHandler(ctrl_GotFocus);
            txtPass.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            //
            // txtName
            //
            txtName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            txtName.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            txtName.Location = new System.Drawing.Point(197, 38);
            txtName.Name = "txtName";
            txtName.Size = new System.Drawing.Size(228, 22);
            txtName.TabIndex = 1;
            txtName.TextChanged += new EventHandler(ctrl_TextChanged);
            txtName.GotFocus += new EventHandler(ctrl_GotFocus);
            txtName.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            //
            // lblPass
            //
            lblPass.AutoSize = true;
            lblPass.BackColor = System.Drawing.Color.Transparent;
            lblPass.Font = new System.Drawing.Font("Verdana", 9F);
            lblPass.Location = new System.Drawing.Point(42, 72);
            lblPass.Name = "lblPass";
            lblPass.Size = new System.Drawing.Size(63, 15);
            lblPass.TabIndex = 67;
            lblPass.Text = "Password";
            lblPass.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            //
            // lblName
            //
            lblName.AutoSize = true;
            lblName.BackColor = System.Drawing.Color.Transparent;
            lblName.Font = new System.Drawing.Font("Verdana", 9F);
            lblName.Location = new System.Drawing.Point(42, 40);
            lblName.Name = "lblName";
            lblName.Size = new System.Drawing.Size(71, 15);
            lblName.TabIndex = 66;
            lblName.Text = "User Name";
            lblName.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            //
            // cbExisting
            //
            cbExisting.AutoSize = true;
            cbExisting.Location = new System.Drawing.Point(44, 19);
            cbExisting.Name = "cbExisting";
            cbExisting.Size = new System.Drawing.Size(139, 17);
            cbExisting.TabIndex = 0;
            cbExisting.Text = "Use Existing Credentials";
            cbExisting.UseVisualStyleBackColor = true;
            cbExisting.Visible = false;
            cbExisting.CheckedChanged += new EventHandler(cbExisting_CheckedChanged);
            //
            // UserLogon
            //
            BackColor = System.Drawing.Color.White;
            Controls.Add(lblap);
            Controls.Add(lblau);
            Controls.Add(btnTest);
            Controls.Add(lblAdminAcc);
            Controls.Add(txtPass);
            Controls.Add(txtName);
            Controls.Add(lblPass);
            Controls.Add(lblName);
            Controls.Add(cbExisting);
            GotFocus += new EventHandler(UserLogon_GotFocus);
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion

        public System.Windows.Forms.Label lblAdminAcc;
        public System.Windows.Forms.TextBox txtName;
        public System.Windows.Forms.Label lblPass;
        public System.Windows.Forms.Label lblName;
        public System.Windows.Forms.TextBox txtPass;
        public SC_Button.SC_Button btnTest;
        private System.Windows.Forms.Label lblap;
        private System.Windows.Forms.Label lblau;
        private System.Windows.Forms.CheckBox cbExisting;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Widens the layout by 36 pixels compared with the designer values: txtPass goes from 310
        /// to 346, txtName from 228 to 264, and btnTest moves from x 430 to 466.
        /// </summary>
        public void reportSizes()
        {
            txtPass.Size = new System.Drawing.Size(346, 22);
            btnTest.Location = new System.Drawing.Point(466, 38);
            txtName.Size = new System.Drawing.Size(264, 22);
        }
    }

    /// <summary>
    /// Carries the result of adminUserIsValid to UserValidated subscribers when the test button is
    /// clicked.
    /// </summary>
    public class UserValidatedEventHandlerArgs : EventArgs
    {
        private bool _isValid;

        public UserValidatedEventHandlerArgs(bool isValid)
        {
            _isValid = isValid;
        }

        public bool IsValid
        {
            get { return _isValid; }
            set { _isValid = value; }
        }
    }
}
