using System;
using System.Runtime.InteropServices;
using System.Security;

namespace SourceCode.Web.Utilities
{
	public static class K2SecureString
	{
        // Encapsulates the equal comparison between two SecureStrings
        public static bool Equals(SecureString stringA, SecureString stringB)
        {
            // Both values are exposed as plain managed strings for the comparison; two null inputs
            // compare equal.
            return string.Equals(ToString(stringA), ToString(stringB));
        }

        // Helper function to convert a string to a SecureString
        public static SecureString FromString(string strIn)
        {
            if (strIn == null) { return null; }

            SecureString newSecureString = new SecureString();
            foreach (char ch in strIn)
                newSecureString.AppendChar(ch);
            // Read-only prevents callers from appending to or clearing the shared instance.
            newSecureString.MakeReadOnly();

            return newSecureString;
        }

        // Returns a managed string form of a SecureString
        public static string ToString(SecureString sstrIn)
        {
            if (sstrIn == null) { return null; }

            IntPtr ip = Marshal.SecureStringToBSTR(sstrIn);
            string strOut = Marshal.PtrToStringBSTR(ip);
            // The BSTR is zeroed before it is freed, but the managed copy in strOut stays in
            // memory until it is collected.
            Marshal.ZeroFreeBSTR(ip);

            return strOut;
        }
	}
}
