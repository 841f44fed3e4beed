/*
 * Drives the installer page where the user picks the IIS application pool for the web components:
 * keep the current pool, pick an existing pool from a list, or create or update a named pool under
 * a given account. The Load event runs LocalizePanel, which fills the controls and presets the
 * choice from the saved configuration and the site's "/K2Services" virtual directory.
 * ActivatePanel sets defaults the first time the page is shown and reacts to license, domain
 * membership and silent-XML mode. FinishPanel uses SetAppPoolInfo to turn the checkbox and radio
 * state into one action, validates it, and writes the pool name, account and follow-up flags into
 * the shared Config and Store variables. The checkbox and radio handlers keep the enabled state of
 * dependent controls consistent, and most of them set Evaluate.
 */
#region Namespaces

using System;
using System.ComponentModel;
using System.DirectoryServices;
using System.IO;
using System.Security.Principal;
using System.Windows.Forms;

using SC_Button;

using SourceCode.Install.Common;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.Logging;
using SourceCode.Install.VariableStore;
using SourceCode.Install.Windows;
using SourceCode.SetupManager.UI.Common;
using SourceCode.SetupManager.UI.Controls;

#endregion

namespace SourceCode.SetupManager.UI.Panels
{
    /// <summary>
    /// Installer panel for the application pool. Its choices reach later steps only through the
    /// Config and Store variables written in FinishPanel.
    /// </summary>
    public class AppPool : ContentBasePanel
    {
        /// <summary>
        /// Result of SetAppPoolInfo, which selects the validation branch in FinishPanel.
        /// </summary>
        private enum ChangeAction
        {
            UseCurrent,
            UseExisting,
            UpdateNew,
            /// <summary>
            /// No option is checked. FinishPanel then skips both validation branches and keeps the
            /// previously stored pool variables.
            /// </summary>
            Non
        }

        /// <summary>
        /// Set at the end of LocalizePanel, which the Load event triggers. ActivatePanel reads it
        /// to tell whether localization has already filled the controls.
        /// </summary>
        private bool _bLoaded;

        /// <summary>
        /// Set by FinishPanel when a new site is paired with an existing pool. The first-show path
        /// of ActivatePanel reads it to pick the existing-pool radio and then clears it.
        /// </summary>
        private bool _bNewSiteUseExistingAppPool;

        /// <summary>
        /// Guards the one-time setup in ActivatePanel. Later activations only call the base
        /// implementation plus the silent-XML and auto-UI tail.
        /// </summary>
        private bool _shownOnce;

        private IContainer components;
        private Label lblWebsites;
        private ComboBox cbSites;
        private SC_Button.SC_Button btnRefresh;
        private CheckBox cbCurrent;
        private UserLogon WebUserLogon;
        private RadioButton rbExisting;
        private RadioButton rbCreate;
        private SC_SPNcheckbox cbSPN;
        private Label lblAppPool;
        private TextBox txtAppPool;
        private Label lblCL;
        private Panel pnlCreate;
        private Panel panel1;

        public AppPool()
        {
            InitializeComponent();
        }

