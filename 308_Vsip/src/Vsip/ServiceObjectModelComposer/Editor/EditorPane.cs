/*
 * Hosts a Visual Studio document editor as a WinForms user control that reads service-object
 * metadata from a .svd file, shows it through a header control, writes it back on save and can
 * publish it to a component repository. The shell must call SetSite first, because every service
 * lookup goes through GetVsService and the provider it stores, and then CreatePaneWindow to parent
 * the control. Loading runs LoadDocData or ReloadDocData into Load, which sets fileName, calls
 * LoadBusinessMetadata to rebuild the on-screen header and notifies the running document table.
 * External edits arrive in FilesChanged, which starts reloadTimer; its tick asks the user and
 * reloads through ReloadDocData. Save and the publish link suspend the file-change subscription
 * around their own writes so those writes do not trigger a reload prompt, and fileName, isDirty,
 * fileChangeNotifyCookie and changesToIgnore are the state all these paths share.
 */
using System;
using System.ComponentModel.Design;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using IServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using System.Text;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices; 
using System.Drawing;
using SourceCode.ServiceObjectModel.Core;
using SourceCode.ServiceObjectModel.Core.Metadata;
using SourceCode.ServiceObjectModel.Core.CodeGenerator;
using SourceCode.ServiceObjectModel.Core.Configuration;
using SourceCode.ServiceObjectModel.Core.Platform;
using Vsip.ServiceObjectModelComposer.Editor.BusinessLayerUI;
using SourceCode.ServiceObjectModel.Server.UI.Admin;
using SourceCode.ServiceObjectModel.Server.Repository;
using Service = SourceCode.ServiceObjectModel.Server.Runtime.Service;
using Vsip.ServiceObjectModelComposer.Helper;


