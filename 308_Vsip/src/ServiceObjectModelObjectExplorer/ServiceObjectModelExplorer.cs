/*
 * A Windows Forms control meant for a Visual Studio tool window: a toolbar of picture-box buttons,
 * a tree of objects and a status line. On load it calls LoadAllItems(false) and then starts a 500
 * ms timer. Tree nodes carry their data in Tag, and nodes that can be expanded get a placeholder
 * child so the tree draws an expand glyph before their real children exist. Selection reaches
 * Visual Studio through a SelectionContainer that is handed to an ITrackSelection.
 * GetCurrentProject is a static helper that finds the project holding the active document through
 * the DTE automation model.
 */
using System;

using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Threading;

using SourceCode.ServiceObjectModel.Server;
using SourceCode.ServiceObjectModel.Server.Repository.Configuration;
using SourceCode.ServiceObjectModel.Server.Repository.Information;
using SourceCode.ServiceObjectModel.Server.Repository.Information.SystemInformation;
using SourceCode.ServiceObjectModel.Server.Repository.Information.Identifiers;
using Info = SourceCode.ServiceObjectModel.Server.Repository.Information;
using Config = SourceCode.ServiceObjectModel.Server.Repository.Configuration;
using Definitions = SourceCode.ServiceObjectModel.Server.UI.Admin.ObjectDefinitions;
using SourceCode.ServiceObjectModel.Server.UI.Admin.MenuSuite;
using SourceCode.ServiceObjectModel.Composer.Package.Object;
using Microsoft.VisualStudio.Shell.Interop;

using Wizard = Microsoft.VisualStudio.TemplateWizard;
using XPExplorer = SourceCode.ServiceObjectModel.Applications.WizardLibrary.XmlPropertyCtrls.XPTree.XPExplorerDialog;
using NodeNameValidator = SourceCode.ServiceObjectModel.Server.UI.Admin.ObjectNameValidator.NodeNameValidator;
using System.Drawing.Imaging;

namespace ServiceObjectModelObjectExplorer
{
   /// <summary>
   /// User control for the ServiceObjectModelExplorer.
   /// </summary>
   [Guid("9fb7b349-48a9-4f35-81c6-a61e6544e7be")]
   public partial class ServiceObjectModelExplorer : System.Windows.Forms.UserControl
   {
      #region WinForm Variables

      /// <summary>
      /// Buttons come in pairs drawn at almost the same spot: refresh1 and server1 are visible
      /// small icons, and refresh2 and server2 start hidden. Entering the small one and leaving the
      /// large one are wired to separate handlers. Both members of a pair click into the same
      /// handler.
      /// </summary>
      private System.Windows.Forms.PictureBox server1;
      private System.Windows.Forms.PictureBox refresh2;
      private System.Windows.Forms.PictureBox refresh1;
      private System.Windows.Forms.PictureBox server2;
      private System.Windows.Forms.TreeView objectTree;

      /// <summary>
      /// Tree image list: the tree uses image 0 by default, and nodes pick other images by casting
      /// ObjectTreeImageIndex values.
      /// </summary>
      public System.Windows.Forms.ImageList nodeImages;

      private System.ComponentModel.IContainer components;
      private System.Windows.Forms.Panel panel1;
      private System.Windows.Forms.PictureBox pbAnimatedLogo;
      private System.Windows.Forms.Panel panel2;
      private System.Windows.Forms.Panel panel4;
      private System.Windows.Forms.Panel panelProgressInfo;

      private Microsoft.VisualStudio.Shell.Interop.IVsWindowFrame windowFrame;

      /// <summary>
      /// Owned by this control and passed to Visual Studio each time TrackSelection is assigned.
      /// </summary>
      private Microsoft.VisualStudio.Shell.SelectionContainer selectionContainer = new Microsoft.VisualStudio.Shell.SelectionContainer();

      private System.Windows.Forms.ContextMenu cmiNetFramework;
      private PictureBox pictureBox1;
      private PictureBox pictureBox2;
      private ToolTip toolTip1;
      private System.Windows.Forms.Timer timer1;

      private SourceCode.ServiceObjectModel.Server.UI.Admin.MenuSuite.MenuEx menuExtender = new SourceCode.ServiceObjectModel.Server.UI.Admin.MenuSuite.MenuEx();
      /// <summary>
      /// The red, yellow and green status images share the location (248, 8). Red and green both
      /// click into pictureBox4_Click, and yellow has no click handler.
      /// </summary>
      private PictureBox pbStatusRed;
      private PictureBox pbStatusYellow;
      private PictureBox pbStatusGreen;
      private ImageList popupImages;
      private Microsoft.VisualStudio.OLE.Interop.IServiceProvider vsServiceProvider;