        public override void ActivatePanel()
        {
            // First activation only. A later activation must not overwrite what the user already
            // changed on this page.
            if (!_shownOnce)
            {
                Focus();

                // The panel is forced visible when the workspace component is selected. Otherwise
                // the dialog level set elsewhere stands.
                if (Global.ProductConfig.GetComponent("WORKSPACE").ComponentSelected)
                    DialogLevel = UILEVEL.Visable;

                if (!_bLoaded)
                    cbSites.Text = Config.GetVariable("[K2APPPOOL]");
                // Called directly so the enabled state of all dependent controls matches cbCurrent
                // before the defaults below are applied.
                checkBox1_CheckedChanged(this, new EventArgs());

                if (!_bLoaded)
                {
                    // The SPN option stays available only for an ENTERPRISE or Partner license, or
                    // for that one licensed product. Every other license disables and clears it.
                    if (!Config.GetVariable("[LICENSETYPE]").Equals("ENTERPRISE") && !Global.liccenseType.Equals(Global.LICENSETYPE.Partner) && !Config.GetVariable("[LICENSEDPRODUCT]").Equals("K2BELBERA"))
                    {
                        cbSPN.enabled = false;
                        cbSPN.Checked = false;
                    }
                }
                else
                {
                    // Once loaded, the checkbox reflects the global SPN choice made on an earlier
                    // visit.
                    cbSPN.Checked = Global.bSetSiteSPN;
                }
                base.ActivatePanel();
                if (txtAppPool.Enabled)
                {
                    // Reloads the saved pool name only when it differs, ignoring case, so "Pool"
                    // and "pool" do not trigger TextChanged and Evaluate again.
                    if (!Config.GetVariable("[K2APPPOOL]")
                        .Equals(txtAppPool.Text, StringComparison.OrdinalIgnoreCase))
                        txtAppPool.Text = Config.GetVariable("[K2APPPOOL]");
                    txtAppPool.Focus();
                }
                else
                    if (cbSites.Enabled)
                    cbSites.Focus();

                if (cbCurrent.Checked)
                    WebUserLogon.Enabled = false;
                if (WebUserLogon.Enabled)
                {
                    var nvar = Config.GetVariable("[WORKSUSER]");
                    if (!string.IsNullOrEmpty(nvar))
                    {
                        WebUserLogon.User = nvar;
                        WebUserLogon.Password = Config.GetVariable("[WORKSPASS]");
                    }
                    else
                        WebUserLogon.User = WindowsIdentity.GetCurrent().Name;
                }

                // A new site defaults to creating a pool. The flag left by FinishPanel overrides
                // this once and is then reset.
                if (Global.bNewSite && !_bNewSiteUseExistingAppPool)
                {
                    rbCreate.Checked = true;
                }
                else
                {
                    rbExisting.Checked = true;
                    _bNewSiteUseExistingAppPool = false;
                }

                // Reusing a pool keeps that pool's own identity, so the account fields and the SPN
                // option are locked. Only creating a pool lets the user enter an account.
                if (cbCurrent.Checked || rbExisting.Checked)
                {
                    WebUserLogon.Enabled = false;
                    cbSPN.Checked = false;
                    cbSPN.enabled = false;
                }
                else
                {
                    WebUserLogon.Enabled = true;
                }
                // SPNs are domain objects. Off a domain the checkbox is hidden and cleared, and
                // FinishPanel then skips SetSPN because the checkbox is not visible.
                if (!Network.IsInDomain())
                {
                    cbSPN.Visible = false;
                    cbSPN.Checked = false;
                }
                _shownOnce = true;
            }
            else
            {
                base.ActivatePanel();
            }

            // Generating silent XML always records the create path. The existing-pool radio is
            // disabled so the choice cannot be changed.
            if ((Global.ScenarioHandler.AppArgs != null) && (Global.ScenarioHandler.AppArgs.Command == CommandSwitch.GenerateSilentXML))
            {
                rbExisting.Enabled = false;
                rbCreate.Enabled = true;
                rbCreate.Checked = true;
            }

            // Runs on every activation, so unattended runs keep the automation password even after
            // the fields were reset.
            if (Global.AutoUI)
                WebUserLogon.Password = Global.AutoPass;

            ContinueIfAuto("App Pool Panel", false);
        }

        public override bool FinishPanel()
        {
            // Its AppPoolsExists and GetAppPoolUser calls in the create branch query the server as
            // it is at the moment Next is pressed.
            var fWeb = new WebFunctions();
            string szAppPool, szUserName;
            ChangeAction changeAction;
            SetAppPoolInfo(out szAppPool, out szUserName, out changeAction);

            // Remembers the existing-pool choice for a new site so the next first-show activation
            // restores it instead of defaulting to create.
            if (Global.bNewSite)
            {
                if (rbExisting.Checked)
                {
                    _bNewSiteUseExistingAppPool = true;
                }
            }

            // Both reuse cases validate the chosen pool's pipeline mode and authentication mode
            // before the pool name is saved. The account comes from the pool itself.
            if (changeAction == ChangeAction.UseCurrent || changeAction == ChangeAction.UseExisting)
            {
                if (!ValidPipeLineMode(szAppPool))
                    return false;

                if (!ValidAuthenticationMode())
                    return false;

                Global.bAppPoolChanged = true;
                Config.SetVariable("[K2APPPOOL]", szAppPool);

                if (!Common.AppPool.IsUserDomainAdminOrUser(szUserName, ParentForm))
                    return false;

                Config.SetVariable("[WORKSUSER]", szUserName);
                // The password is saved only for unattended runs. Interactive runs store an empty
                // string, and EnsurePassword below can prompt for it later.
                Config.SetVariable("[WORKSPASS]", (!Global.AutoUI) ? string.Empty : WebUserLogon.Password);

                // False tells later steps not to configure a single pool. The create branch below
                // stores true.
                Store.SetVariable("[CONFIGURE_SINGLE_APPPOOL]", "false", VariableType.Boolean);
            }
            else
                if (changeAction == ChangeAction.UpdateNew)
                {
                    Evaluate = true;

                    // Checks run in order and the first failure stops the page: special
                    // characters, name rules (which also saves [K2APPPOOL]), then credentials.
                    if (!Common.AppPool.CheckSpecialCharacters(txtAppPool, ParentForm, "[K2APPPOOL]"))
                        return false;

                    if (!ValidAppPool(szAppPool))
                        return false;

                    if (!WebUserLogon.ValidateUser())
                        return false;

                    // The pipeline mode only matters when the named pool already exists and will
                    // be updated rather than created.
                    if (fWeb.AppPoolsExists(szAppPool))
                    {
                        if (!Common.AppPool.ValidPipeLineMode(szAppPool, ParentForm))
                            return false;
                    }

                    // An existing pool that runs under a different account (compared ignoring
                    // case) needs the user's consent. Answering No returns focus to the name box
                    // and keeps the page open.
                    if (fWeb.AppPoolsExists(szAppPool) &&
                        !fWeb.GetAppPoolUser(szAppPool)
                            .Equals(szUserName, StringComparison.OrdinalIgnoreCase) &&
                        Global.MsgBox(ParentForm, Global.GetString("APPPOOL_EXISTS_HEADING"),
                            Global.GetString("APPPOOL_EXISTS"),
                            MessageBoxButtons.YesNo) == DialogResult.No)
                    {
                        txtAppPool.Focus();
                        return false;
                    }
                    if (!Common.AppPool.IsUserDomainAdminOrUser(szUserName, ParentForm))
                        return false;

                    // EnsureDomain is applied to the user before it is stored, while the validated
                    // password is saved as entered.
                    Config.SetVariable("[WORKSUSER]", Global.EnsureDomain(WebUserLogon.User));
                    Config.SetVariable("[WORKSPASS]", WebUserLogon.Password);

                    Log.Write("Workspace Credentials Authenticated.");

                    Store.SetVariable("[CONFIGURE_SINGLE_APPPOOL]", "true", VariableType.Boolean);
                }

            // The SPN is set only when the checkbox is checked, visible and enabled together. In
            // every other case both the checkbox and the global flag are cleared, so a stale
            // choice cannot carry over.
            if (cbSPN.Checked && cbSPN.Visible && cbSPN.Enabled)
            {
                if (!SetSPN()) return false;
            }
            else
            {
                cbSPN.Checked = false;
                Global.bSetSiteSPN = false;
            }

            // The .NET 4 pool name is derived from the saved pool name, for example "K2 Pool"
            // gives "K2 Pool_net4". It is read from Config, so the Non case reuses the earlier
            // value.
            var szAppPoolNet4 = string.Format("{0}_net4", Config.GetVariable("[K2APPPOOL]"));
            Config.SetVariable("[K2APPPOOL_NET4]", szAppPoolNet4);

            // A password is needed only if that pool must still be created. An existing _net4 pool
            // skips the check.
            if (!IIS7WebFunctions.AppPoolsExists(szAppPoolNet4))
            {
                if (!Common.AppPool.EnsurePassword("[WORKSUSER]", "[WORKSPASS]", ParentForm, Parent))
                    return false;
            }


            return true;
        }

