/*
 * Reports whether the current process is 64-bit and whether the .NET Framework 4 full-profile
 * registry key is present. The registry lookup result is cached in a nullable field.
 */
using System;
using Microsoft.Win32;

namespace SourceCode.Install.Common.Classes
{
    public static class SystemProperties
    {
        public static bool X64
        {
            get
            {
                // Pointer size reflects the process, not the OS, so a 32-bit process on 64-bit
                // Windows reports false.
                return IntPtr.Size == 8;
            }
        }

        private static bool? _net4;

        public static bool Net4
        {
            get
            {
                // Once a value is cached, the registry is not read again.
                if (!_net4.HasValue)
                {
                    try
                    {
                        var baseKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full");

                        if (baseKey != null)
                        {
                            SC_Trace.Write("Found .Net 4 registry key.");
                            _net4 = true;
                        }
                        else
                        {
                            // When the key is missing nothing is cached, so the property returns
                            // false and the next read checks the registry again.
                            SC_Trace.Write("Could not find .Net 4 registry key.");

                        }
                    }
                    catch
                    {
                        // A registry access error caches false for the rest of the process.
                        _net4 = false;
                    }
                }
                return _net4.HasValue && _net4.Value;
            }
        }
    }
}
