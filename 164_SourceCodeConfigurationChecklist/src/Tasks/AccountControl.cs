using System;
using System.Security.Principal;
using Microsoft.Win32;

namespace SourceCode.Configuration.Checklist.Tasks
{
	/// <summary>
	/// Account and registry helpers of the permission and account tasks.
	/// </summary>
	public static class AccountControl
	{
		/// <summary>
		/// The DOMAIN\name of an account given by its SID; any other text is the name already and comes back as it is.
		/// </summary>
		public static string FriendlyName(string account)
		{
			try
			{
				return new SecurityIdentifier(account).Translate(typeof(NTAccount)).Value;
			}
			catch (Exception)
			{
				return account;
			}
		}

		public static string FriendlyName(SecurityIdentifier account)
		{
			return FriendlyName(account.Value);
		}

		/// <summary>
		/// Opens a key given by its full path ("HKEY_LOCAL_MACHINE\SOFTWARE\..." or "HKLM\SOFTWARE\...") for its
		/// permissions to be changed.
		/// </summary>
		public static RegistryKey GetRegistryKeyACL(string path)
		{
			int separator = path.IndexOf('\\');
			string hive = separator < 0 ? path : path.Substring(0, separator);
			string subKey = separator < 0 ? string.Empty : path.Substring(separator + 1);
			RegistryKey root;
			switch (hive.ToUpperInvariant())
			{
				case "HKEY_LOCAL_MACHINE": case "HKLM": root = Registry.LocalMachine; break;
				case "HKEY_CURRENT_USER": case "HKCU": root = Registry.CurrentUser; break;
				case "HKEY_CLASSES_ROOT": case "HKCR": root = Registry.ClassesRoot; break;
				case "HKEY_USERS": case "HKU": root = Registry.Users; break;
				default: throw new ArgumentException("Unknown registry hive: " + hive, nameof(path));
			}
			return root.OpenSubKey(subKey, RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.ChangePermissions | System.Security.AccessControl.RegistryRights.ReadKey);
		}

		/// <summary>
		/// Adds an account to a group, both given by SID, in the directory or on this machine.
		/// </summary>
		public static bool AddUserToGroup(SecurityIdentifier user, SecurityIdentifier group)
		{
			return SourceCode.Install.Security.DirectoryServices.AddUserToGroup(user, group);
		}
	}
}
