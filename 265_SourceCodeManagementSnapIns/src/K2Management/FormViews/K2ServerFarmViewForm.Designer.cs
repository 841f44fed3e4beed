namespace SourceCode.Management.SnapIns.K2Management.FormViews
{
    partial class K2ServerFarmViewForm
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(K2ServerFarmViewForm));
            this.toolRibbon = new System.Windows.Forms.ToolStrip();
            this.toolStripNew = new System.Windows.Forms.ToolStripButton();
            this.toolStripEdit = new System.Windows.Forms.ToolStripButton();
            this.toolStripDelete = new System.Windows.Forms.ToolStripButton();
            this.pnlInfo = new System.Windows.Forms.Panel();
            this.txtConnection = new System.Windows.Forms.TextBox();
            this.lblConnectionHeader = new System.Windows.Forms.Label();
            this.txtInstanceStatus = new System.Windows.Forms.TextBox();
            this.lblInstanceHeader = new System.Windows.Forms.Label();
            this.pnlListViewHost = new System.Windows.Forms.Panel();
            this.statusFarm = new SourceCode.Management.SnapIns.Controls.StatusPanel();
            this.lvwServers = new System.Windows.Forms.ListView();
            this.colServer = new System.Windows.Forms.ColumnHeader();
            this.colStatus = new System.Windows.Forms.ColumnHeader();
            this.toolStripRefresh = new System.Windows.Forms.ToolStripButton();
            this.toolRibbon.SuspendLayout();
            this.pnlInfo.SuspendLayout();
            this.pnlListViewHost.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolRibbon
            // 
            this.toolRibbon.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripNew,
            this.toolStripEdit,
            this.toolStripDelete,
            this.toolStripRefresh});
            this.toolRibbon.Location = new System.Drawing.Point(0, 0);
            this.toolRibbon.Name = "toolRibbon";
            this.toolRibbon.Size = new System.Drawing.Size(430, 25);
            this.toolRibbon.TabIndex = 1;
            this.toolRibbon.Text = "toolStrip1";
            // 
            // toolStripNew
            // 
            this.toolStripNew.Image = ((System.Drawing.Image)(resources.GetObject("toolStripNew.Image")));
            this.toolStripNew.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripNew.Name = "toolStripNew";
            this.toolStripNew.Size = new System.Drawing.Size(54, 22);
            this.toolStripNew.Text = "*New";
            this.toolStripNew.Click += new System.EventHandler(this.toolStripNew_Click);
            // 
            // toolStripEdit
            // 
            this.toolStripEdit.Image = ((System.Drawing.Image)(resources.GetObject("toolStripEdit.Image")));
            this.toolStripEdit.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripEdit.Name = "toolStripEdit";
            this.toolStripEdit.Size = new System.Drawing.Size(51, 22);
            this.toolStripEdit.Text = "*Edit";
            this.toolStripEdit.Click += new System.EventHandler(this.toolStripEdit_Click);
            // 
            // toolStripDelete
            // 
            this.toolStripDelete.Image = ((System.Drawing.Image)(resources.GetObject("toolStripDelete.Image")));
            this.toolStripDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripDelete.Name = "toolStripDelete";
            this.toolStripDelete.Size = new System.Drawing.Size(64, 22);
            this.toolStripDelete.Text = "*Delete";
            this.toolStripDelete.Click += new System.EventHandler(this.toolStripDelete_Click);
            // 
            // pnlInfo
            // 
            this.pnlInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlInfo.BackColor = System.Drawing.Color.LemonChiffon;
            this.pnlInfo.Controls.Add(this.txtConnection);
            this.pnlInfo.Controls.Add(this.lblConnectionHeader);
            this.pnlInfo.Controls.Add(this.txtInstanceStatus);
            this.pnlInfo.Controls.Add(this.lblInstanceHeader);
            this.pnlInfo.Location = new System.Drawing.Point(0, 260);
            this.pnlInfo.Name = "pnlInfo";
            this.pnlInfo.Size = new System.Drawing.Size(430, 0);
            this.pnlInfo.TabIndex = 3;
            // 
            // txtConnection
            // 
            this.txtConnection.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtConnection.BackColor = System.Drawing.Color.LemonChiffon;
            this.txtConnection.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtConnection.Location = new System.Drawing.Point(6, 72);
            this.txtConnection.Multiline = true;
            this.txtConnection.Name = "txtConnection";
            this.txtConnection.Size = new System.Drawing.Size(421, 0);
            this.txtConnection.TabIndex = 4;
            // 
            // lblConnectionHeader
            // 
            this.lblConnectionHeader.AutoSize = true;
            this.lblConnectionHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblConnectionHeader.Location = new System.Drawing.Point(3, 56);
            this.lblConnectionHeader.Name = "lblConnectionHeader";
            this.lblConnectionHeader.Size = new System.Drawing.Size(153, 13);
            this.lblConnectionHeader.TabIndex = 3;
            this.lblConnectionHeader.Text = "Server connection status:";
            // 
            // txtInstanceStatus
            // 
            this.txtInstanceStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtInstanceStatus.BackColor = System.Drawing.Color.LemonChiffon;
            this.txtInstanceStatus.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtInstanceStatus.Location = new System.Drawing.Point(6, 19);
            this.txtInstanceStatus.Multiline = true;
            this.txtInstanceStatus.Name = "txtInstanceStatus";
            this.txtInstanceStatus.Size = new System.Drawing.Size(421, 0);
            this.txtInstanceStatus.TabIndex = 2;
            // 
            // lblInstanceHeader
            // 
            this.lblInstanceHeader.AutoSize = true;
            this.lblInstanceHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblInstanceHeader.Location = new System.Drawing.Point(3, 3);
            this.lblInstanceHeader.Name = "lblInstanceHeader";
            this.lblInstanceHeader.Size = new System.Drawing.Size(86, 13);
            this.lblInstanceHeader.TabIndex = 1;
            this.lblInstanceHeader.Text = "Server status:";
            // 
            // pnlListViewHost
            // 
            this.pnlListViewHost.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlListViewHost.BackColor = System.Drawing.Color.White;
            this.pnlListViewHost.Controls.Add(this.statusFarm);
            this.pnlListViewHost.Controls.Add(this.lvwServers);
            this.pnlListViewHost.Location = new System.Drawing.Point(0, 28);
            this.pnlListViewHost.Name = "pnlListViewHost";
            this.pnlListViewHost.Size = new System.Drawing.Size(430, 349);
            this.pnlListViewHost.TabIndex = 4;
            // 
            // statusFarm
            // 
            this.statusFarm.BackColor = System.Drawing.Color.White;
            this.statusFarm.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.statusFarm.ForeColor = System.Drawing.SystemColors.ControlText;
            this.statusFarm.Location = new System.Drawing.Point(58, 131);
            this.statusFarm.Name = "statusFarm";
            this.statusFarm.Size = new System.Drawing.Size(358, 78);
            this.statusFarm.TabIndex = 4;
            this.statusFarm.Visible = false;
            // 
            // lvwServers
            // 
            this.lvwServers.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lvwServers.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lvwServers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colServer,
            this.colStatus});
            this.lvwServers.FullRowSelect = true;
            this.lvwServers.HideSelection = false;
            this.lvwServers.Location = new System.Drawing.Point(0, 0);
            this.lvwServers.MultiSelect = false;
            this.lvwServers.Name = "lvwServers";
            this.lvwServers.ShowItemToolTips = true;
            this.lvwServers.Size = new System.Drawing.Size(427, 346);
            this.lvwServers.TabIndex = 3;
            this.lvwServers.UseCompatibleStateImageBehavior = false;
            this.lvwServers.View = System.Windows.Forms.View.Details;
            this.lvwServers.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.lvwServers_ItemSelectionChanged);
            // 
            // colServer
            // 
            this.colServer.Text = "Server";
            this.colServer.Width = 240;
            // 
            // colStatus
            // 
            this.colStatus.Text = "Status";
            this.colStatus.Width = 100;
            // 
            // toolStripRefresh
            // 
            this.toolStripRefresh.Image = ((System.Drawing.Image)(resources.GetObject("toolStripRefresh.Image")));
            this.toolStripRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripRefresh.Name = "toolStripRefresh";
            this.toolStripRefresh.Size = new System.Drawing.Size(71, 22);
            this.toolStripRefresh.Text = "*Refresh";
            this.toolStripRefresh.Click += new System.EventHandler(this.toolStripRefresh_Click);
            // 
            // K2ServerFarmViewForm
            // 
            this.BackColor = System.Drawing.SystemColors.ActiveBorder;
            this.Controls.Add(this.pnlListViewHost);
            this.Controls.Add(this.pnlInfo);
            this.Controls.Add(this.toolRibbon);
            this.Name = "K2ServerFarmViewForm";
            this.Size = new System.Drawing.Size(430, 377);
            this.toolRibbon.ResumeLayout(false);
            this.toolRibbon.PerformLayout();
            this.pnlInfo.ResumeLayout(false);
            this.pnlInfo.PerformLayout();
            this.pnlListViewHost.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ToolStrip toolRibbon;
        private System.Windows.Forms.ToolStripButton toolStripNew;
        private System.Windows.Forms.ToolStripButton toolStripEdit;
        private System.Windows.Forms.ToolStripButton toolStripDelete;
        private System.Windows.Forms.Panel pnlInfo;
        private System.Windows.Forms.Panel pnlListViewHost;
        private System.Windows.Forms.ListView lvwServers;
        private System.Windows.Forms.TextBox txtConnection;
        private System.Windows.Forms.Label lblConnectionHeader;
        private System.Windows.Forms.TextBox txtInstanceStatus;
        private System.Windows.Forms.Label lblInstanceHeader;
        private SourceCode.Management.SnapIns.Controls.StatusPanel statusFarm;
        private System.Windows.Forms.ColumnHeader colServer;
        private System.Windows.Forms.ColumnHeader colStatus;
        private System.Windows.Forms.ToolStripButton toolStripRefresh;
    }
}
