/*
 * Reads Active Directory users and their group memberships and turns them into K2 user, group and
 * identity objects. GetUserGroups translates a name to a distinguished name, finds the enabled
 * person object, and builds a K2Group for each DN in its memberOf. GetContainers and GetMembers
 * walk a list of identity references and hand each one to FindSecurityGroups, FindSecurityUsers or
 * newAdum. GetOU loads one user's profile and gathers group names from the primary group, memberOf
 * and, when several domains are configured, from group searches and foreign security principals in
 * the other domains. The methods share instance state such as DomainHolder, InternalTranslate,
 * newAdum, DirectorySearchTimeout and the LDAPPrefix field.
 */
#define TRACE
using System;
using System.Collections;
using System.Collections.Generic;
using SourceCode.K2UMI;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Security.ADManager;
using Microsoft.VisualBasic;

namespace ADUM
{
    /// <summary>
    /// The ADUM Manager Object, it houses the logic to the directory
    /// services query and the conversion of the data to Metadata.
    /// </summary>
    public partial class K2UserManager2 : IK2UserManager2, IK2UserManager3, IMembershipProvider
    {

        #region ADUM 2.2 functionality

        #region IK2UserManager Members

        /// <summary>
        /// Gets the groups that the user is a member of.
        /// </summary>
        /// <param name="Name">an identity</param>
        /// <returns>An IK2Groups collection that contains K2Group elements for the specified identity.</returns>
        public IK2Groups GetUserGroups(string Name)
        {
            // Every failure path in this method ends in null, so a caller gets null alike for an
            // unknown name, a failed search or any exception.
            try
            {
                // The name is passed through CheckDomain first, and the returned form is the one
                // used for translation and in the log messages below.
                Name = CheckDomain(Name);
                string Domain = "";
                K2Groups Groups = new K2Groups();
                string TestDN = string.Empty;

                // The LDAP path is built from the name and the configured domains, and a domain
                // controller address is taken from it; the translation branch below depends on
                // whether an address was found.
                string LDAPPath = GetLDAPString(Name, DomainHolder);

                string domainController = GetIPAddressFromLDAP(LDAPPath);
                    
                try
                {
                    // With a domain controller address, the name is translated against that LDAP
                    // path with its domain prefix removed; otherwise the instance translator
                    // resolves the full name against DomainHolder.
                    if (!string.IsNullOrEmpty(domainController))
                        TestDN = SourceCode.Security.ADManager.Secur32.TranslateNameToDN(LDAPPath, this.RemoveDomainPrefix(Name), this.newAdum.DomainHolder);
                    else
                        TestDN = this.InternalTranslate.NameToDN(Name, this.DomainHolder);
                }
                catch (System.ComponentModel.Win32Exception ex)
                {
                    // Only the error code marked as not found is logged and returned as null here;
                    // any other Win32 error is rethrown, and the outer catch then also turns it
                    // into null.
                    if (ex.ErrorCode == -2147467259) //not found
                    {
                        SourceCode.Security.ADManager.ErrorFile.LogDebugMessage("GetUser", ex.Message);
                        return null;
                    }
                    else
                        throw;
                }

                SourceCode.Security.ADManager.ErrorFile.LogDebugMessage("GetUserGroups", string.Format("Name translated from {0} to {1}", Name, TestDN));

                // LDAPPrefix is not a local variable, so this assignment changes the prefix held
                // by the instance; each entry bound below is LDAPPrefix plus a DN. With an empty
                // controller address the prefix is just REF_PREF.
                LDAPPrefix = REF_PREF + domainController;

                // The searcher is rooted at the user's own entry, so the filter below can only
                // match that one object.
                using (System.DirectoryServices.DirectoryEntry EntryObj = GetDirectoryEntry(LDAPPrefix + TestDN))
                using (System.DirectoryServices.DirectorySearcher Searcher = new System.DirectoryServices.DirectorySearcher(EntryObj))
                {
                    try
                    {
                        // The domain name is computed and its trailing backslash trimmed, but the
                        // group names added below take their domain from each group's own entry
                        // instead.
                        Domain = GetDomainName(EntryObj, DomainHolder);

                        if (Domain.EndsWith("\\"))
                        {
                            Domain = Domain.Remove(Domain.Length - 1, 1);
                        }
                        // The filter keeps only person objects of class user that carry a SID,
                        // drops entries matching either bitwise matching-rule test on
                        // samAccountType or userAccountControl, and requires the exact translated
                        // DN, escaped so special characters in it cannot alter the filter.
                        Searcher.Filter = "(&(&(objectClass=user)(objectCategory=person)(objectSid=*)(!samAccountType:1.2.840.113556.1.4.804:=3)(!userAccountControl:1.2.840.113556.1.4.804:=2))(distinguishedName=" + EscapeSearchFilter(TestDN) + "))";
                        Searcher.PropertiesToLoad.Add("memberOf");
                        Searcher.ClientTimeout = DirectorySearchTimeout;
                        // No match returns null further down, while a match returns a collection,
                        // which is empty when the user lists no groups.
                        System.DirectoryServices.SearchResult Result = Searcher.FindOne();
                        if (Result != null)
                        {
                            System.DirectoryServices.ResultPropertyValueCollection MemberProp = Result.Properties["memberOf"];

                            // memberOf holds the DNs of the groups the directory lists for this
                            // user; the primary group is not added to the result here.
                            foreach (Object GroupDn in MemberProp)
                            {
                                // Each group is read in its own try block, so a group that cannot
                                // be bound or read is skipped and the rest are still returned.
                                try
                                {
                                    // With no filter set, the searcher uses its default filter
                                    // matching any object, so FindOne is expected to return the
                                    // group entry at the bound DN itself.
                                    using (System.DirectoryServices.DirectoryEntry EntryObj2 = GetDirectoryEntry(LDAPPrefix + GroupDn))
                                    using (System.DirectoryServices.DirectorySearcher Searcher2 = new System.DirectoryServices.DirectorySearcher(EntryObj2))
                                    {
                                        Searcher2.PropertiesToLoad.Add("samAccountname");
                                        Searcher2.PropertiesToLoad.Add("description");
                                        Searcher2.PropertiesToLoad.Add("name");
                                        Searcher2.PropertiesToLoad.Add("mail");
                                        Searcher2.ClientTimeout = DirectorySearchTimeout;
                                        System.DirectoryServices.SearchResult Result2 = Searcher2.FindOne();

                                        if (Result2 != null)
                                        {
                                            // The group name is the domain name of the group's
                                            // entry joined to its samAccountname; for example a
                                            // domain name of CORP\ and an account name of Sales
                                            // give CORP\Sales.
                                            Groups.Add(new K2Group(GetDomainName(EntryObj2, DomainHolder) + GetProperty(Result2, "samAccountname"), GetProperty(Result2, "description"), GetProperty(Result2, "name"), GetProperty(Result2, "mail")));
                                        }
                                    }
                                }
                                catch(Exception ex)
                                {
                                }
                            }
                            // The collection is returned after every memberOf value has been
                            // tried, whether or not any group was added.
                            return Groups;

                        }
                        return null;
                    }
                    catch (Exception ex)
                    {
                        
                    }
                }
                // Reached only when the inner catch handled an exception from the search.
                return null;
            }
            catch (Exception ex)
            {
               
                return null;
            }

        }
       
