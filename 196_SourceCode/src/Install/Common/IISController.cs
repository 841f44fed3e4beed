/*
 * Restarts IIS and registers ASP.NET with it by launching command-line tools as hidden child
 * processes. IISReset picks the route. When the IIS 7 management tools check succeeds it runs
 * iisreset once; otherwise it stops the IIS admin service with net and starts a fixed list of
 * services one after another. Both routes start their processes through StartProcessAndWait, which
 * waits up to the given timeout and turns any failure into an exit code of 1. RegIIS runs
 * aspnet_regiis from the first .NET 4 framework folder that exists.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Install.Common
{
    using System.Diagnostics;
    using System.IO;
    using SourceCode.Install.Common.Classes;

    public class IISController
    {
        public static void IISReset()
        {
            // Uses int.MaxValue milliseconds (about 24.8 days) as the wait for each child process.
            IISReset(int.MaxValue);
        }

        public static void IISReset(int timeout)
        {
            SC_Trace.Write("Do IIS reset, Timeout: {0}", timeout);
            // The IIS 7 check decides the route, and the return keeps the service-by-service
            // sequence below from also running.
            if (SC_WindowsFunctions.IsIIS7ManagementToolsInstalled())
            {
                IIS7Reset(timeout);
                
                return;
            }

            IIS6Reset(timeout);
        }

        private static void IIS6Reset(int timeout)
        {
            try
            {
                // One Process object serves every net command, and only Arguments changes between
                // starts. The /y switch answers yes to stopping dependent services, which is why
                // those services are started again one by one afterwards.
                var p = new Process
                            {
                                             StartInfo =
                                                 {
                                                     CreateNoWindow = true,
                                                     WindowStyle = ProcessWindowStyle.Hidden,
                                                     UseShellExecute = false,
                                                     FileName = "net",
                                                     Arguments = "stop iisadmin /y"
                                                 }
                                         };

                // StartProcessAndWait absorbs its own errors and its exit code is ignored, so each
                // later start still runs when an earlier net command fails.
                StartProcessAndWait(p, timeout);

                p.StartInfo.Arguments = "start w3svc";
                StartProcessAndWait(p, timeout);

                p.StartInfo.Arguments = "start msftpsvc";
                StartProcessAndWait(p, timeout);

                p.StartInfo.Arguments = "start smtpsvc";
                StartProcessAndWait(p, timeout);

                p.StartInfo.Arguments = "start WinRM";
                StartProcessAndWait(p, timeout);

                p.StartInfo.Arguments = "start httpfilter";                
                StartProcessAndWait(p, timeout);


            }
            catch
            {
            }
        }

        private static void IIS7Reset(int timeout)
        {
            SC_Trace.Write("Do iis reset");
            try
            {
                // A single iisreset command stops and restarts IIS, so one start is enough. An
                // exception here is logged as a warning instead of reaching the caller.
                var p = new Process
                {
                             StartInfo =
                                 {
                                     FileName = "iisreset",
                                     CreateNoWindow = true,
                                     WindowStyle = ProcessWindowStyle.Hidden,
                                     UseShellExecute = false,
                                 }
                         };

                StartProcessAndWait(p, timeout);
            }
            catch (Exception ex)
            {
                SC_Trace.WriteWarning("Error doing IISReset: {0}", ex.ToString());
            }
        }


        /// <summary>
        /// Returns the child's exit code, or 1 when starting fails or the process is still running
        /// when the timeout ends, because reading ExitCode of a running process throws and the
        /// catch absorbs it. Example: with a timeout of 5000 and a command still busy after 5
        /// seconds, the result is 1.
        /// </summary>
        private static int StartProcessAndWait(Process p, int timeout)
        {
            try
            {
                p.Start();

                p.WaitForExit(timeout);

                return p.ExitCode;
            }
            catch
            {
                
            }

            return 1;
        }

        public static void RegIIS()
        {
            SC_Trace.Write("Start RegIIS");
            

            // Candidates are tried in list order, so the 64-bit copy wins when both exist. The
            // first one found runs and the method returns; if none exists, only the not-found
            // trace lines are written.
            List<string> possibleRegExes = new List<string>();
            possibleRegExes.Add(Path.Combine(Environment.GetEnvironmentVariable("windir"), @"Microsoft.NET\Framework64\v4.0.30319\aspnet_regiis.exe")); //the 64bit version
            possibleRegExes.Add(Path.Combine(Environment.GetEnvironmentVariable("windir"), @"Microsoft.NET\Framework\v4.0.30319\aspnet_regiis.exe")); //the 32bit version

            foreach (string exe in possibleRegExes)
            {
                if (File.Exists(exe))
                {

                    SC_Trace.Write("Running command: {0} /iru", exe);
                    var p3 = new Process
                    {
                                 StartInfo =
                                     {
                                         FileName = exe,
                                         Arguments = "/iru",
                                         UseShellExecute = false,
                                         RedirectStandardOutput = true,
                                         CreateNoWindow = true,
                                     }
                             };

                    // Waits with no timeout before reading the redirected output, so the whole
                    // output goes to the trace in one piece.
                    p3.Start();
                    p3.WaitForExit();
                    SC_Trace.Write("Done executing aspnet_regiis.exe");
                    SC_Trace.Write(p3.StandardOutput.ReadToEnd());
                    return;
                }
                SC_Trace.Write("RegIIS exe not found: {0}", exe);
            }
        }

}
}
