#region
using System.ComponentModel;
using System.Windows.Forms;
#endregion

namespace BrokerManagement
{
    partial class frmExportSmartObjects
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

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

  #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmExportSmartObjects));
            this.cboServiceType = new System.Windows.Forms.ComboBox();
            this.gbServiceType = new System.Windows.Forms.GroupBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.cboServiceInstance = new System.Windows.Forms.ComboBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnCreate = new System.Windows.Forms.Button();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.tsmFile = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsmExit = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmTools = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmServerConnection = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmRefresh = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.tsbRefresh = new System.Windows.Forms.ToolStripButton();
            this.tsbServerProps = new System.Windows.Forms.ToolStripButton();
            this.chklSmartObjects = new System.Windows.Forms.CheckedListBox();
            this.tsMainStrip = new System.Windows.Forms.ToolStrip();
            this.tsbSelectAll = new System.Windows.Forms.ToolStripButton();
            this.tsbUncheckAll = new System.Windows.Forms.ToolStripButton();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.Status = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.Server = new System.Windows.Forms.ToolStripStatusLabel();
            this.gbServiceType.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.tsMainStrip.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // cboServiceType
            // 
            this.cboServiceType.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cboServiceType.FormattingEnabled = true;
            this.cboServiceType.Location = new System.Drawing.Point(3, 16);
            this.cboServiceType.Name = "cboServiceType";
            this.cboServiceType.Size = new System.Drawing.Size(356, 21);
            this.cboServiceType.TabIndex = 1;
            this.cboServiceType.SelectedIndexChanged += new System.EventHandler(this.cboServiceType_SelectedIndexChanged);
            // 
            // gbServiceType
            // 
            this.gbServiceType.Controls.Add(this.cboServiceType);
            this.gbServiceType.Dock = System.Windows.Forms.DockStyle.Top;
            this.gbServiceType.Location = new System.Drawing.Point(0, 49);
            this.gbServiceType.Name = "gbServiceType";
            this.gbServiceType.Size = new System.Drawing.Size(362, 47);
            this.gbServiceType.TabIndex = 2;
            this.gbServiceType.TabStop = false;
            this.gbServiceType.Text = "Select ServiceType";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cboServiceInstance);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox1.Location = new System.Drawing.Point(0, 96);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(362, 47);
            this.groupBox1.TabIndex = 3;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Select Service Instance whose SmartObjects to export";
            // 
            // cboServiceInstance
            // 
            this.cboServiceInstance.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cboServiceInstance.FormattingEnabled = true;
            this.cboServiceInstance.Location = new System.Drawing.Point(3, 16);
            this.cboServiceInstance.Name = "cboServiceInstance";
            this.cboServiceInstance.Size = new System.Drawing.Size(356, 21);
            this.cboServiceInstance.TabIndex = 1;
            this.cboServiceInstance.SelectedIndexChanged += new System.EventHandler(this.cboServiceInstance_SelectedIndexChanged);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btnCancel);
            this.panel1.Controls.Add(this.btnCreate);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 430);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(362, 26);
            this.panel1.TabIndex = 4;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnCancel.Location = new System.Drawing.Point(212, 0);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 26);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "C&ancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnCreate
            // 
            this.btnCreate.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnCreate.Enabled = false;
            this.btnCreate.Location = new System.Drawing.Point(287, 0);
            this.btnCreate.Name = "btnCreate";
            this.btnCreate.Size = new System.Drawing.Size(75, 26);
            this.btnCreate.TabIndex = 0;
            this.btnCreate.Text = "&Export";
            this.btnCreate.UseVisualStyleBackColor = true;
            this.btnCreate.Click += new System.EventHandler(this.btnCreate_Click);
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmFile,
            this.tsmTools});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(362, 24);
            this.menuStrip1.TabIndex = 5;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // tsmFile
            // 
            this.tsmFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem1,
            this.tsmExit});
            this.tsmFile.Name = "tsmFile";
            this.tsmFile.Size = new System.Drawing.Size(35, 20);
            this.tsmFile.Text = "&File";
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(100, 6);
            // 
            // tsmExit
            // 
            this.tsmExit.Name = "tsmExit";
            this.tsmExit.Size = new System.Drawing.Size(103, 22);
            this.tsmExit.Text = "E&xit";
            this.tsmExit.Click += new System.EventHandler(this.tsmExit_Click);
            // 
            // tsmTools
            // 
            this.tsmTools.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmServerConnection,
            this.tsmRefresh});
            this.tsmTools.Name = "tsmTools";
            this.tsmTools.Size = new System.Drawing.Size(44, 20);
            this.tsmTools.Text = "&Tools";
            // 
            // tsmServerConnection
            // 
            this.tsmServerConnection.Name = "tsmServerConnection";
            this.tsmServerConnection.Size = new System.Drawing.Size(174, 22);
            this.tsmServerConnection.Text = "&Server Connection";
            this.tsmServerConnection.Click += new System.EventHandler(this.tsmServerConnection_Click);
            // 
            // tsmRefresh
            // 
            this.tsmRefresh.Name = "tsmRefresh";
            this.tsmRefresh.Size = new System.Drawing.Size(174, 22);
            this.tsmRefresh.Text = "&Clear All";
            this.tsmRefresh.Click += new System.EventHandler(this.tsmRefresh_Click);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbRefresh,
            this.tsbServerProps});
            this.toolStrip1.Location = new System.Drawing.Point(0, 24);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(362, 25);
            this.toolStrip1.TabIndex = 2;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // tsbRefresh
            // 
            this.tsbRefresh.Image = ((System.Drawing.Image)(resources.GetObject("tsbRefresh.Image")));
            this.tsbRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbRefresh.Name = "tsbRefresh";
            this.tsbRefresh.Size = new System.Drawing.Size(66, 22);
            this.tsbRefresh.Text = "Clear All";
            this.tsbRefresh.Click += new System.EventHandler(this.tsbRefresh_Click);
            // 
            // tsbServerProps
            // 
            this.tsbServerProps.Image = ((System.Drawing.Image)(resources.GetObject("tsbServerProps.Image")));
            this.tsbServerProps.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbServerProps.Name = "tsbServerProps";
            this.tsbServerProps.Size = new System.Drawing.Size(111, 22);
            this.tsbServerProps.Text = "Server Properties";
            this.tsbServerProps.Click += new System.EventHandler(this.tsbServerProps_Click);
            // 
            // chklSmartObjects
            // 
            this.chklSmartObjects.CheckOnClick = true;
            this.chklSmartObjects.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chklSmartObjects.FormattingEnabled = true;
            this.chklSmartObjects.Location = new System.Drawing.Point(3, 41);
            this.chklSmartObjects.Name = "chklSmartObjects";
            this.chklSmartObjects.Size = new System.Drawing.Size(356, 229);
            this.chklSmartObjects.TabIndex = 6;
            this.chklSmartObjects.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.chklSmartObjects_ItemCheck);
            // 
            // tsMainStrip
            // 
            this.tsMainStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbSelectAll,
            this.tsbUncheckAll});
            this.tsMainStrip.Location = new System.Drawing.Point(3, 16);
            this.tsMainStrip.Name = "tsMainStrip";
            this.tsMainStrip.Size = new System.Drawing.Size(356, 25);
            this.tsMainStrip.TabIndex = 7;
            this.tsMainStrip.Text = "toolStrip1";
            // 
            // tsbSelectAll
            // 
            this.tsbSelectAll.Image = ((System.Drawing.Image)(resources.GetObject("tsbSelectAll.Image")));
            this.tsbSelectAll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSelectAll.Name = "tsbSelectAll";
            this.tsbSelectAll.Size = new System.Drawing.Size(70, 22);
            this.tsbSelectAll.Text = "Select All";
            this.tsbSelectAll.Click += new System.EventHandler(this.tsbSelectAll_Click);
            // 
            // tsbUncheckAll
            // 
            this.tsbUncheckAll.Image = ((System.Drawing.Image)(resources.GetObject("tsbUncheckAll.Image")));
            this.tsbUncheckAll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbUncheckAll.Name = "tsbUncheckAll";
            this.tsbUncheckAll.Size = new System.Drawing.Size(82, 22);
            this.tsbUncheckAll.Text = "Deselect All";
            this.tsbUncheckAll.Click += new System.EventHandler(this.tsbUncheckAll_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.chklSmartObjects);
            this.groupBox2.Controls.Add(this.tsMainStrip);
            this.groupBox2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox2.Location = new System.Drawing.Point(0, 143);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(362, 287);
            this.groupBox2.TabIndex = 8;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Select SmartObjects to Export";
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.Status,
            this.toolStripStatusLabel1,
            this.Server});
            this.statusStrip1.Location = new System.Drawing.Point(0, 456);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(362, 22);
            this.statusStrip1.TabIndex = 6;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // Status
            // 
            this.Status.Name = "Status";
            this.Status.Size = new System.Drawing.Size(53, 17);
            this.Status.Text = "Ready ...";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.None;
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(181, 17);
            this.toolStripStatusLabel1.Spring = true;
            this.toolStripStatusLabel1.Text = "toolStripStatusLabel1";
            // 
            // Server
            // 
            this.Server.Name = "Server";
            this.Server.Size = new System.Drawing.Size(113, 17);
            this.Server.Text = "Connected to Server  ";
            // 
            // frmExportSmartObjects
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(362, 478);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.gbServiceType);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.menuStrip1);
            this.Controls.Add(this.statusStrip1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MainMenuStrip = this.menuStrip1;
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(368, 500);
            this.Name = "frmExportSmartObjects";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Create SmartObject Deployment Package";
            this.Load += new System.EventHandler(this.frmCreateSmODeploy_Load);
            this.gbServiceType.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.tsMainStrip.ResumeLayout(false);
            this.tsMainStrip.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private ComboBox cboServiceType;
        private GroupBox gbServiceType;
        private GroupBox groupBox1;
        private ComboBox cboServiceInstance;
        private Panel panel1;
        private Button btnCancel;
        private Button btnCreate;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem tsmFile;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem tsmExit;
        private ToolStrip toolStrip1;
        private ToolStripButton tsbRefresh;
        private ToolStripButton tsbServerProps;
        private ToolStripMenuItem tsmTools;
        private ToolStripMenuItem tsmServerConnection;
        private ToolStripMenuItem tsmRefresh;
        private CheckedListBox chklSmartObjects;
        private ToolStrip tsMainStrip;
        private ToolStripButton tsbSelectAll;
        private ToolStripButton tsbUncheckAll;
        private GroupBox groupBox2;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel Status;
        private ToolStripStatusLabel Server;
        private ToolStripStatusLabel toolStripStatusLabel1;
    }
}
