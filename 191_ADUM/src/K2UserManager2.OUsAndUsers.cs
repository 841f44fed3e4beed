/*
 * Searches Active Directory for organizational units and for users, either in the first configured
 * domain or across every domain in DomainHolder when MultiDomain is set. OU searches run a
 * DirectorySearcher under a domain path and turn each hit's name and description into an
 * OrganizationalUnit; in multi-domain mode the per-domain results are merged through
 * AddDomainSpecificOUs. FindSecurityUsers turns a property dictionary (Name, Description, Email,
 * Manager, UPN, OU, DisplayName, size) into search terms, strips leading wildcards unless
 * UseEndsWith is set, and hands them to FindSecurityUsersWithDefault per domain. GetOUMembers
 * finds an OU by name in each domain, then lists the users or groups beneath it, building K2User
 * or K2Group objects with a full attribute dictionary.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic.CompilerServices;

namespace ADUM {
    /// <summary>
    /// Represents the K2 User Manager.
    /// </summary>
    public partial class K2UserManager2 : SourceCode.K2UMI.IK2UserManager2, SourceCode.K2UMI.IK2UserManager3, SourceCode.Hosting.Server.Interfaces.IMembershipProvider {
        /// <summary>
        /// In single-domain mode only the first domain is searched. Otherwise every domain is
        /// searched with the same query, and each domain's hits are appended to one shared list
        /// through AddDomainSpecificOUs with a limit of -1. The list is then copied into a fresh
        /// OrganizationalUnits collection, because that is the return type.
        /// </summary>
        public K2UserManager2.OrganizationalUnits FindSecurityOUsWithQuery(string query, string[] requestedproperties)
        {
            K2UserManager2.OrganizationalUnits rtn;
            if (!this.MultiDomain)
            {
                // DomainHolder is a List<Domain>, so indexing it when it is empty throws
                // ArgumentOutOfRangeException. At least one domain must be configured.
                ADUM.Domain domain = this.DomainHolder[0];
                rtn = this.FindSecurityOUsWithQueryDefault(query, domain.Path, requestedproperties);
            }
            else
            {
                List<K2UserManager2.OrganizationalUnit> list = new List<K2UserManager2.OrganizationalUnit>();
                foreach (ADUM.Domain domain2 in this.DomainHolder)
                {
                    K2UserManager2.OrganizationalUnits organizationalUnits = null;
                    // Both the per-domain result and the shared list are passed by ref. This lets
                    // AddDomainSpecificOUs append into the same list on every iteration.
                    organizationalUnits = this.FindSecurityOUsWithQueryDefault(query, domain2.Path, requestedproperties);
                    this.AddDomainSpecificOUs(ref organizationalUnits, ref list, -1);
                }
                K2UserManager2.OrganizationalUnits organizationalUnits2 = new K2UserManager2.OrganizationalUnits();
                foreach (K2UserManager2.OrganizationalUnit item in list)
                {
                    organizationalUnits2.Add(item);
                }
                rtn = organizationalUnits2;
            }
            return rtn;
        }

        /// <summary>
        /// Runs the caller's LDAP filter as a subtree search rooted at path. It returns one
        /// OrganizationalUnit per hit.
        /// </summary>
        public K2UserManager2.OrganizationalUnits FindSecurityOUsWithQueryDefault(string query, string path, string[] requestedproperties)
        {
            string[] array = requestedproperties;
            // An empty property array falls back to name and description. A null array throws at
            // .Length, because it is dereferenced before the check.
            bool flag = requestedproperties.Length == 0;
            if (flag)
            {
                array = new string[]
                {
                    "name",
                    "description"
                };
            }
            // The query is rewritten by TranslateContextualQuery before the search. It uses the
            // domain name taken from the LDAP path, so the same caller query can resolve
            // differently in each domain.
            query = this.TranslateContextualQuery(query, DSHelper.GetDomainNameFromLDAP(path));
            K2UserManager2.OrganizationalUnits result;
            using (System.DirectoryServices.DirectoryEntry directoryEntry = this.GetDirectoryEntry(path))
            {
                // The properties array only controls what the server loads. Whatever is requested,
                // only name and description are read into each OrganizationalUnit below.
                using (System.DirectoryServices.DirectorySearcher directorySearcher = new System.DirectoryServices.DirectorySearcher(directoryEntry, query, array, System.DirectoryServices.SearchScope.Subtree))
                {
                    // DirectorySearchTimeout bounds how long the client waits for the server.
                    directorySearcher.ClientTimeout = DirectorySearchTimeout;
                    System.DirectoryServices.SearchResultCollection searchResultCollection = directorySearcher.FindAll();
                    K2UserManager2.OrganizationalUnits organizationalUnits = new K2UserManager2.OrganizationalUnits();
                    foreach (System.DirectoryServices.SearchResult searchResult in searchResultCollection)
                    {
                        string property = GetProperty(searchResult, "name");
                        string property2 = GetProperty(searchResult, "description");
                        organizationalUnits.Add(new K2UserManager2.OrganizationalUnit(property, property2));
                    }
                    // The collection is disposed once all entries are copied. The returned
                    // OrganizationalUnits holds only the extracted strings, so it does not depend
                    // on the disposed collection.
                    searchResultCollection.Dispose();
                    result = organizationalUnits;
                }
            }
            return result;
        }

        /// <summary>
        /// The parameter order is (path, query), but FindSecurityUsersWithQueryDefault takes
        /// (query, path). The arguments are swapped here on purpose so that each value lands in the
        /// right slot.
        /// </summary>
        public SourceCode.K2UMI.IK2Users FindSecurityOUMembersWithQuery(string path, string query, string[] requestedproperties)
        {
            return this.FindSecurityUsersWithQueryDefault(query, path, requestedproperties);
        }

        /// <summary>
        /// Lists the OUs directly under domainLDAP, optionally limited to one OU name. If the first
        /// attempt fails with exactly the message "QueryInterface for interface IDirectorySearch
        /// failed.", num goes from 1 to 2 and the loop runs once more. Any other exception, or a
        /// second failure, breaks out and returns null.
        /// </summary>
        private K2UserManager2.OrganizationalUnits FindSecurityOUsWithDefault(string ouName, string domainLDAP)
        {
            K2UserManager2.OrganizationalUnits organizationalUnits = null;
            System.DirectoryServices.SearchResultCollection searchResultCollection = null;
            int num = 1;
            try
            {
                while (true)
                {
                    try
                    {
                        using (System.DirectoryServices.DirectoryEntry directoryEntry = this.GetDirectoryEntry(domainLDAP))
                        {
                            using (System.DirectoryServices.DirectorySearcher directorySearcher = new System.DirectoryServices.DirectorySearcher(directoryEntry))
                            {
                                // The filter is built as "(&" + FILTER_OU + optional "(ou=name)" +
                                // ")". For ouName "Sales" that is FILTER_OU followed by
                                // "(ou=Sales)" inside one AND clause. For a null ouName, only
                                // FILTER_OU is wrapped.
                                string str = K2UserManager2.FILTER_OU;
                                bool flag = ouName != null;
                                if (flag)
                                {
                                    // EscapeSearchFilter keeps characters in the OU name from
                                    // changing the structure of the LDAP filter.
                                    str = str + "(ou=" + EscapeSearchFilter(ouName) + ")";
                                }
                                directorySearcher.Filter = "(&" + str + ")";
                                // A non-zero PageSize makes DirectorySearcher use a paged search.
                                // Results beyond the server's per-query size limit are then
                                // fetched in pages of 1000 instead of being cut off.
                                directorySearcher.PageSize = 1000;  //https://msdn.microsoft.com/en-us/library/system.directoryservices.directorysearcher.pagesize(v=vs.110).aspx
                                directorySearcher.PropertiesToLoad.Add("name");
                                directorySearcher.PropertiesToLoad.Add("description");
                                // OneLevel returns only the immediate children of domainLDAP, not
                                // OUs nested deeper.
                                directorySearcher.SearchScope = System.DirectoryServices.SearchScope.OneLevel;
                                directorySearcher.ClientTimeout = DirectorySearchTimeout;
                                searchResultCollection = directorySearcher.FindAll();
                            }
                        }
                        // If FindAll yields null, the loop ends with organizationalUnits still
                        // null. The caller then receives null rather than an empty collection.
                        bool flag2 = searchResultCollection == null;
                        if (flag2)
                        {
                            break;
                        }
                        K2UserManager2.OrganizationalUnits organizationalUnits2 = new K2UserManager2.OrganizationalUnits();
                        foreach (System.DirectoryServices.SearchResult sr in searchResultCollection)
                        {
                            string property = GetProperty(sr, "name");
                            string property2 = GetProperty(sr, "description");
                            organizationalUnits2.Add(new K2UserManager2.OrganizationalUnit(property, property2));
                        }
                        if (!Microsoft.VisualBasic.Information.IsNothing(searchResultCollection))
                        {
                            searchResultCollection.Dispose();
                        }
                        // The local is cleared after disposal, so the finally block does not
                        // dispose the same collection a second time.
                        searchResultCollection = null;
                        organizationalUnits = organizationalUnits2;
                        break;
                    }
                    catch (System.Exception ex)
                    {
                        Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex);
                        System.Exception ex2 = ex;
                        // CompareString with false is an exact, case-sensitive match on the
                        // message. Using & rather than && evaluates both sides; the retry happens
                        // only while num is still 1.
                        bool flag3 = Microsoft.VisualBasic.CompilerServices.Operators.CompareString(ex2.Message, "QueryInterface for interface IDirectorySearch failed.", false) == 0 & num == 1;
                        if (!flag3)
                        {
                            organizationalUnits = null;
                            Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
                            break;
                        }
                        organizationalUnits = null;
                        // Incrementing num means the same error on the next pass fails the check
                        // above, so at most one retry occurs.
                        num = checked(num + 1);
                        Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
                    }
                }
            }
            finally
            {
                // Covers the paths where an exception or break leaves a collection undisposed.
                bool flag4 = !Microsoft.VisualBasic.Information.IsNothing(searchResultCollection);
                if (flag4)
                {
                    searchResultCollection.Dispose();
                }
                searchResultCollection = null;
            }
            return organizationalUnits;
        }

        /// <summary>
        /// Finds security users for the specified Group.
        /// </summary>
        /// <param name="Group">The group to search.</param>
        /// <param name="properties"></param>
        /// <returns>A dictionary of users.</returns>
        public SourceCode.K2UMI.IK2Users FindSecurityUsers(string Group, IDictionary<string, object> properties)
        {
            SourceCode.K2UMI.IK2Users result;

            string uName = null;
            string uDescr = null;
            string uEmail = null;
            string uManager = null;
            string uUPN = null;
            string uOU = null;
            string uDisplayName = null;


            if (this.searchCharLimitIgnored == false)
            {
                if (properties.ContainsKey("Name"))
                {
                    if (!Microsoft.VisualBasic.Information.IsNothing(RuntimeHelpers.GetObjectValue(properties["Name"])))
                    {
                        // & evaluates both conditions. That is harmless here, because the value is
                        // already known to be non-null.
                        if (properties["Name"].ToString().Length > 20 & !properties["Name"].ToString().Contains("\\"))
                        {
                            //find individual properties
                            if (this.AllowUPNInSamAccName)
                            {
                                uName = Conversions.ToString(properties["Name"]);
                            }
                            else
                            {
                                uUPN = Conversions.ToString(properties["Name"]);
                            }
                        }
                        else
                        {
                            if (properties["Name"].ToString().Length > 20 & properties["Name"].ToString().Contains("\\"))
                            {
                                //find qualidied and with length > samAccName
                                string[] qualifiedName = properties["Name"].ToString().Split('\\');
                                // Only the segment after the first backslash is used. For
                                // "CORP\\averyveryverylongname1", the 22-character part becomes
                                // uUPN. For "CORPORATION\\jsmithsmith", the total exceeds 20 but
                                // the part does not, so it becomes uName.
                                if (qualifiedName[1].ToString().Length > 20)
                                {
                                    uUPN = qualifiedName[1];
                                }
                                else
                                {
                                    uName = qualifiedName[1];
                                }
                            }
                            else
                            {
                                if (properties["Name"].ToString().Contains("@"))
                                {
                                    uUPN = Conversions.ToString(properties["Name"]);
                                }
                                else
                                {
                                    uName = Conversions.ToString(properties["Name"]);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A Name key whose value is null skips classification and is passed
                        // through Conversions.ToString as uName.
                        uName = Conversions.ToString(properties["Name"]);
                    }
                }
            }
            else
            {
                // In this branch Name is indexed without a ContainsKey check. The dictionary must
                // therefore contain a Name key when searchCharLimitIgnored is true.
                uName = Conversions.ToString(properties["Name"]);
            }
            if (properties.ContainsKey("Description"))
            {
                uDescr = Conversions.ToString(properties["Description"]);
            }
            if (properties.ContainsKey("Email"))
            {
                uEmail = Conversions.ToString(properties["Email"]);
            }
            if (properties.ContainsKey("Manager"))
            {
                // A non-empty manager is normalised through FormatItemName. Empty or null values
                // are kept exactly as converted.
                if (!string.IsNullOrEmpty(Microsoft.VisualBasic.CompilerServices.Conversions.ToString(properties["Manager"])))
                {
                    uManager = this.FormatItemName(Microsoft.VisualBasic.CompilerServices.Conversions.ToString(properties["Manager"]));
                }
                else
                {
                    uManager = Microsoft.VisualBasic.CompilerServices.Conversions.ToString(properties["Manager"]);
                }
            }
            // This runs after Name has been classified, so a UPN derived from Name takes
            // precedence over an explicit UserPrincipalName key.
            uUPN = this.GetUserPrincipalName(uUPN, properties);
            if (properties.ContainsKey("OrganizationalUnit"))
            {
                uOU = Conversions.ToString(properties["OrganizationalUnit"]);
            }
            if (properties.ContainsKey("DisplayName"))
            {
                uDisplayName = Conversions.ToString(properties["DisplayName"]);
            }

            //We default to "StartsWith". Since most LDAP searches do not support "EndsWith" we remove any prefix wildcard usage and adhere to "StartsWith" only.
            //If for some reason the specified LDAP supports "EndsWith", the "UseEndsWith" property can be set to True. This will allow prefix wildcard usage to supersede the above.
            if (!this.UseEndsWith)
            {
                // Only one leading "*" is removed from each term. "**abc" becomes "*abc", not
                // "abc".
                if (uName != null && uName.StartsWith("*"))
                {
                    uName = uName.Remove(0, 1);
                }
                if (uDescr != null && uDescr.StartsWith("*"))
                {
                    uDescr = uDescr.Remove(0, 1);
                }
                if (uEmail != null && uEmail.StartsWith("*"))
                {
                    uEmail = uEmail.Remove(0, 1);
                }
                if (uManager != null && uManager.StartsWith("*"))
                {
                    uManager = uManager.Remove(0, 1);
                }
                if (uUPN != null && uUPN.StartsWith("*"))
                {
                    uUPN = uUPN.Remove(0, 1);
                }
                if (uOU != null && uOU.StartsWith("*"))
                {
                    uOU = uOU.Remove(0, 1);
                }
                if (uDisplayName != null && uDisplayName.StartsWith("*"))
                {
                    uDisplayName = uDisplayName.Remove(0, 1);
                }
            }

            if (uName != null)
            {
                // Names containing "@" are reformatted first. If the result contains a backslash,
                // it is handled by the qualified-name branch that follows.
                if (uName.Contains("@"))
                {
                    uName = this.FormatItemName(uName);
                }
                if (uName.Contains("\\"))
                {
                    //qualified name
                    string[] splitN = uName.Split('\\');
                    // The domain part is resolved to an LDAP path. An empty result means no
                    // configured domain matched, and the method returns null rather than an empty
                    // collection.
                    string ldapB = this.GetDomainLDapByName(ref splitN[0]);
                    bool flag4 = Microsoft.VisualBasic.CompilerServices.Operators.CompareString(ldapB, string.Empty, false) == 0;
                    if (flag4)
                    {
                        result = null;
                        return result;
                    }
                    uName = splitN[1];
                    if (uName != null)
                    {
                        // Wildcards are checked against the original Name value. If that value
                        // ended with "*" and the bare account name no longer does, one is appended
                        // so the search stays a prefix match.
                        if (properties["Name"].ToString().EndsWith("*") & !uName.ToString().EndsWith("*"))
                        {
                            uName = uName.Insert(uName.Length, "*");
                        }
                        // && binds looser than &, so a leading "*" is restored only when
                        // UseEndsWith is set. This matches the stripping step above, which removes
                        // leading stars only when UseEndsWith is off.
                        if (this.UseEndsWith && properties["Name"].ToString().StartsWith("*") & !uName.ToString().StartsWith("*"))
                        {
                            uName = uName.Insert(0, "*");
                        }

                    }
                    // A qualified name searches only the named domain, always with size "-1". Any
                    // size property is ignored here.
                    result = this.FindSecurityUsersWithDefault(Group, uName, uDescr, uEmail, uManager, Microsoft.VisualBasic.CompilerServices.Conversions.ToString(-1), ldapB, uUPN, uOU, uDisplayName);
                    return result;
                }
            }
            // Single-domain mode passes the raw size value through as a string. Multi-domain mode
            // parses it into iSize, which is applied when the domains' results are merged.
            if (!this.MultiDomain)
            {
                if (properties.ContainsKey("size"))
                {
                    result = this.FindSecurityUsersWithDefault(Group, uName, uDescr, uEmail, uManager, Microsoft.VisualBasic.CompilerServices.Conversions.ToString(properties["size"]), this.DomainHolder[0].Path, uUPN, uOU, uDisplayName);
                }
                else
                {
                    result = this.FindSecurityUsersWithDefault(Group, uName, uDescr, uEmail, uManager, Microsoft.VisualBasic.CompilerServices.Conversions.ToString(-1), this.DomainHolder[0].Path, uUPN, uOU, uDisplayName);
                }
            }
            else
            {
                int iSize = -1;
                try
                {
                    if (properties.ContainsKey("size"))
                    {
                        if (!string.IsNullOrEmpty(Microsoft.VisualBasic.CompilerServices.Conversions.ToString(properties["size"])))
                        {
                            iSize = Microsoft.VisualBasic.CompilerServices.Conversions.ToInteger(properties["size"]);
                            // A size of 0 is treated the same as a missing size, giving -1. A
                            // value that cannot be converted is also mapped to -1 by the catch
                            // below.
                            if (iSize == 0)
                            {
                                iSize = -1;
                            }
                        }
                    }
                    else
                    {
                        iSize = -1;
                    }
                }
                catch (Exception exception1)
                {
                    Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(exception1);
                    Exception ex = exception1;
                    iSize = -1;
                    Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
                }
                List<SourceCode.K2UMI.IK2User> users = new List<SourceCode.K2UMI.IK2User>();
                foreach (Domain domain in this.DomainHolder)
                {
                    SourceCode.K2UMI.IK2Users holder = null;
                    // With a group, a domain is searched only if its name appears anywhere in the
                    // group string, ignoring case. Group "CORP\\Sales" matches domain "CORP", but
                    // it would also match any domain whose name is a substring such as "OR".
                    if (Group != null)
                    {
                        if (Group.ToUpperInvariant().Contains(domain.Name.ToUpperInvariant()))
                        {
                            // Each domain is searched without a limit ("-1"). The iSize limit is
                            // applied only while AddDomainSpecificUsers merges that domain's users
                            // into the shared list.
                            holder = this.FindSecurityUsersWithDefault(Group, uName, uDescr, uEmail, uManager, Microsoft.VisualBasic.CompilerServices.Conversions.ToString(-1), domain.Path, uUPN, uOU, uDisplayName);
                            this.AddDomainSpecificUsers(ref holder, ref users, iSize);
                        }
                    }
                    else if (Group == null)
                    {
                        holder = this.FindSecurityUsersWithDefault(Group, uName, uDescr, uEmail, uManager, Microsoft.VisualBasic.CompilerServices.Conversions.ToString(-1), domain.Path, uUPN, uOU, uDisplayName);
                        this.AddDomainSpecificUsers(ref holder, ref users, iSize);
                    }
                }
                ADUM.K2UserManager2.K2Users ret = new ADUM.K2UserManager2.K2Users();
                foreach (SourceCode.K2UMI.IK2User user in users)
                {
                    // The merged users are keyed by Name and cast to the concrete K2User. Every
                    // entry produced by the per-domain searches must be of that type.
                    ret.Add(user.Name, (ADUM.K2UserManager2.K2User)user);
                }
                users.Clear();
                result = ret;
            }
            return result;
        }

        /// <summary>
        /// Gets the user principal name to search for.
        /// </summary>
        /// <param name="uUPN">The user principal name found so far.</param>
        /// <param name="properties">The search properties.</param>
        /// <returns>The user principal name to search for.</returns>
        internal string GetUserPrincipalName(string uUPN, IDictionary<string, object> properties)
        {
            if (!string.IsNullOrEmpty(uUPN))
            {
                if (!uUPN.Contains("@"))
                {
                    uUPN += "*";
                }
            }
            else if (properties.ContainsKey("UserPrincipalName"))
            {
                uUPN = Conversions.ToString(properties["UserPrincipalName"]);
            }
            return uUPN;
        }

        /// <summary>
        /// Gets the members of a specific OU, filtering by the type provided.
        /// </summary>
        /// <param name="OUName">The OU name of the object to search.</param>
        /// <param name="oType">The 0: user, 1: group.</param>
        /// <returns>The properties of the user or group members of an OU.</returns>
        public object GetOUMembers(string OUName, int oType)
        {
            // For each domain, it first finds the OU by name with a subtree FindOne, then searches
            // beneath that OU's distinguished name for users (oType 0) or groups (oType 1). The
            // hits from all domains accumulate into one K2Users or K2Groups. Any exception,
            // including the OU-not-found one below, makes the whole call return null.
            object result = null;
            K2UserManager2.K2Users k2Users = null;
            K2UserManager2.K2Groups k2Groups = null;
            System.DirectoryServices.SearchResultCollection searchResultCollection = null;
            int num = 1;
            try
            {
                using (List<Domain>.Enumerator enumerator = this.DomainHolder.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        string path = enumerator.Current.Path;
                        System.DirectoryServices.SearchResult searchResult = null;
                        // Caches primary group id to group name for the current domain, so each
                        // distinct primaryGroupId is resolved only once per domain.
                        Dictionary<int, string> dictionary = new Dictionary<int, string>();
                        using (System.DirectoryServices.DirectoryEntry directoryEntry = this.GetDirectoryEntry(path))
                        {
                            using (System.DirectoryServices.DirectorySearcher directorySearcher = new System.DirectoryServices.DirectorySearcher(directoryEntry))
                            {
                                directorySearcher.Filter = "(&(objectClass=organizationalUnit)(name=" + EscapeSearchFilter(OUName) + "))";
                                directorySearcher.PageSize = 1000;
                                directorySearcher.PropertiesToLoad.Add("distinguishedName");
                                directorySearcher.PropertiesToLoad.Add("name");
                                directorySearcher.SearchScope = System.DirectoryServices.SearchScope.Subtree;
                                directorySearcher.ClientTimeout = DirectorySearchTimeout;
                                // FindOne returns only the first OU with that name. When several
                                // OUs in a domain share the name, only one of them is searched.
                                searchResult = directorySearcher.FindOne();
                                if (searchResult != null)
                                {
                                    // The domain path is replaced with the OU's own LDAP path,
                                    // which roots the member search at that OU.
                                    path = "LDAP://" + searchResult.Properties["distinguishedName"][0].ToString();
                                }
                                else
                                {
                                    // The failure is logged and then thrown. Because the outer
                                    // catch turns it into null, an OU missing from any single
                                    // domain empties the result even if other domains contain it.
                                    SourceCode.Security.ADManager.ErrorFile.Add("GetOUMembers(string, int)", string.Concat("Could not locate the OU ", OUName, ". Please ensure you typed the OU name correctly."));
                                    throw new Exception(string.Concat("Could not locate the OU ", OUName, ". Please ensure you typed the OU name correctly."));
                                }
                            }
                        }
                        searchResult = null;
                        if (searchResultCollection != null)
                        {
                            searchResultCollection.Dispose();
                        }
                        searchResultCollection = null;
                        // The OU path is escaped with EscapeFilterChars and EscapeSlash before it
                        // is bound, since distinguished names may contain characters such as "/"
                        // that are special in an LDAP path.
                        using (System.DirectoryServices.DirectoryEntry directoryEntry2 = this.GetDirectoryEntry(DSHelper.EscapeSlash(DSHelper.EscapeFilterChars(path))))
                        {
                            using (System.DirectoryServices.DirectorySearcher directorySearcher2 = new System.DirectoryServices.DirectorySearcher(directoryEntry2))
                            {
                                string text = string.Empty;
                                // Any oType other than 0 or 1 leaves the filter empty and builds
                                // no objects. Whether or not that search succeeds, the method
                                // returns null.
                                if (oType == 0)
                                {
                                    // Uses the bitwise-OR matching rule 1.2.840.113556.1.4.804.
                                    // The userAccountControl clause excludes accounts with the
                                    // disabled bit (2) set, and objectSid=* guarantees that every
                                    // hit has the SID read below.
                                    text = "(&(objectClass=user)(objectCategory=person)(objectSid=*)(!samAccountType:1.2.840.113556.1.4.804:=3)(!userAccountControl:1.2.840.113556.1.4.804:=2))";
                                }
                                else if (oType == 1)
                                {
                                    // Matches groups whose groupType has any of the scope bits 2,
                                    // 4 or 8 set (global, domain-local or universal).
                                    text = "(&(objectCategory=group)(groupType:1.2.840.113556.1.4.804:=14))";
                                }
                                directorySearcher2.Filter = text;

                                // Specify additional properties to retrieve by specifying the PropertiesToLoad property.
                                directorySearcher2.PropertiesToLoad.Add("samAccountName");
                                directorySearcher2.PropertiesToLoad.Add("description");
                                
                                if (oType == 0)
                                {
                                    directorySearcher2.PropertiesToLoad.Add("displayName");
                                    directorySearcher2.PropertiesToLoad.Add("mail");
                                    directorySearcher2.PropertiesToLoad.Add("manager");
                                    directorySearcher2.PropertiesToLoad.Add("msRTCSIP-PrimaryUserAddress");
                                    directorySearcher2.PropertiesToLoad.Add("objectSID");
                                    directorySearcher2.PropertiesToLoad.Add("primaryGroupId");
                                    directorySearcher2.PropertiesToLoad.Add("userPrincipalName");
                                    directorySearcher2.PropertiesToLoad.Add("mobile");
                                    directorySearcher2.PropertiesToLoad.Add("wWWHomePage");
                                    directorySearcher2.PropertiesToLoad.Add("telephoneNumber");
                                    directorySearcher2.PropertiesToLoad.Add("facsimileTelephoneNumber");
                                    directorySearcher2.PropertiesToLoad.Add("homePhone");
                                    directorySearcher2.PropertiesToLoad.Add("ipPhone");
                                    directorySearcher2.PropertiesToLoad.Add("streetAddress");
                                    directorySearcher2.PropertiesToLoad.Add("l");
                                    directorySearcher2.PropertiesToLoad.Add("c");
                                    directorySearcher2.PropertiesToLoad.Add("st");
                                    directorySearcher2.PropertiesToLoad.Add("department");
                                    directorySearcher2.PropertiesToLoad.Add("company");
                                    directorySearcher2.PropertiesToLoad.Add("title");
                                    directorySearcher2.PropertiesToLoad.Add("directReports");
                                    directorySearcher2.PropertiesToLoad.Add("physicalDeliveryOfficeName");
                                    directorySearcher2.PropertiesToLoad.Add("distinguishedName");
                                }
                                else if (oType == 1)
                                {
                                    directorySearcher2.PropertiesToLoad.Add("name");
                                    directorySearcher2.PropertiesToLoad.Add("mail");
                                }
                                directorySearcher2.PageSize = 1000;
                                directorySearcher2.SearchScope = System.DirectoryServices.SearchScope.Subtree;
                                directorySearcher2.ClientTimeout = DirectorySearchTimeout;
                                searchResultCollection = directorySearcher2.FindAll();
                            }
                            // A null collection returns null at once, which also discards any
                            // users or groups already gathered from earlier domains.
                            bool flag = searchResultCollection == null;
                            if (flag)
                            {
                                result = null;
                                return result;
                            }
                            if (oType == 0)
                            {
                                if (k2Users == null)
                                {
                                    k2Users = new K2UserManager2.K2Users();
                                }
                                System.Collections.IEnumerator enumerator2 = searchResultCollection.GetEnumerator();
                                using (enumerator2 as System.IDisposable)
                                {
                                    while (enumerator2.MoveNext())
                                    {
                                        searchResult = (System.DirectoryServices.SearchResult)enumerator2.Current;
                                        string property = GetProperty(searchResult, "mail");
                                        string property2 = GetProperty(searchResult, "samAccountName");
                                        string property3 = GetProperty(searchResult, "description");
                                        string text2 = GetProperty(searchResult, "manager");
                                        string property4 = GetProperty(searchResult, "msRTCSIP-PrimaryUserAddress");
                                        string property5 = GetProperty(searchResult, "primaryGroupId");
                                        string property6 = GetProperty(searchResult, "displayName");
                                        string oufromLDAPPath = GetOUFromLDAPPath(GetProperty(searchResult, "distinguishedName"));
                                        string oufromLDAPPath2 = GetOUFromLDAPPath(GetProperty(searchResult, "cn"));
                                        string oufromLDAPPath3 = GetOUFromLDAPPath(GetProperty(searchResult, "userPrincipalName"));
                                        // The objectSID value is read at index 0 without a check.
                                        // The filter's objectSid=* clause makes sure that value is
                                        // present.
                                        string text3 = ConvertByteToStringSid((byte[])searchResult.Properties["objectSID"][0]);
                                        if (!string.IsNullOrEmpty(text2))
                                        {
                                            try
                                            {
                                                // The manager is stored as a distinguished name and
                                                // is translated to an account name. If translation
                                                // fails, the manager becomes empty instead of
                                                // failing the whole listing.
                                                text2 = this.InternalTranslate.DNToName(text2);
                                            }
                                            catch (Exception exception1)
                                            {
                                                Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(exception1);
                                                text2 = string.Empty;
                                                Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
                                            }
                                        }
                                        string text4 = "";
                                        // The domain name is used as a prefix for the account
                                        // name, and its backslashes are stripped for the Domain
                                        // attribute. It is recomputed for each entry and reset
                                        // after each one.
                                        string text5 = GetDomainName(directoryEntry2, this.DomainHolder);
                                        try
                                        {
                                            // Example: if two users share primaryGroupId 513, the
                                            // first goes through NameToDN and GetPrimaryGroupName
                                            // and stores the result, and the second reads it from
                                            // the cache. A missing or non-numeric id makes the
                                            // conversion throw, and the catch leaves PrimaryGroup
                                            // empty.
                                            if (!dictionary.ContainsKey(Conversions.ToInteger(property5)))
                                            {
                                                text4 = GetPrimaryGroupName(this.InternalTranslate.NameToDN(text5 + property2, this.DomainHolder), Conversions.ToInteger(property5), this.DomainHolder);
                                                dictionary.Add(Conversions.ToInteger(property5), text4);
                                            }
                                            else
                                            {
                                                text4 = dictionary[Conversions.ToInteger(property5)];
                                            }
                                        }
                                        catch (Exception exception1)
                                        {
                                            Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(exception1);
                                            Exception ex = exception1;
                                            Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
                                        }
                                        // The attribute dictionary holds every loaded property
                                        // under its display key. ManagedUsers is always null here.
                                        Dictionary<string, object> attributes = new Dictionary<string, object>
                                        {
                                            {
                                                "Email",
                                                property
                                            },
                                            {
                                                "Name",
                                                property2
                                            },
                                            {
                                                "Description",
                                                property3
                                            },
                                            {
                                                "Manager",
                                                text2
                                            },
                                            {
                                                "ManagedUsers",
                                                null
                                            },
                                            {
                                                "SipAccount",
                                                property4
                                            },
                                            {
                                                "ObjectSID",
                                                text3
                                            },
                                            {
                                                "PrimaryGroup",
                                                text4
                                            },
                                            {
                                                "DisplayName",
                                                property6
                                            },
                                            {
                                                "PrimaryOU",
                                                oufromLDAPPath
                                            },
                                            {
                                                "Domain",
                                                text5.Replace("\\", "")
                                            },
                                            {
                                                "TelephoneNumber",
                                                GetProperty(searchResult, "telephoneNumber")
                                            },
                                            {
                                                "Mobile",
                                                GetProperty(searchResult, "mobile")
                                            },
                                            {
                                                "HomePage",
                                                GetProperty(searchResult, "wWWHomePage")
                                            },
                                            {
                                                "FaxNumber",
                                                GetProperty(searchResult, "facsimileTelephoneNumber")
                                            },
                                            {
                                                "HomePhone",
                                                GetProperty(searchResult, "homePhone")
                                            },
                                            {
                                                "IPPhone",
                                                GetProperty(searchResult, "ipPhone")
                                            },
                                            {
                                                "StreetAddress",
                                                GetProperty(searchResult, "streetAddress")
                                            },
                                            {
                                                "City",
                                                GetProperty(searchResult, "l")
                                            },
                                            {
                                                "Country",
                                                GetProperty(searchResult, "c")
                                            },
                                            {
                                                "State",
                                                GetProperty(searchResult, "st")
                                            },
                                            {
                                                "Department",
                                                GetProperty(searchResult, "department")
                                            },
                                            {
                                                "Company",
                                                GetProperty(searchResult, "company")
                                            },
                                            {
                                                "Title",
                                                GetProperty(searchResult, "title")
                                            },
                                            {
                                                "Office",
                                                GetProperty(searchResult, "physicalDeliveryOfficeName")
                                            },
                                            {
                                                "DistinguishedName",
                                                GetProperty(searchResult, "distinguishedName")
                                            },
                                            {
                                                "CommonName",
                                                GetProperty(searchResult, "cn")
                                            },
                                            {
                                                "UserPrincipalName",
                                                GetProperty(searchResult, "userPrincipalName")
                                            }
                                        };
                                        // When a domain name is known, the K2User's name and
                                        // identifier fields are domain-prefixed. The collection
                                        // key is the bare samAccountName in both cases.
                                        bool flag2 = text5.Trim().Length > 0;
                                        if (flag2)
                                        {
                                            k2Users.Add(property2, new K2UserManager2.K2User(text5 + property2, property, property3, text2, property4, text5 + property2, this.DomainHolder, text3, text4, property6, oufromLDAPPath, oufromLDAPPath2, oufromLDAPPath3, attributes));
                                        }
                                        else
                                        {
                                            k2Users.Add(property2, new K2UserManager2.K2User(property2, property, property3, text2, property4, property2, this.DomainHolder, text3, text4, property6, oufromLDAPPath, oufromLDAPPath2, oufromLDAPPath3, attributes));
                                        }
                                        text5 = "";
                                    }
                                }
                                searchResultCollection.Dispose();
                                searchResultCollection = null;
                                searchResult = null;
                            }
                            else if (oType == 1)
                            {
                                if (k2Groups == null)
                                {
                                    k2Groups = new K2UserManager2.K2Groups();
                                }
                                System.Collections.IEnumerator enumerator3 = searchResultCollection.GetEnumerator();
                                using (enumerator3 as System.IDisposable)
                                {
                                    while (enumerator3.MoveNext())
                                    {
                                        searchResult = (System.DirectoryServices.SearchResult)enumerator3.Current;
                                        string property10 = GetProperty(searchResult, "samAccountName");
                                        string property11 = GetProperty(searchResult, "description");
                                        string property12 = GetProperty(searchResult, "name");
                                        string property13 = GetProperty(searchResult, "mail");
                                        // Groups are prefixed with the domain name in the same way
                                        // as users, when one is available.
                                        string text6 = GetDomainName(directoryEntry2, this.DomainHolder);
                                        bool flag2 = text6.Trim().Length > 0;
                                        if (flag2)
                                        {
                                            k2Groups.Add(new K2UserManager2.K2Group(text6 + property10, property11, property12, property13));
                                        }
                                        else
                                        {
                                            k2Groups.Add(new K2UserManager2.K2Group(property10, property11, property12, property13));
                                        }
                                        text6 = "";
                                    }
                                }
                                searchResultCollection.Dispose();
                                searchResultCollection = null;
                                searchResult = null;
                            }
                        }
                        // The primary-group cache is dropped at the end of each domain, because
                        // group ids are only meaningful within one domain.
                        dictionary.Clear();
                        dictionary = null;
                    }
                }
                // Only oType 0 or 1 sets the result. Any other value leaves it null.
                if (oType == 0)
                {
                    result = k2Users;
                }
                else
                {
                    if (oType == 1)
                    {
                        result = k2Groups;
                    }
                }
            }
            catch (Exception exception2)
            {
                Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(exception2);
                Exception ex2 = exception2;
                // The message check only adjusts num and k2Users. Every exception reaching this
                // catch ends the call with a null result.
                bool flag3 = Microsoft.VisualBasic.CompilerServices.Operators.CompareString(ex2.Message, "QueryInterface for interface IDirectorySearch failed.", false) == 0 & num == 1;
                if (flag3)
                {
                    k2Users = null;
                    num = checked(num + 1);
                }
                result = null;
                Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
            }
            return result;
        }
    }
}
