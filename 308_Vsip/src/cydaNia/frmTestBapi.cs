/*
 * Windows Forms test window that loads a remote function's parameter interface, builds input and
 * output controls for it, runs the call and shows the results. The load handler fills the
 * destination and function lists from the component repository and the credentials passed to
 * SetCredentials. "Load Interface" reads the interface into pscolImport and pscolExport, and
 * setMasks turns each parameter into a row of controls whose Tag is that ParamStructure. Edits
 * flow back into ParamStructure.Value through the Validated handlers. "Execute" sends the checked
 * import parameters with the connection and credentials saved by the last successful load, then
 * redraws the export panel from pscolExport.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using SourceCode.ServiceObjectModel.Development.Helper;
using SourceCode.ServiceObjectModel.Development.SDK;
using SourceCode.ServiceObjectModel.Development.SDK.RFCBrowser.Types;
using SourceCode.ServiceObjectModel.Server.Runtime.Backend;
using SourceCode.ServiceObjectModel.Server.Runtime.Generics;
using SourceCode.ServiceObjectModel.Server.Repository;
using System.Data;
using SourceCode.ServiceObjectModel.Server.Runtime.Service;
using SourceCode.ServiceObjectModel.Core.Remoting.Interfaces;
using SourceCode.ServiceObjectModel.Core.Runtime;
using SourceCode.ServiceObjectModel.Server.Repository.Information;
using SourceCode.ServiceObjectModel.Developer.Designer;
using Vsip.ServiceObjectModelComposer.Helper;

namespace cydaNia {
  /// <summary>
  /// Controls are wired through Tag chains that the handlers depend on: parameter controls carry
  /// their ParamStructure, each parameter panel carries its DataGrid, and each DataGrid carries the
  /// label above it.
  /// </summary>
  public class frmTestBapi : System.Windows.Forms.Form {
    private System.ComponentModel.IContainer components;
    private DataGrid dataGrid2;
    private SteepValley.Windows.Forms.ThemedControls.XPSoftBarrier xpSoftBarrier1;
    private SteepValley.Windows.Forms.ThemedControls.XPTaskBox xpTaskBox1;
    private SteepValley.Windows.Forms.ThemedControls.XPTaskBox xpTaskBox3;
    private System.Windows.Forms.ImageList imageList1;
    private System.Windows.Forms.ComboBox cbBapiName;
    private SteepValley.Windows.Forms.XPLinkedLabelIcon xpExecuteBapi;
    private SteepValley.Windows.Forms.XPLinkedLabelIcon xpLoadInterface;
    private SteepValley.Windows.Forms.XPLinkedLabelIcon xpShowRawXml;
    private System.Windows.Forms.Label lbImportStructureName;
    private SteepValley.Windows.Forms.ThemedControls.XPTaskBox xpTaskBox2;
    private System.Windows.Forms.Panel xpImportTask;
    private System.Windows.Forms.Panel xppanel2;
    private System.Windows.Forms.Panel panel2;
    private System.Windows.Forms.Splitter splitter1;
    private System.Windows.Forms.Splitter splitter2;
    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.Splitter splitter3;
    private System.Windows.Forms.Panel panel3;
    private System.Windows.Forms.Label lbExportStructureName;
    private DataGrid dataGrid4;
    private System.Windows.Forms.Panel xpExportTask;
    private System.Windows.Forms.ComboBox cbDestination;
    private System.Windows.Forms.TextBox tbUserName;
    private System.Windows.Forms.TextBox tbPassword;
    private System.Windows.Forms.TextBox tbLanguage;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.Label label6;
    private System.Windows.Forms.ToolTip toolTip1;
    private System.Windows.Forms.GroupBox groupBox1;
    private System.Windows.Forms.Label lbStatusText;
    /// <summary>
    /// Credentials and preselection passed in by SetCredentials; the load handler reads it, so
    /// SetCredentials must be called before the form loads.
    /// </summary>
    private TestCockpitCredentials tcc;
    /// <summary>
    /// Raw response text from the last call; set only through LastXmlResponse so that the link that
    /// shows it stays in step.
    /// </summary>
    private string _LastXmlResponse;
    /// <summary>
    /// Upper-cased function name saved by xpLoadInterface_LinkClicked and reused by
    /// xpExecuteBapi_LinkClicked.
    /// </summary>
    private string _SelectedBapiName;
    /// <summary>
    /// Connection string built from the user fields at interface load time; later edits to those
    /// fields only take effect after the interface is loaded again.
    /// </summary>
    private string _UserCredentials;
    private System.Windows.Forms.Label lbElapsedTime;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.CheckBox cbAbapDebug;
    private System.Windows.Forms.CheckBox cbCommitWork;
    private System.Windows.Forms.CheckBox cbRollback;
    private System.Windows.Forms.PictureBox pictureBox1;
    /// <summary>
    /// Progress runs from 0 to 6 (Maximum 6, Step 1), and the handlers pass explicit stage numbers
    /// to showStatusInfo.
    /// </summary>
    public System.Windows.Forms.ProgressBar progressBar1;
    private CheckBox cbPredefinedUC;
    private LinkLabel llSelectAll;
    private LinkLabel llClearAll;
    /// <summary>
    /// Connection for the selected destination, captured by the last interface load and reused by
    /// Execute.
    /// </summary>
    private RemotingConnection _RemotingConnection;
    /// <summary>
    /// Parameters the call can receive. They are rebuilt on each interface load, and their Values
    /// are edited in place by the import panel controls.
    /// </summary>
    private ParamStructureCollection pscolImport = new ParamStructureCollection();
    /// <summary>
    /// Parameters the call returns. CallFunction receives this collection by ref and may replace
    /// it, which is why setMasks(2) re-reads the field afterwards.
    /// </summary>
    private ParamStructureCollection pscolExport = new ParamStructureCollection();

    #region " Init Values Section "

      /// <summary>
      /// Combo box item for one destination; the box displays ToString and the code matches on
      /// DestinationId.
      /// </summary>
      internal class DestinationInfo {
        public int DestinationId {
          get { return _destinationId; }
        }
        public override string ToString() {
          // Produces text such as "connector | class | destination", joined by " | " in that
          // order.
          return _connectorname + " | " + _destinationclassname + " | " + _destinationname;
        }
        public DestinationInfo(string _c, string _dc, string d, int destId) {
          _connectorname = _c;
          _destinationclassname = _dc;
          _destinationname = d;
          _destinationId = destId;
        }
        private string _connectorname;
        private string _destinationclassname;
        private string _destinationname;
        private int _destinationId;
      }

      /// <summary>
      /// The form's content is built in InitializeComponent; nothing else is set up until the Load
      /// event.
      /// </summary>
      public frmTestBapi() {
        //
        // Erforderlich für die Windows Form-Designerunterstützung
        //
        InitializeComponent();

      }

      /// <summary>
      /// Die verwendeten Ressourcen bereinigen.
      /// </summary>
      protected override void Dispose( bool disposing ) {
        // Managed components are released only on an explicit Dispose, not during finalization.
        if( disposing ) {
          if (components != null) {
            components.Dispose();
          }
        }
        base.Dispose( disposing );
      }

      /// <summary>
      /// Wrapper that keeps the "Show Xml Result" link visible exactly when a response is stored.
      /// </summary>
      private string LastXmlResponse
      {
        get { return _LastXmlResponse; }
        set {
          // Assigning null hides the link, which xpLoadInterface_LinkClicked uses to clear the
          // previous result.
          xpShowRawXml.Visible = value != null;
          _LastXmlResponse = value;
        }
      }

      /// <summary>
      /// Also moves focus to the first empty credential field.
      /// </summary>
      public void SetCredentials(TestCockpitCredentials tcc) {
        this.tcc = tcc;

        // Password is focused first and user name second, so when both are empty the later call
        // wins and the user name box gets focus.
        if (tcc.UserPassword == null || tcc.UserPassword.Length == 0) { tbPassword.Focus(); }
        if (tcc.UserName == null || tcc.UserName.Length == 0) { tbUserName.Focus(); }
      }
      /// <summary>
      /// Prepare the Form Elements
      /// </summary>
      private void frmTestBapi_Load(object sender, System.EventArgs e) {
        try {
          
          // Walks every connector, destination class and destination from the repository and adds
          // one DestinationInfo per destination. Any failure here falls through to the outer
          // catch, which also skips setting the grid tags below.
          ConnectorCollection connectorColl = (new ServiceObjectModelComponentRepository()).GetComponentRepository(false, null, RepositoryLoadTypes.LoadReferences).Connectors;
          foreach (Connector c in connectorColl) {
            foreach (Systemclass sc in c.DestinationClasses) {
              foreach (Destination dest in sc.Destinations) {
                cbDestination.Items.Add(new DestinationInfo(c.Name, sc.Name, dest.Name, dest.SqlId));
              }
            }
          }
          // Defaults to the first destination, so one is selected even when no item matches the
          // saved id below.
          if (cbDestination.Items.Count > 0) { cbDestination.SelectedIndex = 0; }

          // Inner try, so a problem with the passed-in credentials still lets the form open with
          // the destination list filled.
          try {
            // Populate the selected Destination. 
            foreach (DestinationInfo destination in cbDestination.Items) {
              // The first destination whose id equals the saved DestinationId overrides the
              // default selection.
              if (destination.DestinationId == tcc.DestinationId) {
                cbDestination.SelectedItem = destination;
                break;
              }
            }

            tbUserName.Text = tcc.UserName;
            tbPassword.Text = tcc.UserPassword;
            tbLanguage.Text = tcc.UserLanguage;

            // Assigning Checked fires cbPredefinedUC_CheckedChanged, which enables or disables the
            // credential boxes to match.
            cbPredefinedUC.Checked = tcc.WithoutCredentials;

            // Populate the Rfc/Idoc Combobox
            cbBapiName.Items.Clear();
            // Fills the function name list from the credentials object; when it has any entries,
            // the first one ends up selected.
            foreach (string methodname in tcc.Methodnames) {
              cbBapiName.Items.Add(methodname);
              cbBapiName.SelectedIndex = 0;
            }

            this.showStatusInfo("Ready.", 0);
          } catch (Exception ex) {
            this.showStatusInfo("Error: " + ex.Message, 0);
            MessageBox.Show(ex.Message, Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
          }

            // Gives each grid its caption label, which btn_LinkClicked reads through the grid's
            // Tag.
            dataGrid2.Tag = lbImportStructureName;
            dataGrid4.Tag = lbExportStructureName;
      } catch (Exception ex) {
        MessageBox.Show(ex.Message , Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    #endregion


    #region Vom Windows Form-Designer generierter Code

    /// <summary>
    /// Erforderliche Methode für die Designerunterstützung.
    /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
    /// </summary>
    private void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmTestBapi));
      this.dataGrid2 = new System.Windows.Forms.DataGrid();
      this.xpSoftBarrier1 = new SteepValley.Windows.Forms.ThemedControls.XPSoftBarrier();
      this.splitter2 = new System.Windows.Forms.Splitter();
      this.xpTaskBox3 = new SteepValley.Windows.Forms.ThemedControls.XPTaskBox();
      this.panel1 = new System.Windows.Forms.Panel();
      this.splitter3 = new System.Windows.Forms.Splitter();
      this.panel3 = new System.Windows.Forms.Panel();
      this.lbExportStructureName = new System.Windows.Forms.Label();
      this.dataGrid4 = new System.Windows.Forms.DataGrid();
      this.xpExportTask = new System.Windows.Forms.Panel();
      this.xpShowRawXml = new SteepValley.Windows.Forms.XPLinkedLabelIcon();
      this.xpTaskBox1 = new SteepValley.Windows.Forms.ThemedControls.XPTaskBox();
      this.cbRollback = new System.Windows.Forms.CheckBox();
      this.cbCommitWork = new System.Windows.Forms.CheckBox();
      this.cbAbapDebug = new System.Windows.Forms.CheckBox();
      this.panel2 = new System.Windows.Forms.Panel();
      this.splitter1 = new System.Windows.Forms.Splitter();
      this.xppanel2 = new System.Windows.Forms.Panel();
      this.lbImportStructureName = new System.Windows.Forms.Label();
      this.xpImportTask = new System.Windows.Forms.Panel();
      this.xpTaskBox2 = new SteepValley.Windows.Forms.ThemedControls.XPTaskBox();
      this.cbPredefinedUC = new System.Windows.Forms.CheckBox();
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.progressBar1 = new System.Windows.Forms.ProgressBar();
      this.label1 = new System.Windows.Forms.Label();
      this.lbElapsedTime = new System.Windows.Forms.Label();
      this.lbStatusText = new System.Windows.Forms.Label();
      this.label6 = new System.Windows.Forms.Label();
      this.label5 = new System.Windows.Forms.Label();
      this.xpExecuteBapi = new SteepValley.Windows.Forms.XPLinkedLabelIcon();
      this.label4 = new System.Windows.Forms.Label();
      this.label3 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.tbLanguage = new System.Windows.Forms.TextBox();
      this.tbPassword = new System.Windows.Forms.TextBox();
      this.tbUserName = new System.Windows.Forms.TextBox();
      this.cbDestination = new System.Windows.Forms.ComboBox();
      this.xpLoadInterface = new SteepValley.Windows.Forms.XPLinkedLabelIcon();
      this.cbBapiName = new System.Windows.Forms.ComboBox();
      this.pictureBox1 = new System.Windows.Forms.PictureBox();
      this.imageList1 = new System.Windows.Forms.ImageList(this.components);
      this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
      this.llSelectAll = new System.Windows.Forms.LinkLabel();
      this.llClearAll = new System.Windows.Forms.LinkLabel();
      ((System.ComponentModel.ISupportInitialize)(this.dataGrid2)).BeginInit();
      this.xpSoftBarrier1.SuspendLayout();
      this.xpTaskBox3.SuspendLayout();
      this.panel1.SuspendLayout();
      this.panel3.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.dataGrid4)).BeginInit();
      this.xpTaskBox1.SuspendLayout();
      this.panel2.SuspendLayout();
      this.xppanel2.SuspendLayout();
      this.xpTaskBox2.SuspendLayout();
      this.groupBox1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
      this.SuspendLayout();
      // 
      // dataGrid2
      // 
      this.dataGrid2.AllowNavigation = false;
      this.dataGrid2.AlternatingBackColor = System.Drawing.Color.GhostWhite;
      this.dataGrid2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.dataGrid2.BackColor = System.Drawing.Color.GhostWhite;
      this.dataGrid2.BackgroundColor = System.Drawing.Color.White;
      this.dataGrid2.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.dataGrid2.CaptionBackColor = System.Drawing.Color.Black;
      this.dataGrid2.CaptionFont = new System.Drawing.Font("Microsoft Sans Serif", 8F);
      this.dataGrid2.CaptionForeColor = System.Drawing.Color.White;
      this.dataGrid2.CaptionVisible = false;
      this.dataGrid2.DataMember = "";
      this.dataGrid2.FlatMode = true;
      this.dataGrid2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
      this.dataGrid2.ForeColor = System.Drawing.Color.Black;
      this.dataGrid2.GridLineColor = System.Drawing.Color.FromArgb(((System.Byte)(224)), ((System.Byte)(224)), ((System.Byte)(224)));
      this.dataGrid2.HeaderBackColor = System.Drawing.Color.Black;
      this.dataGrid2.HeaderFont = new System.Drawing.Font("Microsoft Sans Serif", 8F);
      this.dataGrid2.HeaderForeColor = System.Drawing.Color.Lavender;
      this.dataGrid2.LinkColor = System.Drawing.Color.Teal;
      this.dataGrid2.Location = new System.Drawing.Point(8, 30);
      this.dataGrid2.Name = "dataGrid2";
      this.dataGrid2.ParentRowsBackColor = System.Drawing.Color.Lavender;
      this.dataGrid2.ParentRowsForeColor = System.Drawing.Color.Gray;
      this.dataGrid2.SelectionBackColor = System.Drawing.Color.Teal;
      this.dataGrid2.SelectionForeColor = System.Drawing.Color.PaleGreen;
      this.dataGrid2.Size = new System.Drawing.Size(402, 136);
      this.dataGrid2.TabIndex = 8;
      this.dataGrid2.Visible = false;
      // 
      // xpSoftBarrier1
      // 
      this.xpSoftBarrier1.BackColor = System.Drawing.Color.Transparent;
      this.xpSoftBarrier1.Controls.Add(this.splitter2);
      this.xpSoftBarrier1.Controls.Add(this.xpTaskBox3);
      this.xpSoftBarrier1.Controls.Add(this.xpTaskBox1);
      this.xpSoftBarrier1.Controls.Add(this.xpTaskBox2);
      this.xpSoftBarrier1.Controls.Add(this.pictureBox1);
      this.xpSoftBarrier1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.xpSoftBarrier1.HeaderText = "      CALRELIO connect Test Cockpit";
      this.xpSoftBarrier1.Location = new System.Drawing.Point(0, 0);
      this.xpSoftBarrier1.Name = "xpSoftBarrier1";
      this.xpSoftBarrier1.Padding = new System.Windows.Forms.Padding(0, 48, 0, 0);
      this.xpSoftBarrier1.ShowHeader = true;
      this.xpSoftBarrier1.Size = new System.Drawing.Size(800, 674);
      this.xpSoftBarrier1.TabIndex = 17;
      this.xpSoftBarrier1.ThemeFormat.BottomBodyColor = System.Drawing.Color.White;
      this.xpSoftBarrier1.ThemeFormat.HeaderHeight = 48;
      this.xpSoftBarrier1.ThemeFormat.HeaderTextColor = System.Drawing.Color.White;
      this.xpSoftBarrier1.ThemeFormat.HeaderTextFont = new System.Drawing.Font("Franklin Gothic Medium", 14F, System.Drawing.FontStyle.Bold);
      this.xpSoftBarrier1.ThemeFormat.LeftHeaderColor = System.Drawing.Color.Black;
      this.xpSoftBarrier1.ThemeFormat.RightHeaderColor = System.Drawing.Color.Black;
      this.xpSoftBarrier1.ThemeFormat.TopBodyColor = System.Drawing.Color.White;
      // 
      // splitter2
      // 
      this.splitter2.BackColor = System.Drawing.Color.White;
      this.splitter2.Cursor = System.Windows.Forms.Cursors.HSplit;
      this.splitter2.Dock = System.Windows.Forms.DockStyle.Top;
      this.splitter2.Location = new System.Drawing.Point(0, 466);
      this.splitter2.Name = "splitter2";
      this.splitter2.Size = new System.Drawing.Size(800, 3);
      this.splitter2.TabIndex = 18;
      this.splitter2.TabStop = false;
      // 
      // xpTaskBox3
      // 
      this.xpTaskBox3.BackColor = System.Drawing.Color.Transparent;
      this.xpTaskBox3.Controls.Add(this.panel1);
      this.xpTaskBox3.Controls.Add(this.xpShowRawXml);
      this.xpTaskBox3.Dock = System.Windows.Forms.DockStyle.Fill;
      this.xpTaskBox3.HeaderText = "Output";
      this.xpTaskBox3.Location = new System.Drawing.Point(0, 466);
      this.xpTaskBox3.Name = "xpTaskBox3";
      this.xpTaskBox3.Padding = new System.Windows.Forms.Padding(4, 44, 4, 4);
      this.xpTaskBox3.Size = new System.Drawing.Size(800, 208);
      this.xpTaskBox3.TabIndex = 17;
      this.xpTaskBox3.ThemeFormat.BodyColor = System.Drawing.Color.White;
      this.xpTaskBox3.ThemeFormat.BodyFont = new System.Drawing.Font("Tahoma", 8F);
      this.xpTaskBox3.ThemeFormat.BodyTextColor = System.Drawing.Color.Black;
      this.xpTaskBox3.ThemeFormat.BorderColor = System.Drawing.Color.White;
      this.xpTaskBox3.ThemeFormat.ChevronDown = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronDown")));
      this.xpTaskBox3.ThemeFormat.ChevronDownHighlight = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronDownHighlight")));
      this.xpTaskBox3.ThemeFormat.ChevronUp = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronUp")));
      this.xpTaskBox3.ThemeFormat.ChevronUpHighlight = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronUpHighlight")));
      this.xpTaskBox3.ThemeFormat.HeaderFont = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
      this.xpTaskBox3.ThemeFormat.HeaderTextColor = System.Drawing.Color.White;
      this.xpTaskBox3.ThemeFormat.HeaderTextHighlightColor = System.Drawing.Color.White;
      this.xpTaskBox3.ThemeFormat.LeftHeaderColor = System.Drawing.Color.Black;
      this.xpTaskBox3.ThemeFormat.RightHeaderColor = System.Drawing.Color.Black;
      // 
      // panel1
      // 
      this.panel1.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(197)), ((System.Byte)(210)), ((System.Byte)(240)));
      this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.panel1.Controls.Add(this.splitter3);
      this.panel1.Controls.Add(this.panel3);
      this.panel1.Controls.Add(this.xpExportTask);
      this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.panel1.Location = new System.Drawing.Point(4, 44);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(792, 160);
      this.panel1.TabIndex = 20;
      // 
      // splitter3
      // 
      this.splitter3.BackColor = System.Drawing.Color.White;
      this.splitter3.Location = new System.Drawing.Point(370, 0);
      this.splitter3.Name = "splitter3";
      this.splitter3.Size = new System.Drawing.Size(3, 158);
      this.splitter3.TabIndex = 19;
      this.splitter3.TabStop = false;
      // 
      // panel3
      // 
      this.panel3.BackColor = System.Drawing.Color.White;
      this.panel3.Controls.Add(this.lbExportStructureName);
      this.panel3.Controls.Add(this.dataGrid4);
      this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
      this.panel3.Location = new System.Drawing.Point(370, 0);
      this.panel3.Name = "panel3";
      this.panel3.Size = new System.Drawing.Size(420, 158);
      this.panel3.TabIndex = 18;
      // 
      // lbExportStructureName
      // 
      this.lbExportStructureName.AutoSize = true;
      this.lbExportStructureName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.lbExportStructureName.Location = new System.Drawing.Point(5, 8);
      this.lbExportStructureName.Name = "lbExportStructureName";
      this.lbExportStructureName.Size = new System.Drawing.Size(44, 15);
      this.lbExportStructureName.TabIndex = 17;
      this.lbExportStructureName.Text = "Name:";
      this.lbExportStructureName.Visible = false;
      // 
      // dataGrid4
      // 
      this.dataGrid4.AllowNavigation = false;
      this.dataGrid4.AlternatingBackColor = System.Drawing.Color.GhostWhite;
      this.dataGrid4.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.dataGrid4.BackColor = System.Drawing.Color.GhostWhite;
      this.dataGrid4.BackgroundColor = System.Drawing.Color.White;
      this.dataGrid4.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.dataGrid4.CaptionBackColor = System.Drawing.Color.RoyalBlue;
      this.dataGrid4.CaptionFont = new System.Drawing.Font("Microsoft Sans Serif", 8F);
      this.dataGrid4.CaptionForeColor = System.Drawing.Color.White;
      this.dataGrid4.CaptionVisible = false;
      this.dataGrid4.DataMember = "";
      this.dataGrid4.FlatMode = true;
      this.dataGrid4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
      this.dataGrid4.ForeColor = System.Drawing.Color.MidnightBlue;
      this.dataGrid4.GridLineColor = System.Drawing.Color.RoyalBlue;
      this.dataGrid4.HeaderBackColor = System.Drawing.Color.MidnightBlue;
      this.dataGrid4.HeaderFont = new System.Drawing.Font("Microsoft Sans Serif", 8F);
      this.dataGrid4.HeaderForeColor = System.Drawing.Color.Lavender;
      this.dataGrid4.LinkColor = System.Drawing.Color.Teal;
      this.dataGrid4.Location = new System.Drawing.Point(8, 30);
      this.dataGrid4.Name = "dataGrid4";
      this.dataGrid4.ParentRowsBackColor = System.Drawing.Color.Lavender;
      this.dataGrid4.ParentRowsForeColor = System.Drawing.Color.MidnightBlue;
      this.dataGrid4.ReadOnly = true;
      this.dataGrid4.SelectionBackColor = System.Drawing.Color.Teal;
      this.dataGrid4.SelectionForeColor = System.Drawing.Color.PaleGreen;
      this.dataGrid4.Size = new System.Drawing.Size(402, 120);
      this.dataGrid4.TabIndex = 10;
      this.dataGrid4.Visible = false;
      // 
      // xpExportTask
      // 
      this.xpExportTask.AutoScroll = true;
      this.xpExportTask.BackColor = System.Drawing.Color.White;
      this.xpExportTask.Dock = System.Windows.Forms.DockStyle.Left;
      this.xpExportTask.Location = new System.Drawing.Point(0, 0);
      this.xpExportTask.Name = "xpExportTask";
      this.xpExportTask.Size = new System.Drawing.Size(370, 158);
      this.xpExportTask.TabIndex = 9;
      // 
      // xpShowRawXml
      // 
      this.xpShowRawXml.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.xpShowRawXml.BackColor = System.Drawing.Color.Transparent;
      this.xpShowRawXml.DisabledLinkColor = System.Drawing.Color.FromArgb(((System.Byte)(96)), ((System.Byte)(96)), ((System.Byte)(96)));
      this.xpShowRawXml.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.xpShowRawXml.Icon = ((System.Drawing.Icon)(resources.GetObject("xpShowRawXml.Icon")));
      this.xpShowRawXml.LinkArea = new System.Windows.Forms.LinkArea(0, 16);
      this.xpShowRawXml.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
      this.xpShowRawXml.LinkColor = System.Drawing.Color.White;
      this.xpShowRawXml.Location = new System.Drawing.Point(658, 20);
      this.xpShowRawXml.Name = "xpShowRawXml";
      this.xpShowRawXml.Size = new System.Drawing.Size(116, 19);
      this.xpShowRawXml.TabIndex = 8;
      this.xpShowRawXml.Text = "Show Xml Result";
      this.xpShowRawXml.Visible = false;
      this.xpShowRawXml.VisitedLinkColor = System.Drawing.Color.FromArgb(((System.Byte)(128)), ((System.Byte)(0)), ((System.Byte)(128)));
      this.xpShowRawXml.LinkClicked += new System.EventHandler(this.xpShowRawXml_LinkClicked);
      // 
      // xpTaskBox1
      // 
      this.xpTaskBox1.BackColor = System.Drawing.Color.Transparent;
      this.xpTaskBox1.Controls.Add(this.llClearAll);
      this.xpTaskBox1.Controls.Add(this.llSelectAll);
      this.xpTaskBox1.Controls.Add(this.cbRollback);
      this.xpTaskBox1.Controls.Add(this.cbCommitWork);
      this.xpTaskBox1.Controls.Add(this.cbAbapDebug);
      this.xpTaskBox1.Controls.Add(this.panel2);
      this.xpTaskBox1.Dock = System.Windows.Forms.DockStyle.Top;
      this.xpTaskBox1.HeaderText = "Input";
      this.xpTaskBox1.Location = new System.Drawing.Point(0, 242);
      this.xpTaskBox1.Name = "xpTaskBox1";
      this.xpTaskBox1.Padding = new System.Windows.Forms.Padding(4, 44, 4, 4);
      this.xpTaskBox1.Size = new System.Drawing.Size(800, 224);
      this.xpTaskBox1.TabIndex = 0;
      this.xpTaskBox1.ThemeFormat.BodyColor = System.Drawing.Color.White;
      this.xpTaskBox1.ThemeFormat.BodyFont = new System.Drawing.Font("Tahoma", 8F);
      this.xpTaskBox1.ThemeFormat.BodyTextColor = System.Drawing.Color.Black;
      this.xpTaskBox1.ThemeFormat.BorderColor = System.Drawing.Color.White;
      this.xpTaskBox1.ThemeFormat.ChevronDown = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronDown")));
      this.xpTaskBox1.ThemeFormat.ChevronDownHighlight = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronDownHighlight")));
      this.xpTaskBox1.ThemeFormat.ChevronUp = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronUp")));
      this.xpTaskBox1.ThemeFormat.ChevronUpHighlight = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronUpHighlight")));
      this.xpTaskBox1.ThemeFormat.HeaderFont = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
      this.xpTaskBox1.ThemeFormat.HeaderTextColor = System.Drawing.Color.White;
      this.xpTaskBox1.ThemeFormat.HeaderTextHighlightColor = System.Drawing.Color.White;
      this.xpTaskBox1.ThemeFormat.LeftHeaderColor = System.Drawing.Color.Black;
      this.xpTaskBox1.ThemeFormat.RightHeaderColor = System.Drawing.Color.Black;
      // 
      // cbRollback
      // 
      this.cbRollback.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.cbRollback.ForeColor = System.Drawing.Color.White;
      this.cbRollback.Location = new System.Drawing.Point(412, 22);
      this.cbRollback.Name = "cbRollback";
      this.cbRollback.Size = new System.Drawing.Size(72, 17);
      this.cbRollback.TabIndex = 21;
      this.cbRollback.Text = "Rollback";
      this.cbRollback.TextAlign = System.Drawing.ContentAlignment.TopLeft;
      this.cbRollback.Visible = false;
      this.cbRollback.CheckedChanged += new System.EventHandler(this.cbRollback_CheckedChanged);
      // 
      // cbCommitWork
      // 
      this.cbCommitWork.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.cbCommitWork.ForeColor = System.Drawing.Color.White;
      this.cbCommitWork.Location = new System.Drawing.Point(517, 22);
      this.cbCommitWork.Name = "cbCommitWork";
      this.cbCommitWork.Size = new System.Drawing.Size(104, 17);
      this.cbCommitWork.TabIndex = 20;
      this.cbCommitWork.Text = "Commit Work";
      this.cbCommitWork.TextAlign = System.Drawing.ContentAlignment.TopLeft;
      this.cbCommitWork.Visible = false;
      this.cbCommitWork.CheckedChanged += new System.EventHandler(this.cbCommitWork_CheckedChanged);
      // 
      // cbAbapDebug
      // 
      this.cbAbapDebug.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.cbAbapDebug.ForeColor = System.Drawing.Color.White;
      this.cbAbapDebug.Location = new System.Drawing.Point(633, 22);
      this.cbAbapDebug.Name = "cbAbapDebug";
      this.cbAbapDebug.Size = new System.Drawing.Size(141, 17);
      this.cbAbapDebug.TabIndex = 6;
      this.cbAbapDebug.Text = "Enable ABAP Debugger";
      this.cbAbapDebug.TextAlign = System.Drawing.ContentAlignment.TopLeft;
      this.cbAbapDebug.Visible = false;
      // 
      // panel2
      // 
      this.panel2.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(197)), ((System.Byte)(210)), ((System.Byte)(240)));
      this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.panel2.Controls.Add(this.splitter1);
      this.panel2.Controls.Add(this.xppanel2);
      this.panel2.Controls.Add(this.xpImportTask);
      this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
      this.panel2.Location = new System.Drawing.Point(4, 44);
      this.panel2.Name = "panel2";
      this.panel2.Size = new System.Drawing.Size(792, 176);
      this.panel2.TabIndex = 19;
      // 
      // splitter1
      // 
      this.splitter1.BackColor = System.Drawing.Color.White;
      this.splitter1.Location = new System.Drawing.Point(370, 0);
      this.splitter1.Name = "splitter1";
      this.splitter1.Size = new System.Drawing.Size(3, 174);
      this.splitter1.TabIndex = 19;
      this.splitter1.TabStop = false;
      // 
      // xppanel2
      // 
      this.xppanel2.BackColor = System.Drawing.Color.White;
      this.xppanel2.Controls.Add(this.lbImportStructureName);
      this.xppanel2.Controls.Add(this.dataGrid2);
      this.xppanel2.Dock = System.Windows.Forms.DockStyle.Fill;
      this.xppanel2.Location = new System.Drawing.Point(370, 0);
      this.xppanel2.Name = "xppanel2";
      this.xppanel2.Size = new System.Drawing.Size(420, 174);
      this.xppanel2.TabIndex = 18;
      // 
      // lbImportStructureName
      // 
      this.lbImportStructureName.AutoSize = true;
      this.lbImportStructureName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.lbImportStructureName.Location = new System.Drawing.Point(5, 8);
      this.lbImportStructureName.Name = "lbImportStructureName";
      this.lbImportStructureName.Size = new System.Drawing.Size(44, 15);
      this.lbImportStructureName.TabIndex = 17;
      this.lbImportStructureName.Text = "Name:";
      this.lbImportStructureName.Visible = false;
      // 
      // xpImportTask
      // 
      this.xpImportTask.AutoScroll = true;
      this.xpImportTask.BackColor = System.Drawing.Color.White;
      this.xpImportTask.Dock = System.Windows.Forms.DockStyle.Left;
      this.xpImportTask.Location = new System.Drawing.Point(0, 0);
      this.xpImportTask.Name = "xpImportTask";
      this.xpImportTask.Size = new System.Drawing.Size(370, 174);
      this.xpImportTask.TabIndex = 7;
      // 
      // xpTaskBox2
      // 
      this.xpTaskBox2.BackColor = System.Drawing.Color.Transparent;
      this.xpTaskBox2.Controls.Add(this.cbPredefinedUC);
      this.xpTaskBox2.Controls.Add(this.groupBox1);
      this.xpTaskBox2.Controls.Add(this.label6);
      this.xpTaskBox2.Controls.Add(this.label5);
      this.xpTaskBox2.Controls.Add(this.xpExecuteBapi);
      this.xpTaskBox2.Controls.Add(this.label4);
      this.xpTaskBox2.Controls.Add(this.label3);
      this.xpTaskBox2.Controls.Add(this.label2);
      this.xpTaskBox2.Controls.Add(this.tbLanguage);
      this.xpTaskBox2.Controls.Add(this.tbPassword);
      this.xpTaskBox2.Controls.Add(this.tbUserName);
      this.xpTaskBox2.Controls.Add(this.cbDestination);
      this.xpTaskBox2.Controls.Add(this.xpLoadInterface);
      this.xpTaskBox2.Controls.Add(this.cbBapiName);
      this.xpTaskBox2.Dock = System.Windows.Forms.DockStyle.Top;
      this.xpTaskBox2.HeaderText = "Options";
      this.xpTaskBox2.Location = new System.Drawing.Point(0, 48);
      this.xpTaskBox2.Name = "xpTaskBox2";
      this.xpTaskBox2.Padding = new System.Windows.Forms.Padding(4, 44, 4, 4);
      this.xpTaskBox2.Size = new System.Drawing.Size(800, 194);
      this.xpTaskBox2.TabIndex = 1;
      this.xpTaskBox2.ThemeFormat.BodyColor = System.Drawing.Color.White;
      this.xpTaskBox2.ThemeFormat.BodyFont = new System.Drawing.Font("Tahoma", 8F);
      this.xpTaskBox2.ThemeFormat.BodyTextColor = System.Drawing.Color.Black;
      this.xpTaskBox2.ThemeFormat.BorderColor = System.Drawing.Color.White;
      this.xpTaskBox2.ThemeFormat.ChevronDown = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronDown2")));
      this.xpTaskBox2.ThemeFormat.ChevronDownHighlight = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronDownHighlight2")));
      this.xpTaskBox2.ThemeFormat.ChevronUp = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronUp2")));
      this.xpTaskBox2.ThemeFormat.ChevronUpHighlight = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronUpHighlight2")));
      this.xpTaskBox2.ThemeFormat.HeaderFont = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
      this.xpTaskBox2.ThemeFormat.HeaderTextColor = System.Drawing.Color.White;
      this.xpTaskBox2.ThemeFormat.HeaderTextHighlightColor = System.Drawing.Color.White;
      this.xpTaskBox2.ThemeFormat.LeftHeaderColor = System.Drawing.Color.Black;
      this.xpTaskBox2.ThemeFormat.RightHeaderColor = System.Drawing.Color.Black;
      // 
      // cbPredefinedUC
      // 
      this.cbPredefinedUC.AutoSize = true;
      this.cbPredefinedUC.Location = new System.Drawing.Point(96, 135);
      this.cbPredefinedUC.Name = "cbPredefinedUC";
      this.cbPredefinedUC.Size = new System.Drawing.Size(157, 17);
      this.cbPredefinedUC.TabIndex = 24;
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
      this.groupBox1.Size = new System.Drawing.Size(416, 82);
      this.groupBox1.TabIndex = 23;
      this.groupBox1.TabStop = false;
      this.groupBox1.Text = "Information";
      // 
      // progressBar1
      // 
      this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.progressBar1.Location = new System.Drawing.Point(13, 67);
      this.progressBar1.Maximum = 6;
      this.progressBar1.Name = "progressBar1";
      this.progressBar1.Size = new System.Drawing.Size(399, 10);
      this.progressBar1.Step = 1;
      this.progressBar1.TabIndex = 27;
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
      this.lbStatusText.Size = new System.Drawing.Size(391, 16);
      this.lbStatusText.TabIndex = 23;
      this.lbStatusText.Text = "Ready.";
      // 
      // label6
      // 
      this.label6.Location = new System.Drawing.Point(7, 164);
      this.label6.Name = "label6";
      this.label6.Size = new System.Drawing.Size(87, 16);
      this.label6.TabIndex = 21;
      this.label6.Text = "Function Name:";
      this.label6.TextAlign = System.Drawing.ContentAlignment.TopRight;
      // 
      // label5
      // 
      this.label5.Location = new System.Drawing.Point(222, 93);
      this.label5.Name = "label5";
      this.label5.Size = new System.Drawing.Size(68, 16);
      this.label5.TabIndex = 20;
      this.label5.Text = "Language:";
      this.label5.TextAlign = System.Drawing.ContentAlignment.TopRight;
      // 
      // xpExecuteBapi
      // 
      this.xpExecuteBapi.BackColor = System.Drawing.Color.Transparent;
      this.xpExecuteBapi.DisabledLinkColor = System.Drawing.Color.FromArgb(((System.Byte)(96)), ((System.Byte)(96)), ((System.Byte)(96)));
      this.xpExecuteBapi.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.xpExecuteBapi.Icon = ((System.Drawing.Icon)(resources.GetObject("xpExecuteBapi.Icon")));
      this.xpExecuteBapi.LinkArea = new System.Windows.Forms.LinkArea(0, 7);
      this.xpExecuteBapi.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
      this.xpExecuteBapi.LinkColor = System.Drawing.Color.Black;
      this.xpExecuteBapi.Location = new System.Drawing.Point(477, 166);
      this.xpExecuteBapi.Name = "xpExecuteBapi";
      this.xpExecuteBapi.Size = new System.Drawing.Size(69, 15);
      this.xpExecuteBapi.TabIndex = 7;
      this.xpExecuteBapi.Text = "Execute";
      this.xpExecuteBapi.Visible = false;
      this.xpExecuteBapi.VisitedLinkColor = System.Drawing.Color.FromArgb(((System.Byte)(128)), ((System.Byte)(0)), ((System.Byte)(128)));
      this.xpExecuteBapi.LinkClicked += new System.EventHandler(this.xpExecuteBapi_LinkClicked);
      // 
      // label4
      // 
      this.label4.Location = new System.Drawing.Point(38, 116);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(56, 16);
      this.label4.TabIndex = 19;
      this.label4.Text = "Password:";
      this.label4.TextAlign = System.Drawing.ContentAlignment.TopRight;
      // 
      // label3
      // 
      this.label3.Location = new System.Drawing.Point(23, 93);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(71, 16);
      this.label3.TabIndex = 18;
      this.label3.Text = "User Name:";
      this.label3.TextAlign = System.Drawing.ContentAlignment.TopRight;
      // 
      // label2
      // 
      this.label2.Location = new System.Drawing.Point(30, 55);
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
      this.tbLanguage.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cbBapiName_KeyDown);
      // 
      // tbPassword
      // 
      this.tbPassword.Location = new System.Drawing.Point(96, 113);
      this.tbPassword.Name = "tbPassword";
      this.tbPassword.PasswordChar = '*';
      this.tbPassword.Size = new System.Drawing.Size(120, 20);
      this.tbPassword.TabIndex = 2;
      this.tbPassword.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cbBapiName_KeyDown);
      // 
      // tbUserName
      // 
      this.tbUserName.Location = new System.Drawing.Point(96, 90);
      this.tbUserName.Name = "tbUserName";
      this.tbUserName.Size = new System.Drawing.Size(120, 20);
      this.tbUserName.TabIndex = 1;
      this.tbUserName.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cbBapiName_KeyDown);
      // 
      // cbDestination
      // 
      this.cbDestination.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbDestination.Location = new System.Drawing.Point(96, 52);
      this.cbDestination.Name = "cbDestination";
      this.cbDestination.Size = new System.Drawing.Size(248, 21);
      this.cbDestination.TabIndex = 0;
      this.cbDestination.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cbBapiName_KeyDown);
      // 
      // xpLoadInterface
      // 
      this.xpLoadInterface.BackColor = System.Drawing.Color.Transparent;
      this.xpLoadInterface.DisabledLinkColor = System.Drawing.Color.FromArgb(((System.Byte)(96)), ((System.Byte)(96)), ((System.Byte)(96)));
      this.xpLoadInterface.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.xpLoadInterface.Icon = ((System.Drawing.Icon)(resources.GetObject("xpLoadInterface.Icon")));
      this.xpLoadInterface.LinkArea = new System.Windows.Forms.LinkArea(0, 14);
      this.xpLoadInterface.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
      this.xpLoadInterface.LinkColor = System.Drawing.Color.Black;
      this.xpLoadInterface.Location = new System.Drawing.Point(368, 166);
      this.xpLoadInterface.Name = "xpLoadInterface";
      this.xpLoadInterface.Size = new System.Drawing.Size(103, 15);
      this.xpLoadInterface.TabIndex = 5;
      this.xpLoadInterface.Text = "Load Interface";
      this.xpLoadInterface.VisitedLinkColor = System.Drawing.Color.FromArgb(((System.Byte)(128)), ((System.Byte)(0)), ((System.Byte)(128)));
      this.xpLoadInterface.LinkClicked += new System.EventHandler(this.xpLoadInterface_LinkClicked);
      // 
      // cbBapiName
      // 
      this.cbBapiName.Location = new System.Drawing.Point(96, 161);
      this.cbBapiName.Name = "cbBapiName";
      this.cbBapiName.Size = new System.Drawing.Size(248, 21);
      this.cbBapiName.TabIndex = 4;
      this.cbBapiName.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cbBapiName_KeyDown);
      // 
      // pictureBox1
      // 
      this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
      this.pictureBox1.Location = new System.Drawing.Point(8, 8);
      this.pictureBox1.Name = "pictureBox1";
      this.pictureBox1.Size = new System.Drawing.Size(32, 32);
      this.pictureBox1.TabIndex = 19;
      this.pictureBox1.TabStop = false;
      // 
      // imageList1
      // 
      this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
      this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
      this.imageList1.Images.SetKeyName(0, "");
      // 
      // llSelectAll
      // 
      this.llSelectAll.ActiveLinkColor = System.Drawing.Color.White;
      this.llSelectAll.AutoSize = true;
      this.llSelectAll.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.llSelectAll.ForeColor = System.Drawing.Color.White;
      this.llSelectAll.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
      this.llSelectAll.LinkColor = System.Drawing.Color.White;
      this.llSelectAll.Location = new System.Drawing.Point(52, 20);
      this.llSelectAll.Name = "llSelectAll";
      this.llSelectAll.Size = new System.Drawing.Size(57, 15);
      this.llSelectAll.TabIndex = 22;
      this.llSelectAll.TabStop = true;
      this.llSelectAll.Text = "Select All";
      this.llSelectAll.Visible = false;
      this.llSelectAll.VisitedLinkColor = System.Drawing.Color.Black;
      this.llSelectAll.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llSelectAll_LinkClicked);
      // 
      // llClearAll
      // 
      this.llClearAll.ActiveLinkColor = System.Drawing.Color.White;
      this.llClearAll.AutoSize = true;
      this.llClearAll.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.llClearAll.ForeColor = System.Drawing.Color.White;
      this.llClearAll.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
      this.llClearAll.LinkColor = System.Drawing.Color.White;
      this.llClearAll.Location = new System.Drawing.Point(115, 20);
      this.llClearAll.Name = "llClearAll";
      this.llClearAll.Size = new System.Drawing.Size(52, 15);
      this.llClearAll.TabIndex = 23;
      this.llClearAll.TabStop = true;
      this.llClearAll.Text = "Clear All";
      this.llClearAll.Visible = false;
      this.llClearAll.VisitedLinkColor = System.Drawing.Color.Black;
      this.llClearAll.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llClearAll_LinkClicked);
      // 
      // frmTestBapi
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(800, 674);
      this.Controls.Add(this.xpSoftBarrier1);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Name = "frmTestBapi";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "CALRELIO connect Test Cockpit";
      this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
      this.Load += new System.EventHandler(this.frmTestBapi_Load);
      ((System.ComponentModel.ISupportInitialize)(this.dataGrid2)).EndInit();
      this.xpSoftBarrier1.ResumeLayout(false);
      this.xpTaskBox3.ResumeLayout(false);
      this.panel1.ResumeLayout(false);
      this.panel3.ResumeLayout(false);
      this.panel3.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.dataGrid4)).EndInit();
      this.xpTaskBox1.ResumeLayout(false);
      this.xpTaskBox1.PerformLayout();
      this.panel2.ResumeLayout(false);
      this.xppanel2.ResumeLayout(false);
      this.xppanel2.PerformLayout();
      this.xpTaskBox2.ResumeLayout(false);
      this.xpTaskBox2.PerformLayout();
      this.groupBox1.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
      this.ResumeLayout(false);

    }
    #endregion

    #region " Structures "

    /// <summary>
    /// Turns a default value text from the interface into the form used for the control's initial
    /// Value. Date types are reformatted by type id, and other types are checked against the
    /// declared length.
    /// </summary>
    private object ConvertToNetType(string str, ParamStructure ps) {

      if (ps.Datatype.Datatype == typeof (DateTime)) {
        // Type id 133: the text is padded with zeros to 8 characters and dots are inserted after
        // the 2nd and 4th characters, so "1234" becomes "12340000" and then "12.34.0000". The
        // literal "SY-DATUM" is replaced with the current short date string.
        if (ps.Datatype.UniqueDataTypeId == 133) {
          if (str == "SY-DATUM") {
            return DateTime.Now.ToShortDateString(); 
          }
          str = str.Trim().PadRight(8, '0');
          return str.Insert(2, ".").Insert(5, ".");
        }

        // Type id 134: the text is padded to 6 characters and colons are added the same way, so
        // "123" becomes "123000" and then "12:30:00".
        if (ps.Datatype.UniqueDataTypeId == 134) {
          str = str.Trim().PadRight(6, '0');
          return str.Insert(2, ":").Insert(5, ":");
        }  
      } else {
        // A default longer than the declared length is dropped, so length 3 with "ABCD" gives an
        // empty string.
        if (str.Length > ps.Datatype.Length) { return ""; }
      }


      return str;
    }

    /// <summary>
    /// Shows a status message and moves the progress bar. Pass null to keep the current text, and
    /// -1 to keep the current progress value.
    /// </summary>
    private void showStatusInfo(string strStatus, int intValue) {
      if (strStatus != null) {
	  	//Sanitise the String
		strStatus = strStatus.Replace("\n", " ").Replace("\t", " ");

        // Long messages are cut to 120 characters with the full text in the tooltip, so a
        // 150-character error shows its first 120 characters and hovering shows the rest. Shorter
        // messages clear the tooltip.
        if (strStatus.Length > 120) {
          lbStatusText.Text = strStatus.Substring(0,120);
          toolTip1.SetToolTip(lbStatusText,strStatus);
        } else {
          lbStatusText.Text =strStatus;
          toolTip1.SetToolTip(lbStatusText,"");
        }

        // Repaints at once so the text appears before the synchronous remote call that usually
        // follows.
        lbStatusText.Refresh();
      }

      if (intValue > -1) {
        // Values must lie within 0..6, the progress bar's range.
        progressBar1.Value = intValue;
      }
  
    }

    /// <summary>
    /// Checks or unchecks every import parameter checkbox, which decides what Execute sends; any
    /// exception is ignored.
    /// </summary>
    private void SetSelection(bool Selected)
    {
        try
        {
            foreach (Control ctl in this.xpImportTask.Controls)
            {
                CheckBox cb = ctl as CheckBox;
                if (cb != null)
                    cb.Checked = Selected;
            }
        }
        catch { }
    }

    /// <summary>
    /// Adds one row for a parameter at vertical offset xCoord. Import rows (iMode 1) get a
    /// selection checkbox and editable controls. Other modes get disabled controls with no
    /// Validated handler. Structures get a "Show Details..." link instead of an input control.
    /// </summary>
    private void addStructure(Panel panel, ParamStructure ps, int xCoord, int iMode) {
      // iMode  0=Both 1=Import 2=Export
      int colName    = 20;
      int colControl = 170;
      int colWidth   = 150;

      // Every import parameter starts selected; Execute later sends only the parameters whose
      // checkbox is still checked.
      if (iMode == 1) {
        CheckBox cb = new CheckBox();
        cb.Tag     = ps;
        cb.Checked = true;
        cb.Text    = "";
        cb.Left    = 4;
        cb.Width   = 16;
        cb.Top     = xCoord-2;
        panel.Controls.Add(cb);
      }

      Label lb = new Label();
      // A "* " prefix marks import parameters that are not optional. The text is then cut to 20
      // characters plus "...", so a 25-character name shows its first 20 characters.
      lb.Text = ps.IsOptional || iMode != 1 ? ps.Name : "* " + ps.Name;

      if (lb.Text.Length > colName) {
        lb.Text = lb.Text.Substring(0,colName) + "...";
      }
      
      toolTip1.SetToolTip(lb, string.Format("{0}\n{1}", ps.Name, ps.Description));

      lb.Left = 22;
      lb.Top = xCoord + 2;
      lb.Width = colControl;
      panel.Controls.Add(lb);     

      if (ps.Definition == null) {
        #region "datetime"
        if (ps.Datatype.Datatype == typeof(DateTime)) {
          TextBox tb = new TextBox();
          tb.Tag   = ps;
          tb.Left  = colControl + 22;
          tb.Top   = xCoord;
          tb.Width = 75;
          tb.MaxLength = 10;
          tb.Enabled = (iMode == 1);
          // Only enabled (import) boxes write user edits back; the call below still runs for every
          // box and stores the initial text.
          if ( tb.Enabled ) { tb.Validated += new EventHandler(this.tb_Validated_date); }

          // An unparsable initial value falls back to the minimum DateTime, both in ps.Value and
          // in the box.
          try {
            tb.Text = DateTime.Parse(ps.Value.ToString()).ToShortDateString();
          }
          catch {
            ps.Value = new DateTime(1, 1, 1);
            tb.Text  = "01.01.0001";
          }
          // Called directly so ps.Value matches the displayed text before the user edits anything.
          tb_Validated_date(tb, null);

          panel.Controls.Add(tb);
          toolTip1.SetToolTip(tb, "Date");

          // Calendar button for editable dates; its Tag is the text box that pictureBox1_Click
          // writes the chosen date into.
          if (iMode == 1) {
            PictureBox pb = new PictureBox();
            pb.Tag        = tb;
            pb.Left       = tb.Left + tb.Width + 5;
            pb.Top        = xCoord;
            pb.Size       = new System.Drawing.Size(16, 16);
            pb.SizeMode   = PictureBoxSizeMode.StretchImage;
            pb.Image      = imageList1.Images[0];
            pb.Click     += new EventHandler(this.pictureBox1_Click);

            panel.Controls.Add(pb);
          }

          return;
        }
        #endregion

        #region "timespan"
        if (ps.Datatype.Datatype == typeof(TimeSpan)) {
          TextBox tb  = new TextBox();
          tb.Tag   = ps;
          tb.Left  = colControl + 22;
          tb.Top   = xCoord;
          tb.Width = 60;
          tb.MaxLength = 8;
          tb.Enabled = (iMode == 1);
          if ( tb.Enabled ) { tb.Validated += new EventHandler(this.tb_Validated_time); }

          // Unparsable time values show as zero.
          try {
            tb.Text = TimeSpan.Parse(ps.Value.ToString()).ToString();
          }
          catch {
            tb.Text = "00:00:00";
          }
          tb_Validated_time(tb, null);

          panel.Controls.Add(tb);
          toolTip1.SetToolTip(tb, "Time");

          return;
        }
        #endregion

        #region "uint32"
        // Each integer type gets a NumericUpDown bounded by that type's own range, so
        // nud_Validated's conversion back to the type cannot overflow.
        if (ps.Datatype.Datatype == typeof(uint)) {
          NumericUpDown nud  = new NumericUpDown();
          nud.Tag   = ps;
          nud.Left  = colControl + 22;
          nud.Top   = xCoord;
          nud.Width = colWidth;
          nud.Minimum = Convert.ToDecimal(uint.MinValue);
          nud.Maximum = Convert.ToDecimal(uint.MaxValue);
          nud.DecimalPlaces = ps.Datatype.Decimals;
          nud.Enabled = (iMode == 1);
          if ( nud.Enabled ) { nud.Validated += new EventHandler(this.nud_Validated); }
          
          try {
            nud.Value = Convert.ToDecimal(ps.Value);
          }
          catch {
            // When the stored value cannot become a decimal or lies outside the range, the control
            // starts at 0.
            nud.Value = Convert.ToDecimal(0);
          }
          // Calling the handler immediately stores the converted control value in ps.Value.
          nud_Validated(nud, null);
          
          panel.Controls.Add(nud);
          toolTip1.SetToolTip(nud, "UInt32");

          return;
        }
        #endregion

        #region "uint16"
        if (ps.Datatype.Datatype == typeof(ushort)) {
          NumericUpDown nud  = new NumericUpDown();
          nud.Tag   = ps;
          nud.Left  = colControl + 22;
          nud.Top   = xCoord;
          nud.Width = colWidth;
          nud.Minimum = Convert.ToDecimal(ushort.MinValue);
          nud.Maximum = Convert.ToDecimal(ushort.MaxValue);
          nud.DecimalPlaces = ps.Datatype.Decimals;
          nud.Enabled = (iMode == 1);
          if ( nud.Enabled ) { nud.Validated += new EventHandler(this.nud_Validated); }
          
          try {
            nud.Value = Convert.ToDecimal(ps.Value);
          }
          catch {
            nud.Value = Convert.ToDecimal(0);
          }
          nud_Validated(nud, null);
          
          panel.Controls.Add(nud);
          toolTip1.SetToolTip(nud, "UInt16");

          return;
        }
        #endregion

        #region "byte"
        if (ps.Datatype.Datatype == typeof(byte)) {
          NumericUpDown nud  = new NumericUpDown();
          nud.Tag   = ps;
          nud.Left  = colControl + 22;
          nud.Top   = xCoord;
          nud.Width = colWidth;
          nud.Minimum = Convert.ToDecimal(byte.MinValue);
          nud.Maximum = Convert.ToDecimal(byte.MaxValue);
          nud.DecimalPlaces = ps.Datatype.Decimals;
          nud.Enabled = (iMode == 1);
          if ( nud.Enabled ) { nud.Validated += new EventHandler(this.nud_Validated); }
          
          try {
            nud.Value = Convert.ToDecimal(ps.Value);
          }
          catch {
            nud.Value = Convert.ToDecimal(0);
          }
          nud_Validated(nud, null);
          
          panel.Controls.Add(nud);
          toolTip1.SetToolTip(nud, "Byte");

          return;
        }
        #endregion

        #region "sbyte"
        if (ps.Datatype.Datatype == typeof(sbyte)) {
          NumericUpDown nud  = new NumericUpDown();
          nud.Tag   = ps;
          nud.Left  = colControl + 22;
          nud.Top   = xCoord;
          nud.Width = colWidth;
          nud.Minimum = Convert.ToDecimal(sbyte.MinValue);
          nud.Maximum = Convert.ToDecimal(sbyte.MaxValue);
          nud.DecimalPlaces = ps.Datatype.Decimals;
          nud.Enabled = (iMode == 1);
          if ( nud.Enabled ) { nud.Validated += new EventHandler(this.nud_Validated); }
          
          try {
            nud.Value = Convert.ToDecimal(ps.Value);
          }
          catch {
            nud.Value = Convert.ToDecimal(0);
          }
          nud_Validated(nud, null);
          
          panel.Controls.Add(nud);
          toolTip1.SetToolTip(nud, "SByte");

          return;
        }
        #endregion

        #region "double"
        if (ps.Datatype.Datatype == typeof(double)) {
          NumericUpDown nud  = new NumericUpDown();
          nud.Tag   = ps;
          nud.Left  = colControl + 22;
          nud.Top   = xCoord;
          nud.Width = colWidth;
          // Double uses the full decimal range because NumericUpDown works in decimal.
          nud.Minimum = decimal.MinValue;
          nud.Maximum = decimal.MaxValue;
          nud.DecimalPlaces = ps.Datatype.Decimals;
          nud.Enabled = (iMode == 1);
          if ( nud.Enabled ) { nud.Validated += new EventHandler(this.nud_Validated); }
          
          try {
            nud.Value = Convert.ToDecimal(ps.Value);
          }
          catch {
            nud.Value = Convert.ToDecimal(0);
          }
          nud_Validated(nud, null);
          
          panel.Controls.Add(nud);
          toolTip1.SetToolTip(nud, "'Double");

          return;
        }
        #endregion

        #region "Int64"
        if (ps.Datatype.Datatype == typeof(long)) {
          NumericUpDown nud  = new NumericUpDown();
          nud.Tag   = ps;
          nud.Left  = colControl + 22;
          nud.Top   = xCoord;
          nud.Width = colWidth;
          nud.Minimum = Convert.ToDecimal(long.MinValue);
          nud.Maximum = Convert.ToDecimal(long.MaxValue);
          nud.DecimalPlaces = ps.Datatype.Decimals;
          nud.Enabled = (iMode == 1);
          if ( nud.Enabled ) { nud.Validated += new EventHandler(this.nud_Validated); }
          
          try {
            nud.Value = Convert.ToDecimal(ps.Value);
          }
          catch {
            nud.Value = Convert.ToDecimal(0);
          }
          nud_Validated(nud, null);
          
          panel.Controls.Add(nud);
          toolTip1.SetToolTip(nud, "Int64");

          return;
        }
        #endregion

        #region "Int32"
        if (ps.Datatype.Datatype == typeof(int)) {
          NumericUpDown nud  = new NumericUpDown();
          nud.Tag   = ps;
          nud.Left  = colControl + 22;
          nud.Top   = xCoord;
          nud.Width = colWidth;
          nud.Minimum = Convert.ToDecimal(int.MinValue);
          nud.Maximum = Convert.ToDecimal(int.MaxValue);
          // Signed 32-bit and 16-bit values always use zero decimal places, whatever the type's
          // Decimals says.
          nud.DecimalPlaces = 0;
          nud.Enabled = (iMode == 1);
          if ( nud.Enabled ) { nud.Validated += new EventHandler(this.nud_Validated); }
          
          try {
            nud.Value = Convert.ToDecimal(ps.Value);
          }
          catch {
            nud.Value = Convert.ToDecimal(0);
          }
          nud_Validated(nud, null);
          
          panel.Controls.Add(nud);
          toolTip1.SetToolTip(nud, "Int32");

          return;
        }
        #endregion

        #region "Int16"
        if (ps.Datatype.Datatype == typeof(short)) {
          NumericUpDown nud  = new NumericUpDown();
          nud.Tag   = ps;
          nud.Left  = colControl + 22;
          nud.Top   = xCoord;
          nud.Width = colWidth;
          nud.Minimum = Convert.ToDecimal(short.MinValue);
          nud.Maximum = Convert.ToDecimal(short.MaxValue);
          nud.DecimalPlaces = 0;
          nud.Enabled = (iMode == 1);
          if ( nud.Enabled ) { nud.Validated += new EventHandler(this.nud_Validated); }
          
          try {
            nud.Value = Convert.ToDecimal(ps.Value);
          }
          catch {
            nud.Value = Convert.ToDecimal(0);
          }
          nud_Validated(nud, null);
          
          panel.Controls.Add(nud);
          toolTip1.SetToolTip(nud, "Int16");

          return;
        }
        #endregion

        #region "Money"
        if (ps.Datatype.Datatype == typeof(decimal)) {
          NumericUpDown nud  = new NumericUpDown();
          nud.Tag   = ps;
          nud.Left  = colControl + 22;
          nud.Top   = xCoord;
          nud.Width = colWidth;
          nud.Minimum = decimal.MinValue;
          nud.Maximum = decimal.MaxValue;
          nud.DecimalPlaces = ps.Datatype.Decimals;
          nud.Enabled = (iMode == 1);
          if ( nud.Enabled ) { nud.Validated += new EventHandler(this.nud_Validated); }
          
          try {
            nud.Value = Convert.ToDecimal(ps.Value);
          }
          catch {
            nud.Value = Convert.ToDecimal(0);
          }
          nud_Validated(nud, null);
          
          panel.Controls.Add(nud);
          toolTip1.SetToolTip(nud, "Decimal");

          return;
        }
        #endregion

        // Any other simple type is edited as text, limited to the declared length.
        TextBox tbStr = new TextBox();
        tbStr.Tag  = ps;
        tbStr.Left = colControl + 22;
        tbStr.Top  = xCoord;
        tbStr.Width = colWidth;
        tbStr.MaxLength = ps.Datatype.Length;
        tbStr.Enabled = (iMode == 1);
        if ( tbStr.Enabled ) { tbStr.Validated += new EventHandler(this.tb_Validated); }

        // Byte array values are shown as text decoded with the system default encoding;
        // tb_Validated encodes them back the same way.
        if (ps.Value != null)
          tbStr.Text = ps.Datatype.Datatype == typeof(byte[]) 
                        ? System.Text.Encoding.Default.GetString((byte[]) ps.Value)
                        : ps.Value.ToString();
        else
          tbStr.Text = "";

        tb_Validated(tbStr, null);

        panel.Controls.Add(tbStr);
        // The tooltip shows the length, or "(variable)" for a byte array whose MaxLength reads
        // back as 0.
        toolTip1.SetToolTip(tbStr, ps.Datatype.Datatype == typeof(byte[]) 
                                    ? string.Format("Byte Array with Length {0}", tbStr.MaxLength > 0 ? tbStr.MaxLength.ToString() : "(variable)") 
                                    : string.Format("String with Length {0}", tbStr.MaxLength));
      } else {
        // Structure or table parameter: the link opens its Datatable in the grid tied to this
        // panel.
        SteepValley.Windows.Forms.XPLinkedLabelIcon xppl = new SteepValley.Windows.Forms.XPLinkedLabelIcon();
        xppl.Text           = "Show Details...";
        xppl.Tag            = ps;
        xppl.Left           = colControl + 22;
        xppl.Top            = xCoord + 2;
        xppl.Width          = colWidth;
        xppl.LinkBehavior   = LinkBehavior.NeverUnderline;
        xppl.LinkClicked   += new EventHandler(this.btn_LinkClicked);
        panel.Controls.Add(xppl);
      }
    }

    /// <summary>
    /// Rebuilds the parameter panels from the collections: 0 rebuilds both, 1 the import panel
    /// only, 2 the export panel only. Progress ends at 0 and the status at "Ready" even if building
    /// fails.
    /// </summary>
    private void setMasks(int iMode) {
      this.showStatusInfo("Generating mask. Please wait...", 0);
      // iMode  0=Both 1=Import 2=Export
      try {
        if (iMode == 0 || iMode == 1) {
          // Rows start 10 pixels down and are 23 pixels apart, so the third parameter sits at 56.
          int i = 10;
          xpImportTask.Controls.Clear();
          // The panel's Tag points at its grid, which btn_LinkClicked uses to show structure
          // contents.
          xpImportTask.Tag = this.dataGrid2;

          foreach (ParamStructure ps in this.pscolImport) {
            addStructure(xpImportTask, ps, i, 1);
            i = i + 23; 
          }
        }

        if (iMode == 0 || iMode == 2) {
          int i = 10;
          xpExportTask.Controls.Clear();
          xpExportTask.Tag = this.dataGrid4;

          foreach (ParamStructure ps in this.pscolExport) {
            addStructure(xpExportTask, ps, i, 2);
            i = i + 23; 
          }
        }
      }
      finally {
        this.showStatusInfo("Ready", 0);
      }
    }

    /// <summary>
    /// Clears Value and Datatable of each parameter and hides the grid and caption belonging to
    /// that collection; the collection is matched by reference to the field.
    /// </summary>
    private void deleteResultSets(ParamStructureCollection paramCol) {
      foreach (ParamStructure ps in paramCol) {
        ps.Value      = null;
        ps.Datatable  = null; 
      }

      if (paramCol == this.pscolExport) { 
        dataGrid4.Visible                = false;
        lbExportStructureName.Visible    = false;
      }

      if (paramCol == this.pscolImport) {
        dataGrid2.Visible                = false;
        lbImportStructureName.Visible    = false;
      }

    }
    #endregion

    #region " Events Section "

    /// <summary>
    /// Reaches the grid through sender.Parent.Tag and the caption label through grid.Tag, both set
    /// in advance by setMasks and the load handler.
    /// </summary>
    private void btn_LinkClicked(object sender, EventArgs e) {
      Control cSender   = (Control) (SteepValley.Windows.Forms.XPLinkedLabelIcon) sender;
      Panel myPanel     = (Panel) cSender.Parent;
      ParamStructure ps = (ParamStructure) cSender.Tag;
      DataGrid myGrid   = (DataGrid) myPanel.Tag;
      myGrid.DataSource = ps.Datatable;
      myGrid.Visible    = true;

      Label lb          = (Label) myGrid.Tag;
      lb.Text           = String.Format("{0}: {1}", ps.IsTable ? "Table" : "Structure", ps.Name);
      lb.Visible        = true;
    }

    /// <summary>
    /// Stores the parsed date in the parameter. On bad input it shows an error, returns focus to
    /// the box and restores the last stored value; other failures are ignored.
    /// </summary>
    private void tb_Validated_date(object sender, EventArgs e) {
      try {
        TextBox tb        = (TextBox) sender;
        ParamStructure ps = (ParamStructure) tb.Tag;

        try {
          ps.Value = DateTime.Parse(tb.Text);
        }
        catch {
          MessageBox.Show(String.Format("Please correct the date in the Field {0}", ps.Name), Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
          tb.Focus();
          tb.Text = ((DateTime) ps.Value).ToShortDateString();
        }
      }
      catch {}
      
    }

    /// <summary>
    /// Same as the date handler, but parses a TimeSpan.
    /// </summary>
    private void tb_Validated_time(object sender, EventArgs e) {
      try {
        TextBox tb        = (TextBox) sender;
        ParamStructure ps = (ParamStructure) tb.Tag;

        try {
          ps.Value = TimeSpan.Parse(tb.Text);
        }
        catch {
          MessageBox.Show(String.Format("Please correct the time in the Field {0}", ps.Name), Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
          tb.Focus();
          tb.Text = ((TimeSpan) ps.Value).ToString();
        }
      }
      catch {}
      
    }

    /// <summary>
    /// Converts the decimal back to the parameter's own type, so a uint parameter receives a uint;
    /// on failure ps.Value keeps its old value.
    /// </summary>
    private void nud_Validated(object sender, EventArgs e) {
      try {
        NumericUpDown tb  = (NumericUpDown) sender;
        ParamStructure ps = (ParamStructure) tb.Tag;
        ps.Value = Convert.ChangeType(tb.Value, ps.Datatype.Datatype);
      }
      catch {}
    }

    /// <summary>
    /// Byte array parameters store the text encoded with the system default encoding; all other
    /// types store the text unchanged.
    /// </summary>
    private void tb_Validated(object sender, EventArgs e) {
      try {
        TextBox tb        = (TextBox) sender;
        ParamStructure ps = (ParamStructure) tb.Tag;

        if (ps.Datatype.Datatype == typeof(byte[]))
          ps.Value = System.Text.Encoding.Default.GetBytes(tb.Text);
        else
          ps.Value = tb.Text;
      }
      catch {}
    }

    /// <summary>
    /// Runs the selected function with the checked import parameters and shows the output. It needs
    /// _RemotingConnection, _UserCredentials and _SelectedBapiName from a successful interface
    /// load, which is the only place this link is made visible.
    /// </summary>
    private void xpExecuteBapi_LinkClicked(object sender, EventArgs e) {
      showStatusInfo("Execute ABAP Function. Please wait...", 0);
      try {
        // Credentials are required unless predefined credentials are checked; throwing here sends
        // control to the catch at the end.
        if ( (tbUserName.Text == "" || tbPassword.Text == "") && !cbPredefinedUC.Checked){ throw new Exception("You have to enter a Username and Password."); }

        showStatusInfo(null, 1);

        // Output from an earlier run is cleared before the new call.
        deleteResultSets(pscolExport);

        try {
          showStatusInfo(null, 2);
          ServiceObjectModelFunctionApi NetRfcLib = new ServiceObjectModelFunctionApi();
          NetRfcLib.SetConnection(_RemotingConnection, _UserCredentials);
          NetRfcLib.SetBackendDebug(cbAbapDebug.Checked);

          // Build Importlist
          ParamStructureCollection pscolMapped = new ParamStructureCollection();
          // Only checked rows in the import panel are sent; unchecked parameters are left out of
          // the call completely.
          foreach (System.Windows.Forms.Control c in xpImportTask.Controls) {
            if (c is System.Windows.Forms.CheckBox) {
              CheckBox cb   = (CheckBox) c;
              if (cb.Checked) {
                pscolMapped.Add((ParamStructure) cb.Tag);
              }
            }
          }

          showStatusInfo(null, 3);
          try {
            // The connection is held so the call and the optional commit or rollback share it. The
            // finally releases it even when the call throws.
            NetRfcLib.HoldConnection();
            DateTime dt = DateTime.Now;

            NetRfcLib.CallFunction(_SelectedBapiName, pscolMapped, ref pscolExport);

            // At most one of Commit Work and Rollback is checked, because each box clears the
            // other when checked.
            if (cbCommitWork.Checked) {
              NetRfcLib.CommitWork();
            }

            if (cbRollback.Checked) {
              NetRfcLib.Rollback();
            }

            TimeSpan tsSpan   = DateTime.Now.Subtract(dt);
            // Adds minutes, seconds and milliseconds, so 1 min 2 s 345 ms shows as "62345 ms".
            lbElapsedTime.Text= String.Format("{0} ms", (tsSpan.Minutes * 60 * 1000) + (tsSpan.Seconds * 1000) + tsSpan.Milliseconds);
            showStatusInfo(null, 4);
            LastXmlResponse = NetRfcLib.GetLastXmlResponse();
          }
          finally {
            NetRfcLib.ReleaseConnection();
          }

          showStatusInfo(null, 5);
          showStatusInfo(null, 6);
        }
        finally {
          this.showStatusInfo("Function successfully called.", 0);
          // Runs after success or failure and rebuilds only the export panel from pscolExport.
          // When the call failed, the catch below replaces the status text with the error.
          setMasks(2);
        }
      }
      catch (Exception ex) {
        this.showStatusInfo("Error: " + ex.Message, 0);
        MessageBox.Show(ex.Message, Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    /// <summary>
    /// Return selected Destination's Connection Information
    /// </summary>
    private RemotingConnection getConnectionInformation()
    {
        // Accepts only a selected destination with a positive id; anything else throws the message
        // the caller shows.
        DestinationInfo selDest= this.cbDestination.SelectedItem as DestinationInfo;
        if (selDest != null && selDest.DestinationId > 0)
        {
            return new RemotingConnection()
            {
                isLocalRunning = true,
                tmpDestinationId = selDest.DestinationId
            };
        }

      throw new Exception("You have to choose a Destination.");
    }

    /// <summary>
    /// Reads the function's interface and rebuilds both parameter collections and panels. It saves
    /// the connection, credentials and function name for Execute, and makes the run options visible
    /// only when it gets through all the steps.
    /// </summary>
    private void xpLoadInterface_LinkClicked(object sender, EventArgs e) {
      showStatusInfo("Reflecting Function Interface. Please wait...", 0);
      try {
        // Hides all earlier results and run options first, so a failed load leaves nothing from
        // the previous function able to run.
        LastXmlResponse                  = null;
        dataGrid2.Visible                = false;
        dataGrid4.Visible                = false;
        lbExportStructureName.Visible    = false;
        lbImportStructureName.Visible    = false;
        this.xpExecuteBapi.Visible       = false;
        this.cbAbapDebug.Visible         = false;
        this.cbCommitWork.Visible        = false;
        this.cbRollback.Visible          = false;
        this.llClearAll.Visible          = false;
        this.llSelectAll.Visible         = false; 

        pscolExport.Clear();
        pscolImport.Clear();
      
        try {
          _RemotingConnection = getConnectionInformation();
          showStatusInfo(null, 1);

          // Credentials are checked after the destination, so a missing destination is reported
          // first.
          if ( (tbUserName.Text == "" || tbPassword.Text == "")  && (! cbPredefinedUC.Checked) ) { throw new Exception("You have to enter a Username and Password."); }

          _UserCredentials = DestinationDetails.GetConnectionString(tbUserName.Text,tbPassword.Text, cbPredefinedUC.Checked);
          if (cbBapiName.Text.Trim() == "") { throw new Exception("You must enter a Rfc Function name."); }

          // The name is upper-cased before use, so typing it in lower case gives the same lookup.
          _SelectedBapiName = cbBapiName.Text.ToUpper();
          showStatusInfo(null, 2);

          Reflector reflector = new Reflector(_RemotingConnection,_UserCredentials);

          showStatusInfo(null, 3);
          DateTime dt       = DateTime.Now;
          collectionParameter colParam = reflector.GetFunctionInterface(_SelectedBapiName,"E");

          this.showStatusInfo("Reflect Parameter Interface. Please wait...", 4);
          foreach (Parameter param in colParam) {
            // Parameters of type "X" are skipped. Type "T", or ABAP type "h" (case-insensitive),
            // marks the parameter as a table.
            if (param.parameterType != "X") {
              ParamStructure ps = new ParamStructure();
              ps.Name           = param.name;
              ps.Description   =  param.description;
              ps.IsOptional     = param.IsOptional == "X";
              ps.IsTable        = false;
              
              if (param.parameterType == "T") {
                ps.IsTable      = true;
              } else {
                if (param.AbapDataType.Trim().ToLower() == "h") {
                  ps.IsTable    = true;
                }
              }

              ps.Datatype       = Converter.ToServiceObjectModelType(param.AbapDataType, param.fieldLength, param.decimals);

              // Default values have single quotes removed and are trimmed before conversion, so
              // "'ABC'" becomes "ABC".
              if (param.defaultValue.Trim() != "") {
                ps.Value        = ConvertToNetType(param.defaultValue.Replace("'","").Trim(), ps);
              }

              // ABAP types u, v and h, or a blank type with a table name, are treated as
              // structures and their field list is read into Definition.
              if (param.AbapDataType.Trim().ToLower() == "u" || 
                  param.AbapDataType.Trim().ToLower() == "v" ||
                  param.AbapDataType.Trim().ToLower() == "h" ||
                  (param.AbapDataType.Trim() == "" && param.tableName.Trim() != ""))  
              {
                ps.Definition = new ParamStructureCollection();

                // The -1 progress value keeps the bar where it is while the status text changes.
                this.showStatusInfo("Reflect Structure Definition. Please wait...", -1);

                int iSize = 0;
                collectionFields coll = null; 
                reflector.GetStructureDefinition(param.tableName, ref iSize, ref coll);

                foreach (Fields field in coll) {
                  // Fields of ABAP type "L" are left out of the structure definition.
                  if (field.AbapDataType != "L") {
                    ParamStructure subps = new ParamStructure();
                    subps.Name          = field.fieldName;
                    subps.Datatype      = Converter.ToServiceObjectModelType(field.AbapDataType, field.fieldLength, field.decimals);
                    ps.Definition.Add(subps);
                  }
                }
              }
              
              // Type "E" goes only to the export list and "I" only to the import list; any other
              // type is cloned into both.
              if (param.parameterType != "E") {
                this.pscolImport.Add(ps.Clone(1));
              }

              if (param.parameterType != "I") {
                this.pscolExport.Add(ps.Clone(0));
              }
            }
          }

          TimeSpan tsSpan   = DateTime.Now.Subtract(dt);
          // Only seconds and milliseconds are counted here, so 2 s 50 ms shows as "2050 ms".
          lbElapsedTime.Text= String.Format("{0} ms", (tsSpan.Seconds * 1000) +  tsSpan.Milliseconds);

          this.xpExecuteBapi.Visible      = true;
          this.cbAbapDebug.Visible        = true;
          this.cbCommitWork.Visible       = true;
          this.cbRollback.Visible         = true;
          this.llSelectAll.Visible        = true;
          this.llClearAll.Visible         = true;

          showStatusInfo(null, 5);
        }
        finally {
          this.showStatusInfo("Ready.", 0);
          // Always rebuilds both panels from whatever the collections hold, so a failure part way
          // through shows only the parameters read before it.
          setMasks(0);
        }
      }
      catch (Exception ex) {
        this.showStatusInfo("Error: " + ex.Message, 0);
        MessageBox.Show(ex.Message, Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }


    /// <summary>
    /// Opens the stored response in a modal window; the link is only visible while a response is
    /// stored.
    /// </summary>
    private void xpShowRawXml_LinkClicked(object sender, EventArgs e) {
      frmRawXml m_frmRawXml    = new frmRawXml();
      m_frmRawXml.strXmlStream = LastXmlResponse;
      m_frmRawXml.ShowDialog(); 
    }

    private void pictureBox1_Click(object sender, EventArgs e) {
      if (sender is PictureBox) {
        try {
          PictureBox pb = (PictureBox) sender;
          // Only calendar icons carry a TextBox in Tag. The box's current text must parse as a
          // date, or the error is shown in a message box.
          if (pb.Tag is TextBox) {
            TextBox tb = (TextBox) pb.Tag;

            frmCalendar frmCalendar = new frmCalendar();
            frmCalendar.SelectedDate = DateTime.Parse(tb.Text);
            
            if (frmCalendar.ShowDialog() == DialogResult.OK) {
              // Focus goes to the box before its text changes, so leaving it later runs
              // tb_Validated_date and stores the chosen date.
              tb.Focus();
              tb.Text = frmCalendar.SelectedDate.ToShortDateString();
            }
          } 
        }
        catch (Exception ex) {
          MessageBox.Show(ex.Message, Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);   
        }
      }
    }

    #endregion

    /// <summary>
    /// Shared by the destination, user, password, language and function name fields: pressing Enter
    /// in any of them loads the interface.
    /// </summary>
    private void cbBapiName_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
      if (e.KeyCode == Keys.Return) {
        xpLoadInterface_LinkClicked(null, null); 
      }
    }

    /// <summary>
    /// Together with cbCommitWork_CheckedChanged this keeps Commit Work and Rollback from both
    /// being checked.
    /// </summary>
    private void cbRollback_CheckedChanged(object sender, System.EventArgs e) {
      if (cbRollback.Checked) {
        cbCommitWork.Checked = false;
      }
    }

    private void cbCommitWork_CheckedChanged(object sender, System.EventArgs e) {
      if (cbCommitWork.Checked) {
        cbRollback.Checked = false;
      }
    }

    private void cbPredefinedUC_CheckedChanged(object sender, EventArgs e) {
      // With predefined credentials the user name, password and language boxes are disabled and
      // the credential check is skipped.
      tbUserName.Enabled = tbPassword.Enabled = tbLanguage.Enabled = ! cbPredefinedUC.Checked;
    }

    private void llSelectAll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        // Selects every import parameter for the next Execute.
        SetSelection(true);
    }

    private void llClearAll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        // Deselects every import parameter, so Execute sends none of them until some are checked
        // again.
        SetSelection(false);
    }
  }
}