      private SourceCode.ServiceObjectModel.Server.UI.Admin.MenuSuite.VisualStudioMenuPainter vsMenuPainter = new SourceCode.ServiceObjectModel.Server.UI.Admin.MenuSuite.VisualStudioMenuPainter();

      #endregion

      #region Constants
      // Nothing to see here...move along!
      private const string DUMMY_TAG = "dummy";
      // The following are the major nodes in the explorer.
      private const string QUERY_TAG = "Queries";
      private const string REPORT_TAG = "Reports";
      private const string BOR_TAG = "Business Objects";
      private const string RFC_TAG = "Rfc / Bapi Explorer";
      private const string OBJ_TAG = "Abap Objects";
      private const string WEBMETHODS_TAG = "Webservices";
      #endregion



      #region TrackSelection Variables

      /// <summary>
      /// Stays null until the host assigns TrackSelection.
      /// </summary>
      private Microsoft.VisualStudio.Shell.Interop.ITrackSelection trackSelection;



      /// <summary>
      /// Gets or sets the track selection handle
      /// </summary>
      internal Microsoft.VisualStudio.Shell.Interop.ITrackSelection TrackSelection
      {
         get
         {
            return trackSelection;
         }
         set
         {
            // A null track-selection service is rejected before any state changes.
            if (value == null)
               throw new ArgumentNullException("TrackSelection");

            trackSelection = value;
            // The container's lists are cleared before OnSelectChange, so the first notification
            // carries an empty selection.
            selectionContainer.SelectableObjects = null;
            selectionContainer.SelectedObjects = null;
            trackSelection.OnSelectChange((Microsoft.VisualStudio.Shell.Interop.ISelectionContainer)selectionContainer);
         }
      }

      #endregion

      #region Db Variables

      public object application
      {
         get
         {
            // The DTE object is fetched from the global service provider on every read; the setter
            // discards its value.
            return
                Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(EnvDTE.DTE));
         }
         set { }
      }
      #endregion

      #region frameControl Variables

      /// <summary>
      /// Reference for the explorer
      /// </summary>
      public IVsWindowFrame Frame
      {
         get { return windowFrame; }
         set { windowFrame = value; }
      }

      #endregion

      #region Drag Variables

      private bool IsComponentDragging;
      private System.Windows.Forms.TreeNode OldNode;
      private System.Windows.Forms.TreeNode tempToolTipNode;

      #endregion

      #region TreeView Functions

      private System.Windows.Forms.Label lbStatusText;
      private PictureBox pictureBox3;
      private PictureBox pictureBox4;
      private Thread processThread;

      /// <summary>
      /// Runs forever with no exit condition, so it only stops when the thread is ended from
      /// outside. Every 500 ms it adds one to DotCounter, going 1, 2, 3 and then back to 1.
      /// PadRight with length 10 + n adds n dots, so the label cycles through "Processing.",
      /// "Processing.." and "Processing...".
      /// </summary>
      private void ProcessThread()
      {
         long startTicks = DateTime.Now.Ticks;
         int DotCounter = 0;

         while (true) 
         {
            pbAnimatedLogo.Refresh();
            // Update the status message
            if (TimeSpan.FromTicks(DateTime.Now.Ticks - startTicks).Milliseconds >= 500)
            {
               startTicks = DateTime.Now.Ticks;
               if (DotCounter < 3)
                  ++DotCounter;
               else
                  DotCounter = 1;
               string sTemp = "Processing";
               lbStatusText.Text = sTemp.PadRight(sTemp.Length + DotCounter,'.');

            }
            // Sleep(0) gives up the rest of the time slice so other threads can run between passes
            // of the loop.
            Thread.Sleep(0); // Process others..
         }
      }
      /// <summary>
      /// Handle the start processing animation
      /// </summary>
      private void OnStartProcessing()
      {
         try
         {
            // Any exception from these UI updates is swallowed, so the caller continues even if
            // the status could not be shown.
            Cursor = Cursors.WaitCursor;
            this.pbAnimatedLogo.Visible= false; ;
            lbStatusText.Text = "Processing...";
            // Refresh repaints at once instead of waiting for the message loop, so the new text
            // shows even while the UI thread stays busy.
            this.Refresh();
         }
         catch
         {
         }
         finally
         {
         }
      }

      /// <summary>
      /// Handle the end processing animation
      /// </summary>
      private void OnEndProcessing()
      {
         try
         {
         }
         catch{}
         finally
         {
            try
            {
               // Runs from the finally block and swallows its own exceptions, so the cursor and
               // the "Ready." text are reset without throwing.
               Cursor = Cursors.Default;
               lbStatusText.Text = "Ready.";
               this.pbAnimatedLogo.Visible= false;
               this.Refresh();
            }
            catch{}
         }

      }
      #endregion

