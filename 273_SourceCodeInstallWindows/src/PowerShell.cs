/*
 * Runs PowerShell work and checks for an installer: it runs scripts in-process, tests whether
 * PowerShell can run at all, reads the PowerShell engine version from the registry, checks and
 * starts the WMI service, and asks whether a Windows feature is installed. Feature checks do not
 * run in-process. They launch a separate helper executable and read its exit code. The only shared
 * state is the WMI service name constant, and the public methods need no particular calling order.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Microsoft.Win32;
using SourceCode.Install.Logging;

namespace SourceCode.Install.Windows
{
    public static class PowerShell
    {
        /// <summary>
        /// The service name that both WMI methods pass to the Services helpers, always for the
        /// local machine.
        /// </summary>
        public const string WmiServiceName = "Winmgmt";

        /// <summary>
        /// Executes the script.
        /// </summary>
        /// <param name="script">The script.</param>
        public static Collection<PSObject> ExecuteScript(string script)
        {
            // This stays null when anything throws, so callers get null rather than an empty
            // collection on failure.
            Collection<PSObject> outputItems = null;
            try
            {
                Log.Write("Start.");
                // The runspace uses the default configuration, so the script runs inside the
                // current process.
                Runspace runspace = RunspaceFactory.CreateRunspace(RunspaceConfiguration.Create());
                runspace.Open();


                Pipeline pipeline = runspace.CreatePipeline();
                pipeline.Commands.AddScript(script);
                outputItems = pipeline.Invoke();
            }
            catch (Exception ex)
            {
                // Only the message is logged and the exception is swallowed, so the null return is
                // the caller's only sign of failure.
                Log.Write(string.Format("Could not execute PS script: {0}", (ex.Message)));
            }

            return outputItems;
        }

        /// <summary>
        /// Determines whether this instance can execute power shells.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance can execute power shells; otherwise, <c>false</c>.
        /// </returns>
        public static bool CanExecutePowersShell()
        {
            // This runs Get-ExecutionPolicy in a fresh runspace purely as a probe. It tests
            // whether a command can run and return anything, and the policy value is not checked.
            Runspace myRunSpace = RunspaceFactory.CreateRunspace(RunspaceConfiguration.Create());
            System.Management.Automation.PowerShell powerShellInst = System.Management.Automation.PowerShell.Create();
            powerShellInst.Runspace = myRunSpace;
            PSCommand psCommand = new PSCommand();

            psCommand.AddCommand("Get-ExecutionPolicy");

            powerShellInst.Commands = psCommand;

            myRunSpace.Open();

            Collection<PSObject> results = powerShellInst.Invoke();
            myRunSpace.Close();
            myRunSpace.Dispose();

            // The error stream is read after the runspace is closed. Any error record gives false,
            // even when output objects were also returned.
            foreach (ErrorRecord strError in powerShellInst.Streams.Error)
            {
                Log.Write("Error running PowerShell");
                return false;
            }

            // The first output object decides the result. The policy text is only logged, so a
            // value such as "Restricted" still returns true.
            foreach (PSObject obj in results)
            {
                Log.Write("Can execute PowerShell: {0}", obj.ToString());
                return true;
            }

            // Reached when the command produced neither errors nor output.
            return false;
        }

        /// <summary>
        /// Checking service WMI is running
        /// </summary>
        public static bool CheckWmiServiceRunning()
        {
            Log.WriteIndent("Start.");
            bool result = false;
            // A missing service and a stopped service both return false. Only the missing case
            // gets its own log line.
            if (Services.Exists(Environment.MachineName, WmiServiceName))
            {
                Log.Write("WMI service found.");
                if (Services.IsServiceRunning(Environment.MachineName, WmiServiceName))
                {
                    Log.Write("WMI service running.");
                    result = true;
                }
            }
            else
            {
                Log.Write("WMI service not found.");
            }

            Log.WriteUnindent("End.");
            return result;
        }
        /// <summary>
        /// Returns PowerShellVersion
        /// </summary>
        public static Version GetPowerShellVersion()
        {
            Version returnValue;
            try
            {
                // The version 3 engine key is tried first, then the version 1 key.
                var registryInfo = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\PowerShell\3\PowerShellEngine");

                if (registryInfo == null)
                {
                    registryInfo = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\PowerShell\1\PowerShellEngine");
                }

                // The registry string is parsed with the Version constructor, so "5.1.17763.1"
                // becomes Version 5.1.17763.1. If both keys are absent, registryInfo is null, and
                // the resulting exception falls to the catch below. A missing or unparsable value
                // does the same.
                returnValue = new Version(registryInfo.GetValue("PowerShellVersion").ToString());
            }
            catch (Exception)
            {
                Log.Write("No powershell found, return 0.0.0.0");
                returnValue = new Version(0, 0, 0, 0);
            }
            return returnValue;
        }

        /// <summary>
        /// Tries To start WMI service
        /// </summary>
        public static bool TryStartWmiService()
        {
            Log.WriteIndent("Start TryStartWmiService");
            bool result = false;

            if (Services.Exists(Environment.MachineName, WmiServiceName))
            {
                Log.Write("WMI service found.");
                // True comes back only when this call itself starts the service. A service that is
                // already running, or a missing one, returns false.
                if (!Services.IsServiceRunning(Environment.MachineName, WmiServiceName))
                {
                    Log.Write("WMI service not running.");
                    {
                        // Success depends only on what StartService returns.
                        if (Services.StartService(Environment.MachineName, WmiServiceName, 240))
                        {
                            Log.Write("Service started");
                            result = true;
                        }
                    }
                }

            }
            else
            {
                Log.Write("WMI service not found.");
            }

            Log.WriteUnindent("End TryStartWmiService");
            return result;
        }

        /// <summary>
        /// Execute Windows Feature commands to check if features are installed or not
        /// </summary>
        /// <param name="commandToExecute">Command to Execute</param>
        private static bool ExecuteWindowsFeaturePSCommand(string commandToExecute)
        {
            Log.WriteIndent("Start.");
            // The helper is looked for next to the current folder first, then under
            // InstallDir\Setup. If neither exists, no process runs and the method returns false
            // without an exception.
            string execUtil = Path.Combine(DefaultFolderPaths.CurrentFolder, "SourceCode.PowerShell.Net4.exe");

            if (!File.Exists(execUtil))
            {
                execUtil = Path.Combine(DefaultFolderPaths.InstallDir, "Setup", "SourceCode.PowerShell.Net4.exe");
            }

            Log.Write("Execution Util: {0}", execUtil);
            Log.Write("Command: {0}", commandToExecute);

            var success = false;
            try
            {
                // Execute the Windows Features commands using the provided tool
                if (File.Exists(execUtil))
                {
                    // Prepare the process
                    var process = new ProcessWrapper()
                    {
                        ProcessFilename = execUtil,
                        Arguments = commandToExecute,
                        WorkingDirectory = Environment.CurrentDirectory,
                    };
                    process.Execute();

                    // Exit code 0 counts as success, and any other code counts as failure.
                    Log.Write("Exit Code: {0}", process.ExitCode);

                    // Exit Code 0 = success inall cases
                    success = process.ExitCode == 0;
                }
            }
            catch (Exception ex)
            {
                // Log Exception
                Log.Write("Exception occurred whilst executing command: {0}", ex);

                // Set false as there was an exception
                success = false;
            }

            Log.WriteUnindent("End Execute Command: Success {0}", success);
            return success;
        }

        /// <summary>
        /// Use Powershell to check if a Windows feature is installed or not on a server
        /// </summary>
        /// <param name="name">Feature Name to check</param>
        /// <returns>Is Installed or not</returns>
        public static bool IsWindowsFeatureInstalled(string name)
        {
            string command = "Get-WindowsFeature " + name;
            // Workstations use the DISM-style cmdlet with -Online, and server products use
            // Get-WindowsFeature. The name is appended after a space, so "Web-Server" on a server
            // gives "Get-WindowsFeature Web-Server".
            if (OperatingSystemVersion.Current.OSProductType == OSProductType.Workstation)
            {
                command = "Get-WindowsOptionalFeature -Online -FeatureName " + name;
            }

            // The result is only the helper's exit-code verdict for this command string.
            return ExecuteWindowsFeaturePSCommand(command);
        }
    }
}
