/*
 * Searches Active Directory for users and groups and turns each search result into K2User or
 * K2Group objects, collected in K2Users or K2Groups. User searches either expand a named group's
 * members or build an LDAP filter from the criteria that are not null. Both paths read the same
 * attributes into a name-keyed argument dictionary and resolve primary group names through
 * GetPrimaryGroupName. The query-based methods translate a query fragment against one domain path.
 * Their public wrappers run it once against the first DomainHolder entry or, when MultiDomain is
 * set, once per domain, and merge the results. Shared settings such as LoadSearchProperties,
 * SearchLimit, DirectorySearchTimeout and RaiseErrors shape how the searches run and how their
 * errors surface.
 */
using System;
using System.DirectoryServices;
using System.Collections;
using System.Collections.Generic;

using Microsoft.VisualBasic.CompilerServices;
using SourceCode.K2UMI;
using SourceCode.Security.ADManager;
using SourceCode.Hosting.Server.Interfaces;

namespace ADUM
{
    public partial class K2UserManager2 : IK2UserManager2, IK2UserManager3, IMembershipProvider
    {
        #region Core

        /// <summary>
        /// Returns users in one of two ways: as the members of Group when Group is given, or as the
        /// matches of a filter built from the other criteria. The search root is domainLDAP,
        /// narrowed to uOrgUnit when one is passed, and size is parsed as a page and size limit.
        /// The result is null when the group is not found, when the group has no readable members,
        /// or when an error is swallowed because RaiseErrors is off. With RaiseErrors on, the error
        /// is logged and rethrown.
        /// </summary>
        private SourceCode.K2UMI.IK2Users FindSecurityUsersWithDefault(string Group, string Name, string Description, string Email, string Manager, string size, string domainLDAP, string upn, string uOrgUnit, string DisplayName)
        {

            // Stays null until one of the branches below builds a collection, so every early exit
            // and every swallowed error returns null rather than an empty K2Users.
            SourceCode.K2UMI.IK2Users rUsers = null;
            SearchResultCollection SearchResults = null;

            // Narrowing happens before the root entry is opened, so the filter search starts at
            // the organisational unit rather than at the domain root.
            if (uOrgUnit != null)
            {
                domainLDAP = DSHelper.GetLDAPPathWithOU(uOrgUnit, REF_PREF, domainLDAP);
            }

            using (DirectoryEntry rootDirectoryEntry = GetDirectoryEntry(domainLDAP))
            {
                // Caches primary group names by integer primaryGroupId for this call. Each
                // distinct id then costs one GetPrimaryGroupName lookup, however many users share
                // it; for example, ten users with id 513 cause one lookup and nine cache reads.
                Dictionary<int, string> dctGroups = new Dictionary<int, string>();
                // Counts attempts of the filter search. The search is retried only while count is
                // 1, so the 'QueryInterface for interface IDirectorySearch failed.' error gets
                // exactly one retry.
                int count = 1;
                SearchResult res = null;

                try
                {
                    // Holds the domain prefix of the current result. It is reset to empty after
                    // each user so that a prefix never carries over to the next entry.
                    string dom = "";

                    if (Group != null)
                    {
                        // Repoints the root entry at the group's LDAP string. The members
                        // themselves come from GetADGroup and GetUserListForGroup below, not from
                        // a search on this entry.
                        rootDirectoryEntry.Path = GetLDAPString(Group, DomainHolder);
                        SearchResult grp = GetADGroup(Group);

                        // An unknown group yields null, not an empty collection.
                        if (grp == null)
                        {
                            rUsers = null;
                        }
                        else
                        {
                            K2Users tmpUser = new K2Users();
                            ArrayList col;

                            using (DirectoryEntry grpDE = grp.GetDirectoryEntry())
                            {
                                DSHelper dshlpr = new DSHelper(ref DomainHolder);
                                // Both branches read the members through GetUserListForGroup and
                                // differ only in how they handle failure. Without a member
                                // attribute, an exception or an empty list returns null at once,
                                // and the finally block below still closes the root entry. With a
                                // member attribute, any exception falls through to the outer
                                // catch, where RaiseErrors decides between rethrowing and
                                // returning null.
                                if (!grpDE.Properties.Contains("member"))
                                {
                                    try
                                    {
                                        col = GetUserListForGroup(grpDE.Path);
                                    }
                                    catch (Exception ex)
                                    {
                                        col = null;
                                        rUsers = null;
                                        return rUsers;
                                    }
                                    if (col.Count == 0)
                                    {
                                        rUsers = null;
                                        return rUsers;
                                    }
                                }
                                else
                                {
                                    col = GetUserListForGroup(grpDE.Path);
                                }
                            }

                            // Each member is copied into a K2User. The objectSID cast below throws
                            // if a member has no SID value, and that exception ends the whole call
                            // through the outer catch rather than skipping the one entry.
                            foreach (SearchResult memUsr in col)
                            {
                                string emai = GetProperty(memUsr, "mail");

                                string accountName = GetProperty(memUsr, "samAccountName");
                                string descr = GetProperty(memUsr, "description");
                                string manager = GetProperty(memUsr, "manager");
                                string sip = GetProperty(memUsr, "msRTCSIP-PrimaryUserAddress");
                                string primaryGroupId = GetProperty(memUsr, "primaryGroupId");
                                string displayName = GetProperty(memUsr, "displayName");
                                string primaryOU = GetOUFromLDAPPath(memUsr.Path);
                                string distinguishedName = GetProperty(memUsr, "distinguishedName");
                                string cn = GetProperty(memUsr, "cn");
                                string principalName = GetProperty(memUsr, "userPrincipalName");

                                string sid = ConvertByteToStringSid((byte[])memUsr.Properties["objectSID"][0]);

                                // Replaces the manager value read above, so every user built from
                                // group membership carries an empty manager, both in the K2User
                                // and in its Manager argument.
                                manager = "";

                                string pg = "";
                                // A backslash is appended to the path before the domain is
                                // derived. dom is then used as a prefix before the account name
                                // and, with backslashes removed, as the Domain argument.
                                dom = DSHelper.GetDomainNameFromLDAPAndDomainHolder(memUsr.Path + "\\", DomainHolder);

                                // Resolves the primary group name through the cache. If
                                // primaryGroupId cannot be converted to an integer, or the lookup
                                // throws, the error is ignored and pg stays empty, so one bad
                                // entry never stops the listing.
                                try
                                {
                                    if (!dctGroups.ContainsKey(Conversions.ToInteger(primaryGroupId)))
                                    {
                                        // The lookup uses the distinguished name of this user,
                                        // found from its domain-qualified account name. Later
                                        // users with the same id reuse the name found for this
                                        // first one.
                                        pg = GetPrimaryGroupName(InternalTranslate.NameToDN(dom + accountName, DomainHolder), Conversions.ToInteger(primaryGroupId), DomainHolder);
                                        dctGroups.Add(Conversions.ToInteger(primaryGroupId), pg);
                                    }
                                    else
                                    {
                                        pg = dctGroups[Conversions.ToInteger(primaryGroupId)];
                                    }
                                }
                                catch (Exception ex)
                                {

                                }

                                // Argument bag handed to the K2User constructor. Its keys repeat
                                // the constructor's values and add the extra contact and
                                // organisation attributes, each read from the same search result.
                                Dictionary<string, object> usrArgs = new Dictionary<string, object>();
                                usrArgs.Add("Email", emai);
                                // Name is domain-qualified when a prefix was found. For example,
                                // dom 'DOM\' and account 'jdoe' give 'DOM\jdoe', while Domain
                                // below becomes 'DOM'. With a blank prefix, only 'jdoe' is used.
                                if (dom.Trim().Length > 0)
                                    usrArgs.Add("Name", dom + accountName);
                                else
                                    usrArgs.Add("Name", accountName);
                                usrArgs.Add("Description", descr);
                                usrArgs.Add("Manager", manager);
                                usrArgs.Add("ManagedUsers", null);
                                usrArgs.Add("SipAccount", sip);
                                usrArgs.Add("ObjectSID", sid);
                                usrArgs.Add("PrimaryGroup", pg);
                                usrArgs.Add("DisplayName", displayName);
                                usrArgs.Add("Domain", dom.Replace("\\", ""));
                                usrArgs.Add("PrimaryOU", primaryOU);

                                // More properties
                                usrArgs.Add("TelephoneNumber", GetProperty(memUsr, "telephoneNumber"));
                                usrArgs.Add("Mobile", GetProperty(memUsr, "mobile"));
                                usrArgs.Add("HomePage", GetProperty(memUsr, "wWWHomePage"));
                                usrArgs.Add("FaxNumber", GetProperty(memUsr, "facsimileTelephoneNumber"));
                                usrArgs.Add("HomePhone", GetProperty(memUsr, "homePhone"));
                                usrArgs.Add("IPPhone", GetProperty(memUsr, "ipPhone"));
                                usrArgs.Add("StreetAddress", GetProperty(memUsr, "streetAddress"));
                                usrArgs.Add("City", GetProperty(memUsr, "l"));
                                usrArgs.Add("Country", GetProperty(memUsr, "c"));
                                usrArgs.Add("State", GetProperty(memUsr, "st"));
                                usrArgs.Add("Title", GetProperty(memUsr, "title"));
                                usrArgs.Add("Department", GetProperty(memUsr, "department"));
                                usrArgs.Add("Company", GetProperty(memUsr, "company"));
                                usrArgs.Add("Office", GetProperty(memUsr, "physicalDeliveryOfficeName"));
                                usrArgs.Add("DistinguishedName", GetProperty(memUsr, "distinguishedName"));
                                usrArgs.Add("CommonName", GetProperty(memUsr, "cn"));
                                usrArgs.Add("UserPrincipalName", GetProperty(memUsr, "userPrincipalName"));
                                IDictionary<string, object> args = usrArgs;

                                // The collection key and the user's name arguments use the same
                                // qualified form as the Name argument, so a user can be found by
                                // the name it reports.
                                if (dom.Trim().Length > 0)
                                {
                                    tmpUser.Add(dom + accountName, new K2User(dom + accountName, emai, descr, manager, sip, dom + accountName, DomainHolder, sid, pg, displayName, primaryOU, cn, principalName, args));
                                }
                                else
                                {
                                    tmpUser.Add(accountName, new K2User(accountName, emai, descr, manager, sip, accountName, DomainHolder, sid, pg, displayName, primaryOU, cn, principalName, args));
                                }

                                dom = "";
                            }

                            // Releases the cache and the member list before the collected users
                            // become the result.
                            dctGroups = null;
                            col.Clear();
                            col = null;
                            rUsers = tmpUser;
                        }
                    }
                    else
                    {
                        // Base filter for person user objects that have a SID, with two negated
                        // clauses on samAccountType and userAccountControl. Extra criteria are
                        // appended after its closing parenthesis, and the whole string is wrapped
                        // again in '(&' and ')' below.
                        string strFilter = "(&(objectClass=user)(objectCategory=person)(objectSid=*)(!samAccountType:1.2.840.113556.1.4.804:=3)(!userAccountControl:1.2.840.113556.1.4.804:=2))";


                        // Added to prevent our doubles up on wild card searches
                        if (!UseEndsWith)
                        {
                            // With UseEndsWith off, one leading '*' is dropped from each
                            // criterion. '*smith*' becomes 'smith*' and matches only values that
                            // start with the text. Only one star is removed, so '**x' becomes
                            // '*x'.
                            if (Name != null && Name.StartsWith("*"))
                                Name = Name.Remove(0, 1);
                            if (Description != null && Description.StartsWith("*"))
                                Description = Description.Remove(0, 1);
                            if (Email != null && Email.StartsWith("*"))
                                Email = Email.Remove(0, 1);
                            if (Manager != null && Manager.StartsWith("*"))
                                Manager = Manager.Remove(0, 1);
                            if (upn != null && upn.StartsWith("*"))
                                upn = upn.Remove(0, 1);
                            if (DisplayName != null && DisplayName.StartsWith("*"))
                                DisplayName = DisplayName.Remove(0, 1);
                        }

                        // An empty Name adds no clause. The other criteria are checked only for
                        // null, so an empty Description or Email still adds its clause.
                        if (Name != null & Name != "")
                        {
                            // Each value passes through EscapeSearchFilter before it is spliced
                            // in. With Name 'jdoe' and no other criteria, the final filter is '(&'
                            // plus the base filter plus '(samAccountName=jdoe))', provided the
                            // escaping leaves 'jdoe' unchanged.
                            strFilter = strFilter + "(samAccountName=" + EscapeSearchFilter(Name) + ")";
                        }
                        if (Description != null)
                        {
                            strFilter = strFilter + "(description=" + EscapeSearchFilter(Description) + ")";
                        }
                        if (Email != null)
                        {
                            strFilter = strFilter + "(mail=" + EscapeSearchFilter(Email) + ")";
                        }
                        if (Manager != null)
                        {
                            //Get the DN for the manager name;
                            string mgr = InternalTranslate.NameToDN(Manager, DomainHolder);
                            // A manager name must resolve to a distinguished name. If it cannot,
                            // the exception thrown below is caught by the outer handler, logged,
                            // and then rethrown or turned into a null result, depending on
                            // RaiseErrors.
                            if (mgr != null)
                            {
                                strFilter = strFilter + "(manager=" + EscapeSearchFilter(mgr) + ")";
                            }
                            else
                            {
                                throw (new Exception(string.Format("The distinguished name property for the manager '{0}' could not be found.", Manager)));
                            }
                        }
                        if (upn != null)
                        {
                            strFilter = strFilter + "(userPrincipalName=" + EscapeSearchFilter(upn) + ")";
                        }
                        if (DisplayName != null)
                        {
                            strFilter = strFilter + "(displayName=" + EscapeSearchFilter(DisplayName) + ")";
                        }

                        using (DirectorySearcher searcher = new DirectorySearcher(rootDirectoryEntry))
                        {
                            // size is parsed as an integer. Text that does not parse, or null,
                            // throws inside the try, is ignored, and leaves pageSize at -1, so no
                            // SizeLimit is taken from it.
                            int pageSize = -1;
                            try
                            {
                                pageSize = int.Parse(size);
                                if (pageSize != -1)
                                {
                                    searcher.SizeLimit = pageSize;
                                }
                            }
                            catch (Exception ex)
                            {

                            }

                            searcher.Filter = "(&" + strFilter + ")";

                            // The page size follows the parsed size only from 0 to 999; anything
                            // else, including -1, uses 1000. For example, size '50' gives
                            // SizeLimit 50 and PageSize 50, while size '5000' gives SizeLimit 5000
                            // and PageSize 1000. SearchLimit, when it is not -1, then overrides
                            // the SizeLimit taken from size.
                            if (pageSize > -1 & pageSize < 1000)
                                searcher.PageSize = pageSize;
                            else
                                searcher.PageSize = 1000;

                            // Set the search limit -- added in 4.0
                            try
                            {
                                // 0 is unlimited
                                if (SearchLimit != -1)
                                    searcher.SizeLimit = SearchLimit;
                            }
                            catch (Exception ex)
                            {

                            }

                            // When LoadSearchProperties is set, only these attributes are fetched,
                            // and they include every attribute read from the results below. When
                            // it is off, PropertiesToLoad stays empty and the searcher returns all
                            // attributes of each entry.
                            if (LoadSearchProperties)
                            {
                                searcher.PropertiesToLoad.Add("samAccountName");
                                searcher.PropertiesToLoad.Add("description");
                                searcher.PropertiesToLoad.Add("mail");
                                searcher.PropertiesToLoad.Add("manager");
                                searcher.PropertiesToLoad.Add("msRTCSIP-PrimaryUserAddress");
                                searcher.PropertiesToLoad.Add("objectSID");
                                searcher.PropertiesToLoad.Add("primaryGroupId");
                                searcher.PropertiesToLoad.Add("displayName");
                                searcher.PropertiesToLoad.Add("userPrincipalName");
                                // Added to retreive specific properties when loading
                                searcher.PropertiesToLoad.Add("mobile");
                                searcher.PropertiesToLoad.Add("wWWHomePage");
                                searcher.PropertiesToLoad.Add("telephoneNumber");
                                searcher.PropertiesToLoad.Add("facsimileTelephoneNumber");
                                searcher.PropertiesToLoad.Add("homePhone");
                                searcher.PropertiesToLoad.Add("ipPhone");
                                searcher.PropertiesToLoad.Add("streetAddress");
                                searcher.PropertiesToLoad.Add("l");
                                searcher.PropertiesToLoad.Add("c");
                                searcher.PropertiesToLoad.Add("st");
                                searcher.PropertiesToLoad.Add("title");
                                searcher.PropertiesToLoad.Add("department");
                                searcher.PropertiesToLoad.Add("company");
                                searcher.PropertiesToLoad.Add("directReports");
                                searcher.PropertiesToLoad.Add("physicalDeliveryOfficeName");
                                searcher.PropertiesToLoad.Add("distinguishedName");
                                searcher.PropertiesToLoad.Add("cn");
                                searcher.PropertiesToLoad.Add("userPrincipalName");
                            }
                            // The loop runs at most twice. Each pass either returns, or, on the
                            // one retryable error, continues once with count raised to 2.
                            while (true)
                            {
                                // Added to set a specific timeout
                                try
                                {
                                    // The timeout is set on every pass, so the retry gets the same
                                    // DirectorySearchTimeout as the first attempt.
                                    searcher.ClientTimeout = DirectorySearchTimeout;

                                    // The finally block also disposes this collection, which
                                    // covers an exception thrown partway through the loop before
                                    // the dispose below is reached.
                                    SearchResults = searcher.FindAll();
                                    if (SearchResults != null)
                                    {
                                        K2Users tmpUser = new K2Users();
                                        foreach (SearchResult emailAccount in SearchResults)
                                        {
                                            string email = GetProperty(emailAccount, "mail");

                                            string accountName = GetProperty(emailAccount, "samAccountName");
                                            string descr = GetProperty(emailAccount, "description");
                                            string manager = GetProperty(emailAccount, "manager");
                                            string sip = GetProperty(emailAccount, "msRTCSIP-PrimaryUserAddress");
                                            string primaryGroupId = GetProperty(emailAccount, "primaryGroupId");
                                            string displayName = GetProperty(emailAccount, "displayName");
                                            string cn = GetProperty(emailAccount, "cn");
                                            string principalName = GetProperty(emailAccount, "userPrincipalName");

                                            string primaryOU = GetOUFromLDAPPath(emailAccount.Path);
                                            // Manager distinguished names are turned back into
                                            // account names. If the translation throws, the user
                                            // is kept with an empty manager instead of failing the
                                            // search.
                                            if (!String.IsNullOrEmpty(manager))
                                            {
                                                try
                                                {
                                                    manager = InternalTranslate.DNToName(manager);
                                                }
                                                catch (Exception ex)
                                                {
                                                    manager = string.Empty;
                                                }
                                            }
                                            // The filter's objectSid=* clause means each result
                                            // carries a SID, so this cast reads its first value as
                                            // bytes.
                                            string sid = ConvertByteToStringSid((byte[])emailAccount.Properties["objectSID"][0]);

                                            string pg = "";
                                            dom = DSHelper.GetDomainNameFromLDAPAndDomainHolder(emailAccount.Path + "\\", DomainHolder);

                                            try
                                            {
                                                // Same primary group cache as in the group path. It
                                                // is declared outside the retry loop, so names
                                                // cached on a failed first attempt are reused on the
                                                // retry.
                                                if (!dctGroups.ContainsKey(Conversions.ToInteger(primaryGroupId)))
                                                {
                                                    pg = GetPrimaryGroupName(InternalTranslate.NameToDN(dom + accountName, DomainHolder), Conversions.ToInteger(primaryGroupId), DomainHolder);
                                                    dctGroups.Add(Conversions.ToInteger(primaryGroupId), pg);
                                                }
                                                else
                                                {
                                                    pg = dctGroups[Conversions.ToInteger(primaryGroupId)];
                                                }
                                            }
                                            catch (Exception ex)
                                            {

                                            }

                                            Dictionary<string, object> usrArgs = new Dictionary<string, object>();
                                            usrArgs.Add("Email", email);
                                            if (dom.Trim().Length > 0)
                                                usrArgs.Add("Name", dom + accountName);
                                            else
                                                usrArgs.Add("Name", accountName);
                                            usrArgs.Add("Description", descr);
                                            usrArgs.Add("Manager", manager);
                                            usrArgs.Add("ManagedUsers", null);
                                            usrArgs.Add("SipAccount", sip);
                                            usrArgs.Add("ObjectSID", sid);
                                            usrArgs.Add("PrimaryGroup", pg);
                                            usrArgs.Add("DisplayName", displayName);
                                            usrArgs.Add("PrimaryOU", primaryOU);
                                            usrArgs.Add("Domain", dom.Replace("\\", ""));

                                            // More properties
                                            usrArgs.Add("TelephoneNumber", GetProperty(emailAccount, "telephoneNumber"));
                                            usrArgs.Add("Mobile", GetProperty(emailAccount, "mobile"));
                                            usrArgs.Add("HomePage", GetProperty(emailAccount, "wWWHomePage"));
                                            usrArgs.Add("FaxNumber", GetProperty(emailAccount, "facsimileTelephoneNumber"));
                                            usrArgs.Add("HomePhone", GetProperty(emailAccount, "homePhone"));
                                            usrArgs.Add("IPPhone", GetProperty(emailAccount, "ipPhone"));
                                            usrArgs.Add("StreetAddress", GetProperty(emailAccount, "streetAddress"));
                                            usrArgs.Add("City", GetProperty(emailAccount, "l"));
                                            usrArgs.Add("Country", GetProperty(emailAccount, "c"));
                                            usrArgs.Add("State", GetProperty(emailAccount, "st"));
                                            usrArgs.Add("Title", GetProperty(emailAccount, "title"));
                                            usrArgs.Add("Department", GetProperty(emailAccount, "department"));
                                            usrArgs.Add("Company", GetProperty(emailAccount, "company"));
                                            usrArgs.Add("Office", GetProperty(emailAccount, "physicalDeliveryOfficeName"));
                                            usrArgs.Add("DistinguishedName", GetProperty(emailAccount, "distinguishedName"));
                                            usrArgs.Add("CommonName", GetProperty(emailAccount, "cn"));
                                            usrArgs.Add("UserPrincipalName", GetProperty(emailAccount, "userPrincipalName"));
                                            IDictionary<string, object> args = usrArgs;

                                            // Keyed by the qualified name, as in the group path,
                                            // so both search modes produce keys in the same form.
                                            if (dom.Trim().Length > 0)
                                            {
                                                tmpUser.Add(dom + accountName, new K2User(dom + accountName, email, descr, manager, sip, dom + accountName, DomainHolder, sid, pg, displayName, primaryOU, cn, principalName, args));
                                            }
                                            else
                                            {
                                                tmpUser.Add(accountName, new K2User(accountName, email, descr, manager, sip, accountName, DomainHolder, sid, pg, displayName, primaryOU, cn, principalName, args));
                                            }
                                            usrArgs = null;
                                            args = null;

                                            dom = "";
                                        }
                                        SearchResults.Dispose();
                                        res = null;

                                        rUsers = tmpUser;
                                    }
                                    else
                                    {
                                        rUsers = null;
                                    }

                                    // Returning from inside the loop still runs the outer finally
                                    // block, which releases the results and closes the root entry.
                                    return rUsers;
                                }
                                catch (Exception ex)
                                {
                                    // Only the first failure with this exact message is retried.
                                    // Any other error, or a second failure, is logged and then
                                    // rethrown or turned into null, depending on RaiseErrors.
                                    if (ex.Message == "QueryInterface for interface IDirectorySearch failed." & count == 1)
                                    {
                                        rUsers = null;
                                        count += 1;
                                        continue;
                                    }
                                    else
                                    {
                                        ErrorFile.LogErrorMessage("FindSecurityUsersWithDefault", ex);
                                        if (RaiseErrors)
                                        {
                                            throw;
                                        }
                                        else
                                        {
                                            rUsers = null;
                                        }
                                    }

                                    return rUsers;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Handles errors raised outside the search loop, such as a manager name with
                    // no distinguished name or a failure while reading group members. A first
                    // IDirectorySearch failure here is not retried; it only yields null.
                    if (ex.Message == "QueryInterface for interface IDirectorySearch failed." & count == 1)
                    {
                        rUsers = null;
                        count += 1;
                    }
                    else
                    {
                        ErrorFile.LogErrorMessage("FindSecurityUsersWithDefault", ex);
                        if (RaiseErrors)
                        {
                            throw;
                        }
                        else
                        {
                            rUsers = null;
                        }
                    }
                }
                finally
                {
                    // Runs on every exit, including the returns above, so the result collection is
                    // released even when the search or the member loop throws.
                    if (SearchResults != null)
                    {
                        SearchResults.Dispose();
                    }
                    SearchResults = null;
                    res = null;

                    // The root entry is closed here and disposed again when the enclosing using
                    // block ends.
                    if (rootDirectoryEntry != null)
                    {
                        rootDirectoryEntry.Close();
                        rootDirectoryEntry.Dispose();
                    }
                }

            }

            return rUsers;
        }

        /// <summary>
        /// Runs the query against the first DomainHolder entry, or against every entry when
        /// MultiDomain is set. In the multi-domain case, each domain's users are collected through
        /// AddDomainSpecificUsers and then rebuilt into one K2Users keyed by each user's Name.
        /// </summary>
        public SourceCode.K2UMI.IK2Users FindSecurityUsersWithQuery(string query, string[] requestedproperties)
        {

            SourceCode.K2UMI.IK2Users rUsers;

            // Search if not a multi domain search
            if (!this.MultiDomain)
            {
                // Search without specifying the OU
                rUsers = FindSecurityUsersWithQueryDefault(query, DomainHolder[0].Path, requestedproperties);
            }
            else
            {
                // Setup generic list of users
                List<IK2User> _List = new List<IK2User>();

                // For each domain connection
                foreach (Domain d in DomainHolder)
                {
                    // Filled anew for each domain and handed by reference to
                    // AddDomainSpecificUsers, which merges it into the shared list.
                    SourceCode.K2UMI.IK2Users tempUsers = null;
                    // Search each domain in the list
                    // Search without specifying OU
                    tempUsers = FindSecurityUsersWithQueryDefault(query, d.Path, requestedproperties);

                    // Prepend the domain name portion
                    AddDomainSpecificUsers(ref tempUsers, ref _List, -1);
                }

                // Return all the users by looping the generic list
                K2UserManager2.K2Users _Users = new K2UserManager2.K2Users();
                // Each listed user must be a K2UserManager2.K2User, because the foreach casts to
                // that type and throws InvalidCastException otherwise.
                foreach (K2UserManager2.K2User _User in _List)
                {
                    _Users.Add(_User.Name, _User);
                }
                rUsers = _Users;
            }

            return rUsers;
        }

        /// <summary>
        /// Search by a query for a set of properties
        /// </summary>
        /// <param name="query">Contextual Query Language query fragment.</param>
        /// <param name="requestedproperties">String array of active directory properties to load.</param>
        public SourceCode.K2UMI.IK2Users FindSecurityUsersWithQueryDefault(string query, string path, string[] requestedproperties)
        {
            // Stays null when LoadSearchProperties is off, and the searcher then loads all
            // attributes. When it is on, requestedproperties must not be null, because its Length
            // is read; an empty array falls back to the default list below.
            string[] _PropertiesToLoad = null;

            if (LoadSearchProperties)
            {
                // At 4.1 Add user specified properties
                _PropertiesToLoad = requestedproperties;

                // Default properties if none are specified
                if (_PropertiesToLoad.Length == 0)
                {
                    // if configured to load properties then load them with this search (1 hit instead of n)
                    _PropertiesToLoad = new string[] {
                        "sAMAccountName",
                        "description",
                        "mail",
                        "manager",
                        "msRTCSIP-PrimaryUserAddress",
                        "objectSID",
                        "primaryGroupId",
                        "displayName",
                        "userPrincipalName",
                        "mobile",
                        "wWWHomePage",
                        "telephoneNumber",
                        "facsimileTelephoneNumber",
                        "homePhone",
                        "ipPhone",
                        "streetAddress",
                        "l",
                        "c",
                        "st",
                        "title",
                        "department",
                        "company",
                        "directReports",
                        "physicalDeliveryOfficeName" ,
                        "distinguishedName",
                        "cn",
                        "userPrincipalName"};
                }
            }

            // The query is translated for the domain named by the path before anything else, so
            // the OU handling below works on the translated text.
            query = TranslateContextualQuery(query, DSHelper.GetDomainNameFromLDAP(path));

            K2Users rUsers = new K2Users();

            // Handles the OU search addition
            string OuFromQuery = GetOUFromQuery(query);
            if (!string.IsNullOrEmpty(OuFromQuery))
            {
                string[] OUKeyPairs = OuFromQuery.Split('=');
                if (OUKeyPairs.Length == 2)
                {
                    if (OUKeyPairs[1].Length > 0)
                    {
                        var uri = new SourceCode.Security.ADManager.LDAPPath(path);
                        path = path.Insert(path.IndexOf(uri.Protocol) + uri.Protocol.Length, OuFromQuery + ",");
                        // Drops the clause from the filter only where it appears exactly as '(' +
                        // clause + ')'. Other spellings stay in the query and are searched as
                        // written.
                        query = query.Replace("(" + OuFromQuery + ")", "");
                    }
                }
            }

            using (DirectoryEntry rootDirectoryEntry = GetDirectoryEntry(path))
            {
                // Searches the whole subtree under the root with the translated query as the
                // filter. Unlike FindSecurityUsersWithDefault, no page size or SearchLimit is
                // applied, only the client timeout.
                using (DirectorySearcher searcher = new DirectorySearcher(rootDirectoryEntry, query, _PropertiesToLoad, SearchScope.Subtree))
                {
                    searcher.ClientTimeout = DirectorySearchTimeout;

                    // The using block disposes the result collection once the loop ends or throws.
                    using (SearchResultCollection SearchResults = searcher.FindAll())
                    foreach (System.DirectoryServices.SearchResult emailAccount in SearchResults)
                    {
                        string email = GetProperty(emailAccount, "mail");

                        string accountName = GetProperty(emailAccount, "samAccountName");
                        string descr = GetProperty(emailAccount, "description");
                        string manager = GetProperty(emailAccount, "manager");
                        string sip = GetProperty(emailAccount, "msRTCSIP-PrimaryUserAddress");
                        string primaryGroupId = GetProperty(emailAccount, "primaryGroupId");
                        string displayName = GetProperty(emailAccount, "displayName");
                        string cn = GetProperty(emailAccount, "cn");
                        string upn = GetProperty(emailAccount, "userPrincipalName");

                        string primaryOU = GetOUFromLDAPPath(emailAccount.Path);

                        // Manager distinguished names become account names; a failed translation
                        // leaves the manager empty instead of ending the search.
                        if (!String.IsNullOrEmpty(manager))
                        {
                            try
                            {
                                manager = InternalTranslate.DNToName(manager);
                            }
                            catch (Exception ex)
                            {
                                manager = string.Empty;
                            }
                        }

                        // The query need not require a SID. A result without objectSID, or a
                        // requested property list that omits it, makes this cast throw, and the
                        // exception leaves the method because nothing here catches it.
                        string sid = ConvertByteToStringSid((byte[])emailAccount.Properties["objectSID"][0]);

                        string pg = "";
                        string dom = DSHelper.GetDomainNameFromLDAPAndDomainHolder(emailAccount.Path + "\\", DomainHolder);

                        // A fresh table is created for every result, so each user triggers its own
                        // GetPrimaryGroupName call. The table is keyed by the id text rather than
                        // by its integer value.
                        System.Collections.Hashtable dctGroups = new System.Collections.Hashtable();
                        // Conversion or lookup errors are ignored, leaving pg empty for that user.
                        try
                        {
                            if (!dctGroups.ContainsKey(primaryGroupId))
                            {
                                pg = GetPrimaryGroupName(InternalTranslate.NameToDN(dom + accountName, DomainHolder), Conversions.ToInteger(primaryGroupId), DomainHolder);
                                dctGroups.Add(primaryGroupId, pg);
                            }
                            else
                            {
                                pg = Conversions.ToString(dctGroups[primaryGroupId]);
                            }
                        }
                        catch (Exception ex)
                        {

                        }

                        Dictionary<string, object> usrArgs = new Dictionary<string, object>();
                        usrArgs.Add("Email", email);
                        // Name is qualified by the domain prefix when there is one, matching the
                        // key used for the collection below.
                        if (dom.Trim().Length > 0)
                            usrArgs.Add("Name", dom + accountName);
                        else
                            usrArgs.Add("Name", accountName);
                        usrArgs.Add("Description", descr);
                        usrArgs.Add("Manager", manager);
                        usrArgs.Add("ManagedUsers", null);
                        usrArgs.Add("SipAccount", sip);
                        usrArgs.Add("ObjectSID", sid);
                        usrArgs.Add("PrimaryGroup", pg);
                        usrArgs.Add("DisplayName", displayName);
                        usrArgs.Add("PrimaryOU", primaryOU);
                        usrArgs.Add("Domain", dom.Replace("\\", ""));

                        // More properties
                        usrArgs.Add("TelephoneNumber", GetProperty(emailAccount, "telephoneNumber"));
                        usrArgs.Add("Mobile", GetProperty(emailAccount, "mobile"));
                        usrArgs.Add("HomePage", GetProperty(emailAccount, "wWWHomePage"));
                        usrArgs.Add("FaxNumber", GetProperty(emailAccount, "facsimileTelephoneNumber"));
                        usrArgs.Add("HomePhone", GetProperty(emailAccount, "homePhone"));
                        usrArgs.Add("IPPhone", GetProperty(emailAccount, "ipPhone"));
                        usrArgs.Add("StreetAddress", GetProperty(emailAccount, "streetAddress"));
                        usrArgs.Add("City", GetProperty(emailAccount, "l"));
                        usrArgs.Add("Country", GetProperty(emailAccount, "c"));
                        usrArgs.Add("State", GetProperty(emailAccount, "st"));
                        usrArgs.Add("Title", GetProperty(emailAccount, "title"));
                        usrArgs.Add("Department", GetProperty(emailAccount, "department"));
                        usrArgs.Add("Company", GetProperty(emailAccount, "company"));
                        usrArgs.Add("Office", GetProperty(emailAccount, "physicalDeliveryOfficeName"));
                        usrArgs.Add("DistinguishedName", GetProperty(emailAccount, "distinguishedName"));
                        usrArgs.Add("CommonName", GetProperty(emailAccount, "cn"));
                        usrArgs.Add("UserPrincipalName", GetProperty(emailAccount, "userPrincipalName"));
                        IDictionary<string, object> args = usrArgs;

                        // The key is the same qualified name as the Name argument, so merged
                        // multi-domain results keep the prefixed form.
                        if (dom.Trim().Length > 0)
                        {
                            rUsers.Add(dom + accountName, new K2User(dom + accountName, email, descr, manager, sip, dom + accountName, DomainHolder, sid, pg, displayName, primaryOU, cn, upn, args));
                        }
                        else
                        {
                            rUsers.Add(accountName, new K2User(accountName, email, descr, manager, sip, accountName, DomainHolder, sid, pg, displayName, primaryOU, cn, upn, args));
                        }

                        usrArgs = null;
                        args = null;
                    }
                }
            }

            return rUsers;
        }

        /// <summary>
        /// Group counterpart of FindSecurityUsersWithQuery. It queries the first DomainHolder
        /// entry, or each entry when MultiDomain is set, collecting each domain's groups through
        /// AddDomainSpecificGroups into one list.
        /// </summary>
        public SourceCode.K2UMI.IK2Groups FindSecurityGroupsWithQuery(string query, string[] requestedproperties)
        {
            SourceCode.K2UMI.IK2Groups rGroups;

            // Search if not a multi domain search
            if (!MultiDomain)
            {
                // Search without specifying the OU
                rGroups = FindSecurityGroupsWithQueryDefault(query, DomainHolder[0].Path, requestedproperties);
            }
            else
            {
                // Setup generic list of users
                List<IK2Group> _List = new List<IK2Group>();

                // For each domain connection
                foreach (Domain d in DomainHolder)
                {
                    // Search each domain in the list

                    // Search without specifying the OU
                    IK2Groups tempGroups = null;
                    // The per-domain result is passed by reference to AddDomainSpecificGroups,
                    // which adds its groups to the shared list.
                    tempGroups = FindSecurityGroupsWithQueryDefault(query, d.Path, requestedproperties);

                    // Prepend the domain name portion
                    AddDomainSpecificGroups(ref tempGroups, ref _List);
                }

                // Return all the users by looping the generic list
                K2UserManager2.K2Groups _Groups = new K2UserManager2.K2Groups();
                // Groups are added to one K2Groups in list order, so each group's name is whatever
                // AddDomainSpecificGroups left on it.
                foreach (IK2Group _Group in _List)
                {
                    _Groups.Add(_Group);
                }
                rGroups = _Groups;
            }

            return rGroups;
        }

        public SourceCode.K2UMI.IK2Groups FindSecurityGroupsWithQueryDefault(string query, string path, string[] requestedproperties)
        {
            // Same property rules as the user query: null loads all attributes, and an empty array
            // with LoadSearchProperties set selects the six defaults. requestedproperties must not
            // be null when LoadSearchProperties is set.
            string[] _PropertiesToLoad = null;

            if (LoadSearchProperties)
            {
                // At 4.1 Add user specified properties
                _PropertiesToLoad = requestedproperties;

                // Default properties if none are specified
                if (_PropertiesToLoad.Length == 0)
                {
                    // if configured to load properties then load them with this search (1 hit instead of n)
                    _PropertiesToLoad = new string[] { "sAMAccountName", "description", "name", "displayName", "distinguishedName", "mail" };
                }
            }

            //Do default
            K2UserManager2.K2Groups rGroups = new K2UserManager2.K2Groups();

            // The query is translated for the domain named by the path before the searcher is
            // built.
            query = TranslateContextualQuery(query, DSHelper.GetDomainNameFromLDAP(path));

            using (DirectoryEntry rootDirectoryEntry = GetDirectoryEntry(path))
            {
                using (DirectorySearcher searcher = new DirectorySearcher(rootDirectoryEntry, query, _PropertiesToLoad, SearchScope.Subtree))
                {
                    searcher.ClientTimeout = DirectorySearchTimeout;

                    rGroups = new K2UserManager2.K2Groups();
                    using (SearchResultCollection SearchResults = searcher.FindAll())
                    foreach (System.DirectoryServices.SearchResult grp in SearchResults)
                    {
                        // Each group's name is the domain name of the search root followed by its
                        // account name. GetDomainName is called again for every result.
                        rGroups.Add(new K2Group(GetDomainName(rootDirectoryEntry, DomainHolder) + GetProperty(grp, "samAccountname"), GetProperty(grp, "description"), GetProperty(grp, "displayName"), GetProperty(grp, "mail")));
                    }
                }
            }

            return rGroups;
        }

        /// <summary>
        /// The groups of the user when one is given; else the groups under the domain path (or its
        /// organisational unit) whose account name, description and mail match the criteria that
        /// are not null, security groups only when OnlyUseSecurityGroups is set. Each name is
        /// prefixed with the domain name of the search root.
        /// </summary>
        private SourceCode.K2UMI.IK2Groups FindSecurityGroupsWithDefault(string User, string Name, string Description, string Email, string domainLDAP, string uOrgUnit)
        {
            // A given user short-circuits everything: the other criteria and the path are ignored,
            // and GetUserGroups supplies the result.
            if (!string.IsNullOrEmpty(User))
            {
                return GetUserGroups(User);
            }

            if (uOrgUnit != null)
            {
                domainLDAP = DSHelper.GetLDAPPathWithOU(uOrgUnit, REF_PREF, domainLDAP);
            }

            // The base filter depends on OnlyUseSecurityGroups, with each form carrying a
            // different groupType clause. Criteria are appended after it and the whole string is
            // wrapped in '(&' and ')', as in the user search.
            string strFilter = OnlyUseSecurityGroups ? "(&(objectcategory=group)(groupType:1.2.840.113556.1.4.803:=2147483648))" : "(&(objectCategory=group)(groupType:1.2.840.113556.1.4.804:=14))";
            // An empty Name adds nothing. Description and Email are checked only for null, so an
            // empty string still adds its clause.
            if (!string.IsNullOrEmpty(Name))
            {
                strFilter = strFilter + "(samAccountName=" + EscapeSearchFilter(Name) + ")";
            }
            if (Description != null)
            {
                strFilter = strFilter + "(description=" + EscapeSearchFilter(Description) + ")";
            }
            if (Email != null)
            {
                strFilter = strFilter + "(mail=" + EscapeSearchFilter(Email) + ")";
            }

            K2UserManager2.K2Groups rGroups = new K2UserManager2.K2Groups();
            using (DirectoryEntry rootDirectoryEntry = GetDirectoryEntry(domainLDAP))
            {
                // Only the four attributes used to build each K2Group are requested.
                using (DirectorySearcher searcher = new DirectorySearcher(rootDirectoryEntry, "(&" + strFilter + ")", new string[] { "sAMAccountName", "description", "displayName", "mail" }, SearchScope.Subtree))
                {
                    searcher.ClientTimeout = DirectorySearchTimeout;
                    // A page size of 1000 has the results fetched in pages. SearchLimit, unless it
                    // is -1, caps the total number returned.
                    searcher.PageSize = 1000;
                    if (SearchLimit != -1)
                        searcher.SizeLimit = SearchLimit;

                    // The domain prefix is computed once from the search root, so every group in
                    // this call shares it.
                    string domainName = GetDomainName(rootDirectoryEntry, DomainHolder);
                    using (SearchResultCollection groupResults = searcher.FindAll())
                    foreach (System.DirectoryServices.SearchResult grp in groupResults)
                    {
                        rGroups.Add(new K2Group(domainName + GetProperty(grp, "samAccountname"), GetProperty(grp, "description"), GetProperty(grp, "displayName"), GetProperty(grp, "mail")));
                    }
                }
            }

            // On the filter path this is an empty K2Groups, not null, when nothing matches.
            return rGroups;
        }
        #endregion
    }
}
