/*
 * A wizard panel that collects an administrator account and a service account, plus an SPN
 * checkbox, and stores them in the shared Config variable store and in Global state for other
 * panels to read. The Load handler is wired in InitializeComponent and runs LocalizePanel, then
 * fills the fields from Config. ActivatePanel decides whether the panel is skipped and which "use
 * existing credentials" options appear. FinishPanel validates the input, records whether each
 * account changed, and derives the connection string, admin name and encryption variables.
 * FinishPanel returns false at the first failed check or cancelled dialog.
 */
using System;
using System.Windows.Forms;
using SourceCode.Install.Common;
using SourceCode.Install.Common.Classes;
using static SourceCode.Install.Common.Classes.Network;
using SourceCode.Install.Security;
using D = SourceCode.Install.VariableStore.Store;
using SourceCode.SetupManager.UI.Controls;
using SourceCode.SetupManager.UI.Popups;
using System.Drawing;
using System.Security.Principal;
using Log = SourceCode.Install.Logging.Log;
using SourceCode.Install.Windows;
using System.IO;

namespace SourceCode.SetupManager.UI.Panels
{
    public class UserPanel : ContentBasePanel
    {
        private bool serviceUserChangedPopupHasShown = false;

        private System.ComponentModel.IContainer components;
        private UserLogon adminUser;
        private UserLogon serviceUser;
        private SC_SPNcheckbox cbSPN;

        /// <summary>
        /// reportSizes runs after InitializeComponent because that is where adminUser and
        /// serviceUser are created; calling it earlier would hit null fields.
        /// </summary>
        public UserPanel()
        {
            InitializeComponent();

            adminUser.reportSizes();
            serviceUser.reportSizes();
        }

        #region Functions

        /// <summary>
        /// Sets labels and messages from resource strings and picks a default user for each
        /// control. UserPanel_Load calls it before it reads Config, so the Config values override
        /// these defaults.
        /// </summary>
        public override void LocalizePanel()
        {
            adminUser.ExistingLabel = Global.GetString("ADIR_EXISTINGLABEL");

            lblHeading.Text = Global.GetString("ADIR_HEADING");
            lblInfo.Text = Global.GetString("ADIR_INFO");
            adminUser.UserLabel = Global.GetString("ADIR_SERVICENAME");
            adminUser.PasswordLabel = Global.GetString("ADIR_SERVICEPASS");
            if (Global.UType == UserManagerType.SQL)
            {
                // admin user should always be "K2Admin" for SQL
                Config.SetVariable("[ADMINUSER]", "K2Admin");

                adminUser.btnTest.Enabled = false;
                adminUser.User = "K2Admin";
                adminUser.SQLUM = true;
            }
            else
            {
                adminUser.User = System.Environment.UserDomainName + @"\" + System.Environment.UserName;
            }

            adminUser.Title = Global.GetString("ADIR_ADMINLABEL");
            adminUser.ButtonText = Global.GetString("ADIR_ADMINTEST");
            adminUser.TestMessageSuccess = Global.GetString("ADIR_ADMINTEST_SUCCEEDED");
            adminUser.TestInvalidUser = Global.GetString("ADIR_ADMININVALID_USER");
            adminUser.TestIncorrectPassword = Global.GetString("ADIR_ADMININVALID_PASS");

            serviceUser.ExistingLabel = Global.GetString("ADIR_EXISTINGLABEL");
            serviceUser.UserLabel = Global.GetString("ADIR_SERVICENAME");
            serviceUser.PasswordLabel = Global.GetString("ADIR_SERVICEPASS");
            serviceUser.User = System.Environment.UserDomainName + @"\" + System.Environment.UserName;
            // Only the service title depends on the install type; the credential texts are the
            // same for both install types.
            if (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.STANDARD)
            {
                serviceUser.Title = Global.GetString("ADIR_USERLABEL");
            }
            else
            {
                serviceUser.Title = Global.GetString("ADIR_SERVICELABEL");
            }

            serviceUser.ButtonText = "T&est";
            serviceUser.TestMessageSuccess = Global.GetString("ADIR_SVCTEST_SUCCEEDED");
            serviceUser.TestInvalidUser = Global.GetString("ADIR_SVCINVALID_USER");
            serviceUser.TestIncorrectPassword = Global.GetString("ADIR_SVCINVALID_PASS");

            _helpIndex = Global.GetString("ADIR_INDEX");
            _helpTopic = Global.GetString("ADIR_HELP");

            // The checkbox is hidden only when all of these hold: the run is not both limited-UI
            // and first-node, the SPN step has not been shown yet, and [ISNLB] equals "true" in
            // any letter case.
            if (!Global.bLimitedUI || !Global.bFirstNode)
            {
                if (!Global.bSPNShown)
                {
                    if (Config.GetVariable("[ISNLB]").Equals("true", StringComparison.OrdinalIgnoreCase))
                    {
                        cbSPN.Visible = false;
                    }
                }
            }

            // On reconfigure the box starts unchecked. UserPanel_Load and ActivatePanel may still
            // change its state afterwards.
            if (Global.bReconfigure)
            {
                cbSPN.Checked = false;
            }

            var test = Global.GetString("WELCOME_NOT_ADMIN_HEADING");

            cbSPN.Msg = Global.GetString("SPN_NOT_DOMAINUSER");
            cbSPN.ParentForm = this;
        }

