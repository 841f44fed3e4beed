using System;
using System.Windows.Forms;
using SteepValley.Windows.Forms.ThemedControls;
using SourceCode.ServiceObjectModel.Server.Repository;
using SourceCode.ServiceObjectModel.Developer.Designer;
using SourceCode.ServiceObjectModel.Server.Repository.Information;
using SourceCode.ServiceObjectModel.Server.Runtime.Service;
using SourceCode.ServiceObjectModel.Server.Runtime.Generics;
namespace cydaNia
{
	public class frmTestQuery : System.Windows.Forms.Form
	{

		#region fields

		SteepValley.Windows.Forms.ThemedControls.XPSoftBarrier xpSoftBarrier1;
		SteepValley.Windows.Forms.ThemedControls.XPTaskBox xpTaskBox3;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel panel3;
		SteepValley.Windows.Forms.XPLinkedLabelIcon xpExecuteBapi;
		SteepValley.Windows.Forms.ThemedControls.XPTaskBox xpTaskBox2;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label lbElapsedTime;
		private System.Windows.Forms.Label lbStatusText;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox tbLanguage;
		private System.Windows.Forms.TextBox tbPassword;
		private System.Windows.Forms.TextBox tbUserName;
		private System.Windows.Forms.ComboBox cbDestination;
		private System.Windows.Forms.TextBox tbQueryname;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TextBox tbUsergroup;
		private System.Windows.Forms.GroupBox gpQueryInfo;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.TextBox tbQueryVariant;
		private System.Windows.Forms.Label label8;
		private System.ComponentModel.IContainer components;

		#endregion
		private NumericUpDown tbMaxLines;
		private Label label10;
		private System.Windows.Forms.ToolTip toolTip1;
		private RemotingConnection _RemotingConnection;
		private DataGrid dgResultSet;
		private PictureBox pictureBox1;

		public System.Windows.Forms.ProgressBar progressBar1;
		private CheckBox cbPredefinedUC;
		private CheckBox cbWorkspace;
		private string _UserCredentials;

		private TestCockpitCredentials tcc;

		#region constructor

		public frmTestQuery()
		{
			InitializeComponent();
		}

		#endregion

		#region methods

