/*
 * Runs the setup program's start-up. Main reads the command line and either runs a /NOUI task that
 * returns without the setup UI (system key, database upgrade or create, unattended update,
 * language setup) or runs the readiness checks and then opens the main form or a command-driven
 * scenario. ApplicationReady runs its checks in a fixed order and returns false at the first one
 * that fails: SYSTEM-account guard, single-instance mutex, relaunch from a local temp copy,
 * Windows Installer mutex, installer version, component hashes and prelaunch redistributables. A
 * loading screen runs on its own thread, and most paths set LoadingScreen.DoneLoading to release
 * it before showing a dialog or ending. Static state such as InputArgs, allowSecondInstance,
 * AllowSys, the instance mutex and the parent form carries decisions between these steps, and
 * Main's finally block releases the mutex and calls Exit, which ends the process with code 1 if an
 * error was logged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Resources;
using System.Reflection;
using System.Threading;
using System.Xml;
using System.ServiceProcess;

using System.Windows.Forms;
using System.Security;
using System.Security.Principal;

using SourceCode.SetupManager.Panels;
using SourceCode.SetupManager.UI.Panels.Simple;

using SourceCode.Install;
using SourceCode.Install.Common;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.SQL;
using SourceCode.Install.Windows;
using SourceCode.Install.Logging;
using SourceCode.Install.Windows.Upgrade;
using SourceCode.Install.Windows.InstallChecking;
using Sys = System;
using System.Linq;
using Trace = SourceCode.Install.Common.Classes.SC_Trace;

namespace SourceCode.SetupManager
{
    /// <summary>
    /// Keeps the whole start-up flow in static members, so a value set by one step, such as
    /// allowSecondInstance or _mut, is read by later steps in the same process.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Set once the workgroup note has been logged. Main also sets it before command-driven
        /// runs, so EnsureUserPrivileges skips that log entry there.
        /// </summary>
        static bool _workgroupMessageShown = false;

        /// <summary>
        /// When true, ensureSingleAppInstance takes no named mutex and IsInstallerMutexRunning
        /// skips its scan for other setup processes. Main sets it for a lone "^" argument or any
        /// "/lu:" argument, and later for the a, auto, mt and mtf switches.
        /// </summary>
        private static bool allowSecondInstance = false;

        /// <summary>
        /// Set by the allowsys switch. It lets ApplicationReady continue when the process runs
        /// under the SYSTEM account.
        /// </summary>
        public static bool AllowSys;

        /// <summary>
        /// Loading screen that LaunchStartup runs on its own thread. Code releases it through
        /// DoneLoading before showing its own dialogs.
        /// </summary>
        public static StartUp2 LoadingScreen = new StartUp2();

        /// <summary>
        /// Mutex
        /// </summary>
        private static Mutex _mut;

        /// <summary>
        /// App instance
        /// </summary>
        private static bool _isSingleInstance;

        /// <summary>
        /// Windows Installer service
        /// </summary>
        private static bool _isWindowsInstallerRunning;

        /// <summary>
        /// Raw command line as passed to Main, before the supported switches are filtered out.
        /// IsRunningInSilentMode reads this copy. It starts empty, so a read before Main assigns it
        /// sees no arguments.
        /// </summary>
        public static string[] InputArgs = new string[] { };

        #region Main

        /// <summary>
        /// Windows Forms dialogs and forms opened from Main need a single-threaded apartment.
        /// </summary>
        [STAThread]
        private static void Main(string[] inputArgs)
        {
            // Start early buffering
            simpleLogger.StartLogging();

            // Use the non mocked checker
            InstallCheckingService.InstallChecker = new Install.Windows.InstallChecking.InstallChecker();

            // Assigned before any filtering, so it keeps switches that are later removed from
            // inputArgs.
            InputArgs = inputArgs;

            // Runs while the current directory is still the one the process was started with. Main
            // moves it to the executable's folder only after the /NOUI handling.
            PreloadAssemblies();

            Trace.Write("CommandLine: {0}", Environment.CommandLine);

            #region Handle NoUI

            //if no UI option is specified
            if (inputArgs.Length > 0 && inputArgs[0].ToUpper() == "/NOUI")
            {
                // A lone "/NOUI" with no task argument does not return here and goes on into the
                // normal start-up below.
                if (inputArgs.Length > 1)
                {
                    var trimmedArgument = inputArgs[1];

                    if (inputArgs[1].Contains(':'))
                    {
                        // The task name is the text before the first ':', so "/DBUPGRADE:x" and
                        // "/DBUPGRADE" pick the same case. The task still receives the full
                        // argument array.
                        trimmedArgument = inputArgs[1].Substring(0, inputArgs[1].IndexOf(':'));
                    }

                    Trace.Write("trimmedArgument: {0}", trimmedArgument);

                    // Matched case-insensitively. An unknown task name returns at once without
                    // doing anything.
                    switch (trimmedArgument.ToUpper())
                    {
                        //if generate system key option is specified
                        case "/SYSTEMKEY":
                            var path = string.Empty;

                            // GetSystemKey uses a /PATH: argument or else a folder derived from
                            // product.config. If both fail, it returns the empty starting value.
                            path = GetSystemKey(inputArgs, path);
                            Console.WriteLine(new Install.Licensing.Licensing(path).MachineKey);
                            // Waits for Enter so the key stays on the console before Main returns.
                            Console.ReadLine();

                            return;
                        //if database upgrade option is specified
                        case "/DBUPGRADE":
                            // Database tasks send their trace output to the console because no UI
                            // is shown.
                            Trace.LogToConsole = true;
                            DoDatabaseUpgrade(inputArgs);

                            return;
                        case "/DBCREATE":
                            Trace.LogToConsole = true;
                            DoDatabaseCreate(inputArgs);

                            return;
                        case "/UPDATE":
                        case "/UPGRADE":
                            SourceCode.SetupManager.Files.PatchHelper.RunUnattenedUpdate(inputArgs);

                            return;
                        case "/SILENTLANG":
                            langPanel.ConfigureLanguages(inputArgs);

                            return;
                        default:
                            return;
                    }
                }
            }
            else
            {
                //Options that can be used in UI and SILENT mode
                foreach (var str in inputArgs)
                {
                    // Only /OVERRIDEVAR is acted on here. Its value is the text between the first
                    // and second ':', and an argument with no ':' makes strs[1] throw
                    // IndexOutOfRangeException.
                    var strs = str.Split(':');

                    switch (strs[0].ToUpper())
                    {
                        case "/OVERRIDEVAR":

                            Global.OverrideVariables = strs[1];

                            break;

                        default:
                            break;
                    }
                }
            }

            #endregion

            try
            {
                Trace.Write("Warm up IIS sites");
                // The IIS warm-up starts only when the IIS 7 or IIS 8 management tools are
                // detected. Any failure here is traced and start-up continues.
                if (Dependency.checkISSSubComponents(7, "IIS 7.0 Management Tools") ||
                    Dependency.checkISSSubComponents(8, "IIS 8.0 Management Tools"))
                {
                    // The thread is not joined, so start-up does not wait for the warm-up to
                    // finish.
                    new Thread(x => { IIS7WebFunctions.WarmUp(); }).Start();
                }
            }
            catch (Exception ex)
            {
                Trace.Write("Could not start IIS warmup: {0}", ex);
            }

            //Function to hide the console window
            ConsoleManager.Hide();

            //Set current Directory to application directory
            Environment.CurrentDirectory = Path.GetDirectoryName(Application.ExecutablePath);

            //Start loading screen
            Thread t = new Thread(LaunchStartup);
            // The loading screen gets its own thread and message loop, so it keeps painting while
            // Main runs the checks below.
            t.Start();

            // Filter args out be we want to use and add them as global vars
            List<string> fileredArgs = new List<string>();
            // argsToUse collects recognised switches, lower-cased and stripped of leading '/' or
            // '-' and of anything after ':'. Every other argument stays in fileredArgs, which
            // becomes the new inputArgs.
            List<string> argsToUse = new List<string>();

            //Hack to add suport for AutoUI and MultiTenant
            List<string> supportedArgs = new List<string>
                {
                    "novalidation", "noval", "allowsys", "overridevar", "nodep", "nodependency", "nodepend", "a", "auto", "mt",
                    "mtf"
                };

            foreach (string s in inputArgs)
            {
                string arg = s.Split(':')[0].ToLower();
                // For example, "-Auto:1" becomes "auto" and goes to argsToUse, while "/install"
                // goes to fileredArgs unchanged.
                if (supportedArgs.Contains(arg.TrimStart(new char[] { '/', '-' })))
                {
                    string param = arg.TrimStart(new char[] { '/', '-' });
                    argsToUse.Add(param);

                    if (param.Equals("allowsys", StringComparison.OrdinalIgnoreCase))
                    {
                        // Must be set here, before ApplicationReady, because that method reads
                        // AllowSys in its SYSTEM-account check.
                        AllowSys = true;

                        // Set up arguments for tracing
                        Trace.LogToConsole = true;
                        // Trace output goes to a Log folder under the current directory, which at
                        // this point is the executable's folder.
                        Trace.Instantiate(Path.Combine(Environment.CurrentDirectory, "Log"), "");
                    }
                }
                else
                {
                    fileredArgs.Add(s);
                }
            }
            inputArgs = fileredArgs.ToArray();

            try
            {
                // Special handling for workflow repair installed version
                allowSecondInstance = (inputArgs.Length == 1 && inputArgs[0].Equals("^")) ||
                                      String.Join(" ", inputArgs).ToLower().Contains("/lu:");

                Trace.Write("Starting Program.Main.applicationReady()");
                // Passed by ref because ensureSingleAppInstance may replace the array. It clears
                // the arguments when a second instance is allowed and no "/lu:" is present.
                if (ApplicationReady(ref inputArgs))
                {
                    Trace.Write("Done Program.Main.applicationReady()");

                    // Captured before "^" is removed, so Global.sApplicationArgs still shows "^"
                    // when the relaunched copy kept its arguments.
                    String sArgs = String.Join(" ", inputArgs);
                    // Clearing the lone "^" sends the relaunched copy down the interactive
                    // no-argument path below.
                    if (inputArgs.Length == 1 && inputArgs[0].Equals("^"))
                    {
                        inputArgs = new string[0];
                    }

                    // Initialize all globals
                    Trace.Write("Starting Global.Initialize()");
                    Global.Initialize(inputArgs);
                    Trace.Write("Done Global.Initialize()");

                    // Do the fileted args now
                    foreach (string arg in argsToUse)
                    {
                        // These run only when ApplicationReady succeeded. allowsys and overridevar
                        // are in supportedArgs but have no case here, so they reach the default
                        // branch and are traced as unknown, even though they were handled earlier.
                        switch (arg.ToLower())
                        {
                            case "a":
                            case "auto":
                                allowSecondInstance = true;
                                Global.AutoUI = true;
                                break;
                            case "mt":
                                allowSecondInstance = true;
                                Global.MultiTenant = true;
                                break;
                            case "mtf":
                                allowSecondInstance = true;
                                Global.MultiTenant = true;
                                // mtf wipes the registry data and then ends the process through
                                // Exit, so nothing after this in Main runs.
                                CommandConsole.WipeRegistry();
                                Trace.Write("Wipe complete");
                                Exit();
                                break;
                            case "nodependency":
                            case "nodepend":
                            case "nodep":

                                Global.NoDependency = true;
                                Trace.Write("***WARNING DEPENDENCY CHECKING HAS BEEN DISABLED***");
                                break;

                            case "noval":
                            case "novalidation":

                                Global.SkipValidation = true;
                                Trace.Write("***WARNING VALIDATION HAS BEEN DISABLED***");
                                break;

                            default:
                                Trace.Write("Unknown arg: {0}", arg);
                                break;
                        }
                    }

                    Global.sApplicationArgs = sArgs;

                    #region Install Config

                    SourceCodeLog.LogMsg("Program.Main()", "Setup.exe was started with the following arguments: " + Global.sApplicationArgs,
                        SourceCodeLog.MSG_ID.NONE, true);

                    // With no arguments left, the interactive main form opens. Otherwise the
                    // command that Global.Initialize parsed into AppArgs picks the scenario.
                    if (inputArgs.Length == 0)
                    {
                        SourceCodeLog.LogMsg("Program.cs", "Application Version: " + Global.ProductConfig.Version,
                            SourceCodeLog.MSG_ID.NONE, true);
                        SourceCodeLog.LogMsg("Program.cs", "Application Arguments: " + String.Join(" ", inputArgs),
                            SourceCodeLog.MSG_ID.NONE, true);

                        if (EnsureUserPrivileges())
                        {
                            Global.ScenarioHandler.ShowMainForm();

                            Trace.Write("Out of Global.ScenarioHandler.ShowMainForm()");
                        }
                    }
                    else
                    {
                        // Marked as shown so EnsureUserPrivileges does not log the workgroup note
                        // on command-driven runs.
                        _workgroupMessageShown = true;
                        if (EnsureUserPrivileges())
                        {
                            // Every component is reset to the not-customised level before the
                            // command runs.
                            foreach (var component in Global.ProductConfig.Components)
                            {
                                component.CustomType = CustomInstallLevel.NotCustomized;
                            }

                            // Only the listed commands do anything. Any other Command value falls
                            // out of the switch, and Main finishes without opening a form.
                            switch (Global.ScenarioHandler.AppArgs.Command)
                            {
                                case CommandSwitch.GenerateMachineKey:
                                case CommandSwitch.Help:

                                    Global.ScenarioHandler.ShowMainForm();

                                    return;

                                case CommandSwitch.Analyze:
                                    // Analyze needs an installed product. The thrown exception is
                                    // caught below and shown as a load error, or only traced in
                                    // silent mode.
                                    if (!Global.ProductConfig.ProductInstalled)
                                    {
                                        throw new Exception("Product not installed");
                                    }

                                    Trace.Write("Starting in ExecScenarioHandler.initialize() - Config.GetVarsFromDb()");
                                    // Variables are read from the database before ConfigCheck
                                    // opens in its own message loop.
                                    Config.GetVarsFromDb();
                                    Trace.Write("Done Config.GetVarsFromDb()");
                                    Sys.Windows.Forms.Application.Run(new ConfigCheck(true));

                                    return;

                                case CommandSwitch.GenerateSilentXML:

                                    Global.ScenarioHandler.ExecutionPath = ExecutionPaths.Install;
                                    Global.ScenarioHandler.ShowMainForm();
                                    return;

                                case CommandSwitch.Install:
                                    // Install differs from GenerateSilentXML only by setting
                                    // bRecreateSSOKey before opening the form.
                                    Global.bRecreateSSOKey = true;
                                    Global.ScenarioHandler.ExecutionPath = ExecutionPaths.Install;
                                    Global.ScenarioHandler.ShowMainForm();

                                    return;

                                case CommandSwitch.Remove:
                                    Global.bRemove = true;
                                    Global.ScenarioHandler.ExecutionPath = ExecutionPaths.Remove;
                                    Global.ScenarioHandler.ShowMainForm();

                                    return;

                                case CommandSwitch.Configure:

                                    // Configure, ComponentConfigure and LimitedUI all open the
                                    // form on the Configure path. They use break rather than
                                    // return, which reaches the same end of Main.
                                    Global.ScenarioHandler.ExecutionPath = ExecutionPaths.Configure;
                                    Global.ScenarioHandler.ShowMainForm();

                                    break;

                                case CommandSwitch.ComponentConfigure:

                                    Global.ScenarioHandler.ExecutionPath = ExecutionPaths.Configure;
                                    Global.ScenarioHandler.ShowMainForm();

                                    break;

                                case CommandSwitch.LimitedUI:

                                    Global.ScenarioHandler.ExecutionPath = ExecutionPaths.Configure;
                                    Global.ScenarioHandler.ShowMainForm();

                                    break;

                                case CommandSwitch.ShowError:

                                    Global.ScenarioHandler.ShowMainForm();

                                    break;

                                case CommandSwitch.Upgrade:
                                    Global.ScenarioHandler.ExecutionPath = ExecutionPaths.Upgrade;
                                    Global.ScenarioHandler.ShowMainForm();
                                    return;
                            }
                        }
                    }

                    #endregion
                }
                else
                {
                    // ApplicationReady refused to continue. Each check has already reported its
                    // reason, so Main only releases the loading screen and ends through the
                    // finally block.
                    Trace.Write("Done Program.Main.applicationReady()");
                    // Release Loading screen
                    LoadingScreen.DoneLoading = true;
                }

                Trace.Write("Done Program.Main Processing");
                simpleLogger.StopLogging();
            }
            catch (InstallerApiException ex)
            {
                simpleLogger.StopLogging();

                // Release Loading screen
                LoadingScreen.DoneLoading = true;

                SourceCodeLog.LogMsg(ex, true);

                // Fallback text in case the localised LOAD_ERROR string cannot be read.
                string sErrorMessage = "Error occured during the execution of Setup. This was caused by an Installer API Error.";

                try
                {
                    sErrorMessage = Global.GetString("LOAD_ERROR");
                }
                catch
                {
                }

                try
                {
                    string sDetails = "Arguments: ";
                    sDetails += string.Format(" {0}", String.Join(" ", inputArgs));

                    Error ed = new Error(sErrorMessage, sDetails, ex);
                    ed.ShowDialog();
                }
                catch (Exception iex)
                {
                    // If the error dialog itself fails, the exception is rethrown wrapped. The
                    // finally block still runs, releases the mutex and exits.
                    throw new Exception("Initialization error", iex);
                }
            }
            catch (CommandArgumentException cae)
            {
                simpleLogger.StopLogging();

                // Release Loading screen
                LoadingScreen.DoneLoading = true;

                // ShowHelp chooses between the command-line help box and an error dialog that
                // lists the arguments and the parse message.
                if (cae.ShowHelp)
                {
                    HelpMsgBox hb = new HelpMsgBox(Global.GetString("CMDLINE_HEADING"), cae.Message);
                    hb.ShowDialog();
                }
                else
                {
                    string sDetails = string.Format("Arguments: {0}{1}{2}", String.Join(" ", inputArgs), Environment.NewLine, cae.Message);
                    Error exteriorErrorMessageBox = new Error(Global.GetString("CMDLINE_ERROR"), sDetails, null);
                    exteriorErrorMessageBox.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                simpleLogger.StopLogging();

                // Release Loading screen
                LoadingScreen.DoneLoading = true;

                SourceCodeLog.LogMsg(ex, true);

                string sErrorMessage = "Error occurred during the execution of Setup";

                try
                {
                    sErrorMessage = Global.GetString("LOAD_ERROR");
                }
                catch
                {
                }

                try
                {
                    string sDetails = "Arguments: ";
                    sDetails += string.Format(" {0}", String.Join(" ", inputArgs));
                    // The original exception is wrapped in a new one carrying the same message
                    // before it reaches the dialog.
                    Error ed = new Error(sErrorMessage, sDetails, new Exception(ex.Message, ex));

                    // Silent mode is judged from the raw InputArgs. In that mode the error is
                    // traced instead of shown in a dialog.
                    if (IsRunningInSilentMode())
                    {
                        Trace.WriteError("Install Error: ", sDetails);
                    }
                    else
                    {
                        ed.ShowDialog();
                    }
                }
                catch (Exception iex)
                {
                    throw new Exception("Initialization error", iex);
                }
            }
            finally
            {
                // Runs on every way out of the try block, including the returns inside the command
                // switch.
                simpleLogger.StopLogging();

                try
                {
                    // The loading screen is released one last time unless it is already being
                    // disposed.
                    if (LoadingScreen != null && !LoadingScreen.Disposing)
                    {
                        LoadingScreen.DoneLoading = true;
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Init dispose start dialog", ex);
                }

                //release global semaphore
                try
                {
                    // Only the instance that created the mutex as first owner releases it. Any
                    // failure here is ignored so that Exit still runs.
                    if (_mut != null && _isSingleInstance)
                    {
                        _mut.ReleaseMutex();
                    }
                }
                catch
                {
                }

                // Ends the process with exit code 1 if an error was logged, otherwise 0.
                Exit();
            }
        }

        /// <summary>
        /// Loads the HostClientAPI assembly from the Licensing folder that matches the process
        /// bitness, when that file exists. Any failure is only traced.
        /// </summary>
        private static void PreloadAssemblies()
        {
            try
            {
                // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one, which picks the x86
                // or x64 folder.
                var assemblyFullName = Path.Combine(Environment.CurrentDirectory, @"Licensing\" + (IntPtr.Size == 4 ? "x86" : "x64") + @"\SourceCode.HostClientAPI.dll");
                if (File.Exists(assemblyFullName))
                {
                    Assembly.LoadFrom(assemblyFullName);
                }

                Trace.Write("Preloaded HostClientApi.dll");
            }
            catch (Exception ex)
            {
                Trace.Write("Could not preload assemblies: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Sets the exit code to 1 if Trace or Log recorded an error, else 0, and then ends the
        /// process. With useApplicationExit it asks Windows Forms to close its message loops
        /// instead, and falls back to Environment.Exit only if that throws.
        /// </summary>
        public static void Exit(bool useApplicationExit = false)
        {
            // Exit with Application.Exit();
            if (useApplicationExit)
            {
                try
                {
                    Environment.ExitCode = Trace.HasLoggedError || Log.HasLoggedError ? 1 : 0;
                    Application.Exit();
                    return;
                }
                catch
                {
                }
            }

            // Exit with Environment.Exit(Environment.ExitCode)
            try
            {
                Environment.ExitCode = Trace.HasLoggedError || Log.HasLoggedError ? 1 : 0;
                // Environment.Exit ends the process at once. Application.Exit is used only if this
                // call throws.
                Environment.Exit(Environment.ExitCode);
            }
            catch (Exception)
            {
                Application.Exit();
            }
        }

        //check if it is running in silent mode
        public static bool IsRunningInSilentMode()
        {
            // Case-insensitive prefix match on the raw arguments. Returns true if any argument
            // starts with /upgrade, /noui, /config or /install, so "/installdir:x" counts as
            // /install and "/configure" counts as /config.
            if (!InputArgs.Any(arg => arg.ToLower().StartsWith("/upgrade")))
            {
                if (!InputArgs.Any(arg => arg.ToLower().StartsWith("/noui")))
                {
                    if (!InputArgs.Any(arg => arg.ToLower().StartsWith("/config")))
                    {
                        if (!InputArgs.Any(arg => arg.ToLower().StartsWith("/install")))
                        {
                            return false;
                        }
                    }                    
                }
            }

            return true;
        }

        /// <summary>
        /// Early log buffer that Main starts first. Each exit path stops it, and Main's finally
        /// block stops it again.
        /// </summary>
        public static SimpleLogging simpleLogger = new SimpleLogging();

        /// <summary>
        /// Installs the SQL Server CLR types and management objects packages from the Redist folder
        /// when no product with the matching display name is installed. Each missing package runs
        /// through msiexec /i ... /quiet and is awaited. An exception ends the loop, leaves the
        /// remaining packages unchecked and is traced as an error.
        /// </summary>
        public static void EnsureSQLRedists()
        {
            Trace.WriteIndent("Start ensure SQL redists");
            try
            {
                Dictionary<string, string> redists = new Dictionary<string, string>();
                redists.Add(@"Redist\SQLSysClrTypes_x64.msi", "Microsoft SQL Server System CLR Types (x64)");
                redists.Add(@"Redist\SQLSysClrTypes_x86.msi", "Microsoft SQL Server System CLR Types");
                redists.Add(@"Redist\SharedManagementObjects_x64.msi", "Microsoft SQL Server 2008 R2 Management Objects (x64)");
                redists.Add(@"Redist\SharedManagementObjects_x86.msi", "Microsoft SQL Server 2008 R2 Management Objects");

                foreach (var redist in redists)
                {
                    Trace.Write("Checking: {0}", redist.Value);
                    // Detection goes by exact product display name, so a package installed under
                    // another name counts as missing.
                    if (!Install.Common.Classes.InstallChecker.IsProductInstalledByName(redist.Value))
                    {
                        Trace.Write("Redist not installed, installing");
                        // The package path is resolved against the current directory at the time
                        // of the call. On /NOUI runs, Main has not yet moved that directory to the
                        // executable's folder.
                        string sArgs = @"/i """ + Path.Combine(Environment.CurrentDirectory, redist.Key) + @""" /quiet";
                        string msiExe = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "msiexec.exe");
                        Process process = new Process();
                        process.StartInfo.FileName = msiExe;
                        process.StartInfo.Arguments = sArgs;
                        process.StartInfo.CreateNoWindow = true;
                        process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        process.StartInfo.UseShellExecute = false;
                        process.StartInfo.RedirectStandardOutput = true;

                        process.Start();
                        // Waits with no timeout for msiexec to finish before checking the next
                        // package.
                        process.WaitForExit();

                        Trace.Write("Redist installed, exit code: {0}", process.ExitCode);
                        Trace.Write(process.StandardOutput.ReadToEnd());
                    }
                    else
                    {
                        Trace.Write("Redist installed");
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteError("Could not ensure sql redist: {0}", ex.ToString());
            }
            Trace.WriteUnindent("End ensure SQL redists");
        }

        /// <summary>
        /// Handles /NOUI /DBUPGRADE. It reads /INSTALLDIR:, /CONNECTIONSTRING: and /XMLFILE:,
        /// builds the variable set, then runs the pre-deploy scripts, the upgrade and the
        /// post-deploy scripts against the host server connection string, and finally copies the
        /// setup log into the install folder.
        /// </summary>
        private static void DoDatabaseUpgrade(string[] inputArgs)
        {
            string connectionString_ = string.Empty;
            string installPath_ = string.Empty;
            string variableFile_ = string.Empty;

            foreach (var arg in inputArgs)
            {
                var strs = arg.Split(':');
                // Keys are compared with '/' trimmed and case-insensitively. Other arguments,
                // including /NOUI and /DBUPGRADE themselves, are ignored here.
                switch (strs[0].Trim('/').ToUpper())
                {
                    case "INSTALLDIR":

                        // Rejoins the parts that the split on ':' broke apart. For example,
                        // "/INSTALLDIR:D:\App" splits into "C"-style pieces "D" and "\App",
                        // becomes "D:\App:", and the trim yields "D:\App".
                        for (var i = 1; i < strs.Count(); i++)
                        {
                            installPath_ = installPath_ + strs[i] + ":";
                        }

                        installPath_ = installPath_.Trim(':');
                        break;
                    case "CONNECTIONSTRING":
                        // All parts after the key are joined back with ':', so a connection string
                        // holding ':' (such as "tcp:host") stays whole.
                        connectionString_ = string.Join(":", strs, 1, strs.Length - 1);
                        break;
                    case "XMLFILE":

                        for (var i = 1; i < strs.Count(); i++)
                        {
                            variableFile_ = variableFile_ + strs[i] + ":";
                        }

                        variableFile_ = variableFile_.Trim(':');
                        break;
                }
            }

            EnsureSQLRedists();

            Trace.Write("file: {0}", variableFile_);
            Trace.Write("connectionString: {0}", string.IsNullOrEmpty(connectionString_) ? string.Empty : "<provided>");
            Trace.Write("installDir: {0}", installPath_);

            Dictionary<string, string> variables = new Dictionary<string, string>();

            // A readable XML file takes precedence. Otherwise the variables come from the database
            // named by the connection string, and with neither the dictionary stays empty.
            if ((!string.IsNullOrEmpty(variableFile_)) && File.Exists(variableFile_))
            {
                variables = GetVariablesFromFile(variableFile_);
            }
            else if (!string.IsNullOrEmpty(connectionString_))
            {
                variables = Install.DatabaseUpgrade.DatabaseUpgrade.GetVarsFromDB(connectionString_);
            }

            // A supplied connection string always overrides the value taken from the file or the
            // database.
            if (!string.IsNullOrEmpty(connectionString_))
            {
                variables["[HOSTSERVERCONNECTIONSTRING]"] = connectionString_;
            }

            // These lookups need "[HOSTSERVERCONNECTIONSTRING]" in variables. When the key is
            // absent, the indexer throws KeyNotFoundException before the upgrade runs.
            DBQuery.RunQuery(DBQuery.GetScriptSectionsFromFile("Scripts\\Authorization.CommonConsentPreDeploy.sql"),
                variables["[HOSTSERVERCONNECTIONSTRING]"], false);

            DBQuery.RunQuery(DBQuery.GetScriptSectionsFromFile("Scripts\\Smartbox.SmartboxObject.TableName.PreDeploy.sql"),
                variables["[HOSTSERVERCONNECTIONSTRING]"], false);

            DBQuery.RunQuery(DBQuery.GetScriptSectionsFromFile("Scripts\\SP2013_101_pre.upgrade.sql"), variables["[HOSTSERVERCONNECTIONSTRING]"], false);

            // The upgrade source follows the same order of precedence as the variables: file, then
            // connection string, then install directory.
            if ((!string.IsNullOrEmpty(variableFile_)) && File.Exists(variableFile_))
            {
                Install.DatabaseUpgrade.DatabaseUpgrade.Execute(variables, false, true);
            }
            else if (!string.IsNullOrEmpty(connectionString_))
            {
                Install.DatabaseUpgrade.DatabaseUpgrade.ExecuteFromConnection(connectionString_);
            }
            else
            {
                Install.DatabaseUpgrade.DatabaseUpgrade.ExecuteFromDirectory(installPath_);
            }

            // Post-deploy scripts are sent as the whole file text, while the pre-deploy scripts
            // above were split into sections first.
            DBQuery.RunQuery(File.ReadAllText("Scripts\\Authorization.CommonConsentPostDeploy.sql"),
                variables["[HOSTSERVERCONNECTIONSTRING]"], false);

            DBQuery.RunQuery(File.ReadAllText("Scripts\\Smartbox.SmartboxObject.TableName.PostDeploy.sql"),
                variables["[HOSTSERVERCONNECTIONSTRING]"], false);

            // Copy the installer log now as we are done writing to it
            Trace.CopyLog(Path.Combine(variables["[INSTALLDIR]"], @"Setup\Log"));
        }

        /// <summary>
        /// Builds a dictionary from every add element anywhere in the XML file, using its key
        /// attribute as the key and its inner text as the value. A repeated key makes
        /// Dictionary.Add throw ArgumentException, and an add element with no key attribute throws
        /// NullReferenceException.
        /// </summary>
        public static Dictionary<string, string> GetVariablesFromFile(string file)
        {
            Dictionary<string, string> variables = new Dictionary<string, string>();

            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            foreach (XmlNode node in doc.SelectNodes("//add"))
            {
                variables.Add(node.Attributes["key"].Value, node.InnerText);
                Trace.Write("Added variable: {0}", node.Attributes["key"].Value);
            }

            return variables;
        }

        /// <summary>
        /// Handles /NOUI /DBCREATE. It reads /XMLFILE: the same way DoDatabaseUpgrade does, ensures
        /// the SQL redistributables, and runs DatabaseUpgrade.Execute with true as the first flag
        /// where the upgrade path passes false.
        /// </summary>
        private static void DoDatabaseCreate(string[] inputArgs)
        {
            string variableFile_ = string.Empty;

            foreach (var arg in inputArgs)
            {
                var strs = arg.Split(':');
                if (strs[0].Trim('/').ToUpper() == "XMLFILE")
                {
                    for (var i = 1; i < strs.Count(); i++)
                    {
                        variableFile_ = variableFile_ + strs[i] + ":";
                    }

                    variableFile_ = variableFile_.Trim(':');
                }
            }

            EnsureSQLRedists();

            // Without an /XMLFILE: argument the path stays empty, and loading the XML throws.
            Install.DatabaseUpgrade.DatabaseUpgrade.Execute(GetVariablesFromFile(variableFile_), true, true);
        }

        /// <summary>
        /// Returns the folder used to compute the machine key. That is the /PATH: argument if
        /// given, or else a folder under the 32-bit Program Files folder chosen by matching the
        /// licenseType or name attribute in product.config against each LicenseType string value.
        /// Any exception is swallowed, and the path found so far is returned.
        /// </summary>
        private static string GetSystemKey(string[] inputArgs, string path)
        {
            try
            {
                foreach (var arg in inputArgs)
                {
                    var strs = arg.ToUpper();
                    if (strs.StartsWith("/PATH:"))
                    {
                        // The whole argument was upper-cased, so the returned path is in upper
                        // case. Surrounding quotes are removed.
                        path = strs.ToUpper().Replace("/PATH:", string.Empty).Trim('"');
                        break;
                    }
                }

                if (string.IsNullOrEmpty(path))
                {
                    XmlDocument XmlDoc = new XmlDocument();
                    XmlDoc.Load("product.config");
                    XmlNode product = XmlDoc.SelectSingleNode("//product");
                    // licenseType takes precedence over name when both attributes are present.
                    string productName = product.Attributes["licenseType"] != null
                        ? product.Attributes["licenseType"].Value
                        : product.Attributes["name"].Value;

                    foreach (LicenseType lt in Enum.GetValues(typeof(LicenseType)).Cast<LicenseType>())
                    {
                        if (lt.GetStringValue().Equals(productName, StringComparison.OrdinalIgnoreCase))
                        {
                            // Each license type appends its own subfolder. Types without a case
                            // get the same subfolder as BelbeRa.
                            path = DefaultFolderPaths.ProgramFilesx86();
                            switch (lt)
                            {
                                case LicenseType.BelbeRa:
                                    path += @"\k2 belbera\host server\bin";
                                    break;

                                case LicenseType.BlackPoint:
                                    path += @"\k2 blackpoint\host server\bin";
                                    break;

                                case LicenseType.StarterKit:
                                    path += @"\k2 belbera";
                                    break;

                                default:
                                    path += @"\k2 belbera\host server\bin";
                                    break;
                            }                            
                            path = path.TrimEnd('\\');
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
            return path;
        }
        #endregion

        #region Private functions

        /// <summary>
        /// Checks if the user is an admin and prompts the user if he/she is not
        /// </summary>
        private static bool EnsureUserPrivileges()
        {
            bool bContine = true;

            //Determine if the user is admin
            WindowsPrincipal principal = Global.CurrentWindowsPrincipal;
            // Administrators pass this check. Anyone else gets a message, and the method returns
            // false.
            if (!principal.IsInRole(WindowsBuiltInRole.Administrator))
            {
                //If not admin prompt the user
                // Release Loading screen
                LoadingScreen.DoneLoading = true;
                Global.MsgBox(null, Global.GetString("WELCOME_NOT_ADMIN_HEADING"), Global.GetString("WELCOME_NOT_ADMIN"),
                                MessageBoxButtons.OK);
                bContine = false;
            }
            else if (Network.IsInDomain())
            {
                // On a domain, when the product config asks for it, the user must also belong to
                // the domain users (DU) or domain admins (DA) group, given here as SDDL aliases.
                if (Global.ProductConfig.Domainusercheck && !(principal.IsInRole(new SecurityIdentifier("DU")) ||
                                principal.IsInRole(new SecurityIdentifier("DA"))))
                {
                    // Release Loading screen
                    LoadingScreen.DoneLoading = true;
                    Global.MsgBox(null, Global.GetString("WELCOME_NOT_ADMIN_HEADING"), Global.GetString("WELCOME_NOT_DOMAINUSER"),
                                 MessageBoxButtons.OK);
                    bContine = false;
                }
            }
            else if (!(Global.ProductConfig.InstallerName.Contains("CALRELIO Language Pack") || _workgroupMessageShown))
            {
                // On a workgroup the note is only logged, at most once per process, and never
                // blocks. Installers whose name contains the language-pack name checked above skip
                // it.
                SourceCodeLog.LogMsg("Program.cs", "The computer is not on a domain.", SourceCodeLog.MSG_ID.NONE, true);
                _workgroupMessageShown = true;
            }

            return bContine;
        }

        /// <summary>
        /// Runs the start-up checks in order and returns true only if all of them pass. Each
        /// failing check has already shown or logged its reason. Any exception is rethrown wrapped,
        /// and Main's general catch shows it as a load error.
        /// </summary>
        private static bool ApplicationReady(ref string[] sArgs)
        {
            //Set current Directory to application directory
            Environment.CurrentDirectory = Path.GetDirectoryName(Application.ExecutablePath);
            //Langauge
            ResourceManager rm = new ResourceManager(GetResourceRoot(), System.Reflection.Assembly.GetEntryAssembly());

            bool bIsReady = false;

            try
            {
                //hack to make it pick right environment variable to know if it is get run as SYSTEM user
                Trace.Write("Starting in applicationReady() - UAC fix for Add/Remove Program");
                // A run under the SYSTEM account is stopped unless the allowsys switch was given.
                if (Environment.UserName.Equals("system", StringComparison.OrdinalIgnoreCase) && !AllowSys)
                {
                    // Release Loading screen
                    LoadingScreen.DoneLoading = true;
                    Global.MsgBox(null, "Installation interrupted", "To perform maintenance on CALRELIO belbera you need to run the setup from the installation media or from Start -> Programs -> CALRELIO belbera ->CALRELIO belbera Setup Manager", MessageBoxButtons.OK);
                    return false;
                }

                Trace.Write("Done UAC fix for Add/Remove Program");

                Trace.Write("Starting in applicationReady() - Make sure of single instance");
                //Check if it another instance of the setup app
                string processName = Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.FileName);
                Trace.Write(processName);

                // The single-instance check applies only when the executable is named Setup or
                // SourceCode.SetupManager.
                if (processName.Equals("Setup", StringComparison.OrdinalIgnoreCase) || processName.Equals("SourceCode.SetupManager", StringComparison.OrdinalIgnoreCase))
                {
                    // May clear sArgs when a second instance is allowed; see
                    // ensureSingleAppInstance.
                    _isSingleInstance = ensureSingleAppInstance(ref sArgs);

                    if (!_isSingleInstance)
                    {
                        SourceCodeLog.LogMsg("Program.cs", "Another instance of this application was detected. Only one instance of this application is allowed. Terminating this instance.", SourceCodeLog.MSG_ID.ERROR, true);
                        Global.MsgBox(null, "Warning",
                            "Another instance of this application was detected. Only one instance of this application is allowed. Click Ok to terminate this instance", MessageBoxButtons.OK);
                        bIsReady = false;
                        return bIsReady;
                    }
                }

                Trace.Write("Done Make sure of single instance");

                Trace.Write("Starting in applicationReady() - Ensure that app is running locally");
                //Copy installed contents to the local hard disk
                if (!EnsureLocalWorkingFolder())
                {
                    // False here also covers the relaunch case: a copy has been started from the
                    // temp folder, and this process should end.
                    return bIsReady;
                }

                Trace.Write("Done Ensure that app is running locally");

                Trace.Write("Starting in applicationReady() - Check if another program is being installed");

                // Ensure that no programs are being installed concurrently
                _isWindowsInstallerRunning = IsInstallerMutexRunning(3000);

                // The first call waits up to 3 s. After that come up to five more 3 s waits, each
                // followed by a 1 s pause, which is about 23 s in all before start-up gives up.
                if (!_isWindowsInstallerRunning)
                {
                    for (int i = 0; i < 5; i++)
                    {
                        Trace.Write("Check Mutex: {0}", i);
                        _isWindowsInstallerRunning = IsInstallerMutexRunning(3000);

                        if (_isWindowsInstallerRunning)
                        {
                            break;
                        }

                        Thread.Sleep(1000);
                    }

                    if (!_isWindowsInstallerRunning)
                    {
                        //If it is running
                        // Release Loading screen
                        LoadingScreen.DoneLoading = true;
                        Global.MsgBox(null, rm.GetString("WELCOME_INSTALLER_RUN_HEADING"),
                            rm.GetString("WELCOME_INSTALLER_RUNNING_MSG"), MessageBoxButtons.OK);
                        SourceCodeLog.LogMsg("Program.cs", "Another installation process has been detected. Wait for the installation process to finish.", SourceCodeLog.MSG_ID.ERROR, true);
                        return bIsReady;
                    }
                }

                Trace.Write("Done Check if another program is being installed");

                Trace.Write("Starting in applicationReady() - Check that the Windows Installer version is up to date for Win 2003 environments");
                // Ensure that the correct version of msiexec is present
                if (!EnsureWindowsInstallerVersion(rm))
                {
                    return bIsReady;
                }

                // Start-up stops when ProductConfig reports that the component hashes are invalid.
                if (!Global.ProductConfig.ComponentHashesValid())
                {
                    LoadingScreen.DoneLoading = true;
                    Global.MsgBox(null, "Invalid MSI detected", "One or more of the MSIs are corrupt. Validate the download before installing..", MessageBoxButtons.OK);
                    SourceCodeLog.LogMsg("Program.cs", "Component hashes are not valid, installer closing.", SourceCodeLog.MSG_ID.ERROR, true);
                    return false;
                }

                Trace.Write("Done Check that the Windows Installer version is up to date for Win 2003 environments");

                Trace.Write("Starting in applicationReady() - Make sure that the c++ runtime libraries are installed");
                //Call to pre-requesite installtion like VS 2005 redistributable
                if (!EnsureCRuntimeRedist(rm))
                {
                    return bIsReady;
                }

                Trace.Write("Done Make sure that the c++ runtime libraries are installed");

                bIsReady = true;
            }
            catch (Exception ex)
            {
                throw new Exception("Error while checking if application is ready to execute.", ex);
            }

            return bIsReady;
        }

        private static bool EnsureWindowsInstallerVersion(ResourceManager rm)
        {
            try
            {
                bool bOlderOs = false;
                // Get OS version
                string osVersion = Dependency.GetOSVersion();

                Trace.Write("Your OS version is: " + osVersion);

                if (Dependency.CheckVersion(osVersion, "2.6.0.0.0"))
                {
                    Trace.Write(osVersion + " >= 2.6.0.0.0");
                }
                else
                {
                    Trace.Write(osVersion + " < 2.6.0.0.0");
                    bOlderOs = true;
                }

                if (bOlderOs)
                {
                    // Get Windows Installer version
                    Version wiVersion = new Version(Install.Common.Classes.InstallChecker.GetWindowsInstallerVersion());
                    Trace.Write("Installer version is: " + wiVersion.ToString());

                    int versionCheck = wiVersion.CompareTo(new Version("4.5.0.0"));
                    if (versionCheck < 0)
                    {
                        Trace.Write(wiVersion.ToString() + " < 4.5.0.0");

                        LoadingScreen.DoneLoading = true;
                        // If wiVersion is less than 4.5.0.0
                        if (Global.MsgBox(null,
                                rm.GetString("RUNTIME_PROMPT_HEADING"),
                                string.Format(rm.GetString("WIN_INSTALLER_VERSION_CHECK"), wiVersion.ToString()),
                                MessageBoxButtons.OK, true, rm.GetString("WIN_INSTALLER_UPDATE_LINK"))
                                == DialogResult.OK)
                        {
                            // Any other dialog result falls through, and the method still returns
                            // true.
                            return false;
                        }
                    }
                    else if (versionCheck > 0)
                    {
                        Trace.Write(wiVersion.ToString() + " > 4.5.0.0");
                    }
                    else
                    {
                        Trace.Write(wiVersion.ToString() + " = 4.5.0.0");
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception occurred while detecting your version of OS and Windows Installer: " + ex.Message);
            }

            return true;
        }

        /// <summary>
        /// Gets the resourceroot for the resource manager
        /// </summary>
        private static string GetResourceRoot()
        {
            String resourceRoot = String.Empty;

            XmlDocument XmlDoc = new XmlDocument();

            try
            {
                // Load and extract the Product Config information from Product.config
                XmlDoc.Load("Product.Config");

                // Reads the value attribute of the settings/setting element whose key is
                // languageResource. Without such an element, the root stays an empty string.
                XmlNode xmlNode = XmlDoc.DocumentElement.SelectSingleNode("settings/setting [@key='languageResource']");

                if (xmlNode != null)
                {
                    resourceRoot = GetAttributeValue(xmlNode, "value");
                }
            }
            catch (Exception ex)
            {
                // A missing or unreadable Product.Config is rethrown with a message that points at
                // the file.
                throw new Exception("Could not read the resource manager root from Product.Config. Check that the file Product.Config exists.", ex);
            }
            finally
            {
                XmlDoc = null;
            }

            return resourceRoot;
        }

        /// <summary>
        /// Gets the attribute value.
        /// </summary>
        private static string GetAttributeValue(XmlNode xNode, string sAtt)
        {
            try
            {
                // GetNamedItem returns null for a missing attribute, and the exception that
                // follows is rethrown wrapped.
                return xNode.Attributes.GetNamedItem(sAtt).Value.ToString();
            }
            catch (Exception ex)
            {
                throw new Exception("Error retrieving attribute ", ex);
            }
        }

        /// <summary>
        /// Ensure that the working folder is local
        /// </summary>
        private static bool EnsureLocalWorkingFolder()
        {
            bool bIsLocal = false;

            Assembly assembly = Assembly.GetExecutingAssembly();
            string workingDirectory = Path.GetFullPath(Environment.CurrentDirectory);
            string appExeName = Path.GetFileName(assembly.Location);

            // Check all local drives on the machine for network drives
            foreach (string s in Directory.GetLogicalDrives())
            {
                // A drive matches when its root, such as "d:\", appears in the lower-cased working
                // path. A UNC path matches no drive, so it counts as not local.
                if (workingDirectory.ToLower().Contains(s.ToLower()))
                {
                    DriveInfo drive = new DriveInfo(s);
                    // Network drives and drives of unknown type do not count as local.
                    if (drive.DriveType != DriveType.Network && drive.DriveType != DriveType.Unknown)
                    {
                        bIsLocal = true;
                        break;
                    }
                }
            }

            // A non-local run copies itself to %TEMP%\\CALRELIO Installer, starts the copy there
            // with "^", and returns false so this process exits.
            if (!bIsLocal)
            {
                // Copy files to an isolated working folder
                string installFolder = Path.GetTempPath();

                installFolder = Path.Combine(installFolder, "CALRELIO Installer");

                if (!Directory.Exists(installFolder))
                {
                    Directory.CreateDirectory(installFolder);
                }

                DirectoryInfo sourceFolder = new DirectoryInfo(workingDirectory);
                DirectoryInfo destinationFolder = new DirectoryInfo(installFolder);

                // The progress total is one step for each file and folder copied, plus one for the
                // folder deletion step below.
                int count = GetCopyFolderCount(sourceFolder);
                count++; // Manual increment to account for single file preloads

                // Release Loading screen because we are going to use the start up progress bar
                LoadingScreen.DoneLoading = true;

                StartUp progress = null;

                progress = new StartUp();
                string sText = "Preparing for installation";
                progress.lblTitle.Text = sText;
                progress.UpdateProgress(count, 0, 0);
                progress.UpdateProgress("Copying files...");
                progress.Show();
                progress.SetText(string.Empty);
                progress.Refresh();

                // Delete the folder if it already exists
                Install.Common.Classes.IO.DeleteFolder(destinationFolder.FullName);

                // Perform step so that the user knows that progress has been made
                progress.UpdateProgress();

                CopyFolder(sourceFolder, destinationFolder, progress);

                Process myNewProcess = new Process();

                myNewProcess.StartInfo.FileName = Path.Combine(destinationFolder.FullName, appExeName);
                myNewProcess.StartInfo.WorkingDirectory = destinationFolder.FullName;
                // Main treats this lone "^" as the sign of the relaunched copy and skips the
                // single-instance mutex for it.
                myNewProcess.StartInfo.Arguments = "^";
                myNewProcess.Start();

                progress.Close();
                progress.Dispose();
            }

            return bIsLocal;
        }

        /// <summary>
        /// Counts files and subfolders recursively, which equals the number of UpdateProgress calls
        /// that CopyFolder makes. For example, a folder with 2 files and one subfolder holding 3
        /// files gives 3 + 2 + 1 = 6.
        /// </summary>
        public static int GetCopyFolderCount(DirectoryInfo source)
        {
            int count = 0;

            FileInfo[] files = source.GetFiles();
            DirectoryInfo[] directories = source.GetDirectories();

            foreach (DirectoryInfo directory in directories)
            {
                count += GetCopyFolderCount(directory);
            }

            count += files.Length + directories.Length;

            return count;
        }

        /// <summary>
        /// Copies the folder.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="target">The target.</param>
        /// <param name="st">The St.</param>
        public static void CopyFolder(DirectoryInfo source, DirectoryInfo target, StartUp st)
        {
            // Copies the files first and then recurses into subfolders. The progress bar steps
            // after each file and after each finished subfolder, and existing target files are
            // overwritten.
            if (!target.Exists)
            {
                Directory.CreateDirectory(target.FullName);
            }

            foreach (FileInfo file in source.GetFiles())
            {                
                // This clears the attribute on the copied file, so read-only files can still be
                // overwritten on later runs.
                File.Copy(file.FullName, Path.Combine(target.FullName, file.Name), true);
                File.SetAttributes(Path.Combine(target.FullName, file.Name), FileAttributes.Normal); // Remove any read-only file settings
                st.UpdateProgress();
            }

            foreach (DirectoryInfo directory in source.GetDirectories())
            {
                CopyFolder(directory, new DirectoryInfo(Path.Combine(target.FullName, directory.Name)), st);
                st.UpdateProgress();
            }
        }

        /// <summary>
        /// Describes a package from a file name of the form
        /// "Windows&lt;version&gt;-&lt;name&gt;-&lt;architecture&gt;.&lt;ext&gt;". For example,
        /// "Windows6.1-KB100-x64.msu" gives WindowsVersion "6.1", Name "KB100", Architecture "x64"
        /// and Type "MSU".
        /// </summary>
        public struct Redistributable
        {
            public Redistributable(string redistFullPath)
            {
                FullPath = redistFullPath;
                Type = Path.GetExtension(FullPath).ToUpper().Trim('.');

                string file = Path.GetFileNameWithoutExtension(redistFullPath);
                // Every occurrence of "Windows" in the name is removed, not only the prefix.
                file = file.Replace("Windows", string.Empty);

                // A name with fewer than two '-' makes IndexOf return -1, and Substring then
                // throws ArgumentOutOfRangeException.
                int firstDelIndex = file.IndexOf("-");
                WindowsVersion = file.Substring(0, firstDelIndex);
                file = file.Remove(0, firstDelIndex + 1);

                firstDelIndex = file.IndexOf("-");
                Name = file.Substring(0, firstDelIndex);
                file = file.Remove(0, firstDelIndex + 1);

                // Architecture is everything after the second '-', so any further '-' parts stay
                // in it.
                Architecture = file;
            }

            public string WindowsVersion;
            public string Name;
            public string Architecture;
            public string Type;
            public string FullPath;
        }        

        private static bool EnsureCRuntimeRedist(ResourceManager rm)
        {
            // Redistributables maps a display name to an array whose [0] is the source path and
            // [1] is the stage. Only entries whose stage is "prelaunch" are handled here.
            if (Global.ProductConfig.Redistributables.Count > 0)
            {
                string sredists = string.Empty;

                // Count How many are prelaunch
                int prelaunchCount = 0;
                foreach (KeyValuePair<string, string[]> kvp in Global.ProductConfig.Redistributables)
                {
                    if (kvp.Value[1].ToString().Equals("prelaunch"))
                    {
                        sredists = sredists + Environment.NewLine + kvp.Key;
                        prelaunchCount++;
                    }
                }

                if (prelaunchCount == 0)
                {
                    return true;
                }

                // Release Loading screen
                LoadingScreen.DoneLoading = true;

                // A single Yes/No prompt covers all prelaunch entries. Yes installs them in order
                // and stops at the first failure; No returns false, which stops start-up.
                if (Global.MsgBox(null, rm.GetString("RUNTIME_PROMPT_HEADING"), string.Format(
                                            rm.GetString("RUNTIME_PROMPT"), sredists),
                                            MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    //Install
                    //Can only accepts exe files or msi
                    foreach (KeyValuePair<string, string[]> kvp in Global.ProductConfig.Redistributables)
                    {
                        if (kvp.Value[1].ToString().Equals("prelaunch"))
                        {
                            if (!InstallRedistibutable(kvp.Key, kvp.Value[0]))
                            {
                                SourceCodeLog.LogMsg(kvp.Key,
                                    kvp.Key + " Redistributable not installed because of an unexpected error when trying to install.", SourceCodeLog.MSG_ID.ERROR, true);
                                return false;
                            }
                        }
                    }
                }
                else
                {
                    //Not installed
                    SourceCodeLog.LogMsg("Redistributables",
                            "Redistributables not installed and user elected not to install it.", SourceCodeLog.MSG_ID.ERROR, true);
                    return false;
                }
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Form over which InstallRedistibutable centres its progress window. When it is unset, the
        /// window is centred on the screen instead.
        /// </summary>
        public static Form GetParentForm { set { _parentForm = value; } get { return _parentForm; } }
        static Form _parentForm = null;

        /// <summary>
        /// Installs one redistributable behind a progress window. A source ending in .msi runs
        /// through msiexec, a source that is a folder goes to InstallRedistibutableDirectory, and
        /// anything else runs directly with /q. Success means RunApplication's log lacks "execution
        /// failed"; any exception is logged and returns false.
        /// </summary>
        public static bool InstallRedistibutable(string sredist, string source)
        {
            StartUp st = null;
            string sLog = string.Empty;

            try
            {
                st = new StartUp();

                // Position StartUp window to be the same as parent form
                try
                {
                    // With no parent form set, _parentForm is null, and the exception moves the
                    // window to the screen centre.
                    int top = (_parentForm.Top) + ((_parentForm.Height - st.Height) / 2);
                    int left = (_parentForm.Left) + ((_parentForm.Width - st.Width) / 2);
                    st.Top = top;
                    st.Left = left;
                }
                catch (Exception)
                {
                    st.StartPosition = FormStartPosition.CenterScreen;
                }

                st.lblTitle.Text = Global.GetString("TASKBAR");
                // A maximum of 120 matches RunApplication's limit of 120 one-second progress
                // steps.
                st.UpdateProgress(120, 0, 0);
                st.TopMost = true;
                Global_Setup.StopBusy(_parentForm, 0);
                st.Show();
                st.Refresh();
                st.TopMost = false;

                string replaceWord = "Redistributable";
                try
                {

                    // Removes the last "Redistributable" from the display name. When the word is
                    // absent, IndexOf gives -1, Remove throws, and the catch shows the full name
                    // instead.
                    int index = sredist.LastIndexOf(replaceWord, StringComparison.OrdinalIgnoreCase);
                    string newString = sredist.Remove(index, replaceWord.Length).Insert(index, "");
                    newString.Trim();
                    Trace.Write("New Redist name: " + newString);
                    st.UpdateProgress(string.Format(Global.GetString("RUNTIME_REDIST"), ": " + newString));
                }
                catch
                {
                    st.UpdateProgress(string.Format(Global.GetString("RUNTIME_REDIST"), ": " + sredist));
                }

                string sArgs = "/q";

                if (source.EndsWith(".msi"))
                {
                    sArgs = "/i \"" + Path.Combine(Environment.CurrentDirectory, source) + "\" /quiet /norestart";
                    // source becomes the absolute msiexec path, so the Path.Combine below returns
                    // it unchanged.
                    source = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System),
                                 "msiexec.exe");
                }

                string fullSourcePath = Path.Combine(Environment.CurrentDirectory, source);

                if (Directory.Exists(fullSourcePath))
                {
                    return InstallRedistibutableDirectory(fullSourcePath, st);
                }

                // Both branches run the same installer; only the log wording differs.
                if (IntPtr.Size == 8)
                {
                    RunApplication(source, sArgs, out sLog, st);
                    st.UpdateProgress();

                    if (sLog.Contains("execution failed"))
                    {
                        SourceCodeLog.LogMsg(sredist,
                            "WARNING: " + sredist + " installation failed. Please install manually. Required for CALRELIO to run successfully. Output: " + sLog,
                            SourceCodeLog.MSG_ID.WARNING, true);
                        return false;
                    }
                    else
                    {
                        SourceCodeLog.LogMsg(sredist,
                            sredist + "  installed successfully. Output: " + sLog,
                            SourceCodeLog.MSG_ID.NONE, true);
                        return true;
                    }
                }
                else
                {
                    RunApplication(source, sArgs, out sLog, st);
                    st.UpdateProgress();

                    if (sLog.Contains("execution failed"))
                    {
                        SourceCodeLog.LogMsg("installRedistibutable",
                            sredist + " - installation failed. Please install manually. Required for server to start successfully. Output: " +
                            sLog, SourceCodeLog.MSG_ID.WARNING, true);
                        return false;
                    }
                    else
                    {
                        SourceCodeLog.LogMsg("installRedistibutable",
                            sredist + " - Output: " + sLog,
                            SourceCodeLog.MSG_ID.NONE, true);
                        return true;
                    }
                }
            }
            catch
            {
                SourceCodeLog.LogMsg("installRedistibutable",
                            "WARNING: " + sredist + " installation failed. Please install manually. Required for server to start successfully. Output: " + sLog,
                            SourceCodeLog.MSG_ID.WARNING, true);
                return false;
            }
            finally
            {
                // The progress window is always filled, labelled Complete, held for half a second
                // and then closed.
                if (st != null)
                {
                    st.UpdateProgress(120);
                    st.UpdateProgress("Complete");
                    Thread.Sleep(500);
                    st.Close();
                    st.Hide();
                    st.Dispose();
                }
            }
        }

        #region Redistributable Specific Code

        /// <summary>
        /// Handles a redistributable source that is a folder. If the folder holds any DLLs, each is
        /// added to the GAC when GacInfo says it should be. Otherwise each file is parsed as a
        /// Redistributable, and the first one matching this OS version and architecture is
        /// installed.
        /// </summary>
        private static bool InstallRedistibutableDirectory(string fullSourcePath, StartUp st)
        {
            Trace.WriteIndent("Start Install Redistributable Directory");

            bool result = false;

            // Get all Assemblies from Directory
            List<string> allDLLs = new List<string>();
            foreach (string currentFile in Directory.GetFiles(fullSourcePath, "*.dll", SearchOption.AllDirectories))
            {
                allDLLs.Add(currentFile);
            }

            // If there are DLLs, this is a GAC deployment
            if (allDLLs.Count > 0)
            {
                foreach (string assemblyPath in allDLLs)
                {
                    Version version = new Version(FileVersionInfo.GetVersionInfo(assemblyPath).FileVersion);
                    // result becomes true if at least one assembly was added or needed no install.
                    // A later failed GAC call does not reset it.
                    if (GacInfo.AssemblyShouldBeInstalled(assemblyPath))
                    {
                        if (GacInfo.GacAssembly(assemblyPath))
                        {
                            result = true;
                        }
                    }
                    else
                    {
                        result = true;
                    }
                }
            }
            else
            {
                // If there are no DLLs, we may have a hotfix to deal with.
                List<Redistributable> redistributables = new List<Redistributable>();

                foreach (string currentFile in Directory.GetFiles(fullSourcePath, "*.*", SearchOption.AllDirectories))
                {
                    redistributables.Add(new Redistributable(currentFile));
                }

                Trace.Write("Found '{0}' redistributables in directory '{1}'", redistributables.Count, fullSourcePath);

                // Get Current OS
                string windowsVersion = string.Format("{0}.{1}", Environment.OSVersion.Version.Major,
                    Environment.OSVersion.Version.Minor);

                // Any processor architecture other than x86 is treated as x64. The OS version is
                // compared as "major.minor", for example "6.1".
                string architecture = Sys.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE")
                    .Equals("x86", StringComparison.OrdinalIgnoreCase)
                    ? "x86"
                    : "x64";

                Trace.Write("Current OS Information: ", windowsVersion, architecture);

                // Only the first match is installed. With no match, result stays false.
                foreach (Redistributable redist in redistributables)
                {
                    if (redist.Architecture.Equals(architecture, StringComparison.OrdinalIgnoreCase)
                        && redist.WindowsVersion.Equals(windowsVersion))
                    {
                        Trace.Write("Found redistributable match: {0} ", redist.FullPath);

                        result = InstallRedistributable(redist, st);
                        break;
                    }
                }
            }
            Trace.WriteUnindent("End Install Redistributable Directory");
            return result;
        }

        /// <summary>
        /// Chooses the command from the file type: EXE runs directly with /quiet /norestart, MSU
        /// runs through wusa.exe, and MSI runs through msiexec /i /quiet. An unknown type runs
        /// nothing and returns false.
        /// </summary>
        public static bool InstallRedistributable(Redistributable redistributable, StartUp st)
        {
            Trace.WriteIndent("Start Install Redistributable");

            string processName = string.Empty;
            string processArguments = string.Empty;

            switch (redistributable.Type)
            {
                case "EXE":

                    processName = redistributable.FullPath;
                    processArguments = "/quiet /norestart";

                    break;
                case "MSU":

                    processName = Path.Combine(Environment.SystemDirectory, "wusa.exe");
                    processArguments = String.Format("\"{0}\" /quiet /norestart", redistributable.FullPath);

                    break;
                case "MSI":

                    processName = Path.Combine(Environment.SystemDirectory, "msiexec.exe");
                    processArguments = String.Format("/i \"{0}\" /quiet", redistributable.FullPath);

                    break;
                default:
                    Trace.Write("No associated action found for redistributable type: '{0}'", redistributable.Type);
                    break;
            }

            bool result = false;
            string content = string.Empty;

            if (!string.IsNullOrEmpty(processName))
            {
                RunApplication(processName, processArguments, out content, st);
                st.UpdateProgress();

                result = !content.Contains("execution failed");
            }
            else
            {
                Trace.Write("No know action for '{0}'", redistributable.FullPath);
            }

            Trace.WriteUnindent("End Install Redistributable");
            return result;
        }

        #endregion

        /// <summary>
        /// Overload that redirects standard output, so the returned log includes the program's
        /// output.
        /// </summary>
        public static void RunApplication(string sApplication, string sArgs, out string sLog, StartUp UpdateProgress)
        {
            RunApplication(sApplication, sArgs, out sLog, false, UpdateProgress);
        }

        /// <summary>
        /// Starts the program hidden, with its own folder as working directory, and polls once a
        /// second for up to 120 seconds, stepping the progress bar each time. The log starts with
        /// "successfully executed" and the captured output, or with "execution failed" and the
        /// exception message if starting or reading throws. Callers test for that phrase.
        /// </summary>
        public static void RunApplication(string sApplication, string sArgs, out string sLog, bool useShellExecute, StartUp UpdateProgress)
        {
            try
            {
                Process myNewProcess = new Process();
                String fileName = Path.GetFullPath(sApplication);
                myNewProcess.StartInfo.FileName = fileName;
                myNewProcess.StartInfo.Arguments = sArgs;
                myNewProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(fileName);
                myNewProcess.StartInfo.CreateNoWindow = true;
                myNewProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                myNewProcess.StartInfo.UseShellExecute = useShellExecute;
                myNewProcess.StartInfo.RedirectStandardOutput = !useShellExecute;
                myNewProcess.Start();
                // The loop ends when the process exits or after 120 polls. A process still running
                // at that point is not stopped.
                for (int i = 0; (i < 120) && (!myNewProcess.HasExited); i++)
                {
                    Thread.Sleep(1000);
                    UpdateProgress.UpdateProgress();
                }

                if (!useShellExecute)
                    sLog = sApplication + " successfully executed: " + myNewProcess.StandardOutput.ReadToEnd();
                else
                    sLog = string.Empty;
            }
            catch (Exception ex)
            {
                sLog = sApplication + " execution failed: " + ex.Message;
            }
        }

        /// <summary>
        /// Ensure only a single instance of the program
        /// </summary>
        private static bool ensureSingleAppInstance(ref string[] sArgs)
        {
            // Creates a named mutex, owned from the start, named after the assembly's full name.
            // The first process to create it gets true and owns it until Main's finally releases
            // it. A later process gets false and brings the other instances' windows to the front.
            // When a second instance is allowed, no mutex is taken, and the arguments are cleared
            // unless they contain "/lu:".
            bool bOk = true;

            if (!allowSecondInstance)
            {
                //Do not allow two instance of the application
                bool bFirstInstance;

                string guidString = Assembly.GetExecutingAssembly().GetName().FullName;

                _mut = new Mutex(true, guidString, out bFirstInstance);

                if (bFirstInstance)
                {
                    //global semaphore acquired, start application
                    bOk = true;
                }
                else
                {
                    //global semaphore not acquired, bring to front, ternimate application
                    bOk = false;
                    try
                    {
                        Process[] proc = Process.GetProcessesByName
                            (Process.GetCurrentProcess().ProcessName);

                        foreach (Process singleProc in proc)
                        {
                            if (singleProc.Id != Process.GetCurrentProcess().Id)
                            {
                                // Any error while finding or activating the other windows is
                                // ignored.
                                WindowsHelper.ActivateWindowByHandle(uint.Parse(singleProc.MainWindowHandle.ToString()));
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            else if (!String.Join(" ", sArgs).ToLower().Contains("/lu:"))
            {
                sArgs = new string[0];
            }

            return bOk;
        }

        /// <summary>
        /// Returns true when start-up may go on and false when another installation is busy. A
        /// renamed executable returns true at once. Otherwise it waits up to timeout ms for the
        /// Windows Installer execute mutex and releases it straight away once acquired.
        /// </summary>
        public static bool IsInstallerMutexRunning(int timeout)
        {
            string processName = Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.FileName);
            // A renamed copy skips the checks below, matching the single-instance check.
            if (!processName.Equals("Setup", StringComparison.OrdinalIgnoreCase)
                && !processName.Equals("SourceCode.SetupManager", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // Check the status of the Windows Installer MSI execution mutex.
            Mutex mutex = null;
            try
            {
                mutex = Mutex.OpenExisting(@"Global\_MSIExecute", System.Security.AccessControl.MutexRights.FullControl);
                // Acquiring the mutex within the timeout means no MSI execution holds it. A
                // timeout returns false.
                bool m = mutex.WaitOne(timeout, false);
                if (m)
                {
                    mutex.ReleaseMutex();
                }
                return m;
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                // Mutex doesn't exist, meaning no MSI operations are running.
            }
            catch (ObjectDisposedException)
            {
                // Mutex was disposed, meaning no MSI operations are running.
            }
            finally
            {
                if (mutex != null)
                {
                    mutex = null;
                }
            }

            try
            {
                // Reached only when the mutex is absent or disposed. Another process whose name
                // ends in setup makes the method activate it and return false unless a second
                // instance is allowed. Errors during the scan are ignored and count as clear.
                foreach (Process singleProc in Sys.Diagnostics.Process.GetProcesses())
                {
                    if (singleProc.ProcessName.ToLower().EndsWith("setup") && singleProc.Id != Process.GetCurrentProcess().Id)
                    {
                        if (singleProc.GetType() == Process.GetCurrentProcess().GetType())
                        {
                            if (!allowSecondInstance)
                            {
                                WindowsHelper.ActivateWindowByHandle(uint.Parse(singleProc.MainWindowHandle.ToString()));
                                return false;
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return true;
        }

        /// <summary>
        /// Thread body for the loading screen. Application.Run blocks this thread in the form's
        /// message loop until the form closes.
        /// </summary>
        private static void LaunchStartup()
        {
            Application.Run(LoadingScreen);
            LoadingScreen.BringToFront();
        }

        /// <summary>
        /// Console panel that /NOUI /SILENTLANG uses to configure languages from the arguments.
        /// </summary>
        public static SourceCode.SetupManager.UI.Panels.Simple.LangConsolePanel langPanel = new LangConsolePanel();
    }
}