        /// <summary>
        /// Populate the panel based off the other wizard panel settings.
        /// </summary>
        private void UserPanel_Load(object sender, EventArgs e)
        {
            // LocalizePanel runs first so that the Config values loaded below replace its
            // defaults.
            this.LocalizePanel();

            Global.sAdminUser = Config.GetVariable("[ADMINUSER]");
            Global.sServUser = Config.GetVariable("[USERSNAME]");

            // Only [ADMINUSER] decides the branch. When it is set, the service user is also taken
            // from Config even if [USERSNAME] is empty; when it is empty, both users become the
            // current Windows account.
            if (Global.sAdminUser != "")
            {
                adminUser.User = Global.sAdminUser;
                serviceUser.User = Global.sServUser;
            }
            else
            {
                adminUser.User = System.Environment.UserDomainName + @"\" + System.Environment.UserName;
                serviceUser.User = System.Environment.UserDomainName + @"\" + System.Environment.UserName;
            }

            // Passwords always come from Config, whichever branch set the user names.
            adminUser.Password = Config.GetVariable("[ADMINPASS]");
            serviceUser.Password = Config.GetVariable("[USERSPASS]");

            // If the SPN tool is missing, the box stays visible but is disabled and unchecked. For
            // NLB before the SPN step has been shown, only a limited-UI first node enables and
            // checks it; otherwise the state left by LocalizePanel stands. In every other case it
            // is hidden.
            if (System.IO.File.Exists(DefaultFolderPaths.SpnExePath) == false)
            {
                cbSPN.enabled = false;
                cbSPN.Checked = false;
                cbSPN.Visible = true;
            }
            else
            {
                if ((Config.GetVariable("[ISNLB]").ToLower() == "true") && !Global.bSPNShown)
                {
                    if (Global.bLimitedUI && Global.bFirstNode)
                    {
                        cbSPN.enabled = true;
                        cbSPN.Checked = true;
                        cbSPN.Visible = true;
                    }
                }
                else
                {
                    cbSPN.enabled = false;
                    cbSPN.Checked = false;
                    cbSPN.Visible = false;
                }
            }

            // Once the SPN step has been shown, the earlier choice in Global.bSetSPN overrides
            // everything set above.
            if (Global.bSPNShown)
            {
                cbSPN.Checked = Global.bSetSPN;
            }
        }

