/*
 * Declares the advapi32 service control manager functions used to register a Windows service. A
 * manager handle from OpenSCManager is passed to CreateService, ChangeServiceConfig2 sets the
 * description, and each handle goes back through CloseServiceHandle. The Unicode char set marshals
 * strings as UTF-16, and SetLastError lets Marshal.GetLastWin32Error report why a call returned a
 * zero handle or false.
 */
using System;
using System.Runtime.InteropServices;

namespace SourceCode.Install.Windows
{
    /// <summary>
    /// The service control manager calls Services uses to register a service.
    /// </summary>
    internal static class NativeMethods
    {
        [StructLayout(LayoutKind.Sequential)]
        internal struct SERVICE_DESCRIPTION
        {
            /// <summary>
            /// Pointer to an unmanaged Unicode string that the caller allocates and frees.
            /// </summary>
            public IntPtr description;
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr OpenSCManager(string machineName, string databaseName, uint dwAccess);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr CreateService(IntPtr hSCManager, string lpServiceName, string lpDisplayName,
            uint dwDesiredAccess, uint dwServiceType, int dwStartType, uint dwErrorControl, string lpBinaryPathName,
            string lpLoadOrderGroup, IntPtr lpdwTagId, string lpDependencies, string lpServiceStartName, string lpPassword);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool ChangeServiceConfig2(IntPtr hService, int dwInfoLevel, ref SERVICE_DESCRIPTION lpInfo);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool CloseServiceHandle(IntPtr hSCObject);
    }
}