        public override void LocalizePanel()
        {
            // Configure and Upgrade runs start on the current pool settings with the SPN option
            // disabled. The CheckedChanged handler then locks the other controls.
            if (Global.ScenarioHandler.ExecutionPath == ExecutionPaths.Configure ||
                Global.ScenarioHandler.ExecutionPath == ExecutionPaths.Upgrade)
            {
                cbCurrent.Visible = true;
                cbCurrent.Checked = true;
                cbSites.Text = Config.GetVariable("[K2APPPOOL]");
                cbSPN.enabled = false;
            }
            if (!cbSites.Enabled)
            {
                panel1.BorderStyle = BorderStyle.None;
            }
            lblHeading.Text = Global.GetString("APPPOOL_HEADING");
            cbCurrent.Text = Global.GetString("APPPOOL_USECURRENT");
            rbExisting.Text = Global.GetString("APPPOOL_USEEXISTING");
            rbCreate.Text = Global.GetString("APPPOOL_CREATENEW");
            lblWebsites.Text = Global.GetString("APPPOOL_LABEL");
            lblAppPool.Text = Global.GetString("APPPOOL_LABEL");
            btnRefresh.text = Global.GetString("BTN_REFRESH");

            cbSPN.Text = Global.GetString("APPPOOL_SPN");
            WebUserLogon.TestIncorrectPassword = Global.GetString("WEBSITE_INVALID_USER");
            WebUserLogon.TestInvalidUser = Global.GetString("WEBSITE_INVALID_USER");
            WebUserLogon.TestMessageSuccess = Global.GetString("WEBSITE_TEST_SUCCEEDED");
            WebUserLogon.UserLabel = Global.GetString("APPPOOL_USER");
            WebUserLogon.PasswordLabel = Global.GetString("APPPOOL_PASSWORD");

            _helpIndex = Global.GetString("APPPOOL_INDEX");
            _helpTopic = Global.GetString("APPPOOL_HELP");

            Global.GetString("WELCOME_NOT_ADMIN_HEADING");
            cbSPN.Msg = Global.GetString("SPN_NOT_DOMAINUSER");
            cbSPN.ParentForm = this;

            // Without the SPN tool on disk the option is shown but cannot be used. A reconfigure
            // run only clears the check and leaves the option enabled.
            if (!File.Exists(DefaultFolderPaths.SpnExePath))
            {
                cbSPN.enabled = false;
                cbSPN.Checked = false;
                cbSPN.Visible = true;
            }
            else
                if (Global.bReconfigure)
                cbSPN.Checked = false;

            Common.AppPool.PopulatePools(cbSites);

            // A hidden dialog level locks the page onto the current pool so that no other choice
            // can be made.
            if (DialogLevel == UILEVEL.Hidden)
            {
                lblInfo.Text = Global.GetString("APPPOOL_INFO1");

                cbCurrent.Visible = true;
                cbCurrent.Checked = true;
                pnlCreate.Enabled = false;
                lblAppPool.Enabled = pnlCreate.Enabled;
                cbSites.Enabled = false;
                btnRefresh.Enabled = false;
            }
            // Clears the value set in the designer. ActivatePanel later fills the password from
            // Config or from the automation password.
            WebUserLogon.Password = string.Empty;

            _bLoaded = true;

            txtAppPool.Focus();

            if (!Global.AutoUI)
                BringToFront();

            // Default selection. It is replaced below by the pool that actually serves the
            // "/K2Services" virtual directory.
            cbSites.Text = Config.GetVariable("[K2APPPOOL]");


            WebFunctions fWeb = new WebFunctions();
            string szSiteName = Config.GetVariable("[K2SITENAME]");

            // When the configured site does not exist, nothing can be reused, so the page switches
            // to creating a pool and stops here.
            if (!fWeb.SiteNameExists(szSiteName))
            {
                cbCurrent.Checked = false;
                rbCreate.Checked = true;
                return;
            }

            string[] vdirs = fWeb.GetVirtualDirs(fWeb.GetSiteIDNumber(szSiteName));
            // Virtual directory names are compared ignoring case. An empty pool name from the
            // lookup leaves the earlier selection unchanged.
            foreach (string vdir in vdirs)
            {
                if (vdir.Equals("/K2Services", StringComparison.OrdinalIgnoreCase))
                {
                    string pool = fWeb.GetVdirAppPool(szSiteName, vdir);
                    if (!string.IsNullOrEmpty(pool))
                    {
                        cbSites.Text = pool;
                        Log.Write("Set site application pool to {0} from vdir: {1}", cbSites.Text, vdir);
                    }
                }
            }
        }

