/*
 * A fixed dialog that shows the machine key, the stored license key and the license details, and
 * lets the user enter a new license key. On load, the service is started if it is stopped before
 * any licensing value is read. The apply picture or the Return key stores the key in the registry
 * and then starts or restarts the service. A start failure that leaves the registry's license
 * details at the not-found text keeps the dialog open with an error. Every other outcome sets
 * DialogResult.OK, and the cancel picture or Escape sets DialogResult.Cancel.
 */
using SourceCode.ServiceObjectModel.Core.Configuration;

using SteepValley.Windows.Forms.ThemedControls;

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SourceCode.ServiceObjectModel.Server.UI.Admin
{
	/// <summary>
	/// Summary description for frmActivation.
	/// </summary>
	public class frmActivation : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox pictureBox3;
		private XPTaskPanel xpTaskPanel1;
		private System.Windows.Forms.PictureBox pictureBox2;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public frmActivation()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox txtLicense;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtMachineKey;
		private System.Windows.Forms.TextBox txtDetails;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label lblError;
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmActivation));
            this.xpTaskPanel1 = new SteepValley.Windows.Forms.ThemedControls.XPTaskPanel();
            this.txtDetails = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.lblError = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.txtLicense = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.txtMachineKey = new System.Windows.Forms.TextBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.xpTaskPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            this.SuspendLayout();
            // 
            // xpTaskPanel1
            // 
            this.xpTaskPanel1.AutoScroll = true;
            this.xpTaskPanel1.BackColor = System.Drawing.Color.Transparent;
            this.xpTaskPanel1.Controls.Add(this.txtDetails);
            this.xpTaskPanel1.Controls.Add(this.label3);
            this.xpTaskPanel1.Controls.Add(this.lblError);
            this.xpTaskPanel1.Controls.Add(this.label2);
            this.xpTaskPanel1.Controls.Add(this.txtLicense);
            this.xpTaskPanel1.Controls.Add(this.label1);
            this.xpTaskPanel1.Controls.Add(this.txtMachineKey);
            this.xpTaskPanel1.Controls.Add(this.pictureBox2);
            this.xpTaskPanel1.Controls.Add(this.pictureBox3);
            this.xpTaskPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xpTaskPanel1.Location = new System.Drawing.Point(0, 0);
            this.xpTaskPanel1.Name = "xpTaskPanel1";
            this.xpTaskPanel1.Padding = new System.Windows.Forms.Padding(8, 0, 8, 8);
            this.xpTaskPanel1.Size = new System.Drawing.Size(298, 151);
            this.xpTaskPanel1.TabIndex = 1;
            this.xpTaskPanel1.ThemeFormat.BottomColor = System.Drawing.Color.White;
            this.xpTaskPanel1.ThemeFormat.TopColor = System.Drawing.Color.White;
            this.xpTaskPanel1.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.xpTaskPanel1_PreviewKeyDown);
            // 
            // txtDetails
            // 
            this.txtDetails.Location = new System.Drawing.Point(100, 65);
            this.txtDetails.Multiline = true;
            this.txtDetails.Name = "txtDetails";
            this.txtDetails.ReadOnly = true;
            this.txtDetails.Size = new System.Drawing.Size(186, 33);
            this.txtDetails.TabIndex = 63;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(14, 65);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(82, 13);
            this.label3.TabIndex = 62;
            this.label3.Text = "License Details:";
            // 
            // lblError
            // 
            this.lblError.AutoSize = true;
            this.lblError.ForeColor = System.Drawing.Color.Red;
            this.lblError.Location = new System.Drawing.Point(97, 91);
            this.lblError.Name = "lblError";
            this.lblError.Size = new System.Drawing.Size(0, 13);
            this.lblError.TabIndex = 61;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(14, 42);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(68, 13);
            this.label2.TabIndex = 59;
            this.label2.Text = "License Key:";
            // 
            // txtLicense
            // 
            this.txtLicense.Location = new System.Drawing.Point(100, 39);
            this.txtLicense.Name = "txtLicense";
            this.txtLicense.Size = new System.Drawing.Size(186, 20);
            this.txtLicense.TabIndex = 58;
            this.txtLicense.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.xpTaskPanel1_PreviewKeyDown);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(14, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(72, 13);
            this.label1.TabIndex = 57;
            this.label1.Text = "Machine Key:";
            // 
            // txtMachineKey
            // 
            this.txtMachineKey.Location = new System.Drawing.Point(100, 13);
            this.txtMachineKey.Name = "txtMachineKey";
            this.txtMachineKey.ReadOnly = true;
            this.txtMachineKey.Size = new System.Drawing.Size(186, 20);
            this.txtMachineKey.TabIndex = 56;
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
            this.pictureBox2.Location = new System.Drawing.Point(222, 106);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(64, 34);
            this.pictureBox2.TabIndex = 55;
            this.pictureBox2.TabStop = false;
            this.pictureBox2.Click += new System.EventHandler(this.pictureBox2_Click_1);
            // 
            // pictureBox3
            // 
            this.pictureBox3.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox3.Image")));
            this.pictureBox3.Location = new System.Drawing.Point(174, 106);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new System.Drawing.Size(42, 35);
            this.pictureBox3.TabIndex = 39;
            this.pictureBox3.TabStop = false;
            this.pictureBox3.Click += new System.EventHandler(this.pictureBox3_Click);
            // 
            // frmActivation
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(298, 151);
            this.Controls.Add(this.xpTaskPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmActivation";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "CALRELIO connect License";
            this.Load += new System.EventHandler(this.frmActivation_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmActivation_KeyDown);
            this.xpTaskPanel1.ResumeLayout(false);
            this.xpTaskPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The machine key is read first because GetMachineKey starts the service if it is stopped.
		/// The stored key and details are read only after that.
		/// </summary>
		private void frmActivation_Load(object sender, EventArgs e)
		{
			this.txtMachineKey.Text = this.GetMachineKey();
			string licensekey = this.GetLicenceKey();
            this.txtDetails.Text = this.GetLicenceDetails();
			this.txtLicense.Text = licensekey.Trim();
		}
        
        private void pictureBox2_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

		/// <summary>
		/// KeyPreview is on, so this handler sees Return and Escape even while a child control has
		/// focus. Return runs the apply handler and Escape runs the cancel handler, each with null
		/// arguments.
		/// </summary>
		private void frmActivation_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyCode == System.Windows.Forms.Keys.Return)
				this.pictureBox3_Click(null, null);

			if(e.KeyCode == System.Windows.Forms.Keys.Escape) 
				this.pictureBox2_Click(null, null);
			
		}

		/// <summary>
		/// The error label is cleared before the attempt. The details box is reloaded afterwards
		/// whether or not the key was accepted, so it always reflects what the registry now holds.
		/// </summary>
		private void pictureBox3_Click(object sender, EventArgs e)
		{
            this.Cursor = Cursors.WaitCursor;
            this.lblError.Text = "";

			if(this.SetLicenseKey(txtLicense.Text))
			{
				this.DialogResult = DialogResult.OK;
			}
            this.txtDetails.Text = this.GetLicenceDetails();
            this.Cursor = Cursors.Arrow;
		}

        private void pictureBox2_Click_1(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }


		/// <summary>
		/// Makes sure the service is running and returns the machine key.
		/// </summary>
		/// <returns></returns>
		private string GetMachineKey()
		{

			//
			// check if service basic service is running
			//
			if(!Repository.ServiceObjectModelServiceController.IsStarted(null)) 
			{
				// A start failure is swallowed here, and the machine key is still read from the
				// licensing configuration.
				try
				{
					Repository.ServiceObjectModelServiceController.Start(null);
				}
				catch{}
			}

			//
			// return machine key - will call the service connection
			//
			return Core.Configuration.Licensing.MachineKey;
		}

		private string GetLicenceKey()
		{
			return Core.Configuration.Licensing.LicenseKey;
		}

		private string GetLicenceDetails()
		{
            return Core.Configuration.Licensing.LicenseDetails;
		}

		/// <summary>
		/// When the text box is blank or only whitespace, the user is told, the box gets focus and
		/// false is returned before the registry is touched. Otherwise the key is written first,
		/// and the service is then started if stopped or restarted if running.
		/// </summary>
		private bool SetLicenseKey(string key)
		{		
			if(txtLicense.Text.Trim() == "")
			{
				MessageBox.Show("Please enter a License Key","Error",MessageBoxButtons.OK, MessageBoxIcon.Error);
				txtLicense.Focus();
				return false;
			}

			Registry.SetLicenseKey(key);


			//
			// restart service
			//
			if(!Repository.ServiceObjectModelServiceController.IsStarted(null)) 
			{
				// If starting or restarting throws, the key is reported invalid and false is
				// returned only when the registry's license details equal the not-found text. Any
				// other exception falls through to true.
				try
				{
					Repository.ServiceObjectModelServiceController.Start(null);
				}
                catch (Exception)
				{
                    //we are stopped and not able to start,
                    //which may be because the license is invalid
                    if (Core.Configuration.Registry.LicenseDetails() == "Valid CALRELIO connect License key not found.")
                    {
                        MessageBox.Show("Invalid License Key.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
				}
			}
            else
            {
                try
                {
                    Repository.ServiceObjectModelServiceController.Restart(null);
                }
                catch (Exception)
                {
                    if (Core.Configuration.Registry.LicenseDetails() == "Valid CALRELIO connect License key not found.")
                    {
                        MessageBox.Show("Invalid License Key.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }
            }		
			return true;
		}

		/// <summary>
		/// Attached to both the panel and the license text box, this handler maps Return and Escape
		/// to the same actions as the form's KeyDown handler.
		/// </summary>
		private void xpTaskPanel1_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			if(e.KeyCode == System.Windows.Forms.Keys.Return)
				this.pictureBox3_Click(null, null);

			if(e.KeyCode == System.Windows.Forms.Keys.Escape) 
				this.pictureBox2_Click(null, null);
			
		}
   	}
}
