/*
 * Creates, sets or deletes a registry entry named by a backslash-separated path, doing the same
 * work in the 32-bit view and then in the 64-bit view. Execute opens the hive named by the first
 * segment and walks the middle segments, creating missing ones on Update and stopping on Delete.
 * It then acts on the last segment: it deletes it as a subkey, sets it as a value when it starts
 * with @, or otherwise creates it as a subkey. Any exception is logged and turns into false.
 */
using System;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.VariableStore;

namespace SourceCode.Install.Package.Actions
{
	public class UpdateRegistry : ActionBase
	{
		public enum RegistryAction
		{
			Delete,
			Update
		}

		public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
		{
			new TargetParameter("RegistryAction", true) {DefaultValue = RegistryAction.Update },
			new TargetParameter("RegistryPath", true) {DefaultValue = @"HKEY_LOCAL_MACHINE" },
			new TargetParameter("Value", true)
		};

		public override bool Execute(ITarget target)
		{
			try
			{
				Log.Write("Update Registry");
				Target t = target as Target;
				if (t == null)
				{
					throw new Exception("Invalid target type");
				}

				RegistryKey regKey = null;

				List<RegistryView> views = new List<RegistryView>();
				views.Add(RegistryView.Registry32);
				views.Add(RegistryView.Registry64);

				// Enum.Parse is called without ignoreCase, so "Update" parses but "update" throws
				// and the method returns false.
				RegistryAction actionType = (RegistryAction)Enum.Parse(typeof(RegistryAction), t.GetValue(this.TargetParameters["RegistryAction"]));
				foreach (RegistryView view in views)
				{
					// Example: HKEY_LOCAL_MACHINE\SOFTWARE\App\@Path splits into four segments.
					// The first picks the hive, SOFTWARE and App are walked by the loop, and @Path
					// sets the value named Path.
					string[] registrySections = t.GetValue(this.TargetParameters["RegistryPath"]).Split('\\');

					switch (registrySections[0].ToUpper())
					{
						case "HKEY_LOCAL_MACHINE":
							regKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view);
							break;
						case "HKEY_CLASSES_ROOT":
							regKey = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, view);
							break;
						case "HKEY_CURRENT_USER":
							regKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, view);
							break;
						case "HKEY_USERS":
							regKey = RegistryKey.OpenBaseKey(RegistryHive.Users, view);
							break;
						case "HKEY_CURRENT_CONFIG":
							regKey = Registry.CurrentConfig;
							RegistryKey.OpenBaseKey(RegistryHive.CurrentConfig, view);
							break;
						default:
							throw new Exception("Could not find registry key: " + registrySections[0]);
					}

					bool parentMissing = false;
					// The first (hive) and last segments are skipped here, so a path of only a
					// hive and one segment never enters the loop.
					for (int i = 1; i < registrySections.Length - 1; i++)
					{
						RegistryKey keyTest;
						keyTest = regKey.OpenSubKey(registrySections[i], true);

						if (keyTest == null)
						{
							if (actionType == RegistryAction.Delete)
							{
								Log.Write("Key does not exist, no need to delete");
								parentMissing = true;
								break;
							}
							else
							{
								regKey = regKey.CreateSubKey(registrySections[i]);
								Log.Write("Create registry part: {0}", registrySections[i]);
							}
						}
						else
						{
							regKey = keyTest;
						}
					}

					// On Delete, a missing parent means nothing below it can exist, so this view
					// is skipped and the next view is still tried.
					if (parentMissing)
					{
						regKey.Close();
						continue;
					}

					// Do it on the last segment outside the loop
					string last = registrySections.Last();
					Log.WriteDebug($"Last : {last}");
					if (actionType == RegistryAction.Delete)
					{
						if (regKey.OpenSubKey(last, true) != null)
						{
							// DeleteSubKey throws if the key still has subkeys; the catch below
							// turns that into a false result.
							regKey.DeleteSubKey(last);
							Log.Write("Deleted key");
						}
						else
						{
							Log.Write("Key does not exist");
						}
					}
					else
					{
						if (last.StartsWith("@"))
						{
							// Trim removes @ from both ends of the name. The value is always
							// written as the string that the target resolves.
							regKey.SetValue(last.Trim('@'), t.GetValue(this.TargetParameters["Value"]));
							Log.Write("Set value");
						}
						else
						{
							if (regKey.OpenSubKey(last, true) == null)
							{
								regKey.CreateSubKey(last);
								Log.Write("Created key");
							}
							else
							{
								Log.Write("Key already exists.");
							}
						}
					}

					// Need to close the current subkey so that next iteration is not affected by this subkey
					regKey.Close();
				}
			}
			catch (Exception ex)
			{
				Log.WriteError("Could not update registry key: {0}", ex.ToString());
				return false;
			}
			return true;
		}
	}
}