        private void AppPool_Load(object sender, EventArgs e)
        {
            LocalizePanel();
        }

        /// <summary>
        /// Reloads the pool list from the server, for example after a pool was added outside the
        /// installer.
        /// </summary>
        private void btnRefresh_Click(object sender, EventArgs e)
        {
            Common.AppPool.PopulatePools(cbSites);
        }

        private void cbSites_EnabledChanged_1(object sender, EventArgs e)
        {
            // Enabled shows a bordered 228x22 frame. Disabled removes the border, grows the frame
            // to 228x30 and docks the combo box so it reads like a label.
            if (cbSites.Enabled == true)
            {
                this.panel1.BorderStyle = BorderStyle.FixedSingle;
                this.panel1.Size = new System.Drawing.Size(228, 22);
                // Exceptions from clearing the selected text are swallowed because the only goal
                // is not to show highlighted text.
                try
                {
                    cbSites.SelectionLength = 0;

                }
                catch { }
            }
            else
            if (cbSites.Enabled == false)
            {
                this.panel1.BorderStyle = BorderStyle.None;
                this.panel1.Size = new System.Drawing.Size(228, 30);
                this.cbSites.Font = new System.Drawing.Font("Verdana", 9.25f);
                this.cbSites.Dock = DockStyle.Fill;
                try
                {
                    cbSites.SelectionLength = 0;

                }
                catch { }

            }
        }

        private void cbSites_SelectedIndexChanged(object sender, EventArgs e)
        {
            Evaluate = true;
        }

        private void cbSPN_CheckedChanged(object sender, EventArgs e)
        {
            Evaluate = true;
        }

        /// <summary>
        /// Handler for cbCurrent, also called directly from ActivatePanel. Unchecking restores the
        /// controls and replays both radio handlers so the create/existing state and info text are
        /// re-applied.
        /// </summary>
        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            Evaluate = true;

            if (!cbCurrent.Checked)
            {
                txtAppPool.Enabled = true;
                btnRefresh.Enabled = true;
                rbCreate.Enabled = true;
                rbExisting.Enabled = true;
                pnlCreate.Enabled = true;
                lblAppPool.Enabled = true;

                // Only the control for the active radio is enabled here. The replayed radio
                // handlers then adjust the rest.
                if (rbCreate.Checked)
                    WebUserLogon.Enabled = true;
                else
                    cbSites.Enabled = true;

                rbCreate_CheckedChanged(sender, e);
                rbExisting_CheckedChanged(sender, e);
            }
            else
            {
                pnlCreate.Enabled = false;
                btnRefresh.Enabled = false;
                lblAppPool.Enabled = false;
                txtAppPool.Enabled = false;
                rbCreate.Enabled = false;
                rbExisting.Enabled = false;
                WebUserLogon.Enabled = false;
                cbSites.Enabled = false;

                lblInfo.Text = Global.GetString("APPPOOL_INFO1");
            }
        }

