/*
 * Resolves Active Directory domains, users and groups for the user manager and membership provider
 * interfaces that this partial class implements. PopulateDomainHolder reads the XML data sources
 * into DomainHolder, checking or discovering each domain's LDAP path and NetBIOS name through
 * GetDomainNamePath. Later lookups pass DomainHolder to DSHelper and to the static primary-group
 * helpers, which take the stored credentials from it. ResolveQueueInternal walks destination-queue
 * XML and turns its send-to, manager, peer and exclude rules into one list of lowercase domain
 * user names. The primary-group methods rebuild a group SID from a SID plus a primary group ID and
 * look the group up by that SID. Init must run before ResolveNestedGroups, because it creates the
 * library manager that ResolveNestedGroups delegates to.
 */
using System;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Text;
using System.Xml;
using System.DirectoryServices;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reflection;
using SourceCode.Security.ADManager;
using SourceCode.Hosting.Server.Interfaces;

namespace ADUM
{
    public partial class K2UserManager2 : SourceCode.K2UMI.IK2UserManager2, SourceCode.K2UMI.IK2UserManager3, SourceCode.Hosting.Server.Interfaces.IMembershipProvider
    {

        #region "Filter Constants"

        // Vars for custom attribute filters:
        internal const string FILTER_USER = "(&(objectClass=user)(objectCategory=person)(objectSid=*)(!samAccountType:1.2.840.113556.1.4.804:=3)(!userAccountControl:1.2.840.113556.1.4.804:=2))";
        /// <summary>
        /// The 1.2.840.113556.1.4.804 matching rule is a bitwise OR test. With the value 14 (2 + 4
        /// + 8), it matches a group whose groupType has any of those three bits set.
        /// </summary>
        internal const string FILTER_GROUP = "(&(objectCategory=group)(groupType:1.2.840.113556.1.4.804:=14))";
        /// <summary>
        /// The 1.2.840.113556.1.4.803 matching rule is a bitwise AND test. 2147483648 is the top
        /// bit of the 32-bit groupType, the bit Active Directory sets on security groups.
        /// GetPrimaryGroupName uses this filter when OnlyUseSecurityGroups is true.
        /// </summary>
        internal const string FILTER_SECURITY_GROUP = "(&(objectcategory=group)(groupType:1.2.840.113556.1.4.803:=2147483648))";
        internal const string FILTER_OU = "(objectClass=organizationalUnit)";
        internal const string FILTER_OUGROUP = "(&(objectCategory=group)(groupType:1.2.840.113556.1.4.804:=14))";
        /// <summary>
        /// Same text as FILTER_USER. The final clause uses the bitwise OR rule on
        /// userAccountControl bit 2, the disabled-account flag, so disabled accounts are left out.
        /// </summary>
        internal const string FILTER_OUUSER = "(&(objectClass=user)(objectCategory=person)(objectSid=*)(!samAccountType:1.2.840.113556.1.4.804:=3)(!userAccountControl:1.2.840.113556.1.4.804:=2))";
        /// <summary>
        /// This is the in-chain matching rule fragment. It is meant to sit between an attribute
        /// name and a distinguished name, so that membership is followed through nested groups.
        /// </summary>
        internal const string NESTED_USERS = ":1.2.840.113556.1.4.1941:=";

        #endregion

        private const string REF_PREF = "LDAP://";

        /// <summary>
        /// Holds the raw XML that PopulateDomainHolder parses, one DataSource element per domain.
        /// </summary>
        private string ConfigFile;
        /// <summary>
        /// Filled by PopulateDomainHolder, one entry per accepted data source. Each entry carries
        /// an upper-cased path, a NetBIOS name and optional credentials, and the entries are passed
        /// to DSHelper and the static helpers on every lookup.
        /// </summary>
        public List<Domain> DomainHolder = new List<Domain>();
        public string Domain;
        public bool GetNestedGroups;
        public bool ReturnAllUsersInNestedGroups;
        private bool IgnoreForeignPrincipals;
        private bool IgnoreUserGroups;
        private bool searchCharLimitIgnored;

        // Set this value to true if the results should be searched across all domains
        public bool MultiDomain;

