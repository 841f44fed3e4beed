namespace Vsip.ServiceObjectModelComposer.Editor.BusinessLayerUI
{
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using System.Xml;
    using System.Xml.Schema;

    using SourceCode.ServiceObjectModel.Core.Metadata;
    using SourceCode.ServiceObjectModel.Core.Runtime;
    using SourceCode.ServiceObjectModel.Core.Runtime.WebServices;
    using SourceCode.ServiceObjectModel.Server.Runtime.Backend;
    using SourceCode.ServiceObjectModel.Server.Runtime.Service;
    using SourceCode.ServiceObjectModel.Server.Repository;
    using SourceCode.ServiceObjectModel.Server.Repository.Information;
    using ServiceObjectModelObjectExplorer;

    using SteepValley.Windows.Forms;

    using Helper;

    using XPTable.Editors;
    using XPTable.Events;
    using XPTable.Models;

    public class iNetFunctionWizard : System.Windows.Forms.UserControl
    {
        private XPLinkedLabelIcon llGoBack;
        private PictureBox pictureBox1;
        private XPGradientPanel xpGradientPanel1;
        private XPTextBox tbComments;
        private System.Windows.Forms.Label label1;
        private XPTextBox tbFriendlyName;
        private SteepValley.Windows.Forms.ThemedControls.XPTaskBoxSpecial xpTaskBoxSpecial1;
        private XPLinkedLabelIcon llShowStructure;
        private XPCaptionPane ctrlModuleCaption;
        private iNetComponentHeader ParentComponent;
        private ReflectedModule ParentModule;
        private CustomFunction SelectedFunction;
        private Table table;
        private XPGradientPanel xpGradientPanel2;
        private SteepValley.Windows.Forms.ThemedControls.XPTaskBoxSpecial xpTaskBoxSpecial2;
        private ImageList imgListView;
        private XPLinkedLabelIcon llAddCustomFunctionCoding;
        private XPLinkedLabelIcon xpLinkedLabelIcon2;
        private XPLinkedLabelIcon xpLinkedLabelIcon1;
        private XPLinkedLabelIcon xpLinkedLabelIcon5;
        private XPLinkedLabelIcon xpLinkedLabelIcon4;
        private XPLinkedLabelIcon xpLinkedLabelIcon3;
        private XPLinkedLabelIcon lblExport;
        private SaveFileDialog saveFileDialog1;
        private Table tblInternalFunctions;
        private System.ComponentModel.IContainer components;

        public iNetFunctionWizard()
        {
            this.InitializeComponent();

            pictureBox1.Parent = this.ctrlModuleCaption.CaptionControl;
            llGoBack.Parent = this.ctrlModuleCaption.CaptionControl;
            xpLinkedLabelIcon2.Parent = this.ctrlModuleCaption.CaptionControl;
        }

        #region Component Designer generated code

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

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(iNetFunctionWizard));
            this.llGoBack = new SteepValley.Windows.Forms.XPLinkedLabelIcon();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.xpGradientPanel1 = new SteepValley.Windows.Forms.XPGradientPanel();
            this.xpLinkedLabelIcon2 = new SteepValley.Windows.Forms.XPLinkedLabelIcon();
            this.tbComments = new SteepValley.Windows.Forms.XPTextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tbFriendlyName = new SteepValley.Windows.Forms.XPTextBox();
            this.xpGradientPanel2 = new SteepValley.Windows.Forms.XPGradientPanel();
            this.xpTaskBoxSpecial2 = new SteepValley.Windows.Forms.ThemedControls.XPTaskBoxSpecial();
            this.xpLinkedLabelIcon5 = new SteepValley.Windows.Forms.XPLinkedLabelIcon();
            this.xpLinkedLabelIcon4 = new SteepValley.Windows.Forms.XPLinkedLabelIcon();
            this.llAddCustomFunctionCoding = new SteepValley.Windows.Forms.XPLinkedLabelIcon();
            this.tblInternalFunctions = new XPTable.Models.Table();
            this.xpTaskBoxSpecial1 = new SteepValley.Windows.Forms.ThemedControls.XPTaskBoxSpecial();
            this.lblExport = new SteepValley.Windows.Forms.XPLinkedLabelIcon();
            this.xpLinkedLabelIcon3 = new SteepValley.Windows.Forms.XPLinkedLabelIcon();
            this.xpLinkedLabelIcon1 = new SteepValley.Windows.Forms.XPLinkedLabelIcon();
            this.table = new XPTable.Models.Table();
            this.llShowStructure = new SteepValley.Windows.Forms.XPLinkedLabelIcon();
            this.ctrlModuleCaption = new SteepValley.Windows.Forms.XPCaptionPane();
            this.imgListView = new System.Windows.Forms.ImageList(this.components);
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.xpGradientPanel1.SuspendLayout();
            this.xpGradientPanel2.SuspendLayout();
            this.xpTaskBoxSpecial2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tblInternalFunctions)).BeginInit();
            this.xpTaskBoxSpecial1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.table)).BeginInit();
            this.ctrlModuleCaption.SuspendLayout();
            this.SuspendLayout();
            
            // 
            // llGoBack
            // 
            this.llGoBack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.llGoBack.BackColor = System.Drawing.Color.Transparent;
            this.llGoBack.DisabledLinkColor = System.Drawing.Color.FromArgb(((System.Byte)(159)), ((System.Byte)(159)), ((System.Byte)(0)));
            this.llGoBack.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.llGoBack.Icon = ((System.Drawing.Icon)(resources.GetObject("llGoBack.Icon")));
            this.llGoBack.LinkArea = new System.Windows.Forms.LinkArea(0, 18);
            this.llGoBack.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.llGoBack.LinkColor = System.Drawing.Color.White;
            this.llGoBack.Location = new System.Drawing.Point(480, 3);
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
            this.xpGradientPanel1.Controls.Add(this.xpLinkedLabelIcon2);
            this.xpGradientPanel1.Controls.Add(this.tbComments);
            this.xpGradientPanel1.Controls.Add(this.label1);
            this.xpGradientPanel1.Controls.Add(this.tbFriendlyName);
            this.xpGradientPanel1.Controls.Add(this.xpGradientPanel2);
            this.xpGradientPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xpGradientPanel1.EndColor = System.Drawing.SystemColors.ControlLightLight;
            this.xpGradientPanel1.Location = new System.Drawing.Point(1, 1);
            this.xpGradientPanel1.Name = "xpGradientPanel1";
            this.xpGradientPanel1.Size = new System.Drawing.Size(558, 446);
            this.xpGradientPanel1.StartColor = System.Drawing.SystemColors.ControlDarkDark;
            this.xpGradientPanel1.TabIndex = 12;
            
            // 
            // xpLinkedLabelIcon2
            // 
            this.xpLinkedLabelIcon2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.xpLinkedLabelIcon2.BackColor = System.Drawing.Color.Transparent;
            this.xpLinkedLabelIcon2.DisabledLinkColor = System.Drawing.Color.FromArgb(((System.Byte)(96)), ((System.Byte)(96)), ((System.Byte)(96)));
            this.xpLinkedLabelIcon2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.xpLinkedLabelIcon2.Icon = ((System.Drawing.Icon)(resources.GetObject("xpLinkedLabelIcon2.Icon")));
            this.xpLinkedLabelIcon2.LinkArea = new System.Windows.Forms.LinkArea(0, 13);
            this.xpLinkedLabelIcon2.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.xpLinkedLabelIcon2.LinkColor = System.Drawing.Color.White;
            this.xpLinkedLabelIcon2.Location = new System.Drawing.Point(372, 3);
            this.xpLinkedLabelIcon2.Name = "xpLinkedLabelIcon2";
            this.xpLinkedLabelIcon2.Size = new System.Drawing.Size(109, 15);
            this.xpLinkedLabelIcon2.TabIndex = 18;
            this.xpLinkedLabelIcon2.Text = "Data Mappings";
            this.xpLinkedLabelIcon2.VisitedLinkColor = System.Drawing.Color.FromArgb(((System.Byte)(128)), ((System.Byte)(0)), ((System.Byte)(128)));
            this.xpLinkedLabelIcon2.LinkClicked += new System.EventHandler(this.xpLinkedLabelIcon2_LinkClicked);
            
            // 
            // tbComments
            // 
            this.tbComments.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbComments.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.tbComments.Location = new System.Drawing.Point(328, 26);
            this.tbComments.Multiline = true;
            this.tbComments.Name = "tbComments";
            this.tbComments.PasswortChar = '\0';
            this.tbComments.Size = new System.Drawing.Size(216, 47);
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
            this.tbFriendlyName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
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
            this.xpGradientPanel2.Size = new System.Drawing.Size(543, 367);
            this.xpGradientPanel2.StartColor = System.Drawing.Color.Transparent;
            this.xpGradientPanel2.TabIndex = 15;
            
            // 
            // xpTaskBoxSpecial2
            // 
            this.xpTaskBoxSpecial2.BackColor = System.Drawing.Color.Transparent;
            this.xpTaskBoxSpecial2.Controls.Add(this.xpLinkedLabelIcon5);
            this.xpTaskBoxSpecial2.Controls.Add(this.xpLinkedLabelIcon4);
            this.xpTaskBoxSpecial2.Controls.Add(this.llAddCustomFunctionCoding);
            this.xpTaskBoxSpecial2.Controls.Add(this.tblInternalFunctions);
            this.xpTaskBoxSpecial2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xpTaskBoxSpecial2.HeaderText = "Internal Functions";
            this.xpTaskBoxSpecial2.Location = new System.Drawing.Point(0, 184);
            this.xpTaskBoxSpecial2.Name = "xpTaskBoxSpecial2";
            this.xpTaskBoxSpecial2.Padding = new System.Windows.Forms.Padding(4, 44, 4, 4);
            this.xpTaskBoxSpecial2.Size = new System.Drawing.Size(543, 183);
            this.xpTaskBoxSpecial2.TabIndex = 16;
            this.xpTaskBoxSpecial2.ThemeFormat.BodyColor = System.Drawing.Color.White;
            this.xpTaskBoxSpecial2.ThemeFormat.BodyFont = new System.Drawing.Font("Tahoma", 8F);
            this.xpTaskBoxSpecial2.ThemeFormat.BodyTextColor = System.Drawing.Color.FromArgb(((System.Byte)(64)), ((System.Byte)(64)), ((System.Byte)(64)));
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
            // xpLinkedLabelIcon5
            // 
            this.xpLinkedLabelIcon5.BackColor = System.Drawing.Color.Transparent;
            this.xpLinkedLabelIcon5.DisabledLinkColor = System.Drawing.Color.FromArgb(((System.Byte)(96)), ((System.Byte)(96)), ((System.Byte)(96)));
            this.xpLinkedLabelIcon5.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.xpLinkedLabelIcon5.Icon = ((System.Drawing.Icon)(resources.GetObject("xpLinkedLabelIcon5.Icon")));
            this.xpLinkedLabelIcon5.LinkArea = new System.Windows.Forms.LinkArea(0, 13);
            this.xpLinkedLabelIcon5.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.xpLinkedLabelIcon5.LinkColor = System.Drawing.Color.Black;
            this.xpLinkedLabelIcon5.Location = new System.Drawing.Point(276, 43);
            this.xpLinkedLabelIcon5.Name = "xpLinkedLabelIcon5";
            this.xpLinkedLabelIcon5.Size = new System.Drawing.Size(106, 15);
            this.xpLinkedLabelIcon5.TabIndex = 19;
            this.xpLinkedLabelIcon5.Text = "Show Function";
            this.xpLinkedLabelIcon5.Visible = false;
            this.xpLinkedLabelIcon5.VisitedLinkColor = System.Drawing.Color.FromArgb(((System.Byte)(128)), ((System.Byte)(0)), ((System.Byte)(128)));
            this.xpLinkedLabelIcon5.LinkClicked += new System.EventHandler(this.xpLinkedLabelIcon5_LinkClicked);
            
            // 
            // xpLinkedLabelIcon4
            // 
            this.xpLinkedLabelIcon4.BackColor = System.Drawing.Color.Transparent;
            this.xpLinkedLabelIcon4.DisabledLinkColor = System.Drawing.Color.FromArgb(((System.Byte)(96)), ((System.Byte)(96)), ((System.Byte)(96)));
            this.xpLinkedLabelIcon4.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.xpLinkedLabelIcon4.Icon = ((System.Drawing.Icon)(resources.GetObject("xpLinkedLabelIcon4.Icon")));
            this.xpLinkedLabelIcon4.LinkArea = new System.Windows.Forms.LinkArea(0, 15);
            this.xpLinkedLabelIcon4.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.xpLinkedLabelIcon4.LinkColor = System.Drawing.Color.Black;
            this.xpLinkedLabelIcon4.Location = new System.Drawing.Point(149, 43);
            this.xpLinkedLabelIcon4.Name = "xpLinkedLabelIcon4";
            this.xpLinkedLabelIcon4.Size = new System.Drawing.Size(121, 15);
            this.xpLinkedLabelIcon4.TabIndex = 18;
            this.xpLinkedLabelIcon4.Text = "Remove Function";
            this.xpLinkedLabelIcon4.Visible = false;
            this.xpLinkedLabelIcon4.VisitedLinkColor = System.Drawing.Color.FromArgb(((System.Byte)(128)), ((System.Byte)(0)), ((System.Byte)(128)));
            this.xpLinkedLabelIcon4.LinkClicked += new System.EventHandler(this.xpLinkedLabelIcon4_LinkClicked);
            
            // 
            // llAddCustomFunctionCoding
            // 
            this.llAddCustomFunctionCoding.BackColor = System.Drawing.Color.Transparent;
            this.llAddCustomFunctionCoding.DisabledLinkColor = System.Drawing.Color.FromArgb(((System.Byte)(159)), ((System.Byte)(159)), ((System.Byte)(0)));
            this.llAddCustomFunctionCoding.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.llAddCustomFunctionCoding.Icon = ((System.Drawing.Icon)(resources.GetObject("llAddCustomFunctionCoding.Icon")));
            this.llAddCustomFunctionCoding.LinkArea = new System.Windows.Forms.LinkArea(0, 19);
            this.llAddCustomFunctionCoding.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.llAddCustomFunctionCoding.LinkColor = System.Drawing.Color.Black;
            this.llAddCustomFunctionCoding.Location = new System.Drawing.Point(8, 43);
            this.llAddCustomFunctionCoding.Name = "llAddCustomFunctionCoding";
            this.llAddCustomFunctionCoding.Size = new System.Drawing.Size(141, 15);
            this.llAddCustomFunctionCoding.TabIndex = 10;
            this.llAddCustomFunctionCoding.Text = "Add Custom Function";
            this.llAddCustomFunctionCoding.VisitedLinkColor = System.Drawing.Color.FromArgb(((System.Byte)(128)), ((System.Byte)(0)), ((System.Byte)(128)));
            this.llAddCustomFunctionCoding.LinkClicked += new System.EventHandler(this.llAddCustomFunctionCoding_LinkClicked);
            
            // 
            // tblInternalFunctions
            // 
            this.tblInternalFunctions.AllowDrop = true;
            this.tblInternalFunctions.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tblInternalFunctions.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tblInternalFunctions.CustomEditKey = System.Windows.Forms.Keys.F7;
            this.tblInternalFunctions.EnableHeaderContextMenu = false;
            this.tblInternalFunctions.FullRowSelect = true;
            this.tblInternalFunctions.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.tblInternalFunctions.Location = new System.Drawing.Point(8, 64);
            this.tblInternalFunctions.Name = "tblInternalFunctions";
            this.tblInternalFunctions.NoItemsText = "Drag the methods from the CALRELIO Service Object Designer to this view";
            this.tblInternalFunctions.Size = new System.Drawing.Size(527, 111);
            this.tblInternalFunctions.TabIndex = 9;
            this.tblInternalFunctions.Text = "tblInternalFunctions";
            this.tblInternalFunctions.CellPropertyChanged += new XPTable.Events.CellEventHandler(this.tblInternalFunctions_CellPropertyChanged);
            this.tblInternalFunctions.CellClick += new XPTable.Events.CellMouseEventHandler(this.tblInternalFunctions_CellClick);
            this.tblInternalFunctions.SelectionChanged += new XPTable.Events.SelectionEventHandler(this.tblInternalFunctions_SelectionChanged);
            this.tblInternalFunctions.DragDrop += new System.Windows.Forms.DragEventHandler(this.tblInternalFunctions_DragDrop);
            this.tblInternalFunctions.DragEnter += new System.Windows.Forms.DragEventHandler(this.tblInternalFunctions_DragEnter);
            this.tblInternalFunctions.DoubleClick += new System.EventHandler(this.tblInternalFunctions_DoubleClick);
            this.tblInternalFunctions.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tblInternalFunctions_KeyDown);
            
            // 
            // xpTaskBoxSpecial1
            // 
            this.xpTaskBoxSpecial1.BackColor = System.Drawing.Color.Transparent;
            this.xpTaskBoxSpecial1.Controls.Add(this.lblExport);
            this.xpTaskBoxSpecial1.Controls.Add(this.xpLinkedLabelIcon3);
            this.xpTaskBoxSpecial1.Controls.Add(this.xpLinkedLabelIcon1);
            this.xpTaskBoxSpecial1.Controls.Add(this.table);
            this.xpTaskBoxSpecial1.Controls.Add(this.llShowStructure);
            this.xpTaskBoxSpecial1.Dock = System.Windows.Forms.DockStyle.Top;
            this.xpTaskBoxSpecial1.HeaderText = "Function Interface";
            this.xpTaskBoxSpecial1.Location = new System.Drawing.Point(0, 0);
            this.xpTaskBoxSpecial1.Name = "xpTaskBoxSpecial1";
            this.xpTaskBoxSpecial1.Padding = new System.Windows.Forms.Padding(4, 44, 4, 4);
            this.xpTaskBoxSpecial1.Size = new System.Drawing.Size(543, 184);
            this.xpTaskBoxSpecial1.TabIndex = 8;
            this.xpTaskBoxSpecial1.ThemeFormat.BodyColor = System.Drawing.Color.White;
            this.xpTaskBoxSpecial1.ThemeFormat.BodyFont = new System.Drawing.Font("Tahoma", 8F);
            this.xpTaskBoxSpecial1.ThemeFormat.BodyTextColor = System.Drawing.Color.FromArgb(((System.Byte)(64)), ((System.Byte)(64)), ((System.Byte)(64)));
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
            // lblExport
            // 
            this.lblExport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblExport.BackColor = System.Drawing.Color.Transparent;
            this.lblExport.DisabledLinkColor = System.Drawing.Color.FromArgb(((System.Byte)(96)), ((System.Byte)(96)), ((System.Byte)(96)));
            this.lblExport.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblExport.Icon = ((System.Drawing.Icon)(resources.GetObject("lblExport.Icon")));
            this.lblExport.LinkArea = new System.Windows.Forms.LinkArea(0, 16);
            this.lblExport.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.lblExport.LinkColor = System.Drawing.Color.Black;
            this.lblExport.Location = new System.Drawing.Point(316, 43);
            this.lblExport.Name = "lblExport";
            this.lblExport.Size = new System.Drawing.Size(107, 19);
            this.lblExport.TabIndex = 20;
            this.lblExport.Text = "Export Schema";
            this.lblExport.Visible = false;
            this.lblExport.VisitedLinkColor = System.Drawing.Color.FromArgb(((System.Byte)(128)), ((System.Byte)(0)), ((System.Byte)(128)));
            this.lblExport.LinkClicked += new System.EventHandler(this.lblExport_LinkClicked);
            
            // 
            // xpLinkedLabelIcon3
            // 
            this.xpLinkedLabelIcon3.BackColor = System.Drawing.Color.Transparent;
            this.xpLinkedLabelIcon3.DisabledLinkColor = System.Drawing.Color.FromArgb(((System.Byte)(96)), ((System.Byte)(96)), ((System.Byte)(96)));
            this.xpLinkedLabelIcon3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.xpLinkedLabelIcon3.Icon = ((System.Drawing.Icon)(resources.GetObject("xpLinkedLabelIcon3.Icon")));
            this.xpLinkedLabelIcon3.LinkArea = new System.Windows.Forms.LinkArea(0, 17);
            this.xpLinkedLabelIcon3.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.xpLinkedLabelIcon3.LinkColor = System.Drawing.Color.Black;
            this.xpLinkedLabelIcon3.Location = new System.Drawing.Point(121, 43);
            this.xpLinkedLabelIcon3.Name = "xpLinkedLabelIcon3";
            this.xpLinkedLabelIcon3.Size = new System.Drawing.Size(129, 19);
            this.xpLinkedLabelIcon3.TabIndex = 18;
            this.xpLinkedLabelIcon3.Text = "Remove Parameter";
            this.xpLinkedLabelIcon3.Visible = false;
            this.xpLinkedLabelIcon3.VisitedLinkColor = System.Drawing.Color.FromArgb(((System.Byte)(128)), ((System.Byte)(0)), ((System.Byte)(128)));
            this.xpLinkedLabelIcon3.LinkClicked += new System.EventHandler(this.xpLinkedLabelIcon3_LinkClicked);
            
            // 
            // xpLinkedLabelIcon1
            // 
            this.xpLinkedLabelIcon1.BackColor = System.Drawing.Color.Transparent;
            this.xpLinkedLabelIcon1.DisabledLinkColor = System.Drawing.Color.FromArgb(((System.Byte)(96)), ((System.Byte)(96)), ((System.Byte)(96)));
            this.xpLinkedLabelIcon1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.xpLinkedLabelIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("xpLinkedLabelIcon1.Icon")));
            this.xpLinkedLabelIcon1.LinkArea = new System.Windows.Forms.LinkArea(0, 13);
            this.xpLinkedLabelIcon1.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.xpLinkedLabelIcon1.LinkColor = System.Drawing.Color.Black;
            this.xpLinkedLabelIcon1.Location = new System.Drawing.Point(8, 43);
            this.xpLinkedLabelIcon1.Name = "xpLinkedLabelIcon1";
            this.xpLinkedLabelIcon1.Size = new System.Drawing.Size(107, 15);
            this.xpLinkedLabelIcon1.TabIndex = 17;
            this.xpLinkedLabelIcon1.Text = "Add Parameter";
            this.xpLinkedLabelIcon1.VisitedLinkColor = System.Drawing.Color.FromArgb(((System.Byte)(128)), ((System.Byte)(0)), ((System.Byte)(128)));
            this.xpLinkedLabelIcon1.LinkClicked += new System.EventHandler(this.xpLinkedLabelIcon1_LinkClicked);
            
            // 
            // table
            // 
            this.table.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.table.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.table.EnableHeaderContextMenu = false;
            this.table.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.table.FullRowSelect = true;
            this.table.HeaderFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.table.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.table.Location = new System.Drawing.Point(8, 64);
            this.table.Name = "table";
            this.table.Size = new System.Drawing.Size(527, 116);
            this.table.TabIndex = 9;
            this.table.Text = "table1";
            this.table.CellPropertyChanged += new XPTable.Events.CellEventHandler(this.table_CellPropertyChanged);
            this.table.SelectionChanged += new XPTable.Events.SelectionEventHandler(this.table_SelectionChanged);
            this.table.KeyDown += new System.Windows.Forms.KeyEventHandler(this.table_KeyDown);
            
            // 
            // llShowStructure
            // 
            this.llShowStructure.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.llShowStructure.BackColor = System.Drawing.Color.Transparent;
            this.llShowStructure.DisabledLinkColor = System.Drawing.Color.FromArgb(((System.Byte)(159)), ((System.Byte)(159)), ((System.Byte)(0)));
            this.llShowStructure.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.llShowStructure.Icon = ((System.Drawing.Icon)(resources.GetObject("llShowStructure.Icon")));
            this.llShowStructure.LinkArea = new System.Windows.Forms.LinkArea(0, 20);
            this.llShowStructure.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.llShowStructure.LinkColor = System.Drawing.Color.Black;
            this.llShowStructure.Location = new System.Drawing.Point(429, 43);
            this.llShowStructure.Name = "llShowStructure";
            this.llShowStructure.Size = new System.Drawing.Size(107, 19);
            this.llShowStructure.TabIndex = 5;
            this.llShowStructure.Text = "Show Structure";
            this.llShowStructure.Visible = false;
            this.llShowStructure.VisitedLinkColor = System.Drawing.Color.FromArgb(((System.Byte)(128)), ((System.Byte)(0)), ((System.Byte)(128)));
            this.llShowStructure.LinkClicked += new System.EventHandler(this.llShowStructure_LinkClicked);
            
            // 
            // ctrlModuleCaption
            // 
            this.ctrlModuleCaption.CaptionControl.Active = true;
            this.ctrlModuleCaption.CaptionControl.ActiveGradientHighColor = System.Drawing.Color.FromArgb(((System.Byte)(64)), ((System.Byte)(64)), ((System.Byte)(64)));
            this.ctrlModuleCaption.CaptionControl.ActiveGradientLowColor = System.Drawing.Color.Black;
            this.ctrlModuleCaption.CaptionControl.ActiveTextColor = System.Drawing.Color.White;
            this.ctrlModuleCaption.CaptionControl.Dock = System.Windows.Forms.DockStyle.Top;
            this.ctrlModuleCaption.CaptionControl.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
            this.ctrlModuleCaption.CaptionControl.InactiveGradientHighColor = System.Drawing.Color.FromArgb(((System.Byte)(64)), ((System.Byte)(64)), ((System.Byte)(64)));
            this.ctrlModuleCaption.CaptionControl.InactiveGradientLowColor = System.Drawing.Color.Black;
            this.ctrlModuleCaption.CaptionControl.Location = new System.Drawing.Point(1, 1);
            this.ctrlModuleCaption.CaptionControl.Name = "caption";
            this.ctrlModuleCaption.CaptionControl.Size = new System.Drawing.Size(558, 20);
            this.ctrlModuleCaption.CaptionControl.TabIndex = 0;
            this.ctrlModuleCaption.CaptionText = "";
            this.ctrlModuleCaption.Controls.Add(this.llGoBack);
            this.ctrlModuleCaption.Controls.Add(this.pictureBox1);
            this.ctrlModuleCaption.Controls.Add(this.xpGradientPanel1);
            this.ctrlModuleCaption.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ctrlModuleCaption.Location = new System.Drawing.Point(0, 0);
            this.ctrlModuleCaption.Name = "ctrlModuleCaption";
            this.ctrlModuleCaption.Padding = new System.Windows.Forms.Padding(1);
            this.ctrlModuleCaption.Size = new System.Drawing.Size(560, 448);
            this.ctrlModuleCaption.TabIndex = 11;
            
            // 
            // imgListView
            // 
            this.imgListView.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgListView.ImageStream")));
            this.imgListView.TransparentColor = System.Drawing.Color.Transparent;
            this.imgListView.Images.SetKeyName(0, "");
            this.imgListView.Images.SetKeyName(1, "");
            
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.Filter = "XML Schema File|*.xsd";
            this.saveFileDialog1.Title = "Export Schema";
            
            // 
            // iNetFunctionWizard
            // 
            this.AutoScroll = true;
            this.Controls.Add(this.ctrlModuleCaption);
            this.Name = "iNetFunctionWizard";
            this.Size = new System.Drawing.Size(560, 448);
            this.Load += new System.EventHandler(this.iNetFunctionWizard_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.xpGradientPanel1.ResumeLayout(false);
            this.xpGradientPanel2.ResumeLayout(false);
            this.xpTaskBoxSpecial2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.tblInternalFunctions)).EndInit();
            this.xpTaskBoxSpecial1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.table)).EndInit();
            this.ctrlModuleCaption.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        public void BindData(iNetComponentHeader Parent, ReflectedModule Module, CustomFunction Function)
        {
            this.ParentComponent = Parent;
            this.ParentModule = Module;
            this.SelectedFunction = Function;
            this.ctrlModuleCaption.CaptionText = "     " + this.ParentModule.GeneratorInformation.Name;

            ShowFunction();
        }

        private void ShowFunction()
        {
            if (this.SelectedFunction == null)
            {
                this.SelectedFunction = new CustomFunction();
                this.SelectedFunction.FriendlyName = this.SelectedFunction.Name = TreeViewHelper.GetNewFunctionName(ParentModule.CustomFunctions);
                ParentModule.CustomFunctions.Add(this.SelectedFunction);
                
                this.ParentComponent.Editor.isDirty = true;
            }

            tbFriendlyName.Text = this.SelectedFunction.FriendlyName;
            tbComments.Text = this.SelectedFunction.Documentation;

            foreach (ReflectedParameter param in this.SelectedFunction.Parameters)
            {
                AddParameter(param);
            }

            foreach (ReflectedFunction function in this.SelectedFunction.ReflectedFunctions)
            {
                AddInternalFunction(function);
            }

        }

        private void linkLabel1_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            ReflectedParameter param = new ReflectedParameter();
            param.FriendlyName = param.Name = TreeViewHelper.GetNewParameterName(((ReflectedFunction)this.SelectedFunction).Parameters);
            param.Datatype = 130;
            param.Direction = Direction.In;
            param.TypeDeclarer = SourceCode.ServiceObjectModel.Core.Metadata.Types.Simple;
            param.IsOptional = true;
            ((ReflectedFunction)this.SelectedFunction).Parameters.Add(param);
            this.ParentComponent.Editor.isDirty = true;
            AddParameter(param);
        }

        private void AddInternalFunction(int index, ReflectedFunction function)
        {
            Row newRow = new Row(new Cell[] { new Cell(function.FriendlyName), new Cell("", imgListView.Images[0]), new Cell("", imgListView.Images[1]) });
            newRow.Tag = function;
            this.tblInternalFunctions.TableModel.Rows.Insert(index, newRow);
        }

        private void AddInternalFunction(ReflectedFunction function)
        {
            Row newRow = new Row(new Cell[] { new Cell(function.FriendlyName), new Cell("", imgListView.Images[0]), new Cell("", imgListView.Images[1]) });
            newRow.Tag = function;
            this.tblInternalFunctions.TableModel.Rows.Add(newRow);
        }

        private void AddParameter(ReflectedParameter param)
        {
            Row newRow = new Row(new Cell[] { new Cell(param.FriendlyName), new Cell(Converter.ServiceObjectModelDeclarerToStr(param.TypeDeclarer)),
            new Cell(param.TypeDeclarer == Types.Simple ? Converter.ServiceObjectModelTypeToStr(param.Datatype) : param.StructureIdentifier), new Cell(param.Direction.ToString()),
            new Cell(param.IsOptional.ToString()) });
            newRow.Tag = param;
            if (param.TypeDeclarer != Types.Simple)
            {
                newRow.Cells[4].Enabled = false;
            }
            else
            {
                newRow.Cells[4].Enabled = true;
            }
            this.table.TableModel.Rows.Add(newRow);
        }


        private void tblInternalFunctions_BeginEditing(object sender, XPTable.Events.CellEditEventArgs e)
        {
        }

        private void table_BeginEditing(object sender, XPTable.Events.CellEditEventArgs e)
        {
            if (e.Editor is XPTable.Editors.ComboBoxCellEditor)
            {
                if (e.Column == 1)
                {
                    ((XPTable.Editors.ComboBoxCellEditor)e.Editor).Items.Clear();
                    if (this.ParentModule.Structures.CountStructures(true) > 0)
                    {
                        ((XPTable.Editors.ComboBoxCellEditor)e.Editor).Items.AddRange(new object[] { "<New>", "Flat", "Structure", "Collection" });
                    }
                    else
                    {
                        ((XPTable.Editors.ComboBoxCellEditor)e.Editor).Items.AddRange(new object[] { "<New>", "Flat" });
                    }
                }
                if (e.Column == 2)
                {
                    ((XPTable.Editors.ComboBoxCellEditor)e.Editor).Items.Clear();
                    if ((e.Cell.Row.Tag as ReflectedParameter).TypeDeclarer == Types.Simple)
                    {
                        ((ComboBoxCellEditor)e.Editor).Items.AddRange(new object[] { "String", "Int16", "Int32", "Double", "Decimal", "SByte", "Byte", "UInt16", "Int64", "Byte[]", "DateTime"});
                    }
                    else
                    {
                        int count = this.ParentModule.Structures.CountStructures(true);
                        if (count > 0)
                        {
                            string[] structref = new string[count];
                            int index = 0;
                            foreach (ReflectedStructure structure in this.ParentModule.Structures)
                            {
                                if (structure.IsCustomStructure)
                                {
                                    structref[index] = structure.Name;
                                    index++;
                                }
                            }
                            ((XPTable.Editors.ComboBoxCellEditor)e.Editor).Items.AddRange(structref);
                        }
                    }
                }
                
                if (e.Column == 3)
                {
                    ((XPTable.Editors.ComboBoxCellEditor)e.Editor).Items.Clear();
                    ((ComboBoxCellEditor)e.Editor).Items.AddRange(new object[] { "In", "Out", "InOut"});
                }

                if (e.Column == 4)
                {
                    ((XPTable.Editors.ComboBoxCellEditor)e.Editor).Items.Clear();
                    ((ComboBoxCellEditor)e.Editor).Items.AddRange(new object[] { "True", "False" });
                }
            }
        }

        private void iNetFunctionWizard_Load(object sender, System.EventArgs e)
        {
            this.table.BeginUpdate();

            TextColumn Name = new TextColumn("Name", 250);
            ComboBoxColumn Declarer = new ComboBoxColumn("Declarer", 100);
            ComboBoxColumn Datatype = new ComboBoxColumn("Datatype", 180);
            ComboBoxColumn Direction = new ComboBoxColumn("Direction", 80);
            ComboBoxColumn Optional = new ComboBoxColumn("Optional", 80);

            this.table.ColumnModel = new ColumnModel(new XPTable.Models.Column[] { Name, Declarer, Datatype, Direction, Optional });
            this.table.TableModel = new TableModel();
            this.table.TableModel.RowHeight = 21;
            this.table.BeginEditing += new XPTable.Events.CellEditEventHandler(this.table_BeginEditing);
            this.table.EditStartAction = XPTable.Editors.EditStartAction.SingleClick;
            
            this.table.EndUpdate();
            
            this.tblInternalFunctions.BeginUpdate();

            TextColumn InternalName = new TextColumn("Name", 500);
            ImageColumn icon1 = new ImageColumn("", 20);
            ImageColumn icon2 = new ImageColumn("", 20);

            icon1.Alignment = icon2.Alignment = XPTable.Models.ColumnAlignment.Center;
            
            this.tblInternalFunctions.ColumnModel = new ColumnModel(new XPTable.Models.Column[] { InternalName, icon1, icon2 });
            this.tblInternalFunctions.TableModel = new TableModel();
            this.tblInternalFunctions.TableModel.RowHeight = 21;
            this.tblInternalFunctions.BeginEditing += new XPTable.Events.CellEditEventHandler(this.tblInternalFunctions_BeginEditing);
            this.tblInternalFunctions.EditStartAction = XPTable.Editors.EditStartAction.Custom;
            
            this.tblInternalFunctions.EndUpdate();
        }

        private void tblInternalFunctions_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            try
            {
                if (e.Data.GetDataPresent(typeof(System.Windows.Forms.TreeNode)))
                {
                    TreeNode node = e.Data.GetData(typeof(System.Windows.Forms.TreeNode)) as TreeNode;
                    
                    if (node != null)
                    {
                        if (node.Tag is ReflectedFunction && node.Parent.Tag is FunctionFilter)
                        {
                            try
                            {
                                ParentComponent.pbProgress.Visible = true;
                                ParentComponent.pbProgress.PerformStep();
                                ParentComponent.pbProgress.Refresh();
                                
                                FunctionFilter parent = node.Parent.Tag as FunctionFilter;
                                System.Net.NetworkCredential cred = new System.Net.NetworkCredential("<user>", "<password>");
                                WsdlHandler wsdlHandler = new WsdlHandler();
                                string wsdl = wsdlHandler.GetWsdl(parent.Functionname, cred);
                                ParentComponent.pbProgress.PerformStep();
                                ParentComponent.pbProgress.Refresh();
                                ReflectedStructures structs = new ReflectedStructures();
                                Type classType = wsdlHandler.GetSoapServiceClass(wsdl, parent.Functionname);
                                ParentComponent.pbProgress.PerformStep();
                                ParentComponent.pbProgress.Refresh();
                                ReflectedFunctions functions = wsdlHandler.GetMethods(classType, parent.Functionname, (node.Tag as ReflectedFunction).Name, ref structs);
                                ParentComponent.pbProgress.PerformStep();
                                ParentComponent.pbProgress.Refresh();
                                
                                if (functions != null && functions.Count > 0)
                                {
                                    foreach (ReflectedStructure structure in structs)
                                    {
                                        if (ParentModule.Structures[structure.Name] == null)
                                        {
                                            ParentModule.Structures.Add(structure);
                                        }
                                    }
                                    SelectedFunction.ReflectedFunctions.AddRange(functions);
                                    this.ParentComponent.Editor.isDirty = true;
                                    AddInternalFunction((functions[0] as ReflectedFunction));
                                }
                                ParentComponent.pbProgress.PerformStep();
                                ParentComponent.pbProgress.Refresh();
                            }
                            finally
                            {
                                ParentComponent.pbProgress.Visible = false;
                            }
                        }

                        if (node.Tag is ServiceObjectModelExplorer.eTagInformation && (ServiceObjectModelExplorer.eTagInformation)node.Tag == ServiceObjectModelExplorer.eTagInformation.isMethod)
                        {
                            DestinationDetails destDetails = TreeViewHelper.GetTagTypeNode(node, typeof(Helper.DestinationDetails)) as DestinationDetails;
                            
                            if (destDetails != null)
                            {
                                ReflectedFunction functiondef = null;
                                
                                try
                                {
                                    ParentComponent.pbProgress.Visible = true;
                                    ParentComponent.pbProgress.PerformStep();
                                    ParentComponent.pbProgress.Refresh();
                                    ServiceObjectModelServerInformation developerInformation = new ServiceObjectModelComponentRepository().GetComponentRepository();
                                    ParentComponent.pbProgress.PerformStep();
                                    ParentComponent.pbProgress.Refresh();
                                    GenerateMetadata generate = new GenerateMetadata(destDetails, developerInformation.DeveloperInfo.BeautifyNames);
                                    ParentComponent.pbProgress.PerformStep();
                                    ParentComponent.pbProgress.Refresh();
                                    //create the script name
                                    string text = node.Text;
                                    string friendlyName = "";
                                    int start = text.IndexOf("(", 0);
                                    if (start > -1)
                                    {
                                        friendlyName = text.Substring(0, start).Replace("(", "").Replace(")", "").Trim();
                                        text = text.Substring(start).Replace("(", "").Replace(")", "").Trim();
                                    }
                                    ParentComponent.pbProgress.PerformStep();
                                    ParentComponent.pbProgress.Refresh();
                                    functiondef = generate.GenerateFromRfcFunction(text, this.ParentModule.Structures);
                                    functiondef.FriendlyName = TreeViewHelper.BeautifyName(developerInformation.DeveloperInfo.BeautifyNames, friendlyName == "" ? text : friendlyName);
                                    ParentComponent.pbProgress.PerformStep();
                                    ParentComponent.pbProgress.Refresh();
                                }
                                finally
                                {
                                    ParentComponent.pbProgress.Visible = false;
                                }

                                if (functiondef != null)
                                {
                                    this.SelectedFunction.ReflectedFunctions.Add(functiondef);
                                    this.ParentComponent.Editor.isDirty = true;
                                    AddInternalFunction(functiondef);
                                }
                                
                            }
                        }
                        
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void tblInternalFunctions_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            if (ParentModule.PackageType != SupportedPackages.ExternalMessaging && e.Data.GetDataPresent(typeof(System.Windows.Forms.TreeNode)))
            {
                TreeNode node = e.Data.GetData(typeof(System.Windows.Forms.TreeNode)) as TreeNode;
                if (node != null)
                {
                    if (node.Tag is ServiceObjectModelExplorer.eTagInformation && (ServiceObjectModelExplorer.eTagInformation)node.Tag == ServiceObjectModelExplorer.eTagInformation.isMethod)
                    {
                        e.Effect = System.Windows.Forms.DragDropEffects.Copy;
                    }
                    if (node.Tag is ReflectedFunction && node.Parent.Tag is FunctionFilter)
                    {
                        e.Effect = System.Windows.Forms.DragDropEffects.Copy;
                    }
                }
            }
        }

        private void llGoBack_LinkClicked(object sender, System.EventArgs e)
        {
            if (SelectedFunction.ReflectedFunctions.Count == 0 && ((ReflectedFunction)SelectedFunction).Parameters.Count == 0)
            {
                if(MessageBox.Show("There are no parameters and no internal functions. Do you want to delete this function?", Information.MessageBoxHeader, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    this.ParentModule.CustomFunctions.Remove(this.SelectedFunction);
                    this.ParentComponent.Editor.isDirty = true;
                }
            }
            this.ParentComponent.Editor.ShowBusinessComponentInformation();
        }


        private void table_CellPropertyChanged(object sender, XPTable.Events.CellEventArgs e)
        {
            if (e.Cell.Row.Tag is ReflectedParameter)
            {
                ReflectedParameter param = e.Cell.Row.Tag as ReflectedParameter;
                if (param != null)
                {
                    if (e.Column == 0 && param.FriendlyName != e.Cell.Text)
                    {
                        if (TreeViewHelper.ValidateUserInput(e.Cell.Text, true))
                        {
                            this.SelectedFunction.ModifyMappingTable(e.Cell.Text, this.ParentComponent.Editor.GetBusinessComponent(), this.ParentModule, this.SelectedFunction, this.SelectedFunction, param, new OnModifyTransformations(TreeViewHelper.ModifyTransformations));
                            param.FriendlyName = e.Cell.Text;
                            this.ParentComponent.Editor.isDirty = true;
                            
                        }
                        else
                        {
                            e.Cell.Text = param.FriendlyName;
                        }
                    }
                    if (e.Column == 1)
                    {
                        if (e.Cell.Text == "<New>")
                        {
                            e.Cell.Text = Converter.ServiceObjectModelDeclarerToStr(param.TypeDeclarer);
                            llCreateStructure_LinkClicked(null, null);
                            return;
                        }
                        if (param.TypeDeclarer != Converter.StrToServiceObjectModelDeclarer(e.Cell.Text))
                        {
                            param.TypeDeclarer = Converter.StrToServiceObjectModelDeclarer(e.Cell.Text);
                            this.ParentComponent.Editor.isDirty = true;
                            if (param.TypeDeclarer != Types.Simple)
                            {
                                e.Cell.Row.Cells[4].Enabled = false;
                            }
                            else
                            {
                                e.Cell.Row.Cells[4].Enabled = true;
                            }
                        }
                    }


                    if (e.Column == 2)
                    {
                        int type = param.TypeDeclarer == Types.Simple ? Converter.StrToServiceObjectModelType(e.Cell.Text) : 0;
                        string structureident = param.TypeDeclarer != Types.Simple ? e.Cell.Text : "";
                        if (param.Datatype != type || param.StructureIdentifier != structureident)
                        {
                            param.Datatype = type;
                            param.StructureIdentifier = structureident;
                            this.SelectedFunction.ModifyMappingTable(param.FriendlyName, this.ParentComponent.Editor.GetBusinessComponent(), this.ParentModule, this.SelectedFunction, this.SelectedFunction, param, new OnModifyTransformations(TreeViewHelper.ModifyTransformations));
                            this.ParentComponent.Editor.isDirty = true;
                        }
                    }
                    if (e.Column == 3)
                    {
                        if (param.Direction != Converter.StrToServiceObjectModelDirection(e.Cell.Text))
                        {
                            param.Direction = Converter.StrToServiceObjectModelDirection(e.Cell.Text);
                            this.SelectedFunction.ModifyMappingTable(param.FriendlyName, this.ParentComponent.Editor.GetBusinessComponent(), this.ParentModule, this.SelectedFunction, this.SelectedFunction, param, new OnModifyTransformations(TreeViewHelper.ModifyTransformations));
                            this.ParentComponent.Editor.isDirty = true;
                        }
                    }

                    if (e.Column == 4)
                    {
                        if (param.IsOptional != Convert.ToBoolean(e.Cell.Text))
                        {
                            param.IsOptional = Convert.ToBoolean(e.Cell.Text);
                            this.SelectedFunction.ModifyMappingTable(param.FriendlyName, this.ParentComponent.Editor.GetBusinessComponent(), this.ParentModule, this.SelectedFunction, this.SelectedFunction, param, new OnModifyTransformations(TreeViewHelper.ModifyTransformations));
                            this.ParentComponent.Editor.isDirty = true;
                        }
                    }
                }
            }
        }

        private void tbFriendlyName_Validated(object sender, System.EventArgs e)
        {
            if (tbFriendlyName.Text != ((ReflectedFunction)this.SelectedFunction).FriendlyName)
            {
                if (TreeViewHelper.ValidateUserInput(tbFriendlyName.Text, true))
                {
                    this.SelectedFunction.ModifyMappingTable(tbFriendlyName.Text, this.SelectedFunction);
                    ((ReflectedFunction)this.SelectedFunction).FriendlyName = tbFriendlyName.Text;
                    this.ParentComponent.Editor.isDirty = true;
                    
                }
                else
                {
                    tbFriendlyName.Focus();
                }
            }
        }

        private void tbComments_Validated(object sender, System.EventArgs e)
        {
            if (tbComments.Text != ((ReflectedFunction)this.SelectedFunction).Documentation)
            {
                ((ReflectedFunction)this.SelectedFunction).Documentation = tbComments.Text;
                this.ParentComponent.Editor.isDirty = true;
            }
        }

        private void llCreateStructure_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            ParentComponent.ShowCustomStructureWizard(ParentModule, this.SelectedFunction, null);
        }

        private void table_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (sender is XPTable.Models.Table)
            {
                if (e.KeyCode == System.Windows.Forms.Keys.Delete)
                {
                    this.xpLinkedLabelIcon3_LinkClicked(null, null);
                }
                if (e.KeyCode == System.Windows.Forms.Keys.F2)
                {
                    XPTable.Models.Table tableObj = (XPTable.Models.Table)sender;
                    foreach (Row r in tableObj.SelectedItems)
                    {
                        tableObj.EditCell(new XPTable.Models.CellPos(r.Index, 0));
                    }
                }
                
            }
        }

        private void tblInternalFunctions_DoubleClick(object sender, System.EventArgs e)
        {
            this.xpLinkedLabelIcon5_LinkClicked(null, null);
        }

        private void table_SelectionChanged(object sender, XPTable.Events.SelectionEventArgs e)
        {
            if (e.NewSelectedIndicies.Length > 0)
            {
                this.xpLinkedLabelIcon3.Visible = true;
                this.lblExport.Visible = false;
                int selindex = e.NewSelectedIndicies[0];
                ReflectedParameter param = e.TableModel.Rows[selindex].Tag as ReflectedParameter;
                this.llShowStructure.Visible = param.TypeDeclarer != Types.Simple;
                if (param.TypeDeclarer != Types.Simple)
                {
                    ReflectedStructure structure = ParentModule.Structures[param.StructureIdentifier];
                    if (structure != null)
                    {
                        this.lblExport.Visible = structure.IsXML;
                    }
                }
            }
            else
            {
                this.xpLinkedLabelIcon3.Visible = false;
                this.llShowStructure.Visible = false;
                this.lblExport.Visible = false;
            }
        }

        private void llShowStructure_LinkClicked(object sender, System.EventArgs e)
        {
            if (this.table.SelectedIndicies.Length > 0)
            {
                int selindex = this.table.SelectedIndicies[0];
                //get selected parameter
                ReflectedParameter param = table.TableModel.Rows[selindex].Tag as ReflectedParameter;
                if (param != null)
                {
                    ReflectedStructure structure = ParentModule.Structures[param.StructureIdentifier];
                    if (structure != null)
                    { 
                        this.ParentComponent.ShowCustomStructureWizard(ParentModule, this.SelectedFunction, structure);
                    }
                }
                //get related structure
                //open structure form with structure assigned
            }
        }

        private void tblInternalFunctions_CellPropertyChanged(object sender, XPTable.Events.CellEventArgs e)
        {
            if (e.Cell.Row.Tag is ReflectedFunction)
            {
                ReflectedFunction function = e.Cell.Row.Tag as ReflectedFunction;
                if (function != null)
                {
                }
            }
        }

        private void linkLabel2_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            ParentComponent.ShowCustomMappingWizard(ParentModule, SelectedFunction);
        }

        private void tblInternalFunctions_CellClick(object sender, XPTable.Events.CellMouseEventArgs e)
        {
            if (e.Column == 1 || e.Column == 2)
            {
                ReflectedFunction function = e.Cell.Row.Tag as ReflectedFunction;
                if (function != null)
                {
                    int curindex = e.Cell.Row.Index;
                    bool moveup = (e.Column == 1 && curindex > 0);
                    bool movedown = (e.Column == 2 && curindex < e.Cell.Row.TableModel.Rows.Count - 1);
                    if (moveup || movedown)
                    {
                        int newindex = moveup ? curindex - 1 : curindex + 1;
                        tblInternalFunctions.TableModel.Rows.Remove(e.Cell.Row);
                        this.SelectedFunction.ReflectedFunctions.Remove(function);
                        this.SelectedFunction.ReflectedFunctions.Insert(newindex, function);
                        AddInternalFunction(newindex, function);
                        tblInternalFunctions.TableModel.Selections.SelectCells(newindex, 0, newindex, 0);
                    }
                }
            }
        }

        private void llAddCustomFunctionCoding_LinkClicked(object sender, System.EventArgs e)
        {
            ParentComponent.ShowCustomCodeFunctionWizard(this.ParentModule, this.SelectedFunction, null);
        }

        private void xpLinkedLabelIcon1_LinkClicked(object sender, System.EventArgs e)
        {
            linkLabel1_LinkClicked(null, null);
        }

        private void xpLinkedLabelIcon2_LinkClicked(object sender, System.EventArgs e)
        {
            linkLabel2_LinkClicked(null, null);
        }

        private void xpLinkedLabelIcon3_LinkClicked(object sender, System.EventArgs e)
        {
            if (this.table.SelectedIndicies.Length > 0)
            {
                if (MessageBox.Show("Do you really want to remove the selected item?", Information.MessageBoxHeader, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    foreach (Row r in this.table.SelectedItems)
                    {
                        if (r.Tag is ReflectedParameter)
                        {
                            ReflectedParameter param = r.Tag as ReflectedParameter;
                            ((ReflectedFunction)SelectedFunction).Parameters.Remove(param);
                            this.SelectedFunction.ClearUnusedMappings(this.ParentModule);
                        }
                        this.ParentComponent.Editor.isDirty = true;
                    }
                    this.table.TableModel.Rows.RemoveRange(this.table.SelectedItems);
                }
            }
        }

        private void xpLinkedLabelIcon4_LinkClicked(object sender, System.EventArgs e)
        {
            if (this.tblInternalFunctions.SelectedIndicies.Length > 0)
            {
                if (MessageBox.Show("Do you really want to remove the selected item?", Information.MessageBoxHeader, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    foreach (Row r in this.tblInternalFunctions.SelectedItems)
                    {
                        if (r.Tag is ReflectedFunction)
                        {
                            ReflectedFunction function = r.Tag as ReflectedFunction;
                            this.SelectedFunction.ReflectedFunctions.Remove(function);
                            this.SelectedFunction.ClearUnusedMappings(this.ParentModule);
                            this.ParentModule.ClearUnusedStructures();
                        }
                        this.ParentComponent.Editor.isDirty = true;
                    }
                    this.tblInternalFunctions.TableModel.Rows.RemoveRange(this.tblInternalFunctions.SelectedItems);
                }
            }
        }

        private void tblInternalFunctions_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (sender is XPTable.Models.Table)
            {
                if (e.KeyCode == System.Windows.Forms.Keys.Delete)
                {
                    this.xpLinkedLabelIcon4_LinkClicked(null, null);
                }
            }
        }

        private void xpLinkedLabelIcon5_LinkClicked(object sender, System.EventArgs e)
        {
            if (this.tblInternalFunctions.SelectedIndicies.Length == 1)
            {
                foreach (Row r in this.tblInternalFunctions.SelectedItems)
                {
                    if (r.Tag is ReflectedFunction)
                    {
                        ReflectedFunction function = r.Tag as ReflectedFunction;
                        if (function.IsCustomCode)
                        {
                            this.ParentComponent.ShowCustomCodeFunctionWizard(this.ParentModule, this.SelectedFunction, function);
                            return;
                        }
                        else
                        {
                            this.ParentComponent.ShowFunctionWizard(this.ParentModule, function, this.SelectedFunction);
                            return;
                        }
                    }
                }
            }
        }

        private void tblInternalFunctions_SelectionChanged(object sender, XPTable.Events.SelectionEventArgs e)
        {
            this.xpLinkedLabelIcon4.Visible = this.xpLinkedLabelIcon5.Visible= (e.NewSelectedIndicies.Length > 0);
        }

        private void lblExport_LinkClicked(object sender, System.EventArgs e)
        {
            try
            {
                if (this.table.SelectedIndicies.Length > 0)
                {

                    int selindex = this.table.SelectedIndicies[0];
                    //get selected parameter
                    ReflectedParameter param = table.TableModel.Rows[selindex].Tag as ReflectedParameter;
                    if (param != null)
                    {
                        ReflectedStructure structure = ParentModule.Structures[param.StructureIdentifier];
                        if (structure != null)
                        {
                            bool isCollection = param.TypeDeclarer == Types.Collection;
                            XMLStructure xmlstruct = GetStructureSchema(param.FriendlyName, structure, isCollection);
                            
                            WriteSchema(param.FriendlyName, xmlstruct);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #region Export Schema

        private XMLStructure GetStructureSchema(string ParamName, ReflectedStructure structure, bool Collection)
        {


            XmlDocument mydoc = new XmlDocument();
            XmlElement newconnect = mydoc.CreateElement("connect");
            XmlElement newstruct = mydoc.CreateElement(ParamName);
            XmlSchema myschema = new XmlSchema();
            XmlSchemaElement connectdef = new XmlSchemaElement();
            myschema.Items.Add(connectdef);
            connectdef.Name = "connect";
            XmlSchemaElement structdef = new XmlSchemaElement();
            if (Collection == true)
            {
                structdef.MinOccurs = 1;
                structdef.MaxOccursString = "unbounded";
            }
            structdef.Name = ParamName;
            XmlSchemaComplexType connecttype = new XmlSchemaComplexType();
            connectdef.SchemaType = connecttype;
            XmlSchemaComplexType structtype = new XmlSchemaComplexType();
            XmlSchemaSequence structseq = new XmlSchemaSequence();
            structdef.SchemaType = structtype;
            XmlSchemaSequence connseq = new XmlSchemaSequence();
            foreach (ReflectedParameter property in structure.Fields)
            {
                if (property.IsSelected)
                {
                    string type = Converter.ToServiceObjectModelType(property.Datatype, property.Length, property.NumericScale).Datatype.ToString();
                    XmlSchemaElement element = new XmlSchemaElement();
                    structseq.Items.Add(element);
                    element.Name = property.FriendlyName;
                    element.SchemaTypeName = new XmlQualifiedName(GetXsdType(type), "http://www.w3.org/2001/XMLSchema");
                    XmlElement newelem = mydoc.CreateElement(property.Name);
                    newstruct.AppendChild(newelem);
                }

            }
            connseq.Items.Add(structdef);
            if (Collection)
            {
                XmlSchemaAny any = new XmlSchemaAny();
                any.MinOccurs = 0;
                any.MaxOccursString = "unbounded";
                any.Namespace = "##other";
                any.ProcessContents = XmlSchemaContentProcessing.Lax;
                connseq.Items.Add(any);
            }
            structtype.Particle = structseq;
            connecttype.Particle = connseq;
            XmlSchemaSet schemaSet = new XmlSchemaSet();
            schemaSet.Add(myschema);
            schemaSet.Compile();

            XmlSchema compiledSchema = null;

            foreach (XmlSchema schema in schemaSet.Schemas())
            {
                compiledSchema = schema;
            }

            XmlNamespaceManager manager = new XmlNamespaceManager(new NameTable());
            manager.AddNamespace("xs", "http://www.w3.org/2001/XMLSchema");

            newconnect.AppendChild(newstruct);
            mydoc.AppendChild(newconnect);

            XMLStructure retval = new XMLStructure();
            retval.Schema = compiledSchema;
            retval.Document = mydoc;
            mydoc = null;

            return retval;
        }

        private void WriteSchema(string Name, XMLStructure xmlstruc)
        {
            try
            {
                //Write it to a file;
                saveFileDialog1.FileName = Name;
                if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    Stream myStream;
                    if ((myStream = saveFileDialog1.OpenFile()) != null)
                    {
                        XmlTextWriter mytextwriter = new XmlTextWriter(myStream, System.Text.Encoding.UTF8);
                        xmlstruc.Schema.Write(mytextwriter);
                        myStream.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion
        private static string GetXsdType(string nativeType)
        {

            string[] xsdTypes = new string[] {"boolean", "unsignedByte", "dateTime", "decimal", "double", "short", "int", "long", "byte", "float", "string", "unsignedShort", "unsignedInt", "unsignedLong", "anyURI" };

            string[] faultType = { "System.Boolean",
														  "System.Byte",
														  "System.DateTime",
														  "System.Decimal",
														  "System.Double",
														  "System.Int16",
														  "System.Int32",
														  "System.Int64",
														  "System.SByte",
														  "System.Single",
														  "System.String",
														  "System.UInt16",
														  "System.UInt32",
														  "System.UInt64",
														  "System.Uri" };

            for (int i = 0; i < faultType.Length; i++)
            {
                if (nativeType == faultType[i])
                {
                    return xsdTypes[i];
                }
            }
            return "string";
        }

    }
}
