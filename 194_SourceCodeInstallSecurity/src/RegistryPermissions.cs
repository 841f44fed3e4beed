/*
 * RegistryPermissions adds an Allow rule for an account to a registry key's security descriptor.
 * SetRegistryKeyPermissions splits the key path into a hive name and a subkey. GetHive maps the
 * hive name to a RegistryHive. Every failure, including an unknown hive or a missing key, ends in
 * the catch block.
 */
using System;
using System.Security.AccessControl;
using Microsoft.Win32;
using SourceCode.Install.Logging;

namespace SourceCode.Install.Security
{
    /// <summary>
    /// Grants rights on a registry key to an account.
    /// </summary>
    public static class RegistryPermissions
    {
        /// <summary>
        /// The key is a full path such as "HKEY_LOCAL_MACHINE\SOFTWARE\Vendor"; with containerInherit its subkeys
        /// inherit the rights. Never throws: a failure is logged as a warning and returned as false.
        /// </summary>
        public static bool SetRegistryKeyPermissions(string userName, string key, RegistryRights rights, bool containerInherit)
        {
            try
            {
                Log.Write("Setting: {0} Permissions on {1} for {2}", rights, key, userName);
                // The path is split at the first backslash. "HKLM\SOFTWARE\Vendor" becomes the
                // hive "HKLM" and the subkey "SOFTWARE\Vendor".
                var separator = key.IndexOf('\\');
                var hive = separator < 0 ? key : key.Substring(0, separator);
                var subKey = separator < 0 ? string.Empty : key.Substring(separator + 1);
                // RegistryView.Default opens the view that matches the running process.
                using (var root = RegistryKey.OpenBaseKey(GetHive(hive), RegistryView.Default))
                using (var registryKey = root.OpenSubKey(subKey, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.ChangePermissions | RegistryRights.ReadKey))
                {
                    if (registryKey == null)
                    {
                        // OpenSubKey returns null for a missing key. Throwing here sends that case
                        // to the catch block, which logs it and returns false.
                        throw new ArgumentException($"No registry key {key}.");
                    }
                    var security = registryKey.GetAccessControl();
                    // PropagationFlags.None with ContainerInherit passes the rule down to all
                    // descendant keys, not just the direct children.
                    security.AddAccessRule(new RegistryAccessRule(userName, rights, containerInherit ? InheritanceFlags.ContainerInherit : InheritanceFlags.None, PropagationFlags.None, AccessControlType.Allow));
                    // The change only takes effect when the edited descriptor is written back to
                    // the key.
                    registryKey.SetAccessControl(security);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Every exception is logged together with the inputs, and the method returns
                // false, so callers have to check the result.
                Log.WriteWarning("Could not set {0} on {1} for {2}. The following exception occurred: {3}", rights, key, userName, ex);
                return false;
            }
        }

        private static RegistryHive GetHive(string hive)
        {
            // Matching is case-insensitive, so "hklm" and "HKEY_LOCAL_MACHINE" both select
            // LocalMachine.
            switch (hive.ToUpperInvariant())
            {
                case "HKEY_LOCAL_MACHINE":
                case "HKLM":
                    return RegistryHive.LocalMachine;
                case "HKEY_CURRENT_USER":
                case "HKCU":
                    return RegistryHive.CurrentUser;
                case "HKEY_CLASSES_ROOT":
                case "HKCR":
                    return RegistryHive.ClassesRoot;
                case "HKEY_USERS":
                case "HKU":
                    return RegistryHive.Users;
                default:
                    // Any other hive name throws, and SetRegistryKeyPermissions reports that as
                    // false.
                    throw new ArgumentException($"Unknown registry hive {hive}.");
            }
        }
    }
}
