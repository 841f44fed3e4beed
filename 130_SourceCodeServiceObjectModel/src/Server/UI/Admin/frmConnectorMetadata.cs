/*
 * Dialog that lists a connector's metadata entries in a grid, lets the user pick each entry's type
 * from a drop-down, and writes the rows back to the connector. Load copies each entry's key name,
 * key type and Id (as text) into dgProxyparameter, which is the grid's data source. The save
 * handler walks that same list and uses the stored Id to choose between updating an existing entry
 * and adding a new one. internalConnector must be assigned before the form loads, because both
 * Load and save do nothing when it is null.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using SourceCode.ServiceObjectModel.Server.DataStorage;
using SourceCode.ServiceObjectModel.Server.Runtime.Classes;
using SteepValley.Windows.Forms.ThemedControls;

namespace SourceCode.ServiceObjectModel.Server.UI.Admin
{
	/// <summary>
	/// Summary description for frmConnectorMetadata.
	/// </summary>
	public class frmConnectorMetadata : Form
	{
		private XPTaskPanel xpTaskPanel1;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Set by the caller before showing the form; its Metadatas collection is read on load and
		/// written on save.
		/// </summary>
		public Connector internalConnector = null;
		private XPTaskBox xpTaskBox1;
		private DataGrid dgProxyParams;
		private DataGridTableStyle dataGridTableStyle1;
		private Panel panel1;
		private Label label2;
		private PictureBox pictureBox4;
		private PictureBox pictureBox2;
		private Label label1;
		private TextBox tbConnectorName;
		private DataGridTextBoxColumn colParamType;
		/// <summary>
		/// Backing list for the grid; each row's Value holds the source metadata Id as text.
		/// </summary>
		ProxyParameterList dgProxyparameter = new ProxyParameterList();
		private DataGridTextBoxColumn colParamName;

		public frmConnectorMetadata()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing == true)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose (disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmConnectorMetadata));
			this.xpTaskPanel1 = new SteepValley.Windows.Forms.ThemedControls.XPTaskPanel();
			this.xpTaskBox1 = new SteepValley.Windows.Forms.ThemedControls.XPTaskBox();
			this.dgProxyParams = new System.Windows.Forms.DataGrid();
			this.dataGridTableStyle1 = new System.Windows.Forms.DataGridTableStyle();
			this.panel1 = new System.Windows.Forms.Panel();
			this.label2 = new System.Windows.Forms.Label();
			this.pictureBox4 = new System.Windows.Forms.PictureBox();
			this.pictureBox2 = new System.Windows.Forms.PictureBox();
			this.label1 = new System.Windows.Forms.Label();
			this.tbConnectorName = new System.Windows.Forms.TextBox();
			this.colParamType = new System.Windows.Forms.DataGridTextBoxColumn();
			this.colParamName = new System.Windows.Forms.DataGridTextBoxColumn();
			this.xpTaskPanel1.SuspendLayout();
			this.xpTaskBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dgProxyParams)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox4)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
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
			this.xpTaskPanel1.Size = new System.Drawing.Size(410, 282);
			this.xpTaskPanel1.TabIndex = 1;
			this.xpTaskPanel1.ThemeFormat.BottomColor = System.Drawing.Color.White;
			this.xpTaskPanel1.ThemeFormat.TopColor = System.Drawing.Color.White;
			// 
			// xpTaskBox1
			// 
			this.xpTaskBox1.BackColor = System.Drawing.Color.Transparent;
			this.xpTaskBox1.Controls.Add(this.dgProxyParams);
			this.xpTaskBox1.Controls.Add(this.panel1);
			this.xpTaskBox1.Controls.Add(this.label2);
			this.xpTaskBox1.Controls.Add(this.pictureBox4);
			this.xpTaskBox1.Controls.Add(this.pictureBox2);
			this.xpTaskBox1.Controls.Add(this.label1);
			this.xpTaskBox1.Controls.Add(this.tbConnectorName);
			this.xpTaskBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.xpTaskBox1.HeaderText = "";
			this.xpTaskBox1.Location = new System.Drawing.Point(8, 0);
			this.xpTaskBox1.Name = "xpTaskBox1";
			this.xpTaskBox1.Padding = new System.Windows.Forms.Padding(4, 44, 4, 4);
			this.xpTaskBox1.Size = new System.Drawing.Size(394, 274);
			this.xpTaskBox1.TabIndex = 27;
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
			this.xpTaskBox1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmConnectorMetadata_KeyDown);
			// 
			// dgProxyParams
			// 
			this.dgProxyParams.CaptionVisible = false;
			this.dgProxyParams.DataMember = "";
			this.dgProxyParams.Enabled = false;
			this.dgProxyParams.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.dgProxyParams.Location = new System.Drawing.Point(8, 123);
			this.dgProxyParams.Name = "dgProxyParams";
			this.dgProxyParams.PreferredRowHeight = 22;
			this.dgProxyParams.Size = new System.Drawing.Size(373, 112);
			this.dgProxyParams.TabIndex = 20;
			this.dgProxyParams.TableStyles.AddRange(new System.Windows.Forms.DataGridTableStyle[] {
																										  this.dataGridTableStyle1});
			this.dgProxyParams.CurrentCellChanged += new System.EventHandler(this.dgProxyParams_CurrentCellChanged);
			this.dgProxyParams.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmConnectorMetadata_KeyDown);
			// 
			// dataGridTableStyle1
			// 
			this.dataGridTableStyle1.DataGrid = this.dgProxyParams;
			this.dataGridTableStyle1.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.dataGridTableStyle1.PreferredRowHeight = 24;
			// 
			// panel1
			// 
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel1.Location = new System.Drawing.Point(9, 96);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(372, 1);
			this.panel1.TabIndex = 19;
			// 
			// label2
			// 
			this.label2.ForeColor = System.Drawing.SystemColors.ControlText;
			this.label2.Location = new System.Drawing.Point(8, 107);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(64, 16);
			this.label2.TabIndex = 26;
			this.label2.Text = "Settings:";
			// 
			// pictureBox4
			// 
			this.pictureBox4.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox4.Image")));
			this.pictureBox4.Location = new System.Drawing.Point(16, 50);
			this.pictureBox4.Name = "pictureBox4";
			this.pictureBox4.Size = new System.Drawing.Size(30, 32);
			this.pictureBox4.TabIndex = 25;
			this.pictureBox4.TabStop = false;
			// 
			// pictureBox2
			// 
			this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
			this.pictureBox2.Location = new System.Drawing.Point(317, 240);
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.Size = new System.Drawing.Size(64, 30);
			this.pictureBox2.TabIndex = 23;
			this.pictureBox2.TabStop = false;
			this.pictureBox2.Click += new System.EventHandler(this.pictureBox2_Click);
			// 
			// label1
			// 
			this.label1.ForeColor = System.Drawing.SystemColors.ControlText;
			this.label1.Location = new System.Drawing.Point(52, 64);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(65, 16);
			this.label1.TabIndex = 16;
			this.label1.Text = "Connector:";
			// 
			// tbConnectorName
			// 
			this.tbConnectorName.Enabled = false;
			this.tbConnectorName.Location = new System.Drawing.Point(125, 60);
			this.tbConnectorName.Name = "tbConnectorName";
			this.tbConnectorName.Size = new System.Drawing.Size(256, 20);
			this.tbConnectorName.TabIndex = 13;
			this.tbConnectorName.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmConnectorMetadata_KeyDown);
			// 
			// colParamType
			// 
			this.colParamType.Format = "";
			this.colParamType.FormatInfo = null;
			this.colParamType.HeaderText = "Keytype";
			this.colParamType.MappingName = "Datatype";
			this.colParamType.Width = 75;
			// 
			// colParamName
			// 
			this.colParamName.Format = "";
			this.colParamName.FormatInfo = null;
			this.colParamName.HeaderText = "Keyname";
			this.colParamName.MappingName = "Name";
			this.colParamName.Width = 75;
			// 
			// frmConnectorMetadata
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(410, 282);
			this.Controls.Add(this.xpTaskPanel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.KeyPreview = true;
			this.Name = "frmConnectorMetadata";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Connector Settings";
			this.Load += new System.EventHandler(this.frmConnectorMetadata_Load);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmConnectorMetadata_KeyDown);
			this.xpTaskPanel1.ResumeLayout(false);
			this.xpTaskBox1.ResumeLayout(false);
			this.xpTaskBox1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.dgProxyParams)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox4)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		private void UpdateProxyParameters()
		{
			// Detaching and reattaching the same source makes the grid rebind to dgProxyparameter
			// before the list is read for saving.
			object ptr = dgProxyParams.DataSource;
			dgProxyParams.DataSource = null;
			dgProxyParams.DataSource = ptr;
		}

		private void pictureBox3_Click(object sender, EventArgs e)
		{
			if (internalConnector != null)
			{		
				UpdateProxyParameters();
				foreach (DestinationProxyparam dgParam in (ArrayList)dgProxyparameter)
				{
					// An empty Value gives null, so that row is added as a new entry, the same as
					// a row whose Id is not found; otherwise the Id is parsed and looked up.
					ConnectorMetaData destMetaData = dgParam.Value == "" ? null : internalConnector.Metadatas.GetById(Convert.ToInt32(dgParam.Value));
					if (destMetaData == null)
					{
						destMetaData = internalConnector.Metadatas.CreateNewMetaData("", Core.Platform.Win32Api.GetCurrentUser());
						destMetaData.Keyname = dgParam.Name;
						destMetaData.Keytype = dgParam.Datatype;
						internalConnector.Metadatas.AddMetaData(ref destMetaData);
					}
					else
					{
						destMetaData.Keyname = dgParam.Name;
						destMetaData.Keytype = dgParam.Datatype;
						destMetaData.Update();
					}
				}

				// OK is set only when a connector is present; with none, the dialog result is left
				// unchanged.
				this.DialogResult = DialogResult.OK;
			}
		}

		private void pictureBox2_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
		}

		private void frmConnectorMetadata_Load(object sender, EventArgs e)
		{
			if (internalConnector != null)
			{
				tbConnectorName.Text = internalConnector.Name;
				
				foreach (ConnectorMetaData destMetaData in internalConnector.Metadatas)
				{
					DestinationProxyparam param = new DestinationProxyparam();
					param.Name = destMetaData.Keyname;
					param.Datatype = destMetaData.Keytype;
					param.Value = destMetaData.Id.ToString();
					dgProxyparameter.Add(param);
				}

				dgProxyParams.DataSource = dgProxyparameter;
				// The type column fills the rest of the grid, e.g. 373 - 75 - 5 = 293 pixels.
				colParamType.Width = dgProxyParams.Width - colParamName.Width - 5; 
				// The table style applies only when its MappingName matches the bound list's type
				// name.
				dataGridTableStyle1.MappingName = "ProxyParameterList";
			}
		}

		private void frmConnectorMetadata_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
			{
				// Escape reuses the cancel handler. KeyPreview and the child KeyDown hooks route
				// the key here.
				pictureBox2_Click(null, null);
			}
		}

		private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
		{
			ComboBox cmBox = (ComboBox)sender;
			if(cmBox.Tag!=null)
			{
				// Tag holds the row's Name, set when the combo was built, so the row is found by
				// name. Reassigning DataSource refreshes the grid.
				dgProxyparameter[(string)cmBox.Tag].Datatype = (string)cmBox.SelectedItem;
				dgProxyParams.DataSource = dgProxyparameter;
			}
		}

		private void dgProxyParams_CurrentCellChanged(object sender, EventArgs e)
		{
			int CurRow = dgProxyParams.CurrentCell.RowNumber;
			{
				// Column 1 is treated as the type column. On each entry, any earlier combo is
				// removed and a new drop-down offering only "string" and "collection" is placed
				// inside the column's text box.
				if(dgProxyParams.CurrentCell.ColumnNumber == 1)
				{
					DestinationProxyparam destproxyparameter = (DestinationProxyparam) dgProxyparameter[ CurRow ];
					colParamType.TextBox.Controls.Clear();
					colParamType.TextBox.Cursor = Cursors.IBeam;
					try
					{
						ComboBox combobox = new ComboBox();
						combobox.Tag = destproxyparameter.Name;
						combobox.Items.Add("string");
						combobox.Items.Add("collection");					
						
						combobox.Dock = DockStyle.Fill;
						combobox.DropDownStyle = ComboBoxStyle.DropDownList;
						combobox.Text = destproxyparameter.Datatype;

						combobox.SelectedIndexChanged += new EventHandler(comboBox1_SelectedIndexChanged);
        
						colParamType.TextBox.Cursor = Cursors.Default;
						colParamType.TextBox.Controls.Add(combobox);
					}
					catch(Exception ex)
					{
						MessageBox.Show(ex.Message, Server.Runtime.Service.Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
				}
			}
		}
	}
}
