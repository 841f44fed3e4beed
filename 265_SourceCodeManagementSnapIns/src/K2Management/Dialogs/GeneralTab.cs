/*
 * Settings page that reads server configuration values over WMI from the first managed server and
 * writes them back to all managed servers. The constructor builds a list of ConfigBinder objects,
 * each pairing a control with a WMI property name. Loading first fills the platform combo with the
 * installed framework choices, then lets every binder copy its property from the queried object
 * into its control. Saving queries the same object on each server, lets every binder write its
 * control's value into it, and calls Put. Validation runs each binder and records whether any of
 * them reports a change, which SettingsChanged exposes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Management;
using System.Resources;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using SourceCode.Management.SnapIns.Common;
using SourceCode.Management.SnapIns.Controls;
using Mmc = Microsoft.ManagementConsole;

namespace SourceCode.Management.SnapIns.K2Management.Dialogs
{
	/// <summary>
	/// Settings page that binds its controls to properties of the [Server].[Server] object in the
	/// root\CALRELIO WMI namespace on the managed servers.
	/// </summary>
	public class GeneralTab : ValidationContainer, ISettingsPage, IValidateContent, IServerManager
	{
		private bool _settingsChanged;
		private List<ConfigBinder> _binders;
		private ServerManager _serverManager;
		private IContainer components;
		private Label lblSeconds;
		private Label lblViewFlowRefresh;
		private Label lblLogDBConnection;
		private Label lblServerDBConnection;
		private Label lblPlatform;
		private Label lblPort;
		private TextBox txtPort;
		private TextBox txtViewFlowRefresh;
		private Button btnEditLog;
		private TextBox txtLogDBConnection;
		private Button btnEditServer;
		private TextBox txtServerDBConnection;
		private ComboBox cboPlatformVersion;
		private TextBox txtFromAddress;
		private Label lblFromAddress;
		private TextBox txtEmailServer;
		private Label lblEmailServer;

		public GeneralTab()
		{
			this.InitializeComponent();
			this._binders = new List<ConfigBinder>();
			// Resource mapping and binder creation happen only outside design mode; otherwise
			// _binders stays empty and load, save and validation touch no settings.
			if (!this.DesignMode)
			{
				ResourceManager resources = new ResourceManager("SourceCode.Management.SnapIns.K2Management.Dialogs.DialogResources", typeof(GeneralTab).Assembly);
				this.MapResources(resources);
				this.InitializeBinders();
			}
		}

		public ServerManager ServerManager
		{
			get { return this._serverManager; }
			set { this._serverManager = value; }
		}

		/// <summary>
		/// Only the first entry in Servers is read. Any exception in either block is swallowed, so
		/// on failure the controls keep whatever they held.
		/// </summary>
		protected override void OnLoadData()
		{
			try
			{
				WMIHelper helper = new WMIHelper(
				  "root\\CALRELIO",
				  this._serverManager.Servers[0].Host,
				  UserManager.Username);
				// This query runs before the binder query, so the combo already holds the
				// framework entries when the PlatformVersion binder loads its value.
				using (ManagementObject mo = helper.ExecuteQuerySingle("Select * From InstalledDotNetFrameworks"))
				{
					// A framework entry is offered only when its property on the queried object is
					// non-null.
					if (mo["Version2"] != null)
						this.cboPlatformVersion.Items.Add(".NET Framework 2");
					if (mo["Version4"] != null)
						this.cboPlatformVersion.Items.Add(".NET Framework 4");
				}
			}
			catch
			{
			}

			try
			{
				WMIHelper helper = new WMIHelper(
				  "root\\CALRELIO",
				  this._serverManager.Servers[0].Host,
				  UserManager.Username);
				using (ManagementObject mo = helper.ExecuteQuerySingle("Select * From [Server].[Server]"))
				{
					for (int i = 0; i < this._binders.Count; i++)
						this._binders[i].Load(mo);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Writes the same bound values to every server, not only the one they were read from. A
		/// failure on one server is reported and the loop goes on with the next server.
		/// </summary>
		protected override void OnSaveData()
		{
			foreach (Server server in this._serverManager.Servers)
			{
				try
				{
					WMIHelper helper = new WMIHelper(
					  "root\\CALRELIO",
					  server.Host,
					  UserManager.Username);
					// Each server's own object is queried, so Put writes over that server's
					// instance rather than copying the first server's object.
					using (ManagementObject mo = helper.ExecuteQuerySingle("Select * From [Server].[Server]"))
					{
						for (int i = 0; i < this._binders.Count; i++)
							this._binders[i].Save(mo);

						//Save over the original object
						mo.Put();
					}
				}
				catch (Exception ex)
				{
					MessageBox.Show(this, server.Host + ": " + ex.Message, "General", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		protected override void OnDeactivate()
		{
		}

		/// <summary>
		/// Opens a ConnectionStringEdit seeded with the label text and the current string. The text
		/// box changes only when the dialog returns OK, so Cancel leaves it as it was.
		/// </summary>
		private void btnEditServer_Click(object sender, EventArgs e)
		{
			ConnectionStringEdit stringEdit = new ConnectionStringEdit();
			stringEdit.grpHeader.Text = this.lblServerDBConnection.Text;
			stringEdit.txtString.Text = this.txtServerDBConnection.Text;
			DialogHost host = new DialogHost(stringEdit);
			if (host.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				this.txtServerDBConnection.Text = stringEdit.txtString.Text;
			}
		}

		/// <summary>
		/// Same flow as the server button, but for the log connection string.
		/// </summary>
		private void btnEditLog_Click(object sender, EventArgs e)
		{
			ConnectionStringEdit stringEdit = new ConnectionStringEdit();
			stringEdit.grpHeader.Text = this.lblLogDBConnection.Text;
			stringEdit.txtString.Text = this.txtLogDBConnection.Text;
			DialogHost host = new DialogHost(stringEdit);
			if (host.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				this.txtLogDBConnection.Text = stringEdit.txtString.Text;
			}
		}

		/// <summary>
		/// Each binder ties a control to a WMI property name. The port and refresh fields pass
		/// typeof(Int32), and the platform combo also gets a converter between its display text and
		/// the stored value.
		/// </summary>
		private void InitializeBinders()
		{
			this._binders.Add(new ConfigBinder(this.txtEmailServer, "SMTPServer", ""));
			this._binders.Add(new ConfigBinder(this.txtFromAddress, "SendMailFrom", ""));
			this._binders.Add(new ConfigBinder(this.txtLogDBConnection, "LogDBConnectionString", ""));
			this._binders.Add(new ConfigBinder(this.txtPort, "HostServerPort", "", typeof(Int32)));
			this._binders.Add(new ConfigBinder(this.txtServerDBConnection, "DBConnectionString", ""));
			this._binders.Add(new ConfigBinder(this.txtViewFlowRefresh, "ViewFlowRefreshTime", "", typeof(Int32)));
			this._binders.Add(new ConfigBinder(this.cboPlatformVersion, "PlatformVersion", "", typeof(string), new PlatformVersionConverter()));
		}

		/// <summary>
		/// OnSetValue maps the combo's display text to the stored version string and OnGetValue
		/// maps it back, for example ".NET Framework 4" to "v4" and "v4" to ".NET Framework 4".
		/// </summary>
		private class PlatformVersionConverter : IValueConverter
		{
			public object OnSetValue(object value)
			{
				if (value != null && value is string)
				{
					if (value.ToString() == ".NET Framework 2")
						return "v2.0.50727";
					else if (value.ToString() == ".NET Framework 4")
						return "v4";
				}
				// Null, non-string and unrecognised values are returned unchanged, so an unknown
				// stored version passes through as is.
				return value;
			}

			public object OnGetValue(object value)
			{
				if (value != null && value is string)
				{
					if (value.ToString() == "v2.0.50727")
						return ".NET Framework 2";
					else if (value.ToString() == "v4")
						return ".NET Framework 4";
				}

				return value;
			}
		}

		/// <summary>
		/// Every binder is validated even after an earlier one adds errors, so all errors are
		/// gathered in one pass. _settingsChanged is only ever set to true and is never reset here,
		/// so once a change is seen it stays reported.
		/// </summary>
		protected override void OnValidateContent(List<ValidationContentError> errors)
		{
			for (Int32 i = 0; i < this._binders.Count; i++)
			{
				this._binders[i].Validate(errors);
				if (this._binders[i].SettingChanged)
					this._settingsChanged = true;
			}
		}

		public bool SettingsChanged
		{
			get { return this._settingsChanged; }
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblSeconds = new System.Windows.Forms.Label();
			this.lblViewFlowRefresh = new System.Windows.Forms.Label();
			this.lblLogDBConnection = new System.Windows.Forms.Label();
			this.lblServerDBConnection = new System.Windows.Forms.Label();
			this.lblPlatform = new System.Windows.Forms.Label();
			this.lblPort = new System.Windows.Forms.Label();
			this.txtPort = new System.Windows.Forms.TextBox();
			this.txtViewFlowRefresh = new System.Windows.Forms.TextBox();
			this.btnEditLog = new System.Windows.Forms.Button();
			this.txtLogDBConnection = new System.Windows.Forms.TextBox();
			this.btnEditServer = new System.Windows.Forms.Button();
			this.txtServerDBConnection = new System.Windows.Forms.TextBox();
			this.cboPlatformVersion = new System.Windows.Forms.ComboBox();
			this.txtFromAddress = new System.Windows.Forms.TextBox();
			this.lblFromAddress = new System.Windows.Forms.Label();
			this.txtEmailServer = new System.Windows.Forms.TextBox();
			this.lblEmailServer = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblSeconds
			// 
			this.lblSeconds.AutoSize = true;
			this.lblSeconds.Location = new System.Drawing.Point(264, 189);
			this.lblSeconds.Name = "lblSeconds";
			this.lblSeconds.Size = new System.Drawing.Size(51, 13);
			this.lblSeconds.TabIndex = 33;
			this.lblSeconds.Text = "*seconds";
			// 
			// lblViewFlowRefresh
			// 
			this.lblViewFlowRefresh.AutoSize = true;
			this.lblViewFlowRefresh.Location = new System.Drawing.Point(4, 189);
			this.lblViewFlowRefresh.Name = "lblViewFlowRefresh";
			this.lblViewFlowRefresh.Size = new System.Drawing.Size(91, 13);
			this.lblViewFlowRefresh.TabIndex = 32;
			this.lblViewFlowRefresh.Text = "*ViewFlow refresh";
			// 
			// lblLogDBConnection
			// 
			this.lblLogDBConnection.AutoSize = true;
			this.lblLogDBConnection.Location = new System.Drawing.Point(4, 142);
			this.lblLogDBConnection.Name = "lblLogDBConnection";
			this.lblLogDBConnection.Size = new System.Drawing.Size(107, 13);
			this.lblLogDBConnection.TabIndex = 31;
			this.lblLogDBConnection.Text = "*Log DB Connection:";
			// 
			// lblServerDBConnection
			// 
			this.lblServerDBConnection.AutoSize = true;
			this.lblServerDBConnection.Location = new System.Drawing.Point(4, 92);
			this.lblServerDBConnection.Name = "lblServerDBConnection";
			this.lblServerDBConnection.Size = new System.Drawing.Size(120, 13);
			this.lblServerDBConnection.TabIndex = 30;
			this.lblServerDBConnection.Text = "*Server DB Connection:";
			// 
			// lblPlatform
			// 
			this.lblPlatform.AutoSize = true;
			this.lblPlatform.Location = new System.Drawing.Point(4, 62);
			this.lblPlatform.Name = "lblPlatform";
			this.lblPlatform.Size = new System.Drawing.Size(117, 13);
			this.lblPlatform.TabIndex = 29;
			this.lblPlatform.Text = "*.NET Platform version:";
			// 
			// lblPort
			// 
			this.lblPort.AutoSize = true;
			this.lblPort.Location = new System.Drawing.Point(4, 215);
			this.lblPort.Name = "lblPort";
			this.lblPort.Size = new System.Drawing.Size(33, 13);
			this.lblPort.TabIndex = 28;
			this.lblPort.Text = "*Port:";
			// 
			// txtPort
			// 
			this.txtPort.Location = new System.Drawing.Point(158, 212);
			this.txtPort.Name = "txtPort";
			this.txtPort.Size = new System.Drawing.Size(100, 20);
			this.txtPort.TabIndex = 27;
			// 
			// txtViewFlowRefresh
			// 
			this.txtViewFlowRefresh.Location = new System.Drawing.Point(158, 186);
			this.txtViewFlowRefresh.Name = "txtViewFlowRefresh";
			this.txtViewFlowRefresh.Size = new System.Drawing.Size(100, 20);
			this.txtViewFlowRefresh.TabIndex = 26;
			// 
			// btnEditLog
			// 
			this.btnEditLog.Location = new System.Drawing.Point(366, 136);
			this.btnEditLog.Name = "btnEditLog";
			this.btnEditLog.Size = new System.Drawing.Size(42, 24);
			this.btnEditLog.TabIndex = 25;
			this.btnEditLog.Text = "*Edit";
			this.btnEditLog.UseVisualStyleBackColor = true;
			this.btnEditLog.Click += new System.EventHandler(this.btnEditLog_Click);
			// 
			// txtLogDBConnection
			// 
			this.txtLogDBConnection.Location = new System.Drawing.Point(158, 136);
			this.txtLogDBConnection.Multiline = true;
			this.txtLogDBConnection.Name = "txtLogDBConnection";
			this.txtLogDBConnection.Size = new System.Drawing.Size(202, 44);
			this.txtLogDBConnection.TabIndex = 24;
			// 
			// btnEditServer
			// 
			this.btnEditServer.Location = new System.Drawing.Point(366, 86);
			this.btnEditServer.Name = "btnEditServer";
			this.btnEditServer.Size = new System.Drawing.Size(42, 24);
			this.btnEditServer.TabIndex = 23;
			this.btnEditServer.Text = "*Edit";
			this.btnEditServer.UseVisualStyleBackColor = true;
			this.btnEditServer.Click += new System.EventHandler(this.btnEditServer_Click);
			// 
			// txtServerDBConnection
			// 
			this.txtServerDBConnection.Location = new System.Drawing.Point(158, 86);
			this.txtServerDBConnection.Multiline = true;
			this.txtServerDBConnection.Name = "txtServerDBConnection";
			this.txtServerDBConnection.Size = new System.Drawing.Size(202, 44);
			this.txtServerDBConnection.TabIndex = 22;
			// 
			// cboPlatformVersion
			// 
			this.cboPlatformVersion.FormattingEnabled = true;
			this.cboPlatformVersion.Location = new System.Drawing.Point(158, 59);
			this.cboPlatformVersion.Name = "cboPlatformVersion";
			this.cboPlatformVersion.Size = new System.Drawing.Size(250, 21);
			this.cboPlatformVersion.TabIndex = 21;
			// 
			// txtFromAddress
			// 
			this.txtFromAddress.Location = new System.Drawing.Point(158, 33);
			this.txtFromAddress.Name = "txtFromAddress";
			this.txtFromAddress.Size = new System.Drawing.Size(250, 20);
			this.txtFromAddress.TabIndex = 20;
			// 
			// lblFromAddress
			// 
			this.lblFromAddress.AutoSize = true;
			this.lblFromAddress.Location = new System.Drawing.Point(4, 36);
			this.lblFromAddress.Name = "lblFromAddress";
			this.lblFromAddress.Size = new System.Drawing.Size(78, 13);
			this.lblFromAddress.TabIndex = 19;
			this.lblFromAddress.Text = "*From Address:";
			// 
			// txtEmailServer
			// 
			this.txtEmailServer.Location = new System.Drawing.Point(158, 7);
			this.txtEmailServer.Name = "txtEmailServer";
			this.txtEmailServer.Size = new System.Drawing.Size(250, 20);
			this.txtEmailServer.TabIndex = 18;
			// 
			// lblEmailServer
			// 
			this.lblEmailServer.AutoSize = true;
			this.lblEmailServer.Location = new System.Drawing.Point(3, 10);
			this.lblEmailServer.Name = "lblEmailServer";
			this.lblEmailServer.Size = new System.Drawing.Size(76, 13);
			this.lblEmailServer.TabIndex = 17;
			this.lblEmailServer.Text = "*E-mail Server:";
			// 
			// GeneralTab
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.lblSeconds);
			this.Controls.Add(this.lblViewFlowRefresh);
			this.Controls.Add(this.lblLogDBConnection);
			this.Controls.Add(this.lblServerDBConnection);
			this.Controls.Add(this.lblPlatform);
			this.Controls.Add(this.lblPort);
			this.Controls.Add(this.txtPort);
			this.Controls.Add(this.txtViewFlowRefresh);
			this.Controls.Add(this.btnEditLog);
			this.Controls.Add(this.txtLogDBConnection);
			this.Controls.Add(this.btnEditServer);
			this.Controls.Add(this.txtServerDBConnection);
			this.Controls.Add(this.cboPlatformVersion);
			this.Controls.Add(this.txtFromAddress);
			this.Controls.Add(this.lblFromAddress);
			this.Controls.Add(this.txtEmailServer);
			this.Controls.Add(this.lblEmailServer);
			this.Name = "GeneralTab";
			this.Size = new System.Drawing.Size(412, 390);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
