/*
 * Declares kernel32's CloseHandle through platform invoke, so managed code can release a Win32
 * handle it holds.
 */
using System;
using System.Runtime.InteropServices;

namespace SourceCode.SharePoint.Win32
{
    /// <summary>
    /// Handle functions of kernel32.
    /// </summary>
    public static class K2Kernel32
    {
        /// <summary>
        /// SetLastError lets a caller read the Win32 error code with Marshal.GetLastWin32Error when
        /// this returns false.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);
    }
}
