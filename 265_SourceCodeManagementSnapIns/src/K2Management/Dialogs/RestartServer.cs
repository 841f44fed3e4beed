/*
 * Modal prompt shown after settings change, offering to restart the server now, later, or not at
 * all. Each button's click handler records its choice in RestartOption. Both restart buttons
 * return DialogResult.OK, so callers must read RestartOption to tell them apart.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.Resources;
using SourceCode.Management.SnapIns.Controls;

namespace SourceCode.Management.SnapIns.K2Management.Dialogs
{
	public class RestartServer : Form
	{
		public enum RestartOptions
		{
			Cancel = 0,
			RestartNow,
			RestartLater
		}

		private IContainer components;
		private Label lblRestartServer;
		private Button btnCancel;
		private Button btnRestartLater;
		private Button btnRestartNow;

		public RestartServer()
		{
			InitializeComponent();

			if (!DesignMode)
			{
				// At runtime, replaces the designer texts with strings from the DialogResources
				// resource; this is skipped in the designer.
				var rm = new ResourceManager("SourceCode.Management.SnapIns.K2Management.Dialogs.DialogResources", Assembly.GetExecutingAssembly());
				var mapper = new ResourceMapper(rm);
				mapper.MapResources(this);
			}
		}

		/// <summary>
		/// Starts as Cancel (value 0), so closing the window without a button click also reads as
		/// Cancel.
		/// </summary>
		public RestartOptions RestartOption { get; set; }

		private void btnRestartNow_Click(object sender, EventArgs e)
		{
			this.RestartOption = RestartOptions.RestartNow;
		}

		private void btnRestartLater_Click(object sender, EventArgs e)
		{
			this.RestartOption = RestartOptions.RestartLater;
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			this.RestartOption = RestartOptions.Cancel;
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
			ComponentResourceManager resources = new ComponentResourceManager(typeof(RestartServer));
			this.lblRestartServer = new Label();
			this.btnCancel = new Button();
			this.btnRestartLater = new Button();
			this.btnRestartNow = new Button();
			this.SuspendLayout();
			// 
			// lblRestartServer
			// 
			this.lblRestartServer.AutoSize = true;
			this.lblRestartServer.Location = new Point(13, 13);
			this.lblRestartServer.Name = "lblRestartServer";
			this.lblRestartServer.Size = new Size(312, 13);
			this.lblRestartServer.TabIndex = 0;
			this.lblRestartServer.Text = "One or more settings were changed. K2 Server requires a restart.";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new Point(250, 49);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new Size(75, 23);
			this.btnCancel.TabIndex = 1;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
			// 
			// btnRestartLater
			// 
			this.btnRestartLater.DialogResult = DialogResult.OK;
			this.btnRestartLater.Location = new Point(163, 49);
			this.btnRestartLater.Name = "btnRestartLater";
			this.btnRestartLater.Size = new Size(81, 23);
			this.btnRestartLater.TabIndex = 2;
			this.btnRestartLater.Text = "Restart Later";
			this.btnRestartLater.UseVisualStyleBackColor = true;
			this.btnRestartLater.Click += new EventHandler(this.btnRestartLater_Click);
			// 
			// btnRestartNow
			// 
			this.btnRestartNow.DialogResult = DialogResult.OK;
			this.btnRestartNow.Location = new Point(82, 49);
			this.btnRestartNow.Name = "btnRestartNow";
			this.btnRestartNow.Size = new Size(75, 23);
			this.btnRestartNow.TabIndex = 3;
			this.btnRestartNow.Text = "Restart Now";
			this.btnRestartNow.UseVisualStyleBackColor = true;
			this.btnRestartNow.Click += new EventHandler(this.btnRestartNow_Click);
			// 
			// RestartServer
			// 
			this.AutoScaleDimensions = new SizeF(96F, 96F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size(335, 84);
			this.Controls.Add(this.btnRestartNow);
			this.Controls.Add(this.btnRestartLater);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.lblRestartServer);
			this.Icon = (Icon)resources.GetObject("$this.Icon");
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RestartServer";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Restart Server";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
