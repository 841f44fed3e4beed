/*
 * Lets a user browse and edit the connectors, their systems (destination classes) and destinations
 * held in the framework configuration, pick one destination to hand back to the caller, mark a
 * default destination, and copy shared destinations from a remote server by drag and drop. On Load
 * the form fetches an integrator through a coordinator layer if the caller did not set one, then
 * rebuilds the local tree from its FrameworkConfig. Each tree node's Tag holds the configuration
 * object it shows, and the menu and drag handlers rely on a node's depth and Tag type to find its
 * parent objects. Edits go through the configuration collections first, are then mirrored into the
 * tree, and set bModified. The remote pane is a second tree filled from a repository query, and
 * the link label's Tag (1 closed, 0 open) decides whether a click opens or closes it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using SourceCode.ServiceObjectModel.Server.DataStorage;
using SourceCode.ServiceObjectModel.Core.Platform;
using SourceCode.ServiceObjectModel.Server.Runtime.Service;
using SourceCode.ServiceObjectModel.Server.Repository;
using SourceCode.ServiceObjectModel.Core;
using SourceCode.ServiceObjectModel.Core.Utility;

namespace SourceCode.ServiceObjectModel.Server.UI.Admin
{
	/// <summary>
	/// Summary description for frmDestinationExplorer.
	/// </summary>
	public class frmDestinationExplorer : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private SteepValley.Windows.Forms.ThemedControls.XPSoftBarrier xpSoftBarrier1;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.ContextMenu contextMenu1;
		private System.Windows.Forms.MenuItem miConnectors;
		private System.Windows.Forms.MenuItem miConnectorsAdd;
		private System.Windows.Forms.MenuItem miConnectorsModify;
		private System.Windows.Forms.MenuItem miConnectorsDelete;
		private System.Windows.Forms.MenuItem miSystems;
		private System.Windows.Forms.MenuItem miSystemsAdd;
		private System.Windows.Forms.MenuItem miSystemsModify;
		private System.Windows.Forms.MenuItem miSystemsDelete;
		private System.Windows.Forms.MenuItem miDestinations;
		private System.Windows.Forms.MenuItem miDestinationsAdd;
		private System.Windows.Forms.MenuItem miDestinationsModify;
		private System.Windows.Forms.MenuItem miDestinationsDelete;
		private System.Windows.Forms.MenuItem miDestinatoinsSetAsDefault;

		/// <summary>
		/// Supplies FrameworkConfig with the connectors and the default destination id; if still
		/// null at Load the form fetches one itself, and most handlers do nothing while it is null.
		/// </summary>
		public ServiceObjectModelIntegrator iNetIntegrator;
		/// <summary>
		/// Written when the user confirms a destination node, and read by LoadDestinationList to
		/// preselect the node whose Destination Id matches, so a caller can set it before showing
		/// the form.
		/// </summary>
		public int SelectedDestinationId=-1;
		/// <summary>
		/// When false, confirming a node by double-click, Enter or the picture box leaves
		/// SelectedDestinationId unchanged.
		/// </summary>
		public bool AllowGetDestination = true;
		private System.Windows.Forms.MenuItem miDestinationsTestConnection;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.LinkLabel btnRemoteDestinations;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.TreeView tvDestinations;
		private System.Windows.Forms.TreeView tvRemoteDestinations;
		private System.Windows.Forms.PictureBox pictureBox3;

		public frmDestinationExplorer()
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
				if( components != null )
					components.Dispose();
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmDestinationExplorer));
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("Connectors");
            System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("Connectors");
            this.xpSoftBarrier1 = new SteepValley.Windows.Forms.ThemedControls.XPSoftBarrier();
            this.btnRemoteDestinations = new System.Windows.Forms.LinkLabel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.tvDestinations = new System.Windows.Forms.TreeView();
            this.contextMenu1 = new System.Windows.Forms.ContextMenu();
            this.miConnectors = new System.Windows.Forms.MenuItem();
            this.miConnectorsAdd = new System.Windows.Forms.MenuItem();
            this.miConnectorsModify = new System.Windows.Forms.MenuItem();
            this.miConnectorsDelete = new System.Windows.Forms.MenuItem();
            this.miSystems = new System.Windows.Forms.MenuItem();
            this.miSystemsAdd = new System.Windows.Forms.MenuItem();
            this.miSystemsModify = new System.Windows.Forms.MenuItem();
            this.miSystemsDelete = new System.Windows.Forms.MenuItem();
            this.miDestinations = new System.Windows.Forms.MenuItem();
            this.miDestinationsAdd = new System.Windows.Forms.MenuItem();
            this.miDestinationsModify = new System.Windows.Forms.MenuItem();
            this.miDestinationsDelete = new System.Windows.Forms.MenuItem();
            this.miDestinatoinsSetAsDefault = new System.Windows.Forms.MenuItem();
            this.miDestinationsTestConnection = new System.Windows.Forms.MenuItem();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.tvRemoteDestinations = new System.Windows.Forms.TreeView();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.xpSoftBarrier1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            this.SuspendLayout();
            // 
            // xpSoftBarrier1
            // 
            this.xpSoftBarrier1.BackColor = System.Drawing.Color.Transparent;
            this.xpSoftBarrier1.Controls.Add(this.btnRemoteDestinations);
            this.xpSoftBarrier1.Controls.Add(this.panel1);
            this.xpSoftBarrier1.Controls.Add(this.pictureBox3);
            this.xpSoftBarrier1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xpSoftBarrier1.HeaderText = "CALRELIO connect Destination Explorer";
            this.xpSoftBarrier1.Location = new System.Drawing.Point(0, 0);
            this.xpSoftBarrier1.Name = "xpSoftBarrier1";
            this.xpSoftBarrier1.Padding = new System.Windows.Forms.Padding(0, 48, 0, 0);
            this.xpSoftBarrier1.ShowHeader = true;
            this.xpSoftBarrier1.Size = new System.Drawing.Size(518, 406);
            this.xpSoftBarrier1.TabIndex = 5;
            this.xpSoftBarrier1.ThemeFormat.BottomBodyColor = System.Drawing.Color.White;
            this.xpSoftBarrier1.ThemeFormat.HeaderHeight = 48;
            this.xpSoftBarrier1.ThemeFormat.HeaderTextColor = System.Drawing.Color.White;
            this.xpSoftBarrier1.ThemeFormat.HeaderTextFont = new System.Drawing.Font("Franklin Gothic Medium", 14F, System.Drawing.FontStyle.Bold);
            this.xpSoftBarrier1.ThemeFormat.LeftHeaderColor = System.Drawing.Color.Black;
            this.xpSoftBarrier1.ThemeFormat.RightHeaderColor = System.Drawing.Color.Black;
            this.xpSoftBarrier1.ThemeFormat.TopBodyColor = System.Drawing.Color.White;
            this.xpSoftBarrier1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmDestinationExplorer_KeyDown);
            // 
            // btnRemoteDestinations
            // 
            this.btnRemoteDestinations.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnRemoteDestinations.AutoSize = true;
            this.btnRemoteDestinations.Image = ((System.Drawing.Image)(resources.GetObject("btnRemoteDestinations.Image")));
            this.btnRemoteDestinations.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnRemoteDestinations.LinkArea = new System.Windows.Forms.LinkArea(6, 28);
            this.btnRemoteDestinations.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.btnRemoteDestinations.LinkColor = System.Drawing.Color.Black;
            this.btnRemoteDestinations.Location = new System.Drawing.Point(339, 60);
            this.btnRemoteDestinations.Name = "btnRemoteDestinations";
            this.btnRemoteDestinations.Size = new System.Drawing.Size(158, 17);
            this.btnRemoteDestinations.TabIndex = 28;
            this.btnRemoteDestinations.TabStop = true;
            this.btnRemoteDestinations.Text = "      Open Remote Destinations";
            this.btnRemoteDestinations.UseCompatibleTextRendering = true;
            this.btnRemoteDestinations.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.btnRemoteDestinations_LinkClicked);
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.Controls.Add(this.splitContainer1);
            this.panel1.Location = new System.Drawing.Point(2, 80);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(511, 278);
            this.panel1.TabIndex = 27;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.tvDestinations);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.tvRemoteDestinations);
            this.splitContainer1.Size = new System.Drawing.Size(511, 278);
            this.splitContainer1.SplitterDistance = 253;
            this.splitContainer1.TabIndex = 7;
            // 
            // tvDestinations
            // 
            this.tvDestinations.AllowDrop = true;
            this.tvDestinations.BackColor = System.Drawing.SystemColors.Window;
            this.tvDestinations.ContextMenu = this.contextMenu1;
            this.tvDestinations.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvDestinations.HotTracking = true;
            this.tvDestinations.ImageIndex = 0;
            this.tvDestinations.ImageList = this.imageList1;
            this.tvDestinations.Location = new System.Drawing.Point(0, 0);
            this.tvDestinations.Name = "tvDestinations";
            treeNode1.Name = "";
            treeNode1.Text = "Connectors";
            this.tvDestinations.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode1});
            this.tvDestinations.SelectedImageIndex = 0;
            this.tvDestinations.Size = new System.Drawing.Size(253, 278);
            this.tvDestinations.TabIndex = 6;
            this.tvDestinations.DragDrop += new System.Windows.Forms.DragEventHandler(this.tvDestinations_DragDrop);
            this.tvDestinations.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tvDestinations_MouseDown_1);
            this.tvDestinations.DragOver += new System.Windows.Forms.DragEventHandler(this.tvDestinations_DragOver);
            // 
            // contextMenu1
            // 
            this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miConnectors,
            this.miSystems,
            this.miDestinations,
            this.miDestinatoinsSetAsDefault,
            this.miDestinationsTestConnection});
            this.contextMenu1.Popup += new System.EventHandler(this.contextMenu1_Popup);
            // 
            // miConnectors
            // 
            this.miConnectors.Index = 0;
            this.miConnectors.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miConnectorsAdd,
            this.miConnectorsModify,
            this.miConnectorsDelete});
            this.miConnectors.Text = "Connectors";
            // 
            // miConnectorsAdd
            // 
            this.miConnectorsAdd.Index = 0;
            this.miConnectorsAdd.Text = "Add";
            this.miConnectorsAdd.Click += new System.EventHandler(this.miConnectorsAdd_Click);
            // 
            // miConnectorsModify
            // 
            this.miConnectorsModify.Index = 1;
            this.miConnectorsModify.Text = "Modify";
            this.miConnectorsModify.Click += new System.EventHandler(this.miConnectorsModify_Click);
            // 
            // miConnectorsDelete
            // 
            this.miConnectorsDelete.Index = 2;
            this.miConnectorsDelete.Text = "Delete";
            this.miConnectorsDelete.Click += new System.EventHandler(this.miConnectorsDelete_Click);
            // 
            // miSystems
            // 
            this.miSystems.Index = 1;
            this.miSystems.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miSystemsAdd,
            this.miSystemsModify,
            this.miSystemsDelete});
            this.miSystems.Text = "Systems";
            // 
            // miSystemsAdd
            // 
            this.miSystemsAdd.Index = 0;
            this.miSystemsAdd.Text = "Add";
            this.miSystemsAdd.Click += new System.EventHandler(this.miSystemsAdd_Click);
            // 
            // miSystemsModify
            // 
            this.miSystemsModify.Index = 1;
            this.miSystemsModify.Text = "Modify";
            this.miSystemsModify.Click += new System.EventHandler(this.miSystemsModify_Click);
            // 
            // miSystemsDelete
            // 
            this.miSystemsDelete.Index = 2;
            this.miSystemsDelete.Text = "Delete";
            this.miSystemsDelete.Click += new System.EventHandler(this.miSystemsDelete_Click);
            // 
            // miDestinations
            // 
            this.miDestinations.Index = 2;
            this.miDestinations.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miDestinationsAdd,
            this.miDestinationsModify,
            this.miDestinationsDelete});
            this.miDestinations.Text = "Destinations";
            // 
            // miDestinationsAdd
            // 
            this.miDestinationsAdd.Index = 0;
            this.miDestinationsAdd.Text = "Add";
            this.miDestinationsAdd.Click += new System.EventHandler(this.miDestinationsAdd_Click);
            // 
            // miDestinationsModify
            // 
            this.miDestinationsModify.Index = 1;
            this.miDestinationsModify.Text = "Modify";
            this.miDestinationsModify.Click += new System.EventHandler(this.miDestinationsModify_Click);
            // 
            // miDestinationsDelete
            // 
            this.miDestinationsDelete.Index = 2;
            this.miDestinationsDelete.Text = "Delete";
            this.miDestinationsDelete.Click += new System.EventHandler(this.miDestinationsDelete_Click);
            // 
            // miDestinatoinsSetAsDefault
            // 
            this.miDestinatoinsSetAsDefault.Index = 3;
            this.miDestinatoinsSetAsDefault.Text = "Set as Default Destination";
            this.miDestinatoinsSetAsDefault.Click += new System.EventHandler(this.miDestinatoinsSetAsDefault_Click);
            // 
            // miDestinationsTestConnection
            // 
            this.miDestinationsTestConnection.Index = 4;
            this.miDestinationsTestConnection.Text = "Test Connection";
            this.miDestinationsTestConnection.Click += new System.EventHandler(this.menuItem1_Click);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "Configure16.png");
            this.imageList1.Images.SetKeyName(1, "ApplicationIcon1_16.ico");
            this.imageList1.Images.SetKeyName(2, "systems16.png");
            this.imageList1.Images.SetKeyName(3, "System16.png");
            this.imageList1.Images.SetKeyName(4, "Connector16.png");
            // 
            // tvRemoteDestinations
            // 
            this.tvRemoteDestinations.BackColor = System.Drawing.SystemColors.Window;
            this.tvRemoteDestinations.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvRemoteDestinations.HotTracking = true;
            this.tvRemoteDestinations.ImageIndex = 0;
            this.tvRemoteDestinations.ImageList = this.imageList1;
            this.tvRemoteDestinations.Location = new System.Drawing.Point(0, 0);
            this.tvRemoteDestinations.Name = "tvRemoteDestinations";
            treeNode2.Name = "";
            treeNode2.Text = "Connectors";
            this.tvRemoteDestinations.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode2});
            this.tvRemoteDestinations.SelectedImageIndex = 0;
            this.tvRemoteDestinations.Size = new System.Drawing.Size(254, 278);
            this.tvRemoteDestinations.TabIndex = 7;
            this.toolTip1.SetToolTip(this.tvRemoteDestinations, "Drag / Drop the Destinations to your local Browser...");
            this.tvRemoteDestinations.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.tvRemoteDestinations_ItemDrag);
            // 
            // pictureBox3
            // 
            this.pictureBox3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox3.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox3.Image")));
            this.pictureBox3.Location = new System.Drawing.Point(466, 364);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new System.Drawing.Size(42, 30);
            this.pictureBox3.TabIndex = 26;
            this.pictureBox3.TabStop = false;
            this.pictureBox3.Click += new System.EventHandler(this.pictureBox3_Click);
            // 
            // frmDestinationExplorer
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(518, 406);
            this.Controls.Add(this.xpSoftBarrier1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.KeyPreview = true;
            this.MinimizeBox = false;
            this.Name = "frmDestinationExplorer";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "CALRELIO connect Destination Explorer";
            this.Load += new System.EventHandler(this.frmDestinationExplorer_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.frmDestinationExplorer_Closing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmDestinationExplorer_KeyDown);
            this.xpSoftBarrier1.ResumeLayout(false);
            this.xpSoftBarrier1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            this.ResumeLayout(false);

        }
		#endregion

		/// <summary>
		/// Set by each successful add, modify, delete or import so the caller can tell whether the
		/// configuration changed while the form was open; setting a default alone does not set it.
		/// </summary>
		public bool bModified = false;
		bool bShowProgressBar = false;
		/// <summary>
		/// Becomes true when recursiveShowDefaultItem colors a node as the default, and no code
		/// here sets it back to false; while it is false, a newly added destination becomes the
		/// default and closing asks for confirmation.
		/// </summary>
		bool bDefaultSet = false;

		/// <summary>
		/// Depth-first walk over every descendant: Destination nodes are painted red if their Id
		/// equals the configured default and black otherwise, while nodes of other types keep their
		/// color but are still descended into.
		/// </summary>
		private void recursiveShowDefaultItem(TreeNode _parent)
		{
			foreach (TreeNode node in _parent.Nodes)
			{
				if(node.Tag is Server.DataStorage.Destination)
				{
					Server.DataStorage.Destination  _dest = (Server.DataStorage.Destination)node.Tag;

					if(iNetIntegrator.FrameworkConfig.DefaultDestination == _dest.Id)
					{
						node.ForeColor = System.Drawing.Color.Red;
						bDefaultSet = true;
					}
					else
					{
						node.ForeColor = System.Drawing.Color.Black;
					}
				}
				recursiveShowDefaultItem(node);
			}
		}
		
		/// <summary>
		/// Starts at Nodes[0], the designer-created root, so it depends on that root never being
		/// removed.
		/// </summary>
		private void showDefaultItem()
		{
			if(iNetIntegrator != null)
				recursiveShowDefaultItem((TreeNode)tvDestinations.Nodes[0]);
		}

		/// <summary>
		/// Rebuilds the local tree under the root as connectors (image 1), systems (image 2) and
		/// destinations (image 3), the indices following the key order set on imageList1 in
		/// InitializeComponent.
		/// </summary>
		private void LoadDestinationList()
		{
			TreeNode rootnode = tvDestinations.Nodes[0];
			// Only the root's children are cleared, so Nodes[0] stays the same node that other
			// methods index into.
			rootnode.Nodes.Clear();
			rootnode.SelectedImageIndex = rootnode.ImageIndex = 0;

			if(iNetIntegrator != null) 
			{
				foreach(Connector c in iNetIntegrator.FrameworkConfig.Connectors)
				{
					TreeNode connectornode = rootnode.Nodes.Add(c.Name);
					connectornode.SelectedImageIndex = connectornode.ImageIndex = 1;
					connectornode.Tag = c;

					foreach(DestinationClass dc in c.DestinationClasses)
					{
						TreeNode dcnode = connectornode.Nodes.Add(dc.Name);
						dcnode.SelectedImageIndex = dcnode.ImageIndex = 2;
						dcnode.Tag = dc;

						foreach(Destination dest in dc.Destinations)
						{
							TreeNode destnode = dcnode.Nodes.Add(dest.Name);
							destnode.SelectedImageIndex = destnode.ImageIndex = 3;
							destnode.Tag = dest;

							// highligt selected node
							if(this.SelectedDestinationId == dest.Id)
							{
								// Ids are compared for each destination, so if several matched the
								// last one visited would stay selected.
								tvDestinations.SelectedNode = destnode;
							}
						}
					}
				}
			}

			// Coloring runs after the whole tree exists so the default is found under any
			// connector.
			showDefaultItem();
			rootnode.ExpandAll();
		}

		private void frmDestinationExplorer_Load(object sender, System.EventArgs e)
		{
			// Collapses the remote pane and sets the link Tag to 1 first;
			// btnRemoteDestinations_LinkClicked unboxes that Tag as an int.
			CloseRemoteDestinationList();

			if(iNetIntegrator == null)
			{
				// Get the iNetIntegrator if not set by calling process
				ServiceObjectModelCoordinatorLayer  _cLayer = new ServiceObjectModelCoordinatorLayer();
				// Close runs in finally so the coordinator layer is closed even when Open or the
				// fetch throws; the exception still leaves Load.
				try
				{ 
					_cLayer.Open(); 
					iNetIntegrator = _cLayer.GetServiceObjectModelServer(false);
				}
				finally
				{
					_cLayer.Close();
				}
			}

			LoadDestinationList();
		}

		/// <summary>
		/// The cast on the selected node's Tag runs only when AllowGetDestination is true;
		/// pictureBox3_Click wraps its call in try/catch, so an exception here does not escape from
		/// that path.
		/// </summary>
		private void tvDestinations_DoubleClick(object sender, System.EventArgs e)
		{
			if(AllowGetDestination)
			{
				TreeNode node = tvDestinations.SelectedNode;
				if(node.Tag is Server.DataStorage.Destination)
				{
					Server.DataStorage.Destination _dest = (Server.DataStorage.Destination)node.Tag;
					this.SelectedDestinationId = _dest.Id;
					// Setting DialogResult on a modal form closes it, which raises Closing.
					this.DialogResult = DialogResult.OK;
				}
			}
		}

		private void btnCheckDestinations_LinkClicked(object sender, System.EventArgs e)
		{
			MessageBox.Show("This function is not implemented.", Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		private void btnClose_LinkClicked(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
		}

		/// <summary>
		/// Shows only the items that fit the selected node's Tag: null Tag (the root) offers adding
		/// a connector; a Connector offers modify/delete and adding a system; a DestinationClass
		/// offers modify/delete and adding a destination; a Destination offers modify/delete, set
		/// as default and test connection. Exact GetType comparison is used, so subclasses would
		/// not match. Any exception is swallowed.
		/// </summary>
		private void contextMenu1_Popup(object sender, System.EventArgs e)
		{
			try
			{
				TreeNode node = tvDestinations.SelectedNode;

				miConnectorsAdd.Visible = (node != null && node.Tag == null);
				miConnectorsDelete.Visible = (node != null && node.Tag != null && node.Tag.GetType() == typeof(Connector));
				miConnectorsModify.Visible = miConnectorsDelete.Visible;
				// A parent submenu is visible only when at least one of its children is.
				miConnectors.Visible = miConnectorsAdd.Visible || miConnectorsDelete.Visible || miConnectorsModify.Visible;

				// Chaining reuses the previous flag, so "add system" appears exactly where
				// connector modify appears, i.e. on Connector nodes.
				miSystemsAdd.Visible = miConnectorsModify.Visible;
				miSystemsDelete.Visible = (node != null && node.Tag != null && node.Tag.GetType() == typeof(DestinationClass));
				miSystemsModify.Visible = miSystemsDelete.Visible;
				miSystems.Visible = miSystemsAdd.Visible || miSystemsModify.Visible || miSystemsDelete.Visible;

				miDestinationsAdd.Visible = miSystemsModify.Visible;
				miDestinationsDelete.Visible = (node != null && node.Tag != null && node.Tag.GetType() == typeof(Destination));
				miDestinationsModify.Visible = miDestinationsDelete.Visible;
				miDestinatoinsSetAsDefault.Visible = miDestinationsDelete.Visible;
				miDestinationsTestConnection.Visible = miDestinatoinsSetAsDefault.Visible;
				miDestinations.Visible = miDestinationsAdd.Visible || miDestinationsModify.Visible || miDestinationsDelete.Visible || miDestinatoinsSetAsDefault.Visible;
			}
			catch{}
		}

		/// <summary>
		/// Connectors can only be added when the integrator's host name is empty or equals the
		/// local host name, compared in lower case.
		/// </summary>
		private void miConnectorsAdd_Click(object sender, System.EventArgs e)
		{
			if(iNetIntegrator!=null)
			{
				string HostName = iNetIntegrator.HostName.ToLower();
				string localContextHostname = Win32Api.GetLocalHostName().HostName.ToLower();
				if(!(string.IsNullOrEmpty(HostName) || HostName.Equals(localContextHostname)))
				{
					MessageBox.Show("Connectors may only be added to a local CALRELIO connect Server.", Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Information);
					return;
				}

				frmConnectors  frm = new frmConnectors();
					frm.internalFramework = iNetIntegrator.FrameworkConfig;
					frm.internalConnector = null;
					if(frm.ShowDialog() == DialogResult.OK)
					{
						// On OK the dialog has filled internalConnector, and the new node is
						// appended directly under the root.
						TreeNode treenode = tvDestinations.Nodes[0].Nodes.Add(frm.internalConnector.Name);
						treenode.SelectedImageIndex = treenode.ImageIndex = 1;
						treenode.Tag = frm.internalConnector;
						tvDestinations.SelectedNode = treenode;

						// Panel2Collapsed true means the remote pane is closed, so the offer to
						// import is made only then, reusing the link handler.
						if(splitContainer1.Panel2Collapsed)
						{
							if(MessageBox.Show("Do you want to import shared destinations from CALRELIO connect Server Repository?", Information.MessageBoxHeader, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
							{
								btnRemoteDestinations_LinkClicked(null, null);
							}
						}
						bModified = true;
					}
			}
		}

		private void miConnectorsModify_Click(object sender, System.EventArgs e)
		{
			if(iNetIntegrator!=null)
			{
				frmConnectors  frm = new frmConnectors();
					frm.internalFramework = iNetIntegrator.FrameworkConfig;
					// The cast holds because the context menu shows Modify only for nodes whose
					// Tag is a Connector.
					frm.internalConnector = (Connector)tvDestinations.SelectedNode.Tag;
					if(frm.ShowDialog() == DialogResult.OK)
					{
						TreeNode treenode = tvDestinations.SelectedNode;
						treenode.Text = frm.internalConnector.Name;
						treenode.Tag = frm.internalConnector;
						tvDestinations.SelectedNode = treenode;
						bModified = true;
					}
			}
		}

		/// <summary>
		/// The configuration delete runs before the node removal, so if DeleteConnector throws, the
		/// node stays and any exception is reported as the message below.
		/// </summary>
		private void miConnectorsDelete_Click(object sender, System.EventArgs e)
		{
			if(iNetIntegrator != null)
			{
				if(MessageBox.Show("Do you really want to delete the selected Connector?", Information.MessageBoxHeader, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					try
					{
						TreeNode _mynode = this.tvDestinations.SelectedNode;
						Connector c = (Connector)_mynode.Tag;
							iNetIntegrator.FrameworkConfig.Connectors.DeleteConnector(c);
							_mynode.Remove();
						bModified = true;
					}
					catch(Exception)
					{
						MessageBox.Show("Please remove the underlying System relations first.", Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}
				}
			}
		}

		private void miSystemsAdd_Click(object sender, System.EventArgs e)
		{
			if(iNetIntegrator!=null)
			{
				frmDestinationClass  frm = new frmDestinationClass();
					// The selected node is a Connector here, and the new system node is added
					// under it.
					frm.internalConnector = (Connector)tvDestinations.SelectedNode.Tag;
					frm.internalDestinationClass = null;
					if(frm.ShowDialog() == DialogResult.OK)
					{
						TreeNode treenode = tvDestinations.SelectedNode.Nodes.Add(frm.internalDestinationClass.Name);
						treenode.SelectedImageIndex = treenode.ImageIndex = 2;
						treenode.Tag = frm.internalDestinationClass;
						tvDestinations.SelectedNode = treenode;
						
						bModified = true;
					} 
			}
		}

		private void miSystemsModify_Click(object sender, System.EventArgs e)
		{
			if(iNetIntegrator!=null)
			{
				frmDestinationClass  frm = new frmDestinationClass();
					// A system node's parent is always its connector node in the tree built by
					// LoadDestinationList.
					frm.internalConnector = (Connector)tvDestinations.SelectedNode.Parent.Tag;
					frm.internalDestinationClass = (DestinationClass)tvDestinations.SelectedNode.Tag;
					if(frm.ShowDialog() == DialogResult.OK)
					{
						TreeNode treenode = tvDestinations.SelectedNode;
						treenode.Text = frm.internalDestinationClass.Name;
						treenode.Tag = frm.internalDestinationClass;
						tvDestinations.SelectedNode = treenode;

						bModified = true;
					}
			}
		}

		private void miSystemsDelete_Click(object sender, System.EventArgs e)
		{
			if(iNetIntegrator != null)
			{
				if(MessageBox.Show("Do you really want to delete the selected System?", Information.MessageBoxHeader, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					try
					{
						TreeNode _mynode = this.tvDestinations.SelectedNode;

						// The parent Tag gives the owning connector; the null checks skip the
						// delete silently when either Tag is missing.
						Connector c = (Connector)_mynode.Parent.Tag;

						if(c != null)
						{
							DestinationClass d = (DestinationClass)_mynode.Tag;
							if(d != null)
							{
								c.DestinationClasses.DeleteDestinationClass(d);
								_mynode.Remove();

								bModified = true;
							}
						}
					}
					catch(Exception)
					{
						MessageBox.Show("There are related Application Instances to the underlying Destination. Please remove the destination relation first.", Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}
				}
			}
		}

		/// <summary>
		/// The selected node is a system; its parent gives the connector the destination dialog
		/// needs.
		/// </summary>
		private void miDestinationsAdd_Click(object sender, System.EventArgs e)
		{
			if(iNetIntegrator!=null)
			{
				frmDestinations  frm = new frmDestinations();
					frm.internalConnector = (Connector)tvDestinations.SelectedNode.Parent.Tag;
					frm.internalDestinationClass = (DestinationClass)tvDestinations.SelectedNode.Tag;
					frm.internalDestination = null;
					if(frm.ShowDialog() == DialogResult.OK)
					{
						TreeNode treenode = tvDestinations.SelectedNode.Nodes.Add(frm.internalDestination.Name);
						treenode.SelectedImageIndex = treenode.ImageIndex = 3;
						treenode.Tag = frm.internalDestination;
						tvDestinations.SelectedNode = treenode;

						// A destination added while no default is known becomes the default, via
						// the same path as the menu item.
						if(!bDefaultSet)
						{
							this.miDestinatoinsSetAsDefault_Click(null, null);
						}
						
						bModified = true;
					}
			}
		}

		private void miDestinationsModify_Click(object sender, System.EventArgs e)
		{
			if(iNetIntegrator!=null)
			{
				frmDestinations  frm = new frmDestinations();
					// A destination node sits two levels below its connector, hence Parent.Parent.
					frm.internalConnector = (Connector)tvDestinations.SelectedNode.Parent.Parent.Tag;
					frm.internalDestinationClass = (DestinationClass)tvDestinations.SelectedNode.Parent.Tag;
					frm.internalDestination = (Destination)tvDestinations.SelectedNode.Tag;
					if(frm.ShowDialog() == DialogResult.OK)
					{
						TreeNode treenode = tvDestinations.SelectedNode;
						treenode.Text = frm.internalDestination.Name;
						treenode.SelectedImageIndex = treenode.ImageIndex = 3;
						treenode.Tag = frm.internalDestination;
						tvDestinations.SelectedNode = treenode;
						
						bModified = true;
					}
			}
		}

		/// <summary>
		/// After deleting the current default, SetDefaultDestinationToNode(null) moves the default
		/// to the first remaining destination; if none remain the stored default stays as it was.
		/// </summary>
		private void miDestinationsDelete_Click(object sender, System.EventArgs e)
		{
			if(iNetIntegrator != null)
			{
				if(MessageBox.Show("Do you really want to delete the selected Destination?", Information.MessageBoxHeader, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					try
					{
						TreeNode _mynode = this.tvDestinations.SelectedNode;
						DestinationClass c = (DestinationClass)_mynode.Parent.Tag;
						if(c != null)
						{
							Destination d = (Destination)_mynode.Tag;
							if(d != null)
							{
								c.Destinations.DeleteDestination(d);
								_mynode.Remove();

								if(d.Id == iNetIntegrator.FrameworkConfig.DefaultDestination)
								{
									SetDefaultDestinationToNode(null);
								}
								bModified = true;
							}
						}
					}
					catch(Exception)
					{
						MessageBox.Show("There are related Application Instances to the underlying Destination. Please remove the destination relation first.", Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}
				}
			}
		}

		/// <summary>
		/// Returns the first destination in tree order, e.g. with connector A holding an empty
		/// system S1 and system S2 with destinations D1 and D2, it returns D1; returns null if no
		/// system has any destination.
		/// </summary>
		private TreeNode GetFirstDestinationFromTree()
		{
			// go through the list of connectors
			foreach(TreeNode connector in tvDestinations.Nodes[0].Nodes)
			{
				// foreach connector go through the list of systems
				foreach(TreeNode system in connector.Nodes)
				{
					// go through the list of destinations
					foreach(TreeNode node in system.Nodes)
					{
						// Returning inside the innermost loop stops at its first element.
						return node;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// A null node means "first destination in the tree". The node's Tag is cast to
		/// Destination, so callers pass only destination nodes or null.
		/// </summary>
		private void SetDefaultDestinationToNode(TreeNode node)
		{
			if(node == null)
			{
				// get first destination node in tree
				node = this.GetFirstDestinationFromTree();
			}

			if(node != null && iNetIntegrator != null)
			{
				Destination _dest = (Destination)node.Tag;
				// The configuration is written and saved with Update only when the id differs,
				// then the tree is recolored.
				if(_dest.Id != iNetIntegrator.FrameworkConfig.DefaultDestination)
				{
					iNetIntegrator.FrameworkConfig.DefaultDestination = _dest.Id;
					iNetIntegrator.FrameworkConfig.Update();
					showDefaultItem();
				}
			}
		}

		private void miDestinatoinsSetAsDefault_Click(object sender, System.EventArgs e)
		{
			SetDefaultDestinationToNode(this.tvDestinations.SelectedNode);
		}

		/// <summary>
		/// KeyPreview is true, so the form sees keys before the focused control: Escape cancels,
		/// and Enter confirms the same way the picture box does.
		/// </summary>
		private void frmDestinationExplorer_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyCode == Keys.Escape)
			{
				this.DialogResult = DialogResult.Cancel;
			}
			if(e.KeyCode == Keys.Enter)
			{
				this.pictureBox3_Click(null, null);
			}

		}

		/// <summary>
		/// Closing fires on every close, including after DialogResult is set; if no default was
		/// found the user is asked, and answering anything but Yes keeps the form open.
		/// </summary>
		private void frmDestinationExplorer_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if(iNetIntegrator != null && !this.bDefaultSet)
			{
				if(MessageBox.Show("Default Destination not set. Do you want to close the CALRELIO connect Destination Explorer?",Information.MessageBoxHeader, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
				{
					e.Cancel = true;
				}
			}
		}

		/// <summary>
		/// Tries to take the selected node as the result, ignoring any exception (for example when
		/// nothing is selected), then closes with OK either way, so SelectedDestinationId may keep
		/// its earlier value.
		/// </summary>
		private void pictureBox3_Click(object sender, System.EventArgs e)
		{
			try
			{
				this.tvDestinations_DoubleClick(null, null);
			}
			catch(Exception)
			{}
			this.DialogResult = DialogResult.OK;
		}

		private void menuItem1_Click(object sender, System.EventArgs e)
		{
			// The as cast yields null for non-destination Tags, so the test dialog is only shown
			// for destination nodes.
			Destination _dest = this.tvDestinations.SelectedNode.Tag as Destination;

			if(_dest != null)
			{
				frmLoginToDestination _frm = new frmLoginToDestination();
				_frm.LoadDestinations(null,0);
				_frm.BindDestination(_dest.Id);
				// The login dialog is bound to the destination's Id, and only its OK result is
				// reported as a successful test.
				if(_frm.ShowDialog() == DialogResult.OK)
				{
						MessageBox.Show("Connection tested successfully.", Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
			}
		}

		/// <summary>
		/// Rebuilds the remote tree with only destinations marked ShareWithOthers; systems and
		/// connectors left with no such destination are dropped. E.g. connector A with system S1
		/// (two unshared) and S2 (one shared) shows only A, S2 and that one destination, and
		/// returns true. Returns false when nothing is shared or RemoteServerInfo is null.
		/// </summary>
		private bool LoadRemoteConnectors(SourceCode.ServiceObjectModel.Server.Repository.Information.ServiceObjectModelServerInformation RemoteServerInfo)
		{
			bool bRet = false;
			if(RemoteServerInfo != null)
			{
				TreeNode rootnode = tvRemoteDestinations.Nodes[0];
				rootnode.Text = "Connectors on " + RemoteServerInfo.Name;
				rootnode.Nodes.Clear();
				rootnode.SelectedImageIndex = rootnode.ImageIndex = 0;

				foreach(SourceCode.ServiceObjectModel.Server.Repository.Information.Connector c in RemoteServerInfo.Connectors)
				{
					// Connector nodes get no Tag, so the drag handler ignores them; only system
					// and destination nodes carry repository objects.
					TreeNode connectornode = new TreeNode(c.Name, 1, 1);
					
					foreach(SourceCode.ServiceObjectModel.Server.Repository.Information.Systemclass dc in c.DestinationClasses)
					{
						TreeNode dcnode = new TreeNode(dc.Name, 2, 2);
						dcnode.Tag = dc;
						foreach(SourceCode.ServiceObjectModel.Server.Repository.Information.Destination dest in dc.Destinations)
						{
							if(dest.ShareWithOthers)
							{
								TreeNode destnode = new TreeNode(dest.Name, 3, 3);
								destnode.Tag = dest;

								dcnode.Nodes.Add(destnode);

								bRet = true;
							}
						}
						if(dcnode.Nodes.Count > 0)
						{
							connectornode.Nodes.Add(dcnode);
						}
					}
					if(connectornode.Nodes.Count > 0)
					{
						rootnode.Nodes.Add(connectornode);
					}
				}
				
				rootnode.ExpandAll();
			}
			return bRet;
		}

		private void LoadRemoteDestinationList()
		{
			frmiNetServer frm = new frmiNetServer();
			if(frm.ShowDialog() == DialogResult.OK)
			{
				// Nothing happens if the server dialog is cancelled; the repository is only
				// queried after IsAlive succeeds.
				ServiceObjectModelComponentRepository oRepository = ServiceObjectModelComponentRepository.GetCoordinatorInstance(frm.ServerInfo.Name, frm.ServerInfo.Port, frm.ServerInfo.NetworkCredentials);

				if(oRepository.IsAlive())
				{
					SourceCode.ServiceObjectModel.Server.Repository.Information.ServiceObjectModelServerInformation RemoteServerInfo = oRepository.GetComponentRepository(false, frm.ServerInfo.Name, RepositoryLoadTypes.LoadFrameworkComponents);
					// The pane opens and the link Tag becomes 0 only when at least one shared
					// destination was found; otherwise the pane stays collapsed.
					if(LoadRemoteConnectors(RemoteServerInfo))
					{
						btnRemoteDestinations.Text = "      Close Remote Destinations";
						btnRemoteDestinations.Tag = 0;
						splitContainer1.Panel2Collapsed = false;
					}
					else
					{
						MessageBox.Show("There are no shareable Destinations on selected CALRELIO connect Server.", Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Information);	
					}
				}
			}
		}

		/// <summary>
		/// Tag 1 marks the pane as closed, so the next link click opens it.
		/// </summary>
		private void CloseRemoteDestinationList()
		{
			btnRemoteDestinations.Text = "      Open Remote Destinations";
			btnRemoteDestinations.Tag = 1;
			splitContainer1.Panel2Collapsed = true;
		}

		/// <summary>
		/// Toggles the remote pane by the link Tag; exceptions, such as network failures while
		/// loading, are shown as a message.
		/// </summary>
		private void btnRemoteDestinations_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				if((int)btnRemoteDestinations.Tag == 1)
				{
					LoadRemoteDestinationList();
				}
				else
				{
					CloseRemoteDestinationList();
				}
			}
			catch(Exception _e)
			{
				MessageBox.Show(_e.Message, Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Only system and destination nodes start a drag; the payload is the repository object
		/// itself, and Copy matches the effect DragOver accepts.
		/// </summary>
		private void tvRemoteDestinations_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
		{
			try
			{
				TreeNode _node = e.Item as TreeNode;
				if(_node != null)
				{
					if(_node.Tag is SourceCode.ServiceObjectModel.Server.Repository.Information.Destination)
					{
						this.DoDragDrop(_node.Tag, DragDropEffects.Copy);
					}
					if(_node.Tag is SourceCode.ServiceObjectModel.Server.Repository.Information.Systemclass)
					{
						this.DoDragDrop(_node.Tag, DragDropEffects.Copy);
					}
				}
			}
			catch(Exception _e)
			{
				MessageBox.Show(_e.Message, Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Creates a local system named after the dropped remote one, adds it to the connector and
		/// the tree, then imports each of its destinations. An exception stops the remaining
		/// imports and is shown as a message.
		/// </summary>
		private void AddDestinationClass(Connector Connector, SourceCode.ServiceObjectModel.Server.Repository.Information.Systemclass DestinationClass)
		{
			try
			{
				DestinationClass _dc = Connector.DestinationClasses.CreateNewDestinationClass(string.Empty, Win32Api.GetCurrentUser());
					_dc.Name = DestinationClass.Name;
					Connector.DestinationClasses.AddDestinationClass(ref _dc);
					TreeNode _nodeSystemClass = new TreeNode(_dc.Name, 2, 2);
					_nodeSystemClass.Tag = _dc;
					// SelectedNode is the connector here because DragOver selects the node being
					// hovered.
					this.tvDestinations.SelectedNode.Nodes.Add(_nodeSystemClass);
					// Selecting the new system node before the loop is required because
					// AddDestination attaches its nodes to SelectedNode.
					tvDestinations.SelectedNode = _nodeSystemClass;
				foreach(SourceCode.ServiceObjectModel.Server.Repository.Information.Destination _d in DestinationClass.Destinations)
				{
					AddDestination(_dc, _d);
				}

			}
			catch(Exception _e)
			{
				MessageBox.Show(_e.Message, Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Imports a shared remote destination into a local system: creates and adds the
		/// destination, then copies each remote setting whose Identifier matches metadata of the
		/// owning connector, updating an existing setting or creating a new one. Unshared
		/// destinations and unmatched settings are skipped.
		/// </summary>
		private void AddDestination(DestinationClass DestinationClass, SourceCode.ServiceObjectModel.Server.Repository.Information.Destination Destination)
		{
			try
			{
				if(Destination.ShareWithOthers)
				{
					Destination _d = DestinationClass.Destinations.CreateNewDestination(string.Empty, Win32Api.GetCurrentUser());
						_d.Name = Destination.Name;

					DestinationClass.Destinations.AddDestination(ref _d);

					foreach(SourceCode.ServiceObjectModel.Server.Repository.Information.DestinationSetting _ds in Destination.Settings)
					{
						// A null result means the connector defines no metadata with that
						// identifier, so the setting is not copied.
						ConnectorMetaData _cmd =_d.SelectedDestinationClass.SelectedConnector.Metadatas[_ds.Identifier];
						if(_cmd != null)
						{
							DestinationSetting _dnew = _d.DestinationSettings[_ds.Identifier];
							if(_dnew == null)
							{
								_dnew = _d.DestinationSettings.CreateNewDestinationSetting("", Win32Api.GetCurrentUser());
								_dnew.MetaDataId = _cmd.Id;
								_dnew.KeyValue = _ds.Value;
								_d.DestinationSettings.AddDestinationSetting(ref _dnew);
							}
							else
							{
								_dnew.MetaDataId = _cmd.Id;
								_dnew.KeyValue = _ds.Value;
								_dnew.Update();
							}
						}
					}

					TreeNode _nodeDestination = new TreeNode(_d.Name, 3, 3);
					_nodeDestination.Tag = _d;
					// The node is attached to SelectedNode, which is the target system after
					// DragOver or AddDestinationClass selected it.
					this.tvDestinations.SelectedNode.Nodes.Add(_nodeDestination);

					// bModified is set only when a shared destination was actually imported.
					bModified = true;
				}
			}
			catch(Exception _e)
			{
				MessageBox.Show(_e.Message, Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void tvDestinations_DragDrop(object sender, DragEventArgs e)
		{
			// Drag coordinates are screen based, so they are converted to tree client coordinates
			// before hit testing.
			TreeNode _node = tvDestinations.GetNodeAt(this.tvDestinations.PointToClient(new System.Drawing.Point(e.X, e.Y)));
			if(_node != null)
			{
				if(_node.Tag != null)
				{
					// A system may only be dropped on a connector node, and a destination only on
					// a system node; other drops do nothing.
					if(e.Data.GetDataPresent(typeof(SourceCode.ServiceObjectModel.Server.Repository.Information.Systemclass)))
					{
						if(_node.Tag is Connector)
						{
							SourceCode.ServiceObjectModel.Server.Repository.Information.Systemclass _d = e.Data.GetData(typeof(SourceCode.ServiceObjectModel.Server.Repository.Information.Systemclass)) as SourceCode.ServiceObjectModel.Server.Repository.Information.Systemclass;				
							AddDestinationClass(_node.Tag as Connector, _d);
						}
					}
					if(e.Data.GetDataPresent(typeof(SourceCode.ServiceObjectModel.Server.Repository.Information.Destination)))
					{
						if(_node.Tag is DestinationClass)
						{
							SourceCode.ServiceObjectModel.Server.Repository.Information.Destination _d = e.Data.GetData(typeof(SourceCode.ServiceObjectModel.Server.Repository.Information.Destination)) as SourceCode.ServiceObjectModel.Server.Repository.Information.Destination;
							// A null or empty result means the user cancelled renaming, so nothing
							// is imported.
							string newname = isNameUnique(_d.Name);
							if(!string.IsNullOrEmpty(newname))
							{
								// The new name is written onto the dropped repository object
								// itself before importing.
								_d.Name = newname;
								AddDestination(_node.Tag as DestinationClass, _d);
							}
						}
					}

				}
			}
		}

		/// <summary>
		/// Returns the name if no local destination has it (compared in lower case); otherwise asks
		/// for a new name and checks that one recursively until it is unique or the user cancels,
		/// which returns null. E.g. with "Prod" present, dropping "prod" prompts; entering "Prod2"
		/// is checked again and returned if free.
		/// </summary>
		private string isNameUnique(string name)
		{
			bool bIsUnique = true;
			foreach(Connector con in iNetIntegrator.FrameworkConfig.Connectors)
			{
				foreach(DestinationClass dcl in con.DestinationClasses)
				{
					foreach(Destination  des in dcl.Destinations)
					{
						if(des.Name.ToLower() == name.ToLower())
						{
							bIsUnique = false;
							// Each break leaves one loop level, and the two checks below carry the
							// stop out through all three.
							break;
						}
					}
					if(!bIsUnique)
						break;
				}

				if(!bIsUnique)
					break;
			}

			if(!bIsUnique)
			{
				if(MessageBox.Show("Destination Name '" + name + "' already exists on the local repository. Please specify a new name.", Information.MessageBoxHeader, MessageBoxButtons.OKCancel, MessageBoxIcon.Information) == DialogResult.OK)
				{
					frmAddApplicationInstance _frm = new frmAddApplicationInstance();
						_frm.FormTitle = "Destination Name";
						_frm.ShowDialog();
					if(_frm.DialogResult == DialogResult.OK)
					{
						string ApplicationName = _frm.AppicationName;
						_frm = null;
						return isNameUnique(ApplicationName);
					}
					_frm = null;
					return null;
				}
				else
					return null;
			}
			
			return name;
		}

		/// <summary>
		/// Mirrors DragDrop's rules to show Copy or None, and selects the hovered target so the
		/// import code can attach nodes to SelectedNode.
		/// </summary>
		private void tvDestinations_DragOver(object sender, DragEventArgs e)
		{
			TreeNode _node = tvDestinations.GetNodeAt(this.tvDestinations.PointToClient(new System.Drawing.Point(e.X, e.Y)));
			if(_node != null)
			{
				if(_node.Tag != null)
				{
					if(e.Data.GetDataPresent(typeof(SourceCode.ServiceObjectModel.Server.Repository.Information.Systemclass)))
					{
						if(_node.Tag is Connector)
						{
							tvDestinations.SelectedNode = _node;
							e.Effect = DragDropEffects.Copy;
							return;
						}
					}
					if(e.Data.GetDataPresent(typeof(SourceCode.ServiceObjectModel.Server.Repository.Information.Destination)))
					{
						if(_node.Tag is DestinationClass)
						{
							tvDestinations.SelectedNode = _node;
							e.Effect = DragDropEffects.Copy;
							return;
						}
					}

				}
			}
			e.Effect = DragDropEffects.None;
		}

		/// <summary>
		/// Selects the node under the pointer for any mouse button, so the context menu's Popup
		/// handler sees the node that was right-clicked; MouseEventArgs coordinates are already
		/// client based.
		/// </summary>
		private void tvDestinations_MouseDown_1(object sender, MouseEventArgs e)
		{
			try
			{
				if(sender is TreeView)
				{
					TreeView SelectedTree = sender as TreeView;

					TreeNode SelectedNode = SelectedTree.GetNodeAt(new Point(e.X,e.Y));
					if(SelectedNode != null)
						SelectedTree.SelectedNode = SelectedNode;
				}
			}
			catch{}
		}
	}
}
