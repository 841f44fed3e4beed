/*
 * Reads one value from a key opened read-only under HKEY_LOCAL_MACHINE and returns its ToString
 * text.
 */
using Microsoft.Win32;

namespace SourceCode.EventBus.Utils
{
    public class Registry
    {
        public static string GetRegistrySetting(string keyPath, string valueName)
        {
            return Microsoft.Win32.Registry.LocalMachine
                .OpenSubKey(keyPath)
                .GetValue(valueName)
                .ToString();
        }
    }
}
