/*
 * Runs an external installer or program chosen by file extension, and can store its trimmed output
 * in a bracketed variable. GetProcessName maps .msu to wusa.exe, .msi to msiexec.exe with an /i
 * prefix kept in additionalArguments, and .exe to the file itself. ProcessWrapper then runs it in
 * the current directory with the given timeout. A false result from Execute is raised as an
 * exception, so every failure lands in one catch. The final result passes through
 * LogWarningsErrors together with the target.
 */
using System;
using System.IO;
using System.Threading;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.VariableStore;
using SourceCode.Install.Windows;

namespace SourceCode.Install.Package.Actions.Windows
{
    public class RunProcess : ActionBase
    {
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("Arguments") { Required = false },
            new TargetParameter("Condition") { Required = false },
            new TargetParameter("File") { DesiredvalueType = DesiredValueType.String },
            new TargetParameter("TimeOut") { DefaultValue = Settings.LongProcessTimeOutInMilliseconds * 2, Required = false },
            new TargetParameter("OutputVar") { Required = false }
        };

        /// <summary>
        /// This is a field, and GetProcessName sets it only for .msi files. Each call to
        /// GetProcessName clears it first.
        /// </summary>
        private string additionalArguments = string.Empty;

        public override bool Execute(Target target)
        {
            var success = true;
            try
            {
                Log.Write("Start executing external process.");
                var file = target.GetValue(TargetParameters["File"]);
                var arguments = target.GetValue(TargetParameters["Arguments"]);
                // int.Parse throws on a non-numeric TimeOut, and the catch turns that into
                // failure.
                var timeOut = int.Parse(target.GetValue(TargetParameters["TimeOut"]));
                string outputVariable = target.GetValue(TargetParameters["OutputVar"]);
                if (!String.IsNullOrEmpty(outputVariable))
                {
                    // An OutputVar of Result becomes [Result], the same bracketed form used for
                    // store variables such as [INSTALLDIR].
                    outputVariable = "[" + outputVariable + "]";
                }

                // ProcessFilename is assigned before Arguments in the initializer, so
                // GetProcessName has already set additionalArguments when Arguments is built.
                // Example: setup.msi with the arguments /qn gives msiexec.exe and /i "setup.msi"
                // /qn.
                var pw = new ProcessWrapper
                {
                    ProcessFilename = GetProcessName(file),
                    Arguments = additionalArguments + arguments,
                    WorkingDirectory = Environment.CurrentDirectory,
                    Timeout = timeOut
                };
                Log.Write(string.Format("{0}", pw.Arguments));
                if (!pw.Execute())
                {
                    // The message tells the user where to find the file under the current folder
                    // so it can be run by hand.
                    throw new Exception(string.Format("{0} did not complete execution, navigate to {1} and run the executable.", Path.GetFileName(file), Path.Combine(DefaultFolderPaths.CurrentFolder, file)));
                }
                else
                {
                    if (!String.IsNullOrEmpty(outputVariable))
                    {
                        Log.Write($"Updating {outputVariable} with the output from the process: {pw.Output}");
                        VariableStore.Store.SetVariable(outputVariable, pw.Output.Trim());
                    }
                }
            }
            catch (Exception ex)
            {
                success = false;
                Log.Write(String.Format("Failed executing external process. Exception: {0}", ex.Message));
            }

            return LogWarningsErrors(success, target);
        }

        private string GetProcessName(string fileName)
        {
            var processName = string.Empty;
            additionalArguments = string.Empty;
            // The extension test is case-sensitive and has no default case. So SETUP.MSI, or a
            // .bat file, leaves the process name empty.
            switch (Path.GetExtension(fileName))
            {
                case ".msu":
                    {
                        processName = "wusa.exe";
                        break;
                    }
                case ".msi":
                    {
                        processName = "msiexec.exe";
                        additionalArguments = string.Format(@"/i ""{0}"" ", fileName.Replace("\"", string.Empty));
                        break;
                    }
                case ".exe":
                    {
                        processName = fileName.Trim();
                        break;
                    }
            }

            return processName;
        }
    }
}
