/*
 * Runs the last setup page: when it is shown, the command-line command decides which workers
 * start, their progress events are moved onto the UI thread, and their text is appended to a
 * read-only console box. Install, upgrade and remove run the installer worker first, and its
 * finished event starts the configuration worker. Configure stops services and processes and then
 * runs the configuration worker alone. Finish events from configuration components count warnings
 * and errors, which the completion handler reports and uses to decide whether to exit by itself.
 * Finishing writes an install report for install or upgrade, may wipe registry entries, copies the
 * log and exits the application.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.IO;
using System.ServiceProcess;
using Microsoft.Win32;
using System.DirectoryServices;
using System.Xml.XPath;
using System.Data.SqlClient;
using System.Linq;

using SourceCode.Install.Common;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.IS;
using SourceCode.Install.IO;
using SourceCode.Install.Logging;
using SourceCode.Install.Windows;
using SourceCode.Install.VariableStore;
using SourceCode.SetupManager.Files;
using SourceCode.SetupManager.Common;
using SourceCode.Configuration.Authoring;

namespace SourceCode.SetupManager.Panels
{
    public partial class CommandConsole : ContentBasePanel
    {   
        /// <summary>
        /// Delegate types passed to Control.Invoke so that worker callbacks run on the UI thread;
        /// each one matches the signature of the handler it wraps.
        /// </summary>
        public delegate void UpdateRowDelegate(int index, string action, bool successful);
        public delegate void UpdateMessageDelegate(string message);
        public delegate void UpdateConfigProgressDelegate(string sItem, bool bCfg, bool bSuccess, bool bWarning, bool bError);
        public delegate void ConfigCompletedDelegate();
        /// <summary>
        /// A delegate type, not a method; it wraps InstallationDone for Invoke.
        /// </summary>
        public delegate void InstallationComplete();
        public delegate void AddComponentProgressDelegate(string sName, string sValue, int iRef);

        /// <summary>
        /// Created by initializeInstallWorker, which only the Install, Upgrade and Remove paths
        /// call.
        /// </summary>
        private InstallerWorker _installWorker = null;
        /// <summary>
        /// Created on every command path. InstallationDone calls DoWork on it, so the install paths
        /// must create it before the installer worker can finish.
        /// </summary>
        private SourceCode.SetupManager.Files.ConfigurationWorker _configurationWorker = null;
        /// <summary>
        /// Incremented only in UpdateComponentFinished and never reset here, so these counts cover
        /// every configuration component reported while this panel lives.
        /// </summary>
        private int iErrorCount = 0;
        private int iWarningCount = 0;
        /// <summary>
        /// Holds the last text SetConsoleText appended, so the next message can be checked against
        /// it and a repeat skipped.
        /// </summary>
        private string prevMessage = "";

        /// <summary>
        /// Sets the machine-specific variables in Config after the controls are built, so they
        /// exist before ActivatePanel uses Config.ReplaceVars or Config.SetVariable.
        /// </summary>
        public CommandConsole()
        {
            InitializeComponent();
            LocalizePanel();

            Config.setMachineSpecificVariables();
        }

        /// <summary>
        /// load control resources
        /// </summary>
        override protected void LocalizePanel()
        {
            lblHeading.Text = Global.GetString("COMMANDCONSOLE_HEADING");

            // _helpIndex and _helpTopic are not declared in this class; they come from the base
            // panel.
            _helpIndex = Global.GetString("COMMANDCONSOLE_INDEX");
            _helpTopic = Global.GetString("COMMANDCONSOLE_HELP");
        }

        /// <summary>
        /// Reached when the user presses OK (through PanelOkAction) and also automatically from
        /// ConfigCompleted. It returns true after Application.Exit is requested, because Exit does
        /// not end the method.
        /// </summary>
        public override bool FinishPanel()
        {
            CommandSwitch cmd = Global.ScenarioHandler.AppArgs.Command;
            if (cmd == CommandSwitch.Install || cmd == CommandSwitch.Upgrade)
            {
                InstallReport.WriteInstallReport(Global.ProductConfig, Global_Setup.SystemInfo);
            }

            // Runs for every command, but WipeRegistry only acts when Global.MultiTenant is set.
            WipeRegistry();

            // Final log copy.
            SC_Trace.CopyLog(Path.Combine(Global.ProductConfig.SetupDir, "Log"));

            SC_Trace.Write("Exiting Application.");
            Application.Exit();

            return true;
        }

        /// <summary>
        /// In multi-tenant mode it removes three groups of entries: Uninstall keys whose Publisher
        /// equals a fixed string, Installer\Products keys whose ProductName starts with a fixed
        /// prefix, and the SourceCode trees under SOFTWARE and WOW6432Node. One try covers all of
        /// them, so the first exception logs an error and skips every step after it.
        /// </summary>
        public static void WipeRegistry()
        {
            if (Global.MultiTenant)
            {
                try
                {
                    // Hard-delete any registry keys with our publisher.
                    RegistryKey multiPubKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall", true);

                    // GetSubKeyNames returns an array, so deleting keys inside the loop does not
                    // disturb the enumeration. A subkey that cannot be opened gives a null
                    // publisher and is skipped.
                    foreach (string value in multiPubKey.GetSubKeyNames())
                    {
                        // The subkey is opened read-only just to read Publisher; the deletion goes
                        // through the writable parent key.
                        object publisher = multiPubKey.OpenSubKey(value)?.GetValue("Publisher");

                        if (publisher != null && publisher.ToString() == "SourceCode Technology Holdings, Inc.")
                        {
                            SC_Trace.Write(string.Format("Delete key: {0}", value));
                            multiPubKey.DeleteSubKey(value);
                        }
                    }

                    // remove from list of installed apps
                    RegistryKey classifiedKey = Registry.ClassesRoot.OpenSubKey(@"Installer\Products", true);

                    foreach (string value in classifiedKey.GetSubKeyNames())
                    {
                        // Opened writable because its SourceList child is deleted through this
                        // key.
                        RegistryKey productKey = classifiedKey.OpenSubKey(value, true);
                        object productName = productKey?.GetValue("ProductName");

                        if (productName != null && productName.ToString().StartsWith("K2 "))
                        {
                            RegistryKey sourceListKey = productKey.OpenSubKey("SourceList", true);

                            if (sourceListKey != null)
                            {
                                // Passing false means a missing Media or Net key is ignored
                                // instead of throwing.
                                sourceListKey.DeleteSubKey("Media", false);
                                sourceListKey.DeleteSubKey("Net", false);
                                productKey.DeleteSubKey("SourceList", false);
                            }
                            // The trace is written after the delete, so a key is logged only when
                            // its delete returned without an exception.
                            classifiedKey.DeleteSubKey(value);
                            SC_Trace.Write(string.Format("Delete key: {0}", value));
                        }
                    }

                    // Remove installation path
                    RegistryKey theKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE", true);

                    // The one-argument DeleteSubKeyTree throws when the key does not exist. If
                    // SourceCode is missing, the WOW6432Node tree is left in place and the error
                    // is logged.
                    theKey.DeleteSubKeyTree(@"SourceCode");
                    theKey.DeleteSubKeyTree(@"WOW6432Node\SourceCode");
                }
                catch (Exception e) { SC_Trace.WriteError(string.Format("Could not wipe registry: {0}", e)); }
            }
        }

        /// <summary>
        /// Leaves only the OK button visible, shows the console text gathered so far, then starts
        /// work that depends on the command. Commands outside the four cases start no work at all.
        /// </summary>
        public override void ActivatePanel()
        {
            base.ActivatePanel();

            ((Main)this.ParentForm).btnNext.Visible = false;
            ((Main)this.ParentForm).btnBack.Visible = false;
            ((Main)this.ParentForm).btnCancel.Visible = false;
            ((Main)this.ParentForm).btnOk.Visible = true;
            ((Main)this.ParentForm).lblTitle.Text = Global.GetString("COMMANDCONSOLE_HEADING");

            // Global.sConsoleText holds console output from earlier steps. Select(0, 0) puts the
            // caret at the start with nothing selected.
            this.txtConsole.Text = Global.sConsoleText;
            this.txtConsole.Select(0, 0);

            switch (Global.ScenarioHandler.AppArgs.Command)
            {
                case CommandSwitch.Install:
                    {
                        // Both workers are created before DoWork, because the installer's finished
                        // event goes straight on to _configurationWorker.DoWork.
                        initializeInstallWorker();
                        initializeConfigurationWorker();

                        ((Main)this.ParentForm).CanCancelApp = false;
                        ((Main)this.ParentForm).btnOk.Enabled = false;
                        _installWorker.DoWork();
                        break;
                    }
                case CommandSwitch.Upgrade:
                    {
                        // For an upgrade the install type is taken from the install route, and the
                        // UI type is forced to Install before the shared install path runs.
                        Global.ProductConfig.InstallType = Global.ProductConfig.InstallRoute;
                        Global.ProductConfig.UItype = UITYPE.Install;

                        // Services and processes are stopped, and the host server arguments are
                        // set, before the installer worker starts.
                        stopProductServices();
                        StopProcesses();
                        setHostServerArgs();

                        initializeInstallWorker();
                        initializeConfigurationWorker();

                        ((Main)this.ParentForm).CanCancelApp = false;
                        ((Main)this.ParentForm).btnOk.Enabled = false;
                        _installWorker.DoWork();
                        break;
                    }
                case CommandSwitch.Remove:
                    {
                        // Remove stops services and processes like upgrade does, but leaves the
                        // host server arguments alone.
                        stopProductServices();
                        StopProcesses();

                        initializeInstallWorker();
                        initializeConfigurationWorker();

                        ((Main)this.ParentForm).CanCancelApp = false;
                        ((Main)this.ParentForm).btnOk.Enabled = false;
                        _installWorker.DoWork();
                        break;
                    }
                case CommandSwitch.Configure:
                    {
                        stopProductServices();
                        StopProcesses();
                        // Only the configuration worker runs here, so InstallationDone never
                        // fires; this path sets the configuring heading itself.
                        initializeConfigurationWorker();

                        ((Main)this.ParentForm).CanCancelApp = false;
                        ((Main)this.ParentForm).btnOk.Enabled = false;
                        lblHeading.Text = Global.GetString("PROGRESS_CONFIGURING");
                        lblHeading.Refresh();
                        _configurationWorker.DoWork();
                        break;
                    }
            }
        }

        #region Host Server Code

        /// <summary>
        /// For each product service, it first replaces the variables in the service name. A service
        /// is stopped only if it is running and its RunningState flag is false. The stop is
        /// attempted once for each selected component type the service lists, so a service tied to
        /// two selected components gets two stop attempts. Each attempt passes 30 to
        /// Services.StopService.
        /// </summary>
        private void stopProductServices()
        {
            // Writes to txtConsole.Text directly, so these lines skip the duplicate check in
            // SetConsoleText.
            txtConsole.Text += "Stopping Product Services..." + Environment.NewLine;

            for (int numServices = 0; numServices < Global.ProductConfig.ProductServices.Count; numServices++)
            {
                string serviceName = Config.ReplaceVars(Global.ProductConfig.ProductServices[numServices].ServiceName);
                if (Services.IsServiceRunning(Environment.MachineName, serviceName) && !Global.ProductConfig.ProductServices[numServices].RunningState)
                {
                    for (int serviceCount = 0; serviceCount < Global.ProductConfig.ProductServices[numServices].ComponentType.Length; serviceCount++)
                    {
                        if (Global.ProductConfig.GetComponent(Global.ProductConfig.ProductServices[numServices].ComponentType[serviceCount]).ComponentSelected)
                        {
                            txtConsole.Text += "Stopping " + serviceName + Environment.NewLine;
                            if (Services.StopService(Environment.MachineName, serviceName, 30))
                                txtConsole.Text += "Stopped " + serviceName + Environment.NewLine;
                            else
                                txtConsole.Text += "Failed to stop " + serviceName + Environment.NewLine;
                        }
                    }
                }
            }
            txtConsole.Text += "Done Stopping Product Services." + Environment.NewLine;
        }

        /// <summary>
        /// Returns the first process whose name matches, or null when none does; any other
        /// instances with that name are ignored.
        /// </summary>
        private Process GetAProcess(string processname)
        {
            Process[] processes = Process.GetProcessesByName(processname);
            if (processes.Length > 0)
            {
                return processes[0];
            }
            return null;
        }

        /// <summary>
        /// A product process is handled when it is found running by name and description. Among its
        /// component types, the first one that is both selected and installable while the process
        /// still runs by name causes one matching process to be killed. The inner loop then stops
        /// whether Kill succeeds or throws, so at most one instance is killed for each entry.
        /// </summary>
        private void StopProcesses()
        {
            for (int numProcs = 0; numProcs < Global.ProductConfig.ProductProcesses.Count; numProcs++)
            {
                if (Processes.IsProcessRunning(Global.ProductConfig.ProductProcesses[numProcs].ProcessName, Global.ProductConfig.ProductProcesses[numProcs].ProcessDescription))
                {
                    for (int procCount = 0; procCount < Global.ProductConfig.ProductProcesses[numProcs].ComponentType.Length; procCount++)
                    {
                        if (Global.ProductConfig.GetComponent(Global.ProductConfig.ProductProcesses[numProcs].ComponentType[procCount]).ComponentSelected
                            && Global.ProductConfig.GetComponent(Global.ProductConfig.ProductProcesses[numProcs].ComponentType[procCount]).CanInstall)
                        {
                            string psTarget = Global.ProductConfig.ProductProcesses[numProcs].ProcessName;
                            if (Processes.IsProcessRunning(psTarget))
                            {
                                try
                                {
                                    if (psTarget != null)
                                    {
                                        GetAProcess(psTarget).Kill();
                                    }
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
        /// Skipped when the license type is Developer. Otherwise it reads HostServerArgs from the
        /// SERVER component and stores the result both in Global.sHostServerArgs and in the
        /// [HOSTSERVERARGS] Config variable.
        /// </summary>
        private void setHostServerArgs()
        {
            if (!Global.ProductConfig.LicenseType.Equals(LicenseType.Developer.GetStringValue()))
            {
                string sHostServerArg;
                try
                {
                    sHostServerArg = Global.ProductConfig.GetComponent("SERVER").HostServerArgs;
                }
                catch (Exception ex)
                {
                    SC_Trace.Write("Could not set hostserver arguments, exception: {0}", ex.ToString());
                    // Fallback used when the SERVER component lookup throws. The bracketed tokens
                    // are Config variable names that are filled in wherever the arguments are
                    // later expanded.
                    sHostServerArg = "-i -ServiceName:\"[SERVICE_NAME]\" -displayName:\"[SERVICE_NAME]\" " +
                        "-BinaryPath:\"[INSTALLDIR]Host Server\\Bin\\K2HostServer.exe\" -User:[USERSNAME] -Password:[USERSPASS] " +
                        "-Description:\"[SERVICE_NAME] Service\"";
                }
                Global.sHostServerArgs = sHostServerArg;
                Config.SetVariable("[HOSTSERVERARGS]", Global.sHostServerArgs);
            }
        }

        #endregion

        /// <summary>
        /// FinishPanel calls Application.Exit before this method returns the base result.
        /// </summary>
        public override bool PanelOkAction()
        {
            //Press Close button
            bool bResult = base.PanelOkAction();

            FinishPanel();

            return bResult;
        }

        #region Installer Worker
        /// <summary>
        /// Builds the installer worker from the scenario's execution path and attaches the handlers
        /// below. Several of them are overloads shared by name with the configuration worker's
        /// handlers.
        /// </summary>
        private void initializeInstallWorker()
        {
            _installWorker = new InstallerWorker(Global.ScenarioHandler.ExecutionPath);

            _installWorker.ComponentProcessingStarted += new ComponentEventHandler(_worker_ComponentProcessingStarted);
            _installWorker.ComponentProcessingFinished += new ComponentEventHandler(_worker_ComponentProcessingFinished);
            _installWorker.TotalProgressUpdateEvent += new ProgressUpdateEventHandler(_worker_TotalProgressUpdateEvent);
            _installWorker.TotalProgressSetEvent += new ProgressSetEventHandler(_worker_TotalProgressSetEvent);
            _installWorker.UpdateComponentProgressEvent += new UpdateComponentProgressEventHandler(_worker_UpdateComponentProgressEvent);
            _installWorker.ProgressMessageUpdateEvent += new ProgressMessageUpdateEventHandler(_worker_ProgressMessageUpdateEvent);
            _installWorker.WorkerProcessFinishedEvent += new WorkerProcessFinishedEventHandler(_worker_WorkerProcessFinishedEvent);
            _installWorker.HeaderUpdateEvent += new HeaderUpdateEventHandler(_worker_HeaderUpdateEvent);
            // Assigned rather than subscribed with +=, so the worker has exactly one callback for
            // running-process messages.
            _installWorker.RunningProcsDelegate = new RunningProcsDelegate(_worker_RunningProcs);
        }

        /// <summary>
        /// Every gated handler follows this pattern. When Program.AllowSys is set, it only writes a
        /// trace line and touches no UI. Otherwise it uses Invoke, which is synchronous, so the
        /// worker thread waits until the UI update finishes.
        /// </summary>
        private void _worker_ComponentProcessingStarted(ComponentEventHandlerArgs args)
        {
            if (Program.AllowSys)
            {
                SC_Trace.Write("_worker_ComponentProcessingStarted");
                return;
            }

            if (this.InvokeRequired)
            {
                this.Invoke(new UpdateRowDelegate(UpdateRowStarted), new object[] { args.Index, args.Action, args.Successful });
            }
            else
            {
                UpdateRowStarted(args.Index, args.Action, args.Successful);
            }
        }

        /// <summary>
        /// The total-progress handlers are empty; this panel shows text only and keeps no progress
        /// bar.
        /// </summary>
        private void _worker_TotalProgressSetEvent(int max)
        {
            // Do Nothing
        }

        private void _worker_TotalProgressUpdateEvent(ProgressUpdateEventHandlerArgs args)
        {
            // Do Nothing
        }

        private void _worker_ComponentProcessingFinished(ComponentEventHandlerArgs args)
        {
            if (Program.AllowSys)
            {
                SC_Trace.Write("_worker_ComponentProcessingFinished");
                return;
            }

            if (this.InvokeRequired)
            {
                this.Invoke(new UpdateRowDelegate(UpdateRowFinished), new object[] { args.Index, args.Action, args.Successful });
            }
            else
            {
                UpdateRowFinished(args.Index, args.Action, args.Successful);
            }
        }

        private void UpdateRowStarted(int index, string action, bool successful)
        {
            // Do Nothing
        }

        private void UpdateRowFinished(int index, string action, bool successful)
        {
            // Do Nothing
        }

        private void _worker_ProgressMessageUpdateEvent(string message)
        {
            if (Program.AllowSys)
            {
                SC_Trace.Write("_worker_ProgressMessageUpdateEvent");
                return;
            }

            if (this.InvokeRequired)
            {
                this.Invoke(new UpdateMessageDelegate(UpdateInstallMessage), new object[] { message });
            }
            else
            {
                UpdateInstallMessage(message);
            }
        }

        /// <summary>
        /// Each installer progress message becomes one console line.
        /// </summary>
        private void UpdateInstallMessage(string message)
        {
            SetConsoleText(message + Environment.NewLine);
        }

        /// <summary>
        /// Shared by both workers; component progress is not shown here.
        /// </summary>
        private void _worker_UpdateComponentProgressEvent(int iProg, int iTotal, int iTick)
        {
            // Do Nothing
        }

        /// <summary>
        /// Not gated by Program.AllowSys, so the configuration step still starts in that mode.
        /// </summary>
        private void _worker_WorkerProcessFinishedEvent()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new InstallationComplete(InstallationDone));
            }
            else
            {
                InstallationDone();
            }
        }

        /// <summary>
        /// Install and Remove get a completion line, while Upgrade gets none. In every case the
        /// configuration worker starts next, so configuration always follows the installer.
        /// </summary>
        private void InstallationDone()
        {
            if (Global.ScenarioHandler.AppArgs.Command.Equals(CommandSwitch.Install))
            {
                SetConsoleText("Installation complete." + Environment.NewLine + Environment.NewLine);
            }
            else if (Global.ScenarioHandler.AppArgs.Command.Equals(CommandSwitch.Remove))
            {
                SetConsoleText("Remove complete." + Environment.NewLine + Environment.NewLine);
            }

            lblHeading.Text = Global.GetString("PROGRESS_CONFIGURING");
            lblHeading.Refresh();
            _configurationWorker.DoWork();
        }

        /// <summary>
        /// Checks lblHeading.InvokeRequired and, if needed, invokes itself with the same message.
        /// That second call runs on the UI thread and takes the else branch.
        /// </summary>
        private void _worker_HeaderUpdateEvent(string message)
        {
            if (Program.AllowSys)
            {
                SC_Trace.Write("_worker_HeaderUpdateEvent");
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
        #endregion

        #region Configuration Worker
        /// <summary>
        /// Same wiring as the installer worker, except that no header update event is subscribed.
        /// This worker's finished event goes to ConfigCompleted instead of InstallationDone.
        /// </summary>
        private void initializeConfigurationWorker()
        {
            _configurationWorker = new SourceCode.SetupManager.Files.ConfigurationWorker(Global.ScenarioHandler.ExecutionPath);

            _configurationWorker.ComponentProcessingStarted += new ConfigComponentEventHandler(_worker_ComponentProcessingStarted);
            _configurationWorker.ComponentProcessingFinished += new ConfigComponentEventHandler(_worker_ComponentProcessingFinished);
            _configurationWorker.AddComponentEvent += new AddComponentEventHandler(_worker_AddComponentEvent);
            _configurationWorker.WorkerProcessFinishedEvent += new WorkerProcessFinishedEventHandler(_ConfigWorker_WorkerProcessFinishedEvent);
            _configurationWorker.UpdateComponentProgressEvent += new UpdateComponentProgressEventHandler(_worker_UpdateComponentProgressEvent);
            _configurationWorker.TotalProgressSetEvent += new ProgressSetEventHandler(_worker_TotalProgressSetEvent);
            _configurationWorker.TotalProgressUpdateEvent += new ProgressUpdateEventHandler(_worker_TotalProgressUpdateEvent);
            _configurationWorker.ProgressMessageUpdateEvent += new ProgressMessageUpdateEventHandler(_worker_ProgressMessageUpdateEvent);
            _configurationWorker.RunningProcsDelegate = new RunningProcsDelegate(_worker_RunningProcs);
        }

        /// <summary>
        /// Each added component is written as "name - value"; iRef is passed along but not shown.
        /// </summary>
        private void _worker_AddComponentEvent(string sName, string sValue, int iRef)
        {
            if (Program.AllowSys)
            {
                SC_Trace.Write("_worker_AddComponentEvent");
                return;
            }

            if (this.InvokeRequired)
            {
                this.Invoke(new AddComponentProgressDelegate(AddComponentProgress), new object[] { sName, sValue, iRef });
            }
            else
            {
                AddComponentProgress(sName, sValue, iRef);
            }
        }

        private void AddComponentProgress(string sName, string sValue, int iRef)
        {
            SetConsoleText(sName + " - " + sValue + Environment.NewLine);
        }

        /// <summary>
        /// Overload for configuration arguments: it passes the action, the started flag and the
        /// success, warning and error flags to UpdateComponentStarted, which ignores them.
        /// </summary>
        private void _worker_ComponentProcessingStarted(ConfigComponentEventHandlerArgs args)
        {
            if (Program.AllowSys)
            {
                SC_Trace.Write("_worker_ComponentProcessingStarted");
                return;
            }

            if (this.InvokeRequired)
            {
                this.Invoke(new UpdateConfigProgressDelegate(UpdateComponentStarted), new object[] { args.Action, args.Started, args.Successful, args.HasWarning, args.HasError });
            }
            else
            {
                UpdateComponentStarted(args.Action, args.Started, args.Successful, args.HasWarning, args.HasError);
            }
        }

        private void UpdateComponentStarted(string sItem, bool bCfg, bool bSuccess, bool bWarning, bool bError)
        {
            // Do Nothing
        }

        private void _worker_ComponentProcessingFinished(ConfigComponentEventHandlerArgs args)
        {
            if (Program.AllowSys)
            {
                SC_Trace.Write("_worker_ComponentProcessingFinished");
                return;
            }

            if (this.InvokeRequired)
            {
                this.Invoke(new UpdateConfigProgressDelegate(UpdateComponentFinished), new object[] { args.Action, args.Started, args.Successful, args.HasWarning, args.HasError });
            }
            else
            {
                UpdateComponentFinished(args.Action, args.Started, args.Successful, args.HasWarning, args.HasError);
            }
        }

        /// <summary>
        /// One component can add to both counts when it reports a warning and an error together.
        /// </summary>
        private void UpdateComponentFinished(string sItem, bool bCfg, bool bSuccess, bool bWarning, bool bError)
        {
            if (bWarning) iWarningCount++;
            if (bError) iErrorCount++;
        }

        /// <summary>
        /// Not gated by Program.AllowSys, so the completion logic and the automatic finish still
        /// run in that mode.
        /// </summary>
        private void _ConfigWorker_WorkerProcessFinishedEvent()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new ConfigCompletedDelegate(ConfigCompleted));
            }
            else
            {
                ConfigCompleted();
            }
        }

        /// <summary>
        /// First writes a summary that includes the counts if any warnings or errors occurred. It
        /// then shows the log path, built from the current log file name inside SetupDir\Log, which
        /// is the folder FinishPanel copies the log to. For example, a log named setup.log with
        /// SetupDir C:\S gives C:\S\Log\setup.log.
        /// </summary>
        private void ConfigCompleted()
        {
            string sLogFileName = "";

            if (iErrorCount > 0 || iWarningCount > 0)
            {
                SetConsoleText(Environment.NewLine
                    + Environment.NewLine
                    + "Configuration completed with " + iWarningCount + " component warnings and "
                    + iErrorCount + " component errors, please check the log file for more details."
                    + Environment.NewLine
                    + Environment.NewLine);
            }
            else
            {
                SetConsoleText(Environment.NewLine + Environment.NewLine + "Configuration completed." + Environment.NewLine + Environment.NewLine);
            }

            try
            {
                sLogFileName = Path.GetFileName(SourceCodeLog.GetLogFileName());
                sLogFileName = Path.Combine(Path.Combine(Global.ProductConfig.SetupDir, "Log"), sLogFileName);
                SetConsoleText("Log File: " + sLogFileName + Environment.NewLine + Environment.NewLine);
            }
            catch { }
            
            ((Main)this.ParentForm).btnOk.Enabled = true;
            ((Main)this.ParentForm).CanCancelApp = true;
            ((Main)this.ParentForm).btnOk.Focus();

            // Warnings alone never stop the automatic finish. For example, 2 warnings and 0 errors
            // exit at once, while 1 error waits for OK unless AlwaysExitUnattended is set.
            if (iErrorCount == 0 || Global.ProductConfig.AlwaysExitUnattended)
                FinishPanel();
        }
        #endregion

        /// <summary>
        /// The message is appended as given, without adding a line break.
        /// </summary>
        private void _worker_RunningProcs(string message)
        {
            SetConsoleText(message);
        }

        /// <summary>
        /// Skips a message equal to the previous one after trimming and lower-casing. For example,
        /// "Done\r\n" after "done" adds nothing. It stores the raw text, appends it, then moves the
        /// caret to the end and scrolls there so the newest output stays visible.
        /// </summary>
        private void SetConsoleText(string message)
        {
            if (prevMessage.Trim().ToLower() != message.Trim().ToLower())
            {
                txtConsole.SuspendLayout();
                txtConsole.AppendText(message);
                prevMessage = message;     
                txtConsole.SelectionStart = txtConsole.TextLength;
                txtConsole.ScrollToCaret();
                txtConsole.ResumeLayout();
            }
        }
    }
}