      public ServiceObjectModelExplorer()
      {
         InitializeComponent();

         // The window frame is attached later through the Frame property.
         Frame = null;
      }

      #region Class Dispose

      /// <summary>
      /// Clean up any resources being used.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         if (disposing && components != null)
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      #endregion


      #region Component Designer generated code

      /// <summary>
      /// Required method for Designer support - do not modify
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
         this.components = new System.ComponentModel.Container();
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServiceObjectModelExplorer));
         this.server1 = new System.Windows.Forms.PictureBox();
         this.refresh2 = new System.Windows.Forms.PictureBox();
         this.refresh1 = new System.Windows.Forms.PictureBox();
         this.server2 = new System.Windows.Forms.PictureBox();
         this.objectTree = new System.Windows.Forms.TreeView();
         this.cmiNetFramework = new System.Windows.Forms.ContextMenu();
         this.nodeImages = new System.Windows.Forms.ImageList(this.components);
         this.panel1 = new System.Windows.Forms.Panel();
         this.panel2 = new System.Windows.Forms.Panel();
         this.panelProgressInfo = new System.Windows.Forms.Panel();
         this.pbAnimatedLogo = new System.Windows.Forms.PictureBox();
         this.panel4 = new System.Windows.Forms.Panel();
         this.lbStatusText = new System.Windows.Forms.Label();
         this.pbStatusRed = new System.Windows.Forms.PictureBox();
         this.pictureBox1 = new System.Windows.Forms.PictureBox();
         this.pictureBox2 = new System.Windows.Forms.PictureBox();
         this.pbStatusGreen = new System.Windows.Forms.PictureBox();
         this.pbStatusYellow = new System.Windows.Forms.PictureBox();
         this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
         this.timer1 = new System.Windows.Forms.Timer(this.components);
         this.popupImages = new System.Windows.Forms.ImageList(this.components);
         this.pictureBox3 = new System.Windows.Forms.PictureBox();
         this.pictureBox4 = new System.Windows.Forms.PictureBox();
         ((System.ComponentModel.ISupportInitialize)(this.server1)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.refresh2)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.refresh1)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.server2)).BeginInit();
         this.panel1.SuspendLayout();
         this.panel2.SuspendLayout();
         this.panelProgressInfo.SuspendLayout();
         ((System.ComponentModel.ISupportInitialize)(this.pbAnimatedLogo)).BeginInit();
         this.panel4.SuspendLayout();
         ((System.ComponentModel.ISupportInitialize)(this.pbStatusRed)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.pbStatusGreen)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.pbStatusYellow)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.pictureBox4)).BeginInit();
         this.SuspendLayout();
         // 
         // server1
         // 
         this.server1.Image = ((System.Drawing.Image)(resources.GetObject("server1.Image")));
         this.server1.Location = new System.Drawing.Point(33, 8);
         this.server1.Name = "server1";
         this.server1.Size = new System.Drawing.Size(14, 16);
         this.server1.TabIndex = 9;
         this.server1.TabStop = false;
         this.server1.Click += new System.EventHandler(this.server2_Click);
         this.server1.MouseEnter += new System.EventHandler(this.server1_MouseEnter);
         // 
         // refresh2
         // 
         this.refresh2.Image = ((System.Drawing.Image)(resources.GetObject("refresh2.Image")));
         this.refresh2.Location = new System.Drawing.Point(4, 5);
         this.refresh2.Name = "refresh2";
         this.refresh2.Size = new System.Drawing.Size(23, 22);
         this.refresh2.TabIndex = 8;
         this.refresh2.TabStop = false;
         this.toolTip1.SetToolTip(this.refresh2, "Refresh");
         this.refresh2.Visible = false;
         this.refresh2.Click += new System.EventHandler(this.refresh2_Click);
         this.refresh2.MouseLeave += new System.EventHandler(this.refresh2_MouseLeave);
         // 
         // refresh1
         // 
         this.refresh1.Image = ((System.Drawing.Image)(resources.GetObject("refresh1.Image")));
         this.refresh1.Location = new System.Drawing.Point(8, 8);
         this.refresh1.Name = "refresh1";
         this.refresh1.Size = new System.Drawing.Size(18, 19);
         this.refresh1.TabIndex = 7;
         this.refresh1.TabStop = false;
         this.refresh1.Click += new System.EventHandler(this.refresh2_Click);
         this.refresh1.MouseEnter += new System.EventHandler(this.refresh1_MouseEnter);
         // 
         // server2
         // 
         this.server2.Image = ((System.Drawing.Image)(resources.GetObject("server2.Image")));
         this.server2.Location = new System.Drawing.Point(29, 5);
         this.server2.Name = "server2";
         this.server2.Size = new System.Drawing.Size(23, 22);
         this.server2.TabIndex = 10;
         this.server2.TabStop = false;
         this.toolTip1.SetToolTip(this.server2, "Configure Destinations");
         this.server2.Visible = false;
         this.server2.Click += new System.EventHandler(this.server2_Click);
         this.server2.MouseLeave += new System.EventHandler(this.server2_MouseLeave);
         // 
         // objectTree
         // 
         this.objectTree.AllowDrop = true;
         this.objectTree.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
         this.objectTree.ContextMenu = this.cmiNetFramework;
         this.objectTree.Dock = System.Windows.Forms.DockStyle.Fill;
         this.objectTree.ForeColor = System.Drawing.Color.Black;
         this.objectTree.ImageIndex = 0;
         this.objectTree.ImageList = this.nodeImages;
         this.objectTree.ItemHeight = 18;
         this.objectTree.Location = new System.Drawing.Point(0, 0);
         this.objectTree.Name = "objectTree";
         this.objectTree.SelectedImageIndex = 0;
         this.objectTree.ShowNodeToolTips = true;
         this.objectTree.Size = new System.Drawing.Size(280, 80);
         this.objectTree.TabIndex = 6;
         this.objectTree.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.objectTree_BeforeExpand);
         this.objectTree.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.objectTree_ItemDrag);
         this.objectTree.DragDrop += new System.Windows.Forms.DragEventHandler(this.objectTree_DragDrop);
         this.objectTree.DragEnter += new System.Windows.Forms.DragEventHandler(this.objectTree_DragEnter);
         this.objectTree.DragOver += new System.Windows.Forms.DragEventHandler(this.objectTree_DragOver);
         this.objectTree.DragLeave += new System.EventHandler(this.objectTree_DragLeave);
         this.objectTree.GiveFeedback += new System.Windows.Forms.GiveFeedbackEventHandler(this.objectTree_GiveFeedback);
         this.objectTree.KeyDown += new System.Windows.Forms.KeyEventHandler(this.objectTree_KeyDown);
         this.objectTree.MouseDown += new System.Windows.Forms.MouseEventHandler(this.objectTree_MouseDown_1);
         this.objectTree.MouseMove += new System.Windows.Forms.MouseEventHandler(this.objectTree_MouseMove);
         // 
         // cmiNetFramework
         // 
         this.cmiNetFramework.Popup += new System.EventHandler(this.cmiNetFramework_Popup);
         // 
         // nodeImages
         // 
         this.nodeImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("nodeImages.ImageStream")));
         this.nodeImages.TransparentColor = System.Drawing.Color.Transparent;
         this.nodeImages.Images.SetKeyName(0, "");
         this.nodeImages.Images.SetKeyName(1, "systems16.png");
         this.nodeImages.Images.SetKeyName(2, "System16.png");
         this.nodeImages.Images.SetKeyName(3, "");
         this.nodeImages.Images.SetKeyName(4, "");
         this.nodeImages.Images.SetKeyName(5, "");
         this.nodeImages.Images.SetKeyName(6, "");
         this.nodeImages.Images.SetKeyName(7, "Delete16.png");
         this.nodeImages.Images.SetKeyName(8, "folder_delete_16.ico");
         this.nodeImages.Images.SetKeyName(9, "ObjectsOpen16.png");
         this.nodeImages.Images.SetKeyName(10, "system_options_16.ico");
         this.nodeImages.Images.SetKeyName(11, "file_update_16.ico");
         this.nodeImages.Images.SetKeyName(12, "CustomMethod16.png");
         this.nodeImages.Images.SetKeyName(13, "Report16.ico");
         this.nodeImages.Images.SetKeyName(14, "");
         this.nodeImages.Images.SetKeyName(15, "");
         this.nodeImages.Images.SetKeyName(16, "Query.ico");
         this.nodeImages.Images.SetKeyName(17, "");
         this.nodeImages.Images.SetKeyName(18, "blocknode.ico");
         this.nodeImages.Images.SetKeyName(19, "Service16.png");
         this.nodeImages.Images.SetKeyName(20, "close_16.ico");
         this.nodeImages.Images.SetKeyName(21, "open_16.ico");
         this.nodeImages.Images.SetKeyName(22, "MethodsOpen16.png");
         this.nodeImages.Images.SetKeyName(23, "MethodsClosed16.png");
         this.nodeImages.Images.SetKeyName(24, "");
         this.nodeImages.Images.SetKeyName(25, "DevelopmentKit16.png");
         this.nodeImages.Images.SetKeyName(26, "MyComputer16.png");
         this.nodeImages.Images.SetKeyName(27, "Types16.png");
         this.nodeImages.Images.SetKeyName(28, "Structures16.png");
         this.nodeImages.Images.SetKeyName(29, "Tables16.png");
         this.nodeImages.Images.SetKeyName(30, "Collection16.png");
         this.nodeImages.Images.SetKeyName(31, "");
         this.nodeImages.Images.SetKeyName(32, "");
         this.nodeImages.Images.SetKeyName(33, "");
         this.nodeImages.Images.SetKeyName(34, "ApplicationIcon1_16.ico");
         this.nodeImages.Images.SetKeyName(35, "Object16.png");
         this.nodeImages.Images.SetKeyName(36, "ObjectAdd.ico");
         this.nodeImages.Images.SetKeyName(37, "");
         this.nodeImages.Images.SetKeyName(38, "");
         this.nodeImages.Images.SetKeyName(39, "");
         this.nodeImages.Images.SetKeyName(40, "AddServiceObject16.png");
         this.nodeImages.Images.SetKeyName(41, "query_add_16.ico");
         this.nodeImages.Images.SetKeyName(42, "report_add_16.ico");
         this.nodeImages.Images.SetKeyName(43, "WorkSpaceIcon.ico");
         this.nodeImages.Images.SetKeyName(44, "lock.png");
         this.nodeImages.Images.SetKeyName(45, "folder_gear.png");
         this.nodeImages.Images.SetKeyName(46, "document_table_16.ico");
         this.nodeImages.Images.SetKeyName(47, "gear_private.png");
         this.nodeImages.Images.SetKeyName(48, "gear_locked_private.png");
         this.nodeImages.Images.SetKeyName(49, "modem_earth.png");
         this.nodeImages.Images.SetKeyName(50, "folder.png");
         this.nodeImages.Images.SetKeyName(51, "flash.png");
         this.nodeImages.Images.SetKeyName(52, "");
         this.nodeImages.Images.SetKeyName(53, "");
         this.nodeImages.Images.SetKeyName(54, "");
         this.nodeImages.Images.SetKeyName(55, "");
         this.nodeImages.Images.SetKeyName(56, "");
         this.nodeImages.Images.SetKeyName(57, "");
         this.nodeImages.Images.SetKeyName(58, "");
         this.nodeImages.Images.SetKeyName(59, "");
         this.nodeImages.Images.SetKeyName(60, "Connector16.png");
         // 
         // panel1
         // 
         this.panel1.Controls.Add(this.pictureBox4);
         this.panel1.Controls.Add(this.pictureBox3);
         this.panel1.Controls.Add(this.pbStatusRed);
         this.panel1.Controls.Add(this.pictureBox1);
         this.panel1.Controls.Add(this.pictureBox2);
         this.panel1.Controls.Add(this.refresh2);
         this.panel1.Controls.Add(this.server2);
         this.panel1.Controls.Add(this.server1);
         this.panel1.Controls.Add(this.refresh1);
         this.panel1.Controls.Add(this.pbStatusGreen);
         this.panel1.Controls.Add(this.pbStatusYellow);
         this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
         this.panel1.Location = new System.Drawing.Point(0, 0);
         this.panel1.Name = "panel1";
         this.panel1.Size = new System.Drawing.Size(280, 32);
         this.panel1.TabIndex = 11;
         // 
         // panel2
         // 
         this.panel2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                     | System.Windows.Forms.AnchorStyles.Left)
                     | System.Windows.Forms.AnchorStyles.Right)));
         this.panel2.Controls.Add(this.objectTree);
         this.panel2.Location = new System.Drawing.Point(0, 32);
         this.panel2.Name = "panel2";
         this.panel2.Size = new System.Drawing.Size(280, 80);
         this.panel2.TabIndex = 14;
         // 
         // panelProgressInfo
         // 
         this.panelProgressInfo.Controls.Add(this.pbAnimatedLogo);
         this.panelProgressInfo.Controls.Add(this.panel4);
         this.panelProgressInfo.Dock = System.Windows.Forms.DockStyle.Bottom;
         this.panelProgressInfo.Location = new System.Drawing.Point(0, 112);
         this.panelProgressInfo.Name = "panelProgressInfo";
         this.panelProgressInfo.Size = new System.Drawing.Size(280, 24);
         this.panelProgressInfo.TabIndex = 15;
         // 
         // pbAnimatedLogo
         // 
         this.pbAnimatedLogo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
         this.pbAnimatedLogo.Image = ((System.Drawing.Image)(resources.GetObject("pbAnimatedLogo.Image")));
         this.pbAnimatedLogo.Location = new System.Drawing.Point(259, 3);
         this.pbAnimatedLogo.Name = "pbAnimatedLogo";
         this.pbAnimatedLogo.Size = new System.Drawing.Size(18, 18);
         this.pbAnimatedLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
         this.pbAnimatedLogo.TabIndex = 13;
         this.pbAnimatedLogo.TabStop = false;
         this.pbAnimatedLogo.Visible = false;
         // 
         // panel4
         // 
         this.panel4.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                     | System.Windows.Forms.AnchorStyles.Left)
                     | System.Windows.Forms.AnchorStyles.Right)));
         this.panel4.Controls.Add(this.lbStatusText);
         this.panel4.Location = new System.Drawing.Point(0, 5);
         this.panel4.Name = "panel4";
         this.panel4.Size = new System.Drawing.Size(256, 16);
         this.panel4.TabIndex = 0;
         // 
         // lbStatusText
         // 
         this.lbStatusText.AutoSize = true;
         this.lbStatusText.Location = new System.Drawing.Point(0, 2);
         this.lbStatusText.Name = "lbStatusText";
         this.lbStatusText.Size = new System.Drawing.Size(41, 13);
         this.lbStatusText.TabIndex = 0;
         this.lbStatusText.Text = "Ready.";
         // 
         // pbStatusRed
         // 
         this.pbStatusRed.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
         this.pbStatusRed.Image = ((System.Drawing.Image)(resources.GetObject("pbStatusRed.Image")));
         this.pbStatusRed.Location = new System.Drawing.Point(248, 8);
         this.pbStatusRed.Name = "pbStatusRed";
         this.pbStatusRed.Size = new System.Drawing.Size(24, 21);
         this.pbStatusRed.TabIndex = 13;
         this.pbStatusRed.TabStop = false;
         this.toolTip1.SetToolTip(this.pbStatusRed, "Start CALRELIO connect Server");
         this.pbStatusRed.Click += new System.EventHandler(this.pictureBox4_Click);
         // 
         // pictureBox1
         // 
         this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
         this.pictureBox1.Location = new System.Drawing.Point(54, 5);
         this.pictureBox1.Name = "pictureBox1";
         this.pictureBox1.Size = new System.Drawing.Size(23, 22);
         this.pictureBox1.TabIndex = 12;
         this.pictureBox1.TabStop = false;
         this.toolTip1.SetToolTip(this.pictureBox1, "Settings");
         this.pictureBox1.Visible = false;
         this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);
         this.pictureBox1.MouseLeave += new System.EventHandler(this.pictureBox1_MouseLeave);
         // 
         // pictureBox2
         // 
         this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
         this.pictureBox2.Location = new System.Drawing.Point(58, 8);
         this.pictureBox2.Name = "pictureBox2";
         this.pictureBox2.Size = new System.Drawing.Size(14, 16);
         this.pictureBox2.TabIndex = 11;
         this.pictureBox2.TabStop = false;
         this.pictureBox2.MouseEnter += new System.EventHandler(this.pictureBox2_MouseEnter);
         // 
         // pbStatusGreen
         // 
         this.pbStatusGreen.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
         this.pbStatusGreen.Image = ((System.Drawing.Image)(resources.GetObject("pbStatusGreen.Image")));
         this.pbStatusGreen.Location = new System.Drawing.Point(248, 8);
         this.pbStatusGreen.Name = "pbStatusGreen";
         this.pbStatusGreen.Size = new System.Drawing.Size(24, 21);
         this.pbStatusGreen.TabIndex = 15;
         this.pbStatusGreen.TabStop = false;
         this.toolTip1.SetToolTip(this.pbStatusGreen, "Stop CALRELIO connect Server");
         this.pbStatusGreen.Click += new System.EventHandler(this.pictureBox4_Click);
         // 
         // pbStatusYellow
         // 
         this.pbStatusYellow.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
         this.pbStatusYellow.Image = ((System.Drawing.Image)(resources.GetObject("pbStatusYellow.Image")));
         this.pbStatusYellow.Location = new System.Drawing.Point(248, 8);
         this.pbStatusYellow.Name = "pbStatusYellow";
         this.pbStatusYellow.Size = new System.Drawing.Size(24, 21);
         this.pbStatusYellow.TabIndex = 14;
         this.pbStatusYellow.TabStop = false;
         // 
         // toolTip1
         // 
         this.toolTip1.AutomaticDelay = 10;
         this.toolTip1.AutoPopDelay = 1500;
         this.toolTip1.InitialDelay = 10;
         this.toolTip1.ReshowDelay = 2;
         this.toolTip1.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
         this.toolTip1.ToolTipTitle = "Information";
         this.toolTip1.UseAnimation = false;
         this.toolTip1.UseFading = false;
         // 
         // timer1
         // 
         this.timer1.Interval = 500;
         this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
         // 
         // popupImages
         // 
         this.popupImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("popupImages.ImageStream")));
         this.popupImages.TransparentColor = System.Drawing.Color.Transparent;
         this.popupImages.Images.SetKeyName(0, "AddServiceObject16.png");
         this.popupImages.Images.SetKeyName(1, "ObjectAdd.ico");
         this.popupImages.Images.SetKeyName(2, "");
         this.popupImages.Images.SetKeyName(3, "");
         this.popupImages.Images.SetKeyName(4, "Delete16.png");
         this.popupImages.Images.SetKeyName(5, "Test16.png");
         this.popupImages.Images.SetKeyName(6, "Query.ico");
         this.popupImages.Images.SetKeyName(7, "");
         this.popupImages.Images.SetKeyName(8, "MyComputer16.png");
         this.popupImages.Images.SetKeyName(9, "");
         this.popupImages.Images.SetKeyName(10, "");
         this.popupImages.Images.SetKeyName(11, "");
         this.popupImages.Images.SetKeyName(12, "");
         this.popupImages.Images.SetKeyName(13, "");
         this.popupImages.Images.SetKeyName(14, "");
         this.popupImages.Images.SetKeyName(15, "");
         this.popupImages.Images.SetKeyName(16, "");
         this.popupImages.Images.SetKeyName(17, "");
         this.popupImages.Images.SetKeyName(18, "systems16.png");
         this.popupImages.Images.SetKeyName(19, "System16.png");
         this.popupImages.Images.SetKeyName(20, "");
         this.popupImages.Images.SetKeyName(21, "DevelopmentKit16.png");
         this.popupImages.Images.SetKeyName(22, "lock_16.png");
         this.popupImages.Images.SetKeyName(23, "private_16.png");
         this.popupImages.Images.SetKeyName(24, "K2Small.gif");
         // 
         // pictureBox3
         // 
         this.pictureBox3.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox3.Image")));
         this.pictureBox3.Location = new System.Drawing.Point(79, 5);
         this.pictureBox3.Name = "pictureBox3";
         this.pictureBox3.Size = new System.Drawing.Size(23, 22);
         this.pictureBox3.TabIndex = 16;
         this.pictureBox3.TabStop = false;
         this.toolTip1.SetToolTip(this.pictureBox3, "CALRELIO Settings");
         this.pictureBox3.Visible = false;
         this.pictureBox3.Click += new System.EventHandler(this.pictureBox3_Click);
         this.pictureBox3.MouseLeave += new System.EventHandler(this.pictureBox3_MouseLeave);
         // 
         // pictureBox4
         // 
         this.pictureBox4.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox4.Image")));
         this.pictureBox4.Location = new System.Drawing.Point(82, 9);
         this.pictureBox4.Name = "pictureBox4";
         this.pictureBox4.Size = new System.Drawing.Size(14, 19);
         this.pictureBox4.TabIndex = 17;
         this.pictureBox4.TabStop = false;
         this.toolTip1.SetToolTip(this.pictureBox4, "CALRELIO Settings");
         this.pictureBox4.MouseEnter += new System.EventHandler(this.pictureBox4_MouseEnter);
         // 
         // ServiceObjectModelExplorer
         // 
         this.AllowDrop = true;
         this.Controls.Add(this.panel1);
         this.Controls.Add(this.panelProgressInfo);
         this.Controls.Add(this.panel2);
         this.Name = "ServiceObjectModelExplorer";
         this.Size = new System.Drawing.Size(280, 136);
         this.Load += new System.EventHandler(this.ServiceObjectModelForm_Load);
         ((System.ComponentModel.ISupportInitialize)(this.server1)).EndInit();
         ((System.ComponentModel.ISupportInitialize)(this.refresh2)).EndInit();
         ((System.ComponentModel.ISupportInitialize)(this.refresh1)).EndInit();
         ((System.ComponentModel.ISupportInitialize)(this.server2)).EndInit();
         this.panel1.ResumeLayout(false);
         this.panel2.ResumeLayout(false);
         this.panelProgressInfo.ResumeLayout(false);
         ((System.ComponentModel.ISupportInitialize)(this.pbAnimatedLogo)).EndInit();
         this.panel4.ResumeLayout(false);
         this.panel4.PerformLayout();
         ((System.ComponentModel.ISupportInitialize)(this.pbStatusRed)).EndInit();
         ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
         ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
         ((System.ComponentModel.ISupportInitialize)(this.pbStatusGreen)).EndInit();
         ((System.ComponentModel.ISupportInitialize)(this.pbStatusYellow)).EndInit();
         ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
         ((System.ComponentModel.ISupportInitialize)(this.pictureBox4)).EndInit();
         this.ResumeLayout(false);

      }
      #endregion

      #region Treeview Population Functions

      /// <summary>
      /// Adds two read-only workspace filter nodes under the given node. Both match every function
      /// and group ("*"), and they differ only in their name and in the Workspace value ("X" versus
      /// a single space).
      /// </summary>
      private void InsertStandardQueryWorkspaces(TreeNode node)
      {

         // Insert global workspace
         FunctionFilter globalFilter = new FunctionFilter();
         globalFilter.Filtertype = (int)FunctionSF.FunctionTypeEnum.Workspace;
         globalFilter.Filtername = "Global Workspace";
         globalFilter.Functionname = "*";
         globalFilter.Workspace = "X";
         globalFilter.Groupname = "*";
         globalFilter.ReadOnly = true;
         TreeNode global = new TreeNode(globalFilter.Filtername);
         global.SelectedImageIndex = global.ImageIndex = (int)ObjectTreeImageIndex.Workspace;
         global.Tag = globalFilter;
         // The placeholder child makes the node show an expand glyph before its real children are
         // loaded.
         global.Nodes.Add(DUMMY_TAG);
         node.Nodes.Add(global);

         // Insert standard filter
         FunctionFilter standardFilter = new FunctionFilter();
         standardFilter.Filtertype = (int)FunctionSF.FunctionTypeEnum.Workspace;
         standardFilter.Filtername = "Standard Workspace";
         standardFilter.Functionname = "*";
         standardFilter.Workspace = " ";
         standardFilter.Groupname = "*";
         standardFilter.ReadOnly = true;
         TreeNode standard = new TreeNode(standardFilter.Filtername);
         standard.SelectedImageIndex = standard.ImageIndex = (int)ObjectTreeImageIndex.Workspace;
         standard.Tag = standardFilter;
         standard.Nodes.Add(DUMMY_TAG);
         node.Nodes.Add(standard);

      }

      #endregion

      #region Load/Paint/Resize Functions

      /// <summary>
      /// Handles the load event for the form.
      /// </summary>
      /// <param name="sender"> the sender object </param>
      /// <param name="e"> The load event object </param>

      private void ServiceObjectModelForm_Load(object sender, System.EventArgs e)
      {
         try
         {
            // The try/finally enables the timer even if loading throws; the exception still
            // propagates afterwards.
            LoadAllItems(false);
         }
         finally
         {
            timer1.Enabled = true;
         }

      }

      #endregion

      #region Determine Project Functions

      /// <summary>
      /// Retrieves the current project from the application.
      /// </summary>
      /// <param name="applicationObject">_DTE</param>
      /// <returns>EnvDTE.Project</returns>

      private static EnvDTE.Project GetCurrentProject(EnvDTE._DTE applicationObject)
      {
         // Returns null when there is no DTE, no solution or project, no active document, or no
         // match.
         bool found = false;
         EnvDTE.Document doc;
         EnvDTE.Project proj = null;
         EnvDTE.Project project;

         if (applicationObject != null)
         {

            if (applicationObject.Solution.Count > 0 && applicationObject.Solution.Projects.Count>0)
            {
               // ActiveDocument can be null when no document is open. In that case no project is
               // matched and null is returned.
               doc = applicationObject.ActiveDocument;
               if (doc == null)
                  return null;

               // DTE collections are 1-based, so both loops run from 1 up to Count inclusive.
               for (int x = 1; x <= applicationObject.Solution.Projects.Count; x++)
               {
                  project = (EnvDTE.Project)applicationObject.Solution.Projects.Item(x);
                  for (int y = 1; y <= project.ProjectItems.Count; y++)
                  {
                     // Only each project's top-level items are checked, using their first file
                     // name. The path comparison is an exact, case-sensitive string match, so a
                     // document inside a nested folder item is not found.
                     if (project.ProjectItems.Item(y).get_FileNames(1).Equals(doc.FullName))
                     {
                        proj = project;
                        found = true;
                        break;
                     }
                  }
                  // Leaves the outer project loop once the inner loop has found a match, so the
                  // first matching project wins.
                  if (found)
                  { break; }
               }
            }
         }

         return proj;
      }

      #endregion

   }
}
