using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Collections.Specialized;
using System.Text;

namespace SourceCode.Workflow.TaskList.AD
{
    public class ADHelper
    {
        public class ADUserData
        {
            public string CN;
            public string UPN;
            public string samAccountName;
            public string name;
            public string mail;
        }

        /// <summary>
        /// Escapes the LDAP filter special characters as hex (\5c, \2a, \28, \29, \00). With
        /// keepWildcards, * passes through so callers can run prefix or substring searches.
        /// </summary>
        private static string EscapeLdapFilterValue(string value, bool keepWildcards)
        {
            if (value == null)
                return value;
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    // The backslash is handled per character, so the escapes added for other
                    // characters are never escaped a second time.
                    case '\\': sb.Append("\\5c"); break;
                    case '*': sb.Append(keepWildcards ? "*" : "\\2a"); break;
                    case '(': sb.Append("\\28"); break;
                    case ')': sb.Append("\\29"); break;
                    case '\0': sb.Append("\\00"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// -----------------------------------------------------------------------
        /// Private function for searching the AD using a DirectorySearcher object
        /// On success, returns value(s) of parameter @pProperty from search result
        /// On failure, returns empty collection
        /// </summary>
        /// <param name="pSearchFilter">Search filter</param>
        /// <param name="pProperty">Property we want to find</param>
        /// <returns>string</returns>
        /// -----------------------------------------------------------------------
        private StringCollection GetADProperties(string pSearchFilter, string pProperty, bool RetrieveValue, string pValueName)
        {
            StringCollection scValues = new StringCollection();
            // The searcher has no search root set, so it searches from the default domain of the
            // current context.
            using (DirectorySearcher dssearch = new DirectorySearcher(pSearchFilter))
            using (SearchResultCollection results = dssearch.FindAll())
            foreach (SearchResult result in results)
            {
                // Failures are swallowed for each result and each value, so a bad entry drops only
                // that value and the method still returns the rest.
                try
                {
                    foreach (object oValue in result.Properties[pProperty])
                    {
                        try
                        {
                            String curValue;
                            if (RetrieveValue)
                            {
                                // With RetrieveValue, each property value is treated as a
                                // distinguished name. The entry is bound and pValueName is read
                                // from it; a missing property throws inside the try and is
                                // skipped.
                                DirectoryEntry de = new DirectoryEntry("LDAP://" + oValue);
                                curValue = de.Properties[pValueName].Value.ToString();
                            }
                            else
                                curValue = oValue.ToString();
                            scValues.Add(curValue);
                        }
                        catch { } // iteration failure
                    }
                }
                catch { } // iteration failure
            }
            return scValues;
        }


        /// <summary>
        /// Recursive group-member finding function -- not in use in this DLL
        /// Doesn't return specific properties of group members, only the member DN's
        /// </summary>
        /// <param name="pGroupName"></param>
        /// <param name="pMemberList"></param>
        private void GetGroupMembersRecursively(string pGroupName, ref StringCollection pMemberList, string pReturnProperty)
        {
            // The third argument is a string, so this calls the public overload that binds each
            // member DN and reads pReturnProperty. The recursion then passes that value on as a
            // group name.
            foreach (string tmpMember in GetADProperties("(&(samAccountName=" + EscapeLdapFilterValue(pGroupName, false) + ")(objectCategory=group))", "member", pReturnProperty))
            {
                pMemberList.Add(tmpMember);
                GetGroupMembersRecursively(tmpMember, ref pMemberList, pReturnProperty);
            }
        }

        private void GetGroupMembersFirstLevel(string pGroupName, ref StringCollection pMemberList, string pReturnProperty)
        {
            // Only direct members are listed. Nested groups are returned as entries and are not
            // expanded.
            foreach (string tmpMember in GetADProperties("(&(samAccountName=" + EscapeLdapFilterValue(pGroupName, false) + ")(objectCategory=group))", "member", pReturnProperty))
            {
                pMemberList.Add(tmpMember);
            }
        }

        /// <summary>
        /// Gets a list of users
        /// -----------------------------------------------------------------------
        /// Private function for searching the AD using a DirectorySearcher object
        /// On success, returns list of ADUserData items
        /// On failure, returns empty collection
        /// </summary>
        /// <param name="pUserName">Search filter</param>
        /// <returns>list</returns>
        /// -----------------------------------------------------------------------
        public List<ADUserData> GetListOfAllUsers(string pUserName)
        {
            List<ADUserData> lUsers = new List<ADUserData>();
            // Wildcards are kept, so "jo*" matches every account whose samAccountName starts with
            // jo.
            ADUserData user;
            using (DirectorySearcher dssearch = new DirectorySearcher("(&(samAccountName=" + EscapeLdapFilterValue(pUserName, true) + ")(objectCategory=person)(objectClass=user))"))
            using (SearchResultCollection results = dssearch.FindAll())
            foreach (SearchResult result in results)
            {
                user = new ADUserData();
                try
                {
                    // Line breaks in CN and samAccountName are replaced with three spaces, which
                    // keeps each value on one display line.
                    user.CN = result.Properties["CN"][0].ToString().Replace("\n", "   ");
                    user.samAccountName = result.Properties["samAccountName"][0].ToString().Replace("\n", "   ");
                    user.name = result.Properties["name"][0].ToString(); ;
                    user.mail = result.Properties["mail"][0].ToString();
                    // The fields are filled in order. If one property is missing, the later fields
                    // stay null, but the user is still added.
                    user.UPN = result.Properties["userPrincipalName"][0].ToString();
                }
                catch { }
                lUsers.Add(user);
            }
            return lUsers;
        }


        public static ADUserData GetUserInformation(string pUser)
        {
            ADUserData user = new ADUserData();
            using (DirectorySearcher dssearch = new DirectorySearcher("(&(samAccountName=" + EscapeLdapFilterValue(pUser.Split(new char[] { '\\' })[1], false) + ")(objectCategory=person)(objectClass=user))"))
            using (SearchResultCollection result = dssearch.FindAll())
            // If nothing is found, an empty ADUserData is returned, never null. UPN is not filled
            // here.
            if (result.Count > 0)
            {
                try
                {
                    user.CN = result[0].Properties["CN"][0].ToString().Replace("\n", "   ");
                    user.samAccountName = result[0].Properties["samAccountName"][0].ToString().Replace("\n", "   ");
                    user.name = result[0].Properties["name"][0].ToString(); ;
                    user.mail = result[0].Properties["mail"][0].ToString();
                }
                catch { }
            }
            return user;
        }

        /// <summary>
        /// Public overloads of GetADProperties just calling the private function
        /// -----------------------------------------------------------------------
        /// Public function for searching the AD using a DirectorySearcher object
        /// On success, returns value(s) of parameter @pProperty from search result
        /// On failure, returns empty collection
        /// </summary>
        /// <param name="pSearchFilter">Search filter</param>
        /// <param name="pProperty">Property we want to find</param>
        /// <returns>string</returns>
        /// -----------------------------------------------------------------------
        public StringCollection GetADProperties(string pSearchFilter, string pProperty)
        {
            return GetADProperties(pSearchFilter, pProperty, false, String.Empty);
        }

        public StringCollection GetADProperties(string pSearchFilter, string pProperty, string pValueName)
        {
            return GetADProperties(pSearchFilter, pProperty, true, pValueName);
        }

        /// <summary>
        /// Public function for fetching group members
        /// Returns only first-level members
        /// </summary>
        /// <param name="pGroupName"></param>
        /// <returns>string[]</returns>
        public string[] GetGroupMembers(string pGroupName, string pReturnProperty)
        {
            string[] members;
            StringCollection memberList = new StringCollection();

            GetGroupMembersFirstLevel(pGroupName, ref memberList, pReturnProperty);

            members = new string[memberList.Count];
            // Copies the members into an array in search order; an unknown group yields an empty
            // array.
            for (int i = 0; i < members.Length; i++) { members[i] = memberList[i]; }

            return members;
        }
    }
}