        /// <summary>
        /// Check that all entered is correct and valid.
        /// </summary>
        public override bool FinishPanel()
        {
            // The confirmation is asked only on reconfigure or a host-server install, when the
            // service user differs from [USERSNAME] ignoring case, and only with the
            // ClientKerberos option. Answering No aborts before any validation runs.
            if ((Global.bReconfigure || Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.HOSTSERVER) && !serviceUser.User.Equals(Config.GetVariable("[USERSNAME]"), StringComparison.InvariantCultureIgnoreCase))
            {
                bool isClientKerb = Config.GetVariable("[PTA_OPTION]").Equals("ClientKerberos", StringComparison.OrdinalIgnoreCase);

                // Before we check anything lets make sure the user really wants to change the service user
                if (isClientKerb && Global.MsgBox(this.ParentForm, Global.GetString("SERVER_SERVICE_ACCOUNT_CHANGED_HEADING"), Global.GetString("SERVER_SERVICE_ACCOUNT_CHANGED_WARNING"), MessageBoxButtons.YesNo) == DialogResult.No)
                {
                    return false;
                }
            }

            // Empty password boxes are rejected here, before ValidateUser is called on either
            // control.
            if (!EnsureCredentialControlsValid())
            {
                return false;
            }

            // The admin account is validated only when its control is visible. SQLUM is set again
            // from the current user-manager type before validating.
            if (adminUser.Visible)
            {
                adminUser.SQLUM = Global.UType == UserManagerType.SQL;

                if (!adminUser.ValidateUser())
                    return false;
                Global.sAdminUser = adminUser.User;
                Global.sAdminPass = adminUser.Password;
            }
            if (!serviceUser.ValidateUser())
                return false;

            // The changed flag is false only when the existing-credentials option is shown and
            // ticked and the run is not an upgrade. An upgrade therefore always counts as changed.
            // Each flag is kept in Global and in Config.
            if (adminUser.ShowExistingCheckbox && adminUser.UseExistingCredentials &&Global.ScenarioHandler.ExecutionPath != ExecutionPaths.Upgrade)
            {
                Global.bAdminUserChanged = false;
                Config.SetVariable("[ADMINUSERCHANGED]", Global.bAdminUserChanged);
            }
            else
            {
                Global.bAdminUserChanged = true;
                Config.SetVariable("[ADMINUSERCHANGED]", Global.bAdminUserChanged);
            }

            if (serviceUser.ShowExistingCheckbox && serviceUser.UseExistingCredentials && Global.ScenarioHandler.ExecutionPath != ExecutionPaths.Upgrade)
            {
                Global.bServiceUserChanged = false;
                Config.SetVariable("[SERVICEUSERCHANGED]", Global.bServiceUserChanged);
            }
            else
            {
                Global.bServiceUserChanged = true;
                Config.SetVariable("[SERVICEUSERCHANGED]", Global.bServiceUserChanged);
            }

            // When ActivatePanel has hidden the admin control, the service credentials take the
            // admin's place in Global.
            if (adminUser.Visible == false)
            {
                Global.sAdminUser = serviceUser.User;
                Global.sAdminPass = serviceUser.Password;
            }

            Global.sServUser = serviceUser.User;
            Global.sServPass = serviceUser.Password;

            //if we arnt reconfiguring add the host user
            if (String.IsNullOrEmpty(Config.GetVariable("[WORKSUSER]")))
            {
                Config.SetVariable("[WORKSUSER]", Global.sAdminUser);
                Config.SetVariable("[WORKSPASS]", Global.sAdminPass);
            }

            // Don't save on reconfigure, for new install this also means we dont have to care about processing order
            // for example if this is set before we get the admin username from AD none of this will hit
            if (!adminUser.UseExistingCredentials)
            {
                Config.SetVariable("[ADMINUSER]", Global.sAdminUser);
                Config.SetVariable("[ADMINPASS]", Global.sAdminPass);
            }

            // [FULLUSERSNAME] is the service user passed through UserAccounts.GetValidUser, and it
            // is written only together with the name and password.
            if (!serviceUser.UseExistingCredentials)
            {
                Config.SetVariable("[USERSNAME]", Global.sServUser);
                Config.SetVariable("[USERSPASS]", Global.sServPass);
                Config.SetVariable("[FULLUSERSNAME]", UserAccounts.GetValidUser(Global.sServUser));
            }

            // SPN setup needs the box checked and visible and the SERVER component selected. The
            // user must be in the role given by the SDDL alias "DA", or the box is cleared and the
            // panel stops. The user then confirms with Yes or No.
            if (cbSPN.Checked && Global.ProductConfig.GetComponent("SERVER").ComponentSelected && cbSPN.Visible)
            {
                var isDA = Global.CurrentWindowsPrincipal.IsInRole(new SecurityIdentifier("DA"));
                if (!isDA)
                {
                    Global.MsgBox(this.ParentForm, Global.GetString("WELCOME_NOT_ADMIN_HEADING"), Global.GetString("SPN_NOT_DOMAINUSER"), MessageBoxButtons.OK);
                    cbSPN.Checked = false;
                    Global.bSetSPN = false;
                    return false;
                }

                if (DialogResult.No == Global.MsgBox(this.ParentForm, Global.GetString("HOSTSERVER_SPN_WARN_TITLE"), Global.GetString("HOSTSERVER_SPN_WARN"), MessageBoxButtons.YesNo))
                {
                    cbSPN.Checked = false;
                    Global.bSetSPN = false;
                }
                else
                {
                    Log.Write("Host server SPN's will be set");
                    Global.bSetSPN = true;
                }
            }
            else if (cbSPN.Visible)
            {
                Global.bSetSPN = false;
            }

            DatabaseFunctions.GetDBConnectionInfo(Global.sDbConnectionString);

            // In SQL mode the user cannot enter the extra user fields, so they are blanked only if
            // still empty. The admin FQN is the label prefix plus [ADMINUSER].
            if (Global.UType == UserManagerType.SQL)
            {
                Config.SetVariable("[INST_Label]", "K2SQL");

                //For SQL-backed servers, the user cannot enter these values, therefore just make them blank.
                Config.SetVariableIfEmpty("[CUSTOMUM_USER_DESCRIPTION]", string.Empty);
                Config.SetVariableIfEmpty("[CUSTOMUM_USER_EMAIL]", string.Empty);
                Config.SetVariableIfEmpty("[CUSTOMUM_USER_MANAGERID]", string.Empty);


                // Both connection strings are rebuilt only for newly entered, changed admin
                // credentials. Otherwise the strings already in Config are kept.
                if (!adminUser.UseExistingCredentials && Global.bAdminUserChanged)
                {
                    if (string.IsNullOrEmpty(adminUser.User))
                    {
                        Global.MsgBox(this.ParentForm, Global.GetString("WELCOME_NOT_ADMIN_HEADING"), Global.GetString("ADIR_ADMININVALID_USER"), MessageBoxButtons.OK);
                        adminUser.Focus();
                        return false;
                    }

                    string pass;

                    // This tries to decrypt the stored password and drop its first eight
                    // characters. If the decryption or the Substring throws, the raw text from the
                    // control is used instead.
                    try
                    {
                        pass = Encryption.Decrypt(adminUser.Password).Substring(8);
                    }
                    catch
                    {
                        pass = adminUser.Password;

                    }
                    // ReplaceVars fills in the bracketed variables, for example [HOSTSERVERPORT]
                    // becomes the configured port, so the host and workflow strings differ only in
                    // their port.
                    Config.SetVariable("[K2HOSTCONNECTIONSTRING]", Config.ReplaceVars("Integrated=False;IsPrimaryLogin=True;Authenticate=True;EncryptedPassword=False;SecurityLabelName=K2SQL;Host=[LBHOSTSERVERNAME];Port=[HOSTSERVERPORT];UserID=[ADMINUSER];Password=" + pass));
                    Config.SetVariable("[K2WFCONNECTIONSTRING]", Config.ReplaceVars("Integrated=False;IsPrimaryLogin=True;Authenticate=True;EncryptedPassword=False;SecurityLabelName=K2SQL;Host=[LBHOSTSERVERNAME];Port=[WORKFLOWSERVERPORT];UserID=[ADMINUSER];Password=" + pass));
                }

                Config.SetVariable("[K2ADMINFQN]", "K2SQL:" + Config.GetVariable("[ADMINUSER]"));
            }
            else
            {
                // Outside SQL mode both strings use integrated Windows authentication with no user
                // or password, and the admin FQN is cleared.
                Config.SetVariable("[K2HOSTCONNECTIONSTRING]", Config.ReplaceVars("Integrated=True;IsPrimaryLogin=True;Authenticate=True;EncryptedPassword=False;Host=[LBHOSTSERVERNAME];Port=[HOSTSERVERPORT]"));
                Config.SetVariable("[K2WFCONNECTIONSTRING]", Config.ReplaceVars("Integrated=True;IsPrimaryLogin=True;Authenticate=True;EncryptedPassword=False;Host=[LBHOSTSERVERNAME];Port=[WORKFLOWSERVERPORT]"));

                Config.SetVariable("[K2ADMINFQN]", string.Empty);
            }

            Config.SetSystemConnectionVariables();
            // The default is applied only when both [USESQLENCRYPTION] and [AZURE_THUMBPRINT] are
            // empty. The stored value is true only when DefaultEncryptionType equals "SQL"
            // exactly, which means no certificate popup is shown.
            if (Config.VariableEmpty("[USESQLENCRYPTION]") && Config.VariableEmpty("[AZURE_THUMBPRINT]"))
            {
                Log.Write("No azure encryption set, using default encryption type: {0}", Global.ProductConfig.DefaultEncryptionType);
                Config.SetVariable("[USESQLENCRYPTION]", Global.ProductConfig.DefaultEncryptionType.Equals("SQL"));
            }

            var bUseAzureCert = Config.GetBoolVariable("[USESQLENCRYPTION]");

            // Without SQL encryption the certificate popup must succeed; if it returns false, the
            // panel does not finish.
            if (!bUseAzureCert)
            {
                if (!AzureCerrtificatePopup.Show(this.ParentForm))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// block the user from moving forward if the controls arnt valid
        /// </summary>
        private bool EnsureCredentialControlsValid()
        {
            if (!EnsureCredentialsEntered(adminUser, Global.GetString("ADIR_ADMININVALID_PASS")))
            {
                return false;
            }
            if (!EnsureCredentialsEntered(serviceUser, Global.GetString("ADIR_SVCINVALID_PASS")))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Check that all values entered is valid - testbutton per usercontrol is the validator
        /// </summary>
        private bool EnsureCredentialsEntered(UserLogon userLogon, string message)
        {
            if (userLogon.txtPass.Enabled && string.IsNullOrEmpty(userLogon.txtPass.Text))
            {
                Global.MsgBox(this.ParentForm, string.Empty, message, MessageBoxButtons.OK);
                userLogon.txtPass.Focus();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Populate the panel with values based off the possible scenarios.
        /// </summary>
        public override void ActivatePanel()
        {
            base.ActivatePanel();


            if (Global.SkipPanels)
            {
                // The panel is hidden only in AD mode, when [WORKSUSER], [USERSNAME] and
                // [FULLUSERSNAME] are all set, the product's service is registered on this machine
                // and the host server exe is at its expected path.
                if (Global.UType == UserManagerType.AD)
                {
                    //There are a few things we have to check to make sure that we actually skip this panel.
                    if (!Config.VariableEmpty("[WORKSUSER]") && !Config.VariableEmpty("[USERSNAME]") && !Config.VariableEmpty("[FULLUSERSNAME]"))
                    {
                        //So we check if the service is registered on the machine, if its there
                        //We then check if the host server process is still where its supposed to be
                        //if its there we skip this panel, if its not there we don't allow the user to skip it
                        var hostServerExe = Path.Combine(Global.ProductConfig.InstallDir, @"Host Server\Bin\K2HostServer.exe");
                        var hostServerService = Global.sProductType + " Server";

                        if (Services.Exists(System.Environment.MachineName, hostServerService) && File.Exists(hostServerExe))
                        {
                            Log.Write("{0} service exists, skipping register and file exists: {1} skipping panel.", hostServerService, hostServerExe);
                            HidePanel("ADUSER", -1);
                        }
                        else
                        {
                            Log.Write("Service {0} does not exist or exe is not in expected location: {1}.  Panel not skipped.", hostServerService, hostServerExe);
                        }
                    }
                }
                else
                {
                    Log.Write("Do not skip panel on non-ad");
                }
            }

            serviceUserChangedPopupHasShown = false;

            // For a reconfigure outside the Install path, or a web-services install, the existing
            // options are shown when the stored variables exist and the run is not silent and not
            // a host server. Otherwise both accounts are marked as changed. The rule at the
            // license check below can override this.
            if ((Global.bReconfigure && Global.ScenarioHandler.ExecutionPath != ExecutionPaths.Install) || Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.WEB_SERVICES)
            {
                if ((Global.ProductConfig.InstallType != SC_Product.INSTALLTYPE.HOSTSERVER && Global.bVarsFromDBExist && !Global.bSilentInstall))
                {
                    adminUser.ShowExistingCheckbox = true;
                    serviceUser.ShowExistingCheckbox = true;
                }
                else
                {
                    Global.bServiceUserChanged = true;
                    Config.SetVariable("[SERVICEUSERCHANGED]", Global.bServiceUserChanged);
                    Global.bAdminUserChanged = true;
                    Config.SetVariable("[ADMINUSERCHANGED]", Global.bAdminUserChanged);
                }
            }
            else
            {
                adminUser.ShowExistingCheckbox = false;
                serviceUser.ShowExistingCheckbox = false;
            }

            // Non-empty Config values replace whatever the controls hold. An empty [USERSNAME]
            // falls back to the current Windows account.
            if (!Config.GetVariable("[ADMINUSER]").Equals(string.Empty))
            {
                adminUser.User = Config.GetVariable("[ADMINUSER]");
                adminUser.Password = Config.GetVariable("[ADMINPASS]");
            }

            if (!Config.GetVariable("[USERSNAME]").Equals(string.Empty))
            {
                serviceUser.User = Config.GetVariable("[USERSNAME]");
                serviceUser.Password = Config.GetVariable("[USERSPASS]");
            }
            else
            {
                serviceUser.User = System.Environment.UserDomainName + @"\" + System.Environment.UserName;
            }

            // This uses the same condition as LocalizePanel, but here the box is unchecked and
            // disabled instead of hidden.
            if (!Global.bLimitedUI || !Global.bFirstNode)
            {
                if (!Global.bSPNShown)
                {
                    if (Config.GetVariable("[ISNLB]").Equals("true", StringComparison.OrdinalIgnoreCase))
                    {
                        cbSPN.Checked = false;
                        cbSPN.Enabled = false;
                    }
                }
            }

            // We fixed SPN once, don't show checkbox since its optional
            if (Global.bSPNShown)
                cbSPN.Visible = false;

            // The service control moves up into the admin control's place. FinishPanel then copies
            // the service credentials into the admin globals.
            if (this.DialogLevel == UILEVEL.ALLBUTSERVANDADMINUSRS)
            {
                adminUser.Visible = false;
                serviceUser.Top = adminUser.Top;
            }

            var oldLicenseType = string.Empty;

            if (Global.aOldConfigVariables.ContainsKey("[LICENSETYPE]"))
            {
                oldLicenseType = Global.aOldConfigVariables["[LICENSETYPE]"];
            }

            // A DEVELOPER license, either current or from the old configuration, hides the
            // existing options. They are also hidden when the run is neither the Configure path
            // nor a web-services install. Otherwise they appear when the stored variables exist
            // and the run is not silent.
            if (Config.GetVariable("[LICENSETYPE]").Equals("DEVELOPER") || oldLicenseType.Equals("DEVELOPER") || (Global.ScenarioHandler.ExecutionPath != ExecutionPaths.Configure && Global.ProductConfig.InstallType != SC_Product.INSTALLTYPE.WEB_SERVICES))
            {
                adminUser.ShowExistingCheckbox = false;
                serviceUser.ShowExistingCheckbox = false;
            }
            else
            {
                if (Global.bVarsFromDBExist && !Global.bSilentInstall)
                {
                    adminUser.ShowExistingCheckbox = true;
                    serviceUser.ShowExistingCheckbox = true;
                }
            }

            // Outside a domain the SPN box is always hidden and unchecked.
            if (!Network.IsInDomain())
            {
                cbSPN.Visible = false;
                cbSPN.Checked = false;
            }

            // Only show these checkboxes for AD Mode
            if (Global.UType != UserManagerType.AD)
            {
                adminUser.ShowExistingCheckbox = false;
                serviceUser.ShowExistingCheckbox = false;
            }

            // An empty [SERVICE_NAME], or this particular name compared ignoring case, turns off
            // and hides both existing-credential options.
            var currentService = Config.GetVariable("[SERVICE_NAME]");

            if (string.IsNullOrEmpty(currentService) || currentService.Equals("K2 belbera Server", StringComparison.InvariantCultureIgnoreCase))
            {
                adminUser.UseExistingCredentials = false;
                adminUser.ShowExistingCheckbox = false;
                serviceUser.UseExistingCredentials = false;
                serviceUser.ShowExistingCheckbox = false;
            }

            // The forced service password applies only when [FORCE_USERSPASS] is exactly "true"
            // and the host-server connection string has Integrated Security set. The string is
            // parsed only when the first test passes, and SqlConnectionStringBuilder throws on a
            // malformed string.
            if (D.GetVariable("[FORCE_USERSPASS]") == "true" && new System.Data.SqlClient.SqlConnectionStringBuilder(Config.GetVariable("[HOSTSERVERCONNECTIONSTRING]")).IntegratedSecurity)
            {
                serviceUser.UseExistingCredentials = false;
                serviceUser.ShowExistingCheckbox = false;
            }

            // The password reset runs only when neither control uses existing credentials, so
            // stored credentials are not overwritten.
            if (Global.AutoUI && (!adminUser.UseExistingCredentials && !serviceUser.UseExistingCredentials))
            {
                //There is a wee bug in the user control that makes it really hard to programmatically set either username or the
                //password singly, so if we have to just reset it using the original password from the constructor
                adminUser.Password = Global.AutoPass;
                serviceUser.Password = Global.AutoPass;
            }

            // A DEVELOPER license locks the service user to the current Windows account. Otherwise
            // the user stays editable unless the existing option is shown.
            if (Config.GetVariable("[LICENSETYPE]").Equals("DEVELOPER"))
            {
                serviceUser.User = System.Environment.UserDomainName + @"\" + System.Environment.UserName;
                serviceUser.CanEditUser(false);
            }
            else
            {
                if (!serviceUser.ShowExistingCheckbox)
                    serviceUser.CanEditUser(true);
            }

            // This is called last, after every control and flag above has its final value.
            ContinueIfAuto("User Panel", false);
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            // The components container is only created by designer code, so the null check covers
            // a panel whose InitializeComponent never created it.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the three controls, sets their design-time layout and texts (LocalizePanel
        /// replaces these texts), wires the Load handler, and sets each SetChildIndex to 0 in turn
        /// so that lblInfo ends up at the front of the z-order.
        /// </summary>
        private void InitializeComponent()
        {
            this.adminUser = new UserLogon();
            this.serviceUser = new UserLogon();
            this.cbSPN = new SC_SPNcheckbox();
            this.SuspendLayout();
            // 
            // lblHeading
            // 
            this.lblHeading.Font = new Font("Verdana", 12F);
            this.lblHeading.Location = new Point(21, 23);
            // 
            // lblInfo
            // 
            this.lblInfo.Font = new Font("Verdana", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblInfo.ForeColor = Color.FromArgb(51, 63, 76);
            this.lblInfo.Location = new Point(22, 318);
            this.lblInfo.MaximumSize = new Size(520, 51);
            this.lblInfo.MinimumSize = new Size(520, 51);
            this.lblInfo.Size = new Size(520, 51);
            // 
            // adminUser
            // 
            this.adminUser.BackColor = Color.FromArgb(249, 250, 248);
            this.adminUser.ButtonText = null;
            this.adminUser.Evaluate = true;
            this.adminUser.ExistingLabel = null;
            this.adminUser.Font = new Font("Verdana", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.adminUser.ForeColor = Color.FromArgb(51, 63, 76);
            this.adminUser.Location = new Point(-20, 56);
            this.adminUser.Name = "adminUser";
            this.adminUser.Password = "ENCRYPTED_PASSWORD_PLACEHOLDER";
            this.adminUser.PasswordLabel = "Password:";
            this.adminUser.PwdLabelLocation = new Point(42, 72);
            this.adminUser.ShowExistingCheckbox = false;
            this.adminUser.Size = new Size(544, 125);
            this.adminUser.TabIndex = 1;
            this.adminUser.TestIncorrectPassword = "Incorrect Password, please enter a valid Password.";
            this.adminUser.TestInvalidUser = "Incorrect User Name, please enter a valid User Name.";
            this.adminUser.TestMessageSuccess = "User Name and Password is correct.";
            this.adminUser.Text = "adminUser";
            this.adminUser.Title = "Admin Title Test";
            this.adminUser.UseExistingCredentials = false;
            this.adminUser.User = null;
            this.adminUser.UserLabel = "User Name:";
            this.adminUser.UserLabelLocation = new Point(42, 40);
            // 
            // serviceUser
            // 
            this.serviceUser.BackColor = Color.FromArgb(249, 250, 248);
            this.serviceUser.ButtonText = null;
            this.serviceUser.Evaluate = true;
            this.serviceUser.ExistingLabel = null;
            this.serviceUser.Font = new Font("Verdana", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.serviceUser.ForeColor = Color.FromArgb(51, 63, 76);
            this.serviceUser.Location = new Point(-20, 155);
            this.serviceUser.Name = "serviceUser";
            this.serviceUser.Password = "ENCRYPTED_PASSWORD_PLACEHOLDER";
            this.serviceUser.PasswordLabel = "Password:";
            this.serviceUser.PwdLabelLocation = new Point(42, 72);
            this.serviceUser.ShowExistingCheckbox = false;
            this.serviceUser.Size = new Size(544, 117);
            this.serviceUser.TabIndex = 2;
            this.serviceUser.TestIncorrectPassword = "Incorrect Password, please enter a valid Password.";
            this.serviceUser.TestInvalidUser = "Incorrect User Name, please enter a valid User Name.";
            this.serviceUser.TestMessageSuccess = "Admin User Name and Password is correct.";
            this.serviceUser.Text = "serviceUser";
            this.serviceUser.Title = "Service Test Title";
            this.serviceUser.UseExistingCredentials = false;
            this.serviceUser.User = null;
            this.serviceUser.UserLabel = "User Name:";
            this.serviceUser.UserLabelLocation = new Point(42, 40);
            // 
            // cbSPN
            // 
            this.cbSPN.AutoSize = true;
            this.cbSPN.BackColor = Color.Transparent;
            this.cbSPN.Enabled = false;
            this.cbSPN.FlatStyle = FlatStyle.Flat;
            this.cbSPN.Font = new Font("Verdana", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.cbSPN.Location = new Point(176, 255);
            this.cbSPN.Name = "cbSPN";
            this.cbSPN.Size = new Size(160, 17);
            this.cbSPN.TabIndex = 3;
            this.cbSPN.Text = "Set K2 Host Server SPN";
            this.cbSPN.UseVisualStyleBackColor = false;
            // 
            // UserPanel
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = Color.FromArgb(249, 250, 248);
            this.Controls.Add(this.cbSPN);
            this.Controls.Add(this.serviceUser);
            this.Controls.Add(this.adminUser);
            this.Name = "UserPanel";
            this.Load += new EventHandler(this.UserPanel_Load);
            this.Controls.SetChildIndex(this.adminUser, 0);
            this.Controls.SetChildIndex(this.serviceUser, 0);
            this.Controls.SetChildIndex(this.cbSPN, 0);
            this.Controls.SetChildIndex(this.lblHeading, 0);
            this.Controls.SetChildIndex(this.lblInfo, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
