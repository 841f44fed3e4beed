/*
 * Defines the directory-backed user, group and organizational-unit value types for the
 * K2UserManager2 provider. It also holds helpers that query Active Directory for the users under a
 * path, merge per-domain result lists without duplicates, and normalize account names. Each value
 * type keeps its main attributes both in fields and in a string-keyed Properties dictionary;
 * setters write only to keys already present, so the constructors seed or replace that dictionary.
 * GetOUMembers runs one LDAP search, builds a property dictionary for each result and hands it to
 * the widest K2User constructor, which adopts it as its store. A K2User looks up its direct
 * reports only on the first read of ManagedUsers, using the domain list it was built with.
 */
using System;
using System.DirectoryServices;
using System.Collections.Generic;
using System.Collections;
using SourceCode.Security.ADManager;
using SourceCode.K2UMI;
using System.Reflection;
using System.IO;
using System.Runtime.Remoting;
using SourceCode.Hosting.Client.BaseAPI;
using ArrayList = System.Collections.ArrayList;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace ADUM
{
    public partial class K2UserManager2 : SourceCode.K2UMI.IK2UserManager2, SourceCode.K2UMI.IK2UserManager3, SourceCode.Hosting.Server.Interfaces.IMembershipProvider
    {
        /// <summary>
        /// Implements IK2User2 as a value object filled by whichever constructor runs; its only
        /// directory access is the lazy direct-report lookup behind ManagedUsers.
        /// </summary>
        public class K2User : SourceCode.K2UMI.IK2User2
        {
            string mDescription = string.Empty;
            /// <summary>
            /// DomainHolder is assigned by the constructors that take a domain list. Directory
            /// lookups in GetManagedUsers receive whatever value this field holds.
            /// </summary>
            List<Domain> DomainHolder;
            string mEmail = string.Empty;
            string mManager = string.Empty;
            string mName = string.Empty;
            /// <summary>
            /// mManagedUsers starts as null, so the first read of ManagedUsers queries the
            /// directory. The lazy lookup runs again whenever the field is null.
            /// </summary>
            public ArrayList mGroups = new ArrayList();
            public ArrayList mManagedUsers = null;
            string mSipAccount = string.Empty;
            string mObjectSID = string.Empty;
            /// <summary>
            /// Created by the field initializer, so it already exists, empty, when a constructor
            /// body runs; setter calls made there find no keys to update, and InitializeProperties
            /// adds the keys afterwards.
            /// </summary>
            Dictionary<string, object> mProperties = new Dictionary<string, object>();
            string mGroupName = string.Empty;
            string mDisplayName = string.Empty;
            string mOU = string.Empty;
            /// <summary>
            /// CommonName and UserPrincipalName have no public property; only the widest
            /// constructor assigns them, so every other constructor copies their empty defaults
            /// into the dictionary.
            /// </summary>
            string CommonName = string.Empty;
            string UserPrincipalName = string.Empty;

            /// <summary>
            /// Leaves every string field empty and seeds the dictionary with its twelve standard
            /// keys, with ManagedUsers mapped to null.
            /// </summary>
            public K2User()
            {
                InitializeProperties();
            }

            /// <summary>
            /// UserPath is accepted but not stored; DomainHolder is stored. Name, Email,
            /// Description and Manager are set before InitializeProperties runs, so their values
            /// are copied into the dictionary.
            /// </summary>
            public K2User(string Name, string Email, string Description, string Manager, string UserPath, List<Domain> DomainHolder)
            {
                this.Name = Name;
                this.Email = Email;
                this.Description = Description;
                this.Manager = Manager;
                this.DomainHolder = DomainHolder;
                InitializeProperties();
            }

            /// <summary>
            /// Only Name goes through its setter and the other values go straight into fields. The
            /// result is the same either way, because InitializeProperties then copies every field
            /// into the dictionary.
            /// </summary>
            public K2User(string Name, string Email, string Description, string Manager, string SipAccount, string UserPath, List<Domain> DomainHolder, string ObjectSID)
            {
                this.Name = Name;
                mEmail = Email;
                mDescription = Description;
                mManager = Manager;
                mSipAccount = SipAccount;
                mObjectSID = ObjectSID;
                this.DomainHolder = DomainHolder;
                InitializeProperties();
            }

            /// <summary>
            /// Also fills the primary group, display name and OU, which InitializeProperties stores
            /// under PrimaryGroup, DisplayName and PrimaryOU.
            /// </summary>
            public K2User(string Name, string Email, string Description, string Manager, string SipAccount, string UserPath, List<Domain> DomainHolder, string ObjectSID, string PrimaryGroup, string DisplayName, string ou)
            {
                this.Name = Name;
                mEmail = Email;
                mDescription = Description;
                mManager = Manager;
                mSipAccount = SipAccount;
                mObjectSID = ObjectSID;
                mGroupName = PrimaryGroup;
                mDisplayName = DisplayName;
                mOU = ou;
                this.DomainHolder = DomainHolder;
                InitializeProperties();
            }

            /// <summary>
            /// Does not call InitializeProperties. The caller's dictionary becomes the backing
            /// store by reference, so later setter writes appear in the caller's object, and only
            /// keys the caller supplied stay in step. It must be a Dictionary&lt;string,
            /// object&gt;, or the Properties setter throws InvalidCastException. The Name setter on
            /// the first line writes to the discarded initial dictionary, so Properties["Name"]
            /// keeps the caller's value; GetOUMembers passes domain plus name as Name but only the
            /// bare name in props.
            /// </summary>
            public K2User(string Name, string Email, string Description, string Manager, string SipAccount, string UserPath, List<Domain> DomainHolder, string ObjectSID, string PrimaryGroup, string DisplayName, string ou, string CommonName, string UserPrincipalName, IDictionary<string, object> props)
            {
                this.Name = Name;
                mEmail = Email;
                mDescription = Description;
                mManager = Manager;
                mSipAccount = SipAccount;
                mObjectSID = ObjectSID;
                mGroupName = PrimaryGroup;
                mDisplayName = DisplayName;
                mOU = ou;
                this.CommonName = CommonName;
                this.UserPrincipalName = UserPrincipalName;
                this.DomainHolder = DomainHolder;
                Properties = props;
            }

            /// <summary>
            /// Creates a new K2User instance with the specified properties
            /// </summary>
            /// <param name="Properties">The Dictionary of properties to add to the new K2User instance</param>
            public K2User(IDictionary<string, object> Properties)
            {
                // Copies each pair into the field-initialized dictionary; a duplicate key makes
                // Dictionary.Add throw ArgumentException. The standard keys are not added and the
                // fields stay empty, so the typed properties and the dictionary start out
                // unrelated.
                foreach (var kvp in Properties)
                {
                    this.Properties.Add(kvp.Key, kvp.Value);
                }
            }

            public string Description
            {
                get
                {
                    return mDescription;
                }
                set
                {
                    mDescription = value;
                    // The value is written to the dictionary only when the key already exists;
                    // setters never add keys. The same rule holds for Email, Manager, Name,
                    // SipAccount and ObjectSID below.
                    if (mProperties.ContainsKey("Description"))
                    {
                        mProperties["Description"] = value;
                    }
                }
            }

            public string Email
            {
                get
                {
                    return mEmail;
                }
                set
                {
                    mEmail = value;
                    if (mProperties.ContainsKey("Email"))
                    {
                        mProperties["Email"] = value;
                    }
                }
            }

            /// <summary>
            /// Gets the User's managed users
            /// </summary>
            /// <returns>An ArrayList containing the Users the User manages</returns>
            public ArrayList ManagedUsers
            {
                get
                {
                    // A null result from GetManagedUsers, from no match or a failed search, leaves
                    // the field null; an empty list is kept.
                    if (mManagedUsers == null)
                    {
                        mManagedUsers = new ArrayList();
                        mManagedUsers = GetManagedUsers(Name);
                        // Refreshes the ManagedUsers entry only when that key was seeded; the null
                        // test covers a Properties setter that stored null.
                        if ((mProperties != null) && mProperties.ContainsKey("ManagedUsers"))
                        {
                            mProperties["ManagedUsers"] = mManagedUsers;
                        }
                    }
                    return mManagedUsers;
                }
            }

            public string Manager
            {
                get
                {
                    return mManager;
                }
                set
                {
                    mManager = value;
                    if (mProperties.ContainsKey("Manager"))
                    {
                        mProperties["Manager"] = value;
                    }
                }
            }

            public string Name
            {
                get
                {
                    return mName;
                }
                set
                {
                    mName = value;
                    if (mProperties.ContainsKey("Name"))
                    {
                        mProperties["Name"] = value;
                    }
                }
            }

            /// <summary>
            /// The Properties collection
            /// </summary>
            /// <returns>An IDictionary collection containing any extended properties</returns>
            public IDictionary<string, object> Properties
            {
                get
                {
                    return mProperties;
                }
                set
                {
                    // The cast accepts only Dictionary<string, object>; any other IDictionary
                    // throws InvalidCastException. Null is stored as given, after which the keyed
                    // setters throw NullReferenceException on ContainsKey.
                    mProperties = (Dictionary<string, object>)value;
                }
            }

            public string SipAccount
            {
                get
                {
                    return mSipAccount;
                }
                set
                {
                    mSipAccount = value;
                    if (mProperties.ContainsKey("SipAccount"))
                    {
                        mProperties["SipAccount"] = value;
                    }
                }
            }

            public string ObjectSID
            {
                get
                {
                    return mObjectSID;
                }
                set
                {
                    mObjectSID = value;
                    if (mProperties.ContainsKey("ObjectSID"))
                    {
                        mProperties["ObjectSID"] = value;
                    }
                }
            }

            /// <summary>
            /// The primary group name
            /// </summary>
            /// <returns>A string containing the primary group name</returns>
            public string GroupName
            {
                get
                {
                    return mGroupName;
                }
                // Unlike Name or Email, this setter leaves the dictionary alone, so
                // Properties["PrimaryGroup"] keeps its constructor-time value. DisplayName and OU
                // below behave the same for their DisplayName and PrimaryOU entries.
                set
                {
                    mGroupName = value;
                }
            }

            public string DisplayName
            {
                get
                {
                    return mDisplayName;
                }
                set
                {
                    mDisplayName = value;
                }
            }

            public string OU
            {
                get
                {
                    return mOU;
                }
                set
                {
                    mOU = value;
                }
            }

            /// <summary>
            /// Gets the managed users of a user
            /// </summary>
            /// <param name="UserName">The user for which to find the managed users</param>
            /// <returns>An ArrayList of managed users, otherwise null if no users found to be managed</returns>
            private ArrayList GetManagedUsers(string UserName)
            {
                // Stays null when no account is found or any outer step throws; it becomes a list,
                // possibly empty, only when one user object is found.
                ArrayList returnVal = null;

                // The rewritten name is used both to build the LDAP binding path and as the
                // samAccountName filter value.
                UserName = K2UserManager2.GetUserGroupName(UserName);
                try
                {
                    SearchResult result = null;
                    // The binding path is derived from the user name and DomainHolder, so the
                    // search root depends on the domain that name maps to.
                    using (DirectoryEntry de = DSHelper.GetDirectoryObject(K2UserManager2.GetLDAPString(UserName, DomainHolder), DomainHolder))
                    {
                        using (DirectorySearcher searcher = new DirectorySearcher(de))
                        {
                            // Matches person accounts with a SID by samAccountName. The two
                            // bitwise-OR matching-rule clauses (OID 1.2.840.113556.1.4.804) drop
                            // entries that have any of the given bits set in samAccountType or
                            // userAccountControl. The name is escaped so that a *, parenthesis or
                            // backslash in it is matched literally.
                            searcher.Filter = "(&(&(objectClass=user)(objectCategory=person)(objectSid=*)(!samAccountType:1.2.840.113556.1.4.804:=3)(!userAccountControl:1.2.840.113556.1.4.804:=2))(samAccountName=" + EscapeFilterValue(UserName) + "))";
                            searcher.PropertiesToLoad.Add("directreports");
                            searcher.ClientTimeout = K2UserManager2.DirectorySearchTimeout;
                            // FindOne returns null when nothing matches; only directreports is
                            // loaded, and DirectorySearchTimeout bounds the wait.
                            result = searcher.FindOne();
                        }

                        if (result != null)
                        {
                            ArrayList tempResult = new ArrayList();
                            // directreports holds the distinguished names of the accounts that
                            // report to this user.
                            ArrayList managedUserProperty = K2UserManager2.GetMultiValuedProperty(result, "directreports");
                            string tempUserName;

                            // Resolved from the search root on the first non-empty report and then
                            // reused, so GetDomainName runs only once per call unless it keeps
                            // returning blank.
                            string domain = "";

                            // i2 is the last index; an empty directreports list skips the loop,
                            // and the method returns an empty list.
                            int i2 = managedUserProperty.Count - 1;
                            for (int i = 0; i <= i2; i++)
                            {

                                try
                                {
                                    if ((managedUserProperty[i].ToString().Length) > 0)
                                    {
                                        string item = managedUserProperty[i].ToString();
                                        // Each report's DN is prefixed with REF_PREF and bound on
                                        // its own to read samAccountName, and the entry is
                                        // disposed right after.
                                        using (DirectoryEntry usr = DSHelper.GetDirectoryObject(K2UserManager2.REF_PREF + item, DomainHolder))
                                        {
                                            tempUserName = K2UserManager2.GetProperty(usr, "samAccountName");
                                        }

                                        if ((domain.Trim().Length == 0))
                                        {
                                            domain = K2UserManager2.GetDomainName(de, DomainHolder);
                                        }

                                        // The domain is prepended with no separator added here, so
                                        // any separator must already be part of what GetDomainName
                                        // returns; a blank domain yields the bare account name.
                                        if (domain.Trim().Length > 0)
                                        {
                                            tempResult.Add(domain + tempUserName);
                                        }
                                        else
                                        {
                                            tempResult.Add(tempUserName);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failure on one report skips only that entry; the loop goes
                                    // on with the next DN.
                                    tempUserName = "";
                                }
                            }
                            result = null;
                            returnVal = tempResult;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any binding or search failure becomes a null result instead of an exception,
                    // which ManagedUsers then leaves unset so the next read retries.
                    returnVal = null;
                }
                return returnVal;
            }

            /// <summary>
            /// Escapes LDAP filter metacharacters as a backslash plus two hex digits. Backslash is
            /// replaced first so the backslashes added by later replacements are not escaped again;
            /// for example, a(b* becomes a\28b\2a. Null input returns null.
            /// </summary>
            private static string EscapeFilterValue(string value)
            {
                if (value == null)
                {
                    return null;
                }
                return value.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");
            }

            /// <summary>
            /// Uses Add, so it must run once per dictionary; a second call, or a dictionary already
            /// holding any of these twelve keys, throws ArgumentException. Values are copied from
            /// the fields at the time of the call.
            /// </summary>
            private void InitializeProperties()
            {
                if (mProperties == null)
                {
                    mProperties = new Dictionary<string, object>();
                }
                mProperties.Add("Name", mName);
                mProperties.Add("Email", mEmail);
                mProperties.Add("Description", mDescription);
                mProperties.Add("Manager", mManager);
                mProperties.Add("ManagedUsers", null);
                mProperties.Add("SipAccount", mSipAccount);
                mProperties.Add("ObjectSID", mObjectSID);
                mProperties.Add("DisplayName", mDisplayName);
                mProperties.Add("PrimaryGroup", mGroupName);
                mProperties.Add("PrimaryOU", mOU);
                mProperties.Add("CommonName", CommonName);
                mProperties.Add("UserPrincipalName", UserPrincipalName);
            }
        }

        /// <summary>
        /// Group value object. Its constructors first blank every field and seed four dictionary
        /// keys, then assign through the setters so values reach both the fields and the
        /// dictionary.
        /// </summary>
        public class K2Group : SourceCode.K2UMI.IK2Group2
        {
            string mName;
            string mDisplayName;
            string mDescription;
            string mEmail;
            /// <summary>
            /// Created in InitializeProperties, so every constructor must call that before any
            /// setter runs, because the setters call ContainsKey on it.
            /// </summary>
            Dictionary<string, object> mProperties;
            /// <summary>
            /// Allows K2-Userm to instantiate group
            /// </summary>
            internal K2Group()
            {
                mName = "";
                mDisplayName = string.Empty;
                mDescription = "";
                mEmail = "";
                InitializeProperties();
            }
            /// <summary>
            /// Commenting overloads that are not to be used, we need the display name in the groups, as it is NOT a derivative of the group name, displayname has to be generated and stored seperately on a group
            /// </summary>
            internal K2Group(string Name, string Description)
            {
                mName = "";
                mDisplayName = string.Empty;
                mDescription = "";
                mEmail = "";
                InitializeProperties();
                // The setters run after seeding, so Name and Description are also written to the
                // dictionary here.
                this.Name = Name;
                this.Description = Description;
            }
            internal K2Group(string Name, string Description, string DisplayName)
            {
                mName = "";
                mDisplayName = string.Empty;
                mDescription = "";
                mEmail = "";
                InitializeProperties();
                this.Name = Name;
                this.Description = Description;
                this.DisplayName = DisplayName;
            }
            internal K2Group(string Name, string Description, string DisplayName, string Email)
            {
                mName = "";
                mDisplayName = string.Empty;
                mDescription = "";
                mEmail = "";
                InitializeProperties();
                this.Name = Name;
                this.Description = Description;
                this.DisplayName = DisplayName;
                this.Email = Email;
                // The Email setter does not write to the dictionary, so this explicit assignment
                // is what stores Email there; the other three lines repeat values the setters
                // already stored.
                Properties["Name"] = Name;
                Properties["Description"] = Description;
                Properties["DisplayName"] = DisplayName;
                Properties["Email"] = Email;
            }

            public string Description
            {

                get
                {
                    return mDescription;
                }
                set
                {
                    mDescription = value;
                    if (mProperties.ContainsKey("Description"))
                    {
                        mProperties["Description"] = value;
                    }
                }
            }

            public string Name
            {

                get
                {
                    return mName;
                }
                set
                {
                    mName = value;
                    if (mProperties.ContainsKey("Name"))
                    {
                        mProperties["Name"] = value;
                    }
                }
            }

            public string DisplayName
            {

                get
                {
                    return mDisplayName;
                }
                set
                {
                    mDisplayName = value;
                    if (mProperties.ContainsKey("DisplayName"))
                    {
                        mProperties["DisplayName"] = value;
                    }
                }
            }

            public string Email
            {

                get
                {
                    return mEmail;
                }
                // Does not update Properties["Email"], so changing Email after construction leaves
                // that dictionary entry at its old value.
                set
                {
                    mEmail = value;
                }
            }

            /// <summary>
            /// A collection of additional properties for a group
            /// </summary>
            /// <value>A Disctionary object containing the extended properties</value>
            /// <remarks>The Properties Dictionary object allows for extending the group.</remarks>
            public IDictionary<string, object> Properties
            {

                get
                {
                    return mProperties;
                }
                set
                {
                    // Same cast as on K2User: only Dictionary<string, object> is accepted, and the
                    // reference is stored, not copied.
                    mProperties = (Dictionary<string, object>)value;
                }
            }

            /// <summary>
            /// Uses Add, so a second call on the same dictionary throws ArgumentException; the
            /// values come from the fields the constructors have just blanked.
            /// </summary>
            private void InitializeProperties()
            {
                if (mProperties == null)
                {
                    mProperties = new Dictionary<string, object>();
                }

                mProperties.Add("Name", Name);
                mProperties.Add("Description", Description);
                mProperties.Add("DisplayName", DisplayName);
                mProperties.Add("Email", Email);
            }
        }

        public partial class OrganizationalUnit
        {
            string mName;
            string mDescription;
            /// <summary>
            /// The setters call ContainsKey on this dictionary, so it must be assigned before Name
            /// or Description is set; both constructors call InitializeProperties first.
            /// </summary>
            Dictionary<string, object> mProperties;
            /// <summary>
            /// Allows K2-Userm to instantiate group
            /// </summary>
            internal OrganizationalUnit()
            {
                mName = "";
                mDescription = "";
                InitializeProperties();
            }
            /// <summary>
            /// Commenting overloads that are not to be used, we need the display name in the groups, as it is NOT a derivative of the group name, displayname has to be generated and stored seperately on a group
            /// </summary>
            internal OrganizationalUnit(string Name, string Description)
            {
                mName = "";
                mDescription = "";
                // Name and Description are assigned only after InitializeProperties, so the
                // setters find the dictionary in place and update any Name or Description key it
                // holds.
                InitializeProperties();
                this.Name = Name;
                this.Description = Description;
            }
            public string Description
            {

                get
                {
                    return mDescription;
                }
                set
                {
                    mDescription = value;
                    if (mProperties.ContainsKey("Description"))
                    {
                        mProperties["Description"] = value;
                    }
                }
            }
            public string Name
            {

                get
                {
                    return mName;
                }
                set
                {
                    mName = value;
                    if (mProperties.ContainsKey("Name"))
                    {
                        mProperties["Name"] = value;
                    }
                }
            }
        }

        #region IManager Members

        /// <summary>
        /// Gets all the users in the specified Organizational Unit. Not recursive.
        /// </summary>
        public IK2Users GetOUMembers(string ldapPath)
        {
            System.Collections.IEnumerator ouUsersEnum = default(System.Collections.IEnumerator);
            K2UserManager2.K2Users returnValue = null;
            SearchResultCollection ouResults;
            SearchResult child;
            // Caches primary group names by primaryGroupId for this call, so each distinct id is
            // looked up in the directory once however many users share it.
            Dictionary<int, string> primaryGroups = new Dictionary<int, string>();

            int attempt = 1; // This is a hack for a general error someone got that says "QueryInterface for interface IDirectorySearch failed."
            try
            {
                // Escape the forward slashes in the path ("OU=UAT Users" becomes "OU=UAT Users\/"
                using (DirectoryEntry de = GetDirectoryEntry(DSHelper.EscapeSlash(DSHelper.EscapeFilterChars(ldapPath))))
                {
                    using (DirectorySearcher s = new DirectorySearcher(de))
                    {
                        string filter = string.Empty;
                        // Selects person accounts with a SID and drops entries with any of the
                        // listed bits set in samAccountType or userAccountControl; these are the
                        // same clauses GetManagedUsers uses, without its samAccountName term.
                        filter = "(&(objectClass=user)(objectCategory=person)(objectSid=*)(!samAccountType:1.2.840.113556.1.4.804:=3)(!userAccountControl:1.2.840.113556.1.4.804:=2))";
                        s.Filter = filter;
                        // Each loaded attribute is later read with GetProperty and copied into the
                        // dictionary built for each user.
                        s.PropertiesToLoad.Add("samAccountName");
                        s.PropertiesToLoad.Add("description");
                        s.PropertiesToLoad.Add("displayName");
                        s.PropertiesToLoad.Add("mail");
                        s.PropertiesToLoad.Add("manager");
                        s.PropertiesToLoad.Add("msRTCSIP-PrimaryUserAddress");
                        s.PropertiesToLoad.Add("objectSID");
                        s.PropertiesToLoad.Add("primaryGroupId");
                        s.PropertiesToLoad.Add("userPrincipalName");
                        s.PropertiesToLoad.Add("mobile");
                        s.PropertiesToLoad.Add("wWWHomePage");
                        s.PropertiesToLoad.Add("telephoneNumber");
                        s.PropertiesToLoad.Add("facsimileTelephoneNumber");
                        s.PropertiesToLoad.Add("homePhone");
                        s.PropertiesToLoad.Add("ipPhone");
                        s.PropertiesToLoad.Add("streetAddress");
                        s.PropertiesToLoad.Add("l");
                        s.PropertiesToLoad.Add("c");
                        s.PropertiesToLoad.Add("st");
                        s.PropertiesToLoad.Add("department");
                        s.PropertiesToLoad.Add("company");
                        s.PropertiesToLoad.Add("title");
                        s.PropertiesToLoad.Add("directReports");
                        s.PropertiesToLoad.Add("physicalDeliveryOfficeName");
                        s.PropertiesToLoad.Add("distinguishedName");
                        // Subtree scope returns matching users in nested containers below the path
                        // as well as its direct children.
                        s.SearchScope = SearchScope.Subtree;
                        s.ClientTimeout = DirectorySearchTimeout;
                        // The result collection is read after the searcher is disposed, and is
                        // disposed itself after the loop.
                        ouResults = s.FindAll();
                    }
                    // If FindAll gives no collection the method returns null; otherwise an OU with
                    // no matches yields an empty K2Users.
                    if (ouResults != null)
                    {
                        returnValue = new K2UserManager2.K2Users();
                        ouUsersEnum = ouResults.GetEnumerator();
                        while (ouUsersEnum.MoveNext())
                        {
                            child = (SearchResult)(ouUsersEnum.Current);
                            string email, name, descr, manager, sipacc, primaryGroup, displayName, ou, commonName, userPrincipalName, userSID;
                            email = GetProperty(child, "mail");
                            name = GetProperty(child, "samAccountName");
                            descr = GetProperty(child, "description");
                            manager = GetProperty(child, "manager");
                            sipacc = GetProperty(child, "msRTCSIP-PrimaryUserAddress");
                            primaryGroup = GetProperty(child, "primaryGroupId");
                            displayName = GetProperty(child, "displayName");
                            // The user's OU is derived from its distinguished name through
                            // GetOUFromLDAPPath.
                            ou = GetOUFromLDAPPath(GetProperty(child, "distinguishedName"));
                            commonName = GetOUFromLDAPPath(GetProperty(child, "cn"));
                            // userPrincipalName and cn are also passed through GetOUFromLDAPPath
                            // before going to the constructor, while the props dictionary keeps
                            // the raw GetProperty values.
                            userPrincipalName = GetOUFromLDAPPath(GetProperty(child, "userPrincipalName"));
                            // The filter's objectSid=* clause means the attribute is present, so
                            // index 0 exists; the raw SID bytes are converted to string form. This
                            // line is outside any inner try, so a failure here ends the whole
                            // call.
                            userSID = ConvertByteToStringSid((byte[])child.Properties["objectSID"][0]);
                            if (!String.IsNullOrEmpty(manager))
                            {
                                try
                                {
                                    // manager holds a DN; it is translated to an account name, and
                                    // any failure blanks it so the user is still listed.
                                    manager = InternalTranslate.DNToName(manager);
                                }
                                catch (Exception ex)
                                {
                                    manager = string.Empty; // We were unable to get the manager name, but that should not impede processing of the rest of the details.
                                }
                            }

                            // Get Group name
                            string groupName = "";
                            // The domain is computed again from the search root for every result
                            // and reset to empty at the end of each pass.
                            string domain = GetDomainName(de, DomainHolder);

                            try
                            {
                                // Convert.ToInt32 throws on a non-numeric id, and the lookup
                                // itself may throw. Either way the empty catch leaves groupName
                                // blank and caches nothing, so the next user with that id tries
                                // again. Three users sharing one id cause one GetPrimaryGroupName
                                // call and two cache hits.
                                if (!primaryGroups.ContainsKey(Convert.ToInt32(primaryGroup)))
                                {
                                    // The user's DN is rebuilt from domain plus account name so
                                    // the primary group can be resolved for that account.
                                    groupName = GetPrimaryGroupName(InternalTranslate.NameToDN(domain + name, DomainHolder), Convert.ToInt32(primaryGroup), DomainHolder);
                                    primaryGroups.Add(Convert.ToInt32(primaryGroup), groupName);
                                }
                                else
                                {
                                    groupName = primaryGroups[Convert.ToInt32(primaryGroup)];
                                }
                            }
                            catch (Exception ex)
                            {
                            }
                            // This dictionary becomes the K2User's Properties as is. Beyond the
                            // standard keys it adds Domain and the contact and organization
                            // fields, and ManagedUsers is seeded with null so the K2User getter
                            // fills it on first read.
                            Dictionary<string, object> props = new Dictionary<string, object>();
                            props.Add("Email", email);
                            props.Add("Name", name);
                            props.Add("Description", descr);
                            props.Add("Manager", manager);
                            props.Add("ManagedUsers", null);
                            props.Add("SipAccount", sipacc);
                            props.Add("ObjectSID", userSID);
                            props.Add("PrimaryGroup", groupName);
                            props.Add("DisplayName", displayName);
                            props.Add("PrimaryOU", ou);
                            // Domain is stored with all backslashes removed, while the K2User name
                            // below uses the unmodified domain string.
                            props.Add("Domain", domain.Replace("\\", ""));
                            props.Add("TelephoneNumber", GetProperty(child, "telephoneNumber"));
                            props.Add("Mobile", GetProperty(child, "mobile"));
                            props.Add("HomePage", GetProperty(child, "wWWHomePage"));
                            props.Add("FaxNumber", GetProperty(child, "facsimileTelephoneNumber"));
                            props.Add("HomePhone", GetProperty(child, "homePhone"));
                            props.Add("IPPhone", GetProperty(child, "ipPhone"));
                            props.Add("StreetAddress", GetProperty(child, "streetAddress"));
                            props.Add("City", GetProperty(child, "l"));
                            props.Add("Country", GetProperty(child, "c"));
                            props.Add("State", GetProperty(child, "st"));
                            props.Add("Department", GetProperty(child, "department"));
                            props.Add("Company", GetProperty(child, "company"));
                            props.Add("Title", GetProperty(child, "title"));
                            props.Add("Office", GetProperty(child, "physicalDeliveryOfficeName"));
                            props.Add("DistinguishedName", GetProperty(child, "distinguishedName"));
                            props.Add("CommonName", GetProperty(child, "cn"));
                            props.Add("UserPrincipalName", GetProperty(child, "userPrincipalName"));

                            // The collection key is the bare samAccountName, while the K2User's
                            // Name is domain-qualified whenever a domain was found.
                            if (domain.Trim().Length > 0)
                            {
                                returnValue.Add(name, new K2User(domain + name, email, descr, manager, sipacc, domain + name, DomainHolder, userSID, groupName, displayName, ou, commonName, userPrincipalName, props));
                            }
                            else
                            {
                                returnValue.Add(name, new K2User(name, email, descr, manager, sipacc, name, DomainHolder, userSID, groupName, displayName, ou, commonName, userPrincipalName, props));
                            }
                            domain = "";
                        }
                        // Disposed only on the path where FindAll returned a collection.
                        ouResults.Dispose();
                        ouResults = null;
                        child = null;
                    }
                }
                // Reached only on success; when an exception is thrown the cache is simply
                // dropped.
                primaryGroups.Clear();
                primaryGroups = null;
            }
            catch (Exception ex)
            {
                // Whatever the message or attempt count, control reaches the rethrow, so every
                // failure propagates to the caller.
                if ((ex.Message == "QueryInterface for interface IDirectorySearch failed.") & (attempt == 1))
                {
                    returnValue = null;
                    attempt = attempt + 1;
                }
                throw; // Re-throw error
            }
            return returnValue;
        }
        #endregion
        /// <summary>
        /// Returns the Path of the first DomainHolder entry whose Name matches case-insensitively.
        /// It returns an empty string when the list is null or empty or has no match; name is
        /// passed by ref but never changed.
        /// </summary>
        private string GetDomainLDapByName(ref string name)
        {
            string returnVal = string.Empty;
            if (DomainHolder != null && DomainHolder.Count > 0)
            {
                foreach (Domain domain in DomainHolder)
                {
                    if (string.Compare(domain.Name, name, true) == 0)
                    {
                        returnVal = domain.Path;
                        break;
                    }
                }
            }
            return returnVal;
        }

        /// <summary>
        /// Merges one domain's users into the shared result list. A size of -1 means no limit; any
        /// other value blocks additions while Count equals size, so size 3 with two entries accepts
        /// one more and then skips the rest. Duplicates are found with List.Contains, which uses
        /// Equals; K2User does not override it, so two K2User objects for the same account are both
        /// kept.
        /// </summary>
        private void AddDomainSpecificUsers(ref IK2Users specificDomainUsers, ref System.Collections.Generic.List<IK2User> returnUserList, int size)
        {
            if (specificDomainUsers != null)
            {
                foreach (IK2User item in specificDomainUsers)
                {
                    if (size != -1)
                    {
                        if (returnUserList.Count != size && !(returnUserList.Contains(item)))
                        {
                            returnUserList.Add(item);
                        }
                    }
                    else
                    {
                        if (!(returnUserList.Contains(item)))
                        {
                            returnUserList.Add(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Merges one domain's groups and skips any whose name is already present, compared
        /// case-insensitively after trimming by GroupExists; there is no size limit.
        /// </summary>
        private void AddDomainSpecificGroups(ref IK2Groups specificDomainGroups, ref System.Collections.Generic.List<IK2Group> returnGroupList)
        {
            if (specificDomainGroups != null)
            {
                foreach (IK2Group item in specificDomainGroups)
                {
                    if (!(GroupExists(ref returnGroupList, item.Name)))
                    {
                        returnGroupList.Add(item);
                    }

                }
            }
        }

        /// <summary>
        /// Same merge rule as AddDomainSpecificUsers: -1 means no limit, otherwise additions stop
        /// while Count equals size, and duplicates are whatever Contains reports for
        /// OrganizationalUnit.
        /// </summary>
        private void AddDomainSpecificOUs(ref OrganizationalUnits specificDomainOUs, ref System.Collections.Generic.List<OrganizationalUnit> returnUserList, int size)
        {
            if (specificDomainOUs != null)
            {
                foreach (OrganizationalUnit item in specificDomainOUs)
                {
                    if (size != -1)
                    {
                        if (returnUserList.Count != size && !(returnUserList.Contains(item)))
                        {
                            returnUserList.Add(item);
                        }
                    }
                    else
                    {
                        if (!(returnUserList.Contains(item)))
                        {
                            returnUserList.Add(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Linear scan, so each call costs O(n) in the list length and merging m groups costs
        /// O(n*m). Both names are trimmed and lowered, so " Sales " matches "sales".
        /// </summary>
        public bool GroupExists(ref List<SourceCode.K2UMI.IK2Group> returnGroupList, string GroupName)
        {
            bool returnVal = false;
            foreach (IK2Group item in returnGroupList)
            {
                if (item.Name.Trim().ToLower() == GroupName.Trim().ToLower())
                {
                    returnVal = true;
                    break;
                }
            }
            return returnVal;
        }

        public string FormatItemName(string name)
        {
            string returnValue = name;
            string domain;
            if (!(name.Contains("\\") | name.Contains("@")))
            {
                domain = this.Domain;
                returnValue = this.Domain + "\\" + name;
            }
            else
            {
                // An index above zero means there is a prefix before the backslash; a name
                // starting with a backslash, or a bare UPN, falls back to this.Domain. For
                // backslash names the prefix found here does not change the returned value.
                if (name.IndexOf("\\") > 0)
                {
                    domain = name.Substring(0, name.IndexOf("\\"));
                }
                else
                {
                    domain = this.Domain;
                }

                try
                {
                    //if they come in as UPNs, adjust the name acordingly
                    //while we could just do a translate and see if it works, the other does this too, no NT API calls
                    if (name.Contains("@") & !(name.Contains("\\")))
                    {
                        string upnSuffix = name.Substring(name.IndexOf("@") + 1);
                        string[] domainSegments = upnSuffix.Split('.');
                        // A null DomainHolder throws here, and the empty catch then returns the
                        // input name unchanged.
                        foreach (var nameDomain in this.DomainHolder)
                        {
                            if (!this.DomainHolder.Contains(nameDomain))
                            {
                                throw new Exception(string.Format("User Principal Name [{0}] does not match against LDAPPath for provider [{1}] .", upnSuffix, nameDomain.Path));
                            }
                            // This is a substring test on the UPN suffix only, so the user part
                            // cannot match; the order of DomainHolder decides which match wins.
                            if (upnSuffix.ToUpper().Contains(nameDomain.Name.ToUpper()))
                            {
                                domain = nameDomain.Name.ToUpper();
                                break;
                            }
                        }

                        // Only the part before the first @ is kept as the account name.
                        name = name.Substring(0, name.IndexOf("@"));
                        returnValue = domain + "\\" + name;
                    }
                }
                catch (Exception ex)
                {
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Gets a list of certficates that have not expired (x5/09)
        /// </summary>
        public System.Collections.Generic.List<byte[]> GetUserCertificates(string UserName)
        {
            try
            {
                // Delegates to newAdum; on failure it logs the error with the user name as context
                // and rethrows the original exception.
                return newAdum.GetUserCertificates(UserName);
            }
            catch (Exception ex)
            {
                ErrorFile.Add("GetUserCertificates", ErrorFileException.AddInfo(ex, "GetUserCertificates(" + UserName + ")"));
                throw;
            }
        }
    }
}
