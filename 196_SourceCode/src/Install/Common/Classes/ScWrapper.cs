/*
 * Installs, reconfigures and removes Windows services by running the system's sc.exe with a built
 * command line. Each public method formats one sc.exe command and hands it to RunSc, which runs
 * the tool without a window, waits for it, traces its output and reports success as a zero exit
 * code.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace SourceCode.Install.Common.Classes
{
	public static class ScWrapper
	{
		private static bool RunSc(string arg)
		{
			SC_Trace.WriteIndent("Start Run Sc.exe");

			SC_Trace.Write("arg: {0}", arg);

			// Uses the copy in the Windows system directory rather than whichever sc.exe comes
			// first on the path.
			string path = Path.Combine(Environment.SystemDirectory, "sc.exe");
			SC_Trace.Write("Using path: {0}", path);

			Process scProcess;
			bool result;

			try
			{
				var info = new ProcessStartInfo(path)
				{
						   Arguments = arg,
						   CreateNoWindow = true,
						   UseShellExecute = false,
						   WindowStyle = ProcessWindowStyle.Hidden,
						   RedirectStandardOutput = true,
						   RedirectStandardError = true
						};

				scProcess = new Process { StartInfo = info };

				SC_Trace.Write("Run SC.exe");
				scProcess.Start();

				SC_Trace.Write("Waiting for SC.exe to complete.");
				scProcess.WaitForExit();

				//Read save results for logging.
				SC_Trace.Write("SC.exe output: ");
				// Both streams are read only after the process exits and only feed the trace; they
				// do not affect the result.
				SC_Trace.Write("StdOut: {0}", scProcess.StandardOutput.ReadToEnd());
				SC_Trace.Write("StdErr: {0}", scProcess.StandardError.ReadToEnd());
				SC_Trace.Write("SC.exe complete, exit code: {0}", scProcess.ExitCode);

				// Any nonzero exit code, like any exception while starting or running the process,
				// gives false.
				result = scProcess.ExitCode == 0;
			}
			catch (Exception e)
			{
				SC_Trace.Write("Error while running SC.exe: {0}", e.ToString());
				result = false;
			}

			SC_Trace.WriteUnindent("End Run SC.exe, result: {0}", result);

			return result;
		}

		/// <summary>
		/// Configures and installs the passed in Windows Service. 
		/// </summary>
		/// <param name="serviceName"> The name of the Windows Service </param>
		/// <param name="assemblyPath"> The path to the assembly of the Windows Service.  </param>
		/// <returns></returns>
		public static bool InstallService(string serviceName, string assemblyPath)
		{
			SC_Trace.Write("Installing service: {0}", serviceName);
			// The path is quoted so spaces stay inside one value; for example ("Svc", @"C:\My
			// App\svc.exe") gives: create Svc binpath="C:\My App\svc.exe".
			return RunSc(string.Format("create {0} binpath=\"{1}\"", serviceName, assemblyPath));
		}

		/// <summary>
		/// Sets a value for a single paramter of a service.
		/// </summary>
		/// <param name="serviceName"> The name of the Windows Service </param>
		/// <param name="option"> The name of the parameter to set. </param>
		/// <param name="value"> The value of the parameter. </param>
		/// <returns></returns>
		public static bool SetServiceOption(string serviceName, string option, string value)
		{
			SC_Trace.Write("Update service option: {0}", serviceName);
			// Option and value are joined with "=" and no space, so ("Svc", "start", "auto")
			// gives: config Svc start=auto. Neither is quoted, so the value is passed exactly as
			// given.
			return RunSc(string.Format("config {0} {1}={2}", serviceName, option, value));
		}


		/// <summary>
		/// Unconfigures and uninstalls the passed in Windows Service. 
		/// </summary>
		/// <param name="serviceName"> The name of the Windows Service </param>
		/// <param name="assemblyPath"> The path to the assembly of the Windows Service.  </param>
		/// <returns></returns>
		public static bool UninstallService(string serviceName, string assemblyPath)
		{
			SC_Trace.Write("Uninstalling service: {0}", serviceName);
			// The command carries the binpath argument as well as the service name, in the same
			// form as InstallService.
			return RunSc(string.Format("delete {0} binpath=\"{1}\"", serviceName, assemblyPath));
		}
	}
}