		protected override void  Dispose(bool disposing)
		{
			if (disposing && components != null) 
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmTestQuery));
			this.xpSoftBarrier1 = new SteepValley.Windows.Forms.ThemedControls.XPSoftBarrier();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.xpTaskBox3 = new SteepValley.Windows.Forms.ThemedControls.XPTaskBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.panel3 = new System.Windows.Forms.Panel();
			this.dgResultSet = new System.Windows.Forms.DataGrid();
			this.xpTaskBox2 = new SteepValley.Windows.Forms.ThemedControls.XPTaskBox();
			this.cbPredefinedUC = new System.Windows.Forms.CheckBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.label1 = new System.Windows.Forms.Label();
			this.lbElapsedTime = new System.Windows.Forms.Label();
			this.lbStatusText = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.tbLanguage = new System.Windows.Forms.TextBox();
			this.tbPassword = new System.Windows.Forms.TextBox();
			this.tbUserName = new System.Windows.Forms.TextBox();
			this.cbDestination = new System.Windows.Forms.ComboBox();
			this.gpQueryInfo = new System.Windows.Forms.GroupBox();
			this.cbWorkspace = new System.Windows.Forms.CheckBox();
			this.label10 = new System.Windows.Forms.Label();
			this.xpExecuteBapi = new SteepValley.Windows.Forms.XPLinkedLabelIcon();
			this.tbMaxLines = new System.Windows.Forms.NumericUpDown();
			this.tbQueryVariant = new System.Windows.Forms.TextBox();
			this.label8 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.tbQueryname = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.tbUsergroup = new System.Windows.Forms.TextBox();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.xpSoftBarrier1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.xpTaskBox3.SuspendLayout();
			this.panel1.SuspendLayout();
			this.panel3.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dgResultSet)).BeginInit();
			this.xpTaskBox2.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.gpQueryInfo.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.tbMaxLines)).BeginInit();
			this.SuspendLayout();
			// 
			// xpSoftBarrier1
			// 
			this.xpSoftBarrier1.BackColor = System.Drawing.Color.Transparent;
			this.xpSoftBarrier1.Controls.Add(this.pictureBox1);
			this.xpSoftBarrier1.Controls.Add(this.xpTaskBox3);
			this.xpSoftBarrier1.Controls.Add(this.xpTaskBox2);
			this.xpSoftBarrier1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.xpSoftBarrier1.HeaderText = "      CALRELIO connect Test Cockpit";
			this.xpSoftBarrier1.Location = new System.Drawing.Point(0, 0);
			this.xpSoftBarrier1.Name = "xpSoftBarrier1";
			this.xpSoftBarrier1.Padding = new System.Windows.Forms.Padding(0, 48, 0, 0);
			this.xpSoftBarrier1.ShowHeader = true;
			this.xpSoftBarrier1.Size = new System.Drawing.Size(992, 727);
			this.xpSoftBarrier1.TabIndex = 18;
			this.xpSoftBarrier1.ThemeFormat.BottomBodyColor = System.Drawing.Color.White;
			this.xpSoftBarrier1.ThemeFormat.HeaderHeight = 48;
			this.xpSoftBarrier1.ThemeFormat.HeaderTextColor = System.Drawing.Color.White;
			this.xpSoftBarrier1.ThemeFormat.HeaderTextFont = new System.Drawing.Font("Franklin Gothic Medium", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.xpSoftBarrier1.ThemeFormat.LeftHeaderColor = System.Drawing.Color.Black;
			this.xpSoftBarrier1.ThemeFormat.RightHeaderColor = System.Drawing.Color.Black;
			this.xpSoftBarrier1.ThemeFormat.TopBodyColor = System.Drawing.Color.White;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(8, 8);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(32, 32);
			this.pictureBox1.TabIndex = 20;
			this.pictureBox1.TabStop = false;
			// 
			// xpTaskBox3
			// 
			this.xpTaskBox3.BackColor = System.Drawing.Color.Transparent;
			this.xpTaskBox3.Controls.Add(this.panel1);
			this.xpTaskBox3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.xpTaskBox3.HeaderText = "Resultset";
			this.xpTaskBox3.Location = new System.Drawing.Point(0, 286);
			this.xpTaskBox3.Name = "xpTaskBox3";
			this.xpTaskBox3.Padding = new System.Windows.Forms.Padding(4, 44, 4, 4);
			this.xpTaskBox3.Size = new System.Drawing.Size(992, 441);
			this.xpTaskBox3.TabIndex = 17;
			this.xpTaskBox3.ThemeFormat.BodyColor = System.Drawing.Color.White;
			this.xpTaskBox3.ThemeFormat.BodyFont = new System.Drawing.Font("Tahoma", 8F);
			this.xpTaskBox3.ThemeFormat.BodyTextColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
			this.xpTaskBox3.ThemeFormat.BorderColor = System.Drawing.Color.Black;
			this.xpTaskBox3.ThemeFormat.ChevronDown = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronDown")));
			this.xpTaskBox3.ThemeFormat.ChevronDownHighlight = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronDownHighlight")));
			this.xpTaskBox3.ThemeFormat.ChevronUp = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronUp")));
			this.xpTaskBox3.ThemeFormat.ChevronUpHighlight = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronUpHighlight")));
			this.xpTaskBox3.ThemeFormat.HeaderFont = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.xpTaskBox3.ThemeFormat.HeaderTextColor = System.Drawing.Color.White;
			this.xpTaskBox3.ThemeFormat.HeaderTextHighlightColor = System.Drawing.Color.White;
			this.xpTaskBox3.ThemeFormat.LeftHeaderColor = System.Drawing.Color.Black;
			this.xpTaskBox3.ThemeFormat.RightHeaderColor = System.Drawing.Color.Black;
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(197)))), ((int)(((byte)(210)))), ((int)(((byte)(240)))));
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel1.Controls.Add(this.panel3);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(4, 44);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(984, 393);
			this.panel1.TabIndex = 20;
			// 
			// panel3
			// 
			this.panel3.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(197)))), ((int)(((byte)(210)))), ((int)(((byte)(240)))));
			this.panel3.Controls.Add(this.dgResultSet);
			this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel3.Location = new System.Drawing.Point(0, 0);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(982, 391);
			this.panel3.TabIndex = 18;
			// 
			// dgResultSet
			// 
			this.dgResultSet.AllowNavigation = false;
			this.dgResultSet.AlternatingBackColor = System.Drawing.Color.GhostWhite;
			this.dgResultSet.BackColor = System.Drawing.Color.GhostWhite;
			this.dgResultSet.BackgroundColor = System.Drawing.Color.White;
			this.dgResultSet.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.dgResultSet.CaptionBackColor = System.Drawing.Color.RoyalBlue;
			this.dgResultSet.CaptionFont = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.dgResultSet.CaptionForeColor = System.Drawing.Color.White;
			this.dgResultSet.CaptionVisible = false;
			this.dgResultSet.DataMember = "";
			this.dgResultSet.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dgResultSet.FlatMode = true;
			this.dgResultSet.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.dgResultSet.ForeColor = System.Drawing.Color.MidnightBlue;
			this.dgResultSet.GridLineColor = System.Drawing.Color.RoyalBlue;
			this.dgResultSet.HeaderBackColor = System.Drawing.Color.MidnightBlue;
			this.dgResultSet.HeaderFont = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.dgResultSet.HeaderForeColor = System.Drawing.Color.Lavender;
			this.dgResultSet.LinkColor = System.Drawing.Color.Teal;
			this.dgResultSet.Location = new System.Drawing.Point(0, 0);
			this.dgResultSet.Name = "dgResultSet";
			this.dgResultSet.ParentRowsBackColor = System.Drawing.Color.Lavender;
			this.dgResultSet.ParentRowsForeColor = System.Drawing.Color.MidnightBlue;
			this.dgResultSet.ReadOnly = true;
			this.dgResultSet.SelectionBackColor = System.Drawing.Color.Teal;
			this.dgResultSet.SelectionForeColor = System.Drawing.Color.PaleGreen;
			this.dgResultSet.Size = new System.Drawing.Size(982, 391);
			this.dgResultSet.TabIndex = 9;
			// 
			// xpTaskBox2
			// 
			this.xpTaskBox2.BackColor = System.Drawing.Color.Transparent;
			this.xpTaskBox2.Controls.Add(this.cbPredefinedUC);
			this.xpTaskBox2.Controls.Add(this.groupBox1);
			this.xpTaskBox2.Controls.Add(this.label5);
			this.xpTaskBox2.Controls.Add(this.label4);
			this.xpTaskBox2.Controls.Add(this.label3);
			this.xpTaskBox2.Controls.Add(this.label2);
			this.xpTaskBox2.Controls.Add(this.tbLanguage);
			this.xpTaskBox2.Controls.Add(this.tbPassword);
			this.xpTaskBox2.Controls.Add(this.tbUserName);
			this.xpTaskBox2.Controls.Add(this.cbDestination);
			this.xpTaskBox2.Controls.Add(this.gpQueryInfo);
			this.xpTaskBox2.Dock = System.Windows.Forms.DockStyle.Top;
			this.xpTaskBox2.HeaderText = "Options";
			this.xpTaskBox2.Location = new System.Drawing.Point(0, 48);
			this.xpTaskBox2.Name = "xpTaskBox2";
			this.xpTaskBox2.Padding = new System.Windows.Forms.Padding(4, 44, 4, 4);
			this.xpTaskBox2.Size = new System.Drawing.Size(992, 238);
			this.xpTaskBox2.TabIndex = 1;
			this.xpTaskBox2.ThemeFormat.BodyColor = System.Drawing.Color.White;
			this.xpTaskBox2.ThemeFormat.BodyFont = new System.Drawing.Font("Tahoma", 8F);
			this.xpTaskBox2.ThemeFormat.BodyTextColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
			this.xpTaskBox2.ThemeFormat.BorderColor = System.Drawing.Color.Black;
			this.xpTaskBox2.ThemeFormat.ChevronDown = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronDown1")));
			this.xpTaskBox2.ThemeFormat.ChevronDownHighlight = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronDownHighlight1")));
			this.xpTaskBox2.ThemeFormat.ChevronUp = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronUp1")));
			this.xpTaskBox2.ThemeFormat.ChevronUpHighlight = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronUpHighlight1")));
			this.xpTaskBox2.ThemeFormat.HeaderFont = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.xpTaskBox2.ThemeFormat.HeaderTextColor = System.Drawing.Color.White;
			this.xpTaskBox2.ThemeFormat.HeaderTextHighlightColor = System.Drawing.Color.White;
			this.xpTaskBox2.ThemeFormat.LeftHeaderColor = System.Drawing.Color.Black;
			this.xpTaskBox2.ThemeFormat.RightHeaderColor = System.Drawing.Color.Black;
			// 
			// cbPredefinedUC
			// 
			this.cbPredefinedUC.AutoSize = true;
			this.cbPredefinedUC.Location = new System.Drawing.Point(96, 136);
			this.cbPredefinedUC.Name = "cbPredefinedUC";
			this.cbPredefinedUC.Size = new System.Drawing.Size(157, 17);
			this.cbPredefinedUC.TabIndex = 29;
			this.cbPredefinedUC.Text = "Predefined User Credentials";
			this.cbPredefinedUC.UseVisualStyleBackColor = true;
			this.cbPredefinedUC.CheckedChanged += new System.EventHandler(this.cbPredefinedUC_CheckedChanged);
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.BackColor = System.Drawing.Color.White;
			this.groupBox1.Controls.Add(this.progressBar1);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.lbElapsedTime);
			this.groupBox1.Controls.Add(this.lbStatusText);
			this.groupBox1.Location = new System.Drawing.Point(368, 48);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(608, 80);
			this.groupBox1.TabIndex = 23;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Information";
			// 
			// progressBar1
			// 
			this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.progressBar1.Location = new System.Drawing.Point(12, 65);
			this.progressBar1.Maximum = 6;
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(592, 10);
			this.progressBar1.Step = 1;
			this.progressBar1.TabIndex = 28;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(10, 20);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(78, 16);
			this.label1.TabIndex = 26;
			this.label1.Text = "Elapsed time:";
			// 
			// lbElapsedTime
			// 
			this.lbElapsedTime.Location = new System.Drawing.Point(88, 19);
			this.lbElapsedTime.Name = "lbElapsedTime";
			this.lbElapsedTime.Size = new System.Drawing.Size(112, 16);
			this.lbElapsedTime.TabIndex = 25;
			this.lbElapsedTime.Text = "0 ms";
			this.lbElapsedTime.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lbStatusText
			// 
			this.lbStatusText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lbStatusText.Location = new System.Drawing.Point(10, 45);
			this.lbStatusText.Name = "lbStatusText";
			this.lbStatusText.Size = new System.Drawing.Size(583, 16);
			this.lbStatusText.TabIndex = 23;
			this.lbStatusText.Text = "Ready.";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(223, 93);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(68, 16);
			this.label5.TabIndex = 20;
			this.label5.Text = "Language:";
			this.label5.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(34, 116);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(56, 16);
			this.label4.TabIndex = 19;
			this.label4.Text = "Password:";
			this.label4.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(14, 93);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(76, 16);
			this.label3.TabIndex = 18;
			this.label3.Text = "User Name:";
			this.label3.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(26, 55);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(64, 16);
			this.label2.TabIndex = 17;
			this.label2.Text = "Destination:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// tbLanguage
			// 
			this.tbLanguage.Location = new System.Drawing.Point(296, 90);
			this.tbLanguage.Name = "tbLanguage";
			this.tbLanguage.Size = new System.Drawing.Size(48, 20);
			this.tbLanguage.TabIndex = 3;
			// 
			// tbPassword
			// 
			this.tbPassword.Location = new System.Drawing.Point(96, 113);
			this.tbPassword.Name = "tbPassword";
			this.tbPassword.PasswordChar = '*';
			this.tbPassword.Size = new System.Drawing.Size(120, 20);
			this.tbPassword.TabIndex = 2;
			// 
			// tbUserName
			// 
			this.tbUserName.Location = new System.Drawing.Point(96, 90);
			this.tbUserName.Name = "tbUserName";
			this.tbUserName.Size = new System.Drawing.Size(120, 20);
			this.tbUserName.TabIndex = 1;
			// 
			// cbDestination
			// 
			this.cbDestination.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbDestination.Location = new System.Drawing.Point(96, 52);
			this.cbDestination.Name = "cbDestination";
			this.cbDestination.Size = new System.Drawing.Size(248, 21);
			this.cbDestination.TabIndex = 0;
			// 
			// gpQueryInfo
			// 
			this.gpQueryInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.gpQueryInfo.BackColor = System.Drawing.Color.White;
			this.gpQueryInfo.Controls.Add(this.cbWorkspace);
			this.gpQueryInfo.Controls.Add(this.label10);
			this.gpQueryInfo.Controls.Add(this.xpExecuteBapi);
			this.gpQueryInfo.Controls.Add(this.tbMaxLines);
			this.gpQueryInfo.Controls.Add(this.tbQueryVariant);
			this.gpQueryInfo.Controls.Add(this.label8);
			this.gpQueryInfo.Controls.Add(this.label7);
			this.gpQueryInfo.Controls.Add(this.tbQueryname);
			this.gpQueryInfo.Controls.Add(this.label6);
			this.gpQueryInfo.Controls.Add(this.tbUsergroup);
			this.gpQueryInfo.Location = new System.Drawing.Point(12, 159);
			this.gpQueryInfo.Name = "gpQueryInfo";
			this.gpQueryInfo.Size = new System.Drawing.Size(964, 69);
			this.gpQueryInfo.TabIndex = 28;
			this.gpQueryInfo.TabStop = false;
			this.gpQueryInfo.Text = "Query Information";
			this.gpQueryInfo.Enter += new System.EventHandler(this.gpQueryInfo_Enter);
			// 
			// cbWorkspace
			// 
			this.cbWorkspace.AutoSize = true;
			this.cbWorkspace.Location = new System.Drawing.Point(84, 23);
			this.cbWorkspace.Name = "cbWorkspace";
			this.cbWorkspace.Size = new System.Drawing.Size(114, 17);
			this.cbWorkspace.TabIndex = 35;
			this.cbWorkspace.Text = "Global Workspace";
			this.cbWorkspace.UseVisualStyleBackColor = true;
			// 
			// label10
			// 
			this.label10.Location = new System.Drawing.Point(432, 23);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(63, 16);
			this.label10.TabIndex = 34;
			this.label10.Text = "Max. Lines:";
			this.label10.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// xpExecuteBapi
			// 
			this.xpExecuteBapi.BackColor = System.Drawing.Color.Transparent;
			this.xpExecuteBapi.DisabledLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(96)))), ((int)(((byte)(96)))), ((int)(((byte)(96)))));
			this.xpExecuteBapi.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.xpExecuteBapi.Icon = ((System.Drawing.Icon)(resources.GetObject("xpExecuteBapi.Icon")));
			this.xpExecuteBapi.LinkArea = new System.Windows.Forms.LinkArea(0, 7);
			this.xpExecuteBapi.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
			this.xpExecuteBapi.LinkColor = System.Drawing.Color.Black;
			this.xpExecuteBapi.Location = new System.Drawing.Point(435, 48);
			this.xpExecuteBapi.Name = "xpExecuteBapi";
			this.xpExecuteBapi.Size = new System.Drawing.Size(69, 15);
			this.xpExecuteBapi.TabIndex = 7;
			this.xpExecuteBapi.Text = "Execute";
			this.xpExecuteBapi.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(0)))), ((int)(((byte)(128)))));
			this.xpExecuteBapi.LinkClicked += new System.EventHandler(this.xpExecuteBapi_LinkClicked);
			// 
			// tbMaxLines
			// 
			this.tbMaxLines.Location = new System.Drawing.Point(504, 20);
			this.tbMaxLines.Maximum = new decimal(new int[] {
            999999,
            0,
            0,
            0});
			this.tbMaxLines.Name = "tbMaxLines";
			this.tbMaxLines.Size = new System.Drawing.Size(72, 20);
			this.tbMaxLines.TabIndex = 33;
			// 
			// tbQueryVariant
			// 
			this.tbQueryVariant.Location = new System.Drawing.Point(288, 43);
			this.tbQueryVariant.Name = "tbQueryVariant";
			this.tbQueryVariant.Size = new System.Drawing.Size(120, 20);
			this.tbQueryVariant.TabIndex = 29;
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(216, 46);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(63, 16);
			this.label8.TabIndex = 30;
			this.label8.Text = "Variant:";
			this.label8.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(6, 45);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(72, 16);
			this.label7.TabIndex = 28;
			this.label7.Text = "User Group:";
			this.label7.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// tbQueryname
			// 
			this.tbQueryname.Location = new System.Drawing.Point(288, 20);
			this.tbQueryname.Name = "tbQueryname";
			this.tbQueryname.Size = new System.Drawing.Size(120, 20);
			this.tbQueryname.TabIndex = 24;
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(204, 24);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(74, 16);
			this.label6.TabIndex = 25;
			this.label6.Text = "Query Name:";
			this.label6.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// tbUsergroup
			// 
			this.tbUsergroup.Location = new System.Drawing.Point(84, 42);
			this.tbUsergroup.Name = "tbUsergroup";
			this.tbUsergroup.Size = new System.Drawing.Size(120, 20);
			this.tbUsergroup.TabIndex = 26;
			// 
			// frmTestQuery
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(992, 727);
			this.Controls.Add(this.xpSoftBarrier1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "frmTestQuery";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "CALRELIO connect Test Cockpit";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.Load += new System.EventHandler(this.frmTestQuery_Load);
			this.xpSoftBarrier1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.xpTaskBox3.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.dgResultSet)).EndInit();
			this.xpTaskBox2.ResumeLayout(false);
			this.xpTaskBox2.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.gpQueryInfo.ResumeLayout(false);
			this.gpQueryInfo.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.tbMaxLines)).EndInit();
			this.ResumeLayout(false);

		}

		public void SetCredentials(TestCockpitCredentials tcc)
		{
			this.tcc = tcc;
			if (tcc.UserPassword == null || tcc.UserPassword.Length == 0)
				tbPassword.Focus();
			if (tcc.UserName == null || tcc.UserName.Length == 0)
				tbUserName.Focus();
		}

		private void showStatusInfo(string strStatus, int intValue)
		{
			if (strStatus != null)
			{
				strStatus = strStatus.Replace("\n", " ").Replace("\t", " ");
				if (strStatus.Length > 120)
				{
					lbStatusText.Text = strStatus.Substring(0, 120);
					this.toolTip1.SetToolTip(lbStatusText, strStatus);
				}
				else
				{
					lbStatusText.Text = strStatus;
					this.toolTip1.SetToolTip(lbStatusText, "");
				}
				lbStatusText.Refresh();
			}
			if (intValue > -1)
			{
				progressBar1.Value = intValue;
			}
		}

		RemotingConnection getConnectionInformation()
		{
			DestinationInfo di = (DestinationInfo)cbDestination.SelectedItem;
			if (di != null && di.DestinationId > 0)
			{
				return new RemotingConnection()
				{
					isLocalRunning = true,
					tmpDestinationId = di.DestinationId
				};
			}
			else
			{
				throw new Exception("You have to choose a Destination.");
			}
		}

		#endregion



		#region eventhandler

		private void xpExecuteBapi_LinkClicked(object sender, EventArgs e)
		{
			showStatusInfo("Execute Query. Please wait...", 0);
			try
			{
				try
				{

					_RemotingConnection = getConnectionInformation();
					if (tbUserName.Text == "" || tbPassword.Text == "")
					{
						if (!cbPredefinedUC.Checked)
							throw new Exception("You have to enter a Username and Password.");
					}
					_UserCredentials = Vsip.ServiceObjectModelComposer.Helper.DestinationDetails.GetConnectionString(tbUserName.Text, tbPassword.Text, cbPredefinedUC.Checked);

					if (tbUsergroup.Text.Trim() == "")
					{
						throw new Exception("You have to enter a Usergroup.");
					}
					if (tbQueryname.Text.Trim() == "")
					{
						throw new Exception("You have to enter a Query name.");
					}

					showStatusInfo(null, 1);
					ServiceObjectModelFunctionApi soPExecutor = new ServiceObjectModelFunctionApi();
					soPExecutor.SetConnection(_RemotingConnection, _UserCredentials);

					showStatusInfo(null, 2);

					SourceCode.ServiceObjectModel.Core.Metadata.QueryInformation queryInfo = new SourceCode.ServiceObjectModel.Core.Metadata.QueryInformation
					(
							tbQueryname.Text.ToUpper(),
							tbQueryname.Text,
							this.tbUsergroup.Text.ToUpper(),
							cbWorkspace.Checked ? "X" : " ",
							tbQueryVariant.Text.ToUpper(),
							""
					);
					showStatusInfo(null, 3);
					try
					{
						((SourceCode.ServiceObjectModel.Core.Remoting.Interfaces.ServiceItem)soPExecutor).HoldConnection();

						DateTime startTime = DateTime.Now;

						System.Data.DataTable dt = soPExecutor.GetQueryResultSet(queryInfo, null, Convert.ToInt32(tbMaxLines.Value));

						TimeSpan finishTime = System.DateTime.Now.Subtract(startTime);

						this.dgResultSet.DataSource = dt;
						showStatusInfo(null, 4);
						this.lbElapsedTime.Text = String.Format("{0} ms", ((finishTime.Minutes) * 60 * 1000) + ((finishTime.Seconds) * 1000) + finishTime.Milliseconds);

						showStatusInfo(null, 5);

						this.LastXmlResponse = soPExecutor.GetLastXmlResponse();
					}
					finally
					{
						((SourceCode.ServiceObjectModel.Core.Remoting.Interfaces.ServiceItem)soPExecutor).ReleaseConnection();
					}
				}
				finally
				{
					showStatusInfo("Ready.", 0);
				}
			}
			catch (Exception ex)
			{
				showStatusInfo("Error: " + ex.Message, 0);
				System.Windows.Forms.MessageBox.Show(
					ex.Message,
					Information.MessageBoxHeader,
					System.Windows.Forms.MessageBoxButtons.OK,
					System.Windows.Forms.MessageBoxIcon.Error);
			}
		}

		void btnLoadSelectionScreen_LinkClicked(object sender, EventArgs e)
		{
			System.Windows.Forms.MessageBox.Show(
				"This function is not implemented yet.",
				Information.MessageBoxHeader,
				System.Windows.Forms.MessageBoxButtons.OK,
				System.Windows.Forms.MessageBoxIcon.Information);
		}

		private void frmTestQuery_Load(object sender, System.EventArgs e)
		{
			try
			{
				ServiceObjectModelComponentRepository bapiRepository = new ServiceObjectModelComponentRepository();
				SourceCode.ServiceObjectModel.Server.Repository.Description systemDescription = bapiRepository.GetComponentRepository(false, null, RepositoryLoadTypes.Connectors | RepositoryLoadTypes.Destinations);
				foreach (Connector connector in systemDescription.Connectors)
				{
					foreach (Systemclass systemclass in connector.DestinationClasses)
					{
						foreach (Destination destination in systemclass.Destinations)
						{
							cbDestination.Items.Add(new DestinationInfo(connector.Name, systemclass.Name, destination.Name, destination.SqlId));
						}
					}
				}
				if (cbDestination.Items.Count > 0)
					cbDestination.SelectedIndex = 0;

				try
				{
					foreach (DestinationInfo di in cbDestination.Items)
					{
						if (di.DestinationId == tcc.DestinationId)
						{
							cbDestination.SelectedItem = di;
							break;
						}

					}
					this.tbUserName.Text = tcc.UserName;
					this.tbPassword.Text = tcc.UserPassword;
					this.tbLanguage.Text = tcc.UserLanguage;
					cbPredefinedUC.Checked = tcc.WithoutCredentials;
					if (tcc.QueryInformation != null)
					{
						this.tbUsergroup.Text = tcc.QueryInformation.Usergroup;
						this.cbWorkspace.Checked = tcc.QueryInformation.Workspace.ToUpper() == "X" ? true : false;
						this.tbQueryname.Text = tcc.QueryInformation.Name;
						this.tbQueryVariant.Text = tcc.QueryInformation.Variant;
					}

					showStatusInfo("Ready.", 0);
				}
				catch (Exception exc)
				{
					showStatusInfo("Error: " + exc.Message, 0);
					System.Windows.Forms.MessageBox.Show(
						exc.Message,
						Information.MessageBoxHeader,
						System.Windows.Forms.MessageBoxButtons.OK,
						System.Windows.Forms.MessageBoxIcon.Error);
				}
			}
			catch (Exception exc)
			{
				System.Windows.Forms.MessageBox.Show(
					exc.Message,
					Information.MessageBoxHeader,
					System.Windows.Forms.MessageBoxButtons.OK,
					System.Windows.Forms.MessageBoxIcon.Error);
			}
		}

		private string _LastXmlResponse;

		private string LastXmlResponse
		{
			get { return _LastXmlResponse; }
			set { _LastXmlResponse = value; }
		}

		private void xpShowRawXml_LinkClicked(object sender, EventArgs e)
		{
			frmRawXml frmXm = new frmRawXml();
			frmXm.strXmlStream = this.LastXmlResponse;
			frmXm.ShowDialog();
		}

		private void cbPredefinedUC_CheckedChanged(object sender, EventArgs e)
		{
			tbPassword.Enabled = tbLanguage.Enabled = tbUserName.Enabled = (!cbPredefinedUC.Checked);
		}

		private void gpQueryInfo_Enter(object sender, EventArgs e)
		{
		}

		internal class DestinationInfo
		{
			string _connectorname;
			string _destinationclassname;
			string _destinationname;
			int _destinationId;

			public int DestinationId
			{
				get { return _destinationId; }
			}

			public override string ToString()
			{
				return _connectorname + " | " + _destinationclassname + " | " + _destinationname;
			}

			public DestinationInfo(string _c, string _dc, string d, int destId)
			{
				_connectorname = _c;
				_destinationclassname = _dc;
				_destinationname = d;
				_destinationId = destId;
			}
		}
	}

	#endregion

}
