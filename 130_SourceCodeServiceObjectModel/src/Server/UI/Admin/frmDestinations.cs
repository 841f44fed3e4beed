/*
 * A Windows Forms dialog that creates or edits one destination of a destination class that belongs
 * to a connector. The caller sets internalConnector, internalDestinationClass and, when editing,
 * internalDestination before showing it. If internalConnector is null, Load does nothing. Load
 * builds the parameter grid from the connector metadata plus the parameters reported by the
 * connector's communication interface, and shows any stored connection string masked. Saving
 * checks the name, puts back the masked connection string, creates or updates the destination, and
 * writes the grid parameters as destination settings. It can then open a login dialog to test the
 * connection. Parameters of type collection are edited through a drop-down placed inside the
 * grid's value cell.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Text.RegularExpressions;
using OM = SourceCode.ServiceObjectModel.Core;
using DS = SourceCode.ServiceObjectModel.Server.DataStorage;
using RS = SourceCode.ServiceObjectModel.Server.Runtime;
using SourceCode.ServiceObjectModel.Server.Runtime.Classes;

namespace SourceCode.ServiceObjectModel.Server.UI.Admin
{
	/// <summary>
	/// Summary description for frmDestination.
	/// </summary>
	public class frmDestinations : System.Windows.Forms.Form
	{
		private System.ComponentModel.Container components;
		SteepValley.Windows.Forms.ThemedControls.XPTaskPanel xpTaskPanel1;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.DataGrid dgProxyParams;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.TextBox tbDescription;
		private System.Windows.Forms.TextBox tbName;
		private System.Windows.Forms.TextBox tbSystem;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.PictureBox pictureBox3;
		private System.Windows.Forms.PictureBox pictureBox2;
		private System.Windows.Forms.PictureBox pictureBox4;
		private System.Windows.Forms.DataGridTableStyle dataGridTableStyle1;
		private System.Windows.Forms.DataGridTextBoxColumn colParamName;
		private System.Windows.Forms.DataGridTextBoxColumn colParamValue;
	
		/// <summary>
		/// Grid rows for the parameters, bound as the grid's data source. Load fills it, the cell
		/// handler reads it by row position and the combo handler by name, and
		/// getDestinationSettings saves it.
		/// </summary>
		private RS.Classes.ProxyParameterList dgProxyparameter= new ProxyParameterList();
		SteepValley.Windows.Forms.ThemedControls.XPTaskBox xpTaskBox1;
		/// <summary>
		/// Loaded from the connector's Path in Load. It supplies the logo, the defined connection
		/// parameters and the choices for collection parameters.
		/// </summary>
		RS.Backend.ICommunicationInterface communicationInterface;
		public DS.Connector internalConnector;
		public DS.DestinationClass internalDestinationClass;
		/// <summary>
		/// Null means a new destination. The first successful save assigns it, so later saves
		/// update the same destination.
		/// </summary>
		public DS.Destination internalDestination;
		private System.Windows.Forms.CheckBox cbShareWithOthers;

		/// <summary>
		/// The name as it was loaded or last tested. isNameUnique skips the duplicate check when
		/// the typed name equals it, ignoring case.
		/// </summary>
		private string _currentDestination="";

	    private string _maskedConnectionString = string.Empty;
	    private string _originalConnectionString = string.Empty;
	    /// <summary>
	    /// Must stay the bullet character U+2022, because UpdateProxyParameters recognises the
	    /// masked value with a regex built on that character.
	    /// </summary>
	    private char _connectionStringMask = '•';
	    /// <summary>
	    /// A stored connection string of any length is shown as exactly this many bullets, for
	    /// example 15 of them.
	    /// </summary>
	    private int _connectionStringMaskLength = 15;
		
		public frmDestinations()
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
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmDestinations));
            this.xpTaskPanel1 = new SteepValley.Windows.Forms.ThemedControls.XPTaskPanel();
            this.xpTaskBox1 = new SteepValley.Windows.Forms.ThemedControls.XPTaskBox();
            this.cbShareWithOthers = new System.Windows.Forms.CheckBox();
            this.pictureBox4 = new System.Windows.Forms.PictureBox();
            this.tbName = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.label3 = new System.Windows.Forms.Label();
            this.tbSystem = new System.Windows.Forms.TextBox();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.dgProxyParams = new System.Windows.Forms.DataGrid();
            this.dataGridTableStyle1 = new System.Windows.Forms.DataGridTableStyle();
            this.colParamName = new System.Windows.Forms.DataGridTextBoxColumn();
            this.colParamValue = new System.Windows.Forms.DataGridTextBoxColumn();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.tbDescription = new System.Windows.Forms.TextBox();
            this.xpTaskPanel1.SuspendLayout();
            this.xpTaskBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgProxyParams)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // xpTaskPanel1
            // 
            this.xpTaskPanel1.AutoScroll = true;
            this.xpTaskPanel1.BackColor = System.Drawing.Color.Transparent;
            this.xpTaskPanel1.Controls.Add(this.xpTaskBox1);
            this.xpTaskPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xpTaskPanel1.Location = new System.Drawing.Point(0, 0);
            this.xpTaskPanel1.Name = "xpTaskPanel1";
            this.xpTaskPanel1.Padding = new System.Windows.Forms.Padding(8, 0, 8, 8);
            this.xpTaskPanel1.Size = new System.Drawing.Size(538, 346);
            this.xpTaskPanel1.TabIndex = 0;
            this.xpTaskPanel1.ThemeFormat.BottomColor = System.Drawing.Color.White;
            this.xpTaskPanel1.ThemeFormat.TopColor = System.Drawing.Color.White;
            // 
            // xpTaskBox1
            // 
            this.xpTaskBox1.BackColor = System.Drawing.Color.Transparent;
            this.xpTaskBox1.Controls.Add(this.cbShareWithOthers);
            this.xpTaskBox1.Controls.Add(this.pictureBox4);
            this.xpTaskBox1.Controls.Add(this.tbName);
            this.xpTaskBox1.Controls.Add(this.label2);
            this.xpTaskBox1.Controls.Add(this.pictureBox2);
            this.xpTaskBox1.Controls.Add(this.label3);
            this.xpTaskBox1.Controls.Add(this.tbSystem);
            this.xpTaskBox1.Controls.Add(this.pictureBox3);
            this.xpTaskBox1.Controls.Add(this.panel1);
            this.xpTaskBox1.Controls.Add(this.label1);
            this.xpTaskBox1.Controls.Add(this.dgProxyParams);
            this.xpTaskBox1.Controls.Add(this.pictureBox1);
            this.xpTaskBox1.Controls.Add(this.tbDescription);
            this.xpTaskBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xpTaskBox1.HeaderText = "";
            this.xpTaskBox1.Location = new System.Drawing.Point(8, 0);
            this.xpTaskBox1.Name = "xpTaskBox1";
            this.xpTaskBox1.Padding = new System.Windows.Forms.Padding(4, 44, 4, 4);
            this.xpTaskBox1.Size = new System.Drawing.Size(522, 338);
            this.xpTaskBox1.TabIndex = 26;
            this.xpTaskBox1.ThemeFormat.BodyColor = System.Drawing.Color.White;
            this.xpTaskBox1.ThemeFormat.BodyFont = new System.Drawing.Font("Tahoma", 8F);
            this.xpTaskBox1.ThemeFormat.BodyTextColor = System.Drawing.Color.Black;
            this.xpTaskBox1.ThemeFormat.BorderColor = System.Drawing.Color.Black;
            this.xpTaskBox1.ThemeFormat.ChevronDown = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronDown")));
            this.xpTaskBox1.ThemeFormat.ChevronDownHighlight = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronDownHighlight")));
            this.xpTaskBox1.ThemeFormat.ChevronUp = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronUp")));
            this.xpTaskBox1.ThemeFormat.ChevronUpHighlight = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronUpHighlight")));
            this.xpTaskBox1.ThemeFormat.HeaderFont = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            this.xpTaskBox1.ThemeFormat.HeaderTextColor = System.Drawing.Color.White;
            this.xpTaskBox1.ThemeFormat.HeaderTextHighlightColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.xpTaskBox1.ThemeFormat.LeftHeaderColor = System.Drawing.Color.Black;
            this.xpTaskBox1.ThemeFormat.RightHeaderColor = System.Drawing.Color.Black;
            this.xpTaskBox1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmDestinations_KeyDown);
            // 
            // cbShareWithOthers
            // 
            this.cbShareWithOthers.AutoSize = true;
            this.cbShareWithOthers.Location = new System.Drawing.Point(152, 141);
            this.cbShareWithOthers.Name = "cbShareWithOthers";
            this.cbShareWithOthers.Size = new System.Drawing.Size(129, 17);
            this.cbShareWithOthers.TabIndex = 26;
            this.cbShareWithOthers.Text = "Share this Destination";
            this.cbShareWithOthers.UseVisualStyleBackColor = true;
            // 
            // pictureBox4
            // 
            this.pictureBox4.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox4.Image")));
            this.pictureBox4.Location = new System.Drawing.Point(24, 56);
            this.pictureBox4.Name = "pictureBox4";
            this.pictureBox4.Size = new System.Drawing.Size(30, 32);
            this.pictureBox4.TabIndex = 25;
            this.pictureBox4.TabStop = false;
            // 
            // tbName
            // 
            this.tbName.Location = new System.Drawing.Point(152, 93);
            this.tbName.Name = "tbName";
            this.tbName.Size = new System.Drawing.Size(248, 20);
            this.tbName.TabIndex = 14;
            this.tbName.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmDestinations_KeyDown);
            // 
            // label2
            // 
            this.label2.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label2.Location = new System.Drawing.Point(80, 97);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(64, 16);
            this.label2.TabIndex = 17;
            this.label2.Text = "Name:";
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
            this.pictureBox2.Location = new System.Drawing.Point(436, 304);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(64, 34);
            this.pictureBox2.TabIndex = 23;
            this.pictureBox2.TabStop = false;
            this.pictureBox2.Click += new System.EventHandler(this.pictureBox2_Click);
            // 
            // label3
            // 
            this.label3.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label3.Location = new System.Drawing.Point(80, 121);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(64, 16);
            this.label3.TabIndex = 18;
            this.label3.Text = "Description:";
            // 
            // tbSystem
            // 
            this.tbSystem.Enabled = false;
            this.tbSystem.Location = new System.Drawing.Point(152, 56);
            this.tbSystem.Name = "tbSystem";
            this.tbSystem.Size = new System.Drawing.Size(248, 20);
            this.tbSystem.TabIndex = 13;
            this.tbSystem.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmDestinations_KeyDown);
            // 
            // pictureBox3
            // 
            this.pictureBox3.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox3.Image")));
            this.pictureBox3.Location = new System.Drawing.Point(390, 304);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new System.Drawing.Size(40, 34);
            this.pictureBox3.TabIndex = 24;
            this.pictureBox3.TabStop = false;
            this.pictureBox3.Click += new System.EventHandler(this.button1_Click);
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Location = new System.Drawing.Point(80, 88);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(318, 1);
            this.panel1.TabIndex = 19;
            // 
            // label1
            // 
            this.label1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label1.Location = new System.Drawing.Point(80, 60);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(64, 16);
            this.label1.TabIndex = 16;
            this.label1.Text = "System:";
            // 
            // dgProxyParams
            // 
            this.dgProxyParams.CaptionVisible = false;
            this.dgProxyParams.DataMember = "";
            this.dgProxyParams.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.dgProxyParams.Location = new System.Drawing.Point(24, 170);
            this.dgProxyParams.Name = "dgProxyParams";
            this.dgProxyParams.PreferredRowHeight = 22;
            this.dgProxyParams.RowHeadersVisible = false;
            this.dgProxyParams.Size = new System.Drawing.Size(477, 125);
            this.dgProxyParams.TabIndex = 20;
            this.dgProxyParams.TableStyles.AddRange(new System.Windows.Forms.DataGridTableStyle[] {
            this.dataGridTableStyle1});
            this.dgProxyParams.CurrentCellChanged += new System.EventHandler(this.dgProxyParams_CurrentCellChanged);
            this.dgProxyParams.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmDestinations_KeyDown);
            // 
            // dataGridTableStyle1
            // 
            this.dataGridTableStyle1.DataGrid = this.dgProxyParams;
            this.dataGridTableStyle1.GridColumnStyles.AddRange(new System.Windows.Forms.DataGridColumnStyle[] {
            this.colParamName,
            this.colParamValue});
            this.dataGridTableStyle1.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.dataGridTableStyle1.PreferredRowHeight = 24;
            this.dataGridTableStyle1.RowHeadersVisible = false;
            // 
            // colParamName
            // 
            this.colParamName.Format = "";
            this.colParamName.FormatInfo = null;
            this.colParamName.MappingName = "Name";
            this.colParamName.ReadOnly = true;
            this.colParamName.Width = 130;
            // 
            // colParamValue
            // 
            this.colParamValue.Format = "";
            this.colParamValue.FormatInfo = null;
            this.colParamValue.MappingName = "Value";
            this.colParamValue.Width = 290;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point(416, 58);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(80, 80);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox1.TabIndex = 21;
            this.pictureBox1.TabStop = false;
            // 
            // tbDescription
            // 
            this.tbDescription.Location = new System.Drawing.Point(152, 117);
            this.tbDescription.Name = "tbDescription";
            this.tbDescription.Size = new System.Drawing.Size(248, 20);
            this.tbDescription.TabIndex = 15;
            this.tbDescription.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmDestinations_KeyDown);
            // 
            // frmDestinations
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(538, 346);
            this.Controls.Add(this.xpTaskPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmDestinations";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "CALRELIO connect Destinations";
            this.Load += new System.EventHandler(this.frmDestinations_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmDestinations_KeyDown);
            this.xpTaskPanel1.ResumeLayout(false);
            this.xpTaskBox1.ResumeLayout(false);
            this.xpTaskBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgProxyParams)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion
		
        /// <summary>
		/// Merges the DestinationProxyParameters with the registered proxyparameters for storage usage.
		/// </summary>
		private void UpdateProxyParameters() 
		{       
			// The list is unbound, changed and bound again, so the grid shows the value as it was
			// written back.
			object pro = dgProxyParams.DataSource;

			dgProxyParams.DataSource = null;
			ProxyParameterList parameter = (ProxyParameterList)pro;

			// restores the original connection string if the masked value was left unchanged
            if (parameter["CONNECTIONSTRING"] != null)
            {
                // Example: if the user left the 15 bullets untouched, the regex matches and the
                // stored original is written back. If the user typed new text, or cleared the
                // cell, there is no match and the entry is kept; an empty string fails because the
                // pattern needs one or more bullets.
                string cString = parameter["CONNECTIONSTRING"].Value.Trim();
                parameter["CONNECTIONSTRING"].Value = new Regex(@"^[\u2022]+$").IsMatch(cString) && _originalConnectionString != string.Empty ? _originalConnectionString : parameter["CONNECTIONSTRING"].Value;
            }
            
		    pro = parameter;
			dgProxyParams.DataSource = pro;
		}
		
		/// <summary>
		/// Rechecks all mandatory fields
		/// </summary>
		private void checkParams()
		{
			// Whitespace-only names also fail. Each exception's message is shown by button1_Click,
			// and the form stays open.
			if (this.tbName.Text.Trim() == "")
			{
				throw new Exception("The Field 'Name' is a required.");
			}
			if (!isNameUnique(this.tbName.Text))
			{
				throw new Exception("The Destination Name already exists.");
			}
		}

		/// <summary>
		/// Determines if a given name is a unique destination name
		/// </summary>
		/// <param name="name">the given name</param>
		/// <returns>true or false</returns>
		private bool isNameUnique(string name)
		{
			bool namevalid = true;
			//if you try to save the destination without changing the destination name, then this check is not done
			if (this._currentDestination.ToLower() != name.ToLower())
			{
				foreach (DS.Destination d in this.internalDestinationClass.Destinations)
				{
					if (d.Name.ToLower() == name.ToLower())
					{
						return false;
					}
				}
			}
			// namevalid is never changed, so reaching this line means no other destination has the
			// name.
			return namevalid;
		}

		/// <summary>
		/// Updates the destination settings
		/// </summary>
		private void getDestinationSettings()
		{
			DS.DestinationSetting destinationsetting;
			DS.ConnectorMetaData metadata;
			// Only grid parameters that have connector metadata with the same name are saved; any
			// others are skipped. This writes into internalDestination, so a new destination must
			// already be created and added.
			foreach(DestinationProxyparam p in this.dgProxyparameter)
			{
				metadata= this.internalConnector.Metadatas[p.Name];
				if(metadata!=null)
				{
					destinationsetting = this.internalDestination.DestinationSettings[p.Name];
					if (destinationsetting == null)
					{
						// New settings are created with an empty first argument and the current
						// user, then linked to the metadata and added. Existing ones are changed
						// in place and saved with Update.
						destinationsetting= this.internalDestination.DestinationSettings.CreateNewDestinationSetting("", OM.Platform.Win32Api.GetCurrentUser());
						destinationsetting.MetaDataId = metadata.Id;
						
						destinationsetting.KeyValue =p.Value;
						this.internalDestination.DestinationSettings.AddDestinationSetting(ref destinationsetting);
					}
					else
					{
						destinationsetting.MetaDataId = metadata.Id;
						destinationsetting.KeyValue=p.Value; 
						destinationsetting.Update();
					}
				}
			}
		}
	
		private void button1_Click(object sender, System.EventArgs e)
		{
			try
			{
				// The order matters. Validation comes first, so a bad name saves nothing. The
				// connection string is restored before getDestinationSettings copies the grid
				// values.
				checkParams();
				UpdateProxyParameters();
				
				if (this.internalDestination == null)
				{
					// For a new destination the description goes in through CreateNewDestination.
					// For an existing one it is set explicitly below.
					this.internalDestination= this.internalDestinationClass.Destinations.CreateNewDestination(this.tbDescription.Text, OM.Platform.Win32Api.GetCurrentUser());
					this.internalDestination.Name= this.tbName.Text; 
					this.internalDestination.ShareWithOthers = this.cbShareWithOthers.Checked;
					this.internalDestinationClass.Destinations.AddDestination(ref this.internalDestination);
					
					getDestinationSettings();
				}
				else // existing destination was updated
				{
					this.internalDestination.Name= this.tbName.Text; 
					this.internalDestination.ShareWithOthers = this.cbShareWithOthers.Checked;
					this.internalDestination.Description  = this.tbDescription.Text;
				
					this.internalDestination.Update();
					getDestinationSettings();
				}
                
				DialogResult dr=MessageBox.Show("Do you want to test the Connection?",RS.Service.Information.MessageBoxHeader,MessageBoxButtons.YesNo,	MessageBoxIcon.Question);
				if (dr == DialogResult.Yes)
				{

					frmLoginToDestination logintodestination= new frmLoginToDestination();
					logintodestination.LoadDestinations(null,0);
					logintodestination.BindDestination(this.internalDestination.Id);
					// The destination is already saved at this point. If the test dialog is not
					// confirmed, the method returns without setting DialogResult, so the form
					// stays open in edit mode. Updating the name here stops a second save from
					// rejecting the destination's own name as a duplicate.
					this._currentDestination =this.tbName.Text;
					if (logintodestination.ShowDialog() != DialogResult.OK)
					{
						return;
					}
					MessageBox.Show("Connection tested successfully.",RS.Service.Information.MessageBoxHeader,MessageBoxButtons.OK,MessageBoxIcon.Information);
				}
				// Setting DialogResult closes the modal form with OK.
				this.DialogResult = DialogResult.OK;
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message,RS.Service.Information.MessageBoxHeader,MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
		
		}

		private void frmDestinations_Load(object sender, System.EventArgs e)
		{
		 if (this.internalConnector!= null)
			{
				this.communicationInterface = OM.Configuration.ProxyAssemblies.GetCommunicationInterface(this.internalConnector.Path);
				// The logo is optional; any failure while loading it is ignored.
				try
				{
					this.pictureBox1.Image = this.communicationInterface.GetLogoBitmap();
				}
				catch
				{ }

					if (this.internalDestinationClass!= null)
					{
					this.tbSystem.Text =  this.internalDestinationClass.Name;
					if (this.internalDestination != null)
					{
						this.tbName.Text = this.internalDestination.Name;
						this._currentDestination = this.internalDestination.Name;
						this.cbShareWithOthers.Checked = this.internalDestination.ShareWithOthers;
						this.tbDescription.Text = this.internalDestination.Description;;
					}
				}
				// construct all mandatory parameter (existing connectormetadata and still not
				// existing proxyparameters
				ProxyParameterList pl =  this.communicationInterface.GetDefinedConnectionParameters();
				foreach(DS.ConnectorMetaData md in this.internalConnector.Metadatas)
				{
					DestinationProxyparam dp = new DestinationProxyparam();
					dp.Name =  md.Keyname;
					dp.Datatype = md.Keytype;
					// The value comes from the stored setting. A setting whose key is
					// CONNECTIONSTRING (ignoring case) shows the mask instead and keeps its real
					// value in _originalConnectionString. A parameter with no stored setting shows
					// an empty value.
					DS.DestinationSetting ds = this.internalDestination == null ? null : this.internalDestination.DestinationSettings[md.Keyname];
                    // keeps the original connection string
                    _originalConnectionString = ds == null ? _originalConnectionString : string.Compare(ds.KeyNameCloneOfMetadata, "CONNECTIONSTRING", true, System.Globalization.CultureInfo.InvariantCulture) == 0 ? ds.KeyValue : _originalConnectionString;
                    // the connection string is shown masked
                    _maskedConnectionString = ds == null ? string.Empty : string.Compare(ds.KeyNameCloneOfMetadata, "CONNECTIONSTRING", true, System.Globalization.CultureInfo.InvariantCulture) == 0 ? new string(_connectionStringMask, _connectionStringMaskLength) : _maskedConnectionString;
                    dp.Value  = ds == null ? string.Empty : string.Compare(ds.KeyNameCloneOfMetadata, "CONNECTIONSTRING", true, System.Globalization.CultureInfo.InvariantCulture) == 0 ? _maskedConnectionString : ds.KeyValue;
                    this.dgProxyparameter.Add(dp);
					foreach (RS.Classes.DestinationProxyparam i in pl)
					{
						// Names are compared with case. Breaking right after Remove ends the
						// enumeration of the list that was just changed.
						if (string.Compare(md.Keyname,i.Name) ==0)
						{
						pl.Remove(i);
						break;
						}
					}
				}
				foreach (RS.Classes.DestinationProxyparam i in pl)
				{
					
					// Each remaining defined parameter gets new connector metadata and is added to
					// the grid with the value it came with.
					DS.ConnectorMetaData md= this.internalConnector.Metadatas.CreateNewMetaData(this.internalConnector.Name, OM.Platform.Win32Api.GetCurrentUser());
					md.Keyname=i.Name;
					md.Keytype=i.Datatype ;
					this.internalConnector.Metadatas.AddMetaData(ref md);
					this.dgProxyparameter.Add(i);
				}

				this.dgProxyParams.DataSource = this.dgProxyparameter;
				// The value column takes the rest of the grid width. For example, 477 - 130 - 5 =
				// 342.
				this.colParamValue.Width = this.dgProxyParams.Width -  this.colParamName.Width-5;
				// The DataGrid applies a table style whose MappingName matches the bound list's
				// type name. Without this, the Name and Value column settings would not be used.
				this.dataGridTableStyle1.MappingName ="ProxyParameterList";

			}
		}

		private void dgProxyParams_CurrentCellChanged(object sender, System.EventArgs e)
		{
			// The row number indexes dgProxyparameter by position, so grid row order must match
			// list order.
			int first = this.dgProxyParams.CurrentCell.RowNumber;
			if(this.dgProxyParams.CurrentCell.ColumnNumber ==1)
			{
				// Value Collumn
				DestinationProxyparam p	=(DestinationProxyparam) this.dgProxyparameter[first];
				
				// Removes any drop-down left from an earlier cell before a new one may be added.
				this.colParamValue.TextBox.Controls.Clear();
				this.colParamValue.TextBox.Cursor= System.Windows.Forms.Cursors.IBeam;
				if( p.Datatype.Trim().ToLower() =="collection")
				{
					try
					{
						ComboBox cb = new ComboBox();
						// The whole parameter list is passed along with the name, and each
						// returned entry's Value becomes a choice.
						RS.Classes.ProxyParameterList pl =  this.communicationInterface.GetCollectionByParamName(this.dgProxyparameter,p.Name);
						foreach(DestinationProxyparam cold in pl)
						{
							cb.Items.Add(cold.Value);
						}
						cb.Sorted = true;
						cb.Dock = DockStyle.Fill;
						cb.DropDownStyle = ComboBoxStyle.DropDownList;
                        // the combo box shows the default cursor instead of the text cursor
                        this.colParamValue.TextBox.Cursor = System.Windows.Forms.Cursors.Default;
						// The Tag carries the parameter name, which comboBox1_SelectedIndexChanged
						// uses to find the row.
						cb.Tag=p.Name;
						cb.Text = p.Value;
						cb.SelectedIndexChanged += new EventHandler(comboBox1_SelectedIndexChanged);
						this.colParamValue.TextBox.Controls.Add(cb);
					}
					catch(Exception err)
					{
						MessageBox.Show(err.Message,RS.Service.Information.MessageBoxHeader,MessageBoxButtons.OK,MessageBoxIcon.Error);
					}
				}	
			
			}
		}

		private void comboBox1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			ComboBox cb =(ComboBox)sender;
			if (cb.Tag != null)	
			{
				// Writes the chosen item into the list by name. Assigning the data source again
				// refreshes the grid.
				this.dgProxyparameter[(string)cb.Tag].Value = (string)cb.SelectedItem;
				this.dgProxyParams.DataSource = this.dgProxyparameter;
			}
		}

		private void pictureBox2_Click(object sender, System.EventArgs e)
		{
			// Closes the modal form with Cancel; nothing is saved.
			this.DialogResult = DialogResult.Cancel;
		}

		private void frmDestinations_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// This handler is attached to the form, with KeyPreview on, and to several controls.
			// Enter runs the same save path as the save image, and Escape runs cancel.
			if (e.KeyCode ==Keys.Return)
			{
				e.Handled = true;
				this.button1_Click(null,null);
			}
            if (e.KeyCode == Keys.Escape)
			{
				this.pictureBox2_Click(null,null);
			}
		}
	}
}
