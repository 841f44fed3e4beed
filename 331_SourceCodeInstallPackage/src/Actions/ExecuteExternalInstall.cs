/*
 * Runs an external installer file named by the target's File parameter, choosing the host process
 * from its extension: wusa.exe for .msu, msiexec.exe for .msi, or the file itself for .exe.
 * Execute reads File, Arguments, AdditionalArguments and TimeOut from the target, maps the file
 * through GetProcessName and hands everything to Processes.ProcessExecute with the current
 * directory as working folder. Failures are only logged as warnings, and Execute reports success
 * in every case.
 */
using System;
using System.IO;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Logging;
using SourceCode.Install.Windows;

namespace SourceCode.Install.Package.Actions
{
    public class ExecuteExternalInstall : ActionBase
    {
        /// <summary>
        /// Executing the process
        /// </summary>
        /// <returns></returns>
        public override bool Execute(ITarget target)
        {

            try
            {
                Log.Write("Start executing external process.");
                Target t = target as Target;
                string fileName = t.GetValue(TargetParameters["File"]);
                string arguments = t.GetValue(TargetParameters["Arguments"]);
                string additionalArguments = t.GetValue(TargetParameters["AdditionalArguments"]);
                // Int32.Parse throws FormatException on a non-numeric TimeOut; the catch below
                // turns that into a warning.
                int timeOut = Int32.Parse(t.GetValue(TargetParameters["TimeOut"]));

                string processName = GetProcessName(fileName);

                // The file is resolved against Environment.CurrentDirectory, so a relative File
                // value must be relative to the installer's working folder.
                if (!Processes.ProcessExecute(processName, arguments, Environment.CurrentDirectory,
                    Path.Combine(Environment.CurrentDirectory, fileName), additionalArguments, timeOut))
                {
                    Log.WriteWarning($"{Path.GetFileName(fileName)} did not complete execution, navigate to {Path.Combine(Environment.CurrentDirectory, fileName)} and run the executable.");
                }
            }
            catch (Exception ex)
            {
                Log.WriteWarning($"Failed executing external process. Exception: {ex.Message}");
            }

            // Returned even after a failed run or an exception, so callers never see this action
            // fail.
            return true;
        }

        public string GetProcessName(string fileName)
        {
            string processName = string.Empty;
            string fileExtension = Path.GetExtension(fileName);

            // The switch is case-sensitive on the extension including its dot, so ".MSI" or a file
            // without an extension falls to default and yields an empty process name.
            switch (fileExtension)
            {
                case ".msu":
                    processName = "wusa.exe";
                    break;
                case ".msi":
                    processName = "msiexec.exe";
                    break;
                case ".exe":
                    processName = fileName.Trim();
                    break;
                default:
                    break;
            }
            return processName;
        }

        /// <summary>
        /// Specification for the action created.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection {

            new TargetParameter("Arguments", true)
            {
                Required = false
            },
            new TargetParameter("AdditionalArguments", true)
            {
                Required = false
            },
            new TargetParameter("Condition", true)
            {
                Required = false
            },
            new TargetParameter("File", true)
            {
                DesiredvalueType = DesiredValueType.String
            },
            new TargetParameter("TimeOut", true)
            {
                DefaultValue = Settings.LongProcessTimeOutInMilliseconds * 2,
                Required = false
            },
        };
    }
}
