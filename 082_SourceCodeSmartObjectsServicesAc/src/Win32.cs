using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace SourceCode.SmartObjects.Services.ActiveDirectoryAccountManagement
{
    /// <summary>
    /// Runs the directory calls as the account of a static service authentication.
    /// </summary>
    internal static class Win32
    {
        private const int LOGON32_LOGON_INTERACTIVE = 2;
        private const int LOGON32_PROVIDER_DEFAULT = 0;

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string userName, string domain, string password, int logonType, int logonProvider, out IntPtr token);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Logs the account on and impersonates it until the returned context is disposed; a
        /// failed logon throws with the system's reason.
        /// </summary>
        public static WindowsImpersonationContext ImpersonateUser(string domain, string userName, string password)
        {
            IntPtr token;
            if (!LogonUser(userName, domain, password, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, out token))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            try
            {
                return WindowsIdentity.Impersonate(token);
            }
            finally
            {
                CloseHandle(token);
            }
        }
    }
}
