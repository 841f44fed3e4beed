/*
 * Removes a product's entries from the installed-programs registry lists by matching its name. For
 * each of the two Uninstall roots under HKLM that opens, it deletes every subkey whose DisplayName
 * matches. It then scans HKCR\Installer\Products and deletes every product whose ProductName
 * matches, after clearing its SourceList. ExactMatch chooses between a case-insensitive equality
 * test and a case-sensitive substring test. A null target returns false, and true is returned once
 * the loops finish.
 */
using System.Linq;
using Microsoft.Win32;
using SourceCode.Install.Package.Targets;

namespace SourceCode.Install.Package.Actions.Windows
{
    public class DeleteProgramEntry : ActionBase
    {
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {   new TargetParameter("ProductName"),
            new TargetParameter("ExactMatch", false) { DefaultValue = false }
        };

        public override bool Execute(Target target)
        {
            Target currentTarget = target;

            if (currentTarget == null)
            {
                return false;
            }
            var product = currentTarget.GetValue(TargetParameters["ProductName"]);
            // An absent or unparsable ExactMatch leaves exact false, which selects substring
            // matching. Example: Server matches the DisplayName "App Server 5" but not "app
            // server".
            bool.TryParse(currentTarget.GetValue(TargetParameters["ExactMatch"]), out var exact);

            // The second path is the 32-bit registry view on 64-bit Windows.
            string[] registryUninstallSubKeys = { @"Software\Microsoft\Windows\CurrentVersion\Uninstall", @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall" };

            foreach (var registryUninstallSubKey in registryUninstallSubKeys)
            {
                //Remove into control panel
                var uninstall = Registry.LocalMachine.OpenSubKey(registryUninstallSubKey, true);

                if (uninstall == null)
                {
                    continue;
                }

                foreach (var key in uninstall.GetSubKeyNames())
                {
                    var k = uninstall.OpenSubKey(key);
                    var displayName = k?.GetValue("DisplayName");

                    if (displayName == null)
                    {
                        continue;
                    }

                    if (exact ? displayName.ToString().Equals(product, System.StringComparison.OrdinalIgnoreCase) : displayName.ToString().Contains(product))
                    {
                        System.Console.WriteLine($"Delete key: {key}");
                        uninstall.DeleteSubKey(key);
                    }
                }

                // This scan sits inside the outer loop, so it runs once for each Uninstall root
                // that opened.
                var products = Registry.ClassesRoot.OpenSubKey(@"Installer\Products", true);
                foreach (var key in products.GetSubKeyNames())
                {
                    var p = products.OpenSubKey(key, true);
                    var pds = p?.GetValue("ProductName");

                    if (pds == null)
                    {
                        continue;
                    }

                    if (exact ? pds.ToString().Equals(product, System.StringComparison.OrdinalIgnoreCase) : pds.ToString().Contains(product))
                    {
                        // DeleteSubKey fails on a key that still has subkeys. So Media and Net are
                        // removed first, then SourceList, and only then the product key.
                        var srcList = p.OpenSubKey("SourceList", true);
                        if (srcList != null)
                        {
                            srcList.DeleteSubKey("Media", false);
                            srcList.DeleteSubKey("Net", false);
                            p.DeleteSubKey("SourceList", false);
                        }

                        products.DeleteSubKey(key);
                        System.Console.WriteLine($"Delete key: {key}");
                    }
                }
            }
            return true;
        }
    }
}
