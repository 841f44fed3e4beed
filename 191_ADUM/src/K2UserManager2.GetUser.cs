/*
 * Resolves a user name to an Active Directory account and builds a K2User holding its qualified
 * name, mail, SID, OU, manager, direct reports and logical group names. CheckDomain first
 * normalises the name, which is then mapped to a DN and read back through a DirectorySearcher
 * rooted at that DN. One IP-address test decides throughout whether DN and name translation goes
 * through Secur32 against the LDAP server or through InternalTranslate. Groups come from the
 * primary group, the memberOf attribute and, when several domains are configured, from group
 * searches and foreign-security-principal lookups in each other domain. IgnoreUserGroups,
 * OnlyUseSecurityGroups, GetNestedGroups, IgnoreForeignPrincipals and RaiseErrors decide which
 * steps run and whether failures stop the call; unresolvable names yield null, and the instance
 * member LDAPPrefix is written as a side effect.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.DirectoryServices;
using System.Globalization;
using System.Security;
using System.Security.Principal;
using System.Text.RegularExpressions;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.K2UMI;
using SourceCode.Security.ADManager;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
namespace ADUM
{
    public partial class K2UserManager2 : IK2UserManager2, IK2UserManager3, IMembershipProvider
    {

        #region IK2UserManager2 Members

        // Returns a user with its list of logical group names
        public IK2User GetUser(string Name)
        {
            ErrorFile.LogDebugMessage("GetUser", string.Format(CultureInfo.InvariantCulture, ADUM.My.Resources.Resources.InitUserResolving, Name));

            // Outer guard: any exception that escapes the body is logged with the current Name and
            // rethrown, including exceptions the inner catch has already logged once.
            try
            {
                // Check if a domain needs to be added
                Name = CheckDomain(Name);

                string netBIOSName;
                // netBIOSName ends up without a trailing backslash and originalNetBiosDomainName
                // with one; both are set from the domain of the bound entry before anything reads
                // them.
                string originalNetBiosDomainName;
                // Filled step by step below and returned only when the whole lookup completes;
                // each early exit returns null instead.
                K2User thisUser = new K2User();


                Name.ToUpper(CultureInfo.InvariantCulture);
                // Do a Lookup of the user name
                // Find the user account in the domains that were specified
                string LDAP = "";
                string distinguishedName = string.Empty;  // holds the DN for the user
                LDAP = GetLDAPString(Name, DomainHolder);

                // A non-empty address selects the Secur32 translation path, which works against
                // the server named in LDAP; an empty one falls back to InternalTranslate. The same
                // test is repeated for the manager and memberOf translations further down, so one
                // call keeps to one path.
                string IPAddress = GetIPAddressFromLDAP(LDAP);
                //Uses Win32 API to lookup user in AD
                try
                {
                    if (!string.IsNullOrEmpty(IPAddress))
                    {
                        // RemoveDomainPrefix strips the domain part so Secur32 translates only the
                        // account name; this call passes newAdum.DomainHolder, while the fallback
                        // below passes this instance's DomainHolder.
                        distinguishedName = SourceCode.Security.ADManager.Secur32.TranslateNameToDN(LDAP, RemoveDomainPrefix(Name), newAdum.DomainHolder);
                    }
                    else
                    {
                        //Returns Blank if not Found in AD
                        distinguishedName = InternalTranslate.NameToDN(Name, DomainHolder);
                    }

                }
                catch (System.ComponentModel.Win32Exception Ex)
                {
                    // A Win32Exception with exactly this error code counts as an unresolvable
                    // name: it is logged at debug level and the method returns null. Any other
                    // Win32Exception is rethrown and reaches the outer catch.
                    if (Ex.ErrorCode == -2147467259)
                    {
                        ErrorFile.LogDebugMessage("GetUser", Ex.Message);
                        return null;

                    }
                    else { throw; }
                };

                ErrorFile.LogDebugMessage("GetUser", string.Format(CultureInfo.InvariantCulture, ADUM.My.Resources.Resources.NameTranslated, Name, distinguishedName));
                //Attempt to get user data
                LDAPPrefix = REF_PREF + IPAddress;

                // Holds the bare samAccountName, without a domain, for the ambiguous-name search
                // of foreign security principals later on.
                string NameToMatch = "";
                // Filled from the bound entry's GetOption call and passed unchanged to the
                // primary-group lookup.
                string ADUserSecurityGroup = string.Empty;

                // Inner guard: exceptions raised anywhere in the search and group collection are
                // logged here and rethrown, then logged a second time by the outer catch.
                try
                {
                    // An empty DN means neither translation found the account, so no directory
                    // search is attempted.
                    if (string.IsNullOrEmpty(distinguishedName))
                    {
                        return null;
                    }
                    else
                    {
                        // Binds to LDAPPrefix plus the DN. LDAPPrefix was set just above from
                        // REF_PREF and the address, so with an empty address the prefix is
                        // REF_PREF alone. The entry and the searcher are disposed when the blocks
                        // end, including on the early return inside them.
                        using (DirectoryEntry root = GetDirectoryEntry(LDAPPrefix + distinguishedName))
                        {
                            // The searcher is rooted at the user's own entry and the filter below
                            // also pins distinguishedName, so at most that one object can match.
                            using (DirectorySearcher groupSearch = new DirectorySearcher(root))
                            {
                                //Extracts the Domain from the LDAP Path 
                                netBIOSName = GetDomainName(root, DomainHolder);
                                // Normalises the domain into two forms. Example: CORP\ gives
                                // netBIOSName CORP and originalNetBiosDomainName CORP\, while CORP
                                // gives the same pair because the backslash is appended.
                                if (netBIOSName.EndsWith(@"\", StringComparison.OrdinalIgnoreCase))
                                {
                                    originalNetBiosDomainName = netBIOSName;
                                    netBIOSName = netBIOSName.Remove(netBIOSName.Length - 1, 1);
                                }
                                else
                                {
                                    originalNetBiosDomainName = netBIOSName + "\\";

                                }

                                // GetOption is invoked on the underlying directory object with
                                // argument 0 and the result converted to a string; it only feeds
                                // GetPrimaryGroupNameWithServer. The filter that follows keeps
                                // person user objects that have a SID, excludes those whose
                                // samAccountType or userAccountControl match the given
                                // extensible-match terms, and requires the escaped DN.
                                ADUserSecurityGroup = Conversions.ToString(root.Invoke("GetOption", 0));
                                //Creates Filter to identify user
                                groupSearch.Filter = @"(&(&(objectClass=user)(objectCategory=person)(objectSid=*)" + @"(!samAccountType:1.2.840.113556.1.4.804:=3)" + 
                                    @"(!userAccountControl:1.2.840.113556.1.4.804:=2))(distinguishedName=" + EscapeSearchFilter(distinguishedName) + "))";
                                //Specifies the properties in which to return

                                groupSearch.PropertiesToLoad.Add("description");
                                groupSearch.PropertiesToLoad.Add("mail");

                                // manager, directreports, memberOf and primaryGroupID drive the
                                // manager and group resolution below; objectSid supplies the raw
                                // SID bytes for the primary-group lookup and for the cross-domain
                                // filters.
                                groupSearch.PropertiesToLoad.Add("manager");
                                groupSearch.PropertiesToLoad.Add("directreports");
                                groupSearch.PropertiesToLoad.Add("samAccountName");
                                groupSearch.PropertiesToLoad.Add("memberOf");
                                groupSearch.PropertiesToLoad.Add("primaryGroupID");
                                groupSearch.PropertiesToLoad.Add("msRTCSIP-PrimaryUserAddress");
                                groupSearch.PropertiesToLoad.Add("objectSid");
                                groupSearch.PropertiesToLoad.Add("displayName");
                                groupSearch.PropertiesToLoad.Add("cn");
                                groupSearch.PropertiesToLoad.Add("userPrincipalName");
                                // Limits how long the client waits for this search before giving
                                // up.
                                groupSearch.ClientTimeout = DirectorySearchTimeout;
                                // Execute Search.  only 1 result should be found
                                SearchResult results = groupSearch.FindOne();
                                byte[] raw;
                                string SIDString = null;
                                // A null result leads to the else branch near the end, which logs
                                // and returns null.
                                if (results != null)
                                {
                                    ErrorFile.LogDebugMessage("GetUser", string.Format(CultureInfo.InvariantCulture, ADUM.My.Resources.Resources.UserFound, Interaction.IIf(GetProperty(results,"samAccountName").Contains(originalNetBiosDomainName), GetProperty(results,"samAccountName"),netBIOSName + @"\" + GetProperty(results,"samAccountName"))));
                                    thisUser.Name = Conversions.ToString(Interaction.IIf(GetProperty(results,"samAccountName").Contains(originalNetBiosDomainName), GetProperty(results,"samAccountName"), netBIOSName + @"\" + GetProperty(results,"samAccountName")));
                                    thisUser.Description = GetProperty(results, "description");
                                    thisUser.Email = GetProperty(results, "mail");
                                    thisUser.SipAccount = GetProperty(results, "msRTCSIP-PrimaryUserAddress");
                                    // The SID bytes are kept in raw for the primary-group lookup
                                    // and converted to string form for ObjectSID; SIDString reuses
                                    // that string in the cross-domain member filter.
                                    raw = (byte[])results.Properties["objectSID"][0];
                                    thisUser.ObjectSID = ConvertByteToStringSid(raw);
                                    SIDString = thisUser.ObjectSID;
                                    thisUser.OU = GetOUFromLDAPPath(results.Path);
                                    // Extra attributes go into the Properties bag under fixed keys
                                    // rather than into typed members.
                                    thisUser.Properties["DisplayName"] = GetProperty(results, "displayName"); ;
                                    thisUser.Properties["CommonName"] = GetProperty(results, "cn");
                                    thisUser.Properties["UserPrincipalName"] = GetProperty(results, "userPrincipalName");

                                    NameToMatch = GetProperty(results, "samAccountName");
                                    string manager = GetProperty(results, "manager");
                                    // manager holds a DN; only a non-empty value is translated,
                                    // otherwise Manager stays empty.
                                    if (manager.Length > 0)
                                    {
                                        if (!string.IsNullOrEmpty(IPAddress))
                                        {
                                            // On the Secur32 path the returned account name is
                                            // prefixed with netBIOSName, giving DOMAIN\account.
                                            manager = string.Format(CultureInfo.InvariantCulture, "{0}\\{1}", netBIOSName, SourceCode.Security.ADManager.Secur32.TranslateDNToName(LDAP, manager, newAdum.DomainHolder));
                                        }
                                        else
                                        {
                                            try
                                            {
                                                // On the fallback path the DN is translated as is,
                                                // with no prefix added here; any failure leaves
                                                // Manager empty and is not logged.
                                                manager = InternalTranslate.DNToName(manager);
                                            }
                                            catch (Exception Ex)
                                            {
                                                manager = string.Empty;
                                            }
                                        }
                                    }
                                    thisUser.Manager = manager;

                                    // primaryGroupID is parsed with invariant culture; a value
                                    // that isn't an integer throws FormatException, which the
                                    // inner catch logs and rethrows.
                                    int PrimaryGroupID = int.Parse(GetProperty(results,"primaryGroupID"), CultureInfo.InvariantCulture);
                                    // Direct reports are read only when the attribute is present;
                                    // the managed-user list is created on first need, so a list
                                    // that already exists keeps its entries.
                                    if (results.Properties.Contains("directreports"))
                                    {
                                        ResultPropertyValueCollection Mangedusers = results.Properties["directreports"];
                                        if (thisUser.mManagedUsers == null) thisUser.mManagedUsers = new System.Collections.ArrayList();
                                        foreach (object Managedusr in Mangedusers)
                                        {
                                            string Managedusr2 = Conversions.ToString(Managedusr);
                                            try
                                            {
                                                // Unlike manager and memberOf, each direct report is
                                                // translated through Secur32 against LDAP whatever
                                                // the IP address, and then prefixed with
                                                // netBIOSName.
                                                Managedusr2 = string.Format(CultureInfo.InvariantCulture, "{0}\\{1}", netBIOSName, SourceCode.Security.ADManager.Secur32.TranslateDNToName(LDAP, Managedusr2, newAdum.DomainHolder));
                                                if (string.IsNullOrEmpty(Managedusr2))
                                                    ErrorFile.LogErrorMessage("GetUser:DirectReports", SourceCode.Security.ADManager.ErrorFileException.AddInfo(new Exception("Could not Resolve the directreports with LDAP:" + LDAP + "  distinguishedName:" + Managedusr2), "GetUser(" + Name + ")"));
                                                else
                                                    thisUser.mManagedUsers.Add(Managedusr2);
                                            }
                                            catch (Exception Ex)
                                            {
                                                // A failing report is logged and skipped so the
                                                // remaining reports are still processed, unless
                                                // RaiseErrors is set, in which case the exception
                                                // leaves through the inner and outer catches.
                                                ErrorFile.LogErrorMessage("GetUser:DirectReports", SourceCode.Security.ADManager.ErrorFileException.AddInfo(Ex, "GetUser(" + Name + ")with  LDAP:" + LDAP + "  distinguishedName:" + Managedusr2));
                                                if (RaiseErrors)
                                                    throw;
                                            };
                                        }
                                        
                                    }
                                    // Full group resolution runs only when groups aren't ignored
                                    // and security-group-only mode is off; the security-group-only
                                    // case is handled by the else-if after this block.
                                    if (!IgnoreUserGroups && !(OnlyUseSecurityGroups))
                                    {
                                        string GroupName = "";
                                        try
                                        {
                                            // The primary group isn't listed in memberOf, so it is
                                            // resolved separately from the domain name, the raw
                                            // SID bytes, PrimaryGroupID and the GetOption value.
                                            GroupName = GetPrimaryGroupNameWithServer(netBIOSName, raw, PrimaryGroupID, ADUserSecurityGroup,DomainHolder);

                                            // GroupName is stored on the user even when blank;
                                            // only a non-blank name is also added to mGroups.
                                            thisUser.GroupName = GroupName;
                                            if ((GroupName != null) && (GroupName.Trim().Length > 0))
                                            { // Put the Group logical name in the List
                                                // IndexOf returning -1 means the name isn't in the
                                                // list yet, which keeps mGroups free of duplicates.
                                                if (thisUser.mGroups.IndexOf(GroupName) <= -1)
                                                {
                                                    ErrorFile.LogDebugMessage("GetUser", string.Format(CultureInfo.InvariantCulture, ADUM.My.Resources.Resources.AddGroupToUser, GroupName));
                                                    thisUser.mGroups.Add(GroupName);
                                                }
                                            }
                                            else
                                            { ErrorFile.LogErrorMessage("GetUser:GetPrimaryGroup", SourceCode.Security.ADManager.ErrorFileException.AddInfo(new ADUM.LoggerException("Could not Resolve the Primary Group for this user"), "GetUser(" + Name + ")")); 
                                            }
                                        }
                                        catch (Exception Ex)
                                        {
                                            ErrorFile.LogErrorMessage("GetUser:GetPrimaryGroup", SourceCode.Security.ADManager.ErrorFileException.AddInfo(Ex, "GetUser(" + Name + ")"));
                                            // A primary-group failure is logged and the remaining
                                            // group steps still run, unless RaiseErrors is set.
                                            if (RaiseErrors)
                                                throw;

                                        }
                                        //Add the Memberof the user to the groups lists
                                        if ((results.Properties.Contains("memberOf")))

                                        {

                                            ErrorFile.LogDebugMessage("GetUser", string.Format(CultureInfo.InvariantCulture, ADUM.My.Resources.Resources.HasMemberOf, Interaction.IIf(GetProperty(results,"samAccountName").Contains(originalNetBiosDomainName), GetProperty(results,"samAccountName"), netBIOSName + @"\" + GetProperty(results,"samAccountName"))));
                                            // Each memberOf value is a group DN, translated to a
                                            // name with the same IP-address choice used for the
                                            // user lookup.
                                            ResultPropertyValueCollection GroupProp = results.Properties["memberOf"];
                                            foreach (object o in GroupProp)
                                            {
                                                GroupName = Conversions.ToString(o);
                                                try
                                                {
                                                   if (!(string.IsNullOrEmpty(IPAddress)))
                                                    {
                                                        GroupName = string.Format(CultureInfo.InvariantCulture, "{0}\\{1}", netBIOSName, SourceCode.Security.ADManager.Secur32.TranslateDNToName(LDAP, GroupName, newAdum.DomainHolder));
                                                    }
                                                    else {
                                                        GroupName = InternalTranslate.DNToName(GroupName);
                                                    }


                                                    // A blank translation is skipped. With
                                                    // GetNestedGroups on, adding is left to
                                                    // ResolveNestedGroups, which receives mGroups by
                                                    // reference; otherwise the name is added once.
                                                    if (GroupName.Trim().Length > 0)
                                                    {
                                                        if (GetNestedGroups == true)
                                                        { //find out if the group is a member of others.
                                                            ErrorFile.LogDebugMessage("GetUser", string.Format(CultureInfo.InvariantCulture, ADUM.My.Resources.Resources.ResolveNestedGroups, GroupName));
                                                            newAdum.ResolveNestedGroups(GroupName, ref thisUser.mGroups);
                                                        }
                                                        else if (thisUser.mGroups.IndexOf(GroupName) <= -1)
                                                        {
                                                            thisUser.mGroups.Add(GroupName);
                                                        }
                                                    }
                                                }
                                                catch (System.ComponentModel.Win32Exception Ex)
                                                {
                                                    // This error code on one group is only logged at
                                                    // debug level and the loop moves on to the next
                                                    // group. Any other Win32Exception is rethrown; the
                                                    // sibling catch below doesn't handle it, so it goes
                                                    // straight to the inner catch of the method.
                                                    if (Ex.ErrorCode == -2147467259)
                                                    {
                                                        ErrorFile.LogDebugMessage("GetUser:MemberOf Win32Exception (2147467259)", Ex.Message);

                                                    }
                                                    else { throw; };

                                                }
                                                
                                                catch (Exception Ex)
                                                {
                                                    // Any other failure on one group is logged and that
                                                    // group skipped, unless RaiseErrors is set.
                                                    ErrorFile.LogErrorMessage("GetUser:MemberOf", SourceCode.Security.ADManager.ErrorFileException.AddInfo(Ex, "MemberOf Resolve(" + GroupName + ")"));
                                                    if (RaiseErrors)
                                                        throw;

                                                }
                                            }
                                        }
                                        else
                                        {
                                            ErrorFile.LogDebugMessage("GetUser", string.Format(CultureInfo.InvariantCulture, ADUM.My.Resources.Resources.NoMemberOf, Interaction.IIf(GetProperty(results,"samAccountName").Contains(originalNetBiosDomainName), GetProperty(results,"samAccountName"), netBIOSName + @"\" + GetProperty(results,"samAccountName"))));
                                        }


                                        #region Cross Domain membership


                                        // Cross-domain lookups run only when more than one domain
                                        // is configured; with a single domain the groups collected
                                        // so far are final.
                                        if (DomainHolder.Count > 1)
                                        {


                                            foreach (Domain d in DomainHolder)
                                            {
                                                // Skips null entries and the user's own domain,
                                                // found by comparing the DC components of the domain
                                                // path and of the user's DN. Both sides are
                                                // uppercased, so the binary CompareString acts as a
                                                // case-insensitive match.
                                                if ((!((d == null))) && !(Operators.CompareString(GetDCName(d.Path).ToUpperInvariant(), GetDCName(distinguishedName.ToUpperInvariant()).ToUpperInvariant(), false) == 0))
                                                {
                                                    string x = "";
                                                    string sFilter = "";
                                                    // Shared by both searches of this domain; it is
                                                    // disposed and reset between them, since a
                                                    // SearchResultCollection must be disposed to release
                                                    // its resources.
                                                    SearchResultCollection allResults = null;
                                                    try
                                                    {


                                                        // Binds to the other domain with that domain's own
                                                        // credentials, using secure authentication and
                                                        // allowing a read-only server.
                                                        using (DirectoryEntry entry = new DirectoryEntry(d.Path, d.UserName, d.Password, AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer))
                                                        {


                                                            using (DirectorySearcher search = new DirectorySearcher(entry))
                                                            {
                                                                // Finds groups in this domain that hold the user
                                                                // directly by DN, or through a foreign security
                                                                // principal entry named by the user's SID under the
                                                                // LDAP base.
                                                                search.Filter = @"(&(objectCategory=Group)(|(member=" + EscapeSearchFilter(distinguishedName) + ")(member=CN=" + SIDString + ",CN=ForeignSecurityPrincipals," + LDAP + ")))";
                                                                search.CacheResults = false;
                                                                // Only the DN of each group is needed, since names
                                                                // are produced by translating it.
                                                                search.PropertiesToLoad.Add("distinguishedname");
                                                                search.SearchScope = SearchScope.Subtree;

                                                                try
                                                                {
                                                                    // Execute Search
                                                                    search.ClientTimeout = DirectorySearchTimeout;
                                                                    // A failed search becomes a null collection, so this
                                                                    // domain contributes no direct groups; the error is
                                                                    // recorded only when the user's DN itself lies under
                                                                    // ForeignSecurityPrincipals.
                                                                    allResults = search.FindAll();
                                                                }
                                                                catch (Exception Ex)
                                                                {
                                                                    if (!(allResults == null))
                                                                        allResults.Dispose();
                                                                    if (distinguishedName.Contains("CN=ForeignSecurityPrincipals"))
                                                                    { ErrorFile.Add("GetUser:MemberOf in Cross Domain ", SourceCode.Security.ADManager.ErrorFileException.AddInfo(Ex, "ForeignSecurityPrincipals Resolve(" + GroupName + ")")); }

                                                                    allResults = null;

                                                                }
                                                            }

                                                        }

                                                        // The collection is enumerated after the searcher
                                                        // and entry are disposed; each hit's DN is
                                                        // translated through InternalTranslate regardless of
                                                        // the IP address.
                                                        if (!(allResults == null))
                                                        {

                                                            foreach (SearchResult foundResult in allResults)
                                                            {
                                                                // results is reused for each group hit, so from here
                                                                // on it no longer refers to the user's own entry; it
                                                                // is reset before the foreign-principal search
                                                                // below.
                                                                results = foundResult;
                                                                x = InternalTranslate.DNToName(Conversions.ToString(results.Properties["distinguishedname"][0]));
                                                                // Same blank-skip, nesting and duplicate rules as
                                                                // for memberOf above.
                                                                if (x.Trim().Length > 0)
                                                                {
                                                                    if ((GetNestedGroups))
                                                                    {
                                                                        newAdum.ResolveNestedGroups(x, ref thisUser.mGroups);
                                                                    }
                                                                    else if (thisUser.mGroups.IndexOf(x) <= -1)
                                                                    {
                                                                        thisUser.mGroups.Add(x);
                                                                    }

                                                                }

                                                            }
                                                        }



                                                    }
                                                    catch (DirectoryServicesCOMException Ex)
                                                    {
                                                        // Of DirectoryServicesCOMExceptions, only those
                                                        // whose message mentions a timeout period are
                                                        // recorded; in every case processing goes on to the
                                                        // foreign-principal step.
                                                        if ((Ex.Message.Contains("timeout period")))
                                                        {
                                                            ErrorFile.Add("GetUser:MemberOf in Cross Domain", SourceCode.Security.ADManager.ErrorFileException.AddInfo(Ex, "MemberOf Resolve(" + GroupName + ")"));
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Other exceptions are recorded whatever their
                                                        // message, and processing continues with the
                                                        // foreign-principal step.
                                                        if ((ex.Message.Contains("timeout period")))
                                                        {
                                                            ErrorFile.Add("GetUser:MemberOf in Cross Domain", SourceCode.Security.ADManager.ErrorFileException.AddInfo(ex, "MemberOf Resolve(" + GroupName + ")"));
                                                        }
                                                        else
                                                        {
                                                            ErrorFile.Add("GetUser:MemberOf in Cross Domain", SourceCode.Security.ADManager.ErrorFileException.AddInfo(ex, "MemberOf Resolve(" + GroupName + ")"));
                                                        }
                                                        

                                                    }
                                                    finally
                                                    {
                                                        // Releases the collection whether the search
                                                        // succeeded or failed.
                                                        if (!(allResults == null))
                                                            allResults.Dispose();
                                                        allResults = null;
                                                    }

                                                    // Unless disabled, looks for the user in this
                                                    // domain's ForeignSecurityPrincipals container and
                                                    // collects the groups that entry belongs to.
                                                    if (!IgnoreForeignPrincipals)
                                                    {
                                                        try
                                                        {
                                                            // Clears state left by the group search so a stale
                                                            // hit can't be mistaken for the foreign principal.
                                                            allResults = null;
                                                            results = null;
                                                            x = "";

                                                            int Retrycount = 0;
                                                            // Retry loop: a timeout that DoRetry accepts
                                                            // increments Retrycount and repeats the pass via
                                                            // continue; otherwise the break at the end leaves
                                                            // after one pass. DoRetry decides from the count
                                                            // when to stop.
                                                            while (true)
                                                            {

                                                                // The container path is rebuilt on each pass;
                                                                // ProtocolTransition.GetPath can rewrite it using
                                                                // the configured domains converted by
                                                                // Translate.ConvertDomains.
                                                                string SPath = "LDAP://CN=ForeignSecurityPrincipals," + GetDCName(d.Path);
                                                                ProtocolTransition swapserver = new ProtocolTransition();
                                                                SPath = swapserver.GetPath(SPath, DomainHolder.ConvertAll(Translate.ConvertDomains));

                                                                using (DirectoryEntry entry = new DirectoryEntry(SPath, d.UserName, d.Password, AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer))
                                                                {
                                                                    using (DirectorySearcher search = new DirectorySearcher(entry))
                                                                    {
                                                                        // Matches the foreign principal either by ambiguous
                                                                        // name resolution on the bare samAccountName or by
                                                                        // the user's SID string.
                                                                        sFilter = @"(|(anr=" + EscapeSearchFilter(NameToMatch) + ")(objectSID=" + thisUser.ObjectSID + "))";
                                                                        search.Filter = sFilter;
                                                                        search.CacheResults = false;
                                                                        search.PropertiesToLoad.Add("objectSID");
                                                                        search.PropertiesToLoad.Add("objectClass");
                                                                        // memberOf on the foreign principal lists its
                                                                        // groups; distinguishedName is needed for the
                                                                        // fallback member search when memberOf is absent.
                                                                        search.PropertiesToLoad.Add("memberOf");
                                                                        search.PropertiesToLoad.Add("distinguishedName");
                                                                        search.PropertiesToLoad.Add("displayName");
                                                                        search.SearchScope = SearchScope.Subtree;

                                                                        try
                                                                        {
                                                                            // Execute Search
                                                                            search.ClientTimeout = DirectorySearchTimeout;
                                                                            // Timing the search detects a client timeout that
                                                                            // ends with no result instead of an exception.
                                                                            // Example: with a 30-second timeout, a null result
                                                                            // after 31 elapsed seconds calls DoRetry with count
                                                                            // 0, and if it agrees the pass repeats with
                                                                            // Retrycount 1.
                                                                            long start = DateTime.Now.Ticks;
                                                                            results = search.FindOne();
                                                                            int elapsedsecond = default(int);
                                                                            elapsedsecond = (int)new System.TimeSpan(DateTime.Now.Ticks - start).TotalSeconds;
                                                                            if (results == null & elapsedsecond > DirectorySearchTimeout.Seconds && newAdum.DoRetry(Retrycount, "GetUser:", distinguishedName, entry.Path))
                                                                            { Retrycount += 1;
                                                                                continue; }

                                                                        }
                                                                        catch (Exception Ex)
                                                                        {
                                                                            // A timeout exception retries if DoRetry agrees;
                                                                            // when it declines, the search is treated as empty.
                                                                            // Other failures are logged and, with RaiseErrors,
                                                                            // rethrown to the catch of this foreign-principal
                                                                            // block.
                                                                            if ((Ex.Message.Contains("timeout period")))
                                                                            {
                                                                                if (newAdum.DoRetry(Retrycount, "GetUser:", distinguishedName, entry.Path,Ex))
                                                                                { Retrycount += 1;
                                                                                    continue; }
                                                                            }
                                                                            else
                                                                            {
                                                                                ErrorFile.LogErrorMessage("GetUser:", SourceCode.Security.ADManager.ErrorFileException.AddInfo(Ex, "ForeignSecurityPrincipals Resolve(" + NameToMatch + ")"));
                                                                                if (RaiseErrors)
                                                                                    throw;
                                                                            }
                                                                            // Any failure that doesn't retry or rethrow leaves
                                                                            // results null, so the membership steps below are
                                                                            // skipped.
                                                                            results = null;

                                                                        }
                                                                    }

                                                                    if (!(results == null))
                                                                    {

                                                                        // Group DNs listed on the foreign principal itself
                                                                        // are translated and added under the usual
                                                                        // blank-skip, nesting and duplicate rules.
                                                                        ResultPropertyValueCollection GroupProp = results.Properties["memberOf"];
                                                                        if ((GroupProp != null))
                                                                        {
                                                                            foreach (object o in GroupProp)
                                                                            {
                                                                                x = Conversions.ToString(o);
                                                                                x = InternalTranslate.DNToName(x);
                                                                                if (x.Trim().Length > 0)
                                                                                {
                                                                                    if ((GetNestedGroups))
                                                                                    {
                                                                                        newAdum.ResolveNestedGroups(x, ref thisUser.mGroups);
                                                                                    }
                                                                                    else if (thisUser.mGroups.IndexOf(x) <= -1)
                                                                                    {
                                                                                        thisUser.mGroups.Add(x);
                                                                                    }

                                                                                }

                                                                            }
                                                                        }
                                                                        else // GroupProp is Nothing
                                                                        {


                                                                            // When memberOf gives no collection, groups are
                                                                            // found instead by searching this domain for groups
                                                                            // whose member is the foreign principal's DN.
                                                                            try
                                                                            {

                                                                                // Reset so the finally block disposes only a
                                                                                // collection created by this search.
                                                                                allResults = null;


                                                                                using (DirectoryEntry groupEntry = new DirectoryEntry(d.Path, d.UserName, d.Password, AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer))
                                                                                {


                                                                                    using (DirectorySearcher search = new DirectorySearcher(groupEntry))
                                                                                    {
                                                                                        // The foreign principal's DN is read from the
                                                                                        // current results, before the loop below overwrites
                                                                                        // that variable with each group hit.
                                                                                        search.Filter = @"(&(objectClass=Group)(objectCategory=Group)(member=" + EscapeSearchFilter(results.Properties["distinguishedName"][0].ToString()) + "))";
                                                                                        search.CacheResults = false;
                                                                                        search.PropertiesToLoad.Add("distinguishedname");
                                                                                        search.SearchScope = SearchScope.Subtree;

                                                                                        try
                                                                                        {
                                                                                            // Execute Search
                                                                                            search.ClientTimeout = DirectorySearchTimeout;
                                                                                            // A failing search leaves a null collection and adds
                                                                                            // no groups, without logging.
                                                                                            allResults = search.FindAll();
                                                                                        }
                                                                                        catch (Exception Ex)
                                                                                        {
                                                                                            if (!(allResults == null))
                                                                                                allResults.Dispose();
                                                                                            allResults = null;
                                                                                        }
                                                                                    }

                                                                                }

                                                                                if (!(allResults == null))
                                                                                {

                                                                                    foreach (SearchResult foundResult in allResults)
                                                                                    {
                                                                                        results = foundResult;

                                                                                        x = InternalTranslate.DNToName(Conversions.ToString(results.Properties["distinguishedname"][0]));

                                                                                        if (x.Trim().Length > 0)
                                                                                        {
                                                                                            if ((GetNestedGroups))
                                                                                            {
                                                                                                newAdum.ResolveNestedGroups(x, ref thisUser.mGroups);
                                                                                            }
                                                                                            else if (thisUser.mGroups.IndexOf(x) <= -1)
                                                                                            {
                                                                                                thisUser.mGroups.Add(x);
                                                                                            }

                                                                                        }

                                                                                    }
                                                                                }
                                                                            }
                                                                            catch (Exception Ex)
                                                                            {
                                                                                // Translation or membership failures here are logged
                                                                                // under the cross-domain label and rethrown only
                                                                                // when RaiseErrors is set.
                                                                                ErrorFile.LogErrorMessage("GetUser:MemberOf in Cross Domain", SourceCode.Security.ADManager.ErrorFileException.AddInfo(Ex, "MemberOf Resolve(" + GroupName + ")"));
                                                                                if (RaiseErrors)
                                                                                    throw;
                                                                            }
                                                                            finally
                                                                            {
                                                                                // Disposes this second collection whatever the
                                                                                // outcome.
                                                                                if (!(allResults == null))
                                                                                    allResults.Dispose();
                                                                                allResults = null;
                                                                            }

                                                                        }
                                                                    }

                                                                }
                                                                // Reached after every pass that didn't continue,
                                                                // including failures that weren't retried, so the
                                                                // loop runs again only after an accepted retry.
                                                                break;
                                                            }
                                                        }
                                                        catch (Exception Ex)
                                                        {
                                                            // Any error in the foreign-principal step, including
                                                            // one rethrown inside it, is logged and swallowed
                                                            // unless RaiseErrors is set, so the next domain is
                                                            // still processed.
                                                            ErrorFile.LogErrorMessage("GetUser:MemberOf in Cross Forest", SourceCode.Security.ADManager.ErrorFileException.AddInfo(Ex, "MemberOf Resolve(" + GroupName + ")"));
                                                            if (RaiseErrors)
                                                                throw;

                                                        }
                                                    }
                                                }

                                            }

                                        }
                                        #endregion
                                    }
                                    else if (!(IgnoreUserGroups) && (OnlyUseSecurityGroups))
                                        thisUser.mGroups.Add(newAdum.ResolveSecurityGroups(thisUser.Name, thisUser.mGroups));

                                }
                                else
                                {
                                    // The DN resolved but the filtered search found no matching
                                    // user, so the caller gets null.
                                    ErrorFile.LogDebugMessage("GetUser", ADUM.My.Resources.Resources.DSNoResults);
                                    return null;
                                }
                            }
                        }

                    }
                }
                catch (Exception Ex)
                {
                    // Logs with the normalised Name and rethrows; the outer catch then logs the
                    // same exception again.
                    ErrorFile.LogErrorMessage("GetUser", SourceCode.Security.ADManager.ErrorFileException.AddInfo(Ex, "GetUser(" + Name + ")"));
                    throw;
                }



                // Reached only after a successful search; thisUser carries every attribute and
                // group collected above.
                ErrorFile.LogDebugMessage("GetUser", ADUM.My.Resources.Resources.GroupFromMemCache);
                return thisUser;

            }
            catch (Exception Ex)
            {
                // Rethrows with throw; so the caller receives the original exception and stack
                // trace.
                ErrorFile.LogErrorMessage("GetUser", SourceCode.Security.ADManager.ErrorFileException.AddInfo(Ex, "GetUser(" + Name + ")"));
                throw;
            }

        }

        #endregion
    }
}
