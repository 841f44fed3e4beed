namespace SourceCode.SmartObjects.VisualStudio.DataSourceProvider
{
	partial class SODataConnectionUIControl
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.Label lblServer;
		private System.Windows.Forms.Button btnRefresh;
		private System.Windows.Forms.Label lblPort;
		private System.Windows.Forms.NumericUpDown txtPortNumber;
		private System.Windows.Forms.GroupBox grpSmartObjects;
		private System.Windows.Forms.CheckBox chkBoxAllObjects;
		private System.Windows.Forms.ComboBox txtServerName;
		private System.Windows.Forms.TextBox txtSmartObjects;
		private System.Windows.Forms.Label lblSmartObjects;
		private System.Windows.Forms.Button btnSelect;
		private System.Windows.Forms.Timer _loadTimer;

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
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.lblServer = new System.Windows.Forms.Label();
			this.btnRefresh = new System.Windows.Forms.Button();
			this.lblPort = new System.Windows.Forms.Label();
			this.txtPortNumber = new System.Windows.Forms.NumericUpDown();
			this.grpSmartObjects = new System.Windows.Forms.GroupBox();
			this.btnSelect = new System.Windows.Forms.Button();
			this.txtSmartObjects = new System.Windows.Forms.TextBox();
			this.lblSmartObjects = new System.Windows.Forms.Label();
			this.chkBoxAllObjects = new System.Windows.Forms.CheckBox();
			this.txtServerName = new System.Windows.Forms.ComboBox();
			this._loadTimer = new System.Windows.Forms.Timer(this.components);
			((System.ComponentModel.ISupportInitialize)(this.txtPortNumber)).BeginInit();
			this.grpSmartObjects.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblServer
			// 
			this.lblServer.AutoSize = true;
			this.lblServer.CausesValidation = false;
			this.lblServer.Location = new System.Drawing.Point(-2, 1);
			this.lblServer.Margin = new System.Windows.Forms.Padding(0);
			this.lblServer.Name = "lblServer";
			this.lblServer.Size = new System.Drawing.Size(72, 13);
			this.lblServer.TabIndex = 0;
			this.lblServer.Text = "Server Name:";
			this.lblServer.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lblServer.UseMnemonic = false;
			// 
			// btnRefresh
			// 
			this.btnRefresh.Location = new System.Drawing.Point(232, 17);
			this.btnRefresh.Margin = new System.Windows.Forms.Padding(0);
			this.btnRefresh.Name = "btnRefresh";
			this.btnRefresh.Size = new System.Drawing.Size(75, 23);
			this.btnRefresh.TabIndex = 2;
			this.btnRefresh.Text = "&Refresh";
			this.btnRefresh.UseVisualStyleBackColor = true;
			this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
			// 
			// lblPort
			// 
			this.lblPort.AutoSize = true;
			this.lblPort.Location = new System.Drawing.Point(-2, 44);
			this.lblPort.Margin = new System.Windows.Forms.Padding(0);
			this.lblPort.Name = "lblPort";
			this.lblPort.Size = new System.Drawing.Size(69, 13);
			this.lblPort.TabIndex = 3;
			this.lblPort.Text = "Port Number:";
			this.lblPort.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtPortNumber
			// 
			this.txtPortNumber.Increment = new decimal(new int[] { 5, 0, 0, 0 });
			this.txtPortNumber.Location = new System.Drawing.Point(0, 61);
			this.txtPortNumber.Margin = new System.Windows.Forms.Padding(0);
			this.txtPortNumber.Maximum = new decimal(new int[] { 9999, 0, 0, 0 });
			this.txtPortNumber.Name = "txtPortNumber";
			this.txtPortNumber.Size = new System.Drawing.Size(105, 20);
			this.txtPortNumber.TabIndex = 4;
			this.txtPortNumber.ValueChanged += new System.EventHandler(this.txtPortNumber_ValueChanged);
			// 
			// grpSmartObjects
			// 
			this.grpSmartObjects.Controls.Add(this.btnSelect);
			this.grpSmartObjects.Controls.Add(this.txtSmartObjects);
			this.grpSmartObjects.Controls.Add(this.lblSmartObjects);
			this.grpSmartObjects.Controls.Add(this.chkBoxAllObjects);
			this.grpSmartObjects.Location = new System.Drawing.Point(0, 87);
			this.grpSmartObjects.Margin = new System.Windows.Forms.Padding(0);
			this.grpSmartObjects.Name = "grpSmartObjects";
			this.grpSmartObjects.Padding = new System.Windows.Forms.Padding(0);
			this.grpSmartObjects.Size = new System.Drawing.Size(307, 93);
			this.grpSmartObjects.TabIndex = 5;
			this.grpSmartObjects.TabStop = false;
			this.grpSmartObjects.Text = "SmartObjects";
			// 
			// btnSelect
			// 
			this.btnSelect.AutoEllipsis = true;
			this.btnSelect.Enabled = false;
			this.btnSelect.Location = new System.Drawing.Point(274, 60);
			this.btnSelect.Margin = new System.Windows.Forms.Padding(0);
			this.btnSelect.Name = "btnSelect";
			this.btnSelect.Size = new System.Drawing.Size(25, 23);
			this.btnSelect.TabIndex = 3;
			this.btnSelect.Text = "...";
			this.btnSelect.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			this.btnSelect.UseVisualStyleBackColor = true;
			this.btnSelect.Click += new System.EventHandler(this.btnSelect_Click);
			// 
			// txtSmartObjects
			// 
			this.txtSmartObjects.Location = new System.Drawing.Point(7, 62);
			this.txtSmartObjects.Margin = new System.Windows.Forms.Padding(0);
			this.txtSmartObjects.Name = "txtSmartObjects";
			this.txtSmartObjects.ReadOnly = true;
			this.txtSmartObjects.Size = new System.Drawing.Size(261, 20);
			this.txtSmartObjects.TabIndex = 2;
			this.txtSmartObjects.TextChanged += new System.EventHandler(this.txtSmartObjects_TextChanged);
			// 
			// lblSmartObjects
			// 
			this.lblSmartObjects.AutoSize = true;
			this.lblSmartObjects.Location = new System.Drawing.Point(5, 44);
			this.lblSmartObjects.Margin = new System.Windows.Forms.Padding(0);
			this.lblSmartObjects.Name = "lblSmartObjects";
			this.lblSmartObjects.Size = new System.Drawing.Size(118, 13);
			this.lblSmartObjects.TabIndex = 1;
			this.lblSmartObjects.Text = "Selected SmartObjects:";
			// 
			// chkBoxAllObjects
			// 
			this.chkBoxAllObjects.AutoSize = true;
			this.chkBoxAllObjects.Enabled = false;
			this.chkBoxAllObjects.Location = new System.Drawing.Point(7, 20);
			this.chkBoxAllObjects.Margin = new System.Windows.Forms.Padding(0);
			this.chkBoxAllObjects.Name = "chkBoxAllObjects";
			this.chkBoxAllObjects.Size = new System.Drawing.Size(103, 17);
			this.chkBoxAllObjects.TabIndex = 0;
			this.chkBoxAllObjects.Text = "All SmartObjects";
			this.chkBoxAllObjects.UseVisualStyleBackColor = true;
			this.chkBoxAllObjects.CheckedChanged += new System.EventHandler(this.chkBoxAllObjects_CheckedChanged);
			// 
			// txtServerName
			// 
			this.txtServerName.FormattingEnabled = true;
			this.txtServerName.Location = new System.Drawing.Point(0, 18);
			this.txtServerName.Margin = new System.Windows.Forms.Padding(0);
			this.txtServerName.Name = "txtServerName";
			this.txtServerName.Size = new System.Drawing.Size(226, 21);
			this.txtServerName.TabIndex = 1;
			this.txtServerName.TextChanged += new System.EventHandler(this.txtServerName_TextChanged);
			this.txtServerName.DropDown += new System.EventHandler(this.txtServerName_DropDown);
			// 
			// _loadTimer
			// 
			this._loadTimer.Interval = 1000;
			this._loadTimer.Tick += new System.EventHandler(this.tmrLoadTimer_Tick);
			// 
			// SODataConnectionUIControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.txtServerName);
			this.Controls.Add(this.grpSmartObjects);
			this.Controls.Add(this.txtPortNumber);
			this.Controls.Add(this.lblPort);
			this.Controls.Add(this.btnRefresh);
			this.Controls.Add(this.lblServer);
			this.Margin = new System.Windows.Forms.Padding(0);
			this.MinimumSize = new System.Drawing.Size(300, 180);
			this.Name = "SODataConnectionUIControl";
			this.Size = new System.Drawing.Size(307, 180);
			this.Load += new System.EventHandler(this.SODataConnectionUIControl_Load);
			this.SizeChanged += new System.EventHandler(this.SODataConnectionUIControl_SizeChanged);
			((System.ComponentModel.ISupportInitialize)(this.txtPortNumber)).EndInit();
			this.grpSmartObjects.ResumeLayout(false);
			this.grpSmartObjects.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
