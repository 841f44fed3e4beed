/*
 * Runs the configuration phase of a product setup and the cleanup and restore work that follows
 * it. Configure first seeds many setup variables in Config. PrepareForConfig then builds the run
 * list _aRuncfgs, and each entry is run either through ExecuteConfig (loaded ConfigureBase
 * objects) or ExecutePackageForComponent (components with no MSI). After that come machine.config
 * updates, restoration of preserved XML and connection strings, patches and host server start. All
 * UI feedback goes through the public events, which are raised without a null check, so every
 * event used on the path taken needs a handler before Configure is called. The static helpers only
 * read and write Global and Config state, so they can also be called on their own.
 */
using Microsoft.Web.Administration;
using SourceCode.SetupManager.UI.Panels;
using SourceCode.Configuration.Authoring;
using SourceCode.Configuration.Checklist;
using SourceCode.Configuration.Checklist.Controller;
using SourceCode.Install.Common;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.Common.Classes.Network;
using SourceCode.Install.Common.Classes.ProductConfig;
using SourceCode.Install.DatabaseUpgrade;
using SourceCode.Install.IO;
using SourceCode.Install.Licensing;
using SourceCode.Install.Package;
using SourceCode.Install.Package.Components;
using SourceCode.Install.SQL;
using SourceCode.Install.VariableStore;
using SourceCode.Install.Windows;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace SourceCode.SetupManager.Files
{
    /// <summary>
    /// One instance holds the state of a single configuration pass: the run list, the outcome flags
    /// of the component currently being configured, and the XML documents used while the 64-bit
    /// machine.config is synchronised. PrepareForConfig only ever appends to _aRuncfgs, so a second
    /// Configure call on the same instance also runs every entry from the first call again.
    /// </summary>
    internal class Configuration
    {
        /// <summary>
        /// ExecuteConfig calls this with the text returned by Global.CheckRunningProcesses while a
        /// STUDIO configuration under the belbera product type waits for processes to end. It must
        /// be assigned before that case is reached, and it is called again after every check that
        /// still reports running processes.
        /// </summary>
        public RunningProcsDelegate RunningProcsDelegate;

        /// <summary>
        /// Mixed list built by PrepareForConfig. An entry is either a List&lt;ConfigureBase&gt;
        /// holding the loaded configurators of one component, or the component type string of a
        /// no-MSI component, which Configure hands to ExecutePackageForComponent. The number of
        /// entries is passed to TotalProgressSetEvent as the total progress range.
        /// </summary>
        private readonly ArrayList _aRuncfgs = new ArrayList();
        /// <summary>
        /// Reused scratch field. PrepareForConfig builds one component's configurator list here
        /// before appending it to _aRuncfgs, and Configure later points it at the list entry it is
        /// currently running.
        /// </summary>
        private List<ConfigureBase> _configureComponents;
        /// <summary>
        /// Outcome of the configurator now running. ExecuteConfig resets it to true and
        /// _conFigWarning to false before the work. cfg_Error or an exception clears it, and
        /// cfg_Warning sets the warning flag. Configure reads both right after each ExecuteConfig
        /// to pick the success, incomplete or warning status text.
        /// </summary>
        private bool _conFigSuccess = true;
        private bool _conFigWarning;
        /// <summary>
        /// Set to true before each run-list entry. The first progress event of that entry therefore
        /// reports -1 to UpdateComponentProgressEvent, and every later event reports 0, until the
        /// next entry sets it again.
        /// </summary>
        private Boolean _resetComponentProgress;
        /// <summary>
        /// Source (32-bit) and target (64-bit) machine.config documents. The sync method loads
        /// them, CopyNode reads and changes them through _sRoot and _tRoot, and a finally block
        /// sets all four fields to null. The sync method therefore recreates the documents when it
        /// finds them null on its next call.
        /// </summary>
        private XmlDocument _sDoc = new XmlDocument();

        private XmlNode _sRoot;
        private XmlDocument _tDoc = new XmlDocument();
        private XmlNode _tRoot;

        /// <summary>
        /// Each of these events is invoked directly, with no subscriber check. An event that is
        /// reached on the path Configure takes and has no handler throws NullReferenceException and
        /// ends the pass.
        /// </summary>
        public event AddComponentEventHandler AddComponentEvent;
        public event ConfigComponentEventHandler ComponentProcessingFinished;
        public event ConfigComponentEventHandler ComponentProcessingStarted;
        public event ProgressMessageUpdateEventHandler ProgressMessageUpdateEvent;
        public event ProgressSetEventHandler TotalProgressSetEvent;
        public event ProgressUpdateEventHandler TotalProgressUpdateEvent;
        public event UpdateComponentProgressEventHandler UpdateComponentProgressEvent;
        public event WorkerProcessFinishedEventHandler WorkerProcessFinishedEvent;

        /// <summary>
        /// Builds a second variable from a connection string variable by working through its
        /// ';'-separated arguments. With redactPass true, each Password argument is replaced by a
        /// placeholder and everything else is kept. With redactPass false, UserID and Password
        /// arguments are dropped and Integrated=False becomes Integrated=True. Example: "Data
        /// Source=db;Password=x;Integrated=False" gives "Data Source=db;Integrated=True" without
        /// redaction and "Data Source=db;Password=[PASSWORD_REMOVED];Integrated=False;" with it.
        /// </summary>
        public static void CreateUserFreeConnectionString(string variableToken, string variableTokenNoUser, bool redactPass)
        {
            SC_Trace.WriteIndent("Start CreateUserFreeConnectionString");
            SC_Trace.Write("variableToken: {0}", variableToken);
            SC_Trace.Write("variableTokenNoUser: {0}", variableTokenNoUser);
            // When the source variable is empty, nothing is written, so the target variable keeps
            // whatever value it already had.
            if (!Config.VariableEmpty(variableToken))
            {
                string connectionString = Config.GetVariable(variableToken);
                string userlessConnectionString = string.Empty;
                // Every piece gets a ';' appended, including the empty piece that a trailing ';'
                // produces. In redact mode, "a=1;" therefore becomes "a=1;;", while the non-redact
                // path trims the semicolons at the end.
                foreach (string argument in connectionString.Split(';'))
                {
                    if (redactPass)
                    {
                        // Only a case-insensitive "Password" prefix together with an '=' somewhere
                        // in the argument counts. Any argument whose key is spelled another way is
                        // copied through unchanged.
                        if (argument.Contains("=") && argument.StartsWith("Password", StringComparison.InvariantCultureIgnoreCase))
                        {
                            userlessConnectionString = userlessConnectionString + "Password=[PASSWORD_REMOVED];";
                        }
                        else
                        {
                            userlessConnectionString = userlessConnectionString + argument + ";";
                        }
                    }
                    else
                    {
                        if (argument.Contains("="))
                        {
                            // An argument is dropped only if it contains '=' and starts with
                            // UserID or Password, ignoring case. Arguments without '=' are always
                            // kept.
                            if (argument.StartsWith("UserID", StringComparison.InvariantCultureIgnoreCase) || argument.StartsWith("Password", StringComparison.InvariantCultureIgnoreCase))
                            {
                                SC_Trace.Write("Trim user/password");
                                continue;
                            }
                        }
                        userlessConnectionString = userlessConnectionString + argument + ";";
                    }
                }
                if (!redactPass)
                {
                    SC_Trace.Write("Force integrated on string: {0}", userlessConnectionString);
                    // The replacement is a case-insensitive literal match, so "integrated=false"
                    // also becomes "Integrated=True". Trim then removes leading and trailing
                    // semicolons, so this form, unlike the redacted one, never ends in ';'.
                    userlessConnectionString = Regex.Replace(userlessConnectionString, "Integrated=False", "Integrated=True", RegexOptions.IgnoreCase).Trim(new[] { ';' });
                }
                Config.SetVariable(variableTokenNoUser, userlessConnectionString);
            }
            else
            {
                SC_Trace.Write("Could not create user free string, no initial token found");
            }            
            SC_Trace.WriteUnindent("End CreateUserFreeConnectionString");
        }

        /// <summary>
        /// For every installed component, restores the preserved XML entries whose RestoreWindow
        /// equals the given window, using Global.ConfigVariables. One try covers the whole loop, so
        /// the first exception is traced and the entries and components after it are skipped.
        /// </summary>
        public static void RestoreComponentXmlFileEntries(RestorationWindow restorationWindow)
        {
            SC_Trace.WriteIndent("Start xml restoration for installed components at: {0}", restorationWindow);
            try
            {
                foreach (SC_Component component in Global.ProductConfig.Components.Where(com => com.ComponentInstalled))
                {
                    SC_Trace.Write("Checking component: {0}", component.Name);
                    // Entries for other restoration windows are left untouched, so the same
                    // preserved set can be restored in stages by calling this once per window.
                    foreach (XMLPreserve xmlPres in component.XMLPreservations.Where(xmlPres => xmlPres.RestoreWindow == restorationWindow))
                    {
                        xmlPres.Restore(Global.ConfigVariables);
                    }
                }
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Could not restore: {0}", ex);
            }
            SC_Trace.WriteUnindent("End xml restoration for installed components.");
        }

        /// <summary>
        /// Puts preserved XML nodes back into one config file. Each dictionary key is "xpath" or
        /// "xpath|position", where position is "First", "After:anchorXPath" or empty. Null values
        /// are skipped. Missing parent elements are created when the path has more than one
        /// segment, and the file is saved once at the end. Any exception skips that save, so none
        /// of the restorations in this call reach disk.
        /// </summary>
        public static void RestoreConfigNodes(string configFile, Dictionary<string, XmlNode> preservedNodes)
        {            
            SC_Trace.WriteIndent("Start restore claims configs");
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(configFile);
                foreach (KeyValuePair<string, XmlNode> preservedNode in preservedNodes)
                {
                    SC_Trace.Write("Restore section: {0}", preservedNode.Key);
                    if (preservedNode.Value == null)
                    {
                        SC_Trace.Write("No nodes found to restore, skipping section");
                        continue;
                    }

                    // Example: "appSettings|First" gives xpath "appSettings" and position "First".
                    // "system.web/authentication" has no '|', so position is empty and the default
                    // branch runs.
                    string[] nodeParts = preservedNode.Key.Split('|');
                    string xpath = nodeParts[0];
                    string position = nodeParts.Length > 1 ? nodeParts[1] : string.Empty;

                    // The XPath is evaluated relative to the document element, so keys must not
                    // repeat the root element's name.
                    XmlNode node = doc.DocumentElement.SelectSingleNode(xpath);
                    bool processed = false;
                    if (node == null)
                    {
                        // A single-segment path that is missing is not built. It falls through
                        // with node null, and the document element is used as the target below.
                        string[] pathParts = xpath.Split('/');
                        if (pathParts.Length > 1)
                        {
                            XmlNode parentNode = doc.DocumentElement;
                            foreach (string pathPart in pathParts)
                            {
                                if (pathPart.Contains('['))
                                {
                                    //Ths must be the last part in the path and must be added as we cannot construct the attributes
                                    parentNode.AppendChild(doc.ImportNode(preservedNode.Value, true));
                                    processed = true;
                                    SC_Trace.Write("Restored: {0}", preservedNode.Key);
                                    break;
                                }

                                // Each segment is looked up under the current parent, and a
                                // missing one is created as a plain element named by the segment
                                // text. Example: for "a/b/c" with only "a" present, "b" is created
                                // under "a", then "c" under "b", and the walk ends with no node
                                // imported, so the default branch below appends the preserved node
                                // into the new "c".
                                XmlNode testNode = parentNode.SelectSingleNode(pathPart);
                                if (testNode == null)
                                {
                                    testNode = doc.CreateElement(pathPart);
                                    parentNode.AppendChild(testNode);
                                }
                                parentNode = testNode;
                            }
                        }
                    }

                    if (!processed)
                    {
                        // The XPath is evaluated again because the walk above may have created the
                        // node. If it is still missing, the document element becomes the target.
                        node = doc.DocumentElement.SelectSingleNode(xpath);
                        if (node == null)
                        {
                            node = doc.DocumentElement;
                        }

                        // An empty position splits into a single empty string, which selects the
                        // default branch.
                        string[] positionParts = position.Split(':');
                        switch (positionParts[0])
                        {
                            case "First":
                                // "First" inserts the node before the document element's first
                                // child, replacing any node the XPath already selected.
                                XmlNode firstNode = doc.DocumentElement.ChildNodes[0];
                                // When the document element has no children, firstNode is null,
                                // and XmlNode.InsertBefore with a null reference node appends the
                                // new node at the end.
                                doc.DocumentElement.InsertBefore(doc.ImportNode(preservedNode.Value, true), firstNode);
                                if (node != doc.DocumentElement)
                                {
                                    node.ParentNode.RemoveChild(node);
                                }
                                break;
                            case "After":
                                // "After" requires a second part after ':'. Without one,
                                // positionParts[1] throws and the save for the whole file is
                                // skipped. The anchor is resolved from the document element, and
                                // any node the XPath already selected is replaced.
                                XmlNode afterNode = doc.DocumentElement.SelectSingleNode(positionParts[1]);
                                // When the anchor XPath matches nothing, afterNode is null, and
                                // XmlNode.InsertAfter with a null reference node puts the new node
                                // first under the document element.
                                doc.DocumentElement.InsertAfter(doc.ImportNode(preservedNode.Value, true), afterNode);
                                if (node != doc.DocumentElement)
                                {
                                    node.ParentNode.RemoveChild(node);
                                }
                                break;
                            default:
                                // Attribute targets take only the preserved value. An element with
                                // the same name is replaced by appending the copy to its parent
                                // and then removing the old one, so the restored element ends up
                                // last among its siblings. Any other target receives the preserved
                                // node as a new last child.
                                if (node is XmlAttribute)
                                {
                                    node.Value = preservedNode.Value.Value;
                                }
                                else if (node.Name == preservedNode.Value.Name)
                                {
                                    //Seems to be an issue when you try to overwrite the root element, so do it the soft way
                                    node.ParentNode.AppendChild(doc.ImportNode(preservedNode.Value, true));
                                    // The removal comes after the append because the parent
                                    // reference is read from the node that is being removed.
                                    node.ParentNode.RemoveChild(node);
                                }
                                else
                                {
                                    node.AppendChild(doc.ImportNode(preservedNode.Value, true));
                                }
                                break;
                        }

                        SC_Trace.Write("Restored: {0}", preservedNode.Key);
                    }
                }
                // A single save covers every section restored above.
                doc.Save(configFile);
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Could not restore values: {0}", ex);
            }
        }

        /// <summary>
        /// Copies backed-up desktop shortcuts whose names contain "CALRELIO" to the public desktop,
        /// sets icons for two known shortcuts, and then deletes the whole backup folder. The folder
        /// is deleted only if every step before it succeeds. Any exception, including a missing
        /// backup folder, skips the deletion and is only traced.
        /// </summary>
        public static void RestoreDesktopIcon()
        {
            SC_Trace.WriteIndent("Begin desktop shortcut restore");
            // The backup folder, the public desktop and the icon source folder are all resolved
            // before the try. An exception from these lookups is not caught by the handler below.
            string backupDir = Path.Combine(Global.ProductConfig.InstallDir, "backup");
            string destDir = Install.getPubDesktop();
            string srcDir = Path.Combine(Global.ProductConfig.InstallDir, "Setup\\Icons");

            try
            {
                SC_Trace.Write("Retrieve shortcuts from backup directory");
                foreach (string file in Directory.GetFiles(backupDir, "*.lnk"))
                {
                    string lnkName = Path.GetFileNameWithoutExtension(file);
                    // The name test is case-sensitive, while the switch below compares upper-cased
                    // names. A shortcut named "Calrelio Studio" is therefore neither copied nor
                    // given an icon.
                    if (lnkName.Contains("CALRELIO"))
                    {
                        SC_Trace.Write("Copy shortcut: {0}", lnkName);
                        // The destination is built by replacing the backup folder text in the full
                        // path, so the shortcut keeps its file name on the public desktop.
                        string lnkFile = file.Replace(backupDir, destDir);
                        IO.CopyFile(file, lnkFile, true);
                        string icon;
                        switch (lnkName.ToUpper())
                        {
                            case "CALRELIO DESIGNER FOR VISUAL STUDIO 2010":
                                icon = "VisualStudio.ico";
                                break;
                            case "CALRELIO STUDIO":
                                icon = "MelneLin.ico";
                                break;
                            default:
                                icon = string.Empty;
                                SC_Trace.Write("No icon change required for {0}", lnkName);
                                break;
                        }

                        if (!string.IsNullOrEmpty(icon))
                        {
                            WSHFunctions.ChangeShortcutIcon(lnkFile, Path.Combine(srcDir, icon));
                        }

                        SC_Trace.Write("Restore successful");
                    }
                }

                // Recursive delete: .lnk files that were not copied and any other files in the
                // backup folder are removed as well.
                Directory.Delete(backupDir, true);
                SC_Trace.Write("Deleted backup folder");
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Desktop icon restore failed " + ex);
            }
            SC_Trace.WriteUnindent("End desktop shortcut restore");
        }

        /// <summary>
        /// Runs the whole configuration pass on the calling thread. It ends by raising
        /// WorkerProcessFinishedEvent, both on the early silent-install return and after the final
        /// step. An exception from one of the unguarded steps escapes before that event is raised.
        /// Variables are seeded first, PrepareForConfig builds the run list from them, the
        /// checklist flags and variable snapshot are prepared, the run list executes, and the
        /// post-run restores and cleanups follow in a fixed order.
        /// </summary>
        public void Configure()
        {
            // A silent install with an Evaluation or Trial license configures nothing at all: it
            // reports the pass as finished and returns.
            if (Global.bSilentInstall)
            {
                //GetUpdateLicense configuration file handling
                if (Global.ProductConfig.LicenseType.Equals(Helper.GetStringValue(LicenseType.Evaluation)) ||
                    Global.ProductConfig.LicenseType.Equals(Helper.GetStringValue(LicenseType.Trial)))
                {
                    WorkerProcessFinishedEvent();
                    return;
                }
            }

            // Environment fields are traced at the start and again at the end of the pass, so the
            // trace shows their values before and after configuration.
            LogCurrentEnvironmentFields();

            // Only the Configure execution path captures XML entries of present components, and it
            // does so before any configurator or file install rewrites those files.
            if (Global.ScenarioHandler.ExecutionPath == ExecutionPaths.Configure)
            {
                XMLPreserve.PreserveComponentsXMLFileEntries(Global.ProductConfig.Components.Where(com => com.ComponentPresent), Global.ConfigVariables);
            }

            #region Set basic config variables
            try
            {
                // The three hive paths are set together in one try. A failure only traces, and the
                // variables after the failing one are not set.
                Config.SetVariable("[SP12HIVE]", Path.Combine(DefaultFolderPaths.CommonFiles(),
                                                  @"Microsoft Shared\Web Server Extensions\12"));
                Config.SetVariable("[SP14HIVE]", Path.Combine(DefaultFolderPaths.CommonFiles(),
                                                  @"Microsoft Shared\Web Server Extensions\14"));
                Config.SetVariable("[SP15HIVE]", Path.Combine(DefaultFolderPaths.CommonFiles(),
                                                  @"Microsoft Shared\Web Server Extensions\15"));
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Could not set [SPHIVE] variable: {0}", ex);
            }
            #endregion

            #region User free connection strings

            // Always create this config token, in case it is used by an older setup manager.
            try
            {
                // The NOUSER variants drop credentials and force integrated security. The _NOPASS
                // variants keep the user but redact the password. One try covers all four calls,
                // so the first exception skips the rest.
                CreateUserFreeConnectionString("[K2HOSTCONNECTIONSTRING]", "[K2HOSTCONNECTIONSTRINGNOUSER]", false);
                CreateUserFreeConnectionString("[K2WFCONNECTIONSTRING]", "[K2WFCONNECTIONSTRINGNOUSER]", false);
                CreateUserFreeConnectionString("[K2HOSTCONNECTIONSTRING]", "[K2HOSTCONNECTIONSTRING_NOPASS]", true);
                CreateUserFreeConnectionString("[K2WFCONNECTIONSTRING]", "[K2WFCONNECTIONSTRING_NOPASS]", true);
            }
            catch
            {
                SC_Trace.Write("Could not create/update [K2HOSTCONNECTIONSTRINGNOUSER] variable");
            }
            #endregion

            #region Smartforms Encryption
            // Keys are generated only when empty, so a reconfigure keeps the existing values. The
            // lengths passed to GetRandomHexKey are used as given.
            if (Global.ProductConfig.GetComponent("WEB_SF").ComponentPresent || Global.ProductConfig.GetComponent("RUNTIME_SF").ComponentPresent)
            {
                if (Config.VariableEmpty("[3DES_KEY]"))
                {
                    Config.SetVariable("[3DES_KEY]", Encryption.GetRandomHexKey(16));
                }

                if (Config.VariableEmpty("[3DES_IV]"))
                {
                    Config.SetVariable("[3DES_IV]", Encryption.GetRandomHexKey(6));
                }

                if (Config.VariableEmpty("[DECRYPTION_KEY]"))
                {
                    Config.SetVariable("[DECRYPTION_KEY]", Encryption.GetRandomHexKey(24));
                }

                if (Config.VariableEmpty("[VALIDATION_KEY]"))
                {
                    Config.SetVariable("[VALIDATION_KEY]", Encryption.GetRandomHexKey(64));
                }
            }
            #endregion

            #region Setting environment variables

            if (Config.VariableEmpty("[USESQLENCRYPTION]"))
            {
                // Decided once and kept on later runs. Example: with [AZURE_THUMBPRINT] empty and
                // DefaultEncryptionType "SQL", true is stored. Any thumbprint value gives false.
                Config.SetVariable("[USESQLENCRYPTION]",Config.VariableEmpty("[AZURE_THUMBPRINT]") && Global.ProductConfig.DefaultEncryptionType.Equals("SQL"));
            }

            // SetVariableIfEmpty never replaces an existing value. [ENV_ID] therefore gets a new
            // GUID only when the variable is empty, and [ENV_NAME] defaults to the local DNS host
            // name.
            Config.SetVariableIfEmpty("[RERELEASE]", "4.12060.1615.0");
            Config.SetVariableIfEmpty("[ENV_ID]", Guid.NewGuid().ToString());
            Config.SetVariableIfEmpty("[ENV_NAME]", Dns.GetHostName());

            // Files flagged for the BeforeConfigure window are installed before the run list is
            // built. Their AfterConfigure counterparts are installed after the post-run restores.
            PerformFileInstalls(InstallWindow.BeforeConfigure);

            if (Config.VariableEmpty("[USRMGRTYPE]"))
            {
                Config.SetVariable("[USRMGRTYPE]", Global.UType.ToString());
            }

            if (Global.ProductConfig.GetComponent("WORKSPACE").ComponentPresent)
            {
                // The smartforms block above has already filled these two keys when a smartforms
                // component is present. In that case these calls change nothing, and they only
                // generate keys for a workspace-only setup.
                Config.SetVariableIfEmpty("[DECRYPTION_KEY]", Encryption.GetRandomHexKey(24));
                Config.SetVariableIfEmpty("[VALIDATION_KEY]", Encryption.GetRandomHexKey(64));
                // Example: with [K2APPPOOL] = "CALRELIO Pool", this sets "CALRELIO Pool_net4".
                Config.SetVariableIfEmpty("[K2APPPOOL_NET4]", Config.GetVariable("[K2APPPOOL]") + "_net4");
            }

            // The install type is chosen only when empty, from whether the host server connection
            // is detected as Azure, and it is kept on later runs. PrepareForConfig later reads
            // this value when it picks the database assembly.
            if (Config.VariableEmpty("[INSTALLTYPE]"))
            {
                if (DatabaseFunctions.IsAzure("[HOSTSERVERCONNECTIONSTRING]", false))
                {
                    Config.SetVariable("[INSTALLTYPE]", "APPIT");

                }
                else
                {
                    Config.SetVariable("[INSTALLTYPE]", "belbera");
                }

            }
            // Derives the primary workspace host and scheme, then the admin FQN. Both helpers
            // leave their variables untouched when the inputs are missing.
            EnsureHostAndSchemeVariables();
            EnsureFQNVariable();
            Config.SetVariableIfEmpty("[OAUTHEXPIRECHECKHOURS]", "24");

            // Records the name of the current execution path. Configurators read it through the
            // shared variable set.
            Config.SetVariable("[CURRENT_INSTALL_STATE]", Global.ScenarioHandler.ExecutionPath.ToString());
            // Must run after the variable seeding above, because it reads [INSTALLTYPE] and the
            // host server connection string while choosing assemblies, and it raises
            // AddComponentEvent and TotalProgressSetEvent.
            PrepareForConfig();

            // BusyConfiguring stays true until after the IIS reset further down. An exception in
            // between leaves it set.
            Instances.BusyConfiguring = true;
            Config.ExportStructure();

            // When logging is requested and the log cannot be opened in the setup Log folder, the
            // fallback starts logging with defaults. When logging is off, any running log is
            // stopped.
            if (Global.bLog)
            {
                try
                {
                    if (!SourceCodeLog.IsLoggingOn())
                    {
                        SourceCodeLog.StartLogging(Path.Combine(Global.ProductConfig.SetupDir, "Log"), Global.sProductType + " Configuration.log");
                    }
                }
                catch
                {
                    if (!SourceCodeLog.IsLoggingOn())
                    {
                        SourceCodeLog.StartLogging();
                    }
                }
            }
            else
            {
                if (SourceCodeLog.IsLoggingOn())
                {
                    SourceCodeLog.StopLogging();
                }
            }
            
            // [LICENSEDATA] must be present before the variables are exported to configurators.
            EnsureLicenseDataIntegrity();

            #endregion

            var uc = new ConfigFunctions(Global.ConfigVariables);

            #region Setting variables that were missed when they had to be created before the update config method was available.

            Global.sHostServerDbConnectionString = Config.GetVariable("[HOSTSERVERCONNECTIONSTRING]");
            // Writes the host server connection string into the setup folder's
            // Configuration.config. The same value is cached in
            // Global.sHostServerDbConnectionString, which TruncateEnvironmentSetup uses next.
            uc.UpdateConfig(Path.Combine(Global.ProductConfig.SetupDir, "Configuration.config"), "configurationdatabase\\add[@key='connectionString']", "value", Global.sHostServerDbConnectionString, string.Empty, string.Empty, new[] { "512" }, true);
            #endregion

            try
            {
                // The truncate runs before configurators start. Its failure, including a failed
                // connection, is only traced.
                TruncateEnvironmentSetup();
            }
            catch (Exception e)
            {
                SC_Trace.Write("Could no truncate table: Exception: {0}", e);
            }

            #region Preserve database connectionstrings

            // The host server connection strings are captured only once per process, so a pass
            // that runs after an earlier capture keeps the first snapshot.
            if (Global.PreservedConnectionstrings == null)
            {
                Global.PreservedConnectionstrings = Global.GetHostServerConfigConnectionStringsToPreserve();
            }
            #endregion

            #region Printing setup variables to the log

            SourceCodeLog.LogMsg("Setup Variables", "                      Setup Variables                  ", SourceCodeLog.MSG_ID.MsgInfo);
            SourceCodeLog.LogMsg("Setup Variables", @"--------------------------------------------------------", SourceCodeLog.MSG_ID.MsgInfo);

            foreach (KeyValuePair<string, string> kvpNew in Global.ConfigVariables)
            {
                // Variables whose names contain PASS], KEY], _IV], CONNECTIONSTRING or ConnString
                // are left out of the log so secrets are not written in plain text. A secret
                // variable named any other way would be logged.
                if (!kvpNew.Key.Contains("PASS]") && !kvpNew.Key.Contains("KEY]") && !kvpNew.Key.Contains("_IV]") && !kvpNew.Key.Contains("CONNECTIONSTRING") && !kvpNew.Key.Contains("ConnString"))
                {
                    SourceCodeLog.LogMsg("Setup Variables", kvpNew.Key + ": " + kvpNew.Value + "               ", SourceCodeLog.MSG_ID.MsgInfo);
                }
            }

            SourceCodeLog.LogMsg("Setup Variables", @"--------------------------------------------------------", SourceCodeLog.MSG_ID.MsgInfo);
            #endregion

            // True when the host server name differs, ignoring case, from the text before the
            // first '/' in [HOSTSERVERDBSQLSERVER]. Example: "APP1" against "app1/inst" gives
            // "app1", which matches, so bMsdtc is false. "APP1" against "db1" gives true.
            bool bMsdtc = !Config.GetVariable("[HOSTSERVERNAME]").Equals(Config.GetVariable("[HOSTSERVERDBSQLSERVER]").Split('/')[0], StringComparison.OrdinalIgnoreCase);


            SC_Product product = Global.ProductConfig;
            // Set checklist flags
            Instances.SC_Product = product;

            // Each flag is added or overwritten, so a flag dictionary that already holds a key
            // from an earlier pass does not throw on Add.
            if (!Instances.Flags.ContainsKey("DISTRIBUTED"))
            {
                Instances.Flags.Add("DISTRIBUTED", Global.bDistributed);
            }
            else
            {
                Instances.Flags["DISTRIBUTED"] = Global.bDistributed;
            }
            Config.SetVariable("[DISTRIBUTED]", Global.bDistributed.ToString());

            if (!Instances.Flags.ContainsKey("SHOWMSDTC"))
            {
                Instances.Flags.Add("SHOWMSDTC", bMsdtc);
            }
            else
            {
                Instances.Flags["SHOWMSDTC"] = bMsdtc;
            }

            if (!Instances.Flags.ContainsKey("CONFIGURATION"))
            {
                Instances.Flags.Add("CONFIGURATION", true);
            }
            else
            {
                Instances.Flags["CONFIGURATION"] = true;
            }

            Config.SetVariable("[SHOWMSDTC]", bMsdtc.ToString());

            if (Instances.Flags.ContainsKey("CHECKLOOPBACK"))
            {
                // True when SERVER is installed together with RWS or WSS, or when any one of MOSS,
                // WORKSPACE or MOSS2010 is installed.
                Instances.Flags["CHECKLOOPBACK"] = ((Global.ProductConfig.GetComponent("SERVER").ComponentInstalled &&
                                     (Global.ProductConfig.GetComponent("RWS").ComponentInstalled ||
                                      Global.ProductConfig.GetComponent("WSS").ComponentInstalled)) ||
                                    Global.ProductConfig.GetComponent("MOSS").ComponentInstalled ||
                                    Global.ProductConfig.GetComponent("WORKSPACE").ComponentInstalled ||
                                    Global.ProductConfig.GetComponent("MOSS2010").ComponentInstalled);
            }
            else
            {
                Instances.Flags.Add("CHECKLOOPBACK", ((Global.ProductConfig.GetComponent("SERVER").ComponentInstalled &&
                                     (Global.ProductConfig.GetComponent("RWS").ComponentInstalled ||
                                      Global.ProductConfig.GetComponent("WSS").ComponentInstalled)) ||
                                    Global.ProductConfig.GetComponent("MOSS").ComponentInstalled ||
                                    Global.ProductConfig.GetComponent("WORKSPACE").ComponentInstalled ||
                                    Global.ProductConfig.GetComponent("MOSS2010").ComponentInstalled));
            }

            //If this is a silent setup then always activate features.
            if (Instances.Flags.ContainsKey("ACTIVATEWSS"))
            {
                // A silent install always activates features, whatever Global.bActivateFeatures
                // holds.
                if (Global.bSilentInstall)
                {
                    Instances.Flags["ACTIVATEWSS"] = true;
                }
                else
                {
                    Instances.Flags["ACTIVATEWSS"] = Global.bActivateFeatures;
                }
            }
            else
            {
                if (Global.bSilentInstall)
                {
                    Instances.Flags.Add("ACTIVATEWSS", true);
                }
                else
                {
                    Instances.Flags.Add("ACTIVATEWSS", Global.bActivateFeatures);
                }
            }

            // Case-sensitive exact match, so "clientwindows" gives false.
            bool bClientWin = Config.GetVariable("[PTA_OPTION]").Equals("ClientWindows");
            if (Instances.Flags.ContainsKey("CLIENTWIN"))
            {
                Instances.Flags["CLIENTWIN"] = bClientWin;
            }
            else
            {
                Instances.Flags.Add("CLIENTWIN", bClientWin);
            }

            Config.SetVariable("[CLIENTWIN]", bClientWin.ToString());

            // Passed to every ExecuteConfig call, which adds a component type only while
            // Global.bConfigChekPass is true.
            var qe = new QueuedExecution();

            // The checklist copy is cleared and refilled from Global.ConfigVariables. When keys
            // repeat, the first value seen is kept.
            Instances.ConfigVariables.Clear();
            foreach (KeyValuePair<string, string> kvp in Global.ConfigVariables)
            {
                if (!Instances.ConfigVariables.ContainsKey(kvp.Key))
                {
                    Instances.ConfigVariables.Add(kvp.Key, kvp.Value);
                }
            }

            if (Instances.Flags.ContainsKey("SMTP_VALIDATION_SKIP"))
            {
                Instances.Flags["SMTP_VALIDATION_SKIP"] = Global.ProductConfig.SMTPTimeout == 0;
            }
            else
            {
                Instances.Flags.Add("SMTP_VALIDATION_SKIP", Global.ProductConfig.SMTPTimeout == 0);
            }

            // Begin Configuration
            TotalProgressUpdateEvent(new ProgressUpdateEventHandlerArgs());
            // Must be loaded before the loop, because ExecutePackageForComponent looks up package
            // components in this list.
            Global.InstallPackageComponents = PatchHelper.LoadComponentsForLocalPatches(false);

            // Index of the next configurator, used with every start and finish event. It advances
            // once per ConfigureBase run, while the package branch reports at the current index
            // without advancing it.
            int currentConfig = 0;
            for (int i = 0; i < _aRuncfgs.Count; i++)
            {
                // Makes the first progress event of this entry report -1 to
                // UpdateComponentProgressEvent.
                _resetComponentProgress = true;

                #region Configuration to run
                _configureComponents = _aRuncfgs[i] as List<ConfigureBase>;
                if (_configureComponents != null)
                {
                    _configureComponents = (List<ConfigureBase>)_aRuncfgs[i];
                    foreach (ConfigureBase cfg in _configureComponents)
                    {
                        ExecuteConfig(currentConfig, cfg, qe);

                        bool success = false;
                        bool warning = false;
                        bool error = false;
                        string sStatus = string.Empty;

                        // An error wins over a warning: incomplete when _conFigSuccess is false,
                        // warning when it is true but a warning was logged, success only when
                        // neither occurred.
                        if (_conFigSuccess && !_conFigWarning)
                        {
                            success = true;
                            sStatus = Global.GetString("PROGRESS_CONFIG_SUCCESS");
                        }
                        else if (!_conFigSuccess)
                        {
                            error = true;
                            sStatus = Global.GetString("PROGRESS_INCOMPLETE");
                        }
                        else
                        {
                            warning = true;
                            sStatus = Global.GetString("PROGRESS_WARNING");
                        }

                        ComponentProcessingFinished(new ConfigComponentEventHandlerArgs(currentConfig, sStatus, false, success, warning, error));
                        currentConfig++;
                    }

                    // Update for next component group
                    TotalProgressUpdateEvent(new ProgressUpdateEventHandlerArgs());
                }
                else
                {
                    // A failed package run is reported as incomplete, with both the warning and
                    // error flags set.
                    bool package = ExecutePackageForComponent((string)_aRuncfgs[i]);

                    ComponentProcessingFinished(new ConfigComponentEventHandlerArgs(currentConfig, (package ? Global.GetString("PROGRESS_CONFIG_SUCCESS") : Global.GetString("PROGRESS_INCOMPLETE")), false, package, !package, !package));
                }
                #endregion
            }
            // Cleared after the run list, so only configurators run during this loop add to qe.
            Global.bConfigChekPass = false;
            Instances.RefreshFlags();

            #region Fix CALRELIO .Net 2 64bit support

            // On 64-bit, the data provider entry is copied from the 32-bit .NET 2 machine.config
            // into the 64-bit one. The same is done for .NET 4 only when the 32-bit v4.0.30319
            // machine.config exists under [SYSTEMROOT].
            if (Global.bK264bit)
            {
                string netPath = DefaultFolderPaths.GetFrameworkMachineConfig(DefaultFolderPaths.DotNetVersion.dotNet2, false);
                string netPath64 = DefaultFolderPaths.GetFrameworkMachineConfig(DefaultFolderPaths.DotNetVersion.dotNet2, true);
                FixMachineConfig64(netPath, netPath64);

                // The existence test uses the 32-bit Framework folder, while the paths actually
                // used come from DefaultFolderPaths.
                if (File.Exists(Path.Combine(Config.GetVariable("[SYSTEMROOT]"), @"Microsoft.NET\Framework\v4.0.30319\CONFIG\machine.config")))
                {
                    SC_Trace.Write("Updating .Net 4 x64 machine.config.");
                    string net4Path = DefaultFolderPaths.GetFrameworkMachineConfig(DefaultFolderPaths.DotNetVersion.dotNet4, false);
                    string net4Path64 = DefaultFolderPaths.GetFrameworkMachineConfig(DefaultFolderPaths.DotNetVersion.dotNet4, true);
                    FixMachineConfig64(net4Path, net4Path64);                    
                }
            }
            #endregion

            // Runs after the 64-bit sync and removes the configuration section from each
            // machine.config in the list.
            CleanupMachineConfig();

            ProgressMessageUpdateEvent("Run Unconfigures on certain components.");
            UnconfigureComponents();

            ProgressMessageUpdateEvent("Run IIS Reset");
            // Resets IIS after unconfigures so the web sites reload the changed files.
            IISController.IISReset();

            

            // Cleared only when the pass reaches this point. The install type is recorded for the
            // next run.
            Instances.BusyConfiguring = false;
            Config.SetVariable("[CURRENTINSTALLTYPE]", Global.ProductConfig.InstallType.ToString());

            SC_Trace.Write("Check if shortcuts should be restored");
            //if this is an upgrade for Sense+ or dev, then restore the desktop icon
            if (Global.ScenarioHandler.ExecutionPath == ExecutionPaths.Upgrade)
            {
                // Shortcuts are restored only on the Upgrade path and only for Acceleration or
                // Developer licenses.
                if (Global.ProductConfig.LicenseType.Equals(Helper.GetStringValue(LicenseType.Acceleration)) ||
                    Global.ProductConfig.LicenseType.Equals(Helper.GetStringValue(LicenseType.Developer)))
                {
                    ProgressMessageUpdateEvent("Restore desktop icon");
                    RestoreDesktopIcon();
                }
            }


            #region Run conditional copy
            ProgressMessageUpdateEvent("Check for any conditional copy commands");
            // Conditional copy, localization and AfterConfigure file installs run in this order
            // over installed components. Each step stops at its own first exception.
            PerformConditionalCopy();
            #endregion

            #region Run localization
            ProgressMessageUpdateEvent("Run file localizations.");
            PerformFileLocalizations();
            #endregion

            PerformFileInstalls(InstallWindow.AfterConfigure);

            // The smartforms ConfigurationManager.config is updated only for a Runtime license
            // when nothing is being removed.
            if (Global.ProductConfig.InstallType != SC_Product.INSTALLTYPE.REMOVE && !Global.bRemove && Global.ProductConfig.LicenseType.Equals(Helper.GetStringValue(LicenseType.Runtime)))
            {
                ProgressMessageUpdateEvent("Update Smartforms Configurationmanager.config entries");
                UpdateSmartFormsConfigurationManager(uc);
            }

            ProgressMessageUpdateEvent("Cleanup start menu items");
            CleanupStartMenu();

            // The Help folder under the install directory is deleted on every pass where it
            // exists.
            CleanupHelpFolder();

            if (Global.ScenarioHandler.ExecutionPath == ExecutionPaths.Upgrade)
            {
                SC_Trace.Write("Remove dochelp from start");
                UnInstall.DeleteHelpShortcuts();
            }

            // Runs on every pass, including removals. Without a preserved node it only saves the
            // studio config unchanged.
            RestoreMelneLinConfig();

            // Claims nodes are put back into the designer and runtime web.config files unless the
            // install type is REMOVE. The node dictionaries come from Global.
            if (Global.ProductConfig.InstallType != SC_Product.INSTALLTYPE.REMOVE)
            {
                if (Global.ProductConfig.GetComponent("WEB_SF").ComponentPresent)
                {
                    string designerBase = System.IO.Path.Combine(Global.ProductConfig.InstallDir,
                                                                 @"CALRELIO smartforms Designer\web.config");
                    string designerClient = System.IO.Path.Combine(Global.ProductConfig.InstallDir,
                                                                   @"CALRELIO smartforms Designer\Workflow\web.config");
                    RestoreConfigNodes(designerBase, Global.DesignerClaimsNodes);
                    RestoreConfigNodes(designerClient, Global.WebDesignerClaimsNodes);
                }

                if (Global.ProductConfig.GetComponent("RUNTIME_SF").ComponentPresent)
                {
                    string runtimeBase = System.IO.Path.Combine(Global.ProductConfig.InstallDir,
                                                                @"CALRELIO smartforms Runtime\web.config");
                    RestoreConfigNodes(runtimeBase, Global.RuntimeClaimsNodes);
                }
            }

            #region Ensure .Net 4 GAC files
            ProgressMessageUpdateEvent("Ensure .Net 4 GAC files are present");
            EnsureNet4GacFiles();
            #endregion
            
            // Patches are skipped for a license update. The progress handlers are added on every
            // pass that reaches here, and they read ProgressCounter's target lists.
            if (!Global.bLicenseUpdate)
            {
                ProgressMessageUpdateEvent("Initializing updates.");
                ProgressCounter.Completed += TargetCompleted;
                ProgressCounter.Started += TargetStarted;
                ProgressCounter.Progress += TargetProgress;
                PatchHelper.RunPatches();
            }

            #region Rename SmartForms client bin files
            // Plain concatenation, so [INSTALLDIR] must end with a path separator for this path to
            // be correct.
            string workspaceClientBin = Config.GetVariable("[INSTALLDIR]") + @"CALRELIO SmartForms Designer\Workflow\ClientBin\";
            RenameBinFiles(workspaceClientBin);
            #endregion

            #region Add SmoServices Acl
            SC_Trace.Write("Check if ACL should be added.");
            // The service account is added to the URL ACL of the SMO services endpoint only when
            // the SERVER component is installed.
            if (Global.ProductConfig.GetComponent("SERVER").ComponentInstalled)
            {
                ProgressMessageUpdateEvent("Adding SMO Services ACL");
                AddSmoServicesAcl();
            }
            #endregion

            #region Set Workspace Config Connection String
            if (Global.ProductConfig.GetComponent("WORKSPACE").ComponentInstalled)
            {
                // Writes the workspace connection string into the workspace web.config before the
                // certificate rights are granted.
                EnsureWorkspaceConfigConnectionStringVariable();

                #region Ensure STS Cert Access
                SC_Trace.Write("Ensure STS cert rights");
                // Both the service user and the workspace user get full control of the certificate
                // named by [STS_THUMBPRINT].
                Certificates.AddAccessToCertificate(Config.GetVariable("[STS_THUMBPRINT]"), Config.GetVariable("[USERSNAME]"), System.Security.AccessControl.FileSystemRights.FullControl);
                Certificates.AddAccessToCertificate(Config.GetVariable("[STS_THUMBPRINT]"), Config.GetVariable("[WORKSUSER]"), System.Security.AccessControl.FileSystemRights.FullControl);
                #endregion

                IISController.IISReset();
                // Waits five seconds after the reset before the host server steps.
                Thread.Sleep(5000);
            }
            else if (PatchPanel.WebComponentFound())
            {
                IISController.IISReset();
            }
            #endregion

            #region Start Host Server
            SC_Trace.Write("Check if Host server service should be started.");
            // For the installed SERVER component, the host server config is moved to the
            // v4.0.30319 runtime before any start attempt.
            if (Global.ProductConfig.GetComponent("SERVER").ComponentInstalled)
            {
                SC_Trace.Write("Server component detected");
                UpdateNetVersion();
                // An empty [STARTHOSTSERVER] counts as yes, which matches how ExecuteConfig sets
                // cfg.StartService.
                if (Config.GetBoolVariable("[STARTHOSTSERVER]") || Config.VariableEmpty("[STARTHOSTSERVER]"))
                {
                    ProgressMessageUpdateEvent("Start hostserver service");
                    // When the license type read from the database is DEVELOPER, both the service
                    // start and the encrypted variable upload are skipped.
                    if (Licensing.GetPearlLicenseTypeFromDB(Path.Combine(Config.GetVariable("[INSTALLDIR]"), @"host server\bin"), Config.GetVariable("[HOSTSERVERCONNECTIONSTRING]")) != "DEVELOPER")
                    {
                        StartHostServer();
                        UpdateDbWithEncryptedVariables();
                    }
                }
                else
                {
                    SC_Trace.Write("Skipping host server start.");                    
                }
            }

            #endregion
            LogCurrentEnvironmentFields();
            Config.ExportStructure();

            // Raised last, so the UI can end the worker only after every step above has finished.
            WorkerProcessFinishedEvent();
        }

        /// <summary>
        /// Splits [PRIMARY_WORKSPACE] into host and scheme variables. Example: an absolute URI with
        /// scheme https and host ws01 stores "ws01" and "https". A relative or malformed value
        /// throws inside Uri, which is traced, and neither variable is set.
        /// </summary>
        public static void EnsureHostAndSchemeVariables()
        {
            try
            {
                //secondary deployer admin api tokens
                if (!Config.VariableEmpty("[PRIMARY_WORKSPACE]"))
                {

                    string url = Config.GetVariable("[PRIMARY_WORKSPACE]");
                    SC_Trace.Write(string.Format("Primary workspace: {0}", url));
                    // new Uri accepts only absolute URIs here.
                    Uri primaryWorkspaceUrl = new Uri(url);
                    Config.SetVariable("[PRIMARY_WORKSPACE_HOST]", primaryWorkspaceUrl.Host);
                    Config.SetVariable("[PRIMARY_WORKSPACE_SCHEME]", primaryWorkspaceUrl.Scheme);
                }
            }
            catch (Exception ex)
            {
                SC_Trace.Write(string.Format("Unable to ensure host and scheme variables: {0}", ex));
            }
        }

        /// <summary>
        /// Renames the newest client-event and integration .bin files in cabDir so that their names
        /// carry the FileVersion of the designer web forms DLL. This happens only when a product
        /// whose name contains the given part is installed, and it is skipped when both versioned
        /// names already exist. Any exception, including a missing cabDir or DLL, is traced as a
        /// warning.
        /// </summary>
        private void RenameBinFiles(string cabDir)
        {

            // The installed-product check uses a name part, so any product whose name contains
            // this text passes.
            if (!InstallChecker.IsProductInstalledfromNamePart("CALRELIO smartforms for SharePoint 2013"))
            {
                SC_Trace.Write("SKip Rename Bin files, SF for SP not installed.");
                return;
            }

            SC_Trace.WriteIndent("Start rename bin files");
            try
            {                
                //Get all bin files
                string[] arrFiles = Directory.GetFiles(cabDir, "*.bin", SearchOption.TopDirectoryOnly);

                //Get Assembly version
                string sVersion = FileVersionInfo.GetVersionInfo(Path.Combine(Global.ProductConfig.InstallDir, @"CALRELIO smartforms Designer\Workflow\Bin\SourceCode.WebDesigner.WebForms.dll")).FileVersion;
                string latestClientEventFile = string.Empty;
                // The baseline is ten years before now, so only files created after that are
                // chosen as newest. If no file matches, the name stays empty.
                DateTime dtClientEvent = DateTime.Now.AddYears(-10);

                //Check if we already have an up to date file with the same version, exists.
                string otherFile = Path.Combine(cabDir, "SourceCode.WebDesigner.DesignerPlugin.SharePointClientEvent." + sVersion + ".bin");

                string latestIntegrationFile = string.Empty;
                DateTime dtIntegration = DateTime.Now.AddYears(-10);

                //Check if we already have an up to date file with the same version, exists.
                string integrationFile = Path.Combine(cabDir, "SourceCode.WebDesigner.DesignerPlugin.SharePoint15." + sVersion + ".bin");

                // Returns only when both target names exist. If one exists, only the other is
                // considered for renaming.
                if (File.Exists(otherFile) && File.Exists(integrationFile))
                {
                    SC_Trace.Write("Both files already exist, skipping.");
                    return;
                }

                //find the file with the latest creation date
                foreach (string sFile in arrFiles)
                {
                    //Client Event
                    if (sFile.Contains("SourceCode.WebDesigner.DesignerPlugin.SharePointClientEvent."))
                    {
                        var fi = new FileInfo(sFile);
                        // Among files whose path contains the prefix, the one with the latest
                        // CreationTime wins.
                        if (fi.CreationTime > dtClientEvent)
                        {
                            dtClientEvent = fi.CreationTime;
                            latestClientEventFile = sFile;
                        }
                    }

                    //Integration
                    if (sFile.Contains("SourceCode.WebDesigner.DesignerPlugin.SharePoint15."))
                    {
                        var fi = new FileInfo(sFile);
                        if (fi.CreationTime > dtIntegration)
                        {
                            dtIntegration = fi.CreationTime;
                            latestIntegrationFile = sFile;
                        }
                    }
                }

                // find the file to rename
                if (!latestClientEventFile.Equals(otherFile, StringComparison.InvariantCultureIgnoreCase))
                {
                    SC_Trace.Write("Found file to rename: {0}", otherFile);
                    string fileName = Path.GetFileName(latestClientEventFile);
                    SC_Trace.Write("Current name: {0}", fileName);
                    // Removes a trailing version and ".bin". Example:
                    // "...SharePoint15.4.6.7.0.bin" becomes "...SharePoint15", which then gets "."
                    // plus sVersion plus ".bin". When no file matched, the empty name makes
                    // File.Move throw, which is caught below and also skips the integration
                    // rename.
                    fileName = Regex.Replace(fileName, @"\.\d+\.\d+\.\d+\.\d*\.bin", string.Empty);
                    SC_Trace.Write("Trimmed name: {0}", fileName);
                    fileName = Path.Combine(cabDir, fileName + "." + sVersion + ".bin");
                    SC_Trace.Write("New name: {0}", fileName);

                    // An existing file with the new name is left in place, and the older file
                    // keeps its old name.
                    if (!File.Exists(fileName))
                    {
                        SC_Trace.Write("File does not exists, renaming");
                        File.Move(latestClientEventFile, fileName);
                    }
                    else
                    {
                        SC_Trace.Write("File already exists, skipping");
                    }
                }

                //find the file to rename
                if (!latestIntegrationFile.Equals(integrationFile, StringComparison.InvariantCultureIgnoreCase))
                {
                    SC_Trace.Write("Found file to rename: {0}", integrationFile);
                    SC_Trace.Write("Found file to rename");
                    string fileName = Path.GetFileName(latestIntegrationFile);
                    SC_Trace.Write("Current name: {0}", fileName);
                    fileName = Regex.Replace(fileName, @"\.\d+\.\d+\.\d+\.\d*\.bin", string.Empty);
                    SC_Trace.Write("Trimmed name: {0}", fileName);
                    fileName = Path.Combine(cabDir, fileName + "." + sVersion + ".bin");
                    SC_Trace.Write("New name: {0}", fileName);

                    if (!File.Exists(fileName))
                    {
                        SC_Trace.Write("File does not exists, renaming");
                        File.Move(latestIntegrationFile, fileName);
                    }
                    else
                    {
                        SC_Trace.Write("File already exists, skipping");
                    }
                }
            }
            catch (Exception ex)
            {
                SC_Trace.WriteWarning("Could not rename bin files: {0}", ex);
            }
            SC_Trace.WriteUnindent("End rename bin files");
        }

        /// <summary>
        /// Runs the install package component whose name matches the product component of the given
        /// type, in Configure mode, with the current variables. First throws when no package
        /// component matches, and that exception is not caught here or in Configure.
        /// </summary>
        private bool ExecutePackageForComponent(string config)
        {
            // Global.InstallPackageComponents must have been loaded first; Configure does this
            // right before the run loop.
            Component component = Global.InstallPackageComponents.First(c => c.Name == Global.ProductConfig.GetComponent(config).Name);
            component.UpdateVariables(new VariableCollection(Global.ConfigVariables));
            component.ComponentAction = ComponentAction.Configure;

            bool success = component.Execute(true);
            
            // The action goes back to Install only when Execute returns. An exception leaves it
            // set to Configure.
            component.ComponentAction = ComponentAction.Install;
            return success;
        }

        /// <summary>
        /// Configures one component class. It pushes all global settings and variables into cfg,
        /// registers the component's registry keys, runs pre scripts, the main work, post scripts
        /// and post configuration, and then records whether the component counts as configured.
        /// Exceptions in the configuration steps are logged and mark the component as failed.
        /// </summary>
        private void ExecuteConfig(int currentConfig, ConfigureBase cfg, QueuedExecution qe)
        {
            ComponentProcessingStarted(new ConfigComponentEventHandlerArgs(currentConfig, Global.GetString("PROGRESS_CONFIGURING"), true, false, false, false));

            // The component's display name is stored globally. It selects the config file settings
            // and is logged by the error handlers.
            Global.sCurrentConfig = Global.ProductConfig.GetComponent(cfg.ComponentType).Name;

            ProgressMessageUpdateEvent("Configuring " + Global.sCurrentConfig);

            #region Set Base Configuration

            cfg.ProductConfig = Global.ProductConfig;
            cfg.HostServerDBConnectionString = Config.GetVariable("[HOSTSERVERCONNECTIONSTRING]");
            cfg.InstallDirectory = Global.ProductConfig.InstallDir;
            cfg.Flags = Global.ProductConfig.GetComponent(cfg.ComponentType).Flags;
            // Null when no config file settings were recorded under this component name.
            cfg.ConfigFiles = Global.cfgFilesSettings.ContainsKey(Global.sCurrentConfig) ? Global.cfgFilesSettings[Global.sCurrentConfig] : null;
            cfg.CurrentConfig = Global.sCurrentConfig;
            cfg.ConfigArray = Global.aDBs;
            cfg.AdminName = Global.sAdminUser;
            cfg.AdminPassword = Global.sAdminPass;
            cfg.UserName = Global.sServUser;
            // The service account comes from the globals and falls back to the [USERSNAME] and
            // [USERSPASS] variables when they are empty.
            if (String.IsNullOrEmpty(Global.sServUser))
                cfg.UserName = Config.GetVariable("[USERSNAME]");

            cfg.UserPassword = Global.sServPass;
            if (String.IsNullOrEmpty(Global.sServPass))
                cfg.UserPassword = Config.GetVariable("[USERSPASS]");

            cfg.Features = Config.GetFeatures(cfg.ComponentType);
            cfg.WebParts = Config.GetWebParts(cfg.ComponentType);
            cfg.ConfigureFarm = Global.bConfigureFarm;
            cfg.ServerFarm = Global.bServerFarm;

            cfg.LicenseUpdate = Global.bLicenseUpdate;
            // cfg_Error and cfg_Warning update the outcome flags that Configure reads after this
            // call. cfg_ProgressChanged forwards progress to the UI events.
            cfg.ConfigStarted += cfg_ConfigStarted;
            cfg.ItemLog += cfg_LogItem;
            cfg.ErrorLog += cfg_Error;
            cfg.WarnLog += cfg_Warning;

            cfg.SilentInstall = Global.bSilentInstall;
            cfg.CreateNewSite = Global.bNewSite;
            cfg.RegisterService = Global.bRegisterService;

            cfg.UserMgrType = Global.UType;
            SC_Trace.Write("User Manager Type: {0}", Global.UType.ToString());

            cfg.VarArray = Global.ConfigVariables;

            // IntPtr.Size of 8 means a 64-bit process, which selects the 64-bit framework paths
            // and a [CPUARC] of "64". Otherwise "32" is used.
            string netPath = DefaultFolderPaths.GetFrameworkPath(DefaultFolderPaths.DotNetVersion.dotNet2, IntPtr.Size == 8);
            string net4Path = DefaultFolderPaths.GetFrameworkPath(DefaultFolderPaths.DotNetVersion.dotNet4, IntPtr.Size == 8);

            if (!cfg.VarArray.ContainsKey("[NET2FRAMEWORKARCH]"))
            {
                cfg.VarArray.Add("[NET2FRAMEWORKARCH]", netPath);
            }
            else
            {
                cfg.VarArray["[NET2FRAMEWORKARCH]"] = netPath;
            }

            if (!cfg.VarArray.ContainsKey("[NET4FRAMEWORKARCH]"))
            {
                cfg.VarArray.Add("[NET4FRAMEWORKARCH]", net4Path);
            }
            else
            {
                cfg.VarArray["[NET4FRAMEWORKARCH]"] = net4Path;
            }

            string cpu = IntPtr.Size == 8 ? "64" : "32";
            if (!cfg.VarArray.ContainsKey("[CPUARC]"))
            {
                cfg.VarArray.Add("[CPUARC]", cpu);
            }
            else
            {
                cfg.VarArray["[CPUARC]"] = cpu;
            }

            cfg.LimitedUI = Global.bLimitedUI;

            // && binds before ||, so Upgrade is set for limited UI with reconfigure, or for any
            // INSTALLONLY install. Otherwise Upgrade keeps whatever value cfg already holds.
            if (Global.bLimitedUI && Global.bReconfigure || Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.INSTALLONLY)
            {
                cfg.Upgrade = true;
            }

            if (Global.bSilentInstall && Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.INSTALLONLY)
            {
                cfg.Upgrade = true;
            }

            // The Configure execution path alone is enough to mark the run as a reconfigure.
            cfg.Reconfigure = Global.bReconfigure || Global.ScenarioHandler.ExecutionPath == ExecutionPaths.Configure;

            SC_Trace.Write("Global.bReconfigure = " + Global.bReconfigure);
            SC_Trace.Write("Global.cenarioHandler.ExecutionPath = " + Global.ScenarioHandler.ExecutionPath);

            cfg.Configured = Global.ProductConfig.GetComponent(cfg.ComponentType).ComponentConfigured;

            cfg.XML_SHAREPOOLUserChanged = Global.bXML_SHAREPOOLUserChanged;
            SC_Trace.Write("Global.bXML_SHAREPOOLUserChanged = " + Global.bXML_SHAREPOOLUserChanged);

            cfg.AppPoolChanged = Global.bAppPoolChanged;
            SC_Trace.Write("Global.bAppPoolChanged = " + Global.bAppPoolChanged);

            cfg.Activate = Global.bActivateFeatures;
            SC_Trace.Write("Global.bActivateFeatures = " + Global.bActivateFeatures);

            cfg.ActivateSubsites = Global.bActivateFeaturesOnSubSites;
            SC_Trace.Write("Global.bActivateFeaturesOnSubSites = " + Global.bActivateFeaturesOnSubSites);

            cfg.SetSPN = Global.bSetSPN;
            SC_Trace.Write("Global.bSetSPN = " + Global.bSetSPN);

            cfg.SetReportSPN = Global.bSetReportSPN;
            SC_Trace.Write("Global.bSetReportSPN = " + Global.bSetReportSPN);

            cfg.SetSiteSPN = Global.bSetSiteSPN;
            SC_Trace.Write("Global.bSetSiteSPN = " + Global.bSetSiteSPN);

            cfg.ReconfigureConfigFiles = Global.bReconfigureConfigFiles;

            cfg.ProductType = Global.sProductType;
            cfg.ProductTag = Global.sProductTag;
            cfg.ProcessTimeout = Global.ProductConfig.ProcessTimeout;
            // An empty [STARTHOSTSERVER] counts as start, which matches the rule Configure uses
            // before StartHostServer.
            cfg.StartService = Config.VariableEmpty("[STARTHOSTSERVER]") || Config.GetBoolVariable("[STARTHOSTSERVER]");


            SC_Trace.Write("Start hostserver service: {0}", cfg.StartService);

            cfg.OS_WIN2008 = Global.bOS_WIN2008;

            cfg.SqlTimeout = Global.ProductConfig.SqlTimeout;
            cfg.WebServiceTimeout = Global.ProductConfig.WebServiceTimeout;
            cfg.SimpleInstall = Global.bSimpleInstall;
            cfg.SimpleInstallFull = Global.bSimpleInstallFull;
            // A reconfigure passes the recorded change flags. Any other run marks every setting as
            // changed, so a fresh install applies all of them.
            if (Global.bReconfigure)
            {
                #region Reconfigure variables

                cfg.AdminUserChanged = Global.bAdminUserChanged;
                cfg.SharepointUserChanged = Global.bSharepointUserChanged;
                cfg.HostServerPortChanged = Global.bHostServerPortChanged;
                cfg.WorkFlowServerPortChanged = Global.bWorkFlowServerPortChanged;
                cfg.HostServerNameChanged = Global.bHostServerNameChanged;
                cfg.DiscoveryServicePortChanged = Global.bDiscoveryServicePortChanged;
                cfg.LicenseKeyChanged = Global.bLicenseKeyChanged;
                cfg.LicensedUserChanged = Global.bLicensedUserChanged;
                cfg.ReportSiteURLChanged = Global.bReportSiteURLChanged;
                cfg.SMTPServerChanged = Global.bSMTPServerChanged;
                cfg.WorkspaceURLChanged = Global.bWorkspaceURLChanged;
                cfg.WorkspaceSiteChanged = Global.bWorkspaceSiteChanged;

                #endregion
                
            }
            else
            {
                #region New install variables

                // All change flags are forced to true outside a reconfigure.
                cfg.AdminUserChanged = true;
                cfg.SharepointUserChanged = true;
                cfg.HostServerPortChanged = true;
                cfg.WorkFlowServerPortChanged = true;
                cfg.HostServerNameChanged = true;
                cfg.DiscoveryServicePortChanged = true;
                cfg.LicenseKeyChanged = true;
                cfg.LicensedUserChanged = true;
                cfg.ReportSiteURLChanged = true;
                cfg.SMTPServerChanged = true;
                cfg.WorkspaceURLChanged = true;
                cfg.WorkspaceSiteChanged = true;

                #endregion
                
            }

            cfg.DBInfoChanged = Global.bDBInfoChanged;

            cfg.AppPoolUserChanged = Global.bAppPoolUserChanged;
            cfg.ServiceUserChanged = Global.bServiceUserChanged;

            cfg.RecreateSSOKey = Global.bRecreateSSOKey;
            cfg.LaunchedFromPatch = Global.LaunchedFromPatch;

            cfg.ConfigCompleted += cfg_ConfigCompleted;
            cfg.ProgressChanged += cfg_ProgressChanged;
            #endregion

            // Outcome state is reset here so each configurator is judged only by its own run.
            cfg.ConfigSuccess = true;
            _conFigSuccess = true;
            _conFigWarning = false;

            //Register key
            foreach (ComponentRegistry registryKey in Global.ProductConfig.GetComponent(cfg.ComponentType).RegistryKeys)
            {
                // Registry keys are written before the try, so an exception from them is not
                // caught here and ends the whole pass.
                registryKey.InstallKey(Global.ProductConfig.InstallDir, Global.ConfigVariables);
            }

            
            try
            {
                //Try to kill all CALRELIO Studio before configuration (prevents some issue with store registration)
                if (Global.ProductConfig.GetComponent("STUDIO").ComponentInstalled && Global.sProductType.Equals("CALRELIO belbera", StringComparison.OrdinalIgnoreCase) && cfg.ComponentType.Equals("STUDIO"))
                {
                    // The first check passes explicit arguments and later checks use the defaults.
                    // The loop ends only when the check returns an empty string.
                    string running = Global.CheckRunningProcesses(true, false, false);
                    while (!string.IsNullOrEmpty(running))
                    {
                        RunningProcsDelegate(running);
                        running = Global.CheckRunningProcesses();
                    }
                }
                SC_Trace.WriteIndent("Starting configuration of component: " + cfg.ComponentType + " Assembly: " + cfg.GetType().Assembly.FullName);
                cfg.RunScripts(ExecutionCondition.PreCondition);
                bool dacError = false;
                // For the Azure database configuration under a belbera license, the DAC package
                // is deployed before DoWork. This happens when the database has no version yet or
                // can upgrade to the current DB version. A failed deploy still runs DoWork but
                // marks the component unsuccessful.
                if (Global.ProductConfig.BelberaLicense && cfg.GetType().Assembly.FullName.StartsWith("SourceCode.Database.Azure.Configuration"))
                {
                    var currentVersion = DBQuery.RunQuery(DBSnippets.GetPearlDatabseVersion, Config.GetVariable("[HOSTSERVERCONNECTIONSTRING]"), true).FirstResult;
                    if (string.IsNullOrEmpty(currentVersion) || VersionChecker.IsValidUpgradePath(currentVersion, VersionChecker.VersionCompare.Build, Global.ProductConfig.CurrentDBVersion))
                    {
                        dacError = !DatabaseUpgrade.DeployDac(Config.GetVariable("[HOSTSERVERCONNECTIONSTRING]"), Config.GetVariable("[HOSTSERVERDBNAME]"), @"Scripts\SourceCode.Data.All.dacpac");
                        // Set to true whenever a deployment was attempted, whether or not it
                        // succeeded.
                        Config.SetVariable("[DACDEPLOYED]", true);
                    }
                }
                // DoWork runs even when the DAC deployment failed. That failure only clears
                // ConfigSuccess afterwards.
                cfg.DoWork();
                if (dacError)
                {
                    cfg.ConfigSuccess = false;
                }
                cfg.RunScripts(ExecutionCondition.PostCondition);
                SC_Trace.WriteUnindent("Finished configuration of component: " + cfg.ComponentType);
                SC_Trace.WriteIndent("Starting post configuration of component: " + cfg.ComponentType + " Assembly: " + cfg.GetType().Assembly.FullName);
                cfg.DoPostConfig();
                SC_Trace.WriteUnindent("Finished post configuration of component: " + cfg.ComponentType);
                // Only components configured while Global.bConfigChekPass is true are queued.
                if (Global.bConfigChekPass)
                {
                    qe.Add(cfg.ComponentType);
                }
            }
            catch (Exception ex)
            {
                #region Configuration failed

                // An exception anywhere in the steps above skips the remaining ones, including
                // post scripts and DoPostConfig. Only the message is logged.
                SourceCodeLog.LogMsg(ToString(), cfg.CurrentConfig + " error: " + ex.Message, SourceCodeLog.MSG_ID.MsgError);
                _conFigSuccess = false;
                #endregion
            }

            try
            {
                SC_Component configItem = Global.ProductConfig.GetComponent(cfg.ComponentType);

                // When no exception or error event occurred, the component is marked configured
                // even if cfg.ConfigSuccess is false. That value only changes the status Configure
                // reports. After an error or exception the component is marked not configured.
                if (_conFigSuccess)
                {
                    _conFigSuccess = cfg.ConfigSuccess;

                    if (configItem != null)
                    {
                        configItem.ComponentConfigured = true;
                    }
                }
                else
                {
                    if (configItem != null)
                    {
                        configItem.ComponentConfigured = false;
                    }
                }
            }
            catch (Exception ex)
            {
                SourceCodeLog.LogMsg(ToString(), "Failed to set configured flag for component " + Global.sCurrentConfig + ": " + ex.Message, SourceCodeLog.MSG_ID.MsgInfo);
            }
        }

        /// <summary>
        ///     Starts HostServer services that may not be running or set to start automatically.
        /// </summary>
        public void StartHostServer()
        {
            SC_Trace.Write("Start HostServer");
            // k2 belbera services (hostserver; workflow server)

            foreach (SC_Services service in Global.ProductConfig.ProductServices)
            {
                // Service names may hold variable tokens, which are resolved before the lookup.
                string serviceName = Config.ReplaceVars(service.ServiceName);
                SC_Trace.Write("Starting service: {0}", serviceName);
                try
                {
                    if (Services.Exists(Environment.MachineName, serviceName))
                    {
                        SC_Trace.Write("Service exists");
                        // A start is attempted only from the stopped state, with a two-minute
                        // timeout. A service in any other state is only checked for running. Each
                        // service has its own try, so one failure does not stop the others.
                        if (Services.IsServiceStopped(Environment.MachineName, serviceName))
                        {
                            Services.StartService(Environment.MachineName, serviceName, new TimeSpan(0, 2, 0));
                        }

                        if (Services.IsServiceRunning(Environment.MachineName, serviceName))
                        {

                            SourceCodeLog.LogMsg(ToString(), serviceName + " service started successfully.", SourceCodeLog.MSG_ID.MsgInfo);
                        }
                        else
                        {
                            SourceCodeLog.LogMsg(ToString(), string.Format("Failed to start the {0} service.", serviceName), SourceCodeLog.MSG_ID.MsgWarning);
                        }
                    }
                    else
                    {
                        SourceCodeLog.LogMsg(ToString(), string.Format("Could not to start the {0} service.  Service does not exist.", serviceName),
                                             SourceCodeLog.MSG_ID.MsgInfo);
                    }
                }
                catch (Exception ex)
                {
                    SourceCodeLog.LogMsg(ToString(), string.Format("Failed to start the {0} service: {1}", serviceName, ex.Message),
                                         SourceCodeLog.MSG_ID.MsgWarning);
                }
            }
        }

        /// <summary>
        /// Fills [K2ADMINFQN] only when it is empty. Example: with UType K2Server and [ADMINUSER]
        /// "admin", the value becomes "K2SQL:admin". Any other user manager type stores an empty
        /// string.
        /// </summary>
        private static void EnsureFQNVariable()
        {
            // An existing value is never replaced here.
            if (Config.VariableEmpty("[K2ADMINFQN]"))
            {
                if (Global.UType == UserManagerType.K2Server)
                {
                    Config.SetVariable("[K2ADMINFQN]", "K2SQL:" + Config.GetVariable("[ADMINUSER]"));
                }
                else
                {
                    Config.SetVariable("[K2ADMINFQN]", string.Empty);
                }
            }
        }

        /// <summary>
        /// For a .NET 4 setup that is not a removal, every DLL under each present component's GAC
        /// folders, subfolders included, is added to the GAC when no assembly with that file name
        /// is found there. There is no try here, so an exception reaches Configure.
        /// </summary>
        private static void EnsureNet4GacFiles()
        {
            SC_Trace.WriteIndent("Start ensure .Net 4 GAC files");
            if (Global.Net4 && Global.ProductConfig.InstallType != SC_Product.INSTALLTYPE.REMOVE)
            {
                foreach (SC_Component component in Global.ProductConfig.Components)
                {
                    SC_Trace.Write("Check {0}", component.Name);
                    if (component.ComponentPresent)
                    {
                        if (component.Gacfolders.Count > 0)
                        {
                            SC_Trace.Write("Found directories to check for files to GAC: {0}", component.Gacfolders.Count);
                            foreach (string dir in component.Gacfolders)
                            {
                                SC_Trace.Write("Checking: {0}", dir);
                                string path = Config.ReplaceVars(dir);
                                if (Directory.Exists(path))
                                {
                                    SC_Trace.Write("Found directory.");
                                    // The search is recursive, so DLLs in subfolders are added
                                    // too.
                                    string[] files = Directory.GetFiles(path, "*.dll", SearchOption.AllDirectories);
                                    foreach (string file in files)
                                    {
                                        string name = Path.GetFileName(file);
                                        SC_Trace.Write("Checking file: {0}", name);
                                        // The lookup uses only the file name, so a DLL counts as
                                        // present when any GAC entry matches that name.
                                        if (!GacInfo.AssemblyExistsInGac(name, true))
                                        {
                                            SC_Trace.Write("Assembly not found GACing: {0}", name);
                                            GacInfo.GacAssembly(file);
                                        }
                                        else
                                        {
                                            SC_Trace.Write("Assembly {0} already exists in GAC, skipping...", file);
                                        }
                                    }
                                }
                                else
                                {
                                    SC_Trace.Write("Gacfolder does not exist: {0}", path);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                SC_Trace.Write("Skipping check for .Net 4 gac files");
            }
            SC_Trace.WriteUnindent("End ensure .Net 4 GAC files");
        }

        /// <summary>
        /// Resolves the conditional copy entries of every installed component with the current
        /// variables. One try covers everything, so the first failure skips the rest.
        /// </summary>
        private static void PerformConditionalCopy()
        {
            try
            {
                SC_Trace.WriteIndent("Start conditional copy for installed components");
                foreach (SC_Component component in Global.ProductConfig.Components.Where(com => com.ComponentInstalled))
                {
                    SC_Trace.Write("Checking component: {0}", component.Name);
                    if (component.ConditionalCopy.Count > 0)
                    {
                        foreach (ConditionalCopy condCopy in component.ConditionalCopy)
                        {
                            condCopy.Resolve(Global.ConfigVariables);
                        }
                    }
                }
                SC_Trace.WriteUnindent("End conditional copy for installed components");
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Could not do conditional copy: {0}", ex);
            }
        }

        /// <summary>
        /// Installs only the files marked for the given window, for installed components. Configure
        /// calls this once before and once after configuration, and the first failure stops the
        /// remaining files.
        /// </summary>
        private static void PerformFileInstalls(InstallWindow window)
        {
            SC_Trace.WriteIndent("Start file installations for installed components");
            SC_Trace.Write("Current install window: {0}", window);
            try
            {

                foreach (SC_Component component in Global.ProductConfig.Components.Where(com => com.ComponentInstalled))
                {
                    SC_Trace.Write("Checking component: {0}", component.Name);
                    foreach (InstallFile installFile in component.InstallFiles)
                    {
                        // Files for the other window are skipped and traced, so each file is
                        // installed in exactly one of the two calls.
                        if (installFile.Window == window)
                        {
                            installFile.Install(Global.ConfigVariables);
                        }
                        else
                        {
                            SC_Trace.Write("Install file not set to install in current window: {0} != {1}", installFile.Window, window);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Could not do conditional copy: {0}", ex);
            }
            SC_Trace.WriteUnindent("End file installations for installed components");
        }

        /// <summary>
        /// Resolves every localization entry of installed components. The first failure stops the
        /// rest.
        /// </summary>
        private static void PerformFileLocalizations()
        {
            SC_Trace.WriteIndent("Start file localizations for installed components");
            try
            {
                foreach (SC_Component component in Global.ProductConfig.Components.Where(com => com.ComponentInstalled))
                {
                    SC_Trace.Write("Checking component: {0}", component.Name);
                    foreach (LocalizeFile localizeFile in component.LocalizeFiles)
                    {
                        localizeFile.Resolve(Global.ConfigVariables);
                    }
                }
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Could not do conditional copy: {0}", ex);
            }
            SC_Trace.WriteUnindent("End file localizations for installed components");
        }

        /// <summary>
        /// Builds the SMO services URL from the host server config and adds [USERSNAME] to its URL
        /// ACL when it is not already on it. An empty URL, meaning no smoServices node, skips the
        /// change.
        /// </summary>
        private void AddSmoServicesAcl()
        {
            SC_Trace.WriteIndent("Start Add SmoServices Acl");
            try
            {
                string smoServices = GetSmoServiceUrl();

                if (!string.IsNullOrEmpty(smoServices))
                {
                    string userName = Config.GetVariable("[USERSNAME]");
                    SC_Trace.Write("Attempting to find user: {0} on ACL...", userName);
                    // The ACL is checked first, so a user already present is not added again.
                    if (!Acl.UserOnUrlAcl(smoServices, userName))
                    {
                        SC_Trace.Write("User {0} not found on ACL, adding...", userName);
                        if (Acl.AddUserToUrlAcl(smoServices, userName))
                        {
                            SourceCodeLog.LogMsg(ToString(),
                                         "Added user : " + userName + " to ACL of URL: " +
                                         smoServices, SourceCodeLog.MSG_ID.MsgInfo);
                        }
                        else
                        {
                            SourceCodeLog.LogMsg(ToString(), "Could not add user to ACL",
                                                 SourceCodeLog.MSG_ID.MsgWarning);
                        }
                    }
                }
                else
                {
                    SC_Trace.Write("Could not find smoServices node in K2Hostserver.exe.config");
                }
            }
            catch (Exception ex)
            {
                SourceCodeLog.LogMsg(ToString(), "Could not add user to ACL Exception: " + ex.Message,
                                     SourceCodeLog.MSG_ID.MsgWarning);
            }
            SC_Trace.WriteUnindent("End Add SmoServices Acl");
        }

        /// <summary>
        /// Reads the first smoServices element of the host server config and formats
        /// "{scheme}://{server}:{port}/". When the element is missing, an empty string is returned.
        /// </summary>
        public static string GetSmoServiceUrl()
        {
            SC_Trace.Write(string.Format("Using file: {0}", DefaultFolderPaths.GetHostServerConfig(Global.ProductConfig.InstallDir)));
            string smoServices = string.Empty;
            // The search is document-wide, so the first smoServices element anywhere in the file
            // is used.
            XmlNode smoNode = DefaultFolderPaths.GetHostServerConfigXml(Global.ProductConfig.InstallDir).SelectSingleNode("//smoServices");
            if (smoNode != null)
            {
                // A missing server attribute leaves the host part empty. A missing port or scheme
                // attribute throws, which AddSmoServicesAcl catches.
                string server = smoNode.Attributes["server"] != null ? smoNode.Attributes["server"].Value : null;
                string port = smoNode.Attributes["port"].Value;
                string scheme = smoNode.Attributes["scheme"].Value;
                smoServices = string.Format("{0}://{1}:{2}", scheme, server, port);
                // A slash is appended unless the formatted text already ends with one.
                smoServices = smoServices.EndsWith("/") ? smoServices : smoServices + "/";
            }
            SC_Trace.Write(string.Format("Built up smoServices URL: {0}", smoServices));

            return smoServices;
        }

        /// <summary>
        /// Subscribed in ExecuteConfig; this handler and cfg_ConfigStarted take no action.
        /// </summary>
        private void cfg_ConfigCompleted(object sender, ConfigureEventArgs e)
        {
        }

        private void cfg_ConfigStarted(object sender, ConfigureEventArgs e)
        {
        }

        /// <summary>
        /// Any error a configurator logs marks the current component as failed, even if DoWork then
        /// completes.
        /// </summary>
        private void cfg_Error(object sender, LogEventArgs e)
        {
            // Error recorded
            SourceCodeLog.LogMsg(sender.ToString(), e.CurrentMessage, SourceCodeLog.MSG_ID.MsgError);
            _conFigSuccess = false;
        }

        private void cfg_LogItem(object sender, LogEventArgs e)
        {
            SourceCodeLog.LogMsg(sender.ToString(), e.CurrentMessage, SourceCodeLog.MSG_ID.MsgInfo);
        }

        /// <summary>
        /// Each configurator progress message becomes a UI message and a component progress update.
        /// </summary>
        private void cfg_ProgressChanged(object sender, ConfigureEventArgs e)
        {
            ProgressMessageUpdateEvent(e.CurrentMessage);

            // -1 for the first event of a run-list entry, 0 for every later one.
            if (_resetComponentProgress)
            {
                UpdateComponentProgressEvent(-1, e.TotalProgress, e.CurrentProgress);
                _resetComponentProgress = false;
            }
            else
            {
                UpdateComponentProgressEvent(0, e.TotalProgress, e.CurrentProgress);
            }
        }

        /// <summary>
        /// A logged warning turns a successful component status into a warning status.
        /// </summary>
        private void cfg_Warning(object sender, LogEventArgs e)
        {
            // Warning recorded
            SourceCodeLog.LogMsg(sender.ToString(), e.CurrentMessage, SourceCodeLog.MSG_ID.MsgWarning);
            _conFigWarning = true;
        }

        /// <summary>
        /// Deletes the install directory's Help folder recursively when it exists. A failed delete
        /// is only traced.
        /// </summary>
        private void CleanupHelpFolder()
        {
            SC_Trace.WriteIndent("Start cleanup help folder");
            string helpDir = Path.Combine(Global.ProductConfig.InstallDir, "Help");
            if (Directory.Exists(helpDir))
            {
                try
                {
                    Directory.Delete(helpDir, true);
                    SC_Trace.Write("Folder deleted: " + helpDir);
                }
                catch (Exception ex)
                {
                    SC_Trace.Write("Folder deletion failed: " + helpDir + " " + ex);
                }
            }
        }

        /// <summary>
        /// Collects the 32-bit .NET 2 and .NET 4 machine.config paths, plus the 64-bit ones for a
        /// 64-bit setup, and removes the configuration section entries from each.
        /// </summary>
        private void CleanupMachineConfig()
        {
            List<string> files = new List<string>
                                     {
                                         DefaultFolderPaths.GetFrameworkMachineConfig(DefaultFolderPaths.DotNetVersion.dotNet2, false),
                                         DefaultFolderPaths.GetFrameworkMachineConfig(DefaultFolderPaths.DotNetVersion.dotNet4, false)
                                     };
            if (Global.bK264bit)
            {
                files.Add(DefaultFolderPaths.GetFrameworkMachineConfig(DefaultFolderPaths.DotNetVersion.dotNet2, true));
                files.Add(DefaultFolderPaths.GetFrameworkMachineConfig(DefaultFolderPaths.DotNetVersion.dotNet4, true));
            }
            CleanupMachineConfig(files);
        }

        /// <summary>
        /// Each file is updated on its own, so a failure in one file still lets the others be
        /// processed.
        /// </summary>
        private void CleanupMachineConfig(List<string> files)
        {
            ConfigFunctions uc = new ConfigFunctions(Global.ConfigVariables);
            foreach (string file in files)
            {
                ConfigUpdateSettings configSettings = new ConfigUpdateSettings(file);
                bool success = false;

                try
                {
                    configSettings.ConfigEntries = new List<ConfigUpdateEntry>
                                        {
                                            //Remove config section
                                            new ConfigUpdateEntry("sourcecode.configuration", "8"),
                                            new ConfigUpdateEntry("configSections\\section[@name='sourcecode.configuration']",
                                                                  "8")
                                        };
                    // The two entries name the section element and its declaration under
                    // configSections. A false result or an exception is traced as a warning.
                    success = uc.UpdateConfig(configSettings);
                }
                catch (Exception e)
                {
                    SC_Trace.Write("Exception caught while trying to remove entries in the machine config. File: {0}. Exception: {1}", file, e.Message);
                }

                if (!success)
                {
                    SC_Trace.WriteWarning("Some nodes in Machine.Config may not have been removed. File: {0}", file);
                }
            }
        }

        /// <summary>
        /// Checks three folders under both start menu locations and deletes a folder only when its
        /// tree holds no files. Example: if "CALRELIO belbera" holds just an empty Documentation
        /// folder, it is removed, and the later Documentation path is then reported as missing. One
        /// try covers all, so an exception stops the rest.
        /// </summary>
        private void CleanupStartMenu()
        {
            SC_Trace.WriteIndent("Start cleanup start menu");
            try
            {

                string[] locations = new[]
                {
                    DefaultFolderPaths.Server2008StartMenuPath,
                    DefaultFolderPaths.Server2003StartMenuPath
                };

                string[] folders = new[]
                {
                    "CALRELIO belbera",
                    "CALRELIO blackpoint",
                    "CALRELIO belbera\\Documentation"
                };

                foreach (string location in locations)
                {
                    SC_Trace.Write("Checking: {0}", location);
                    if (Directory.Exists(location))
                    {
                        SC_Trace.Write("Directory exists");
                        foreach (string folder in folders)
                        {
                            string path = Path.Combine(location, folder);
                            SC_Trace.Write("Checking path: {0}", path);
                            if (Directory.Exists(path))
                            {
                                if (location.Contains("Documentation"))
                                {
                                    Directory.Delete(path, true);
                                }

                                // Only files are counted, so a folder tree that holds nothing but
                                // empty subfolders is deleted.
                                if (Directory.GetFiles(path, "*.*", SearchOption.AllDirectories).Count() == 0)
                                {
                                    SC_Trace.Write("Directory {0} is empty, directory will be removed", path);
                                    Directory.Delete(path, true);
                                }
                                else
                                {
                                    SC_Trace.Write("Directory {0} is not empty, will not be removed", path);
                                }
                            }
                            else
                            {
                                SC_Trace.Write("Directory: {0} does not exist", path);
                            }
                        }
                    }
                    else
                    {
                        SC_Trace.Write("Directory does not exist");
                    }
                }


            }
            catch (Exception ex)
            {
                SC_Trace.Write("Exception occurred while cleaning start menu: {0}", ex);
            }
            SC_Trace.WriteUnindent("End cleanup start menu");
        }

        /// <summary>
        /// Replaces the target node at childNode with a deep copy of the source node at the same
        /// XPath, appended under parentNode. Both XPaths are absolute. A missing source leaves the
        /// target unchanged. A missing target parent makes AppendChild throw, which the caller's
        /// catch handles.
        /// </summary>
        private void CopyNode(string childNode, string parentNode)
        {
            SC_Trace.WriteIndent("Copy Node Start");
            SC_Trace.Write("parentNode:{0}", parentNode);
            SC_Trace.Write("childNode:{0}", childNode);
            XmlNode sourceParentNode = _sRoot.SelectSingleNode(childNode);
            if (sourceParentNode != null)
            {
                // The old target node is removed first, so the copy does not sit next to a stale
                // duplicate.
                XmlNode targetNode = _tRoot.SelectSingleNode(childNode);
                if (targetNode != null)
                {
                    targetNode.ParentNode.RemoveChild(targetNode);
                }

                // The copy becomes the last child of the target parent.
                XmlNode targetParent = _tRoot.SelectSingleNode(parentNode);
                XmlNode node = _tDoc.ImportNode(sourceParentNode, true);
                SC_Trace.Write("Imported node: {0}", node.InnerXml);
                targetParent.AppendChild(node);
            }
            else
            {
                SC_Trace.Write("Child Node not found.");
            }
            SC_Trace.WriteUnindent("Copy Node End");
        }

        /// <summary>
        /// When a license user and password exist but [LICENSEDATA] is empty, the data is derived
        /// from the password with the license folder's Licensing object. Otherwise nothing changes.
        /// </summary>
        private void EnsureLicenseDataIntegrity()
        {
            SC_Trace.Write("Check license data integrity, for belbera user license");
            Licensing licensing = new Licensing(Global.LicenseFolderPath);
            if (!Config.VariableEmpty("[LICENSEPASS]") && !Config.VariableEmpty("[LICENSEUSER]") && Config.VariableEmpty("[LICENSEDATA]"))
            {
                SC_Trace.Write("belbera user license scenario found, setting [LICENSEDATA]");
                Config.SetVariable("[LICENSEDATA]", licensing.GetFixedKey(Config.GetVariable("[LICENSEPASS]")));
            }
        }

        /// <summary>
        /// Sets the LocalSqlServer connection string in the workspace web.config from
        /// [WORKSPACECONNECTIONSTRING]. A missing file is only traced, and a load or update error
        /// is traced without saving.
        /// </summary>
        private void EnsureWorkspaceConfigConnectionStringVariable()
        {
            string path = Path.Combine(Global.ProductConfig.InstallDir, @"Workspace\Site\Web.config");

            if (File.Exists(path))
            {
                try
                {
                    SC_Trace.Write("Update connection string.");
                    XmlDocument config = new XmlDocument();

                    config.Load(path);

                    XmlNamespaceManager manager = new XmlNamespaceManager(config.NameTable);
                    manager.AddNamespace("a", "http://schemas.microsoft.com/.NetConfiguration/v2.0");
                    // The lookup uses the .NET configuration namespace, so it matches only a
                    // web.config whose elements are in that namespace.
                    XmlNode connectionStringAdd = config.SelectSingleNode("//a:connectionStrings/a:add[@name='LocalSqlServer']", manager);

                    if (connectionStringAdd != null)
                    {
                        connectionStringAdd.Attributes["connectionString"].Value = Config.GetVariable("[WORKSPACECONNECTIONSTRING]");
                        SC_Trace.Write("Updated connection");
                    }
                    else
                    {
                        SC_Trace.Write("Could not find node to update.");
                    }
                    // The file is saved even when no node was found, which leaves its content
                    // unchanged.
                    config.Save(path);
                    SC_Trace.Write("Connection updated successfully");

                }
                catch (Exception ex)
                {
                    SC_Trace.Write("Could not update connection string in {0}, {1}", path, ex);
                }
            }
            else
            {
                SC_Trace.Write(path + " not found ");
            }
        }
        /// <summary>
        /// Copies the data provider factory entry from the 32-bit machine.config into the 64-bit
        /// one. The save is tried up to three times, five seconds apart. After a third failed save
        /// the loop just ends, and only the retry messages are logged. A load or copy error is
        /// logged as a warning with instructions to synchronise the files by hand.
        /// </summary>
        private void FixMachineConfig64(string frameworkSource, string frameworkTarget)
        {
            SC_Trace.WriteIndent("Start Fix Machine Config 64");
            //3 retries allowed
            SC_Trace.Write("Source: {0}, Target: {1}", frameworkSource, frameworkTarget);
            try
            {
                ProgressMessageUpdateEvent("Locating Machine.config");

                ProgressMessageUpdateEvent("Updating Framework64 Machine.config");

                //Initialize Documents and Root nodes
                if (_sDoc == null || _tDoc == null)
                {
                    // The finally block below sets the documents to null, so they are recreated
                    // here on every call after the first.
                    _sDoc = new XmlDocument();
                    _tDoc = new XmlDocument();
                }

                _sDoc.Load(frameworkSource);
                _tDoc.Load(frameworkTarget);

                _sRoot = _sDoc.DocumentElement;
                _tRoot = _tDoc.DocumentElement;

                //copy jaltetecobjects dbfactories
                CopyNode("/configuration/system.data/DbProviderFactories/add[@name='CALRELIO SmartObjects Data Provider']",
                         "/configuration/system.data/DbProviderFactories");

                // Each failed save logs a retry message and waits five seconds before the next
                // attempt.
                for (int i = 0; i < 3; i++)
                {
                    try
                    {
                        _tDoc.Save(frameworkTarget);
                        SourceCodeLog.LogMsg("UpdateConfig", "64 and 32 bit machine.config synchronised successfully.",
                                             SourceCodeLog.MSG_ID.MsgInfo);
                        break;
                    }
                    catch
                    {
                        SourceCodeLog.LogMsg("UpdateConfig",
                                             "Could not write changes to the machine.config. Retrying in 5 seconds.",
                                             SourceCodeLog.MSG_ID.MsgInfo);
                        Thread.Sleep(5000);
                    }
                }
            }
            catch (Exception ex)
            {
                SourceCodeLog.LogMsg("UpdateConfig",
                                     "Could not write changes to the 64 bit machine.config. " +
                                     ex.Message, SourceCodeLog.MSG_ID.MsgWarning);
                SourceCodeLog.LogMsg("UpdateConfig", ex.StackTrace, SourceCodeLog.MSG_ID.MsgWarning);
                SourceCodeLog.LogMsg("UpdateConfig",
                                     "Synchronise the 32 and 64 bit machine.configs manually.",
                                     SourceCodeLog.MSG_ID.MsgInfo);
            }
            finally
            {
                // The documents and roots are cleared on every exit path, so no loaded file
                // content stays on the instance.
                _sRoot = _tRoot = null;
                _sDoc = _tDoc = null;
            }


            SC_Trace.WriteUnindent("End Fix Machine Config 64");
        }

        /// <summary>
        /// Logs the environment fields for audit purposes
        /// </summary>
        private void LogCurrentEnvironmentFields()
        {
            SC_Trace.WriteIndent("Start LogCurrentEnvironmentFields");
            try
            {
                string queryString = "SELECT f.FieldId, t.FriendlyName, f.FieldName, f.FieldDescription, v.FieldValue, f.IsDefault " +
                    "FROM Environment.FieldValue AS v INNER JOIN"                    
                    + " Environment.Field AS f ON (v.FieldId = f.FieldId) INNER JOIN"
                    + " Environment.FieldType AS t ON (t.TypeId = f.TypeId) INNER JOIN"
                    + " Environment.Environment AS e ON (v.EnvironmentId = e.EnvironmentId)"
                    + " ORDER BY e.EnvironmentName, f.FieldName ";

                string environmentLibraryDb = Config.GetVariable("[ENVIRONMENTLIBRARYCONNECTIONSTRING]");

                // The query result is written to the trace as text. A missing or failing
                // environment library connection only traces the exception.
                SC_Trace.Write(DBQuery.RunQuery(queryString, environmentLibraryDb, true).ToString());
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Could not log current environment fields DB configuration: {0}", ex);
            }
            SC_Trace.WriteUnindent("End LogCurrentEnvironmentFields");
        }

        /// <summary>
        /// Applies every *.patch file in the install directory's
        /// ConfigDirectory\Configuration\CfgPatches folder. The filter runs from the installed
        /// version to the product version, and only bracketed variables are passed in. A missing
        /// folder or an empty folder only logs, and any exception, including a malformed version
        /// string, is logged as an error.
        /// </summary>
        private void PatchConfigFiles()
        {
            try
            {
                var patchesDirectory = Path.Combine(Path.Combine(Path.Combine(Global.ProductConfig.InstallDir, Global.ProductConfig.ConfigDirectory), "Configuration"), "CfgPatches");
                if (Directory.Exists(patchesDirectory))
                {
                    var patchesDir = new DirectoryInfo(patchesDirectory);
                    var patchFiles = patchesDir.GetFiles("*.patch");
                    if (patchFiles.Length > 0)
                    {
                        var pi = new PatchInformation();

                        foreach (var fileInfo in patchFiles)
                        {
                            SourceCodeLog.LogMsg(ToString(), "Adding patch file " + fileInfo.Name + " to the list of files to be patched.", SourceCodeLog.MSG_ID.MsgInfo);
                            pi.AddPatch(fileInfo.FullName);
                        }

                        var patchVersion = string.Empty;
                        if (string.IsNullOrEmpty(Global.ProductConfig.InstalledVersion))
                        {
                            patchVersion = "0.0.0.0";
                        }
                        else
                        {
                            patchVersion = Global.ProductConfig.InstalledVersion;
                        }
                        var thisversion = new Version(patchVersion);
                        var patchToVersion = new Version(Global.ProductConfig.Version);

                        SourceCodeLog.LogMsg(ToString(), "Current Version: " + thisversion + " Target Version" + patchToVersion, SourceCodeLog.MSG_ID.MsgInfo);
                        pi.AddFilter(Global.ProductConfig.Name, thisversion, patchToVersion);


                        // Only keys shaped like "[NAME]" are handed to the patcher.
                        pi.AddVariables(Global.ConfigVariables.Where(x => x.Key.StartsWith("[") && x.Key.EndsWith("]")));
                        pi.ExceptionOccurred += pi_ExceptionOccurred;
                        pi.PatchingFile += pi_PatchingFile;

                        SourceCodeLog.LogMsg(ToString(), "Patching config files...", SourceCodeLog.MSG_ID.MsgInfo);
                        pi.Run();
                        SourceCodeLog.LogMsg(ToString(), "Finished patching config files.", SourceCodeLog.MSG_ID.MsgInfo);
                    }
                    else
                    {
                        SourceCodeLog.LogMsg(ToString(), "There are no patch files in the folder " + patchesDirectory, SourceCodeLog.MSG_ID.MsgInfo);
                    }
                }
                else
                {
                    SourceCodeLog.LogMsg(ToString(), "The following path does not exist: " + patchesDirectory, SourceCodeLog.MSG_ID.MsgInfo);
                }
            }
            catch (Exception ex)
            {
                SourceCodeLog.LogMsg(ToString(), "Exception occurred while patching config files: " + ex.Message, SourceCodeLog.MSG_ID.MsgError);
            }
        }

        /// <summary>
        /// Patcher errors are only logged and do not change the configuration outcome.
        /// </summary>
        void pi_ExceptionOccurred(object sender, ExceptionEventArgs e)
        {
            SourceCodeLog.LogMsg(ToString(), "Exception in config file patch framework: " + e.Exception, SourceCodeLog.MSG_ID.MsgError);
        }

        void pi_PatchingFile(object sender, FilenameEventArgs e)
        {
            SourceCodeLog.LogMsg(ToString(), "The following file is being patched: " + e.Filename, SourceCodeLog.MSG_ID.MsgInfo);
        }

        /// <summary>
        /// Builds _aRuncfgs from the product components and announces each configurator through
        /// AddComponentEvent. A component qualifies when it can be configured, or when it is a
        /// selected no-MSI component, and it must be selected and installed, or be a parent with a
        /// selected installed dependant. No-MSI components add their type string. The others load
        /// one ConfigureBase per assembly entry.
        /// </summary>
        private void PrepareForConfig()
        {
            Config.GetDbListEx();
            Config.UpdateDBlistEx();
            Global.syncDbs();
            Config.GetComponentTypes();
            Config.SetConfigFiles2();
            Config.StartLogging();

            int currConfig = 0;
            int count = 0;

            foreach (SC_Component com in Global.ProductConfig.Components)
            {
                string sName = com.ComponentType;
                // Configurable means CanInstall, installed by GUID, and either listed for smart
                // configure or an INSTALLONLY install.
                bool canConfigure = Global.ProductConfig.GetComponent(sName).CanInstall && InstallChecker.IsProductInstalledByGUID(com.Guid) && (Global.aSmartConfigure.Contains(sName) || Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.INSTALLONLY);
                bool noMsiSelected = com.ComponentSelected && com.NoMsiComponent;

                if (canConfigure || noMsiSelected)
                {
                    // Non-no-MSI components must also pass the name-and-GUID install check.
                    if (noMsiSelected || (InstallChecker.IsProductInstalled(com.Name, com.Guid) && (Global.aSmartConfigure.Contains(sName) || Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.INSTALLONLY)))
                    {
                        Config.SetVariable("[INSTALLDIR]", Global.ProductConfig.InstallDir);

                        // count grows only for components that pass the checks above, so at most
                        // as many components are processed as there are selected items.
                        if (Global.aSelectedItems.Count > count)
                        {
                            bool bDependancySelected = false;
                            bool componentSelected = (Global.ProductConfig.GetComponent(sName).ComponentSelected && Global.ProductConfig.GetComponent(sName).ComponentInstalled) || noMsiSelected;
                            // A OneChildRequired parent that is not itself selected still
                            // qualifies when any component whose DependantType matches it is
                            // selected and installed.
                            if (componentSelected || Global.ProductConfig.GetComponent(sName).OneChildRequired)
                            {
                                if (componentSelected)
                                {
                                    bDependancySelected = true;
                                }
                                else
                                {
                                    // The DependantType comparison ignores case, and the first
                                    // matching selected and installed dependant is enough.
                                    foreach (SC_Component c in Global.ProductConfig.Components)
                                    {
                                        if (c.DependantType.Equals(com.ComponentType, StringComparison.OrdinalIgnoreCase))
                                        {
                                            if (c.ComponentSelected && c.ComponentInstalled)
                                            {
                                                bDependancySelected = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                                if (bDependancySelected)
                                {
                                    ArrayList aAsm = new ArrayList();
                                    SC_Component configItem = Global.ProductConfig.GetComponent(sName);

                                    if (configItem != null)
                                    {
                                        _configureComponents = new List<ConfigureBase>();
                                        if (configItem.NoMsiComponent)
                                        {
                                            AddComponentEvent(configItem.Name, Global.GetString("PROGRESS_WAITING_TO_CONFIGURE"), currConfig);
                                            // The same display name and index are announced for
                                            // the no-MSI component, and the index is not advanced
                                            // for it.
                                            aAsm.Add(new[] { configItem.Name, string.Empty, string.Empty });
                                        }
                                        else
                                        {
                                            foreach (string[] args in Global.ProductConfig.GetComponent(sName).Assemblies)
                                            {
                                                AddComponentEvent(args[2], Global.GetString("PROGRESS_WAITING_TO_CONFIGURE"), currConfig);
                                                currConfig++;
                                                // Assembly entries are stored as [display name,
                                                // args[0], assembly file], so strArray[2] below is
                                                // the assembly file.
                                                aAsm.Add(new[] { args[2], args[0], args[1] });
                                            }
                                        }
                                    }
                                    if (!configItem.NoMsiComponent)
                                    {
                                        for (int i = 0; i < aAsm.Count; i++)
                                        {
                                            string[] strArray = ((string[])aAsm[i]);
                                            string s = "Configuration";

                                            // The database assembly is replaced by the Azure one
                                            // when the structure type is already Azure or
                                            // [INSTALLTYPE] is APPIT, and the connection is
                                            // detected as Azure. The structure type is then set to
                                            // Azure as well.
                                            if (strArray[2] == "SourceCode.Database.Configuration.dll")
                                            {
                                                if (Global.ProductConfig.DataStructureType == StructureType.Azure || Config.VariableEquals("[INSTALLTYPE]", "APPIT"))
                                                {
                                                    if (DatabaseFunctions.IsAzure(Config.GetVariable("[HOSTSERVERCONNECTIONSTRING]"), true))
                                                    {
                                                        Global.ProductConfig.DataStructureType = StructureType.Azure;
                                                        strArray[2] = "SourceCode.Database.Azure.Configuration.dll";
                                                    }
                                                }
                                            }

                                            SourceCodeLog.LogMsg("Assemblies",
                                                                 "Assembly path: " + s + " Assembly file: " + strArray[2],
                                                                 SourceCodeLog.MSG_ID.MsgInfo);

                                            var objectLoader = new ConfigureComponents(strArray[0], strArray[1], strArray[2], sName, s);

                                            if (objectLoader.Instance is ConfigureBase)
                                            {
                                                _configureComponents.Add(objectLoader.Instance as ConfigureBase);
                                                SourceCodeLog.LogMsg("Assemblies",
                                                                     "Assembly " + strArray[2] + " loaded. Extra Info: " +
                                                                     objectLoader.ConfigureLoadError, SourceCodeLog.MSG_ID.MsgInfo);
                                            }
                                            else
                                            {
                                                string asmPath =
                                                    Path.Combine(
                                                        Path.GetDirectoryName(Global.ProductConfig.ConfigAppPath),
                                                        strArray[2].Split(',')[0] + ".dll").Replace(".dll.dll", ".dll");

                                                SourceCodeLog.LogMsg("Assemblies", "Assembly path: " + asmPath + " Assembly file: " + strArray[2],
                                                                     SourceCodeLog.MSG_ID.MsgInfo);

                                                // The second load omits the assembly path argument.
                                                // If it also fails, only an error is logged and the
                                                // component list goes on without that configurator.
                                                objectLoader = new ConfigureComponents(strArray[0], strArray[1], asmPath, sName);

                                                if (objectLoader.Instance is ConfigureBase)
                                                {
                                                    _configureComponents.Add(objectLoader.Instance as ConfigureBase);
                                                    SourceCodeLog.LogMsg("Assemblies",
                                                                         "Assembly " + strArray[2] + " loaded. Extra Info: " +
                                                                         objectLoader.ConfigureLoadError, SourceCodeLog.MSG_ID.MsgInfo);
                                                }
                                                else
                                                {
                                                    SourceCodeLog.LogMsg("Assemblies",
                                                                         "Unable to load assembly [ " + strArray[2] + " ]: " +
                                                                         objectLoader.ConfigureLoadError, SourceCodeLog.MSG_ID.MsgError);
                                                }
                                            }
                                        }

                                        if (_configureComponents != null)
                                        {
                                            // A list is added only when the component is not
                                            // already flagged as added and can install. A list
                                            // with no loaded configurators is still added, and
                                            // Configure then only advances total progress for it.
                                            if (!Global.ProductConfig.GetComponent(sName).ComponentAddedToConfigList && Global.ProductConfig.GetComponent(sName).CanInstall)
                                            {
                                                _aRuncfgs.Add(_configureComponents);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // No-MSI components are queued by type string, and
                                        // Configure runs them through the package component.
                                        _aRuncfgs.Add(com.ComponentType);
                                    }
                                }
                            }
                        }
                        count++;
                    }
                }

            }

            // The progress range is the number of run-list entries, not the number of
            // configurators.
            TotalProgressSetEvent(_aRuncfgs.Count);
        }

        /// <summary>
        /// Puts the preserved studio node at the front of the studio config in place of
        /// configSections. Without a preserved node the file is saved unchanged.
        /// </summary>
        private void RestoreMelneLinConfig()
        {
            SC_Trace.WriteIndent("Start restore MelneLin configs");
            try
            {
                string file = Path.Combine(Global.ProductConfig.InstallDir, @"MelneLin\MelneLin.exe.config");
                XmlDocument doc = new XmlDocument();
                doc.Load(file);

                SC_Trace.Write("Restore section: CALRELIO Studio.exe.config : configSection");
                XmlNode preserved = Global.nPreserveMelneLin;
                XmlNode xmlConfigRoot = doc.DocumentElement;
                // configSections is looked up only as a direct child of the root.
                XmlNode configSections = doc.DocumentElement.SelectSingleNode("configSections");
                if (preserved != null)
                {
                    if (configSections != null)
                        configSections.ParentNode.RemoveChild(configSections);
                    // Taken after the removal, so the preserved node becomes the first child. When
                    // the root has no children left, the node is appended.
                    XmlNode firstNode = doc.DocumentElement.ChildNodes[0];
                    xmlConfigRoot.InsertBefore(doc.ImportNode(preserved, true), firstNode);
                }
                SC_Trace.Write("Restored: MelneLin.exe.config: ConfigSection");
                doc.Save(file);
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Could not restore values: MelneLin.exe.config: ConfigSection: {0}", ex);
            }
        }

        /// <summary>
        /// Reads the connectionStrings section through the configuration API. On any failure it
        /// returns null, so callers never work with a partial list.
        /// </summary>
        private static List<Dictionary<string, string>> GetCurrentConnectionStrings(string configFile)
        {
            List<Dictionary<string, string>> currentConnectionStrings = new List<Dictionary<string, string>>();
            SC_Trace.WriteIndent("Start");
            try
            {
                ExeConfigurationFileMap configMap = new ExeConfigurationFileMap();
                configMap.ExeConfigFilename = configFile;

                // The file is read at the given path instead of an executable's default config
                // file.
                var config = ConfigurationManager.OpenMappedExeConfiguration(configMap, ConfigurationUserLevel.None);
                var connectionStringsSection = config.GetSection("connectionStrings") as ConnectionStringsSection;
                // A missing connectionStrings section makes the cast yield null, the loop then
                // throws, and the method returns null.
                foreach (ConnectionStringSettings item in connectionStringsSection.ConnectionStrings)
                {
                    var name = item.Name;
                    var connectionString = new Dictionary<string, string>();
                    connectionString.Add("name", name);
                    connectionString.Add("connectionString", item.ConnectionString);
                    connectionString.Add("providerName", item.ProviderName);

                    currentConnectionStrings.Add(connectionString);
                    SC_Trace.Write(string.Format("Added: {0}", name));
                }
            }
            catch (Exception ex)
            {
                SC_Trace.Write(string.Format("Could not load any current connection strings: {0}", ex));
                SC_Trace.WriteIndent("End, current connection strings could not be read");
                return null;
            }

            SC_Trace.WriteIndent(string.Format("End, found {0} current connection strings", currentConnectionStrings.Count));
            return currentConnectionStrings;
        }

        /// <summary>
        /// Rebuilds the host server config's connectionStrings section. For each current entry, a
        /// preserved entry with the same exact name is used when one exists, otherwise the current
        /// values are kept. Example: current A and B with preserved B and C give A plus the
        /// preserved B, and C is dropped. A null list or any exception is only traced.
        /// </summary>
        public static void RestorePreservedHostServerConfigConnectionStrings(List<Dictionary<string, string>> preservedConnectionstrings)
        {
            SC_Trace.WriteIndent("Start RestorePreservedConnectionStrings");
            try
            {
                SC_Trace.Write("Found {0} strings to restore", preservedConnectionstrings.Count);

                string configPath = DefaultFolderPaths.GetHostServerConfig(Global.ProductConfig.InstallDir);
                // When the product install directory gives no config path, the default install
                // directory is tried.
                if (string.IsNullOrEmpty(configPath))
                {
                    configPath = DefaultFolderPaths.GetHostServerConfig(DefaultFolderPaths.InstallDir);
                }

                var currentConnectionStrings = GetCurrentConnectionStrings(configPath);

                // Nothing is written when nothing is preserved or the current strings could not be
                // read.
                if (preservedConnectionstrings.Count > 0 && currentConnectionStrings != null)
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(configPath);
                    XmlNode connectionStringsNode = doc.SelectSingleNode("//connectionStrings");
                    if (connectionStringsNode != null)
                    {
                        XmlNode configurationNode = connectionStringsNode.ParentNode;
                        // The old section is removed and an empty one is appended, so the rebuilt
                        // section ends up last under its parent and holds only name,
                        // connectionString and providerName attributes.
                        configurationNode.RemoveChild(connectionStringsNode);

                        connectionStringsNode = doc.CreateElement("connectionStrings");
                        configurationNode.AppendChild(connectionStringsNode);

                        SC_Trace.Write("Consolidate existing and preserved connections");
                        // The order follows the current file. Preserved names are matched with
                        // case-sensitive equality here.
                        List<Dictionary<string, string>> consolidated = new List<Dictionary<string, string>>();
                        //Consolidate
                        foreach (var current in currentConnectionStrings)
                        {
                            var name = current["name"];
                            SC_Trace.Write(string.Format("Checking connection: {0}", name));
                            // FirstOrDefault takes the first preserved entry with that name if
                            // names repeat.
                            var preserved = preservedConnectionstrings.FirstOrDefault(p => p["name"] == name);
                            if (preserved != null)
                            {
                                SC_Trace.Write("Use preserved value");
                                consolidated.Add(preserved);
                            }
                            else
                            {
                                SC_Trace.Write("Use existing value");
                                consolidated.Add(current);
                            }
                        }

                        foreach (var preserved in consolidated)
                        {
                            SC_Trace.Write("Restore string: {0}", preserved["name"]);
                            XmlNode newNode = null;
                            //Look for addNode to Restore
                            foreach (XmlNode node in connectionStringsNode.SelectNodes("add"))
                            {
                                // The name match here ignores case. Because the section was
                                // emptied above, only nodes added earlier in this loop can match.
                                if (node.Attributes["name"].Value.Equals(preserved["name"], StringComparison.OrdinalIgnoreCase))
                                {
                                    newNode = node;
                                    break;
                                }
                            }

                            if (newNode != null)
                            {
                                SC_Trace.Write("Found existing value, updating..");
                                newNode.Attributes["connectionString"].Value = preserved["connectionString"];
                            }
                            else
                            {
                                SC_Trace.Write("Did not find existing value, creating..");
                                // Values are XML escaped before they are inserted into the
                                // template.
                                var templatexml = string.Format("<add name=\"{0}\" connectionString=\"{1}\" providerName=\"{2}\" />", System.Security.SecurityElement.Escape(preserved["name"]),
                                    System.Security.SecurityElement.Escape(preserved["connectionString"]),
                                    System.Security.SecurityElement.Escape(preserved["providerName"]));

                                // The node is read through the document, so it belongs to doc and
                                // can be appended directly.
                                newNode = doc.ReadNode(new XmlTextReader(new StringReader(templatexml)));
                                connectionStringsNode.AppendChild(newNode);
                            }
                        }
                    }
                    else
                    {
                        SC_Trace.Write("Unable to restore conneciton srings, ConnectionStrings node not found!");
                    }
                    doc.Save(configPath);
                }
                else
                {
                    SC_Trace.Write("No connection strings to restore.");
                }
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Excption trying to restore connection string: {0}", ex);
            }

            SC_Trace.WriteUnindent("End RestorePreservedConnectionStrings");
        }

        /// <summary>
        /// Replaces the sourcecode.security.claims element of the host server config with the
        /// preserved node. xmlConfigRoot is set only from the found element, so when that element
        /// is missing, the append throws, a warning is logged and the file is not saved. Without a
        /// preserved node, the file is saved unchanged.
        /// </summary>
        private void RestoreSecurityClaims()
        {
            string file = Path.Combine(Global.ProductConfig.InstallDir, @"Host Server\Bin\K2HostServer.exe.config");
            XmlNode xmlConfigRoot = null;
            if (File.Exists(file))
            {
                XmlDocument doc = new XmlDocument();
                try
                {
                    doc.Load(file);
                    XmlNode preserved = Global.nPreserveClaims;
                    if (preserved != null)
                    {
                        SourceCodeLog.LogMsg(ToString(), "Restoring node: sourcecode.security.claims", SourceCodeLog.MSG_ID.MsgInfo, true);
                        XmlNode node = doc.DocumentElement.SelectSingleNode("sourcecode.security.claims");
                        if (node != null)
                        {
                            // The preserved node goes back under the same parent as a new last
                            // child.
                            xmlConfigRoot = node.ParentNode;
                            xmlConfigRoot.RemoveChild(node);
                        }
                        else
                        {
                            SourceCodeLog.LogMsg(ToString(), "Incorrect schema detected during restore. No baseAddresses node exists.",SourceCodeLog.MSG_ID.MsgInfo, true);
                        }

                        xmlConfigRoot.AppendChild(doc.ImportNode(preserved, true));
                        SourceCodeLog.LogMsg(ToString(), "Successfully restored node: sourcecode.security.claims ", SourceCodeLog.MSG_ID.MsgInfo, true);
                    }
                    else
                    {
                        SourceCodeLog.LogMsg(ToString(), "Skipping restore of node: sourcecode.security.claims ", SourceCodeLog.MSG_ID.MsgInfo, true);
                    }

                    doc.Save(file);
                }
                catch (Exception ex)
                {
                    SourceCodeLog.LogMsg(ToString(), "Exception occurred during restoring of sourcecode.security.claims node : " + ex, SourceCodeLog.MSG_ID.MsgWarning, true);
                }
                finally
                {
                    doc = null;
                }
            }
            else
            {
                SourceCodeLog.LogMsg(ToString(), "HostServer.exe.config file not found,", SourceCodeLog.MSG_ID.MsgWarning, true);
            }

        }

        /// <summary>
        /// These handlers report the last entry of ProgressCounter's installed or current target
        /// lists, so those lists must not be empty when the events fire.
        /// </summary>
        void TargetCompleted(object obj, EventArgs e)
        {
            ProgressMessageUpdateEvent("Updated: " + ProgressCounter.InstalledTargets.Last());
        }
        void TargetStarted(object obj, EventArgs e)
        {
            ProgressMessageUpdateEvent("Updating: " + ProgressCounter.CurrentTargets.Last());
        }
        void TargetProgress(object message, EventArgs e)
        {
            ProgressMessageUpdateEvent(string.Format("{0}: {1}", PatchPanel.GetTargetDisplayName(ProgressCounter.CurrentTargets.Last()), message));
        }

        /// <summary>
        /// Empties dbo.EnvironmentSetup in the host server database when the SERVER component is
        /// installed. It uses Global.sHostServerDbConnectionString, which Configure sets just
        /// before calling this.
        /// </summary>
        private void TruncateEnvironmentSetup()
        {
            if (Global.ProductConfig.GetComponent("SERVER").ComponentInstalled)
            {
                SC_Trace.Write("Start Truncate old EnvironmentSetup");
                 
                // The existence check makes a missing table a no-op instead of an error.
                string query = @"
                                IF EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA='dbo' AND TABLE_NAME='EnvironmentSetup')
                                TRUNCATE TABLE dbo.EnvironmentSetup";

                SC_Trace.Write("Query: {0}", query);

                string hostServerDB = Global.sHostServerDbConnectionString;
                SC_Trace.Write("Using host server connection.");
                // Only the command is wrapped. A failure to open the connection propagates to
                // Configure, which traces it.
                using (var conn = new System.Data.SqlClient.SqlConnection(hostServerDB))
                {
                    conn.Open();

                    var command = conn.CreateCommand();
                    command.Connection = conn;

                    try
                    {
                        command.CommandText = query;
                        command.ExecuteNonQuery();
                        SC_Trace.Write("Done.");

                    }
                    catch (Exception ex)
                    {
                        SC_Trace.Write("Unable to truncate table: exception: {0}", ex);
                    }
                    finally
                    {
                        command.Dispose();
                        conn.Close();
                    }
                }
            }
            else
            {
                SC_Trace.Write("Server component not selected, skipping truncate.");
            }

            SC_Trace.WriteUnindent("End Truncate old EnvironmentSetup");
        }

        /// <summary>
        /// Unconfigures run only when the smart unconfigure list has entries.
        /// </summary>
        private void UnconfigureComponents()
        {
            if (Global.aSmartUnconfigure.Count > 0)
            {
                UnInstall.RunUnconfigures();
            }
        }

        /// <summary>
        /// When [USESQLENCRYPTION] is true, each name in SC_Product.EncryptedVariables is written
        /// to the Configuration table encrypted with the SCSSOKey symmetric key. An existing row is
        /// updated, otherwise a row is inserted.
        /// </summary>
        private void UpdateDbWithEncryptedVariables()
        {
            
            SC_Trace.Write("Do server side encryption");
            //Insert variavles used by the web.config into [Configuration] table and use SQL level encryption
            if (Config.GetBoolVariable("[USESQLENCRYPTION]"))
            {
                foreach (string variable in SC_Product.EncryptedVariables)
                {
                    SC_Trace.Write("Encrypt: {0}", variable);
                    // A missing variable is stored as an empty string.
                    string variableValue = Config.GetVariable(variable) ?? string.Empty;
                    // Single quotes are doubled before formatting. Example: the value a'b becomes
                    // a''b inside the N'...' literal.
                    DBQuery.RunQuery(string.Format("OPEN SYMMETRIC KEY [SCSSOKey] DECRYPTION BY CERTIFICATE [SCHostServerCert]; "
                                                        + "IF EXISTS(SELECT * from Configuration where [VariableToken]='{0}') "
                                                        + "BEGIN "
                                                            + "UPDATE [Configuration] SET [Encrypted]=1, [VariableValue] = EncryptByKey(Key_GUID(N'SCSSOKey'), N'{1}') WHERE [VariableToken] = '{0}' "
                                                        + "END "
                                                        + "ELSE "
                                                        + "BEGIN "
                                                            + "INSERT INTO [Configuration]([VariableToken], [VariableValue], [Encrypted])"
                                                                + "VALUES ('{0}',EncryptByKey(Key_GUID(N'SCSSOKey'), N'{1}'), 1) "
                                                        + "END "
                                                        + "CLOSE SYMMETRIC KEY SCSSOKey;"
                                           , variable.Replace("'", "''"), variableValue.Replace("'", "''")),
                                                  Config.GetVariable("[HOSTSERVERCONNECTIONSTRING]"), true);
                }
            }
            else
            {
                SC_Trace.Write("No need for server side encryption");
                
            }
            SC_Trace.Write("Server side encryption done");
        }

        /// <summary>
        /// Sets the supportedRuntime version in the host server config to v4.0.30319 and saves it
        /// to the Host Server\Bin path. A missing startup element throws, and only a failure
        /// message is traced.
        /// </summary>
        private void UpdateNetVersion()
        {


            SC_Trace.Write("Using file: {0}", DefaultFolderPaths.GetHostServerConfig(Global.ProductConfig.InstallDir));

            try
            {
                // HostServer location
                SC_Trace.Write("Using file: {0}", DefaultFolderPaths.GetHostServerConfig(Global.ProductConfig.InstallDir));
                string hostServerConfigFile = Path.Combine(Global.ProductConfig.InstallDir, @"Host Server\Bin\K2HostServer.exe.config");
                XmlDocument doc = DefaultFolderPaths.GetHostServerConfigXml(Global.ProductConfig.InstallDir);
                // The document-wide search uses the first supportedRuntime element under any
                // startup element.
                XmlAttribute netVersionAttr = doc.SelectSingleNode("//startup/supportedRuntime").Attributes["version"];
                if (netVersionAttr != null)
                {
                    SC_Trace.Write("Updating K2HostServer .Net version to v4.0.30319 ");
                    netVersionAttr.Value = "v4.0.30319";
                    doc.Save(hostServerConfigFile);
                }
            }
            catch (Exception)
            {
                SC_Trace.Write("Failed to update version value in {0} ", DefaultFolderPaths.GetHostServerConfig(Global.ProductConfig.InstallDir));
            }
        }

        /// <summary>
        /// When ConfigurationManager.config exists in [CONFIGURATIONFOLDER], it sets the server
        /// names and ports, the runtime URL and the smartforms wizard and toolbox entries, each
        /// with a separate UpdateConfig call. Server settings are written only when CLIENT_SF is
        /// selected and installed.
        /// </summary>
        private void UpdateSmartFormsConfigurationManager(ConfigFunctions uc)
        {
            SC_Trace.WriteIndent("Start UpdateSmartFormsConfigurationManager");
            string cmConfig = Path.Combine(Config.GetVariable("[CONFIGURATIONFOLDER]"), "ConfigurationManager.config");

            if (File.Exists(cmConfig))
            {
                // The runtime URL is [K2SFSITEURL] followed by "/Runtime/Page.aspx", so the site
                // URL must not end with a slash.
                if (Global.ProductConfig.GetComponent("CLIENT_SF").ComponentSelected && Global.ProductConfig.GetComponent("CLIENT_SF").ComponentInstalled)
                {
                    uc.UpdateConfig(cmConfig, "appSettings\\add[@key='SmartObjectServerName']", "value", Config.GetVariable("[HOSTSERVERNAME]"), string.Empty,
                                    string.Empty, new[] { "512" }, true);
                    uc.UpdateConfig(cmConfig, "appSettings\\add[@key='SmartObjectServerPort']", "value", Config.GetVariable("[HOSTSERVERPORT]"), string.Empty,
                                    string.Empty, new[] { "512" }, true);
                    uc.UpdateConfig(cmConfig, "appSettings\\add[@key='SmartAppsServerName']", "value", Config.GetVariable("[HOSTSERVERNAME]"), string.Empty,
                                    string.Empty, new[] { "512" }, true);
                    uc.UpdateConfig(cmConfig, "appSettings\\add[@key='SmartAppsServerPort']", "value", Config.GetVariable("[HOSTSERVERPORT]"), string.Empty,
                                    string.Empty, new[] { "512" }, true);
                    uc.UpdateConfig(cmConfig, "appSettings\\add[@key='SmartFormsRuntimeURL']", "value",
                                    Config.GetVariable("[K2SFSITEURL]") + "/Runtime/Page.aspx", string.Empty, string.Empty, new[] { "512" }, true);
                }
                // The wizard and toolbox entries are written whether or not CLIENT_SF is present.
                uc.UpdateConfig(cmConfig, "propertyWizards\\propertyWizard[@text='SmartForms Integration']", "description", "", string.Empty, string.Empty, new[] { "512" }, true);
                uc.UpdateConfig(cmConfig, "propertyWizards\\propertyWizard[@text='SmartForms Integration']", "makeAvailableOffline", "false", string.Empty,
                                string.Empty, new[] { "512" }, true);
                uc.UpdateConfig(cmConfig, "propertyWizards\\propertyWizard[@text='SmartForms Integration']", "minVersionRequired", "4.0.0.0", string.Empty, string.Empty, new[] { "512" }, true);
                uc.UpdateConfig(cmConfig, "propertyWizards\\propertyWizard[@text='SmartForms Integration']", "type",
                                "SourceCode.Workflow.Wizards.Forms.ProcessPropertyWizard", string.Empty, string.Empty, new[] { "512" }, true);
                uc.UpdateConfig(cmConfig, "propertyWizards\\propertyWizard[@text='SmartForms Integration']", "assembly",
                                "SourceCode.Workflow.Wizards.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", string.Empty,
                                string.Empty, new[] { "512" }, true);
                uc.UpdateConfig(cmConfig, "propertyWizards\\propertyWizard[@text='SmartForms Integration']", "name", "Forms Process Property Wizard",
                                string.Empty, string.Empty, new[] { "512" }, true);
                uc.UpdateConfig(cmConfig, "propertyWizards\\propertyWizard[@text='SmartForms Client Event']", "description", "", string.Empty, string.Empty, new[] { "512" }, true);
                uc.UpdateConfig(cmConfig, "propertyWizards\\propertyWizard[@text='SmartForms Client Event']", "makeAvailableOffline", "false",
                                string.Empty, string.Empty, new[] { "512" }, true);
                uc.UpdateConfig(cmConfig, "propertyWizards\\propertyWizard[@text='SmartForms Client Event']", "minVersionRequired", "4.0.0.0", string.Empty,
                                string.Empty, new[] { "512" }, true);
                uc.UpdateConfig(cmConfig, "propertyWizards\\propertyWizard[@text='SmartForms Client Event']", "type",
                                "SourceCode.Workflow.Wizards.Forms.ClientEventPropertyWizard", string.Empty, string.Empty, new[] { "512" }, true);
                uc.UpdateConfig(cmConfig, "propertyWizards\\propertyWizard[@text='SmartForms Client Event']", "assembly",
                                "SourceCode.Workflow.Wizards.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", string.Empty,
                                string.Empty, new[] { "512" }, true);
                uc.UpdateConfig(cmConfig, "propertyWizards\\propertyWizard[@text='SmartForms Client Event']", "name",
                                "Forms Client Event Property Wizard", string.Empty, string.Empty, new[] { "512" }, true);
                uc.UpdateConfig(cmConfig,
                                "toolboxCategories\\toolboxCategory[@default='Default Process Wizard']\\toolboxItems\\add[@name='Forms Process Wizard']", "name",
                                "Forms Process Wizard", string.Empty, string.Empty, new[] { "512" }, true);
                uc.UpdateConfig(cmConfig,
                                "toolboxCategories\\toolboxCategory[@default='Default Server Event Wizard']\\toolboxItems\\add[@name='Forms Client Event Wizard']", "name",
                                "Forms Client Event Wizard", string.Empty, string.Empty, new[] { "512" }, true);
                uc.UpdateConfig(cmConfig, "wizards\\wizard[@text='SmartForms Client Event']", "description",
                                "Run the SmartForms Client Event Wizard. The wizard will assist you to integrate your process with SmartForms.", string.Empty, string.Empty, new[] { "512" }, true);
                uc.UpdateConfig(cmConfig, "wizards\\wizard[@text='SmartForms Client Event']", "showInToolbox", "true", string.Empty, string.Empty, new[] { "512" }, true);
                uc.UpdateConfig(cmConfig, "wizards\\wizard[@text='SmartForms Client Event']", "makeAvailableOffline", "false", string.Empty, string.Empty, new[] { "512" }, true);
                uc.UpdateConfig(cmConfig, "wizards\\wizard[@text='SmartForms Client Event']", "minVersionRequired", "4.0.0.0", string.Empty, string.Empty, new[] { "512" }, true);
                uc.UpdateConfig(cmConfig, "wizards\\wizard[@text='SmartForms Client Event']", "type",
                                "SourceCode.Workflow.Wizards.Forms.ClientEventWizard", string.Empty, string.Empty, new[] { "512" }, true);
                uc.UpdateConfig(cmConfig, "wizards\\wizard[@text='SmartForms Client Event']", "assembly",
                                "SourceCode.Workflow.Wizards.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", string.Empty,
                                string.Empty, new[] { "512" }, true);
                uc.UpdateConfig(cmConfig, "wizards\\wizard[@text='SmartForms Client Event']", "name", "Forms Client Event Wizard", string.Empty, string.Empty, new[] { "512" }, true);
                uc.UpdateConfig(cmConfig, "wizards\\wizard[@text='SmartForms Client Event']\\propertyWizards\\add[@name='Event General Property Wizard']",
                                "name", "Event General Property Wizard", string.Empty, string.Empty, new[] { "512" }, true);
                uc.UpdateConfig(cmConfig, "wizards\\wizard[@text='SmartForms Client Event']\\propertyWizards\\add[@name='Forms Client Event Property Wizard']",
                                "name", "Forms Client Event Property Wizard", string.Empty, string.Empty, new[] { "512" }, true);
                uc.UpdateConfig(cmConfig,
                                "wizards\\wizard[@text='SmartForms Client Event']\\propertyWizards\\add[@name='Event Actions and Outcome Property Wizard']",
                                "name", "Event Actions and Outcome Property Wizard", string.Empty, string.Empty, new[] { "512" }, true);
                uc.UpdateConfig(cmConfig, "wizards\\wizard[@text='SmartForms Client Event']\\propertyWizards\\add[@name='Event Escalations']", "name",
                                "Event Escalations", string.Empty, string.Empty, new[] { "512" }, true);
                uc.UpdateConfig(cmConfig, "wizards\\wizard[@text='SmartForms Client Event']\\propertyWizards\\add[@name='Exception Rule']", "name",
                                "Exception Rule",
                                string.Empty, string.Empty, new[] { "512" }, true);
                uc.UpdateConfig(cmConfig, "wizards\\wizard[@text='SmartForms Client Event']\\settings\\add[@key='MouseGestures']", "value", "Z", string.Empty, string.Empty, new[] { "512" }, true);

                uc.UpdateConfig(cmConfig, "wizards\\wizard[@text='SmartForms Integration']", "description",
                                "Run the SmartForms Integration wizard. The wizard will assist you to integrate your process with SmartForms.", string.Empty, string.Empty, new[] { "512" }, true);
                uc.UpdateConfig(cmConfig, "wizards\\wizard[@text='SmartForms Integration']", "showInToolbox", "true", string.Empty,
                                string.Empty, new[] { "512" }, true);
                uc.UpdateConfig(cmConfig, "wizards\\wizard[@text='SmartForms Integration']", "makeAvailableOffline", "false", string.Empty, string.Empty, new[] { "512" }, true);
                uc.UpdateConfig(cmConfig, "wizards\\wizard[@text='SmartForms Integration']", "minVersionRequired", "4.0.0.0", string.Empty, string.Empty, new[] { "512" }, true);
                uc.UpdateConfig(cmConfig, "wizards\\wizard[@text='SmartForms Integration']", "type",
                                "SourceCode.Workflow.Wizards.Forms.ProcessWizard", string.Empty, string.Empty, new[] { "512" }, true);
                uc.UpdateConfig(cmConfig, "wizards\\wizard[@text='SmartForms Integration']", "assembly",
                                "SourceCode.Workflow.Wizards.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", string.Empty,
                                string.Empty, new[] { "512" }, true);
                uc.UpdateConfig(cmConfig, "wizards\\wizard[@text='SmartForms Integration']", "name", "Forms Process Wizard", string.Empty, string.Empty, new[] { "512" }, true);
                uc.UpdateConfig(cmConfig,
                                "wizards\\wizard[@text='SmartForms Integration']\\propertyWizards\\add[@name='Forms Process Property Wizard']", "name",
                                "Forms Process Property Wizard", string.Empty, string.Empty, new[] { "512" }, true);
                uc.UpdateConfig(cmConfig, "wizards\\wizard[@text='SmartForms Integration']\\propertyWizards\\add[@name='Exception Rule']", "name",
                                "Exception Rule", string.Empty, string.Empty, new[] { "512" }, true);
            }
            else
            {
                SC_Trace.Write("Configurationmanager.config file not found: {0}", cmConfig);
            }
            SC_Trace.WriteUnindent("End UpdateSmartFormsConfigurationManager");
        }
    }
}
