/*
 * A dialog for choosing whether to manage the local computer or a server picked through a
 * connection-string settings dialog, plus a display name. After it closes, callers read
 * UseLocalComputer, OtherComputer and DisplayName. _server is set only when the settings dialog is
 * accepted. OtherComputer returns it only while the "another computer" option is checked. The
 * display name starts as the machine name on load and is replaced by the host of each accepted
 * server.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using SourceCode.Management.SnapIns.Common;
using SourceCode.Management.SnapIns.Controls;
using SourceCode.Management.SnapIns.K2Management.Dialogs;

namespace SourceCode.Management.SnapIns.K2Management.FormViews
{
	public class InitializationWizard : Form
	{
		private Server _server;
		private IServiceProvider _serviceProvider;
		private IContainer components;
		private Label label1;
		private GroupBox groupBox1;
		private RadioButton rdoAnotherComputer;
		private RadioButton rdoLocal;
		private TextBox txtAnotherComputer;
		private Button btnCancel;
		private Button btnOK;
		private Label lblDisplayName;
		private TextBox txtDisplayName;
		private Button btnAnotherComputer;

		public InitializationWizard(IServiceProvider serviceProvider)
		{
			InitializeComponent();
			_serviceProvider = serviceProvider;
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			// The designer gives btnOK a DialogResult of OK, so setting None here is what keeps
			// the dialog open when the name is empty.
			if (string.IsNullOrEmpty(txtDisplayName.Text))
			{
				Helper.DisplayError(_serviceProvider.GetService<SnapIn>(), "Display Name cannot be blank.");
				DialogResult = DialogResult.None;
				return;
			}

			DialogResult = DialogResult.OK;
		}

		public bool UseLocalComputer
		{
			get { return rdoLocal.Checked; }
		}

		public Server OtherComputer
		{
			get
			{
				if (rdoAnotherComputer.Checked)
				{
					// This is still null if the settings dialog was never accepted.
					return _server;
				}
				return null;
			}
		}

		public string DisplayName
		{
			get { return txtDisplayName.Text; }
		}

		private void InitializationWizard_Load(object sender, EventArgs e)
		{
			LoadForm();
		}

		private void LoadForm()
		{
			txtDisplayName.Text = System.Environment.MachineName;
			this.Icon = Icons.K2Management161;
		}

		private void ShowServerSettings()
		{
			var k2ServerSettings = new K2ServerSettings();
			// Reopening the settings dialog prefills the connection string chosen earlier.
			if (_server != null && !string.IsNullOrEmpty(_server.ConnectionString))
			{
				k2ServerSettings.ConnectionString = _server.ConnectionString;
			}
			var modal = new DialogHost(k2ServerSettings)
			{
				Text = Resources.Dialog_AddServer
			};
			if (modal.ShowDialog() == DialogResult.OK)
			{
				// Canceling the settings dialog leaves the earlier server and both text boxes
				// unchanged.
				_server = new Server(k2ServerSettings.ConnectionString);
				txtAnotherComputer.Text = _server.Host;
				txtDisplayName.Text = _server.Host;
			}
		}

		private void btnAnotherComputer_Click(object sender, EventArgs e)
		{
			ShowServerSettings();
			// If the option was unchecked and the text is still empty (for example after a
			// cancel), checking it raises CheckedChanged, which opens the settings dialog a second
			// time.
			rdoAnotherComputer.Checked = true;
		}

		private void rdoAnotherComputer_CheckedChanged(object sender, EventArgs e)
		{
			// Once a server has been chosen, toggling back to this option keeps it rather than
			// prompting again.
			if (rdoAnotherComputer.Checked && string.IsNullOrEmpty(txtAnotherComputer.Text))
			{
				ShowServerSettings();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.btnAnotherComputer = new System.Windows.Forms.Button();
			this.txtAnotherComputer = new System.Windows.Forms.TextBox();
			this.rdoAnotherComputer = new System.Windows.Forms.RadioButton();
			this.rdoLocal = new System.Windows.Forms.RadioButton();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.lblDisplayName = new System.Windows.Forms.Label();
			this.txtDisplayName = new System.Windows.Forms.TextBox();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			//
			// label1
			//
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(13, 13);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(212, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Select the server farm you want to manage.";
			//
			// groupBox1
			//
			this.groupBox1.Controls.Add(this.btnAnotherComputer);
			this.groupBox1.Controls.Add(this.txtAnotherComputer);
			this.groupBox1.Controls.Add(this.rdoAnotherComputer);
			this.groupBox1.Controls.Add(this.rdoLocal);
			this.groupBox1.Location = new System.Drawing.Point(16, 30);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(312, 73);
			this.groupBox1.TabIndex = 1;
			this.groupBox1.TabStop = false;
			//
			// btnAnotherComputer
			//
			this.btnAnotherComputer.Location = new System.Drawing.Point(277, 44);
			this.btnAnotherComputer.Name = "btnAnotherComputer";
			this.btnAnotherComputer.Size = new System.Drawing.Size(24, 20);
			this.btnAnotherComputer.TabIndex = 3;
			this.btnAnotherComputer.Text = "...";
			this.btnAnotherComputer.UseVisualStyleBackColor = true;
			this.btnAnotherComputer.Click += new System.EventHandler(this.btnAnotherComputer_Click);
			//
			// txtAnotherComputer
			//
			this.txtAnotherComputer.Location = new System.Drawing.Point(127, 44);
			this.txtAnotherComputer.Name = "txtAnotherComputer";
			this.txtAnotherComputer.ReadOnly = true;
			this.txtAnotherComputer.Size = new System.Drawing.Size(144, 20);
			this.txtAnotherComputer.TabIndex = 2;
			//
			// rdoAnotherComputer
			//
			this.rdoAnotherComputer.AutoSize = true;
			this.rdoAnotherComputer.Location = new System.Drawing.Point(7, 44);
			this.rdoAnotherComputer.Name = "rdoAnotherComputer";
			this.rdoAnotherComputer.Size = new System.Drawing.Size(112, 17);
			this.rdoAnotherComputer.TabIndex = 1;
			this.rdoAnotherComputer.Text = "Another computer:";
			this.rdoAnotherComputer.UseVisualStyleBackColor = true;
			this.rdoAnotherComputer.CheckedChanged += new System.EventHandler(this.rdoAnotherComputer_CheckedChanged);
			//
			// rdoLocal
			//
			this.rdoLocal.AutoSize = true;
			this.rdoLocal.Checked = true;
			this.rdoLocal.Location = new System.Drawing.Point(7, 20);
			this.rdoLocal.Name = "rdoLocal";
			this.rdoLocal.Size = new System.Drawing.Size(291, 17);
			this.rdoLocal.TabIndex = 0;
			this.rdoLocal.TabStop = true;
			this.rdoLocal.Text = "Local computer (the computer this console is running on)";
			this.rdoLocal.UseVisualStyleBackColor = true;
			//
			// btnCancel
			//
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(253, 144);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			//
			// btnOK
			//
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(172, 144);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 4;
			this.btnOK.Text = "OK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			//
			// lblDisplayName
			//
			this.lblDisplayName.AutoSize = true;
			this.lblDisplayName.Location = new System.Drawing.Point(16, 121);
			this.lblDisplayName.Name = "lblDisplayName";
			this.lblDisplayName.Size = new System.Drawing.Size(72, 13);
			this.lblDisplayName.TabIndex = 5;
			this.lblDisplayName.Text = "Display Name";
			//
			// txtDisplayName
			//
			this.txtDisplayName.Location = new System.Drawing.Point(95, 118);
			this.txtDisplayName.Name = "txtDisplayName";
			this.txtDisplayName.Size = new System.Drawing.Size(233, 20);
			this.txtDisplayName.TabIndex = 6;
			//
			// InitializationWizard
			//
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(333, 175);
			this.Controls.Add(this.txtDisplayName);
			this.Controls.Add(this.lblDisplayName);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InitializationWizard";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Select Server Farm";
			this.Load += new System.EventHandler(this.InitializationWizard_Load);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

	}
}
