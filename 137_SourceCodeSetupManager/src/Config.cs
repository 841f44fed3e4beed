/*
 * Manages the installer's global variable store and wizard setup. It reads and writes token values
 * in Global.ConfigVariables, in a per-machine XML blob held under one token, in an override string
 * and in a silent-install list, and it loads stored values from the SQL configuration database. A
 * typical run finds the connection string in Configuration.config, detects the data structure type
 * by matching the database's stored GUID, copies Configuration table rows in through SetVariable,
 * and then layers machine, path and domain defaults that mostly only fill blanks. GetDialogs
 * afterwards filters and orders the wizard panels into Global.aDialogs for SetDialogs and
 * SetPanels to use. Other members build config-file edit lists, disk-space estimates and
 * silent-install XML. Nearly everything reads or mutates static Global state, so results depend on
 * which of these methods have already run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.DirectoryServices.ActiveDirectory;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using SourceCode.Install.Common;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.Release;
using SourceCode.Install.Windows;
using SourceCode.SetupManager.Files;
using SourceCode.SetupManager.Panels;

namespace SourceCode.SetupManager
{
    /// <summary>
    ///     A class containing configurable elements of the K2 Setup Manager.
    /// </summary>
    internal class Config
    {
        /// <summary>
        /// Win32 call used by CheckDiskSpace. Of its three outputs, the code reads the third, which
        /// is the total free bytes on the volume rather than the bytes free to the calling user.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool GetDiskFreeSpaceEx(string lpDirectoryName,
            out ulong lpFreeBytesAvailable,
            out ulong lpTotalNumberOfBytes,
            out ulong lpTotalNumberOfFreeBytes);

        private static Form _mainForm;

        public static Form MainForm
        {
            get { return _mainForm; }

            set { _mainForm = value; }
        }

        /// <summary>
        /// Reports whether the configuration database named in Configuration.config can be opened.
        /// The file is looked up under the setup directory, then at the older configuration path,
        /// then as a bare name. Only a failed open or close counts as false: a missing node or
        /// malformed XML throws from the lines outside the try and reaches the caller.
        /// </summary>
        public static bool CheckDBConnection()
        {
            var cExist = false;
            var connection = "";
            var fPath = Path.Combine(Global.ProductConfig.SetupDir, "Configuration.config");
            SC_Trace.Write("Using config file: {0}", fPath);
            if (!File.Exists(fPath))
            {
                SC_Trace.Write("Config file does not exist using alternate");
                if (File.Exists(Global.ProductConfig.OldConfigurationConfig))
                {
                    fPath = Global.ProductConfig.OldConfigurationConfig;
                }
                else
                {
                    // A bare file name resolves against the process's current directory, so this
                    // last fallback depends on where the installer was started.
                    fPath = "Configuration.config";
                }
            }
            else
            {
                SC_Trace.Write("Config file exists");
            }

            if (File.Exists(fPath))
            {
                var doc = new XmlDocument();
                doc.Load(fPath);
                // Expects a configurationdatabase element under the root holding an add element
                // whose key attribute is exactly connectionString. The connection string is taken
                // from that element's value attribute.
                connection = ((XmlElement)doc.DocumentElement.SelectSingleNode("configurationdatabase").SelectSingleNode("add [@key = 'connectionString']")).GetAttribute("value").ToString();
                try
                {
                    SC_Trace.Write("Try opening connection to sql server.");
                    // The connection is opened and closed only to prove it is reachable; nothing
                    // is queried. Any exception, including a malformed connection string, maps to
                    // false.
                    var myConnection = new SqlConnection {ConnectionString = connection};
                    myConnection.Open();
                    myConnection.Close();
                    cExist = true;
                }
                catch
                {
                    cExist = false;
                }
            }
            else
            {
                SC_Trace.Write("Found not config file to check connection strings");
            }

            SC_Trace.Write("Connection Exist: {0}", cExist);
            return cExist;
        }

        /// <summary>
        /// Reads one value from HostServer.Configuration by token. Single quotes in the token are
        /// doubled before being spliced into the SQL text, so [A'B] becomes [A''B], and a null
        /// token queries for the empty string. An empty connectionString falls back to the
        /// installed one. A missing row or null first result yields string.Empty, so callers cannot
        /// tell an absent token from one stored empty.
        /// </summary>
        public static string GetVariableFromDb(string token, String connectionString = "")
        {
            var result = string.Empty;
            var query = string.Format("SELECT [VariableValue] FROM [HostServer].[Configuration] WHERE [VariableToken] = '{0}'", (token ?? string.Empty).Replace("'", "''"));
            if (string.IsNullOrEmpty(connectionString))
            {
                connectionString = GetInstalledConnectionStr();
            }

            var queryResults = DBQuery.RunQuery(query, connectionString, true);
            if (queryResults.FirstResult != null)
            {
                result = queryResults.FirstResult;
            }

            return result;
        }

        /// <summary>
        /// Populates Global.ConfigVariables for the current run and then patches in values that
        /// later steps read. An installed product loads from the database once per process, guarded
        /// by bLoadedVarsFromDB. A fresh install instead detects the structure, seeds database
        /// tokens from the data model and applies the no-database defaults. The remaining steps run
        /// in both cases and mostly fill only blanks, ending with a license-key refresh and a
        /// structure re-check.
        /// </summary>
        public static void GetVarsFromDb()
        {
            if (Global.ProductConfig.ProductInstalled)
            {
                if (!Global.bLoadedVarsFromDB)
                {
                    SC_Trace.Write("Variables not loaded from DB yet.");
                    try
                    {
                        // The encryption flag is set before loading because SetVariable reads
                        // [USESQLENCRYPTION] to decide whether encrypted tokens must be decrypted
                        // from the database. The single-argument load below also runs
                        // DetectDataStructure first.
                        EnsureEncryptionVariable(GetInstalledConnectionStr());
                        GetVarsFromDb(GetInstalledConnectionStr());
                    }
                    catch
                    {
                        // Any failure, including an unreachable server, is logged at info level
                        // only. The method then continues with whatever variables were already
                        // set.
                        SourceCodeLog.LogMsg("Config.cs", "Unable to retrieve variables.", SourceCodeLog.MSG_ID.Info);
                    }
                }
            }
            else
            {
                // On a fresh install the order matters. The structure type is set first because
                // InitDbVariables indexes the data model by it. The encryption flag follows, then
                // the database tokens, then the no-database defaults, and last the general
                // defaults.
                var conn = GetInstalledConnectionStr();
                DetectDataStructure(conn);
                EnsureEncryptionVariable(conn);
                InitDbVariables();
                setDefaultVariablesNoDb();
                setDefaultVariables();
            }

            // This uses ContainsKey rather than emptiness. The four mail-server tokens are created
            // as empty strings only when the first one is missing entirely; an existing but empty
            // entry is left alone.
            if (!Global.ConfigVariables.ContainsKey("[EXCHANGEDEFAULTSERVER]"))
            {
                SetVariable("[EXCHANGEDEFAULTSERVER]", string.Empty);
                SetVariable("[EXCHANGEDEFAULTSTORAGEGROUP]", string.Empty);
                SetVariable("[EXCHANGEDEFAULTMAILBOXDATABASE]", string.Empty);
                SetVariable("[EWSURL]", string.Empty);
            }

            if (string.IsNullOrEmpty(GetVariable("[ISNLB]")))
            {
                // After this, [ISNLB] holds either the stored value or "false", never an empty
                // string.
                SetVariable("[ISNLB]", "false");
            }

            // An anonymous SMTP connection string is derived only when [SMTP] is set and
            // [EXCHANGEONLINE] is not "true" in any letter case. The string joins Port, TLS and
            // Host Name from MailServer's parse of [SMTP], then Authentication=Anonymous, and it
            // is written only if the token is still blank.
            if (!VariableEmpty("[SMTP]") && !GetBoolVariable("[EXCHANGEONLINE]"))
            {
                var server = new MailServer(GetVariable("[SMTP]"), Global.ProductConfig.SMTPTimeout > 0);

                SetVariableIfEmpty("[SMTPCONNECTIONSTRINGANONYMOUS]", "Port=" + server.Port + ";" +
                                                                      "TLS=" + server.SmtpTls + ";" +
                                                                      "Host Name=" + server.DnsName + ";" +
                                                                      "Authentication=Anonymous");
            }
            else
            {
                // This should be populated when retrieving from DB if it's already exists.
                SetVariableIfEmpty("[SMTPCONNECTIONSTRINGANONYMOUS]", "");
            }

            // The authenticated connection string defaults to the anonymous one. After this line
            // it is empty only when no anonymous string was available either.
            SetVariableIfEmpty("[SMTPCONNECTIONSTRING]", GetVariable("[SMTPCONNECTIONSTRINGANONYMOUS]"));
            SetVariableIfEmpty("[SMTPUSER]", string.Empty);
            SetVariableIfEmpty("[SMTPUSERPASS]", string.Empty);
            SetVariableIfEmpty("[SERVICEACCOUNTK2FQN]", string.Empty);

            if (VariableEmpty("[NOTIFYEMAIL]"))
            {
                // A blank notification address is read from the first sendmailfrom element in the
                // event bus server config under the install directory. If anything fails,
                // including a missing file or element, a fixed fallback address is used instead.
                SC_Trace.Write("Attempt to populate [NOTIFYEMAIL] empty variable");
                string notifyEmail;
                try
                {
                    var ebConfigPath = Path.Combine(Global.ProductConfig.InstallDir, @"Host Server\Bin\SourceCode.EventBus.Server.config");
                    var ebDoc = new XmlDocument();
                    ebDoc.Load(ebConfigPath);
                    // SelectSingleNode returns null when the element is missing, and reading
                    // InnerText then throws into the catch. A missing element therefore gets the
                    // same fallback as a missing file.
                    notifyEmail = ebDoc.SelectSingleNode("//sendmailfrom").InnerText;
                }
                catch
                {
                    SC_Trace.Write("Could not load notify mail from eventbus.server.config file, defaulting to system@workflow.example");
                    notifyEmail = "system@workflow.example";
                }

                SetVariable("[NOTIFYEMAIL]", notifyEmail);
            }
            else
            {
                // When a value already exists, it is copied to [OLDNOTIFYEMAIL], keeping the value
                // held at load time next to the one later steps may change.
                SetVariable("[OLDNOTIFYEMAIL]", GetVariable("[NOTIFYEMAIL]"));
            }

            // Only a non-empty value is reset to "false"; a blank token stays blank.
            if (!VariableEmpty("[POINTTOPEARLUPGRADE]"))
            {
                // reset this value for upgrading purposes
                SetVariable("[POINTTOPEARLUPGRADE]", "false");
            }

            // Cleared on every call, so the flag starts as "False" each run until a later step
            // sets it.
            SetVariable("[EXCHANGE_CHANGED]", "False");

            if (VariableEmpty("[SKIP_PANELS]"))
            {
                SetVariable("[SKIP_PANELS]", "False");
            }

            if (VariableEmpty("[SHAREPOINT_HIGHTRUST_ISSUER_ID]"))
            {
                // A fresh GUID is generated only while the token is blank. Once set, later calls
                // and values loaded from the database keep the existing identifier.
                SetVariable("[SHAREPOINT_HIGHTRUST_ISSUER_ID]", Guid.NewGuid().ToString());
            }

            EnsureDomainVariables();

            SC_Trace.Write("DB connection updated, get license keys from DB");
            // License keys are fetched only after all variables are settled.
            // EnsureDataStructureTypeIsSet runs last because its re-detection reads
            // [HOSTSERVERCONNECTIONSTRING].
            Global.GetLicenseKey();
            EnsureDataStructureTypeIsSet();
        }

        /// <summary>
        /// Sets [USESQLENCRYPTION], with the stored database value winning. With no stored value,
        /// it becomes True only when no [AZURE_THUMBPRINT] row exists and the product's default
        /// encryption type is "SQL"; otherwise it becomes False. The thumbprint is looked up
        /// through the installed connection string, since an empty argument means that. The bool
        /// overload of SetVariable writes "True" or "False".
        /// </summary>
        private static void EnsureEncryptionVariable(string connection)
        {
            var encryption = GetVariableFromDb("[USESQLENCRYPTION]", connection);
            if (!string.IsNullOrEmpty(encryption))
            {
                SetVariable("[USESQLENCRYPTION]", encryption);
            }
            else
            {
                SetVariable("[USESQLENCRYPTION]",
                    string.IsNullOrEmpty(GetVariableFromDb("[AZURE_THUMBPRINT]", string.Empty))
                    && Global.ProductConfig.DefaultEncryptionType.Equals("SQL"));
            }
        }

        /// <summary>
        /// Repair and VSUpdate runs can arrive with the structure type still Empty or Clean. In
        /// that case this forces DetectDataStructure against the stored host server connection, so
        /// later data-model lookups use the structure of the database actually connected. Any other
        /// combination keeps the current type.
        /// </summary>
        private static void EnsureDataStructureTypeIsSet()
        {
            if ((Global.ProductConfig.DataStructureType == ProductConfig.StructureType.Empty ||
                 Global.ProductConfig.DataStructureType == ProductConfig.StructureType.Clean) &&
                (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.Repair ||
                 Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.VSUpdate))
            {
                SC_Trace.Write("Datastructe type: {0} and InstallType is {1}", Global.ProductConfig.DataStructureType, Global.ProductConfig.InstallType);
                SC_Trace.Write("Run database structure detection again to make sure the connected database is valid.");
                DetectDataStructure(GetVariable("[HOSTSERVERCONNECTIONSTRING]"), true);
            }
            else
            {
                SC_Trace.Write("No need to re-detect data strucutre");
            }
        }

        /// <summary>
        /// Validates that the connection targets a host server database of the current structure
        /// type, then copies every Configuration row into the variable store through SetVariable.
        /// forceReload clears the once-per-process guard. The tail after the load block always
        /// runs, so defaults, the installer label, license keys and the structure re-check are
        /// applied even when nothing was loaded.
        /// </summary>
        public static void GetVarsFromDb(String sConnection, bool forceReload)
        {
            SC_Trace.WriteIndent("Start Get Vars From DB");
            SC_Trace.Write("Connectionstring: " + sConnection);
            EnsureEncryptionVariable(sConnection);
            
            var totalNum = 0;
            if (forceReload)
            {
                SC_Trace.Write("Flagged to force reload.");
                Global.bLoadedVarsFromDB = false;
            }
            // Stored globally before any loading. SetEncryptedVariable prefers this connection
            // when it points to a host server database, so encrypted rows decrypt against the
            // database being loaded.
            Global.sHostServerDbConnectionString = sConnection;

            if (!Global.bLoadedVarsFromDB)
            {
                // Indexing by the current structure type assumes DetectDataStructure or a caller
                // has already set it. The [HOSTSERVERDBNAME] entry supplies the expected GUIDs and
                // a default database name.
                var dbInformation = Global.ProductConfig.DataModel.DataStructures[Global.ProductConfig.DataStructureType].Databases["[HOSTSERVERDBNAME]"];
                var database = GetVariable("[HOSTSERVERDBNAME]");
                if (string.IsNullOrEmpty(database))
                {
                    var cinfo = dbInformation.MainConnection.RuntimeDbInfo;
                    database = cinfo.DatabaseName;
                }

                // Always get the db from the specified connection first.
                var csb = new SqlConnectionStringBuilder(sConnection);
                var database1 = csb.InitialCatalog;

                var guid = string.Empty;
                bool dbValid = false;

                // The catalog in the connection string overrides the configured name unless that
                // catalog is master. For example, with [HOSTSERVERDBNAME] = HostDb and Initial
                // Catalog=HostDbTest, the load uses HostDbTest; with Initial Catalog=master, the
                // configured HostDb is kept.
                if (!string.Equals(database, database1, StringComparison.OrdinalIgnoreCase) && !string.Equals(database1, "master", StringComparison.OrdinalIgnoreCase))
                {
                    database = database1;
                }

                var dbFunctions = new DatabaseFunctions(Global.ProductConfig.SqlTimeout);
                // If the database is unreachable, loading is skipped entirely and control falls to
                // InitDbVariables, which only fills blank database tokens from the data model.
                if (dbFunctions.TestDBConnection(database, sConnection))
                {
                    dbValid = true;
                }

                guid = dbInformation.DbGuid;
                var altGuid = dbInformation.AltGuid;

                if (dbValid)
                {
                    // The database's stored Guid must equal the data model's primary or alternate
                    // GUID. This keeps rows from being read out of a database of another structure
                    // that happens to have a Configuration table.
                    if (ValidDBType(database, sConnection, guid) || ValidDBType(database, sConnection, altGuid))
                    {
                        SC_Trace.WriteIndent("Retrieving variables...");

                        // These two lookups use the installed connection string (the empty
                        // argument), not sConnection. They overwrite the in-memory values only
                        // when the stored value is non-empty.
                        var cs = GetVariableFromDb("[HOSTSERVERCONNECTIONSTRING]", string.Empty);
                        if (!string.IsNullOrEmpty(cs))
                        {
                            SetVariable("[HOSTSERVERCONNECTIONSTRING]", cs);
                        }

                        // Ensure that we have the Thumbprint variable
                        var thumbVar = GetVariableFromDb("[AZURE_THUMBPRINT]", string.Empty);
                        if (!string.IsNullOrEmpty(thumbVar))
                        {
                            SetVariable("[AZURE_THUMBPRINT]", thumbVar);
                        }

                        using (var sqlConn = new SqlConnection(sConnection))
                        {
                            try
                            {
                                sqlConn.Open();
                                var sqlCmd = sqlConn.CreateCommand();
                                sqlCmd.Connection = sqlConn;
                                try
                                {
                                    sqlCmd.CommandText = "Select * from Configuration";
                                    var sqlReader = sqlCmd.ExecuteReader();

                                    var obsoleteVariables = new Dictionary<string, string>();

                                    while (sqlReader.Read())
                                    {
                                        totalNum++;

                                        var variableToken = sqlReader["VariableToken"].ToString();

                                        // Tokens that now live inside the per-machine XML blob are
                                        // set aside here instead of being stored directly.
                                        // AddMissingObsoleteVaraiables applies them afterwards,
                                        // and only if the blob lacks them.
                                        if (SC_Product.XmlVariables.Contains(variableToken))
                                        {
                                            SC_Trace.Write("Potential obsolete variable found: {0}", variableToken);

                                            // Dictionary.Add throws on a repeated token. The catch
                                            // below then logs the whole load as failed, and the
                                            // guard flag stays unset.
                                            obsoleteVariables.Add(variableToken, sqlReader["VariableValue"].ToString());
                                        }
                                        else
                                        {
                                            if (!VariableOnIgnoreList(sqlReader["VariableToken"].ToString()))
                                            {
                                                // forceDecrypt is passed as true. With SQL
                                                // encryption on, an encrypted token is therefore
                                                // read back decrypted from the database through
                                                // SetEncryptedVariable, instead of storing this
                                                // row's encrypted text.
                                                SetVariable(variableToken, sqlReader["VariableValue"].ToString(), true, true);
                                            }

                                            // Outside a domain, the stored user manager type also
                                            // sets Global.UType. Values other than the three
                                            // listed leave UType unchanged, and the row itself has
                                            // already been stored above unless it was on the
                                            // ignore list.
                                            if ((sqlReader["VariableToken"].ToString() == "[USRMGRTYPE]") && !Network.IsInDomain())
                                            {
                                                switch (sqlReader["VariableValue"].ToString())
                                                {
                                                    case "UMTYPE_SQLUM":
                                                        Global.UType = Network.UserManagerType.SYSTEM;
                                                        break;
                                                    case "UMTYPE_ADUM":
                                                        Global.UType = Network.UserManagerType.AD;
                                                        break;
                                                    case "UMTYPE_NONE":
                                                        Global.UType = Network.UserManagerType.NONAUTHENTICATED;
                                                        break;
                                                }
                                            }
                                        }
                                    }

                                    AddMissingObsoleteVaraiables(obsoleteVariables);

                                    // The guard is set only after the reader finishes. An
                                    // exception part-way through leaves it false, so the next call
                                    // reloads.
                                    Global.bLoadedVarsFromDB = true;
                                    SourceCodeLog.LogMsg("Config.cs", totalNum + " variables set", SourceCodeLog.MSG_ID.Info);
                                    SourceCodeLog.LogMsg("Database Variables", "                     Database Variables                 ", SourceCodeLog.MSG_ID.Info);
                                    SourceCodeLog.LogMsg("Database Variables", "--------------------------------------------------------", SourceCodeLog.MSG_ID.Info);
                                    // The dump skips any key containing PASS], CONNECTIONSTRING or
                                    // ConnString, matched case-sensitively, which keeps passwords
                                    // and connection strings out of the log.
                                    foreach (var v in Global.ConfigVariables)
                                    {
                                        if (!v.Key.Contains("PASS]") && !v.Key.Contains("CONNECTIONSTRING") && !v.Key.Contains("ConnString"))
                                        {
                                            SourceCodeLog.LogMsg("Database Variables", v.Key + ": " + v.Value + "               ", SourceCodeLog.MSG_ID.Info);
                                        }
                                    }
                                    SourceCodeLog.LogMsg("Database Variables", "-------------------------------------------------------", SourceCodeLog.MSG_ID.Info);
                                }
                                catch (Exception ex)
                                {
                                    SC_Trace.Write("Unable to retrieve Database variable set: " + ex.Message);
                                    SourceCodeLog.LogMsg("Config.cs", "Unable to retrieve Database variable set: " + ex.Message);
                                }
                                finally
                                {
                                    // Runs for every attempt that opened the connection, whether
                                    // or not reading succeeded, and ends with a half-second pause.
                                    sqlCmd.Dispose();
                                    sqlConn.Close();
                                    Thread.Sleep(500);
                                }
                            }
                            catch
                            {
                            }

                            // Failures to open the connection are swallowed by the empty catch
                            // just above, so execution reaches this point either way. With a
                            // server license, the license user and data tokens are blanked after
                            // loading, overriding any values the rows supplied.
                            if (Global.ServerLicense)
                            {
                                SetVariable("[LICENSEUSER]", string.Empty);
                                SetVariable("[LICENSEDATA]", string.Empty);
                            }
                        }

                        SC_Trace.WriteUnindent("Finished retrieving variables.");
                    }
                    else if (Global.ProductConfig.DataStructureType == ProductConfig.StructureType.Consolidated)
                    {
                        // A Consolidated structure whose GUID does not match is retried once as
                        // Legacy. The recursion cannot repeat because the type is no longer
                        // Consolidated. The inner call runs the full tail, and the outer call then
                        // runs its own tail as well.
                        SC_Trace.Write("Could not get variables from Consolidated database, attempt to get variables from Legacy Database...");
                        Global.ProductConfig.DataStructureType = ProductConfig.StructureType.Legacy;
                        GetVarsFromDb(sConnection, forceReload);
                    }
                    else
                    {
                        SC_Trace.Write("Database type validation failed. Could not proceed to retrieve variables from datavase " + database + " on connection " + sConnection);
                    }
                }
                else
                {
                    InitDbVariables();
                }
            }

            // totalNum counts only rows read during this call. A call that skipped the reload
            // because bLoadedVarsFromDB was already set therefore takes the no-database defaults
            // branch.
            if (totalNum > 0)
            {
                Global.bVarsFromDBExist = true;
                // Snapshots the loaded values into aOldConfigVariables. A key already there keeps
                // its first snapshot, so repeated loads do not overwrite the originally loaded
                // value.
                foreach (var de in Global.ConfigVariables)
                {
                    var key = de.Key;
                    var value = de.Value;
                    if (!Global.aOldConfigVariables.ContainsKey(key))
                    {
                        Global.aOldConfigVariables.Add(key, value);
                    }
                }

                SourceCodeLog.LogMsg("Config.cs", "Reconfigure Variables successfully recieved");
                // The date is cut to midnight before formatting, so [LASTUPDATE] holds today's
                // date with a zero time in the current culture's format.
                SetVariable("[LASTUPDATE]", new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day).ToString());
            }
            else
            {
                setDefaultVariablesNoDb();
            }

            setDefaultVariables();
            // The install label follows the user manager type, with the SQL-suffixed label only
            // for SYSTEM. Any other UType leaves the value set by the defaults.
            switch (Global.UType)
            {
                case Network.UserManagerType.AD:
                    SetVariable("[INST_Label]", "K2");
                    break;
                case Network.UserManagerType.NONAUTHENTICATED:
                    SetVariable("[INST_Label]", "K2");
                    break;
                case Network.UserManagerType.SYSTEM:
                    SetVariable("[INST_Label]", "K2SQL");
                    break;
            }

            SC_Trace.Write("DB connection updated, get license keys from DB");
            Global.GetLicenseKey();
            EnsureDataStructureTypeIsSet();

            SC_Trace.WriteUnindent("End Get Vars From DB");
        }

        /// <summary>
        /// Applies values taken from standalone database rows only for tokens missing from this
        /// machine's XML blob, so a value already held in the blob wins. The blob is read from the
        /// token made of the machine name in square brackets. Any exception, such as XML that fails
        /// to parse, is traced, and the remaining obsolete values are skipped.
        /// </summary>
        private static void AddMissingObsoleteVaraiables(Dictionary<string, string> obsoleteVariables)
        {
            SC_Trace.Write("Check all missing obsolete variables");
            try
            {
                if (obsoleteVariables.Count > 0)
                {
                    var doc = new XmlDocument();

                    var installMachineVariables = GetVariable("[" + Environment.MachineName + "]");
                    if (string.IsNullOrEmpty(installMachineVariables))
                    {
                        SC_Trace.Write("No existing XML variable found for machine: {0}", Environment.MachineName);
                    }

                    doc.LoadXml(installMachineVariables);
                    foreach (var v in obsoleteVariables)
                    {
                        // The XPath puts the token between single quotes, for example
                        // //Var[@Name='[SMTP]']. A match anywhere in the blob counts as present.
                        if (doc.SelectSingleNode("//Var[@Name='" + v.Key + "']") == null)
                        {
                            SC_Trace.Write("No existing variable found for: {0}, using obsolete value: {1}", v.Key, v.Value);
                            // If the token is on SC_Product's XML list, SetVariable writes it into
                            // the machine blob, which is where GetVariable looks for such tokens.
                            SetVariable(v.Key, v.Value);
                        }
                        else
                        {
                            SC_Trace.Write("Obsolete variable ignored: {0}", v.Key);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Could not set all obsolete variables: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Returns true for license and machine tokens that must not be taken from the database
        /// while the server component is selected, so the values computed on this machine survive
        /// the load. Matching is exact and case-sensitive. When the server component is not
        /// selected, nothing is ignored.
        /// </summary>
        private static bool VariableOnIgnoreList(string tokenName)
        {
            // Only ignore when SERVER is selected
            if (Global.ProductConfig.GetComponent("SERVER").ComponentSelected)
            {
                var ignoredVariables = new List<string>
                {
                    "[MACHINEKEY]", "[LICENSEKEY]", "[LICENSEUSER]", "[LICENSEPASS]", "[PROCESSORS]", "[USERS]",
                    "[EXPIREDATE]", "[EXPIRES]", "[LICENSETYPE]", "[MACHINEKEY]", "[LICENSEDPRODUCT]", "[RUNTIME_WFENAME]",
                    "[FORMS_PROCESSORS]", "[FORMS_USERS]", "[FORMS_EXPIREDATE]", "[FORMS_EXPIRES]", "[FORMS_LICENSEKEY]",
                    "[FORMS_LICENSETYPE]", "[FORMS_MACHINEKEY]", "[FORMS_LICENSEDPRODUCT]", "[FORMS_WFENAME]"
                };

                foreach (var v in ignoredVariables)
                {
                    if (tokenName.Equals(v))
                    {
                        SC_Trace.Write("Skipping variable load: {0}", tokenName);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Detects the structure type first, and only while it is still Empty, because the loader
        /// indexes the data model by that type. This overload never forces a reload.
        /// </summary>
        public static void GetVarsFromDb(String sConnection)
        {
            DetectDataStructure(sConnection);
            GetVarsFromDb(sConnection, false);
        }

        /// <summary>
        /// Detection without forcing: an already-known type is kept unless the connection is
        /// recognised as Azure.
        /// </summary>
        public static void DetectDataStructure(string connectionstring)
        {
            DetectDataStructure(connectionstring, false);
        }

        /// <summary>
        /// Sets Global.ProductConfig.DataStructureType. A connection recognised as Azure always
        /// maps to CloudHealthMonitor; otherwise detection runs only while the type is Empty or
        /// when forced. With a reachable non-master catalog, the database's stored GUID is matched
        /// case-insensitively against every data-model database's primary and alternate GUIDs. A
        /// failed connection, a master catalog or an empty string defers to
        /// GetInstalledStructureType.
        /// </summary>
        public static void DetectDataStructure(string connectionstring, bool forceDetection)
        {
            SC_Trace.WriteIndent("Detecting data structure...");
            SC_Trace.Write("Connectionstring = " + connectionstring);
            SC_Trace.Write("forceDetection = " + forceDetection);

            if(DatabaseFunctions.IsAzure(connectionstring, false))
            {
                Global.ProductConfig.DataStructureType = ProductConfig.StructureType.CloudHealthMonitor;
            }
            else if (Global.ProductConfig.DataStructureType == ProductConfig.StructureType.Empty || forceDetection)
            {
                if (string.IsNullOrEmpty(connectionstring))
                {
                    SC_Trace.Write("No connectionstring specified.");
                    Global.ProductConfig.DataStructureType = GetInstalledStructureType();
                }
                else 
                {
                    var dbFunctions = new DatabaseFunctions(Global.ProductConfig.SqlTimeout);
                    var csb = new SqlConnectionStringBuilder(connectionstring);
                    var database = csb.InitialCatalog;
                    //if connection-string points to the master datebase, then the structure cannot be determined by guid as listed in product.config.
                    if (!string.Equals(database, "master", StringComparison.OrdinalIgnoreCase))
                    {
                        if (dbFunctions.TestDBConnection(database, connectionstring))
                        {
                            SC_Trace.Write("Valid connectionstring. Connection succeeded. Db = " + database);
                            string guid;
                            Version ver;
                            DatabaseFunctions.GetDatabaseSettings(connectionstring, out guid, out ver);
                            bool bFound = false;
                            // The inner break leaves the database loop and bFound then breaks the
                            // structure loop, so the first structure in data-model order that owns
                            // a matching GUID is chosen.
                            foreach (ProductConfig.CfgDataStructure s in Global.ProductConfig.DataModel.DataStructures)
                            {
                                foreach (ProductConfig.CfgDatabaseInfo db in s.Databases)
                                {
                                    if (db.DbGuid.Equals(guid, StringComparison.OrdinalIgnoreCase))
                                    {
                                        SC_Trace.Write("Match for guid detected for database " + db.MainConnection.RuntimeDbInfo.DatabaseName);
                                        Global.ProductConfig.DataStructureType = s.StructureType;
                                        bFound = true;
                                        break;
                                    }
                                    else if (db.AltGuid.Equals(guid, StringComparison.OrdinalIgnoreCase))
                                    {
                                        SC_Trace.Write("Match for alternative guid detected for database " + db.MainConnection.RuntimeDbInfo.DatabaseName);
                                        Global.ProductConfig.DataStructureType = s.StructureType;
                                        bFound = true;
                                        break; 
                                    }
                                }
                                if (bFound) break;
                            }

                            // This fallback runs only while the type is Empty. When forcing
                            // detection over an existing type, a GUID that matches nothing keeps
                            // the earlier type.
                            if (Global.ProductConfig.DataStructureType == ProductConfig.StructureType.Empty)
                            {
                                SC_Trace.Write("Unable to determine StructureType. Assuming Clean.");
                                // Evaluation, not-for-resale and blank license types default to
                                // Consolidated, and every other license type to Clean.
                                // GetInstalledStructureType repeats the same rule.
                                if (Global.ProductConfig.LicenseType.Equals(Helper.GetStringValue(LicenseType.StandardEval)) || Global.ProductConfig.LicenseType.Equals(Helper.GetStringValue(LicenseType.EvaluationNFR)) || Global.ProductConfig.LicenseType.Equals(Helper.GetStringValue(LicenseType.Empty)))
                                {
                                    Global.ProductConfig.DataStructureType = ProductConfig.StructureType.Consolidated;
                                }
                                else
                                {
                                    Global.ProductConfig.DataStructureType = ProductConfig.StructureType.Clean;
                                }
                            }
                        }
                        else
                        {
                            SC_Trace.Write("Invalid connection-string. Connection failed. Db = " + database);
                            Global.ProductConfig.DataStructureType = GetInstalledStructureType();
                        }
                    }
                    else
                    {
                        SC_Trace.Write("Connection-string points to the master database. Determining structure from installed config file.");
                        Global.ProductConfig.DataStructureType = GetInstalledStructureType();
                    }
                }
            }

            SC_Trace.WriteUnindent("Finished detecting data structure. StructureType = " + Global.ProductConfig.DataStructureType);
        }

        /// <summary>
        /// Returning counterpart of DetectDataStructure. It uses the same Azure check and GUID
        /// matching but returns the result instead of storing it. A master catalog, a failed
        /// connection or no GUID match returns Empty, with no license-based fallback.
        /// </summary>
        public static ProductConfig.StructureType GetDataStructure(string connectionstring)
        {
            SC_Trace.WriteIndent("Detecting data structure...");
            SC_Trace.Write("Connection-string = " + connectionstring);

            if(DatabaseFunctions.IsAzure(connectionstring, false))
            {
                SC_Trace.Write("Is Azure DB assume structure type = azure");
                return ProductConfig.StructureType.CloudHealthMonitor;
            }

            ProductConfig.StructureType structureType = ProductConfig.StructureType.Empty;
            var dbFunctions = new DatabaseFunctions(Global.ProductConfig.SqlTimeout);
            var csb = new SqlConnectionStringBuilder(connectionstring);
            var database = csb.InitialCatalog;
            //if connection-string points to the master datebase, then the structure cannot be determined by guid as listed in product.config.
            if (!string.Equals(database, "master", StringComparison.OrdinalIgnoreCase))
            {
                if (dbFunctions.TestDBConnection(database, connectionstring))
                {
                    SC_Trace.Write("Valid connection-string. Connection succeeded. Db = " + database);
                    string guid;
                    Version ver;
                    DatabaseFunctions.GetDatabaseSettings(connectionstring, out guid, out ver);
                    bool bFound = false;
                    foreach (ProductConfig.CfgDataStructure s in Global.ProductConfig.DataModel.DataStructures)
                    {
                        SC_Trace.Write("Checking structure {0}", s.StructureType);
                        foreach (ProductConfig.CfgDatabaseInfo db in s.Databases)
                        {
                            SC_Trace.Write("Checking {0}", db.Name);
                            SC_Trace.Write("DB GUID: {0}, Primary GUID: {1}, Alt GUID: {2}", guid, db.DbGuid, db.AltGuid);

                            if (db.DbGuid.Equals(guid, StringComparison.OrdinalIgnoreCase))
                            {
                                SC_Trace.Write("Match for guid detected for database " + db.MainConnection.RuntimeDbInfo.DatabaseName);
                                structureType = s.StructureType;
                                bFound = true;
                                break;
                            }
                            else if (db.AltGuid.Equals(guid, StringComparison.OrdinalIgnoreCase))
                            {
                                SC_Trace.Write("Match for alternative guid detected for database " + db.MainConnection.RuntimeDbInfo.DatabaseName);
                                structureType = s.StructureType;
                                bFound = true;
                                break;
                            }
                        }
                        if (bFound) break;
                    }
                }
            }
            SC_Trace.Write("Detected structure: {0}", structureType);
            return structureType;
        }

        /// <summary>
        /// Derives the structure type without a catalog-specific connection. For an installed
        /// product it reads the type attribute of the structure marked installed='true' in
        /// Product.Config, upgrading a Clean result to Consolidated when the database reports a
        /// non-zero major VERSION. If that yields nothing, it tests the host server database and
        /// decides by license type when unreachable, or by installed version when reachable. A
        /// product not yet installed uses the license rule directly.
        /// </summary>
        public static ProductConfig.StructureType GetInstalledStructureType()
        {
            SC_Trace.WriteIndent("Determining installed StructureType...");

            ProductConfig.StructureType res = ProductConfig.StructureType.Empty;

            if (Global.ProductConfig.ProductInstalled)
            {
                SC_Trace.Write("Product is installed.");

                var configfile = System.IO.Path.Combine(Global.ProductConfig.SetupDir, "Product.Config");
                if (System.IO.File.Exists(configfile))
                {
                    SC_Trace.Write(configfile + " exists.");

                    try
                    {
                        var doc = new XmlDocument();
                        doc.Load(configfile);

                        // Only the first structure element with installed='true' is read. An
                        // exception here, such as a type value that is not a StructureType name,
                        // is swallowed and leaves res as it was at that point, Empty in the
                        // parsing case.
                        var node = doc.DocumentElement.SelectSingleNode("datamodel/structure[@installed='true']");
                        if (node != null)
                        {
                            SC_Trace.Write("Node datamodel/structure[@installed='true'] detected.");

                            var structureTypeAttr = node.Attributes["type"];

                            res = (ProductConfig.StructureType)Enum.Parse(typeof(ProductConfig.StructureType), structureTypeAttr.Value);

                            if (res == ProductConfig.StructureType.Clean)
                            {
                                var dbVersion = DatabaseFunctions.GetDbVersion(GetInstalledConnectionStr(), "VERSION");
                                // A major version of 0 is taken to mean no schema is present. Any
                                // other major means data already exists, so the Clean type is
                                // replaced.
                                if (dbVersion.Major != 0)
                                {
                                    SC_Trace.Write("Database exists, cannot be clean, default to Consolidated");
                                    res = ProductConfig.StructureType.Consolidated;
                                }
                                else
                                {
                                    SC_Trace.Write("No database exists, clean type is valid");
                                }
                            }
                        }
                        else
                        {
                            SC_Trace.Write("Node \"datamodel/structure[@installed='true']\" not detected.");
                        }
                    }
                    catch
                    {
                    }
                }
                else
                {
                    SC_Trace.Write(configfile + " does not exist.");
                }

                if (res == ProductConfig.StructureType.Empty)
                {
                    // Uses a fixed timeout of 30 rather than the configured SQL timeout. The
                    // database name and connection come from the variable store, so they must
                    // already be set.
                    var dbFunctions = new DatabaseFunctions(30);
                    if (!dbFunctions.TestDBConnection(GetVariable("[HOSTSERVERDBNAME]"), GetVariable("[HOSTSERVERCONNECTIONSTRING]")))
                    {
                        SC_Trace.Write("Db does not exist.");

                        if (Global.ProductConfig.LicenseType.Equals(Helper.GetStringValue(LicenseType.StandardEval)) || Global.ProductConfig.LicenseType.Equals(Helper.GetStringValue(LicenseType.EvaluationNFR))||Global.ProductConfig.LicenseType.Equals(Helper.GetStringValue(LicenseType.Empty)))
                        {
                            res = ProductConfig.StructureType.Consolidated;
                        }
                        else
                        {
                            res = ProductConfig.StructureType.Clean;
                        }
                    }
                    else
                    {

                        Version v1 = new Version(Global.ProductConfig.InstalledVersion);
                        SC_Trace.Write("Installed product version: " + v1);

                        Version v2 = new Version(4, 12059, 1, 0);
                        SC_Trace.Write("Base version: " + v2);

                        // Installed versions below 4.12059.1.0 are Legacy and the rest
                        // Consolidated. For example, 4.12058.9.0 compares lower and gives Legacy,
                        // while 4.12059.1.0 itself gives Consolidated. new Version throws on a
                        // malformed InstalledVersion, and that exception is not caught in this
                        // method.
                        if (v1.CompareTo(v2) < 0)
                        {
                            SC_Trace.Write(v1 + " < " + v2);
                            res = ProductConfig.StructureType.Legacy;
                        }
                        else
                        {
                            SC_Trace.Write(v1 + " >= " + v2);
                            res = ProductConfig.StructureType.Consolidated;
                        }

                    }

                }
            }
            else
            {
                SC_Trace.Write("Product is not installed.");

                if (Global.ProductConfig.LicenseType.Equals(Helper.GetStringValue(LicenseType.StandardEval)) || Global.ProductConfig.LicenseType.Equals(Helper.GetStringValue(LicenseType.EvaluationNFR))|| Global.ProductConfig.LicenseType.Equals(Helper.GetStringValue(LicenseType.Empty)))
                {
                    res = ProductConfig.StructureType.Consolidated;
                }
                else
                {
                    res = ProductConfig.StructureType.Clean;
                }
            }

            SC_Trace.WriteUnindent("Finished determining the installed StructureType. StructureType = " + res);
            return res;
        }

        /// <summary>
        /// Returns the connectionstring for the HostServer database as defined by the installer.
        /// Note, for a repaired instanciation, or a downgrade instanciation, this does not refer to the actual connection
        /// string as used by the HostServer. It will however relate to the HostServer's database.
        /// </summary>
        /// <returns>The intended connectionstring for the database accessed by the HostServer as defined by the installer.</returns>
        public static string GetInstalledConnectionStr()
        {
            SC_Trace.Write("Try to detect installed connection string.");
            var result = string.Empty;
            // Looks under the default install folder's Setup subfolder, then at the older
            // configuration path, then for a bare file name resolved against the current
            // directory.
            string configFilePath = Path.Combine(Path.Combine(DefaultFolderPaths.InstallDir, "Setup"), "Configuration.config");
            SC_Trace.Write("Detecting connection string from: {0}", configFilePath);
            if (!File.Exists(configFilePath))
            {
                SC_Trace.Write("File does not exist, defaulting value.");
                configFilePath = File.Exists(Global.ProductConfig.OldConfigurationConfig) ? Global.ProductConfig.OldConfigurationConfig : "Configuration.config";
                SC_Trace.Write("Detecting connection string from: {0}", configFilePath);
            }

            // A chosen path with a lowercase .exe extension returns an empty string without
            // anything being read.
            if (Path.GetExtension(configFilePath) == ".exe")
            {
                return result;
            }
            
            SC_Trace.Write("Get connection string from file: {0}", configFilePath);
            if (File.Exists(configFilePath))
            {
                var doc = new XmlDocument();
                doc.Load(configFilePath);
                var server = doc.DocumentElement.SelectSingleNode("configurationdatabase");
                // A missing add element is caught below and gives an empty result. A missing
                // configurationdatabase element throws on this line, outside the try, and reaches
                // the caller.
                var serverConString = server.SelectSingleNode("add [@key = 'connectionString']");
                try
                {
                    result = serverConString.Attributes.GetNamedItem("value").Value.ToString();
                }
                catch
                {
                    SourceCodeLog.LogMsg("Config.cs", "Unable to get HostServer connectionstring.");
                }
            }
            else
            {
                SourceCodeLog.LogMsg("Config.cs", "Unable to get HostServer connectionstring. File does not exist: " + configFilePath);
            }

            SC_Trace.Write("Detected connection string: {0}", result);
            return result;
        }

        /// <summary>
        /// Starts the install log once, and only when logging is enabled. The folder is Log under
        /// the setup directory or, when a config folder name is set, that folder's Log subfolder
        /// under the install directory. The file name is the product name followed by "
        /// Install.Log". GetLogFileName and DumpCachedLog run on every call while logging is
        /// enabled, whether or not logging had to be started.
        /// </summary>
        public static void StartLogging()
        {
            if (Global_Setup.bLog)
            {
                if (!SourceCodeLog.IsLoggingOn())
                {
                    String sLogFolder = string.Empty;

                    if (string.IsNullOrEmpty(Global_Setup.sConfigFolder))
                    {
                        sLogFolder = Path.Combine(Global.ProductConfig.SetupDir, "Log");
                    }
                    else
                    {
                        sLogFolder = Path.Combine(Global.ProductConfig.InstallDir, Global_Setup.sConfigFolder + "\\Log");
                    }

                    var sLogFile = Global.ProductConfig.Name + " Install.Log";
                    SourceCodeLog.StartLogging(sLogFolder, sLogFile);
                }
                SourceCodeLog.GetLogFileName();
                SourceCodeLog.DumpCachedLog();
            }
        }

        /// <summary>
        /// Applies the defaults needed in every run after variables are loaded. The report assembly
        /// name is always overwritten, the host server name follows the server component's state,
        /// and all machine-specific paths are then recomputed. For components present, the current
        /// service user values are copied into PREVIOUS_ tokens, keeping the load-time value next
        /// to the one later steps may change.
        /// </summary>
        private static void setDefaultVariables()
        {
            SC_Trace.WriteIndent("Setting default variables...");

            SetVariable("[OOBREPORTSFQN]", "SourceCode.Workspace.OOBReports.ReportServerConnection, SourceCode.Workspace.OOBReports, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d");

            setPathRelatedVariables();

            setMachineSpecificVariables();

            if (Global.AnyComponentPresent("WORKSPACE"))
            {
                SetVariable("[PREVIOUS_WORKSUSER]", GetVariable("[WORKSUSER]"));
            }

            if (Global.AnyComponentPresent("WEB_SF"))
            {
                SetVariable("[PREVIOUS_SFUSER]", GetVariable("[SFUSER]"));
            }

            if (Global.AnyComponentPresent("RUNTIME_SF"))
            {
                SetVariable("[PREVIOUS_RUNTIMEUSER]", GetVariable("[RUNTIMEUSER]"));
            }

            SC_Trace.WriteUnindent("Finished setting default variables.");
        }

        /// <summary>
        /// Fills blank identity, host, port and connection tokens with local values when no stored
        /// configuration is available, and resets all change-tracking flags. Every SetVariable here
        /// except [LASTUPDATE] is guarded by emptiness, so values loaded or passed in earlier are
        /// kept. bLimitedUI becomes true only for Repair, ComponentConfigure and AddRemove.
        /// </summary>
        private static void setDefaultVariablesNoDb()
        {
            SC_Trace.WriteIndent("Setting default variables when no DB exists...");
            if (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.Repair ||
                Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.ComponentConfigure ||
                Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.AddRemove)
            {
                Global.bLimitedUI = true;
            }
            else
            {
                Global.bLimitedUI = false;
            }

            EnsureDomainVariables();
            if (string.IsNullOrEmpty(GetVariable("[NETBIOSNAME]")))
            {
                SetVariable("[NETBIOSNAME]", Environment.UserDomainName);
            }

            if (string.IsNullOrEmpty(GetVariable("[FQDN]")))
            {
                // FriendlyDomainToLdapDomain returns the domain's DNS name when a controller
                // answers, and otherwise the input name unchanged, so [FQDN] can end up holding
                // the short name.
                SetVariable("[FQDN]", FriendlyDomainToLdapDomain(Environment.UserDomainName));
            }

            if (string.IsNullOrEmpty(GetVariable("[URMsvcHostServer]")))
            {
                SetVariable("[URMsvcHostServer]", Dns.GetHostName());
            }

            if (string.IsNullOrEmpty(GetVariable("[URMsvcHostPort]")))
            {
                // Copies [HOSTSERVERPORT] as it stands now. If that token is still blank here, the
                // copy is blank too, because the port default is applied later in
                // setMachineSpecificVariables.
                SetVariable("[URMsvcHostPort]", GetVariable("[HOSTSERVERPORT]"));
            }

            if (string.IsNullOrEmpty(GetVariable("[SFsvcHostServer]")))
            {
                SetVariable("[SFsvcHostServer]", Dns.GetHostName());
            }

            if (string.IsNullOrEmpty(GetVariable("[SFsvcHostPort]")))
            {
                SetVariable("[SFsvcHostPort]", GetVariable("[HOSTSERVERPORT]"));
            }

            if (string.IsNullOrEmpty(GetVariable("[WorkflowServer]")))
            {
                SetVariable("[WorkflowServer]", Dns.GetHostName());
            }

            if (string.IsNullOrEmpty(GetVariable("[WorkflowDBConnString]")))
            {
                SetVariable("[WorkflowDBConnString]", GetVariable("[K2CONNECTIONSTRING]"));
            }

            if (string.IsNullOrEmpty(GetVariable("[WorkflowLogDBConnString]")))
            {
                SetVariable("[WorkflowLogDBConnString]", GetVariable("[K2LOGCONNECTIONSTRING]"));
            }

            if (string.IsNullOrEmpty(GetVariable("[INST_Label]")))
            {
                SetVariable("[INST_Label]", "K2");
            }

            if (string.IsNullOrEmpty(GetVariable("[SmartboxDBConnString]")))
            {
                SetVariable("[SmartboxDBConnString]", GetVariable("[SMARTBOXCONNECTIONSTRING]"));
            }

            if (string.IsNullOrEmpty(GetVariable("[HOSTSERVERNAME]")))
            {
                SetVariable("[HOSTSERVERNAME]", Environment.MachineName);
            }

            if (string.IsNullOrEmpty(GetVariable("[LBHOSTSERVERNAME]")))
            {
                SetVariable("[LBHOSTSERVERNAME]", Environment.MachineName);
            }

            if (string.IsNullOrEmpty(GetVariable("[LBDISCOVERYPORT]")))
            {
                SetVariable("[LBDISCOVERYPORT]", "49600");
            }


            // Built as <machine name>.<[FQDN]> and written only when the token is missing or
            // empty.
            SetVariableIfEmpty("[LBHOSTSERVERFQDN]", Environment.MachineName + "." + GetVariable("[FQDN]"));

            // VSUpdate runs default [PTA_OPTION] to ClientKerberos and all other runs to
            // ClientWindows. An existing value is kept either way.
            if (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.VSUpdate)
            {

                if (string.IsNullOrEmpty(GetVariable("[PTA_OPTION]")))
                {
                    SetVariable("[PTA_OPTION]", "ClientKerberos");
                }
            }
            else
            {
                if (string.IsNullOrEmpty(GetVariable("[PTA_OPTION]")))
                {
                    SetVariable("[PTA_OPTION]", "ClientWindows");
                }
            }

            if (string.IsNullOrEmpty(GetVariable("[EXCHANGEDEFAULTSERVER]")))
            {
                SetVariable("[EXCHANGEDEFAULTSERVER]", string.Empty);
                SetVariable("[EXCHANGEDEFAULTSTORAGEGROUP]", string.Empty);
                SetVariable("[EXCHANGEDEFAULTMAILBOXDATABASE]", string.Empty);
                SetVariable("[EWSURL]", string.Empty);
            }

            //Set Change Flags
            Global.bAdminUserChanged = false;
            // Every change flag starts false, so only edits made after this point mark a setting
            // as changed.
            Global.bServiceUserChanged = false;
            Global.bDBInfoChanged = false;
            Global.bHostServerPortChanged = false;
            Global.bWorkFlowServerPortChanged = false;
            Global.bDiscoveryServicePortChanged = false;
            Global.bHostServerNameChanged = false;
            Global.bLicenseKeyChanged = false;
            Global.bLicensedUserChanged = false;
            Global.bReportSiteURLChanged = false;
            Global.bSMTPServerChanged = false;
            Global.bWorkspaceURLChanged = false;
            Global.bWorkspaceSiteChanged = false;
            Global.bAppPoolUserChanged = false;
            Global.bSharepointUserChanged = false;

            // Date-only timestamp: the time part is dropped, and [LASTUPDATE] stores its
            // culture-formatted string.
            Global.dtLastUpdate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            Global.bSetClientUpdateFlag = false;
            Global.bRunConfigFileUpdates = false;
            Global.bRunDBscripts = false;
            // Snapshot of the current [LICENSEKEY] taken before any panel runs.
            Global.sOldLisenceKey = GetVariable("[LICENSEKEY]");
            SetVariable("[LASTUPDATE]", Global.dtLastUpdate.ToString());
            SC_Trace.WriteUnindent("Finished setting default variables when no DB exists.");
        }

        /// <summary>
        /// Resolves a NetBIOS-style domain name to the domain's DNS name through the directory
        /// services API, which needs a reachable domain controller. Any failure returns the input
        /// unchanged.
        /// </summary>
        public static string FriendlyDomainToLdapDomain(string friendlyDomainName)
        {
            SC_Trace.WriteIndent("Getting LDAP domain for friendly name " + friendlyDomainName + "...");
            
            string ldapDomainName = null;
            try
            {
                //This requires connectivity to an actual DC with Windows 2000 or higher.
                ldapDomainName = Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, friendlyDomainName)).Name;
            }
            catch
            {
                //This will be so in the case where the specified AD domain is not reachable.
                ldapDomainName = friendlyDomainName;
            }

            SC_Trace.WriteUnindent("Finished getting LDAP domain for friendly name " + friendlyDomainName + ". LDAP Domain: " + ldapDomainName);
            return ldapDomainName;
        }

        /// <summary>
        /// For every database of the current structure type, fills blank connection-string,
        /// database-name and server tokens from the data model's runtime info. Existing values are
        /// kept, so calling this after a load only completes gaps. An empty data model skips the
        /// step.
        /// </summary>
        private static void InitDbVariables()
        {
            SC_Trace.WriteIndent("Start Init Db Variables");
            if (Global.ProductConfig.DataModel.DataStructures.Count > 0)
            {
                foreach (ProductConfig.CfgDatabaseInfo db in Global.ProductConfig.DataModel.DataStructures[Global.ProductConfig.DataStructureType].Databases)
                {
                    // Ensure that the object is at least defined by config variables for connection to DB.

                    if (string.IsNullOrEmpty(GetVariable(db.MainConnection.ConnectionStringToken)))
                    {
                        SetVariable(db.MainConnection.ConnectionStringToken, db.MainConnection.RuntimeDbInfo.ConnectionString);
                    }

                    if (string.IsNullOrEmpty(GetVariable(db.MainConnection.DbNameToken)))
                    {
                        SetVariable(db.MainConnection.DbNameToken, db.MainConnection.RuntimeDbInfo.DatabaseName);
                    }

                    if (string.IsNullOrEmpty(GetVariable(db.MainConnection.ServerToken)))
                    {
                        SetVariable(db.MainConnection.ServerToken, db.MainConnection.RuntimeDbInfo.Server);
                    }
                }
            }
            else
            {
                SC_Trace.Write("No data model found, skipping Db variable Init.");
            }
            SC_Trace.WriteUnindent("End Init Db Variables");
        }

        /// <summary>
        /// Returns true when the table Hostserver.HostServerSetting exists on the connection's
        /// database; OBJECT_ID returns NULL otherwise and the query selects 0. A failed query,
        /// where FirstResult is null or anything other than "1", also counts as false.
        /// </summary>
        public static bool Schematized(string connection)
        {
            var queryResults = DBQuery.RunQuery("IF OBJECT_ID (N'Hostserver.HostServerSetting', N'U') IS NOT NULL SELECT 1 ELSE SELECT 0", connection, true);
            return (queryResults.FirstResult == "1");
        }

        /// <summary>
        /// Checks that a database carries the expected identity GUID. The connection is first
        /// retargeted from master to sDataBase by literal text replacement, which needs the exact
        /// spelling "Initial Catalog=master". Only the first returned row is compared, using exact
        /// case-sensitive string equality. Connection or query errors and an empty result give
        /// false.
        /// </summary>
        public static bool ValidDBType(string sDataBase, string sConnection, string sGuid)
        {
            sConnection = sConnection.Replace("Initial Catalog=master", "Initial Catalog=" + sDataBase);
            SC_Trace.WriteIndent(String.Format("Validating DB Types. Database: {0} Connectionstring: {1} Guid: {2}", sDataBase, sConnection, sGuid));
            bool bRest = false;
            using (var sqlConn = new SqlConnection(sConnection))
            {
                try
                {
                    sqlConn.Open();
                    var sqlCmd = sqlConn.CreateCommand();
                    sqlCmd.Connection = sqlConn;
                    try
                    {
                        String query = "SELECT [Value] FROM [HostServer].[HostServerSetting] WHERE Name='Guid'";
                        // The schema check uses the retargeted connection, so it inspects
                        // sDataBase itself. Older layouts without the schema read the [_Setting]
                        // table instead.
                        if (!Schematized(sConnection)) query = "SELECT [Value] FROM [_Setting] WHERE Name='Guid'";

                        // Connections recognised as Azure skip the GUID check and return true. The
                        // using block still disposes the connection, but the closing trace line is
                        // not written on this path.
                        if (DatabaseFunctions.IsAzure(sConnection, false))
                        {
                            return true;
                        }

                        sqlCmd.CommandText = query;
                        var sqlReader = sqlCmd.ExecuteReader();
                        while (sqlReader.Read())
                        {
                            if (sqlReader[0].ToString() == sGuid)
                            {
                                bRest = true;
                                SC_Trace.Write("DB Type validation succeeded. Matching record found for guid " + sGuid);
                                break; 
                            }
                            else
                            {
                                bRest = false;
                                SC_Trace.Write("DB Type validation succeeded. No matching record returned for guid " + sGuid);
                                break; 
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        sqlConn.Close();
                        SC_Trace.Write("DB Type validation failed. Exception: " + ex.Message);
                        SourceCodeLog.LogMsg("Config.cs", "Query error: " + ex.Message, SourceCodeLog.MSG_ID.Error);
                    }
                }
                catch (Exception ex)
                {
                    sqlConn.Close();
                    SC_Trace.Write("DB Type validation failed. Exception: " + ex.Message);
                    SourceCodeLog.LogMsg("Config.cs", "Connection error: " + ex.Message, SourceCodeLog.MSG_ID.Error);
                }
            }
            SC_Trace.WriteUnindent("Finished validating DB Types.");
            return bRest; 
        }

        /// <summary>
        /// Overwrites [HOSTSERVERNAME] with this machine's DNS host name whenever the server
        /// component is installed, or is selected at its latest version. Otherwise the stored name,
        /// which may name another machine, is kept.
        /// </summary>
        private static void setPathRelatedVariables()
        {
            if (Global.ProductConfig.GetComponent("SERVER") != null)
            {
                if (Global.ProductConfig.GetComponent("SERVER").ComponentInstalled || (Global.ProductConfig.GetComponent("SERVER").ComponentSelected && Global.ProductConfig.GetComponent("SERVER").LatestVersion))
                {
                    SetVariable("[HOSTSERVERNAME]", Dns.GetHostName());
                }
            }
        }

        /// <summary>
        /// Strips tokens whose values are specific to this machine from both the live store and the
        /// silent-variable list that CreateConfigurationVariableXML writes out, so a generated
        /// silent configuration does not carry them to another machine.
        /// </summary>
        public static void removeMachineSpecificVariablesForSilentConfig()
        {
            //remove machine specific variables for a silent config
            removeVariable("[EXPIRES]");
            removeVariable("[EXPIREDATE]");
            removeVariable("[USERS]");
            removeVariable("[PROCESSORS]");
            removeVariable("[OOBREPORTSFQN]");
            removeVariable("[LASTUPDATE]");

            removeVariable("[SmartboxDBConnString]");
            removeVariable("[WorkflowLogDBConnString]");
            removeVariable("[WorkflowDBConnString]");
            removeVariable("[WorkflowServer]");
            removeVariable("[SFsvcHostPort]");
            removeVariable("[SFsvcHostServer]");
            removeVariable("[URMsvcHostPort]");
            removeVariable("[URMsvcHostServer]");

            removeVariable("[FQDN]");
            removeVariable("[NETBIOSNAME]");

            removeVariable("[SMARTLDAP]");
            removeVariable("[COMLDAP]");
            removeVariable("[NETLDAP]");
            removeVariable("[SYSTEMROOT]");
            removeVariable("[COMMONFILESFOLDER]");
            removeVariable("[COMMONFILESFOLDER86]");
            removeVariable("[PLATFORMDIR]");
            removeVariable("[PRODUCTFOLDER]");
            removeVariable("[PROGRAMFILESFOLDER]");
            removeVariable("[SYSTEMDRIVE]");
            removeVariable("[WINDOWSDIRECTORY]");
            removeVariable("[DESKTOPDIRECTORY]");
            removeVariable("[PROGRAMMENUFOLDER]");
            removeVariable("[VS9DIR]");
            removeVariable("[DBPREFIX]");
            removeVariable("[DBPOSTFIX]");
            removeVariable("[SETPREFIX]");
            removeVariable("[SETPOSTFIX]");
            removeVariable("[CURRENTINSTALLTYPE]");
        }

        private static void removeVariable(String sToken)
        {
            // Removing a missing key is a no-op in both dictionaries, and aSilentVariables is
            // allowed to be null.
            if (Global.ConfigVariables.ContainsKey(sToken))
            {
                Global.ConfigVariables.Remove(sToken);
            }

            if (Global.aSilentVariables != null && Global.aSilentVariables.ContainsKey(sToken))
            {
                Global.aSilentVariables.Remove(sToken);
            }
        }

        /// <summary>
        /// Recomputes local folder, platform, install-directory, IDE and identity tokens from the
        /// environment on every run, overwriting stored values for most of them. It then fills
        /// blanks for ports, site names, FQDNs and domain LDAP paths, updates ProductConfig's
        /// install paths, and may fetch the license key. Order matters: [PROGRAMFILESFOLDER] must
        /// be set before GetVsDevenvPath uses it for fallback paths, and [HOSTSERVERNAME] and
        /// [FQDN] before [HOSTSERVERFQDN] is composed.
        /// </summary>
        public static void setMachineSpecificVariables()
        {
            SC_Trace.WriteIndent("Setting machine specific variables...");
            string sAllUsersVars = Environment.GetEnvironmentVariable("AllUsersProfile");
            string sUserVars = Environment.GetEnvironmentVariable("UserProfile");
            string sCurrentUserDesktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\";
            string sCurrentUserProgramMenu = Environment.GetFolderPath(Environment.SpecialFolder.Programs) + "\\";

            SetVariable("[SYSTEMROOT]", Environment.GetEnvironmentVariable("SystemRoot") + "\\");
            SetVariable("[SYSTEMDRIVE]", string.Format("{0}\\", Environment.GetEnvironmentVariable("SystemDrive")));
            SetVariable("[COMMONFILESFOLDER]", Environment.GetEnvironmentVariable("CommonProgramFiles") + "\\");
            if (Global.bK264bit)
            {
                var programFiles = Environment.GetEnvironmentVariable("ProgramFiles");
                var programFiles86 = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                // Derives the 32-bit common files folder by swapping the program files prefix. For
                // example, C:\Program Files\Common Files becomes C:\Program Files (x86)\Common
                // Files.
                var commonides = Environment.GetEnvironmentVariable("CommonProgramFiles").Replace(programFiles, programFiles86);
                SetVariable("[COMMONFILESFOLDER86]", commonides + "\\");
                SetVariable("[PLATFORMDIR]", "x64");
            }
            else
            {
                SetVariable("[PLATFORMDIR]", "x86");
            }

            // [PROGRAMFILESFOLDER] prefers the 32-bit program files folder and falls back to
            // ProgramFiles when that variable is not defined.
            var temp = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            if (string.IsNullOrEmpty(temp)) temp = Environment.GetEnvironmentVariable("ProgramFiles");

            SetVariable("[PRODUCTFOLDER]", Global.ProductConfig.Name);
            SetVariable("[PROGRAMFILESFOLDER]", temp + "\\");
            // Writes the same value as the earlier [SYSTEMDRIVE] assignment; for example, C:
            // becomes C:\.
            SetVariable("[SYSTEMDRIVE]", Environment.GetEnvironmentVariable("SystemDrive") + "\\");
            SetVariable("[WINDOWSDIRECTORY]", Environment.GetEnvironmentVariable("windir") + "\\");
            SetVariable("[WindowsFolder]", Environment.GetEnvironmentVariable("windir") + "\\");
            // The shared desktop and program menu paths are derived by replacing the user profile
            // prefix with the all-users profile. For example, C:\Users\me\Desktop\ becomes
            // C:\ProgramData\Desktop\ when AllUsersProfile is C:\ProgramData.
            SetVariable("[DESKTOPDIRECTORY]", sCurrentUserDesktop.Replace(sUserVars, sAllUsersVars));
            SetVariable("[PROGRAMMENUFOLDER]", sCurrentUserProgramMenu.Replace(sUserVars, sAllUsersVars));
            string installDir = DefaultFolderPaths.InstallDir;
            if (string.IsNullOrEmpty(installDir))
            {
                installDir = Global.ProductConfig.InstallDir;
            }

            // Any [TOKEN] or %ENV% reference inside the install directory is expanded before
            // ProductConfig updates its paths. [INSTALLDIR] is then read back from ProductConfig,
            // not from the local string.
            installDir = ReplaceVars(installDir);
            SC_Trace.Write("InstallDir: {0}", installDir);
            Global.ProductConfig.UpdateConfigPaths(installDir);
            SetVariable("[INSTALLDIR]", Global.ProductConfig.InstallDir);
            SetVariable("[CONFIGURATIONFOLDER]", Path.Combine(GetVariable("[INSTALLDIR]"), "Configuration"));

            // Each of [K2SITEURL] and [LBSITENAME] is filled from the other when blank. After both
            // checks they are equal, unless both were already set to different values.
            if (String.IsNullOrEmpty(GetVariable("[K2SITEURL]")))
            {
                SetVariable("[K2SITEURL]", GetVariable("[LBSITENAME]"));
            }

            if (String.IsNullOrEmpty(GetVariable("[LBSITENAME]")))
            {
                SetVariable("[LBSITENAME]", GetVariable("[K2SITEURL]"));
            }

            if (String.IsNullOrEmpty(GetVariable("[WORKFLOWSERVERPORT]")))
            {
                // The fixed default ports below are written only when their tokens are blank.
                SetVariable("[WORKFLOWSERVERPORT]", "5252");
            }

            if (String.IsNullOrEmpty(GetVariable("[HOSTSERVERPORT]")))
            {
                SetVariable("[HOSTSERVERPORT]", "5555");
            }

            // IDE folders are looked up per version and stored both in Global_Setup and in tokens.
            // Each may be a path that does not exist when that version was not found.
            Global_Setup.sVS10DIR = GetVsDevenvPath(VSVersion.VS2010);
            Global_Setup.sVS11DIR = GetVsDevenvPath(VSVersion.VS2012);
            Global_Setup.sVS12DIR = GetVsDevenvPath(VSVersion.VS2013);
            Global_Setup.sVS15DIR = GetVsDevenvPath(VSVersion.VS2015);

            SetVariable("[VS10DIR]", Global_Setup.sVS10DIR);
            SetVariable("[VS11DIR]", Global_Setup.sVS11DIR);
            SetVariable("[VS12DIR]", Global_Setup.sVS12DIR);
            SetVariable("[VS15DIR]", Global_Setup.sVS15DIR);
            // Path.GetFullPath resolves the ..\ against the 2015 IDE folder. For example,
            // c:\vs\common7\ide\ gives c:\vs\common7\IDE\Extensions\<subfolder>\ and
            // c:\vs\common7\IDE\Devenv.exe. An empty folder makes both resolve against the current
            // directory.
            SetVariable("[VS14ExtensionsFolder]", Path.GetFullPath(Path.Combine(Global_Setup.sVS15DIR, @"..\IDE\Extensions\K2\")));
            SetVariable("[VSDEVEXE]", Path.GetFullPath(Path.Combine(Global_Setup.sVS15DIR, @"..\IDE\Devenv.exe")));

            SetVariable("[INSTALLUSER]", WindowsIdentity.GetCurrent().Name);

            if (String.IsNullOrEmpty(GetVariable("[FQDN]")))
            {
                SetVariable("[FQDN]", FriendlyDomainToLdapDomain(Environment.UserDomainName));
            }
            EnsureDomainVariables();

            if (String.IsNullOrEmpty(GetVariable("[HOSTSERVERFQDN]")))
            {
                SetVariable("[HOSTSERVERFQDN]", string.Format("{0}.{1}", GetVariable("[HOSTSERVERNAME]"), GetVariable("[FQDN]")));
            }

            // Host server arguments are carried over only for an interactive Repair whose license
            // type is not standard evaluation.
            if (Global.bSilentInstall == false)
            {
                if (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.Repair)
                {
                    if (!Global.ProductConfig.LicenseType.Equals(Helper.GetStringValue(LicenseType.StandardEval)))
                    {
                        SetVariable("[HOSTSERVERARGS]", Global.sHostServerArgs);
                    }
                }
            }

            // The license key is fetched here unless this is a VSUpdate or the key was already
            // loaded from the database.
            if (Global.ProductConfig.InstallType != SC_Product.INSTALLTYPE.VSUpdate)
            {
                if (!Global.bLoadedLicenseKeyFromDB)
                {
                    Global.GetLicenseKey();
                }
            }

            if (string.IsNullOrEmpty(GetVariable("[LBSITENAME]")))
            {
                SetVariable("[LBSITENAME]", GetVariable("[K2SITEURL]"));
            }

            if (string.IsNullOrEmpty(GetVariable("[NETBIOSNAME]")))
            {
                SetVariable("[NETBIOSNAME]", Environment.UserDomainName);
            }


            //if this server isn't in a cluster and the setting are pointed locally, this means its not distributed.
            if (!Network.IsClusterNode() && GetVariable("[HOSTSERVERNAME]").Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase) && GetVariable("[LBSITENAME]").Equals(GetVariable("[K2SITEURL]"), StringComparison.OrdinalIgnoreCase))
            {
                // Besides the cluster and host-name tests, the two site URL tokens must match
                // case-insensitively for this to stay false. Every other combination writes true
                // below.
                SetVariable("[WORKSPACEDISTRIBUTED]", "false");
            }
            else
            {
                SetVariable("[WORKSPACEDISTRIBUTED]", "true");
            }

            // Unlike setDefaultVariablesNoDb, which prefers ClientWindows outside VSUpdate, this
            // fallback is ClientKerberos. It applies only when the earlier step did not run or
            // left the token blank.
            if (string.IsNullOrEmpty(GetVariable("[PTA_OPTION]")))
            {
                SetVariable("[PTA_OPTION]", "ClientKerberos");
            }

            SC_Trace.WriteUnindent("Finished setting machine specific variables.");
        }

        private static void EnsureDomainVariables()
        {
            SC_Trace.WriteIndent("Start ensure that domain variables exist");
            try
            {
                var domain = Environment.GetEnvironmentVariable("USERDNSDOMAIN");
                var comLDAP = @"LDAP://" + domain;
                var dc = GetDC(domain);
                string netLDAP = string.Format(@"LDAP://{0}", dc);
                if (string.IsNullOrEmpty(GetVariable("[NETLDAP]")))
                {
                    SetVariable("[NETLDAP]", netLDAP);
                }

                if (string.IsNullOrEmpty(GetVariable("[COMLDAP]")))
                {
                    SetVariable("[COMLDAP]", comLDAP);
                }

                if (string.IsNullOrEmpty(GetVariable("[SMARTLDAP]")))
                {
                    SetVariable("[SMARTLDAP]", netLDAP.ToUpper().Replace(@"LDAP://", @""));
                }
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Could not set default domain variables: {0}", ex.ToString());
            }

            SC_Trace.WriteUnindent("End ensure that domain variables exist");
        }

        /// <summary>
        /// Finds the IDE folder for a version in three stages, returning the first path that
        /// exists. It tries the version's common tools environment variable with "tools" replaced
        /// by "IDE", then the default folder under [PROGRAMFILESFOLDER], then component paths of
        /// installed products whose name contains that version's product name. If nothing is found,
        /// it returns the stage-two path even though that path does not exist.
        /// </summary>
        private static string GetVsDevenvPath(VSVersion vsVersion)
        {
            SC_Trace.WriteIndent("Getting VS devenv path for " + vsVersion + "...");

            string devenvPath = string.Empty;
            try
            {
                if (vsVersion == VSVersion.VS2005)
                {
                    // The path is lowercased before the replace, so every "tools" occurrence is
                    // swapped; for example, C:\VS\Common7\Tools\ becomes c:\vs\common7\IDE\. An
                    // unset variable throws here, the empty catch keeps devenvPath empty, and the
                    // next stage runs.
                    devenvPath = Environment.GetEnvironmentVariable("VS80COMNTOOLS").ToLower().Replace("tools", "IDE");
                }
                else if (vsVersion == VSVersion.VS2008)
                {
                    devenvPath = Environment.GetEnvironmentVariable("VS90COMNTOOLS").ToLower().Replace("tools", "IDE");
                }
                else if (vsVersion == VSVersion.VS2010)
                {
                    devenvPath = Environment.GetEnvironmentVariable("VS100COMNTOOLS").ToLower().Replace("tools", "IDE");
                }
                else if (vsVersion == VSVersion.VS2012)
                {
                    devenvPath = Environment.GetEnvironmentVariable("VS110COMNTOOLS").ToLower().Replace("tools", "IDE");
                }
                else if (vsVersion == VSVersion.VS2013)
                {
                    devenvPath = Environment.GetEnvironmentVariable("VS120COMNTOOLS").ToLower().Replace("tools", "IDE");
                }
                else if (vsVersion == VSVersion.VS2015)
                {
                    devenvPath = Environment.GetEnvironmentVariable("VS140COMNTOOLS").ToLower().Replace("tools", "IDE");
                }

                if (!devenvPath.EndsWith("\\"))
                {
                    devenvPath += "\\";
                }
            }
            catch
            {
            }

            // Directory.Exists is false for an empty path, so a missing environment variable
            // always reaches the program files fallback.
            if (!Directory.Exists(devenvPath))
            {
                if (vsVersion == VSVersion.VS2005)
                {
                    devenvPath = Path.Combine(GetVariable("[PROGRAMFILESFOLDER]"), @"Microsoft Visual Studio 8\Common7\IDE") + "\\";
                }
                else if (vsVersion == VSVersion.VS2008)
                {
                    devenvPath = Path.Combine(GetVariable("[PROGRAMFILESFOLDER]"), @"Microsoft Visual Studio 9.0\Common7\IDE") + "\\";
                }
                else if (vsVersion == VSVersion.VS2010)
                {
                    devenvPath = Path.Combine(GetVariable("[PROGRAMFILESFOLDER]"), @"Microsoft Visual Studio 10.0\Common7\IDE") + "\\";
                }
                else if (vsVersion == VSVersion.VS2012)
                {
                    devenvPath = Path.Combine(GetVariable("[PROGRAMFILESFOLDER]"), @"Microsoft Visual Studio 11.0\Common7\IDE") + "\\";
                }
                else if (vsVersion == VSVersion.VS2013)
                {
                    devenvPath = Path.Combine(GetVariable("[PROGRAMFILESFOLDER]"), @"Microsoft Visual Studio 12.0\Common7\IDE") + "\\";
                }
                else if (vsVersion == VSVersion.VS2015)
                {
                    devenvPath = Path.Combine(GetVariable("[PROGRAMFILESFOLDER]"), @"Microsoft Visual Studio 14.0\Common7\IDE") + "\\";
                }
            }
            else
            {
                SC_Trace.WriteUnindent("Finished getting VS devenv path for " + vsVersion + ". IDE Path: " + devenvPath);
                return devenvPath;
            }

            if (Directory.Exists(devenvPath))
            {
                SC_Trace.WriteUnindent("Finished getting VS devenv path for " + vsVersion + ". IDE Path: " + devenvPath);
                return devenvPath;
            }

            ArrayList als = null;

            if (vsVersion == VSVersion.VS2005)
            {
                als = InstallChecker.ListProductGUIDsfromNamePart("Microsoft Visual Studio 2005");
            }
            else if (vsVersion == VSVersion.VS2008)
            {
                als = InstallChecker.ListProductGUIDsfromNamePart("Microsoft Visual Studio 2008");
            }
            else if (vsVersion == VSVersion.VS2010)
            {
                als = InstallChecker.ListProductGUIDsfromNamePart("Microsoft Visual Studio 2010");
            }
            else if (vsVersion == VSVersion.VS2012)
            {
                als = InstallChecker.ListProductGUIDsfromNamePart("Microsoft Visual Studio 2012");
            }
            else if (vsVersion == VSVersion.VS2013)
            {
                als = InstallChecker.ListProductGUIDsfromNamePart("Microsoft Visual Studio 2013");
            }
            else if (vsVersion == VSVersion.VS2015)
            {
                als = InstallChecker.ListProductGUIDsfromNamePart("Microsoft Visual Studio 2015");
            }

            // Each product's component paths are scanned for the first entry ending in devenv.exe.
            // The result is that path, lowercased, with the file name removed and its trailing
            // separator kept.
            SC_Trace.Write("Retrieved list of installed products. List Count: " + als.Count);
            for (int i = 0; i < als.Count; i++)
            {
                ArrayList als2 = InstallChecker.GetProductComponentPaths(als[i].ToString());
                for (int j = 0; j < als2.Count; j++)
                {
                    if (als2[j].ToString().ToLower().EndsWith("devenv.exe"))
                    {
                        devenvPath = als2[j].ToString().ToLower().Replace("devenv.exe", string.Empty);
                        SC_Trace.WriteUnindent("Finished getting VS devenv path for " + vsVersion + ". IDE Path: " + devenvPath);
                        return devenvPath;
                    }
                }
            }

            SC_Trace.WriteUnindent("Finished getting VS devenv path for " + vsVersion + ". IDE Path: " + devenvPath);
            return devenvPath;
        }

        /// <summary>
        /// Substitutes every [TOKEN] from the variable store, in dictionary enumeration order, then
        /// expands %NAME% environment variables. For example, with [PROGRAMFILESFOLDER] =
        /// C:\Program Files (x86)\, the text [PROGRAMFILESFOLDER]App becomes C:\Program Files
        /// (x86)\App. Replacement is case-sensitive and single-pass, so a token inside a value is
        /// expanded only if it is enumerated later. Tokens held only in the machine XML blob are
        /// not replaced.
        /// </summary>
        public static string ReplaceVars(string sVars)
        {
            foreach (KeyValuePair<string, string> kvp in Global.ConfigVariables)
            {
                sVars = sVars.Replace(kvp.Key, kvp.Value);
            }

            sVars = Environment.ExpandEnvironmentVariables(sVars);

            return sVars;
        }

        /// <summary>
        /// Turns a dotted DNS domain into a distinguished name: a.b.c becomes DC=a,DC=b,DC=c. A
        /// null or empty domain yields just DC=.
        /// </summary>
        private static string GetDC(string domain)
        {
            StringBuilder result = new StringBuilder(domain);

            result.Replace(".", ",DC=");
            result.Insert(0, "DC=");

            return result.ToString();
        }

        public static void UpdateDBlistEx()
        {
            // Re-parses each database's runtime connection info after pointing its connection
            // string at its own database by replacing the text master with the database name.
            foreach (ProductConfig.CfgDatabaseInfo db in Global.ProductConfig.DataModel.DataStructures[Global.ProductConfig.DataStructureType].Databases)
            {
                var connInfo = DatabaseFunctions.GetDBConnectionInfo(db.MainConnection.RuntimeDbInfo.ConnectionString.Replace("master", db.MainConnection.RuntimeDbInfo.DatabaseName));
                db.MainConnection.RuntimeDbInfo = connInfo;
            }
        }

        /// <summary>
        /// Rebuilds Global.aDBs with one entry per database of the current structure. Each entry is
        /// a two-element list: a six-string info array and a list of script descriptors. The info
        /// array holds the database name, the connection string, its master-catalog form, then the
        /// name, server and connection-string tokens. Blank tokens are filled as the loop goes, and
        /// a database without a connection string can borrow the master-form string of an earlier
        /// one.
        /// </summary>
        public static void GetDbListEx()
        {
            SC_Trace.WriteIndent("Start get DB List EX");
            var foundPrimary = false;
            var dbPrefixes = string.Empty;
            var i = 0;
            Global.aDBs.Clear();
            foreach (var cfgDb in Global.ProductConfig.DataModel.DataStructures[Global.ProductConfig.DataStructureType].Databases)
            {
                var scripts = new ArrayList();
                var group = new ArrayList();

                string[] sInfo = new string[6];

                // Database names
                if (string.IsNullOrEmpty(GetVariable(cfgDb.MainConnection.DbNameToken)))
                {
                    // A token value wins over the data-model default, both for the name and,
                    // below, for the connection string.
                    sInfo[0] = cfgDb.MainConnection.RuntimeDbInfo.DatabaseName;
                }
                else
                {
                    sInfo[0] = GetVariable(cfgDb.MainConnection.DbNameToken);
                }

                // Database connection strings
                if (string.IsNullOrEmpty(GetVariable(cfgDb.MainConnection.ConnectionStringToken)))
                {
                    sInfo[1] = cfgDb.MainConnection.RuntimeDbInfo.ConnectionString;
                }
                else
                {
                    sInfo[1] = GetVariable(cfgDb.MainConnection.ConnectionStringToken);
                }

                // RuntimeDbInfo is replaced with info parsed from the chosen connection string, so
                // its MasterConnectionString reflects the token value when one exists.
                cfgDb.MainConnection.RuntimeDbInfo = DatabaseFunctions.GetDBConnectionInfo(sInfo[1]);
                
                sInfo[2] = cfgDb.MainConnection.RuntimeDbInfo.MasterConnectionString;
                sInfo[3] = cfgDb.MainConnection.DbNameToken;
                sInfo[4] = cfgDb.MainConnection.ServerToken;
                sInfo[5] = cfgDb.MainConnection.ConnectionStringToken;
                SC_Trace.Write("{0} {1} {2} {3} {4} {5}", sInfo[0], sInfo[1], sInfo[2], sInfo[3], sInfo[4], sInfo[5]);

                if (string.IsNullOrEmpty(GetVariable(sInfo[4])))
                {
                    SetVariable(sInfo[4], Dns.GetHostName());
                }

                // foundPrimary becomes true at the first database, in loop order, whose name token
                // is already set. i then counts such databases.
                if (!string.IsNullOrEmpty(GetVariable(sInfo[3])))
                {
                    if (i == 0)
                    {
                        foundPrimary = true;
                    }

                    sInfo[0] = GetVariable(sInfo[3]);
                    i++;
                }
                else
                {
                    // A blank name token is seeded with the name chosen above.
                    SetVariable(sInfo[3], sInfo[0]);
                }

                // If the Connection String was not set, use defaults
                if (string.IsNullOrEmpty(GetVariable(sInfo[5])))
                {
                    // Set the secondary connection string
                    if (foundPrimary)
                    {
                        // With a primary found, the connection is the remembered master-form
                        // string with master replaced by this database's name. The token stores
                        // the master form, which the check after this block rewrites to name this
                        // database. Variables are then loaded through that connection.
                        sInfo[2] = dbPrefixes;
                        sInfo[1] = dbPrefixes.Replace("master", sInfo[0]);
                        SetVariable(sInfo[5], sInfo[2]);
                        GetVarsFromDb(sInfo[1]);
                    }
                    else
                    {
                        // Otherwise the data-model string is used, with this machine's host name
                        // replaced by the server token's value.
                        SetVariable(sInfo[5], sInfo[1].Replace(Dns.GetHostName(), GetVariable(sInfo[4])));
                    }
                }
                else
                {
                    sInfo[1] = GetVariable(sInfo[5]);
                    // The master form comes from replacing the exact text Initial Catalog=<name>.
                    // It is remembered in dbPrefixes only while exactly one database with a set
                    // name token has been seen.
                    var currentDatabase = "Initial Catalog=" + sInfo[0];
                    sInfo[2] = sInfo[1].Replace(currentDatabase, "Initial Catalog=master");
                    if (i == 1)
                    {
                        dbPrefixes = sInfo[2];
                    }

                    SC_Trace.Write("Updated secondary connection string: {0}", dbPrefixes);
                }

                // A connection-string token that still names master is pointed at this database;
                // every occurrence of the text master is replaced.
                if (GetVariable(sInfo[5]).Contains("master"))
                {
                    SetVariable(sInfo[5], GetVariable(sInfo[5]).Replace("master", sInfo[0]));
                }

                var scriptPath = Global.ProductConfig.SetupDir;

                foreach (var kvp in cfgDb.Scripts.Keys)
                {
                    foreach (var cfgScriptInfo in cfgDb.Scripts[kvp])
                    {
                        // Each script descriptor holds the full path under the setup directory,
                        // the database GUID, the script group key, "false" and "1".
                        string[] tmp = { Path.Combine(scriptPath, cfgScriptInfo.File), cfgDb.DbGuid, kvp.ToString(), "false", "1" };
                        scripts.Add(tmp);
                    }
                }

                SC_Trace.Write("{0} {1} {2} {3} {4} {5}", sInfo[0], sInfo[1], sInfo[2], sInfo[3], sInfo[4], sInfo[5]);

                group.Add(sInfo);

                SC_Trace.Write("Updated DB settings for: {0}, Primary Connection: {1}, Secondary Connection: {2}", sInfo[0], sInfo[1], sInfo[2]);

                group.Add(scripts);

                Global.aDBs.Add(group);
            }
            SC_Trace.WriteUnindent("End get DB List EX");
        }

        /// <summary>
        /// Loads Global.sDbConnectionString and Global.sBatchFile from Configuration.config,
        /// searched under the setup directory, at the older configuration path, then in the current
        /// directory. A missing file leaves both unchanged. A missing connection value is logged as
        /// a warning.
        /// </summary>
        public static void GetDbConnectionString()
        {
            String scriptPath = Path.Combine(Global.ProductConfig.SetupDir, "Configuration.config");
            if (!File.Exists(scriptPath))
            {
                scriptPath = Global.ProductConfig.OldConfigurationConfig;
                if (!File.Exists(scriptPath))
                {
                    scriptPath = Path.Combine(Environment.CurrentDirectory, "Configuration.config");
                }
            }
            SC_Trace.Write("Getting connection string from: {0}", scriptPath);
            if (File.Exists(scriptPath))
            {
                var doc = new XmlDocument();
                doc.Load(scriptPath);
                var dbPath = doc.DocumentElement.SelectSingleNode("configurationdatabase");
                var scripts = dbPath.SelectSingleNode("add [@key = 'connectionString']");
                try
                {
                    Global.sDbConnectionString = scripts.Attributes.GetNamedItem("value").Value.ToString();
                    SourceCodeLog.LogMsg("Config.cs", "Host Server Connection: " + Global.sDbConnectionString, SourceCodeLog.MSG_ID.Info, true);
                }
                catch
                {
                    SourceCodeLog.LogMsg("Config.cs", "Unable to retrieve hostserver connection string.", SourceCodeLog.MSG_ID.Warning, true);
                }

                try
                {
                    // The batch file comes from the file attribute of the add element named
                    // batchfile in the same section. A missing element or attribute leaves
                    // sBatchFile unchanged.
                    Global.sBatchFile = dbPath.SelectSingleNode("add [@name = 'batchfile']").Attributes.GetNamedItem("file").Value;
                }
                catch
                {
                }
            }
        }

        public static bool GetBoolVariable(string variableName)
        {
            // True only for the text true in any letter case. Blank, missing or any other text,
            // including 1 or yes, gives false.
            return !VariableEmpty(variableName) && GetVariable(variableName).Equals("True", StringComparison.OrdinalIgnoreCase);
        }

        public static string GetVariable(String sToken)
        {
            return GetVariable(sToken, false);
        }

        /// <summary>
        /// Returns the install variable based on the token provided.
        /// </summary>
        /// <param name="sToken"></param>
        /// <param name="ignoreXml"></param>
        /// <returns></returns>
        public static string GetVariable(String sToken, bool ignoreXml)
        {
            // Lookup order is the override list, then either the machine XML blob (for XML-list
            // tokens) or the plain dictionary, then an [XML_ prefixed alias. Overrides are one
            // string of token&value pairs joined by |; for example, [A]&1|[B]&2 returns 2 for [B].
            // The Contains test is a quick substring check, and the token match itself ignores
            // case.
            if (!string.IsNullOrEmpty(Global.OverrideVariables) && Global.OverrideVariables.Contains(sToken))
            {
                SC_Trace.Write("Returning found variable on override list {0}", sToken);
                foreach (var item in Global.OverrideVariables.Split('|'))
                {
                    var pair = item.Split('&');
                    if (pair[0].Equals(sToken, StringComparison.OrdinalIgnoreCase))
                    {
                        return pair[1];
                    }
                }
            }
            
            // XML-list tokens are read from the Value attribute of the matching Var element inside
            // the blob stored under SC_Product.MachineVariable. A missing blob or element returns
            // empty and never falls back to the plain dictionary.
            if (SC_Product.VariableOnXmlList(sToken))
            {
                var machineVariables = GetVariable(SC_Product.MachineVariable);

                if (!string.IsNullOrEmpty(machineVariables))
                {
                    var doc = new XmlDocument();
                    doc.LoadXml(machineVariables);

                    var node = doc.SelectSingleNode("//Var[@Name='" + sToken + "']");

                    if (node != null)
                    {
                        return node.Attributes["Value"].Value;
                    }
                }
            }
            else
            {
                if (Global.ConfigVariables.ContainsKey(sToken))
                {
                    return Global.ConfigVariables[sToken];
                }

                // A token such as [XML_PORT] that is missing from the dictionary falls back to
                // [PORT]; ignoreXml turns this off. The recursive call uses the default overload,
                // so overrides and the XML list apply to the stripped name as well.
                if (sToken.StartsWith("[XML_") && !ignoreXml)
                {
                    return GetVariable(sToken.Replace("[XML_", "["));
                }
            }
            return string.Empty;
        }

        // Get token where the given variable exists
        public static string GetToken(string sVariable)
        {
            // Reverse lookup: returns the first key whose value equals sVariable exactly, in
            // dictionary enumeration order, or an empty string. Tokens inside the machine blob are
            // not searched.
            foreach (KeyValuePair<string, string> kvp in Global.ConfigVariables)
            {
                if (kvp.Value == sVariable)
                {
                    return kvp.Key;
                }
            }

            return "";
        }

        public static void GetComponentTypes()
        {
            // Appends every component type without clearing aSmartConfigure first, so repeated
            // calls add duplicates.
            foreach (string s in Global.ProductConfig.ComponentTypes)
            {
                Global.aSmartConfigure.Add(s);
            }
        }

        public static void GetDialogs()
        {
            GetDialogs(0, UITYPE.MODIFY);
        }

        /// <summary>
        /// Builds Global.aDialogs and Global.aSummary for the wizard. Each component's dialogs are
        /// filtered by install type and component state into one list keyed by panel name. Panels
        /// hidden for the current install type, or flagged DontShow, are then dropped. The rest
        /// that are not hidden at iDialogLevelIndex become panel entries, which SortDialogs orders
        /// last.
        /// </summary>
        public static void GetDialogs(int iDialogLevelIndex, UITYPE sType)
        {
            if (Global.bIsPatchChangedtoModify)
            {
                // A patch turned into a modify is processed as AddRemove, using that type's number
                // as the level index. The install type is switched to ConfigurationOnly once the
                // list is built.
                iDialogLevelIndex = (int)SC_Product.INSTALLTYPE.AddRemove;
                Global.ProductConfig.InstallType = SC_Product.INSTALLTYPE.AddRemove;
            }
            
            disposeDialogs();

            Global.aSummary.Clear();

            Global.ProductConfig.ResetDialogLevels();

            var filteredDialogList = new SC_DialogList();

            foreach (var cdl in Global.ProductConfig.Dialogs.ComponentDialogList)
            {
                if (Global.ProductConfig.GetComponent(cdl.Key) != null)
                {
                    foreach (var dl in cdl.Value.DialogList)
                    {
                        var isPanelUiValid = false;
                        // The panel's UI type comes from the master dialog list and defaults to
                        // INSTALL for names not listed there.
                        var uiLevelPanelQuery = GetPanelUiLevel(dl.Key);

                        // Each case decides from the panel's UI type and the component's installed
                        // and selected state. In most cases an INSTALL panel qualifies outright.
                        // Silent runs include panels only while generating a silent XML file, and
                        // install types without a case leave the panel out.
                        switch (Global.ProductConfig.InstallType)
                        {
                            case SC_Product.INSTALLTYPE.PatchWizard:

                                // PatchWizard never takes MODIFY panels. CONFIGURE panels need the
                                // component selected or installed, and the extra true argument
                                // makes showDialog overwrite ComponentSelected with
                                // ComponentInstalled.
                                if (uiLevelPanelQuery == UITYPE.INSTALL || ((uiLevelPanelQuery == UITYPE.CONFIGURE) && (Global.ProductConfig.GetComponent(cdl.Key).ComponentSelected || Global.ProductConfig.GetComponent(cdl.Key).ComponentInstalled)))
                                {
                                    isPanelUiValid = showDialog(uiLevelPanelQuery, cdl, true);
                                }

                                break;
                            case SC_Product.INSTALLTYPE.Install:
                                if (Global.bSilentInstall)
                                {
                                    //Include panels in a siltent install only we do not want to generate a silent configuration xml file. Included Panels are nessesairy for validation.
                                    if (Global.ScenarioHandler.AppArgs.Command == CommandSwitch.GenerateSilentXML && Global.ProductConfig.GetComponent(cdl.Key).ComponentSelected)
                                    {
                                        isPanelUiValid = showDialog(uiLevelPanelQuery, cdl);
                                    }
                                }
                                else if (uiLevelPanelQuery == UITYPE.INSTALL || ((uiLevelPanelQuery == UITYPE.MODIFY) && (!Global.ProductConfig.GetComponent(cdl.Key).ComponentInstalled) && (Global.ProductConfig.GetComponent(cdl.Key).ComponentSelected)) || ((uiLevelPanelQuery == UITYPE.CONFIGURE) && (Global.ProductConfig.GetComponent(cdl.Key).ComponentSelected && (!Global.ProductConfig.GetComponent(cdl.Key).ComponentInstalled))) || ((uiLevelPanelQuery == UITYPE.CONFIGURE) && (Global.ProductConfig.GetComponent(cdl.Key).ComponentInstalled)))
                                {
                                    // In a non-silent Install, MODIFY panels need a selected
                                    // component that is not installed. CONFIGURE panels qualify
                                    // for any installed component, selected or not, or for a
                                    // selected one that is not yet installed.
                                    isPanelUiValid = showDialog(uiLevelPanelQuery, cdl);
                                }

                                break;
                            case SC_Product.INSTALLTYPE.K2belberaInstall:
                            case SC_Product.INSTALLTYPE.ProductInstall:
                                if (Global.bSilentInstall)
                                {
                                    //Include panels in a siltent install only we do not want to generate a silent configuration xml file. Included Panels are nessesairy for validation.
                                    if (Global.ScenarioHandler.AppArgs.Command == CommandSwitch.GenerateSilentXML && Global.ProductConfig.GetComponent(cdl.Key).ComponentSelected)
                                    {
                                        isPanelUiValid = showDialog(uiLevelPanelQuery, cdl);
                                    }
                                }
                                else if (uiLevelPanelQuery == UITYPE.INSTALL || ((uiLevelPanelQuery == UITYPE.MODIFY) && (!Global.ProductConfig.GetComponent(cdl.Key).ComponentInstalled) && (Global.ProductConfig.GetComponent(cdl.Key).ComponentSelected)) || ((uiLevelPanelQuery == UITYPE.MODIFY) && (Global.ProductConfig.GetComponent(cdl.Key).ComponentInstalled) && (Global.ProductConfig.GetComponent(cdl.Key).ComponentSelected) && (Global_Setup.bRepair)) || ((uiLevelPanelQuery == UITYPE.CONFIGURE) && (Global.ProductConfig.GetComponent(cdl.Key).ComponentSelected && (!Global.ProductConfig.GetComponent(cdl.Key).ComponentInstalled))) || ((uiLevelPanelQuery == UITYPE.CONFIGURE) && (Global.ProductConfig.GetComponent(cdl.Key).ComponentSelected) && (Global.ProductConfig.GetComponent(cdl.Key).ComponentInstalled) && ((Global.bConfigurationOnly || Global_Setup.bRepair))))
                                {
                                    // Beyond the Install rules, installed and selected components
                                    // also get MODIFY panels during a repair, and CONFIGURE panels
                                    // in configuration-only or repair runs.
                                    isPanelUiValid = showDialog(uiLevelPanelQuery, cdl);
                                }

                                break;
                            case SC_Product.INSTALLTYPE.Expansion:
                                if (Global.bSilentInstall)
                                {
                                    //Include panels in a siltent install only we do not want to generate a silent configuration xml file. Included Panels are nessesairy for validation.
                                    if (Global.ScenarioHandler.AppArgs.Command == CommandSwitch.GenerateSilentXML && Global.ProductConfig.GetComponent(cdl.Key).ComponentSelected)
                                    {
                                        isPanelUiValid = showDialog(uiLevelPanelQuery, cdl);
                                    }
                                }
                                else if (uiLevelPanelQuery == UITYPE.INSTALL || ((uiLevelPanelQuery == UITYPE.MODIFY) && (!Global.ProductConfig.GetComponent(cdl.Key).ComponentInstalled) && (Global.ProductConfig.GetComponent(cdl.Key).ComponentSelected)) || ((uiLevelPanelQuery == UITYPE.CONFIGURE) && (Global.ProductConfig.GetComponent(cdl.Key).ComponentSelected && (!Global.ProductConfig.GetComponent(cdl.Key).ComponentInstalled))) || ((uiLevelPanelQuery == UITYPE.CONFIGURE) && (Global.ProductConfig.GetComponent(cdl.Key).ComponentInstalled) && (Global.ProductConfig.GetComponent(cdl.Key).ComponentInstalled) && (Global.ProductConfig.UItype == UITYPE.CONFIGURE)))
                                {
                                    // Expansion and Update share the same rule. An installed
                                    // component's CONFIGURE panels qualify only when the product
                                    // UI type is CONFIGURE.
                                    isPanelUiValid = showDialog(uiLevelPanelQuery, cdl);
                                }

                                if (dl.Key == "HOSTSERVERDATABASE")
                                {
                                    // During Expansion, the host server database panel is
                                    // suppressed outside a domain, overriding the decision just
                                    // made.
                                    if (!Network.IsInDomain())
                                    {
                                        isPanelUiValid = false;
                                    }
                                }

                                break;
                            case SC_Product.INSTALLTYPE.Update:
                                if (Global.bSilentInstall)
                                {
                                    //Include panels in a siltent install only we do not want to generate a silent configuration xml file. Included Panels are nessesairy for validation.
                                    if (Global.ScenarioHandler.AppArgs.Command == CommandSwitch.GenerateSilentXML && Global.ProductConfig.GetComponent(cdl.Key).ComponentSelected)
                                    {
                                        isPanelUiValid = showDialog(uiLevelPanelQuery, cdl);
                                    }
                                }
                                else if (uiLevelPanelQuery == UITYPE.INSTALL || ((uiLevelPanelQuery == UITYPE.MODIFY) && (!Global.ProductConfig.GetComponent(cdl.Key).ComponentInstalled) && (Global.ProductConfig.GetComponent(cdl.Key).ComponentSelected)) || ((uiLevelPanelQuery == UITYPE.CONFIGURE) && (Global.ProductConfig.GetComponent(cdl.Key).ComponentSelected && (!Global.ProductConfig.GetComponent(cdl.Key).ComponentInstalled))) || ((uiLevelPanelQuery == UITYPE.CONFIGURE) && (Global.ProductConfig.GetComponent(cdl.Key).ComponentInstalled) && (Global.ProductConfig.GetComponent(cdl.Key).ComponentInstalled) && (Global.ProductConfig.UItype == UITYPE.CONFIGURE)))
                                {
                                    isPanelUiValid = showDialog(uiLevelPanelQuery, cdl);
                                }

                                break;
                            case SC_Product.INSTALLTYPE.ComponentConfigure:
                                // ComponentConfigure takes CONFIGURE panels only of components
                                // both selected and installed, and never takes MODIFY panels.
                                if (uiLevelPanelQuery == UITYPE.INSTALL || ((uiLevelPanelQuery == UITYPE.CONFIGURE) && Global.ProductConfig.GetComponent(cdl.Key).ComponentSelected && Global.ProductConfig.GetComponent(cdl.Key).ComponentInstalled))
                                {
                                    isPanelUiValid = showDialog(uiLevelPanelQuery, cdl);
                                }

                                break;
                            case SC_Product.INSTALLTYPE.ConfigurationOnly:
                                if (dl.Key == "CONFIGPROGRESS")
                                {
                                    // ConfigurationOnly always qualifies the configuration
                                    // progress panel, subject only to showDialog.
                                    isPanelUiValid = showDialog(uiLevelPanelQuery, cdl);
                                }
                                else if (uiLevelPanelQuery == UITYPE.INSTALL || ((uiLevelPanelQuery == UITYPE.CONFIGURE) && (Global.ProductConfig.GetComponent(cdl.Key).ComponentSelected && (!Global.ProductConfig.GetComponent(cdl.Key).ComponentInstalled))) || ((uiLevelPanelQuery == UITYPE.MODIFY) && (Global.ProductConfig.GetComponent(cdl.Key).ComponentSelected && (!Global.ProductConfig.GetComponent(cdl.Key).ComponentInstalled))) || ((uiLevelPanelQuery == UITYPE.MODIFY) && (!Global.ProductConfig.GetComponent(cdl.Key).ComponentSelected) && (Global.ProductConfig.GetComponent(cdl.Key).ComponentInstalled)))
                                {
                                    // MODIFY panels qualify for components being added (selected,
                                    // not installed) or removed (installed, not selected).
                                    isPanelUiValid = showDialog(uiLevelPanelQuery, cdl);
                                }

                                break;
                            case SC_Product.INSTALLTYPE.AddRemove:
                                // An installed component with pending updates qualifies any of its
                                // panels here, whatever the UI type.
                                if (uiLevelPanelQuery == UITYPE.INSTALL || ((uiLevelPanelQuery == UITYPE.MODIFY) && (Global.ProductConfig.GetComponent(cdl.Key).ComponentSelected && (!Global.ProductConfig.GetComponent(cdl.Key).ComponentInstalled))) || ((uiLevelPanelQuery == UITYPE.CONFIGURE) && (Global.ProductConfig.GetComponent(cdl.Key).ComponentSelected && (!Global.ProductConfig.GetComponent(cdl.Key).ComponentInstalled))) || (Global.ProductConfig.GetComponent(cdl.Key).ComponentInstalled && Global.ProductConfig.GetComponent(cdl.Key).Updates.Count > 0))
                                {
                                    isPanelUiValid = showDialog(uiLevelPanelQuery, cdl);
                                }

                                break;
                            case SC_Product.INSTALLTYPE.SmartConfigure:
                                // SmartConfigure and Patch differ from the other types. Even
                                // INSTALL panels need the component installed, SmartConfigure also
                                // needs it selected, and CONFIGURE panels never qualify.
                                if (uiLevelPanelQuery == UITYPE.INSTALL || uiLevelPanelQuery == UITYPE.MODIFY)
                                {
                                    if (Global.ProductConfig.GetComponent(cdl.Key).ComponentInstalled && Global.ProductConfig.GetComponent(cdl.Key).ComponentSelected)
                                    {
                                        isPanelUiValid = showDialog(uiLevelPanelQuery, cdl);
                                    }
                                }

                                break;
                            case SC_Product.INSTALLTYPE.Patch:
                                if (uiLevelPanelQuery == UITYPE.INSTALL || uiLevelPanelQuery == UITYPE.MODIFY)
                                {
                                    if (Global.ProductConfig.GetComponent(cdl.Key).ComponentInstalled)
                                    {
                                        isPanelUiValid = showDialog(uiLevelPanelQuery, cdl);
                                    }
                                }

                                break;
                            case SC_Product.INSTALLTYPE.Modify:
                                // MODIFY and CONFIGURE panels qualify only for installed
                                // components; selection is not consulted.
                                if (uiLevelPanelQuery == UITYPE.INSTALL || ((uiLevelPanelQuery == UITYPE.MODIFY) && Global.ProductConfig.GetComponent(cdl.Key).ComponentInstalled) || ((uiLevelPanelQuery == UITYPE.CONFIGURE) && Global.ProductConfig.GetComponent(cdl.Key).ComponentInstalled))
                                {
                                    isPanelUiValid = showDialog(uiLevelPanelQuery, cdl);
                                }

                                break;
                            case SC_Product.INSTALLTYPE.Upgrade:
                            case SC_Product.INSTALLTYPE.UpgradeConfigOnly:
                            case SC_Product.INSTALLTYPE.MigrationUpgrade:
                            case SC_Product.INSTALLTYPE.LegacyUpgrade:
                            case SC_Product.INSTALLTYPE.InPlaceUpgrade:
                                // Upgrade types qualify CONFIGURE panels of selected or installed
                                // components, and MODIFY panels only of components not yet
                                // installed.
                                if (uiLevelPanelQuery == UITYPE.INSTALL || ((uiLevelPanelQuery == UITYPE.MODIFY) && !Global.ProductConfig.GetComponent(cdl.Key).ComponentInstalled) || ((uiLevelPanelQuery == UITYPE.CONFIGURE) && (Global.ProductConfig.GetComponent(cdl.Key).ComponentSelected) || ((uiLevelPanelQuery == UITYPE.CONFIGURE) && Global.ProductConfig.GetComponent(cdl.Key).ComponentInstalled)))
                                {
                                    isPanelUiValid = showDialog(uiLevelPanelQuery, cdl);
                                }

                                break;
                            case SC_Product.INSTALLTYPE.Uninstall:
                                // Uninstall takes INSTALL panels and the CONFIGURE panels of
                                // installed components; MODIFY panels never appear.
                                if (uiLevelPanelQuery == UITYPE.INSTALL || ((uiLevelPanelQuery == UITYPE.CONFIGURE) && Global.ProductConfig.GetComponent(cdl.Key).ComponentInstalled))
                                {
                                    isPanelUiValid = showDialog(uiLevelPanelQuery, cdl);
                                }

                                break;
                            case SC_Product.INSTALLTYPE.Repair:
                                if (uiLevelPanelQuery == UITYPE.INSTALL || ((uiLevelPanelQuery == UITYPE.MODIFY) && Global.ProductConfig.GetComponent(cdl.Key).ComponentInstalled) || ((uiLevelPanelQuery == UITYPE.CONFIGURE) && Global.ProductConfig.GetComponent(cdl.Key).ComponentInstalled))
                                {
                                    isPanelUiValid = showDialog(uiLevelPanelQuery, cdl);
                                }

                                break;
                        }

                        UIDecisionMaker.setVersionCheckShowLogic();

                        if (isPanelUiValid && (Global.ProductConfig.GetComponent(cdl.Key) != null))
                        {
                            // The same panel can belong to several components. The first
                            // occurrence is stored, and a later one merges its level list through
                            // setPanelInfo, passed as a digit string built from each level's
                            // numeric value; for example, levels 0, 2 and 1 become "021".
                            if (!filteredDialogList.DialogList.TryGetValue(dl.Key, out SC_Dialog existingDialog))
                            {
                                filteredDialogList.DialogList.Add(dl.Key, dl.Value);
                            }
                            else
                            {
                                SC_Dialogs.setPanelInfo(filteredDialogList, dl.Key, string.Concat(dl.Value.DialogLevel.Select(d => ((uint)d).ToString())));
                            }
                        }
                    }
                }
            }

            var dialogs = new List<string>();
            foreach (var month in filteredDialogList.DialogList)
            {
                try
                {
                    // The level list is indexed by the install type's number. A panel is removed
                    // if hidden at that index or flagged DontShow, and POINTLICENSE is also
                    // removed on a Repair when the license is to be skipped. An index outside the
                    // list throws, and the empty catch then keeps that panel.
                    if (month.Value.DialogLevel[(int)Global.ProductConfig.InstallType] == UILEVEL.HIDDEN || month.Value.DontShow)
                    {
                        dialogs.Add(month.Key);
                    }
                    else if (month.Key == "POINTLICENSE" && (Global.SkipLicense && Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.Repair))
                    {
                        dialogs.Add(month.Key);
                    }
                }
                catch
                {
                }
            }

            // Removal happens in a second loop because the dictionary cannot be changed while it
            // is being enumerated.
            foreach (var month in dialogs)
            {
                filteredDialogList.DialogList.Remove(month);
            }

            foreach (var d in filteredDialogList.DialogList)
            {
                // Panels visible at the requested level index get an entry. The rest are marked
                // HIDDEN globally through SetUILevel.
                if (d.Value.DialogLevel[iDialogLevelIndex] != UILEVEL.HIDDEN)
                {
                    var panel = new ArrayList();
                    var sum = new ArrayList();
                    string dn = string.Empty;
                    try
                    {
                        dn = d.Key;
                        // A panel entry is [name, panel object, shown flag, heading, fifth flag],
                        // and a summary entry is [name, flag, heading]. Every case below starts
                        // the shown flag false; SetDialogs later keeps only entries where it is
                        // true.
                        panel.Add(dn);
                        panel.Add(Global.GetPanel(dn, d.Value.DialogLevel[iDialogLevelIndex]));
                        sum.Add(dn);

                        switch (dn)
                        {
                            case "WELCOME":
                                sum.Add(false);
                                sum.Add(string.Empty);
                                panel.Add(false);
                                panel.Add(string.Empty);
                                panel.Add(false);
                                break;
                            case "MAINTENANCE":
                                sum.Add(false);
                                sum.Add(string.Empty);
                                panel.Add(false);
                                panel.Add(string.Empty);
                                panel.Add(false);
                                break;
                            case "VERSIONCHECK":
                                sum.Add(false);
                                sum.Add(string.Empty);
                                panel.Add(false);
                                panel.Add(string.Empty);
                                panel.Add(false);
                                break;
                            case "EULA":
                                sum.Add(false);
                                sum.Add(string.Empty);
                                panel.Add(false);
                                panel.Add(string.Empty);
                                panel.Add(false);
                                break;
                            case "DESTINATIONONLY":
                                sum.Add(false);
                                sum.Add(string.Empty);
                                panel.Add(false);
                                panel.Add(string.Empty);
                                panel.Add(false);
                                break;
                            case "DESTINATION":
                                sum.Add(false);
                                sum.Add(string.Empty);
                                panel.Add(false);
                                panel.Add(string.Empty);
                                panel.Add(false);
                                break;
                            case "POINTLICENSE":
                                sum.Add(true);
                                sum.Add(Global.GetString("LIC_HEADING"));
                                panel.Add(false);
                                panel.Add(Global.GetString("LIC_HEADING"));
                                panel.Add(false);
                                break;
                            case "PTA":
                                sum.Add(true);
                                sum.Add(Global.GetString("PTA_HEADING"));
                                panel.Add(false);
                                panel.Add(Global.GetString("PTA_HEADING"));
                                panel.Add(true);
                                break;
                            case "COMPONENTS":
                                sum.Add(true);
                                sum.Add(Global.GetString("CONFIG_HEADING"));
                                panel.Add(false);
                                panel.Add(Global.GetString("CONFIG_HEADING"));
                                panel.Add(false);
                                break;
                            case "UPGRADES":
                                sum.Add(true);
                                sum.Add(Global.GetString("CONFIG_HEADING"));
                                panel.Add(false);
                                panel.Add(Global.GetString("CONFIG_HEADING"));
                                panel.Add(false);
                                break;
                            case "CLIENT":
                                sum.Add(false);
                                sum.Add(Global.GetString("CLIENT_HEADING"));
                                panel.Add(false);
                                panel.Add(Global.GetString("CLIENT_HEADING"));
                                panel.Add(false);
                                break;
                            case "FARM":
                                sum.Add(true);
                                sum.Add(Global.GetString("FARM_HEADING"));
                                panel.Add(false);
                                panel.Add(Global.GetString("FARM_HEADING"));
                                panel.Add(true);
                                break;
                            case "HOSTSERVERDATABASE":
                                sum.Add(true);
                                sum.Add(Global.GetString("CDB_HEADING"));
                                panel.Add(false);
                                panel.Add(Global.GetString("CDB_HEADING"));
                                panel.Add(true);
                                break;
                            case "HOSTSERVER":
                                sum.Add(true);
                                sum.Add(Global.GetString("HOSTSERVER_HEADING"));
                                panel.Add(false);
                                panel.Add(Global.GetString("HOSTSERVER_HEADING"));
                                panel.Add(true);
                                break;
                            case "HOSTSERVERPORTS":
                                sum.Add(true);
                                sum.Add(Global.GetString("HOSTSERVER_HEADING"));
                                panel.Add(false);
                                panel.Add(Global.GetString("HOSTSERVER_HEADING"));
                                panel.Add(true);
                                break;
                            case "CRM":
                                sum.Add(true);
                                sum.Add(Global.GetString("CRM_TITLE"));
                                panel.Add(false);
                                panel.Add(Global.GetString("CRM_TITLE"));
                                panel.Add(true);
                                break;
                            case "INCOMINGMAIL":
                                sum.Add(true);
                                sum.Add(Global.GetString("SMARTACT_TITLE_NO_OPTIONAL"));
                                panel.Add(false);
                                panel.Add(Global.GetString("SMARTACT_TITLE_NO_OPTIONAL"));
                                panel.Add(true);
                                break;
                            case "EXCHANGE":
                                sum.Add(true);
                                sum.Add(Global.GetString("EXCHANGE_TITLE"));
                                panel.Add(false);
                                panel.Add(Global.GetString("EXCHANGE_TITLE"));
                                panel.Add(true);
                                break;
                            case "EXCHANGECONFIG":
                                sum.Add(true);
                                sum.Add(Global.GetString("EXCHANGECONFIG_TITLE"));
                                panel.Add(false);
                                panel.Add(Global.GetString("EXCHANGECONFIG_TITLE"));
                                panel.Add(true);
                                break;
                            case "RWS":
                                sum.Add(true);
                                sum.Add(Global.GetString("WEBSITE_HEADING"));
                                panel.Add(false);
                                panel.Add(Global.GetString("WEBSITE_HEADING"));
                                panel.Add(true);
                                break;
                            case "SERVERRWS":
                                sum.Add(true);
                                sum.Add(Global.GetString("WEBSITE_HEADING"));
                                panel.Add(false);
                                panel.Add(Global.GetString("WEBSITE_HEADING"));
                                panel.Add(true);
                                break;
                            case "APPPOOL":
                                sum.Add(true);
                                sum.Add(Global.GetString("APPPOOL_HEADING"));
                                panel.Add(false);
                                panel.Add(Global.GetString("APPPOOL_HEADING"));
                                panel.Add(true);
                                break;
                            case "WORKSPACE":
                                sum.Add(true);
                                sum.Add(Global.GetString("WEBSITE_HEADING"));
                                panel.Add(false);
                                panel.Add(Global.GetString("WEBSITE_HEADING"));
                                panel.Add(true);
                                break;
                            case "SERVERWORKSPACE":
                                sum.Add(true);
                                sum.Add(Global.GetString("WEBSITE_HEADING"));
                                panel.Add(false);
                                panel.Add(Global.GetString("WEBSITE_HEADING"));
                                panel.Add(true);
                                break;
                            case "MAILSERVER":
                                sum.Add(true);
                                sum.Add(Global.GetString("MAILSERVER_HEADING"));
                                panel.Add(false);
                                panel.Add(Global.GetString("MAILSERVER_HEADING"));
                                panel.Add(true);
                                break;
                            case "REPORTS":
                                sum.Add(true);
                                sum.Add(Global.GetString("REPORTSITE_HEADING"));
                                panel.Add(false);
                                panel.Add(Global.GetString("REPORTSITE_HEADING"));
                                panel.Add(true);
                                break;
                            case "DATABASECONFIG":
                                sum.Add(true);
                                sum.Add(Global.GetString("ADVSQLSERVER_HEADING"));
                                panel.Add(false);
                                panel.Add(Global.GetString("ADVSQLSERVER_HEADING"));
                                panel.Add(true);
                                break;
                            case "SQLSCREEN":
                                sum.Add(true);
                                sum.Add(Global.GetString("SQLSERVER_HEADING"));
                                panel.Add(false);
                                panel.Add(Global.GetString("SQLSERVER_HEADING"));
                                panel.Add(true);
                                break;
                            case "ADUSER":
                                sum.Add(true);
                                sum.Add(Global.GetString("ADIR_HEADING"));
                                panel.Add(false);
                                panel.Add(Global.GetString("ADIR_HEADING"));
                                panel.Add(true);
                                break;
                            case "OOFSERVER":
                                sum.Add(true);
                                sum.Add(Global.GetString("OOF_HEADING"));
                                panel.Add(false);
                                panel.Add(Global.GetString("OOF_HEADING"));
                                panel.Add(true);
                                break;
                            case "REPORTSITE":
                                sum.Add(true);
                                sum.Add(Global.GetString("REPORTSITE_HEADING"));
                                panel.Add(false);
                                panel.Add(Global.GetString("REPORTSITE_HEADING"));
                                panel.Add(true);
                                break;
                            case "MOSSREPORTS":
                                sum.Add(true);
                                sum.Add(Global.GetString("REPORTSITE_HEADING"));
                                panel.Add(false);
                                panel.Add(Global.GetString("REPORTSITE_HEADING"));
                                panel.Add(true);
                                break;
                            case "SUMMARY":
                                sum.Add(false);
                                sum.Add(Global.GetString("MAILSERVER_HEADING"));
                                panel.Add(false);
                                panel.Add(Global.GetString("MAILSERVER_HEADING"));
                                panel.Add(true);
                                break;
                            case "ACTION":
                                sum.Add(false);
                                sum.Add(Global.GetString("ACTION_HEADING"));
                                panel.Add(false);
                                panel.Add(Global.GetString("ACTION_HEADING"));
                                panel.Add(true);
                                break;
                            case "SETUPPROGRESS":
                                sum.Add(false);
                                sum.Add(Global.GetString("ADVSQLSERVER_HEADING"));
                                panel.Add(false);
                                panel.Add(string.Empty);
                                panel.Add(false);
                                break;
                            case "CONFIGPROGRESS":
                                sum.Add(false);
                                sum.Add(Global.GetString("ADVSQLSERVER_HEADING"));
                                panel.Add(false);
                                panel.Add(string.Empty);
                                panel.Add(false);
                                break;
                            case "FINISH":
                                sum.Add(false);
                                sum.Add(string.Empty);
                                panel.Add(false);
                                panel.Add(string.Empty);
                                panel.Add(false);
                                break;
                            case "CMD":
                                sum.Add(false);
                                sum.Add(string.Empty);
                                panel.Add(false);
                                panel.Add(string.Empty);
                                panel.Add(false);
                                break;
                            case "SF_APPPOOL":
                                sum.Add(true);
                                sum.Add(Global.GetString("SF_APPPOOL_HEADING"));
                                panel.Add(false);
                                panel.Add(Global.GetString("SF_APPPOOL_HEADING"));
                                panel.Add(true);
                                break;
                            case "SF_WEBSITE":
                                sum.Add(true);
                                sum.Add(Global.GetString("SF_WEBSITE_HEADING"));
                                panel.Add(false);
                                panel.Add(Global.GetString("SF_WEBSITE_HEADING"));
                                panel.Add(true);
                                break;
                            case "SF_RUNTIMESITE":
                                sum.Add(true);
                                sum.Add(Global.GetString("RUNTIME_APPPOOL_HEADING"));
                                panel.Add(false);
                                panel.Add(Global.GetString("RUNTIME_APPPOOL_HEADING"));
                                panel.Add(true);
                                break;
                            case "SF_RUNTIMEAPPPOOL":
                                sum.Add(true);
                                sum.Add(Global.GetString("RUNTIME_WEBSITE_HEADING"));
                                panel.Add(false);
                                panel.Add(Global.GetString("RUMTIME_WEBSITE_HEADING"));
                                panel.Add(true);
                                break;
                            case "SPAPPDEPLOYMENT":
                                sum.Add(true);
                                sum.Add(Global.GetString("RUNTIME_WEBSITE_HEADING"));
                                panel.Add(false);
                                panel.Add(Global.GetString("RUMTIME_WEBSITE_HEADING"));
                                panel.Add(true);
                                break;
                            case "SPINTEGRATION":
                                sum.Add(true);
                                sum.Add(Global.GetString("RUNTIME_WEBSITE_HEADING"));
                                panel.Add(false);
                                panel.Add(Global.GetString("RUMTIME_WEBSITE_HEADING"));
                                panel.Add(true);
                                break;
                            case "METADATADOCURL":
                                sum.Add(true);
                                sum.Add(Global.GetString("METADATADOC_URL_PANEL_HEADING"));
                                panel.Add(false);
                                panel.Add(Global.GetString("METADATADOC_URL_PANEL_HEADING"));
                                panel.Add(true);
                                break;
                            case "PATCH":
                                sum.Add(true);
                                sum.Add("Patch");
                                panel.Add(false);
                                panel.Add("Patch");
                                panel.Add(true);
                                break;
                            case "FIRSTPANEL":
                                sum.Add(false);
                                sum.Add(string.Empty);
                                panel.Add(false);
                                panel.Add(string.Empty);
                                panel.Add(false);
                                break;
                            case "WORKERPANEL":
                                sum.Add(true);
                                sum.Add("Patch");
                                panel.Add(false);
                                panel.Add("Patch");
                                panel.Add(true);
                                break;
                            case "LASTPANEL":
                                sum.Add(true);
                                sum.Add("Patch");
                                panel.Add(false);
                                panel.Add("Patch");
                                panel.Add(true);
                                break;
                            case "PACKAGEMANAGERPANEL":
                                sum.Add(true);
                                sum.Add("PackageManager");
                                panel.Add(false);
                                panel.Add("PackageManager");
                                panel.Add(true);
                                break;
                        }

                        // Summary entries are deduplicated by heading, so panels sharing a
                        // heading, such as the several website panels, add one summary line.
                        var add = true;

                        foreach (var t in Global.aSummary)
                        {
                            if (((ArrayList)t)[2].ToString().Equals(sum[2].ToString()))
                            {
                                add = false;
                                break;
                            }
                        }

                        if (add)

                        {
                            Global.aSummary.Add(sum);
                        }

                        // The panel entry is added even when its summary line was a duplicate.
                        Global.aDialogs.Add(panel);
                    }
                    catch (Exception ex)
                    {
                        // A panel whose creation throws, for example inside Global.GetPanel, is
                        // logged and left out of both lists.
                        SourceCodeLog.LogMsg("Config.cs", "Unable to get panel " + dn + ": " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message), SourceCodeLog.MSG_ID.Info);
                    }
                }
                else
                {
                    Global.SetUILevel(d.Key, UILEVEL.HIDDEN);
                }
            }

            // Sorting must follow the loop because entries are appended in component order, not
            // wizard order.
            SortDialogs();
            if (Global.bIsPatchChangedtoModify)
            {
                Global.ProductConfig.InstallType = SC_Product.INSTALLTYPE.ConfigurationOnly;
            }
        }

        private static bool showDialog(UITYPE u, KeyValuePair<string, SC_DialogList> de)
        {
            return showDialog(u, de, false);
        }

        /// <summary>
        /// Decides whether a panel that passed the install-type rules may be shown under the
        /// command-line mode. Without command-line arguments, or with any command other than
        /// ComponentConfigure, it returns true. In ComponentConfigure mode, only INSTALL panels and
        /// the CONFIGURE panels of selected components pass. With selectedOnly, the
        /// non-ComponentConfigure paths also set ComponentSelected to ComponentInstalled.
        /// </summary>
        private static bool showDialog(UITYPE u, KeyValuePair<string, SC_DialogList> de, bool selectedOnly)
        {
            bool res = false;

            if (Global.ScenarioHandler.AppArgs != null)
            {
                if (Global.ScenarioHandler.AppArgs.Command != CommandSwitch.ComponentConfigure)
                {
                    res = true;

                    if (selectedOnly)
                    {
                        //Getting uninstalled component into it's default unselected state for HRWS 11 page
                        Global.ProductConfig.GetComponent(de.Key).ComponentSelected = Global.ProductConfig.GetComponent(de.Key).ComponentInstalled;
                    }
                }
                else if ((u == UITYPE.CONFIGURE) && Global.ProductConfig.GetComponent(de.Key).ComponentSelected)
                {
                    res = true;
                }
                else if ((u == UITYPE.INSTALL))
                {
                    res = true;
                }
            }
            else
            {
                res = true;

                if (selectedOnly)
                {
                    //Getting uninstalled component into it's default unselected state for HRWS 11 page
                    Global.ProductConfig.GetComponent(de.Key).ComponentSelected = Global.ProductConfig.GetComponent(de.Key).ComponentInstalled;
                }
            }

            return res;
        }

        private static void disposeDialogs()
        {
            Global.aDialogs.Clear();
        }

        public static UITYPE GetPanelUiLevel(string sPanel)
        {
            // Parses the stored UI type name. A name that is not a UITYPE member throws, and
            // panels absent from the master list default to INSTALL.
            if (Global.ProductConfig.Dialogs.MasterDialogList.TryGetValue(sPanel, out string foundPanel))
            {
                return (UITYPE)Enum.Parse(typeof(UITYPE), foundPanel);
            }
            return UITYPE.INSTALL;
        }

        public static ArrayList SetPanels()
        {
            // Returns the panel objects in aDialogs order, skipping entries whose second element
            // is not a BasePanel. With no dialogs at all, VSUpdate gets a lone command console
            // panel, and other runs get a welcome panel showing the no-configuration message with
            // the log checkbox hidden.
            ArrayList panels = new ArrayList();
            if (Global.aDialogs.Count == 0)
            {
                if (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.VSUpdate)
                {
                    panels.Add(new SourceCode.SetupManager.Panels.CommandConsole());
                }
                else
                {
                    var wp = new WelcomePanel();
                    wp.cbLog.Visible = false;
                    wp.lblWelcome.Text = Global.GetString("WELCOME_NO_CONFIG");
                    wp.SetInfo(string.Empty);
                    panels.Add(wp);
                }
            }
            else
            {
                foreach (ArrayList panel in Global.aDialogs)
                {
                    try
                    {
                        if (panel[1] is BasePanel)
                        {
                            panels.Add(panel[1]);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            return panels;
        }

        private static void SortDialogs()
        {
            // Reorders aDialogs to follow MasterDialogList order, dropping entries whose names are
            // not in the master list. For Expansion, the host server database panel moves to
            // directly after FARM: WELCOME, HOSTSERVERDATABASE, FARM, SUMMARY becomes WELCOME,
            // FARM, HOSTSERVERDATABASE, SUMMARY. If FARM is absent, or sorts before the database
            // panel, the database panel is omitted.
            ArrayList sorted = new ArrayList();
            foreach (KeyValuePair<string, string> s in Global.ProductConfig.Dialogs.MasterDialogList)
            {
                for (int i = 0; i < Global.aDialogs.Count; i++)
                {
                    if (((ArrayList)Global.aDialogs[i])[0].ToString() == s.Key)
                    {
                        sorted.Add(Global.aDialogs[i]);
                        break;
                    }
                }
            }

            if (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.Expansion)
            {
                ArrayList hostserverDBConfig = null;
                ArrayList tmpDec = new ArrayList();

                for (int i = 0; i < sorted.Count; i++)
                {
                    var tmp = (ArrayList)sorted[i];
                    if (tmp[0].ToString().Equals("HOSTSERVERDATABASE"))
                    {
                        hostserverDBConfig = (ArrayList)sorted[i];
                    }
                    else if (tmp[0].ToString().Equals("FARM")) //Insert HostServerDB connection panel before the first FARM Panel, so it picks up the correct username on the SQL Security panel
                    {
                        tmpDec.Add(tmp);
                        if (hostserverDBConfig != null)
                        {
                            tmpDec.Add(hostserverDBConfig);
                        }
                    }
                    else
                    {
                        tmpDec.Add(tmp);
                    }
                }

                sorted = tmpDec;
            }

            Global.aDialogs = sorted;
        }

        private static SC_DialogList getDialogList(string sKey)
        {
            SC_DialogList v;
            // Returns null when the component has no dialog list.
            Global.ProductConfig.Dialogs.ComponentDialogList.TryGetValue(sKey, out v);
            return v;
        }

        public static void SetDialogs()
        {
            // Writes a log header, then keeps only the flagged panels.
            SourceCodeLog.LogMsg("Config.cs", "Dialogs", SourceCodeLog.MSG_ID.Info, true);
            SourceCodeLog.LogMsg("Config.cs", "---------------------------------------", SourceCodeLog.MSG_ID.Info, true);
            SetDialogs(0, UITYPE.MODIFY);
        }

        public static void SetDialogs(int sDialogType, UITYPE uType)
        {
            // Keeps, in order, the aDialogs entries whose third element is true, and logs each
            // kept name unless the UI is limited.
            ArrayList als = new ArrayList();
            for (int i = 0; i < Global.aDialogs.Count; i++)
            {
                ArrayList panel = (ArrayList)Global.aDialogs[i];
                if ((bool)panel[2])
                {
                    als.Add(panel);
                    if (!Global.bLimitedUI)
                    {
                        SourceCodeLog.LogMsg("Config.cs", panel[0].ToString(), SourceCodeLog.MSG_ID.Info, true);
                    }
                }
            }

            Global.aDialogs = als;
        }

        public static void SetConfigFiles()
        {
            // Registers a ComponentConfigFiles for each component that is selected and has at
            // least one config file.
            foreach (SC_Component comp in Global.ProductConfig.Components)
            {
                var ccfs = new ComponentConfigFiles(comp.Name);
                if (ccfs.ConfigFiles.Count > 0 && Global.ProductConfig.GetComponentFromName(comp.Name).ComponentSelected)
                {
                    Global.cfgFilesSettings.Add(comp.Name, ccfs);
                }
            }
            SourceCodeLog.LogMsg("Config.cs", "Configuration File Update list set", SourceCodeLog.MSG_ID.Info, true);
        }

        /// <summary>
        /// Rebuilds Global.cfgFilesSettings from Product.config in the current directory. For each
        /// installed or selected component, every current/configs/file element becomes a
        /// ConfigUpdateSettings keyed by its path, and each child element becomes a
        /// ConfigUpdateEntry describing one edit. In a 64-bit process, files flagged duplicate64
        /// also get a twin with 32-bit folder references and copies of every entry. Any exception
        /// stops processing and is logged, and components added before it stay.
        /// </summary>
        public static void SetConfigFiles2()
        {
            Global.cfgFilesSettings.Clear();

            var doc = new XmlDocument();

            try
            {
                doc.Load("Product.config");
                foreach (XmlNode componentNode in doc.DocumentElement.SelectNodes("product/components/component"))
                {
                    var component = Global.ProductConfig.GetComponent(componentNode.Attributes.GetNamedItem("type").Value);
                    if (component.ComponentInstalled || component.ComponentSelected)
                    {
                        var files = componentNode.SelectNodes("current/configs/file");

                        var componentName = componentNode.Attributes.GetNamedItem("name").Value;
                        var configFiles = new ComponentConfigFiles(componentName);

                        foreach (XmlNode fileNode in files)
                        {
                            var configFileValue = fileNode.Attributes.GetNamedItem("name").Value;
                            var msiForceOverwrite = GetAttributeNamedItem(fileNode, "msiForceOverwrite");
                            // A missing or empty msiForceOverwrite means false, and text that is
                            // not a boolean also parses to false.
                            if (string.IsNullOrEmpty(msiForceOverwrite))
                            {
                                msiForceOverwrite = "false";
                            }
                            var boolMsiForceOverwrite = false;
                            if (msiForceOverwrite != null)
                            {
                                bool.TryParse(msiForceOverwrite, out boolMsiForceOverwrite);
                            }

                            var duplicate64 = GetAttributeNamedItem(fileNode, "duplicate64");
                            var boolDuplicate64 = false;
                            if (duplicate64 != null)
                            {
                                bool.TryParse(duplicate64, out boolDuplicate64);
                            }

                            ConfigUpdateSettings file = null;

                            ConfigUpdateSettings file64 = null;

                            // Derives the 32-bit twin path: [COMMONFILESFOLDER] becomes
                            // [COMMONFILESFOLDER86], and [PROGRAMFILES] is replaced by the
                            // ProgramFiles(x86) folder itself. For example,
                            // [PROGRAMFILES]\App\a.config becomes C:\Program Files
                            // (x86)\App\a.config.
                            var pathName64 = configFileValue.Replace("[COMMONFILESFOLDER]","[COMMONFILESFOLDER86]").Replace("[PROGRAMFILES]", Environment.GetEnvironmentVariable("ProgramFiles(x86)"));

                            // configFiles is new for each component, so these lookups only catch a
                            // file listed twice within the same component.
                            if (configFiles.ConfigFiles.ContainsKey(configFileValue))
                            {
                                file = configFiles.ConfigFiles[configFileValue];
                            }
                            else if (configFiles.ConfigFiles.ContainsKey(pathName64))
                            {
                                file64 = configFiles.ConfigFiles[pathName64];
                            }
                            else
                            {
                                file = new ConfigUpdateSettings(configFileValue, boolDuplicate64, boolMsiForceOverwrite);
                                configFiles.ConfigFiles.Add(configFileValue, file);

                                // IntPtr.Size is 8 only in a 64-bit process, so twins are never
                                // created when the installer runs as a 32-bit process.
                                if (boolDuplicate64 && IntPtr.Size == 8)
                                {
                                    file64 = new ConfigUpdateSettings(pathName64, boolDuplicate64,boolMsiForceOverwrite);
                                    configFiles.ConfigFiles.Add(pathName64, file64);
                                }
                            }

                            foreach (XmlNode configNode in fileNode.ChildNodes)
                            {
                                var configEntry = new ConfigUpdateEntry
                                {
                                    XPath = GetAttributeNamedItem(configNode, "node"),
                                    Attribute = GetAttributeNamedItem(configNode, "att"),
                                    AttributeValue = GetAttributeNamedItem(configNode, "attval"),
                                    NewAttribute = GetAttributeNamedItem(configNode, "newatt"),
                                    NodeValue = GetAttributeNamedItem(configNode, "nodeval")
                                };
                                configEntry.SetNodeActions(GetAttributeNamedItem(configNode, "actions"));
                                configEntry.Condition = GetAttributeNamedItem(configNode, "condition");

                                var boolCreate = false;
                                // create defaults to false when missing or unparsable.
                                // ignoreIfExists is assigned only when the attribute is present,
                                // leaving the entry's own default otherwise.
                                bool.TryParse(GetAttributeNamedItem(configNode, "create"), out boolCreate);
                                configEntry.Create = boolCreate;

                                var boolIgnoreIfExists = false;
                                var stringIgnoreIfExists = GetAttributeNamedItem(configNode, "ignoreIfExists");
                                if (!string.IsNullOrEmpty(stringIgnoreIfExists))
                                {
                                    bool.TryParse(stringIgnoreIfExists, out boolIgnoreIfExists);
                                    configEntry.IgnoreIfExists = boolIgnoreIfExists;
                                }

                                file.ConfigEntries.Add(configEntry);
                                if (boolDuplicate64 && IntPtr.Size == 8)
                                {
                                    var configEntry64 = new ConfigUpdateEntry
                                    {
                                        XPath = GetAttributeNamedItem(configNode, "node"),
                                        Attribute = GetAttributeNamedItem(configNode, "att"),
                                        AttributeValue = GetAttributeNamedItem(configNode, "attval"),
                                        NewAttribute = GetAttributeNamedItem(configNode, "newatt"),
                                        NodeValue = GetAttributeNamedItem(configNode, "nodeval")
                                    };
                                    configEntry64.SetNodeActions(GetAttributeNamedItem(configNode, "actions"));
                                    configEntry64.Condition = GetAttributeNamedItem(configNode, "condition");

                                    // boolCreate is parsed again rather than reused. TryParse sets
                                    // it to false when the attribute is missing, so the twin gets
                                    // the same value as the original entry.
                                    bool.TryParse(GetAttributeNamedItem(configNode, "create"), out boolCreate);
                                    configEntry64.Create = boolCreate;

                                    boolIgnoreIfExists = false;
                                    stringIgnoreIfExists = GetAttributeNamedItem(configNode, "ignoreIfExists");
                                    if (!string.IsNullOrEmpty(stringIgnoreIfExists))
                                    {
                                        bool.TryParse(stringIgnoreIfExists, out boolIgnoreIfExists);
                                        configEntry64.IgnoreIfExists = boolIgnoreIfExists;
                                    }

                                    file64.ConfigEntries.Add(configEntry64);
                                }
                            }
                        }

                        if (configFiles.ConfigFiles.Count > 0)
                        {
                            Global.cfgFilesSettings.Add(componentName, configFiles);
                        }
                    }
                }
                SourceCodeLog.LogMsg("SetConfigFiles", "Configuration File Update list set", SourceCodeLog.MSG_ID.Info, true);
            }
            catch (Exception ex)
            {
                SourceCodeLog.LogMsg("SetConfigFiles", "Failed to set Configuration File Update list: " + ex.Message, SourceCodeLog.MSG_ID.Error, true);
            }
        }

        private static string GetAttributeNamedItem(XmlNode node, string item)
        {
            // Returns null rather than an empty string when the attribute is absent, and the
            // callers treat null as not set.
            var namedItem = node.Attributes.GetNamedItem(item);

            return namedItem != null ? namedItem.Value : null;
        }

        public static ArrayList GetFeatures(String sComponent)
        {
            return Global.ProductConfig.GetComponent(sComponent).Features;
        }

        public static ArrayList GetWebParts(String sComponent)
        {
            return Global.ProductConfig.GetComponent(sComponent).Solutions;
        }

        // This function will get the executable params from the assemblies
        public static void GetExeParams()
        {
            // Rebuilds Global.aconfigs from the product configuration file and appends to
            // aInstallItems and aSelectedItems, which are not cleared. For each component, a
            // seven-string array holds the first descendant assembly name (or empty), the release
            // GUID from current/release, the name twice, the end-process flag "false" and the type
            // twice. A component without current/release throws and stops the loop, with earlier
            // entries already added.
            if (Global.ProductConfig.FileName != null)
            {
                Global.aconfigs.Clear();
                XmlDocument doc = new XmlDocument();
                doc.Load(Global.ProductConfig.FileName);

                foreach (XmlNode config in doc.DocumentElement.SelectNodes("//component"))
                {
                    ArrayList al = new ArrayList();
                    ArrayList al1 = new ArrayList();
                    string[] main = new string[7];
                    XmlNode assNode = config.SelectSingleNode(".//assembly");
                    if (assNode != null)
                    {
                        main[0] = assNode.Attributes["assembly"].Value;
                    }
                    else
                    {
                        main[0] = string.Empty;
                    }
                    XmlNode guidNode = config.SelectSingleNode("current/release");
                    if (guidNode != null)
                    {
                        main[1] = guidNode.Attributes["guid"].Value;
                    }
                    else
                    {
                        throw new Exception("GUID element not found");
                    }
                    main[2] = config.Attributes["name"].Value;
                    main[3] = config.Attributes["name"].Value;
                    main[4] = "false"; // End Process
                    main[5] = config.Attributes["type"].Value;
                    main[6] = config.Attributes["type"].Value;
                    al.Add(main);
                    Global.aInstallItems.Add(main);
                    // Each assembly triple s is reordered to {s[2], s[0], s[1]}. The aconfigs
                    // entry is then [main array, list of reordered triples].
                    foreach (string[] s in Global.ProductConfig.GetComponent(main[5]).Assemblies)
                    {
                        string[] tmp = {s[2], s[0], s[1]};
                        al1.Add(tmp);
                    }
                    al.Add(al1);
                    Global.aconfigs.Add(al);
                    ArrayList button = new ArrayList();
                    // main[4] is always "false" at this point, so every component is added to
                    // aSelectedItems as [true, name].
                    if (main[4].ToLower() == "false")
                    {
                        button.Add(true);
                    }
                    else
                    {
                        button.Add(false);
                    }
                    button.Add(main[3]);
                    Global.aSelectedItems.Add(button);
                }
            }
        }

        public static void SetVariableIfEmpty(string sVariableTag, string sVariableValue)
        {
            // The check reads Global.ConfigVariables directly rather than GetVariable. A token
            // held only in the machine XML blob or in the override list therefore counts as empty
            // here and gets written.
            if (!Global.ConfigVariables.ContainsKey(sVariableTag) || string.IsNullOrEmpty(Global.ConfigVariables[sVariableTag]))
            {
                SetVariable(sVariableTag, sVariableValue, false, false);
            }
            else
            {
                SC_Trace.Write("Variable already exists: {0} skipping.", sVariableTag);
            }
        }

        public static void SetVariable(string variableName, string variableValue)
        {
            SetVariable(variableName, variableValue, false, false);
        }

        public static void SetVariable(string variableName, bool boolValue)
        {
            // Stores the bool as "True" or "False", which GetBoolVariable reads back
            // case-insensitively.
            SetVariable(variableName, boolValue.ToString(), false, false);
        }

        /// <summary>
        /// Single write path for the variable store, with routes tried in order. A name on the
        /// override list stores the given value directly and stops. An encrypted token goes to
        /// SetEncryptedVariable while [USESQLENCRYPTION] is true. The machine blob token merges
        /// into or creates the blob, an XML-list token updates its element in the blob, and
        /// anything else updates the dictionary. forceDecrypt matters only on the encrypted route.
        /// </summary>
        public static void SetVariable(string variableName, string variableValue, bool ignoreXML, bool forceDecrypt = false)
        {
            if (!string.IsNullOrEmpty(Global.OverrideVariables) && Global.OverrideVariables.Contains(variableName))
            {
                // This route stores the caller's value, not the override's, and skips encryption,
                // XML routing and the silent list. Reads still return the override value because
                // GetVariable checks overrides first.
                SC_Trace.Write("Found variable on override list");
                foreach (var item in Global.OverrideVariables.Split('|'))
                {
                    if (item.Split('&')[0].Equals(variableName, StringComparison.OrdinalIgnoreCase))
                    {
                        SC_Trace.Write("Variable overriden with force value");
                        if (Global.ConfigVariables.ContainsKey(variableName))
                        {
                            Global.ConfigVariables[variableName] = variableValue;
                        }
                        else
                        {
                            Global.ConfigVariables.Add(variableName, variableValue);
                        }

                        return;
                    }
                }
            }

            // Always encrypt the password and username from variable list if [USESQLENCRYPTION] is true.
            if (GetBoolVariable("[USESQLENCRYPTION]") && SC_Product.EncryptedVariables.Contains(variableName))
            {
                SetEncryptedVariable(variableName, variableValue, forceDecrypt);
            }
            else
            {
                SC_Trace.Write("Set Variable: {0}, Value: {1}", variableName, variableName.Contains("PASS") ? "*****" : variableValue);

                // Null becomes empty here, after the trace, so this route never stores null in the
                // dictionary.
                variableValue = variableValue ?? string.Empty;

                if (variableName.Equals(SC_Product.MachineVariable))
                {
                    SC_Trace.Write("Loading machine specific variables for: {0}", SC_Product.MachineVariable);

                    // When a blob already exists, the incoming blob is not stored whole. Instead,
                    // each of its Var elements goes through SetVariableIfEmpty, so only entries
                    // still missing or blank in the dictionary are written. A blob is stored whole
                    // only when none exists yet.
                    if (Global.ConfigVariables.ContainsKey(SC_Product.MachineVariable))
                    {
                        SC_Trace.Write("Variables found, updating.");
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(variableValue);

                        foreach (XmlNode node in doc.SelectNodes("//Var"))
                        {
                            SetVariableIfEmpty(node.Attributes["Name"].Value, node.Attributes["Value"].Value);
                        }
                    }
                    else
                    {
                        SC_Trace.Write("No variables found, adding.");
                        Global.ConfigVariables.Add(variableName, variableValue);
                    }
                }
                else if (SC_Product.VariableOnXmlList(variableName))
                {
                    var machineVariable = SC_Product.MachineVariable;

                    var oldXML = GetVariable(machineVariable);
                   
                    if (string.IsNullOrEmpty(oldXML))
                    {
                        // A missing blob starts as an empty <Vars /> root.
                        oldXML = "<Vars />";
                    }

                    var doc = new XmlDocument();
                    doc.LoadXml(oldXML);

                    // The name is embedded in single quotes in the XPath, so each token finds or
                    // creates its own element, and the blob keeps one element per name.
                    var node = doc.SelectSingleNode("//Var[@Name='" + variableName + "']");

                    if (node == null)
                    {
                        node = doc.CreateElement("Var");
                        node.Attributes.Append(doc.CreateAttribute("Name"));
                        node.Attributes.Append(doc.CreateAttribute("Value"));
                        node.Attributes["Name"].Value = variableName;
                        doc.DocumentElement.AppendChild(node);
                    }

                    node.Attributes["Value"].Value = variableValue;
                    // GetVariable still returns the old value here because the edited document has
                    // not been written back yet, so the log shows the old and new values.
                    SourceCodeLog.LogMsg("Config.cs", variableName + " changed from '" + GetVariable(variableName) + "' to '" + variableValue + "' for Machine: " + Environment.MachineName);

                    if (Global.ConfigVariables.ContainsKey(machineVariable))
                    {
                        Global.ConfigVariables[machineVariable] = doc.InnerXml;
                    }
                    else
                    {
                        Global.ConfigVariables.Add(machineVariable, doc.InnerXml);
                    }

                    UpdateSilentVariableList(variableName, variableValue);
                }
                else
                {
                    // The silent list is updated before the equality check, so it records the
                    // value even when the dictionary write is skipped.
                    UpdateSilentVariableList(variableName, variableValue);

                    if (Global.ConfigVariables.ContainsKey(variableName))
                    {
                        // Both branches log the same change message and differ only in the extra
                        // arguments passed to LogMsg. Names containing PASS are never logged here.
                        if (SourceCodeLog.IsLoggingOn())
                        {
                            if (!variableName.Contains("PASS"))
                                SourceCodeLog.LogMsg("Config.cs", variableName + " changed from '" + Global.ConfigVariables[variableName] + "' to '" + variableValue + "'");
                        }
                        else
                        {
                            if (!variableName.Contains("PASS"))
                                SourceCodeLog.LogMsg("Config.cs", variableName + " changed from '" + Global.ConfigVariables[variableName] + "' to '" + variableValue + "'", SourceCodeLog.MSG_ID.Info, true);
                        }

                        // A value unchanged after trimming returns early; for example, " abc" over
                        // "abc" keeps the old text with its original spacing. An empty new value
                        // is always written, so clearing a token works.
                        if (!string.IsNullOrEmpty(variableValue) && Global.ConfigVariables[variableName].Trim() == variableValue.Trim())
                        {
                            return;
                        }

                        Global.ConfigVariables[variableName] = variableValue;
                    }
                    else
                    {
                        Global.ConfigVariables.Add(variableName, variableValue);
                    }
                }
            }
        }

        // Check if the variable exist in the install machine variables, then update the 
        // silent variables
        public static void EnsureVariableIsOnSilentVariableListIfExisting(string variableName)
        {
            // Copies a non-empty current value into the silent list; empty values are not added.
            if (!VariableEmpty(variableName))
            {
                UpdateSilentVariableList(variableName, GetVariable(variableName));
            }
        }

        public static void UpdateSilentVariableList(string variableName, string variableValue)
        {
            // Does nothing unless bUpdatesilentXmlDictionary is set. When it is set, the entry is
            // inserted or overwritten, so the last write wins, and aSilentVariables must be
            // non-null.
            if (Global.bUpdatesilentXmlDictionary)
            {
                if (Global.aSilentVariables.ContainsKey(variableName))
                {
                    Global.aSilentVariables[variableName] = variableValue;
                }
                else
                {
                    Global.aSilentVariables.Add(variableName, variableValue);
                }
            }
        }

        private static void SetEncryptedVariable(string variableName, string variableValue, bool forceDecrypt = false)
        {
            // Stores an encrypted token, normally by decrypting its current value from the
            // Configuration table rather than keeping the passed value. Without forceDecrypt, an
            // existing in-memory entry is simply overwritten with the given value. Otherwise the
            // decrypted database value replaces it when a row exists, a value containing a NUL
            // character is stored as empty, and the given value is used when no row or connection
            // is available.
            SC_Trace.Write("Set encrypted variable: {0}", variableName);
            SC_Trace.Write("force Decrypt: {0}", forceDecrypt);

            // Get Database Connection
            var hostserverConnectionString = GetVariable("[HOSTSERVERCONNECTIONSTRING]");

            SC_Trace.Write("hostserverConnectionString populated: {0}", !string.IsNullOrEmpty(hostserverConnectionString));

            // With forceDecrypt and no [HOSTSERVERCONNECTIONSTRING], the installed connection
            // string is used instead.
            if (string.IsNullOrEmpty(hostserverConnectionString) && forceDecrypt)
            {
                SC_Trace.Write("Force decrypt set but no connection string found, getting last connection string.");
                hostserverConnectionString = GetInstalledConnectionStr();
            }
            
            SC_Trace.Write("hostserverConnectionString: {0}", hostserverConnectionString);

            // A previously loaded host server connection that differs from the variable, and that
            // IsHostServerDatabase confirms, takes precedence. Decryption then reads from the
            // database that supplied the rows.
            if(!string.IsNullOrEmpty(Global.sHostServerDbConnectionString) &&
                !hostserverConnectionString.Equals(Global.sHostServerDbConnectionString, StringComparison.OrdinalIgnoreCase) &&
                DatabaseFunctions.IsHostServerDatabase(Global.sHostServerDbConnectionString))
            {
                hostserverConnectionString = Global.sHostServerDbConnectionString;
            }

            if (Global.ConfigVariables.ContainsKey(variableName) && !forceDecrypt)
            {
                SC_Trace.Write("Value already exists in variable list, updated with given value.");
                Global.ConfigVariables[variableName] = variableValue;
                return;
            }

            // One batch opens the symmetric key through the server certificate, decrypts
            // VariableValue for the parameterised token and closes the key. DecryptByKey yields
            // NULL when decryption fails, and that reads back below as an empty string.
            string query = @"OPEN SYMMETRIC KEY [SCSSOKey] DECRYPTION BY CERTIFICATE [SCHostServerCert]; SELECT CONVERT(NVARCHAR(MAX), DecryptByKey(VariableValue)) AS 'Decrypted' FROM Configuration WHERE [VariableToken]=@token CLOSE SYMMETRIC KEY SCSSOKey; ";

            // Until [ENCRYPTIONUPGRADED] is true, a Repair that decrypts [EXCHANGEPASS] checks the
            // previously installed version. The flag is then set, so later calls skip this check.
            if (!GetBoolVariable("[ENCRYPTIONUPGRADED]"))
            {
                if (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.Repair && variableName == "[EXCHANGEPASS]" && !VariableEmpty("[PREVIOUS_INSTALLED_VERSION]"))
                {
                    // A [PREVIOUS_INSTALLED_VERSION] that is not a dotted version string throws
                    // here and is not caught. For example, 4.12060.1000.0 parses, compares at or
                    // below the limit, and switches the conversion to VARCHAR.
                    var oldInstalledVersion = new Version(GetVariable("[PREVIOUS_INSTALLED_VERSION]"));
                    SC_Trace.Write("Previous upgrade version: {0}", oldInstalledVersion.ToString());
                    if (oldInstalledVersion <= new Version("4.12060.1560.0"))
                    {
                        SC_Trace.Write("Old [EXCHANGEPASS] encryption detected, update type.");
                        query = query.Replace("NVARCHAR", "VARCHAR");
                    }
                    else
                    {
                        SC_Trace.Write("Encryption upgrade");
                    }
                    SetVariable("[ENCRYPTIONUPGRADED]", true);
                }
            }
            else
            {
                SC_Trace.Write("Encryption upgraded");
            }

            using (var sqlConn = new SqlConnection(hostserverConnectionString))
            {
                try
                {
                    sqlConn.Open();
                    var sqlCmd = sqlConn.CreateCommand();
                    sqlCmd.Connection = sqlConn;
                    try
                    {
                        // Get variable value from database
                        sqlCmd.CommandText = query;
                        sqlCmd.Parameters.AddWithValue("@token", variableName ?? string.Empty);
                        var sqlReader = sqlCmd.ExecuteReader();

                        // Every returned row replaces the entry, so with one row per token the
                        // dictionary ends with that row's value.
                        while (sqlReader.Read())
                        {
                            SC_Trace.Write("Set decrypted vale as value from DB");
                            if (Global.ConfigVariables.ContainsKey(variableName))
                            {
                                SC_Trace.Write("Remove old variable from list");
                                Global.ConfigVariables.Remove(variableName);
                            }

                            // If there is some ero char found, just ignore and keep going,
                            if (sqlReader[0].ToString().ToCharArray().Contains('\0'))
                            {
                                SC_Trace.Write("Corrupt decrypted value detected, using empty value");
                                Global.ConfigVariables.Add(variableName, string.Empty);
                            }
                            else
                            {
                                Global.ConfigVariables.Add(variableName, sqlReader[0].ToString());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        SC_Trace.Write("Exeception while executing script: {0}", ex.ToString());
                    }
                    finally
                    {
                        sqlCmd.Dispose();
                        sqlConn.Close();
                    }
                }
                catch (Exception ex)
                {
                    // if connection handling fails just set the encrypted value.
                    SC_Trace.Write("Exception while updating database: {0}", ex.ToString());
                    // If opening the connection fails, the given value is stored as the entry.
                    Global.ConfigVariables.Add(variableName, variableValue);
                }
            }

            // Reached when the query returned no rows or failed after opening; the given value
            // becomes the entry.
            if (!Global.ConfigVariables.ContainsKey(variableName))
            {
                Global.ConfigVariables.Add(variableName, variableValue);
                SC_Trace.Write("Set given value, no value decrypted from DB");
            }
        }

        public static DiskSpace CheckDiskSpace()
        {
            // Compares the estimated install size with free space on the install directory's
            // volume. Free bytes are divided by 1024 and then by 1000, so 10,240,000,000 bytes
            // gives 10000. Needed space adds the MSI cost of each selected component not yet
            // installed, subtracts it for each one installed and still selected, then adds the
            // largest cost of any component. For example, costs 300 (new) and 100 (installed,
            // selected) with a largest of 300 give 500.
            ulong a = 0, b = 0, c = 0;
            GetDiskFreeSpaceEx(Path.GetPathRoot(Global.ProductConfig.InstallDir), out a, out b, out c);
            var ds = new DiskSpace();
            var availableSpace = c/1024/1000;
            double largestFileSize = 0;
            double spaceNeeded = 0;

            foreach (SC_Component comp in Global.ProductConfig.Components)
            {
                if (comp.MsiFileCost > largestFileSize)
                {
                    largestFileSize = comp.MsiFileCost;
                }

                if ((!comp.ComponentInstalled) && (comp.ComponentSelected))
                {
                    spaceNeeded += comp.MsiFileCost;
                }
                else if (comp.ComponentInstalled && comp.ComponentSelected)
                {
                    spaceNeeded -= comp.MsiFileCost;
                }
            }

            spaceNeeded += largestFileSize;

            ds.AvailableSpace = availableSpace;
            ds.SpaceNeeded = spaceNeeded;

            // Availability requires the needed space to be strictly less than the available space,
            // so equal values report false.
            if (spaceNeeded < availableSpace)
            {
                ds.SpaceAvailable = true;
            }
            else
            {
                ds.SpaceAvailable = false;
            }

            return ds;
        }

        public static string CreateConfigurationVariableXML()
        {
            // Serialises a silent-install file. A PRODUCT root carries the release version, a
            // COMPONENTS element holds one empty element per selected component type, and a
            // VARIABLES element holds one add element per silent variable. Keys are unescaped here
            // and re-escaped by the XML writer. Values are assigned as InnerXml, so they must be
            // well-formed XML content, and text containing a bare < or & throws.
            XmlDocument install = new XmlDocument();
            install.LoadXml("<PRODUCT/>");

            XmlElement root = (XmlElement)install.SelectSingleNode("PRODUCT");
            root.Attributes.Append(install.CreateAttribute("Version"));
            root.Attributes["Version"].Value = VersionData.LatestRelease.ReleaseId.ToString();

            XmlElement Components = install.CreateElement("COMPONENTS");
            XmlElement variables = install.CreateElement("VARIABLES");
            foreach (SC_Component c in Global.ProductConfig.Components)
            {
                if (c.ComponentSelected)
                {
                    var componentNode = install.CreateElement(c.ComponentType);
                    Components.AppendChild(componentNode);
                }
            }

            foreach (var de in Global.aSilentVariables)
            {
                var add = install.CreateElement("add");
                add.SetAttribute("key", UnescapeXml(de.Key));
                add.InnerXml = de.Value;
                variables.AppendChild(add);
            }

            root.AppendChild(Components);
            root.AppendChild(variables);

            return install.OuterXml;
        }

        private static string UnescapeXml(string input)
        {
            // Replaces the five predefined XML entities with their characters, one Replace pass
            // per entity.
            SC_Trace.WriteIndent("Start UnescapeXml: {0}", input);

            var dict = new Dictionary<string, string>();
            // The order matters: &amp; is handled after &apos; and &quot;, so an input of
            // "&amp;lt;" becomes "&lt;" here and then "<" on the &lt; step.
            dict.Add("&apos;", "'");
            dict.Add("&quot;", "\"");
            dict.Add("&amp;", "&");
            dict.Add("&lt;", "<");
            dict.Add("&gt;", ">");
            foreach (var item in dict)
            {
                input = input.Replace(item.Key, item.Value);
            }

            SC_Trace.WriteUnindent("End UnescapeXml: {0}", input);
            return input;
        }

        public static void ExportStructure()
        {
            // Diagnostic dump, enabled by a product setting. For each distinct connection among
            // fourteen connection-string tokens, it lists every table with its columns, up to
            // three sample rows and its index names, then the stored procedures and synonyms. The
            // text is compressed and written to the trace, Base64-encoded inside a Datastructure
            // tag. The collected lines are not reset between connections, so each trace entry
            // repeats the text of the connections before it.
            if(!Global.ProductConfig.ExportStrucutre)
            {
                SC_Trace.Write("Structure export not enabled.");
                return;
            }

            SC_Trace.WriteIndent("Start ExportStructure");

            try
            {
                var connections = new List<string>();
                connections.Add(GetVariable("[HOSTSERVERCONNECTIONSTRING]"));
                connections.Add(GetVariable("[SMARTBROKERCONNECTIONSTRING]"));
                connections.Add(GetVariable("[CATEGORIESCONNECTIONSTRING]"));
                connections.Add(GetVariable("[DEPENDANCIESCONNECTIONSTRING]"));
                connections.Add(GetVariable("[ENVIRONMENTLIBRARYCONNECTIONSTRING]"));
                connections.Add(GetVariable("[EVENTBUSCONNECTIONSTRING]"));
                connections.Add(GetVariable("[EVENTBUSSCHEDULERCONNECTIONSTRING]"));
                connections.Add(GetVariable("[K2CONNECTIONSTRING]"));
                connections.Add(GetVariable("[K2SQLUMCONNECTIONSTRING]"));
                connections.Add(GetVariable("[SMARTBOXCONNECTIONSTRING]"));
                connections.Add(GetVariable("[WEBDESIGNERCONNECTIONSTRING]"));
                connections.Add(GetVariable("[WORKSPACECONNECTIONSTRING]"));
                connections.Add(GetVariable("[K2LOGCONNECTIONSTRING]"));
                connections.Add(GetVariable("[WEBWORKFLOWCONNECTIONSTRING]"));

                var tables = new List<string>();
                // Distinct drops only identical strings, so tokens sharing one connection string
                // are exported once.
                foreach (var connection in connections.Distinct())
                {
                    var tableInfo = DBQuery.RunQuery("SELECT TABLE_SCHEMA, TABLE_NAME FROM information_schema.tables", connection, false);

                    foreach (var table in tableInfo)
                    {
                        tables.Add("==============================");
                        tables.Add(string.Format("Schema: {0}   Table: {1}", table[0].Value, table[1].Value));

                        tables.Add("==============================");
                        tables.Add(string.Empty);
                        var fieldNames = string.Empty;

                        var colInfo = DBQuery.RunQuery(string.Format("SELECT COLUMN_NAME, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH FROM  INFORMATION_SCHEMA.COLUMNS WHERE TABLE_SCHEMA = '{0}' AND TABLE_NAME = '{1}' ORDER BY ORDINAL_POSITION ASC;", table[0].Value, table[1].Value), connection, false);
                        foreach(var colinf in colInfo)
                        {
                            // Each table gets one line listing every column as name type(length),
                            // separated by tabs.
                            fieldNames += colinf[0].Value + " " + colinf[1].Value + "(" + colinf[2].Value + ")\t";
                        }
                        tables.Add(fieldNames); 

                        // Schema and table names are wrapped in brackets, and up to three rows are
                        // written tab-separated, one line per row.
                        var tableRows = DBQuery.RunQuery(string.Format("SELECT TOP 3 * FROM [{0}].[{1}]", table[0].Value, table[1].Value), connection, false);
                        foreach (var tr in tableRows)
                        {
                            var row = string.Empty;

                            foreach(var td in tr)
                            {
                                row += td.Value + "\t";
                            }

                            if (!string.IsNullOrEmpty(row))
                            {
                                tables.Add(row.Trim());
                            }
                        }
                        tables.Add(string.Empty);

                        tables.Add("Table Indexes:");
                        var indexes = DBQuery.RunQuery(string.Format("SELECT name FROM sys.indexes WHERE object_id = OBJECT_ID(N'[{0}].[{1}]')", table[0].Value, table[1].Value), connection, false);
                        foreach (var ind in indexes)
                        {
                            tables.Add(ind[0].Value);
                        }

                        tables.Add(string.Empty);
                        tables.Add("Keys:");
                        var keys = DBQuery.RunQuery(string.Format("SELECT TableName = t.Name, ColumnName = c.Name, dc.Name, dc.definition FROM sys.tables t INNER JOIN sys.default_constraints dc ON t.object_id = dc.parent_object_id INNER JOIN sys.columns c ON dc.parent_object_id = c.object_id AND c.column_id = dc.parent_column_id where  t.Name = 'ObjectACL'", table[1].Value), connection, false);
                        foreach(var key in keys)
                        {
                            tables.Add(key[0].Value + "\t" + key[1].Value + "\t" + key[2].Value + "\t" + key[3].Value);
                        }

                        tables.Add(string.Empty);
                        tables.Add(string.Empty);
                    }

                    tables.Add("Stored Procedures:");
                    var sproc = DBQuery.RunQuery("SELECT sn.name, p.name from sys.procedures as [p] inner join sys.schemas as sn on p.schema_id = sn.schema_id order by sn.name, p.name", connection, false);
                    foreach (var p in sproc)
                    {
                        tables.Add(p[0].Value + "\t" + p[1].Value);
                    }
                    tables.Add(string.Empty);

                    tables.Add("Synonyms:");
                    var synonyms = DBQuery.RunQuery("SELECT name, base_object_name FROM sys.synonyms order by name", connection, false);
                    foreach (var sy in synonyms)
                    {
                        tables.Add(sy[0].Value + "\t" + sy[1].Value);
                    }

                    tables.Add(string.Empty);

                    var ans = string.Empty;
                    foreach (var ent in tables)
                    {
                        ans += ent + "\n";
                    }

                    // ZipString.Zip compresses the text before encoding, so the trace holds a
                    // Base64 string that must be decoded and then decompressed to read.
                    var b64 = Convert.ToBase64String(ZipString.Zip(ans));
                    SC_Trace.Write("<Datastructure>{0}</Datastructure>", b64);
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the export for all remaining connections and is only traced.
                SC_Trace.Write("Could not export structure: {0}", ex.ToString());
            }
            SC_Trace.WriteUnindent("End ExportStructure");
        }
        
        public static bool VariableEmpty(string variableName)
        {
            // Empty means GetVariable returns null or empty, so overrides, the machine blob and
            // the [XML_ fallback all count.
            SC_Trace.Write("Check if variable {0} is empty", variableName);
            var res = string.IsNullOrEmpty(GetVariable(variableName));
            SC_Trace.Write("VariableEmpty={0}", res);
            return res;
        }

        public static bool VariableEquals(string variableName, string value)
        {
            SC_Trace.Write("Check if {0} equals the given value", variableName);
            // Case-insensitive comparison of the resolved value. A missing token compares as
            // empty, and a null value argument yields false.
            return GetVariable(variableName).Equals(value, StringComparison.OrdinalIgnoreCase);
        }

        internal static void AddToXmlVariable(string variableName, params string[] properties)
        {
            // Appends one Property element to the XML held in a variable, starting from <Root/>
            // when the variable is blank, and writes the result back through SetVariable. Each
            // argument of the form name|value becomes an attribute. An argument without | becomes
            // the inner text, the last one winning; for example, ("Id|7", "text") adds <Property
            // Id="7">text</Property>. Text after a second | is dropped.
            var xml = GetVariable(variableName);
            var doc = new XmlDocument();
            if(string.IsNullOrEmpty(xml))
            {
                doc.LoadXml("<Root/>");
            }
            else
            {
                doc.LoadXml(xml);
            }
            
            var property = doc.CreateElement("Property");
            foreach (var prop in properties)
            {
                var pair = prop.Split('|');
                if (pair.Length > 1)
                {
                    property.Attributes.Append(doc.CreateAttribute(pair[0]));
                    property.Attributes[property.Attributes.Count - 1].Value = pair[1];
                }
                else
                {
                    property.InnerText = pair[0];
                }
            }

            doc.DocumentElement.AppendChild(property);

            SetVariable(variableName, doc.InnerXml);
        }

        public static Dictionary<string, string> GetVariablesFromMachineVariable()
        {
            // Parses the machine blob into a name-to-value dictionary built from its direct child
            // elements. Duplicate names are allowed, and the first one wins through the lookup. A
            // blank blob, malformed XML or an element missing Name or Value yields an empty
            // dictionary rather than an exception.
            SC_Trace.Write("Start getting machine variables.");
            Dictionary<string, string> dictionary = null;

            var value = GetVariable(SC_Product.MachineVariable);
            try
            {
                SC_Trace.Write("Parsing machine variable xml: {0}", value);
                var element = XElement.Parse(value);
                SC_Trace.Write("Converting xml to a dictionary.");
                dictionary = element.Elements()
                                    .ToLookup(
                                        element1 => element1.Attribute("Name").Value,
                                        element1 => element1.Attribute("Value").Value
                                    )
                                    .ToDictionary(
                                        group => group.Key,
                                        group => group.FirstOrDefault()
                                    );
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Could not retrieve machine variables. Exception: {0}", ex.Message);
                dictionary = new Dictionary<string, string>();
            }
            
            SC_Trace.Write("Done getting machine variables");
            return dictionary;
        }
    }
}