        /// <summary>
        /// Switching to create enables the name box and account fields and disables the pool list.
        /// Switching away disables the create area and clears and disables the SPN option.
        /// </summary>
        private void rbCreate_CheckedChanged(object sender, EventArgs e)
        {
            Evaluate = true;

            if (rbCreate.Checked)
            {
                if (!Config.GetVariable("[LICENSETYPE]").Equals("ENTERPRISE") && !Global.liccenseType.Equals(Global.LICENSETYPE.Partner)
                    && !Config.GetVariable("[LICENSEDPRODUCT]").Equals("K2BELBERA"))
                {
                    cbSPN.enabled = false;
                    cbSPN.Checked = false;
                }
                else
                {
                    cbSPN.enabled = true;
                }
                // Each switch to create reloads the saved pool name, replacing anything typed
                // earlier.
                txtAppPool.Text = Config.GetVariable("[K2APPPOOL]");
                lblWebsites.Enabled = false;
                cbSites.Enabled = false;
                btnRefresh.Enabled = false;
                pnlCreate.Enabled = true;
                WebUserLogon.Enabled = true;
                lblAppPool.Enabled = pnlCreate.Enabled;

                try
                {
                    // With no user entered yet, the account is looked up from the IIS pool named
                    // in the text box. Any exception during the lookup is logged and the current
                    // Windows identity is used instead.
                    if (WebUserLogon.User.Equals(string.Empty))
                    {
                        using (Microsoft.Web.Administration.ServerManager manager = new Microsoft.Web.Administration.ServerManager())
                        {
                            var appPool = manager.ApplicationPools[txtAppPool.Text];

                            appPool.ProcessModel.IdentityType = Microsoft.Web.Administration.ProcessModelIdentityType.SpecificUser;

                            WebUserLogon.User = appPool.ProcessModel.UserName;

                        }
                    }
                }
                catch (Exception nex)
                {
                    Log.Write("Error getting application pool: {0}", nex.ToString());
                    WebUserLogon.User = WindowsIdentity.GetCurrent().Name;
                }
            }
            else
            {
                cbSPN.Checked = false;
                cbSPN.enabled = false;
                lblWebsites.Enabled = true;
                cbSites.Enabled = true;
                btnRefresh.Enabled = true;
                pnlCreate.Enabled = false;
                lblAppPool.Enabled = pnlCreate.Enabled;
            }
        }

        /// <summary>
        /// The two radios share one container, so this fires on every switch between them. The info
        /// text follows whichever radio is now checked.
        /// </summary>
        private void rbExisting_CheckedChanged(object sender, EventArgs e)
        {
            lblInfo.Text = Global.GetString(rbCreate.Checked ? "APPPOOL_INFO3" : "APPPOOL_INFO2");
        }

        /// <summary>
        /// Checks in fixed order, cbCurrent first, then rbExisting, then rbCreate, so a checked
        /// cbCurrent wins over the radios. With nothing checked the outputs stay empty and the
        /// action is Non.
        /// </summary>
        private void SetAppPoolInfo(out string appPoolName, out string userName, out ChangeAction changeAction)
        {
            appPoolName = string.Empty;
            userName = string.Empty;
            changeAction = ChangeAction.Non;

            if (cbCurrent.Checked)
            {
                appPoolName = Config.GetVariable("[K2APPPOOL]");
                // For reused pools the user comes from the pool's configured identity, not from
                // the logon fields.
                userName = new WebFunctions().GetAppPoolUser(appPoolName);
                Log.Write("Using current application pool.");
                changeAction = ChangeAction.UseCurrent;
            }
            else
                if (rbExisting.Checked)
                {
                    appPoolName = cbSites.Text;
                    userName = new WebFunctions().GetAppPoolUser(appPoolName);
                    Log.Write("Using existing application pool.");
                    changeAction = ChangeAction.UseExisting;
                }
                else
                    if (rbCreate.Checked)
                {
                    appPoolName = txtAppPool.Text;
                    userName = WebUserLogon.User;
                    Log.Write("Update or create a new application pool.");
                    changeAction = ChangeAction.UpdateNew;
                }
            Log.Write(string.Format("Application pool name: '{0}'", appPoolName));
            Log.Write(string.Format("Application pool user name: '{0}'", userName));
        }

        /// <summary>
        /// Returns false only when the installer lacks the role checked below, which keeps
        /// FinishPanel on the page. Declining the warning still returns true but turns the site SPN
        /// off.
        /// </summary>
        private bool SetSPN()
        {
            // Records that the SPN prompt has been reached, before either outcome below.
            Global.bSPNShown = true;

            // Role membership is tested against the SID string given here. Failing it clears the
            // checkbox and Global.bSetSPN.
            if (!Global.CurrentWindowsPrincipal.IsInRole(new SecurityIdentifier("DA")))
            {
                Global.MsgBox(ParentForm, Global.GetString("WELCOME_NOT_ADMIN_HEADING"), Global.GetString("SPN_NOT_DOMAINUSER"),
                    MessageBoxButtons.OK);
                cbSPN.Checked = false;
                Global.bSetSPN = false;
                Log.Write("Workspace SPN cannot be set because the Installer has insufficient rights");
                return false;
            }
            if (DialogResult.No == Global.MsgBox(ParentForm, Global.GetString("HOSTSERVER_SPN_WARN_TITLE"), Global.GetString("WEBSITE_SPN_WARN"), MessageBoxButtons.YesNo))
            {
                cbSPN.Checked = false;
                Global.bSetSiteSPN = false;
                Log.Write("Workspace SPN will not be set");
            }
            else
            {
                Global.bSetSiteSPN = true;
                Log.Write("Workspace SPN to be set");
            }
            return true;
        }

