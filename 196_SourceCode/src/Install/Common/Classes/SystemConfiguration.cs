/*
 * Checks whether Windows is waiting for a reboot. It looks at three registry locations and at the
 * Configuration Manager client's WMI reboot query. Each source sets its own static flag, and a
 * detected reboot is also appended to pendingRebootOperations. The flags are reset or reassigned
 * on every call, but the list keeps growing across calls.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.Install.Common.Classes
{
	public class SystemConfiguration
	{
		/// <summary>
		/// Entries are only ever added. The registry checks append just true values, while the WMI
		/// query appends both of its results even when they are false. A caller should therefore
		/// look for any true entry, not count the entries.
		/// </summary>
		public static List<bool> pendingRebootOperations = new List<bool>();

		public static bool pendFileRename = false;
		public static bool windowsUpdate = false;
		public static bool cbsReboot = false;
		public static bool rebootPending = false;
		public static bool hardRebootPending = false;

		public static void QueryPendingRestarts()
		{
			SC_Trace.WriteIndent("Start QueryPendingRestarts");
			try
			{
				// initialise variables
				pendFileRename = false;

				// Only the presence of the RebootRequired key matters; none of its values are
				// read.
				var regWindowsUpdate = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\RebootRequired");
				if (regWindowsUpdate != null)
				{
					windowsUpdate = true;
					pendingRebootOperations.Add(windowsUpdate);
					SC_Trace.Write("System Reboot required: Windows Update Required ");
				}
				else
				{
					windowsUpdate = false;
				}

				var regSessionManager = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager\");
				// If this key cannot be opened, the null it returns throws into the outer catch,
				// which skips every later check and trace line.
				if (regSessionManager.GetValueNames().Contains("PendingFileRenameOperations"))
				{
					object pendingFileRenameOperations = regSessionManager.GetValue("PendingFileRenameOperations");
					string pendingFileRenameOperationsString = string.Empty;
					try
					{
						if (pendingFileRenameOperations != null)
						{
							// Joins the multi-string value, so {"a","b"} becomes "a, b". A value
							// that is not a string array, or an empty array, makes this throw. The
							// inner catch then leaves the text empty, so no rename reboot is
							// flagged.
							pendingFileRenameOperationsString = (pendingFileRenameOperations as string[]).Aggregate((current, next) => current + ", " + next);
						}
					}
					catch (Exception) { }
					if (!string.IsNullOrEmpty(pendingFileRenameOperationsString))
					{
						pendFileRename = true;
						pendingRebootOperations.Add(pendFileRename);
						SC_Trace.Write("System Reboot required: Session Manager PendingFileRenameOperations: {0}", pendingFileRenameOperationsString);
					}
				}
				else
				{
					pendFileRename = false;
				}

				var regCbsReboot = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\");
				// The presence of the RebootPending value name is enough; its data is only written
				// to the trace.
				if (regCbsReboot.GetValueNames().Contains("RebootPending"))
				{
					object cbsRebootPending = regCbsReboot.GetValue("RebootPending");
					cbsReboot = true;
					pendingRebootOperations.Add(cbsReboot);
					SC_Trace.Write("System Reboot required: Component Based Servicing Reboot Pending: {0}", cbsRebootPending);
				}
				else
				{
					cbsReboot = false;
				}

				// initialise
				rebootPending = false;
				// Both flags are reset before the WMI call, so they read false when the client is
				// absent or the call fails.
				hardRebootPending = false;
				try
				{
					// detect if SCCM
					var ccmClientSdk = new System.Management.ManagementScope(@"ROOT\ccm\ClientSDK");
					var ccmWmiClass = new System.Management.ManagementClass(ccmClientSdk.Path.Path, "CCM_ClientUtilities", null);

					System.Management.ManagementBaseObject outParams = ccmWmiClass.InvokeMethod("DetermineIfRebootPending", null, null);
					// Set...
					rebootPending = Boolean.Parse(outParams["RebootPending"].ToString());
					if (rebootPending)
					{
						SC_Trace.Write("System Reboot required: CCM RebootPending: {0}", rebootPending);
					}
					pendingRebootOperations.Add(rebootPending);

					// If this parse throws, the RebootPending result has already been added to the
					// list.
					hardRebootPending = Boolean.Parse(outParams["IshardRebootPending"].ToString());
					if (hardRebootPending)
					{
						SC_Trace.Write("System Reboot required: CCM IshardRebootPending: {0}", hardRebootPending);
					}
					pendingRebootOperations.Add(hardRebootPending);
					ccmWmiClass.Dispose();
				}
				catch (Exception ex)
				{
					SC_Trace.Write("Could not query WMI for CCM reboot requests: {0}", ex.ToString());
				}

				SC_Trace.Write("pendFileRename: {0}", pendFileRename);
				SC_Trace.Write("windowsUpdate: {0}", windowsUpdate);
				SC_Trace.Write("cbsReboot: {0}", cbsReboot);
				SC_Trace.Write("rebootPending: {0}", rebootPending);
				SC_Trace.Write("hardRebootPending: {0}", hardRebootPending);
			}
			catch (Exception ex)
			{
				SC_Trace.Write("Could not determine system pending restarts: {0}", ex.ToString());
			}
			SC_Trace.WriteUnindent("End QueryPendingRestarts");
		}

	}
}
