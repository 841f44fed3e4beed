/*
 * Starts external programs and stops running ones, logging each step through Log.Write.
 * ProcessExecute runs a program with composed arguments and waits, with an optional timeout,
 * killing the program if it is still running. ExecuteDelayedProcess hands a command line to
 * cmd.exe. EnsureProcessIsStopped kills running processes by executable file name. The methods
 * share no state.
 */
using System;
using System.Diagnostics;
using System.IO;
using SourceCode.Install.Logging;
namespace SourceCode.Install.Windows
{
   public class Processes
   {
      /// <summary>
      /// Returns true once the process has exited, whatever its exit code, and false on timeout or
      /// any exception. A timeout of int.MinValue means waiting without limit.
      /// </summary>
      public static bool ProcessExecute(string process, string arguments, string workingdirectory, string fileName, string additionalArguments, int timeout = int.MinValue)
      {
         bool flag = false;
         try
         {
            // For an .exe target, fileName is dropped and only the two argument strings are
            // passed. The format still inserts its spaces, so "-a" and "-b" give "-a  -b".
            if (process.EndsWith(".exe"))
            {
               fileName = "";
            }
            Process process2 = new Process();
            process2.StartInfo.FileName = process;
            process2.StartInfo.Arguments = string.Format("{0} {1} {2}", arguments, fileName, additionalArguments);
            process2.StartInfo.CreateNoWindow = true;
            process2.StartInfo.WorkingDirectory = workingdirectory;
            Log.Write(string.Format("Start executing process: {0}", process));
            Log.Write(string.Format("Arguments :{0}", process2.StartInfo.Arguments));
            Log.Write(string.Format("Timeout: {0}", timeout));
            process2.Start();
            if (timeout != int.MinValue)
               process2.WaitForExit(timeout);
            else
               process2.WaitForExit();
            if (process2.HasExited)
            {
               Log.Write("Successfully executed process {0} with the following arguments: {1}", new object[2]
               {
                  fileName,
                  arguments
               });
               flag = true;
            }
            else
            {
               // This is reached only when the wait ended with the process still running. If Kill
               // throws, the catch returns false.
               process2.Kill();
               Log.Write("Timeout occurred whilst executing the process. Process killed.");
            }
         }
         catch
         {
            flag = false;
         }
         return flag;
      }
      /// <summary>
      /// Runs a command line through cmd.exe in a hidden window; the setup may exit before it ends.
      /// </summary>
      public static void ExecuteDelayedProcess(string command, bool waitForExit)
      {
         Log.Write(string.Format("Start delayed command: {0}", command));
         var process = new Process();
         process.StartInfo.FileName = "cmd.exe";
         process.StartInfo.Arguments = command;
         process.StartInfo.CreateNoWindow = true;
         process.StartInfo.UseShellExecute = false;
         process.Start();
         if (waitForExit)
            process.WaitForExit();
      }
      public static void EnsureProcessIsStopped(string processName)
      {
         Log.Write(string.Format("Start ensure {0} is stopped.", processName));
         foreach (Process process in Process.GetProcesses())
         {
            try
            {
               // MainModule throws for processes that cannot be inspected, and the empty catch
               // skips them. The match is case-insensitive, so "SETUP.EXE" matches "setup.exe".
               if (Path.GetFileName(process.MainModule.FileName).ToUpperInvariant() == processName.ToUpperInvariant())
               {
                  process.Kill();
                  Log.Write(string.Format("Killed\u00A0{0}\u00A0process", processName));
               }
            }
            catch
            {
            }
         }
      }
   }
}
