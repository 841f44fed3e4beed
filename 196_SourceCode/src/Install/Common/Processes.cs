/*
 * Static helpers that start, stop and find processes, waiting by polling once per second. The
 * StartProcess overloads all funnel into the four-argument form, which defaults to no wait and a
 * visible window. Hidden mode turns off shell execution and redirects standard output. The running
 * and description lookups consider only processes with a non-empty main window title.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Remoting.Messaging;

namespace SourceCode.Install.Common
{
	public class Processes
	{
        [Category("Process Object")]
        [Description("Tries to stop the Process in the allotted time returns true if successful otherwise false")]
		public static bool StopProcesses(string sComputer, string sProcess, int iMaxWaitTime)
		{
			int iProcessCount;
			bool bStopped;

			// sComputer is passed to GetProcessesByName as the machine name, so the same call
			// serves local and remote machines.
			Process[] pProcess = Process.GetProcessesByName(sProcess, sComputer);

			// Nothing by that name is running, which counts as already stopped.
			if (pProcess.Length == 0)
				return true;

			for (int i = 0; i < pProcess.Length; i++)
			{
				pProcess[i].Kill();
			}

			// Checks up to iMaxWaitTime times and sleeps one second after each check, even the
			// successful one. With iMaxWaitTime 5 the loop takes at most about five seconds.
			for (iProcessCount = 0, bStopped = false; iProcessCount < iMaxWaitTime && bStopped == false; iProcessCount++)
			{
				if (Process.GetProcessesByName(sProcess, sComputer).Length == 0)
					bStopped = true;
				System.Threading.Thread.Sleep(1000);
			}

			// A final check decides the result, so a process that exits during the last sleep
			// still counts as stopped.
			if (Process.GetProcessesByName(sProcess, sComputer).Length == 0)
				return true;

			return false;
		}

        [Category("Process Object")]
        [Description("Tries to start the Process in the allotted time returns true if successful otherwise false")]
		public static bool StartProcess(string sProcessPath)
		{
			return StartProcess(sProcessPath, "", 0, false);
		}
        [Category("Process Object")]
        [Description("Tries to start the Process in the allotted time returns true if successfully run otherwise false")]
		public static bool StartProcess(string sProcessPath, string sArguments)
		{
			return StartProcess(sProcessPath, sArguments, 0, false);
		}

        [Category("Process Object")]
        [Description("Tries to start the Process in the allotted time returns true if successfully run otherwise false")]
		public static bool StartProcess(string sProcessPath, string sArguments, int iMaxWaitForExitTime)
		{
			return StartProcess(sProcessPath, sArguments, iMaxWaitForExitTime, false);
		}

        [Category("Process Object")]
        [Description("Tries to start the Process in the allotted time returns true if successfully run otherwise false")]
		public static bool StartProcess(string sProcessPath, string sArguments, bool bHidden)
		{
			return StartProcess(sProcessPath, sArguments, 0, bHidden);
		}

        [Category("Process Object")]
        [Description("Tries to start the Process in the allotted time returns true if successfully run otherwise false")]
		public static bool StartProcess(string sProcessPath, string sArguments, int iMaxWaitForExitTime, bool bHidden)
		{
			try
			{
				Process pProcess = new Process();
                pProcess.StartInfo.Arguments = sArguments;
                pProcess.StartInfo.FileName = sProcessPath;
                // Hidden mode disables shell execution, which RedirectStandardOutput requires.
                pProcess.StartInfo.UseShellExecute = ! bHidden;
                pProcess.StartInfo.RedirectStandardOutput = bHidden;
                
                    pProcess.Start();

                // Waits up to iMaxWaitForExitTime seconds. With 0 the loop never runs, so the
                // result is true only if the process has already exited.
                for (int i = 0; (i < iMaxWaitForExitTime) && !pProcess.HasExited; ++i)
                {
                    System.Threading.Thread.Sleep(1000);
                }

                // True means the process has exited, whatever its exit code; false means it is
                // still running after the wait.
                if (pProcess.HasExited)
                {
                    return true;
                }
                
                return false;
            }
            catch
            {
                // A failure to start, such as a missing file, is reported as false.
                return false;
            }
        }
        [Category("Process Object")]
        [Description("Tries to start the Process in the allotted time returns the output data")]
        public static string StartReturnProcess(string sProcessPath, string sArguments, int iMaxWaitForExitTime, bool bHidden)
        {
            try
            {
                Process pProcess = new Process() { StartInfo = { Arguments = sArguments, FileName = sProcessPath, UseShellExecute = !bHidden, RedirectStandardOutput = bHidden } };

                pProcess.Start();

                
                // The wait takes milliseconds, so 10 seconds becomes 10000.
                pProcess.WaitForExit(iMaxWaitForExitTime * 1000);
                // Output is available only in hidden mode, where it is redirected. ReadToEnd
                // returns only once the process closes its output.
                return bHidden ? pProcess.StandardOutput.ReadToEnd() : String.Empty;
            }
            catch (Exception ex)
            {
                // An exception's message is returned in place of output, so callers cannot tell it
                // apart from real output.
                return ex.Message;
            }
        }
        public static bool IsProcessRunning(string sProcessName)
        {
            Process[] processlist = Process.GetProcesses();

            foreach (Process theprocess in processlist)
            {
                // The name is matched without case against ProcessName, which excludes the
                // extension. Only processes with a main window count.
                if (theprocess.ProcessName.Equals(sProcessName, StringComparison.OrdinalIgnoreCase) &&
                    (theprocess.MainWindowTitle.Equals(String.Empty) == false))
                    return true;
            }

            return false;
        }


        public static bool IsProcessRunning(string sProcessName, string sProcessDescription)
        {
            // An empty description falls back to the name-only check.
            if (String.IsNullOrEmpty(sProcessDescription))
            {
                return IsProcessRunning(sProcessName);
            }

            Process[] processlist = Process.GetProcesses();

            foreach (Process theprocess in processlist)
            {
                try
                {
                    if (theprocess.ProcessName.Equals(sProcessName, StringComparison.OrdinalIgnoreCase) &&
                       String.Equals(theprocess.MainModule.FileVersionInfo.FileDescription, sProcessDescription, StringComparison.OrdinalIgnoreCase) &&
                        (theprocess.MainWindowTitle.Equals(String.Empty) == false))
                        return true;
                }
                catch (Win32Exception)
                {
                }
            }

            return false;
        }

        public static string GetProcessDescription(string sProcessName)
        {
            Process[] processlist = Process.GetProcesses();

            foreach (Process theprocess in processlist)
            {
                try
                {
                    // Returns the file description of the first windowed process with that name,
                    // or an empty string when none is found.
                    if (theprocess.ProcessName.Equals(sProcessName, StringComparison.OrdinalIgnoreCase) &&
                        (theprocess.MainWindowTitle.Equals(String.Empty) == false))
                        return theprocess.MainModule.FileVersionInfo.FileDescription;
                }
                catch (Win32Exception)
                {
                }
            }

            return String.Empty;
        }

    }
}
