/*
 * Options page with three sections: a server connection editor, a target framework picker and
 * buttons that clear saved history. The constructor reads the current connection string from the
 * environment library service and embeds a frmSourceCode editor in the first section. Saving first
 * test-connects with the edited string; only then does it store it and refresh the environment
 * plugins. The framework combo and K2Environment.TargetFrameworkMoniker update each other in both
 * directions. Each clear button empties one profile list, saves the profile configuration and
 * hides the application menu.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.Runtime.Versioning;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using SourceCode.Configuration;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.MelneLin.Common;
using SourceCode.MelneLin.Forms.ConnectionStringEditors;
using SourceCode.MelneLin.Resources;
using SourceCode.ProjectSystem;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Plugins;
using SourceCode.Workflow.Plugins.EnvironmentSettings;
using SourceCode.Workflow.Plugins.ObjectBrowser;

namespace SourceCode.MelneLin
{
    /// <summary>
    /// Borderless form with no taskbar entry, meant to be shown inside the application menu, which
    /// the handlers hide once an action completes.
    /// </summary>
    public class frmK2Options : Form
    {
        /// <summary>
        /// Embedded connection editor; btnSave_Click reads its Result when its own save button is
        /// clicked.
        /// </summary>
        frmSourceCode _frmSource;
        private K2ApplicationManager _applicationManager;

        private IContainer components;
        private KryptonLabel lblHeader2;
        private KryptonButton btnClearHistory;
        private KryptonLabel lblHeader1;
        private KryptonButton btnClearSites;
        private TableLayoutPanel tableLayoutPanel1;
        private KryptonPanel pnlMainParent;
        private KryptonPanel pnlContent3;
        private Label lblGeneralSettings;
        private PictureBox pnlTitle3;
        private KryptonPanel pnlParentHeader2;
        private PictureBox picHeaderLine2;
        private KryptonPanel pnlContent1;
        private Label lblConnectionSet;
        private PictureBox pnlTitle1;
        private KryptonPanel pnlParentHeader1;
        private PictureBox picHeaderLine1;
        private KryptonLabel lblClearSitesHeader;
        private KryptonLabel lblClearHistoryHeader;
        private KryptonLabel lblClearSitesContent;
        private KryptonLabel lblClearHistoryContent;
        private KryptonPanel pnlParentHeader3;
        private PictureBox pictureBox1;
        private KryptonLabel lblHeader3;
        private KryptonPanel pnlContent2;
        private Label lblTargetFramework;
        private PictureBox pnlTitle2;
        private KryptonComboBox cboTargetFrameworks;
        private KryptonLabel lblFramework;

        #region Constructor

        /// <summary>
        /// ApplicationManager must be assigned first because the ObjectBrowserService property,
        /// used a few lines below, resolves through it.
        /// </summary>
        public frmK2Options(K2ApplicationManager applicationManager)
        {
            ApplicationManager = applicationManager;
            InitializeComponent();

            // Stays null when no IEnvironmentLibraryService is registered, so the editor opens
            // without a preset connection.
            string connectionString = null;
            var objectBrowserService = ObjectBrowserService.GetService(typeof(IEnvironmentLibraryService)) as IEnvironmentLibraryService;
            if (objectBrowserService != null)
                connectionString = objectBrowserService.EnvironmentSettingsManager.ConnectionString;
            InitializeControls();
            _frmSource = new frmSourceCode(connectionString);
            _frmSource.btnSave.Click += btnSave_Click;
            // A Form must stop being top-level before it can be added to another control's
            // Controls collection.
            _frmSource.TopLevel = false;
            // Pushes the editor below the 27-pixel title strip at the top of pnlContent1.
            _frmSource.Top = 30;
            _frmSource.Show();

            pnlContent1.Controls.Add(_frmSource);
            // Runs while the form is not yet visible, so any SelectedIndexChanged it raises takes
            // the else branch and only writes the moniker, with no prompt.
            PopulateFrameworkVersions();
            ApplicationManager.K2Environment.OnTargetFrameworkMonikerChanged += K2Environment_OnTargetFrameworkChanged;
        }

        #endregion Constructor

        #region Events

        /// <summary>
        /// Saves the configuration immediately, so the cleared recent project list is persisted at
        /// once.
        /// </summary>
        private void btnclearhistory_Click(object sender, EventArgs e)
        {
            ApplicationManager.MelneLinProfileConfiguration.RecentProject.Clear();
            Shared.SaveConfig(ApplicationManager.MelneLinProfileConfiguration);
            K2ApplicationMenuService.Hide();
        }

        private void btnClearSites_Click(object sender, EventArgs e)
        {
            ApplicationManager.MelneLinProfileConfiguration.URLHistory.Clear();
            Shared.SaveConfig(ApplicationManager.MelneLinProfileConfiguration);
            K2ApplicationMenuService.Hide();
        }

        /// <summary>
        /// A failed test connection shows the error and returns, leaving the stored setting
        /// unchanged and the menu open.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            SCConnectionStringBuilder connStrBuilder = _frmSource.Result;
            try
            {
                IEnvironmentLibraryService environmentLibraryService = new EnvironmentLibraryService();
                environmentLibraryService.EnvironmentSettingsManager.ConnectToServer(connStrBuilder.ConnectionString);
            }
            catch (Exception ex)
            {
                Shared.ShowErrorMessage(Resources.Resource2.String_AppMngr_MainFormText, ex.Message);
                return;
            }
            SaveConnectionString(connStrBuilder.ConnectionString);
            // Only EnvironmentPlugin instances are refreshed; other object browser plugins are
            // skipped.
            foreach (IObjectBrowserPlugin objectBrowserPlugin in ObjectBrowserService.ObjectBrowserPluginsManager.ObjectBrowserPlugins)
            {
                if (objectBrowserPlugin is EnvironmentPlugin)
                    ((EnvironmentPlugin)objectBrowserPlugin).NotifyRefresh(true);
            }

            K2ApplicationMenuService.Hide();
        }

        /// <summary>
        /// The prompt appears only when the form is visible, a project is open and the chosen name
        /// differs from the current moniker. Otherwise, as during PopulateFrameworkVersions, the
        /// selection is written straight to the moniker.
        /// </summary>
        private void cboTargetFrameworks_SelectedIndexChanged(object sender, EventArgs e)
        {
            //Only call if it is a user action to change the project's target framework.
            if (Visible && (ApplicationManager.K2Environment.ActiveProject != null) && (!ApplicationManager.K2Environment.TargetFrameworkMoniker.Equals(Shared.TranslateFrameworkName(cboTargetFrameworks.Text))))
            {
                using (var frm = new frmErrorMsg())
                {
                    frm.MsgTitel = Resource2.String_Options_FrameworkChangedWarningTitle;
                    frm.Error = Resource2.String_Options_FrameworkChangedWarningMessage;
                    frm.MessageType = frmErrorMsg.MesseageboxType.OkCancel.ToString();
                    frm.ShowDialog();

                    // Restoring the old text can raise this handler again, but the text now
                    // matches the moniker, so it only writes back the same value.
                    if (frm.DialogResult == DialogResult.Cancel)
                    {
                        cboTargetFrameworks.Text = Shared.TranslateFrameworkName(ApplicationManager.K2Environment.TargetFrameworkMoniker);
                        return;
                    }
                    ApplicationManager.K2Environment.TargetFrameworkMoniker = Shared.TranslateFrameworkName(cboTargetFrameworks.Text);
                    //Need to close and reopen the current project so the target framework updates correctly.
                    var projectFile = ((BuildProject)ApplicationManager.K2Environment.ActiveProject).FullFileName;
                    ApplicationManager.Save();
                    ApplicationManager.CloseProject();
                    ApplicationManager.Open(projectFile);
                }
            }
            else
            {
                ApplicationManager.K2Environment.TargetFrameworkMoniker = Shared.TranslateFrameworkName(cboTargetFrameworks.Text);
            }
        }

        #endregion Events

        #region Properties

        /// <summary>
        /// Looked up on every access; the cast expects the registered IAppicationFileMenu service
        /// to be a K2ApplicationMenu.
        /// </summary>
        public K2ApplicationMenu K2ApplicationMenuService => (K2ApplicationMenu)ApplicationManager.GetService(typeof(IAppicationFileMenu));

        public K2ApplicationManager ApplicationManager
        {
            get { return _applicationManager; }
            set { _applicationManager = value; }
        }

        public ObjectBrowserService ObjectBrowserService => (ObjectBrowserService)ApplicationManager.GetService(typeof(IObjectBrowserService));

        #endregion Properties

        #region Methods

        /// <summary>
        /// Runs when the environment changes the moniker; the resulting SelectedIndexChanged sees
        /// matching values and takes the else branch.
        /// </summary>
        void K2Environment_OnTargetFrameworkChanged(object sender, EventArgs e)
        {
            cboTargetFrameworks.Text = Shared.TranslateFrameworkName(ApplicationManager.K2Environment.TargetFrameworkMoniker);
        }

        /// <summary>
        /// Saves the connection string as the host server setting
        /// </summary>
        private void SaveConnectionString(string connectionString)
        {
            try
            {
                // A null or empty string is ignored without any message.
                if (string.IsNullOrEmpty(connectionString))
                {
                    return;
                }

                SourceCode.Configuration.ConfigurationManager.UpdateHostServer(connectionString);
            }
            catch (Exception)
            {
                // Any failure is reported with the save-as-administrator message; the exception
                // itself is not shown.
                Shared.ShowErrorMessage(Resources.Resource2.String_AppMngr_MainFormText, Resources.Resource2.String_Environment_SaveChangesAsAdministrator);
            }
        }

        /// <summary>
        /// Replaces the designer's "{...}" placeholder texts with resource strings; each button's
        /// ExtraText joins two resource lines with a newline.
        /// </summary>
        private void InitializeControls()
        {
            // Connection Strings
            lblHeader1.Text = Resource2.String_Options_Connectionheaderlabel;
            lblConnectionSet.Text = Resource2.String_Options_ConnectionHeader;

            // Target Frameworks
            lblHeader2.Text = Resource2.String_Options_TargetFrameworkHeader;
            lblTargetFramework.Text = Resource2.String_Options_TargetFrameworkDescription;
            lblFramework.Text = Resource2.String_Options_TargetFrameworkLabel;

            // General Settings
            lblHeader3.Text = Resource2.String_Options_lblgeneral;
            lblGeneralSettings.Text = Resource2.String_Options_HeaderText;

            // History
            btnClearHistory.Values.ExtraText = $"{Resource2.String_Options_ClearHistoryButtonText1}\n{Resource2.String_Options_ClearHistoryButtonText2}";
            btnClearSites.Values.ExtraText = $"{Resource2.String_Options_ClearSitesButtonText1}\n{Resource2.String_Options_ClearSitesButtonText2}";

            btnClearHistory.Values.Image = Resource2.ClearHistory32;
            btnClearSites.Values.Image = Resource2.ClearSites32;

            lblClearHistoryHeader.Text = Resource2.String_Options_ClearHistory;
            lblClearHistoryContent.Text = Resource2.String_Options_ClearHistoryDescription;

            lblClearSitesHeader.Text = Resource2.String_Options_ClearSites;
            lblClearSitesContent.Text = Resource2.String_Options_ClearSitesDescription;
        }

        private void PopulateFrameworkVersions()
        {
            // Items are added only while the list is empty, so repeated calls do not duplicate
            // entries.
            if (cboTargetFrameworks.Items.Count.Equals(0))
            {
                var frameworkVersions = Shared.GetInstalledFrameworkVersions();
                if (frameworkVersions != null)
                {
                    foreach (var frameworkVersion in frameworkVersions)
                    {
                        cboTargetFrameworks.Items.Add(Shared.TranslateFrameworkName(frameworkVersion));
                    }
                }
            }

            // The optional DefaultTargetFramework app setting is parsed with Version, so "4.5"
            // becomes ".NETFramework 4.5". Text that Version cannot parse throws.
            var targetFramework = System.Configuration.ConfigurationManager.AppSettings["DefaultTargetFramework"];
            if (!string.IsNullOrEmpty(targetFramework))
            {
                cboTargetFrameworks.Text = string.Format(".NETFramework {0}", new Version(targetFramework));
            }
        }

        #endregion Methods

        internal void Reset()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// A 3x3 table gives a 30-pixel top and left margin and places all content in the centre
        /// cell. Within pnlMainParent, the Dock.Top panels are added in reverse, so the last added
        /// stacks topmost: header1 at 0, content1 at 35 (height 253), header2 at 288, content2 at
        /// 323 (height 88), header3 at 411 and content3 at 446.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(frmK2Options));
            lblHeader2 = new KryptonLabel();
            btnClearHistory = new KryptonButton();
            lblHeader1 = new KryptonLabel();
            btnClearSites = new KryptonButton();
            tableLayoutPanel1 = new TableLayoutPanel();
            pnlMainParent = new KryptonPanel();
            pnlContent3 = new KryptonPanel();
            lblClearSitesContent = new KryptonLabel();
            lblClearHistoryContent = new KryptonLabel();
            lblClearSitesHeader = new KryptonLabel();
            lblClearHistoryHeader = new KryptonLabel();
            lblGeneralSettings = new Label();
            pnlTitle3 = new PictureBox();
            pnlParentHeader3 = new KryptonPanel();
            pictureBox1 = new PictureBox();
            lblHeader3 = new KryptonLabel();
            pnlContent2 = new KryptonPanel();
            lblFramework = new KryptonLabel();
            lblTargetFramework = new Label();
            pnlTitle2 = new PictureBox();
            cboTargetFrameworks = new KryptonComboBox();
            pnlParentHeader2 = new KryptonPanel();
            picHeaderLine2 = new PictureBox();
            pnlContent1 = new KryptonPanel();
            lblConnectionSet = new Label();
            pnlTitle1 = new PictureBox();
            pnlParentHeader1 = new KryptonPanel();
            picHeaderLine1 = new PictureBox();
            tableLayoutPanel1.SuspendLayout();
            ((ISupportInitialize)pnlMainParent).BeginInit();
            pnlMainParent.SuspendLayout();
            ((ISupportInitialize)pnlContent3).BeginInit();
            pnlContent3.SuspendLayout();
            ((ISupportInitialize)pnlTitle3).BeginInit();
            ((ISupportInitialize)pnlParentHeader3).BeginInit();
            pnlParentHeader3.SuspendLayout();
            ((ISupportInitialize)pictureBox1).BeginInit();
            ((ISupportInitialize)pnlContent2).BeginInit();
            pnlContent2.SuspendLayout();
            ((ISupportInitialize)pnlTitle2).BeginInit();
            ((ISupportInitialize)cboTargetFrameworks).BeginInit();
            ((ISupportInitialize)pnlParentHeader2).BeginInit();
            pnlParentHeader2.SuspendLayout();
            ((ISupportInitialize)picHeaderLine2).BeginInit();
            ((ISupportInitialize)pnlContent1).BeginInit();
            pnlContent1.SuspendLayout();
            ((ISupportInitialize)pnlTitle1).BeginInit();
            ((ISupportInitialize)pnlParentHeader1).BeginInit();
            pnlParentHeader1.SuspendLayout();
            ((ISupportInitialize)picHeaderLine1).BeginInit();
            SuspendLayout();
            // 
            // lblHeader2
            // 
            lblHeader2.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            lblHeader2.Location = new Point(0, -2);
            lblHeader2.Name = "lblHeader2";
            lblHeader2.Size = new Size(103, 23);
            lblHeader2.StateCommon.LongText.Color1 = Color.FromArgb(176, 176, 176);
            lblHeader2.StateCommon.LongText.Color2 = Color.FromArgb(176, 176, 176);
            lblHeader2.StateCommon.ShortText.Color1 = Color.FromArgb(176, 176, 176);
            lblHeader2.StateCommon.ShortText.Color2 = Color.FromArgb(176, 176, 176);
            lblHeader2.StateCommon.ShortText.Font = new Font("Ebrima", 11.25F, FontStyle.Bold);
            lblHeader2.StateNormal.ShortText.Color1 = Color.FromArgb(94, 94, 94);
            lblHeader2.StateNormal.ShortText.Color2 = Color.FromArgb(94, 94, 94);
            lblHeader2.TabIndex = 0;
            lblHeader2.Values.Text = "{lblHeader2}";
            // 
            // btnClearHistory
            // 
            btnClearHistory.Location = new Point(11, 37);
            btnClearHistory.Name = "btnClearHistory";
            btnClearHistory.Size = new Size(88, 80);
            btnClearHistory.StateCommon.Content.Image.ImageH = PaletteRelativeAlign.Center;
            btnClearHistory.StateCommon.Content.Image.ImageV = PaletteRelativeAlign.Center;
            btnClearHistory.StateCommon.Content.LongText.Color1 = Color.FromArgb(176, 176, 176);
            btnClearHistory.StateCommon.Content.LongText.Color2 = Color.FromArgb(176, 176, 176);
            btnClearHistory.StateCommon.Content.LongText.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnClearHistory.StateCommon.Content.LongText.TextH = PaletteRelativeAlign.Center;
            btnClearHistory.StateCommon.Content.LongText.TextV = PaletteRelativeAlign.Far;
            btnClearHistory.StateCommon.Content.ShortText.Color1 = Color.FromArgb(176, 176, 176);
            btnClearHistory.StateCommon.Content.ShortText.Color2 = Color.FromArgb(176, 176, 176);
            btnClearHistory.StateCommon.Content.ShortText.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnClearHistory.StateCommon.Content.ShortText.TextH = PaletteRelativeAlign.Near;
            btnClearHistory.StateCommon.Content.ShortText.TextV = PaletteRelativeAlign.Center;
            btnClearHistory.StateNormal.Back.Color1 = Color.White;
            btnClearHistory.StateNormal.Back.Color2 = Color.FromArgb(238, 240, 242);
            btnClearHistory.TabIndex = 3;
            btnClearHistory.Values.ExtraText = "{btnClearHistory}";
            btnClearHistory.Values.Text = "";
            btnClearHistory.Click += btnclearhistory_Click;
            // 
            // lblHeader1
            // 
            lblHeader1.Location = new Point(0, -2);
            lblHeader1.Name = "lblHeader1";
            lblHeader1.Size = new Size(103, 23);
            lblHeader1.StateCommon.LongText.Color1 = Color.FromArgb(176, 176, 176);
            lblHeader1.StateCommon.LongText.Color2 = Color.FromArgb(176, 176, 176);
            lblHeader1.StateCommon.ShortText.Color1 = Color.FromArgb(176, 176, 176);
            lblHeader1.StateCommon.ShortText.Color2 = Color.FromArgb(176, 176, 176);
            lblHeader1.StateCommon.ShortText.Font = new Font("Ebrima", 11.25F, FontStyle.Bold);
            lblHeader1.StateNormal.ShortText.Color1 = Color.FromArgb(94, 94, 94);
            lblHeader1.StateNormal.ShortText.Color2 = Color.FromArgb(94, 94, 94);
            lblHeader1.TabIndex = 11;
            lblHeader1.Values.Text = "{lblHeader1}";
            // 
            // btnClearSites
            // 
            btnClearSites.Location = new Point(11, 127);
            btnClearSites.Name = "btnClearSites";
            btnClearSites.Size = new Size(88, 80);
            btnClearSites.StateCommon.Content.Image.ImageH = PaletteRelativeAlign.Center;
            btnClearSites.StateCommon.Content.Image.ImageV = PaletteRelativeAlign.Center;
            btnClearSites.StateCommon.Content.LongText.Color1 = Color.FromArgb(176, 176, 176);
            btnClearSites.StateCommon.Content.LongText.Color2 = Color.FromArgb(176, 176, 176);
            btnClearSites.StateCommon.Content.LongText.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnClearSites.StateCommon.Content.LongText.TextH = PaletteRelativeAlign.Center;
            btnClearSites.StateCommon.Content.LongText.TextV = PaletteRelativeAlign.Far;
            btnClearSites.StateCommon.Content.ShortText.Color1 = Color.FromArgb(176, 176, 176);
            btnClearSites.StateCommon.Content.ShortText.Color2 = Color.FromArgb(176, 176, 176);
            btnClearSites.StateCommon.Content.ShortText.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnClearSites.StateCommon.Content.ShortText.TextH = PaletteRelativeAlign.Near;
            btnClearSites.StateCommon.Content.ShortText.TextV = PaletteRelativeAlign.Center;
            btnClearSites.StateNormal.Back.Color1 = Color.White;
            btnClearSites.StateNormal.Back.Color2 = Color.FromArgb(238, 240, 242);
            btnClearSites.TabIndex = 15;
            btnClearSites.Values.ExtraText = "{btnClearSites}";
            btnClearSites.Values.Text = "";
            btnClearSites.Click += btnClearSites_Click;
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.ColumnCount = 3;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 30F));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 97.4359F));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 2.564103F));
            tableLayoutPanel1.Controls.Add(pnlMainParent, 1, 1);
            tableLayoutPanel1.Dock = DockStyle.Fill;
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 3;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 97.4359F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 2.564103F));
            tableLayoutPanel1.Size = new Size(925, 749);
            tableLayoutPanel1.TabIndex = 16;
            // 
            // pnlMainParent
            // 
            pnlMainParent.AutoScroll = true;
            pnlMainParent.Controls.Add(pnlContent3);
            pnlMainParent.Controls.Add(pnlParentHeader3);
            pnlMainParent.Controls.Add(pnlContent2);
            pnlMainParent.Controls.Add(pnlParentHeader2);
            pnlMainParent.Controls.Add(pnlContent1);
            pnlMainParent.Controls.Add(pnlParentHeader1);
            pnlMainParent.Dock = DockStyle.Fill;
            pnlMainParent.Location = new Point(33, 33);
            pnlMainParent.Name = "pnlMainParent";
            pnlMainParent.Size = new Size(866, 694);
            pnlMainParent.StateCommon.Color1 = Color.Transparent;
            pnlMainParent.StateDisabled.Color1 = Color.Transparent;
            pnlMainParent.StateNormal.Color1 = Color.Transparent;
            pnlMainParent.TabIndex = 8;
            // 
            // pnlContent3
            // 
            pnlContent3.AutoScroll = true;
            pnlContent3.Controls.Add(lblClearSitesContent);
            pnlContent3.Controls.Add(lblClearHistoryContent);
            pnlContent3.Controls.Add(lblClearSitesHeader);
            pnlContent3.Controls.Add(lblClearHistoryHeader);
            pnlContent3.Controls.Add(lblGeneralSettings);
            pnlContent3.Controls.Add(pnlTitle3);
            pnlContent3.Controls.Add(btnClearHistory);
            pnlContent3.Controls.Add(btnClearSites);
            pnlContent3.Dock = DockStyle.Top;
            pnlContent3.Location = new Point(0, 446);
            pnlContent3.Name = "pnlContent3";
            pnlContent3.Size = new Size(866, 218);
            pnlContent3.StateCommon.Color1 = Color.Transparent;
            pnlContent3.StateDisabled.Color1 = Color.Transparent;
            pnlContent3.StateNormal.Color1 = Color.Transparent;
            pnlContent3.TabIndex = 32;
            // 
            // lblClearSitesContent
            // 
            lblClearSitesContent.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            lblClearSitesContent.Location = new Point(105, 165);
            lblClearSitesContent.Name = "lblClearSitesContent";
            lblClearSitesContent.Size = new Size(138, 21);
            lblClearSitesContent.StateCommon.LongText.Color1 = Color.FromArgb(176, 176, 176);
            lblClearSitesContent.StateCommon.LongText.Color2 = Color.FromArgb(176, 176, 176);
            lblClearSitesContent.StateCommon.ShortText.Color1 = Color.FromArgb(176, 176, 176);
            lblClearSitesContent.StateCommon.ShortText.Color2 = Color.FromArgb(176, 176, 176);
            lblClearSitesContent.StateCommon.ShortText.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblClearSitesContent.StateNormal.ShortText.Color1 = Color.FromArgb(94, 94, 94);
            lblClearSitesContent.StateNormal.ShortText.Color2 = Color.FromArgb(94, 94, 94);
            lblClearSitesContent.TabIndex = 31;
            lblClearSitesContent.Values.Text = "{lblClearSitesContent}";
            // 
            // lblClearHistoryContent
            // 
            lblClearHistoryContent.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            lblClearHistoryContent.Location = new Point(105, 74);
            lblClearHistoryContent.Name = "lblClearHistoryContent";
            lblClearHistoryContent.Size = new Size(153, 21);
            lblClearHistoryContent.StateCommon.LongText.Color1 = Color.FromArgb(176, 176, 176);
            lblClearHistoryContent.StateCommon.LongText.Color2 = Color.FromArgb(176, 176, 176);
            lblClearHistoryContent.StateCommon.ShortText.Color1 = Color.FromArgb(176, 176, 176);
            lblClearHistoryContent.StateCommon.ShortText.Color2 = Color.FromArgb(176, 176, 176);
            lblClearHistoryContent.StateCommon.ShortText.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblClearHistoryContent.StateNormal.ShortText.Color1 = Color.FromArgb(94, 94, 94);
            lblClearHistoryContent.StateNormal.ShortText.Color2 = Color.FromArgb(94, 94, 94);
            lblClearHistoryContent.TabIndex = 30;
            lblClearHistoryContent.Values.Text = "{lblClearHistoryContent}";
            // 
            // lblClearSitesHeader
            // 
            lblClearSitesHeader.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            lblClearSitesHeader.Location = new Point(105, 135);
            lblClearSitesHeader.Name = "lblClearSitesHeader";
            lblClearSitesHeader.Size = new Size(144, 21);
            lblClearSitesHeader.StateCommon.LongText.Color1 = Color.FromArgb(176, 176, 176);
            lblClearSitesHeader.StateCommon.LongText.Color2 = Color.FromArgb(176, 176, 176);
            lblClearSitesHeader.StateCommon.ShortText.Color1 = Color.FromArgb(176, 176, 176);
            lblClearSitesHeader.StateCommon.ShortText.Color2 = Color.FromArgb(176, 176, 176);
            lblClearSitesHeader.StateCommon.ShortText.Font = new Font("Segoe UI", 9.75F, FontStyle.Bold, GraphicsUnit.Point, 0);
            lblClearSitesHeader.StateNormal.ShortText.Color1 = Color.FromArgb(94, 94, 94);
            lblClearSitesHeader.StateNormal.ShortText.Color2 = Color.FromArgb(94, 94, 94);
            lblClearSitesHeader.TabIndex = 29;
            lblClearSitesHeader.Values.Text = "{lblClearSitesHeader}";
            // 
            // lblClearHistoryHeader
            // 
            lblClearHistoryHeader.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            lblClearHistoryHeader.Location = new Point(105, 45);
            lblClearHistoryHeader.Name = "lblClearHistoryHeader";
            lblClearHistoryHeader.Size = new Size(160, 21);
            lblClearHistoryHeader.StateCommon.LongText.Color1 = Color.FromArgb(176, 176, 176);
            lblClearHistoryHeader.StateCommon.LongText.Color2 = Color.FromArgb(176, 176, 176);
            lblClearHistoryHeader.StateCommon.ShortText.Color1 = Color.FromArgb(176, 176, 176);
            lblClearHistoryHeader.StateCommon.ShortText.Color2 = Color.FromArgb(176, 176, 176);
            lblClearHistoryHeader.StateCommon.ShortText.Font = new Font("Segoe UI", 9.75F, FontStyle.Bold, GraphicsUnit.Point, 0);
            lblClearHistoryHeader.StateNormal.ShortText.Color1 = Color.FromArgb(94, 94, 94);
            lblClearHistoryHeader.StateNormal.ShortText.Color2 = Color.FromArgb(94, 94, 94);
            lblClearHistoryHeader.TabIndex = 28;
            lblClearHistoryHeader.Values.Text = "{lblClearHistoryHeader}";
            // 
            // lblGeneralSettings
            // 
            lblGeneralSettings.AutoSize = true;
            lblGeneralSettings.BackColor = Color.FromArgb(239, 239, 247);
            lblGeneralSettings.Font = new Font("Ebrima", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblGeneralSettings.ForeColor = Color.FromArgb(94, 94, 94);
            lblGeneralSettings.Location = new Point(0, 4);
            lblGeneralSettings.Name = "lblGeneralSettings";
            lblGeneralSettings.Size = new Size(122, 20);
            lblGeneralSettings.TabIndex = 27;
            lblGeneralSettings.Text = "{lblGeneralSettings}";
            // 
            // pnlTitle3
            // 
            pnlTitle3.BackColor = Color.FromArgb(239, 239, 247);
            pnlTitle3.Dock = DockStyle.Top;
            pnlTitle3.Location = new Point(0, 0);
            pnlTitle3.Name = "pnlTitle3";
            pnlTitle3.Size = new Size(866, 27);
            pnlTitle3.TabIndex = 26;
            pnlTitle3.TabStop = false;
            // 
            // pnlParentHeader3
            // 
            pnlParentHeader3.Controls.Add(pictureBox1);
            pnlParentHeader3.Controls.Add(lblHeader3);
            pnlParentHeader3.Dock = DockStyle.Top;
            pnlParentHeader3.Location = new Point(0, 411);
            pnlParentHeader3.Name = "pnlParentHeader3";
            pnlParentHeader3.Size = new Size(866, 35);
            pnlParentHeader3.StateCommon.Color1 = Color.Transparent;
            pnlParentHeader3.StateDisabled.Color1 = Color.Transparent;
            pnlParentHeader3.StateNormal.Color1 = Color.Transparent;
            pnlParentHeader3.TabIndex = 34;
            // 
            // pictureBox1
            // 
            pictureBox1.Dock = DockStyle.Bottom;
            pictureBox1.Image = (Image)resources.GetObject("pictureBox1.Image");
            pictureBox1.Location = new Point(0, 23);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new Size(866, 12);
            pictureBox1.TabIndex = 13;
            pictureBox1.TabStop = false;
            // 
            // lblHeader3
            // 
            lblHeader3.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            lblHeader3.Location = new Point(0, -2);
            lblHeader3.Name = "lblHeader3";
            lblHeader3.Size = new Size(103, 23);
            lblHeader3.StateCommon.LongText.Color1 = Color.FromArgb(176, 176, 176);
            lblHeader3.StateCommon.LongText.Color2 = Color.FromArgb(176, 176, 176);
            lblHeader3.StateCommon.ShortText.Color1 = Color.FromArgb(176, 176, 176);
            lblHeader3.StateCommon.ShortText.Color2 = Color.FromArgb(176, 176, 176);
            lblHeader3.StateCommon.ShortText.Font = new Font("Ebrima", 11.25F, FontStyle.Bold);
            lblHeader3.StateNormal.ShortText.Color1 = Color.FromArgb(94, 94, 94);
            lblHeader3.StateNormal.ShortText.Color2 = Color.FromArgb(94, 94, 94);
            lblHeader3.TabIndex = 0;
            lblHeader3.Values.Text = "{lblHeader3}";
            // 
            // pnlContent2
            // 
            pnlContent2.AutoScroll = true;
            pnlContent2.Controls.Add(lblFramework);
            pnlContent2.Controls.Add(lblTargetFramework);
            pnlContent2.Controls.Add(pnlTitle2);
            pnlContent2.Controls.Add(cboTargetFrameworks);
            pnlContent2.Dock = DockStyle.Top;
            pnlContent2.Location = new Point(0, 323);
            pnlContent2.Name = "pnlContent2";
            pnlContent2.Size = new Size(866, 88);
            pnlContent2.StateCommon.Color1 = Color.Transparent;
            pnlContent2.StateDisabled.Color1 = Color.Transparent;
            pnlContent2.StateNormal.Color1 = Color.Transparent;
            pnlContent2.TabIndex = 33;
            // 
            // lblFramework
            // 
            lblFramework.Location = new Point(13, 47);
            lblFramework.Name = "lblFramework";
            lblFramework.Size = new Size(126, 21);
            lblFramework.StateCommon.LongText.Color1 = Color.FromArgb(176, 176, 176);
            lblFramework.StateCommon.LongText.Color2 = Color.FromArgb(176, 176, 176);
            lblFramework.StateCommon.ShortText.Color1 = Color.FromArgb(176, 176, 176);
            lblFramework.StateCommon.ShortText.Color2 = Color.FromArgb(176, 176, 176);
            lblFramework.StateCommon.ShortText.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblFramework.StateNormal.ShortText.Color1 = Color.FromArgb(94, 94, 94);
            lblFramework.StateNormal.ShortText.Color2 = Color.FromArgb(94, 94, 94);
            lblFramework.TabIndex = 31;
            lblFramework.Values.Text = "{Target Framework}";
            // 
            // lblTargetFramework
            // 
            lblTargetFramework.AutoSize = true;
            lblTargetFramework.BackColor = Color.FromArgb(239, 239, 247);
            lblTargetFramework.Font = new Font("Ebrima", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblTargetFramework.ForeColor = Color.FromArgb(94, 94, 94);
            lblTargetFramework.Location = new Point(0, 4);
            lblTargetFramework.Name = "lblTargetFramework";
            lblTargetFramework.Size = new Size(133, 20);
            lblTargetFramework.TabIndex = 27;
            lblTargetFramework.Text = "{lblTargetFramework}";
            // 
            // pnlTitle2
            // 
            pnlTitle2.BackColor = Color.FromArgb(239, 239, 247);
            pnlTitle2.Dock = DockStyle.Top;
            pnlTitle2.Location = new Point(0, 0);
            pnlTitle2.Name = "pnlTitle2";
            pnlTitle2.Size = new Size(866, 27);
            pnlTitle2.TabIndex = 26;
            pnlTitle2.TabStop = false;
            // 
            // cboTargetFrameworks
            // 
            cboTargetFrameworks.DropDownStyle = ComboBoxStyle.DropDownList;
            cboTargetFrameworks.DropDownWidth = 200;
            cboTargetFrameworks.FormattingEnabled = true;
            cboTargetFrameworks.Location = new Point(151, 47);
            cboTargetFrameworks.Name = "cboTargetFrameworks";
            cboTargetFrameworks.Size = new Size(200, 21);
            cboTargetFrameworks.TabIndex = 30;
            cboTargetFrameworks.SelectedIndexChanged += cboTargetFrameworks_SelectedIndexChanged;
            // 
            // pnlParentHeader2
            // 
            pnlParentHeader2.Controls.Add(picHeaderLine2);
            pnlParentHeader2.Controls.Add(lblHeader2);
            pnlParentHeader2.Dock = DockStyle.Top;
            pnlParentHeader2.Location = new Point(0, 288);
            pnlParentHeader2.Name = "pnlParentHeader2";
            pnlParentHeader2.Size = new Size(866, 35);
            pnlParentHeader2.StateCommon.Color1 = Color.Transparent;
            pnlParentHeader2.StateDisabled.Color1 = Color.Transparent;
            pnlParentHeader2.StateNormal.Color1 = Color.Transparent;
            pnlParentHeader2.TabIndex = 31;
            // 
            // picHeaderLine2
            // 
            picHeaderLine2.Dock = DockStyle.Bottom;
            picHeaderLine2.Image = (Image)resources.GetObject("picHeaderLine2.Image");
            picHeaderLine2.Location = new Point(0, 23);
            picHeaderLine2.Name = "picHeaderLine2";
            picHeaderLine2.Size = new Size(866, 12);
            picHeaderLine2.TabIndex = 13;
            picHeaderLine2.TabStop = false;
            // 
            // pnlContent1
            // 
            pnlContent1.AutoScroll = true;
            pnlContent1.Controls.Add(lblConnectionSet);
            pnlContent1.Controls.Add(pnlTitle1);
            pnlContent1.Dock = DockStyle.Top;
            pnlContent1.Location = new Point(0, 35);
            pnlContent1.Name = "pnlContent1";
            pnlContent1.Size = new Size(866, 253);
            pnlContent1.StateCommon.Color1 = Color.Transparent;
            pnlContent1.StateDisabled.Color1 = Color.Transparent;
            pnlContent1.StateNormal.Color1 = Color.Transparent;
            pnlContent1.TabIndex = 30;
            // 
            // lblConnectionSet
            // 
            lblConnectionSet.AutoSize = true;
            lblConnectionSet.BackColor = Color.FromArgb(239, 239, 247);
            lblConnectionSet.Font = new Font("Ebrima", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblConnectionSet.ForeColor = Color.FromArgb(94, 94, 94);
            lblConnectionSet.Location = new Point(0, 4);
            lblConnectionSet.Name = "lblConnectionSet";
            lblConnectionSet.Size = new Size(100, 20);
            lblConnectionSet.TabIndex = 27;
            lblConnectionSet.Text = "{ConnectionSet}";
            // 
            // pnlTitle1
            // 
            pnlTitle1.BackColor = Color.FromArgb(239, 239, 247);
            pnlTitle1.Dock = DockStyle.Top;
            pnlTitle1.Location = new Point(0, 0);
            pnlTitle1.Name = "pnlTitle1";
            pnlTitle1.Size = new Size(866, 27);
            pnlTitle1.TabIndex = 26;
            pnlTitle1.TabStop = false;
            // 
            // pnlParentHeader1
            // 
            pnlParentHeader1.Controls.Add(picHeaderLine1);
            pnlParentHeader1.Controls.Add(lblHeader1);
            pnlParentHeader1.Dock = DockStyle.Top;
            pnlParentHeader1.Location = new Point(0, 0);
            pnlParentHeader1.Name = "pnlParentHeader1";
            pnlParentHeader1.Size = new Size(866, 35);
            pnlParentHeader1.StateCommon.Color1 = Color.Transparent;
            pnlParentHeader1.StateDisabled.Color1 = Color.Transparent;
            pnlParentHeader1.StateNormal.Color1 = Color.Transparent;
            pnlParentHeader1.TabIndex = 29;
            // 
            // picHeaderLine1
            // 
            picHeaderLine1.Dock = DockStyle.Bottom;
            picHeaderLine1.Image = (Image)resources.GetObject("picHeaderLine1.Image");
            picHeaderLine1.Location = new Point(0, 23);
            picHeaderLine1.Name = "picHeaderLine1";
            picHeaderLine1.Size = new Size(866, 12);
            picHeaderLine1.TabIndex = 13;
            picHeaderLine1.TabStop = false;
            // 
            // frmK2Options
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoScroll = true;
            BackColor = Color.White;
            ClientSize = new Size(925, 749);
            Controls.Add(tableLayoutPanel1);
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmK2Options";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "MelneLin Options";
            tableLayoutPanel1.ResumeLayout(false);
            ((ISupportInitialize)pnlMainParent).EndInit();
            pnlMainParent.ResumeLayout(false);
            ((ISupportInitialize)pnlContent3).EndInit();
            pnlContent3.ResumeLayout(false);
            pnlContent3.PerformLayout();
            ((ISupportInitialize)pnlTitle3).EndInit();
            ((ISupportInitialize)pnlParentHeader3).EndInit();
            pnlParentHeader3.ResumeLayout(false);
            pnlParentHeader3.PerformLayout();
            ((ISupportInitialize)pictureBox1).EndInit();
            ((ISupportInitialize)pnlContent2).EndInit();
            pnlContent2.ResumeLayout(false);
            pnlContent2.PerformLayout();
            ((ISupportInitialize)pnlTitle2).EndInit();
            ((ISupportInitialize)cboTargetFrameworks).EndInit();
            ((ISupportInitialize)pnlParentHeader2).EndInit();
            pnlParentHeader2.ResumeLayout(false);
            pnlParentHeader2.PerformLayout();
            ((ISupportInitialize)picHeaderLine2).EndInit();
            ((ISupportInitialize)pnlContent1).EndInit();
            pnlContent1.ResumeLayout(false);
            pnlContent1.PerformLayout();
            ((ISupportInitialize)pnlTitle1).EndInit();
            ((ISupportInitialize)pnlParentHeader1).EndInit();
            pnlParentHeader1.ResumeLayout(false);
            pnlParentHeader1.PerformLayout();
            ((ISupportInitialize)picHeaderLine1).EndInit();
            ResumeLayout(false);
        }

        #endregion
    }
}
