/*
 * Lists every database of the active data structure in a grid with its SQL Server, a status and an
 * "Advanced" link, and lets the user repoint one database or all of them through an embedded
 * SQLSvrPanel. PopulateListView builds the grid from configuration variables and live server
 * checks. The link (AClick) or the Change All button (BtnAllClick) shows the sub panel, and
 * PanelOkAction then applies its result through SetDBs or SetAllDBs, which rewrite the connection
 * variables and rebuild the grid. FinishPanel runs the checks that must pass before the wizard
 * moves on: server roles, connectivity, case sensitivity, domain membership and database version,
 * with a separate path for Azure. Most state is shared through Global and Config, including the
 * current data structure type, which several methods switch between Clean and Consolidated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Data.SqlClient;
using System.Data;
using System.Net;
using System.Security.Principal;
using System.Text.RegularExpressions;
using SourceCode.Install.Common;
using SourceCode.Install.Common.Classes;
using SourceCode.SetupManager.Panels;
using SourceCode.SetupManager.UI.Common;
using SourceCode.SetupManager.Properties;
using Network = SourceCode.Install.Common.Classes.Network;

namespace SourceCode.SetupManager.UI.Panels
{

    public class AdvancedSqlPanel : ContentBasePanel
    {
        /// <summary>
        /// Server names that PopulateListView compares, ignoring case, against each database's
        /// server; on a match all live tests for that row are skipped and it shows the no-connect
        /// status.
        /// </summary>
        private readonly List<string> _sqlServerConnectionsFailed = new List<string>();
        private Font _font;
        private Font _smfont;
        /// <summary>
        /// The settings sub panel, created once in the constructor as the only child of dbPanel;
        /// AClick and BtnAllClick fetch it again as dbPanel.Controls[0], and PanelOkAction reads
        /// its result.
        /// </summary>
        private readonly SQLSvrPanel _sql;
        /// <summary>
        /// True while dbPanel is shown; PanelDeActivate uses it to close the sub panel instead of
        /// running validation.
        /// </summary>
        private bool _subPanelActive;
        /// <summary>
        /// Tells PanelOkAction whether to apply the sub panel to every row (SetAllDBs) or only to
        /// _row (SetDBs); BtnAllClick sets it, AClick and SetAllDBs clear it.
        /// </summary>
        private bool _configureAll;
        /// <summary>
        /// Grid row whose link was clicked last; SetDBs writes its results back into this row.
        /// </summary>
        private int _row;
        private IContainer components;
        private Panel dbPanel;
        private DetailList lstDBcons;
        public SC_Button.SC_Button btnAll;

        public AdvancedSqlPanel()
        {
            // dbPanel only exists after the designer code runs, so the sub panel must be added
            // after this call.
            InitializeComponent();
            _sql = new SQLSvrPanel { Visible = true };
            // Being the first and only child of dbPanel is what lets the click handlers find it at
            // index 0.
            dbPanel.Controls.Add(_sql);            
        }

        /// <summary>
        /// Rebuilds the grid from scratch: clears it, computes one row and four labels per
        /// database, then embeds the labels into the cells. It also adjusts
        /// Global.ProductConfig.DataStructureType as a side effect, switching between Clean and
        /// Consolidated from what it finds on the servers.
        /// </summary>
        private void PopulateListView()
        {
            // CustomDatabase is never listed; it is turned into Clean before the structure is
            // looked up, so the grid then shows Clean's databases.
            if (Global.ProductConfig.DataStructureType == ProductConfig.StructureType.CustomDatabase)
            {
                Global.ProductConfig.DataStructureType = ProductConfig.StructureType.Clean;
            }
            var ds = Global.ProductConfig.DataModel.DataStructures[Global.ProductConfig.DataStructureType];
            var password = string.Empty;
            lstDBcons.Rows.Clear();
            ArrayList listItems = new ArrayList();
            // rows and listItems are filled in the same order, indexed by iDb, so grid row N and
            // listItems entry N always describe the same database.
            DataGridViewRow[] rows = new DataGridViewRow[ds.Databases.Count];
            var iDb = 0;
            var createCount = 0;
            foreach (ProductConfig.CfgDatabaseInfo db in ds.Databases)
            {
                var dbname = new Padding(0, 0, 0, 0);
                // A connection string stored in the configuration variable named by the token
                // takes precedence over the runtime one, so values written by SetDBs or SetAllDBs
                // are picked up on the next population.
                var conInfo = DatabaseFunctions.GetDBConnectionInfo(db.MainConnection.RuntimeDbInfo.ConnectionString);
                if (!string.IsNullOrEmpty(Config.GetVariable(db.MainConnection.ConnectionStringToken)))
                {
                    conInfo = DatabaseFunctions.GetDBConnectionInfo(Config.GetVariable(db.MainConnection.ConnectionStringToken));
                }
                db.MainConnection.RuntimeDbInfo = conInfo;

                var db_name = db.MainConnection.RuntimeDbInfo.DatabaseName;
                if (string.IsNullOrEmpty(db_name)) //if we didn't specify a name use db default name usually "Package.Name"
                {
                    db_name = db.Name;
                }
                var lblDBname = new Label
                {
                    Font = _font,
                    Text = db_name,
                    Tag = db.MainConnection.DbNameToken,
                    Padding = new Padding(5, 0, 0, 0)
                };

                var lblSqlSvr = new Label
                {
                    Text = db.MainConnection.RuntimeDbInfo.Server,
                    Font = _font,
                    Padding = new Padding(5, 0, 0, 0)
                };

                var lblAdvanced = new Label
                {
                    ForeColor = Color.FromArgb(0, 113, 198),
                    FlatStyle = FlatStyle.Flat,
                    Padding = dbname,
                    Font = _smfont,
                    TextAlign = ContentAlignment.MiddleLeft,
                    Tag = true,
                    TabIndex = iDb,
                };

                var lblDbStatus = new Label
                {
                    Font = _font
                };

                var db_functions = new DatabaseFunctions(Global.ProductConfig.SqlTimeout);

                // Name and server variables are seeded only when empty, so values set earlier
                // survive here.
                if (string.IsNullOrEmpty(Config.GetVariable(db.MainConnection.DbNameToken)))
                {
                    Config.SetVariable(db.MainConnection.DbNameToken, db_name);
                }
                if (string.IsNullOrEmpty(Config.GetVariable(db.MainConnection.ServerToken)))
                {
                    Config.SetVariable(db.MainConnection.ServerToken, db.MainConnection.RuntimeDbInfo.Server);
                }
                //check if we have recorded that this server is not valid
                var bRecordedFailure = false;
                // Server names are compared ignoring case, so "SQL01" matches a recorded "sql01".
                foreach (string failedConnection in _sqlServerConnectionsFailed)
                {
                    if (conInfo.Server.Equals(failedConnection, StringComparison.OrdinalIgnoreCase))
                    {
                        bRecordedFailure = true;
                    }
                }

                var connectionstr = db.MainConnection.RuntimeDbInfo.MasterConnectionString;
                // Default status; it stays in place when the server is in the failure list.
                var labelText = Global.GetString("ADVSQLSERVER_NOCONNECT");
                // Each check runs only when the one before it passed: SQL version, server
                // reachable, database reachable, database type by GUID, then stored version.
                // Example: server reachable but database missing gives the create status and adds
                // one to createCount.
                if (!bRecordedFailure)
                {
                    //test sql versions and blacklist etc match                    
                    if (DatabaseFunctions.CheckSqlVersion(connectionstr))
                    {
                        if (!password.Equals(db.MainConnection.MasterConnectionStr, StringComparison.OrdinalIgnoreCase) && db_functions.TestServerConnection(connectionstr))
                        {
                            if (db_functions.TestDBConnection(db_name, connectionstr))
                            {
                                // A database is accepted as the right type when it carries either
                                // the primary or the alternate GUID.
                                if (Config.ValidDBType(db_name, connectionstr, db.DbGuid) || Config.ValidDBType(db_name, connectionstr, db.AltGuid))
                                {
                                    // An existing database of the right type means this cannot be
                                    // a clean install, so the type is moved to Consolidated.
                                    if (Global.ProductConfig.DataStructureType == ProductConfig.StructureType.Clean)
                                    {
                                        SC_Trace.Write("Structure type detected as clean, this is impossible as the DB already exists, setting type to consolidated");
                                        Global.ProductConfig.DataStructureType = ProductConfig.StructureType.Consolidated;
                                    }
                                    // ValidDBVersion is true when the version stored in the
                                    // database is at least the product's current version.
                                    if (ValidDBVersion(db_name, connectionstr, db.Scripts))
                                    {
                                        labelText = Global.GetString("ADVSQLSERVER_DBUPTOTADE");                                        
                                    }
                                        else
                                    {
                                        labelText = Global.GetString("ADVSQLSERVER_DBEXISTS");                                        
                                    }
                                }
                                else
                                {
                                    labelText = Global.GetString("ADVSQLSERVER_DBINVALID");                                    
                                }
                            }
                            else
                            {
                                labelText = Global.GetString("ADVSQLSERVER_DBCREATE");
                                // Counts databases that will have to be created; compared with the
                                // total after the loop.
                                createCount++;
                            }
                            password = string.Empty;
                        }
                        else
                        {
                            labelText = Global.GetString("ADVSQLSERVER_NOCONNECT");
                        }
                    }
                    else
                    {
                        labelText = Global.GetString("ADVSQLSERVER_INVALID_VERSION");
                    }
                }
                lblDbStatus.Text = labelText;
                lblAdvanced.Text = " " + Global.GetString("ADVSQLSERVER_ADVANCED");
                DataGridViewRow r = new DataGridViewRow
                {
                    Height = 20
                };
                // Cell values mirror the label texts; the server cell goes through GetSQLserver,
                // so a "localhost" data source is shown as this machine's host name.
                r.CreateCells(lstDBcons, new object[] { db_name, GetSQLserver(db.MainConnection.RuntimeDbInfo.ConnectionString), lblDbStatus.Text, lblAdvanced.Text });
                rows[iDb] = r;
                listItems.Add(new object[]{lblDBname, lblSqlSvr, lblDbStatus, lblAdvanced}); // this deals with the linklabel
                // Written on every pass so the name token always matches the name shown, even when
                // the seed above kept an older value.
                Config.SetVariable(db.MainConnection.DbNameToken, db_name);
                iDb++;
            }
            // Example: three databases, all with the create status, while the type is
            // Consolidated, means 3 == 3, so the type becomes Clean; one existing database keeps
            // it Consolidated.
            if (createCount == ds.Databases.Count && Global.ProductConfig.DataStructureType == ProductConfig.StructureType.Consolidated)
            {
                Global.ProductConfig.DataStructureType = ProductConfig.StructureType.Clean;
                SC_Trace.Write("Detected that all databases do not exist. Setting typte to clean.");
            }
            // Rows are added before embedding so that every index iRow passed to
            // AddEmbeddedControl refers to an existing row.
            lstDBcons.Rows.AddRange(rows);            
            for (int iRow = 0; iRow < lstDBcons.Rows.Count; iRow++)
            {
                lstDBcons.AddEmbeddedControl(((object[])listItems[iRow])[0] as Control, 0, iRow, 0, ((object[])listItems[iRow])[0] as Label);
                lstDBcons.AddEmbeddedControl(((object[])listItems[iRow])[1] as Control, 1, iRow, 0, ((object[])listItems[iRow])[1] as Label);
                lstDBcons.AddEmbeddedControl(((object[])listItems[iRow])[2] as Control, 2, iRow, 0, ((object[])listItems[iRow])[2] as Label);
                // Only the fourth column, the Advanced link, gets click, enter and leave handlers.
                lstDBcons.AddEmbeddedControl(((object[])listItems[iRow])[3] as Control, 3, iRow, 0, ((object[])listItems[iRow])[3] as Label, AClick, AEnter, ALeave);
            }

        }

        /// <summary>
        /// Defines the four grid columns with widths 150, 115, 115 and 85; it runs once from the
        /// Load handler, and each further call would append four more columns.
        /// </summary>
        private void PrepareListView()
        {
            lstDBcons.Font = _font;

            var colName = DetailList.CreateColumn(Global.GetString("ADVSQLSERVER_DBNAME"), DetailList.DataGridViewColumnTypes.Text, 150);
            var colLocation = DetailList.CreateColumn(Global.GetString("ADVSQLSERVER_SQLNAME"), DetailList.DataGridViewColumnTypes.Text, 115);
            var colStatus = DetailList.CreateColumn(Global.GetString("ADVSQLSERVER_STATUS"), DetailList.DataGridViewColumnTypes.Text, 115);
            var colversion = DetailList.CreateLastColumn(Global.GetString("ADVSQLSERVER_TEST"), DetailList.DataGridViewColumnTypes.Text, 85);
            
            lstDBcons.Columns.AddRange(new[] { colName, colLocation, colStatus, colversion });            
        }

        /// <summary>
        /// Opens the sub panel for a single row: remembers the row for SetDBs, prefills the sub
        /// panel from that row's database, and swaps the wizard's navigation buttons so OK replaces
        /// Next.
        /// </summary>
        private void AClick(int rowIndex, int columnIndex)
        {
            _row = rowIndex;
            _configureAll = false;
            
            // The name label's Tag is the name token, which is also the key into the Databases
            // collection.
            var dbname = (lstDBcons.GetEmbeddedControl(0, rowIndex) as Label).Tag.ToString();
            var dbinfo = Global.ProductConfig.DataModel.DataStructures[Global.ProductConfig.DataStructureType].Databases[dbname];
            var dbConnection = dbinfo.MainConnection.RuntimeDbInfo;

            // The server shown in the sub panel comes from Global.sDbConnectionString, while the
            // database name and authentication mode come from the clicked row.
            var connection = DatabaseFunctions.GetDBConnectionInfo(Global.sDbConnectionString);

            var frm = dbPanel.Controls[0] as SQLSvrPanel;
            if (frm != null)
            {
                frm.SetSqlConfigAll(false);
                frm.Type = dbinfo.Name;
                frm.SetSqlServerInfo(connection);                
                frm.SetDBName(dbConnection.DatabaseName, dbinfo.MainConnection.DbNameToken);
                frm.SetWinAuth(dbConnection.WinAuth);
                frm.DBType = (lstDBcons.GetEmbeddedControl(0, rowIndex) as Label).Tag.ToString();
                frm.DialogLevel = UILEVEL.MINIMUM;
            }
            else
            {
                // Raised when dbPanel's first child is not a SQLSvrPanel.
                throw new Exception("Could not populate control");
            }
            dbPanel.BringToFront();
            dbPanel.Visible = true;
            // OK takes the place of Next and Back is hidden; PanelOkAction and PanelDeActivate
            // restore them, and the flags on Main tell the wizard it is waiting for OK.
            var frmParent = ParentForm as Main;
            if (frmParent != null)
            {
                frmParent.btnOk.Location = frmParent.btnNext.Location;
				frmParent.btnOk.ButtonBorderMask = Resources.middle;
                frmParent.btnOk.Visible = true;
                frmParent.btnNext.Visible = false;
                _subPanelActive = true;
                frmParent.CancelBackNavEvent = true;
                frmParent.AwaitingPanelOK = true;
                frmParent.btnBack.Visible = false;
				frmParent.btnOk.ButtonBorderMask = Resources.left;
            }
            else
            {
                throw new Exception("Could not populate control");
            }
        }

        /// <summary>
        /// Hover colour for the link cell; ALeave restores the same blue that lblAdvanced is
        /// created with.
        /// </summary>
        private void AEnter(int rowIndex, int columnIndex)
        {
            lstDBcons.Rows[rowIndex].Cells[columnIndex].Style.ForeColor = Color.Blue;
        }

        private void ALeave(int rowIndex, int columnIndex)
        {
            lstDBcons.Rows[rowIndex].Cells[columnIndex].Style.ForeColor = Color.FromArgb(0, 113, 198);
        }

        /// <summary>
        /// Only in Consolidated mode, counts databases that do not exist but whose server can still
        /// be reached through master. When every database is missing, copies them into the Clean
        /// structure and switches to Clean.
        /// </summary>
        public void CheckIfCreate()
        {
            SC_Trace.WriteIndent("Start check if DB create");
            if (Global.ProductConfig.DataStructureType == ProductConfig.StructureType.Consolidated)
            {
                SC_Trace.Write("Scanning..");
                int iCreateNew = 0;
                //try to deduce a clean install from the consolidated mode
                var ds = Global.ProductConfig.DataModel.DataStructures[Global.ProductConfig.DataStructureType];
                var functions = new DatabaseFunctions(Global.ProductConfig.SqlTimeout);
                foreach (ProductConfig.CfgDatabaseInfo db in ds.Databases)
                {                    
                    var dbconnection = db.MainConnection.RuntimeDbInfo;
                    // Rebuilt from Global.sDbConnectionString on every pass, so all databases are
                    // probed on that one server.
                    string masterConnectionString = DatabaseFunctions.GetDBConnectionInfo(Global.sDbConnectionString).MasterConnectionString;
                    // With a database name of "K2", every "K2" in the master string becomes
                    // "master"; an empty name keeps the string unchanged.
                    dbconnection = DatabaseFunctions.GetDBConnectionInfo(string.IsNullOrEmpty(dbconnection.DatabaseName) ? masterConnectionString : masterConnectionString.Replace(dbconnection.DatabaseName, "master"));
                    // First tries the database through its own master connection; only when that
                    // fails is reachability of master used to tell "missing" from "no access".
                    if (!functions.TestDBConnection(db.MainConnection.RuntimeDbInfo.DatabaseName, db.MainConnection.RuntimeDbInfo.MasterConnectionString))
                    {
                        if (functions.TestDBConnection(dbconnection.DatabaseName, dbconnection.MasterConnectionString))
                        {
                            SC_Trace.Write("Database does not exist: {0}", db.Name);
                            ++iCreateNew;
                        }
                        else
                        {
                            // Server unreachable through master: the message is shown and the
                            // database is not counted, so Clean cannot be chosen on this pass.
                            Global.MsgBox(ParentForm, Global.GetString("ADVSQLSERVER_NOT_SECURITYADMIN"), MsgBoxType.Failure);
                            SourceCodeLog.LogMsg("AdvancedSQLPanel", Global.GetString("ADVSQLSERVER_NOT_SECURITYADMIN"), SourceCodeLog.MSG_ID.CRITICAL_EXCEPTION);
                        }
                    }
                }
                // Example: three databases, three counted as missing, so the Clean structure takes
                // them over; any smaller count keeps Consolidated.
                if (iCreateNew == ds.Databases.Count && Global.ProductConfig.DataStructureType == ProductConfig.StructureType.Consolidated)
                {
                    // The Clean list is emptied first and then refilled with the Consolidated
                    // database objects, so both structures share the same entries.
                    Global.ProductConfig.DataModel.DataStructures[ProductConfig.StructureType.Clean].Databases.Clear();
                    foreach (ProductConfig.CfgDatabaseInfo db in ds.Databases)
                    {
                        Global.ProductConfig.DataModel.DataStructures[ProductConfig.StructureType.Clean].Databases.Add(db);
                        SC_Trace.Write("Db: {0}, Connection: {1}", db.Name, db.MainConnection);
                    }
                    Global.ProductConfig.DataModel.DataStructures[ProductConfig.StructureType.Clean].ConnectionString = ds.ConnectionString;
                    Global.ProductConfig.DataStructureType = ProductConfig.StructureType.Clean;
                    SC_Trace.Write("Detected that all databases do not exist. Setting type to clean.");
                }
                else
                {
                    SC_Trace.Write("At least 1 database exists, will not set to clean install mode.");
                }

            }
            else
            {
                SC_Trace.Write("Database type == legacy, will not scan");
            }
            SC_Trace.WriteUnindent("End check if DB create");
        }

        /// <summary>
        /// Creates the fonts that PopulateListView assigns to its labels, so it must run before the
        /// grid is populated; the small underlined font gives the Advanced text its link look.
        /// </summary>
        protected override void LocalizePanel()
        {
            var curlang = Global.GetString("FONTTYPE");

            _font = new Font(curlang, 9.75f);
            _smfont = new Font(curlang, 8f, FontStyle.Underline);
            
            lblInfo.Font = new Font(curlang, lblInfo.Font.Size, lblInfo.Font.Style);
            lblHeading.Font = new Font(curlang, lblHeading.Font.Size, lblHeading.Font.Style);

            lblHeading.Text = Global.GetString("ADVSQLSERVER_HEADING");

            lblInfo.Text = Global.GetString("ADVSQLSERVER_INFO");

            btnAll.text = Global.GetString("ADVSQLSERVER_BTN_ALL");
            // Help index and topic for this panel come from the localized strings.
            _helpIndex = Global.GetString("ADVSQLSERVER_INDEX");
            _helpTopic = Global.GetString("ADVSQLSERVER_HELP");            
        }

        private bool ValidateVersion(string sVer1, string sVer2)
        {
            var ver1 = new Version(sVer1);
            var ver2 = new Version(sVer2);
            SC_Trace.Write("Version 1: {0}", sVer1);
            SC_Trace.Write("Version 2: {0}", sVer2);
            return ver1 >= ver2;
        }

        /// <summary>
        /// True when a row of the database's _setting table holds a version at least equal to the
        /// product's current DB version. On Azure it returns true without querying; connection or
        /// query errors are logged as minor and give false.
        /// </summary>
        private bool ValidDBVersion(string sDataBase, string sConnection, ProductConfig.SortedCfgScriptInfoList scripts)
        {
            if (DatabaseFunctions.IsAzure(sConnection, false))
            {
                // skip for now on azure, will handle when installing scripts.
                return true;
            }
            var currentVersion = Global.ProductConfig.CurrentDBVersion;
            // A Server license reads the "SF_Version" setting; any other license reads "Version".
            var dbSettingName = Global.ProductConfig.LicenseType.Equals(Helper.GetStringValue(LicenseType.Server)) ? "SF_Version" : "Version";
            using (var cnn = new SqlConnection(sConnection))
            {
                try
                {
                    cnn.Open();
                    var cmd = cnn.CreateCommand();
                    cmd.Connection = cnn;

                    try
                    {
                        // The database name is placed in a quoted identifier with embedded quotes
                        // doubled, e.g. a"b becomes "a""b"; the setting name goes in as a
                        // parameter.
                        var strsql = string.Format("USE \"{0}\" SELECT [Value] FROM _setting WHERE Name=@name", sDataBase.Replace("\"", "\"\""));
                        cmd.CommandText = strsql;
                        cmd.Parameters.AddWithValue("@name", dbSettingName);
                        var reader = cmd.ExecuteReader();
                        // The first row that passes returns true; no rows, or only older versions,
                        // fall through to false.
                        while (reader.Read())
                        {
                            if (ValidateVersion(reader[0].ToString(), currentVersion))
                            {
                                SC_Trace.Write("DB version valild");
                                return true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        SourceCodeLog.LogMsg(ToString(), "Query error: " + ex.Message, SourceCodeLog.MSG_ID.MINOR_EXCEPTION);
                    }

                }
                catch (Exception ex)
                {
                    SourceCodeLog.LogMsg(ToString(), "Connection error: " + ex.Message, SourceCodeLog.MSG_ID.MINOR_EXCEPTION);
                }
            }
            SC_Trace.Write("DB version not valild");
            return false;
        }

        /// <summary>
        /// Returns the value of the first key=value pair of a connection string, so "Data
        /// Source=localhost;Initial Catalog=X" gives this machine's host name. An empty value gives
        /// [HOSTSERVERDBSQLSERVER], and anything else is returned trimmed. The first segment is
        /// assumed to contain '='.
        /// </summary>
        private string GetSQLserver(string sConnectionstring)
        {
            var info = sConnectionstring.Split(';')[0].Split('=');
            if (info[1].Trim().ToLower() == "localhost")
            {
                return Dns.GetHostName();
            }
            if (string.IsNullOrEmpty(info[1].Trim()))
            {
                return Config.GetVariable("[HOSTSERVERDBSQLSERVER]");
            }
            return info[1].Trim();
            
        }

        /// <summary>
        /// Checks every distinct data source in the grid with SqlSvrIsCaseInsensitive, shows one
        /// failure message listing the servers that failed, and returns false if there was any.
        /// </summary>
        private bool AllSqlServersCaseInsensitive()
        {
            var z = true;
            var strSqlNames = "";
            // sqlinsensitive collects data sources whose check returned false and sqlSensitive
            // those whose check returned true; between them, each data source is queried only once
            // per call.
            var sqlinsensitive = new Hashtable();
            var sqlSensitive = new Hashtable();

            for (var iRow = 0; iRow < lstDBcons.Rows.Count; iRow++)
            {
                var labelDBname = lstDBcons.GetEmbeddedControl(0, iRow);                
                var dbinfo = Global.ProductConfig.DataModel.DataStructures[Global.ProductConfig.DataStructureType].Databases[labelDBname.Tag.ToString()];
                //Hack for who don't want to learn the consolidation mode.
                if (dbinfo == null && Global.ProductConfig.DataStructureType != ProductConfig.StructureType.LegacyV2 && Global.ProductConfig.DataStructureType != ProductConfig.StructureType.CustomDatabase)
                {
                    // Falls back to the first database of the structure when the row's token has
                    // no entry.
                    dbinfo = Global.ProductConfig.DataModel.DataStructures[Global.ProductConfig.DataStructureType].Databases.First();
                }
                var sqlconb = new SqlConnectionStringBuilder(dbinfo.MainConnection.RuntimeDbInfo.MasterConnectionString);
                var functions = new DatabaseFunctions(Global.ProductConfig.SqlTimeout);

                if (!sqlinsensitive.Contains(sqlconb.DataSource) && !sqlSensitive.Contains(sqlconb.DataSource))
                {                    
                    if (!functions.SqlSvrIsCaseInsensitive(dbinfo.MainConnection.RuntimeDbInfo.MasterConnectionString))
                    {
                        sqlinsensitive.Add(sqlconb.DataSource, null);
                    }
                    else
                    {
                        sqlSensitive.Add(sqlconb.DataSource, null);
                    }
                }    
                // Once any data source has failed, the result stays false for the rest of the
                // loop.
                if (sqlinsensitive.Keys.Count > 0)
                {
                    z = false;
                }
            }
            var n = 0;
            // Builds "heading:\n\nsqlA, sqlB" from the failing data sources.
            foreach (string key in sqlinsensitive.Keys)
            {
                if (n == 0)
                {
                    strSqlNames = Global.GetString("ADVSQLSERVER_NOT_CASE_INSENSITIVE") + ":\n\n"  + key;
                }
                else
                {
                    strSqlNames = strSqlNames + ", " + key;
                }
                n++;
            }

            if (!z)
            {
                Global.MsgBox(ParentForm, strSqlNames, MsgBoxType.Failure);
            }

            return z;
        }

        /// <summary>
        /// Same validation, with the failure message shown.
        /// </summary>
        private bool SqlConnectionsValid()
        {
            return SqlConnectionsValid(true);
        }

        /// <summary>
        /// For each row, rebuilds the database's connection info, writes it into the configuration
        /// variables, and tests the server through master. Failures are collected into one message,
        /// shown only when showMessage is true.
        /// </summary>
        private bool SqlConnectionsValid(bool showMessage)
        {
            var valid = true;
            var invalidString = "";
            for (var iRow = 0; iRow < lstDBcons.Rows.Count; iRow++)
            {
                Control labelDBname = lstDBcons.GetEmbeddedControl(0, iRow);
                var dbinfo = Global.ProductConfig.DataModel.DataStructures[Global.ProductConfig.DataStructureType].Databases[labelDBname.Tag.ToString()];
                //Hack for who don't want to learn the consolidation mode.
                if (dbinfo == null && Global.ProductConfig.DataStructureType != ProductConfig.StructureType.LegacyV2 && Global.ProductConfig.DataStructureType != ProductConfig.StructureType.CustomDatabase)
                {
                    dbinfo = Global.ProductConfig.DataModel.DataStructures[Global.ProductConfig.DataStructureType].Databases.First();
                }
                // When DisplayDatabaseResults returns false, the method returns at once without
                // the combined message; presumably that call has already reported the problem.
                if (!Database.DisplayDatabaseResults(DatabaseFunctions.ValidDBconnections(Global.ProductConfig.DataModel.DataStructures[Global.ProductConfig.DataStructureType], dbinfo.MainConnection.RuntimeDbInfo.ConnectionString), ParentForm, dbinfo.MainConnection.RuntimeDbInfo.ConnectionString))
                {
                    return false;
                }
                if (DatabaseFunctions.CheckSqlVersion(dbinfo.MainConnection.RuntimeDbInfo.ConnectionString))
                {                
                    if (dbinfo.MainConnection.RuntimeDbInfo.WinAuth)
                    {
                        // Rebuilt from name and server only under Windows authentication, or with
                        // the stored user name and password otherwise.
                        dbinfo.MainConnection.RuntimeDbInfo = DatabaseFunctions.GetDBConnectionInfo(dbinfo.MainConnection.RuntimeDbInfo.DatabaseName, dbinfo.MainConnection.RuntimeDbInfo.Server);
                    }
                    else
                    {
                        dbinfo.MainConnection.RuntimeDbInfo = DatabaseFunctions.GetDBConnectionInfo(dbinfo.MainConnection.RuntimeDbInfo.DatabaseName, dbinfo.MainConnection.RuntimeDbInfo.Server, dbinfo.MainConnection.RuntimeDbInfo.Username, dbinfo.MainConnection.RuntimeDbInfo.Password);
                    }
                    // The name written back is the label text, which is what the grid currently
                    // shows.
                    Config.SetVariable(dbinfo.MainConnection.DbNameToken, labelDBname.Text);
                    Config.SetVariable(dbinfo.MainConnection.ServerToken, dbinfo.MainConnection.RuntimeDbInfo.Server);
                    Config.SetVariable(dbinfo.MainConnection.ConnectionStringToken, dbinfo.MainConnection.RuntimeDbInfo.ConnectionString);
                    // Commas become colons, so "sql01,1433" is stored as "sql01:1433".
                    Config.SetVariable("[K2SQLUMDBSQLSERVERPARSED]", dbinfo.MainConnection.RuntimeDbInfo.Server.Replace(',', ':'));
                    // A successful CheckSQLconnection also sets Global.sDbConnectionString, so
                    // after the loop it holds the master string of the last reachable row.
                    if (!CheckSQLconnection(dbinfo.MainConnection.RuntimeDbInfo.MasterConnectionString))
                    {
                        // The first failure starts the message with its heading and later ones are
                        // appended, e.g. "heading:\n\nDbA, DbB".
                        if (valid)
                        {
                            invalidString = Global.GetString("ADVSQLSERVER_CONNECTION_FAIL") + ":\n\n" + labelDBname.Text;
                        }
                        else
                        {
                            invalidString = invalidString + ", " + labelDBname.Text;
                        }
                        valid = false;
                    }
                    else
                    {
                        SourceCodeLog.LogMsg(ToString(), labelDBname.Text + " connection success", SourceCodeLog.MSG_ID.CRITICAL_EXCEPTION);
                    }
                }
                else
                {
                    // A version failure replaces any text collected so far; later connection
                    // failures are appended after it because valid is already false.
                    invalidString = Global.GetString("SQLSERVER_2005_FAIL");
                    SourceCodeLog.LogMsg(ToString(), labelDBname.Text + " invalid DB version detected.", SourceCodeLog.MSG_ID.CRITICAL_EXCEPTION);
                    valid = false;
                }

            }
            if (!valid & showMessage)
            {
                Global.MsgBox(ParentForm, invalidString, MsgBoxType.Failure);
            }

            return valid;
        }

        /// <summary>
        /// Tests the server and, on success, stores the string in Global.sDbConnectionString. It
        /// then takes the first four-part number from the server's version text: "10.50.1600.1"
        /// passes, while "9.00.5000.00" shows the version message and gives false. If no such
        /// number is found, the result is true.
        /// </summary>
        private bool CheckSQLconnection(string sCon)
        {
            var db = new DatabaseFunctions(Global.ProductConfig.SqlTimeout);
            if (db.TestServerConnection(sCon))
            {
                Global.sDbConnectionString = sCon;
                var version = DatabaseFunctions.GetSQLVersion(sCon);
                version = Regex.Match(version, @"\d+\.\d+\.\d+\.\d+").ToString();
                if (!string.IsNullOrEmpty(version))
                {
                    SC_Trace.Write("Detected SQL version: {0}", version);
                    if (Int32.Parse(version.Split('.')[0]) < 10)
                    {
                        Global.MsgBox(ParentForm, string.Format(Global.GetString("SQLSERVER_2005_FAIL"), version), MsgBoxType.Failure);
                        return false;
                    }
                }
                return true;
            }

            return false;
        }
        /// <summary>
        /// Runs when OK is pressed while the sub panel is shown. Returning false leaves the sub
        /// panel open, because the sub panel's own FinishPanel rejected its input.
        /// </summary>
        public override bool PanelOkAction()
        {
            if (_sql.FinishPanel())
            {
            SC_Trace.Write("Sub panel done, ConfigureAll: {0}", _configureAll);
                if (_configureAll)
                {
                    SC_Trace.Write("Configure all");
                    SetAllDBs();
                }
                else
                {
                    SC_Trace.Write("Configure one");
                    SetDBs(_sql.DBConnection);
                }
                // Hides the sub panel and undoes the button swap made by AClick or BtnAllClick.
                dbPanel.Visible = false;

                var frm = ParentForm as Main;
                if (frm != null)
                {
                    frm.btnOk.Visible = false;
                    frm.btnNext.Visible = true;
                    frm.btnNext.Focus();
                    _subPanelActive = false;
                    frm.CancelBackNavEvent = false;
                    frm.AwaitingPanelOK = false;
                    frm.btnBack.Visible = true;
                    frm.btnOk.ButtonBorderMask = Resources.middle;
                }
                else
                {
                    throw new Exception("Could not populate control");
                }
                return true;
            }

            return false;            
        }

        /// <summary>
        /// Applies the server chosen in the sub panel to every row, adding or removing the
        /// configured name prefix and postfix. It rewrites each database's connection and
        /// configuration variables, sets a status, and finally rebuilds the whole grid.
        /// </summary>
        private void SetAllDBs()
        {
            SC_Trace.WriteIndent("Start Set all dbs");
            _configureAll = false;
            var dbstruct = Global.ProductConfig.DataModel.DataStructures[Global.ProductConfig.DataStructureType];
            // Taken once before the loop; the loop overwrites Global.sDbConnectionString, but
            // conInfo keeps the value it started with.
            var conInfo = DatabaseFunctions.GetDBConnectionInfo(Global.sDbConnectionString);
            
            for (int iRow = 0; iRow < lstDBcons.Rows.Count; iRow++)
            {                
                var linklblDBname = lstDBcons.GetEmbeddedControl(0, iRow);                                
                var linklblSvrname = lstDBcons.GetEmbeddedControl(1, iRow);
                var lblStatus = lstDBcons.GetEmbeddedControl(2, iRow);                
                linklblSvrname.Text = Global.sSqlServer;                
                var dbinfo = dbstruct.Databases[linklblDBname.Tag.ToString()];
                var dbconnection = dbinfo.MainConnection.RuntimeDbInfo;
                var prefix = Config.GetVariable("[DBPREFIX]");                
                // With neither a [SETPREFIX] flag nor a prefix set, the flag defaults to "false".
                if (Config.GetVariable("[SETPREFIX]").Equals(string.Empty) && prefix.Equals(string.Empty))
                {                    
                        Config.SetVariable("[SETPREFIX]", "false");
                }
                // Example: prefix "Dev_", flag "true", name "K2" gives "Dev_K2"; a name already
                // starting with "dev_" in any case is left alone.
                if (!Config.VariableEmpty("[SETPREFIX]") && Convert.ToBoolean(Config.GetVariable("[SETPREFIX]")) && !dbconnection.DatabaseName.ToLower().StartsWith(prefix.ToLower()))
                {
                    dbconnection.DatabaseName = prefix + dbconnection.DatabaseName;
                }
                        else if (!Config.VariableEmpty("[SETPREFIX]") && !Convert.ToBoolean(Config.GetVariable("[SETPREFIX]")) && dbconnection.DatabaseName.ToLower().StartsWith(prefix.ToLower()))
                {
                    // Example: flag "false" and name "Dev_K2" with prefix "Dev_" gives "K2".
                    dbconnection.DatabaseName = dbconnection.DatabaseName.Substring(prefix.Length);
                }
                var postfix = Config.GetVariable("[DBPOSTFIX]");
                if (Config.GetVariable("[SETPREFIX]").Equals(string.Empty) && prefix.Equals(string.Empty))
                {
                    Config.SetVariable("[SETPOSTFIX]", "false");
                }             
                // Same rule for the postfix: with "_Test" and flag "true", "K2" becomes "K2_Test";
                // with flag "false", "K2_Test" becomes "K2".
                if (!Config.VariableEmpty("[SETPOSTFIX]"))
                {   
                    if (Convert.ToBoolean(Config.GetVariable("[SETPOSTFIX]")) && !dbconnection.DatabaseName.ToLower().EndsWith((postfix.ToLower())))
                    {
                        dbconnection.DatabaseName = dbconnection.DatabaseName + postfix;
                    }
                    else if (!Convert.ToBoolean(Config.GetVariable("[SETPOSTFIX]")) && dbconnection.DatabaseName.ToLower().EndsWith(postfix.ToLower()))
                    {
                        dbconnection.DatabaseName = dbconnection.DatabaseName.Substring(0, dbconnection.DatabaseName.Length - postfix.Length);
                    }
                }

                // Swaps the catalog in the chosen server's master string, e.g. "Initial
                // Catalog=master" becomes "Initial Catalog=K2_Test".
                dbconnection = DatabaseFunctions.GetDBConnectionInfo(conInfo.MasterConnectionString.Replace("master", dbconnection.DatabaseName));
                // Overwritten on every row, so after the loop the global and structure connection
                // strings point at the last row's database.
                Global.sDbConnectionString = dbconnection.MasterConnectionString;
                dbstruct.ConnectionString = dbconnection.MasterConnectionString;

                dbinfo.MainConnection.RuntimeDbInfo = dbconnection;
                Config.SetVariable(dbinfo.MainConnection.DbNameToken, dbconnection.DatabaseName);
                Config.SetVariable(dbinfo.MainConnection.ConnectionStringToken, dbconnection.ConnectionString);
                Config.SetVariable(dbinfo.MainConnection.ServerToken, dbconnection.Server);
                
                var db = new DatabaseFunctions(Global.ProductConfig.SqlTimeout);              
                // Passwords are masked before logging, e.g. "pwd=abc" is logged as "pwd=*****".
                SourceCodeLog.LogMsg(ToString(), "ConnectionString: " + Regex.Replace(Global.sDbConnectionString ?? string.Empty, @"(?i)(password|pwd)\s*=[^;]*", "$1=*****"), SourceCodeLog.MSG_ID.CRITICAL_EXCEPTION);                
                SourceCodeLog.LogMsg(ToString(), "Database: " + dbconnection.DatabaseName, SourceCodeLog.MSG_ID.CRITICAL_EXCEPTION);
                if (db.TestDBConnection(dbconnection.DatabaseName, dbconnection.ConnectionString))
                {                    
                    SourceCodeLog.LogMsg(ToString(), dbconnection.DatabaseName + " database exists", SourceCodeLog.MSG_ID.CRITICAL_EXCEPTION);                    
                    if (Config.ValidDBType(dbconnection.DatabaseName, dbconnection.ConnectionString, dbinfo.DbGuid))
                    {
                        lblStatus.Text = Global.GetString(ValidDBVersion(dbconnection.DatabaseName, dbconnection.ConnectionString, dbinfo.Scripts) ? "ADVSQLSERVER_DBUPTOTADE" : "ADVSQLSERVER_DBEXISTS");
                        SC_Trace.Write("Set DB label to : {0}", lblStatus.Text);                                                                        
                    }
                    else
                    {
                        lblStatus.Text = Global.GetString("ADVSQLSERVER_DBINVALID");
                        SC_Trace.Write("Set DB label to : {0}", lblStatus.Text);                                                
                    }
					lstDBcons.Refresh();                    
                }
                else
                {
                    lblStatus.Text = Global.GetString("ADVSQLSERVER_DBCREATE");
                    SC_Trace.Write("Set DB label to : {0}", lblStatus.Text);                    
                }
				lstDBcons.UpdateCell(iRow, 1, linklblSvrname.Text);
				lstDBcons.UpdateCell(iRow, 2, lblStatus.Text);
                lstDBcons.UpdateCell(iRow, 0, linklblDBname.Text);
            }
            // The grid is rebuilt from the updated variables, so the statuses set above are
            // recomputed.
            PopulateListView();
            // Prefix and postfix values are cleared once their flags are "false", so later runs do
            // not apply them again.
            if (Config.GetVariable("[SETPREFIX]").Equals("false"))
            {
                Config.SetVariable("[DBPREFIX]", string.Empty);
            }
            if (Config.GetVariable("[SETPOSTFIX]").Equals("false"))
            {
                Config.SetVariable("[DBPOSTFIX]", string.Empty);
            }
            SC_Trace.WriteUnindent("End Set all dbs");
        }

        /// <summary>
        /// Applies the sub panel's connection to the row in _row. If an existing database turns out
        /// to belong to another data structure type, it switches the whole setup to that type,
        /// loads the variables stored in the database, and rebuilds every connection string.
        /// </summary>
        private void SetDBs(DatabaseFunctions.DBConnection dbConnection)
        {
            var linklblDBname = lstDBcons.GetEmbeddedControl(0, _row);
            var linklblSvrname = lstDBcons.GetEmbeddedControl(1, _row);
            var lblStatus = lstDBcons.GetEmbeddedControl(2, _row);
            var dbinfo = Global.ProductConfig.DataModel.DataStructures[Global.ProductConfig.DataStructureType].Databases[linklblDBname.Tag.ToString()];
            // For types other than LegacyV2 and CustomDatabase, the first database of the
            // structure is always the one updated, whatever row was clicked.
            if (Global.ProductConfig.DataStructureType != ProductConfig.StructureType.LegacyV2 && Global.ProductConfig.DataStructureType != ProductConfig.StructureType.CustomDatabase)
            {
                dbinfo = Global.ProductConfig.DataModel.DataStructures[Global.ProductConfig.DataStructureType].Databases.First();
            }
            dbinfo.MainConnection.RuntimeDbInfo = dbConnection;
            linklblDBname.Text = dbConnection.DatabaseName;
            linklblSvrname.Text = dbConnection.Server;
            Config.SetVariable(dbinfo.MainConnection.DbNameToken, dbConnection.DatabaseName);
            Config.SetVariable(dbinfo.MainConnection.ConnectionStringToken, dbConnection.ConnectionString);
            Config.SetVariable(dbinfo.MainConnection.ServerToken, dbConnection.Server);
            var db = new DatabaseFunctions(Global.ProductConfig.SqlTimeout);
            SC_Trace.Write("AFIX");
            // Status comes from whether the database exists and what type it is; Azure connections
            // skip the GUID test.
            if (db.TestDBConnection(dbConnection.DatabaseName, dbConnection.ConnectionString))
            {
                SC_Trace.Write("DB exists, checking type");
                // check that the DB type is correct                
                if (Config.ValidDBType(dbConnection.DatabaseName, dbConnection.ConnectionString, dbinfo.DbGuid) || DatabaseFunctions.IsAzure(dbConnection.ConnectionString, false))
                {                    
                    SC_Trace.Write("DB type already correct, no fix required");
                    lblStatus.Text = Global.GetString("ADVSQLSERVER_DBEXISTS");
                    SC_Trace.Write("Set DB label to : {0}", lblStatus.Text);
                    // The grid is rebuilt, so the status set just above is recomputed there.
                    PopulateListView();
                }
                else
                {
                    SC_Trace.Write("DB type not correct, AFIX required");                    
                    // Reads which data structure type the existing database belongs to.
                    var type = Config.GetDataStructure(dbConnection.ConnectionString);                    
                    if (type != Global.ProductConfig.DataStructureType && type != ProductConfig.StructureType.CustomDatabase)
                    {
                        SC_Trace.Write("Detected change in datastructure type.");
                        Global.ProductConfig.DataStructureType = type;
                        Global.dbCurrentConnection = dbConnection;
                        // Loads the configuration stored in the database and mirrors it into
                        // aOldConfigVariables.
                        Config.GetVarsFromDb(dbConnection.ConnectionString, true);
                        // if the variables were successfully retrieved from the DB, replace the alternate dictionary OldConfigVariables with it as well 
                        Global.aOldConfigVariables.Clear();
                        foreach (var aVariable in Global.ConfigVariables)
                        {
                            Global.aOldConfigVariables.Add(aVariable.Key, aVariable.Value);
                        }
                        // Set the Infochanged variable
                        Global.bDBInfoChanged = true;
                        // update the connection strings
                        Global.ProductConfig.DataModel.DataStructures[type].ConnectionString = dbConnection.ConnectionString;
                        try
                        {
                            // Each database's connection string is rebuilt against the newly
                            // chosen server with the name from configuration. Integrated security
                            // is used unless the old string contained ";pwd=".
                            foreach (var dbreplace in Global.ProductConfig.DataModel.DataStructures[Global.ProductConfig.DataStructureType].Databases)
                            {
                                var connectionString = Config.GetVariable(dbreplace.MainConnection.ConnectionStringToken);
                                var dbName = Config.GetVariable(dbreplace.MainConnection.DbNameToken);
                                var serverName = dbConnection.Server;
                                SC_Trace.Write("Update connection string for database: {0}", dbName);
                                var newConnStr = string.Format("Data Source={0};Initial Catalog={1};integrated security=sspi;Pooling=True", serverName, dbName);
                                if (connectionString.Contains(";pwd="))
                                {
                                    var parts = connectionString.Split(';');
                                    // The third and fourth segments of the old string are assumed
                                    // to hold the credentials, e.g. "Data Source=s;Initial
                                    // Catalog=d;uid=u;pwd=p" keeps "uid=u" and "pwd=p".
                                    newConnStr = string.Format("Data Source={0};Initial Catalog={1};{2};{3};Pooling=True", serverName, dbName, parts[2], parts[3]);
                                }
                            
                                dbreplace.MainConnection.RuntimeDbInfo = DatabaseFunctions.GetDBConnectionInfo(newConnStr);
                                Config.SetVariable(dbreplace.MainConnection.ConnectionStringToken, dbreplace.MainConnection.RuntimeDbInfo.ConnectionString);
                                Config.SetVariable(dbreplace.MainConnection.ServerToken, dbreplace.MainConnection.RuntimeDbInfo.Server);
                                Config.SetVariable(dbreplace.MainConnection.DbNameToken, dbreplace.MainConnection.RuntimeDbInfo.DatabaseName);
                                SC_Trace.Write("Set internal connection to: {0}", Regex.Replace(newConnStr, @"(?i)(password|pwd)\s*=[^;]*", "$1=*****"));
                            }
                        }
                        catch(Exception ex)
                        {
                            // A failure here is only traced; the type switch and loaded variables
                            // are kept.
                            SC_Trace.Write("Could not update existing connection strings: {0}", ex.ToString());	
                        }
                        PopulateListView();
                        // Returns before the cell updates below, since the grid was just rebuilt.
                        return;
                    }                
                    lblStatus.Text = Global.GetString("ADVSQLSERVER_DBINVALID");
                    SC_Trace.Write("Set DB label to : {0}", lblStatus.Text);                    
                }
                
            }
            else
            {                
                lblStatus.Text = Global.GetString("ADVSQLSERVER_DBCREATE");
            }
            // Cell updates are written into row _row, and a failure here is only traced.
            try
            {                
				lstDBcons.UpdateCell(_row, 1, linklblSvrname.Text);
				lstDBcons.UpdateCell(_row, 2, lblStatus.Text);
                lstDBcons.UpdateCell(_row, 0, linklblDBname.Text);
            }
            catch (Exception)
            {
                SC_Trace.Write("Could not update cell");                
            }
            
        }

        /// <summary>
        /// Prepares the sub panel to configure every database at once, with the server defaulting
        /// to [HOSTSERVERDBSQLSERVER] or, when that is empty, this machine's host name.
        /// </summary>
        void BtnAllClick(object sender, EventArgs e)
        {
            Global.sSqlServer = Config.GetVariable("[HOSTSERVERDBSQLSERVER]");
            if (string.IsNullOrEmpty(Global.sSqlServer))
            {
                Global.sSqlServer = Dns.GetHostName();
            }

            _configureAll = true;
            dbPanel.Visible = true;
            dbPanel.BringToFront();
            var dbstruct = Global.ProductConfig.DataModel.DataStructures[Global.ProductConfig.DataStructureType];
            // Seeds the global connection string from the structure when nothing has set it yet,
            // so the sub panel always opens with some server.
            if (string.IsNullOrEmpty(Global.sDbConnectionString))
            {
                Global.sDbConnectionString = dbstruct.ConnectionString;
            }
            var sqlconInfo = DatabaseFunctions.GetDBConnectionInfo(Global.sDbConnectionString);

            var frm = dbPanel.Controls[0] as SQLSvrPanel;
            if (frm != null)
            {                
                frm.SetSqlConfigAll(true);                
                frm.SetSqlServerInfo(sqlconInfo);
                // ALL shows the full dialog, while a single row opens at MINIMUM.
                frm.DialogLevel = UILEVEL.ALL;
                frm.SetDBName(Config.GetVariable("[HOSTSERVERDBNAME]"), "[HOSTSERVERDBNAME]");
            }
            else
            {
                throw new Exception("Could not populate control");
            }

            var frmParent = ParentForm as Main;
            if (frmParent != null)
            {
                frmParent.btnOk.Location = frmParent.btnNext.Location;
                frmParent.btnOk.ButtonBorderMask = Resources.middle;
                frmParent.btnOk.Visible = true;
                frmParent.btnNext.Visible = false;
                _subPanelActive = true;
                frmParent.CancelBackNavEvent = true;
                frmParent.AwaitingPanelOK = true;
                frmParent.btnBack.Visible = false;
                frmParent.btnOk.ButtonBorderMask = Resources.left;
            }
        }


        /// <summary>
        /// Returns true when finishing must stop: the login lacks the dbcreator or securityadmin
        /// server role, or an existing database has neither expected GUID. Existing databases of
        /// the right type do not stop it; they are only logged.
        /// </summary>
        private bool DoDBsExist()
        {
            // check if we have create permission
            var dbinfo = Global.ProductConfig.DataModel.DataStructures[Global.ProductConfig.DataStructureType].Databases["[HOSTSERVERDBNAME]"];
            var functions = new DatabaseFunctions(Global.ProductConfig.SqlTimeout);
            // Roles are checked on the master connection of the database keyed
            // "[HOSTSERVERDBNAME]".
            if (!DatabaseFunctions.TestServerPermissions(dbinfo.MainConnection.RuntimeDbInfo.MasterConnectionString, "dbcreator"))
            {
                SourceCodeLog.LogMsg("AdvancedSQLPanel", Global.GetString("ADVSQLSERVER_NOT_OWNER"), SourceCodeLog.MSG_ID.CRITICAL_EXCEPTION);
                Global.MsgBox(ParentForm, Global.GetString("ADVSQLSERVER_NOT_OWNER"), MsgBoxType.Failure);
                return true;
            }

            if (!DatabaseFunctions.TestServerPermissions(dbinfo.MainConnection.RuntimeDbInfo.MasterConnectionString, "securityadmin"))
            {
                SourceCodeLog.LogMsg("AdvancedSQLPanel", Global.GetString("ADVSQLSERVER_NOT_SECURITYADMIN"), SourceCodeLog.MSG_ID.CRITICAL_EXCEPTION);
                Global.MsgBox(ParentForm, Global.GetString("ADVSQLSERVER_NOT_SECURITYADMIN"), MsgBoxType.Failure);
                return true;
            }

            foreach (ProductConfig.CfgDatabaseInfo db in Global.ProductConfig.DataModel.DataStructures[Global.ProductConfig.DataStructureType].Databases)
            {
                var dbname = db.MainConnection.RuntimeDbInfo.DatabaseName;
                if (functions.TestDBConnection(dbname, db.MainConnection.RuntimeDbInfo.MasterConnectionString))
                {
                    if (!Config.ValidDBType(dbname, db.MainConnection.RuntimeDbInfo.MasterConnectionString, db.DbGuid))
                    {
                        if (!Config.ValidDBType(dbname, db.MainConnection.RuntimeDbInfo.MasterConnectionString, db.AltGuid))
                        {
                            SourceCodeLog.LogMsg("AdvancedSQLPanel", Global.GetString("ADVSQLSERVER_DBWRONGTYPE"), SourceCodeLog.MSG_ID.CRITICAL_EXCEPTION);
                            Global.MsgBox(ParentForm, dbname + Global.GetString("ADVSQLSERVER_DBWRONGTYPE"), MsgBoxType.Failure);
                            return true;
                        }
                    }
                    SourceCodeLog.LogMsg("AdvancedSQLPanel", dbname + " exists", SourceCodeLog.MSG_ID.CRITICAL_EXCEPTION);
                    // For the host database, the global connection string is pointed at that
                    // database.
                    if (db.MainConnection.DbNameToken.Equals("[HOSTSERVERDBNAME]"))
                    {
                        Global.sDbConnectionString = db.MainConnection.RuntimeDbInfo.ConnectionString;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Inside a domain, and only when the product asks for the check, the current user must be
        /// in the SDDL alias groups "DU" or "DA"; otherwise a message is shown and false is
        /// returned. Outside a domain the result is always true.
        /// </summary>
        public bool DomainFixes()
        {
            // domain checks - if not start
            if (Network.IsInDomain() && Global.ProductConfig.Domainusercheck)
            {
                var aCurrentUser = Global.CurrentWindowsPrincipal;
                if (!aCurrentUser.IsInRole(new SecurityIdentifier("DU")) && !aCurrentUser.IsInRole(new SecurityIdentifier("DA")))
                {
                    SourceCodeLog.LogMsg("AdvancedSQLPanel", Global.GetString("WELCOME_NOT_DOMAINUSER"), SourceCodeLog.MSG_ID.CRITICAL_EXCEPTION);
                    Global.MsgBox(ParentForm, Global.GetString("WELCOME_NOT_ADMIN_HEADING"), Global.GetString("WELCOME_NOT_DOMAINUSER"), MessageBoxButtons.OK);
                    return false;
                }
            }
            //end domain checks
            return true;            
        }

        /// <summary>
        /// Validates the specific database to be valid for Setup Manager installation
        /// </summary>
        /// <param name="errorMessage">The error message when in an invalid state</param>
        /// <returns>true if the database is valid</returns>
        private bool ValidateDatabase(out string errorMessage)
        {
            // Used on the Azure path: checks case sensitivity on the first database's server, then
            // that every database connection opens, and stops at the first failure with its
            // message.
            errorMessage = string.Empty;
            var dbFuncs = new DatabaseFunctions();
            var connectionString = Global.ProductConfig.DataModel.DataStructures[Global.ProductConfig.DataStructureType].Databases.First().MainConnection.RuntimeDbInfo.ConnectionString;
            if(!dbFuncs.SqlSvrIsCaseInsensitive(connectionString))
            {
                errorMessage = Global.GetString("ADVSQLSERVER_NOT_CASE_INSENSITIVE") + String.Format(": {0}", connectionString);
                return false;
            }

            foreach (var dbInfo in Global.ProductConfig.DataModel.DataStructures[Global.ProductConfig.DataStructureType].Databases)
            {
                if(!DatabaseFunctions.TestConnection(dbInfo.MainConnection.RuntimeDbInfo.ConnectionString))
                {
                    errorMessage = Global.GetString("ADVSQLSERVER_CONNECTION_FAIL") + String.Format(": {0}", dbInfo.MainConnection.RuntimeDbInfo.DatabaseName);
                    return false;
                }
            }

            var strings = Global.ProductConfig.DataModel.DataStructures[Global.ProductConfig.DataStructureType];
            // On success, the structure's connection string becomes the first database's.
            strings.ConnectionString = connectionString;
            return true;
        }

        /// <summary>
        /// Decides whether the wizard may leave this panel. Azure connections take their own
        /// shorter path; other servers go through role, existence, connectivity, case-sensitivity,
        /// version and legacy checks, and any failing check returns false.
        /// </summary>
        public override bool FinishPanel()
        {
            var connStr =  Global.ProductConfig.DataModel.DataStructures[Global.ProductConfig.DataStructureType].Databases.First().MainConnection.RuntimeDbInfo.ConnectionString;
            // Under that license, a database version not allowed for upgrade stops here.
            if (Global.ProductConfig.BelberaLicense && !Global.IsDBVersionAllowed(connStr))
            {
                Global.MsgBox(null, Global.GetString("BP_RC_UPGRADE_HEADER"), Global.GetString("BP_RC_WRONG_UPGRADE"), MessageBoxButtons.OK);
                return false;
            }
            if (!Database.CheckRoleExcludes(connStr, ParentForm))
            {
                return false;
            }

            // The Azure path repeats the domain check through DomainFixes and uses
            // ValidateDatabase instead of the per-server role and connection checks.
            if (DatabaseFunctions.IsAzure(connStr, false))
            {
                if (!DomainFixes())
                {
                    return false;
                }
                string validationError;
                if (!ValidateDatabase(out validationError))
                {
                    Global.MsgBox(ParentForm, validationError, MsgBoxType.Failure);
                    return false;
                }
                // An empty load-balancer name takes the NLB host when [ISNLB] is "true", or else
                // this host, e.g. "app01" with FQDN "corp.local" gives "app01.corp.local".
                if (string.IsNullOrEmpty(Config.GetVariable("[LBHOSTSERVERNAME]").Trim()))
                {
                    if(Config.GetVariable("[ISNLB]").Equals("true", StringComparison.OrdinalIgnoreCase))
                    {
                        Config.SetVariable("[LBHOSTSERVERNAME]", Global.sLBHostServer);
                        Config.SetVariable("[LBHOSTSERVERFQDN]", Global.sLBHostServer);
                    }
                    else
                    {
                        Config.SetVariable("[LBHOSTSERVERNAME]", Global.sHostServer);
                        Config.SetVariable("[LBHOSTSERVERFQDN]", Global.sHostServer + "." + Config.GetVariable("[FQDN]")); 
                    }
                }
                
                // populate some variables if we don't have them
                if (string.IsNullOrEmpty(Config.GetVariable("[K2HOSTCONNECTIONSTRING]")))
                {
                    // [LBHOSTSERVERNAME] is set above first so that ReplaceVars can resolve the
                    // Host= placeholder.
                    Config.SetVariable("[K2HOSTCONNECTIONSTRING]", Config.ReplaceVars("Integrated=True" + ";IsPrimaryLogin=True" + ";Authenticate=True" + ";EncryptedPassword=False" + ";Host=[LBHOSTSERVERNAME]" + ";Port=[HOSTSERVERPORT]"));
                    Config.SetVariable("[K2WFCONNECTIONSTRING]", Config.ReplaceVars("Integrated=True" + ";IsPrimaryLogin=True" + ";Authenticate=True" + ";EncryptedPassword=False" + ";Host=[LBHOSTSERVERNAME]" + ";Port=[WORKFLOWSERVERPORT]"));
                }
                
                // check for clean
                CheckIfCreate();
                if (!ValidateIntermVersion())
                {
                    return false;
                }
                return true;
            }


            // domain checks - if not start
            if (Network.IsInDomain() && Global.ProductConfig.Domainusercheck)
            {
                var aCurrentUser = Global.CurrentWindowsPrincipal;
                if (!aCurrentUser.IsInRole(new SecurityIdentifier("DU")) && !aCurrentUser.IsInRole(new SecurityIdentifier("DA")))
                {
                    SourceCodeLog.LogMsg("AdvancedSQLPanel", Global.GetString("WELCOME_NOT_DOMAINUSER"), SourceCodeLog.MSG_ID.CRITICAL_EXCEPTION);
                    Global.MsgBox(ParentForm, Global.GetString("WELCOME_NOT_ADMIN_HEADING"), Global.GetString("WELCOME_NOT_DOMAINUSER"), MessageBoxButtons.OK);
                    return false;
                }
            }
            //end domain checks          
            
            //check if we already have a db, abort installation if we do.
            if (DoDBsExist() || !SqlConnectionsValid() || !AllSqlServersCaseInsensitive())
            {
                // The checks run in order and evaluation stops at the first failure; each reports
                // its own message.
                return false;
            }
            
            if (string.IsNullOrEmpty(Config.GetVariable("[LBHOSTSERVERNAME]").Trim()))
            {
                if (Config.GetVariable("[ISNLB]").Equals("true", StringComparison.OrdinalIgnoreCase))
                {
                    Config.SetVariable("[LBHOSTSERVERNAME]", Global.sLBHostServer);
                    Config.SetVariable("[LBHOSTSERVERFQDN]", Global.sLBHostServer);
                }
                else
                {
                    Config.SetVariable("[LBHOSTSERVERNAME]", Global.sHostServer);
                    Config.SetVariable("[LBHOSTSERVERFQDN]", Global.sHostServer + "." + Config.GetVariable("[FQDN]"));
                }
                    
            }
            
            // populate some variables if we don't have them
            if (string.IsNullOrEmpty(Config.GetVariable("[K2HOSTCONNECTIONSTRING]")))
            {
                Config.SetVariable("[K2HOSTCONNECTIONSTRING]", Config.ReplaceVars("Integrated=True" + ";IsPrimaryLogin=True" + ";Authenticate=True" + ";EncryptedPassword=False" + ";Host=[LBHOSTSERVERNAME]" + ";Port=[HOSTSERVERPORT]"));
                Config.SetVariable("[K2WFCONNECTIONSTRING]", Config.ReplaceVars("Integrated=True" + ";IsPrimaryLogin=True" + ";Authenticate=True" + ";EncryptedPassword=False" + ";Host=[LBHOSTSERVERNAME]" + ";Port=[WORKFLOWSERVERPORT]"));
            }
            
            // check for clean
            CheckIfCreate();
            // Runs after CheckIfCreate, so it checks the databases of whichever structure type
            // that call left in place.
            if (!ValidateIntermVersion())
            {
                return false;
            }

            // legacy check
            if (Global.ProductConfig.DataStructureType == ProductConfig.StructureType.LegacyV2)
            {
                // Legacy structures are refused outright after the message.
                Global.MsgBox(ParentForm, Global.GetString("MSGBOX_WARNING"), string.Empty, MessageBoxButtons.OK, MsgBoxType.Failure, true, Global.GetString("LEGACY_DB_NOT_SUPPORTED"), new LinkLabel.Link(53, 30, Global.GetString("LEGACY_DB_NOT_SUPPORTED_LINK")), null);
                
                return false;
            }
            return true;
        }

        /// <summary>
        /// When the sub panel is open, leaving the panel only closes it and restores the buttons,
        /// without base deactivation. Otherwise the connections are validated silently, which
        /// refreshes the connection variables before base deactivation.
        /// </summary>
        public override void PanelDeActivate()
        {
            if (_subPanelActive)
            {
                dbPanel.SendToBack();
                dbPanel.Visible = false;
                (ParentForm as Main).btnOk.Visible = false;
                (ParentForm as Main).btnNext.Visible = true;
                _subPanelActive = false;
                return;
            }
            SqlConnectionsValid(false);
            base.PanelDeActivate();
        }


        /// <summary>
        /// The grid is rebuilt on every activation, so changes made elsewhere in the wizard show up
        /// here.
        /// </summary>
        public override void ActivatePanel()
        {
            base.ActivatePanel();
            PopulateListView();
            
            if ((ParentForm as Main).btnNext.Visible)
                (ParentForm as Main).btnNext.Focus();
            // Lets the wizard move past this panel on its own in automatic runs.
            ContinueIfAuto("SQL Panel");
        }
        /// <summary>
        /// Collects databases whose stored "VERSION" equals one fixed version string. It fails with
        /// a message only when the product enforces the check and at least one match exists.
        /// </summary>
        public bool ValidateIntermVersion()
        {
            SC_Trace.Write("Validate interm version");
            var invalidDatabases = new List<string>();
            //for each db in this prod config, check the DB version against the hardcoded bad value
            foreach (ProductConfig.CfgDatabaseInfo db in Global.ProductConfig.DataModel.DataStructures[Global.ProductConfig.DataStructureType].Databases)
            {
                Version dbVersion = DatabaseFunctions.GetDbVersion(Config.GetVariable(db.MainConnection.ConnectionStringToken), "VERSION");
                // Databases whose version cannot be read give null and are skipped.
                if (dbVersion != null && dbVersion.ToString().Equals("4.10100.1420.0"))
                {
                    string dbName = Config.GetVariable(db.MainConnection.DbNameToken);
                    SC_Trace.Write("Database in invalid state found: {0}", dbName);
                    invalidDatabases.Add(dbName);
                }                    
            }

            if (Global.ProductConfig.EnforceDbVersionNode && invalidDatabases.Count > 0)
            {                
                Global.MsgBox(ParentForm, string.Format(Global.GetString("INVALIDDBVERSIONDETECTED"), "4.10100.1420.0"), MsgBoxType.Failure);
                return false;
            }
            SC_Trace.Write("Db state valid, EnforceDbVersionNode ={0}", Global.ProductConfig.EnforceDbVersionNode);
            return true;

        }

        /// <summary>
        /// Disposes the designer container before the base control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the read-only grid, the Change All button, and dbPanel, which is docked
        /// to fill and hidden so that, when shown, it covers the grid.
        /// </summary>
        private void InitializeComponent()
        {
            this.dbPanel = new System.Windows.Forms.Panel();
            this.btnAll = new SC_Button.SC_Button();
            this.lstDBcons = new DetailList();
            ((System.ComponentModel.ISupportInitialize)(this.lstDBcons)).BeginInit();
            this.SuspendLayout();
            // 
            // lblHeading
            // 
            this.lblHeading.BackColor = System.Drawing.Color.FromArgb(249, 250, 248);
            this.lblHeading.Font = new System.Drawing.Font("Verdana", 12F);
            this.lblHeading.Location = new System.Drawing.Point(20, 23);
            // 
            // lblInfo
            // 
            this.lblInfo.BackColor = System.Drawing.Color.FromArgb(249, 250, 248);
            this.lblInfo.Font = new System.Drawing.Font("Verdana", 8.25F);
            this.lblInfo.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            this.lblInfo.Location = new System.Drawing.Point(22, 327);
            this.lblInfo.MaximumSize = new System.Drawing.Size(498, 46);
            this.lblInfo.MinimumSize = new System.Drawing.Size(498, 40);
            this.lblInfo.Size = new System.Drawing.Size(498, 40);
            // 
            // dbPanel
            // 
            this.dbPanel.BackColor = System.Drawing.Color.FromArgb(249, 250, 248);
            this.dbPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dbPanel.Location = new System.Drawing.Point(0, 0);
            this.dbPanel.Name = "dbPanel";
            this.dbPanel.Size = new System.Drawing.Size(551, 370);
            this.dbPanel.TabIndex = 19;
            this.dbPanel.Visible = false;
            // 
            // btnAll
            // 
            this.btnAll.BackColor = System.Drawing.Color.White;
            this.btnAll.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnAll.ButtonBorderMask = null;
            this.btnAll.ButtonDownBottomColour = System.Drawing.Color.FromArgb(232, 239, 229);
            this.btnAll.ButtonDownTopColour = System.Drawing.Color.FromArgb(232, 239, 229);
            this.btnAll.ButtonFocusImage = null;
            this.btnAll.ButtonImage = null;
            this.btnAll.ButtonImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnAll.ButtonPressedBottomColour = System.Drawing.Color.FromArgb(206, 231, 247);
            this.btnAll.ButtonPressedTopColour = System.Drawing.Color.FromArgb(206, 231, 247);
            this.btnAll.ButtonUpBottomColour = System.Drawing.Color.White;
            this.btnAll.ButtonUpTopColour = System.Drawing.Color.White;
            this.btnAll.cursor = System.Windows.Forms.Cursors.Hand;
            this.btnAll.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnAll.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnAll.disabledFontForeColor = System.Drawing.Color.Gray;
            this.btnAll.enabled = true;
            this.btnAll.enabledFontForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            this.btnAll.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold);
            this.btnAll.ForeColor = System.Drawing.Color.FromArgb(51, 63, 76);
            this.btnAll.HasBorder = true;
            this.btnAll.imagePadding = new System.Windows.Forms.Padding(0);
            this.btnAll.Location = new System.Drawing.Point(429, 293);
            this.btnAll.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.btnAll.Name = "btnAll";
            this.btnAll.Size = new System.Drawing.Size(94, 29);
            this.btnAll.TabIndex = 83;
            this.btnAll.text = "Change &All";
            this.btnAll.SC_Button_Clicked += new SC_Button.SC_Button.SC_Button_ClickEventr(this.BtnAllClick);
            // 
            // lstDBcons
            // 
            this.lstDBcons.AllowUserToAddRows = false;
            this.lstDBcons.AllowUserToDeleteRows = false;
            this.lstDBcons.AllowUserToResizeRows = false;
            this.lstDBcons.BackgroundColor = System.Drawing.Color.White;
            this.lstDBcons.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.lstDBcons.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            this.lstDBcons.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.lstDBcons.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.lstDBcons.Location = new System.Drawing.Point(25, 59);
            this.lstDBcons.Name = "lstDBcons";
            this.lstDBcons.ReadOnly = true;
            this.lstDBcons.RowHeadersVisible = false;
            this.lstDBcons.RowTemplate.Height = 16;
            this.lstDBcons.Size = new System.Drawing.Size(498, 227);
            this.lstDBcons.StandardTab = true;
            this.lstDBcons.TabIndex = 1;
            this.lstDBcons.TabStop = false;
            // 
            // AdvancedSqlPanel
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.FromArgb(249, 250, 248);
            this.Controls.Add(this.lstDBcons);
            this.Controls.Add(this.dbPanel);
            this.Controls.Add(this.btnAll);
            this.Name = "AdvancedSqlPanel";
            this.Load += new System.EventHandler(this.AdvancedSqlPanel_Load);
            this.Controls.SetChildIndex(this.btnAll, 0);
            this.Controls.SetChildIndex(this.dbPanel, 0);
            this.Controls.SetChildIndex(this.lstDBcons, 0);
            this.Controls.SetChildIndex(this.lblHeading, 0);
            this.Controls.SetChildIndex(this.lblInfo, 0);
            ((System.ComponentModel.ISupportInitialize)(this.lstDBcons)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Fonts are created before the columns, and both are set up before any population of the
        /// grid.
        /// </summary>
        private void AdvancedSqlPanel_Load(object sender, EventArgs e)
        {
            LocalizePanel();
            PrepareListView();
        }
    }


}
