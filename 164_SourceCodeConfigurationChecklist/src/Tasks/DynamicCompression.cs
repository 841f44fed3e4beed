/*
 * Checks whether the IIS dynamic content compression feature is present and installs it on repair.
 * On OS version 6.2, validation asks PowerShell through IsInstalled. On every other version it
 * reads a registry value instead. Repair uses WindowsFeature when that reports itself relevant and
 * otherwise runs pkgmgr, then validates again. MyResult shows the outcome and offers repair while
 * the feature is missing.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.Common.Classes.ProductConfig;
using SourceCode.Install.Windows;
using PowerShellUtilWrapper = SourceCode.Install.Windows.PowerShellUtilWrapper;
using WindowsFeature = SourceCode.Install.Windows.WindowsFeature;

namespace SourceCode.Configuration.Checklist.Tasks
{
	internal class DynamicCompression : Task
	{
		/// <summary>
		/// Starts as the workstation feature name. IsInstalled and Install replace it with
		/// "Web-Dyn-Compression" on any non-workstation system, and the change stays in place.
		/// </summary>
		public string FeatureName = "IIS-HttpCompressionDynamic";

		protected override void OnValidate()
		{
			SC_Trace.WriteIndent("Dynamic Content Compression Validate");
			SC_Trace.Write("Dynamic Content Compression is installed");

			if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 2) //Windows 2012
			{
				if (IsInstalled())
				{
					SC_Trace.Write("Dynamic Content Compression is installed");
					new MyResult(this, true);
				}
				else
				{
					SC_Trace.Write("Dynamic Content Compression is not installed");
					new MyResult(this, false);
				}
			}
			else if (dccInstalled())
			{
				new MyResult(this, true);
			}
			else
			{
				new MyResult(this, false);
			}
		}

		protected override void OnRepair()
		{
			SC_Trace.WriteIndent("Start Repair Dynamic Content Compression");
			WindowsFeature ws2003 = new WindowsFeature("Dynamic Content Compression");
			ws2003.FeatureName = FeatureName;
			ws2003.OsVersion = "6.2";
			try
			{
				// When the helper reports itself relevant, its own install is used. Otherwise
				// pkgmgr installs the optional feature by name.
				if (ws2003.IsRelevant())
				{
					ws2003.Install();
				}
				else
				{
					var proc = new Process();
					proc.StartInfo.FileName = @Environment.GetFolderPath(Environment.SpecialFolder.System) + 
						@"\pkgmgr.exe";
					proc.StartInfo.Arguments = "/iu:IIS-HttpCompressionDynamic";
					proc.StartInfo.RedirectStandardOutput = true;
					proc.StartInfo.CreateNoWindow = true;
					proc.StartInfo.UseShellExecute = false; // must be false
					proc.Start();
					proc.WaitForExit();
					// The output is read after the process exits and written to the trace.
					SC_Trace.Write("Done: {0}", proc.StandardOutput.ReadToEnd());
				}
			}
			catch (Exception ex)
			{
				SC_Trace.Write("Exception trying to Repair task: {0}", ex);
				// Returning here skips Validate, so the earlier result stays shown.
				return;
			}

			Validate();
		}

		/// <summary>
		/// Returns true only when the value is "1". A missing key or value throws, and the empty
		/// catch turns that into false. An empty machine name opens the local registry.
		/// </summary>
		private static bool dccInstalled()
		{
			//Read registry for Dyanmic Content Compression key where HttpCompressionDynamic = 1
			bool isInstalled = false;
			try
			{
				using (RegistryKey rKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, String.Empty))
				{
					using (RegistryKey subkey = rKey.OpenSubKey(@"SOFTWARE\Microsoft\InetStp\Components"))
					{
						if (subkey.GetValue("HttpCompressionDynamic").ToString() == "1")
						{
							isInstalled = true;
						}
						else
						{
							isInstalled = false;
						}
					}
				}
			}
			catch
			{
			}

			return isInstalled;
		}

		public bool IsInstalled()
		{
			//Check for operating system
			var osInfo = (OSVersionInfo)OperatingSystemVersion.Current;

			if (osInfo.OSProductType != OSProductType.Workstation)
			{
				FeatureName = "Web-Dyn-Compression";
			}

			// For example, on a server this builds "Get-WindowsFeature Web-Dyn-Compression
			// -Online". On a workstation it builds "Get-WindowsOptionalFeature
			// IIS-HttpCompressionDynamic -Online".
			var query = "Get-WindowsFeature " + FeatureName + " -Online";

			if (osInfo.OSProductType == OSProductType.Workstation)
			{
				query = "Get-WindowsOptionalFeature " + FeatureName + " -Online";
			}
			// The command's boolean result is taken directly as the installed state.
			var installed = PowerShellUtilWrapper.ExecuteCommand(query);

			SC_Trace.Write("Feature: {0}, is installed: {1}", FeatureName, installed);

			return installed;
		}

		public void Install()
		{
			//Check for operating system
			var osInfo = (OSVersionInfo)OperatingSystemVersion.Current;

			if (osInfo.OSProductType != OSProductType.Workstation)
			{
				FeatureName = "Web-Dyn-Compression";
			}

			// Picks the feature name and command the same way IsInstalled does, but uses the add
			// and enable commands.
			var query = "Add-WindowsFeature " + FeatureName + " -Online";

			if (osInfo.OSProductType == OSProductType.Workstation)
			{
				query = "Enable-WindowsOptionalFeature " + FeatureName + " -Online";
			}

			var succeeded = PowerShellUtilWrapper.ExecuteCommand(query);
			// Success is reported from what the command returned.
			new MyResult(this, succeeded);
			SC_Trace.Write("Install complete");
		}

		public class MyResult : Result
		{
			public MyResult(Task parent, bool success) : base(parent, success)
			{
				IsInformation = false;
				IsSuccess = success;
				IsWarning = !success;
				CanRepair = IsWarning;
				// Repair-all is offered only while the feature is missing.
				CanRepairAll = IsWarning;
				Initialize();
			}

			public override void GenerateView(IDataView view)
			{
				base.GenerateView(view);

				// Sets the warning and repair flags again from IsSuccess, so they match the text
				// shown.
				IsWarning = false;
				if (IsSuccess)
				{
					view.CreateText(SourceCode.Configuration.Checklist.Properties.Resources.Line1Pass).ForeColor = System.Drawing.Color.Green;
					view.CreateText("The Dynamic Content Compression feature has been installed.");
					CanRepair = false;
				}
				else
				{
					view.CreateText(SourceCode.Configuration.Checklist.Properties.Resources.Line1Warning).ForeColor = System.Drawing.Color.Orange;
					view.CreateText("The Dynamic Content Compression feature has not been installed.");
					IsWarning = true;
					CanRepair = true;
				}
			}
		}
	}
}
