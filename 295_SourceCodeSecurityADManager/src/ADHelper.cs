using System;
using System.Linq;
using System.Collections.Generic;
using System.Security.Principal;
using System.DirectoryServices;

namespace SourceCode.Security.ADManager
{
    /// <summary>
    /// A Helper class for the AD
    /// </summary>
    [Serializable]
    [System.CLSCompliantAttribute(true)]
    class ADHelper
    {
        private List<Domain> mDomainHolder = new List<Domain>();

        public ADHelper()
        {
        }

        public List<Domain> DomainHolder
        {
            get { return this.mDomainHolder; }
            // The whole list is replaced rather than copied. The static helpers do not read this
            // property and take their list as an argument instead.
            set { this.mDomainHolder = value; }
        }

        #region Static Methods
        /// <summary>
        /// static method
        /// </summary>
        internal static string RemoveDomainPrefix(string name)
        {
            // A position greater than zero is required, so a name that starts with a backslash
            // comes back unchanged.
            if (name.IndexOf("\\") > 0)
            {
                // Everything up to and including the first backslash is dropped, so "CORP\jdoe"
                // becomes "jdoe".
                int pos = name.IndexOf('\\') + 1;
                return name.Remove(0, pos);
            }
            return name;
        }

        /// <summary>
        /// This returns the NetBios Name of a domain if given a LDAP Path
        /// </summary>
        /// <param name="ldapPath">An LDAP Path</param>
        /// <param name="domainHolder">a List of Domain objects</param>
        /// <returns>NetBios Name Of Domain</returns>
        internal static string GetNetBiosNameFromLDAPPathAndHolder(string ldapPath, List<Domain> domainHolder)
        {
            foreach (Domain domain in domainHolder)
            {
                // Paths match without regard to case, and the first matching domain wins. Null
                // means no configured domain has this path.
                if (string.Equals(domain.Path, ldapPath, StringComparison.OrdinalIgnoreCase))
                {
                    return domain.Name;
                }
            }
            return null;

        }

        /// <summary>
        /// Gets the domain name, from LDAP.
        /// </summary>
        /// <param name="ldapPath">An LDAP Path</param>
        /// <returns>The Domain Name from LDAP Path</returns>
        internal static string GetDomainNameFromLDAP(string ldapPath)
        {
            try
            {
                // LDAPPath does the parsing here, and any exception it raises reaches the caller.
                LDAPPath ldapPathObject = new LDAPPath(ldapPath);
                return ldapPathObject.GetDomainName();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gets the username and password info from domain name
        /// </summary>
        /// <param name="domain">domain name</param>
        /// <param name="domainHolder">a list of domain object</param>
        /// <param name="userName">User Name to use to connect to AD</param>
        /// <param name="password">Password to use to connect to AD</param>
        public static Boolean GetLDAPConnectionDataFromDomain(string domain, List<Domain> domainHolder, out string userName, out string password)
        {
            // Out values are null whenever false is returned, including for an empty list. Callers
            // must check the result before using them.
            userName = null;
            password = null;

            foreach (Domain dom in domainHolder)
            {
                // This match is exact and case-sensitive, so "corp" does not match a domain
                // configured as "CORP".
                if (domain == dom.Name)
                {
                    userName = dom.UserName;
                    password = dom.Password;

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the username and password from an LDAP Path
        /// </summary>
        /// <param name="path">An LDAP Path</param>
        /// <param name="domainHolder">a list of domain object</param>
        /// <param name="userName">User Name to use to connect to AD</param>
        /// <param name="password">Password to use to connect to AD</param>
        public static Boolean GetLDAPConnectionDataFromLDAP(string path, List<Domain> domainHolder, out string userName, out string password)
        {
            userName = null;
            password = null;

            foreach (Domain dom in domainHolder)
            {
                // The domain name is taken from the path through LDAPPath and compared exactly,
                // including case, with each configured domain name.
                if (GetDomainNameFromLDAP(path) == dom.Name)
                {
                    userName = dom.UserName;
                    password = dom.Password;

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the username and password from SID
        /// </summary>
        /// <param name="SID">A SID</param>
        /// <param name="domainHolder">a list of domain object</param>
        /// <param name="userName">User Name to use to connect to AD</param>
        /// <param name="password">Password to use to connect to AD</param>
        public static Boolean GetLDAPConnectionDataFromSID(string SID, List<Domain> domainHolder, out string userName, out string password)
        {

            userName = null;
            password = null;

            foreach (Domain dom in domainHolder)
            {
                // The SID is translated to "DOMAIN\account" and only the part before the first
                // backslash is kept. Translate throws when the SID cannot be resolved. Unlike the
                // path lookup, this comparison is case-sensitive.
                if (new SecurityIdentifier(SID).Translate(typeof(NTAccount)).ToString().Split(new Char[] { '\\' })[0] == dom.Name)
                {
                    userName = dom.UserName;
                    password = dom.Password;

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// This returns the Domain object from a given Distinguished Name
        /// </summary>
        /// <param name="distinguishedName">A Distinguished Name</param>
        /// <param name="domainHolder">a list of domain object</param>
        /// <returns>A Domain Object</returns>
        public static Domain GetDomainFromDN(string distinguishedName, List<Domain> domainHolder)
        {
            // The first domain whose DC parts match is returned. Null is returned when none match
            // or the list is empty.
            foreach (Domain dom in domainHolder)
            {
                LDAPPath domPath = new LDAPPath(dom.Path);
                LDAPPath ddPath = new LDAPPath(distinguishedName);

                // Only the DC= segments are compared, joined in their original order. A domain
                // path such as "CN=Users,DC=corp,DC=local" therefore matches any DN ending in
                // "DC=corp,DC=local", whatever its CN or OU parts are. A DN with no DC= segments
                // joins to an empty string, so it matches a domain whose path also has none.
                string fromDomainPath = string.Join(",",
                    domPath.Segments.Where(z => z.StartsWith("DC=", StringComparison.OrdinalIgnoreCase)).ToArray());
                string fromDistinguishedName = string.Join(",",
                                                           ddPath.Segments.Where(
                                                           z => z.StartsWith("DC=", StringComparison.OrdinalIgnoreCase)).ToArray());

                if (fromDomainPath.Equals(fromDistinguishedName, StringComparison.OrdinalIgnoreCase))
                {
                    return dom;
                }
            }
            return null;

        }

        /// <summary>
        /// This is an Escape Slash is used when adding a group name to an LDAP Path.
        /// </summary>
        /// <param name="value">String to be escaped</param>
        /// <returns>an escaped string</returns>
        public static string EscapeSlash(string value)
        {
            // A slash would otherwise be read as a path separator in an LDAP path, so it is
            // written as the escape \2F. For example, "a/b" becomes "a\2Fb".
            return value.ToString().Replace("/", "\\2F");
        }
        #endregion

    }
}
