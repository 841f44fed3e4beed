/*
 * Carries out the clean-up and repair steps of an install. It restores and merges the host server
 * config backups, removes obsolete products through the Windows Installer wrapper held in Msi,
 * fixes registry InstallDir and UninstallString values, prunes stale shortcuts and old per-user
 * registry keys, and runs msiexec repairs. The methods share Global.ProductConfig for install and
 * setup paths, product name and component lists, and report through SC_Trace or SourceCodeLog.
 * Most steps catch and log their own failures, so a caller keeps going after a failed step. Both
 * RemoveComponent overloads judge success by re-querying the installed state after asking Msi to
 * remove the product, and RemoveObsoleteComponents drives the string overload.
 */
using System;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using SourceCode.Install.SQL;
using System.Diagnostics;
using SourceCode.Install.Common.Classes;
using System.Data.SqlClient;
using SourceCode.Install.Common;
using SourceCode.SetupManager.Files;
using System.Xml;
using SourceCode.Install.Windows;
using SourceCode.Install.VariableStore;
using Common = SourceCode.Install.Common;

namespace SourceCode.SetupManager
{
    internal partial class Install
    {
        /// <summary>
        /// Windows Installer wrapper read by both RemoveComponent overloads. It starts null, so it
        /// must be assigned before either overload runs, or the SetInstallLevel call throws
        /// NullReferenceException.
        /// </summary>
        private MsiAccess Msi = null;
        private void RenameHostServerConfig()
        {

            SC_Trace.WriteIndent("Start Rename hostserver config");
                // Order matters: index 0 is the plain .config backup and index 1 the .exe.config
                // backup. The merge branch copies index 0 as the base file and reads only the
                // service model section from index 1.
                string[] backups = new string[2] {Path.Combine(Global.ProductConfig.InstallDir, 
                                                                                                    @"Host Server\Bin\K2HostServer.config_backup"), 
                                                                                                Path.Combine(Global.ProductConfig.InstallDir, 
                                                                                                    @"Host Server\Bin\K2HostServer.exe.config_backup")};
                string exeConfig = Path.Combine(Global.ProductConfig.InstallDir, @"Host Server\Bin\K2HostServer.exe.config");

                try
                {
                    //Verify files exist.
                    if (File.Exists(backups[0]) && File.Exists(backups[1]))
                    {
                        SC_Trace.Write("Both files detected.  Merging...");

                        string oldExeConf = backups[1];
                        string oldConf = backups[0];

                        SC_Trace.Write("HostServer.exe.config file: {0}", oldExeConf);
                        SC_Trace.Write("HostServer.config file: {0}", oldConf);

                        // The merged file starts as a copy of the plain .config backup,
                        // overwriting the current exe.config. Only the system.serviceModel section
                        // is taken from the .exe.config backup.
                        Common.Classes.IO.CopyFile(backups[0], exeConfig, true);
                        SC_Trace.Write("Renamed file.");

                        //Get service model node from backup.
                        XmlDocument oldDoc = new XmlDocument();
                        oldDoc.Load(oldExeConf);

                        // The XPath is relative to the root element, so only a direct child named
                        // system.serviceModel is found. A deeper match is ignored, and the else
                        // branch then skips the merge.
                        XmlNode oldNode = oldDoc.DocumentElement.SelectSingleNode("system.serviceModel");
                        if (oldNode != null)
                        {
                            SC_Trace.Write("system.serviceModel node found.  Merging..");
                            
                            XmlDocument newDoc = new XmlDocument();
                            newDoc.Load(exeConfig);

                            XmlNode newNode = newDoc.DocumentElement.SelectSingleNode("system.serviceModel");

                            //Remove node if it exists(it shouldn't).
                            if (newNode != null)
                            {
                                SC_Trace.Write("system.serviceModel node existing in orignal file, removing...");
                                // Removing any existing section first leaves the saved file with
                                // exactly one system.serviceModel element, the one copied from the
                                // backup.
                                newNode.ParentNode.RemoveChild(newNode);
                            }

                            // ImportNode with deep=true makes a copy owned by newDoc. Appending
                            // oldNode directly would throw, because it belongs to a different
                            // XmlDocument.
                            newDoc.DocumentElement.AppendChild(newDoc.ImportNode(oldNode, true));

                            SC_Trace.Write("New node imported and appended.");

                            newDoc.Save(exeConfig);
                            SC_Trace.Write("Saved merged file to: {0}", exeConfig);
                        }
                        else
                        {
                            SC_Trace.Write("No system.serviceModel node found to merge. Skipping");
                        }

                        // Rename files
                        File.Move(oldExeConf, oldExeConf + Global.ProductConfig.Name);
                        // Appending the product name hides the backups from the next run.
                        // File.Move throws if a tagged file of that name already exists. If the
                        // first move throws, the second move is skipped and the outer catch logs
                        // the error.
                        File.Move(oldConf, oldConf + Global.ProductConfig.Name);
                        SC_Trace.Write("Renamed backup files with product tag.");
                    }
                    else
                    {                        
                        // Also reached when neither backup exists; the loop below then does
                        // nothing and exe.config is left as it is.
                        SC_Trace.Write("Single file detected.  Merge skipped.");
                        //One file exists, tag and use it.
                        foreach (string path in backups)
                        {
                            if (File.Exists(path))
                            {
                                // The existing exe.config is deleted before the copy. If both
                                // paths were present the loop would copy twice, but that case
                                // takes the merge branch above.
                                if (File.Exists(exeConfig))
                                    Common.Classes.IO.DeleteFile(exeConfig, false);

                                Common.Classes.IO.CopyFile(path, exeConfig, true);
                                File.Move(path, path + Global.ProductConfig.Name);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged, not rethrown, so the caller continues even if the files
                    // were only partly copied, merged or renamed.
                    SC_Trace.Write("Exception while restoring config files: {0}", ex.ToString());
                }

            SC_Trace.WriteUnindent("End Rename hostserver config");
        }

        private void RemoveObsoleteComponents()
        {
            SC_Trace.WriteIndent("Start Remove Obsolete Components ");

            // Each obsolete entry gets two independent checks: its own GUID is removed if
            // installed, and its ReplacedBy keys may trigger the extra uninstall pair.
            foreach (Common.Classes.ProductConfig.ObsoleteComponent obsComp in Global.ProductConfig.ObsoleteComponents)
            {
                //Remove obsolete components.
                if (InstallChecker.IsProductInstalledByGUID(obsComp.Guid))
                {
                    SC_Trace.Write(
                        "Legacy component {0} is installed.  Removing...",
                        obsComp.Guid);

                    // warnOnFail is true, so a failed removal is logged as a warning and does not
                    // set Global_Setup.bErrors.
                    RemoveComponent(obsComp.Guid, true);
                }
                foreach (string replaceKey in obsComp.ReplacedBy)
                {
                    // The comparison is exact and case-sensitive, and it runs whether or not the
                    // obsolete component was installed. An entry listing both keys runs the
                    // uninstall pair twice.
                    if (replaceKey.Equals("VS2010") ||
                        replaceKey.Equals("VS2012"))
                    {
                        SC_Trace.Write("Uninstalling for {0}", replaceKey);
                        UnInstall.UninstallVS2005();
                        UnInstall.UninstallVS2008();
                    }
                }
            }

            SC_Trace.WriteUnindent("End Remove Obsolete Components ");
        }
        /// <summary>
        /// Static, and only wraps ConfigurationBackup.Restore with indented trace lines; nothing
        /// here checks or reports whether the restore worked.
        /// </summary>
        private static void RestoreBackupFiles()
        {
            SC_Trace.WriteIndent("Start restore backed up files.");

            ConfigurationBackup.Restore();
            SC_Trace.WriteUnindent("End restore backed up files.");
        }
        private bool FixRegistryInstallDirs()
        {
            SC_Trace.WriteIndent("Start Fix Registry Install Keys");
            SC_Trace.Write("Load Key: HKLM\\SOFTWARE\\SourceCode");
            bool isSuccess = true;

            try
            {
                // The root is opened read-only. If it is absent, nothing is fixed and isSuccess
                // stays true; Fix32RegistryInstallDirs still runs.
                RegistryKey mRoot = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\SourceCode");
                if (mRoot != null)
                {
                    // BelbeRa takes precedence, and BlackPoint is read only when BelbeRa is
                    // absent. The parent is opened read-only, but each child is opened writable so
                    // its value can be set.
                    RegistryKey mParent = mRoot.OpenSubKey("BelbeRa");
                    if(mParent == null)
                    {
                        SC_Trace.Write("Pearl key does not exist, trying point key...");
                        mParent = mRoot.OpenSubKey("BlackPoint");
                    }

                    if (mParent != null)
                    {
                        SC_Trace.Write("Opened key: {0}, Sub Keys: {1}", mParent.Name, mParent.SubKeyCount);

                        //Loop through server node subkeys.
                        for (int i = 0; i < mParent.SubKeyCount; i++)
                        {
                            // Children are visited by index into the name list, which is fetched
                            // again on each pass, and each child is opened writable so SetValue
                            // can change it.
                            RegistryKey mChild = mParent.OpenSubKey(mParent.GetSubKeyNames()[i], true);
                            SC_Trace.Write("Opened subkey: {0}", mParent.Name);

                            // Convert.ToString turns a missing value (null) into an empty string,
                            // so a missing InstallDir and an empty one are both treated as
                            // invalid.
                            string value = Convert.ToString(mChild.GetValue("InstallDir"));
                            if (string.IsNullOrEmpty(value))
                            {
                                SC_Trace.Write("Key invalid, fixing...");
                                // Example: a child with InstallDir empty gets
                                // Global.ProductConfig.InstallDir; a child that already holds any
                                // non-empty path is left untouched.
                                mChild.SetValue("InstallDir", Global.ProductConfig.InstallDir);
                            }
                            else
                            {
                                SC_Trace.Write("No need to fix key, installdir value: {0}", value);
                            }

                            mChild.Close();
                        }

                        mParent.Close();
                    }
                    else
                    {
                        SC_Trace.Write("No key found");
                        // isSuccess becomes false only here, when neither child key exists, or in
                        // the catch below.
                        isSuccess = false;
                    }
                }
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Could not repair registry keys: {0}", ex.ToString());
                isSuccess = false;
            }

            SC_Trace.WriteUnindent("End Fix Registry Install Keys, Success: {0}", isSuccess);
            // Runs whatever the outcome above, and its own result does not affect the value
            // returned here.
            Fix32RegistryInstallDirs();
            return isSuccess;
        }
        private void Fix32RegistryInstallDirs()
        {
            SC_Trace.WriteIndent("Start Fix Registry Install Keys");
            SC_Trace.Write("Load Key: HKLM\\SOFTWARE\\Wow6432Node\\SourceCode\\BelbeRa\\BelbeRa Host Server");
            bool isSuccess = true;

            try
            {
                // Unlike FixRegistryInstallDirs, InstallDir is overwritten whenever the key
                // exists, even if it already holds a value.
                RegistryKey parent = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\SourceCode\BelbeRa\BelbeRa Host Server", true);
                if (parent != null)
                {
                    parent.SetValue("InstallDir", Global.ProductConfig.InstallDir);
                    parent.Close();
                    SC_Trace.Write("Key created: HKLM\\SOFTWARE\\Wow6432Node\\SourceCode\\BelbeRa\\BelbeRa Host Server");
                }
                else
                {
                    SC_Trace.Write("Key not found: HKLM\\SOFTWARE\\Wow6432Node\\SourceCode\\BelbeRa\\BelbeRa Host Server");
                    // CreateSubKey creates any missing keys along the path. A failure, such as
                    // lacking rights to write HKLM, is caught below and only logged.
                    parent = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Wow6432Node\SourceCode\BelbeRa\BelbeRa Host Server");

                    parent.SetValue("InstallDir", Global.ProductConfig.InstallDir);
                    parent.Close();
                    SC_Trace.Write("Key created: HKLM\\SOFTWARE\\Wow6432Node\\SourceCode\\BelbeRa\\BelbeRa Host Server");
                }
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Could not repair registry keys: {0}", ex.ToString());
            }

            SC_Trace.WriteUnindent("End Fix Registry Install Keys, Success: {0}", isSuccess);
        }        
        private void RemoveSIPShortcut()
        {
            // The first candidate path is built from the [PROGRAMMENUFOLDER] setup variable plus
            // the product type folder.
            string sSIPShortcut =
                Path.Combine(Config.GetVariable("[PROGRAMMENUFOLDER]"), Global.sProductType + @"\CALRELIO Software Improvement Program.lnk");
            try
            {
                if (System.IO.File.Exists(sSIPShortcut))
                {
                    Files.UnInstall.DeleteShortcut(sSIPShortcut);

                    Common.SourceCodeLog.LogMsg(ToString(), "Successfully removed SIP shortcut: " + sSIPShortcut);
                }
                else
                {
                    // The all-users program menu path is checked only when the first path is
                    // absent, so at most one shortcut is deleted per call.
                    Common.SourceCodeLog.LogMsg(ToString(), "SIP shortcut not found: " + sSIPShortcut + ". Ignoring removal of shortcut.");

                    // old sip path
                    sSIPShortcut =
                        Path.Combine(DefaultFolderPaths.GetAllUsersProgramMenu(), Global.sProductType + @"\CALRELIO Software Improvement Program.lnk");

                    if (System.IO.File.Exists(sSIPShortcut))
                    {
                        Files.UnInstall.DeleteShortcut(sSIPShortcut);

                        Common.SourceCodeLog.LogMsg(ToString(), "Successfully removed SIP shortcut: " + sSIPShortcut);
                    }
                    else
                    {
                        Common.SourceCodeLog.LogMsg(ToString(), "SIP shortcut not found: " + sSIPShortcut + ". Ignoring removal of shortcut.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged; the message names whichever of the two paths was being
                // handled when the exception occurred.
                Common.SourceCodeLog.LogMsg(ToString(),
                    "Exception occurred when trying to remove SIP shortcut: " + sSIPShortcut + " Exception: " + ex.Message + " It is safe to manually delete the SIP shortcut from the Start menu.");
            }
        }

        private void addUninstallKeyToRegistry(string sGuid)
        {
            // Add uninstall string
            string sRegistryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            try
            {
                Common.SourceCodeLog.LogMsg(ToString(), sRegistryKey + @"\" + sGuid);
                // OpenSubKey returns null if the product's Uninstall key does not exist. SetValue
                // then throws NullReferenceException, which the catch reduces to a log line.
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(sRegistryKey + @"\" + sGuid, true);
                rk.SetValue("UninstallString", Path.Combine(Global.ProductConfig.SetupDir, "CALRELIO Setupmanager.exe"), RegistryValueKind.ExpandString);
                rk.Close();
            }
            catch
            {
                Common.SourceCodeLog.LogMsg(ToString(), "Could not set UninstallString");
            }

            // IntPtr.Size is 8 only in a 64-bit process. A 32-bit process is redirected to
            // Wow6432Node by the OS anyway. This second key is given a different executable name
            // than the first.
            if (IntPtr.Size == 8)
            {
                string sRegistryKey2 = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
                try
                {
                    RegistryKey rk = Registry.LocalMachine.OpenSubKey(sRegistryKey2 + @"\" + sGuid, true);
                    Common.SourceCodeLog.LogMsg(ToString(), sRegistryKey2 + @"\" + sGuid);
                    rk.SetValue("UninstallString", Path.Combine(Global.ProductConfig.SetupDir, "Setup.exe"), RegistryValueKind.ExpandString);
                    rk.Close();
                }
                catch
                {
                    Common.SourceCodeLog.LogMsg(ToString(), "Could not set UninstallString");
                }
            }
        }
        private void removeUninstallKeyFromRegistry(string sGuid)
        {
            // Remove uninstall string
            try
            {
                string sRegistryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
                Common.SourceCodeLog.LogMsg(ToString(), sRegistryKey + @"\" + sGuid);
                // DeleteValue throws if the key is missing (null) or has no UninstallString value.
                // Either case is caught and logged, and the 64-bit pass still runs.
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(sRegistryKey + @"\" + sGuid, true);
                rk.DeleteValue("UninstallString");
                rk.Close();
            }
            catch
            {
                Common.SourceCodeLog.LogMsg(ToString(), "Could not set UninstallString");
            }

            // Mirrors addUninstallKeyToRegistry: on a 64-bit process the Wow6432Node copy of the
            // value is removed as well.
            if (IntPtr.Size == 8)
            {
                try
                {
                    string sRegistryKey2 = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
                    Common.SourceCodeLog.LogMsg(ToString(), sRegistryKey2 + @"\" + sGuid);
                    RegistryKey rk = Registry.LocalMachine.OpenSubKey(sRegistryKey2 + @"\" + sGuid, true);
                    rk.DeleteValue("UninstallString");
                    rk.Close();
                }
                catch
                {
                    Common.SourceCodeLog.LogMsg(ToString(), "Could not set UninstallString");
                }
            }
        }
        public void cleanupKeysIterator()
        {
            try
            {
                SourceCodeLog.LogMsg("cleanupKeysIterator", "Checking for old CurrentUser registry settings...");
                // HKEY_USERS lists every loaded user hive. Hives without the Visual Studio 8.0
                // subkey return null and are skipped.
                foreach (string sHKCUSubKeyName in Registry.Users.GetSubKeyNames())
                {
                    RegistryKey key = Registry.Users.OpenSubKey(sHKCUSubKeyName + @"\Software\Microsoft\VisualStudio\8.0", true);
                    if (key != null)
                    {
                        //Find and remove DataProvider registry key.
                        RegistryKey reg = key.OpenSubKey("DataProviders", true);
                        if (reg != null)
                        {
                            // Opened read-only just to test that the subkey exists before
                            // DeleteSubKeyTree, which would throw on a missing key.
                            RegistryKey test = reg.OpenSubKey("{E2EA1316-8D20-42bc-8C14-AA5C53084080}");
                            if (test != null)
                            {
                                reg.DeleteSubKeyTree("{E2EA1316-8D20-42bc-8C14-AA5C53084080}");
                                // RegistryKey.ToString yields the key's full name, so the log
                                // shows the path that was deleted.
                                SourceCodeLog.LogMsg("cleanupKeysIterator", "Deleted old CurrentUser registry settings: " + test);

                                // only delete "DataProviders" folder if empty
                                if (reg.SubKeyCount == 0)
                                {
                                    reg.Close();
                                    key.DeleteSubKeyTree("DataProviders");
                                }
                                else
                                {
                                    reg.Close();
                                }
                            }
                        }

                        //Find and remove DataSource registry key.
                        RegistryKey source = key.OpenSubKey("DataSources", true);
                        if (source != null)
                        {
                            // Same pattern as DataProviders: the fixed GUID key is deleted, and
                            // DataSources itself is removed only if nothing else remains under it.
                            RegistryKey sourceTest = source.OpenSubKey("{4A5EC8C0-6B85-44fd-AD12-0EA1F298E5DE}");
                            if (sourceTest != null)
                            {
                                source.DeleteSubKeyTree("{4A5EC8C0-6B85-44fd-AD12-0EA1F298E5DE}");
                                SourceCodeLog.LogMsg("cleanupKeysIterator", "Deleted old CurrentUser registry settings: " + sourceTest);

                                // only delete "DataSources" folder if empty
                                if (source.SubKeyCount == 0)
                                {
                                    source.Close();
                                    key.DeleteSubKeyTree("DataSources");
                                }
                                else
                                {
                                    source.Close();
                                }
                            }
                        }

                        key.Close();
                    }
                }
                // Any exception skips the rest of the hives and this message, because the empty
                // catch below swallows it without logging.
                SourceCodeLog.LogMsg("cleanupKeysIterator", "Finished cleaning up old CurrentUser registry settings.");
            }
            catch
            {
            }
        }
        public void ensureTempPathExists()
        {
            // make sure this folder always exists else you'll get "The request failed. Web service proxy class initialization failed" when the packager tries to work
            string sTempPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
            sTempPath = Path.Combine(sTempPath, @"config\systemprofile\AppData\Local\Temp");
            try
            {
                if (!Directory.Exists(sTempPath))
                {
                    Common.SourceCodeLog.LogMsg("ensureTempPathExists", sTempPath + " does not exist.");
                    // CreateDirectory also creates any missing parent folders on the path.
                    Directory.CreateDirectory(sTempPath);
                    Common.SourceCodeLog.LogMsg("ensureTempPathExists", sTempPath + " created.");
                }
                else
                {
                    Common.SourceCodeLog.LogMsg("ensureTempPathExists", sTempPath + " exists.");
                }
            }
            catch (Exception ex)
            {
                // Logged as a warning only; setup carries on without the folder.
                Common.SourceCodeLog.LogMsg("ensureTempPathExists", sTempPath + " could not be created. Exception: " + ex.Message, Common.SourceCodeLog.MSG_ID.WARNING);
            }
        }        
        private void RemoveComponent(SourceCode.Install.Common.SC_Component comp, int index)
        {
            // The header, progress text and started event are raised before any removal, so the UI
            // shows the component as being removed even if the GUID choice fails.
            HeaderUpdateEvent(Global.Language.GetVariable("PROGRESS_REMOVING"));
            ProgressMessageUpdateEvent(Global.Language.GetVariable("PROGRESS_REMOVE_CONFIG_DESC"));

            ComponentProcessingStarted(new ComponentEventHandlerArgs(comp, index,
            Global.Language.GetVariable("PROGRESS_REMOVING"))); //setting name of component

            Common.SourceCodeLog.LogMsg(ToString(), "Component - " + comp.Name);
            Common.SourceCodeLog.LogMsg(ToString(), "-------------------------------------------------");
            string sCurInstalledGuid = string.Empty;
            // The GUID to remove is chosen in this order. First, the component's own GUID if it is
            // installed and is the current one. Otherwise, the first entry of the first upgrade
            // item whose second entry matches the component type. Otherwise, the recorded current
            // GUID when the component's GUID is not installed. Otherwise, the component's GUID. If
            // upgrade items exist but none matches, the last two rules still apply.
            if (InstallChecker.IsProductInstalledByGUID(comp.Guid) && comp.Guid.Equals(comp.CurrentInstalledGUID))
            {
                sCurInstalledGuid = comp.Guid;
            }
            else if (Global.ProductConfig.UpgradeItems.Count > 0)
            {
                foreach (string[] sUpgradeItem in Global.ProductConfig.UpgradeItems)
                {
                    if (sUpgradeItem[1].Equals(comp.ComponentType))
                    {
                        sCurInstalledGuid = sUpgradeItem[0];
                        break;
                    }
                }
            }
            else if (!InstallChecker.IsProductInstalledByGUID(comp.Guid))
            {
                sCurInstalledGuid = comp.CurrentInstalledGUID;
            }
            else
            {
                sCurInstalledGuid = comp.Guid;
            }

            // A chosen GUID can still be empty, for example when an upgrade item matched with an
            // empty first entry. It then falls back to the component GUID if installed, else the
            // recorded current GUID.
            if (string.IsNullOrEmpty(sCurInstalledGuid))
            {
                sCurInstalledGuid = InstallChecker.IsProductInstalledByGUID(comp.Guid) ? comp.Guid : comp.CurrentInstalledGUID;
            }

            // The result of this call is not inspected; success is decided below by checking again
            // whether the GUID is still installed.
            Msi.SetInstallLevel(sCurInstalledGuid, 0, INSTALLSTATE.INSTALLSTATE_ABSENT, string.Empty);

            ComponentEventHandlerArgs eventArgs;
            if (!InstallChecker.IsProductInstalledByGUID(sCurInstalledGuid))
            {
                // remove uninstall string
                removeUninstallKeyFromRegistry(sCurInstalledGuid);

                eventArgs = new ComponentEventHandlerArgs(comp, index, Global.Language.GetVariable("PROGRESS_REMOVED"), true);
                Common.SourceCodeLog.LogMsg(ToString(), "Component remove success - " + comp.Name);
                Common.SourceCodeLog.LogMsg(ToString(), "-------------------------------------------------");
            }
            else
            {
                eventArgs = new ComponentEventHandlerArgs(comp, index, Global.Language.GetVariable("PROGRESS_REMOVE_FAILED"), false);
                // Failure sets the global error flag, and the event arguments carry false so
                // listeners can mark this component as failed.
                Global_Setup.bErrors = true;
                Common.SourceCodeLog.LogMsg(ToString(), "Component remove failed - " + comp.Name);
                Common.SourceCodeLog.LogMsg(ToString(), "-------------------------------------------------");
            }
            // The finished event fires on both success and failure, pairing with the started event
            // raised above.
            ComponentProcessingFinished(eventArgs);
        }

        /// <summary>
        /// Modified version of SetupManager.RemoveComponent which doesn't increase the progress bar nor update display
        /// for use when uninstalling obsolete components.
        /// </summary>
        /// <param name="guid">Guid of component to uninstall.</param>
        /// <param name="warnOnFail">If true, obsolete component remove failure is logged as a warning and won't flag an error.</param>
        private void RemoveComponent(string guid, bool warnOnFail = false)
        {
            // A GUID that is not installed is skipped silently: nothing is logged and Msi is not
            // called.
            if (InstallChecker.IsProductInstalledByGUID(guid))
            {
                Common.SourceCodeLog.LogMsg(ToString(), "Component - " + guid);
                Common.SourceCodeLog.LogMsg(ToString(), "-------------------------------------------------");

                SC_Trace.WriteIndent("Uninstalling component with Guid: " + guid);

                Msi.SetInstallLevel(guid, 0, INSTALLSTATE.INSTALLSTATE_ABSENT, string.Empty);

                if (!InstallChecker.IsProductInstalledByGUID(guid))
                {
                    Common.SourceCodeLog.LogMsg(ToString(), "Component remove success - " + guid);
                    Common.SourceCodeLog.LogMsg(ToString(), "-------------------------------------------------");

                    SC_Trace.WriteUnindent("Successfully uninstalled component with Guid: " + guid);
                }
                else
                {
                    SC_Trace.WriteUnindent("Failed to uninstall component with Guid: " + guid);

                    // Failure is logged as an error and sets Global_Setup.bErrors. With warnOnFail
                    // it is logged as a warning and the global flag is left unchanged.
                    SourceCodeLog.MSG_ID eventLevel = SourceCodeLog.MSG_ID.ERROR;
                    if (warnOnFail)
                    {
                        eventLevel = SourceCodeLog.MSG_ID.WARNING;
                    }
                    else
                    {
                        Global_Setup.bErrors = true;
                    }

                    Common.SourceCodeLog.LogMsg(ToString(), "Component remove failed - " + guid, eventLevel);
                    Common.SourceCodeLog.LogMsg(ToString(), "-------------------------------------------------", eventLevel);
                }                
            }
        }
        private void removeOrphanShortcuts()
        {
            #region Remove orphan shortcuts

            try
            {
                // if server is selected but not installed, remove the server shortcut
                if (Global.ProductConfig.GetComponent("SERVER").ComponentSelected && !Global.ProductConfig.GetComponent("SERVER").ComponentInstalled)
                {
                    // The all-users Programs folder is derived by text replacement. Example:
                    // Programs C:\Users\a\...\Start Menu\Programs with UserProfile C:\Users\a and
                    // AllUsersProfile C:\ProgramData gives C:\ProgramData\...\Start Menu\Programs.
                    // String.Replace is case-sensitive, so a case mismatch leaves the per-user
                    // path.
                    string sAllUsersProfile = Environment.GetEnvironmentVariable("AllUsersProfile");
                    string sUserProfile = Environment.GetEnvironmentVariable("UserProfile");
                    string sProgramsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs).Replace(sUserProfile, sAllUsersProfile),
                                                          "CALRELIO [belbera]");
                    if (File.Exists(Path.Combine(sProgramsFolder, "CALRELIO [belbera] Server.lnk")))
                        File.Delete(Path.Combine(sProgramsFolder, "CALRELIO [belbera] Server.lnk"));
                    // The folder is deleted only when it holds no files and no subfolders; the
                    // non-recursive Directory.Delete would throw otherwise.
                    if (Directory.Exists(sProgramsFolder) && Directory.GetFiles(sProgramsFolder).Length == 0 && Directory.GetDirectories(sProgramsFolder).Length == 0)
                        Directory.Delete(sProgramsFolder);
                }
            }
            catch
            {
                // an incorrect 3rd party install can result in an error here,
                // we don't want to halt execution so just continue
            }

            try
            {
                // if studio is selected and installed, remove the server shortcut
                if (Global.ProductConfig.GetComponent("STUDIO").ComponentSelected && Global.ProductConfig.GetComponent("STUDIO").ComponentInstalled)
                {
                    string sAllUsersProfile = Environment.GetEnvironmentVariable("AllUsersProfile");
                    string sUserProfile = Environment.GetEnvironmentVariable("UserProfile");
                    string sProgramsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs).Replace(sUserProfile, sAllUsersProfile),
                                                          "CALRELIO [belbera]");
                    if (File.Exists(Path.Combine(sProgramsFolder, "CALRELIO [belbera] Server.lnk")))
                        File.Delete(Path.Combine(sProgramsFolder, "CALRELIO [belbera] Server.lnk"));
                    if (Directory.Exists(sProgramsFolder) && Directory.GetFiles(sProgramsFolder).Length == 0 && Directory.GetDirectories(sProgramsFolder).Length == 0)
                        Directory.Delete(sProgramsFolder);
                }
            }
            catch
            {
            }

            //If the system was upgraded from 4.2.2(NO BETA), there may be a "CALRELIO blackpoint" folder at the root of the Program Menu.  Remove it.
            //Only remove on upgrade
            if (Global.ScenarioHandler.ExecutionPath == ExecutionPaths.Upgrade)
            {
                // Runs only on upgrade and only for the belbera product type, compared
                // case-insensitively. Unlike the blocks above it has no try, so an error here
                // reaches the caller.
                if (Global.sProductType.Equals("CALRELIO belbera", StringComparison.OrdinalIgnoreCase))
                {
                    // If this lookup returns null or empty, the Programs folder is derived by the
                    // same profile replacement used above.
                    string progMenuPath = DefaultFolderPaths.GetStartMenuProgramsDir();

                    //Fall back to the all users programs folder if the path was not found.
                    if (string.IsNullOrEmpty(progMenuPath))
                    {
                        //Get all user data for admin user
                        string sAllUsersProfile = Environment.GetEnvironmentVariable("AllUsersProfile");
                        string sUserProfile = Environment.GetEnvironmentVariable("UserProfile");
                        progMenuPath = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
                        progMenuPath = progMenuPath.Replace(sUserProfile, sAllUsersProfile);
                    }

                    // Directory.Delete with recursive=true removes the folder and everything
                    // inside it.
                    progMenuPath = Path.Combine(progMenuPath, "CALRELIO blackpoint");
                    if (Directory.Exists(progMenuPath))
                        Directory.Delete(progMenuPath, true);
                }
            }
            #endregion
        }
        private void repair(string file, string path, bool updateProgress, bool forceReplace)
        {
            // Double quotes are stripped so the file name cannot end the quoted msiexec argument
            // early; a null file becomes an empty string.
            string safeFile = (file ?? string.Empty).Replace("\"", string.Empty);

            // repair msi file
            Process p = new Process();
            p.StartInfo.FileName = "msiexec";
            if (forceReplace)
            {
                // msiexec switches: /q runs without UI, /L*v writes a verbose log, and /f repairs
                // with a (reinstall every file), u (user registry) and m (machine registry). The
                // else branch uses o instead of a, which reinstalls only missing or older files.
                p.StartInfo.Arguments = "/q /L*v c:\\logfile.txt /faum \"" + safeFile + "\" /norestart";
            }
            else
            {
                p.StartInfo.Arguments = "/q /L*v c:\\logfile.txt /foum \"" + safeFile + "\" /norestart";
            }

            SourceCodeLog.LogMsg("repair", "Repairing " + file + " . Arguments: " + p.StartInfo.Arguments);
            SC_Trace.Write("Repairing " + file + " . Arguments: " + p.StartInfo.Arguments);

            p.StartInfo.CreateNoWindow = true;
            p.Start();
            // Waits at most 300000 ms, which is 5 minutes, and returns earlier if msiexec exits
            // first.
            p.WaitForExit(300000);

            // HasExited only shows that msiexec finished in time; its exit code is not read. On
            // timeout the process is not stopped and keeps running after this method returns.
            if (p.HasExited)
            {
                SC_Trace.Write("Successfully repaired " + file);
            }
            else
            {
                // timeout occurred before the repair completed
                SC_Trace.Write("Timeout occurred while repairing " + file);
            }
        }
        private void repairOnUpgrade(string file, string path, bool updateProgress)
        {
            string safeFile = (file ?? string.Empty).Replace("\"", string.Empty);

            // repair msi file
            Process p = new Process();
            p.StartInfo.FileName = "msiexec";
            // /fpum reinstalls only missing files and rewrites user and machine registry entries;
            // unlike repair, no log file is requested.
            p.StartInfo.Arguments = "/q /fpum \"" + safeFile + "\" /norestart";
            p.StartInfo.CreateNoWindow = true;
            p.Start();
            int iSleep = 0;
            // Polls once a second for up to 300 checks, about 5 minutes. It then returns without
            // logging whether msiexec finished or is still running.
            while (!p.HasExited && iSleep < 300)
            {
                iSleep++;
                System.Threading.Thread.Sleep(1000);
            }
        }
    }
}
