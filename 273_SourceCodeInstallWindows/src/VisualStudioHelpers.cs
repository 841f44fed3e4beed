/*
 * Reports whether the machine's uninstall registry entries list a Visual Studio product with a
 * given edition and version. VisualStudioInstalled checks the WOW6432Node uninstall key first and
 * the native key only if that found no match, handing each key to CheckKeysForVisualStudioVersion
 * to scan its subkeys.
 */
using Microsoft.Win32;
using SourceCode.Install.Logging;
using System;

namespace SourceCode.Install.Windows
{
  public static class VisualStudioHelpers
  {
    public const string UninstallKey_64 = "SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
    public const string UninstallKey_86 = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
    public static bool VisualStudioInstalled(string name, string version)
    {

      var isInstalled = false;

      // Any registry exception is logged and leaves the result false.
      try
      {
        var key = Registry.LocalMachine.OpenSubKey(UninstallKey_64);

        if (key != null)
          isInstalled = CheckKeysForVisualStudioVersion(key, name, version);

        var key32 = Registry.LocalMachine.OpenSubKey(UninstallKey_86);

        if (!isInstalled && key32 != null)
          isInstalled = CheckKeysForVisualStudioVersion(key32, name, version);

      }
      catch (Exception ex)
      {
        Log.Write(string.Format("Unable to determine installed visual studio: {0}", ex.Message));
      }


      return isInstalled;

    }

    public static bool CheckKeysForVisualStudioVersion(RegistryKey key, string visualStudioEdition, string version)
    {

      foreach (var subKeyName in key.GetSubKeyNames())
      {
        var subKey = key.OpenSubKey(subKeyName);
        var currentEnt = subKey.GetValue("DisplayName");

        // The match is exact and case-sensitive: edition "Enterprise" with version "2019" matches
        // only the DisplayName "Visual Studio Enterprise 2019". A subkey with no DisplayName gives
        // null, which the ?. and == true skip.
        if (currentEnt?.Equals(string.Format("Visual Studio {0} {1}", visualStudioEdition, version)) == true)
        {
          return true;
        }
      }
      //abort, we didn't find the one we were looking for
      return false;
    }
  }
}
