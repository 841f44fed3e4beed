/*
 * Edits one reflected function's metadata inside a larger component editor: its friendly name, its
 * documentation, which parameters are selected, and the fields of any structure a parameter refers
 * to. BindData stores the parent header, module, function and optional custom function, then
 * ShowFunction fills the list. Selecting a structure-typed parameter reveals links that switch the
 * same panel into structure mode through ShowStructure, and the caption's Function Interface link
 * switches it back. The task box header text doubles as the mode flag that the validation handlers
 * test, and each accepted change sets the parent editor's isDirty flag. Update Function re-reads
 * the function from a chosen destination and merges it into the stored parameters, and Export
 * Schema writes an XSD for a structure parameter.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using System.IO;
using System.Text;
using SteepValley.Windows.Forms;
using SourceCode.ServiceObjectModel.Core.Metadata;
using SourceCode.ServiceObjectModel.Core.Runtime;
using SourceCode.ServiceObjectModel.Server.UI.Admin;
using SourceCode.ServiceObjectModel.Core.Security.Client;
using SourceCode.ServiceObjectModel.Server.Repository;
using SourceCode.ServiceObjectModel.Server.Runtime.Service;
using Vsip.ServiceObjectModelComposer.Helper;

namespace Vsip.ServiceObjectModelComposer.Editor.BusinessLayerUI
{
    /// <summary>
    /// Handlers that mark changes reach the editor through ParentComponent, so BindData must run
    /// before the user can interact with the control.
    /// </summary>
    public class iNetFunctionHeader : System.Windows.Forms.UserControl
    {
        private SteepValley.Windows.Forms.XPCaptionPane ctrlModuleCaption;
        private System.Windows.Forms.PictureBox pictureBox1;
        private XPLinkedLabelIcon llShowStructure;
        private SteepValley.Windows.Forms.XPTextBox tbFriendlyName;
        private SteepValley.Windows.Forms.ThemedControls.XPTaskBoxSpecial xpTaskBoxSpecial1;
        private System.ComponentModel.IContainer components;
        private SteepValley.Windows.Forms.XPTextBox tbOriginalName;
        private XPLinkedLabelIcon llGoBack;
        private XPGradientPanel xpGradientPanel1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private SteepValley.Windows.Forms.XPListView xpFunctionInterface;
        private SteepValley.Windows.Forms.XPListView xpStructureInterface;
        private XPLinkedLabelIcon llGoFunctionInterface;
        private XPTextBox tbComments;
        /// <summary>
        /// Owning header; it supplies the Editor whose isDirty flag and business component the
        /// handlers use, and the progress bar the update step drives.
        /// </summary>
        private iNetComponentHeader ParentComponent = null;
        private ReflectedModule ParentModule = null;
        /// <summary>
        /// Function being edited; ShowFunction, the name and comment validators and the update
        /// merge all read and change it in place.
        /// </summary>
        private ReflectedFunction SelectedFunction = null;
        /// <summary>
        /// Structure shown in structure mode; it is set when a structure-typed parameter is
        /// selected or exported, by looking up its StructureIdentifier in ParentModule.Structures.
        /// </summary>
        private ReflectedStructure SelectedStructure = null;
        private XPLinkedLabelIcon lbUpdate;
        private LinkLabel llDeselectAll;
        private LinkLabel llSelectAll;
        private CheckBox chkXML;
        private XPLinkedLabelIcon lblExport;
        private SaveFileDialog saveFileDialog1;
        /// <summary>
        /// May be null; when set, renames are also passed to its mapping table, and Go Back opens
        /// the custom function wizard instead of the component information.
        /// </summary>
        private CustomFunction CustomFunction;

        public iNetFunctionHeader()
        {
            InitializeComponent();
            // Moving these three controls onto the caption strip draws the icon and the navigation
            // links over the caption bar; InitializeComponent must run first so the controls
            // exist.
            pictureBox1.Parent = (Control)ctrlModuleCaption.CaptionControl;
            llGoBack.Parent = ctrlModuleCaption.CaptionControl;
            llGoFunctionInterface.Parent = ctrlModuleCaption.CaptionControl;
        }

        /// <summary>
        /// Die verwendeten Ressourcen bereinigen.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Vom Komponenten-Designer generierter Code
        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(iNetFunctionHeader));
			this.ctrlModuleCaption = new SteepValley.Windows.Forms.XPCaptionPane();
			this.llGoFunctionInterface = new SteepValley.Windows.Forms.XPLinkedLabelIcon();
			this.llGoBack = new SteepValley.Windows.Forms.XPLinkedLabelIcon();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.xpGradientPanel1 = new SteepValley.Windows.Forms.XPGradientPanel();
			this.chkXML = new System.Windows.Forms.CheckBox();
			this.tbComments = new SteepValley.Windows.Forms.XPTextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.tbFriendlyName = new SteepValley.Windows.Forms.XPTextBox();
			this.tbOriginalName = new SteepValley.Windows.Forms.XPTextBox();
			this.xpTaskBoxSpecial1 = new SteepValley.Windows.Forms.ThemedControls.XPTaskBoxSpecial();
			this.lblExport = new SteepValley.Windows.Forms.XPLinkedLabelIcon();
			this.llDeselectAll = new System.Windows.Forms.LinkLabel();
			this.llSelectAll = new System.Windows.Forms.LinkLabel();
			this.lbUpdate = new SteepValley.Windows.Forms.XPLinkedLabelIcon();
			this.xpStructureInterface = new SteepValley.Windows.Forms.XPListView(this.components);
			this.xpFunctionInterface = new SteepValley.Windows.Forms.XPListView(this.components);
			this.llShowStructure = new SteepValley.Windows.Forms.XPLinkedLabelIcon();
			this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			this.ctrlModuleCaption.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.xpGradientPanel1.SuspendLayout();
			this.xpTaskBoxSpecial1.SuspendLayout();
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
			this.ctrlModuleCaption.CaptionControl.Size = new System.Drawing.Size(558, 20);
			this.ctrlModuleCaption.CaptionControl.TabIndex = 0;
			this.ctrlModuleCaption.CaptionText = "";
			this.ctrlModuleCaption.Controls.Add(this.llGoFunctionInterface);
			this.ctrlModuleCaption.Controls.Add(this.llGoBack);
			this.ctrlModuleCaption.Controls.Add(this.pictureBox1);
			this.ctrlModuleCaption.Controls.Add(this.xpGradientPanel1);
			this.ctrlModuleCaption.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ctrlModuleCaption.Location = new System.Drawing.Point(0, 0);
			this.ctrlModuleCaption.Name = "ctrlModuleCaption";
			this.ctrlModuleCaption.Padding = new System.Windows.Forms.Padding(1);
			this.ctrlModuleCaption.Size = new System.Drawing.Size(560, 251);
			this.ctrlModuleCaption.TabIndex = 10;
			// 
			// llGoFunctionInterface
			// 
			this.llGoFunctionInterface.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.llGoFunctionInterface.BackColor = System.Drawing.Color.Transparent;
			this.llGoFunctionInterface.DisabledLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(159)))), ((int)(((byte)(159)))), ((int)(((byte)(0)))));
			this.llGoFunctionInterface.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.llGoFunctionInterface.Icon = ((System.Drawing.Icon)(resources.GetObject("llGoFunctionInterface.Icon")));
			this.llGoFunctionInterface.LinkArea = new System.Windows.Forms.LinkArea(0, 18);
			this.llGoFunctionInterface.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
			this.llGoFunctionInterface.LinkColor = System.Drawing.Color.White;
			this.llGoFunctionInterface.Location = new System.Drawing.Point(427, 3);
			this.llGoFunctionInterface.Name = "llGoFunctionInterface";
			this.llGoFunctionInterface.Size = new System.Drawing.Size(126, 13);
			this.llGoFunctionInterface.TabIndex = 13;
			this.llGoFunctionInterface.Text = "Function Interface";
			this.llGoFunctionInterface.Visible = false;
			this.llGoFunctionInterface.VisitedLinkColor = System.Drawing.Color.White;
			this.llGoFunctionInterface.LinkClicked += new System.EventHandler(this.xpLinkedLabelIcon1_LinkClicked_1);
			// 
			// llGoBack
			// 
			this.llGoBack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.llGoBack.BackColor = System.Drawing.Color.Transparent;
			this.llGoBack.DisabledLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(159)))), ((int)(((byte)(159)))), ((int)(((byte)(0)))));
			this.llGoBack.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.llGoBack.Icon = ((System.Drawing.Icon)(resources.GetObject("llGoBack.Icon")));
			this.llGoBack.LinkArea = new System.Windows.Forms.LinkArea(0, 18);
			this.llGoBack.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
			this.llGoBack.LinkColor = System.Drawing.Color.White;
			this.llGoBack.Location = new System.Drawing.Point(479, 3);
			this.llGoBack.Name = "llGoBack";
			this.llGoBack.Size = new System.Drawing.Size(69, 18);
			this.llGoBack.TabIndex = 9;
			this.llGoBack.Text = "Go Back";
			this.llGoBack.VisitedLinkColor = System.Drawing.Color.White;
			this.llGoBack.LinkClicked += new System.EventHandler(this.xpLinkedLabelIcon1_LinkClicked);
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
			this.xpGradientPanel1.Controls.Add(this.chkXML);
			this.xpGradientPanel1.Controls.Add(this.tbComments);
			this.xpGradientPanel1.Controls.Add(this.label2);
			this.xpGradientPanel1.Controls.Add(this.label1);
			this.xpGradientPanel1.Controls.Add(this.tbFriendlyName);
			this.xpGradientPanel1.Controls.Add(this.tbOriginalName);
			this.xpGradientPanel1.Controls.Add(this.xpTaskBoxSpecial1);
			this.xpGradientPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.xpGradientPanel1.EndColor = System.Drawing.SystemColors.ControlLightLight;
			this.xpGradientPanel1.Location = new System.Drawing.Point(1, 1);
			this.xpGradientPanel1.Name = "xpGradientPanel1";
			this.xpGradientPanel1.Size = new System.Drawing.Size(558, 249);
			this.xpGradientPanel1.StartColor = System.Drawing.SystemColors.ControlDarkDark;
			this.xpGradientPanel1.TabIndex = 12;
			// 
			// chkXML
			// 
			this.chkXML.Location = new System.Drawing.Point(15, 79);
			this.chkXML.Name = "chkXML";
			this.chkXML.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.chkXML.Size = new System.Drawing.Size(108, 17);
			this.chkXML.TabIndex = 17;
			this.chkXML.Text = ":XML Property";
			this.chkXML.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.chkXML.UseVisualStyleBackColor = true;
			this.chkXML.Visible = false;
			this.chkXML.CheckedChanged += new System.EventHandler(this.chkXML_CheckedChanged);
			// 
			// tbComments
			// 
			this.tbComments.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.tbComments.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.tbComments.Location = new System.Drawing.Point(328, 26);
			this.tbComments.Multiline = true;
			this.tbComments.Name = "tbComments";
			this.tbComments.PasswortChar = '\0';
			this.tbComments.Size = new System.Drawing.Size(216, 47);
			this.tbComments.TabIndex = 14;
			this.tbComments.Validated += new SteepValley.Windows.Forms.XPTextBox.ValidatedEventHandler(this.tbComments_Validated);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 56);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(88, 14);
			this.label2.TabIndex = 13;
			this.label2.Text = "Original Name:";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 30);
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
			// tbOriginalName
			// 
			this.tbOriginalName.Enabled = false;
			this.tbOriginalName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.tbOriginalName.Location = new System.Drawing.Point(110, 50);
			this.tbOriginalName.Name = "tbOriginalName";
			this.tbOriginalName.PasswortChar = '\0';
			this.tbOriginalName.Size = new System.Drawing.Size(210, 23);
			this.tbOriginalName.TabIndex = 11;
			// 
			// xpTaskBoxSpecial1
			// 
			this.xpTaskBoxSpecial1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.xpTaskBoxSpecial1.BackColor = System.Drawing.Color.Transparent;
			this.xpTaskBoxSpecial1.Controls.Add(this.lblExport);
			this.xpTaskBoxSpecial1.Controls.Add(this.llDeselectAll);
			this.xpTaskBoxSpecial1.Controls.Add(this.llSelectAll);
			this.xpTaskBoxSpecial1.Controls.Add(this.lbUpdate);
			this.xpTaskBoxSpecial1.Controls.Add(this.xpStructureInterface);
			this.xpTaskBoxSpecial1.Controls.Add(this.xpFunctionInterface);
			this.xpTaskBoxSpecial1.Controls.Add(this.llShowStructure);
			this.xpTaskBoxSpecial1.HeaderText = "Function Interface";
			this.xpTaskBoxSpecial1.Location = new System.Drawing.Point(8, 92);
			this.xpTaskBoxSpecial1.Name = "xpTaskBoxSpecial1";
			this.xpTaskBoxSpecial1.Padding = new System.Windows.Forms.Padding(4, 44, 4, 4);
			this.xpTaskBoxSpecial1.Size = new System.Drawing.Size(544, 149);
			this.xpTaskBoxSpecial1.TabIndex = 8;
			this.xpTaskBoxSpecial1.ThemeFormat.BodyColor = System.Drawing.Color.White;
			this.xpTaskBoxSpecial1.ThemeFormat.BodyFont = new System.Drawing.Font("Tahoma", 8F);
			this.xpTaskBoxSpecial1.ThemeFormat.BodyTextColor = System.Drawing.Color.Black;
			this.xpTaskBoxSpecial1.ThemeFormat.BorderColor = System.Drawing.Color.White;
			this.xpTaskBoxSpecial1.ThemeFormat.ChevronDown = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronDown")));
			this.xpTaskBoxSpecial1.ThemeFormat.ChevronDownHighlight = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronDownHighlight")));
			this.xpTaskBoxSpecial1.ThemeFormat.ChevronUp = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronUp")));
			this.xpTaskBoxSpecial1.ThemeFormat.ChevronUpHighlight = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronUpHighlight")));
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
			this.lblExport.DisabledLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(96)))), ((int)(((byte)(96)))), ((int)(((byte)(96)))));
			this.lblExport.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblExport.Icon = ((System.Drawing.Icon)(resources.GetObject("lblExport.Icon")));
			this.lblExport.LinkArea = new System.Windows.Forms.LinkArea(0, 16);
			this.lblExport.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
			this.lblExport.LinkColor = System.Drawing.Color.Black;
			this.lblExport.Location = new System.Drawing.Point(317, 42);
			this.lblExport.Name = "lblExport";
			this.lblExport.Size = new System.Drawing.Size(107, 19);
			this.lblExport.TabIndex = 20;
			this.lblExport.Text = "Export Schema";
			this.lblExport.Visible = false;
			this.lblExport.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(0)))), ((int)(((byte)(128)))));
			this.lblExport.LinkClicked += new System.EventHandler(this.lblExport_LinkClicked);
			// 
			// llDeselectAll
			// 
			this.llDeselectAll.ActiveLinkColor = System.Drawing.Color.Black;
			this.llDeselectAll.AutoSize = true;
			this.llDeselectAll.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.llDeselectAll.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
			this.llDeselectAll.LinkColor = System.Drawing.Color.Black;
			this.llDeselectAll.Location = new System.Drawing.Point(188, 42);
			this.llDeselectAll.Name = "llDeselectAll";
			this.llDeselectAll.Size = new System.Drawing.Size(52, 15);
			this.llDeselectAll.TabIndex = 19;
			this.llDeselectAll.TabStop = true;
			this.llDeselectAll.Text = "Clear All";
			this.llDeselectAll.VisitedLinkColor = System.Drawing.Color.Black;
			this.llDeselectAll.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llDeselectAll_LinkClicked);
			// 
			// llSelectAll
			// 
			this.llSelectAll.ActiveLinkColor = System.Drawing.Color.Black;
			this.llSelectAll.AutoSize = true;
			this.llSelectAll.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.llSelectAll.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
			this.llSelectAll.LinkColor = System.Drawing.Color.Black;
			this.llSelectAll.Location = new System.Drawing.Point(125, 42);
			this.llSelectAll.Name = "llSelectAll";
			this.llSelectAll.Size = new System.Drawing.Size(57, 15);
			this.llSelectAll.TabIndex = 18;
			this.llSelectAll.TabStop = true;
			this.llSelectAll.Text = "Select All";
			this.llSelectAll.VisitedLinkColor = System.Drawing.Color.Black;
			this.llSelectAll.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llSelectAll_LinkClicked);
			// 
			// lbUpdate
			// 
			this.lbUpdate.BackColor = System.Drawing.Color.Transparent;
			this.lbUpdate.DisabledLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(96)))), ((int)(((byte)(96)))), ((int)(((byte)(96)))));
			this.lbUpdate.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lbUpdate.Icon = ((System.Drawing.Icon)(resources.GetObject("lbUpdate.Icon")));
			this.lbUpdate.LinkArea = new System.Windows.Forms.LinkArea(0, 15);
			this.lbUpdate.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
			this.lbUpdate.LinkColor = System.Drawing.Color.Black;
			this.lbUpdate.Location = new System.Drawing.Point(4, 42);
			this.lbUpdate.Name = "lbUpdate";
			this.lbUpdate.Size = new System.Drawing.Size(115, 15);
			this.lbUpdate.TabIndex = 16;
			this.lbUpdate.Text = "Update Function";
			this.lbUpdate.VisitedLinkColor = System.Drawing.Color.Black;
			this.lbUpdate.LinkClicked += new System.EventHandler(this.xpLinkedLabelIcon1_LinkClicked_2);
			// 
			// xpStructureInterface
			// 
			this.xpStructureInterface.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.xpStructureInterface.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.xpStructureInterface.CheckBoxes = true;
			this.xpStructureInterface.FullRowSelect = true;
			this.xpStructureInterface.LabelEdit = true;
			this.xpStructureInterface.Location = new System.Drawing.Point(4, 61);
			this.xpStructureInterface.Name = "xpStructureInterface";
			this.xpStructureInterface.Size = new System.Drawing.Size(532, 81);
			this.xpStructureInterface.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.xpStructureInterface.TabIndex = 7;
			this.xpStructureInterface.TileColumns = new int[] {
		1};
			this.xpStructureInterface.UseCompatibleStateImageBehavior = false;
			this.xpStructureInterface.Visible = false;
			this.xpStructureInterface.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.xpStructureInterface_AfterLabelEdit);
			this.xpStructureInterface.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.xpStructureInterface_ItemCheck);
			this.xpStructureInterface.KeyDown += new System.Windows.Forms.KeyEventHandler(this.xpStructureInterface_KeyDown);
			// 
			// xpFunctionInterface
			// 
			this.xpFunctionInterface.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.xpFunctionInterface.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.xpFunctionInterface.CheckBoxes = true;
			this.xpFunctionInterface.FullRowSelect = true;
			this.xpFunctionInterface.LabelEdit = true;
			this.xpFunctionInterface.Location = new System.Drawing.Point(4, 61);
			this.xpFunctionInterface.Name = "xpFunctionInterface";
			this.xpFunctionInterface.Size = new System.Drawing.Size(532, 81);
			this.xpFunctionInterface.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.xpFunctionInterface.TabIndex = 6;
			this.xpFunctionInterface.TileColumns = new int[] {
		1};
			this.xpFunctionInterface.UseCompatibleStateImageBehavior = false;
			this.xpFunctionInterface.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.xpFunctionInterface_AfterLabelEdit);
			this.xpFunctionInterface.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.xpFunctionInterface_ItemCheck);
			this.xpFunctionInterface.SelectedIndexChanged += new System.EventHandler(this.xpFunctionInterface_SelectedIndexChanged);
			this.xpFunctionInterface.KeyDown += new System.Windows.Forms.KeyEventHandler(this.xpStructureInterface_KeyDown);
			// 
			// llShowStructure
			// 
			this.llShowStructure.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.llShowStructure.BackColor = System.Drawing.Color.Transparent;
			this.llShowStructure.DisabledLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(159)))), ((int)(((byte)(159)))), ((int)(((byte)(0)))));
			this.llShowStructure.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.llShowStructure.Icon = ((System.Drawing.Icon)(resources.GetObject("llShowStructure.Icon")));
			this.llShowStructure.LinkArea = new System.Windows.Forms.LinkArea(0, 20);
			this.llShowStructure.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
			this.llShowStructure.LinkColor = System.Drawing.Color.Black;
			this.llShowStructure.Location = new System.Drawing.Point(430, 42);
			this.llShowStructure.Name = "llShowStructure";
			this.llShowStructure.Size = new System.Drawing.Size(107, 19);
			this.llShowStructure.TabIndex = 5;
			this.llShowStructure.Text = "Show Structure";
			this.llShowStructure.Visible = false;
			this.llShowStructure.VisitedLinkColor = System.Drawing.Color.Black;
			this.llShowStructure.LinkClicked += new System.EventHandler(this.llShowStructure_LinkClicked);
			// 
			// saveFileDialog1
			// 
			this.saveFileDialog1.Filter = "XML Schema File|*.xsd";
			this.saveFileDialog1.Title = "Export Schema";
			// 
			// iNetFunctionHeader
			// 
			this.Controls.Add(this.ctrlModuleCaption);
			this.Name = "iNetFunctionHeader";
			this.Size = new System.Drawing.Size(560, 251);
			this.ctrlModuleCaption.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.xpGradientPanel1.ResumeLayout(false);
			this.xpTaskBoxSpecial1.ResumeLayout(false);
			this.xpTaskBoxSpecial1.PerformLayout();
			this.ResumeLayout(false);
		}
        #endregion

        /// <summary>
        /// Entry point: stores the context and shows the function view, so it must be called before
        /// the control is used.
        /// </summary>
        public void BindData(iNetComponentHeader Parent, ReflectedModule Module, ReflectedFunction Function, CustomFunction CustomFunction)
        {
            ParentComponent = Parent;
            ParentModule = Module;
            SelectedFunction = Function;
            this.CustomFunction = CustomFunction;
            // The leading spaces keep the caption text clear of the picture box, which sits over
            // the caption's left edge at x 2 with width 21.
            ctrlModuleCaption.CaptionText = "     " + ParentModule.GeneratorInformation.Name;
            ShowFunction();
        }

        /// <summary>
        /// Fills the structure list with one tile per field and hides the update link and comments
        /// box, which apply only to functions; SelectedStructure must already be set.
        /// </summary>
        private void ShowStructure()
        {
            lbUpdate.Visible = false;
            // This header text is the mode flag that tbFriendlyName_Validated and
            // chkXML_CheckedChanged compare against.
            xpTaskBoxSpecial1.HeaderText = "Structure Declaration";
            tbFriendlyName.Text = SelectedStructure.FriendlyName;
            tbOriginalName.Text = SelectedStructure.Name;
            chkXML.Checked = SelectedStructure.IsXML;
            tbComments.Visible = false;
            // Clear drops columns as well as items, which is why the columns are added again below
            // on each call.
            xpStructureInterface.Clear();
            xpStructureInterface.View = ExtendedView.Tile;
            xpStructureInterface.Groups.Clear();
            xpStructureInterface.Items.Clear();
            xpStructureInterface.Clear();
            xpStructureInterface.Columns.Add("Friendly name", 150, HorizontalAlignment.Left);
            xpStructureInterface.Columns.Add("Name", 150, HorizontalAlignment.Left);
            xpStructureInterface.Columns.Add("Type", 80, HorizontalAlignment.Left);
            foreach (ReflectedParameter Parameter in SelectedStructure.Fields)
            {
                // The Type column shows the service object model type that Converter derives from
                // the field's native datatype, length and numeric scale.
                SteepValley.Windows.Forms.XPListViewItem item = new SteepValley.Windows.Forms.XPListViewItem(new string[] { Parameter.FriendlyName, Parameter.Name, Converter.ToServiceObjectModelType(Parameter.Datatype, Parameter.Length, Parameter.NumericScale).Datatype.ToString() }, 0);
                // The Tag links the row back to its parameter; the ItemCheck and AfterLabelEdit
                // handlers recover the parameter from it.
                item.Tag = Parameter;
                item.Checked = Parameter.IsSelected;
                xpStructureInterface.Items.Add(item);
            }
        }

        /// <summary>
        /// Same pattern as ShowStructure for the function's parameters, with the comments box and
        /// update link visible.
        /// </summary>
        private void ShowFunction()
        {
            lbUpdate.Visible = true;
            xpTaskBoxSpecial1.HeaderText = "Function Interface";
            tbFriendlyName.Text = SelectedFunction.FriendlyName;
            tbOriginalName.Text = SelectedFunction.Name;
            tbComments.Visible = true;
            tbComments.Text = SelectedFunction.Documentation;
            xpFunctionInterface.Clear();
            xpFunctionInterface.View = ExtendedView.Tile;
            xpFunctionInterface.Groups.Clear();
            xpFunctionInterface.Items.Clear();
            xpFunctionInterface.Clear();
            xpFunctionInterface.Columns.Add("Friendly name", 150, HorizontalAlignment.Left);
            xpFunctionInterface.Columns.Add("Name", 150, HorizontalAlignment.Left);
            xpFunctionInterface.Columns.Add("Description", 200, HorizontalAlignment.Left);
            xpFunctionInterface.Columns.Add("Type", 80, HorizontalAlignment.Left);
            xpFunctionInterface.Columns.Add("Direction", 50, HorizontalAlignment.Left);
            xpFunctionInterface.Columns.Add("Optional", 50, HorizontalAlignment.Left);
            foreach (ReflectedParameter Parameter in SelectedFunction.Parameters)
            {
                // For structure-typed parameters the Type column shows the structure identifier
                // instead of a converted datatype; that identifier is what SelectedIndexChanged
                // later looks up.
                SteepValley.Windows.Forms.XPListViewItem item = new SteepValley.Windows.Forms.XPListViewItem(new string[] { Parameter.FriendlyName,
                                                                                                      Parameter.Name,
                                                                                                      Parameter.Documentation,
                                                                                                      Parameter.StructureIdentifier == null ? Converter.ToServiceObjectModelType(Parameter.Datatype, Parameter.Length, Parameter.NumericScale).Datatype.ToString() : Parameter.StructureIdentifier,
                                                                                                      Parameter.Direction.ToString(),
                                                                                                      Parameter.IsOptional.ToString()}, 0);
                item.Tag = Parameter;
                item.Checked = Parameter.IsSelected;
                xpFunctionInterface.Items.Add(item);
            }
        }

        /// <summary>
        /// Switches to structure mode: hides the function list and its structure and export links,
        /// then shows the structure list, the XML box and the Function Interface link.
        /// </summary>
        private void llShowStructure_LinkClicked(object sender, System.EventArgs e)
        {
            if (llShowStructure.Text == "Show Structure")
            {
                llShowStructure.Visible = false;
                lblExport.Visible = false;
                xpFunctionInterface.Visible = false;
                xpStructureInterface.Visible = true;
                // Go Back moves left by the Function Interface link's width plus a 10-pixel gap so
                // both links fit; with Go Back at 479 and width 126 it lands at 479 - 126 - 10 =
                // 343.
                llGoBack.Left = llGoBack.Left - llGoFunctionInterface.Width - 10;
                llGoFunctionInterface.Visible = true;
                chkXML.Visible = true;
                ShowStructure();
            }
        }

        /// <summary>
        /// Go Back leaves this view: with a custom function it reopens that function's wizard for
        /// the module, otherwise the editor shows the business component information.
        /// </summary>
        private void xpLinkedLabelIcon1_LinkClicked(object sender, System.EventArgs e)
        {
            if (CustomFunction != null)
            {
                ParentComponent.ShowCustomFunctionWizard(ParentModule, CustomFunction);
            }
            else
            {
                ParentComponent.Editor.ShowBusinessComponentInformation();
            }
        }

        /// <summary>
        /// The header text decides whether the typed name belongs to the function or to the
        /// structure; a name rejected by ValidateUserInput puts focus back in the box and leaves
        /// the model unchanged.
        /// </summary>
        private void tbFriendlyName_Validated(object sender, System.EventArgs e)
        {
            if (xpTaskBoxSpecial1.HeaderText == "Function Interface" && tbFriendlyName.Text != SelectedFunction.FriendlyName)
            {
                if (TreeViewHelper.ValidateUserInput(tbFriendlyName.Text, true))
                {
                    if (CustomFunction != null)
                    {
                        // Called while SelectedFunction still carries its old friendly name,
                        // together with the new one.
                        CustomFunction.ModifyMappingTable(tbFriendlyName.Text, SelectedFunction);
                    }
                    SelectedFunction.FriendlyName = tbFriendlyName.Text;
                    ParentComponent.Editor.isDirty = true;
                }
                else
                {
                    tbFriendlyName.Focus();
                }
            }
            // Separate from the first check, but the header holds one value at a time, so at most
            // one branch runs.
            if (xpTaskBoxSpecial1.HeaderText == "Structure Declaration" && tbFriendlyName.Text != SelectedStructure.FriendlyName)
            {
                if (TreeViewHelper.ValidateUserInput(tbFriendlyName.Text, true))
                {
                    SelectedStructure.FriendlyName = tbFriendlyName.Text;
                    ParentComponent.Editor.isDirty = true;
                }
                else
                {
                    tbFriendlyName.Focus();
                }
            }
        }

        /// <summary>
        /// A null label means the user cancelled the edit; a blank or whitespace label is also
        /// cancelled. Names are compared and stored trimmed, so " Qty " becomes "Qty".
        /// </summary>
        private void xpFunctionInterface_AfterLabelEdit(object sender, System.Windows.Forms.LabelEditEventArgs e)
        {
            e.CancelEdit = e.Label == null || e.Label.Trim() == "";
            if (e.CancelEdit)
                return;
            ReflectedParameter Parameter = xpFunctionInterface.Items[e.Item].Tag as ReflectedParameter;
            if (Parameter != null && Parameter.FriendlyName != e.Label.Trim())
            {
                if (TreeViewHelper.ValidateUserInput(e.Label.Trim(), true))
                {
                    if (CustomFunction != null)
                    {
                        // The longer overload gets the business component, module, custom
                        // function, function, parameter and TreeViewHelper.ModifyTransformations,
                        // and runs before the parameter's FriendlyName changes.
                        CustomFunction.ModifyMappingTable(e.Label.Trim(), ParentComponent.Editor.GetBusinessComponent(), ParentModule, CustomFunction, SelectedFunction, Parameter, TreeViewHelper.ModifyTransformations);
                    }
                    Parameter.FriendlyName = e.Label.Trim();
                    ParentComponent.Editor.isDirty = true;
                }
            }
        }

        /// <summary>
        /// Only optional parameters can be unchecked; for a required one NewValue is forced back to
        /// Checked, so clicking its box has no effect.
        /// </summary>
        private void xpFunctionInterface_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
        {
            ReflectedParameter Parameter = xpFunctionInterface.Items[e.Index].Tag as ReflectedParameter;
            if (Parameter != null)
            {
                if (Parameter.IsOptional)
                {
                    bool Selected = e.NewValue == CheckState.Checked;
                    // The editor is marked dirty only on a real change, so re-checking an already
                    // selected parameter leaves isDirty alone.
                    if (Parameter.IsSelected != Selected)
                    {
                        Parameter.IsSelected = Selected;
                        ParentComponent.Editor.isDirty = true;
                    }
                }
                else
                {
                    e.NewValue = CheckState.Checked;
                }
            }
        }

        /// <summary>
        /// Both links are hidden first and shown again only when the first selected row is
        /// structure-typed and its identifier resolves in the module; Export also needs the
        /// structure marked as XML.
        /// </summary>
        private void xpFunctionInterface_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            llShowStructure.Visible = false;
            lblExport.Visible = false;
            if (xpFunctionInterface.SelectedIndices.Count > 0)
            {
                ReflectedParameter Parameter = xpFunctionInterface.SelectedItems[0].Tag as ReflectedParameter;
                if (Parameter != null && Parameter.StructureIdentifier != null)
                {
                    SelectedStructure = ParentModule.Structures[Parameter.StructureIdentifier];
                    llShowStructure.Visible = SelectedStructure != null;
                    lblExport.Visible = SelectedStructure != null && SelectedStructure.IsXML;
                }
            }
        }

        /// <summary>
        /// Unlike the function list, structure fields have no required rule, so any field can be
        /// toggled.
        /// </summary>
        private void xpStructureInterface_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
        {
            ReflectedParameter Parameter = xpStructureInterface.Items[e.Index].Tag as ReflectedParameter;
            if (Parameter != null)
            {
                bool Selected = e.NewValue == CheckState.Checked;
                if (Parameter.IsSelected != Selected)
                {
                    Parameter.IsSelected = Selected;
                    ParentComponent.Editor.isDirty = true;
                }
            }
        }

        /// <summary>
        /// Same flow as the function rename, but the mapping table receives SelectedStructure in
        /// place of the function.
        /// </summary>
        private void xpStructureInterface_AfterLabelEdit(object sender, System.Windows.Forms.LabelEditEventArgs e)
        {
            e.CancelEdit = e.Label == null || e.Label.Trim() == "";
            if (e.CancelEdit)
                return;
            ReflectedParameter Parameter = xpStructureInterface.Items[e.Item].Tag as ReflectedParameter;
            if (Parameter != null && Parameter.FriendlyName != e.Label.Trim())
            {
                if (TreeViewHelper.ValidateUserInput(e.Label.Trim(), true))
                {
                    if (CustomFunction != null)
                    {
                        CustomFunction.ModifyMappingTable(e.Label.Trim(), ParentComponent.Editor.GetBusinessComponent(), ParentModule, CustomFunction, SelectedStructure, Parameter, TreeViewHelper.ModifyTransformations);
                    }
                    Parameter.FriendlyName = e.Label.Trim();
                    ParentComponent.Editor.isDirty = true;
                }
            }
        }

        /// <summary>
        /// Restores function mode. Go Back is placed against the control's right edge; with width
        /// 560 and link width 69 that is 560 - 69 - 10 = 481.
        /// </summary>
        private void xpLinkedLabelIcon1_LinkClicked_1(object sender, System.EventArgs e)
        {
            llShowStructure.Text = "Show Structure";
            xpFunctionInterface.Visible = true;
            xpStructureInterface.Visible = false;
            llShowStructure.Visible = false;
            llGoBack.Left = this.Width - llGoBack.Width - 10;
            llGoFunctionInterface.Visible = false;
            chkXML.Visible = false;
            ShowFunction();
        }

        /// <summary>
        /// Comments apply only in function mode; the box is hidden in structure mode.
        /// </summary>
        private void tbComments_Validated(object sender, System.EventArgs e)
        {
            if (xpTaskBoxSpecial1.HeaderText == "Function Interface" && tbComments.Text != SelectedFunction.Documentation)
            {
                SelectedFunction.Documentation = tbComments.Text;
                ParentComponent.Editor.isDirty = true;
            }
        }

        /// <summary>
        /// Reached through xpLinkedLabelIcon1_LinkClicked_2, which passes nulls; the arguments are
        /// not read. On OK, the chosen destination's settings are copied into a DestinationDetails
        /// for GenerateMetadata.
        /// </summary>
        private void lbUpdate_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                frmLoginToDestination login = new frmLoginToDestination();
                login.LoadDestinations(null, 0);
                if (login.ShowDialog() == DialogResult.OK)
                {
                    DestinationDetails destinationDetails = new DestinationDetails();
                    destinationDetails.SqlId = login.DestinationDetails.DestinationId;
                    destinationDetails.Username = login.DestinationDetails.Username;
                    destinationDetails.Password = login.DestinationDetails.Password;
                    destinationDetails.Language = login.DestinationDetails.Language;
                    destinationDetails.WithoutUserCredentials = login.DestinationDetails.WithoutUserCredentials;
                    ReflectedFunction NewSelectedFunction = null;
                    try
                    {
                        // The progress bar steps after each stage; the finally block hides it even
                        // if a stage throws, and the outer catch reports the failure.
                        ParentComponent.pbProgress.Visible = true;

                        ParentComponent.pbProgress.PerformStep();
                        ParentComponent.pbProgress.Refresh();

                        // The repository is loaded from cache; its BeautifyNames setting is passed
                        // on to GenerateMetadata.
                        SourceCode.ServiceObjectModel.Server.Repository.Information.ServiceObjectModelServerInformation Repository = (new ServiceObjectModelComponentRepository()).GetComponentRepository(false, null, RepositoryLoadTypes.Cache);

                        ParentComponent.pbProgress.PerformStep();
                        ParentComponent.pbProgress.Refresh();

                        GenerateMetadata GM = new GenerateMetadata(destinationDetails, Repository.DeveloperInfo.BeautifyNames);

                        ParentComponent.pbProgress.PerformStep();
                        ParentComponent.pbProgress.Refresh();

                        // Regenerates the function by its original name against the module's
                        // existing structures.
                        NewSelectedFunction = GM.GenerateFromRfcFunction(SelectedFunction.Name, ParentModule.Structures);

                        ParentComponent.pbProgress.PerformStep();
                        ParentComponent.pbProgress.Refresh();

                        // If nothing is returned, no merge happens and isDirty stays as it was,
                        // but ShowFunction still refreshes the list.
                        if (NewSelectedFunction != null)
                        {
                            // First pass: each new parameter is inserted at index i, its position
                            // in the new list, unless one with the same name exists, which then
                            // gets the new definition while keeping its friendly name and
                            // documentation. Old [A,B] with new [A,C,B]: A updated, C inserted at
                            // 1, B updated.
                            int i = 0;
                            foreach (ReflectedParameter p in NewSelectedFunction.Parameters)
                            {
                                ReflectedParameter Exists = SelectedFunction.Parameters[p.Name];
                                if (Exists == null)
                                {
                                    SelectedFunction.Parameters.Insert(i, p);
                                }
                                else
                                {
                                    Exists.Datatype = p.Datatype;
                                    Exists.Defaultvalue = p.Defaultvalue;
                                    Exists.Direction = p.Direction;
                                    Exists.IsOptional = p.IsOptional;
                                    // The old selection survives only for optional parameters; one
                                    // that is now required is forced to selected.
                                    Exists.IsSelected = p.IsOptional ? Exists.IsSelected : true;
                                    Exists.Length = p.Length;
                                    Exists.NumericScale = p.NumericScale;
                                    Exists.Precision = p.Precision;
                                    Exists.StructureIdentifier = p.StructureIdentifier;
                                    Exists.TypeDeclarer = p.TypeDeclarer;
                                }
                                i++;
                            }
                            // Second pass removes old parameters the new function lacks; i--
                            // cancels the following i++ so the element shifted into slot i is
                            // checked. Old [A,X,C]: X is removed at 1, i returns to 1 and C is
                            // checked.
                            i = 0;
                            while (i < SelectedFunction.Parameters.Count)
                            {
                                // Entries that are not ReflectedParameter are skipped and kept.
                                ReflectedParameter p = SelectedFunction.Parameters[i] as ReflectedParameter;
                                if (p != null)
                                {
                                    ReflectedParameter Exists = NewSelectedFunction.Parameters[p.Name];
                                    if (Exists == null)
                                    {
                                        SelectedFunction.Parameters.Remove(p);
                                        i--;
                                    }
                                }
                                i++;
                            }

                            ParentComponent.pbProgress.PerformStep();
                            ParentComponent.pbProgress.Refresh();

                            // Runs only after both passes, so the module sees the final parameter
                            // set.
                            ParentModule.ClearUnusedStructures();

                            ParentComponent.Editor.isDirty = true;
                        }

                        ShowFunction();
                    }
                    finally
                    {
                        ParentComponent.pbProgress.Visible = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure from the dialog, the repository or the merge ends here with its
                // message.
                MessageBox.Show(string.Format("The function could not be updated.\n{0}", ex.Message), Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void xpLinkedLabelIcon1_LinkClicked_2(object sender, System.EventArgs e)
        {
            lbUpdate_LinkClicked(null, null);
        }

        /// <summary>
        /// Shared by both lists: F2 starts label editing on the selected rows, then Select gives
        /// the list focus.
        /// </summary>
        private void xpStructureInterface_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            XPListView l = sender as XPListView;
            if (l != null)
            {
                if (e.KeyCode == Keys.F2)
                {
                    foreach (ListViewItem item in l.Items)
                    {
                        if (item.Selected)
                            item.BeginEdit();
                    }
                    l.Select();
                }
            }
        }
        /// <summary>
        /// Acts only on the visible list. Setting Checked raises ItemCheck for each row, so
        /// required function parameters stay checked on Clear All, and the model and dirty flag are
        /// updated through those handlers.
        /// </summary>
        private void SetSelection(bool Selected)
        {
            if (xpStructureInterface.Visible)
            {
                foreach (ListViewItem item in xpStructureInterface.Items)
                {
                    item.Checked = Selected;
                }
            }
            if (xpFunctionInterface.Visible)
            {
                foreach (ListViewItem item in xpFunctionInterface.Items)
                {
                    item.Checked = Selected;
                }
            }
        }
        private void llSelectAll_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            SetSelection(true);
        }

        private void llDeselectAll_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            SetSelection(false);
        }

        /// <summary>
        /// Writes through only in structure mode; in function mode the box is hidden.
        /// </summary>
        private void chkXML_CheckedChanged(object sender, System.EventArgs e)
        {
            if (xpTaskBoxSpecial1.HeaderText == "Structure Declaration")
            {
                SelectedStructure.IsXML = chkXML.Checked;
                ParentComponent.Editor.isDirty = true;
            }
        }

        /// <summary>
        /// Looks the structure up again from the selected row, builds its schema and offers to save
        /// it; any exception is shown in a message box.
        /// </summary>
        private void lblExport_LinkClicked(object sender, System.EventArgs e)
        {
            try
            {
                if (xpFunctionInterface.SelectedIndices.Count > 0)
                {
                    ReflectedParameter Parameter = xpFunctionInterface.SelectedItems[0].Tag as ReflectedParameter;
                    if (Parameter != null && Parameter.StructureIdentifier != null)
                    {
                        // A parameter declared as a collection makes the schema element
                        // repeatable.
                        bool Collection = Parameter.TypeDeclarer == Types.Collection;
                        SelectedStructure = ParentModule.Structures[Parameter.StructureIdentifier];

                        XMLStructure xmlstruc = new XMLStructure();
                        xmlstruc = GetStructureSchema(Parameter.FriendlyName, SelectedStructure, Collection);
                        WriteSchema(Parameter.FriendlyName, xmlstruc);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Builds an XSD where a "connect" element holds a sequence with one element named
        /// ParamName. That element's own sequence lists each selected field by friendly name with
        /// its XSD type. A matching sample document uses the fields' original names. Fields City
        /// (String) and Zip (Int32) give City as xs:string and Zip as xs:int.
        /// </summary>
        private XMLStructure GetStructureSchema(String ParamName, ReflectedStructure structure, bool Collection)
        {
            XmlDocument document = new XmlDocument();
            XmlElement root = document.CreateElement("connect");
            XmlElement rootStructure = document.CreateElement(ParamName);

            XmlSchema SubSchema = new XmlSchema();
            System.Xml.Schema.XmlSchemaElement ConnectElement = new XmlSchemaElement();
            SubSchema.Items.Add(ConnectElement);
            ConnectElement.Name = "connect";

            XmlSchemaElement root1 = new XmlSchemaElement();
            // For a collection the element may repeat: at least once, with no upper limit.
            if (Collection)
            {
                root1.MinOccurs = 1;
                root1.MaxOccursString = "unbounded";
            }
            root1.Name = ParamName;
            XmlSchemaComplexType complex = new XmlSchemaComplexType();
            ConnectElement.SchemaType = complex;
            XmlSchemaComplexType element1 = new XmlSchemaComplexType();
            XmlSchemaSequence complexSeq = new XmlSchemaSequence();
            root1.SchemaType = element1;
            XmlSchemaSequence sequence1 = new XmlSchemaSequence();
            foreach (ReflectedParameter parameter in structure.Fields)
            {
                // Unselected fields appear in neither the schema nor the sample document.
                if (parameter.IsSelected)
                {
                    string type = Converter.ToServiceObjectModelType(parameter.Datatype, parameter.Length, parameter.NumericScale).Datatype.ToString();
                    XmlSchemaElement element2 = new XmlSchemaElement();
                    complexSeq.Items.Add(element2);
                    element2.Name = parameter.FriendlyName;
                    // Qualifying the name with the XML Schema namespace makes it refer to the
                    // built-in type, such as xs:int.
                    element2.SchemaTypeName = new XmlQualifiedName(GetXsdType(type), "http://www.w3.org/2001/XMLSchema");

                    XmlElement xmlfield = document.CreateElement(parameter.Name);
                    rootStructure.AppendChild(xmlfield);
                }
            }
            sequence1.Items.Add(root1);

            // Collections also allow, after the repeated element, any number of elements from
            // other namespaces, validated only if their schema is known.
            if (Collection)
            {
                XmlSchemaAny any = new XmlSchemaAny();
                any.MinOccurs = 0;
                any.MaxOccursString = "unbounded";
                any.Namespace = "##other";
                any.ProcessContents = XmlSchemaContentProcessing.Lax;
                sequence1.Items.Add(any);
            }
            element1.Particle = complexSeq;
            complex.Particle = sequence1;

            //Compile Documents
            System.Xml.Schema.XmlSchemaSet schemaSet = new System.Xml.Schema.XmlSchemaSet();
            // Compiling checks the assembled schema; an error thrown here reaches
            // lblExport_LinkClicked's catch.
            schemaSet.Add(SubSchema);
            schemaSet.Compile();
            XmlSchema rootSchema = null;

            //Get the root schema
            foreach (XmlSchema schema in schemaSet.Schemas())
                rootSchema = schema;

            XmlNameTable table = new NameTable();
            XmlNamespaceManager manager = new XmlNamespaceManager(table);
            manager.AddNamespace("xs", "http://www.w3.org/2001/XMLSchema");

            // The sample document is completed only after all fields have been appended.
            root.AppendChild(rootStructure);
            document.AppendChild(root);
            XMLStructure xmlstruc = new XMLStructure();
            xmlstruc.Schema = rootSchema;
            xmlstruc.Document = document;
            document = null;
            return xmlstruc;
        }

        /// <summary>
        /// The save dialog suggests the parameter's friendly name and filters on .xsd; only the
        /// Schema part of xmlstruc is written, as UTF-8.
        /// </summary>
        private void WriteSchema(string Name, XMLStructure xmlstruc)
        {
            try
            {
                saveFileDialog1.FileName = Name;
                if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    Stream s;
                    // No file is written if OpenFile returns null.
                    if ((s = saveFileDialog1.OpenFile()) != null)
                    {
                        XmlTextWriter w = new XmlTextWriter(s, Encoding.UTF8);
                        xmlstruc.Schema.Write(w);
                        s.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #region Type Mapper
        /// <summary>
        /// Maps a .NET type name to an XSD built-in type through two arrays matched by index:
        /// "System.Int32" sits at index 6, so it returns "int".
        /// </summary>
        private static string GetXsdType(string nativeType)
        {
            string[] xsdTypes = new string[15] {
                "boolean",
                "unsignedByte",
                "dateTime",
                "decimal",
                "double",
                "short",
                "int",
                "long",
                "byte",
                "float",
                "string",
                "unsignedShort",
                "unsignedInt",
                "unsignedLong",
                "anyURI"};
            string[] dotNetTypes = new string[15] {
                "System.Boolean",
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
                "System.Uri"};
            // Matching is exact and case-sensitive on the full type name.
            for (int i = 0; i < dotNetTypes.Length; i++)
            {
                if (nativeType == dotNetTypes[i]) return xsdTypes[i];
            }
            // Any unmatched name falls back to index 10, "string".
            return xsdTypes[10];
        }
        #endregion 
    }
}