        private void txtAppPool_TextChanged(object sender, EventArgs e)
        {
            Evaluate = true;
        }

        /// <summary>
        /// Saves the pool name into [K2APPPOOL] only after the shared validation accepts it, so a
        /// rejected name leaves the stored value unchanged.
        /// </summary>
        private bool ValidAppPool(string sAppPool)
        {
            if (!Common.AppPool.ValidAppPool(sAppPool, ParentForm))
                return false;
            Config.SetVariable("[K2APPPOOL]", sAppPool);
            return true;
        }

        private bool ValidAuthenticationMode()
        {
            // Validates the name currently shown in the pool list, not the name SetAppPoolInfo
            // returned, and logs the outcome.
            if (!Common.AppPool.ValidAuthenticationMode(cbSites.Text, ParentForm))
            {
                Log.Write("Invalid authentication mode.");
                return false;
            }
            Log.Write("Valid authentication mode.");
            return true;
        }

        private bool ValidPipeLineMode(string appPoolName)
        {
            // Delegates to the shared pipeline-mode check, which reports to the user through
            // ParentForm, and logs the outcome.
            if (!Common.AppPool.ValidPipeLineMode(appPoolName, ParentForm))
            {
                Log.Write("Invalid pipeline mode.");
                return false;
            }
            Log.Write("Valid pipeline mode.");
            return true;
        }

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
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(AppPool));
            this.lblWebsites = new System.Windows.Forms.Label();
            this.cbSites = new System.Windows.Forms.ComboBox();
            this.btnRefresh = new SC_Button.SC_Button();
            this.cbCurrent = new System.Windows.Forms.CheckBox();
            this.WebUserLogon = new SourceCode.SetupManager.UI.Controls.UserLogon();
            this.rbExisting = new System.Windows.Forms.RadioButton();
            this.rbCreate = new System.Windows.Forms.RadioButton();
            this.cbSPN = new SourceCode.SetupManager.UI.Controls.SC_SPNcheckbox();
            this.lblAppPool = new System.Windows.Forms.Label();
            this.txtAppPool = new System.Windows.Forms.TextBox();
            this.lblCL = new System.Windows.Forms.Label();
            this.pnlCreate = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pnlCreate.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblHeading
            // 
            this.lblHeading.Font = new System.Drawing.Font("Verdana", 12F);
            this.lblHeading.Location = new System.Drawing.Point(20, 23);
            // 
            // lblInfo
            // 
            this.lblInfo.Font = new System.Drawing.Font("Verdana", 8.25F);
            this.lblInfo.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.lblInfo.Location = new System.Drawing.Point(23, 318);
            // 
            // lblWebsites
            // 
            this.lblWebsites.AutoSize = true;
            this.lblWebsites.BackColor = System.Drawing.Color.Transparent;
            this.lblWebsites.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblWebsites.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.lblWebsites.Location = new System.Drawing.Point(58, 95);
            this.lblWebsites.Name = "lblWebsites";
            this.lblWebsites.Size = new System.Drawing.Size(111, 14);
            this.lblWebsites.TabIndex = 63;
            this.lblWebsites.Text = "Application Pool:";
            this.lblWebsites.UseMnemonic = false;
            // 
            // cbSites
            // 
            this.cbSites.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cbSites.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSites.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cbSites.Font = new System.Drawing.Font("Verdana", 9.25F);
            this.cbSites.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.cbSites.FormattingEnabled = true;
            this.cbSites.ItemHeight = 14;
            this.cbSites.Location = new System.Drawing.Point(0, 0);
            this.cbSites.MinimumSize = new System.Drawing.Size(228, 0);
            this.cbSites.Name = "cbSites";
            this.cbSites.Size = new System.Drawing.Size(228, 22);
            this.cbSites.TabIndex = 7;
            this.cbSites.SelectedIndexChanged += new System.EventHandler(this.cbSites_SelectedIndexChanged);
            this.cbSites.EnabledChanged += new System.EventHandler(this.cbSites_EnabledChanged_1);
            // 
            // btnRefresh
            // 
            this.btnRefresh.BackColor = System.Drawing.Color.Transparent;
            this.btnRefresh.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnRefresh.ButtonBorderMask = null;
            this.btnRefresh.ButtonDownBottomColour = System.Drawing.Color.FromArgb(((int)(((byte)(206)))), ((int)(((byte)(231)))), ((int)(((byte)(247)))));
            this.btnRefresh.ButtonDownTopColour = System.Drawing.Color.FromArgb(((int)(((byte)(206)))), ((int)(((byte)(231)))), ((int)(((byte)(247)))));
            this.btnRefresh.ButtonFocusImage = ((System.Drawing.Image)(resources.GetObject("btnRefresh.ButtonFocusImage")));
            this.btnRefresh.ButtonImage = null;
            this.btnRefresh.ButtonImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnRefresh.ButtonPressedBottomColour = System.Drawing.Color.FromArgb(((int)(((byte)(232)))), ((int)(((byte)(239)))), ((int)(((byte)(229)))));
            this.btnRefresh.ButtonPressedTopColour = System.Drawing.Color.FromArgb(((int)(((byte)(232)))), ((int)(((byte)(239)))), ((int)(((byte)(229)))));
            this.btnRefresh.ButtonUpBottomColour = System.Drawing.Color.White;
            this.btnRefresh.ButtonUpTopColour = System.Drawing.Color.White;
            this.btnRefresh.cursor = System.Windows.Forms.Cursors.Hand;
            this.btnRefresh.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnRefresh.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnRefresh.disabledFontForeColor = System.Drawing.Color.Gray;
            this.btnRefresh.enabled = true;
            this.btnRefresh.enabledFontForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.btnRefresh.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnRefresh.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.btnRefresh.HasBorder = true;
            this.btnRefresh.imagePadding = new System.Windows.Forms.Padding(0);
            this.btnRefresh.Location = new System.Drawing.Point(446, 92);
            this.btnRefresh.Margin = new System.Windows.Forms.Padding(0);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(76, 22);
            this.btnRefresh.TabIndex = 8;
            this.btnRefresh.text = "";
            this.btnRefresh.SC_Button_Clicked += new SC_Button.SC_Button.SC_Button_ClickEventr(this.btnRefresh_Click);
            // 
            // cbCurrent
            // 
            this.cbCurrent.AutoSize = true;
            this.cbCurrent.BackColor = System.Drawing.Color.Transparent;
            this.cbCurrent.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cbCurrent.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbCurrent.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.cbCurrent.Location = new System.Drawing.Point(25, 45);
            this.cbCurrent.Name = "cbCurrent";
            this.cbCurrent.Size = new System.Drawing.Size(267, 20);
            this.cbCurrent.TabIndex = 5;
            this.cbCurrent.Text = "Use current application pool settings";
            this.cbCurrent.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.cbCurrent.UseVisualStyleBackColor = false;
            this.cbCurrent.Visible = false;
            this.cbCurrent.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
            // 
            // WebUserLogon
            // 
            this.WebUserLogon.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(249)))), ((int)(((byte)(250)))), ((int)(((byte)(248)))));
            this.WebUserLogon.ButtonText = "&Test";
            this.WebUserLogon.Evaluate = true;
            this.WebUserLogon.ExistingLabel = null;
            this.WebUserLogon.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.WebUserLogon.Location = new System.Drawing.Point(31, -6);
            this.WebUserLogon.Name = "WebUserLogon";
            this.WebUserLogon.Password = "e//VWH+nvsGWloloCI4khw==";
            this.WebUserLogon.PasswordLabel = "Password:";
            this.WebUserLogon.PwdLabelLocation = new System.Drawing.Point(42, 72);
            this.WebUserLogon.ShowExistingCheckbox = false;
            this.WebUserLogon.Size = new System.Drawing.Size(529, 150);
            this.WebUserLogon.TabIndex = 10;
            this.WebUserLogon.TestIncorrectPassword = "Incorrect Credentials, please enter a valid User Name and Password.";
            this.WebUserLogon.TestInvalidUser = "Incorrect Credentials, please enter a valid User Name and Password.";
            this.WebUserLogon.TestMessageSuccess = "User Name and Password is correct.";
            this.WebUserLogon.Text = "WebUserLogon";
            this.WebUserLogon.Title = null;
            this.WebUserLogon.UseExistingCredentials = false;
            this.WebUserLogon.User = "";
            this.WebUserLogon.UserLabel = "User:";
            this.WebUserLogon.UserLabelLocation = new System.Drawing.Point(42, 40);
            // 
            // rbExisting
            // 
            this.rbExisting.AutoSize = true;
            this.rbExisting.BackColor = System.Drawing.Color.Transparent;
            this.rbExisting.Checked = true;
            this.rbExisting.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.rbExisting.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbExisting.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.rbExisting.Location = new System.Drawing.Point(25, 67);
            this.rbExisting.Name = "rbExisting";
            this.rbExisting.Size = new System.Drawing.Size(234, 20);
            this.rbExisting.TabIndex = 6;
            this.rbExisting.TabStop = true;
            this.rbExisting.Text = "Use an existing Application Pool";
            this.rbExisting.UseVisualStyleBackColor = false;
            this.rbExisting.CheckedChanged += new System.EventHandler(this.rbExisting_CheckedChanged);
            // 
            // rbCreate
            // 
            this.rbCreate.AutoSize = true;
            this.rbCreate.BackColor = System.Drawing.Color.Transparent;
            this.rbCreate.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.rbCreate.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbCreate.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.rbCreate.Location = new System.Drawing.Point(25, 122);
            this.rbCreate.Name = "rbCreate";
            this.rbCreate.Size = new System.Drawing.Size(224, 20);
            this.rbCreate.TabIndex = 9;
            this.rbCreate.Text = "Create a New Application Pool";
            this.rbCreate.UseVisualStyleBackColor = false;
            this.rbCreate.CheckedChanged += new System.EventHandler(this.rbCreate_CheckedChanged);
            // 
            // cbSPN
            // 
            this.cbSPN.AutoSize = true;
            this.cbSPN.BackColor = System.Drawing.Color.Transparent;
            this.cbSPN.Enabled = false;
            this.cbSPN.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cbSPN.Font = new System.Drawing.Font("Verdana", 9F);
            this.cbSPN.Location = new System.Drawing.Point(228, 93);
            this.cbSPN.Name = "cbSPN";
            this.cbSPN.Size = new System.Drawing.Size(236, 18);
            this.cbSPN.TabIndex = 11;
            this.cbSPN.Text = "Set K2 Runtime Web Services SPN";
            this.cbSPN.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.cbSPN.UseVisualStyleBackColor = false;
            this.cbSPN.CheckedChanged += new System.EventHandler(this.cbSPN_CheckedChanged);
            // 
            // lblAppPool
            // 
            this.lblAppPool.AutoSize = true;
            this.lblAppPool.BackColor = System.Drawing.Color.Transparent;
            this.lblAppPool.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblAppPool.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.lblAppPool.Location = new System.Drawing.Point(73, 2);
            this.lblAppPool.Name = "lblAppPool";
            this.lblAppPool.Size = new System.Drawing.Size(118, 16);
            this.lblAppPool.TabIndex = 77;
            this.lblAppPool.Text = "Application Pool:";
            // 
            // txtAppPool
            // 
            this.txtAppPool.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtAppPool.Font = new System.Drawing.Font("Verdana", 9F);
            this.txtAppPool.Location = new System.Drawing.Point(228, 0);
            this.txtAppPool.Name = "txtAppPool";
            this.txtAppPool.Size = new System.Drawing.Size(310, 22);
            this.txtAppPool.TabIndex = 10;
            this.txtAppPool.TextChanged += new System.EventHandler(this.txtAppPool_TextChanged);
            // 
            // lblCL
            // 
            this.lblCL.AutoSize = true;
            this.lblCL.BackColor = System.Drawing.Color.Firebrick;
            this.lblCL.Location = new System.Drawing.Point(224, 0);
            this.lblCL.MaximumSize = new System.Drawing.Size(3, 22);
            this.lblCL.MinimumSize = new System.Drawing.Size(3, 22);
            this.lblCL.Name = "lblCL";
            this.lblCL.Size = new System.Drawing.Size(3, 22);
            this.lblCL.TabIndex = 78;
            // 
            // pnlCreate
            // 
            this.pnlCreate.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(249)))), ((int)(((byte)(250)))), ((int)(((byte)(248)))));
            this.pnlCreate.Controls.Add(this.cbSPN);
            this.pnlCreate.Controls.Add(this.lblCL);
            this.pnlCreate.Controls.Add(this.txtAppPool);
            this.pnlCreate.Controls.Add(this.lblAppPool);
            this.pnlCreate.Controls.Add(this.WebUserLogon);
            this.pnlCreate.Enabled = false;
            this.pnlCreate.Location = new System.Drawing.Point(-15, 148);
            this.pnlCreate.Name = "pnlCreate";
            this.pnlCreate.Size = new System.Drawing.Size(551, 123);
            this.pnlCreate.TabIndex = 11;
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.cbSites);
            this.panel1.Location = new System.Drawing.Point(213, 92);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(228, 22);
            this.panel1.TabIndex = 64;
            // 
            // AppPool
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(249)))), ((int)(((byte)(250)))), ((int)(((byte)(248)))));
            this.Controls.Add(this.cbCurrent);
            this.Controls.Add(this.btnRefresh);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.lblWebsites);
            this.Controls.Add(this.rbCreate);
            this.Controls.Add(this.rbExisting);
            this.Controls.Add(this.pnlCreate);
            this.Name = "AppPool";
            this.Load += new System.EventHandler(this.AppPool_Load);
            this.Controls.SetChildIndex(this.pnlCreate, 0);
            this.Controls.SetChildIndex(this.rbExisting, 0);
            this.Controls.SetChildIndex(this.rbCreate, 0);
            this.Controls.SetChildIndex(this.lblWebsites, 0);
            this.Controls.SetChildIndex(this.panel1, 0);
            this.Controls.SetChildIndex(this.btnRefresh, 0);
            this.Controls.SetChildIndex(this.cbCurrent, 0);
            this.Controls.SetChildIndex(this.lblHeading, 0);
            this.Controls.SetChildIndex(this.lblInfo, 0);
            this.pnlCreate.ResumeLayout(false);
            this.pnlCreate.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
