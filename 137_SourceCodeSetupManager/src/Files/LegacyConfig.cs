/*
 * Carries configuration across a package install or upgrade by saving selected XML nodes and
 * connection strings from the existing config files beforehand and writing them back afterwards.
 * BeforeConfig runs first: it prepares the database and component lists and repairs licence
 * variables. It then captures Host Server connection strings into
 * Global.PreservedConnectionstrings and claims-related web.config nodes into Global dictionaries,
 * optionally uninstalls, and sets the Instances.Flags entries. AfterConfig runs after the packages
 * are installed and puts the saved MelneLin configSections and runtime claims nodes back into the
 * new files. Preserved nodes travel as a dictionary keyed by 'xpath|option' strings, which
 * PreserveConfigNodes builds and RestoreConfigNodes parses.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml;
using SourceCode.Install;
using SourceCode.Configuration.Checklist;
using SourceCode.Install.Common;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.Runtime;
using SourceCode.Install.Licensing;
using SourceCode.Install.Logging;
using SourceCode.Install.Web;
using SourceCode.Install.Windows;
using SourceCode.Configuration.Checklist.Controller;

namespace SourceCode.SetupManager.Files
{
    /// <summary>
    /// Holds no fields of its own; the data passed from the before-install steps to the
    /// after-install steps lives in Global, Instances and ComponentManager.
    /// </summary>
    internal static class LegacyConfig
    {

        /// <summary>
        /// Writes each preserved node back into configFile according to its key. The part before
        /// '|' is the XPath, relative to the document element, where the node lived; the optional
        /// part after it says where to put it: 'First', 'After:&lt;xpath&gt;', or empty for in
        /// place. All keys are applied to one in-memory document that is saved once at the end, so
        /// an exception on any key discards every change and leaves the file as it was.
        /// </summary>
        public static void RestoreConfigNodes(string configFile, Dictionary<string, XmlNode> preservedNodes)
        {
            Log.WriteIndent("Start restore claims configs");

            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(configFile);

                foreach (KeyValuePair<string, XmlNode> xmlnode in preservedNodes)
                {

                    Log.Write("Restore section: {0}", xmlnode.Key);

                    // A null value means PreserveConfigNodes found nothing at that XPath in the
                    // old file, so there is nothing to put back.
                    if (xmlnode.Value == null)
                    {
                        Log.Write("No nodes found to restore, skipping section");
                        continue;
                    }
                    // Example: "location[@path='FederationMetadata']|After:connectionStrings"
                    // gives xpath "location[@path='FederationMetadata']" and nodeOptions
                    // "After:connectionStrings". A key without '|' gives an empty nodeOptions,
                    // which later falls to the default case.
                    var parts = xmlnode.Key.Split('|');

                    // Get the xpath
                    string xpath = parts[0];
                    string nodeOptions = parts.Length > 1 ? parts[1] : string.Empty;

                    // Check if the xpath selects a node
                    XmlNode xpathNode = doc.DocumentElement.SelectSingleNode(xpath);

                    bool nodeCreated = false;
                    // When the target is missing from the new file, its ancestors are created one
                    // path step at a time so the node has somewhere to go.
                    if (xpathNode == null)
                    {
                        // Example: 'system.webServer/modules/add[@name=...]' splits into three
                        // steps. A single step such as 'microsoft.identityModel' skips the walk
                        // and falls back to the document element below.
                        string[] xpathParts = xpath.Split('/');

                        // Check if it's not the root element thats missing
                        if (xpathParts.Length > 1)
                        {
                            // Get the first node on the xpath
                            XmlNode currentNode = doc.DocumentElement;

                            // Plain steps are found or created as empty elements and descended
                            // into. The first step with a predicate is never created from its
                            // text; instead the preserved node itself is appended to the current
                            // node and the remaining steps are ignored. If no step has a
                            // predicate, the whole chain is created empty and nodeCreated stays
                            // false, so the code below treats the new empty element as the
                            // existing target.
                            foreach (var part in xpathParts)
                            {
                                // If we have an attribute in the xpath
                                if (part.Contains("["))
                                {
                                    // ImportNode with deep=true copies the preserved node, which
                                    // belongs to the document it was read from, into this
                                    // document. A node owned by another XmlDocument cannot be
                                    // appended directly.
                                    currentNode.AppendChild(doc.ImportNode(xmlnode.Value, true));
                                    nodeCreated = true;
                                    Log.Write("Restored: {0}", xmlnode.Key);
                                    break;
                                }

                                // Does the node exist, if not create it
                                XmlNode newNode = currentNode.SelectSingleNode(part);
                                if (newNode == null)
                                {

                                    newNode = doc.CreateElement(part);
                                    currentNode.AppendChild(newNode);
                                }

                                //set the current node to the new one
                                currentNode = newNode;
                            }
                        }
                    }

                    // Runs for keys whose target already existed, whose path was just created
                    // empty, or whose single-step path is still missing.
                    if (!nodeCreated)
                    {
                        // Re-selected because the walk above may have just created it. If it is
                        // still absent (a missing single-step path), the document element stands
                        // in as the target.
                        xpathNode = doc.DocumentElement.SelectSingleNode(xpath);
                        if (xpathNode == null)
                        {
                            xpathNode = doc.DocumentElement;
                        }

                        // nodeParts[0] is the placement, and nodeParts[1], used only by "After",
                        // is an XPath under the document element naming the sibling to insert
                        // behind. Example: "After:configSections" puts the node directly after the
                        // configSections element. An empty nodeOptions splits to a single empty
                        // string and takes the default case.
                        var nodeParts = nodeOptions.Split(':');
                        switch (nodeParts[0])
                        {
                            case "First":
                                // "First" always places the node before the document element's
                                // first child, replacing any node the XPath already selected.
                                XmlNode firstNode = doc.DocumentElement.ChildNodes[0];
                                doc.DocumentElement.InsertBefore(doc.ImportNode(xmlnode.Value, true), firstNode);
                                // This check keeps the document element itself from being removed
                                // when the target was never found.
                                if (xpathNode != doc.DocumentElement)
                                {
                                    xpathNode.ParentNode.RemoveChild(xpathNode);
                                }
                                break;
                            case "After":
                                // If nothing matches nodeParts[1], selectNode is null and
                                // XmlNode.InsertAfter puts the new node at the start of the
                                // document element's children.
                                XmlNode selectNode = doc.DocumentElement.SelectSingleNode(nodeParts[1]);
                                doc.DocumentElement.InsertAfter(doc.ImportNode(xmlnode.Value, true), selectNode);
                                if (xpathNode != doc.DocumentElement)
                                {
                                    xpathNode.ParentNode.RemoveChild(xpathNode);
                                }
                                break;
                            default:

                                // An XPath ending in an attribute step selects an XmlAttribute;
                                // only its text is copied, from the preserved attribute.
                                if (xpathNode is XmlAttribute)
                                {

                                    xpathNode.Value = xmlnode.Value.Value;
                                }
                                else
                                {

                                    // For a same-named element, the copy is added as the parent's
                                    // last child and the old element is removed, so the restored
                                    // node ends up at the end of its parent rather than in its old
                                    // position. Otherwise the target is treated as a container and
                                    // the copy becomes its last child.
                                    if (xpathNode.Name == xmlnode.Value.Name)
                                    {
                                        //if it's the same element we need to replace it
                                        xpathNode.ParentNode.AppendChild(doc.ImportNode(xmlnode.Value, true));
                                        xpathNode.ParentNode.RemoveChild(xpathNode);
                                    }
                                    else
                                    {
                                        xpathNode.AppendChild(doc.ImportNode(xmlnode.Value, true));
                                    }
                                }
                                break;
                        }

                        Log.Write("Restored: {0}", xmlnode.Key);
                    }
                }

                doc.Save(configFile);
            }
            catch (Exception ex)
            {
                Log.Write("Could not restore values: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// This configuration code batch should always run after the installation of the packages has
        /// occurred.
        /// </summary>
        public static void AfterConfig()
        {
            // Runs after package installation. It relies on BeforeConfig having run in the same
            // session, because the runtime claims nodes it restores come from
            // Global.RuntimeClaimsNodes, which BeforeConfig fills through BackupClaimsConfigs.
            Global.bConfigChekPass = false;
            //instance of a class and its fields are not cached
            //keep this here, since both custom and normal configure screen use this method
            Instances.RefreshFlags();

            UnInstall.ComponentUnconfigure();
            // Cleared only after ComponentUnconfigure, pairing with BeforeConfig setting it to
            // true.
            Instances.BusyConfiguring = false;

            RestoreMelneLinConfig();

            // This is the same condition under which BackupClaimsConfigs preserves the runtime
            // web.config (not a SKYSERVER install, WORKSPACE present), so the dictionary read here
            // is one that was filled.
            if (ComponentManager.ProductConfig.InstallType != SC_Product.INSTALLTYPE.SKYSERVER
                && ComponentManager.GetComponent("WORKSPACE").ComponentPresent)
            {
                RestoreConfigNodes(Path.Combine(ComponentManager.ProductConfig.InstallDir, "K2 smartforms Runtime\\web.config"), Global.RuntimeClaimsNodes);
            }
        }

        /// <summary>
        /// This configuration code batch should always run before the installation of the packages has
        /// occurred.
        /// 
        /// This is important because overwriting the binaries of Host Server, when Host Server is running
        /// will result in inconsistent state of Host Server. That being said, not all code in this batch
        /// must be executed before the installation of packages, but rather all code that needs to
        /// execute before the installation of packages should be executed in this batch.
        /// </summary>
        public static void BeforeConfig()
        {
            // Order matters here. Database and component lists load first, licence data is
            // repaired before it is read, and the connection strings and claims nodes are captured
            // from the old config files before folder cleanup and uninstall run.
            ComponentManager.ProductConfig.DataStructureType = ProductConfig.StructureType.K2;

            PrepareForConfig();
            Instances.BusyConfiguring = true;
            EnsureLicenseDataIntegrity();

            Global.sHostServerDbConnectionString
                = Config.GetVariable("[HOSTSERVERCONNECTIONSTRING]");

            PreserveConnectionStrings();
            BackupClaimsConfigs();

            // Folder cleanup is skipped on the Remove path; removal itself is driven separately by
            // Global.bRemove.
            if (Global.ScenarioHandler.ExecutionPath != ExecutionPaths.Remove)
            {
                Global_Setup.RunFolderCleanup(ComponentManager.ProductConfig.InstallDir);
            }
            if (Global.bRemove)
            {
                UnInstall.Uninstall();
            }
            SetInstanceVariablesAndFlags();
            Global.GetLicenseKey();
        }

        /// <summary>
        /// Publishes the product config and the current selections to Instances.Flags. Every flag
        /// follows one pattern: overwrite when the key exists, add otherwise. Repeated configure
        /// runs therefore replace earlier values instead of throwing on a duplicate Add.
        /// </summary>
        private static QueuedExecution SetInstanceVariablesAndFlags()
        {
            string hostServer = Config.GetVariable("[HOSTSERVERNAME]");
            string sqlServer = Config.GetVariable("[HOSTSERVERDBSQLSERVER]").Split('/')[0];

            Instances.SC_Product = ComponentManager.ProductConfig;

            #region Check Loopback
            // DISTRIBUTED goes both into the flags and, as "True" or "False", into the
            // [DISTRIBUTED] config variable.
            bool args = Global.bDistributed;
            if (Instances.Flags.ContainsKey("DISTRIBUTED"))
            {
                Instances.Flags["DISTRIBUTED"] = args;
            }
            else
            {
                Instances.Flags.Add("DISTRIBUTED", args);
            }

            Config.SetVariable("[DISTRIBUTED]", Global.bDistributed.ToString());

            if (Instances.Flags.ContainsKey("CONFIGURATION"))
            {
                Instances.Flags["CONFIGURATION"] = true;
            }
            else
            {
                Instances.Flags.Add("CONFIGURATION", true);
            }

            // CHECKLOOPBACK is true only when both the SERVER and WORKSPACE components are
            // installed.
            if (Instances.Flags.ContainsKey("CHECKLOOPBACK"))
            {
                Instances.Flags["CHECKLOOPBACK"] = ComponentManager.GetComponent("SERVER").ComponentInstalled
                    && ComponentManager.GetComponent("WORKSPACE").ComponentInstalled;
            }
            else
            {
                Instances.Flags.Add("CHECKLOOPBACK", ComponentManager.GetComponent("SERVER").ComponentInstalled
                    && ComponentManager.GetComponent("WORKSPACE").ComponentInstalled);
            }
            #endregion

            // Check whether the logged in user is a Windows user or a Client user
            bool isClientUser = Config.GetVariable("[PTA_OPTION]").Equals("ClientWindows");
            // string.Equals is an exact, case-sensitive comparison, so only the value
            // "ClientWindows" sets CLIENTWIN. The result is also written to [CLIENTWIN] as "True"
            // or "False".
            if (Instances.Flags.ContainsKey("CLIENTWIN"))
            {
                Instances.Flags["CLIENTWIN"] = isClientUser;
            }
            else
            {
                Instances.Flags.Add("CLIENTWIN", isClientUser);
            }

            Config.SetVariable("[CLIENTWIN]", isClientUser.ToString());

            // Check if the server should skip validation for smtp server for notification service
            if (Instances.Flags.ContainsKey("SMTP_VALIDATION_SKIP"))
            {
                // An SMTPTimeout of exactly 0 sets SMTP_VALIDATION_SKIP; any other value leaves it
                // false.
                Instances.Flags["SMTP_VALIDATION_SKIP"] = ComponentManager.ProductConfig.SMTPTimeout == 0;
            }
            else
            {
                Instances.Flags.Add("SMTP_VALIDATION_SKIP", ComponentManager.ProductConfig.SMTPTimeout == 0);
            }

            return new QueuedExecution();
        }

        /// <summary>
        /// When a upgrade from Belbera is done, the LicenseData is not set. We need to make sure it is set
        /// before any further action is performed as it is needed to generate the correct config files.
        /// </summary>
        private static void EnsureLicenseDataIntegrity()
        {
            //this to address belbera upgrade missing [LICENSEDATA] issue
            Log.Write("Check license data integrity, for belbera user license");
            // The Licensing object is built from Global.LicenseFolderPath on every call, but it is
            // used only when [LICENSEDATA] has to be filled.
            Licensing l = new Licensing(Global.LicenseFolderPath);
            // Fires only when both the password and user variables have values and [LICENSEDATA]
            // is empty, so an existing [LICENSEDATA] is never overwritten.
            if (!Config.VariableEmpty("[LICENSEPASS]") && !Config.VariableEmpty("[LICENSEUSER]") && Config.VariableEmpty("[LICENSEDATA]"))
            {
                //belbera license scenario
                Log.Write("belbera user license scenario found, setting [LICENSEDATA]");
                Config.SetVariable("[LICENSEDATA]", l.GetFixedKey(Config.GetVariable("[LICENSEPASS]")));
            }
        }

        private static void PrepareForConfig()
        {
            // The database list is read, then updated, then synchronised into Global; component
            // types are loaded last.
            Config.GetDbListEx();
            Config.UpdateDBlistEx();
            Global.syncDbs();

            Config.GetComponentTypes();
        }

        /// <summary>
        /// Replaces the configSections element of MelneLin.exe.config with the one held in
        /// Global.nPreserveMelneLin, placing it as the root's first child. When nothing was
        /// preserved, the file is still loaded, logged as restored and saved with no element
        /// changes. A missing or unreadable file ends in the catch.
        /// </summary>
        private static void RestoreMelneLinConfig()
        {
            Log.WriteIndent("Start restore MelneLin configs");
            try
            {
                string configFile = Path.Combine(ComponentManager.ProductConfig.InstallDir, "MelneLin\\MelneLin.exe.config");
                XmlDocument doc = new XmlDocument();
                doc.Load(configFile);

                Log.Write("Restore section: MelneLin.exe.config : configSection");

                // The node restored is the one preserved in Global.nPreserveMelneLin.
                XmlNode node = Global.nPreserveMelneLin;
                XmlNode root = doc.DocumentElement;

                //Remove the first child first
                XmlNode confignodes = doc.DocumentElement.SelectSingleNode("configSections");

                // Check if the node exists
                if (node != null)
                {
                    // The current configSections is removed before firstNode is read, so if it was
                    // the first child, the preserved copy lands before whatever followed it. The
                    // null-conditional steps let a file without configSections still receive the
                    // preserved one.
                    confignodes?.ParentNode?.RemoveChild(confignodes);
                    XmlNode firstNode = doc.DocumentElement.ChildNodes[0];
                    root.InsertBefore(doc.ImportNode(node, true), firstNode);
                }

                Log.Write("Restored: MelneLin.exe.config: ConfigSection");

                // Save the updated XML document.
                doc.Save(configFile);
            }
            catch (Exception ex)
            {
                Log.Write("Could not restore values: MelneLin.exe.config: ConfigSection: {0}", ex);
            }
        }

        /// <summary>
        /// Reads the connectionStrings section through System.Configuration rather than raw XML.
        /// Returns one dictionary per entry with the keys "name", "connectionString" and
        /// "providerName". Returns null on any failure, which lets the caller tell an unreadable
        /// file from one with no entries (an empty list).
        /// </summary>
        private static List<Dictionary<string, string>> GetCurrentConnectionStrings(string configFile)
        {
            List<Dictionary<string, string>> existingConnectionStrings = new List<Dictionary<string, string>>();
            Log.WriteIndent("Start");
            try
            {
                ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
                fileMap.ExeConfigFilename = configFile;

                System.Configuration.Configuration config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
                ConnectionStringsSection connections = config.GetSection("connectionStrings") as ConnectionStringsSection;

                // A file without a connectionStrings section gives null here; the exception is
                // caught and null is returned.
                foreach (ConnectionStringSettings connection in connections.ConnectionStrings)
                {
                    string name = connection.Name;
                    Dictionary<String, String> preserveItem = new Dictionary<string, string> { { "name", name }, { "connectionString", connection.ConnectionString }, { "providerName", connection.ProviderName } };
                    existingConnectionStrings.Add(preserveItem);
                    Log.Write($"Added: {name}");
                }
            }
            catch (Exception ex)
            {
                Log.Write($"Could not load any current connection strings: {ex}");
                Log.WriteIndent("End, current connection strings could not be read");
                return null;
            }

            Log.WriteIndent($"End, found {existingConnectionStrings.Count} current connection strings");


            return existingConnectionStrings;
        }

        /// <summary>
        /// Rebuilds the Host Server config's connectionStrings element from the entries currently
        /// in the file, substituting the preserved value for each name that was also preserved.
        /// Example: the file has A and B, and the preserved list has B' and C; the result holds A
        /// and B'. C is not added, because only names already in the file are kept. A null list
        /// fails at the Count log and ends in the catch.
        /// </summary>
        public static void RestorePreservedHostServerConfigConnectionStrings(List<Dictionary<string, string>> preservedConnectionstrings)
        {
            Log.WriteIndent("Start RestorePreservedConnectionStrings");
            try
            {
                Log.Write("Found {0} strings to restore", preservedConnectionstrings.Count);
                string configFile = DefaultFolderPaths.GetHostServerConfig(ComponentManager.ProductConfig.InstallDir);
                // When the installed product's directory yields no path, the default install
                // directory is tried instead.
                if (string.IsNullOrEmpty(configFile))
                {
                    configFile = DefaultFolderPaths.GetHostServerConfig(DefaultFolderPaths.InstallDir);
                }

                List<Dictionary<string, string>> existingConnectionStrings = GetCurrentConnectionStrings(configFile);


                // With nothing preserved, or when the current ones cannot be read, the file is
                // left untouched.
                if (preservedConnectionstrings.Count > 0 && existingConnectionStrings != null)
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(configFile);
                    // '//connectionStrings' takes the first such element anywhere in the document.
                    XmlNode connectionstringnodes = doc.SelectSingleNode("//connectionStrings");
                    if (connectionstringnodes != null)
                    {
                        // The old element is dropped and an empty one appended. The section
                        // therefore moves to the end of its parent, and its attributes and any
                        // children other than the rebuilt add entries are lost.
                        XmlNode parent = connectionstringnodes.ParentNode;
                        parent.RemoveChild(connectionstringnodes);
                        connectionstringnodes = doc.CreateElement("connectionStrings");
                        parent.AppendChild(connectionstringnodes);


                        Log.Write("Consolidate existing and preserved connections");
                        //build up the list of connection strings to restore

                        List<Dictionary<string, string>> toRestore = new List<Dictionary<string, string>>();

                        foreach (var existingConnectionString in existingConnectionStrings)
                        {
                            string name = existingConnectionString["name"];
                            Log.Write($"Checking connection: {name}");
                            // Names are matched here with ==, which is case-sensitive, while the
                            // lookup below ignores case.
                            Dictionary<String, String> preserved = preservedConnectionstrings.FirstOrDefault(item => item["name"] == name);
                            if (preserved != null)
                            {
                                Log.Write($"Use preserved value");
                                toRestore.Add(preserved);
                            }
                            else
                            {
                                Log.Write($"Use existing value");
                                toRestore.Add(existingConnectionString);
                            }
                        }

                        foreach (var preserveItem in toRestore)
                        {
                            Log.Write("Restore string: {0}", preserveItem["name"]);

                            XmlNode existingNode = null;
                            // connectionstringnodes was just recreated empty, so a match only
                            // occurs when an earlier toRestore entry has the same name ignoring
                            // case. In that case only its connectionString is overwritten, and its
                            // providerName stays.
                            foreach (XmlNode node in connectionstringnodes.SelectNodes("add"))
                            {
                                if (node.Attributes["name"].Value.Equals(preserveItem["name"], StringComparison.OrdinalIgnoreCase))
                                {
                                    existingNode = node;
                                    break;
                                }
                            }
                            if (existingNode != null)
                            {
                                Log.Write($"Found existing value, updating..");
                                existingNode.Attributes["connectionString"].Value = preserveItem["connectionString"];
                            }
                            else
                            {
                                Log.Write($"Did not find existing value, creating..");
                                XmlElement newElement = doc.CreateElement("add");
                                // A null value becomes an empty attribute rather than being left
                                // out.
                                newElement.SetAttribute("name", preserveItem["name"] ?? string.Empty);
                                newElement.SetAttribute("connectionString", preserveItem["connectionString"] ?? string.Empty);
                                newElement.SetAttribute("providerName", preserveItem["providerName"] ?? string.Empty);
                                existingNode = newElement;
                                connectionstringnodes.AppendChild(existingNode);
                            }
                        }
                    }
                    else
                    {
                        Log.Write("Unable to restore conneciton srings, ConnectionStrings node not found!");
                    }
                    // Saved even when no connectionStrings element was found, in which case the
                    // document is written back with no changes.
                    doc.Save(configFile);
                }
                else
                {
                    Log.Write($"No connection strings to restore.");
                }


            }
            catch (Exception ex)
            {
                Log.Write("Excption trying to restore connection string: {0}", ex.ToString());
            }
            Log.WriteUnindent("End RestorePreservedConnectionStrings");
        }

        /// <summary>
        /// Loads configName once. For each entry, it stores the node selected by the part before
        /// '|' under the full entry string, so the placement option survives for
        /// RestoreConfigNodes. A path with no match stores null. The dictionary is created before
        /// the try, so after a load failure or a duplicate entry (Add throws), the caller gets
        /// whatever was collected up to that point.
        /// </summary>
        public static void PreserveConfigNodes(List<string> xpaths, string configName, out Dictionary<string, XmlNode> preservedNodes)
        {
            preservedNodes = new Dictionary<string, XmlNode>();
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(configName);

                foreach (string xpath in xpaths)
                {
                    // Selecting the desired nodes from the config file.
                    XmlNode node = doc.DocumentElement.SelectSingleNode(xpath.Split('|')[0]);
                    preservedNodes.Add(xpath, node);

                    Log.Write("Preserved: {0}", xpath);
                }
            }
            catch (Exception ex)
            {
                Log.Write("Could not preserve for file:{0}, exception: {1}", configName, ex.ToString());
            }
        }

        /// <summary>
        /// Backup Solsatix auth configs values before resetting
        /// </summary>
        public static void BackupClaimsConfigs()
        {
            // Entries use the key format RestoreConfigNodes parses. For example,
            // "configSections|First" is restored as the root's first child and
            // "system.identityModel|After:configSections" right after configSections, while
            // entries without '|' are put back in place.
            if (ComponentManager.ProductConfig.InstallType != SourceCode.Install.Common.SC_Product.INSTALLTYPE.SKYSERVER)
            {
                List<string> xpaths = new List<string>()
                {
                    "configSections|First",
                    "appSettings/add[@key='FederationMetadataLocation']",
                    "location[@path='FederationMetadata']|After:connectionStrings",
                    "system.webServer/modules/add[@name='WSFederationAuthenticationModule']",
                    "system.webServer/modules/add[@name='SessionAuthenticationModule']",
                    "system.web/httpModules/add[@name='WSFederationAuthenticationModule']",
                    "system.web/httpModules/add[@name='SessionAuthenticationModule']",
                    "microsoft.identityModel",
                    "system.identityModel.services|After:configSections",
                    "system.identityModel|After:configSections"
                };

                if (ComponentManager.GetComponent("WORKSPACE").ComponentPresent)
                {
                    string designerConfig = Path.Combine(ComponentManager.ProductConfig.InstallDir, "K2 smartforms Designer\\web.config");
                    string webDesignerConfig = Path.Combine(ComponentManager.ProductConfig.InstallDir, "K2 smartforms Designer\\Workflow\\web.config");
                    // The same list is applied to three web.config files, each stored in its own
                    // Global dictionary; AfterConfig restores only from Global.RuntimeClaimsNodes.
                    PreserveConfigNodes(xpaths, designerConfig, out Global.DesignerClaimsNodes);
                    PreserveConfigNodes(xpaths, webDesignerConfig, out Global.WebDesignerClaimsNodes);

                    string strNativeConfigPath = Path.Combine(ComponentManager.ProductConfig.InstallDir, "K2 smartforms Runtime\\web.config");
                    PreserveConfigNodes(xpaths, strNativeConfigPath, out Global.RuntimeClaimsNodes);
                }
            }
        }

        /// <summary>
        /// Preserves the existing connection strings in case of an upgrade
        /// </summary>
        public static void PreserveConnectionStrings()
        {
            // BeforeConfig calls this before folder cleanup and uninstall, so the values are read
            // from the existing installation.
            Global.PreservedConnectionstrings = new List<Dictionary<string, string>>();
            Global.PreservedConnectionstrings = Global.GetHostServerConfigConnectionStringsToPreserve();
        }
    }
}
