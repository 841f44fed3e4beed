/*
 * Dialog content for entering a server connection: host and port, plus optional user, password,
 * domain, security label and integrated-security flag. The ConnectionString setter splits a saved
 * string into the controls and remembers it. The getter rebuilds a string from the controls, and
 * SettingChanged compares the two strings. Validation requires a server name and a port from 0 to
 * 65535.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SourceCode.Management.SnapIns.Controls;
using SourceCode.Hosting.Client.BaseAPI;

namespace SourceCode.Management.SnapIns.K2Management.Dialogs
{
	public class K2ServerSettings : DialogContent
	{
		/// <summary>
		/// Holds the last value given to the ConnectionString setter. It stays null until then, so
		/// SettingChanged reports true for a new entry.
		/// </summary>
		private String _originalValue;
		private String _hostForLabels;
		private IContainer components;
		private GroupBox grpBasic;
		private TextBox txtServerPort;
		private Label lblServerPort;
		private TextBox txtServerName;
		private Label lblServerName;
		private GroupBox grpAdvanced;
		private CheckBox chkIntegrated;
		private ComboBox cboLabel;
		private TextBox txtLabel;
		private Label lblLabel;
		private Label lblWindowsDomain;
		private System.Windows.Forms.MaskedTextBox maskedPassword;
		private Label lblPassword;
		private TextBox txtWindowsDomain;
		private TextBox txtUsername;
		private Label lblUsername;

		public K2ServerSettings()
		{
			this.InitializeComponent();

			if (!this.DesignMode)
			{
				new ResourceMapper("SourceCode.Management.SnapIns.K2Management.Dialogs.DialogResources", typeof(K2ServerSettings).Assembly).MapResources(this);
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (!this.DesignMode)
			{
				this.txtServerName.Focus();
			}
		}

		/// <summary>
		/// A missing port returns early, so the numeric check adds no second error for the same
		/// box. For example, "70000" parses but exceeds 65535, and "abc" fails to parse; both add
		/// the port error.
		/// </summary>
		protected override void OnValidateContent(List<ValidationContentError> errors)
		{
			if (String.IsNullOrEmpty(this.txtServerName.Text))
				errors.Add(new ValidationContentError(this.txtServerName, "Value is required."));

			if (String.IsNullOrEmpty(this.txtServerPort.Text))
			{
				errors.Add(new ValidationContentError(this.txtServerPort, "Value is required."));
				return;
			}

			Int32 iport;
			if (!Int32.TryParse(this.txtServerPort.Text, out iport) || iport < 0 || iport > 65535)
				errors.Add(new ValidationContentError(this.txtServerPort, "Please enter a valid port number"));
		}

		/// <summary>
		/// Locks the server name box so only the other fields can be changed.
		/// </summary>
		public void EditMode()
		{
			this.txtServerName.Enabled = false;
		}

		/// <summary>
		/// The name is returned upper-cased, the same as Host in ConnectionString, so "srv1" comes
		/// back as "SRV1".
		/// </summary>
		public String ServerName
		{
			get { return this.txtServerName.Text.ToUpper(); }
		}

		/// <summary>
		/// The getter upper-cases the host, always sets IsPrimaryLogin and a KeepAlive of 30, and
		/// parses the port with Convert.ToUInt32. That call throws on a blank or non-numeric port,
		/// so read this only after validation passes.
		/// </summary>
		public String ConnectionString
		{
			get
			{
				SCConnectionStringBuilder connStr = new SCConnectionStringBuilder();
				connStr.IsPrimaryLogin = true;
				connStr.Host = this.txtServerName.Text.ToUpper();
				connStr.Port = Convert.ToUInt32(this.txtServerPort.Text);
				connStr.Integrated = this.chkIntegrated.Checked;
				connStr.WindowsDomain = this.txtWindowsDomain.Text;
				connStr.SecurityLabelName = this.txtLabel.Text;
				connStr.UserID = this.txtUsername.Text;
				connStr.Password = this.maskedPassword.Text;
				connStr.KeepAlive = 30;
				return connStr.ToString();
			}
			// The raw string is kept before parsing so that SettingChanged compares against
			// exactly what was supplied.
			set
			{
				this._originalValue = value;
				SCConnectionStringBuilder saved = new SCConnectionStringBuilder(value);
				this.txtServerName.Text = saved.Host;
				this.txtServerPort.Text = saved.Port.ToString();
				this.txtUsername.Text = saved.UserID;
				this.txtWindowsDomain.Text = saved.WindowsDomain;
				this.maskedPassword.Text = saved.Password;
				this.chkIntegrated.Checked = saved.Integrated;
				this.txtLabel.Text = saved.SecurityLabelName;
			}
		}

		/// <summary>
		/// This is an ordinal string comparison against the rebuilt string. A saved value whose
		/// host was lower-case therefore compares unequal even when nothing was edited.
		/// </summary>
		public Boolean SettingChanged
		{
			get { return (this._originalValue != this.ConnectionString); }
		}

		/// <summary>
		/// When the name text differs ordinally from _hostForLabels, the label combo's items and
		/// text are cleared.
		/// </summary>
		private void txtServerName_Leave(object sender, EventArgs e)
		{
			if (String.CompareOrdinal(this.txtServerName.Text, this._hostForLabels) != 0)
			{
				this.cboLabel.Items.Clear();
				this.cboLabel.Text = "";
			}
		}

		protected override void Dispose(Boolean disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.grpBasic = new System.Windows.Forms.GroupBox();
			this.txtServerPort = new System.Windows.Forms.TextBox();
			this.lblServerPort = new System.Windows.Forms.Label();
			this.txtServerName = new System.Windows.Forms.TextBox();
			this.lblServerName = new System.Windows.Forms.Label();
			this.grpAdvanced = new System.Windows.Forms.GroupBox();
			this.txtLabel = new System.Windows.Forms.TextBox();
			this.chkIntegrated = new System.Windows.Forms.CheckBox();
			this.cboLabel = new System.Windows.Forms.ComboBox();
			this.lblLabel = new System.Windows.Forms.Label();
			this.lblWindowsDomain = new System.Windows.Forms.Label();
			this.maskedPassword = new System.Windows.Forms.MaskedTextBox();
			this.lblPassword = new System.Windows.Forms.Label();
			this.txtWindowsDomain = new System.Windows.Forms.TextBox();
			this.txtUsername = new System.Windows.Forms.TextBox();
			this.lblUsername = new System.Windows.Forms.Label();
			this.grpBasic.SuspendLayout();
			this.grpAdvanced.SuspendLayout();
			this.SuspendLayout();
			// 
			// grpBasic
			// 
			this.grpBasic.Controls.Add(this.txtServerPort);
			this.grpBasic.Controls.Add(this.lblServerPort);
			this.grpBasic.Controls.Add(this.txtServerName);
			this.grpBasic.Controls.Add(this.lblServerName);
			this.grpBasic.Dock = System.Windows.Forms.DockStyle.Top;
			this.grpBasic.Location = new System.Drawing.Point(0, 0);
			this.grpBasic.Name = "grpBasic";
			this.grpBasic.Size = new System.Drawing.Size(412, 73);
			this.grpBasic.TabIndex = 0;
			this.grpBasic.TabStop = false;
			this.grpBasic.Text = "*Basic:";
			// 
			// txtServerPort
			// 
			this.txtServerPort.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.txtServerPort.Location = new System.Drawing.Point(135, 41);
			this.txtServerPort.Name = "txtServerPort";
			this.txtServerPort.Size = new System.Drawing.Size(92, 20);
			this.txtServerPort.TabIndex = 1;
			// 
			// lblServerPort
			// 
			this.lblServerPort.AutoSize = true;
			this.lblServerPort.Location = new System.Drawing.Point(15, 44);
			this.lblServerPort.Name = "lblServerPort";
			this.lblServerPort.Size = new System.Drawing.Size(67, 13);
			this.lblServerPort.TabIndex = 2;
			this.lblServerPort.Text = "*Server Port:";
			// 
			// txtServerName
			// 
			this.txtServerName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.txtServerName.Location = new System.Drawing.Point(135, 15);
			this.txtServerName.Name = "txtServerName";
			this.txtServerName.Size = new System.Drawing.Size(264, 20);
			this.txtServerName.TabIndex = 0;
			this.txtServerName.Leave += new System.EventHandler(this.txtServerName_Leave);
			// 
			// lblServerName
			// 
			this.lblServerName.AutoSize = true;
			this.lblServerName.Location = new System.Drawing.Point(15, 18);
			this.lblServerName.Name = "lblServerName";
			this.lblServerName.Size = new System.Drawing.Size(76, 13);
			this.lblServerName.TabIndex = 0;
			this.lblServerName.Text = "*Server Name:";
			// 
			// grpAdvanced
			// 
			this.grpAdvanced.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.grpAdvanced.Controls.Add(this.txtLabel);
			this.grpAdvanced.Controls.Add(this.chkIntegrated);
			this.grpAdvanced.Controls.Add(this.cboLabel);
			this.grpAdvanced.Controls.Add(this.lblLabel);
			this.grpAdvanced.Controls.Add(this.lblWindowsDomain);
			this.grpAdvanced.Controls.Add(this.maskedPassword);
			this.grpAdvanced.Controls.Add(this.lblPassword);
			this.grpAdvanced.Controls.Add(this.txtWindowsDomain);
			this.grpAdvanced.Controls.Add(this.txtUsername);
			this.grpAdvanced.Controls.Add(this.lblUsername);
			this.grpAdvanced.Location = new System.Drawing.Point(0, 79);
			this.grpAdvanced.Name = "grpAdvanced";
			this.grpAdvanced.Size = new System.Drawing.Size(412, 145);
			this.grpAdvanced.TabIndex = 1;
			this.grpAdvanced.TabStop = false;
			this.grpAdvanced.Text = "*Advanced: (optional)";
			// 
			// txtLabel
			// 
			this.txtLabel.Location = new System.Drawing.Point(135, 93);
			this.txtLabel.Name = "txtLabel";
			this.txtLabel.Size = new System.Drawing.Size(264, 20);
			this.txtLabel.TabIndex = 7;
			// 
			// chkIntegrated
			// 
			this.chkIntegrated.Checked = true;
			this.chkIntegrated.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkIntegrated.Location = new System.Drawing.Point(18, 120);
			this.chkIntegrated.Name = "chkIntegrated";
			this.chkIntegrated.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.chkIntegrated.Size = new System.Drawing.Size(119, 17);
			this.chkIntegrated.TabIndex = 8;
			this.chkIntegrated.Text = "*Integrated Security";
			this.chkIntegrated.UseVisualStyleBackColor = true;
			// 
			// cboLabel
			// 
			this.cboLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.cboLabel.Enabled = false;
			this.cboLabel.FormattingEnabled = true;
			this.cboLabel.Location = new System.Drawing.Point(135, 93);
			this.cboLabel.Name = "cboLabel";
			this.cboLabel.Size = new System.Drawing.Size(156, 21);
			this.cboLabel.TabIndex = 5;
			this.cboLabel.Visible = false;
			// 
			// lblLabel
			// 
			this.lblLabel.AutoSize = true;
			this.lblLabel.Location = new System.Drawing.Point(15, 96);
			this.lblLabel.Name = "lblLabel";
			this.lblLabel.Size = new System.Drawing.Size(40, 13);
			this.lblLabel.TabIndex = 7;
			this.lblLabel.Text = "*Label:";
			// 
			// lblWindowsDomain
			// 
			this.lblWindowsDomain.AutoSize = true;
			this.lblWindowsDomain.Location = new System.Drawing.Point(15, 70);
			this.lblWindowsDomain.Name = "lblWindowsDomain";
			this.lblWindowsDomain.Size = new System.Drawing.Size(97, 13);
			this.lblWindowsDomain.TabIndex = 6;
			this.lblWindowsDomain.Text = "*Windows Domain:";
			// 
			// maskedPassword
			// 
			this.maskedPassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.maskedPassword.Location = new System.Drawing.Point(135, 41);
			this.maskedPassword.Name = "maskedPassword";
			this.maskedPassword.Size = new System.Drawing.Size(264, 20);
			this.maskedPassword.TabIndex = 3;
			this.maskedPassword.UseSystemPasswordChar = true;
			// 
			// lblPassword
			// 
			this.lblPassword.AutoSize = true;
			this.lblPassword.Location = new System.Drawing.Point(15, 44);
			this.lblPassword.Name = "lblPassword";
			this.lblPassword.Size = new System.Drawing.Size(60, 13);
			this.lblPassword.TabIndex = 4;
			this.lblPassword.Text = "*Password:";
			// 
			// txtWindowsDomain
			// 
			this.txtWindowsDomain.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.txtWindowsDomain.Location = new System.Drawing.Point(135, 67);
			this.txtWindowsDomain.Name = "txtWindowsDomain";
			this.txtWindowsDomain.Size = new System.Drawing.Size(264, 20);
			this.txtWindowsDomain.TabIndex = 4;
			// 
			// txtUsername
			// 
			this.txtUsername.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.txtUsername.Location = new System.Drawing.Point(135, 15);
			this.txtUsername.Name = "txtUsername";
			this.txtUsername.Size = new System.Drawing.Size(264, 20);
			this.txtUsername.TabIndex = 2;
			// 
			// lblUsername
			// 
			this.lblUsername.AutoSize = true;
			this.lblUsername.Location = new System.Drawing.Point(15, 18);
			this.lblUsername.Name = "lblUsername";
			this.lblUsername.Size = new System.Drawing.Size(62, 13);
			this.lblUsername.TabIndex = 0;
			this.lblUsername.Text = "*Username:";
			// 
			// K2ServerSettings
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.grpAdvanced);
			this.Controls.Add(this.grpBasic);
			this.Name = "K2ServerSettings";
			this.Size = new System.Drawing.Size(412, 227);
			this.grpBasic.ResumeLayout(false);
			this.grpBasic.PerformLayout();
			this.grpAdvanced.ResumeLayout(false);
			this.grpAdvanced.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion
	}
}
