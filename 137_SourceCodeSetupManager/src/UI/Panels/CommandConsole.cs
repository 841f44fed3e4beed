/*
 * Shows a read-only text console as the last panel of the setup wizard and runs the configuration
 * work for the current command. On activation it hides the navigation buttons and fills the text
 * box from the shared console text. For Install, Upgrade, Remove or Configure it stops services
 * and processes as that command needs, builds a ConfigurationWorker, subscribes to its events and
 * starts it. Worker callbacks are moved onto the UI thread with Invoke, appended to the console
 * with repeated lines dropped, and tallied as warnings and errors. When the worker finishes, a
 * summary is shown, and if there were no errors, or unattended exit is set, FinishPanel writes the
 * report, clears registry entries when multi-tenant, copies the log and exits.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;

using Microsoft.Win32;

using SourceCode.Install.Common;
using SourceCode.Install.Configuration;
using SourceCode.Install.Logging;

namespace SourceCode.SetupManager.UI.Panels
{
    /// <summary>
    /// Handles all output and console functions.
    /// </summary>
    public class CommandConsole : ContentBasePanel
    {
        /// <summary>
        /// A new worker is created by initializeConfigurationWorker in each command branch of
        /// ActivatePanel; until then this is null.
        /// </summary>
        private SourceCode.SetupManager.Files.ConfigurationWorker _configurationWorker;
        /// <summary>
        /// Raised only in UpdateComponentFinished and read by ConfigCompleted to pick the summary
        /// text and decide whether to exit on its own. Nothing here resets either count.
        /// </summary>
        private int iErrorCount;
        private int iWarningCount;
        // Required designer variable.
        System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Read-only multiline box holding all output. stopProductServices writes to its Text
        /// directly, while worker messages go through SetConsoleText.
        /// </summary>
        private System.Windows.Forms.TextBox txtConsole;

        /// <summary>
        /// 
        /// </summary>
        public CommandConsole()
        {
            // This call is required by the Windows Form Designer.
            InitializeComponent();
            LocalizePanel();
            Config.setMachineSpecificVariables();
        }

        /// <summary>
        /// Loads the heading text and the help index and topic keys from the localized string
        /// table.
        /// </summary>
        public override void LocalizePanel()
        {
            this.lblHeading.Text = Global.GetString("COMMANDCONSOLE_HEADING");

            _helpIndex = Global.GetString("COMMANDCONSOLE_INDEX");
            _helpTopic = Global.GetString("COMMANDCONSOLE_HELP");
        }

        /// <summary>
        /// Ends the setup run. An install report is written only for Install and Upgrade, and the
        /// trace log is copied only when the logger is an InstallTrace. The method returns true in
        /// every case, because Application.Exit only asks the message loops to close and control
        /// still comes back here.
        /// </summary>
        public override bool FinishPanel()
        {

            // User is done with the form, now we need to restore settings if required, and exit
            switch (Global.ScenarioHandler.AppArgs.Command)
            {
                case CommandSwitch.Install:
                case CommandSwitch.Upgrade:
                    SourceCode.Install.Common.Classes.InstallReport.WriteInstallReport(Global.ProductConfig, Global_Setup.SystemInfo);
                    break;
            }

            // WipeRegistry does nothing unless Global.MultiTenant is set, so it can be called for
            // every command.
            WipeRegistry();

            // Copy the log file if using the InstallTrace
            if (Log.Logger is InstallTrace)
            {
                // SetupDir\Log is the same folder that ConfigCompleted shows to the user as the
                // log location.
                string logDir = System.IO.Path.Combine(Global.ProductConfig.SetupDir, "Log");
                ((InstallTrace)Log.Logger).CopyLog(logDir);
            }
            Log.Write("Exiting Application.");
            System.Windows.Forms.Application.Exit();

            return true;
        }

        /// <summary>
        /// Runs only in multi-tenant mode, in three passes. First it removes uninstall entries
        /// whose Publisher equals a fixed string. Then it removes Windows Installer product entries
        /// whose ProductName starts with a fixed prefix. Last it removes the SourceCode trees under
        /// both the native and WOW6432Node views. All passes share one try block, so the first
        /// exception logs an error and skips every later pass.
        /// </summary>
        public static void WipeRegistry()
        {
            if (Global.MultiTenant)
            {
                try
                {
                    // Opened writable because matching subkeys are deleted inside the loop.
                    // GetSubKeyNames returns an array, so deleting entries does not disturb the
                    // iteration.
                    Microsoft.Win32.RegistryKey oProgramsKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall", true);
                    foreach (string s in oProgramsKey.GetSubKeyNames())
                    {
                        // If a subkey cannot be opened, OpenSubKey yields null, the
                        // null-conditional gives a null value, and that entry is skipped.
                        object oDisplayName = oProgramsKey.OpenSubKey(s)?.GetValue("Publisher");
                        if (oDisplayName != null && oDisplayName.ToString() == "SourceCode Technology Holdings, Inc.")
                        {
                            Log.Write(string.Format("Delete key: {0}", s));
                            // DeleteSubKey only removes a key with no subkeys. A matching entry
                            // that has children raises an exception, which the outer catch logs.
                            oProgramsKey.DeleteSubKey(s);
                        }
                    }

                    // Product registrations under HKEY_CLASSES_ROOT are opened writable so that
                    // matching ones can be deleted.
                    Microsoft.Win32.RegistryKey oProgramsKeyInstaller = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"Installer\Products", true);
                    foreach (string s in oProgramsKeyInstaller.GetSubKeyNames())
                    {
                        var subProgramsKey = oProgramsKeyInstaller.OpenSubKey(s, true);
                        object oDisplayName = subProgramsKey?.GetValue("ProductName");
                        if (oDisplayName != null)
                        {
                            // The prefix test uses String.StartsWith(string), which is
                            // case-sensitive.
                            if (oDisplayName.ToString().StartsWith("K2 "))
                            {
                                //Delete subkey under installer as well!
                                var oSourceListKey = subProgramsKey.OpenSubKey("SourceList", true);
                                if (oSourceListKey != null)
                                {
                                    // Media and Net are deleted first, with false so that a
                                    // missing one is not an error. DeleteSubKey will not remove
                                    // SourceList while it still has subkeys.
                                    oSourceListKey.DeleteSubKey("Media", false);
                                    oSourceListKey.DeleteSubKey("Net", false);
                                    subProgramsKey.DeleteSubKey("SourceList", false);
                                }
                                // The product key is deleted only after its SourceList is gone.
                                // Any other child key still under it makes this call throw into
                                // the outer catch.
                                oProgramsKeyInstaller.DeleteSubKey(s);
                                Log.Write(string.Format("Delete key: {0}", s));
                            }
                        }
                    }

                    // DeleteSubKeyTree throws when the named key does not exist. If the native
                    // SourceCode key is absent, the WOW6432Node tree is therefore not reached.
                    Microsoft.Win32.RegistryKey oBaseSoftwareKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE", true);
                    oBaseSoftwareKey.DeleteSubKeyTree("SourceCode");
                    oBaseSoftwareKey.DeleteSubKeyTree(@"WOW6432Node\SourceCode"); 
                }
                catch (Exception err)
                {
                    // The failure is only logged, and FinishPanel goes on to copy the log and
                    // exit.
                    Log.WriteError(string.Format("Could not wipe registry: {0}", err));
                }
            }
        }

        /// <summary>
        /// Turns the panel into a final progress view and starts the worker for the current
        /// command. Each branch disables OK and application cancel before DoWork, and only
        /// ConfigCompleted enables them again. For any other command no worker is started.
        /// </summary>
        public override void ActivatePanel()
        {
            base.ActivatePanel();
            // Make sure that we don't keep switching back to a back button that no longer exists
            InstallForm.btnNext.Visible = false;
            InstallForm.btnBack.Visible = false;
            InstallForm.btnCancel.Visible = false;

            // give us an 'OK' button
            InstallForm.btnOk.Visible = true;
            InstallForm.lblTitle.Text = Global.GetString("COMMANDCONSOLE_HEADING");
            // Starts from the console text gathered earlier in the run; later output is appended
            // after it.
            this.txtConsole.Text = Global.sConsoleText;
            //make sure no text is selected, to avoid this thing flashing blue..!
            this.txtConsole.Select(0, 0);

            switch (Global.ScenarioHandler.AppArgs.Command)
            {
                case CommandSwitch.Install:
                    initializeConfigurationWorker();
                    InstallForm.CanCancelApp = false;
                    InstallForm.btnOk.Enabled = false;
                    // Install starts the worker without stopping services or processes first.
                    _configurationWorker.DoWork();
                    break;
                case CommandSwitch.Upgrade:
                    // These shared product settings change before the worker is created, so the
                    // worker is built against upgrade values.
                    Global.ProductConfig.InstallType = Global.ProductConfig.InstallRoute;
                    // we need to change the UI type to upgrade if we're upgrading
                    Global.ProductConfig.UItype = UITYPE.UPGRADE;
                    stopProductServices();
                    StopProcesses();
                    // Only Upgrade runs setHostServerArgs. It sets the [HOSTSERVERARGS] variable
                    // before the worker is created.
                    setHostServerArgs();
                    initializeConfigurationWorker();
                    InstallForm.CanCancelApp = false;
                    InstallForm.btnOk.Enabled = false;
                    _configurationWorker.DoWork();
                    break;
                case CommandSwitch.Remove:
                    stopProductServices();
                    StopProcesses();
                    initializeConfigurationWorker();
                    InstallForm.CanCancelApp = false;
                    InstallForm.btnOk.Enabled = false;
                    _configurationWorker.DoWork();
                    break;
                case CommandSwitch.Configure:
                    stopProductServices();
                    StopProcesses();
                    initializeConfigurationWorker();
                    InstallForm.CanCancelApp = false;
                    InstallForm.btnOk.Enabled = false;
                    // Configure also shows the configuring heading. Refresh repaints the label at
                    // once instead of waiting for a later paint message.
                    lblHeading.Text = Global.GetString("PROGRESS_CONFIGURING");
                    lblHeading.Refresh();
                    _configurationWorker.DoWork();
                    break;
            }
        }

        /// <summary>
        /// Stops each configured service that is running, whose RunningState flag is false, and
        /// that belongs to at least one selected component type. Names pass through
        /// Config.ReplaceVars first so that placeholders resolve. StopService is given 30 as its
        /// limit. A failure is only written to the console and is not raised. These lines skip
        /// SetConsoleText's duplicate check.
        /// </summary>
        private void stopProductServices()
        {
            // make sure the product service are all stopped before we apply updates
            // as this will allow us to delete files that are otherwise locked.
            this.txtConsole.Text += "Stopping Product Services..." + System.Environment.NewLine;
            for (int i = 0; i < Global.ProductConfig.ProductServices.Count; i++)
            {
                string ServiceName = Config.ReplaceVars(Global.ProductConfig.ProductServices[i].ServiceName);
                if (SourceCode.Install.Common.Services.IsServiceRunning(System.Environment.MachineName, ServiceName))
                {
                    if (!Global.ProductConfig.ProductServices[i].RunningState)
                    {
                        // The loop does not break after a stop, so a service tied to two selected
                        // component types is requested and reported once for each.
                        foreach (string sName in Global.ProductConfig.ProductServices[i].ComponentType)
                        {
                            if (Global.ProductConfig.GetComponent(sName).ComponentSelected)
                            {
                                this.txtConsole.Text += "Stopping " + ServiceName + System.Environment.NewLine;
                                if (SourceCode.Install.Common.Services.StopService(System.Environment.MachineName, ServiceName, 30))
                                {
                                    this.txtConsole.Text += "Stopped " + ServiceName + System.Environment.NewLine;
                                }
                                else
                                {
                                    this.txtConsole.Text += "Failed to stop " + ServiceName + System.Environment.NewLine;
                                }
                            }
                        }
                    }
                }
            }

            this.txtConsole.Text += "Done Stopping Product Services." + System.Environment.NewLine;
        }

        /// <summary>
        /// Temporary function until we implement a process list, that will work with symbolic link checks.
        /// </summary>
        /// <param name="processname"></param>
        /// <returns></returns>
        private System.Diagnostics.Process GetAProcess(string processname)
        {
            System.Diagnostics.Process[] oProcesses = System.Diagnostics.Process.GetProcessesByName(processname);
            if (oProcesses.Length > 0)
                return oProcesses[0];
            return null;
        }

        /// <summary>
        /// For each configured process that IsProcessRunning reports by name and description, kills
        /// one instance once a selected component type is found. The break after Kill, whether it
        /// succeeds or throws, leaves the component loop, so each entry gets at most one kill
        /// attempt. Exceptions from Kill are discarded.
        /// </summary>
        private void StopProcesses()
        {

            for (int i = 0; i < Global.ProductConfig.ProductProcesses.Count; i++)
            {
                // If the process is running and the user has selected the component, we need to stop it.
                if (Processes.IsProcessRunning(Global.ProductConfig.ProductProcesses[i].ProcessName, Global.ProductConfig.ProductProcesses[i].ProcessDescription))
                {
                    foreach (string sName in Global.ProductConfig.ProductProcesses[i].ComponentType)
                    {
                        if (Global.ProductConfig.GetComponent(sName).ComponentSelected)
                        {
                            string sProc = Global.ProductConfig.ProductProcesses[i].ProcessName;
                            // This second check is by name only. If it fails, the loop moves on to
                            // the next component type.
                            if (Processes.IsProcessRunning(sProc))
                            {
                                try
                                {
                                    GetAProcess(sProc)?.Kill();
                                    break;
                                }
                                catch
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Reads the host server arguments from the SERVER component and publishes them as
        /// [HOSTSERVERARGS]. If the lookup throws, it logs the exception and uses a built-in
        /// template whose bracketed placeholders are left unexpanded here.
        /// </summary>
        private void setHostServerArgs()
        {
            try
            {
                Global.sHostServerArgs = Global.ProductConfig.GetComponent("SERVER").HostServerArgs;
            }
            catch (Exception err)
            {
                Log.Write("Could not set hostserver arguments, exception: {0}", err.ToString());
                Global.sHostServerArgs = "-i -ServiceName:\"[SERVICE_NAME]\" -displayName:\"[SERVICE_NAME]\" -BinaryPath:\"[INSTALLDIR]Host Server\\Bin\\K2HostServer.exe\" -User:[USERSNAME] -Password:[USERSPASS] -Description:\"[SERVICE_NAME] Service\"";
            }

            // Runs on both paths, so [HOSTSERVERARGS] is set whenever this method runs.
            Config.SetVariable("[HOSTSERVERARGS]", Global.sHostServerArgs);
        }

        /// <summary>
        /// Runs the base OK handling, then FinishPanel, which exits the application. The base
        /// result is returned, not FinishPanel's.
        /// </summary>
        public override bool PanelOkAction()
        {
            bool bRV = base.PanelOkAction();
            FinishPanel();
            return bRV;
        }

        /// <summary>
        /// Writes without an Invoke check, so it must be called on the UI thread.
        /// </summary>
        private void _worker_RunningProcs(string message)
        {
            SetConsoleText(message);
        }
        /// <summary>
        /// Since we sometimes set latest line multiple times when a sql error happens, we check if the line is the same as the last and prevent setting it more then once.
        /// </summary>
        string prevMessage = "";
        /// <summary>
        /// Appends a message unless it equals the previous one after trimming and lower-casing. For
        /// example, "Done\r\n" after "done" is skipped. Only the last message is remembered, so A,
        /// B, A shows all three. Because prevMessage starts empty, an empty or whitespace-only
        /// first message is dropped. The control is touched directly, so this must run on the UI
        /// thread.
        /// </summary>
        private void SetConsoleText(string message)
        {
            if (prevMessage.Trim().ToLower() != message.Trim().ToLower())
            {
                //Causes the text box to be updated.
                this.txtConsole.SuspendLayout();
                this.txtConsole.AppendText(message);
                // Keep a reference of the value
                prevMessage = message;
                // Ensure the caret is at the bottom of the control.
                this.txtConsole.SelectionStart = this.txtConsole.TextLength;
                //always scroll to the bottom...
                this.txtConsole.ScrollToCaret();
                this.txtConsole.ResumeLayout();
            }
        }

        /// <summary>
        /// When Program.AllowSys is set, only the event name is logged and no UI is touched.
        /// Otherwise the update is sent to the UI thread. The other worker handlers follow the same
        /// pattern.
        /// </summary>
        private void _worker_ComponentProcessingStarted(ComponentEventHandlerArgs args)
        {
            if (Program.AllowSys)
            {
                Log.Write("_worker_ComponentProcessingStarted");
                return;
            }

            // Invoke is synchronous, so the worker thread waits until the UI method has returned.
            if (this.InvokeRequired)
                this.Invoke(new UpdateRowDelegate(this.UpdateRowStarted), new object[] { args.Index, args.Action, args.Successful });
            else
                this.UpdateRowStarted(args.Index, args.Action, args.Successful);
        }

        private void _worker_TotalProgressSetEvent(int max)
        {
        }

        private void _worker_TotalProgressUpdateEvent(ProgressUpdateEventHandlerArgs args)
        {
        }
        private void _worker_ComponentProcessingFinished(ComponentEventHandlerArgs args)
        {
            if (Program.AllowSys)
            {
                Log.Write("_worker_ComponentProcessingFinished");
                return;
            }

            if (this.InvokeRequired)
                this.Invoke(new UpdateRowDelegate(this.UpdateRowFinished), new object[] { args.Index, args.Action, args.Successful });
            else
                this.UpdateRowFinished(args.Index, args.Action, args.Successful);
        }

        private void UpdateRowStarted(int index, string action, bool successful)
        {
        }

        private void UpdateRowFinished(int index, string action, bool successful)
        {
        }

        private void _worker_ProgressMessageUpdateEvent(string message)
        {
            if (Program.AllowSys)
            {
                Log.Write("_worker_ProgressMessageUpdateEvent");
                return;
            }

            if (this.InvokeRequired)
                this.Invoke(new UpdateMessageDelegate(this.UpdateInstallMessage), new object[] { message });
            else
                this.UpdateInstallMessage(message);
        }

        /// <summary>
        /// Adding a newline does not affect duplicate detection, because SetConsoleText trims
        /// before it compares.
        /// </summary>
        private void UpdateInstallMessage(string message)
        {
            SetConsoleText(message + System.Environment.NewLine);
        }

        private void _worker_UpdateComponentProgressEvent(int iProg, int iTotal, int iTick)
        {
        }

        private void _worker_WorkerProcessFinishedEvent()
        {
            // Runs InstallationDone on the UI thread, since it touches the heading label.
            if (this.InvokeRequired)
                this.Invoke(new InstallationComplete(InstallationDone));
            else
                InstallationDone();
        }

        /// <summary>
        /// Shows the configuring heading and calls DoWork on the current worker, so a worker must
        /// already exist.
        /// </summary>
        private void InstallationDone()
        {
            lblHeading.Text = Global.GetString("PROGRESS_CONFIGURING");
            lblHeading.Refresh();
            _configurationWorker.DoWork();
        }

        /// <summary>
        /// When called from another thread, it re-invokes itself through lblHeading. That second
        /// call takes the direct branch on the UI thread.
        /// </summary>
        private void _worker_HeaderUpdateEvent(string message)
        {
            if (Program.AllowSys)
            {
                Log.Write("_worker_HeaderUpdateEvent");
                return;
            }

            if (lblHeading.InvokeRequired)
            {
                lblHeading.Invoke(new HeaderUpdateEventHandler(_worker_HeaderUpdateEvent), new object[] { message });
            }
            else
            {
                lblHeading.Text = message;
                lblHeading.Refresh();
            }
        }

        /// <summary>
        /// Creates a new worker and subscribes this panel to its events, so it must run before
        /// DoWork. There are two overloads of each ComponentProcessing handler, and the compiler
        /// binds the one whose parameter type matches the delegate.
        /// Config.DoUnattendedInstallBlocksIfNeeded runs last, before ActivatePanel starts the
        /// work.
        /// </summary>
        private void initializeConfigurationWorker()
        {
            _configurationWorker = new SourceCode.SetupManager.Files.ConfigurationWorker();
            _configurationWorker.ComponentProcessingStarted += new SourceCode.SetupManager.Files.ConfigComponentEventHandler(_worker_ComponentProcessingStarted);
            _configurationWorker.ComponentProcessingFinished += new SourceCode.SetupManager.Files.ConfigComponentEventHandler(_worker_ComponentProcessingFinished);
            _configurationWorker.AddComponentEvent += new SourceCode.SetupManager.Files.AddComponentEventHandler(_worker_AddComponentEvent);
            // The finished event goes to _ConfigWorker_WorkerProcessFinishedEvent, which leads to
            // ConfigCompleted and possibly to exit.
            _configurationWorker.WorkerProcessFinishedEvent += new WorkerProcessFinishedEventHandler(this._ConfigWorker_WorkerProcessFinishedEvent);
            _configurationWorker.UpdateComponentProgressEvent += new UpdateComponentProgressEventHandler(_worker_UpdateComponentProgressEvent);
            _configurationWorker.TotalProgressSetEvent += new ProgressSetEventHandler(_worker_TotalProgressSetEvent);
            _configurationWorker.TotalProgressUpdateEvent += new ProgressUpdateEventHandler(_worker_TotalProgressUpdateEvent);
            _configurationWorker.ProgressMessageUpdateEvent += new ProgressMessageUpdateEventHandler(_worker_ProgressMessageUpdateEvent);
           
            Config.DoUnattendedInstallBlocksIfNeeded();

        }

        private void _worker_AddComponentEvent(string sName, string sValue, int iRef)
        {
            if (Program.AllowSys)
            {
                Log.Write("_worker_AddComponentEvent");
                return;
            }

            if (this.InvokeRequired)
                this.Invoke(new AddComponentProgressDelegate(this.AddComponentProgress), new object[] { sName, sValue, iRef });
            else
                AddComponentProgress(sName, sValue, iRef);
        }

        /// <summary>
        /// Shows the entry as "name - value" on its own line, subject to the duplicate check.
        /// </summary>
        private void AddComponentProgress(string sName, string sValue, int iRef)
        {
            SetConsoleText(sName + " - " + sValue + System.Environment.NewLine);
        }

        private void _worker_ComponentProcessingStarted(SourceCode.SetupManager.Files.ConfigComponentEventHandlerArgs args)
        {
            if (Program.AllowSys)
            {
                Log.Write("_worker_ComponentProcessingStarted");
                return;
            }

            if (this.InvokeRequired)
                this.Invoke(new UpdateConfigProgressDelegate(this.UpdateComponentStarted), new object[] { args.Action, args.Started, args.Successful, args.HasWarning, args.HasError });
            else
                this.UpdateComponentStarted(args.Action, args.Started, args.Successful, args.HasWarning, args.HasError);
        }

        private void UpdateComponentStarted(string sItem, bool bCfg, bool bSuccess, bool bWarning, bool bError)
        {
        }

        private void _worker_ComponentProcessingFinished(SourceCode.SetupManager.Files.ConfigComponentEventHandlerArgs args)
        {
            if (Program.AllowSys)
            {
                Log.Write("_worker_ComponentProcessingFinished");
                return;
            }

            if (this.InvokeRequired)
                this.Invoke(new UpdateConfigProgressDelegate(this.UpdateComponentFinished), new object[] { args.Action, args.Started, args.Successful, args.HasWarning, args.HasError });
            else
                this.UpdateComponentFinished(args.Action, args.Started, args.Successful, args.HasWarning, args.HasError);
        }

        /// <summary>
        /// Counts per finished event, so one event with both flags set adds one to each count.
        /// </summary>
        private void UpdateComponentFinished(string sItem, bool bCfg, bool bSuccess, bool bWarning, bool bError)
        {
            if (bWarning)
                iWarningCount++;
            if (bError)
                iErrorCount++;
        }

        /// <summary>
        /// Moves completion onto the UI thread, because ConfigCompleted changes controls and
        /// buttons.
        /// </summary>
        private void _ConfigWorker_WorkerProcessFinishedEvent()
        {
            if (this.InvokeRequired)
                this.Invoke(new ConfigCompletedDelegate(this.ConfigCompleted));
            else
                ConfigCompleted();
        }

        /// <summary>
        /// Writes the summary. For example, 2 warnings and 0 errors prints "Configuration completed
        /// with 2 component warnings and 0 component errors..." and then FinishPanel runs, because
        /// warnings alone do not stop the automatic exit. Any error keeps the panel open with OK
        /// enabled, unless AlwaysExitUnattended is set.
        /// </summary>
        private void ConfigCompleted()
        {
            if (iErrorCount > 0 || iWarningCount > 0)
                SetConsoleText(System.Environment.NewLine + System.Environment.NewLine + "Configuration completed with " + iWarningCount + " component warnings and " + iErrorCount + " component errors, please check the log file for more details." + System.Environment.NewLine + System.Environment.NewLine);
            else
                SetConsoleText(System.Environment.NewLine + System.Environment.NewLine + "Configuration completed." + System.Environment.NewLine + System.Environment.NewLine);

            //Get the correct log file name
            string logFile = "";
            // The log path is the current log's file name placed under SetupDir\Log, where
            // FinishPanel copies the log. If Log.LogFileName is null, Path.Combine throws and only
            // the log line is skipped.
            try
            {
                logFile = Path.GetFileName(Log.LogFileName);
                logFile = Path.Combine(Path.Combine(Global.ProductConfig.SetupDir, "Log"), logFile);
                SetConsoleText("Log File: " + logFile + System.Environment.NewLine + System.Environment.NewLine);
            }
            catch { /* do nothing */ }

            // OK and cancel come back only here, after the worker reports it is finished.
            InstallForm.btnOk.Enabled = true;
            InstallForm.CanCancelApp = true;
            InstallForm.btnOk.Focus();
            if (iErrorCount == 0 || Global.ProductConfig.AlwaysExitUnattended)
            {
                FinishPanel();
            }
        }

        /// <summary>
        /// Disposes the designer components, then lets the base panel release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.txtConsole = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            this.lblHeading.Font = new System.Drawing.Font("Verdana", 12F);
            this.lblHeading.Location = new System.Drawing.Point(20, 20);
            this.lblInfo.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblInfo.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.lblInfo.Location = new System.Drawing.Point(21, 318);
            this.lblInfo.MaximumSize = new System.Drawing.Size(0, 0);
            this.lblInfo.MinimumSize = new System.Drawing.Size(0, 0);
            this.lblInfo.Size = new System.Drawing.Size(510, 51);
            this.txtConsole.BackColor = System.Drawing.Color.White;
            this.txtConsole.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtConsole.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtConsole.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(63)))), ((int)(((byte)(76)))));
            this.txtConsole.Location = new System.Drawing.Point(20, 58);
            this.txtConsole.Multiline = true;
            this.txtConsole.Name = "txtConsole";
            this.txtConsole.ReadOnly = true;
            this.txtConsole.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtConsole.Size = new System.Drawing.Size(508, 244);
            this.txtConsole.TabIndex = 14;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(249)))), ((int)(((byte)(250)))), ((int)(((byte)(248)))));
            this.Controls.Add(this.txtConsole);
            this.Name = "CommandConsole";
            this.Controls.SetChildIndex(this.lblInfo, 0);
            this.Controls.SetChildIndex(this.txtConsole, 0);
            this.Controls.SetChildIndex(this.lblHeading, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// Delegate types used to send worker callbacks to the UI thread through Control.Invoke.
        /// Each matches the signature of the method it wraps.
        /// </summary>
        public delegate void InstallationComplete();
        public delegate void ConfigCompletedDelegate();
        public delegate void UpdateConfigProgressDelegate(string sItem, bool bCfg, bool bSuccess, bool bWarning, bool bError);
        public delegate void AddComponentProgressDelegate(string sName, string sValue, int iRef);
        public delegate void UpdateRowDelegate(int index, string action, bool successful);
        public delegate void UpdateMessageDelegate(string message);
    }
}
