/*
 * Turns an account name into its distinguished name. TranslateNameToDN picks the input format from
 * the name's shape and calls the native TranslateName, which fills a preallocated buffer.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace SourceCode.Install.Security
{
    /// <summary>
    /// Account name translation through the Windows security library.
    /// </summary>
    public static class Secur32
    {
        enum EXTENDED_NAME_FORMAT
        {
            NameUnknown = 0,
            NameFullyQualifiedDN = 1,
            NameSamCompatible = 2,
            NameUserPrincipal = 8
        }

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report this call's error. U1 reads the
        /// native one-byte boolean result.
        /// </summary>
        [DllImport("secur32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool TranslateName(string lpAccountName, EXTENDED_NAME_FORMAT accountNameFormat, EXTENDED_NAME_FORMAT desiredNameFormat, StringBuilder lpTranslatedName, ref uint nSize);

        /// <summary>
        /// The distinguished name of an account given as user@domain, DOMAIN\user or any other form Windows knows.
        /// </summary>
        public static string TranslateNameToDN(string name)
        {
            var format = name.Contains("@") ? EXTENDED_NAME_FORMAT.NameUserPrincipal
                : name.Contains("\\") ? EXTENDED_NAME_FORMAT.NameSamCompatible
                : EXTENDED_NAME_FORMAT.NameUnknown;

            // The buffer's capacity in characters. It is passed by ref, so the call may change it.
            uint size = 1024;
            var translated = new StringBuilder((int)size);
            if (!TranslateName(name, format, EXTENDED_NAME_FORMAT.NameFullyQualifiedDN, translated, ref size))
            {
                // Carries the Win32 error code into the exception, so the caller sees why the
                // translation failed.
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            return translated.ToString();
        }
    }
}
