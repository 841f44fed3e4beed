namespace SourceCode.Management.Controls
{
	partial class DeploySummary
	{
		private System.ComponentModel.IContainer components = null;

		private void InitializeComponent()
		{
			this.btnSaveLog = new System.Windows.Forms.Button();
			this.saveLogFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.chkBoxLaunchDefault = new System.Windows.Forms.CheckBox();
			this.tvSummary = new SourceCode.Management.Controls.Tree.TreeViewAdv();
			this.cName = new SourceCode.Management.Controls.Tree.TreeColumn();
			this.cDuration = new SourceCode.Management.Controls.Tree.TreeColumn();
			this.cRetry = new SourceCode.Management.Controls.Tree.TreeColumn();
			this.ncStateImage = new SourceCode.Management.Controls.Tree.NodeControls.NodeStateIcon();
			this.ncName = new SourceCode.Management.Controls.Tree.NodeControls.NodeTextBox();
			this.ncDuration = new SourceCode.Management.Controls.Tree.NodeControls.NodeTextBox();
			this.ncRetry = new SourceCode.Management.Controls.Tree.NodeControls.NodeTextBox();
			this.SuspendLayout();
			// 
			// btnSaveLog
			// 
			this.btnSaveLog.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSaveLog.Enabled = false;
			this.btnSaveLog.Location = new System.Drawing.Point(745, 600);
			this.btnSaveLog.Name = "btnSaveLog";
			this.btnSaveLog.Size = new System.Drawing.Size(75, 23);
			this.btnSaveLog.TabIndex = 55;
			this.btnSaveLog.Text = "Save Log";
			this.btnSaveLog.UseVisualStyleBackColor = true;
			this.btnSaveLog.Click += new System.EventHandler(this.btnSaveLog_Click);
			// 
			// saveLogFileDialog
			// 
			this.saveLogFileDialog.DefaultExt = "log";
			this.saveLogFileDialog.Filter = "All files|*.*|Log Files|*.log|Comma-seperated File|*.csv";
			this.saveLogFileDialog.FilterIndex = 2;
			this.saveLogFileDialog.FileOk += new System.ComponentModel.CancelEventHandler(this.saveFileDialog1_FileOk);
			// 
			// chkBoxLaunchDefault
			// 
			this.chkBoxLaunchDefault.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.chkBoxLaunchDefault.AutoSize = true;
			this.chkBoxLaunchDefault.Location = new System.Drawing.Point(0, 609);
			this.chkBoxLaunchDefault.Name = "chkBoxLaunchDefault";
			this.chkBoxLaunchDefault.Size = new System.Drawing.Size(15, 14);
			this.chkBoxLaunchDefault.TabIndex = 56;
			this.chkBoxLaunchDefault.UseVisualStyleBackColor = true;
			this.chkBoxLaunchDefault.Visible = false;
			// 
			// tvSummary
			// 
			this.tvSummary.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.tvSummary.BackColor = System.Drawing.SystemColors.Window;
			this.tvSummary.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.tvSummary.Columns.Add(this.cName);
			this.tvSummary.Columns.Add(this.cDuration);
			this.tvSummary.Columns.Add(this.cRetry);
			this.tvSummary.DefaultToolTipProvider = null;
			this.tvSummary.DisplayDraggingNodes = true;
			this.tvSummary.DragDropMarkColor = System.Drawing.Color.Black;
			this.tvSummary.EnableWaitSpinner = true;
			this.tvSummary.FullRowSelect = true;
			this.tvSummary.Indent = 15;
			this.tvSummary.LineColor = System.Drawing.SystemColors.ControlDark;
			this.tvSummary.Location = new System.Drawing.Point(3, 0);
			this.tvSummary.Name = "tvSummary";
			this.tvSummary.NodeControls.Add(this.ncStateImage);
			this.tvSummary.NodeControls.Add(this.ncName);
			this.tvSummary.NodeControls.Add(this.ncDuration);
			this.tvSummary.NodeControls.Add(this.ncRetry);
			this.tvSummary.RowHeight = 17;
			this.tvSummary.SelectedNode = null;
			this.tvSummary.ShowLines = false;
			this.tvSummary.ShowNodeToolTips = true;
			this.tvSummary.ShowPlusMinus = false;
			this.tvSummary.Size = new System.Drawing.Size(817, 594);
			this.tvSummary.SpinnerActive = false;
			this.tvSummary.SpinnerText = null;
			this.tvSummary.TabIndex = 8;
			this.tvSummary.UseColumns = true;
			this.tvSummary.NodeMouseClick += new System.EventHandler<SourceCode.Management.Controls.Tree.TreeNodeAdvMouseEventArgs>(this.tvSummary_NodeMouseClick);
			this.tvSummary.NodeMouseDoubleClick += new System.EventHandler<SourceCode.Management.Controls.Tree.TreeNodeAdvMouseEventArgs>(this.tvSummary_NodeMouseDoubleClick);
			// 
			// cName
			// 
			this.cName.Header = "Description";
			this.cName.SortOrder = System.Windows.Forms.SortOrder.None;
			this.cName.TooltipText = null;
			this.cName.Width = 690;
			// 
			// cDuration
			// 
			this.cDuration.Header = "Duration";
			this.cDuration.MinColumnWidth = 80;
			this.cDuration.SortOrder = System.Windows.Forms.SortOrder.None;
			this.cDuration.TooltipText = null;
			this.cDuration.Width = 80;
			// 
			// cRetry
			// 
			this.cRetry.Header = "Retry";
			this.cRetry.IsVisible = false;
			this.cRetry.MinColumnWidth = 80;
			this.cRetry.SortOrder = System.Windows.Forms.SortOrder.None;
			this.cRetry.TooltipText = null;
			this.cRetry.Width = 80;
			// 
			// ncStateImage
			// 
			this.ncStateImage.DataPropertyName = "StatusImage";
			this.ncStateImage.LeftMargin = 1;
			this.ncStateImage.ParentColumn = this.cName;
			this.ncStateImage.ScaleMode = SourceCode.Management.Controls.Tree.ImageScaleMode.Fit;
			this.ncStateImage.VerticalAlign = SourceCode.Management.Controls.Tree.VerticalAlignment.Top;
			// 
			// ncName
			// 
			this.ncName.DataPropertyName = "Name";
			this.ncName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.ncName.IncrementalSearchEnabled = true;
			this.ncName.LeftMargin = 3;
			this.ncName.ParentColumn = this.cName;
			this.ncName.Trimming = System.Drawing.StringTrimming.EllipsisCharacter;
			this.ncName.TrimMultiLine = true;
			this.ncName.VerticalAlign = SourceCode.Management.Controls.Tree.VerticalAlignment.Top;
			// 
			// ncDuration
			// 
			this.ncDuration.DataPropertyName = "Duration";
			this.ncDuration.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.ncDuration.IncrementalSearchEnabled = true;
			this.ncDuration.LeftMargin = 3;
			this.ncDuration.ParentColumn = this.cDuration;
			this.ncDuration.VerticalAlign = SourceCode.Management.Controls.Tree.VerticalAlignment.Top;
			// 
			// ncRetry
			// 
			this.ncRetry.DataPropertyName = "RetryText";
			this.ncRetry.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ncRetry.ForeColor = System.Drawing.SystemColors.HotTrack;
			this.ncRetry.ForeColorPropertyName = "RetryColor";
			this.ncRetry.IncrementalSearchEnabled = true;
			this.ncRetry.LeftMargin = 3;
			this.ncRetry.ParentColumn = this.cRetry;
			this.ncRetry.UseHandCursor = true;
			// 
			// DeploySummary
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.chkBoxLaunchDefault);
			this.Controls.Add(this.btnSaveLog);
			this.Controls.Add(this.tvSummary);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Name = "DeploySummary";
			this.Size = new System.Drawing.Size(820, 623);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private SourceCode.Management.Controls.Tree.TreeViewAdv tvSummary;
		private System.Windows.Forms.Button btnSaveLog;
		private System.Windows.Forms.SaveFileDialog saveLogFileDialog;
		private SourceCode.Management.Controls.Tree.TreeColumn cName;
		private SourceCode.Management.Controls.Tree.NodeControls.NodeTextBox ncName;
		private SourceCode.Management.Controls.Tree.NodeControls.NodeStateIcon ncStateImage;
		private SourceCode.Management.Controls.Tree.TreeColumn cDuration;
		private SourceCode.Management.Controls.Tree.NodeControls.NodeTextBox ncDuration;
		private System.Windows.Forms.CheckBox chkBoxLaunchDefault;
		private SourceCode.Management.Controls.Tree.TreeColumn cRetry;
		private SourceCode.Management.Controls.Tree.NodeControls.NodeTextBox ncRetry;
	}
}
