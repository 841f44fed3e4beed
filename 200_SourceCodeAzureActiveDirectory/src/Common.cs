using System;

namespace SourceCode.Azure.ActiveDirectory
{
    /// <summary>
    /// Name rules of Azure Active Directory objects.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// A down-level name DOMAIN\name as the user principal name name@DOMAIN; any other name
        /// is given back as it is.
        /// </summary>
        public static string ParseUpn(string name)
        {
            if (string.IsNullOrEmpty(name) || name.Contains("@"))
                return name;
            int slash = name.IndexOf('\\');
            if (slash <= 0 || slash == name.Length - 1)
                return name;
            return name.Substring(slash + 1) + "@" + name.Substring(0, slash);
        }

        /// <summary>
        /// True for a name that can stand as the key of a directory object in a request: not
        /// empty, and with no white space and none of the characters that end or escape a URL path
        /// segment (/ \ ? # %).
        /// </summary>
        public static bool IsValidAadObjectId(string name)
        {
            if (string.IsNullOrEmpty(name))
                return false;
            foreach (char c in name)
            {
                if (char.IsWhiteSpace(c) || "/\\?#%".IndexOf(c) >= 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// True for a name that is a GUID, the form of a group's or role's object id.
        /// </summary>
        public static bool IsValidGuid(string name)
        {
            Guid guid;
            return Guid.TryParse(name, out guid);
        }
    }
}
