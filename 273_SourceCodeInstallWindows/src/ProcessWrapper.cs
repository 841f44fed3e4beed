/*
 * Starts external processes and decides whether they succeeded, either IIS's appcmd.exe through
 * ExecuteAppCmd or any executable through Execute, and can kill running processes by file name.
 * Both runners wait by polling in WaitForExitOrTimeout. The polling ends when the Exited handler
 * sets _processExited, or when _timedOut is set after Timeout milliseconds. These two flags are
 * instance fields that are set but never cleared, and ExecuteSimpleAppCmd builds a new instance
 * for every call. Success is judged from the output text and the exit code. ProcessNeedsReboot is
 * static, so a reboot request from any run stays visible to the rest of setup.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using SourceCode.Install.Logging;

namespace SourceCode.Install.Windows {
	public class ProcessWrapper {
		private bool _processExited;
		private bool _timedOut;

		public bool RunAs { get; set; }
		public string ProcessFilename { get; set; }
		public string Arguments { get; set; }
		public string WorkingDirectory { get; set; }
		public bool KillIfNotExited { get; set; } = true;
		/// <summary>
		/// Timeout is in milliseconds, and the default of 240000 is four minutes.
		/// </summary>
		public int Timeout { get; set; } = 240000;

		public bool LogOutput { get; set; } = true;
		public string Output { get; private set; }
		public string ErrorOutput { get; private set; }

		public bool CreateNoWindow { get; set; } = true;
		public ProcessWindowStyle WindowStyle { get; set; } = ProcessWindowStyle.Hidden;
		/// <summary>
		/// This flag is shared by all instances. Execute sets it when a child exits with 3010, and
		/// nothing in this class clears it.
		/// </summary>
		public static bool ProcessNeedsReboot { get; set; }
		/// <summary>
		/// When true, Execute starts the process and returns true at once, without reading output
		/// or setting ExitCode.
		/// </summary>
		public bool DoNotBlock { get; set; }
		public bool UseShellExecute { get; set; }
		/// <summary>
		/// Get the process exit code.
		/// </summary>
		/// <remarks>Exit code is only valid after the process has executed.</remarks>
		public int ExitCode { get; set; }

		/// <summary>
		/// Runs appcmd.exe with the default settings: hidden window, redirected output and a 240000
		/// ms timeout.
		/// </summary>
		public static bool ExecuteSimpleAppCmd(string args) {
			return new ProcessWrapper { Arguments = args }.ExecuteAppCmd();
		}

		/// <summary>
		/// appcmd.exe is taken from system32\inetsrv under the folder named by the windir
		/// environment variable. The result starts as true. It becomes false if standard output
		/// begins with ERROR or Failed in any letter case, if anything appears on standard error,
		/// or if an exception is thrown. The exit code is never examined.
		/// </summary>
		public bool ExecuteAppCmd() {
			var success = true;
			try {
				Log.WriteIndent($"Execute AppCmd.exe with arguments: {Arguments}");

				//Create the process info
				var processInfo = new ProcessStartInfo(Path.Combine(Environment.GetEnvironmentVariable("windir"), "system32\\inetsrv\\appcmd.exe")) {
					Arguments = Arguments,
					UseShellExecute = UseShellExecute,
					ErrorDialog = false,
					CreateNoWindow = CreateNoWindow,
					RedirectStandardError = (!UseShellExecute),
					RedirectStandardOutput = (!UseShellExecute)
				};

				//Execute the process
				using (var proc = new Process {
					StartInfo = processInfo
				}) {
					proc.EnableRaisingEvents = true;
					proc.Exited += ProcessOnExited;
					//Start the process
					proc.Start();
					WaitForExitOrTimeout(Timeout);
					//Write out the output
					Output = UseShellExecute ? string.Empty : proc.StandardOutput.ReadToEnd();
					// With UseShellExecute set, the streams are not redirected and both are taken
					// as empty, so only an exception can mark failure.
					var errorOutput = UseShellExecute ? string.Empty : proc.StandardError.ReadToEnd();
					
					if (LogOutput) {
						Log.Write($"Process Output: {Output}");
					}
					
					if (Output.StartsWith("ERROR", StringComparison.InvariantCultureIgnoreCase) || Output.StartsWith("Failed", StringComparison.InvariantCultureIgnoreCase)) {
						success = false;
					}
					
					if (!string.IsNullOrEmpty(errorOutput)) {
						success = false;
						Log.Write($"Process Error: {errorOutput}");
					}
				}
			} catch (Exception exception) {
				success = false;
				Log.Write($"Could not execute appcmd.exe. Exception: {exception.Message}");
			}
			Log.WriteUnindent($"Done executing AppCmd.exe. Success: {success}");
			return success;
		}

		/// <summary>
		/// Execute a process with the supplied arguments, waits until the process exits before returning
		/// </summary>
		/// <returns></returns>
		public bool Execute() {
			// Success needs exit code 0 and standard output that does not begin with ERROR. That
			// check is case-sensitive here, unlike in ExecuteAppCmd. Exit code 3010 also counts as
			// success and raises the reboot flag. Text on standard error is logged but does not
			// fail the run. For example, exit code 1 gives false, while exit code 0 with the
			// output "error: x" gives true.
			var success = false;
			try {
				var proc = new Process() {
					StartInfo = {
						FileName = ProcessFilename,
						Arguments = $"{Arguments}",
						CreateNoWindow = CreateNoWindow,
						WindowStyle = WindowStyle,
						UseShellExecute = UseShellExecute,
						RedirectStandardError = !UseShellExecute,
						RedirectStandardOutput = !UseShellExecute
					}
				};

				try {
					if (RunAs) {
						// The runas verb takes effect only when UseShellExecute is true. In that
						// case no output is redirected, so Output stays empty.
						proc.StartInfo.Verb = "runas";
					}

					if (!string.IsNullOrEmpty(WorkingDirectory)) {
						proc.StartInfo.WorkingDirectory = WorkingDirectory;
						Log.Write($"Executing process from: {WorkingDirectory}");
					}

					Log.Write($"Start executing process: {ProcessFilename}");
					Log.Write($"Arguments: {proc.StartInfo.Arguments}");
					Log.Write($"Timeout: {Timeout}");


					proc.EnableRaisingEvents = true;
					proc.Exited += ProcessOnExited;
					//Start the process
					proc.Start();
					if (!DoNotBlock) {
						// Both streams are read while the wait runs, so a child with much output does
						// not stall on a full pipe; a kill on timeout closes them.
						var output = UseShellExecute ? null : proc.StandardOutput.ReadToEndAsync();
						var errorOutput = UseShellExecute ? null : proc.StandardError.ReadToEndAsync();
						WaitForExitOrTimeout(Timeout);
						// Calling Kill and then WaitForExit makes the exit code readable and
						// closes the pipes, so the pending reads below can finish.
						if (!proc.HasExited && KillIfNotExited) {
							proc.Kill();
							proc.WaitForExit();
							Log.Write("Timeout occurred whilst executing the process. Process killed.");
						}
						//Write out the output
						Output = output?.Result ?? string.Empty;
						ErrorOutput = errorOutput?.Result ?? string.Empty;
						if (LogOutput) {
							Log.Write($"Process Output: {Output}");
						}

						if (!string.IsNullOrEmpty(ErrorOutput)) {
							Log.Write($"Process Error: {ErrorOutput}");
						}
						//Check the output and also the exit code
						if (proc.ExitCode == 0 && !Output.StartsWith("ERROR")) {
							Log.Write("Successfully executed the process");
							success = true;
						}
						// exit code 3010
						if (proc.ExitCode == 3010) {
							ProcessNeedsReboot = true;
							Log.WriteWarning("Successfully executed process. Reboot is needed to complete installation");
							success = true;
						}
						ExitCode = proc.ExitCode;
					}
					else {
						success = true;
					}
				}
				finally {
					// Dispose releases only the process handle. With DoNotBlock, the started
					// process keeps running after this method returns.
					proc?.Dispose();
				}
			} catch (Exception ex) {
				ExitCode = -1;
				success = false;
				Log.Write($"Process execution threw exception: {ex}, return false");
			}
			return success;
		}

		/// <summary>
		/// Check if a process is running and kill it
		/// </summary>
		/// <param name="processName">Filename of process, eg. notepad.exe</param>
		public static void EnsureProcessIsStopped(string processName) {
			Log.Write($"Start ensure {processName} is stopped.");
			// Only the file name of each process's main module is compared, ignoring case, so
			// "Notepad.EXE" in any folder matches "notepad.exe". A process whose module cannot be
			// read, or that cannot be killed, throws an exception that the empty catch swallows,
			// and it is skipped. The method reports nothing back and does not wait for killed
			// processes to end.
			foreach (var process in Process.GetProcesses()) {
				try {
					if (!string.Equals(Path.GetFileName(process.MainModule.FileName),processName, StringComparison.InvariantCultureIgnoreCase)) {
						continue;
					}

					process.Kill();
					Log.Write($"Killed\u00A0{processName}\u00A0process");
				} catch { }
			}
		}

		/// <summary>
		/// Polls once per second instead of blocking on the process, so a child that exits
		/// immediately can still cost up to one second. The timeout is counted in whole sleeps:
		/// with a timeout of 2500, the counter goes 1000, 2000, 3000 and the loop stops after three
		/// sleeps.
		/// </summary>
		private void WaitForExitOrTimeout(int timeout) {
			var currentTime = 0;
			while (!_processExited && !_timedOut) {
				Thread.Sleep(1000);
				currentTime += 1000;
				if (currentTime >= timeout) {
					_timedOut = true;
				}
			}
		}
		/// <summary>
		/// Runs when the child exits, because EnableRaisingEvents is set before Start. This is the
		/// only place where _processExited is set.
		/// </summary>
		private void ProcessOnExited(object sender, EventArgs eventArgs) {
			_processExited = true;
		}
	}
}