        #endregion IK2UserManager Members
        
        /// <summary>
        /// Maps each identity to its containers: users go through FindSecurityGroups, and any other
        /// identity type is handed to newAdum. Results are added with Dictionary.Add, so the same
        /// identity appearing twice in the input throws ArgumentException.
        /// </summary>
        public IDictionary<IdentityReference, ICollection<IdentityData>> GetContainers(IEnumerable<IdentityReference> identities)
        {
            var results = new Dictionary<IdentityReference, ICollection<IdentityData>>();
            foreach (IdentityReference identity in identities)
            {
                if (identity.Type == IdentityType.User)
                {
                    // An empty property dictionary is passed, and the fully qualified name is the
                    // lookup key.
                    var SecurityGroups = this.FindSecurityGroups(identity.FullyQualifiedName.FullName, new Dictionary<string, object>());
                    List<IdentityData> Groups = new List<IdentityData>();
                    // The groups are enumerated as a plain IEnumerable and each element is cast to
                    // K2Group; an element of another type throws InvalidCastException here.
                    foreach (K2UserManager2.K2Group item in (IEnumerable)SecurityGroups)
                    {
                        // The identity's label is reused with the group's name, so label L and
                        // group CORP\Sales become FQName(L, CORP\Sales), typed as a group and
                        // carrying the group's properties.
                        Groups.Add(new IdentityData(new FQName(identity.FullyQualifiedName.Label, item.Name), IdentityType.Group, item.Properties));
                    }
                    results.Add(identity, Groups);
                }
                else
                {
                    // The cast requires newAdum.GetContainers to return a List of IdentityData;
                    // any other collection type throws InvalidCastException.
                    List<IdentityData> arrList = (List<IdentityData>)this.newAdum.GetContainers(identity);
                    results.Add(identity, arrList);
                }
            }

            return results;
        }

