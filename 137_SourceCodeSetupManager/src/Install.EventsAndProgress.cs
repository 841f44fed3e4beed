/*
 * Handles the uninstall and patch side of setup and turns Windows Installer messages into progress
 * and log output. Log receives "TYPE#text" strings, passes ACTIONSTART text to ShowInfo and
 * PROGRESS fields to ShowProg, and these reach the UI through ProgressMessageUpdateEvent and, via
 * UpdateProg, UpdateComponentProgressEvent. RunUpdate first waits on the installer's global mutex
 * through waitForInstallerMutex, then runs msiexec with a patch file and drives a timed progress
 * bar until it exits. The cleanup methods strip machine.config entries for two framework folders,
 * delete shell registry keys, and uninstall or deregister the components in
 * Global.InstallPackageComponents, logging or tracing failures instead of throwing them.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using SourceCode.Install.Common;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.VariableStore;
using Microsoft.Win32;
using System.Security.AccessControl;
using System.Diagnostics;
using System.Linq;
using SourceCode.Install.Package.Actions;
using SourceCode.Install.Package.Targets;

namespace SourceCode.SetupManager
{
    internal partial class Install
    {
        /// <summary>
        /// Events through which the methods below report to the UI; ProgressMessageUpdateEvent
        /// takes a line of text and UpdateComponentProgressEvent takes a position, a total and a
        /// tick.
        /// </summary>
        public event ComponentEventHandler ComponentProcessingStarted;
        public event ComponentEventHandler ComponentProcessingFinished;
        public event ProgressUpdateEventHandler TotalProgressUpdateEvent;
        public event ProgressSetEventHandler TotalProgressSetEvent;
        public event ProgressMessageUpdateEventHandler ProgressMessageUpdateEvent;
        public event UpdateComponentProgressEventHandler UpdateComponentProgressEvent;
        public event WorkerProcessFinishedEventHandler WorkerProcessFinishedEvent;
        public event HeaderUpdateEventHandler HeaderUpdateEvent;

        /// <summary>
        /// Remove Machine.config entries
        /// </summary>
        public void RemoveMachingConfigEntries()
        {
            // Declared outside both try blocks so each catch can name the file it was working on;
            // it is still empty if building the first path itself throws.
            string ConfigFile = string.Empty;

            #region Remove Machine.Config entries for framework v2.0.50727

            // The two framework folders are cleaned in separate try blocks, so a failure on the
            // first machine.config does not stop the second.
            try
            {
                // Builds %windir%\Microsoft.NET\Framework\v2.0.50727\CONFIG\machine.config; only
                // the Framework folder, not Framework64, is handled in this method.
                ConfigFile = Path.Combine(System.Environment.GetEnvironmentVariable("windir"), "Microsoft.NET\\Framework\\v2.0.50727\\CONFIG\\machine.config");

                // A missing file is logged and skipped rather than treated as an error.
                if (File.Exists(ConfigFile))
                {
                    //remove machine.config entry
                    ConfigUpdateEntry removeSourceCodeConfiguration = new ConfigUpdateEntry("configSections\\section[@name=\'Sourcecode.configuration\']", string.Empty, string.Empty, string.Empty, string.Empty, new string[] { "8" }, false);
                    ConfigUpdateEntry removeSourceCodeDataSmartObjectsClient = new ConfigUpdateEntry("configSections\\section[@name=\'Sourcecode.Data.SmartObjectsClient\']", string.Empty, string.Empty, string.Empty, string.Empty, new string[] { "8" }, false);
                    ConfigUpdateEntry removeSourceCodeWorkflowTaskList = new ConfigUpdateEntry("system.web\\compilation\\assemblies\\add[@Assembly=\'SourceCode.Workflow.TaskList\']", string.Empty, string.Empty, string.Empty, string.Empty, new string[] { "8" }, false);

                    // Each entry names a node by a path with attribute filters; this one names the
                    // element itself rather than a filtered child.
                    ConfigUpdateEntry removeK2SectionGroup = new ConfigUpdateEntry("sourcecode.configuration", string.Empty, string.Empty, string.Empty, string.Empty, new string[] { "8" }, false);

                    // All four entries go into one settings object and are applied by a single
                    // UpdateConfig call below.
                    ConfigUpdateSettings removeMachineConfig = new ConfigUpdateSettings(ConfigFile);
                    removeMachineConfig.ConfigEntries.Add(removeSourceCodeConfiguration);
                    removeMachineConfig.ConfigEntries.Add(removeSourceCodeDataSmartObjectsClient);
                    removeMachineConfig.ConfigEntries.Add(removeSourceCodeWorkflowTaskList);
                    removeMachineConfig.ConfigEntries.Add(removeK2SectionGroup);

                    ConfigFunctions removeFromMachineConfig = new ConfigFunctions(Global.ConfigVariables);

                    removeFromMachineConfig.UpdateConfig(removeMachineConfig);

                    SourceCodeLog.LogMsg("Uninstall", "Machine.config clean success: " + ConfigFile,
                        SourceCodeLog.MSG_ID.COMPONENT_START);
                }
                else
                {
                    SourceCodeLog.LogMsg("Uninstall",
                        "Machine.config does not exist. Skipping cleanup: " + ConfigFile,
                        SourceCodeLog.MSG_ID.COMPONENT_START);
                }
            }
            catch (Exception ex)
            {
                SourceCodeLog.LogMsg("Uninstall", "Machine.config clean failed: " + ConfigFile + " Exception: " + ex.Message,
                    SourceCodeLog.MSG_ID.ERROR);
            }

            #endregion Remove Machine.Config entries for framework v2.0.50727

            #region Remove Machine.Config entries for framework v4.0.30319

            try
            {
                // Same steps for the v4.0.30319 folder with a different entry list: the section
                // name here is cased SourceCode rather than Sourcecode, and an add element under
                // DbProviderFactories is removed.
                ConfigFile = Path.Combine(System.Environment.GetEnvironmentVariable("windir"), "Microsoft.NET\\Framework\\v4.0.30319\\CONFIG\\machine.config");

                if (File.Exists(ConfigFile))
                {
                    //remove machine.config entry
                    ConfigUpdateEntry removeSourceCodeDataSmartObjectsClient = new ConfigUpdateEntry("configSections\\section[@name=\'SourceCode.Data.SmartObjectsClient\']", string.Empty, string.Empty, string.Empty, string.Empty, new string[] { "8" }, false);
                    ConfigUpdateEntry removeJalteTecObjectsDataProvider = new ConfigUpdateEntry("system.data\\DbProviderFactories\\add[@name=\'CALRELIO SmartObjects Data Provider\']", string.Empty, string.Empty, string.Empty, string.Empty, new string[] { "8" }, false);

                    ConfigUpdateSettings removeMachineConfig = new ConfigUpdateSettings(ConfigFile);
                    removeMachineConfig.ConfigEntries.Add(removeSourceCodeDataSmartObjectsClient);
                    removeMachineConfig.ConfigEntries.Add(removeJalteTecObjectsDataProvider);

                    ConfigFunctions removeFromMachineConfig = new ConfigFunctions(Global.ConfigVariables);

                    removeFromMachineConfig.UpdateConfig(removeMachineConfig);

                    SourceCodeLog.LogMsg("Uninstall", "Machine.config clean success: " + ConfigFile,
                        SourceCodeLog.MSG_ID.COMPONENT_START);
                }
                else
                {
                    SourceCodeLog.LogMsg("Uninstall",
                        "Machine.config does not exist. Skipping cleanup: " + ConfigFile,
                        SourceCodeLog.MSG_ID.COMPONENT_START);
                }
            }
            catch (Exception ex)
            {
                SourceCodeLog.LogMsg("Uninstall", "Machine.config clean failed: " + ConfigFile + " Exception: " + ex.Message,
                    SourceCodeLog.MSG_ID.ERROR);
            }

            #endregion Remove Machine.Config entries for framework v4.0.30319
        }

        /// <summary>
        /// Deletes the shell subkeys of three HKEY_CLASSES_ROOT entries, but only when the product
        /// type equals the compared name (ignoring case) and the STUDIO component is recorded as
        /// installed. Each key has its own try block, so a failure on one key is ignored and the
        /// remaining keys are still tried.
        /// </summary>
        private void RemovePointKeys()
        {
            //Remove CALRELIO blackpoint context menu entries
            if (Global.sProductType.Equals("CALRELIO blackpoint", StringComparison.OrdinalIgnoreCase)
                && Global.ProductConfig.GetComponent("STUDIO").ComponentInstalled)
            {
                string[] keyArray = new string[] { @"CALRELIO.Project\shell", @"k2x.process\shell", @"smartobject\shell" };
                foreach (string keyStr in keyArray)
                {
                    try
                    {
                        // Existence is checked first because DeleteSubKeyTree throws when the
                        // subkey is absent.
                        if (Registry.ClassesRoot.OpenSubKey(keyStr) != null)
                        {
                            Registry.ClassesRoot.DeleteSubKeyTree(keyStr);
                        }
                    }
                    catch (Exception)
                    { }
                }
            }
        }

        /// <summary>
        /// Receives log messages from the Manager process
        /// </summary>
        /// <param name="message">Log message that should be handled</param>
        public void Log(String message)
        {

            // Messages arrive as "TYPE#text", for example "PROGRESS#1: 0 2: 100 3: 0 4: 1";
            // items[0] is the type and items[1] the text, and any further '#' in the text splits
            // it into more items.
            String[] items = message.Split('#');

            // INFO lines are logged whole, type prefix included, with "Return value 0" rewritten
            // as "Success", 1 as "Failed" and 3 as "Error".
            if (items[0] == "INFO")
            {
                if (items.Length > 1)
                {
                    String updatedmessage = message.Trim().Replace("Return value 0", "Success");

                    updatedmessage = updatedmessage.Replace("Return value 1", "Failed");
                    updatedmessage = updatedmessage.Replace("Return value 3", "Error");

                    SourceCodeLog.LogMsg(this.ToString(), updatedmessage, SourceCodeLog.MSG_ID.COMPONENT_START);
                }

                return;
            }
            else if (items[0] == "ACTIONDATA")
            {
                // Unlike the other types, ACTIONDATA does not return here and falls through to
                // ShowInfo at the end, which discards it because it contains "ACTIONDATA".
                if (items.Length > 1)
                {
                    SourceCodeLog.LogMsg(this.ToString(), message, SourceCodeLog.MSG_ID.COMPONENT_START);
                }
            }
            else if (items[0] == "ACTIONSTART")
            {
                if (items.Length > 1)
                {
                    SourceCodeLog.LogMsg(this.ToString(), message, SourceCodeLog.MSG_ID.COMPONENT_START);
                }

                // Takes the text after the last ':' and then after the last '.': for "Action
                // 1:Step.Copying files" this gives "Copying files", which ShowInfo shows as the
                // current action.
                string[] statuses = items[1].Split(':');
                int statusInt = statuses.Length;
                string[] uis = statuses[statusInt - 1].Split('.');
                int uiInt = uis.Length;
                string actionName = uis[uiInt - 1];

                ShowInfo(actionName);
                return;
            }
            else if (items[0] == "PROGRESS")
            {
                // Only the field list after '#' goes to ShowProg.
                if (items.Length > 1)
                {
                    ShowProg(items[1]);
                }
                return;
            }
            else if (items[0] == "ERROR")
            {
                if (items.Length > 1)
                {
                    // ERROR and FATALEXIT log only the text, without the type prefix, at error
                    // level.
                    SourceCodeLog.LogMsg(this.ToString(), items[1], SourceCodeLog.MSG_ID.ERROR);
                }
                return;
            }
            else if (items[0] == "FATALEXIT")
            {
                if (items.Length > 1)
                {
                    SourceCodeLog.LogMsg(this.ToString(), items[1], SourceCodeLog.MSG_ID.ERROR);
                }
                return;
            }
            // Any other first item, including a message with no '#', is passed whole to ShowInfo.
            ShowInfo(message);
        }

        /// <summary>
        /// Forwards a message to ProgressMessageUpdateEvent unless it contains any of five
        /// keywords; the test is a case-sensitive substring match, so ordinary text containing
        /// "END" in capitals is dropped as well.
        /// </summary>
        public void ShowInfo(String message)
        {
            if (message.Contains("ACTIONDATA") || message.Contains("END") || message.Contains("COMMONDATA")
                || message.Contains("ACTIONSTART") || message.Contains("INITIALIZE"))
            {
                // do nothing
            }
            else
            {
                ProgressMessageUpdateEvent(message.Trim());
            }
        }

        /// <summary>
        /// Passes position, total and tick straight to UpdateComponentProgressEvent; ShowProg puts
        /// -1 in some slots, as traced there.
        /// </summary>
        public void UpdateProg(int Prog, int iTotal, int iTick)
        {
            UpdateComponentProgressEvent(Prog, iTotal, iTick);
        }

        public void ShowProg(String Progress)
        {
            string oriProgress = Progress;
            String[] items = Progress.Split(':');

            // Fewer than four fields are ignored, and a value that fails to parse throws inside
            // this try and is swallowed by the empty catch, so malformed progress text changes
            // nothing.
            try
            {
                /* status
                      0 == reset progress
                      2 == a specified number of steps have been performed
                      3 == display progress as percentage
                */
                if (items.Length >= 4)
                {
                    // progs is the same split as items; "1: 0 2: 100 3: 0 4: 1" gives "1", " 0 2",
                    // " 100 3", " 0 4", " 1", so each value is followed by the number of the next
                    // field.
                    String[] progs = oriProgress.Split(':');

                    // Trimming that trailing digit and then spaces isolates each value: " 0 4"
                    // gives iTick 0, " 100 3" gives iTotal 100 and " 0 2" gives status 0.
                    int iTick = Convert.ToInt32(progs[3].Trim('4').Trim());
                    int iTotal = Convert.ToInt32(progs[2].Trim('3').Trim());
                    int status = Convert.ToInt32(progs[1].Trim('2').Trim());
                    int progSubtype = Convert.ToInt32(progs[0].Trim(' ').Trim());
                    // Status 3 does nothing; status 0 sends (-1, iTotal, -1) and status 2 sends
                    // (0, -1, iTotal), so in the second case the value parsed as iTotal goes in
                    // the tick slot. Any other status is ignored.
                    switch (status)
                    {
                        // display progress as percentage
                        case 3:
                            break;
                        // reset progress
                        case 0:
                            UpdateProg(-1, iTotal, -1);
                            break;
                        case 2:
                            UpdateProg(0, -1, iTotal);
                            break;
                    }

                } //progress update
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns true when the Windows Installer execution mutex is acquired within timeout
        /// milliseconds, releasing it at once so only availability is tested, and also when the
        /// mutex cannot be opened or has been disposed; it returns false when the wait times out.
        /// </summary>
        private bool waitForInstallerMutex(int timeout)
        {
            Mutex installerMutex = null;
            try
            {
                // The Global\ prefix opens the name across sessions; FullControl covers both the
                // wait and ReleaseMutex.
                installerMutex = Mutex.OpenExisting(@"Global\_MSIExecute", MutexRights.FullControl);
                bool result = installerMutex.WaitOne(timeout, false);
                if (result) installerMutex.ReleaseMutex();
                return result;

                //if the mutex doesn't exist, that is ok, windows installer is not running
            }
            catch (WaitHandleCannotBeOpenedException)
            { }
            catch (ObjectDisposedException)
            { }
            finally
            {
                if (installerMutex != null)
                {
                    installerMutex = null;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs the update.
        /// </summary>
        /// <param name="sUpdateFile">The s update file.</param>
        /// <param name="sProdGuid">The GUID to use when verifying whether the prodcut patch is installed.</param>
        /// <param name="args">The args.</param>
        /// <returns></returns>
        private bool RunUpdate(string sUpdateFile, string sProdGuid, string args)
        {
            // 3 * 60 * 1000 ms is 180000 ms; if the mutex stays busy, the bar is filled, the error
            // logged and false returned without starting msiexec.
            if (waitForInstallerMutex(3 * 60 * 1000)) //wait max 3 minutes
            {
                try
                {
                    // Takes the file name after the last backslash and derives the log name from
                    // it: "C:\p\fix.msp" gives "fix.msp" and the log "<SetupDir>\Log\fix.log".
                    String patchname = sUpdateFile.Substring(sUpdateFile.LastIndexOf("\\") + 1);
                    string sLogFile = System.IO.Path.Combine(System.IO.Path.Combine(Global.ProductConfig.SetupDir, "Log"), patchname.Replace(".msp", ".log"));
                    ProgressMessageUpdateEvent("Updating: " + patchname);

                    // Path.Combine returns sUpdateFile unchanged when it is already rooted, so
                    // both relative and absolute paths resolve.
                    string fullPath = Path.Combine(Environment.CurrentDirectory, sUpdateFile);
                    Process process = new Process();
                    // /q runs without UI, /lvx writes a verbose log with extra debug data to
                    // sLogFile, /p applies the patch, and args is appended after them.
                    process.StartInfo.Arguments = "/q /lvx \"" + sLogFile + "\"" + " /p \"" + fullPath + "\" " + args;
                    SourceCodeLog.LogMsg("RunUpdate", "msiexec arguments: " + process.StartInfo.Arguments, SourceCodeLog.MSG_ID.COMPONENT_START);
                    process.StartInfo.FileName = "msiexec";
                    // The working directory is fullPath up to its last backslash, the folder
                    // holding the patch.
                    process.StartInfo.WorkingDirectory = fullPath.Substring(0, fullPath.LastIndexOf('\\'));
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.Start();

                    // show progress bar marquee style
                    int counter = 0;
                    // The bar shows counter out of UPDATE_TIMEOUT; each pass adds one and sleeps
                    // 100 ms, so the loop ends after about UPDATE_TIMEOUT tenths of a second even
                    // if msiexec is still running.
                    UpdateComponentProgressEvent(0, UPDATE_TIMEOUT, 1);
                    int timeout = UPDATE_TIMEOUT;

                    while (!process.HasExited && counter < timeout)
                    {
                        counter++;
                        UpdateComponentProgressEvent(counter, UPDATE_TIMEOUT, 1);
                        Thread.Sleep(100);
                    }

                    //timeout occured
                    if (!process.HasExited)
                    {
                        //wait another 3 minutes to see if the process completes
                        if (!process.WaitForExit(3 * 60 * 1000))
                        {
                            SourceCodeLog.LogMsg("RunUpdate", "Timeout while waiting for patch to finish during extra 3 minutes: " + fullPath, SourceCodeLog.MSG_ID.WARNING);
                        }
                        else
                        {
                            SourceCodeLog.LogMsg("RunUpdate", "Patch for file: " + fullPath + " completed during extra 3 minutes.", SourceCodeLog.MSG_ID.COMPONENT_START);
                        }
                    }

                    // Success here means only that msiexec exited; its exit code is not read.
                    if (process.HasExited)
                    {
                        SourceCodeLog.LogMsg("RunUpdate", "RunUpdate: Success", SourceCodeLog.MSG_ID.COMPONENT_START);
                    }

                    // The bar is set to full on every path out of this method, including the
                    // exception and mutex-timeout branches.
                    UpdateComponentProgressEvent(UPDATE_TIMEOUT, UPDATE_TIMEOUT, 1);

                    // The result comes from checking that the patch GUID read from the .msp is
                    // registered for sProdGuid, not from the process outcome.
                    if (InstallChecker.IsProductPatchInstalled(sProdGuid, InstallChecker.GetmspGUID(sUpdateFile)))
                    {
                        return true;
                    }
                    SourceCodeLog.LogMsg("RunUpdate", "The patch was not installed.", SourceCodeLog.MSG_ID.ERROR);
                    return false;
                }
                catch (Exception ex)
                {
                    SourceCodeLog.LogMsg("RunUpdate", "Exception occurred while trying to run patch: " + sUpdateFile + " Exception Type: " + ex.GetType().Name + " Exception Msg: " + ex.Message + " Stacktrace: " + ex.StackTrace, SourceCodeLog.MSG_ID.ERROR);
                    UpdateComponentProgressEvent(UPDATE_TIMEOUT, UPDATE_TIMEOUT, 1);
                    return false;
                }
            }
            else
            {
                UpdateComponentProgressEvent(UPDATE_TIMEOUT, UPDATE_TIMEOUT, 1);
                SourceCodeLog.LogMsg("RunUpdate", "A timeout occured while waiting for the Windows Installer mutex. Please run the patch again later to solve the problem for file: " + sUpdateFile, SourceCodeLog.MSG_ID.ERROR);
                return false;
            }
        }
        /// <summary>
        /// Runs each package component with its action set to Uninstall, after refreshing its
        /// variables from a new collection built on Global.ConfigVariables; an exception from one
        /// component is traced as a warning and the loop moves on to the next.
        /// </summary>
        private void RemovePackage()
        {
            //Choosing to uninstall a package means to run a Remove-like behaviour of all components 
            foreach (var component in Global.InstallPackageComponents)
            {
                SC_Trace.Write("Uninistall: {0}", component);
                try
                {
                    component.UpdateVariables(new VariableCollection(Global.ConfigVariables));
                    component.ComponentAction = SourceCode.Install.Package.Components.ComponentAction.Uninstall;
                    component.Execute(true);
                }
                catch (Exception ex)
                {
                    SC_Trace.WriteWarning("Could not uninstall component: {0}, {1}", component, ex.ToString());
                }
            }
        }

        /// <summary>
        /// Collects, across all components, every target whose action is a ControlUtil, then
        /// uninstalls each through IUninstallAble and marks the target Remove. An action that does
        /// not implement IUninstallAble is skipped by the null-conditional call but its target is
        /// still marked Remove. One try surrounds both phases, so the first exception stops the
        /// remaining deregistrations.
        /// </summary>
        private void DeregisterControls()
        {
            ProgressMessageUpdateEvent("Deregister Smartforms Controls...");
            SC_Trace.Write("Start deregister controls.");

            try
            {
                var controlUtilTargets = new List<ITarget>();
                foreach (var component in Global.InstallPackageComponents)
                {
                    // Variables are refreshed before Targets is read, as in RemovePackage.
                    component.UpdateVariables(new VariableCollection(Global.ConfigVariables));
                    var actionElements = component.Targets.Where(t => t.Action is ControlUtil).ToList();
                    actionElements.ForEach(controlUtilTarget => controlUtilTargets.Add(controlUtilTarget));
                }

                controlUtilTargets.ForEach(controlUtil =>
                {
                    ProgressMessageUpdateEvent(string.Format("Deregister {0}", controlUtil.Action.Name));
                    (controlUtil.Action as IUninstallAble)?.Uninstall(controlUtil);
                    controlUtil.Attribute = TargetAttribute.Remove;
                });
            }
            catch (Exception e)
            {
                SC_Trace.WriteWarning("Could not deregister all controls. Exception: {0}", e.Message);
            }

            SC_Trace.Write("Done deregistering controls.");
        }
    }
}
