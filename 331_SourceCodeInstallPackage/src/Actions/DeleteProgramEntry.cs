/*
 * Deletes Windows uninstall registry entries whose display name matches ProductName, in both the
 * native and the 32-bit views under HKLM. It also removes matching Windows Installer product keys
 * under HKCR. ExactMatch selects a whole-name comparison that ignores case; otherwise a
 * case-sensitive substring match is used. The action returns true for any Target, whether or not
 * anything matched.
 */
using System;
using Microsoft.Win32;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Windows;

namespace SourceCode.Install.Package.Actions
{
    public class DeleteProgramEntry : ActionBase
    {
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("ProductName", true),
            new TargetParameter("ExactMatch", false) { DefaultValue = false}
        };

        public override bool Execute(ITarget target)
        {
            Target t = target as Target;
            if (t == null)
            {
                return false;
            }

            string productName = t.GetValue(TargetParameters["ProductName"]);
            // If ExactMatch is not a valid boolean, TryParse leaves exactMatch false, so substring
            // matching applies.
            bool.TryParse(t.GetValue(TargetParameters["ExactMatch"]), out bool exactMatch);

            // the top level key is different on x64 installs
            string[] targetAreas = { @"Software\Microsoft\Windows\CurrentVersion\Uninstall", @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall" };

            foreach (var targetArea in targetAreas)
            {
                // The DisplayName value is not unique, instead we need to enumerate all sub-keys under \Uninstall for each matching DisplayName value.
                RegistryKey uninstallRootKey = Registry.LocalMachine.OpenSubKey(targetArea, true);
                if (uninstallRootKey != null)
                {
                    // Keys that cannot be opened or have no DisplayName are skipped.
                    foreach (var subKeyName in uninstallRootKey.GetSubKeyNames())
                    {
                        RegistryKey key = uninstallRootKey.OpenSubKey(subKeyName, false);
                        if (key == null)
                        {
                            continue;
                        }
                        object displayName = key.GetValue("DisplayName");
                        if (displayName == null)
                        {
                            continue;
                        }

                        // Example: ProductName "Server" substring-matches "Test Server Tools" but
                        // not "test server"; in exact mode "server" matches "SERVER".
                        if (exactMatch ? displayName.ToString().Equals(productName, StringComparison.OrdinalIgnoreCase) : displayName.ToString().Contains(productName))
                        {
                            Console.WriteLine("Delete key: {0}", subKeyName);
                            uninstallRootKey.DeleteSubKey(subKeyName);
                        }
                    }

                    // want to wipe these out too so CALRELIO doesn't accidentally install over existing
                    RegistryKey productsRoot = Registry.ClassesRoot.OpenSubKey(@"Installer\Products", true);
                    foreach (var subKeyName in productsRoot.GetSubKeyNames())
                    {
                        RegistryKey key = productsRoot.OpenSubKey(subKeyName, true);
                        object displayName = key?.GetValue("ProductName");
                        if (displayName == null)
                        {
                            continue;
                        }
                        if (exactMatch ? displayName.ToString().Equals(productName, StringComparison.OrdinalIgnoreCase) : displayName.ToString().Contains(productName))
                        {
                            // The SourceList children are removed first because DeleteSubKey
                            // refuses to remove a key that still has subkeys; the false argument
                            // tolerates children that are missing.
                            RegistryKey sourceListSubKey = key.OpenSubKey("SourceList", true);
                            if (sourceListSubKey != null)
                            {
                                sourceListSubKey.DeleteSubKey("Media", false);
                                sourceListSubKey.DeleteSubKey("Net", false);
                                key.DeleteSubKey("SourceList", false);
                            }

                            productsRoot.DeleteSubKey(subKeyName);
                            Console.WriteLine("Delete key: {0}", subKeyName);
                        }
                    }
                }
            }


            return true;
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public DeleteProgramEntry()
        {
        }
    }
}
