/*
 * Runs a command through a helper executable in a child process and reports success from the
 * child's exit code. The helper is looked for first beside the running assembly and then in the
 * setup directory. If it exists in neither place, nothing runs and the method returns false.
 */
using System.Diagnostics;
using System.IO;
using SourceCode.Install.Logging;

namespace SourceCode.Install.Windows
{
    public static class PowerShellUtilWrapper
    {
        /// <summary>
        /// Executes a powershell command via an external process net4.5 process.
        /// This is required as the call needs to run under net4.5
        /// </summary>
        /// <param name="command">command we want to execute</param>
        /// <returns></returns>
        public static bool ExecuteCommand(string command)
        {
            Log.WriteIndent("Start Execute Command");

            var assemblyPath = Path.Combine(DefaultFolderPaths.CurrentAssemblyDirectory, "SourceCode.PowerShell.Net4.exe");

            if (!File.Exists(assemblyPath)) {
                assemblyPath = Path.Combine(DefaultFolderPaths.SetupDir, "SourceCode.PowerShell.Net4.exe");
            }

            Log.Write("Execution Util: {0}", assemblyPath);

            bool success = false;

            if (File.Exists(assemblyPath)) {

                // The whole command string becomes the child's argument line, so any quoting
                // inside it is up to the caller.
                var cmd = command;

                ProcessStartInfo info = new ProcessStartInfo(assemblyPath) {
                    RedirectStandardOutput = true,
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    Arguments = cmd
                };

                Log.Write("Proc Args: {0}", cmd);

                var proc = new Process {
                    StartInfo = info
                };

                proc.Start();
                // Standard output is read to the end before WaitForExit, so the child cannot stall
                // while writing into a full pipe. There is no timeout here: the call returns only
                // after the child exits.
                var output = proc.StandardOutput.ReadToEnd();
                proc.WaitForExit();

                Log.Write(output);
                Log.Write("Exit Code: {0}", proc.ExitCode);

                // Only exit code 0 counts as success. The output text is logged but not examined.
                success = proc.ExitCode == 0;
            }

            Log.WriteUnindent("End Execute Command: Success {0}", success);

            return success;
        }
    }
}