namespace Vsip.ServiceObjectModelComposer.Editor
{
   public class EditorPane : System.Windows.Forms.UserControl, IVsPersistDocData,
        IPersistFileFormat, IPersist, IOleCommandTarget, IVsWindowPane, IVsFindTarget, IVsDocDataFileChangeControl, IVsFileChangeEvents
   {
   
       /// <summary>
       /// InitNew rejects any format index other than 0 and GetCurFile always reports 0, which
       /// matches this value, although neither of them reads the constant.
       /// </summary>
       public const uint MyFormat = 0;              //controls loading of editors/saving (if this doc type has multiple editors/save formats)
       

        /// <summary>
        /// Assigned only in IVsWindowPane.SetSite; GetVsService dereferences it, so any service
        /// lookup made before the shell sites the pane throws a NullReferenceException.
        /// </summary>
        private ServiceProvider vsServiceProvider;
        /// <summary>
        /// Stored by PrivateInit and used by GetComposerWindow to find the explorer tool window; it
        /// is null when the private parameterless constructor is used.
        /// </summary>
        private Vsip.ServiceObjectModelStudio.ServiceObjectModelComposer myPackage;

        public object application
        {
            // Looks up the DTE automation object on every access instead of caching it;
            // ProjectName casts the result to _DTE.
            get { return Package.GetGlobalService(typeof(EnvDTE.DTE)); }
        }

     
        ///////////////////////////////////////////////////////////////
        // Flags for 3 basic editor states

        public bool isDirty;                          //if the file has been modified
        /// <summary>
        /// Set by Load for a new path, by Save on a remembered Save As and extended with ".svd" by
        /// SaveDocData; it is the key used for the running document table, the file-change
        /// subscription and the query-edit/query-save calls.
        /// </summary>
        string fileName;                              //the file loaded or saved
        /// <summary>
        /// Raised for the whole of Load and cleared in its finally block, so it is false again even
        /// when loading throws.
        /// </summary>
        bool loading;                                 //flag to check if we are loading the data so that we dont call setdirty in event handlers
        /// <summary>
        /// Flag attribute to know if we already received information if edit is enabled
        /// </summary>
       bool gettingCheckoutStatus;
        ///////////////////////////////////////////////////////////////
        // Support for command routing
        object findState;
        bool passedEndOfFile;
        bool forceNewSearch;
        int currentSearchStart;
        int searchCursorLocation;
        bool forceCursorWrapAround;
        bool replaced;

        /// <summary>
        /// Built by SetPropertyInfo; Load and Save push it to the Properties window again, and
        /// until SetPropertyInfo runs it is null, so those calls pass a null container.
        /// </summary>
        SelectionContainer selContainer; 
        ///////////////////////////////////////////////////////////////
        // Support for TrackSelection
        ITrackSelection trackSel;

        ///////////////////////////////////////////////////////////////
        // Support for detecting changes made by other tools for
        // IVsDocDataFileChangeControl
        int changesToIgnore;

        ///////////////////////////////////////////////////////////////
        // Support for file change notification
        uint fileChangeNotifyCookie;

        /// <summary>
        /// True while the reload prompt from reloadTimer_Tick is open; FilesChanged drops
        /// notifications during that time so a second prompt is not queued behind the first.
        /// </summary>
        bool isFileReloading;

        ///////////////////////////////////////////////////////////////
        // Various services

        IVsRunningDocumentTable runningDocTable;

        ///////////////////////////////////////////////////////////////
        // Controls and loaded metadata

        private System.ComponentModel.IContainer components;
        private SteepValley.Windows.Forms.ThemedControls.XPSoftBarrier xpBackgroundpanel;
        private System.Windows.Forms.Panel pComponentPanel;
        private SteepValley.Windows.Forms.XPLinkedLabelIcon llPublishComponent;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Timer reloadTimer;
        /// <summary>
        /// Null until metadata is read, and null again when the file has no metadata; Save,
        /// CreateVersion and the publish handler dereference it without a null check.
        /// </summary>
        private ComponentInformation BusinessComponentInformation;
        /// <summary>
        /// Version string captured at load; CreateVersion compares the current version against it
        /// and overwrites it after creating a new version, so a second publish with no further
        /// change does not create another one.
        /// </summary>
        private string OriginalVersion;
        /// <summary>
        /// Generator guid captured at load; CreateVersion copies it into ParentGuid when a new
        /// version gets a fresh generator guid.
        /// </summary>
        private Guid OriginalParentGuid;

        ///////////////////////////////////////////////////////////////
        // Private initialization. Called by constructors.
        private EditorPane() 
        {
			// This call is required by the Windows.Forms designer.
			InitializeComponent();
            // Initialize editor for this instance

            PrivateInit(null);
        }

        /// <summary>
        /// Constructor used with the owning package; InitializeComponent must run before
        /// PrivateInit so the controls exist before any state is reset.
        /// </summary>
        public EditorPane(Vsip.ServiceObjectModelStudio.ServiceObjectModelComposer package)
		{
			// This call is required by the Windows.Forms designer.
			InitializeComponent();

			// Initialize editor for this instance
            PrivateInit(package);
		}
        
        /// <summary>
        /// Resets flags, the cached services and the file-change cookie; it leaves fileName,
        /// isDirty and vsServiceProvider untouched, so those start at their defaults.
        /// </summary>
        private void PrivateInit(Vsip.ServiceObjectModelStudio.ServiceObjectModelComposer package)
        {
            myPackage = package; 
            loading = false;
            gettingCheckoutStatus = false;
            trackSel = null;
            isFileReloading = false;
            fileChangeNotifyCookie = (uint)0;
            changesToIgnore = 0;
            runningDocTable = null;
        }

        /////////// Property ///////////
        public bool DataChanged
        {
            // Exposes the same flag that IsDirty and IsDocDataDirty report, so setting it to true
            // from outside makes the shell treat the document as unsaved.
            get { return isDirty; }
            set { isDirty = value; }
        }
        private ITrackSelection TrackSelection
        {
            get
            {
                // Fetched lazily; if the service lookup returns null, the lookup is tried again on
                // the next access instead of caching the null.
                if (trackSel == null)
                {
                    trackSel = (ITrackSelection)GetVsService(typeof(ITrackSelection));
                }
                return trackSel;
            }
        }

        ////////////////// DISPOSE
        protected override void Dispose(bool disposing)
        {
            if (disposing == true)
            {
                // Removes the file-change subscription before disposal; AdviseFileChange looks up
                // its service before checking the cookie, so this also depends on the pane having
                // been sited.
                AdviseFileChange(false);

                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        public object GetVsService(Type serviceType)
        {
            // Single entry point for shell services; every caller casts the result to the
            // interface it needs.
            return vsServiceProvider.GetService(serviceType);
        }

        //////////////////////////////////////////////////////////
        //Notification                       
        private void NotifyDocChanged(bool isReload)
        {
            if (runningDocTable == null)
            {
                // The running document table is looked up once and then reused for later
                // notifications.
                runningDocTable = (IVsRunningDocumentTable)GetVsService(typeof(SVsRunningDocumentTable));
            }
            uint cookie;
            IVsHierarchy hier;
            uint id;
            IntPtr ptr;
            // Takes a read lock to obtain the document cookie for fileName; the lock must be
            // released by the UnlockDocument call below or the document stays locked in the table.
            runningDocTable.FindAndLockDocument(
                            (uint)_VSRDTFLAGS.RDT_ReadLock,
                            fileName,
                            out hier,
                            out id,
                            out ptr,
                            out cookie);

            // Tells the table and its listeners that the document data was reloaded, whether Load
            // ran for a new file or for a reload.
            runningDocTable.NotifyDocumentChanged(cookie,
                (uint)__VSRDTATTRIB.RDTA_DocDataReloaded);

            runningDocTable.UnlockDocument(
                            (uint)_VSRDTFLAGS.RDT_ReadLock,
                            cookie);
        }
   

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditorPane));
            this.reloadTimer = new System.Windows.Forms.Timer(this.components);
            this.xpBackgroundpanel = new SteepValley.Windows.Forms.ThemedControls.XPSoftBarrier();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.llPublishComponent = new SteepValley.Windows.Forms.XPLinkedLabelIcon();
            this.pComponentPanel = new System.Windows.Forms.Panel();
            this.xpBackgroundpanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // reloadTimer
            // 
            this.reloadTimer.Tick += new System.EventHandler(this.reloadTimer_Tick);
            // 
            // xpBackgroundpanel
            // 
            this.xpBackgroundpanel.BackColor = System.Drawing.Color.Transparent;
            this.xpBackgroundpanel.Controls.Add(this.pictureBox1);
            this.xpBackgroundpanel.Controls.Add(this.llPublishComponent);
            this.xpBackgroundpanel.Controls.Add(this.pComponentPanel);
            this.xpBackgroundpanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xpBackgroundpanel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.xpBackgroundpanel.HeaderText = "CALRELIO Service Object Designer";
            this.xpBackgroundpanel.Location = new System.Drawing.Point(0, 0);
            this.xpBackgroundpanel.Name = "xpBackgroundpanel";
            this.xpBackgroundpanel.Padding = new System.Windows.Forms.Padding(0, 48, 0, 0);
            this.xpBackgroundpanel.ShowHeader = true;
            this.xpBackgroundpanel.Size = new System.Drawing.Size(464, 240);
            this.xpBackgroundpanel.TabIndex = 0;
            this.xpBackgroundpanel.Theme = SteepValley.Windows.Forms.ThemedControls.ThemeStyle.Royale;
            this.xpBackgroundpanel.ThemeFormat.BottomBodyColor = System.Drawing.Color.White;
            this.xpBackgroundpanel.ThemeFormat.HeaderHeight = 48;
            this.xpBackgroundpanel.ThemeFormat.HeaderTextColor = System.Drawing.Color.Black;
            this.xpBackgroundpanel.ThemeFormat.HeaderTextFont = new System.Drawing.Font("Franklin Gothic Medium", 14F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold))));
            this.xpBackgroundpanel.ThemeFormat.LeftHeaderColor = System.Drawing.Color.White;
            this.xpBackgroundpanel.ThemeFormat.RightHeaderColor = System.Drawing.Color.White;
            this.xpBackgroundpanel.ThemeFormat.TopBodyColor = System.Drawing.Color.White;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point(8, 8);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(32, 32);
            this.pictureBox1.TabIndex = 5;
            this.pictureBox1.TabStop = false;
            // 
            // llPublishComponent
            // 
            this.llPublishComponent.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.llPublishComponent.BackColor = System.Drawing.Color.Transparent;
            this.llPublishComponent.DisabledLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(159)))), ((int)(((byte)(159)))), ((int)(((byte)(0)))));
            this.llPublishComponent.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.llPublishComponent.Icon = ((System.Drawing.Icon)(resources.GetObject("llPublishComponent.Icon")));
            this.llPublishComponent.LinkArea = new System.Windows.Forms.LinkArea(0, 30);
            this.llPublishComponent.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.llPublishComponent.LinkColor = System.Drawing.Color.Black;
            this.llPublishComponent.Location = new System.Drawing.Point(305, 11);
            this.llPublishComponent.Name = "llPublishComponent";
            this.llPublishComponent.Size = new System.Drawing.Size(147, 19);
            this.llPublishComponent.TabIndex = 4;
            this.llPublishComponent.Text = "Publish Service Object";
            this.llPublishComponent.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(0)))), ((int)(((byte)(128)))));
            this.llPublishComponent.LinkClicked += new System.EventHandler(this.llPublishComponent_LinkClicked);
            // 
            // pComponentPanel
            // 
            this.pComponentPanel.AutoScroll = true;
            this.pComponentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pComponentPanel.Location = new System.Drawing.Point(0, 48);
            this.pComponentPanel.Name = "pComponentPanel";
            this.pComponentPanel.Size = new System.Drawing.Size(464, 192);
            this.pComponentPanel.TabIndex = 1;
            this.pComponentPanel.Resize += new System.EventHandler(this.pComponentPanel_Resize);
            // 
            // EditorPane
            // 
            this.Controls.Add(this.xpBackgroundpanel);
            this.Name = "EditorPane";
            this.Size = new System.Drawing.Size(464, 240);
            this.xpBackgroundpanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }
		#endregion

        #region IOleCommandTarget Members

        /// <summary>
        /// Only prgCmds[0] is read and written, whatever cCmds says.
        /// </summary>
        int IOleCommandTarget.QueryStatus(ref Guid guidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText)
        {
            if (null == prgCmds)
            {
                return VSConstants.E_INVALIDARG;
            }

            // Filter out commands that are not defined in the Shell as well as commands
            // that we dont want to override.
            OLECMDF cmdf = OLECMDF.OLECMDF_SUPPORTED;
            // Standard commands fall through to a flags value of SUPPORTED; anything outside the
            // handled IDs is refused so the shell can route it elsewhere.
            if (guidCmdGroup == VSConstants.GUID_VSStandardCommandSet97)
            {
                switch ((VSConstants.VSStd97CmdID)prgCmds[0].cmdID)
                {
                        // Clipboard operations are handled by shell...
                    case VSConstants.VSStd97CmdID.Copy:
                    // Clipboard and undo commands keep only the SUPPORTED flag, not ENABLED, so
                    // the shell shows them greyed while this pane is active.
                    case VSConstants.VSStd97CmdID.Cut:
                    case VSConstants.VSStd97CmdID.Paste:
                    case VSConstants.VSStd97CmdID.Redo:
                    case VSConstants.VSStd97CmdID.Undo:
                        break;
                    // Select All is the only command reported as enabled.
                    case VSConstants.VSStd97CmdID.SelectAll:
                        cmdf = OLECMDF.OLECMDF_SUPPORTED | OLECMDF.OLECMDF_ENABLED;
                        break;
                    default:
                        return (int)Microsoft.VisualStudio.OLE.Interop.Constants.OLECMDERR_E_NOTSUPPORTED;
                }
            }
            else if (guidCmdGroup == Vsip.ServiceObjectModelStudio.GuidList.guidiNet_IntegratorCmdSet)
            {
                // Commands from the package's own command set are refused here, which leaves them
                // to be handled outside this pane.
                return (int)Microsoft.VisualStudio.OLE.Interop.Constants.OLECMDERR_E_NOTSUPPORTED;
            }
            else
            {
                // Any other command group is refused in the same way.
                return (int)Microsoft.VisualStudio.OLE.Interop.Constants.OLECMDERR_E_NOTSUPPORTED;
            }

            // Reached only for the standard commands listed above; the flags chosen in the switch
            // are written back to the caller.
            prgCmds[0].cmdf = (uint)cmdf;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Executes the specified command or displays help for a command.
        /// </summary>
        /// <param name="pguidCmdGroup">Unique identifier of the command group; can be NULL to specify the standard group.</param>
        /// <param name="nCmdID">Command to be executed.</param>
        /// <param name="nCmdexecopt">Values describe how the object should execute the command.</param>
        /// <param name="pvaIn">Pointer to a VARIANTARG structure containing input arguments.
        ///		Can be NULL</param>
        /// <param name="pvaOut">VARIANTARG structure to receive command output.
        ///		Can be NULL.</param>
        int IOleCommandTarget.Exec(ref Guid guidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            // Traces every command that reaches the pane before it is filtered.
            Trace.WriteLine(string.Format("Entering Exec() of: {0}", this.ToString()));
            if (guidCmdGroup == VSConstants.GUID_VSStandardCommandSet97)
            {
                switch ((VSConstants.VSStd97CmdID)nCmdID)
                {
                    // The accepted standard commands return S_OK without doing any work, so the
                    // shell treats them as handled.
                    case VSConstants.VSStd97CmdID.Copy:
                    case VSConstants.VSStd97CmdID.Cut:
                    case VSConstants.VSStd97CmdID.Paste:
                    case VSConstants.VSStd97CmdID.Redo:
                    case VSConstants.VSStd97CmdID.SelectAll:
                    case VSConstants.VSStd97CmdID.Undo:
                        break;
                    default:
                        return (int)Microsoft.VisualStudio.OLE.Interop.Constants.OLECMDERR_E_NOTSUPPORTED;
                }
            }
            else if (guidCmdGroup == Vsip.ServiceObjectModelStudio.GuidList.guidiNet_IntegratorCmdSet)
            {
                // Commands from the package command set are reported as not supported.
                return (int)Microsoft.VisualStudio.OLE.Interop.Constants.OLECMDERR_E_NOTSUPPORTED;
            }
            else
            {
                // we dont recognize the group - just return 
                return (int)Microsoft.VisualStudio.OLE.Interop.Constants.OLECMDERR_E_UNKNOWNGROUP;
            }

            // Reached only by the accepted standard commands.
            return VSConstants.S_OK;
        }

        #endregion

        #region IVsWindowPane Members

        int IVsWindowPane.SetSite(IServiceProvider psp)
        {
            // Wraps the OLE provider in a managed ServiceProvider; this must happen before Load,
            // Save or any other method that calls GetVsService.
            vsServiceProvider = new ServiceProvider(psp);
            return VSConstants.S_OK;
        }

        int IVsWindowPane.TranslateAccelerator(MSG[] lpmsg)
        {
            // S_FALSE means the keystroke was not handled here, so the shell goes on to process
            // it.
            return VSConstants.S_FALSE;
        }

        int IVsWindowPane.SaveViewState(IStream pStream)
        {
            // No view state is written, and LoadViewState below reads none, so the pane reopens in
            // its default layout.
            return VSConstants.S_OK;
        }

        int IVsWindowPane.LoadViewState(IStream pStream)
        {
            return VSConstants.S_OK;
        }

        int IVsWindowPane.GetDefaultSize(SIZE[] size)
        {
            // The size is written only when the caller supplies at least one element; it reports
            // the control's current size, which the designer sets to 464 by 240.
            if (size.Length >= 1)
            {
                size[0].cx = this.Size.Width;
                size[0].cy = this.Size.Height;
            }
            return VSConstants.S_OK;
        }

        int IVsWindowPane.CreatePaneWindow(IntPtr hwndParent, int x, int y, int cx, int cy, out IntPtr hwnd)
        {
            // Reading Handle creates the control's window if needed, and SetParent moves it under
            // the shell's frame window.
            Microsoft.VisualStudio.Win32Methods.SetParent(this.Handle, hwndParent);
            hwnd = this.Handle;
            // The size is computed as cx - x by cy - y; for example x = 10 and cx = 800 give a
            // width of 790.
            this.Size = new Size(cx - x, cy - y);

            return VSConstants.S_OK;
        }

        int IVsWindowPane.ClosePane()
        {
            // Disposing the control also removes the file-change subscription through the Dispose
            // override.
            Dispose(true);
            return VSConstants.S_OK;
        }

        #endregion

        #region IPersist Members

        int Microsoft.VisualStudio.OLE.Interop.IPersist.GetClassID(out Guid pClassID)
        {
            // The editor factory guid identifies this document type; IPersistFileFormat.GetClassID
            // and GetGuidEditorType both return it through this method.
            pClassID = Vsip.ServiceObjectModelStudio.GuidList.guidEditorFactory;
            return VSConstants.S_OK;
        }
        #endregion

        #region IPersistFileFormat Members

        /// <summary>
        /// Save As bookkeeping already happens in Save, so nothing remains to be done here.
        /// </summary>
        int IPersistFileFormat.SaveCompleted(string pszFilename)
        {
            // This method is called when the user has completed a Save As command.
            // Since we don't have anything to do we just return S_OK.
            return VSConstants.S_OK;
        }
        int IPersistFileFormat.GetCurFile(out string ppszFilename, out uint pnFormatIndex)
        {
            // Reports format 0 and the current file name, which is null before the first load.
            pnFormatIndex = 0;
            ppszFilename = this.fileName;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Accepts only format 0; an untitled document starts clean and loads no metadata.
        /// </summary>
        int IPersistFileFormat.InitNew(uint nFormatIndex)
        {
            // form is untitled
            if (nFormatIndex != 0)
            {
                return VSConstants.E_INVALIDARG;
            }

            this.isDirty = false;

            return VSConstants.S_OK;
        }

        int IPersistFileFormat.GetClassID(out Guid pClassID)
        {
            return ((IPersist)this).GetClassID(out pClassID);
        }

        int IPersistFileFormat.GetFormatList(out string ppszFormatList)
        {
            char FormatListSeparat = '\n';
            // Builds a single filter entry whose parts are separated by newlines and which ends in
            // a doubled newline, giving "My Editor (*.svd)\n*.svd\n\n".
            string[] stringList = new string[] { string.Format("My Editor (*{0}){1}*{0}{1}{1}", ".svd", FormatListSeparat) };

            ppszFormatList = stringList[0];
            return VSConstants.S_OK;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Adds nothing to the base painting.
            base.OnPaint(e);
        }

        private void DrawBusinessComponent()
        {
            // Creates a new header control that fills the panel and binds it to this pane; each
            // call adds one more control to pComponentPanel.
            iNetComponentHeader compHeader = new iNetComponentHeader();
            compHeader.Dock = System.Windows.Forms.DockStyle.Fill;
            pComponentPanel.Controls.Add(compHeader);
            compHeader.BindData(this);
        }

        public ComponentInformation GetBusinessComponent()
        {
            // Returns null when the loaded file had no metadata.
            return this.BusinessComponentInformation;
        }

        public void ShowBusinessComponentInformation()
        {
            // Removes the previous header first so that a reload does not stack a second control
            // on top of the old one.
            pComponentPanel.Controls.Clear();
            DrawBusinessComponent();
            // Calls the resize handler directly with null arguments so the new header is docked to
            // fill the panel straight away.
            pComponentPanel_Resize(null, null);
        }

        private void LoadBusinessMetadata(string fileName)
        {
            // Cleared first so that a file without metadata leaves null rather than the previous
            // file's data.
            this.BusinessComponentInformation = null;

            // A null result leaves the component null and keeps OriginalVersion and
            // OriginalParentGuid from the earlier load.
            byte[] metadata = ComponentInformation.GetMetadata(fileName);
            if (metadata != null)
            {
                // The stored bytes are decoded as UTF-8 before being parsed, which matches the
                // UTF-8 encoding Save uses when writing.
                this.BusinessComponentInformation = ComponentInformation.SetXml(Encoding.UTF8.GetString(metadata));
                // Snapshots of the version and generator guid taken here are what CreateVersion
                // later compares against and reuses.
                this.OriginalVersion = BusinessComponentInformation.ComponentDocumentation.Version;
                this.OriginalParentGuid = BusinessComponentInformation.GeneratorInformation.Guid;
            }

            //Load Business Component
            this.ShowBusinessComponentInformation();
        }

        int IPersistFileFormat.Load(string pszFilename, uint grfMode, int fReadOnly)
        {
            // A null file name means reload the current file, which must be known
            if (pszFilename == null && string.IsNullOrEmpty(this.fileName))
            {
                // A reload needs a known current file; without one the request is rejected before
                // any state changes.
                return VSConstants.E_INVALIDARG;
            }

            bool isReload = (pszFilename == null);

            // Set before any work and cleared in the finally block; exceptions from the load
            // propagate to the caller after the flag is reset.
            loading = true;
            try
            {
                IVsUIShell uiShell = (IVsUIShell)GetVsService(typeof(SVsUIShell));
                if (uiShell != null)
                {
                    // Shows the wait cursor while the metadata is read.
                    uiShell.SetWaitCursor();
                }

                if (!isReload)
                {
                    // Stop watching the old file before switching to the new one
                    AdviseFileChange(false);
                    // The old subscription is removed before fileName changes, because
                    // AdviseFileChange subscribes to whatever fileName holds at the time it is
                    // called.
                    this.fileName = pszFilename;
                }

                // Reads from fileName in both cases, so a reload re-reads the same path.
                LoadBusinessMetadata(this.fileName);
                // A freshly loaded document is unmodified, which also discards any pending changes
                // on reload.
                this.isDirty = false;

                ITrackSelection trackSelection = this.TrackSelection;
                if (trackSelection != null)
                {
                    // Pushes the current selection container to the Properties window so it
                    // reflects the loaded data.
                    trackSelection.OnSelectChange((ISelectionContainer)this.selContainer);
                }

                if (!isReload)
                {
                    // Only a first load subscribes; on a reload the existing subscription for the
                    // same file is kept.
                    AdviseFileChange(true);
                }

                // Runs last, after the new data and subscription are in place, so table listeners
                // see the finished state.
                NotifyDocChanged(isReload);
            }
            finally
            {
                loading = false;
            }
            return VSConstants.S_OK;
        }

        int IPersistFileFormat.IsDirty(out int pfIsDirty)
        {
            if (this.isDirty == true)
            {
                // The COM boolean is expressed as 1 or 0.
                pfIsDirty = 1;
            }
            else
            {
                pfIsDirty = 0;
            }

            return VSConstants.S_OK;
        }

        int IPersistFileFormat.Save(string pszFilename, int remember, uint nFormatIndex)
        {
            // Stops watching the file so the write below does not come back as an external change
            // and raise the reload prompt.
            AdviseFileChange(false);

            if ((pszFilename == null) || (pszFilename == this.fileName))
            {
                // Saving to the current file stamps the modified date, writes the metadata as
                // UTF-8 XML and clears the dirty flag.
                this.BusinessComponentInformation.ComponentDocumentation.ModifiedDate = DateTime.Now;
                ComponentInformation.SetMetadata(this.fileName, Encoding.UTF8.GetBytes(this.BusinessComponentInformation.GetXml()));
                this.isDirty = false;
            }
            else if (remember != 0)
            {
                // A remembered Save As adopts the new path before writing, so the subscription at
                // the end of the method follows the new file.
                this.fileName = pszFilename;
                ComponentInformation.SetMetadata(pszFilename, Encoding.UTF8.GetBytes(this.BusinessComponentInformation.GetXml()));
                this.isDirty = false;
            }
            else
            {
                // Saving a copy to another path is refused with a message, and the dirty flag is
                // left as it was.
                MessageBox.Show("You cannot save the Metadata document to another file location.", Service.Information.MessageBoxHeader, 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            ITrackSelection trackSelection = this.TrackSelection;
            if (trackSelection != null)
            {
                // Refreshes the Properties window after the save.
                trackSelection.OnSelectChange((ISelectionContainer)this.selContainer);
            }

            // Subscribes again to fileName, which is the new path after a remembered Save As.
            AdviseFileChange(true);

            return VSConstants.S_OK;
        }
        #endregion

        #region IVsPersistDocData Members

        int IVsPersistDocData.IsDocDataDirty(out int pfDirty)
        {
            // Delegates to IPersistFileFormat.IsDirty so both interfaces report the same flag.
            return ((IPersistFileFormat)this).IsDirty(out pfDirty);
        }

        int Microsoft.VisualStudio.Shell.Interop.IVsPersistDocData.SaveDocData(VSSAVEFLAGS dwSave, out string pbstrMkDocumentNew, out int pfSaveCanceled)
        {
            //Set out parameters
            pbstrMkDocumentNew = null;
            // Starts as not cancelled; the branches below overwrite this when the save is refused
            // or cancelled.
            pfSaveCanceled = 0;
            int retval = VSConstants.S_OK;

            switch (dwSave)
            {
                case VSSAVEFLAGS.VSSAVE_Save:
                case VSSAVEFLAGS.VSSAVE_SilentSave:
                    IVsQueryEditQuerySave2 queryEditQuerySave = (IVsQueryEditQuerySave2)
                                    GetVsService(typeof(SVsQueryEditQuerySave));

                    // Call QuerySaveFile to verify if the file can be saved.
                    uint result;
                    // In the two cancel branches the value returned is this HRESULT from
                    // QuerySaveFile; the other branches overwrite it with the shell's save result.
                    retval = queryEditQuerySave.QuerySaveFile(
                                    fileName,           // path to the file(s)
                                0,                      // flags
                                null,                   // array of VSQEQS_FILE_ATTRIBUTE_DATA,
                                out result);            // result of the checkout
                    if (result == (uint)tagVSQuerySaveResult.QSR_NoSave_Continue)
                    {
                        // Cannot continue, return cancel
                        pfSaveCanceled = ~0;
                    }
                    else if (result == (uint)tagVSQuerySaveResult.QSR_NoSave_UserCanceled)
                    {
                        // The user cancelled the querysave dialog, nothing is saved.
                        pfSaveCanceled = ~0;
                    }
                    else if (result == (uint)tagVSQuerySaveResult.QSR_SaveOK)
                    {
                        // Call the shell to do the save for us
                        retval = ((IVsUIShell)GetVsService(typeof(SVsUIShell))).SaveDocDataToFile(dwSave,
                            this, fileName, out pbstrMkDocumentNew, out pfSaveCanceled);
                    }
                    else if (result == (uint)tagVSQuerySaveResult.QSR_ForceSaveAs)
                    {
                        // Call the shell to do a save as for us
                        retval = ((IVsUIShell)GetVsService(typeof(SVsUIShell))).SaveDocDataToFile(VSSAVEFLAGS.VSSAVE_SaveAs,
                            this, fileName, out pbstrMkDocumentNew, out pfSaveCanceled);
                    }
                    else
                    {
                        // Unexpected result, get out.
                        return VSConstants.E_UNEXPECTED;
                    }
                    // Any result other than the four handled ones makes the method return
                    // E_UNEXPECTED.
                    break;

                case VSSAVEFLAGS.VSSAVE_SaveAs:
                case VSSAVEFLAGS.VSSAVE_SaveCopyAs:
                    // Make sure the filename has the right extension.
                    if (!fileName.EndsWith(".svd"))
                    {
                        // The extension is appended to the pane's own fileName before the dialog
                        // opens; for example "Orders" becomes "Orders.svd", while "Orders.svd"
                        // stays as it is.
                        this.fileName += ".svd";
                    }

                    // Since we don't have access to the hierarchy object in this function (yet) we cannot
                    // delegate the SaveAs to the RequestStandardFilePersistance object. So we will do the work ourselves.

                    // Call the shell to do the save for us
                    retval = ((IVsUIShell)GetVsService(typeof(SVsUIShell))).SaveDocDataToFile(dwSave,
                        this,
                        fileName, out pbstrMkDocumentNew, out pfSaveCanceled);
                    break;

                // Unknown save flags return S_FALSE without saving anything.
                default:
                    // Unrecognized dwSave
                    return VSConstants.S_FALSE;
            }

            return retval;
        }

        int Microsoft.VisualStudio.Shell.Interop.IVsPersistDocData.LoadDocData(string pszMkDocument)
        {
            // Assumes with & without encoding object can deal with MixedIn mode
            return ((IPersistFileFormat)this).Load(
                            pszMkDocument,
                0,      // mode flags
                0       // read only flags
                );
        }

        int Microsoft.VisualStudio.Shell.Interop.IVsPersistDocData.SetUntitledDocPath(string pszDocDataPath)
        {
            // The given path is not used; the document is only reset to clean format 0.
            return ((IPersistFileFormat)this).InitNew(0);
        }

        int Microsoft.VisualStudio.Shell.Interop.IVsPersistDocData.GetGuidEditorType(out Guid pClassID)
        {
            // Returns the editor factory guid.
            return ((IPersistFileFormat)this).GetClassID(out pClassID);
        }

        int Microsoft.VisualStudio.Shell.Interop.IVsPersistDocData.Close()
        {
            // Nothing is released here; the file-change subscription is removed when the pane is
            // disposed.
            return VSConstants.S_OK;
        }

        int Microsoft.VisualStudio.Shell.Interop.IVsPersistDocData.IsDocDataReloadable(out int pfReloadable)
        {
            // Reporting the document as reloadable lets the shell call ReloadDocData.
            pfReloadable = 1; // file is reloadable
            return VSConstants.S_OK;
        }

        int Microsoft.VisualStudio.Shell.Interop.IVsPersistDocData.RenameDocData(uint grfAttribs, IVsHierarchy pHierNew, uint itemidNew, string pszMkDocumentNew)
        {
            // fileName is left unchanged when the shell renames the document.
            return VSConstants.S_OK;
        }
     
        int IVsPersistDocData.ReloadDocData(uint grfFlags)
        {
            // Assumption that file name is already properly set here
            // Assumes with & without encoding object can deal with MixedIn mode
            return ((IPersistFileFormat)this).Load(null, grfFlags, 0);
        }
        #endregion

        #region IVsPersistDocData Members

        int IVsPersistDocData.OnRegisterDocData(uint docCookie, IVsHierarchy pHierNew, uint itemidNew)
        {
            // Registration in the document table needs no action here; NotifyDocChanged finds the
            // cookie by file name when it needs one.
            return VSConstants.S_OK;
        }
        #endregion

        #region IVsWindowFrame Members
        /// <summary>
        /// SaveName returns the current file, Type returns the window frame service, CfgProvider
        /// returns true, Caption and ExtensionObject succeed with null, and every other id returns
        /// E_NOTIMPL.
        /// </summary>
        public int GetProperty(uint propid, out object pvar)
        {
            pvar = null;
            switch ((VSFPROPID)propid)
            {
                case VSFPROPID.VSFPROPID_SaveName:
                    pvar = fileName;
                    break;

                case VSFPROPID.VSFPROPID_Type:
                    pvar = (IVsWindowFrame)GetVsService(typeof(SVsWindowFrame));
                    break;

                case VSFPROPID.VSFPROPID_CfgProvider:
                    pvar = true;
                    break;

                case VSFPROPID.VSFPROPID_Caption:
                case VSFPROPID.VSFPROPID_ExtensionObject:
                    break;

                default:
                    return VSConstants.E_NOTIMPL;
            }
            return VSConstants.S_OK;
        }


        #endregion

        #region IVsFindTarget Members

        public int GetSearchImage(uint grfOptions, IVsTextSpanSet[] ppSpans, out IVsTextImage ppTextImage)
        {
            ppTextImage = null;
            // No text image is offered, so the shell cannot search this pane's content as text.
            return VSConstants.E_NOTIMPL;
        }

        public int GetFindState(out object state)
        {
            // Hands back whatever object the shell last stored through SetFindState.
            state = this.findState;
            return VSConstants.S_OK;
        }



        public int Find(string pszSearch, uint grfOptions, int fResetStartPoint, IVsFindHelper pHelper, out uint pResult)
        {
            // A result of 0 with S_OK reports that nothing was found.
            pResult = 0;
            return VSConstants.S_OK;
        }

        public int NavigateTo(TextSpan[] pts)
        {
            // Shows the window frame and does not use the spans passed in.
            IVsWindowFrame windowFrame = (IVsWindowFrame)GetVsService(typeof(SVsWindowFrame));
            if (windowFrame != null)
            {
                windowFrame.Show();
            }
            else
            {
                return VSConstants.E_NOTIMPL;
            }

            return VSConstants.S_OK;
        }


        public int GetCurrentSpan(TextSpan[] pts)
        {
            // The span array is left untouched.
            return VSConstants.S_OK;
        }


        public int MarkSpan(TextSpan[] pts)
        {
            return VSConstants.E_NOTIMPL;
        }

        public int Replace(string pszSearch, string pszReplace, uint grfOptions, int fResetStartPoint,
                        IVsFindHelper pHelper, out int pfReplaced)
        {

            // Reports that no replacement was made.
            pfReplaced = 0;
            return VSConstants.S_OK;
        }


        public int SetFindState(object pUnk)
        {
            // Kept only so the shell can read it back through GetFindState.
            findState = pUnk;
            return VSConstants.S_OK;
        }

        public int NotifyFindTarget(uint notification)
        {
            return VSConstants.S_OK;
        }
        #endregion

        #region IVsFindTarget Members

        public int GetCapabilities(bool[] pfImage, uint[] pgrfOptions)
        {
            // Each output is written only when its array is non-null and has at least one element.
            if (pfImage != null && pfImage.Length >= 1)
            {
                // We do not support opaque Find in Files
                pfImage[0] = false;
            }
            if (pgrfOptions != null && pgrfOptions.Length >= 1)
            {
                // Indicate what options we support for both Quick Find BUttons and Find Frame
                pgrfOptions[0] = (uint)__VSFINDOPTIONS.FR_Backwards;
                pgrfOptions[0] |= (uint)__VSFINDOPTIONS.FR_CommonOptions;
                pgrfOptions[0] |= (uint)__VSFINDOPTIONS.FR_Find;
                pgrfOptions[0] |= (uint)__VSFINDOPTIONS.FR_TargetMask;
                pgrfOptions[0] |= (uint)__VSFINDOPTIONS.FR_Plain;
                pgrfOptions[0] |= (uint)__VSFINDOPTIONS.FR_Count;
                pgrfOptions[0] |= (uint)__VSFINDOPTIONS.FR_MarkAll;
            }
            return VSConstants.S_OK;

        }

        int IVsFindTarget.GetMatchRect(Microsoft.VisualStudio.OLE.Interop.RECT[] prc)
        {
            // No match rectangle is provided.
            return VSConstants.E_NOTIMPL;
        }

        #endregion

        #region IVsDocDataFileChangeControl Members

        int IVsDocDataFileChangeControl.IgnoreFileChanges(int fIgnore)
        {
            // The counter nests: two ignore calls followed by one resume leave it at 1, and
            // changes stay suppressed until the count is back at 0.
            if (fIgnore != 0)
            {
                changesToIgnore++;
            }
            else
            {
                // The decrement stops at zero, so a resume with no matching ignore cannot drive
                // the count negative.
                if (changesToIgnore > 0)
                {
                    changesToIgnore--;
                }
            }
            return VSConstants.S_OK;
        }

        #endregion

        #region IVsFileChangeEvents Members

        int IVsFileChangeEvents.DirectoryChanged(string pszDirectory)
        {
            // Directory changes are ignored; only the watched file matters.
            return VSConstants.S_OK;
        }

        int IVsFileChangeEvents.FilesChanged(uint cChanges, string[] rgpszFile, uint[] rggrfChange)
        {
            // An empty batch is reported as unexpected.
            if (cChanges == 0) { return VSConstants.E_UNEXPECTED; }

            // Ignore this file change if we must.
            if (changesToIgnore != 0) return VSConstants.S_OK;

            for (int i = 0; i < cChanges; ++i)
            {
                // Paths are compared after lower-casing both sides, so differences in letter case
                // do not hide a change to the open file.
                if (fileName.ToLower() == rgpszFile[i].ToLower())
                {
                    // Only time and size changes count, which are the same flags AdviseFileChange
                    // subscribes with.
                    uint mask = (uint)(_VSFILECHANGEFLAGS.VSFILECHG_Time | _VSFILECHANGEFLAGS.VSFILECHG_Size);

                    // Check the flags to see if this is a change we are interested in
                    if ((rggrfChange[i] & mask) != 0)
                    {
                        // A running timer means a prompt is already pending, so further
                        // notifications from the same burst are dropped.
                        if (reloadTimer.Enabled)
                            return VSConstants.S_OK;

                        // No new prompt is scheduled while the user is already answering one.
                        if (isFileReloading)
                            return VSConstants.S_OK;

                        // A 500 ms delay lets a burst of writes collapse into a single prompt when
                        // the timer ticks.
                        reloadTimer.Interval = 500;
                        reloadTimer.Enabled = true;
                        reloadTimer.Start();
                    }
                }
            }
            return VSConstants.S_OK;
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Every subscribe call needs a matching unsubscribe first, as Load, Save and the publish
        /// handler do, because subscribing again overwrites the stored cookie.
        /// </summary>
        private void AdviseFileChange(bool subscribe)
        {
            IVsFileChangeEx fcx = (IVsFileChangeEx)GetVsService(typeof(SVsFileChangeEx));

            if (subscribe == false)
            {
                // A cookie of 0 means there is no active subscription, so unsubscribing twice is
                // harmless.
                if (fileChangeNotifyCookie == (uint)0) return;

                fcx.UnadviseFileChange(fileChangeNotifyCookie);
                // The cookie is cleared so that a later unsubscribe returns early.
                fileChangeNotifyCookie = 0;
                return;
            }

            uint flags = (uint)(_VSFILECHANGEFLAGS.VSFILECHG_Time | _VSFILECHANGEFLAGS.VSFILECHG_Size);
            // Watches the current fileName for time and size changes and stores the cookie needed
            // to unsubscribe later.
            fcx.AdviseFileChange(fileName, flags, (IVsFileChangeEvents)this, out fileChangeNotifyCookie);
        }

        private bool CanEditFile()
        {
            // The flag below blocks re-entry while the query is still running, for example while a
            // checkout dialog is open.
            Trace.WriteLine("\t**** CanEditFile called ****");
            // To avoid re-enterency.
            if(this.gettingCheckoutStatus)
            {
                return false;
            }
            try
            {

                this.gettingCheckoutStatus = true;

                IVsQueryEditQuerySave2 iVsQueryEditQuerySave2 = (IVsQueryEditQuerySave2)GetVsService(typeof(SVsQueryEditQuerySave));

                // Now call the QueryEdit method to find the edit status of this file
                string[] documents = { fileName };
                uint result;
                uint outFlags;

                // Note that this function can popup a dialog to ask the user to checkout the file.
                // When this dialog is visible, it is possible to receive other request to change
                // the file and this is the reason for the complexity here.
                int hr = iVsQueryEditQuerySave2.QueryEditFiles(
                                (uint)tagVSQueryEditFlags.QEF_AllowInMemoryEdits,   // Flags
                                1,                // number of elements in the array
                                documents,        // files to edit
                                null,             // input flags
                                null,             // input array of VSQEQS_FILE_ATTRIBUTE_DATA
                                out result,  // result of the checkout
                                out outFlags);    // Additional flags
                // Only an EditOK result allows editing; every other result falls through to false.
                if (result == (uint)tagVSQueryEditResult.QER_EditOK)
                {
                    // In this case (and only in this case) we can active edit the file.
                    return true;
                }
            }
            finally
            {
                // The flag is cleared even when the query throws, so later calls are not blocked
                // forever.
                this.gettingCheckoutStatus = false;
            }
            return false;
        }

        private void reloadTimer_Tick(object sender, EventArgs e)
        {
            // Nothing happens unless this thread owns the active window; the timer keeps running,
            // so the check repeats every 500 ms until the application is active again.
            if (GetActiveWindow() != 0)
            {
                try
                {
                    // The reloading flag is raised before the timer stops so FilesChanged cannot
                    // schedule another prompt in between.
                    this.isFileReloading = true;
                    reloadTimer.Stop();
                    reloadTimer.Enabled = false;

                    String msg = fileName + "\n\nThis file has changed outside the editor. Do you wish to reload it?";
                    string caption = Service.Information.MessageBoxHeader;
                    // A Yes answer reloads through ReloadDocData, which reaches Load with a null
                    // path; a No answer keeps the in-memory data.
                    if (MessageBox.Show(this, msg, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) ==
                        DialogResult.Yes)
                    {
                        ((IVsPersistDocData)this).ReloadDocData(0);
                    }
                }
                finally
                {
                    // Cleared in finally so that a failed reload does not block later prompts.
                    this.isFileReloading = false;
                }
            }
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// The one object is used both as the only selectable object and as the current selection;
        /// a new container replaces the old one on each call and is remembered for Load and Save to
        /// push again.
        /// </summary>
        public void SetPropertyInfo(object propertyObject)
        {
            ArrayList selContainerObjects = new ArrayList();
            object selObject = propertyObject;
            selContainerObjects.Add(selObject);

            selContainer = new SelectionContainer(false, false);
            selContainer.SelectableObjects = selContainerObjects;
            selContainer.SelectedObjects = selContainerObjects;

            ITrackSelection trackSelection = this.TrackSelection;
            if (trackSelection != null)
            {
                trackSelection.OnSelectChange((ISelectionContainer)selContainer);
            }
        }

        private void pComponentPanel_Resize(object sender, EventArgs e)
        {
            // Every header control in the panel is docked to fill it again whenever the panel is
            // resized.
            foreach (Control control in pComponentPanel.Controls)
            {
                if (control is iNetComponentHeader)
                {
                    control.Dock = System.Windows.Forms.DockStyle.Fill;
                }
            }
        }

        /// <summary>
        /// user32 GetActiveWindow returns the active window attached to the calling thread's
        /// message queue, or 0 when there is none.
        /// </summary>
        [DllImport("user32.Dll")]
        private static extern int GetActiveWindow();

        #endregion

        #region Business REpresenation and Upload

        private bool CreateVersion()
        {
            // Both strings are parsed with System.Version, so a malformed version throws; the
            // publish handler catches and shows that error.
            Version previousVersion = new Version(this.OriginalVersion);
            Version currentVersion = new Version(this.BusinessComponentInformation.ComponentDocumentation.Version);

            // For example an original "1.0" and a current "1.1" differ, so the component gets the
            // original generator guid as its parent and a fresh generator guid of its own.
            if (previousVersion != currentVersion)
            {
                this.BusinessComponentInformation.ParentGuid = this.OriginalParentGuid;
                this.BusinessComponentInformation.GeneratorInformation.Guid = Guid.NewGuid();
                // Updating the baseline here means a second publish without a further version
                // change does not create another version.
                this.OriginalVersion = this.BusinessComponentInformation.ComponentDocumentation.Version;
                return true;
            }

            return false;
        }

        private bool UploadTemplateConfirmation(string MsgText)
        {
            // Used as the repository's confirmation callback; only a Yes answer returns true.
            return (MessageBox.Show(MsgText, Service.Information.MessageBoxHeader, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes);
        }

        public ServiceObjectModelObjectExplorer.WhidbeyToolWindow GetComposerWindow()
        {
            // Asks the package for instance 0 of the explorer tool window, creating it if needed;
            // the as cast yields null when the result is of another type.
            return myPackage.FindToolWindow(typeof(ServiceObjectModelObjectExplorer.WhidbeyToolWindow), 0, true) as ServiceObjectModelObjectExplorer.WhidbeyToolWindow;
        }

        private void llPublishComponent_LinkClicked(object sender, EventArgs e)
        {
            try
            {
                // Publishing stops silently when either validation fails.
                if ((Helper.TreeViewHelper.ValidateComponentName(this.BusinessComponentInformation)) &&
                    (Helper.TreeViewHelper.ValidateComponent(this.BusinessComponentInformation)))
                {
                    //open to Repository to complete uploading
                    ServiceObjectModelComponentRepository repository = new ServiceObjectModelComponentRepository();
                    // Nothing happens and no message is shown when the repository does not
                    // respond.
                    if (repository.IsAlive())
                    {
                        //check if increment version number
                        bool incrementVersion = CreateVersion();

                        //1. try to generate the material
                        string results = new Generator(ProjectType.SharePoint).GenerateService(true, this.BusinessComponentInformation, Path.Combine(Registry.ComponentRepository(), @"tempComp\tempAssembly.dll"), true);//true to review mode
                        // A non-empty result holds build errors, which are shown before the method
                        // returns; a version change made by CreateVersion stays in memory.
                        if (results != string.Empty)
                        {
                            frmCompilerErrors frmCompilerErrors = new frmCompilerErrors();
                            frmCompilerErrors.BindData(results);
                            frmCompilerErrors.ShowDialog();
                            return;
                        }

                        //2. try to upload to Repository
                        if (this.isDirty == true || incrementVersion)
                        {
                            //Stop listen file changed (otherwise it will prompt user to 
                            //restart the file designer because CreateVersion will change the file content)
                            AdviseFileChange(false);  
                            try
                            {
                                //Update Modified Date
                                this.BusinessComponentInformation.ComponentDocumentation.ModifiedDate = DateTime.Now; 
                                
                                //Save to disk 
                                ComponentInformation.SetMetadata(fileName, Encoding.UTF8.GetBytes(this.BusinessComponentInformation.GetXml()));
                                this.isDirty = false;
                            }
                            finally
                            {
                                AdviseFileChange(true);
                            }
                        }

                        // The repository asks the user for confirmation through this object, which
                        // forwards each question to UploadTemplateConfirmation.
                        ConfirmationRecognizerClient aObject = new ConfirmationRecognizerClient();
                        aObject.OnConfirmationByUser += UploadTemplateConfirmation;
                        repository.OnConfirmationByUser = aObject;

                        string ErrorText = string.Empty;
                        // Uploads under the file name without its directory, together with the
                        // current user; an empty ErrorText afterwards means success.
                        bool RepositoryUpdateNotRequest =
                            repository.UploadTemplate(System.IO.Path.GetFileName(this.fileName), this.BusinessComponentInformation, Win32Api.GetCurrentUser(), ref ErrorText);

                        if (ErrorText == string.Empty)
                        {
                            //refresh framewrok folder
                            var whidbeyWindow = GetComposerWindow();
                            if (whidbeyWindow != null)
                            {
                                // Reloads the framework components in the explorer window so the
                                // published component appears there.
                                whidbeyWindow.LoadFrameworkComponents(true);
                            }

                            string messagetext = "Component successfully published to local Repository.";
                            if (incrementVersion)
                            {
                                // After a version change OriginalVersion already holds the new
                                // version, so this reports the new number.
                                messagetext += "\n\nNote: The new Version " + this.OriginalVersion + " has been added to Repository.";
                            }

                            if (!RepositoryUpdateNotRequest)
                            {
                                // Both branches restart the coordinator service and then open the
                                // publish dialog for the generator guid.
                                messagetext += "\n\nNote: You have to restart the local Repository to take effect of the changes.\n" +
                                               "Do you want to restart the Service now?";
                                ServiceObjectModelServiceController.Restart(Registry.Coordinator(), true);
                                RefreshAndPublish(this.BusinessComponentInformation.GeneratorInformation.Guid.ToString());
                            }
                            else
                            {
                                //just restart the service silently
                                ServiceObjectModelServiceController.Restart(Registry.Coordinator(), true);
                                RefreshAndPublish(this.BusinessComponentInformation.GeneratorInformation.Guid.ToString());
                            }
                        }
                        else
                        {
                            MessageBox.Show(ErrorText, Service.Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure along the way is shown as a message; steps already completed, such
                // as the save or a version change, are not undone.
                MessageBox.Show(ex.Message, Service.Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void RefreshAndPublish(string ServiceObjectName)
        {
            // Opens a modal dialog with the generator guid and the name of the project that
            // contains the active document.
            frmPublishProcessing frmPublishProcessing = new frmPublishProcessing();
            frmPublishProcessing.SetValues(ServiceObjectName, ProjectName());
            frmPublishProcessing.ShowDialog();
        }

        /////////////////////////////////////////////////////////////////////////////
        // Return the name of the project that contains the active document
        private string ProjectName() 
        {
            // Returns an empty string whenever the lookup fails, including when there is no DTE,
            // no active document or no matching project.
            string Result = "";
            try 
            {
                Result = GetCurrentProject((EnvDTE._DTE)application).Name;
            } 
            catch {}
            return Result;
       }

        private static EnvDTE.Project GetCurrentProject(EnvDTE._DTE applicationObject)
        {
            bool foundIt = false;
            EnvDTE.Project curProject = null;

            // Projects are searched only when a solution with at least one project is open;
            // otherwise the result is null.
            if ((applicationObject != null)
                && (applicationObject.Solution.Count > 0)
                && (applicationObject.Solution.Projects.Count > 0))
            {
                EnvDTE.Document currentDoc = applicationObject.ActiveDocument;
                // look for the project that has this document
                EnvDTE.Project tmpProject = null;
                // DTE collections are 1-based, so both loops run from 1 to Count inclusive.
                for (int i = 1; (i <= applicationObject.Solution.Projects.Count); i++)
                {
                    tmpProject = applicationObject.Solution.Projects.Item(i);
                    for (int j = 1; (j <= tmpProject.ProjectItems.Count); j++)
                    {
                        // Compares the first file name of each top-level project item with the
                        // active document's full path using ordinal equality; nested items are not
                        // searched, and a null active document throws, which ProjectName catches.
                        if (tmpProject.ProjectItems.Item(j).FileNames[1].Equals(currentDoc.FullName))
                        {
                            curProject = tmpProject;
                            foundIt = true;
                            break;
                        }
                    }
                    // The first project that contains a match wins, and the outer loop stops
                    // there.
                    if (foundIt) break;
                }
            }
            return curProject;
        }

        #endregion

    }
}
