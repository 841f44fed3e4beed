/*
 * Runs a command through a companion executable that must sit in the current working directory,
 * and reports success only when that process exits with code zero. When SysInfo.Net4 is false or
 * the executable is missing, it returns false without starting anything.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace SourceCode.Install.Common.Classes
{
    public static class PowerShellUtilWrapper
    {
        public static bool ExecuteCommand(string command)
        {
            SC_Trace.WriteIndent("Start Execute Command");

            string overrideNetAssembly = Path.Combine(Environment.CurrentDirectory, "SourceCode.PowerShell.Net4.exe");
 
            SC_Trace.Write("Execution Util: {0}", overrideNetAssembly);
 
            if (!SysInfo.Net4)
            {
                SC_Trace.WriteUnindent("Wrapper only works for .Net 4 systems.  Return false");
                return false;
            }

            bool success = false;

            if (File.Exists(overrideNetAssembly))
            {
                string wrapperArgs = command;

                ProcessStartInfo procInfo = new ProcessStartInfo(overrideNetAssembly)
                {
                    RedirectStandardOutput = true,
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    Arguments = wrapperArgs
                };
 
                SC_Trace.Write("Proc Args: {0}", wrapperArgs);

                Process wrapper = new Process() { StartInfo = procInfo };
                wrapper.Start();
                // The redirected output is read to its end before WaitForExit, so the child cannot
                // stall on a full output pipe while this thread waits for it to exit.
                var output = wrapper.StandardOutput.ReadToEnd();
                wrapper.WaitForExit();
                SC_Trace.Write(output);
                SC_Trace.Write("Exit Code: {0}", wrapper.ExitCode);
                
                // Any non-zero exit code counts as failure; the output is only traced, never
                // inspected.
                success = (wrapper.ExitCode == 0);
            }

            SC_Trace.WriteUnindent("End Execute Command: Success {0}", success);

            return success;
        }
    }
}
