/*
 * Declares the native call that reports whether a machine is unjoined, in a workgroup or in a
 * domain.
 */
using System;
using System.Runtime.InteropServices;

namespace SourceCode.Install.Common.Classes
{
    /// <summary>
    /// Windows network management calls.
    /// </summary>
    internal static class Win32
    {
        public enum NetJoinStatus
        {
            NetSetupUnknownStatus = 0,
            NetSetupUnjoined,
            NetSetupWorkgroupName,
            NetSetupDomainName
        }

        /// <summary>
        /// A non-zero return is an error code; the name buffer it hands back is allocated by the
        /// system and is released with NetApiBufferFree.
        /// </summary>
        [DllImport("Netapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int NetGetJoinInformation(string server, out IntPtr domain, out NetJoinStatus status);
    }
}
