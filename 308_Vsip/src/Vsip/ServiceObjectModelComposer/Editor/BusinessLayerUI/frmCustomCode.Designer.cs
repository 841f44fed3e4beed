namespace Vsip.ServiceObjectModelComposer.Editor.BusinessLayerUI
{
	partial class frmCustomCode
	{
		private System.Windows.Forms.Label label1;
		private SteepValley.Windows.Forms.XPCaptionPane ctrlModuleCaption;
		private SteepValley.Windows.Forms.XPGradientPanel xpGradientPanel2;
		private SteepValley.Windows.Forms.XPTextBox tbComments;
		private SteepValley.Windows.Forms.XPGradientPanel xpGradientPanel1;
		private XPTable.Models.Table table;
		private SteepValley.Windows.Forms.ThemedControls.XPTaskBoxSpecial xpTaskBoxSpecial1;
		private SteepValley.Windows.Forms.ThemedControls.XPTaskBoxSpecial xpTaskBoxSpecial2;
		private SteepValley.Windows.Forms.XPLinkedLabelIcon llGoBack;
		private SteepValley.Windows.Forms.XPLinkedLabelIcon llShowStructure;
		private SteepValley.Windows.Forms.XPTextBox tbFriendlyName;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.ComponentModel.IContainer components;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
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
		private void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmCustomCode));
      this.ctrlModuleCaption = new SteepValley.Windows.Forms.XPCaptionPane();
      this.llGoBack = new SteepValley.Windows.Forms.XPLinkedLabelIcon();
      this.pictureBox1 = new System.Windows.Forms.PictureBox();
      this.xpGradientPanel1 = new SteepValley.Windows.Forms.XPGradientPanel();
      this.tbComments = new SteepValley.Windows.Forms.XPTextBox();
      this.label1 = new System.Windows.Forms.Label();
      this.tbFriendlyName = new SteepValley.Windows.Forms.XPTextBox();
      this.xpGradientPanel2 = new SteepValley.Windows.Forms.XPGradientPanel();
      this.xpTaskBoxSpecial2 = new SteepValley.Windows.Forms.ThemedControls.XPTaskBoxSpecial();
      this.syntaxEdit1 = new QWhale.Editor.SyntaxEdit(this.components);
      this.xpTaskBoxSpecial1 = new SteepValley.Windows.Forms.ThemedControls.XPTaskBoxSpecial();
      this.xpLinkedLabelIcon2 = new SteepValley.Windows.Forms.XPLinkedLabelIcon();
      this.xpLinkedLabelIcon1 = new SteepValley.Windows.Forms.XPLinkedLabelIcon();
      this.table = new XPTable.Models.Table();
      this.llShowStructure = new SteepValley.Windows.Forms.XPLinkedLabelIcon();
      this.ctrlModuleCaption.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
      this.xpGradientPanel1.SuspendLayout();
      this.xpGradientPanel2.SuspendLayout();
      this.xpTaskBoxSpecial2.SuspendLayout();
      this.xpTaskBoxSpecial1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.table)).BeginInit();
      this.SuspendLayout();
      // 
      // ctrlModuleCaption
      // 
      this.ctrlModuleCaption.CaptionControl.Active = true;
      this.ctrlModuleCaption.CaptionControl.ActiveGradientHighColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
      this.ctrlModuleCaption.CaptionControl.ActiveGradientLowColor = System.Drawing.Color.Black;
      this.ctrlModuleCaption.CaptionControl.ActiveTextColor = System.Drawing.Color.White;
      this.ctrlModuleCaption.CaptionControl.Dock = System.Windows.Forms.DockStyle.Top;
      this.ctrlModuleCaption.CaptionControl.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
      this.ctrlModuleCaption.CaptionControl.InactiveGradientHighColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
      this.ctrlModuleCaption.CaptionControl.InactiveGradientLowColor = System.Drawing.Color.Black;
      this.ctrlModuleCaption.CaptionControl.Location = new System.Drawing.Point(1, 1);
      this.ctrlModuleCaption.CaptionControl.Name = "caption";
      this.ctrlModuleCaption.CaptionControl.Size = new System.Drawing.Size(614, 20);
      this.ctrlModuleCaption.CaptionControl.TabIndex = 0;
      this.ctrlModuleCaption.CaptionText = "";
      this.ctrlModuleCaption.Controls.Add(this.llGoBack);
      this.ctrlModuleCaption.Controls.Add(this.pictureBox1);
      this.ctrlModuleCaption.Controls.Add(this.xpGradientPanel1);
      this.ctrlModuleCaption.Dock = System.Windows.Forms.DockStyle.Fill;
      this.ctrlModuleCaption.Location = new System.Drawing.Point(0, 0);
      this.ctrlModuleCaption.Name = "ctrlModuleCaption";
      this.ctrlModuleCaption.Padding = new System.Windows.Forms.Padding(1);
      this.ctrlModuleCaption.Size = new System.Drawing.Size(616, 400);
      this.ctrlModuleCaption.TabIndex = 12;
      // 
      // llGoBack
      // 
      this.llGoBack.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
      this.llGoBack.BackColor = System.Drawing.Color.Transparent;
      this.llGoBack.DisabledLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(159)))), ((int)(((byte)(159)))), ((int)(((byte)(0)))));
      this.llGoBack.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.llGoBack.Icon = ((System.Drawing.Icon)(resources.GetObject("llGoBack.Icon")));
      this.llGoBack.LinkArea = new System.Windows.Forms.LinkArea(0, 18);
      this.llGoBack.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
      this.llGoBack.LinkColor = System.Drawing.Color.White;
      this.llGoBack.Location = new System.Drawing.Point(536, 3);
      this.llGoBack.Name = "llGoBack";
      this.llGoBack.Size = new System.Drawing.Size(68, 18);
      this.llGoBack.TabIndex = 9;
      this.llGoBack.Text = "Go back";
      this.llGoBack.VisitedLinkColor = System.Drawing.Color.White;
      this.llGoBack.LinkClicked += new System.EventHandler(this.llGoBack_LinkClicked);
      // 
      // pictureBox1
      // 
      this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
      this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
      this.pictureBox1.Location = new System.Drawing.Point(2, 0);
      this.pictureBox1.Name = "pictureBox1";
      this.pictureBox1.Size = new System.Drawing.Size(21, 21);
      this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
      this.pictureBox1.TabIndex = 3;
      this.pictureBox1.TabStop = false;
      // 
      // xpGradientPanel1
      // 
      this.xpGradientPanel1.Controls.Add(this.tbComments);
      this.xpGradientPanel1.Controls.Add(this.label1);
      this.xpGradientPanel1.Controls.Add(this.tbFriendlyName);
      this.xpGradientPanel1.Controls.Add(this.xpGradientPanel2);
      this.xpGradientPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.xpGradientPanel1.EndColor = System.Drawing.SystemColors.ControlLightLight;
      this.xpGradientPanel1.Location = new System.Drawing.Point(1, 1);
      this.xpGradientPanel1.Name = "xpGradientPanel1";
      this.xpGradientPanel1.Size = new System.Drawing.Size(614, 398);
      this.xpGradientPanel1.StartColor = System.Drawing.SystemColors.ControlDarkDark;
      this.xpGradientPanel1.TabIndex = 12;
      // 
      // tbComments
      // 
      this.tbComments.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.tbComments.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.tbComments.Location = new System.Drawing.Point(328, 26);
      this.tbComments.Multiline = true;
      this.tbComments.Name = "tbComments";
      this.tbComments.PasswortChar = '\0';
      this.tbComments.Size = new System.Drawing.Size(272, 47);
      this.tbComments.TabIndex = 14;
      this.tbComments.Validated += new SteepValley.Windows.Forms.XPTextBox.ValidatedEventHandler(this.tbComments_Validated);
      // 
      // label1
      // 
      this.label1.Location = new System.Drawing.Point(16, 31);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(87, 13);
      this.label1.TabIndex = 12;
      this.label1.Text = "Function Name:";
      // 
      // tbFriendlyName
      // 
      this.tbFriendlyName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.tbFriendlyName.Location = new System.Drawing.Point(110, 26);
      this.tbFriendlyName.Name = "tbFriendlyName";
      this.tbFriendlyName.PasswortChar = '\0';
      this.tbFriendlyName.Size = new System.Drawing.Size(210, 23);
      this.tbFriendlyName.TabIndex = 6;
      this.tbFriendlyName.Validated += new SteepValley.Windows.Forms.XPTextBox.ValidatedEventHandler(this.tbFriendlyName_Validated);
      // 
      // xpGradientPanel2
      // 
      this.xpGradientPanel2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.xpGradientPanel2.Controls.Add(this.xpTaskBoxSpecial2);
      this.xpGradientPanel2.Controls.Add(this.xpTaskBoxSpecial1);
      this.xpGradientPanel2.EndColor = System.Drawing.Color.Transparent;
      this.xpGradientPanel2.Location = new System.Drawing.Point(8, 72);
      this.xpGradientPanel2.Name = "xpGradientPanel2";
      this.xpGradientPanel2.Size = new System.Drawing.Size(599, 320);
      this.xpGradientPanel2.StartColor = System.Drawing.Color.Transparent;
      this.xpGradientPanel2.TabIndex = 15;
      // 
      // xpTaskBoxSpecial2
      // 
      this.xpTaskBoxSpecial2.BackColor = System.Drawing.Color.Transparent;
      this.xpTaskBoxSpecial2.Controls.Add(this.syntaxEdit1);
      this.xpTaskBoxSpecial2.Dock = System.Windows.Forms.DockStyle.Fill;
      this.xpTaskBoxSpecial2.HeaderText = ".Net Code";
      this.xpTaskBoxSpecial2.Location = new System.Drawing.Point(0, 160);
      this.xpTaskBoxSpecial2.Name = "xpTaskBoxSpecial2";
      this.xpTaskBoxSpecial2.Padding = new System.Windows.Forms.Padding(4, 44, 4, 4);
      this.xpTaskBoxSpecial2.Size = new System.Drawing.Size(599, 160);
      this.xpTaskBoxSpecial2.TabIndex = 16;
      this.xpTaskBoxSpecial2.ThemeFormat.BodyColor = System.Drawing.Color.White;
      this.xpTaskBoxSpecial2.ThemeFormat.BodyFont = new System.Drawing.Font("Tahoma", 8F);
      this.xpTaskBoxSpecial2.ThemeFormat.BodyTextColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
      this.xpTaskBoxSpecial2.ThemeFormat.BorderColor = System.Drawing.Color.White;
      this.xpTaskBoxSpecial2.ThemeFormat.ChevronDown = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronDown")));
      this.xpTaskBoxSpecial2.ThemeFormat.ChevronDownHighlight = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronDownHighlight")));
      this.xpTaskBoxSpecial2.ThemeFormat.ChevronUp = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronUp")));
      this.xpTaskBoxSpecial2.ThemeFormat.ChevronUpHighlight = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronUpHighlight")));
      this.xpTaskBoxSpecial2.ThemeFormat.HeaderFont = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
      this.xpTaskBoxSpecial2.ThemeFormat.HeaderTextColor = System.Drawing.Color.White;
      this.xpTaskBoxSpecial2.ThemeFormat.HeaderTextHighlightColor = System.Drawing.Color.White;
      this.xpTaskBoxSpecial2.ThemeFormat.LeftHeaderColor = System.Drawing.Color.Black;
      this.xpTaskBoxSpecial2.ThemeFormat.RightHeaderColor = System.Drawing.Color.Black;
      // 
      // syntaxEdit1
      // 
      this.syntaxEdit1.BackColor = System.Drawing.SystemColors.Window;
      this.syntaxEdit1.BorderStyle = QWhale.Common.EditBorderStyle.Fixed3D;
      this.syntaxEdit1.Cursor = System.Windows.Forms.Cursors.IBeam;
      this.syntaxEdit1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.syntaxEdit1.Font = new System.Drawing.Font("Courier New", 10F);
      this.syntaxEdit1.Location = new System.Drawing.Point(4, 44);
      this.syntaxEdit1.Name = "syntaxEdit1";
      this.syntaxEdit1.Size = new System.Drawing.Size(591, 112);
      this.syntaxEdit1.TabIndex = 7;
      this.syntaxEdit1.Text = "";
      this.syntaxEdit1.Validated += new System.EventHandler(this.tbCode_Validated);
      // 
      // xpTaskBoxSpecial1
      // 
      this.xpTaskBoxSpecial1.BackColor = System.Drawing.Color.Transparent;
      this.xpTaskBoxSpecial1.Controls.Add(this.xpLinkedLabelIcon2);
      this.xpTaskBoxSpecial1.Controls.Add(this.xpLinkedLabelIcon1);
      this.xpTaskBoxSpecial1.Controls.Add(this.table);
      this.xpTaskBoxSpecial1.Controls.Add(this.llShowStructure);
      this.xpTaskBoxSpecial1.Dock = System.Windows.Forms.DockStyle.Top;
      this.xpTaskBoxSpecial1.HeaderText = "Function Interface";
      this.xpTaskBoxSpecial1.Location = new System.Drawing.Point(0, 0);
      this.xpTaskBoxSpecial1.Name = "xpTaskBoxSpecial1";
      this.xpTaskBoxSpecial1.Padding = new System.Windows.Forms.Padding(4, 44, 4, 4);
      this.xpTaskBoxSpecial1.Size = new System.Drawing.Size(599, 160);
      this.xpTaskBoxSpecial1.TabIndex = 8;
      this.xpTaskBoxSpecial1.ThemeFormat.BodyColor = System.Drawing.Color.White;
      this.xpTaskBoxSpecial1.ThemeFormat.BodyFont = new System.Drawing.Font("Tahoma", 8F);
      this.xpTaskBoxSpecial1.ThemeFormat.BodyTextColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
      this.xpTaskBoxSpecial1.ThemeFormat.BorderColor = System.Drawing.Color.White;
      this.xpTaskBoxSpecial1.ThemeFormat.ChevronDown = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronDown1")));
      this.xpTaskBoxSpecial1.ThemeFormat.ChevronDownHighlight = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronDownHighlight1")));
      this.xpTaskBoxSpecial1.ThemeFormat.ChevronUp = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronUp1")));
      this.xpTaskBoxSpecial1.ThemeFormat.ChevronUpHighlight = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronUpHighlight1")));
      this.xpTaskBoxSpecial1.ThemeFormat.HeaderFont = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
      this.xpTaskBoxSpecial1.ThemeFormat.HeaderTextColor = System.Drawing.Color.White;
      this.xpTaskBoxSpecial1.ThemeFormat.HeaderTextHighlightColor = System.Drawing.Color.White;
      this.xpTaskBoxSpecial1.ThemeFormat.LeftHeaderColor = System.Drawing.Color.Black;
      this.xpTaskBoxSpecial1.ThemeFormat.RightHeaderColor = System.Drawing.Color.Black;
      // 
      // xpLinkedLabelIcon2
      // 
      this.xpLinkedLabelIcon2.BackColor = System.Drawing.Color.Transparent;
      this.xpLinkedLabelIcon2.DisabledLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(96)))), ((int)(((byte)(96)))), ((int)(((byte)(96)))));
      this.xpLinkedLabelIcon2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.xpLinkedLabelIcon2.Icon = ((System.Drawing.Icon)(resources.GetObject("xpLinkedLabelIcon2.Icon")));
      this.xpLinkedLabelIcon2.LinkArea = new System.Windows.Forms.LinkArea(0, 17);
      this.xpLinkedLabelIcon2.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
      this.xpLinkedLabelIcon2.LinkColor = System.Drawing.Color.Black;
      this.xpLinkedLabelIcon2.Location = new System.Drawing.Point(121, 43);
      this.xpLinkedLabelIcon2.Name = "xpLinkedLabelIcon2";
      this.xpLinkedLabelIcon2.Size = new System.Drawing.Size(129, 19);
      this.xpLinkedLabelIcon2.TabIndex = 11;
      this.xpLinkedLabelIcon2.Text = "Remove Parameter";
      this.xpLinkedLabelIcon2.Visible = false;
      this.xpLinkedLabelIcon2.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(0)))), ((int)(((byte)(128)))));
      this.xpLinkedLabelIcon2.LinkClicked += new System.EventHandler(this.xpLinkedLabelIcon2_LinkClicked);
      // 
      // xpLinkedLabelIcon1
      // 
      this.xpLinkedLabelIcon1.BackColor = System.Drawing.Color.Transparent;
      this.xpLinkedLabelIcon1.DisabledLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(96)))), ((int)(((byte)(96)))), ((int)(((byte)(96)))));
      this.xpLinkedLabelIcon1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.xpLinkedLabelIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("xpLinkedLabelIcon1.Icon")));
      this.xpLinkedLabelIcon1.LinkArea = new System.Windows.Forms.LinkArea(0, 13);
      this.xpLinkedLabelIcon1.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
      this.xpLinkedLabelIcon1.LinkColor = System.Drawing.Color.Black;
      this.xpLinkedLabelIcon1.Location = new System.Drawing.Point(8, 43);
      this.xpLinkedLabelIcon1.Name = "xpLinkedLabelIcon1";
      this.xpLinkedLabelIcon1.Size = new System.Drawing.Size(107, 15);
      this.xpLinkedLabelIcon1.TabIndex = 10;
      this.xpLinkedLabelIcon1.Text = "Add Parameter";
      this.xpLinkedLabelIcon1.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(0)))), ((int)(((byte)(128)))));
      this.xpLinkedLabelIcon1.LinkClicked += new System.EventHandler(this.xpLinkedLabelIcon1_LinkClicked_1);
      // 
      // table
      // 
      this.table.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.table.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.table.EnableHeaderContextMenu = false;
      this.table.FullRowSelect = true;
      this.table.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
      this.table.Location = new System.Drawing.Point(8, 62);
      this.table.Name = "table";
      this.table.Size = new System.Drawing.Size(583, 90);
      this.table.TabIndex = 9;
      this.table.Text = "table1";
      this.table.CellPropertyChanged += new XPTable.Events.CellEventHandler(this.table_CellPropertyChanged);
      this.table.SelectionChanged += new XPTable.Events.SelectionEventHandler(this.table_SelectionChanged);
      this.table.KeyDown += new System.Windows.Forms.KeyEventHandler(this.table_KeyDown);
      // 
      // llShowStructure
      // 
      this.llShowStructure.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
      this.llShowStructure.BackColor = System.Drawing.Color.Transparent;
      this.llShowStructure.DisabledLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(159)))), ((int)(((byte)(159)))), ((int)(((byte)(0)))));
      this.llShowStructure.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.llShowStructure.Icon = ((System.Drawing.Icon)(resources.GetObject("llShowStructure.Icon")));
      this.llShowStructure.LinkArea = new System.Windows.Forms.LinkArea(0, 20);
      this.llShowStructure.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
      this.llShowStructure.LinkColor = System.Drawing.Color.Black;
      this.llShowStructure.Location = new System.Drawing.Point(485, 43);
      this.llShowStructure.Name = "llShowStructure";
      this.llShowStructure.Size = new System.Drawing.Size(107, 19);
      this.llShowStructure.TabIndex = 5;
      this.llShowStructure.Text = "Show Structure";
      this.llShowStructure.Visible = false;
      this.llShowStructure.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(0)))), ((int)(((byte)(128)))));
      this.llShowStructure.LinkClicked += new System.EventHandler(this.llShowStructure_LinkClicked);
      // 
      // frmCustomCode
      // 
      this.Controls.Add(this.ctrlModuleCaption);
      this.Name = "frmCustomCode";
      this.Size = new System.Drawing.Size(616, 400);
      this.Load += new System.EventHandler(this.frmCustomCode_Load);
      this.ctrlModuleCaption.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
      this.xpGradientPanel1.ResumeLayout(false);
      this.xpGradientPanel2.ResumeLayout(false);
      this.xpTaskBoxSpecial2.ResumeLayout(false);
      this.xpTaskBoxSpecial1.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.table)).EndInit();
      this.ResumeLayout(false);

    }
		#endregion
	}
}
