/*
 * Edits one structure of a reflected module: its name, documentation, XML flag and fields, with
 * the fields shown in an XPTable grid. BindData stores the parent header, module, function and
 * structure in fields. ShowStructure then creates and registers a new custom structure if none was
 * passed, fills the text boxes, and adds one grid row per field, with each row's Tag holding its
 * ReflectedParameter. Edits in the grid, the text boxes and the links write straight into those
 * model objects and set the editor's isDirty flag; field renames and type changes also pass
 * through SelectedFunction.ModifyMappingTable. Two panels share panelRoot, one for editing and one
 * for copying checked fields from another structure of the module. The Load handler replaces
 * table.TableModel, so grid rows added before Load runs do not survive it.
 */
namespace Vsip.ServiceObjectModelComposer.Editor.BusinessLayerUI
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Drawing;
  using System.Reflection;
  using System.Resources;
  using System.Windows.Forms;

  using Microsoft.VisualStudio.Shell.Interop;    

  using XPTable.Editors;
  using XPTable.Models;

  using SourceCode.ServiceObjectModel.Core;
  using SourceCode.ServiceObjectModel.Core.Metadata;
  using SourceCode.ServiceObjectModel.Core.Runtime;
  using SourceCode.ServiceObjectModel.Server.Runtime.Service;

  using SteepValley.Windows.Forms;

  using TreeViewHelper = Vsip.ServiceObjectModelComposer.Helper.TreeViewHelper;

  /// <summary>
  /// Editor page for the fields of a structure.
  /// </summary>
  public class iNetStructureWizard : UserControl
  {
    /// <summary>
    /// Confirmation text shown by linkLabel2_LinkClicked before the whole structure is removed from
    /// the module.
    /// </summary>
    private const string MESSAGEBOX_TEXT = "Do you really want to delete this structure?";

    #region Member Variables

    private IContainer components;

    private Label label2;
    private Label label1;

    private XPCaptionPane ctrlModuleCaption;
    private XPGradientPanel xpGradientPanel1;
    private XPTextBox xpTextBox1;
    private XPTextBox tbComments;
    private XPTextBox tbFriendlyName;

    private XPTaskBoxSpecial xpTaskBoxSpecial1;
    private XPTaskBoxSpecial xpTaskBoxSpecial2;

    private XPLinkedLabelIcon lbCopy;
    private XPLinkedLabelIcon xpLinkedLabelIcon4;
    private XPLinkedLabelIcon xpLinkedLabelIcon1;
    private XPLinkedLabelIcon lbCopyFromTemplate;
    private XPLinkedLabelIcon linkLabel1;
    private XPLinkedLabelIcon llGoFunctionInterface;

    private LinkLabel llDeselectAll;
    private LinkLabel llSelectAll;

    private Table table;
    private PictureBox pictureBox1;
    private Panel panelCustomStructure;
    private Panel panelTemplateStructure;

    private XPListView xpStructureInterface;

    private ComboBox ddlTemplates;
    private Panel panelRoot;
    private CheckBox chkXML;
    private XPLinkedLabelIcon linkLabel2;
    private SaveFileDialog saveFileDialog1;

    /// <summary>
    /// Context set by BindData and read by every handler below; none of these four are null-checked
    /// after binding, so handlers assume BindData has run.
    /// </summary>
    private iNetComponentHeader ParentComponent;
    private ReflectedModule ParentModule;
    private CustomFunction SelectedFunction;
    private SourceCode.ServiceObjectModel.Core.Metadata.ReflectedStructure SelectedStructure;

    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="iNetStructureWizard"/> class.
    /// </summary>
    public iNetStructureWizard()
    {
      InitializeComponent();

      // Re-parents the icon and the Go Back link onto the caption bar so they sit on top of it
      // rather than on the pane body.
      pictureBox1.Parent = ctrlModuleCaption.CaptionControl;
      llGoFunctionInterface.Parent = ctrlModuleCaption.CaptionControl;

      // Both panels fill panelRoot and only one is visible at a time; toggling Visible is how the
      // control switches between editing fields and copying them from a template.
      panelCustomStructure.Visible = true;
      panelCustomStructure.Dock = DockStyle.Fill;

      panelTemplateStructure.Visible = false;
      panelTemplateStructure.Dock = DockStyle.Fill;
    }

    /// <summary>
    /// Releases unmanaged and - optionally - managed resources
    /// </summary>
    /// <param name="disposing"><b>true</b> to release both managed and unmanaged resources; <b>false</b> to release only unmanaged resources.</param>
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
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(iNetStructureWizard));
      this.llGoFunctionInterface = new SteepValley.Windows.Forms.XPLinkedLabelIcon();
      this.pictureBox1 = new System.Windows.Forms.PictureBox();
      this.xpGradientPanel1 = new SteepValley.Windows.Forms.XPGradientPanel();
      this.panelRoot = new System.Windows.Forms.Panel();
      this.panelTemplateStructure = new System.Windows.Forms.Panel();
      this.ddlTemplates = new System.Windows.Forms.ComboBox();
      this.label2 = new System.Windows.Forms.Label();
      this.xpTextBox1 = new SteepValley.Windows.Forms.XPTextBox();
      this.xpTaskBoxSpecial2 = new SteepValley.Windows.Forms.ThemedControls.XPTaskBoxSpecial();
      this.llDeselectAll = new System.Windows.Forms.LinkLabel();
      this.llSelectAll = new System.Windows.Forms.LinkLabel();
      this.xpLinkedLabelIcon4 = new SteepValley.Windows.Forms.XPLinkedLabelIcon();
      this.lbCopy = new SteepValley.Windows.Forms.XPLinkedLabelIcon();
      this.xpStructureInterface = new SteepValley.Windows.Forms.XPListView(this.components);
      this.panelCustomStructure = new System.Windows.Forms.Panel();
      this.chkXML = new System.Windows.Forms.CheckBox();
      this.linkLabel2 = new SteepValley.Windows.Forms.XPLinkedLabelIcon();
      this.xpTaskBoxSpecial1 = new SteepValley.Windows.Forms.ThemedControls.XPTaskBoxSpecial();
      this.xpLinkedLabelIcon1 = new SteepValley.Windows.Forms.XPLinkedLabelIcon();
      this.lbCopyFromTemplate = new SteepValley.Windows.Forms.XPLinkedLabelIcon();
      this.linkLabel1 = new SteepValley.Windows.Forms.XPLinkedLabelIcon();
      this.table = new XPTable.Models.Table();
      this.tbFriendlyName = new SteepValley.Windows.Forms.XPTextBox();
      this.label1 = new System.Windows.Forms.Label();
      this.tbComments = new SteepValley.Windows.Forms.XPTextBox();
      this.ctrlModuleCaption = new SteepValley.Windows.Forms.XPCaptionPane();
      this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
      this.xpGradientPanel1.SuspendLayout();
      this.panelRoot.SuspendLayout();
      this.panelTemplateStructure.SuspendLayout();
      this.xpTaskBoxSpecial2.SuspendLayout();
      this.panelCustomStructure.SuspendLayout();
      this.xpTaskBoxSpecial1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.table)).BeginInit();
      this.ctrlModuleCaption.SuspendLayout();
      this.SuspendLayout();
      // 
      // llGoFunctionInterface
      // 
      this.llGoFunctionInterface.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.llGoFunctionInterface.BackColor = System.Drawing.Color.Transparent;
      this.llGoFunctionInterface.DisabledLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(159)))), ((int)(((byte)(159)))), ((int)(((byte)(0)))));
      this.llGoFunctionInterface.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
      this.llGoFunctionInterface.Icon = ((System.Drawing.Icon)(resources.GetObject("llGoFunctionInterface.Icon")));
      this.llGoFunctionInterface.LinkArea = new System.Windows.Forms.LinkArea(0, 18);
      this.llGoFunctionInterface.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
      this.llGoFunctionInterface.LinkColor = System.Drawing.Color.White;
      this.llGoFunctionInterface.Location = new System.Drawing.Point(448, 3);
      this.llGoFunctionInterface.Name = "llGoFunctionInterface";
      this.llGoFunctionInterface.Size = new System.Drawing.Size(69, 18);
      this.llGoFunctionInterface.TabIndex = 13;
      this.llGoFunctionInterface.Text = "Go Back";
      this.llGoFunctionInterface.VisitedLinkColor = System.Drawing.Color.White;
      this.llGoFunctionInterface.LinkClicked += new System.EventHandler(this.llGoFunctionInterface_LinkClicked);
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
      this.xpGradientPanel1.Controls.Add(this.panelRoot);
      this.xpGradientPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.xpGradientPanel1.EndColor = System.Drawing.SystemColors.ControlLightLight;
      this.xpGradientPanel1.Location = new System.Drawing.Point(1, 1);
      this.xpGradientPanel1.Name = "xpGradientPanel1";
      this.xpGradientPanel1.Size = new System.Drawing.Size(526, 374);
      this.xpGradientPanel1.StartColor = System.Drawing.SystemColors.ControlDarkDark;
      this.xpGradientPanel1.TabIndex = 12;
      // 
      // panelRoot
      // 
      this.panelRoot.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.panelRoot.Controls.Add(this.panelTemplateStructure);
      this.panelRoot.Controls.Add(this.panelCustomStructure);
      this.panelRoot.Location = new System.Drawing.Point(-1, 21);
      this.panelRoot.Name = "panelRoot";
      this.panelRoot.Size = new System.Drawing.Size(528, 354);
      this.panelRoot.TabIndex = 18;
      // 
      // panelTemplateStructure
      // 
      this.panelTemplateStructure.Controls.Add(this.ddlTemplates);
      this.panelTemplateStructure.Controls.Add(this.label2);
      this.panelTemplateStructure.Controls.Add(this.xpTextBox1);
      this.panelTemplateStructure.Controls.Add(this.xpTaskBoxSpecial2);
      this.panelTemplateStructure.Location = new System.Drawing.Point(4, 175);
      this.panelTemplateStructure.Name = "panelTemplateStructure";
      this.panelTemplateStructure.Size = new System.Drawing.Size(504, 160);
      this.panelTemplateStructure.TabIndex = 17;
      // 
      // ddlTemplates
      // 
      this.ddlTemplates.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.ddlTemplates.Location = new System.Drawing.Point(111, 11);
      this.ddlTemplates.Name = "ddlTemplates";
      this.ddlTemplates.Size = new System.Drawing.Size(210, 21);
      this.ddlTemplates.TabIndex = 15;
      this.ddlTemplates.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
      // 
      // label2
      // 
      this.label2.Location = new System.Drawing.Point(8, 16);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(87, 13);
      this.label2.TabIndex = 12;
      this.label2.Text = "Template:";
      // 
      // xpTextBox1
      // 
      this.xpTextBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.xpTextBox1.Enabled = false;
      this.xpTextBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
      this.xpTextBox1.Location = new System.Drawing.Point(328, 9);
      this.xpTextBox1.Multiline = true;
      this.xpTextBox1.Name = "xpTextBox1";
      this.xpTextBox1.PasswortChar = '\0';
      this.xpTextBox1.Size = new System.Drawing.Size(168, 47);
      this.xpTextBox1.TabIndex = 14;
      // 
      // xpTaskBoxSpecial2
      // 
      this.xpTaskBoxSpecial2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.xpTaskBoxSpecial2.BackColor = System.Drawing.Color.Transparent;
      this.xpTaskBoxSpecial2.Controls.Add(this.llDeselectAll);
      this.xpTaskBoxSpecial2.Controls.Add(this.llSelectAll);
      this.xpTaskBoxSpecial2.Controls.Add(this.xpLinkedLabelIcon4);
      this.xpTaskBoxSpecial2.Controls.Add(this.lbCopy);
      this.xpTaskBoxSpecial2.Controls.Add(this.xpStructureInterface);
      this.xpTaskBoxSpecial2.HeaderText = "Structure Definition";
      this.xpTaskBoxSpecial2.Location = new System.Drawing.Point(4, 56);
      this.xpTaskBoxSpecial2.Name = "xpTaskBoxSpecial2";
      this.xpTaskBoxSpecial2.Padding = new System.Windows.Forms.Padding(4, 44, 4, 4);
      this.xpTaskBoxSpecial2.Size = new System.Drawing.Size(492, 96);
      this.xpTaskBoxSpecial2.TabIndex = 8;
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
      // llDeselectAll
      // 
      this.llDeselectAll.ActiveLinkColor = System.Drawing.Color.Black;
      this.llDeselectAll.AutoSize = true;
      this.llDeselectAll.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
      this.llDeselectAll.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
      this.llDeselectAll.LinkColor = System.Drawing.Color.Black;
      this.llDeselectAll.Location = new System.Drawing.Point(188, 46);
      this.llDeselectAll.Name = "llDeselectAll";
      this.llDeselectAll.Size = new System.Drawing.Size(52, 15);
      this.llDeselectAll.TabIndex = 23;
      this.llDeselectAll.TabStop = true;
      this.llDeselectAll.Text = "Clear All";
      this.llDeselectAll.VisitedLinkColor = System.Drawing.Color.Black;
      this.llDeselectAll.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llDeselectAll_LinkClicked);
      // 
      // llSelectAll
      // 
      this.llSelectAll.ActiveLinkColor = System.Drawing.Color.Black;
      this.llSelectAll.AutoSize = true;
      this.llSelectAll.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
      this.llSelectAll.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
      this.llSelectAll.LinkColor = System.Drawing.Color.Black;
      this.llSelectAll.Location = new System.Drawing.Point(125, 46);
      this.llSelectAll.Name = "llSelectAll";
      this.llSelectAll.Size = new System.Drawing.Size(57, 15);
      this.llSelectAll.TabIndex = 22;
      this.llSelectAll.TabStop = true;
      this.llSelectAll.Text = "Select All";
      this.llSelectAll.VisitedLinkColor = System.Drawing.Color.Black;
      this.llSelectAll.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llSelectAll_LinkClicked);
      // 
      // xpLinkedLabelIcon4
      // 
      this.xpLinkedLabelIcon4.BackColor = System.Drawing.Color.Transparent;
      this.xpLinkedLabelIcon4.DisabledLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(96)))), ((int)(((byte)(96)))), ((int)(((byte)(96)))));
      this.xpLinkedLabelIcon4.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
      this.xpLinkedLabelIcon4.Icon = ((System.Drawing.Icon)(resources.GetObject("xpLinkedLabelIcon4.Icon")));
      this.xpLinkedLabelIcon4.LinkArea = new System.Windows.Forms.LinkArea(0, 6);
      this.xpLinkedLabelIcon4.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
      this.xpLinkedLabelIcon4.LinkColor = System.Drawing.Color.Black;
      this.xpLinkedLabelIcon4.Location = new System.Drawing.Point(56, 45);
      this.xpLinkedLabelIcon4.Name = "xpLinkedLabelIcon4";
      this.xpLinkedLabelIcon4.Size = new System.Drawing.Size(63, 15);
      this.xpLinkedLabelIcon4.TabIndex = 15;
      this.xpLinkedLabelIcon4.Text = "Cancel";
      this.xpLinkedLabelIcon4.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(0)))), ((int)(((byte)(128)))));
      this.xpLinkedLabelIcon4.LinkClicked += new System.EventHandler(this.xpLinkedLabelIcon4_LinkClicked);
      // 
      // lbCopy
      // 
      this.lbCopy.BackColor = System.Drawing.Color.Transparent;
      this.lbCopy.DisabledLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(96)))), ((int)(((byte)(96)))), ((int)(((byte)(96)))));
      this.lbCopy.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
      this.lbCopy.Icon = ((System.Drawing.Icon)(resources.GetObject("lbCopy.Icon")));
      this.lbCopy.LinkArea = new System.Windows.Forms.LinkArea(0, 2);
      this.lbCopy.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
      this.lbCopy.LinkColor = System.Drawing.Color.Black;
      this.lbCopy.Location = new System.Drawing.Point(8, 45);
      this.lbCopy.Name = "lbCopy";
      this.lbCopy.Size = new System.Drawing.Size(40, 15);
      this.lbCopy.TabIndex = 14;
      this.lbCopy.Text = "Ok";
      this.lbCopy.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(0)))), ((int)(((byte)(128)))));
      this.lbCopy.LinkClicked += new System.EventHandler(this.xpLinkedLabelIcon3_LinkClicked);
      // 
      // xpStructureInterface
      // 
      this.xpStructureInterface.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.xpStructureInterface.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.xpStructureInterface.CheckBoxes = true;
      this.xpStructureInterface.FullRowSelect = true;
      this.xpStructureInterface.Location = new System.Drawing.Point(8, 64);
      this.xpStructureInterface.Name = "xpStructureInterface";
      this.xpStructureInterface.Size = new System.Drawing.Size(476, 26);
      this.xpStructureInterface.Sorting = System.Windows.Forms.SortOrder.Ascending;
      this.xpStructureInterface.TabIndex = 12;
      this.xpStructureInterface.TileColumns = new int[] {
        1};
      this.xpStructureInterface.UseCompatibleStateImageBehavior = false;
      // 
      // panelCustomStructure
      // 
      this.panelCustomStructure.Controls.Add(this.chkXML);
      this.panelCustomStructure.Controls.Add(this.linkLabel2);
      this.panelCustomStructure.Controls.Add(this.xpTaskBoxSpecial1);
      this.panelCustomStructure.Controls.Add(this.tbFriendlyName);
      this.panelCustomStructure.Controls.Add(this.label1);
      this.panelCustomStructure.Controls.Add(this.tbComments);
      this.panelCustomStructure.Location = new System.Drawing.Point(5, 6);
      this.panelCustomStructure.Name = "panelCustomStructure";
      this.panelCustomStructure.Size = new System.Drawing.Size(504, 160);
      this.panelCustomStructure.TabIndex = 15;
      // 
      // chkXML
      // 
      this.chkXML.Location = new System.Drawing.Point(8, 35);
      this.chkXML.Name = "chkXML";
      this.chkXML.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
      this.chkXML.Size = new System.Drawing.Size(115, 17);
      this.chkXML.TabIndex = 18;
      this.chkXML.Text = ": XML Property";
      this.chkXML.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      this.chkXML.UseVisualStyleBackColor = true;
      this.chkXML.CheckedChanged += new System.EventHandler(this.chkXML_CheckedChanged);
      // 
      // linkLabel2
      // 
      this.linkLabel2.BackColor = System.Drawing.Color.Transparent;
      this.linkLabel2.DisabledLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(96)))), ((int)(((byte)(96)))), ((int)(((byte)(96)))));
      this.linkLabel2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
      this.linkLabel2.Icon = ((System.Drawing.Icon)(resources.GetObject("linkLabel2.Icon")));
      this.linkLabel2.LinkArea = new System.Windows.Forms.LinkArea(0, 16);
      this.linkLabel2.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
      this.linkLabel2.LinkColor = System.Drawing.Color.Black;
      this.linkLabel2.Location = new System.Drawing.Point(110, 58);
      this.linkLabel2.Name = "linkLabel2";
      this.linkLabel2.Size = new System.Drawing.Size(113, 15);
      this.linkLabel2.TabIndex = 16;
      this.linkLabel2.Text = "Delete Structure";
      this.linkLabel2.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(0)))), ((int)(((byte)(128)))));
      this.linkLabel2.LinkClicked += new System.EventHandler(this.xpLinkedLabelIcon1_LinkClicked);
      // 
      // xpTaskBoxSpecial1
      // 
      this.xpTaskBoxSpecial1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.xpTaskBoxSpecial1.BackColor = System.Drawing.Color.Transparent;
      this.xpTaskBoxSpecial1.Controls.Add(this.xpLinkedLabelIcon1);
      this.xpTaskBoxSpecial1.Controls.Add(this.lbCopyFromTemplate);
      this.xpTaskBoxSpecial1.Controls.Add(this.linkLabel1);
      this.xpTaskBoxSpecial1.Controls.Add(this.table);
      this.xpTaskBoxSpecial1.HeaderText = "Structure Definition";
      this.xpTaskBoxSpecial1.Location = new System.Drawing.Point(7, 64);
      this.xpTaskBoxSpecial1.Name = "xpTaskBoxSpecial1";
      this.xpTaskBoxSpecial1.Padding = new System.Windows.Forms.Padding(4, 44, 4, 4);
      this.xpTaskBoxSpecial1.Size = new System.Drawing.Size(490, 88);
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
      // xpLinkedLabelIcon1
      // 
      this.xpLinkedLabelIcon1.BackColor = System.Drawing.Color.Transparent;
      this.xpLinkedLabelIcon1.DisabledLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(96)))), ((int)(((byte)(96)))), ((int)(((byte)(96)))));
      this.xpLinkedLabelIcon1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
      this.xpLinkedLabelIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("xpLinkedLabelIcon1.Icon")));
      this.xpLinkedLabelIcon1.LinkArea = new System.Windows.Forms.LinkArea(0, 13);
      this.xpLinkedLabelIcon1.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
      this.xpLinkedLabelIcon1.LinkColor = System.Drawing.Color.Black;
      this.xpLinkedLabelIcon1.Location = new System.Drawing.Point(89, 44);
      this.xpLinkedLabelIcon1.Name = "xpLinkedLabelIcon1";
      this.xpLinkedLabelIcon1.Size = new System.Drawing.Size(99, 19);
      this.xpLinkedLabelIcon1.TabIndex = 15;
      this.xpLinkedLabelIcon1.Text = "Remove Field";
      this.xpLinkedLabelIcon1.Visible = false;
      this.xpLinkedLabelIcon1.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(0)))), ((int)(((byte)(128)))));
      this.xpLinkedLabelIcon1.LinkClicked += new System.EventHandler(this.xpLinkedLabelIcon1_LinkClicked_1);
      // 
      // lbCopyFromTemplate
      // 
      this.lbCopyFromTemplate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.lbCopyFromTemplate.BackColor = System.Drawing.Color.Transparent;
      this.lbCopyFromTemplate.DisabledLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(96)))), ((int)(((byte)(96)))), ((int)(((byte)(96)))));
      this.lbCopyFromTemplate.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
      this.lbCopyFromTemplate.Icon = ((System.Drawing.Icon)(resources.GetObject("lbCopyFromTemplate.Icon")));
      this.lbCopyFromTemplate.LinkArea = new System.Windows.Forms.LinkArea(0, 18);
      this.lbCopyFromTemplate.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
      this.lbCopyFromTemplate.LinkColor = System.Drawing.Color.Black;
      this.lbCopyFromTemplate.Location = new System.Drawing.Point(347, 44);
      this.lbCopyFromTemplate.Name = "lbCopyFromTemplate";
      this.lbCopyFromTemplate.Size = new System.Drawing.Size(135, 15);
      this.lbCopyFromTemplate.TabIndex = 14;
      this.lbCopyFromTemplate.Text = "Copy from Template";
      this.lbCopyFromTemplate.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(0)))), ((int)(((byte)(128)))));
      this.lbCopyFromTemplate.LinkClicked += new System.EventHandler(this.xpLinkedLabelIcon2_LinkClicked);
      // 
      // linkLabel1
      // 
      this.linkLabel1.BackColor = System.Drawing.Color.Transparent;
      this.linkLabel1.DisabledLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(96)))), ((int)(((byte)(96)))), ((int)(((byte)(96)))));
      this.linkLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
      this.linkLabel1.Icon = ((System.Drawing.Icon)(resources.GetObject("linkLabel1.Icon")));
      this.linkLabel1.LinkArea = new System.Windows.Forms.LinkArea(0, 13);
      this.linkLabel1.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
      this.linkLabel1.LinkColor = System.Drawing.Color.Black;
      this.linkLabel1.Location = new System.Drawing.Point(8, 44);
      this.linkLabel1.Name = "linkLabel1";
      this.linkLabel1.Size = new System.Drawing.Size(75, 19);
      this.linkLabel1.TabIndex = 13;
      this.linkLabel1.Text = "Add Field";
      this.linkLabel1.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(0)))), ((int)(((byte)(128)))));
      this.linkLabel1.LinkClicked += new System.EventHandler(this.linkLabel1_LinkClicked);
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
      this.table.Location = new System.Drawing.Point(8, 64);
      this.table.MultiSelect = true;
      this.table.Name = "table";
      this.table.Size = new System.Drawing.Size(474, 10);
      this.table.TabIndex = 12;
      this.table.Text = "table1";
      this.table.CellPropertyChanged += new XPTable.Events.CellEventHandler(this.table_CellPropertyChanged);
      this.table.SelectionChanged += new XPTable.Events.SelectionEventHandler(this.table_SelectionChanged);
      this.table.KeyDown += new System.Windows.Forms.KeyEventHandler(this.table_KeyDown);
      // 
      // tbFriendlyName
      // 
      this.tbFriendlyName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
      this.tbFriendlyName.Location = new System.Drawing.Point(110, 8);
      this.tbFriendlyName.Name = "tbFriendlyName";
      this.tbFriendlyName.PasswortChar = '\0';
      this.tbFriendlyName.Size = new System.Drawing.Size(210, 23);
      this.tbFriendlyName.TabIndex = 6;
      this.tbFriendlyName.Validated += new XPTextBox.ValidatedEventHandler(this.tbFriendlyName_Validated);
      // 
      // label1
      // 
      this.label1.Location = new System.Drawing.Point(8, 16);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(87, 13);
      this.label1.TabIndex = 12;
      this.label1.Text = "Structure Name:";
      // 
      // tbComments
      // 
      this.tbComments.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.tbComments.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
      this.tbComments.Location = new System.Drawing.Point(327, 8);
      this.tbComments.Multiline = true;
      this.tbComments.Name = "tbComments";
      this.tbComments.PasswortChar = '\0';
      this.tbComments.Size = new System.Drawing.Size(162, 47);
      this.tbComments.TabIndex = 14;
      this.tbComments.Validated += new XPTextBox.ValidatedEventHandler(this.tbComments_Validated);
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
      this.ctrlModuleCaption.CaptionControl.Size = new System.Drawing.Size(526, 20);
      this.ctrlModuleCaption.CaptionControl.TabIndex = 0;
      this.ctrlModuleCaption.CaptionText = "";
      this.ctrlModuleCaption.Controls.Add(this.llGoFunctionInterface);
      this.ctrlModuleCaption.Controls.Add(this.pictureBox1);
      this.ctrlModuleCaption.Controls.Add(this.xpGradientPanel1);
      this.ctrlModuleCaption.Dock = System.Windows.Forms.DockStyle.Fill;
      this.ctrlModuleCaption.Location = new System.Drawing.Point(0, 0);
      this.ctrlModuleCaption.Name = "ctrlModuleCaption";
      this.ctrlModuleCaption.Padding = new System.Windows.Forms.Padding(1);
      this.ctrlModuleCaption.Size = new System.Drawing.Size(528, 376);
      this.ctrlModuleCaption.TabIndex = 11;
      // 
      // saveFileDialog1
      // 
      this.saveFileDialog1.Filter = "XML Schema File|*.xsd";
      this.saveFileDialog1.Title = "Export Schema";
      // 
      // iNetStructureWizard
      // 
      this.Controls.Add(this.ctrlModuleCaption);
      this.Name = "iNetStructureWizard";
      this.Size = new System.Drawing.Size(528, 376);
      this.Load += new System.EventHandler(this.iNetStructureWizard_Load);
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
      this.xpGradientPanel1.ResumeLayout(false);
      this.panelRoot.ResumeLayout(false);
      this.panelTemplateStructure.ResumeLayout(false);
      this.xpTaskBoxSpecial2.ResumeLayout(false);
      this.xpTaskBoxSpecial2.PerformLayout();
      this.panelCustomStructure.ResumeLayout(false);
      this.xpTaskBoxSpecial1.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.table)).EndInit();
      this.ctrlModuleCaption.ResumeLayout(false);
      this.ResumeLayout(false);

    }
    #endregion

    /// <summary>
    /// Binds the data.
    /// </summary>
    /// <param name="Parent">The parent.</param>
    /// <param name="Module">The module.</param>
    /// <param name="Function">The function.</param>
    /// <param name="Structure">The structure.</param>
    public void BindData(iNetComponentHeader Parent, ReflectedModule Module, CustomFunction Function, ReflectedStructure Structure)
    {
      // Keeps the context for later handlers; the caption is indented with spaces, likely to leave
      // room for pictureBox1 drawn over the caption's left edge.
      ParentComponent = Parent;
      ParentModule = Module;
      SelectedFunction = Function;
      SelectedStructure = Structure;

      ctrlModuleCaption.CaptionText = "     " + ParentModule.GeneratorInformation.Name;
      ShowStructure();
    }

    private void ShowStructure()
    {
      // A null structure means "create a new one": it is marked custom, given a generated name
      // unique within ParentModule.Structures, added to the module at once, and the editor is
      // marked dirty even before any field exists.
      if (SelectedStructure == null)
      {
        SelectedStructure = new ReflectedStructure();
        SelectedStructure.IsCustomStructure = true;
        SelectedStructure.FriendlyName = SelectedStructure.Name = TreeViewHelper.GetNewStructureName(ParentModule.Structures);
        ParentModule.Structures.Add(SelectedStructure);
        
        ParentComponent.Editor.isDirty = true;
      }

      tbFriendlyName.Text = SelectedStructure.FriendlyName;
      tbComments.Text = SelectedStructure.Documentation;
      chkXML.Checked = SelectedStructure.IsXML;

      // One grid row per existing field, in the order of Fields; nothing clears the grid first, so
      // this relies on being called once per fresh table model.
      foreach (ReflectedParameter param in SelectedStructure.Fields)
      {
        AddParameter(param);
      }

      // Copying from a template needs another structure to copy from, so the link appears only
      // when the module holds more than one. The delete link appears only for custom structures.
      lbCopyFromTemplate.Visible = ParentModule.Structures.Count > 1;
      linkLabel2.Visible = SelectedStructure.IsCustomStructure;
    }

    private void AddParameter(ReflectedParameter param)
    {
      // Column 0 shows the field's friendly name; column 1 shows the converted type name for
      // primitive fields, otherwise the structure identifier of the nested structure.
      Row newRow = new Row(new Cell[] 
      {
        new Cell(param.FriendlyName),
        new Cell(param.TypeDeclarer == Types.Primitive ? Converter.ServiceObjectModelTypeToStr(param.Datatype) : param.StructureIdentifier)
      });

      // The row's Tag is the only link back to the model object; the cell-change, delete and copy
      // handlers all recover the parameter from it.
      newRow.Tag = param;
      this.table.TableModel.Rows.Add(newRow);
    }

    private void llGoFunctionInterface_LinkClicked(object sender, EventArgs e)
    {
      // The prompt is shown only for a custom structure that still has no fields; answering Yes
      // removes it from the module before returning to the function wizard, and any other case
      // just navigates back.
      if (SelectedStructure.IsCustomStructure && SelectedStructure.Fields.Count == 0 && MessageBox.Show("There are no fields in this structure. Do you want to delete this structure?", Information.MessageBoxHeader, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
      {
        ParentModule.Structures.Remove(SelectedStructure);
      }

      ParentComponent.ShowCustomFunctionWizard(ParentModule, SelectedFunction);
    }

    private void lbCopyFromTemplate_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
    {
      // Prepare Combobox and show panel
      ddlTemplates.Items.Clear();
      
      // Lists every other structure of the module by Name; ShowSelectedTemplateStructure later
      // looks the entry up by that same name.
      foreach (ReflectedStructure structure in this.ParentModule.Structures)
      {
        if (structure != this.SelectedStructure)
        {
          ddlTemplates.Items.Add(structure.Name);
        }
      }

      // After Items.Clear the index is -1, so selecting entry 0 raises SelectedIndexChanged, which
      // fills the field list for the first template before the panel is shown.
      ddlTemplates.SelectedIndex = 0;

      panelCustomStructure.Visible = false;
      panelTemplateStructure.Visible = true;
    }

    private void ShowSelectedTemplateStructure(string Name)
    {
      // The Ok link is enabled only when the name lookup returns a structure, and the field list
      // is filled only in that case.
      ReflectedStructure structure = this.ParentModule.Structures[Name];

      lbCopy.Enabled = !(structure == null);

      xpStructureInterface.Clear();
      xpStructureInterface.View = ExtendedView.Details;
      xpStructureInterface.Groups.Clear();
      xpStructureInterface.Items.Clear();
      
      // first clear
      xpStructureInterface.Clear();
      
      // Redo columns
      xpStructureInterface.Columns.Add("Friendly name", 150, HorizontalAlignment.Left);
      xpStructureInterface.Columns.Add("Name",          150, HorizontalAlignment.Left);
      xpStructureInterface.Columns.Add("Type",           80, HorizontalAlignment.Left);

      if (lbCopy.Enabled)
      {
        xpTextBox1.Text = structure.Documentation;

        foreach (ReflectedParameter parameter in structure.Fields)
        {
          // Each row shows friendly name, name, and the type derived from Datatype, Length and
          // NumericScale; the Tag keeps the source parameter for lbCopy_LinkClicked, and the check
          // box starts from its IsSelected flag.
          XPListViewItem item = new XPListViewItem(new string[] { parameter.FriendlyName, parameter.Name, Converter.ToServiceObjectModelType(parameter.Datatype, parameter.Length, parameter.NumericScale).Datatype.ToString() }, 0);
          item.Tag = parameter;
          item.Checked = parameter.IsSelected;
          this.xpStructureInterface.Items.Add(item);
        }
      }
    }

    private void iNetStructureWizard_Load(object sender, EventArgs e)
    {
      // Build model
      this.table.BeginUpdate();
      
      // Column 0 is the editable name and column 1 the datatype combo; table_BeginEditing and
      // table_CellPropertyChanged both rely on these indices.
      TextColumn colName = new TextColumn("Name", 250);
      ComboBoxColumn colDataTypes = new ComboBoxColumn("Datatype", 180);
      this.table.ColumnModel = new ColumnModel(new Column[] { colName, colDataTypes });
      this.table.TableModel = new TableModel();
      
      // Ensure Row height. otherwise problems while editing values
      this.table.TableModel.RowHeight = 21;
      // Editing starts on a single click, and BeginEditing refills the combo's choices each time
      // an edit opens.
      this.table.BeginEditing += new XPTable.Events.CellEditEventHandler(this.table_BeginEditing);
      this.table.EditStartAction = EditStartAction.SingleClick;
      
      this.table.EndUpdate();
    }

    private void table_BeginEditing(object sender, XPTable.Events.CellEditEventArgs e)
    {
      // Only the datatype column gets this list; the chosen text is turned back into a numeric
      // type by StrToServiceObjectModelType in table_CellPropertyChanged.
      if (e.Editor is ComboBoxCellEditor && e.Column == 1)
      {
        ((ComboBoxCellEditor) e.Editor).Items.Clear();
        ((ComboBoxCellEditor) e.Editor).Items.AddRange(
          new object[]
          {
            "String",   "Int16",  "Int32", "Double",
            "Decimal",  "SByte",  "Byte",  "UInt16",
            "Int64",    "Byte[]", "DateTime"
          });
      }
    }

    private void table_CellPropertyChanged(object sender, XPTable.Events.CellEventArgs e)
    {
      if (e.Cell.Row.Tag is ReflectedParameter)
      {
        ReflectedParameter parameter = e.Cell.Row.Tag as ReflectedParameter;

        if (parameter != null)
        {
          // A rename is acted on only when the text really differs. ModifyMappingTable runs before
          // FriendlyName is assigned, so it receives the new text while the parameter still
          // carries its old name. An invalid name is reverted in the cell and the model stays
          // unchanged.
          if (e.Column == 0 && (parameter.FriendlyName != e.Cell.Text))
          {
            if (TreeViewHelper.ValidateUserInput(e.Cell.Text, true))
            {
              SelectedFunction.ModifyMappingTable(
                e.Cell.Text,
                ParentComponent.Editor.GetBusinessComponent(), 
                ParentModule,
                SelectedFunction,
                SelectedStructure,
                parameter,
                new OnModifyTransformations(TreeViewHelper.ModifyTransformations));

              parameter.FriendlyName = e.Cell.Text;
              ParentComponent.Editor.isDirty = true;
            }
            else
            {
              e.Cell.Text = parameter.FriendlyName;
            }
          }

          // A datatype change is applied to the parameter first, then mappings are updated under
          // the unchanged friendly name. Choosing the same type again changes nothing and leaves
          // isDirty alone.
          if (e.Column == 1)
          {
            int datatype = Converter.StrToServiceObjectModelType(e.Cell.Text);

            if (parameter.Datatype != datatype)
            {
              parameter.Datatype = datatype;

              SelectedFunction.ModifyMappingTable(
                parameter.FriendlyName,
                ParentComponent.Editor.GetBusinessComponent(),
                ParentModule,
                SelectedFunction,
                SelectedStructure,
                parameter,
                new OnModifyTransformations(TreeViewHelper.ModifyTransformations));
            
              ParentComponent.Editor.isDirty = true;
            }
          }
        }
      }
    }

    private void tbFriendlyName_Validated(object sender, System.EventArgs e)
    {
      // Unlike a field rename, a structure rename sets both FriendlyName and Name. Invalid text
      // keeps focus in the box and leaves the model untouched.
      if (tbFriendlyName.Text != SelectedStructure.FriendlyName)
      {
        if (TreeViewHelper.ValidateUserInput(tbFriendlyName.Text, true))
        {
          SelectedStructure.FriendlyName = SelectedStructure.Name = tbFriendlyName.Text;
          ParentComponent.Editor.isDirty = true;
        }
        else
        {
          tbFriendlyName.Focus();
        }
      }
    }

    private void tbComments_Validated(object sender, System.EventArgs e)
    {
      // Documentation is written back only when it changed, so leaving the box unedited does not
      // mark the editor dirty.
      if (tbComments.Text != SelectedStructure.Documentation)
      {
        SelectedStructure.Documentation = tbComments.Text;
        ParentComponent.Editor.isDirty = true;
      }
    }

    private void comboBox1_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      // Looks the template up by the displayed text, which is the structure's Name as added in
      // lbCopyFromTemplate_LinkClicked.
      ShowSelectedTemplateStructure(ddlTemplates.Text);
    }

    private void lbCopy_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
    {
      // Each checked item with a parameter Tag is appended to this structure's Fields. The newest
      // entry is then read back, marked selected and shown as a grid row. Unchecked items are
      // skipped, and the editor panel returns in every case.
      foreach (XPListViewItem item in xpStructureInterface.Items)
      {
        if (item.Checked)
        {
          ReflectedParameter sourceParam = item.Tag as ReflectedParameter;

          if (sourceParam != null)
          {
            SelectedStructure.Fields.Add(sourceParam);
            ReflectedParameter targetParam = SelectedStructure.Fields[SelectedStructure.Fields.Count - 1] as ReflectedParameter;
            targetParam.IsSelected = true;
            AddParameter(targetParam);

            ParentComponent.Editor.isDirty = true;
          }
        }
      }

      panelCustomStructure.Visible = true;
      panelTemplateStructure.Visible = false;
    }

    private void lbCancel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
    {
      // Cancel only swaps the panels back; nothing chosen in the template list is applied.
      panelCustomStructure.Visible = true;
      panelTemplateStructure.Visible = false;
    }

    private void table_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
    {
      // Delete runs the same confirmation and removal as the Remove Field link. F2 opens the name
      // cell of each selected row for editing.
      if (sender is Table)
      {
        if (e.KeyCode == Keys.Delete)
        {
          xpLinkedLabelIcon1_LinkClicked_1(null, null);
        }
        else if (e.KeyCode == Keys.F2)
        {
          Table table = (Table)sender;

          foreach (Row row in table.SelectedItems)
          {
            table.EditCell(new CellPos(row.Index, 0));
          }
        }
      }
    }

    private void linkLabel2_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
    {
      // On Yes the structure is removed, the editor is marked dirty, and control returns to the
      // function wizard; on No nothing changes.
      if (MessageBox.Show(MESSAGEBOX_TEXT, Information.MessageBoxHeader, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
      {
        ParentModule.Structures.Remove(SelectedStructure);
        ParentComponent.Editor.isDirty = true;
        
        ParentComponent.ShowCustomFunctionWizard(ParentModule, SelectedFunction);
      }
    }
    /// <summary>
    /// The Delete Structure link (linkLabel2) is wired in the designer to this EventHandler, which
    /// forwards with null arguments that linkLabel2_LinkClicked never reads. The next three
    /// forwarders follow the same pattern.
    /// </summary>
    private void xpLinkedLabelIcon1_LinkClicked(object sender, System.EventArgs e)
    {
      linkLabel2_LinkClicked(null, null);
    }

    private void linkLabel1_LinkClicked(object sender, System.EventArgs e)
    {
      ReflectedParameter param = new ReflectedParameter();
      // New fields get a name unique among the existing Fields and start as primitive, inbound,
      // with the fixed datatype code 130. Primitive makes AddParameter show a converted type name
      // rather than a structure identifier.
      param.FriendlyName = param.Name = TreeViewHelper.GetNewParameterName(SelectedStructure.Fields);
      param.Datatype = 130;
      param.Direction = SourceCode.ServiceObjectModel.Core.Metadata.Direction.In;
      param.TypeDeclarer = Types.Primitive;

      SelectedStructure.Fields.Add(param);
      ParentComponent.Editor.isDirty = true;

      AddParameter(param);
    }

    private void xpLinkedLabelIcon2_LinkClicked(object sender, System.EventArgs e)
    {
      lbCopyFromTemplate_LinkClicked(null, null);
    }

    private void xpLinkedLabelIcon3_LinkClicked(object sender, System.EventArgs e)
    {
      lbCopy_LinkClicked(null, null);
    }

    private void xpLinkedLabelIcon4_LinkClicked(object sender, System.EventArgs e)
    {
      lbCancel_LinkClicked(null, null);
    }

    private void xpLinkedLabelIcon1_LinkClicked_1(object sender, System.EventArgs e)
    {
      // With nothing selected no prompt appears. On Yes each selected field is removed from the
      // model; for custom structures mappings the function no longer uses are cleared after each
      // removal. Rows leave the grid only after the model loop, so the loop reads an unchanged
      // selection.
      if ((table.SelectedIndicies.Length > 0) && (MessageBox.Show("Do you really want to delete the selected item(s)?", Information.MessageBoxHeader, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes))
      {
        foreach (Row row in table.SelectedItems)
        {
          if (row.Tag is ReflectedParameter) // Parameter
          {
            ReflectedParameter param = row.Tag as ReflectedParameter;
            SelectedStructure.Fields.Remove(param);
            
            // Clear unused mappings
            if (SelectedStructure.IsCustomStructure)
            {
              SelectedFunction.ClearUnusedMappings(this.ParentModule);
            }
          }
          
          ParentComponent.Editor.isDirty = true;
        }
        
        table.TableModel.Rows.RemoveRange(table.SelectedItems);
      }
    }

    private void table_SelectionChanged(object sender, XPTable.Events.SelectionEventArgs e)
    {
      // The Remove Field link is visible only while at least one grid row is selected.
      this.xpLinkedLabelIcon1.Visible = e.NewSelectedIndicies.Length > 0;
    }

    /// <summary>
    /// Checks or clears every item in the template field list, acting only while that list is
    /// visible.
    /// </summary>
    private void SetSelection(bool Selected)
    {
      if (this.xpStructureInterface.Visible)
      {
        foreach (XPListViewItem item in this.xpStructureInterface.Items)
        {
          item.Checked = Selected;
        }
      }

      if (this.xpStructureInterface.Visible)
      {
        foreach (XPListViewItem item in this.xpStructureInterface.Items)
        {
          item.Checked = Selected;
        }
      }
    }

    private void llSelectAll_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
    {
      SetSelection(true);
    }

    private void llDeselectAll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      SetSelection(false);
    }

    private void chkXML_CheckedChanged(object sender, EventArgs e)
    {
      // Each toggle is written straight to the model and marks the editor dirty, including the
      // assignment made by ShowStructure when it loads the stored value.
      SelectedStructure.IsXML = chkXML.Checked;
      this.ParentComponent.Editor.isDirty = true;
    }
  }
}
