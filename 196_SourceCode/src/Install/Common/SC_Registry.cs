using System.Diagnostics;
using Microsoft.Win32;
using SourceCode.Install.Common.Classes;

namespace SourceCode.Install.Common
{
    /// <summary>
    /// Reads the local machine's registry and imports registry files.
    /// </summary>
    public class SC_Registry
    {
        /// <summary>
        /// The value as text, or an empty string when the key or value is missing.
        /// </summary>
        public string GetHKLMKeyValue(string keyPath, string valueName)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath))
            {
                object value = key == null ? null : key.GetValue(valueName);
                return value == null ? string.Empty : value.ToString();
            }
        }

        /// <summary>
        /// Imports a .reg file silently; true when regedit ends without an error code.
        /// </summary>
        public static bool ExecuteRegedit(string regFile)
        {
            SC_Trace.Write("Import registry file: {0}", regFile);
            var startInfo = new ProcessStartInfo("regedit.exe", "/s \"" + regFile + "\"")
            {
                UseShellExecute = false,
                CreateNoWindow = true
            };
            using (Process process = Process.Start(startInfo))
            {
                process.WaitForExit();
                return process.ExitCode == 0;
            }
        }
    }
}
