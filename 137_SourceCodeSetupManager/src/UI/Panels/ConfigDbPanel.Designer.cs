using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using SourceCode.Configuration.Authoring;
using SourceCode.Install.Common;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.Licensing;
using SourceCode.SetupManager.Panels;
using SourceCode.SetupManager.UI.Common;

using Network = SourceCode.Install.Common.Classes.Network;

namespace SourceCode.SetupManager.UI.Panels
{
    public class ConfigDbPanel : ContentBasePanel
    {
        public bool AcceptSkipPanel = false;
        private string _connection = String.Empty;

        /// <summary>
        /// Additional database stored arguments
        /// </summary>
        private readonly string _additionArgs = string.Empty;

        private System.ComponentModel.IContainer components = null;
        private TextBox txtPass;
        private RadioButton rbSQL;
        private Label lblPass;
        private TextBox txtName;
        private Label lblName;
        private RadioButton rbWIN;
        private Label lblDBname;
        private TextBox txtDBname;
        private Label lblHostSQLName;
        private TextBox txtHostSQLName;
        private Label lblHS;
        private Label lblSQL;
        private Label lblap;
        private Label lblau;
        public SC_Button.SC_Button btnTest;
        private Label lblExample;

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public ConfigDbPanel()
        {
            InitializeComponent();
        }
        #endregion
        /// <summary>
        /// Translation for the ConfigDbPanel Panel page
        /// </summary>
        /// 
        protected override void LocalizePanel()
        {
            string fontType = Global.GetString("FONTTYPE");

            lblName.Font = new Font(fontType, lblName.Font.Size, lblName.Font.Style);
            lblPass.Font = new Font(fontType, lblPass.Font.Size, lblPass.Font.Style);
            rbWIN.Font = new Font(fontType, rbWIN.Font.Size, rbWIN.Font.Style);
            rbSQL.Font = new Font(fontType, rbSQL.Font.Size, rbSQL.Font.Style);
            lblHostSQLName.Font = new Font(fontType, lblHostSQLName.Font.Size, lblHostSQLName.Font.Style);
            lblDBname.Font = new Font(fontType, lblDBname.Font.Size, lblDBname.Font.Style);
            txtDBname.Font = new Font(fontType, txtDBname.Font.Size, txtDBname.Font.Style);
            txtHostSQLName.Font = new Font(fontType, txtHostSQLName.Font.Size, txtHostSQLName.Font.Style);
            
            lblInfo.Text = Global.GetString("CDB_INFO");
            lblHeading.Text = Global.GetString("CDB_HEADING");
            lblDBname.Text = Global.GetString("CDB_DBNAME");
            lblHostSQLName.Text = Global.GetString("CDB_SQLSERVER");
            lblName.Text = Global.GetString("SQLSERVER_NAME");
            lblPass.Text = Global.GetString("SQLSERVER_PASS");
            rbWIN.Text = Global.GetString("SQLSERVER_WIN");
            rbSQL.Text = Global.GetString("SQLSERVER_SQL");
            btnTest.text = Global.GetString("BTN_TEST");

            if (string.IsNullOrEmpty(txtDBname.Text))
            {
                txtDBname.Text = "CALRELIO";
            }

            if (!Network.IsInDomain())
            {
                rbSQL.Checked = true;
            }

            _helpIndex = Global.GetString("CDB_INDEX");
            _helpTopic = Global.GetString("CDB_HELP");
        }