        private string mLDAPString;
        private string _dataSources;
        /// <summary>
        /// Created in Init. ResolveNestedGroups dereferences it, so Init has to run before that
        /// call.
        /// </summary>
        private SourceCode.Security.ADManager.K2UserManager2 newAdum;

        public int RetryCount;
        public LogLevel LoggingLevel;

        private Translate InternalTranslate = new Translate();
        private Boolean RaiseErrors;
        private Boolean TranslateWithDirectoryServices;
        private int SearchLimit;
        public bool UseEndsWith;
        public bool LoadSearchProperties;
        public bool AllowUPNInSamAccName;

        /// <summary>
        /// This field is static, so setting it on one instance changes the group filter used by
        /// GetPrimaryGroupName for all instances.
        /// </summary>
        public static bool OnlyUseSecurityGroups = false;
        /// <summary>
        /// A negative one-second TimeSpan is the DirectorySearcher default for ClientTimeout, which
        /// means the client waits without limit.
        /// </summary>
        public static System.TimeSpan DirectorySearchTimeout = new System.TimeSpan(0, 0, -1);
        public static string LDAPPrefix = string.Empty;

        /// <summary>
        /// Sets both the translator and the library manager to the DirectoryServices translation
        /// type, so both translate names the same way.
        /// </summary>
        public void Init()
        {
            var argeTranslationType = SourceCode.Security.ADManager.K2UserManager2.eTranslationType.DirectoryServices;
            this.InternalTranslate.Initialize(argeTranslationType);
            this.newAdum = new SourceCode.Security.ADManager.K2UserManager2(argeTranslationType);
        }

        /// <summary>
        /// A "/" inside a DN would be read as a path separator in an ADsPath, so it is re-escaped
        /// as "\2F" before binding. RefreshCache forces the bind at once. A bind or load failure is
        /// only logged, and the entry is returned even so, so callers can get an entry whose later
        /// property reads fail.
        /// </summary>
        public DirectoryEntry GetDirectoryEntry(string path)
        {
            // get rid of escape characters (except when escaping "/", when you should escape a second time)
            LDAPPath ldap = new LDAPPath(path);
            ldap.Escape("/", "\\2F");
            path = ldap.GetPath();

            DirectoryEntry directoryEntry = DSHelper.GetDirectoryObject(path, this.DomainHolder);
            try
            {
                directoryEntry.RefreshCache();
            }
            catch (Exception ex)
            {
                ErrorFile.LogErrorMessage("GetDirectoryEntry", ErrorFileException.AddInfo(ex, "GetDirectoryEntry(" + path + ")"));
            }
            return directoryEntry;
        }

        /// <summary>
        /// Parses a "key=value;key=value" string. The text is split at the first "=", so
        /// "Password=a=b" gives the value "a=b", and a token with no "=" gives the value "". For
        /// duplicate keys the first one wins. A trailing ";" adds a key "" with an empty value.
        /// StringDictionary keys are case-insensitive.
        /// </summary>
        public StringDictionary LoadCS(string s)
        {
            StringDictionary csList = new StringDictionary();

            string[] csArray = s.Split(';');

            for (int i = 0; i <= csArray.Length - 1; i++)
            {
                string token = csArray[i];
                int indexOfChar = token.IndexOf("=");
                string key;
                string value;
                if (indexOfChar >= 0)
                {
                    key = token.Substring(0, indexOfChar).Trim();
                    value = token.Substring(indexOfChar + 1).Trim();
                }
                else
                {
                    key = token.Trim();
                    value = "";
                }
                if (!csList.ContainsKey(key))
                {
                    csList.Add(key, value);
                }
            }

            return csList;
        }

        public StringDictionary LoadLDAPPath(string path)
        {
            string ldap = path.Substring(path.LastIndexOfAny("/".ToCharArray()) + 1);
            StringDictionary csList = new StringDictionary();

            string[] csArray = ldap.Split(',');

            for (int i = 0; i <= csArray.Length - 1; i++)
            {
                string token = csArray[i];
                int indexOfChar = token.IndexOf("=");
                string key;
                string value;
                if (indexOfChar >= 0)
                {
                    key = token.Substring(0, indexOfChar).Trim();
                    value = token.Substring(indexOfChar + 1).Trim();
                }
                else
                {
                    key = token.Trim();
                    value = "";
                }
                // Repeated RDN keys keep only their first value. "DC=corp,DC=com" stores DC as
                // "corp" only.
                if (!csList.ContainsKey(key))
                {
                    csList.Add(key, value);
                }
            }
            return csList;
        }

