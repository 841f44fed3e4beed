/*
 * Runs MSBuild.exe as a child process to rebuild a project, and works out from the local-machine
 * registry which MSBuild tools versions and framework version the machine offers. Compile finds
 * the executable with GetMSBuildPath and starts it with redirected output, which
 * _process_DataReceived queues. A timer calls Abort when no output arrives for the timeout. The
 * static helpers read registry keys: GetToolsVersions feeds GetLatestMSBuildVersion and the error
 * messages of GetMSBuildPath, while UpgradeServerVersion and CheckFramework4Sku refine
 * RuntimeVersion into the cached MaximumSupportedFrameworkVersion.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Text;
using System.Threading;
using SourceCode.Collections.Concurrent;
using SourceCode.Configuration;

namespace SourceCode.Runtime.Services.Workflow
{
	/// <summary>Encapsulates the MSBuild.exe executable.</summary>
	internal class MSBuild
	{
		private string _projFile;
		/// <summary>
		/// Set by Compile and read by Abort on the timer thread, which kills it.
		/// </summary>
		private Process _process;
		/// <summary>
		/// One-shot inactivity timer; each output line pushes its due time out again.
		/// </summary>
		private Timer _abort;
		/// <summary>
		/// Collects stdout and stderr lines from both reader threads; drained only when the build
		/// fails or times out.
		/// </summary>
		private ConcurrentQueue<string> _queue;
		/// <summary>
		/// Milliseconds of silence (two minutes) before the build is killed.
		/// </summary>
		private const int _timeout = 120000;
		/// <summary>
		/// Set by Abort; once true, output no longer restarts the timer and Compile appends the
		/// timeout message.
		/// </summary>
		private bool _aborted;
		private string _toolsVersion;

		private static System.Version _maximumSupportedFrameworkVersion;
		public static System.Version MaximumSupportedFrameworkVersion
		{
			get
			{
				// We only ever want to calculate the version once
				if (_maximumSupportedFrameworkVersion != null)
					return _maximumSupportedFrameworkVersion;

				// Starts from the running CLR's major.minor and lets the registry raise it to the
				// installed framework release; the result is kept in the static field, so a null
				// field means not yet computed.
				System.Version runtimeVersion = RuntimeVersion;
				System.Version serverVersion = UpgradeServerVersion(runtimeVersion);

				_maximumSupportedFrameworkVersion = serverVersion;
 			 	return _maximumSupportedFrameworkVersion;
			}
		}

		public static System.Version RuntimeVersion
		{
			get
			{
				// The core library's runtime string, e.g. "v4.0.30319", has its leading v stripped
				// so System.Version can parse it; only major and minor are then kept, giving 4.0.
				System.String runtimeVersion = typeof(System.String).Assembly.ImageRuntimeVersion;
				if (runtimeVersion.StartsWith("v"))
					runtimeVersion = runtimeVersion.Substring(1);

				System.Version ver = new System.Version(runtimeVersion);
				System.Version ret = new System.Version(ver.Major, ver.Minor);
				return ret;
			}
		}

		public MSBuild(string toolsVersion, string projFile)
		{
			_projFile = projFile;
			_queue = new ConcurrentQueue<string>();
			_toolsVersion = toolsVersion;
		}

		public string Compile()
		{
			int exitCode;
			using (_process = new Process())
			{
				// Only the file name is passed, quoted with inner quotes doubled, because the
				// working directory is the project's folder; Rebuild forces a full build with the
				// requested tools version.
				_process.StartInfo = new ProcessStartInfo
				{
					Arguments = @"/nologo """ + Path.GetFileName(_projFile).Replace(@"""", @"""""") + @""" /t:Rebuild /ToolsVersion:" + _toolsVersion,
					CreateNoWindow = true,
					FileName = GetMSBuildPath(_toolsVersion),
					LoadUserProfile = false,
					RedirectStandardError = true,
					RedirectStandardOutput = true,
					UseShellExecute = false,
					WorkingDirectory = Path.GetDirectoryName(_projFile),
				};

				// Configuration locations are exposed to the child process through environment
				// variables.
				_process.StartInfo.EnvironmentVariables.Add("K2_MANAGERCONFIG", ConfigurationManager.FilePath);
				_process.StartInfo.EnvironmentVariables.Add("K2_PRODUCTPATH", ConfigurationManager.ConfigurationFolder);
				_process.StartInfo.EnvironmentVariables.Add("K2_TEMPLATECONFIG", ConfigurationManager.TemplatesConfigFile);
				_process.StartInfo.EnvironmentVariables.Add("K2_HOSTSERVERCONNECTIONSTRING", ConfigurationManager.HostServer);

				// Setup timeout and output handlers
				_process.ErrorDataReceived += _process_DataReceived;
				_process.OutputDataReceived += _process_DataReceived;
				// Armed before Start so a process that hangs without any output is still killed;
				// it fires once unless output re-arms it.
				_abort = new Timer(Abort, null, _timeout, Timeout.Infinite);

				// Start up process
				_process.Start();
				// Asynchronous reads keep both pipes draining, so the child cannot block on a full
				// stdout or stderr buffer.
				_process.BeginErrorReadLine();
				_process.BeginOutputReadLine();
				// The parameterless WaitForExit also waits for the asynchronous readers to reach
				// end of stream, so the queue is complete afterwards.
				_process.WaitForExit();

				// Remove timeout
				_abort.Change(Timeout.Infinite, Timeout.Infinite);
				_abort.Dispose();
				exitCode = _process.ExitCode;
			}

			// Success (exit code 0 and no timeout) returns null; otherwise the queued output
			// becomes the error text, with null end-of-stream entries giving blank lines.
			if (_aborted || exitCode != 0)
			{
				StringBuilder output = new StringBuilder();
				string line;
				while (_queue.TryDequeue(out line))
					output.AppendLine(line);

				if (_aborted)
					output.AppendLine(Properties.Resources.MSBuild_TerminatedTimeout);

				return output.ToString();
			}
			return null;
		}

		private void Abort(object state)
		{
			_aborted = true;
			// Kill can throw if the process has already exited; that race is ignored.
			try { _process.Kill(); }
			catch { }
		}

		private void _process_DataReceived(object sender, DataReceivedEventArgs e)
		{
			// Runs on the reader threads; e.Data is null when a stream closes and is queued as
			// well.
			_queue.Enqueue(e.Data);
			try
			{
				// Every line restarts the full timeout, so the limit applies to silence, not total
				// build time; Change throws once Compile has disposed the timer, hence the empty
				// catch.
				if (!_aborted)
					_abort.Change(_timeout, Timeout.Infinite);
			}
			catch { /*supress any exceptions*/}
		}

		public static System.Version UpgradeServerVersion(System.Version serverVersion)
		{
			// Reads the 32-bit registry view first; a missing key leaves the release at 0.
			using (Microsoft.Win32.RegistryKey base4Installation = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
			{
				int NetReleaseValue = 0;
				if (base4Installation != null)
					NetReleaseValue = Convert.ToInt32(base4Installation.GetValue("Release"));

				// Release thresholds paired with the version each one maps to.
				KeyValuePair<int, System.Version>[] mappings = new[] {
					new KeyValuePair<int, System.Version>(378389, new System.Version(4, 5)),
					new KeyValuePair<int, System.Version>(378675, new System.Version(4, 5, 1)),
					new KeyValuePair<int, System.Version>(378758, new System.Version(4, 5, 1)),
					new KeyValuePair<int, System.Version>(379893, new System.Version(4, 5, 2)),
					new KeyValuePair<int, System.Version>(393295, new System.Version(4, 6)),
					new KeyValuePair<int, System.Version>(393297, new System.Version(4, 6)),
					new KeyValuePair<int, System.Version>(394254, new System.Version(4, 6, 1)),
					new KeyValuePair<int, System.Version>(394271, new System.Version(4, 6, 1)),
					new KeyValuePair<int, System.Version>(394802, new System.Version(4, 6, 2)),
					new KeyValuePair<int, System.Version>(394806, new System.Version(4, 6, 2)),
					new KeyValuePair<int, System.Version>(460798, new System.Version(4, 7)),
					new KeyValuePair<int, System.Version>(460805, new System.Version(4, 7)),
					new KeyValuePair<int, System.Version>(461308, new System.Version(4, 7, 1)),
					new KeyValuePair<int, System.Version>(461310, new System.Version(4, 7, 1)),
					new KeyValuePair<int, System.Version>(461808, new System.Version(4, 7, 2)),
					new KeyValuePair<int, System.Version>(461814, new System.Version(4, 7, 2)),
					new KeyValuePair<int, System.Version>(528040, new System.Version(4, 8)),
					new KeyValuePair<int, System.Version>(528049, new System.Version(4, 8))
				};
				// Scans the highest threshold first and returns the first one the installed
				// release reaches, e.g. 394300 skips 394802 and stops at 394271, giving 4.6.1; a
				// release below every key falls through to the subkey checks.
				foreach (KeyValuePair<int, System.Version> kvp in mappings.OrderByDescending(s => s.Key))
				{
					if (NetReleaseValue >= kvp.Key)
						return kvp.Value;
				}
			}

			// Fallback over the default registry view, keyed on the runtime's major version; any
			// unmatched case returns the input unchanged.
			using (Microsoft.Win32.RegistryKey ndp = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP", Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree))
			{
				if (ndp == null)
					return serverVersion;

				string[] versions = ndp.GetSubKeyNames();

				// Runtime 2.x or 3.x maps to the newer of v3.5 and v3.0 when present.
				if ((serverVersion.Major == 2) || (serverVersion.Major == 3))
				{
					if (versions.Contains("v3.5"))
						return new System.Version(3, 5);
					if (versions.Contains("v3.0"))
						return new System.Version(3, 0);
				}
				else if (serverVersion.Major == 4)
				{
					if (versions.Contains("v4"))
					{
						using (Microsoft.Win32.RegistryKey v4 = ndp.OpenSubKey("v4"))
						{
							if (v4 == null)
								return serverVersion;

							// Full is tried before Client; either yields 4.5 only when its Release
							// reaches the lowest threshold, otherwise the input stands.
							return CheckFramework4Sku(v4, "Full") ?? CheckFramework4Sku(v4, "Client") ?? serverVersion;
						}
					}

					// Layout with a v4.0 subkey but no v4.
					if (versions.Contains("v4.0"))
						return new System.Version(4, 0);
				}

				return serverVersion;
			}
		}

		private static System.Version CheckFramework4Sku(Microsoft.Win32.RegistryKey v4, string sku)
		{
			if (v4.GetSubKeyNames().Contains(sku))
			{
				using (Microsoft.Win32.RegistryKey full = v4.OpenSubKey(sku))
				{
					if (full == null)
						return null;

					// A missing Release value reads as 0 and so fails the check.
					int release = (int)full.GetValue("Release", 0);
					if (release >= 378389)
						return new System.Version(4, 5);
				}
			}
			return null;
		}

		/// <summary>Returns the tools versions installed on the machine.</summary>
		public static IEnumerable<string> GetToolsVersions()
		{
			const string ToolsVersions = @"SOFTWARE\Microsoft\MSBuild\ToolsVersions";
			const string KeyName = "MSBuildToolsPath";
			const Microsoft.Win32.RegistryKeyPermissionCheck permission = Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree;
			const System.Security.AccessControl.RegistryRights rights = System.Security.AccessControl.RegistryRights.ExecuteKey;

			Microsoft.Win32.RegistryKey localMachine = Microsoft.Win32.Registry.LocalMachine;
			// Opened read-only with ExecuteKey rights; as an iterator, the registry is read only
			// while the caller enumerates, and subkeys without an MSBuildToolsPath value are
			// skipped.
			using (Microsoft.Win32.RegistryKey toolsVersions = localMachine.OpenSubKey(ToolsVersions, permission, rights))
			{
				foreach (string subK in toolsVersions.GetSubKeyNames())
				{
					using (Microsoft.Win32.RegistryKey toolVersion = toolsVersions.OpenSubKey(subK, permission, rights))
					{
						if (toolVersion.GetValueNames().Contains(KeyName))
							yield return subK;
					}
				}
			}
		}

		public static string GetLatestMSBuildVersion(System.Version maximumVersion)
		{
			// Floor of 2.0, returned as "2.0" when no usable entry is higher; names that Version
			// cannot parse are skipped, e.g. entries 2.0, 3.5, 4.0, 14.0 with maximum 4.5 give
			// "4.0".
			System.Version highestVersion = new System.Version(2, 0);
			foreach (string versionString in GetToolsVersions())
			{
				try
				{
					System.Version version = new System.Version(versionString);
					if (version > highestVersion && version <= maximumVersion)
						highestVersion = version;
				}
				catch
				{
					// strange result from registry
				}
			}
			// ToString(2) keeps only major and minor, the form used as tools version key names.
			return highestVersion.ToString(2);
		}

		public static string GetLatestMSBuildVersion()
		{
			// Same scan without an upper bound, so the newest parseable tools version wins.
			System.Version highestVersion = new System.Version(2, 0);
			foreach (string versionString in GetToolsVersions())
			{
				try
				{
					System.Version version = new System.Version(versionString);
					if (version > highestVersion)
						highestVersion = version;
				}
				catch
				{
					// strange result from registry
				}
			}
			return highestVersion.ToString(2);
		}

		public static string GetLatestMSBuildPath()
		{
			string version = GetLatestMSBuildVersion();
			// GetMSBuildPath throws NotSupportedException if the chosen version lacks a usable
			// path, including the "2.0" floor.
			return GetMSBuildPath(version);
		}

		public static string GetMSBuildPath(string toolsVersion)
		{
			const string TemplateKey = @"SOFTWARE\Microsoft\MSBuild\ToolsVersions\{0}";
			const string KeyName = "MSBuildToolsPath";
			const Microsoft.Win32.RegistryKeyPermissionCheck permission = Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree;
			const System.Security.AccessControl.RegistryRights rights = System.Security.AccessControl.RegistryRights.ExecuteKey;

			// The tools version is inserted verbatim into the key path under ToolsVersions.
			string key = String.Format(TemplateKey, toolsVersion);
			using (Microsoft.Win32.RegistryKey toolVersion = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key, permission, rights))
			{
				// Each failure (missing key, empty path, missing executable) throws the same
				// NotSupportedException naming the requested version and the installed ones joined
				// by Andify.
				if (toolVersion == null)
					throw new NotSupportedException(String.Format(Runtime.Services.Workflow.Properties.Resources.Deployment_TargetFrameworkNotPresent, toolsVersion, GetToolsVersions().Andify()));

				string basePath = (string)toolVersion.GetValue(KeyName, null);
				if (string.IsNullOrEmpty(basePath))
					throw new NotSupportedException(String.Format(Runtime.Services.Workflow.Properties.Resources.Deployment_TargetFrameworkNotPresent, toolsVersion, GetToolsVersions().Andify()));

				string ret = Path.Combine(basePath, "MSBuild.exe");
				if (!File.Exists(ret))
					throw new NotSupportedException(String.Format(Runtime.Services.Workflow.Properties.Resources.Deployment_TargetFrameworkNotPresent, toolsVersion, GetToolsVersions().Andify()));

				return ret;
			}
		}
	}
}