        private bool AreServerComponents()
        {
            foreach (SC_Component cmpnt in Global.ProductConfig.Components)
            {
                if (AinB(SetupTypes.Server, cmpnt.SetupType))
                {
                    if (!AinB(SetupTypes.Client, cmpnt.SetupType))
                    {
                        if (cmpnt.ComponentSelected)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private void GrpUser(bool bVisible)
        {
            if (bVisible)
            {
                lblName.ForeColor = Color.FromArgb(51, 63, 76);
                lblPass.ForeColor = Color.FromArgb(51, 63, 76);
            }
            else
            {
                lblName.ForeColor = Color.FromArgb(150, 156, 162);
                lblPass.ForeColor = Color.FromArgb(150, 156, 162);
            }
            txtName.Enabled = bVisible;
            txtPass.Enabled = bVisible;
        }

        private void RbSQLCheckedChanged(object sender, EventArgs e)
        {
            if (!rbSQL.Checked)
            {
                GrpUser(false);
            }
        }

        private void RbWinCheckedChanged(object sender, EventArgs e)
        {
            if (!rbWIN.Checked)
            {
                GrpUser(true);
            }
        }

        private string _dbConnectionException = string.Empty;

        private bool CheckSQLConnection()
        {
            _connection = GetDBConnectionString();
            var databaseFunction = new DatabaseFunctions(Global.ProductConfig.SqlTimeout);
            if (databaseFunction.TestServerConnection(_connection))
            {
                Global.sDbConnectionString = _connection;

                // check the servers version of sql
                var version = DatabaseFunctions.GetSQLVersion(_connection);

                // if we couldn't get the sql version, it may simply be that the user doesn't have access
                // to the necessary system tables, so we don't want to fail the connection testing just b/c of that.
                version = System.Text.RegularExpressions.Regex.Match(version, @"\d+\.\d+\.\d+\.\d+").ToString();
                if (!string.IsNullOrEmpty(version))
                {
                    SC_Trace.Write("Detected SQL version: {0}", version);
                    // !!! Don't extrapoalte on this - this is intended ONLY for minimum version capabilities
                    // of installed tools.  !!!
                    if (Int32.Parse(version.Split('.')[0]) < 10) // <10 for 2008R2+, <9 for 2005
                    {
                        Global.MsgBox(ParentForm, String.Format(Global.GetString("SQLSERVER_2005_FAIL"), version));
                        return false;
                    }
                }
                return true;
            }
            _dbConnectionException = databaseFunction.Dbexception;
            return false;
        }

      
        private Version GetK2Version()
        {
            try
            {
                _connection = GetDBConnectionString();
                SC_Trace.Write("Start getting database settings.");
                string name;
                Version k2Version;
                DatabaseFunctions.GetDatabaseSettings(_connection, out name, out k2Version);
                SC_Trace.Write("Done getting database settings.");
                return k2Version;
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Failed to check SQL version Exception: {0}", ex.Message);
            }
            return null;
        }

        private void LblTestClick(object sender, EventArgs e)
        {
            if (DatabaseFunctions.IsAzure(GetDBConnectionString(), false))
            {
                var errorMessage = string.Empty;
                var detectedDatabaseStructure = ProductConfig.StructureType.Pearl;
                if (!CheckEnteredInformationForAzure(out errorMessage, ref detectedDatabaseStructure))
                {
                    Global.MsgBox(ParentForm, errorMessage);
                    return;
                }
                Global.MsgBox(ParentForm, Global.GetString("SQLSERVER_TESTPASS"), MsgBoxType.Success);
                return;
            }
            if (!CheckSQLConnection())
            {
                Global.MsgBox(ParentForm, Global.GetString("SQLSERVER_TESTFAIL") + ":" + _dbConnectionException);
                return;
            }

            if (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.Upgrade ||
                Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.Repair)
            {
                var databaseStructure = Global.ProductConfig.DataModel.DataStructures[Config.GetDataStructure(_connection)];
                var dbStatus = DatabaseFunctions.ValidDBconnections(databaseStructure, _connection);
                bool successful = Database.DisplayDatabaseResults(dbStatus, ParentForm ,_connection);
                if (successful)
                {
                    Global.MsgBox(ParentForm, Global.GetString("SQLSERVER_TESTPASS"), MsgBoxType.Success);
                }
            }
            else
            {
                Global.MsgBox(ParentForm, Global.GetString("SQLSERVER_TESTPASS"), MsgBoxType.Success);
            }
        }

        private bool CheckDatabaseVersion()
        {
            // Test to see if the version is supported
            var dbVersion = GetK2Version();
            var passed = false;

            if (dbVersion != null)
            {
                SC_Trace.Write("String got version: {0}", dbVersion.ToString());
                if (dbVersion == new Version("0.0.0.0"))
                {
                    SC_Trace.Write("Empty version found, db does not exist.");
                    passed = true;
                }

                if (dbVersion >= new Version(Global.ProductConfig.MinimumVersion))
                {
                    passed = true;
                }

                if (DatabaseFunctions.IsAzure(GetDBConnectionString(), false))
                {
                    passed = true;
                }
            }
            return passed;
        }

        private bool ValidateDialog()
        {
            // At a minimum we need to validate some of the settings before using them
            // Validate db version
            if (!CheckDatabaseVersion())
            {
                Global.MsgBox(ParentForm, "Your database is out of date please update to at least version " + Global.ProductConfig.MinimumVersion);
                return false;
            }

            // check sf version
            if (Global.ProductConfig.LicenseType.Equals(Helper.GetStringValue(LicenseType.Foundation)))
            {
                var minimumVersion = new Version(Global.ProductConfig.MinimumSfVersion);
                var sfVersion = DatabaseFunctions.GetSFVersion(_connection);
                if (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.Upgrade &&
                    !Global.ProductConfig.Upgrade105bNode)
                {
                    Global.MsgBox(ParentForm,
                        string.Format(Global.GetString("SF_WRONG_VERSION"), sfVersion, Global.ProductConfig.MinimumSfVersion));
                    return false;
                }

                if ((Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.Upgrade &&
                    !Global.ProductConfig.Upgrade467Node) && 
                    sfVersion.Major != 0 &&
                    sfVersion < minimumVersion)
                {
                    Global.MsgBox(ParentForm,
                        string.Format(Global.GetString("SF_WRONG_VERSION"), sfVersion, Global.ProductConfig.MinimumSfVersion));
                    return false;
                }
            }

            // If no connection we may have only chosen to install studio\visio or installed but not booted server - bad studio config will fail
            if (!ValidateIntermVersion() && !DatabaseFunctions.IsAzure(GetDBConnectionString(), false))
            {
                return false;
            }
            if (IsStudioOrVisioOnly() && !CheckSQLConnection())
            {
                if (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.Upgrade || Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.Repair)
                {
                    if (Global.MsgBox(ParentForm, Global.GetString("SQLSERVER_SQLSTUDIOCONTITLE"),
                            Global.GetString("SQLSERVER_STUDIOSQLCONFAIL"), MessageBoxButtons.YesNo) ==
                        DialogResult.Yes)
                    {
                        AcceptSkipPanel = true;
                        return true;
                    }
                    return false;
                }
            }

            // Test to see if it is a valid connection before moving on
            if (CheckSQLConnection() || Global.ProductConfig.InstallType != SC_Product.INSTALLTYPE.StudioOnly)
            {
                // Needed when not installing server.
                if (!Global.AnyComponentPresent(new[] { "SERVER" }))
                {
                    var databaseStructure = Global.ProductConfig.DataModel.DataStructures[Global.ProductConfig.DataStructureType];
                    var dbStatus = DatabaseFunctions.ValidDBconnections(databaseStructure, _connection);
                    var successful = Database.DisplayDatabaseResults(dbStatus, ParentForm, _connection);
                    if (!successful)
                    {
                        return false;
                    }
                } 
            }

            if (Global.ScenarioHandler.AppArgs != null && Global.ScenarioHandler.AppArgs.Command != CommandSwitch.GenerateSilentXML)
            {

                if (rbSQL.Checked)
                {
                    Global.MsgBox(ParentForm,
                        Global.GetString("SQLSERVER_SQLCONFAIL").Replace("[SQLSERVERNAME]", txtHostSQLName.Text).Replace("[USERNAME]", txtName.Text), MsgBoxType.Failure);
                }
                else
                {
                    Global.MsgBox(ParentForm,
                        Global.GetString("SQLSERVER_WINCONFAIL").Replace("[SQLSERVERNAME]", txtHostSQLName.Text), MsgBoxType.Failure);
                }
            }
            string[] whichLicenses = { "SERVER", "MOSS", "WEBDESIGNER", "MOSS2010", "WEBDESIGNER2010", "MOSS2013", "WORKSPACE", "REPORTS" };
            if (Config.GetVariable("[LICENSETYPE]") == "SUBSCRIPTION" && Global.AnyComponentPresent(whichLicenses))
            {
                if (Licensing.ValidNumberOfSubscriptionLicenses(Global.SubscriptionLicenseLimit, Global.LicenseFolderPath, Global.sProductType, Config.GetVariable("[HOSTSERVERCONNECTIONSTRING]")) == false)
                {
                    Global.MsgBox(ParentForm, Global.GetString("LIC_SUBSCRIPTION_INVALID_CAPTION"), Global.GetString("LIC_SUBSCRIPTION_INVALID"), MessageBoxButtons.OK);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Verify that none of the database on the selected SQL instance is in an invalid state that is due to
        /// CALRELIO belbera 4.10100.1420 upgrade
        /// </summary>
        /// <returns></returns>
        public bool ValidateIntermVersion()
        {
            SC_Trace.Write("Validate interm version");

            var invalidDatabases = new List<string>();
            foreach (var dbConfig in Global.ProductConfig.DataModel.DataStructures[Global.ProductConfig.DataStructureType].Databases)
            {
                var dbMainConnectionString = Config.GetVariable(dbConfig.MainConnection.ConnectionStringToken);
                var databaseVersion = DatabaseFunctions.GetDbVersion(dbMainConnectionString, "VERSION");
                if (databaseVersion != null && databaseVersion.ToString().Equals("4.10100.1420.0"))
                {
                    var databaseName = Config.GetVariable(dbConfig.MainConnection.DbNameToken);
                    SC_Trace.Write("Database in invalid state found: {0}", databaseName);
                    invalidDatabases.Add(databaseName);
                }
            }

            if (Global.ProductConfig.EnforceDbVersionNode && invalidDatabases.Count > 0)
            {
                Global.MsgBox(ParentForm, string.Format(Global.GetString("INVALIDDBVERSIONDETECTED"), "4.10100.1420.0"));
                return false;
            }

            SC_Trace.Write("Db state valid, EnforceDbVersionNode ={0}", Global.ProductConfig.EnforceDbVersionNode);
            return true;
        }

        /// <summary>
        /// Returns true if the user is only doing studio or visio stuff.
        /// </summary>
        /// <returns></returns>
        private bool IsStudioOrVisioOnly()
        {
            if (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.StudioOnly)
            {
                return true;
            }
            if (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.Upgrade)
            {
                foreach (SC_Component Cmpnt in Global.ProductConfig.Components)
                {
                    if (AinB(SetupTypes.Server, Cmpnt.SetupType))
                    {
                        if (!AinB(SetupTypes.Client, Cmpnt.SetupType))
                        {
                            if (Cmpnt.ComponentSelected)
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            foreach (SC_Component Cmpnt in Global.ProductConfig.Components)
            {
                if (AinB(SetupTypes.Server, Cmpnt.SetupType))
                {
                    if (!AinB(SetupTypes.Client, Cmpnt.SetupType))
                    {
                        if (Cmpnt.ComponentInstalled)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        private void ConfigDbPanelLoad(object sender, EventArgs e)
        {
            LocalizePanel();

            txtName.Text = Global.sSQLUser;

            if (String.IsNullOrEmpty(txtHostSQLName.Text))
            {
                txtHostSQLName.Text = Dns.GetHostName();
            }

            var dbconnection = DatabaseFunctions.GetDBConnectionInfo(Config.GetVariable("[HOSTSERVERCONNECTIONSTRING]"));
            Global.bWinAuth = dbconnection.WinAuth;
            if (dbconnection.WinAuth)
            {
                rbWIN.Checked = true;
                GrpUser(false);
            }
            else
            {
                rbSQL.Checked = true;
                txtName.Text = dbconnection.Username;
                txtPass.Text = dbconnection.Password;
                GrpUser(true);
            }
        }

        public override void ActivatePanel()
        {
            base.ActivatePanel();

            UpdateVariablesWithInstalled();

            txtDBname.Text = Config.GetVariable("[HOSTSERVERDBNAME]");
            txtHostSQLName.Text = Config.GetVariable("[HOSTSERVERDBSQLSERVER]");
            if (!AreServerComponents() && Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.Upgrade)
            {
                lblSQL.Visible = false;
                lblHS.Visible = false;
            }
            else
            {
                lblSQL.Visible = true;
                lblHS.Visible = true;
            }

            AcceptSkipPanel = false;
            ContinueIfAuto("DB Panel");
        }

        /// <summary>
        /// Updates the database variables with values from a previously CALRELIO belbera installation
        /// if there are no values or the database isn't found.
        /// Note: It will also look for the .config file in default install location
        /// </summary>
        private static void UpdateVariablesWithInstalled()
        {
            SC_Trace.WriteIndent("Start UpdateVariablesWithInstalled");
            var hostSQLcs = Config.GetVariable("[HOSTSERVERCONNECTIONSTRING]");
            SC_Trace.Write("Current connection: {0}", HidePassword(hostSQLcs));

            if (DBQuery.RunQuery(Install.SQL.DBSnippets.GetPearlDatabseVersion, hostSQLcs, true).Empty)
            {
                hostSQLcs = Install.Windows.DefaultFolderPaths.GetInstalledConnectionStr(Install.Windows.DefaultFolderPaths.InstallDir);
                if (!DBQuery.RunQuery(Install.SQL.DBSnippets.GetPearlDatabseVersion, hostSQLcs, true).Empty)
                {
                    //There is a CALRELIO belbera installed, update variables
                    Config.SetVariable("[HOSTSERVERCONNECTIONSTRING]", hostSQLcs);
                    Config.SetVariable("[HOSTSERVERDBNAME]", Config.GetVariableFromDb("[HOSTSERVERDBNAME]"));
                    Config.SetVariable("[HOSTSERVERDBSQLSERVER]", Config.GetVariableFromDb("[HOSTSERVERDBSQLSERVER]"));
                }
                else
                {
                    SC_Trace.Write("Unable to get connection from installed.");
                }
            }
            else
            {
                SC_Trace.Write("Current connection valid, skip.");
            }
            SC_Trace.WriteIndent("End UpdateVariablesWithInstalled");
        }

        public override bool FinishPanel()
        {
            if (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.FarmConfig)
            {
                if (string.Equals(Config.GetVariableFromDb("[ISNLB]"), "false", StringComparison.OrdinalIgnoreCase) || !Config.GetBoolVariable("[ISNLB]"))
                {
                    Global.MsgBox(ParentForm, Global.GetString("FARM_CONFIGURE_NOT_ALOWED"));
                    return false;
                }
            }
            Global.sSqlServer = txtHostSQLName.Text;
            // At a minimum we need to validate some of the settings before using them
            if (!ValidateDialog())
            {
                if (Global.ScenarioHandler.AppArgs != null && Global.ScenarioHandler.AppArgs.Command == CommandSwitch.GenerateSilentXML)
                {
                    SetSilentNoDbProperties();
                    return true;
                }
                return false;
            }

            if (AcceptSkipPanel)
            {
                return true;
            }

            _connection = GetDBConnectionString();
            
            if (!Database.CheckRoleExcludes(_connection, ParentForm))
            {
                return false;
            }

            if (Global.ProductConfig.BelberaLicense && !Global.IsDBVersionAllowed(_connection))
            {
                Global.MsgBox(null, Global.GetString("BP_RC_UPGRADE_HEADER"), Global.GetString("BP_RC_WRONG_UPGRADE"), MessageBoxButtons.OK);
                return false;
            }

            SC_Trace.Write("Connection string: {0}", HidePassword(_connection));
            Global.bDBInfoChanged = _connection != Global.ProductConfig.DataModel.DataStructures[Global.ProductConfig.DataStructureType].ConnectionString;
            SC_Trace.Write("DB info changed: {0}", Global.bDBInfoChanged);

            if (Global.ProductConfig.InstallType != SC_Product.INSTALLTYPE.AddLicense)
            {
                if (DatabaseFunctions.IsHostServerDatabase(_connection))
                {
                    if (CheckInstallRunning(_connection))
                    {
                        return false;
                    };
                    Config.SetVariable("[HOSTSERVERDBNAME]", txtDBname.Text);
                    Global.bUpdatesilentXmlDictionary = false;
                    Global.ProductConfig.DataStructureType = Config.GetDataStructure(_connection);
                    SC_Trace.Write("Loaded DB structure from database: {0}", Global.ProductConfig.DataStructureType);
                    Config.GetVarsFromDb(_connection, true);

                    // Loop through the other db's and change the connection to point to the same server               
                    var invalidDbString = string.Empty;
                    var databaseFunctions = new DatabaseFunctions();
                    if (Global.bDBInfoChanged)
                    {
                        SC_Trace.Write("DB Info changed, updating connection strings to point to new database.");
                        foreach (ProductConfig.CfgDatabaseInfo cfgDatabaseInfo in Global.ProductConfig.DataModel.DataStructures[Global.ProductConfig.DataStructureType].Databases)
                        {
                            var currentDbConnection = Config.GetVariable(cfgDatabaseInfo.MainConnection.DbNameToken);
                            var cnstr = GetDBConnectionString(currentDbConnection);
                            Config.SetVariable(cfgDatabaseInfo.MainConnection.ConnectionStringToken, cnstr);
                            if (databaseFunctions.TestDBConnection(currentDbConnection, cnstr))
                            {
                                Config.SetVariable(cfgDatabaseInfo.MainConnection.ServerToken, txtHostSQLName.Text);
                                Config.SetVariable(cfgDatabaseInfo.MainConnection.ConnectionStringToken, cnstr);
                            }
                            else
                            {
                                Config.SetVariable(cfgDatabaseInfo.MainConnection.ServerToken, txtHostSQLName.Text);
                                Config.SetVariable(cfgDatabaseInfo.MainConnection.ConnectionStringToken, cnstr);
                                if (!string.IsNullOrEmpty(cfgDatabaseInfo.AltGuid))
                                {
                                    invalidDbString = invalidDbString + "-" + currentDbConnection + "\n";
                                }
                            }
                        }
                    }

                    if (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.FarmConfig)
                    {
                        if (Global.AnyComponentPresent(new[] { "SERVER" }) && !Config.GetBoolVariable("[USESQLENCRYPTION]"))
                        {
                            // In case we are doing a farmconfig and no certificates are configured, we need to make sure that the selected certificate can be found and can be used (is not out of date etc)
                            var certificate = Certificates.FindCertificate(Config.GetVariable("[AZURE_THUMBPRINT]"), StoreLocation.LocalMachine);
                            if (certificate == null)
                            {
                                Global.MsgBox(ParentForm, "Encryption certificate not found", "Could not find certificate for encryption, ensure the certificate selected on the first node is present in the Local Machine\\Personal store on this server.", MessageBoxButtons.OK);
                                return false;
                            }

                            string stateReason;
                            if (!Certificates.IsValidEncryptionCert(certificate, out stateReason))
                            {
                                Global.MsgBox(ParentForm, "Current encryption certificate is not valid for encryption: " + stateReason, MsgBoxType.Failure);
                                return false;
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(invalidDbString))
                    {
                        if (Global.MsgBox(ParentForm, "Databases not found", string.Format("The following databases could not be reached on the server {0}: \n\n{1}\n\nDo you wish to continue and create these databases?", txtHostSQLName.Text, invalidDbString), MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            return true;
                        }
                        return false;
                    }
                    // update our variables with the correct variables
                    Config.GetDbListEx();
                    Global.syncDbs();
                    Global.bUpdatesilentXmlDictionary = true;
                }
                else if (Global.ScenarioHandler.AppArgs == null || Global.ScenarioHandler.AppArgs.Command != CommandSwitch.GenerateSilentXML)
                {
                    Global.MsgBox(ParentForm, Global.GetString("SQLSERVER_TYPE_TESTFAIL"), MsgBoxType.Failure);
                    return false;
                }
            }
            Global.sSQLUser = txtName.Text;

            // If I get here then I can set my variables.  This allows me to accurately determine what I can really use.
            Config.SetVariable("[HOSTSERVERCONNECTIONSTRING]", _connection);
            Config.SetVariable("[HOSTSERVERDBNAME]", txtDBname.Text);

            SourceCodeLog.LogMsg(ToString(), "Host Server database found");
            string machinekey = Config.GetVariable("[MACHINEKEY]");

            if (Global.bServerFarm && Global.ProductConfig.GetComponent("SERVER").ComponentSelected)
            {
                Config.SetVariable("[HOSTSERVERNAME]", Environment.MachineName);
                Config.SetVariable("[HOSTSERVERFQDN]", string.Format("{0}.{1}", Environment.MachineName,
                                                                     Config.GetVariable("[FQDN]")));
                Config.SetVariable("[MACHINEKEY]", machinekey);
            }

            string server = Config.GetVariable("[HOSTSERVERNAME]");

            //Only change the license type if it is not already set
            if (!Global.ProductConfig.LicenseType.Equals(Helper.GetStringValue(LicenseType.Foundation)) &&
                !Global.ProductConfig.LicenseType.Equals(Helper.GetStringValue(LicenseType.HostServerInstall)) &&
                !Global.ProductConfig.LicenseType.Equals(Helper.GetStringValue(LicenseType.Upgrade)))
            {
                Global.SetLicenseType(Config.GetVariable("[LICENSETYPE]"));

                if (!Config.GetVariable("[LICENSETYPE]").Equals("ENTERPRISE") && !Global.sProductType.Replace(" ", "").Equals("K2BELBERA", StringComparison.OrdinalIgnoreCase)
                    && !Global.bLicenseUpdate && !Global.liccenseType.Equals(Global.LICENSETYPE.Partner)
                    && !Global.ProductConfig.GetComponent("SERVER").ComponentInstalled)
                {
                    foreach (SC_Component cmpnt in Global.ProductConfig.Components)
                    {
                        if (cmpnt.ComponentSelected)
                        {
                            if (cmpnt.ComponentCategory.Equals(1))
                            {
                                SourceCodeLog.LogMsg(ToString(), Global.GetString("LIC_WRONGTYPEE"));
                                Global.MsgBox(ParentForm, Global.GetString("LIC_WRONGTYPEE"), MsgBoxType.Failure);
                                return false;
                            }
                        }
                    }
                }
            }


            if (Global.ProductConfig.GetComponent("SERVER").ComponentInstalled)
            {
                Config.SetVariable("[HOSTSERVERNAME]", server);
            }

            var serverCmpnt = Global.ProductConfig.GetComponent("SERVER");
            var workspaceCmpnt = Global.ProductConfig.GetComponent("WORKSPACE") ?? Global.ProductConfig.GetComponent("RWS");

            // WS can be intalled on its own, but the user may or may not have access to k2server db.
            var k2ServerStr = "Initial Catalog=" + txtDBname.Text;

            // First check that the selected user has the correct permissions on the server we try to install k2.
            // The permission should either be dbcreator or securityadmin. Otherwise we want to fail with the correct message.
            if ((!serverCmpnt.ComponentInstalled && serverCmpnt.ComponentSelected) ||
                (!workspaceCmpnt.ComponentInstalled && workspaceCmpnt.ComponentSelected))
            {
                if (!DatabaseFunctions.TestServerPermissions(_connection.Replace(k2ServerStr, "Initial Catalog=master"), "securityadmin"))
                {
                    Global.MsgBox(ParentForm, Global.GetString("SQLSERVER_SECURITY_TESTFAIL") + ": " + Global.GetString("SECURITY_ADMIN_ERROR"), MsgBoxType.Failure);
                    return false;
                }
            }
            
            if ((!serverCmpnt.ComponentInstalled && serverCmpnt.ComponentSelected) ||
                (!workspaceCmpnt.ComponentInstalled && workspaceCmpnt.ComponentSelected))
            {
                if (!DatabaseFunctions.TestServerPermissions(_connection.Replace(k2ServerStr, "Initial Catalog=master"), "dbcreator"))
                {
                    Global.MsgBox(ParentForm, Global.GetString("SQLSERVER_CREATOR_TESTFAIL") + ": " + Global.GetString("DATABASE_CREATOR_ERROR"), MsgBoxType.Failure);
                    return false;
                }
            }

            // otherwise it is taken care of by the ValidateDialog()
            Global.sHostServerDbConnectionString = _connection;
            Config.SetVariable("[HOSTSERVERDBSQLSERVER]", txtHostSQLName.Text);
            if (Config.GetVariable("[ISNLB]").ToLower() == "false" || string.IsNullOrEmpty(Config.GetVariable("[ISNLB]")))
            {
                Config.SetVariable("[LBHOSTSERVERNAME]", Config.GetVariable("[HOSTSERVERNAME]")); // my host server will be the server we are installing on.
            }
            if (string.IsNullOrEmpty(Config.GetVariable("[LBHOSTSERVERNAME]")))//If the environment variable is set, use it
            {
                Config.SetVariable("[LBHOSTSERVERNAME]", Config.GetVariable("[HOSTSERVERNAME]"));
            }
            Global.sDbConnectionString = _connection;
            // set globals two ways because we now have the ability for the user to specify the host server
            if (string.IsNullOrEmpty(Config.GetVariable("[LBHOSTSERVERNAME]").Trim()))
            {
                Global.sHostServer = Config.GetVariable("[HOSTSERVERNAME]");
                Config.SetVariable("[LBHOSTSERVERNAME]", Global.sHostServer);
            }
            if (string.IsNullOrEmpty(Config.GetVariable("[K2HOSTCONNECTIONSTRING]")))
            {
                Config.SetVariable("[K2HOSTCONNECTIONSTRING]", Config.ReplaceVars("Integrated=True;IsPrimaryLogin=True;Authenticate=True;EncryptedPassword=False;Host=[LBHOSTSERVERNAME];Port=[HOSTSERVERPORT]"));
                Config.SetVariable("[K2WFCONNECTIONSTRING]", Config.ReplaceVars("Integrated=True;IsPrimaryLogin=True;Authenticate=True;EncryptedPassword=False;Host=[LBHOSTSERVERNAME];Port=[WORKFLOWSERVERPORT]"));
            }

            if (Config.GetVariable("[ISNLB]").Equals("true", StringComparison.OrdinalIgnoreCase))
            {
                Config.SetVariable("[LBHOSTSERVERFQDN]", Config.GetVariable("[LBHOSTSERVERNAME]"));
            }
            else
            {
                Config.SetVariable("[LBHOSTSERVERFQDN]", Config.GetVariable("[HOSTSERVERNAME]") + "." + Config.GetVariable("[FQDN]"));
            }
            Global.bWinAuth = rbWIN.Checked;
            SC_Trace.Write("Web, Selected: {0} Installed: {1}", Global.ProductConfig.GetComponent("WEB_SF").ComponentSelected, Global.ProductConfig.GetComponent("WEB_SF").ComponentInstalled);
            var web = Global.ProductConfig.GetComponent("WEB_SF");
            var runtime = Global.ProductConfig.GetComponent("RUNTIME_SF");
            var client = Global.ProductConfig.GetComponent("CLIENT_SF");
            var sharepoint = Global.ProductConfig.GetComponent("SHAREPOINT_SF");
            // If they have selected to install client then check for web address. This is needed because without this the condition
            // "Designer present but Sharepoint features not present" is never caught here.
            if (!web.ComponentSelected && !web.ComponentInstalled && !runtime.ComponentSelected && !runtime.ComponentInstalled)
            {
                SC_Trace.Write("SP, Selected: {0} Installed: {1}", sharepoint.ComponentSelected, sharepoint.ComponentInstalled);
                SC_Trace.Write("Client, Selected: {0} Installed: {1}", client.ComponentSelected, client.ComponentInstalled);
                if ((client.ComponentSelected && !client.ComponentInstalled) || (sharepoint.ComponentSelected && !sharepoint.ComponentInstalled))
                {
                    SC_Trace.Write("Designer: {0}", Config.GetVariable("[SF_WEBSERVER]"));
                    SC_Trace.Write("Runtime: {0}", Config.GetVariable("[RUNTIME_WEBSERVER]"));
                    if (string.IsNullOrEmpty(Config.GetVariable("[SF_WEBSERVER]")) && string.IsNullOrEmpty(Config.GetVariable("[RUNTIME_WEBSERVER]")))
                    {
                        var message = Global.GetString("SF_SITE_URL_NOT_FOUND") + "\n\n";
                        if (client.ComponentSelected)
                        {
                            message += "\t" + client.Name + "\n";
                        }
                        if (sharepoint.ComponentSelected)
                        {
                            message += "\t" + sharepoint.Name ;
                        }
                        Global.MsgBox(ParentForm, message, MsgBoxType.Failure);
                        return false;
                    }
                }
            }

            // Check that there is a valid claims issuer present
            if (web.ComponentPresent || runtime.ComponentPresent)
            {
                if (Global.ScenarioHandler.AppArgs == null || 
                   (Global.ScenarioHandler.AppArgs != null && Global.ScenarioHandler.AppArgs.Command != CommandSwitch.GenerateSilentXML))
                {
                    var sqlExecuter = new SourceCode.Install.Common.SQLExecuter();
                    try
                    {
                        var issuers = sqlExecuter.ExecuteSQLScriptWithOutput("SELECT Name FROM [Identity].[ClaimIssuer]", Config.GetVariable("[HOSTSERVERCONNECTIONSTRING]"), "Name");
                        if (string.IsNullOrEmpty(issuers))
                        {
                            Global.MsgBox(ParentForm, "No valid claims issuers found. Ensure that CALRELIO Workspace 4.6.7 or higher is installed in the CALRELIO environment.");
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        SC_Trace.Write("Exception while checking issuers: {0}", ex.ToString());
                        Global.MsgBox(ParentForm, "No valid claims issuers found. Ensure that CALRELIO Workspace 4.6.7 or higher is installed in the CALRELIO environment.");
                        return false;
                    }
                }
                else
                {
                    SC_Trace.Write("Silent xml generation selected, skip check for workspace issuer");
                }
            }


            if (Global.ProductConfig.GetComponent("SERVER").ComponentPresent && Config.GetVariable("[CRMVERSION]") == "CRM 2011" && !Global.Net4)
            {
                Global.MsgBox(ParentForm, "CRM 2011 has been detected in the environment.  CRM 2011 integration requires the CALRELIO server to run in Microsoft .NET Framework 4.0 mode but this server does not support it. Upgrade the Microsoft .NET Framework version to at least 4.0 to continue.");
                return false;
            }
            return true;
        }

        private static string HidePassword(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                return connectionString;
            }
            try
            {
                var builder = new SqlConnectionStringBuilder(connectionString);
                if (!string.IsNullOrEmpty(builder.Password))
                {
                    builder.Password = "****";
                }
                return builder.ConnectionString;
            }
            catch (Exception)
            {
                return "(not shown)";
            }
        }

        private string GetDBConnectionString(string dbName = "")
        {
            if (!rbSQL.Checked)
            {
                return DatabaseFunctions.GenerateConnectionString(txtHostSQLName.Text, dbName == string.Empty ? txtDBname.Text : dbName);
            }
            return DatabaseFunctions.GenerateConnectionString(txtHostSQLName.Text, dbName == string.Empty ? txtDBname.Text : dbName, txtName.Text, txtPass.Text);
        }

        private string GetSQLServerConnectionString()
        {
            if (!rbSQL.Checked)
            {
                return DatabaseFunctions.GenerateConnectionString(txtHostSQLName.Text);
            }
            return DatabaseFunctions.GenerateConnectionString(txtHostSQLName.Text, txtName.Text, txtPass.Text);
        }

        private bool CheckEnteredInformationForAzure(out string errorMessage, ref ProductConfig.StructureType detectedDatabaseStructure)
        {
            var validationErrorMessage = string.Empty;
            if (!ValidateDialog(out validationErrorMessage))
            {
                errorMessage = validationErrorMessage;
                return false;
            }
            if (DatabaseFunctions.IsAzure(GetDBConnectionString(), false))
            {
                detectedDatabaseStructure = ProductConfig.StructureType.Azure;
            } 
            else if (DatabaseFunctions.TestConnection(GetSQLServerConnectionString()))
            {
                detectedDatabaseStructure = ProductConfig.StructureType.Azure;
            }
            errorMessage = string.Empty;
            return true;
        }

        private bool ValidateDialog(out string errorMessage)
        {
            if (String.IsNullOrEmpty(txtDBname.Text.Trim()))
            {
                errorMessage = Global.GetString("SQLSERVER_EMPTY_DATABASE_NAME");
                txtDBname.Focus();
                return false;
            }

            if (txtDBname.Text.Length > 128)
            {
                errorMessage = Global.GetString("SQLSERVER_INVALIDLENGTH");
                txtDBname.Focus();
                return false;
            }
            if (String.Equals(txtDBname.Text, "master", StringComparison.OrdinalIgnoreCase))
            {
                errorMessage = Global.GetString("SQLSERVER_INVALIDMASTER");
                txtDBname.Focus();
                return false;
            }

            if (HasInvalidChars(txtDBname.Text))
            {
                errorMessage = Global.GetString("SQLSERVER_INVALIDCHAR");
                txtDBname.Focus();
                return false;
            }

            if (rbSQL.Checked)
            {
                if (String.IsNullOrEmpty(txtName.Text.Trim()))
                {
                    errorMessage = Global.GetString("SQLSERVER_SQLCONFAIL").Replace("[SQLSERVERNAME]", txtHostSQLName.Text).Replace("[USERNAME]", txtName.Text);
                    txtName.Focus();
                    return false;
                }
                if (String.IsNullOrEmpty(txtPass.Text.Trim()))
                {
                    errorMessage = Global.GetString("SQLSERVER_SQLCONFAIL").Replace("[SQLSERVERNAME]", txtHostSQLName.Text).Replace("[USERNAME]", txtName.Text);
                    txtPass.Focus();
                    return false;
                }
            }
            errorMessage = string.Empty;
            return true;
        }

        private bool HasInvalidChars(string str)
        {
            string[] chars = { "\"", ";", @"\", "/", ":", "*", "?", "<", ">", "|", "&", "'", "=", "," };
            for (int i = 0; i < chars.Length; i++)
            {
                if (str.Contains(chars[i]))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if install is busy in two steps.
        /// 1. Check if the timestamp variable is recent.
        /// 2. Check if there is install in progress on other machines.
        /// </summary>
        /// <returns>True if a distributed install is locking the installation.</returns>
        private bool CheckInstallRunning(string connectionString)
        {
            SC_Trace.WriteIndent("Start CheckInstallRunning");
            bool isInstallBusy = false;

            if (!Global.ProductConfig.IgnoreDistributedLocks)
            {
                //Components to be checked
                Dictionary<string, string> componentVariables = new Dictionary<string, string>();
                componentVariables.Add("SERVER", "[SERVER_BUSY]");
                componentVariables.Add("WORKSPACE", "[WORKSPACE_BUSY]");

                string busyInfo = String.Empty;

                foreach (KeyValuePair<string, string> item in componentVariables)
                {
                    string info = String.Empty;
                    if (ComponentBusy(item.Key, item.Value, connectionString, out info))
                    {
                        SC_Trace.Write("Add {0} to busy list", item.Key);
                       
                        string[] args = info.Split('|');
                        SC_Trace.Write(info);
                        busyInfo += "\n\t" + Global.ProductConfig.GetComponent(item.Key).Name + " on machine: " + args[0] + "\n";
                    }
                }

                if (!String.IsNullOrEmpty(busyInfo))
                {
                    busyInfo = Global.GetString("INSTALL_BUSY") + busyInfo;
                    Global.MsgBox(ParentForm, "Distributed install in progress", busyInfo);
                    isInstallBusy = true;
                }
            }
            else
            {
                SC_Trace.Write("Distributed install locks set to ignore");
            }

            SC_Trace.WriteUnindent("End CheckInstallRunning, result: {0}", isInstallBusy);
            return isInstallBusy;
        }

        private bool ComponentBusy(string componentName, string busyVariable, string connectionString, out string busyInfo)
        {
            busyInfo = string.Empty;
            SC_Trace.Write("Check component busy: {0}", componentName);
            if (Global.AnyComponentPresent(new[] { componentName }))
            {
                return Configuration.Authoring.Common.ComponentBusy(busyVariable, connectionString, out busyInfo);
            }
            SC_Trace.Write("Component: {0} not present, skip busy check", componentName);
            return false;
        }

        private void SetSilentNoDbProperties()
        {
            var connectionStringPattern = "Data Source={0};Initial Catalog={1};integrated security=sspi;Pooling=True";
            if (rbSQL.Checked)
            {
                connectionStringPattern = "Data Source={0};Initial Catalog={1};uid={2};pwd={3};Pooling=True";
            }
            var connectionString = string.Format(connectionStringPattern, txtHostSQLName.Text, txtDBname.Text, txtName.Text, txtPass.Text);
            Config.SetVariable("[HOSTSERVERCONNECTIONSTRING]", connectionString);
            Config.SetVariable("[HOSTSERVERDBNAME]", txtDBname.Text);

            SourceCodeLog.LogMsg(ToString(), "Host Server database found");
            string machinekey = Config.GetVariable("[MACHINEKEY]");

            if (Global.bServerFarm && Global.ProductConfig.GetComponent("SERVER").ComponentPresent)
            {
                Config.SetVariable("[HOSTSERVERNAME]", Environment.MachineName);
                Config.SetVariable("[HOSTSERVERFQDN]", string.Format("{0}.{1}", Environment.MachineName,
                                                                     Config.GetVariable("[FQDN]")));
                Config.SetVariable("[MACHINEKEY]", machinekey);
            }

            // otherwise it is taken care of by the ValidateDialog()
            if (Global.ProductConfig.GetComponent("SERVER").ComponentPresent)
            {
                Global.sHostServerDbConnectionString = _connection;
                Config.SetVariable("[HOSTSERVERDBSQLSERVER]", txtHostSQLName.Text);
                if (Config.GetVariable("[ISNLB]").ToLower() == "false" || string.IsNullOrEmpty(Config.GetVariable("[ISNLB]")))
                {
                    Config.SetVariable("[LBHOSTSERVERNAME]", Config.GetVariable("[HOSTSERVERNAME]")); // my host server will be the server we are installing on.
                }
                if (string.IsNullOrEmpty(Config.GetVariable("[LBHOSTSERVERNAME]")))//If the environment variable is set, use it
                {
                    Config.SetVariable("[LBHOSTSERVERNAME]", Config.GetVariable("[HOSTSERVERNAME]"));
                }
                Global.sDbConnectionString = _connection;
                // set globals two ways because we now have the ability for the user to specify the host server
                if (string.IsNullOrEmpty(Config.GetVariable("[LBHOSTSERVERNAME]").Trim()))
                {
                    Global.sHostServer = Config.GetVariable("[HOSTSERVERNAME]");
                    Config.SetVariable("[LBHOSTSERVERNAME]", Global.sHostServer);
                }
                if (string.IsNullOrEmpty(Config.GetVariable("[K2HOSTCONNECTIONSTRING]")))
                {
                    Config.SetVariable("[K2HOSTCONNECTIONSTRING]", Config.ReplaceVars("Integrated=True;IsPrimaryLogin=True;Authenticate=True;EncryptedPassword=False;Host=[LBHOSTSERVERNAME];Port=[HOSTSERVERPORT]"));
                    Config.SetVariable("[K2WFCONNECTIONSTRING]", Config.ReplaceVars("Integrated=True;IsPrimaryLogin=True;Authenticate=True;EncryptedPassword=False;Host=[LBHOSTSERVERNAME];Port=[WORKFLOWSERVERPORT]"));
                }

                if (Config.GetVariable("[ISNLB]").Equals("true", StringComparison.OrdinalIgnoreCase))
                {
                    Config.SetVariable("[LBHOSTSERVERFQDN]", Config.GetVariable("[LBHOSTSERVERNAME]"));
                }
                else
                {
                    Config.SetVariable("[LBHOSTSERVERFQDN]", Config.GetVariable("[HOSTSERVERNAME]") + "." + Config.GetVariable("[FQDN]"));
                }
            }
        }

        /// <summary>
        /// Check if all bits in a is set in b. 
        /// </summary>
        /// <param name="a">Value a</param>
        /// <param name="b">Value b</param>
        /// <returns>True if all bits in a is set in b</returns>
        private bool AinB(SetupTypes a, SetupTypes b)
        {
            // Not same type -> false
            if (!a.GetType().Equals(b.GetType()))
            {
                return false;
            }

            // if a & b is equal to a
            return (a & b) == a;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigDbPanel));
            this.txtPass = new System.Windows.Forms.TextBox();
            this.rbSQL = new System.Windows.Forms.RadioButton();
            this.lblPass = new System.Windows.Forms.Label();
            this.txtName = new System.Windows.Forms.TextBox();
            this.lblName = new System.Windows.Forms.Label();
            this.rbWIN = new System.Windows.Forms.RadioButton();
            this.lblDBname = new System.Windows.Forms.Label();
            this.txtDBname = new System.Windows.Forms.TextBox();
            this.lblHostSQLName = new System.Windows.Forms.Label();
            this.txtHostSQLName = new System.Windows.Forms.TextBox();
            this.lblHS = new System.Windows.Forms.Label();
            this.lblSQL = new System.Windows.Forms.Label();
            this.lblap = new System.Windows.Forms.Label();
            this.lblau = new System.Windows.Forms.Label();
            this.btnTest = new SC_Button.SC_Button();
            this.lblExample = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblHeading
            // 
            this.lblHeading.Font = new System.Drawing.Font("Verdana", 12F);
            this.lblHeading.Location = new System.Drawing.Point(21, 24);
            // 
            // lblInfo
            // 
            this.lblInfo.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblInfo.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            this.lblInfo.Location = new System.Drawing.Point(22, 318);
            this.lblInfo.MaximumSize = new System.Drawing.Size(0, 0);
            this.lblInfo.MinimumSize = new System.Drawing.Size(0, 0);
            this.lblInfo.Size = new System.Drawing.Size(510, 51);
            // 
            // txtPass
            // 
            this.txtPass.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtPass.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtPass.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            this.txtPass.Location = new System.Drawing.Point(190, 233);
            this.txtPass.Name = "txtPass";
            this.txtPass.PasswordChar = '●';
            this.txtPass.Size = new System.Drawing.Size(333, 22);
            this.txtPass.TabIndex = 6;
            // 
            // rbSQL
            // 
            this.rbSQL.AutoSize = true;
            this.rbSQL.BackColor = System.Drawing.Color.Transparent;
            this.rbSQL.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.rbSQL.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbSQL.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            this.rbSQL.Location = new System.Drawing.Point(25, 176);
            this.rbSQL.Name = "rbSQL";
            this.rbSQL.Size = new System.Drawing.Size(144, 18);
            this.rbSQL.TabIndex = 4;
            this.rbSQL.Text = "SQL Authentication";
            this.rbSQL.UseVisualStyleBackColor = false;
            this.rbSQL.CheckedChanged += new System.EventHandler(this.RbSQLCheckedChanged);
            // 
            // lblPass
            // 
            this.lblPass.AutoSize = true;
            this.lblPass.BackColor = System.Drawing.Color.Transparent;
            this.lblPass.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPass.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            this.lblPass.Location = new System.Drawing.Point(22, 235);
            this.lblPass.Name = "lblPass";
            this.lblPass.Size = new System.Drawing.Size(69, 14);
            this.lblPass.TabIndex = 38;
            this.lblPass.Text = "Password";
            // 
            // txtName
            // 
            this.txtName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtName.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtName.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            this.txtName.Location = new System.Drawing.Point(190, 201);
            this.txtName.Name = "txtName";
            this.txtName.Size = new System.Drawing.Size(333, 22);
            this.txtName.TabIndex = 5;
            // 
            // lblName
            // 
            this.lblName.AutoSize = true;
            this.lblName.BackColor = System.Drawing.Color.Transparent;
            this.lblName.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblName.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            this.lblName.Location = new System.Drawing.Point(22, 203);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(43, 14);
            this.lblName.TabIndex = 37;
            this.lblName.Text = "Name";
            // 
            // rbWIN
            // 
            this.rbWIN.AutoSize = true;
            this.rbWIN.BackColor = System.Drawing.Color.Transparent;
            this.rbWIN.Checked = true;
            this.rbWIN.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.rbWIN.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbWIN.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            this.rbWIN.Location = new System.Drawing.Point(25, 151);
            this.rbWIN.Name = "rbWIN";
            this.rbWIN.Size = new System.Drawing.Size(177, 18);
            this.rbWIN.TabIndex = 3;
            this.rbWIN.TabStop = true;
            this.rbWIN.Text = "Windows Authentication";
            this.rbWIN.UseVisualStyleBackColor = false;
            this.rbWIN.CheckedChanged += new System.EventHandler(this.RbWinCheckedChanged);
            // 
            // lblDBname
            // 
            this.lblDBname.AutoSize = true;
            this.lblDBname.BackColor = System.Drawing.Color.Transparent;
            this.lblDBname.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDBname.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            this.lblDBname.Location = new System.Drawing.Point(22, 108);
            this.lblDBname.Name = "lblDBname";
            this.lblDBname.Size = new System.Drawing.Size(108, 14);
            this.lblDBname.TabIndex = 35;
            this.lblDBname.Text = "Database Name";
            // 
            // txtDBname
            // 
            this.txtDBname.BackColor = System.Drawing.Color.White;
            this.txtDBname.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtDBname.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtDBname.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            this.txtDBname.Location = new System.Drawing.Point(190, 106);
            this.txtDBname.Name = "txtDBname";
            this.txtDBname.Size = new System.Drawing.Size(333, 22);
            this.txtDBname.TabIndex = 2;
            // 
            // lblHostSQLName
            // 
            this.lblHostSQLName.AutoSize = true;
            this.lblHostSQLName.BackColor = System.Drawing.Color.Transparent;
            this.lblHostSQLName.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblHostSQLName.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            this.lblHostSQLName.Location = new System.Drawing.Point(22, 62);
            this.lblHostSQLName.Name = "lblHostSQLName";
            this.lblHostSQLName.Size = new System.Drawing.Size(77, 14);
            this.lblHostSQLName.TabIndex = 32;
            this.lblHostSQLName.Text = "SQL Server";
            // 
            // txtHostSQLName
            // 
            this.txtHostSQLName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtHostSQLName.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtHostSQLName.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            this.txtHostSQLName.Location = new System.Drawing.Point(190, 60);
            this.txtHostSQLName.Name = "txtHostSQLName";
            this.txtHostSQLName.Size = new System.Drawing.Size(260, 22);
            this.txtHostSQLName.TabIndex = 1;
            // 
            // lblHS
            // 
            this.lblHS.AutoSize = true;
            this.lblHS.BackColor = System.Drawing.Color.Firebrick;
            this.lblHS.Location = new System.Drawing.Point(186, 106);
            this.lblHS.MaximumSize = new System.Drawing.Size(3, 22);
            this.lblHS.MinimumSize = new System.Drawing.Size(3, 22);
            this.lblHS.Name = "lblHS";
            this.lblHS.Size = new System.Drawing.Size(3, 22);
            this.lblHS.TabIndex = 65;
            // 
            // lblSQL
            // 
            this.lblSQL.AutoSize = true;
            this.lblSQL.BackColor = System.Drawing.Color.Firebrick;
            this.lblSQL.Location = new System.Drawing.Point(186, 60);
            this.lblSQL.MaximumSize = new System.Drawing.Size(3, 22);
            this.lblSQL.MinimumSize = new System.Drawing.Size(3, 22);
            this.lblSQL.Name = "lblSQL";
            this.lblSQL.Size = new System.Drawing.Size(3, 22);
            this.lblSQL.TabIndex = 64;
            // 
            // lblap
            // 
            this.lblap.AutoSize = true;
            this.lblap.BackColor = System.Drawing.Color.Firebrick;
            this.lblap.Location = new System.Drawing.Point(186, 233);
            this.lblap.MaximumSize = new System.Drawing.Size(3, 22);
            this.lblap.MinimumSize = new System.Drawing.Size(3, 22);
            this.lblap.Name = "lblap";
            this.lblap.Size = new System.Drawing.Size(3, 22);
            this.lblap.TabIndex = 63;
            // 
            // lblau
            // 
            this.lblau.AutoSize = true;
            this.lblau.BackColor = System.Drawing.Color.Firebrick;
            this.lblau.Location = new System.Drawing.Point(186, 201);
            this.lblau.MaximumSize = new System.Drawing.Size(3, 22);
            this.lblau.MinimumSize = new System.Drawing.Size(3, 22);
            this.lblau.Name = "lblau";
            this.lblau.Size = new System.Drawing.Size(3, 22);
            this.lblau.TabIndex = 62;
            // 
            // btnTest
            // 
            this.btnTest.BackColor = System.Drawing.Color.White;
            this.btnTest.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnTest.ButtonBorderMask = null;
            this.btnTest.ButtonDownBottomColour = System.Drawing.Color.FromArgb(206, 231, 247);
            this.btnTest.ButtonDownTopColour = System.Drawing.Color.FromArgb(206, 231, 247);
            this.btnTest.ButtonFocusImage = ((System.Drawing.Image)(resources.GetObject("btnTest.ButtonFocusImage")));
            this.btnTest.ButtonImage = null;
            this.btnTest.ButtonImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnTest.ButtonPressedBottomColour = System.Drawing.Color.FromArgb(232, 239, 229);
            this.btnTest.ButtonPressedTopColour = System.Drawing.Color.FromArgb(232, 239, 229);
            this.btnTest.ButtonUpBottomColour = System.Drawing.Color.White;
            this.btnTest.ButtonUpTopColour = System.Drawing.Color.White;
            this.btnTest.cursor = System.Windows.Forms.Cursors.Hand;
            this.btnTest.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnTest.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnTest.disabledFontForeColor = System.Drawing.Color.Gray;
            this.btnTest.enabled = true;
            this.btnTest.enabledFontForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            this.btnTest.Font = new System.Drawing.Font("Verdana", 9F);
            this.btnTest.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            this.btnTest.HasBorder = true;
            this.btnTest.imagePadding = new System.Windows.Forms.Padding(0);
            this.btnTest.Location = new System.Drawing.Point(455, 60);
            this.btnTest.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.btnTest.Name = "btnTest";
            this.btnTest.Size = new System.Drawing.Size(68, 22);
            this.btnTest.TabIndex = 7;
            this.btnTest.text = "&Test";
            this.btnTest.SC_Button_Clicked += new SC_Button.SC_Button.SC_Button_ClickEventr(this.LblTestClick);
            // 
            // lblExample
            // 
            this.lblExample.AutoSize = true;
            this.lblExample.BackColor = System.Drawing.Color.FromArgb(249, 250, 248);
            this.lblExample.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Italic);
            this.lblExample.ForeColor = System.Drawing.Color.DarkGray;
            this.lblExample.Location = new System.Drawing.Point(190, 83);
            this.lblExample.Name = "lblExample";
            this.lblExample.Size = new System.Drawing.Size(126, 13);
            this.lblExample.TabIndex = 66;
            this.lblExample.Text = "Server\\Instance,Port";
            // 
            // ConfigDbPanel
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.FromArgb(249, 250, 248);
            this.Controls.Add(this.lblHS);
            this.Controls.Add(this.lblSQL);
            this.Controls.Add(this.txtDBname);
            this.Controls.Add(this.lblExample);
            this.Controls.Add(this.btnTest);
            this.Controls.Add(this.lblap);
            this.Controls.Add(this.lblau);
            this.Controls.Add(this.txtPass);
            this.Controls.Add(this.rbSQL);
            this.Controls.Add(this.lblPass);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.rbWIN);
            this.Controls.Add(this.lblDBname);
            this.Controls.Add(this.lblHostSQLName);
            this.Controls.Add(this.txtHostSQLName);
            this.Name = "ConfigDbPanel";
            this.Load += new System.EventHandler(this.ConfigDbPanelLoad);
            this.Controls.SetChildIndex(this.lblHeading, 0);
            this.Controls.SetChildIndex(this.lblInfo, 0);
            this.Controls.SetChildIndex(this.txtHostSQLName, 0);
            this.Controls.SetChildIndex(this.lblHostSQLName, 0);
            this.Controls.SetChildIndex(this.lblDBname, 0);
            this.Controls.SetChildIndex(this.rbWIN, 0);
            this.Controls.SetChildIndex(this.lblName, 0);
            this.Controls.SetChildIndex(this.txtName, 0);
            this.Controls.SetChildIndex(this.lblPass, 0);
            this.Controls.SetChildIndex(this.rbSQL, 0);
            this.Controls.SetChildIndex(this.txtPass, 0);
            this.Controls.SetChildIndex(this.lblau, 0);
            this.Controls.SetChildIndex(this.lblap, 0);
            this.Controls.SetChildIndex(this.btnTest, 0);
            this.Controls.SetChildIndex(this.lblExample, 0);
            this.Controls.SetChildIndex(this.txtDBname, 0);
            this.Controls.SetChildIndex(this.lblSQL, 0);
            this.Controls.SetChildIndex(this.lblHS, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
