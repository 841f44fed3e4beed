/*
 * Collects the administrator and service account credentials for setup, and whether host server
 * SPNs should be set. The Load handler runs LocalizePanel to fill in labels and default user
 * names, then overlays values already stored in Config. ActivatePanel runs when the panel is
 * shown. It decides whether to skip the panel, which "use existing" checkboxes appear and how the
 * SPN box behaves. FinishPanel validates both accounts and writes them to Global fields and Config
 * variables. It then builds connection strings for the user manager type and picks an encryption
 * mode, returning false to keep the user on the panel.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using SourceCode.Install.Common;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.Common.Classes.Network;
using SourceCode.SetupManager.UI.Popups;

namespace SourceCode.SetupManager.Panels
{
	public class UserPanel : ContentBasePanel
	{
		/// <summary>
		/// Reset to false on every ActivatePanel call.
		/// </summary>
		private Boolean serviceUserChangedPopupHasShown = false;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Hidden at the Basic dialog level, in which case FinishPanel copies the service account
		/// into the admin fields.
		/// </summary>
		private SourceCode.SetupManager.UI.Controls.UserLogon adminUser;
		private SourceCode.SetupManager.UI.Controls.UserLogon serviceUser;
		/// <summary>
		/// Its visibility, enabled state and check mark are set in three places: LocalizePanel, the
		/// Load handler and ActivatePanel. Whichever runs last wins.
		/// </summary>
		private SourceCode.SetupManager.UI.Controls.SC_SPNcheckbox cbSPN;
		public UserPanel()
            :
			base()
		{
			InitializeComponent();
			// Has to follow InitializeComponent, because the two logon controls only exist after
			// it runs.
			this.adminUser.reportSizes();
			this.serviceUser.reportSizes();
		}

		/// <summary>
		/// Called from the Load handler, before the stored Config values are applied. So any user
		/// names set here are only defaults that Load may overwrite.
		/// </summary>
		protected override void LocalizePanel()
		{
			this.adminUser.ExistingLabel = Global.GetString("ADIR_EXISTINGLABEL");
			lblHeading.Text = Global.GetString( "ADIR_HEADING");
			lblInfo.Text = Global.GetString( "ADIR_INFO");
			this.adminUser.UserLabel = Global.GetString("ADIR_SERVICENAME");
			this.adminUser.PasswordLabel = Global.GetString("ADIR_SERVICEPASS");
            // With the SQL user manager, the admin login is fixed and written to Config. The test
            // button is disabled, and SQLUM tells the control to treat it as a SQL login.
            if (Global.UType == UserManagerType.Sql)
            {
                Config.SetVariable("[ADMINUSER]", "K2Admin");
                this.adminUser.btnTest.Enabled = false;
                this.adminUser.User = "K2Admin";
                this.adminUser.SQLUM = true;
            }
            else
            {
                this.adminUser.User = Environment.UserDomainName + @"\" + Environment.UserName;
            }
			this.adminUser.Title = Global.GetString("ADIR_ADMINLABEL");
			this.adminUser.ButtonText = Global.GetString("ADIR_ADMINTEST");
			this.adminUser.TestMessageSuccess = Global.GetString("ADIR_ADMINTEST_SUCCEEDED");
			this.adminUser.TestInvalidUser = Global.GetString("ADIR_ADMININVALID_USER");
			this.adminUser.TestIncorrectPassword = Global.GetString("ADIR_ADMININVALID_PASS");
			this.serviceUser.ExistingLabel = Global.GetString("ADIR_EXISTINGLABEL");
			this.serviceUser.UserLabel = Global.GetString("ADIR_SERVICENAME");
			this.serviceUser.PasswordLabel = Global.GetString("ADIR_SERVICEPASS");
			this.serviceUser.User = Environment.UserDomainName + @"\" + Environment.UserName;
			if (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.Processes)
			{
				this.serviceUser.Title = Global.GetString("ADIR_USERLABEL");
			}
			else
			{
				this.serviceUser.Title = Global.GetString("ADIR_SERVICELABEL");
			}
			// The & makes E the access key (Alt+E) for the button.
			this.serviceUser.ButtonText = "T&est";
			this.serviceUser.TestMessageSuccess = Global.GetString("ADIR_SVCTEST_SUCCEEDED");
			this.serviceUser.TestInvalidUser = Global.GetString("ADIR_SVCINVALID_USER");
			this.serviceUser.TestIncorrectPassword = Global.GetString("ADIR_SVCINVALID_PASS");
			_helpIndex = Global.GetString("ADIR_INDEX");
			_helpTopic = Global.GetString("ADIR_HELP");

			// The box is hidden only when NLB is "true" and the SPN step has not been shown yet,
			// unless this is the first node of a limited UI. For example, bLimitedUI true with
			// bFirstNode true skips the inner check and leaves the box visible.
			if (!Global.bLimitedUI
				|| !Global.bFirstNode
				)
			{
				if(!Global.bSPNShown
                    && Config.GetVariable("[ISNLB]").Equals("true", StringComparison.OrdinalIgnoreCase)
                    )
				{
					this.cbSPN.Visible = false;
				}
			}
			if (Global.bReconfigure)
			{
				// A reconfiguration starts with the SPN box cleared. Load may restore it from
				// Global.bSetSPN.
				this.cbSPN.Checked = false;
			}
			Global.GetString("WELCOME_NOT_ADMIN_HEADING");
			this.cbSPN.Msg = Global.GetString("SPN_NOT_DOMAINUSER");
			// Hands the panel itself to the checkbox as its owner.
			this.cbSPN.ParentForm = this;

		}

		private void SharepointUserPanel_Load_1(object sender, EventArgs e)
		{
			// Localizing first means the stored values below replace the defaults LocalizePanel
			// wrote.
			LocalizePanel();

			Global.sAdminUser = Config.GetVariable("[ADMINUSER]");
			Global.sServUser = Config.GetVariable("[USERSNAME]");
			// In SQL mode, LocalizePanel has just stored the fixed admin login in [ADMINUSER], so
			// this branch is taken. The service user then gets [USERSNAME] even when that value is
			// empty.
			if (Global.sAdminUser != "")
			{
				this.adminUser.User = Global.sAdminUser;
				this.serviceUser.User = Global.sServUser;
			}
			else
			{
				this.adminUser.User = Environment.UserDomainName + @"\" + Environment.UserName;
				this.serviceUser.User = Environment.UserDomainName + @"\" + Environment.UserName;
			}
			this.adminUser.Password = Config.GetVariable("[ADMINPASS]");
			this.serviceUser.Password = Config.GetVariable("[USERSPASS]");
			// If the SetSPN tool is missing, the box stays visible but cleared and disabled, so
			// the option is shown yet can't be chosen.
			if (!File.Exists(SystemTools.GetSetSPNPath()))
			{
				this.cbSPN.enabled = false;
				this.cbSPN.Checked = false;
				this.cbSPN.Visible = true;
			}
			else if(Config.GetVariable("[ISNLB]").ToLower() == "true" && !Global.bSPNShown)
			{
                // Pre-ticked only on the first node of a limited UI, where the box is not hidden.
                if (Global.bLimitedUI && Global.bFirstNode)
                {
                    this.cbSPN.enabled = true;
                    this.cbSPN.Checked = true;
                    this.cbSPN.Visible = true;
                }
            }
			else
			{
				// In every other case, the SPN option is hidden and off.
				this.cbSPN.enabled = false;
				this.cbSPN.Checked = false;
				this.cbSPN.Visible = false;
			}
			// Once the SPN step has been shown, the earlier choice is restored over any state set
			// above.
			if (Global.bSPNShown)
			{
				this.cbSPN.Checked = Global.bSetSPN;
			}
		}

		/// <summary>
		/// Returns false to keep the user on the panel. All Config writes up to the point of an
		/// early return stay in place. For example, the SPN admin check below fails after the
		/// credentials have already been stored.
		/// </summary>
		public override bool FinishPanel()
		{
            // store off values of local controls
            if (Global.bReconfigure || Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.SecurityProvider)
            {
                // The names are compared case-insensitively. The warning appears only when the
                // service account differs from the stored one and [PTA_OPTION] is ClientKerberos.
                // Answering No keeps the panel open.
                if (!serviceUser.User.Equals(Config.GetVariable("[USERSNAME]"), StringComparison.InvariantCultureIgnoreCase))
                {
                    if (Config.GetVariable("[PTA_OPTION]").Equals("ClientKerberos", StringComparison.OrdinalIgnoreCase))
                    {
                        DialogResult onexistresult = Global.MsgBox(ParentForm, Global.GetString("SERVER_SERVICE_ACCOUNT_CHANGED_HEADING"), Global.GetString("SERVER_SERVICE_ACCOUNT_CHANGED_WARNING"), MessageBoxButtons.YesNo);
                        if (onexistresult == DialogResult.No)
                            return false;
                    }
                }
            }

            if (this.adminUser.Visible)
            {
                // SQLUM is recomputed here, because the user manager type may have changed since
                // LocalizePanel ran.
                this.adminUser.SQLUM = Global.UType == UserManagerType.Sql;
                if (!this.adminUser.ValidateUser())
                    return false;
                Global.sAdminUser = this.adminUser.User;
                Global.sAdminPass = this.adminUser.Password;
            }
            // The service account is validated on every finish. The admin account is validated
            // only while visible.
            if (!this.serviceUser.ValidateUser())
                return false;
            // A user counts as unchanged only when the "existing" checkbox is shown and ticked,
            // and the run is not an upgrade. Upgrades always mark both accounts as changed.
            if (this.adminUser.ShowExistingCheckbox && this.adminUser.UseExistingCredentials && Global.ScenarioHandler.ExecutionPath != ExecutionPaths.Upgrade)
                Global.bAdminUserChanged = false;
            else
                Global.bAdminUserChanged = true;

            if (this.serviceUser.ShowExistingCheckbox && this.serviceUser.UseExistingCredentials && Global.ScenarioHandler.ExecutionPath != ExecutionPaths.Upgrade)
                Global.bServiceUserChanged = false;
            else
            {
                Global.bServiceUserChanged = true;
                // A changed service account also forces the service to be registered again.
                Global.bRegisterService = true;
            }
            // At the Basic level the admin controls are hidden, so the service account also serves
            // as the admin.
            if (!this.adminUser.Visible)
            {
                Global.sAdminUser = serviceUser.User;
                Global.sAdminPass = serviceUser.Password;
            }
			Global.sServUser = this.serviceUser.User;
			Global.sServPass = this.serviceUser.Password;

			// [WORKSUSER] is seeded from the admin account only when it is empty, so later visits
			// keep the first value.
			if (string.IsNullOrEmpty(Config.GetVariable("[WORKSUSER]")))
			{
				Config.SetVariable("[WORKSUSER]", Global.sAdminUser);
				Config.SetVariable("[WORKSPASS]", Global.sAdminPass);
			}
			Config.SetVariable("[ADMINUSER]", Global.sAdminUser);
			Config.SetVariable("[ADMINPASS]", Global.sAdminPass);
            Config.SetVariable("[USERSNAME]", Global.sServUser);
            Config.SetVariable("[USERSPASS]", Global.sServPass);

            // Stores the form of the service user name returned by UserAccounts.GetValidUser, next
            // to the name as typed.
            Config.SetVariable("[FULLUSERSNAME]", UserAccounts.GetValidUser(Global.sServUser));

            // SPNs are considered only when the box is ticked and visible and the SERVER component
            // is selected.
            if (cbSPN.Checked && Global.ProductConfig.GetComponent("SERVER").ComponentSelected && cbSPN.Visible)
            {
                // "DA" is the SDDL alias for the Domain Admins group. Without that membership the
                // box is cleared and the panel stays open.
                if (!Global.CurrentWindowsPrincipal.IsInRole(new System.Security.Principal.SecurityIdentifier("DA")))
                {
                    Global.MsgBox(ParentForm, Global.GetString("WELCOME_NOT_ADMIN_HEADING"), Global.GetString("SPN_NOT_DOMAINUSER"), MessageBoxButtons.OK);
                    cbSPN.Checked = false;
                    Global.bSetSPN = false;
                    return false;
                }

                DialogResult userResult = Global.MsgBox(ParentForm, Global.GetString("HOSTSERVER_SPN_WARN_TITLE"), Global.GetString("HOSTSERVER_SPN_WARN"), MessageBoxButtons.YesNo);
                if (userResult == DialogResult.No)
                {
                    cbSPN.Checked = false;
                    Global.bSetSPN = false;
                }
                else
                {
                    SourceCodeLog.LogMsg(ToString(), "Host server SPN's will be set");
                    Global.bSetSPN = true;
                }
            }
            else if (cbSPN.Visible)
            {
                Global.bSetSPN = false;
            }

            DatabaseFunctions.GetDBConnectionInfo(Global.sDbConnectionString);
            if (Global.UType == UserManagerType.Sql)
            {
                Config.SetVariable("[INST_Label]", "K2SQL");
                Config.SetVariableIfEmpty("[CUSTOMUM_USER_DESCRIPTION]", string.Empty);
                Config.SetVariableIfEmpty("[CUSTOMUM_USER_EMAIL]", string.Empty);
                Config.SetVariableIfEmpty("[CUSTOMUM_USER_MANAGERID]", string.Empty);
                string p = string.Empty;

                // The SQL-login connection strings are rebuilt only for a newly entered admin
                // account. When existing credentials are used, the stored strings stay as they
                // are.
                if (!adminUser.UseExistingCredentials && Global.bAdminUserChanged)
                {
                    if (string.IsNullOrEmpty(adminUser.User))
                    {
                        Global.MsgBox(ParentForm, Global.GetString("WELCOME_NOT_ADMIN_HEADING"), Global.GetString("ADIR_ADMININVALID_USER"), MessageBoxButtons.OK);
                        adminUser.Focus();
                        return false;
                    }
                    else
                    {
                        try
                        {
                            // Tries to decrypt the password and drop its first 8 characters. If
                            // Decrypt or Substring throws, the text from the control is used as
                            // is.
                            p = Encryption.Decrypt(adminUser.Password).Substring(8);
                        }
                        catch
                        {
                            p = adminUser.Password;
                        }

                        // The password is appended before ReplaceVars runs, and the bracketed
                        // names such as [ADMINUSER] are filled in from Config.
                        Config.SetVariable("[K2HOSTCONNECTIONSTRING]", Config.ReplaceVars("Integrated=False;IsPrimaryLogin=True;Authenticate=True;EncryptedPassword=False;SecurityLabelName=K2SQL;Host=[LBHOSTSERVERNAME];Port=[HOSTSERVERPORT];UserID=[ADMINUSER];Password=" + p));
                        Config.SetVariable("[K2WFCONNECTIONSTRING]", Config.ReplaceVars("Integrated=False;IsPrimaryLogin=True;Authenticate=True;EncryptedPassword=False;SecurityLabelName=K2SQL;Host=[LBHOSTSERVERNAME];Port=[WORKFLOWSERVERPORT];UserID=[ADMINUSER];Password=" + p));
                    }
                }
                // Set whether or not the connection strings were rebuilt, by prefixing the stored
                // admin name with the security label.
                Config.SetVariable("[K2ADMINFQN]", "K2SQL:" + Config.GetVariable("[ADMINUSER]"));
            }
            else
            {
                // Non-SQL user managers use integrated logins, so no user or password is placed in
                // the strings, and the admin FQN is cleared.
                Config.SetVariable("[K2HOSTCONNECTIONSTRING]", Config.ReplaceVars("Integrated=True;IsPrimaryLogin=True;Authenticate=True;EncryptedPassword=False;Host=[LBHOSTSERVERNAME];Port=[HOSTSERVERPORT]"));
                Config.SetVariable("[K2WFCONNECTIONSTRING]", Config.ReplaceVars("Integrated=True;IsPrimaryLogin=True;Authenticate=True;EncryptedPassword=False;Host=[LBHOSTSERVERNAME];Port=[WORKFLOWSERVERPORT]"));
                Config.SetVariable("[K2ADMINFQN]", string.Empty);
            }

			//set to use SQL encryption if a thumbprint hasn't be specified (and the variable hasn't been changed for upgrade) 
            if(Config.VariableEmpty("[USESQLENCRYPTION]") && Config.VariableEmpty("[AZURE_THUMBPRINT]"))
            {
                SC_Trace.Write("No azure encryption set, using default encryption type: {0}", Global.ProductConfig.DefaultEncryptionType);
                Config.SetVariable("[USESQLENCRYPTION]", Global.ProductConfig.DefaultEncryptionType.Equals("SQL"));
            }

            // Without SQL encryption, the certificate popup must return true before the panel can
            // finish.
            if (Config.GetBoolVariable("[USESQLENCRYPTION]") == false && !AzureCerrtificatePopup.Show(ParentForm))
                return false;

            return true;
		}

		/// <summary>
		/// Looks up a login in the master database through the main database's master connection.
		/// It shows a message and returns false when the login is not found or the query throws.
		/// </summary>
		private bool ValidateSQLUsers(string sUser)
		{
			ProductConfig.CfgDatabaseInfo mainDbInfo = Global.ProductConfig.DataModel.DataStructures[Global.ProductConfig.DataStructureType].Databases["[HOSTSERVERDBNAME]"];
			string masterConnectionString = mainDbInfo.MainConnection.RuntimeDbInfo.MasterConnectionString;
			bool userFound = false;
			try
			{
				// Keeps only the part after the first backslash. "DOM\svc" becomes "svc", and
				// "a\b\c" becomes "b".
				if (sUser.Split('\\').Length > 1)
				{
					sUser = sUser.Split('\\')[1];
				}
				string sqlcmdstring = "SELECT sid FROM master.dbo.syslogins WHERE loginname = @loginname";
				SQLExecuter exec = new SQLExecuter();
				using (SqlConnection cn = new SqlConnection(masterConnectionString))
				{
					try
					{
						cn.Open();
						SqlCommand cmd = cn.CreateCommand();
						cmd.Connection = cn;
						cmd.CommandText = sqlcmdstring;
						cmd.Parameters.AddWithValue("@loginname", sUser);
						SqlDataReader rdr = cmd.ExecuteReader();
						int count = 0;
						while (rdr.Read())
						{
							count++;
						}
						// Any row returned, even several, counts as found.
						if (count >= 1)
						{
							userFound = true;
						}
					}
					catch { }
				}
			}
			catch { }
			if (userFound)
			{
				return true;
			}
			else
			{
				// The message shows the login without its domain prefix, along with the database
				// server name.
				Global.MsgBox(ParentForm, Global.GetString("SQL_INVALID_USER"), string.Format(Global.GetString("SQL_USER_NOT_FOUND"), sUser, mainDbInfo.MainConnection.RuntimeDbInfo.Server), MessageBoxButtons.OK);
				return false;
			}
		}

		/// <summary>
		/// Runs each time the panel is shown. It calls the base version first and ContinueIfAuto
		/// last, so that auto mode sees the final control state.
		/// </summary>
		public override void ActivatePanel()
		{
			base.ActivatePanel();
			if (Global.SkipPanels)
            {
                //setting skip the user panel if it's been determined that the service is already setup
				if(Global.UType == UserManagerType.AD)
				{
				    // Skipping happens only for Active Directory, and only when all three account
				    // variables are already filled.
				    if (!Config.VariableEmpty("[WORKSUSER]") 
                        && !Config.VariableEmpty("[USERSNAME]")
                        && !Config.VariableEmpty("[FULLUSERSNAME]"))
				    {
                        string hostServer = Path.Combine(Global.ProductConfig.InstallDir, @"Host Server\Bin\K2HostServer.exe");

                        // The service name is the product type followed by " Server". For example,
                        // a product type of "X" gives "X Server".
                        string serviceName = String.Format(@"{0} Server", Global.sProductType);
                        //if the service and the exe exist, skip the panel because everything should already be configured
                        if (Services.Exists(Environment.MachineName, serviceName) && File.Exists(hostServer))
                        {
                            SC_Trace.Write("{0} service exists, skipping register and file exists: {1} skipping panel.", serviceName, hostServer);
                            // The panel is hidden because the service exists, so the service is
                            // not registered again.
                            Global.bRegisterService = false;
						    HidePanel("ADUSER", -1);
                        }
                        else
                        {
                            SC_Trace.Write("Service {0} does not exist or exe is not in expected location: {1}.  Panel not skipped.", serviceName, hostServer);
                        }
				    }
				}
				else
				{
					SC_Trace.Write("Do not skip panel on non-ad");
				}
			}

			// Cleared on every activation, so the flag applies to a single visit to the panel.
			this.serviceUserChangedPopupHasShown = false;

			// && binds tighter than ||, so this reads as (reconfigure and not an install path) or
			// an upgrade install.
			if (Global.bReconfigure && Global.ScenarioHandler.ExecutionPath != ExecutionPaths.Install ||
				Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.Upgrade)
			{
				if (Global.ProductConfig.InstallType != SC_Product.INSTALLTYPE.SecurityProvider && Global.bVarsFromDBExist && !Global.bSilentInstall)
				{
					this.adminUser.ShowExistingCheckbox = true;
					this.serviceUser.ShowExistingCheckbox = true;
				}
				else
				{
					// Without the "existing" option, both accounts are treated as changed.
					Global.bServiceUserChanged = true;
					Global.bAdminUserChanged = true;
				}
			}
			else
			{
				this.adminUser.ShowExistingCheckbox = false;
				this.serviceUser.ShowExistingCheckbox = false;
			}

            // Stored credentials override anything Load filled in. When [USERSNAME] is empty, the
            // service user goes back to the current Windows account.
            if (!string.IsNullOrEmpty(Config.GetVariable("[ADMINUSER]")))
            {
                adminUser.User = Config.GetVariable("[ADMINUSER]");
                adminUser.Password = Config.GetVariable("[ADMINPASS]");
            }

			if (!string.IsNullOrEmpty(Config.GetVariable("[USERSNAME]")))
			{
				this.serviceUser.User = Config.GetVariable("[USERSNAME]");
				this.serviceUser.Password = Config.GetVariable("[USERSPASS]");
			}
			else
			{
				this.serviceUser.User = Environment.UserDomainName + @"\" + Environment.UserName;
			}

			if (!Global.bLimitedUI
				|| !Global.bFirstNode)
			{
				if (!Global.bSPNShown
                    && Config.GetVariable("[ISNLB]").Equals("true", StringComparison.OrdinalIgnoreCase))
				{
					this.cbSPN.Checked = false;
					this.cbSPN.Enabled = false;
				}
			}
			// After the SPN step has been shown once, the box is hidden on later visits.
			if(Global.bSPNShown)
			{
				this.cbSPN.Visible = false;
			}

			if(DialogLevel == UILEVEL.Basic)
			{
				this.adminUser.Visible = false;
				// Moves the service controls up into the space left by the hidden admin controls.
				this.serviceUser.Top = this.adminUser.Top;
			}

			string sOldLicenseType = "";

			if( Global.aOldConfigVariables.ContainsKey("[LICENSETYPE]") == true )
				sOldLicenseType = Global.aOldConfigVariables["[LICENSETYPE]"];

			// This overrides the earlier checkbox choice. A developer license (current or
			// previous), or a path that is neither Configure nor Upgrade, hides the "existing"
			// option. Otherwise it is shown when DB variables exist and the install is not silent.
			if(Config.GetVariable("[LICENSETYPE]").Equals("DEVELOPER")
				|| sOldLicenseType.Equals("DEVELOPER")
				|| ((Global.ScenarioHandler.ExecutionPath != ExecutionPaths.Configure)
				&& ((Global.ProductConfig.InstallType != SC_Product.INSTALLTYPE.Upgrade))))
			{
				this.adminUser.ShowExistingCheckbox = false;
				this.serviceUser.ShowExistingCheckbox = false;
			}
			else if(Global.bVarsFromDBExist && !Global.bSilentInstall)
			{
				this.adminUser.ShowExistingCheckbox = true;
				this.serviceUser.ShowExistingCheckbox = true;
			}

		    // A machine outside a domain never offers the SPN option.
		    if (!Network.IsInDomain())
			{
				this.cbSPN.Visible = false;
				this.cbSPN.Checked = false;
			}

			// Checked last, so non-AD user managers never show the "existing" option, whatever the
			// earlier rules chose.
			if (!(Global.UType == UserManagerType.AD))
			{
				this.adminUser.ShowExistingCheckbox = false;
				this.serviceUser.ShowExistingCheckbox = false;
			}

			// The automatic password is applied only when neither account uses existing
			// credentials.
			if (Global.AutoUI && !this.adminUser.UseExistingCredentials && !this.serviceUser.UseExistingCredentials)
			{
				adminUser.Password = Global.AutoPass;
				serviceUser.Password = Global.AutoPass;
			}


			ContinueIfAuto("User Panel");
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Managed components are released only during explicit disposal, not during
			// finalization.
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Designer code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.adminUser = new SourceCode.SetupManager.UI.Controls.UserLogon();
			this.serviceUser = new SourceCode.SetupManager.UI.Controls.UserLogon();
			this.cbSPN = new SourceCode.SetupManager.UI.Controls.SC_SPNcheckbox();
			this.SuspendLayout();
			//
			// lblHeading
			//
			this.lblHeading.Font = new Font("Verdana", 12F);
			this.lblHeading.Location = new System.Drawing.Point(21, 23);
			//
			// lblInfo
			//
			this.lblInfo.Font = new Font("Verdana", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0)));
			this.lblInfo.ForeColor = Color.FromArgb(51, 63, 76);
			this.lblInfo.Location = new Point(22, 318);
			this.lblInfo.MaximumSize = new System.Drawing.Size(520, 51);
			this.lblInfo.MinimumSize = new System.Drawing.Size(520, 51);
			this.lblInfo.Size = new System.Drawing.Size(520, 51);

            //
            // adminUser
            //
            this.adminUser.BackColor = System.Drawing.Color.FromArgb(249, 250, 248);
			this.adminUser.ButtonText = null;
			this.adminUser.Evaluate = true;
			this.adminUser.ExistingLabel = null;
            this.adminUser.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.adminUser.ForeColor = Color.FromArgb(51, 63, 76);
			this.adminUser.Location = new Point(-20, 56);
			this.adminUser.Name = "adminUser";
			this.adminUser.Password = "e//VWH+nvsGWloloCI4khw==";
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
            this.serviceUser.BackColor = System.Drawing.Color.FromArgb(249, 250, 248);
			this.serviceUser.ButtonText = null;
			this.serviceUser.Evaluate = true;
			this.serviceUser.ExistingLabel = null;
            this.serviceUser.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.serviceUser.ForeColor = Color.FromArgb(51, 63, 76);
			this.serviceUser.Location = new Point(-20, 155);
			this.serviceUser.Name = "serviceUser";
			this.serviceUser.Password = "e//VWH+nvsGWloloCI4khw==";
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
			this.cbSPN.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cbSPN.Font = new Font("Verdana", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0)));
            this.cbSPN.Location = new Point(176, 255);
            this.cbSPN.Name = "cbSPN";
			this.cbSPN.Size = new Size(160, 17);
			this.cbSPN.TabIndex = 3;
			this.cbSPN.Text = "Set K2 Host Server SPN";
            this.cbSPN.UseVisualStyleBackColor = false;

            //
            // UserPanel
            //
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = Color.FromArgb(249, 250, 248);
			this.Controls.Add(this.cbSPN);
            this.Controls.Add(this.serviceUser);
            this.Controls.Add(this.adminUser);
            this.Name = "UserPanel";
			this.Load += new System.EventHandler(this.SharepointUserPanel_Load_1);
			this.Controls.SetChildIndex(this.adminUser, 0);
			this.Controls.SetChildIndex(this.serviceUser, 0);
			this.Controls.SetChildIndex(this.cbSPN, 0);
			this.Controls.SetChildIndex(this.lblHeading, 0);
			this.Controls.SetChildIndex(this.lblInfo, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
		#endregion

	}
}
