/*
 * Prepares and restores state around a product install, upgrade or repair run by a setup manager.
 * On construction it assigns a setup state to each selected component and counts how many of them
 * add to the overall progress total. Preserve methods copy user-edited data aside before new files
 * are laid down: the mail template and workspace Web.config as .Bak files, service baseAddresses
 * and config sections as in-memory XML nodes, and toolbox registry values as strings. Restore
 * methods write that data back afterwards. The Preserve/Restore pairs share
 * K2ServicesPreservedNodes and vsToolboxValues, so each Preserve call must run before its Restore
 * counterpart. install() gathers the selected components, hands them to its overload, then backs
 * up the desktop icon.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.DirectoryServices.ActiveDirectory;
using System.Threading;
using System.Configuration;
using System.ServiceProcess;
using System.Runtime.InteropServices;

using SourceCode.Configuration.Checklist;
using SourceCode.Configuration.Authoring;
using SourceCode.Install.Common;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.IO;
using SourceCode.Install.SQL;
using SourceCode.Install.Packages;
using SourceCode.Install.Logging;
using SourceCode.Install.VariableStore;
using SourceCode.Install.Licensing;
using SourceCode.Install.DatabaseUpgrade;
using SourceCode.Install.Windows;

using Microsoft.Web.Administration;
using Microsoft.Win32;

using SourceCode.Install;

using System.Web.Services;
using System.DirectoryServices.AccountManagement;
using SCB = SourceCode.Install.Common.SourceCodeBootstrap;
using Newtonsoft.Json;

namespace SourceCode.SetupManager
{
    internal partial class Install
    {
        /// <summary>
        /// Windows shell call that writes a special folder path into the StringBuilder; MAX_PATH
        /// and CSIDL_COMMON_DESKTOPDIRECTORY below are the buffer size and folder id it takes.
        /// </summary>
        [DllImport("shfolder.dll", CharSet = CharSet.Auto)]
        private static extern int SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken, int dwFlags, System.Text.StringBuilder lpszPath);

        /// <summary>
        /// Timer that fakes smooth progress while a long step runs; its Tick handler runs on the UI
        /// thread because this is a Windows Forms timer.
        /// </summary>
        private readonly System.Windows.Forms.Timer _progTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Tick count since StartProgTimer, reported against a fixed maximum of 300.
        /// </summary>
        private int _timerCount = 0;
        private const int MAX_PATH = 260;
        /// <summary>
        /// Shell folder id for the desktop folder shared by all users.
        /// </summary>
        private const int CSIDL_COMMON_DESKTOPDIRECTORY = 0x0019;
        /// <summary>
        /// iTotalProgress is built up in DetermineSetupStates: one unit per component that counts
        /// toward the overall progress bar.
        /// </summary>
        private int iInstallingItem = 0, iTotalProgress = 0;
        private const int UPDATE_TIMEOUT = 4800;
        private MsiAccess Msi;
        /// <summary>
        /// Maps a service name to its baseAddresses node from the old K2Services Web.config, filled
        /// by PreserveK2ServicesCustomEntries and read by RestoreK2ServicesCustomEntries.
        /// </summary>
        private readonly Dictionary<string, XmlNode> K2ServicesPreservedNodes = new Dictionary<string, XmlNode>();
        /// <summary>
        /// One toolbox value per IDE version, indexed in the order VS2005, VS2008, VS2010, VS2012,
        /// VS2013. Each slot starts as "0", so a version that is skipped during preserve still has
        /// a non-empty value at restore.
        /// </summary>
        private readonly string[] vsToolboxValues = new string[] { "0", "0", "0", "0", "0" };

        private ExecutionPaths _execPath;
        public RunningProcsDelegate RunningProcsDelegate;
        private string sOldInstallPath = String.Empty;

        /// <summary>
        /// Global.ProductConfig and the Global_Setup flags (bRemove, bAlowUpdate, bRepair) must
        /// already be set, because the constructor reads them at once to compute states and the
        /// progress total.
        /// </summary>
        public Install(ExecutionPaths executionPath)
        {
            _execPath = executionPath;
            DetermineSetupStates();
        }

        /// <summary>
        /// At 250 ms per tick the reported count reaches the 300 maximum after 75 seconds. A step
        /// that takes longer keeps counting past 300 until StopProgTimer is called.
        /// </summary>
        private void StartProgTimer()
        {
            _progTimer.Interval = 250;
            _progTimer.Tick += ProgTimerTick;
            _progTimer.Start();
            // The count is reset after Start, but the first Tick can only arrive 250 ms later, so
            // the reset always happens before any tick is reported.
            _timerCount = 0;
        }

        private void StopProgTimer()
        {
            // Reporting 300 of 300 jumps the component bar to full, however many ticks actually
            // happened.
            _progTimer.Stop();

            UpdateComponentProgressEvent(300, 300, 1);
        }

        /// <summary>
        /// Event for Timer expiring
        /// </summary>
        private void ProgTimerTick(Object sender, EventArgs e)
        {
            // Each tick adds one step, for example tick 120 reports 120 of 300, or 40 %.
            _timerCount++;
            UpdateComponentProgressEvent(_timerCount, 300, 1);
        }

        /// <summary>
        /// Assigns a SetupState to every selected component and adds to iTotalProgress. The
        /// branches are checked in order, and the first two end the iteration with continue.
        /// </summary>
        private void DetermineSetupStates()
        {
            foreach (SourceCode.Install.Common.SC_Component component in Global.ProductConfig.GetSelectedComponents())
            {
                // In a Central install the CORE component gets the Deailed state and adds nothing
                // to the progress total.
                if (Global.ProductConfig.InstallType == SC_Product.INSTALLTYPE.Central && component.ComponentType.Equals("CORE"))
                {
                    component.SetupState = SourceCode.Install.Common.SetupStates.Deailed;
                    continue;
                }

                // An installed component is marked UpToDate when removing, or when neither update
                // nor repair is requested. It counts one progress unit even though no MSI check is
                // made.
                if (component.ComponentInstalled && (Global.bRemove || (!Global_Setup.bAlowUpdate && !Global_Setup.bRepair)))
                {
                    component.SetupState = SourceCode.Install.Common.SetupStates.UpToDate;
                    iTotalProgress += 1;
                    continue;
                }

                // Only one branch can apply. A component that is not installed while bAlowUpdate
                // is true matches none of them and keeps whatever SetupState it already had.
                if (!component.ComponentInstalled && !Global_Setup.bAlowUpdate)
                    component.SetupState = SourceCode.Install.Common.SetupStates.UnInstaller;
                else if (component.ComponentInstalled && Global_Setup.bAlowUpdate)
                    component.SetupState = SourceCode.Install.Common.SetupStates.Update;
                else if (component.ComponentInstalled && Global_Setup.bRepair)
                    component.SetupState = SourceCode.Install.Common.SetupStates.Deailed;

                // Counts the component when its MSI file is present in the current directory, or
                // when it is an installed component being repaired. Example: installed,
                // bAlowUpdate true, MSI present gives Update and +1; MSI missing gives Update and
                // +0.
                if (File.Exists(Path.Combine(Environment.CurrentDirectory, component.Msi)) || (Global_Setup.bRepair && component.ComponentInstalled))
                    iTotalProgress += 1;
            }
        }

        /// <summary>
        /// Copies the host server mail template next to itself with a .Bak suffix, so
        /// RestoreMailTemplate can decide after the install whether the user's copy should come
        /// back.
        /// </summary>
        private void PreserveMailTemplate()
        {
            string sMailTemplateOldPath = Path.Combine(Global_Setup.sPath, @"Host Server\Bin\SourceCode.EventBus.ClientRecorder.DLL.mailTemplate");
            string sMailTemplateNewPath = Path.Combine(Global_Setup.sPath, @"Host Server\Bin\SourceCode.EventBus.ClientRecorder.DLL.mailTemplate.Bak");

            if (File.Exists(sMailTemplateOldPath))
            {
                // File.Copy without an overwrite flag throws when the target exists, so a stale
                // .Bak from an earlier run is removed first.
                if (File.Exists(sMailTemplateNewPath))
                    File.Delete(sMailTemplateNewPath);
                File.Copy(sMailTemplateOldPath, sMailTemplateNewPath);
                SourceCodeLog.LogMsg(ToString(), sMailTemplateOldPath + " backed up to : " + sMailTemplateNewPath);
            }
            else
                SourceCodeLog.LogMsg(ToString(), sMailTemplateOldPath + " not found ");
        }

        /// <summary>
        /// Compares the .Bak copy's hash with the known hashes of shipped versions. A match means
        /// the user never edited the template, so the newly installed one is kept. No match, or no
        /// hash entry at all, means the old copy is put back over the new file.
        /// </summary>
        private void RestoreMailTemplate()
        {
            SC_Trace.WriteIndent("Start Restore Mail Template");
            string destPath = Path.Combine(Global_Setup.sPath, @"Host Server\Bin\SourceCode.EventBus.ClientRecorder.DLL.mailTemplate");
            string sourcePath = Path.Combine(Global_Setup.sPath, @"Host Server\Bin\SourceCode.EventBus.ClientRecorder.DLL.mailTemplate.Bak");

            // Relative name used only to look up the matching PreservedHash entry of the SERVER
            // component; the comparison ignores case.
            string hostServerMailTemplateBackup = @"Host Server\Bin\SourceCode.EventBus.ClientRecorder.DLL.mailTemplate";

            if (File.Exists(sourcePath))
            {
                PreservedHash preservedHash = null;
                foreach (PreservedHash hostServerHash in Global.ProductConfig.GetComponent("SERVER").PreservedHashes)
                {
                    if (hostServerHash.Filename.Equals(hostServerMailTemplateBackup, StringComparison.OrdinalIgnoreCase))
                    {
                        SC_Trace.Write("Found hash for file: {0}", hostServerMailTemplateBackup);
                        preservedHash = hostServerHash;
                        break;
                    }
                }
                // Despite its name, this flag is true when the backup matches a shipped version,
                // that is, when the user did not modify it, and that selects the keep-new-file
                // branch.
                bool bFileWasUpdated = false;
                if (preservedHash != null)
                {
                    // Computed once and compared against each version's stored hash in
                    // HashDictionary; the first equal value stops the search.
                    string actualHash = HashFunctions.GetFileHash(sourcePath);

                    foreach (var kvp in preservedHash.HashDictionary)
                    {
                        SC_Trace.Write("Checking hash against version: {0}", kvp.Key);
                        if (kvp.Value == actualHash)
                        {
                            SC_Trace.Write("Found hash match of previous K2 version: '{0}' File was not modified, backup will not be restored.", kvp.Key);
                            bFileWasUpdated = true;
                            break;
                        }
                    }
                }
                else
                {
                    SC_Trace.Write("No hash match found for the file: {0}", hostServerMailTemplateBackup);
                }

                try
                {
                    // Without a matching hash the old template replaces the new one, and the .Bak
                    // is then deleted so a later run does not restore it again.
                    if (!bFileWasUpdated)
                    {
                        SC_Trace.Write("Template was modified by an external source, restoring backed up version.");
                        if (File.Exists(destPath))
                            File.Delete(destPath);

                        File.Copy(sourcePath, destPath);
                        File.Delete(sourcePath);
                        SourceCodeLog.LogMsg(ToString(), sourcePath + " restored to : " + destPath);
                    }
                    else
                    {
                        SC_Trace.Write("File was not modified by an external source, keeping the updated K2 file.");
                        // The unmodified old template is moved into the configuration backup
                        // folder under this name instead of overwriting the new file.
                        string mailTemplateBackupPrefix = Path.Combine(Global_Setup.sPath, @"Setup\Configuration\Backup\EventBus\SourceCode.EventBus.ClientRecorder.dll.mailTemplate");
                        SC_Trace.Write("Backing up old mail template to destination: {0}", mailTemplateBackupPrefix);
                        IO.CopyFile(sourcePath, mailTemplateBackupPrefix, false);
                        SC_Trace.Write("Deleted temp backup file.");
                    }
                }
                catch (Exception ex)
                {
                    SC_Trace.Write("Error occured when restoring mail template: Exception: {0}", ex.ToString());
                }
            }
            else
            {
                SC_Trace.Write("Template file backup does not exist.");
                SourceCodeLog.LogMsg(ToString(), sourcePath + " not found ");
            }
            SC_Trace.WriteUnindent("End Restore Mail Template");
        }

        /// <summary>
        /// Before backing up the workspace Web.config, rewrites its LocalSqlServer connection
        /// string with the current [WORKSPACECONNECTIONSTRING] variable and saves the live file.
        /// The .Bak therefore carries the new connection string together with the user's other
        /// entries.
        /// </summary>
        private void PreserveWorkspaceCustomEntries()
        {
            string sPreserveWorkspaceOldPath = Path.Combine(Global_Setup.sPath, "Workspace\\Site\\Web.config");
            string sPreserveWorkspaceNewPath = Path.Combine(Global_Setup.sPath, "Workspace\\Site\\Web.config.Bak");

            if (File.Exists(sPreserveWorkspaceOldPath))
            {
                try
                {
                    SC_Trace.Write("Update config string before backup.");
                    var xmlDoc = new XmlDocument();
                    xmlDoc.Load(sPreserveWorkspaceOldPath);

                    var xmlns = new XmlNamespaceManager(xmlDoc.NameTable);
                    // The file's elements are in this config namespace, so the XPath needs a
                    // prefix bound to it, otherwise the query finds nothing.
                    xmlns.AddNamespace("a", "http://schemas.microsoft.com/.NetConfiguration/v2.0");

                    var xmlNode = xmlDoc.SelectSingleNode("//a:connectionStrings/a:add[@name='LocalSqlServer']", xmlns);

                    if (xmlNode != null)
                    {
                        // If the node has no connectionString attribute, the indexer returns null
                        // and the resulting exception is caught below; the backup is still made.
                        xmlNode.Attributes["connectionString"].Value = Config.GetVariable("[WORKSPACECONNECTIONSTRING]");
                    }
                    else
                    {
                        SC_Trace.Write("COuld not find node to update.");
                    }
                    // The save happens even when the node was not found, which rewrites the file
                    // unchanged.
                    xmlDoc.Save(sPreserveWorkspaceOldPath);
                    
                }
                catch (Exception)
                {
                    SC_Trace.Write("Could not update connection string in {0}", sPreserveWorkspaceOldPath);
                }

                // The backup runs whether or not the connection string update succeeded; the old
                // .Bak is removed first because File.Copy will not overwrite.
                if (File.Exists(sPreserveWorkspaceNewPath))
                    File.Delete(sPreserveWorkspaceNewPath);

                File.Copy(sPreserveWorkspaceOldPath, sPreserveWorkspaceNewPath);
                SourceCodeLog.LogMsg(ToString(), sPreserveWorkspaceOldPath + " backed up to : " + sPreserveWorkspaceNewPath);
            }
            else
                SourceCodeLog.LogMsg(ToString(), sPreserveWorkspaceOldPath + " not found ");
        }

        /// <summary>
        /// Keeps the baseAddresses element of each of four service entries from the current
        /// K2Services Web.config, so custom endpoints survive the new file. Nodes are held in
        /// K2ServicesPreservedNodes, and only services that have the element get an entry.
        /// </summary>
        private void PreserveK2ServicesCustomEntries()
        {
            string sPreserveK2ServicesNewPath = Path.Combine(Global_Setup.sPath, "Webservices\\K2Services\\Web.config");
            if (File.Exists(sPreserveK2ServicesNewPath))
            {
                List<string> nodesToBePreserved = new List<string>();
                nodesToBePreserved.Add("SourceCode.Services.Rest");
                nodesToBePreserved.Add("SourceCode.Services.Wcf");
                nodesToBePreserved.Add("SourceCode.Services.SyncRest");
                nodesToBePreserved.Add("SourceCode.Services.SyncWcf");

                XmlDocument xmlDoc = new XmlDocument();
                try
                {
                    xmlDoc.Load(sPreserveK2ServicesNewPath);

                    foreach (string nodeToPreserve in nodesToBePreserved)
                    {
                        // Service names are inserted straight into the XPath predicate; the path
                        // is relative to the root element, which is configuration in a Web.config.
                        XmlNode baseAddressNode = xmlDoc.DocumentElement.SelectSingleNode(@"system.serviceModel/services/service[@name='" + nodeToPreserve + @"']/host/baseAddresses");
                        if (baseAddressNode != null)
                        {
                            SourceCodeLog.LogMsg(ToString(), "Adding node to be preserved: " + nodeToPreserve);
                            // Dictionary.Add throws on a key already present; that exception is
                            // caught below and ends the loop for the remaining names.
                            K2ServicesPreservedNodes.Add(nodeToPreserve, baseAddressNode);
                        }
                        else
                        {
                            SourceCodeLog.LogMsg(ToString(), "Node not found to be preserved: " + nodeToPreserve);
                        }
                    }
                }
                catch (Exception ex)
                {
                    SourceCodeLog.LogMsg(ToString(), "Exception occurred while trying to build list of nodes to preserve. Exception: " + ex.Message);
                }
                finally
                {
                    // Clearing the local does not drop the stored nodes, which still reference
                    // their owner document until they are imported on restore.
                    xmlDoc = null;
                }
            }
            else
                SourceCodeLog.LogMsg(ToString(), sPreserveK2ServicesNewPath + " not found ");
        }

        /// <summary>
        /// Loads configName and maps each given xpath string to the node it selects. An entry can
        /// hold "path|extra", and only the part before the first '|' is evaluated, while the full
        /// string is kept as the key.
        /// </summary>
        private void PreserveConfigNodes(List<string> xpaths, string configName, out Dictionary<string, XmlNode> preservedNodes)
        {
            // Always assigned first, so callers get a dictionary even when loading fails; an
            // exception part-way leaves only the entries added so far.
            preservedNodes = new Dictionary<string, XmlNode>();
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(configName);

                foreach (string xpath in xpaths)
                {
                    // SelectSingleNode returns null when nothing matches, and that null is still
                    // stored under the key.
                    XmlNode tempNode = xmlDoc.DocumentElement.SelectSingleNode(xpath.Split(new char[] { '|' })[0]);
                    preservedNodes.Add(xpath, tempNode);
                    SC_Trace.Write("Preserved: {0}", xpath);
                }
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Could not preserve for file:{0}, exception: {1}", configName, ex.ToString());
            }
        }

        /// <summary>
        /// Keeps the sourcecode.security.claims element of the host server config in
        /// Global.nPreserveClaims for later use. The path is built from ProductConfig.InstallDir,
        /// not Global_Setup.sPath.
        /// </summary>
        private void preserveSecurityClaims()
        {
            string hostServerConfig = Path.Combine(Global.ProductConfig.InstallDir, @"Host Server\Bin\K2HostServer.exe.config");
            if (File.Exists(hostServerConfig))
            {
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();

                try
                {
                    xmlDoc.Load(hostServerConfig);

                    // The dotted name is one element name here, a direct child of the root
                    // element.
                    XmlNode claimsNode = xmlDoc.DocumentElement.SelectSingleNode("sourcecode.security.claims");
                    if (claimsNode != null)
                    {
                        // When the node is not found, Global.nPreserveClaims is left as it was,
                        // not cleared.
                        Global.nPreserveClaims = claimsNode;
                        SourceCodeLog.LogMsg(ToString(), "Adding node to be preserved: sourcecode.security.claims");
                    }
                    else
                    {
                        SourceCodeLog.LogMsg(ToString(), "Node not found to be preserved: sourcecode.security.claims");
                    }
                }
                catch
                {
                    SourceCodeLog.LogMsg(ToString(), "Exception trying to preserve node: sourcecode.security.claims");
                }
                finally
                {
                    xmlDoc = null;
                }
            }
            else
                SourceCodeLog.LogMsg(ToString(), "File not Found: Hostserver.exe.config");
        }

        /// <summary>
        /// Keeps the configSections element of MelneLin.exe.config in Global.nPreserveMelneLin,
        /// following the same pattern as the claims section.
        /// </summary>
        private void preserveMelneLinConfigSection()
        {
            string studioConfig = Path.Combine(Global.ProductConfig.InstallDir, @"MelneLin\MelneLin.exe.config");
            if (File.Exists(studioConfig))
            {
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();

                try
                {
                    xmlDoc.Load(studioConfig);

                    XmlNode studioNode = xmlDoc.DocumentElement.SelectSingleNode("configSections");
                    if (studioNode != null)
                    {
                        // As with the claims node, a missing element leaves
                        // Global.nPreserveMelneLin unchanged.
                        Global.nPreserveMelneLin = studioNode;
                        SourceCodeLog.LogMsg(ToString(), "Adding node to be preserved: MelneLin.exe.config : configSections");
                    }
                    else
                    {
                        SourceCodeLog.LogMsg(ToString(), "Node not found to be preserved: MelneLin.exe.config : configSections");
                    }
                }
                catch
                {
                    SourceCodeLog.LogMsg(ToString(), "Exception trying to preserve node: MelneLin.exe.config : configSections");
                }
                finally
                {
                    xmlDoc = null;
                }
            }
            else
                SourceCodeLog.LogMsg(ToString(), "File not Found: MelneLin.exe.config");
        }

        /// <summary>
        /// Writes each preserved baseAddresses node back into the newly installed K2Services
        /// Web.config, replacing the new one for the same service. Services missing from the
        /// dictionary are left as installed, and nothing happens if the file is absent.
        /// </summary>
        private void RestoreK2ServicesCustomEntries()
        {
            string sPreserveK2ServicesNewPath = Path.Combine(Global_Setup.sPath, "Webservices\\K2Services\\Web.config");

            if (File.Exists(sPreserveK2ServicesNewPath))
            {
                XmlDocument xmlDoc = new XmlDocument();
                try
                {
                    xmlDoc.Load(sPreserveK2ServicesNewPath);

                    foreach (string nodeName in K2ServicesPreservedNodes.Keys)
                    {
                        XmlNode preservedBaseAddressNode = K2ServicesPreservedNodes[nodeName];
                        // Only non-null nodes are stored by PreserveK2ServicesCustomEntries, so
                        // this check guards entries that may have been added by other means.
                        if (preservedBaseAddressNode != null)
                        {
                            SourceCodeLog.LogMsg(ToString(), "Restoring node: " + nodeName);
                            XmlNode newBaseAddressNode = xmlDoc.DocumentElement.SelectSingleNode(@"system.serviceModel/services/service[@name='" + nodeName + @"']/host/baseAddresses");
                            if (newBaseAddressNode != null)
                            {
                                // The preserved node belongs to the old document, so it is
                                // deep-copied with ImportNode. It is appended as the last child of
                                // host, which can change its position among host's children.
                                System.Xml.XmlNode hostNode = newBaseAddressNode.ParentNode;
                                hostNode.RemoveChild(newBaseAddressNode);
                                hostNode.AppendChild(xmlDoc.ImportNode(preservedBaseAddressNode, true));
                                SourceCodeLog.LogMsg(ToString(), "Successfully restored node: " + nodeName);
                            }
                            else
                            {
                                SourceCodeLog.LogMsg(ToString(), "Incorrect schema detected during restore. No baseAddresses node exists.");
                            }
                        }
                        else
                        {
                            SourceCodeLog.LogMsg(ToString(), "Skipping restore of node: " + nodeName);
                        }
                    }

                    // Saved once after all services, even if some could not be restored; an
                    // exception before this point leaves the file unsaved.
                    xmlDoc.Save(sPreserveK2ServicesNewPath);
                }
                catch
                {
                    SourceCodeLog.LogMsg(ToString(), "Exception occurred during restoring of K2Services baseAdresses and authentication node. Compare the web.config to its backup to ensure that it is correct.", SourceCodeLog.MSG_ID.ERROR, true);
                }
                finally
                {
                    xmlDoc = null;
                }
            }
        }

        /// <summary>
        /// Reads the "Default Items" toolbox value for each installed IDE version into
        /// vsToolboxValues. It tries the native HKLM path first and the Wow6432Node path second.
        /// </summary>
        private void PreserveVSToolboxRegistry()
        {
            string[] vsInstances = new string[5] { "VS2005", "VS2008", "VS2010", "VS2012", "VS2013" };

            try
            {
                //Next, preserve VS toolbox values
                foreach (string vsInstance in vsInstances)
                {
                    // A version with no component in ProductConfig is skipped silently, leaving
                    // its slot at its previous value.
                    SC_Component component = Global.ProductConfig.GetComponent(vsInstance);

                    if (component != null)
                    {
                        if (component.ComponentInstalled)
                        {
                            SourceCodeLog.LogMsg("PreserveVSToolboxRegistry", vsInstance + " is installed. Proceeding to preserve the VS Toolbox value...", SourceCodeLog.MSG_ID.INFO);

                            string sRegPath = string.Empty;
                            string sValue = string.Empty;
                            switch (vsInstance)
                            {
                                case "VS2005":
                                    sRegPath = "SOFTWARE\\Microsoft\\VisualStudio\\8.0\\Packages\\{ab85df7a-ee9a-42cb-877e-e96781a6e60e}\\Toolbox";
                                    break;
                                case "VS2008":
                                    sRegPath = "SOFTWARE\\Microsoft\\VisualStudio\\9.0\\Packages\\{ab85df7a-ee9a-42cb-877e-e96781a6e60e}\\Toolbox";
                                    break;
                                case "VS2010":
                                    sRegPath = "SOFTWARE\\Microsoft\\VisualStudio\\10.0\\Packages\\{ab85df7a-ee9a-42cb-877e-e96781a6e60e}\\Toolbox";
                                    break;
                                case "VS2012":
                                    sRegPath = "SOFTWARE\\Microsoft\\VisualStudio\\11.0\\Packages\\{ab85df7a-ee9a-42cb-877e-e96781a6e60e}\\Toolbox";
                                    break;
                                case "VS2013":
                                    sRegPath = "SOFTWARE\\Microsoft\\VisualStudio\\12.0\\Packages\\{ab85df7a-ee9a-42cb-877e-e96781a6e60e}\\Toolbox";
                                    break;
                            }
                            try
                            {
                                SourceCodeLog.LogMsg("PreserveVSToolboxRegistry", vsInstance + ": Reading Toolbox value on " + sRegPath, SourceCodeLog.MSG_ID.INFO);
                                RegistryKey regKey = Registry.LocalMachine.OpenSubKey(sRegPath);
                                // A missing key makes OpenSubKey return null, and a missing value
                                // makes GetValue return null; either throws here and moves control
                                // to the Wow6432Node attempt.
                                sValue = regKey.GetValue("Default Items").ToString();
                                regKey.Close();
                            }
                            catch
                            {
                                SourceCodeLog.LogMsg("PreserveVSToolboxRegistry", vsInstance + ": VS Toolbox value does not exist on path " + sRegPath + ". Trying next path...", SourceCodeLog.MSG_ID.INFO);
                                switch (vsInstance)
                                {
                                    case "VS2005":
                                        sRegPath = "SOFTWARE\\Wow6432Node\\Microsoft\\VisualStudio\\8.0\\Packages\\{ab85df7a-ee9a-42cb-877e-e96781a6e60e}\\Toolbox";
                                        break;
                                    case "VS2008":
                                        sRegPath = "SOFTWARE\\Wow6432Node\\Microsoft\\VisualStudio\\9.0\\Packages\\{ab85df7a-ee9a-42cb-877e-e96781a6e60e}\\Toolbox";
                                        break;
                                    case "VS2010":
                                        sRegPath = "SOFTWARE\\Wow6432Node\\Microsoft\\VisualStudio\\10.0\\Packages\\{ab85df7a-ee9a-42cb-877e-e96781a6e60e}\\Toolbox";
                                        break;
                                    case "VS2012":
                                        sRegPath = "SOFTWARE\\Wow6432Node\\Microsoft\\VisualStudio\\11.0\\Packages\\{ab85df7a-ee9a-42cb-877e-e96781a6e60e}\\Toolbox";
                                        break;
                                    case "VS2013":
                                        sRegPath = "SOFTWARE\\Wow6432Node\\Microsoft\\VisualStudio\\12.0\\Packages\\{ab85df7a-ee9a-42cb-877e-e96781a6e60e}\\Toolbox";
                                        break;
                                }

                                SourceCodeLog.LogMsg("PreserveVSToolboxRegistry", vsInstance + ": Reading Toolbox value on " + sRegPath, SourceCodeLog.MSG_ID.INFO);
                                // This second attempt is not guarded; if it also fails, the outer
                                // catch logs the error and the remaining versions are not read.
                                RegistryKey regKey = Registry.LocalMachine.OpenSubKey(sRegPath);
                                sValue = regKey.GetValue("Default Items").ToString();
                                regKey.Close();
                            }
                            // A value that reads as empty is stored as "0".
                            sValue = string.IsNullOrEmpty(sValue) ? "0" : sValue;
                            SourceCodeLog.LogMsg("PreserveVSToolboxRegistry", vsInstance + ": Toolbox value = " + sValue, SourceCodeLog.MSG_ID.INFO);

                            switch (vsInstance)
                            {
                                case "VS2005":
                                    vsToolboxValues[0] = sValue;
                                    break;
                                case "VS2008":
                                    vsToolboxValues[1] = sValue;
                                    break;
                                case "VS2010":
                                    vsToolboxValues[2] = sValue;
                                    break;
                                case "VS2012":
                                    vsToolboxValues[3] = sValue;
                                    break;
                                case "VS2013":
                                    vsToolboxValues[4] = sValue;
                                    break;
                            }
                        }
                        else
                        {
                            SourceCodeLog.LogMsg("PreserveVSToolboxRegistry", vsInstance + " is not installed. Skip preservation of the VS Toolbox value.", SourceCodeLog.MSG_ID.INFO);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SourceCodeLog.LogMsg("PreserveVSToolboxRegistry", "Exception occurred during an attempt to preserve VS Toolbox values: " + ex.Message, SourceCodeLog.MSG_ID.INFO);
                SourceCodeLog.LogMsg("PreserveVSToolboxRegistry", "If your Visual Studio toolbox does not get reset properly, you can do so manually within Visual Studio.", SourceCodeLog.MSG_ID.INFO);
            }
        }

        /// <summary>
        /// Writes the preserved toolbox values back after the install. Installed state is checked
        /// by CurrentInstalledGUID against the machine, not by ComponentInstalled, so it reflects
        /// what the install left behind.
        /// </summary>
        private void RestoreVSToolboxRegistry()
        {
            string[] vsInstances = new string[5] { "VS2005", "VS2008", "VS2010", "VS2012", "VS2013" };

            try
            {
                //Next, reset preserved VS toolbox values
                foreach (string vsInstance in vsInstances)
                {
                    SC_Component component = Global.ProductConfig.GetComponent(vsInstance);

                    if (component != null)
                    {
                        if (InstallChecker.IsProductInstalledByGUID(component.CurrentInstalledGUID))
                        {
                            SourceCodeLog.LogMsg("RestoreVSToolboxRegistry", vsInstance + " is installed. Proceeding to restore the VS Toolbox value...", SourceCodeLog.MSG_ID.INFO);

                            string sRegPath = string.Empty;
                            string sValue = string.Empty;
                            RegistryKey regKey = null;
                            switch (vsInstance)
                            {
                                case "VS2005":
                                    sRegPath = "SOFTWARE\\Microsoft\\VisualStudio\\8.0\\Packages\\{ab85df7a-ee9a-42cb-877e-e96781a6e60e}\\Toolbox";
                                    break;
                                case "VS2008":
                                    sRegPath = "SOFTWARE\\Microsoft\\VisualStudio\\9.0\\Packages\\{ab85df7a-ee9a-42cb-877e-e96781a6e60e}\\Toolbox";
                                    break;
                                case "VS2010":
                                    sRegPath = "SOFTWARE\\Microsoft\\VisualStudio\\10.0\\Packages\\{ab85df7a-ee9a-42cb-877e-e96781a6e60e}\\Toolbox";
                                    break;
                                case "VS2012":
                                    sRegPath = "SOFTWARE\\Microsoft\\VisualStudio\\11.0\\Packages\\{ab85df7a-ee9a-42cb-877e-e96781a6e60e}\\Toolbox";
                                    break;
                                case "VS2013":
                                    sRegPath = "SOFTWARE\\Microsoft\\VisualStudio\\12.0\\Packages\\{ab85df7a-ee9a-42cb-877e-e96781a6e60e}\\Toolbox";
                                    break;
                            }
                            try
                            {
                                SourceCodeLog.LogMsg("PreserveVSToolboxRegistry", vsInstance + ": Opening Toolbox value on " + sRegPath, SourceCodeLog.MSG_ID.INFO);
                                // The key is opened writable; lack of access or a missing key
                                // leads to the Wow6432Node path being tried.
                                regKey = Registry.LocalMachine.OpenSubKey(sRegPath, true);
                            }
                            catch
                            {
                                regKey = null;
                            }

                            // A missing key returns null rather than throwing, so this check and
                            // not only the catch triggers the fallback.
                            if (regKey == null)
                            {
                                SourceCodeLog.LogMsg("PreserveVSToolboxRegistry", vsInstance + ": VS Toolbox value does not exist on path " + sRegPath + ". Trying next path...", SourceCodeLog.MSG_ID.INFO);
                                switch (vsInstance)
                                {
                                    case "VS2005":
                                        sRegPath = "SOFTWARE\\Wow6432Node\\Microsoft\\VisualStudio\\8.0\\Packages\\{ab85df7a-ee9a-42cb-877e-e96781a6e60e}\\Toolbox";
                                        break;
                                    case "VS2008":
                                        sRegPath = "SOFTWARE\\Wow6432Node\\Microsoft\\VisualStudio\\9.0\\Packages\\{ab85df7a-ee9a-42cb-877e-e96781a6e60e}\\Toolbox";
                                        break;
                                    case "VS2010":
                                        sRegPath = "SOFTWARE\\Wow6432Node\\Microsoft\\VisualStudio\\10.0\\Packages\\{ab85df7a-ee9a-42cb-877e-e96781a6e60e}\\Toolbox";
                                        break;
                                    case "VS2012":
                                        sRegPath = "SOFTWARE\\Wow6432Node\\Microsoft\\VisualStudio\\11.0\\Packages\\{ab85df7a-ee9a-42cb-877e-e96781a6e60e}\\Toolbox";
                                        break;
                                    case "VS2013":
                                        sRegPath = "SOFTWARE\\Wow6432Node\\Microsoft\\VisualStudio\\12.0\\Packages\\{ab85df7a-ee9a-42cb-877e-e96781a6e60e}\\Toolbox";
                                        break;
                                }

                                SourceCodeLog.LogMsg("PreserveVSToolboxRegistry", vsInstance + ": Opening Toolbox value on " + sRegPath, SourceCodeLog.MSG_ID.INFO);
                                regKey = Registry.LocalMachine.OpenSubKey(sRegPath, true);
                            }

                            if (regKey != null)
                            {
                                SourceCodeLog.LogMsg("PreserveVSToolboxRegistry", vsInstance + ": Current Toolbox value on " + sRegPath + " = " + regKey.GetValue("Default Items"), SourceCodeLog.MSG_ID.INFO);

                                string vsValue = string.Empty;
                                switch (vsInstance)
                                {
                                    case "VS2005":
                                        vsValue = vsToolboxValues[0];
                                        break;
                                    case "VS2008":
                                        vsValue = vsToolboxValues[1];
                                        break;
                                    case "VS2010":
                                        vsValue = vsToolboxValues[2];
                                        break;
                                    case "VS2012":
                                        vsValue = vsToolboxValues[3];
                                        break;
                                    case "VS2013":
                                        vsValue = vsToolboxValues[4];
                                        break;
                                }

                                // Values stored by PreserveVSToolboxRegistry are "0" or a read
                                // value, so this branch guards slots that were never filled.
                                if (!string.IsNullOrEmpty(vsValue))
                                {
                                    // The existing value's registry kind is reused for the write;
                                    // if "Default Items" does not exist, GetValueKind throws and
                                    // the outer catch stops all further restores.
                                    regKey.SetValue("Default Items", vsValue, regKey.GetValueKind("Default Items"));
                                    SourceCodeLog.LogMsg("PreserveVSToolboxRegistry", vsInstance + ": Setting Toolbox value on " + sRegPath + " to " + vsValue, SourceCodeLog.MSG_ID.INFO);
                                }
                                else
                                    SourceCodeLog.LogMsg("PreserveVSToolboxRegistry", vsInstance + ": Could not set Toolbox value on " + sRegPath + ". Value is empty or null.", SourceCodeLog.MSG_ID.INFO);

                                regKey.Close();
                            }
                            else
                            {
                                SourceCodeLog.LogMsg("PreserveVSToolboxRegistry", vsInstance + ": Could not set Toolbox value on " + sRegPath + ". Key is null.", SourceCodeLog.MSG_ID.INFO);
                            }
                        }
                        else
                        {
                            SourceCodeLog.LogMsg("RestoreVSToolboxRegistry", vsInstance + " not is installed. Skip restoration of the VS Toolbox value.", SourceCodeLog.MSG_ID.INFO);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SourceCodeLog.LogMsg("PreserveVSToolboxRegistry", "Exception occurred during an attempt to restore VS Toolbox values: " + ex.Message, SourceCodeLog.MSG_ID.INFO);
                SourceCodeLog.LogMsg("PreserveVSToolboxRegistry", "If your Visual Studio toolbox does not get reset properly, you can do so manually within Visual Studio.", SourceCodeLog.MSG_ID.INFO);
            }
        }


        /// <summary>
        /// Entry point that runs the install of every selected component and then backs up the
        /// desktop icon, in that order.
        /// </summary>
        public void install(InstallerWorker instWkr)
        {
            // Copies the selected components into a list, which is the form the install overload
            // takes.
            List<SourceCode.Install.Common.SC_Component> ltSelectedComponents = new List<SourceCode.Install.Common.SC_Component>();
            foreach (SourceCode.Install.Common.SC_Component c in Global.ProductConfig.GetSelectedComponents())
            {
                ltSelectedComponents.Add(c);
            }

            install(instWkr, ltSelectedComponents);

            // Runs only after the overload returns; an exception there skips the icon backup.
            BackupDesktopIcon();
        }
    }
}
