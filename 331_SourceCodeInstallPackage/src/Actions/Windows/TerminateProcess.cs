/*
 * Kills every running process with a given name, and reports success even when some instances
 * could not be killed. For the name mmc, it first checks that the management snap-in DLL under the
 * install directory exists and is locked, and skips the kill otherwise. Populate must load
 * ProcessName into InputTokens before Execute runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using SourceCode.Install.IO;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Windows;

namespace SourceCode.Install.Package.Actions.Windows
{
    public class TerminateProcess : SimpleAction
    {
        public Tokens InputTokens = new Tokens();

        public class Tokens : TokenPayload
        {
            [InputParameter("ProcessName")]
            [Required]
            public string ProcessName { get; set; }
        }

        public override TargetParameterCollection TargetParameters => InputTokens.TargetParameters;

        public override bool Execute()
        {
            Log.WriteIndent("Start Terminate Process");

            // The comparison is exact and case-sensitive, so MMC does not trigger the snap-in
            // check.
            if (InputTokens.ProcessName == "mmc")
            {
                var snapInPath = Path.Combine(DefaultFolderPaths.InstallDir, "Bin\\Snapins\\SourceCode.Management.SnapIns.K2Management.dll");

                // Only a DLL that is present and locked lets the mmc kill go ahead. A missing or
                // unlocked file returns true at once.
                if (!File.Exists(snapInPath) || IOHelper.IsFileLocked(snapInPath) == false)
                {
                    Log.WriteUnindent("Skipping, CALRELIO Management snapin not loaded.");
                    return true;
                }
            }

            // Every matching instance is killed. A process that throws is skipped and the next one
            // is tried.
            foreach (Process process in Process.GetProcessesByName(InputTokens.ProcessName))
            {
                try
                {
                    Log.Write($"Terminate: {process.ProcessName} - {process.Id}");
                    process.Kill();
                }
                catch (Exception ex)
                {
                    Log.WriteWarning($"Unable to terminate the {InputTokens.ProcessName} process.");
                    Log.WriteWarning(ex.Message);
                    continue;
                }
            }

            Log.WriteUnindent("End Terminate Process");

            // Returns true no matter how many kills failed.
            return true;
        }

        public override bool Populate(Target target)
        {
            return InputTokens.Load(target);
        }
    }
}