        private bool ValidateUPNAgainsLDAPPath(string userPrincipalName)
        {
            string[] csArray = userPrincipalName.Substring(userPrincipalName.IndexOf("@") + 1).Split('.');
            return false;
        }

        /// <summary>
        /// Every DataSource node needs NetBiosName and Path attributes. If either is missing, a
        /// NullReferenceException ends the whole load and is rethrown as a plain Exception carrying
        /// only its message.
        /// </summary>
        private void PopulateDomainHolder()
        {
            try
            {
                XmlDocument d = new XmlDocument();
                string netBiosName = "";
                string path = "";
                string userNameString = null;
                string passwordString = null;
                // load the Xml data sources:
                d.LoadXml(_dataSources);
                // Get the NETBIOS name out:
                XmlNodeList nodes = d.SelectNodes("//DataSource");

                if (Information.IsNothing(nodes) == false && nodes.Count > 0)
                {
                    foreach (XmlNode node in nodes)
                    {
                        netBiosName = node.Attributes["NetBiosName"].Value.Trim();
                        path = node.Attributes["Path"].Value.Trim();

                        // If UserName or Password is missing, both are set to null, so a domain
                        // never keeps a user name without a password.
                        try
                        {
                            // Get the credentials for lookup:
                            userNameString = node.Attributes["UserName"].Value.Trim();
                            passwordString = node.Attributes["Password"].Value.Trim();
                        }
                        catch (Exception)
                        {
                            userNameString = null;
                            passwordString = null;
                        }

                        // Determine the domain LDAP Path:
                        if (path.Trim().ToUpper() == "DEFAULT" | (path.Trim().Length == 0))
                        {
                            // For a DEFAULT or empty path, GetDomainNamePath finds the current
                            // domain. The path and name it finds are written back onto the node in
                            // the local XmlDocument d, and _dataSources itself is left as it was.
                            if (GetDomainNamePath(ref path, ref netBiosName) == true)
                            {
                                DomainHolder.Add(new Domain(path.ToUpper(), netBiosName, userNameString, passwordString));
                                // Update the LDAP Path:
                                node.Attributes["NetBiosName"].Value = netBiosName.Trim();
                                node.Attributes["Path"].Value = path;
                            }
                        }
                        else
                        {
                            // A data source that fails validation is left out of DomainHolder.
                            // GetDomainNamePath has already logged the reason, and loading goes on
                            // with the next node.
                            if (GetDomainNamePath(ref path, ref netBiosName) == true)
                            {
                                DomainHolder.Add(new Domain(path.ToUpper(), netBiosName, userNameString, passwordString));
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Returns true when Path and Name can be used, and false after logging any failure to
        /// ErrorFile. Both ref arguments can be changed even when the result is false.
        /// </summary>
        public bool GetDomainNamePath(ref string Path, ref string Name)
        {
            try
            {
                // Get the domain LDAP path and Netbios name (the name that should be used to create the distinguished name):
                if (Path.Trim().Length == 0 | Path.Trim().ToUpper() == "DEFAULT")
                {
                    // The DSHelper gets this instance's DomainHolder so that it works from the
                    // domains loaded so far when finding the default domain.
                    DSHelper dsHelper = new DSHelper(DSHelper.DSHelperNewOptionsEnum.DefaultLDAPDomain);
                    dsHelper.DomainHolder = this.DomainHolder;
                    Path = DSHelper.ADPath + dsHelper.ADServer;
                    Name = dsHelper.GetDomainName(Path);
                    // A name returned as "CORP\" becomes "CORP".
                    if (Name.EndsWith("\\"))
                    {
                        Name = Name.Substring(0, Name.Trim().Length - 1);
                    }
                }
                else
                {
                    if ((Strings.InStr(Path.ToUpper(), REF_PREF, CompareMethod.Binary) <= 0) & (Strings.InStr(Path.ToUpper(), "GC://", CompareMethod.Binary) <= 0) || Strings.InStr(Path.ToUpper(), "DC=", CompareMethod.Binary) <= 0)
                    {
                        throw new Exception("The Domain Path(\"" + Path + "\") is not in the Correct Format: \"LDAP://DC=DOMAIN1,DC=COM\", please contact your System Administrator.");
                    }
                    if (Name.Trim().Length == 0)
                    {
                        throw new Exception("The NETBIOS name was not entered for the specified domain: \"" + Path + "\", please contact your System Administrator.");
                    }
                }
                return true;
            }
            catch (Exception exc)
            {
                ErrorFile.Add("GetDomainNamePath", ErrorFileException.AddInfo(exc, "GetDomainNamePath(Path: " + Path + ", Name: " + Name + ")"));
                return false;
            }
        }

        // This is the method that provides the functionality of the Provider...
        private ArrayList ResolveQueueInternal(string QueueData)
        {
            try
            {

                // One DSHelper is reused for every item. The sendtomanager and sendtopeers
                // branches change its ADServer to the domain controller of the current item.
                DSHelper dsHelper = new DSHelper(DSHelper.DSHelperNewOptionsEnum.DefaultLDAPDomain);
                dsHelper.DomainHolder = this.DomainHolder;
                InternalSharedClasses.CDestinationQueues queues = new ADUM.InternalSharedClasses.CDestinationQueues(DSHelper.K2Context.Server);
                ArrayList Included = new ArrayList();
                ArrayList Excluded = new ArrayList();
                queues.XML = QueueData;
                DirectoryEntry manager = null;
                // Walks queues, then behaviours, then items. The behaviour type and item type are
                // compared in lowercase, and an unknown type of either kind is skipped without
                // error.
                foreach (InternalSharedClasses.CDestinationQueue queue in queues)
                {
                    foreach (InternalSharedClasses.CSendToBehaviour behav in queue.SendToBehaviours)
                    {
                        foreach (InternalSharedClasses.CSendToItem item in behav.SendToItems)
                        {
                            // Included and Excluded hold lowercase names checked with IndexOf, so
                            // each name appears at most once. Each check is a linear scan of the
                            // list.
                            Collection colUsers = new Collection();
                            string name;
                            switch (behav.Type.ToLower())
                            {

                                case "sendto":
                                    // loop through the Users belonging to this item
                                    // and add them to the array...
                                    string itemType = item.Type.ToLower();
                                    switch (itemType)
                                    {
                                        case "group":
                                        case "organizationalunit":
                                            try
                                            {
                                                // its a group
                                                foreach (object o in GetUsers(item.Path))
                                                {
                                                    name = Conversions.ToString(o);
                                                    if (Included.IndexOf(name.ToLower()) < 0)
                                                    {
                                                        // its not already in the list, add it
                                                        Included.Add(name.ToLower());
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // In the send-to path, any failure to expand a group
                                                // or OU stops the whole resolution. The exclude
                                                // branch, by contrast, swallows the same kind of
                                                // failure.
                                                throw new Exception(ex.Message);
                                            }

                                            break;
                                        case "user":
                                            // its a user
                                            name = item.Name;
                                            name = GetDomainUserName(name, item.Path); // includes domain prefix
                                            if (Included.IndexOf(name.ToLower()) < 0)
                                            {
                                                // its not already in the list, add it
                                                Included.Add(name.ToLower());
                                            }
                                            break;
                                    }

                                    break;
                                case "sendtomanager":
                                    // get the manager for this item
                                    dsHelper.ADServer = DSHelper.GetDCName(item.Path);
                                    switch (item.Type.ToLower())
                                    {
                                        case "group":
                                        case "organizationalunit":
                                            // its a group, get the mgr
                                            manager = dsHelper.GetManager(item.Path);
                                            break;
                                        case "user":
                                            // it's a user
                                            name = item.Name;
                                            name = GetDomainUserName(name, item.Path);
                                            using (DirectoryEntry user = dsHelper.GetUser(name))
                                            {
                                                if (Information.IsNothing(user) == false)
                                                {
                                                    // provide the path to the user, not its container... otherwise the mgr retrieval will break!
                                                    manager = dsHelper.GetManager(user.Path);
                                                }
                                            }
                                            break;
                                    }

                                    // manager stays null when the user or manager cannot be found,
                                    // and then nothing is added for this item.
                                    if (manager != null)
                                    {
                                        // add this manager to the included collection
                                        name = GetProperty(manager, "samAccountName");
                                        // The domain prefix is taken from the manager's
                                        // distinguishedName, not from the item's path, so a
                                        // manager in another domain gets that domain's prefix.
                                        name = GetDomainUserName(name, GetProperty(manager, "distinguishedName"));
                                        if (Included.IndexOf(name.ToLower()) < 0)
                                        {
                                            Included.Add(name.ToLower());
                                        }
                                    }

                                    break;
                                case "sendtopeers":

                                    string peerType = item.Type.ToLower();
                                    switch (peerType)
                                    {
                                        case "organizationalunit":
                                        case "group":
                                            try
                                            {
                                                // its a group
                                                foreach (object o in GetUsers(item.Path))
                                                {
                                                    name = Conversions.ToString(o);
                                                    if (Included.IndexOf(name.ToLower()) < 0)
                                                    {
                                                        // its not already in the list, add it
                                                        Included.Add(name.ToLower());
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                throw new Exception(ex.Message);
                                            }

                                            break;
                                        case "user":
                                            // its a user
                                            name = item.Name;
                                            name = GetDomainUserName(name, item.Path);
                                            // The user is put on the exclude list so that the user
                                            // does not appear among their own peers after the
                                            // final removal.
                                            if (Excluded.IndexOf(name.ToLower()) < 0)
                                            {
                                                // not already in the list, add it
                                                Excluded.Add(name.ToLower());
                                            }
                                            // its a user
                                            // now get the peers for this user

                                            dsHelper.ADServer = DSHelper.GetDCName(item.Path);
                                            using (DirectoryEntry user = dsHelper.GetUser(name))
                                            {
                                                // trim off the user's part of the LDAP path
                                                string group = user.Path.Replace(user.Name + ",", "");
                                                // get the peers
                                                SearchResultCollection users = dsHelper.GetUsers(group);
                                                foreach (SearchResult sr in users)
                                                {
                                                    name = GetProperty(sr, "samAccountName");
                                                    name = GetDomainUserName(name, GetProperty(sr, "distinguishedName"));
                                                    if (Included.IndexOf(name.ToLower()) < 0)
                                                    {
                                                        // not already in the list, add it
                                                        Included.Add(name.ToLower());
                                                    }
                                                }

                                                if (!Information.IsNothing(users))
                                                {
                                                    users.Dispose();
                                                    users = null;
                                                }
                                            }

                                            break;
                                    }

                                    break;
                                case "exclude":

                                    string exType = item.Type.ToLower();
                                    switch (exType)
                                    {
                                        case "organizationalunit":
                                        case "group":
                                            // Failures while expanding an exclude group or OU are
                                            // ignored. The resolution goes on, and fewer names get
                                            // excluded.
                                            try
                                            {
                                                // its a group
                                                foreach (object o in GetUsers(item.Path))
                                                {
                                                    name = Conversions.ToString(o);
                                                    if (Excluded.IndexOf(name.ToLower()) < 0)
                                                    {
                                                        // its not already in the list, add it
                                                        Excluded.Add(name.ToLower());
                                                    }
                                                }
                                            }
                                            catch (Exception)
                                            {
                                            }
                                            break;
                                        case "user":
                                            // its a user
                                            name = item.Name;
                                            name = GetDomainUserName(name, item.Path);
                                            if (Excluded.IndexOf(name.ToLower()) < 0)
                                            {
                                                // not already in the list, add it
                                                Excluded.Add(name.ToLower());
                                            }
                                            break;
                                    }

                                    break;
                            }
                            // The manager entry is released after every item, so the manager found
                            // for one item is never carried over to the next.
                            if (manager != null)
                            {
                                manager.Close();
                                manager.Dispose();
                                manager = null;
                            }
                        }
                    }
                }

                // now remove any users who are in the "exclude" group
                foreach (object o in Excluded)
                {
                    string name = Conversions.ToString(o);
                    Included.Remove(name.ToLower());
                }

                return Included;


            }
            catch (Exception ex)
            {
                // The full queue XML is written to the log, and the caller gets only a generic
                // message pointing to that log.
                ErrorFile.Add("ResolveQueueInternal", ErrorFileException.AddInfo(ex, "ResolveQueueInternal(" + QueueData + ")"));
                throw new Exception("ResolveQueueInternal: The Queue data could not be resolved, please consult the ADUMError.log file.");
            }
        }

        private K2Group ResolveNestedGroups(String Name, ref ArrayList ParentGroupCollection)
        {
            // Delegates to the library manager created in Init. The cast through object is checked
            // at run time.
            return (K2Group)(object)newAdum.ResolveNestedGroups(Name, ref ParentGroupCollection);
        }

        // Replaces any characters that have special meaning in an LDAP search filter.
        internal static String EscapeSearchFilter(string filter)
        {
            // Leading and trailing wildcards are taken off before escaping, so they stay wildcards
            // instead of turning into an escaped literal asterisk. Asterisks inside the string are
            // escaped. A filter of just "*" counts only as a leading star and shrinks to an empty
            // string before escaping.
            string result = filter;

            // get rid of leading and trailing stars (we add them back in later):
            bool leadingStar = filter.StartsWith("*");
            bool trailingStar = filter.Length > 1 && filter.EndsWith("*");
            // Substring only runs when there is a star to take off.
            result = leadingStar ? result.Substring(1) : result;
            // This runs on the already shortened result.
            result = trailingStar ? result.Substring(0, result.Length - 1) : result;

            // For "*smith", leadingStar is true and trailingStar is false. "smith" is escaped
            // here, and the star is then put back in front to give "*smith".
            result = DSHelper.EscapeFilterChars(result);

            // Put leading and trailing stars back in:
            result = (string)Interaction.IIf(leadingStar, "*" + result, result);
            result = (string)Interaction.IIf(trailingStar, result + "*", result);
            return result;
        }

        public static string GetPrimaryGroupName(string UserDN, int PrimaryGroupID, List<Domain> DomainHolder)
        {
            DirectoryEntry dirEntry = null;
            try
            {
                // LDAPPrefix is static, so this assignment changes the value for every instance.
                LDAPPrefix = REF_PREF;
                SourceCode.Security.ADManager.ProtocolTransition pt = new ProtocolTransition();
                foreach (Domain domain in DomainHolder)
                {
                    // Picks the first loaded domain whose domain component matches the user's DN,
                    // then binds to that domain root with the stored credentials.
                    if (GetDCName(domain.Path.Trim()).ToLower() == GetDCName(UserDN).ToLower())
                    {
                        dirEntry = new DirectoryEntry(domain.Path, domain.UserName, domain.Password, AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer);
                        break;
                    }
                }

                if (dirEntry == null)
                {
                    throw new Exception("Primary Group could not be resolved for UserDN: " + UserDN + " as the LDAP Entry could not be found in the K2Server.Config file.");
                }

                // This reads the objectSID of the domain object itself. That SID is the prefix
                // that the primary group's RID is appended to.
                byte[] objectSID = (byte[])dirEntry.Properties["objectSID"].Value;

                int rid = (int)PrimaryGroupID;

                // A SID is 8 header bytes followed by 4 bytes per sub-authority. For a 24-byte
                // domain SID, newSID is 28 bytes, and byte 1, the sub-authority count, becomes (28
                // - 8) / 4 = 5.
                byte[] newSID = new byte[objectSID.Length + 3 + 1];
                Array.Copy(objectSID, newSID, objectSID.Length);

                // BitConverter.GetBytes gives the RID in machine byte order, which is
                // little-endian on common platforms and matches the layout of SID sub-authorities.
                Array.Copy(BitConverter.GetBytes(rid), 0, newSID, objectSID.Length, 4);
                newSID[1] = Convert.ToByte((newSID.Length - 8) / 4);
                // The backslash-prefixed lowercase hex form, such as "\01\05...", lets the binary
                // SID be matched inside an LDAP filter.
                string itemSidHexString = ConvertToOctetString(newSID, true);
                string primaryGrp = "";
                using (DirectorySearcher ds = new DirectorySearcher(dirEntry))
                {
                    if (OnlyUseSecurityGroups)
                    {
                        // This filter combines FILTER_SECURITY_GROUP with the SID test, and the
                        // else branch combines FILTER_GROUP.
                        ds.Filter = "(&(&(objectcategory=group)(groupType:1.2.840.113556.1.4.803:=2147483648))(ObjectSid=" + itemSidHexString + "))";
                    }
                    else
                    {
                        ds.Filter = "(&(&(objectCategory=group)(groupType:1.2.840.113556.1.4.804:=14))(ObjectSid=" + itemSidHexString + "))";
                    }
                    ds.PropertiesToLoad.Add("name");
                    ds.SearchScope = SearchScope.Subtree;
                    ds.ClientTimeout = DirectorySearchTimeout;
                    SearchResult sr = ds.FindOne();
                    if (sr != null)
                    {
                        primaryGrp = sr.Properties["name"][0].ToString();
                    }
                    // dirEntry is set to null after it is disposed, so the finally block does not
                    // dispose it a second time.
                    dirEntry.Dispose();
                    dirEntry = null;
                    sr = null;
                }
                return primaryGrp;
            }
            catch (Exception ex)
            {
                try
                {
                    // Only timeout failures are logged. Every failure returns "", so callers
                    // cannot tell "no primary group" apart from "lookup failed".
                    if (ex.Message.Contains("timeout period"))
                    {
                        ErrorFile.Add("GetUser", ErrorFileException.AddInfo(ex, "GetPrimaryGroupName(PrimaryGroupID: " + Conversions.ToString(PrimaryGroupID) + ")"));
                    }
                }
                catch (Exception)
                {
                }
                return "";
            }
            finally
            {
                if (dirEntry != null)
                {
                    dirEntry.Dispose();
                }
            }

        }

        /// <summary>
        /// Returns "DOMAIN\samAccountName" for the primary group, or "" when the group cannot be
        /// read. Note that CreatePrimaryGroupSID overwrites the last four bytes of the objectSid
        /// array passed in.
        /// </summary>
        public static string GetPrimaryGroupName(String domain, Byte[] objectSid, int primaryGroupId, List<Domain> DomainHolder)
        {
            int groupRID = (int)primaryGroupId;

            Byte[] RIDSid = CreatePrimaryGroupSID(objectSid, groupRID);

            // "<SID=hex>" is the Active Directory binding syntax that finds an object by its SID
            // rather than by its DN.
            string groupSearchString = string.Format("LDAP://<SID={0}>", BuildOctetString(RIDSid));
            SourceCode.Security.ADManager.ProtocolTransition provider = new ProtocolTransition();

            string userName = null;
            string passwordString = null;
            // Replacing "\\" removes a leading double backslash, so "\\CORP" is looked up as
            // "CORP" when the credentials are taken from DomainHolder.
            DSHelper.GetLDAPConnectionDataFromDomain(domain.Replace("\\\\", ""), DomainHolder, out userName, out passwordString);

            using (DirectoryEntry primaryGroup = new DirectoryEntry(provider.GetPath(groupSearchString, DomainHolder.ConvertAll<SourceCode.Security.ADManager.Domain>((new Converter<Domain, SourceCode.Security.ADManager.Domain>(Translate.ConvertDomains))), domain), userName, passwordString, AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer))
            {
                if (!domain.EndsWith("\\"))
                {
                    domain = domain + "\\";
                }
                // DirectoryEntry binds lazily, so a bad path or bad credentials only fails inside
                // GetProperty and ends up as "".
                try
                {
                    string name = GetProperty(primaryGroup, "samAccountName");
                    return domain + name;
                }
                catch (Exception e)
                {
                    return "";
                }
            }
        }

        public static string GetPrimaryGroupNameWithServer(String domain, byte[] objectSid, int primaryGroupId, string servername, List<Domain> DomainHolder)
        {
            int groupRID = (int)primaryGroupId;

            byte[] RIDSid = CreatePrimaryGroupSID(objectSid, groupRID);

            string groupSearchString = string.Format(REF_PREF + servername + "/<SID={0}>", K2UserManager2.BuildOctetString(RIDSid));
            SourceCode.Security.ADManager.ProtocolTransition provider = new ProtocolTransition();

            string userName = null;
            string passwordString = null;
            DSHelper.GetLDAPConnectionDataFromDomain(domain.Replace("\\\\", ""), DomainHolder, out userName, out passwordString);

            using (DirectoryEntry primaryGroup = new DirectoryEntry(provider.GetPath(groupSearchString, DomainHolder.ConvertAll<SourceCode.Security.ADManager.Domain>((new Converter<Domain, SourceCode.Security.ADManager.Domain>(Translate.ConvertDomains))), domain), userName, passwordString, AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer))
            {
                if (!domain.EndsWith("\\"))
                {
                    domain = domain + "\\";
                }
                try
                {
                    string name = K2UserManager2.GetProperty(primaryGroup, "samAccountName");
                    return domain + name;
                }
                catch (Exception e)
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Writes the RID over the last four bytes of userSid itself and returns that same array,
        /// which replaces the user's own RID. For primaryGroupID 513 (0x201), the last four bytes
        /// become 01 02 00 00. The sub-authority count is left as it is.
        /// </summary>
        public static byte[] CreatePrimaryGroupSID(byte[] userSid, int primaryGroupID)
        {
            byte[] RIDBytes = BitConverter.GetBytes(primaryGroupID);
            for (int i = RIDBytes.Length - 1; i >= 0; i += -1)
            {
                userSid.SetValue(RIDBytes[i], userSid.Length - (RIDBytes.Length - i));
            }

            return userSid;
        }

        /// <summary>
        /// Gives uppercase hex with no separators, such as {0x01, 0xAB} giving "01AB", which is the
        /// form the "&lt;SID=...&gt;" binding expects.
        /// </summary>
        public static string BuildOctetString(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i <= bytes.Length - 1; i++)
            {
                sb.Append(bytes[i].ToString("X2"));
            }
            return sb.ToString();
        }

        internal static String GetOUFromLDAPPath(String sLDAPPath)
        {
            // e.g. new ldap path: LDAP://CN=User Name,OU=All Users,OU=Test Users,DC=domain,DC=com
            try
            {
                // The path is upper-cased from here on, so the returned OU name is upper-case too.
                if (sLDAPPath.ToUpper().Contains(REF_PREF))
                {
                    sLDAPPath = sLDAPPath.ToUpper().Substring(7);
                }
                if (sLDAPPath.ToUpper().Contains("OU="))
                {
                    sLDAPPath = sLDAPPath.ToUpper().Substring(sLDAPPath.IndexOf("OU="));
                }
                else
                {
                    return null;
                }
                foreach (String s in sLDAPPath.Split(','))
                {
                    String[] sSplits = s.Split('=');
                    if (sSplits[1] != null)
                    {
                        return sSplits[1];
                    }
                }
                return null;
            }
            catch (Exception e)
            {
                return "";
            }
        }

        /// <summary>
        /// The public overloads always give lowercase hex. Only the private overload lets a caller
        /// choose uppercase.
        /// </summary>
        public static String ConvertToOctetString(byte[] values)
        {
            return ConvertToOctetString(values, false, false);
        }

        public static String ConvertToOctetString(byte[] values, bool isAddBackslash)
        {
            return ConvertToOctetString(values, isAddBackslash, false);
        }

        /// <summary>
        /// Each byte gets the optional prefix and then two hex digits. With isAddBackslash true,
        /// {0x01, 0xAB} gives "\01\ab", and with false it gives "01ab".
        /// </summary>
        private static string ConvertToOctetString(byte[] values, bool isAddBackslash, bool isUpperCase)
        {
            string prefix;
            if (isAddBackslash)
            {
                prefix = "\\";
            }
            else
            {
                prefix = String.Empty;
            }

            string format;
            if (isUpperCase)
            {
                format = "X2";
            }
            else
            {
                format = "x2";
            }

            StringBuilder builder = new StringBuilder(values.Length * 2);
            for (int index = 0, loopTo = values.Length - 1; index <= loopTo; index++)
            {
                builder.Append(prefix);
                builder.Append(values[index].ToString(format));
            }

            return builder.ToString();
        }

    }

}
