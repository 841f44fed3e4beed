/*
 * Wraps advapi32 account calls. LookupAccountName makes the native call twice: first with no
 * buffers to learn the sizes of the SID and the domain name, then with buffers of those sizes. It
 * returns only the domain and the account kind. LogonUser is exposed as the raw import.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace SourceCode.SharePoint.Win32
{
    /// <summary>
    /// Account look-up and logon through advapi32.
    /// </summary>
    public static class K2AdvApi32
    {
        /// <summary>
        /// Values follow the Win32 SID_NAME_USE numbering, which starts at 1.
        /// </summary>
        public enum SID_NAME_USE
        {
            SidTypeUser = 1,
            SidTypeGroup,
            SidTypeDomain,
            SidTypeAlias,
            SidTypeWellKnownGroup,
            SidTypeDeletedAccount,
            SidTypeInvalid,
            SidTypeUnknown,
            SidTypeComputer
        }

        public enum LogonType
        {
            LOGON32_LOGON_INTERACTIVE = 2,
            LOGON32_LOGON_NETWORK = 3
        }

        public enum LogonProvider
        {
            LOGON32_PROVIDER_DEFAULT = 0
        }

        /// <summary>
        /// Finds the domain and kind of an account name.
        /// </summary>
        public static void LookupAccountName(string accountName, out string domainName, out SID_NAME_USE accountType)
        {
            int sidSize = 0;
            int domainSize = 0;
            // This call is expected to fail for lack of buffers; its result is ignored and only
            // the two sizes are used.
            UnsafeNativeMethods.LookupAccountName(null, accountName, null, ref sidSize, null, ref domainSize, out accountType);

            byte[] sid = new byte[sidSize];
            StringBuilder domain = new StringBuilder(domainSize);
            // Failure here, such as an unknown account, throws a Win32Exception carrying the
            // native error code.
            if (!UnsafeNativeMethods.LookupAccountName(null, accountName, sid, ref sidSize, domain, ref domainSize, out accountType))
                throw new Win32Exception(Marshal.GetLastWin32Error());

            domainName = domain.ToString();
        }

        public static class UnsafeNativeMethods
        {
            /// <summary>
            /// SetLastError keeps the native error for Marshal.GetLastWin32Error; Unicode selects
            /// the wide-character entry points.
            /// </summary>
            [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
            public static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword, LogonType dwLogonType, LogonProvider dwLogonProvider, out IntPtr phToken);

            [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
            internal static extern bool LookupAccountName(string lpSystemName, string lpAccountName, byte[] sid, ref int cbSid, StringBuilder referencedDomainName, ref int cchReferencedDomainName, out SID_NAME_USE peUse);
        }
    }
}