        /// <summary>
        /// Lists the members of each identity through FindSecurityUsers, whatever the identity's
        /// type, and wraps every K2User as a user IdentityData under the identity's label. A
        /// repeated identity in the input makes Dictionary.Add throw.
        /// </summary>
        public IDictionary<IdentityReference, ICollection<IdentityData>> GetMembers(IEnumerable<IdentityReference> identities)
        {
            var results = new Dictionary<IdentityReference, ICollection<IdentityData>>();
            foreach (IdentityReference identity in identities)
            {
                var SecurityUsers = this.FindSecurityUsers(identity.FullyQualifiedName.FullName, new Dictionary<string, object>());
                List<IdentityData> Users = new List<IdentityData>();
                foreach (K2UserManager2.K2User item in (IEnumerable)SecurityUsers)
                {
                    Users.Add(new IdentityData(new FQName(identity.FullyQualifiedName.Label, item.Name), IdentityType.User, item.Properties));
                }
                results.Add(identity, Users);
            }
            return results;
        }

        public K2UserManager2.OrganizationalUnit GetOU(string Name)
        {
            try
            {
                string Domain = "";
                // The cache object only carries the finished user to the return statement.
                CacheObj ObjReturn = new CacheObj();
                Name = CheckDomain(Name);
                K2UserManager2.K2User User = new K2UserManager2.K2User();
                // The DN always comes from the instance translator here; no domain controller path
                // is looked up as in GetUserGroups.
                string DN = InternalTranslate.NameToDN(Name, DomainHolder);
                System.DirectoryServices.SearchResult Result = null;

                // The entry is bound with REF_PREF alone rather than the LDAPPrefix field that
                // GetUserGroups sets.
                using (System.DirectoryServices.DirectoryEntry EntryObj = GetDirectoryEntry(REF_PREF + DN))
                using (System.DirectoryServices.DirectorySearcher Searcher = new System.DirectoryServices.DirectorySearcher(EntryObj))
                {
                    // The trimmed domain name is needed later by GetPrimaryGroupName when the
                    // primary group is resolved.
                    Domain = GetDomainName(EntryObj, DomainHolder);

                    if (Domain.EndsWith("\\"))
                    {
                        Domain = Domain.Remove(Domain.Length - 1, 1);
                    }
                    // Same user filter as in GetUserGroups, so a name that translates to an object
                    // this filter drops produces no result and the exception below.
                    Searcher.Filter = "(&(&(objectClass=user)(objectCategory=person)(objectSid=*)(!samAccountType:1.2.840.113556.1.4.804:=3)(!userAccountControl:1.2.840.113556.1.4.804:=2))(distinguishedName=" + EscapeSearchFilter(DN) + "))";
                    Searcher.PropertiesToLoad.Add("description");
                    Searcher.PropertiesToLoad.Add("mail");
                    Searcher.PropertiesToLoad.Add("manager");
                    Searcher.PropertiesToLoad.Add("directreports");
                    Searcher.PropertiesToLoad.Add("samAccountName");
                    Searcher.PropertiesToLoad.Add("memberOf");
                    Searcher.PropertiesToLoad.Add("primaryGroupID");
                    Searcher.PropertiesToLoad.Add("msRTCSIP-PrimaryUserAddress");
                    // objectSid is read by index zero below without a check, which relies on the
                    // objectSid=* clause of the filter guaranteeing a value.
                    Searcher.PropertiesToLoad.Add("objectSid");
                    Searcher.ClientTimeout = DirectorySearchTimeout;
                    // The result is kept after the searcher is disposed; only its loaded
                    // properties are read from here on.
                    Result = Searcher.FindOne();
                }

                if (Result != null)
                {
                    #region Retreive User Infomation
                    User.Name = K2UserManager2.GetProperty(Result, "samAccountName");
                    User.Description = K2UserManager2.GetProperty(Result, "description");
                    User.Email = K2UserManager2.GetProperty(Result, "mail");
                    User.SipAccount = K2UserManager2.GetProperty(Result, "msRTCSIP-PrimaryUserAddress");
                    // The raw SID bytes are kept because GetPrimaryGroupName needs them along with
                    // the string form stored on the user.
                    byte[] SID = (byte[])Result.Properties["objectSID"][0];
                    User.ObjectSID = ConvertByteToStringSid(SID);
                    User.OU = K2UserManager2.GetOUFromLDAPPath(Result.Path);
                    string ManagerDN = K2UserManager2.GetProperty(Result, "manager");
                    // The manager is translated from DN to name only when a manager DN is present,
                    // so User.Manager is otherwise left as constructed.
                    if (ManagerDN.Length > 0)
                    {
                        User.Manager = InternalTranslate.DNToName(ManagerDN);
                    }
                    // A primaryGroupID value that int.Parse cannot read throws, and the outer
                    // catch logs it and rethrows.
                    int PrimaryGroupId = int.Parse(K2UserManager2.GetProperty(Result, "primaryGroupID"));

                    // Direct reports are translated one by one; a failed translation is logged and
                    // skipped, and blank names are not added.
                    if (Result.Properties.Contains("directreports"))
                    {
                        System.DirectoryServices.ResultPropertyValueCollection DirectReports = Result.Properties["directreports"];
                        // The managed users list is created only when the user has direct reports
                        // and the list is still null.
                        if (User.mManagedUsers == null) User.mManagedUsers = new ArrayList();
                        foreach (object DRname in DirectReports)
                        {
                            string DRNameString = Convert.ToString(DRname);
                            try
                            {
                                DRNameString = InternalTranslate.DNToName(DRNameString);
                                if (DRNameString.Trim().Length > 0)
                                {
                                    User.mManagedUsers.Add(DRNameString);
                                }
                            }
                            catch (Exception ex)
                            {
                                SourceCode.Security.ADManager.ErrorFile.Add("GetOU:DirectReports", SourceCode.Security.ADManager.ErrorFileException.AddInfo(ex, "GetOU(" + Name + ")"));
                            }
                        }
                    }

                    #endregion

                    #region Retrieve User Groups

                    //if user groups are ignored then no groups returned
                    if (!this.IgnoreUserGroups && !ADUM.K2UserManager2.OnlyUseSecurityGroups)
                    {
                        string GroupName = "";

                        try
                        {
                            // The primary group is resolved separately from memberOf, using the
                            // domain name, the SID bytes and the primary group ID.
                            GroupName = GetPrimaryGroupName(Domain, SID, PrimaryGroupId, this.DomainHolder);
                            User.GroupName = GroupName;

                            if (!Information.IsNothing(GroupName) && GroupName.Trim().Length > 0)
                            {
                                // IndexOf returns -1 when the name is absent, so a name is added
                                // only once; the same duplicate test is used for every group
                                // source below.
                                if (User.mGroups.IndexOf(GroupName) <= -1)
                                {
                                    User.mGroups.Add(GroupName);
                                }
                            }
                            else
                                SourceCode.Security.ADManager.ErrorFile.Add("GetOU:GetPrimaryGroup", SourceCode.Security.ADManager.ErrorFileException.AddInfo(new Exception("Could not Resolve the Primary Group for this user"), "GetOU(" + Name + ")"));
                        }
                        catch (Exception ex)
                        {
                            SourceCode.Security.ADManager.ErrorFile.Add("GetOU:GetPrimaryGroup", SourceCode.Security.ADManager.ErrorFileException.AddInfo(ex, "GetOU(" + Name + ")"));
                        }

                        if (Result.Properties.Contains("memberOf"))
                        {
                            System.DirectoryServices.ResultPropertyValueCollection MemberProp = Result.Properties["memberOf"];

                            foreach (Object member in MemberProp)
                            {
                                GroupName = Convert.ToString(member);
                                try
                                {
                                    GroupName = InternalTranslate.DNToName(GroupName);
                                    if (GroupName.Trim().Length > 0)
                                    {
                                        // With nested groups enabled, newAdum.ResolveNestedGroups
                                        // receives the group and the user's list by reference and
                                        // handles the adding; otherwise only the direct group is
                                        // added.
                                        if (GetNestedGroups)
                                            newAdum.ResolveNestedGroups(GroupName, ref User.mGroups);
                                        else
                                            if (User.mGroups.IndexOf(GroupName) <= -1)
                                                User.mGroups.Add(GroupName);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failed translation is logged with the raw DN in GroupName
                                    // and the loop continues with the next value.
                                    SourceCode.Security.ADManager.ErrorFile.Add("GetOU:MemberOf", SourceCode.Security.ADManager.ErrorFileException.AddInfo(ex, "MemberOf Resolve(" + GroupName + ")"));
                                }
                            }
                        }

                        //need to do a search for the user in other domains and retrieve
                        //their memberof properties.
                        if (DomainHolder.Count > 1) //more than one domain
                        {
                            //HANDLE THE MEMBEROF FOR USERS FOUND IN CROSS DOMAIN TRUST
                            foreach (Domain curDom in DomainHolder)
                            {
                                if (!Information.IsNothing(curDom))
                                {
                                    // A domain is searched only when its domain controller part
                                    // differs from the user's DN, compared in lower case, so the
                                    // user's own domain, already covered by memberOf, is skipped.
                                    if (string.CompareOrdinal(GetDCName(curDom.Path).ToLower(), GetDCName(DN.ToLower()).ToLower()) != 0)
                                    {
                                        //search more globally.
                                        string tdistname = "";
                                        string filterQ = "";
                                        string checkUserAppDomain = "";
                                        System.DirectoryServices.SearchResultCollection objResult = null;
                                        int i;

                                        try
                                        {
                                            // Each other domain is bound at its stored path with
                                            // its own credentials, using secure and
                                            // read-only-server authentication.
                                            using (System.DirectoryServices.DirectoryEntry Entryobj = new System.DirectoryServices.DirectoryEntry(curDom.Path, curDom.UserName, curDom.Password, System.DirectoryServices.AuthenticationTypes.Secure | System.DirectoryServices.AuthenticationTypes.ReadonlyServer))
                                            {
                                                using (System.DirectoryServices.DirectorySearcher Searcherobj = new System.DirectoryServices.DirectorySearcher(Entryobj))
                                                {
                                                    // Finds the groups in that domain whose member
                                                    // attribute holds the user's DN, which catches
                                                    // memberships not listed in the user's own memberOf.
                                                    Searcherobj.Filter = "(&(objectCategory=Group)(member=" + EscapeSearchFilter(DN) + "))";
                                                    Searcherobj.CacheResults = false;
                                                    Searcherobj.PropertiesToLoad.Add("distinguishedname");
                                                    Searcherobj.SearchScope = System.DirectoryServices.SearchScope.Subtree;
                                                    try
                                                    {
                                                        Searcherobj.ClientTimeout = DirectorySearchTimeout;
                                                        objResult = Searcherobj.FindAll();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // A failed search is treated as having no results,
                                                        // so the domain adds no groups.
                                                        if (!Information.IsNothing(objResult))
                                                        {
                                                            objResult.Dispose();
                                                        }
                                                        objResult = null;
                                                    }
                                                }
                                            }


                                            if (!Information.IsNothing(objResult))
                                            {
                                                for (i = 0; i < objResult.Count; i++)
                                                {
                                                    // Result is reused as the loop variable, so the
                                                    // user's original search result is no longer held
                                                    // after this point; everything later reads from the
                                                    // User object.
                                                    Result = (System.DirectoryServices.SearchResult)objResult[i];

                                                    tdistname = InternalTranslate.DNToName(Convert.ToString(Result.Properties["distinguishedname"][0]));

                                                    if (tdistname.Trim().Length > 0)
                                                    {
                                                        if (GetNestedGroups)
                                                            newAdum.ResolveNestedGroups(tdistname, ref User.mGroups);
                                                        else
                                                            if (User.mGroups.IndexOf(tdistname) <= -1)
                                                                User.mGroups.Add(tdistname);
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // The log context is GroupName, which still holds the
                                            // last name set by the primary group or memberOf
                                            // steps, not a name from this domain.
                                            SourceCode.Security.ADManager.ErrorFile.Add("GetOU:MemberOf in Cross Domain", SourceCode.Security.ADManager.ErrorFileException.AddInfo(ex, "MemberOf Resolve(" + GroupName + ")"));
                                        }
                                        finally
                                        {
                                            // The collection is disposed here, whether the loop
                                            // completed or threw.
                                            if (!Information.IsNothing(objResult))
                                            {
                                                objResult.Dispose();
                                            }
                                            objResult = null;
                                        }

                                        // Foreign security principals are searched only when
                                        // IgnoreForeignPrincipals is false.
                                        if (!this.IgnoreForeignPrincipals)//only look if flag is false
                                        {
                                            try
                                            {
                                                // The shared search variables are cleared so nothing
                                                // from the previous step is mistaken for a result of
                                                // this one.
                                                objResult = null;
                                                Result = null;
                                                tdistname = "";
                                                // Targets the ForeignSecurityPrincipals container
                                                // under the domain controller part of this domain's
                                                // path; pt.GetPath turns it into the bound path
                                                // using the converted domain list.
                                                string BasedDCName = "LDAP://CN=ForeignSecurityPrincipals," + GetDCName(curDom.Path);

                                                ProtocolTransition pt = new ProtocolTransition();
                                                using (System.DirectoryServices.DirectoryEntry Entryobj = new System.DirectoryServices.DirectoryEntry(pt.GetPath(BasedDCName, DomainHolder.ConvertAll<SourceCode.Security.ADManager.Domain>(Translate.ConvertDomains)), curDom.UserName, curDom.Password, System.DirectoryServices.AuthenticationTypes.Secure | System.DirectoryServices.AuthenticationTypes.ReadonlyServer))
                                                {
                                                    using (System.DirectoryServices.DirectorySearcher Searcherobj = new System.DirectoryServices.DirectorySearcher(Entryobj))
                                                    {
                                                        checkUserAppDomain = User.ObjectSID;
                                                        // The principal is looked up by the string SID from
                                                        // ConvertByteToStringSid, so the same SID string is
                                                        // matched against objects in the other domain.
                                                        filterQ = "objectSid=" + checkUserAppDomain;
                                                        Searcherobj.Filter = filterQ;
                                                        Searcherobj.CacheResults = false;
                                                        Searcherobj.PropertiesToLoad.Add("objectSID");
                                                        Searcherobj.PropertiesToLoad.Add("objectClass");
                                                        Searcherobj.PropertiesToLoad.Add("memberOf");
                                                        Searcherobj.PropertiesToLoad.Add("distinguishedName");
                                                        Searcherobj.SearchScope = System.DirectoryServices.SearchScope.Subtree;
                                                        try
                                                        {
                                                            Searcherobj.ClientTimeout = DirectorySearchTimeout;
                                                            Result = Searcherobj.FindOne();
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // A failed lookup is treated as no principal found,
                                                            // so nothing is added for this domain.
                                                            Result = null;
                                                        }
                                                    }
                                                }


                                                if (!Information.IsNothing(Result))//a memberof foreign security user
                                                {
                                                    //distinguishedName memberof
                                                    System.DirectoryServices.ResultPropertyValueCollection MemberProp = Result.Properties["memberOf"];
                                                    // When the found object has no memberOf value, the
                                                    // groups are instead searched by its own DN in the
                                                    // member attribute of groups in this domain.
                                                    if (Information.IsNothing(MemberProp)) //a foreign user
                                                    {
                                                        try
                                                        {
                                                            using (System.DirectoryServices.DirectoryEntry Entryobj = new System.DirectoryServices.DirectoryEntry(curDom.Path, curDom.UserName, curDom.Password, System.DirectoryServices.AuthenticationTypes.Secure | System.DirectoryServices.AuthenticationTypes.ReadonlyServer))
                                                            {
                                                                using (System.DirectoryServices.DirectorySearcher Searcherobj = new System.DirectoryServices.DirectorySearcher(Entryobj))
                                                                {
                                                                    // The principal's DN is escaped before being placed
                                                                    // in the filter, as with the user's DN above.
                                                                    Searcherobj.Filter = "(&(objectCategory=Group)(member=" + EscapeSearchFilter(Result.Properties["distinguishedName"][0].ToString()) + "))";
                                                                    Searcherobj.CacheResults = false;
                                                                    Searcherobj.PropertiesToLoad.Add("distinguishedname");
                                                                    Searcherobj.SearchScope = System.DirectoryServices.SearchScope.Subtree;
                                                                    try
                                                                    {
                                                                        Searcherobj.ClientTimeout = DirectorySearchTimeout;
                                                                        objResult = Searcherobj.FindAll();
                                                                    }
                                                                    catch (Exception ex)
                                                                    {
                                                                        if (!Information.IsNothing(objResult))
                                                                        {
                                                                            objResult.Dispose();
                                                                        }
                                                                        objResult = null;
                                                                    }
                                                                }
                                                            }


                                                            if (!Information.IsNothing(objResult))
                                                            {
                                                                for (i = 0; i < objResult.Count; i++)
                                                                {
                                                                    Result = (System.DirectoryServices.SearchResult)objResult[i];
                                                                    tdistname = InternalTranslate.DNToName(Convert.ToString(Result.Properties["distinguishedname"][0]));

                                                                    if (tdistname.Trim().Length > 0)
                                                                    {
                                                                        if (GetNestedGroups)
                                                                            newAdum.ResolveNestedGroups(tdistname, ref User.mGroups);
                                                                        else
                                                                            if (User.mGroups.IndexOf(tdistname) <= -1)
                                                                                User.mGroups.Add(tdistname);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // Failures in this nested search are logged under
                                                            // the cross-domain label and do not stop the other
                                                            // domains.
                                                            SourceCode.Security.ADManager.ErrorFile.Add("GetOU:MemberOf in Cross Domain", SourceCode.Security.ADManager.ErrorFileException.AddInfo(ex, "MemberOf Resolve(" + GroupName + ")"));
                                                        }
                                                        finally
                                                        {
                                                            if (!Information.IsNothing(objResult))
                                                            {
                                                                objResult.Dispose();
                                                            }
                                                            objResult = null;
                                                        }
                                                    }
                                                    else //not a foreign
                                                    {
                                                        // When memberOf is present, its values are
                                                        // translated to names and added with the same
                                                        // nesting and duplicate rules as the user's own
                                                        // memberOf.
                                                        foreach (Object member in MemberProp)
                                                        {
                                                            tdistname = Convert.ToString(member);
                                                            tdistname = InternalTranslate.DNToName(tdistname);

                                                            if (tdistname.Trim().Length > 0)
                                                            {
                                                                if (GetNestedGroups)
                                                                    newAdum.ResolveNestedGroups(tdistname, ref User.mGroups);
                                                                else
                                                                    if (User.mGroups.IndexOf(tdistname) <= -1)
                                                                        User.mGroups.Add(tdistname);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // This catch covers the whole foreign principal
                                                // lookup for one domain, so a failure there leaves
                                                // the groups already collected and moves on to the
                                                // next domain.
                                                SourceCode.Security.ADManager.ErrorFile.Add("GetOU:MemberOf in Cross Forest", SourceCode.Security.ADManager.ErrorFileException.AddInfo(ex, "MemberOf Resolve(" + GroupName + ")"));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (!this.IgnoreUserGroups && ADUM.K2UserManager2.OnlyUseSecurityGroups)
                    {
                        // In security-groups-only mode, the value returned by
                        // newAdum.ResolveSecurityGroups for the user name and current list is
                        // added as one more element of mGroups. When IgnoreUserGroups is set
                        // neither branch runs, and mGroups stays as the new user created it.
                        User.mGroups.Add(this.newAdum.ResolveSecurityGroups(User.Name, User.mGroups));
                    }
                    #endregion

                    ObjReturn.Object = User;
                }
                else
                {
                    // A missing user becomes an exception so that the catch below logs it under
                    // this name and rethrows it.
                    throw new Exception("DirectorySearcher returned no results");
                }
                // The user stored in the cache object is returned cast to OrganizationalUnit.
                return ((OrganizationalUnit)ObjReturn.Object);
            }
            catch (Exception ex)
            {
                // Every failure in this method is logged with the name and then rethrown, unlike
                // GetUserGroups, which returns null.
                SourceCode.Security.ADManager.ErrorFile.Add("GetOU", SourceCode.Security.ADManager.ErrorFileException.AddInfo(ex, "GetOU(" + Name + ")"));
                throw;
            }
        }
        #endregion

    }
}
