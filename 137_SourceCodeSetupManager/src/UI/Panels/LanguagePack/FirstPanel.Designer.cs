namespace SourceCode.SetupManager.UI.Panels.LanguagePack
{
    partial class FirstPanel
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
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            this.lblWelcome = new System.Windows.Forms.Label();
            this.lstInfo = new SourceCode.SetupManager.UI.Panels.DetailList();
            this.Language = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.Action = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.FeaturePanel = new System.Windows.Forms.FlowLayoutPanel();
            this.InstallStatePanel = new System.Windows.Forms.FlowLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.lstInfo)).BeginInit();
            this.panel1.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblHeading
            // 
            this.lblHeading.Font = new System.Drawing.Font("Verdana", 12F);
            this.lblHeading.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(106)))), ((int)(((byte)(113)))));
            this.lblHeading.Location = new System.Drawing.Point(21, 23);
            this.lblHeading.Size = new System.Drawing.Size(118, 18);
            this.lblHeading.Text = "CALRELIO belbera";
            // 
            // lblInfo
            // 
            this.lblInfo.Font = new System.Drawing.Font("Verdana", 8F);
            this.lblInfo.Location = new System.Drawing.Point(3, 325);
            // 
            // lblWelcome
            // 
            this.lblWelcome.AutoSize = true;
            this.lblWelcome.BackColor = System.Drawing.Color.Transparent;
            this.lblWelcome.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblWelcome.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.lblWelcome.Location = new System.Drawing.Point(23, 62);
            this.lblWelcome.MaximumSize = new System.Drawing.Size(450, 30);
            this.lblWelcome.MinimumSize = new System.Drawing.Size(450, 30);
            this.lblWelcome.Name = "lblWelcome";
            this.lblWelcome.Size = new System.Drawing.Size(450, 30);
            this.lblWelcome.TabIndex = 13;
            this.lblWelcome.Text = "Welcome to the CALRELIO Setup Manager";
            // 
            // lstInfo
            // 
            this.lstInfo.AllowUserToAddRows = false;
            this.lstInfo.AllowUserToDeleteRows = false;
            this.lstInfo.AllowUserToResizeRows = false;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.TopCenter;
            dataGridViewCellStyle1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.lstInfo.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
            this.lstInfo.BackgroundColor = System.Drawing.Color.White;
            this.lstInfo.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lstInfo.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.lstInfo.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.EnableAlwaysIncludeHeaderText;
            this.lstInfo.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Verdana", 8.25F);
            dataGridViewCellStyle2.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.lstInfo.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle2;
            this.lstInfo.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.lstInfo.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Language,
            this.Action});
            this.lstInfo.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.lstInfo.Location = new System.Drawing.Point(2, 1);
            this.lstInfo.Name = "lstInfo";
            this.lstInfo.ReadOnly = true;
            this.lstInfo.RowHeadersVisible = false;
            this.lstInfo.RowTemplate.Height = 20;
            this.lstInfo.Size = new System.Drawing.Size(501, 215);
            this.lstInfo.StandardTab = true;
            this.lstInfo.TabIndex = 21;
            this.lstInfo.TabStop = false;
            // 
            // Language
            // 
            this.Language.HeaderText = "Language";
            this.Language.Name = "Language";
            this.Language.ReadOnly = true;
            this.Language.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.Language.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.Language.Width = 300;
            // 
            // Action
            // 
            this.Action.HeaderText = "Action";
            this.Action.Name = "Action";
            this.Action.ReadOnly = true;
            this.Action.Width = 203;
            // 
            // FeaturePanel
            // 
            this.FeaturePanel.BackColor = System.Drawing.Color.White;
            this.FeaturePanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.FeaturePanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.FeaturePanel.Location = new System.Drawing.Point(3, 3);
            this.FeaturePanel.Name = "FeaturePanel";
            this.FeaturePanel.Size = new System.Drawing.Size(291, 401);
            this.FeaturePanel.TabIndex = 29;
            // 
            // InstallStatePanel
            // 
            this.InstallStatePanel.BackColor = System.Drawing.Color.White;
            this.InstallStatePanel.Dock = System.Windows.Forms.DockStyle.Right;
            this.InstallStatePanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.InstallStatePanel.Location = new System.Drawing.Point(300, 3);
            this.InstallStatePanel.Name = "InstallStatePanel";
            this.InstallStatePanel.Size = new System.Drawing.Size(156, 401);
            this.InstallStatePanel.TabIndex = 30;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Silver;
            this.panel1.Controls.Add(this.flowLayoutPanel1);
            this.panel1.Controls.Add(this.lstInfo);
            this.panel1.Location = new System.Drawing.Point(25, 94);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(505, 219);
            this.panel1.TabIndex = 0;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoScroll = true;
            this.flowLayoutPanel1.BackColor = System.Drawing.Color.White;
            this.flowLayoutPanel1.Controls.Add(this.FeaturePanel);
            this.flowLayoutPanel1.Controls.Add(this.InstallStatePanel);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(2, 19);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(503, 199);
            this.flowLayoutPanel1.TabIndex = 0;
            this.flowLayoutPanel1.MouseEnter += new System.EventHandler(this.flowLayoutPanel1_MouseEnter);
            // 
            // FirstPanel
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(249)))), ((int)(((byte)(250)))), ((int)(((byte)(248)))));
            this.Controls.Add(this.lblWelcome);
            this.Controls.Add(this.panel1);
            this.MaximumSize = new System.Drawing.Size(554, 376);
            this.MinimumSize = new System.Drawing.Size(554, 376);
            this.Name = "FirstPanel";
            this.Size = new System.Drawing.Size(554, 376);
            this.MouseEnter += new System.EventHandler(this.FirstPanel_MouseEnter);
            this.Controls.SetChildIndex(this.panel1, 0);
            this.Controls.SetChildIndex(this.lblWelcome, 0);
            this.Controls.SetChildIndex(this.lblInfo, 0);
            this.Controls.SetChildIndex(this.lblHeading, 0);
            ((System.ComponentModel.ISupportInitialize)(this.lstInfo)).EndInit();
            this.panel1.ResumeLayout(false);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        public System.Windows.Forms.Label lblWelcome;
        public DetailList lstInfo;
        private System.Windows.Forms.FlowLayoutPanel FeaturePanel;
        private System.Windows.Forms.FlowLayoutPanel InstallStatePanel;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.DataGridViewCheckBoxColumn Language;
        private System.Windows.Forms.DataGridViewTextBoxColumn Action;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
    }
}
