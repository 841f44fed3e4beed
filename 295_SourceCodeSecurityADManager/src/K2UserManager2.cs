/*
 * Resolves Active Directory identities for the user-manager interfaces. It follows "memberof"
 * links breadth-first to list the groups above an identity, and it reads a user's token groups as
 * account names. It also gathers nested and cross-domain group names, including memberships held
 * through foreign security principals, and it reads user certificates. Nearly every lookup goes
 * through DomainHolder, which maps a domain name or a DN suffix to an LDAP path and credentials,
 * so that list must be filled before any call. Names move between "DOMAIN\name" form and
 * distinguished names through Secur32 or a Translation object. RetryCount, DirectorySearchTimeout
 * and the boolean switches decide how far lookups go and whether inner failures are rethrown or
 * only logged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Security.Principal;
using SourceCode.K2UMI;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Security.ADManager
{
	/// <summary>
	/// Per-instance settings plus the DomainHolder list drive every lookup, and the static
	/// LoggingLevel is shared by all instances. Several interface members throw
	/// NotSupportedException, so only GetContainers, GetUserCertificates and the internal resolvers
	/// do real work.
	/// </summary>
	[Serializable]
    [System.CLSCompliant(true)]
    public class K2UserManager2 : IK2UserManager, IK2UserManager3, IDisposable
	{
        #region Search Filters
		/// <summary>
		/// Matches person objects of class user that carry an objectSid, and excludes objects
		/// through two bitwise-OR matching-rule clauses (OID ending .804). GetUserCertificates ANDs
		/// this filter with a distinguishedName clause, so only an object passing all of these
		/// clauses is returned.
		/// </summary>
		internal const string FILTER_USER = "(&(objectClass=user)(objectCategory=person)(objectSid=*)(!samAccountType:1.2.840.113556.1.4.804:=3)(!userAccountControl:1.2.840.113556.1.4.804:=2))";
		/// <summary>
		/// ResolveNestedGroups writes the FILTER_GROUP text inline instead of using the constant,
		/// so a change to it must be repeated there.
		/// </summary>
		internal const string FILTER_GROUP = "(&(objectCategory=group)(groupType:1.2.840.113556.1.4.804:=14))";
		/// <summary>
		/// Uses the bitwise-AND matching rule (OID ending .803) on grouptype, whereas FILTER_GROUP
		/// uses the bitwise-OR rule. ResolveNestedGroups picks this filter when
		/// OnlyUseSecurityGroups is true.
		/// </summary>
		internal const string FILTER_SECURITY_GROUP = "(&(objectcategory=group)(grouptype:1.2.840.113556.1.4.803:=-2147483648))";
        #endregion

        /// <summary>
        /// Already upper case, so it can be compared against the upper-cased strings built in
        /// GetDCName. GetDCName's Substring(7) removes exactly its seven characters.
        /// </summary>
        private const string REF_PREF = "LDAP://";


        #region IDisposable
        /// <summary>
        /// Runs the managed cleanup and then suppresses finalization, so the finalizer does not
        /// repeat the work on an instance already disposed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this); 
        }

        /// <summary>
        /// The finalizer passes false, so it only drops the references below and does not call
        /// Clear on lists that other code may still hold.
        /// </summary>
        ~K2UserManager2()
        {
            this.Dispose(false);
        }


        /// <summary>
        /// This method will dispose the user supplied objects
        /// </summary>
        /// <param name="disposing">true if an object is being disposed else false</param>
        protected void Dispose(bool disposing)
        {
            // With disposing true, the lists are emptied in place first. DomainHolder is a public
            // field, so any other holder of the same list object sees it emptied too.
            if (disposing)
            {
                if (this.DomainHolder != null)
                {
                    this.DomainHolder.Clear();
                }

                if (this.ExcludedUsers != null)
                {
                    this.ExcludedUsers.Clear();
                }

                if (!string.IsNullOrEmpty(this.Domain))
                {
                    this.Domain = String.Empty;
                }

                if (!string.IsNullOrEmpty(this.LDAPPath))
                {
                    this.LDAPPath = String.Empty;
                }
            }

            // These run on both paths. Afterwards every method that loops over DomainHolder throws
            // NullReferenceException, so an instance cannot be reused after Dispose.
            this.DomainHolder = null;
            this.ExcludedUsers = null;
            this.Domain = null;
            this.LDAPPath = null;
        }
        #endregion

        public string LDAPPath { get; set; }

		/// <summary>
		/// CheckDomain prefixes this value to names that lack a backslash. If it is null, the
		/// concatenation treats it as empty and yields "\name".
		/// </summary>
		public string Domain { get; set; }


		public string NetBiosName { get; set; }


        #region Properties
		/// <summary>
		/// Static, so one setting applies to every instance. Code tests it with a bitwise AND
		/// against LogLevel.Debug, so it is treated as a set of flags.
		/// </summary>
		public static LogLevel LoggingLevel = Security.ADManager.LogLevel.Error;
        /// <summary>
        /// Each entry supplies Name, Path, UserName and Password. Name is matched
        /// case-insensitively against the part of "DOMAIN\name" before the backslash. Path is
        /// matched by suffix against the DC components of a DN. When several entries match, list
        /// order decides.
        /// </summary>
        public List<Domain> DomainHolder = new List<Domain>();
	    private List<string> ExcludedUsers = new List<string>();
		/// <summary>
		/// Minus one second by default. It is handed to DirectorySearcher.ClientTimeout, where -1
		/// second means no client-side limit. The foreign-principal retry test compares its Seconds
		/// component with elapsed seconds, and with the default of -1 any elapsed value of 0 or
		/// more counts as exceeding it.
		/// </summary>
		public TimeSpan DirectorySearchTimeout = new TimeSpan(0, 0, -1);
		/// <summary>
		/// -1 disables retries in the foreign-principal loop and in DoRetry. A value n of 0 or more
		/// allows up to n extra attempts after the first one.
		/// </summary>
		public int RetryCount = -1;

		/// <summary>
		/// When true, groups found through cross-domain membership or foreign principals are
		/// resolved recursively. When false, only their names are added, one level deep.
		/// </summary>
		internal bool GetNestedGroups { get; set; }
		/// <summary>
		/// When true, ResolveNestedGroups skips the foreign-security-principal phase for every
		/// other domain.
		/// </summary>
		internal bool IgnoreForeignPrincipals { get; set; }
		internal bool IgnoreUserGroups { get; set; }
		internal bool MultiDomain { get; set; }
		/// <summary>
		/// Chooses between FILTER_SECURITY_GROUP and the broader group filter in
		/// ResolveNestedGroups.
		/// </summary>
		internal bool OnlyUseSecurityGroups { get; set; }
		/// <summary>
		/// Governs the per-item catch blocks: when true they rethrow after logging, and when false
		/// they log and go on to the next item.
		/// </summary>
		internal bool RaiseErrors { get; set; }
        #endregion


		/// <summary>
		/// Basic constructor
		/// </summary>
		public K2UserManager2()
		{
			// Must run before any logging call, and the chained constructor relies on it having
			// run first.
			ErrorFile.Init();
			// DirectoryServices translation is the default. The overloaded constructor replaces it
			// after this one has run.
			this.Translation = new Translation(eTranslationType.DirectoryServices);
		}


		/// <summary>
		/// Constructor to set the Translation Type
		/// </summary>
		public K2UserManager2(eTranslationType translationType) : this()
		{
			// The chained this() call has already set up error logging and built a
			// DirectoryServices Translation. This replaces that Translation with the requested
			// type.
			this.Translation = new Translation(translationType);
		}

		#region Enumerators


		/// <summary>
		/// Translation type
		/// </summary>
        public enum eTranslationType
		{
			/// <summary>
			/// Using p/invoke Secur32.dll
			/// </summary>
			PInvoke,
			/// <summary>
			/// Using System.DirectoryServices
			/// </summary>
			DirectoryServices
		}
		#endregion

        #region IK2UserManager Members
        /// <summary>
        /// Used for name-to-DN translation when a domain's LDAP path has no server part.
        /// ResolveDistributionGroups and GetUserCertificates always use it.
        /// </summary>
        public Translation Translation { get; set; }

        /// <summary>
        /// Not implemented here: every call throws NotSupportedException.
        /// </summary>
        public IK2Groups FindSecurityGroups(string User, string Name, string Description)
        {
            throw new NotSupportedException();
        }

        public IK2Users FindSecurityUsers(string Group, string Name, string Description, string Email, string Manager)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This function takes a Windows Security Account (SID) name and returns user information.
        /// </summary>
        /// <param name="Name">Windows Security Account (SID)</param>
        /// <returns>IK2Group</returns>
        public IK2Group GetGroup(string Name)
        {
            // Despite the summary above, the body returns nothing and only throws
            // NotSupportedException.
            throw new NotSupportedException();
        }

        /// <summary>
        /// This function takes a Windows Security Account (SID) name and returns user information.
        /// </summary>
        /// <param name="Name">Windows Security Account (SID)</param>
        /// <returns>IK2User</returns>
        public IK2User GetUser(string Name)
        {
            // Despite the summary above, the body returns nothing and only throws
            // NotSupportedException.
            throw new NotSupportedException();
        }

        /// <summary>
        /// This function sets starting point for the user manager to load from and a default domain to use 
        /// when retrieving users and groups. It has ben left blank intentionally because the actual functionality 
        /// for this property has been overridden by two new peroperties. The Domain and LDAPPath properties are 
        /// the new means for setting the starting point in Active Directory that the user manager will work with. 
        /// The observant user will notice that these properties are in fact the two different sides of the connection 
        /// string that has always been used to configure the user manager.
        /// </summary>
        /// <param name="ConnectionString"></param>
        public void Init(string ConnectionString)
        {
        }

        /// <summary>
        /// Not used
        /// </summary>
        /// <param name="ConStr"></param>
        /// <returns></returns>
        public string Login(string ConStr)
        {
            // Every call throws NotSupportedException.
            throw new NotSupportedException();
        }

        /// <summary>
        /// This function should not be used to resolve users or groups. 
        /// GetUser() and GetGroups() perform significantly better and will 
        /// return strongly typed results.
        /// </summary>
        /// <param name="Data"></param>
        /// <returns></returns>
        public ArrayList ResolveQueue(string Data)
        {
            // Every call throws NotSupportedException, whatever Data holds.
            throw new NotSupportedException();
        }
        #endregion

        #region IK2UserManager3 Members

        /// <summary>
        /// This function takes an sAMAccountName and returns all the Groups that are in Containers under the Identity provided 
        /// </summary>
        /// <param name="identity">Windows Security Account (SID) FQName</param>
        /// <returns>
        /// Collection of all group IdentityData objects that are in Containers under the Identity provided
        /// </returns>
        public ICollection<IdentityData> GetContainers(SourceCode.Hosting.Server.Interfaces.IdentityReference identity)
        {
            // Collects only groups found above the identity. The starting identity is marked as
            // seen below and so is never reported.
            List<IdentityData> containerCollection = new List<IdentityData>();
            try
            {
                // The first DomainHolder entry whose Name equals the identity's provider name,
                // ignoring case, supplies the starting path. The identity's provider must match a
                // configured domain, because GetPath needs a DN with a "DC=" part to build the
                // first search path.
                string path = String.Empty;
                foreach (Domain domain in this.DomainHolder)
                {
                    if (string.Equals(domain.Name, identity.FullyQualifiedName.ProviderName, StringComparison.OrdinalIgnoreCase))
                    {
                        path = domain.Path;
                        break;
                    }
                }
                // Breadth-first walk. The queue holds accounts still to search, and the
                // case-insensitive set holds every full name already queued. If group G1 lists A
                // and A lists G1, G1 is queued once and A is never re-queued, so the loop ends.
                Queue<Account> accounts = new Queue<Account>();
                HashSet<string> gotAccounts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                Account account = new Account(identity.FullyQualifiedName, path);
                accounts.Enqueue(account);
                gotAccounts.Add(account.FQName.FullName);

                while (accounts.Count > 0)
                {
                    Account accountToResolve = accounts.Dequeue();
                    
                    // Each dequeued account is looked up by sAMAccountName under a path that
                    // GetPath builds from the account's DN. A null result means the account has no
                    // memberof values, or none could be found.
                    ResultPropertyValueCollection results = this.GetContainers(GetPath(accountToResolve.Path), accountToResolve.FQName.Name);
                    if (results != null)
                    {
                        foreach (string item in results)
                        {
                            // GetPath returns an empty string when no configured domain path ends
                            // with this DN's DC components, so parents in unconfigured domains are
                            // skipped.
                            string itemPath = GetPath(item);
                            if (string.IsNullOrEmpty(itemPath))
                            {
                                continue;
                            }
                            // Binds with only a path, so this bind uses the current process's
                            // security context rather than DomainHolder credentials.
                            using (DirectoryEntry containerEntry = new DirectoryEntry(itemPath))
                            {
                                // GetDomainName returns an empty string when no domain matches.
                                // The label is copied from the input identity, so every result
                                // shares its label.
                                string domainName = this.GetDomainName(containerEntry);
                                string objectName = GetProperty(containerEntry, "sAMAccountName");
                                FQName containerFQName = new FQName()
                                {
                                    Label = identity.FullyQualifiedName.Label,
                                    Name = objectName,
                                    ProviderName = domainName
                                };

                                ErrorFile.LogDebugMessage("GetContainers", String.Format(Properties.Resources.ResolveContainer, item, containerFQName.FullName));

                                // Only unseen names are queued and reported. The raw memberof DN
                                // is kept as the account's Path, so its own parents are searched
                                // on a later pass.
                                if (!gotAccounts.Contains(containerFQName.FullName))
                                {
                                    accounts.Enqueue(new Account(containerFQName, item));
                                    gotAccounts.Add(containerFQName.FullName);

                                    // GetProperty returns an empty string for a missing attribute,
                                    // so all four keys are always present.
                                    IDictionary<string, object> memberProperties = new Dictionary<string, object>();
                                    memberProperties.Add("Name", containerFQName.FullName);
                                    memberProperties.Add("Description", GetProperty(containerEntry, "Description"));
                                    memberProperties.Add("Email", GetProperty(containerEntry, "mail"));
                                    memberProperties.Add("DisplayName", GetProperty(containerEntry, "DisplayName"));
                                    if (!string.Equals(containerFQName.FullName, identity.FullyQualifiedName.FullName, StringComparison.OrdinalIgnoreCase))
                                    {
                                        // A fresh FQName is built for the result, and every result
                                        // is typed as a group.
                                        containerCollection.Add(new IdentityData(new FQName
                                        {
                                            Label = identity.FullyQualifiedName.Label,
                                            Name = containerFQName.Name,
                                            ProviderName = containerFQName.ProviderName
                                        }, IdentityType.Group, memberProperties));
                                    }
                                }
                                containerEntry.Close();
                                containerEntry.Dispose();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure during the walk is logged and rethrown, so the caller receives no
                // partial collection.
                ErrorFile.LogErrorMessage("ADManager.GetGroups", ErrorFileException.AddInfo(ex, "GetContainers()"));
                throw;
            }
            return containerCollection;
        }

        /// <summary>
        /// This function takes an sAMAccountName and returns all the containers it is in as a ResultPropertyValueCollection
        /// </summary>
        /// <param name="path">Distinguished name of the identity to resolve</param>
        /// <param name="name">sAMAccountName of the identity to resolve</param>
        /// <returns>Collection of identity names of the group</returns>
        private ResultPropertyValueCollection GetContainers(string path, string name)
        {
            // Stays null when no object has this sAMAccountName or it has no memberof values. The
            // public overload treats null as having no parents.
            ResultPropertyValueCollection strReturn = null;
            using (DirectoryEntry entry = new DirectoryEntry(path))
            {
                // DirectorySearcher searches the whole subtree under path by default. FindOne
                // returns the first match only, so when the subtree holds duplicate
                // sAMAccountNames just one is used.
                using (DirectorySearcher searcher = new DirectorySearcher(entry))
                {
                    searcher.PropertiesToLoad.Add("Name");
                    searcher.PropertiesToLoad.Add("sAMAccountName");
                    searcher.PropertiesToLoad.Add("memberof");
                    // The name is escaped with EscapeFilterValue so that characters such as
                    // parentheses or asterisks cannot change the filter's structure.
                    searcher.Filter = "(sAMAccountName=" + EscapeFilterValue(name) + ")";
                    SearchResult result = searcher.FindOne();
                    if (result != null)
                    {
                        using (DirectoryEntry parentEntry = new DirectoryEntry(result.Path))
                        {
                            if (result.Properties.Contains("memberof"))
                            {
                                // The collection holds the group DNs as strings, which the caller
                                // turns into LDAP paths with GetPath.
                                strReturn = result.Properties["memberof"];
                            }
                        }
                    }
                }
            }
            return strReturn;
        }

        /// <summary>
        /// Resolves AD Security Groups by recursively traversing group membership
        /// </summary>
        /// <param name="name">Group to resolve</param>
        /// <param name="parentGroupCollection">Existing group membership</param>
        /// <returns>Collection of group memberships</returns>
        internal ArrayList ResolveSecurityGroups(string name, ArrayList parentGroupCollection)
        {
            try
            {
                // GetLdapPathFromDomainName needs a backslash in name, and CheckDomain guarantees
                // one by prefixing Domain when it is missing.
                name = this.CheckDomain(name);

                // Get LDAP path from domain name.
                string ldapPath = GetLdapPathFromDomainName(name);


                //Grab the IP Address from the LDAP path
                string ipAddress = GetIPAddressFromLDAP(ldapPath);
                string dn = string.Empty;
                if (!string.IsNullOrEmpty(ipAddress))
                {
                    dn = Secur32.TranslateNameToDN(ldapPath, name, this.DomainHolder);
                }
                else
                {
                    dn = this.Translation.TranslateNameToDN(name, this.DomainHolder);
                }

                // Bitwise test, so debug messages appear whenever the Debug flag is among the
                // LoggingLevel flags.
                if ((LoggingLevel & LogLevel.Debug) == LogLevel.Debug)
                {
                    ErrorFile.Add("ResolveSecurityGroups", String.Format("Translating name from {0} to {1}", name, dn));
                }  

                //Use the LDAP path to get the Username and password for the connection, which is returned by reference. 
                string username = null;
                string password = null;
                // The credentials for the matching domain are returned through the two out
                // parameters.
                ADHelper.GetLDAPConnectionDataFromLDAP(ldapPath, this.DomainHolder, out username, out password);

                using (DirectoryEntry item = new DirectoryEntry(REF_PREF + ipAddress + EscapeFilterChars(dn), username, password, AuthenticationTypes.ReadonlyServer | AuthenticationTypes.Secure))
                {
                    if ((LoggingLevel & LogLevel.Debug) == LogLevel.Debug)
                    {
                        ErrorFile.Add("ResolveSecurityGroups", String.Format("DirectoryEntry initialized"));
                    }

                    using (DirectorySearcher searcher = new DirectorySearcher(item))
                    {
                        if ((LoggingLevel & LogLevel.Debug) == LogLevel.Debug)
                        {
                            ErrorFile.Add("ResolveSecurityGroups", String.Format("DirectorySearcher initialized"));
                        }

                        // The search is rooted at the object itself and pinned to its own DN, so
                        // at most one result comes back.
                        searcher.Filter = "(distinguishedName=" + EscapeSearchFilter(dn) + ")";                           
                        searcher.PropertiesToLoad.AddRange(new string[] { "samAccountname", "distinguishedName" });
                        searcher.ClientTimeout = this.DirectorySearchTimeout;
                        // If nothing is found, FindOne returns null and the GetDirectoryEntry call
                        // throws. The outer catch then logs the error and rethrows it.
                        using (DirectoryEntry userEntry = searcher.FindOne().GetDirectoryEntry())
                        {

                            // tokenGroups is a constructed attribute that is only returned when
                            // asked for explicitly. ExpandTokenGroups requests it again before
                            // reading it.
                            userEntry.RefreshCache(new string[] { "tokenGroups" });
                            if ((LoggingLevel & LogLevel.Debug) == LogLevel.Debug)
                            {
                                ErrorFile.Add("ResolveSecurityGroups", String.Format("UserEntry object refreshed"));
                            }

                            //The token groups identify all the groups the object is bound to, including groups 
                            //nested through multiple groups and ForeignSecurityPrincipals 

                            foreach (System.Security.Principal.IdentityReference identityReference in ExpandTokenGroups(userEntry).Translate(typeof(NTAccount)))
                            {
                                // Translate(typeof(NTAccount)) does not force success, so SIDs
                                // that cannot be mapped stay SecurityIdentifier objects. The "is
                                // NTAccount" test below routes those to the debug log.
                                try
                                {
                                    if (identityReference is NTAccount)
                                    {
                                        // Drops any name that contains "BUILTIN" anywhere,
                                        // compared case-sensitively.
                                        if (!identityReference.Value.Contains("BUILTIN"))
                                        {
                                            ErrorFile.LogDebugMessage("ResolveSecurityGroups", String.Format("Adding account '{0}' to collection.", identityReference.Value.ToString()));
                                            // ArrayList.Contains compares strings
                                            // case-sensitively, so names that differ only in case
                                            // are both added.
                                            if (!parentGroupCollection.Contains(identityReference.Value))
                                            {
                                                parentGroupCollection.Add(identityReference.Value);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        ErrorFile.LogDebugMessage("ResolveSecurityGroups", String.Format("Account '{0}' is not a valid NTAccount.", identityReference.Value.ToString()));
                                    }
                                }
                                catch (Exception ialexp)
                                {
                                    // A failure on one identity is logged and rethrown only when
                                    // RaiseErrors is true. Otherwise the loop goes on to the next
                                    // identity.
                                    ErrorFile.LogErrorMessage("ResolveSecurityGroups", ErrorFileException.AddInfo(ialexp,
                                                                               "ResolveSecurityGroups(" + identityReference.Value.ToString() + ")"));
                                    if (this.RaiseErrors)
                                    {
                                        throw;
                                    }
                                }
                            }
                        }
                    }
                }

                // Returns the same list the caller passed in, grown in place rather than copied.
                return parentGroupCollection;
            }
            catch (Exception ex)
            {
                // Any failure before or outside the per-identity loop is logged with the name and
                // rethrown.
                ErrorFile.LogErrorMessage("ResolveSecurityGroups", ErrorFileException.AddInfo(ex, "ResolveSecurityGroups(" + name + ")"));
                throw;
            }
        }

        /// <summary>
        /// Extracts the LDAP path from the windowsAccountNameString
        /// </summary>
        /// <param name="name">Name of Group or User by which the LDAP path will be extracted</param>
        /// <returns>LDAP path</returns>
        private string GetLdapPathFromDomainName(string name)
        {
            string domainName = name.Remove(name.IndexOf("\\"));

            //Match the LDAP connection to the domain name
            foreach (Security.ADManager.Domain domain in this.DomainHolder)
            {
                // The first domain whose Name matches, ignoring case, wins. The method returns
                // null when none matches, and GetIPAddressFromLDAP then yields null too.
                if (String.Equals(domain.Name, domainName, StringComparison.OrdinalIgnoreCase))
                {
                    return domain.Path;                   
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves AD Security Groups by recursively traversing group membership on a K2Group object
        /// </summary>
        /// <param name="name"></param>
        /// <param name="parentGroupCollection"></param>
        /// <returns></returns>
        internal IK2Group ResolveNestedGroups(string name, ref ArrayList parentGroupCollection)
        {
            // parentGroupCollection is both the result and the visited set. Each call records its
            // own name before doing any lookup, then recurses into the group's memberOf parents.
            // When several domains are configured, it also searches every other domain for groups
            // that contain this DN and for memberships held through foreign security principals.
            // The returned group carries only Name and Description, because the gathered names
            // live in the list.
            try
            {
                ErrorFile.LogDebugMessage("ResolveNestedGroups", string.Format(Properties.Resources.ResolvingNestedGroup, name));

                name = this.CheckDomain(name);

                // A name already in the list returns null at once, which stops cycles. The check
                // uses ArrayList.IndexOf, which compares case-sensitively.
                if (parentGroupCollection.IndexOf(name) > -1)
                {
                    return null;
                }
                // Added before any directory call, so the name stays in the list even if a later
                // lookup fails and the error is swallowed.
                parentGroupCollection.Add(name);

                K2Group group = new K2Group();
                name.ToUpperInvariant();

                string dn = string.Empty;

                // Get LDAP path from domain name.
                string ldapPath = GetLdapPathFromDomainName(name);


                //Grab the IP Address from the LDAP path
                string ipAddress = GetIPAddressFromLDAP(ldapPath);

                ErrorFile.LogDebugMessage("ADManager:ResolveNestedGroups", string.Format(Properties.Resources.TranslatingNameToDN, name));

                //if we can retrieve the IP Address, translate the name to DN using Secur32.dll. This call is cross forest and don't need credentials.
                if (!string.IsNullOrEmpty(ipAddress))
                {
                    dn = Secur32.TranslateNameToDN(ldapPath, name, this.DomainHolder);
                }
                else //otherwise use System.DirectoryServices to make the call. Translation object will have different settings to use different translation types.
                {
                    dn = this.Translation.TranslateNameToDN(name, this.DomainHolder);
                }

                ErrorFile.LogDebugMessage("ResolveNestedGroups", string.Format(Properties.Resources.TranslatedNameToDN, name, dn));

                // GetDirectoryEntry forces a bind with RefreshCache, so a bad path throws here.
                // The try block below has not started yet, so that failure goes straight to the
                // outer catch.
                DirectoryEntry entry = this.GetDirectoryEntry(REF_PREF + ipAddress + dn);
                DirectorySearcher searcher = new DirectorySearcher(entry);

                try
                {
                    // The distinguishedName clause narrows either filter to this one object. A DN
                    // that is not a matching group yields no result, and the method then returns a
                    // group with no Name set.
                    if (OnlyUseSecurityGroups)
                    {
                        searcher.Filter = "(&" + FILTER_SECURITY_GROUP + "(distinguishedName=" + EscapeSearchFilter(dn) + "))";
                    }
                    else
                    {
                        searcher.Filter = "(&(&(objectCategory=group)(groupType:1.2.840.113556.1.4.804:=14))(distinguishedName=" + EscapeSearchFilter(dn) + "))";
                    }
                    searcher.PropertiesToLoad.Add("name");
                    searcher.PropertiesToLoad.Add("description");
                    searcher.PropertiesToLoad.Add("memberof");
                    searcher.PropertiesToLoad.Add("ObjectSID");
                    searcher.ClientTimeout = this.DirectorySearchTimeout;
                    // FindOne returns null rather than throwing when nothing matches, and the null
                    // check below relies on that.
                    SearchResult result = searcher.FindOne();
                    if(result != null)
                    {
                        // The name for the returned group comes from Secur32 against this group's
                        // LDAP path, after the DN is escaped with Secur32.EscapeFilter.
                        group.Name = Secur32.TranslateDNToName(ldapPath, Secur32.EscapeFilter(dn, true), this.DomainHolder);
                        ErrorFile.LogDebugMessage("ResolveNestedGroups", string.Format(Properties.Resources.TranslatedDNToName, dn, group.Name));
                        group.Description = GetProperty(result, "description");

                        // objectSID is a single binary value, so its first entry is cast straight
                        // to bytes.
                        byte[] sid = (byte[])result.Properties["objectSID"][0];
                        ConvertByteToStringSid(sid);

                        // SearchResult property names are compared case-insensitively, so
                        // "memberOf" finds the "memberof" value loaded above.
                        if (result.Properties.Contains("memberOf"))
                        {
                            foreach (string memberOf in result.Properties["memberOf"])
                            {
                                try
                                {
                                    // Each parent DN becomes a "DOMAIN\name" string through the
                                    // private TranslateDNToName. Recursion into parents happens
                                    // whatever GetNestedGroups is set to.
                                    string memberPath = TranslateDNToName(Secur32.EscapeFilter(memberOf, true), ldapPath, this.DomainHolder);

                                    ErrorFile.LogDebugMessage("ResolveNestedGroups(1)", string.Format(Properties.Resources.TranslatedDNToName, memberOf, memberPath));

                                    // A blank translation means no name could be found, and that
                                    // parent is skipped.
                                    if (memberPath.Trim().Length > 0)
                                    {
                                        ErrorFile.LogDebugMessage("ADManager:ResolveNestedGroups(1)", string.Format("ResolveNestedGroups ({0})", memberPath));
                                        ResolveNestedGroups(memberPath, ref parentGroupCollection);
                                    }
                                }
                                catch (Exception imoexp)
                                {
                                    // A nested call that fails logs its own error and rethrows, so
                                    // the same failure is logged again here. It then propagates
                                    // further only when RaiseErrors is true.
                                    ErrorFile.LogErrorMessage("ResolveNestedGroups:MemberOf", ErrorFileException.AddInfo(imoexp,
                                                                                "ResolveNestedGroups(" + name + ")"));
                                    if (this.RaiseErrors)
                                    {
                                        throw;
                                    }
                                }
                            }
                        }

                        // The cross-domain and foreign-principal phases run only when more than
                        // one domain is configured.
                        if (this.DomainHolder.Count > 1)
                        {
                            string displayName = "";
                            SearchResultCollection results = null;

                            foreach (Domain domain in this.DomainHolder)
                            {
                                if (domain != null && this.GetDCName(domain.Path).ToLower() != this.GetDCName(dn.ToLower()).ToLower())
                                {
                                    // Each other domain is bound with its own credentials from
                                    // DomainHolder.
                                    using (DirectoryEntry domainEntry = new DirectoryEntry(domain.Path, domain.UserName, domain.Password, AuthenticationTypes.ReadonlyServer | AuthenticationTypes.Secure))
                                    {
                                        using (DirectorySearcher memberSearcher = new DirectorySearcher(domainEntry))
                                        {
                                            try
                                            {
                                                try
                                                {
                                                    // Finds groups anywhere in that domain whose member
                                                    // attribute contains this group's DN, that is,
                                                    // groups in other domains that hold this group.
                                                    memberSearcher.Filter = "(&(objectClass=Group)(objectCategory=Group)(member=" + EscapeSearchFilter(dn) + "))";
                                                    memberSearcher.CacheResults = false;
                                                    memberSearcher.PropertiesToLoad.Add("distinguishedname");
                                                    memberSearcher.SearchScope = SearchScope.Subtree;

                                                    // A failing FindAll leaves results null, so this
                                                    // domain's member search is skipped without being
                                                    // logged.
                                                    try
                                                    {
                                                        memberSearcher.ClientTimeout = this.DirectorySearchTimeout;
                                                        results = memberSearcher.FindAll();
                                                    }
                                                    catch
                                                    {                                                   
                                                        if (results != null)
                                                        {                                                        
                                                            results.Dispose();                             
                                                        }

                                                        results = null;                                                    
                                                    }

                                                    if (results != null)
                                                    {
                                                        foreach (SearchResult memberResults in results)
                                                        {
                                                            // The first distinguishedname value of each found
                                                            // group is escaped and translated to a "DOMAIN\name"
                                                            // string.
                                                            displayName = TranslateDNToName(Secur32.EscapeFilter(memberResults.Properties["distinguishedname"][0].ToString(), true), ldapPath, this.DomainHolder);

                                                            ErrorFile.LogDebugMessage("ResolveNestedGroups(2)", "Translated Inter Domain Member DN To Name (" + memberResults.Properties["distinguishedname"][0].ToString() + ", " + displayName + ")");

                                                            if (displayName.Trim().Length > 0)
                                                            {
                                                                // With GetNestedGroups, the recursive call adds the
                                                                // name and keeps walking upward. Without it, the
                                                                // name is added once and its own parents are not
                                                                // followed.
                                                                if (this.GetNestedGroups)
                                                                {
                                                                    ErrorFile.LogDebugMessage("ADManager:ResolveNestedGroups(2)", string.Format("ResolveNestedGroups ({0})", displayName));
                                                                    ResolveNestedGroups(displayName, ref parentGroupCollection);
                                                                }
                                                                else
                                                                {
                                                                    if (parentGroupCollection.IndexOf(displayName) <= -1)
                                                                    {
                                                                        parentGroupCollection.Add(displayName);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                catch (Exception imoexp)
                                                {
                                                    // Errors from translating or recursing over the
                                                    // other domain's groups are logged here. They leave
                                                    // the loop over domains only when RaiseErrors is
                                                    // true.
                                                    ErrorFile.LogErrorMessage("GetUser:MemberOf in Cross "
                                                        + "Domain", ErrorFileException.AddInfo(imoexp,
                                                                                    "MemberOf Resolve("
                                                                                    + dn + ")"));
                                                    if (this.RaiseErrors)
                                                    {
                                                        throw;
                                                    }
                                                }
                                            }
                                            finally
                                            {
                                                // SearchResultCollection holds unmanaged search
                                                // resources, so it is disposed whether the search
                                                // succeeded or not.
                                                if (results != null)
                                                {
                                                    results.Dispose();
                                                }
                                                results = null;
                                            }
                                        }
                                    }

                                    // Looks for memberships held through a foreign security
                                    // principal in each other domain, unless
                                    // IgnoreForeignPrincipals is set.
                                    if (!this.IgnoreForeignPrincipals)
                                    {
                                        //Now search for ForeignSecurityPrincipal
                                        try
                                        {
                                            // The shared variables are reset for each domain,
                                            // including the outer group's search result, so no
                                            // values carry over from an earlier domain.
                                            results = null;
                                            result = null;
                                            displayName = "";
                                            int retryTries = 0;

                                            // Runs only when this group's DN lies in a
                                            // ForeignSecurityPrincipals container. dn never
                                            // changes inside the loop, so it acts as a retry loop:
                                            // every attempt either continues or reaches the break.
                                            // That makes at most RetryCount + 1 attempts, and
                                            // exactly one when RetryCount is -1.
                                            while (dn.Contains("CN=ForeignSecurityPrincipals"))
                                            {
                                                // Binds directly to the foreign principal object
                                                // with the server part and this domain's
                                                // credentials. No Filter is set, so the default
                                                // "(objectClass=*)" matches the bound object in the
                                                // subtree search.
                                                using (DirectoryEntry domainEntry = new DirectoryEntry(REF_PREF + ipAddress + dn, domain.UserName, domain.Password, AuthenticationTypes.ReadonlyServer | AuthenticationTypes.Secure))
                                                {
                                                    using (DirectorySearcher memberSearcher = new DirectorySearcher(domainEntry))
                                                    {
                                                        memberSearcher.CacheResults = false;
                                                        memberSearcher.PropertiesToLoad.Add("memberOf");
                                                        memberSearcher.PropertiesToLoad.Add("distinguishedName");
                                                        memberSearcher.SearchScope = SearchScope.Subtree;
                                                        try
                                                        {
                                                            memberSearcher.ClientTimeout = this.DirectorySearchTimeout;

                                                            // Elapsed time is measured with DateTime.Now ticks
                                                            // around FindOne.
                                                            long Ticks = DateTime.Now.Ticks;
                                                            result = memberSearcher.FindOne();

                                                            TimeSpan TimeDifference = new TimeSpan(DateTime.Now.Ticks);
                                                            TimeDifference = TimeDifference.Subtract(new TimeSpan(Ticks));

                                                            // Both sides compare only the Seconds component (0
                                                            // to 59) of each TimeSpan. Example: with a 5-second
                                                            // timeout and RetryCount 2, a null result after 6
                                                            // seconds triggers a retry, as long as fewer than
                                                            // two retries have been made.
                                                            if (result == null
                                                                && TimeDifference.Seconds > this.DirectorySearchTimeout.Seconds
                                                                && this.RetryCount != -1 && retryTries < this.RetryCount)
                                                            {
                                                                retryTries++;
                                                                continue;
                                                            }
                                                        }
                                                        catch (Exception exd)
                                                        {
                                                            // On an exception, any RetryCount other than -1
                                                            // retries until the count is used up. The last
                                                            // failure is logged, and it is rethrown only when
                                                            // RaiseErrors is true.
                                                            if (this.RetryCount != -1)
                                                            {
                                                                if (retryTries < this.RetryCount)
                                                                {
                                                                    retryTries++;
                                                                    continue;
                                                                }
                                                                else
                                                                {
                                                                    ErrorFile.LogErrorMessage("ResolveNestedGroups:",
                                                                        ErrorFileException.AddInfo(exd, "Resolving ForeignSecurityPrincipal ("
                                                                            + dn + "). All attempts to retry failed."));
                                                                    if (this.RaiseErrors)
                                                                    {
                                                                        throw;
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // With retries disabled, a new exception describing
                                                                // the failure is logged. The throw below rethrows
                                                                // the original exception caught by this block.
                                                                ErrorFile.LogErrorMessage("GetUser:ForeignSecurityPrincipal",
                                                                    ErrorFileException.AddInfo(new Exception("Could not Resolve the ForeignSecurityPrincipal (Distinguished name = "
                                                                        + dn + " ) on domain: " + domain),
                                                                        "Retry Attempt: " + retryTries));
                                                                if (this.RaiseErrors)
                                                                {
                                                                    throw;
                                                                }
                                                            }
                                                            // A final failure clears result, so the membership
                                                            // processing after the loop is skipped for this
                                                            // domain.
                                                            result = null;
                                                        }
                                                        // Ends the loop after any attempt that did not
                                                        // choose to retry, whether it succeeded or failed.
                                                        break;
                                                    }
                                                }
                                            }
                                            // A found principal is handled in one of two ways. Its
                                            // memberOf values are read directly when present, and
                                            // otherwise a member search runs in this domain using
                                            // the principal's own DN.
                                            if (result != null)
                                            {
                                                ResultPropertyValueCollection rpvcMemberOfCollection = result.Properties["memberOf"];

                                                if (rpvcMemberOfCollection != null)
                                                {
                                                    if (rpvcMemberOfCollection.Count > 0)
                                                    {
                                                        foreach (string memberOf in rpvcMemberOfCollection)
                                                        {
                                                            // Same translate-then-recurse-or-add pattern as for
                                                            // the cross-domain groups above, applied to the
                                                            // principal's memberOf DNs.
                                                            string memberPath = TranslateDNToName(Secur32.EscapeFilter(memberOf, true), ldapPath, this.DomainHolder);

                                                            ErrorFile.LogDebugMessage("ResolveNestedGroups(3)", string.Format(Properties.Resources.TranslatedForeignMemberOfDNToName, memberOf, memberPath));

                                                            if (memberPath.Trim().Length > 0)
                                                            {
                                                                if (this.GetNestedGroups)
                                                                {
                                                                    ErrorFile.LogDebugMessage("ADManager:ResolveNestedGroups(3)", string.Format("ResolveNestedGroups ({0})", memberPath));
                                                                    ResolveNestedGroups(memberPath, ref parentGroupCollection);
                                                                }
                                                                else
                                                                {
                                                                    if (parentGroupCollection.IndexOf(memberPath) <= -1)
                                                                    {
                                                                        parentGroupCollection.Add(memberPath);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {//Resolve according to groups:
                                                    try
                                                    {
                                                        // Fallback branch: binds to the domain root with its
                                                        // credentials and searches for groups whose member
                                                        // attribute contains the principal's DN.
                                                        using (DirectoryEntry domainEntry = new DirectoryEntry(domain.Path, domain.UserName, domain.Password, AuthenticationTypes.ReadonlyServer | AuthenticationTypes.Secure))
                                                        {
                                                            using (DirectorySearcher memberSearcher = new DirectorySearcher(domainEntry))
                                                            {
                                                                memberSearcher.Filter = "(&(objectClass=Group)(objectCategory=Group)(member=" + EscapeSearchFilter(result.Properties["distinguishedName"][0].ToString()) + "))";
                                                                memberSearcher.CacheResults = false;
                                                                memberSearcher.PropertiesToLoad.Add("distinguishedname");
                                                                memberSearcher.SearchScope = SearchScope.Subtree;
                                                                try
                                                                {
                                                                    memberSearcher.ClientTimeout = this.DirectorySearchTimeout;
                                                                    results = memberSearcher.FindAll();
                                                                }
                                                                catch { results = null; }
                                                            }
                                                        }

                                                        if (results != null)
                                                        {
                                                            foreach (SearchResult memberResults in results)
                                                            {
                                                                displayName = TranslateDNToName(Secur32.EscapeFilter(memberResults.Properties["distinguishedname"][0].ToString(), true), ldapPath, this.DomainHolder);

                                                                ErrorFile.LogDebugMessage("ResolveNestedGroups(4)", string.Format(Properties.Resources.TranslatedForeignMemberDNToName, memberResults.Properties["distinguishedname"][0]
                                                                    , displayName));

                                                                if (displayName.Trim().Length > 0)
                                                                {
                                                                    if (this.GetNestedGroups)
                                                                    {
                                                                        ErrorFile.LogDebugMessage("ADManager:ResolveNestedGroups(4)", string.Format("ResolveNestedGroups ({0})", displayName));
                                                                        ResolveNestedGroups(displayName, ref parentGroupCollection);
                                                                    }
                                                                    else
                                                                    {
                                                                        if (parentGroupCollection.IndexOf(displayName) <= -1)
                                                                        {
                                                                            parentGroupCollection.Add(displayName);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                    catch (Exception imoexp)
                                                    {
                                                        ErrorFile.LogErrorMessage("GetUser:MemberOf in Cross Domain",
                                                            ErrorFileException.AddInfo(imoexp,
                                                                "MemberOf Resolve(" + result.Properties["distinguishedName"][0].ToString() + ")"));
                                                        if (this.RaiseErrors)
                                                        {
                                                            throw;
                                                        }
                                                    }
                                                    finally
                                                    {
                                                        results = null;
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception imoexp)
                                        {
                                            // Any remaining failure in this domain's
                                            // foreign-principal phase is logged. It stops the
                                            // domain loop only when RaiseErrors is true.
                                            ErrorFile.LogErrorMessage("GetUser:MemberOf in Cross Forest",
                                                ErrorFileException.AddInfo(imoexp,
                                                    "MemberOf Resolve(" + result.Properties["distinguishedname"][0] + ")"));
                                            if (this.RaiseErrors)
                                            {
                                                throw;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        //Not Resolving the primary group for groups, because the Group entry would already be memberOf in this case.
                    }
                }
                finally
                {
                    // Runs on every path out of the inner try, including rethrown errors, so the
                    // searcher and entry from GetDirectoryEntry are always disposed.
                    if (searcher != null)
                    {
                        searcher.Dispose();
                    }
                    searcher = null;

                    if (entry != null)
                    {
                        entry.Dispose();
                    }
                    entry = null;
                }



                // Nested and cross-domain names have been added to parentGroupCollection along the
                // way. The object returned carries only this group's own Name and Description.
                return group;
            }
            catch (Exception ex)
            {
                // Every level of recursion logs the failure with its own name before rethrowing,
                // so one fault can produce several log entries.
                ErrorFile.LogErrorMessage("ResolveNestedGroups", ErrorFileException.AddInfo(ex, "ResolveNestedGroups(" + name + ")"));
                throw;
            }
        }

        /// <summary>
        /// This method takes a distinguished name member and returns the name
        /// </summary>
        /// <param name="member"></param>
        /// <param name="memberPath"></param>
        /// <param name="domains"></param>
        /// <returns></returns>
        private string TranslateDNToName(string member, string memberPath, List<Domain> domains)
        {
            // When ADHelper finds a configured domain for the DN, its Path replaces the memberPath
            // argument and its Name becomes the prefix. Otherwise the caller's path is used and no
            // prefix is added.
            Domain domain = ADHelper.GetDomainFromDN(member, domains);
            string domainName = string.Empty;
            if (domain != null)
            {
                memberPath = domain.Path;
                domainName = domain.Name;
            }
            else
            {
                ErrorFile.LogDebugMessage("ADHelper:TranslateDNToName", string.Format(Properties.Resources.NoDomainForDN, member));
            }

            ErrorFile.LogDebugMessage("ADHelper:TranslateDNToName", string.Format(Properties.Resources.TranslatingDNToNameWithLDAP, member, memberPath));
            // Secur32 does the DN-to-name translation against the chosen LDAP path.
            string s = Secur32.TranslateDNToName(memberPath, member, this.DomainHolder);

            // Example: domain "EXAMPLE" and a translation of "Group1" give "EXAMPLE\Group1".
            // Callers treat an empty or whitespace-only result as having no name.
            if (!string.IsNullOrEmpty(domainName))
            {
                s = string.Format("{0}\\{1}", domainName, s);
            }

            ErrorFile.LogDebugMessage("ADHelper:TranslateDNToName", string.Format(Properties.Resources.TranslatedDNToNameWithLDAP, member, s, memberPath));
            return s;
        }

        /// <summary>
        /// Resolves AD Distribution Groups by recursively traversing group membership
        /// </summary>
        /// <param name="name"></param>
        /// <param name="ParentGroupCollection"></param>
        /// <returns></returns>
        private ArrayList ResolveDistributionGroups(string name, ref ArrayList ParentGroupCollection)
        {
            try
            {
                // Combines objectcategory group, a fixed sAMAccountType value and a bitwise-OR
                // groupType clause. The distinguishedName clause below narrows it to one object.
                string filter = "(&(objectcategory=group)(sAMAccountType=268435457)(grouptype:1.2.840.113556.1.4.804:=2))";
                name = this.CheckDomain(name);
                // This method always uses the Translation object and never Secur32, whatever the
                // domain path looks like.
                string dn = this.Translation.TranslateNameToDN(name, this.DomainHolder);

                string username = null;
                string password = null;
                // Credentials are looked up from the DN itself rather than from an LDAP path.
                ADHelper.GetLDAPConnectionDataFromDomain(dn, this.DomainHolder, out username, out password);

                // The bind path is the prefix followed by the "DOMAIN\name" string, while the
                // filter below uses the translated DN.
                using (DirectoryEntry entry = new DirectoryEntry(REF_PREF + name, username, password, AuthenticationTypes.ReadonlyServer | AuthenticationTypes.Secure))
                {
                    using (DirectorySearcher searcher = new DirectorySearcher(entry))
                    {
                        // Returns a new list of the matched DNs. Since a DN is unique within a
                        // directory, at most one entry is expected, and the list is empty when
                        // nothing matches.
                        ArrayList strName = new ArrayList();
                        searcher.Filter = "(&" + filter + "(distinguishedName=" + EscapeSearchFilter(dn) + "))";
                        searcher.PropertiesToLoad.Add("distinguishedName");
                        foreach (SearchResult temp in searcher.FindAll())
                        {
                            strName.Add(temp.Properties["distinguishedName"][0].ToString());
                        }
                        return strName;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged with the name and rethrown.
                ErrorFile.LogErrorMessage("ResolveDistributionGroups", ErrorFileException.AddInfo(ex,
                                                "ResolveDistributionGroups(" + name + ")"));
                throw;
            }
        }

        /// <summary>
        /// Creates and returns a DirectoryEntry using a domain found in the path
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        internal DirectoryEntry GetDirectoryEntry(string path)
        {
            // Escapes "/" within the path as "\2F" through LDAPPath. ProtocolTransition.GetPath
            // then produces the final path from the escaped one and DomainHolder.
            LDAPPath ldapPath = new LDAPPath(path);
            ldapPath.Escape("/", "\\2F");
            path = ldapPath.GetPath();
            ProtocolTransition pT = new ProtocolTransition();
            path = pT.GetPath(path, this.DomainHolder);

            string username = null;
            string password = null;
            // Credentials are looked up using the final path, after the rewriting above.
            ADHelper.GetLDAPConnectionDataFromLDAP(path, this.DomainHolder, out username, out password);

            System.DirectoryServices.DirectoryEntry item = new System.DirectoryServices.DirectoryEntry(path, username, password, AuthenticationTypes.ReadonlyServer | AuthenticationTypes.Secure);
            // RefreshCache loads the properties now and forces a bind, so a bad path or bad
            // credentials fail here. The caller owns the returned entry and must dispose it.
            item.RefreshCache();
            return item;
        }

        /// <summary>
        /// extracts the domain components from the path
        /// </summary>
        /// <param name="ldapString"></param>
        /// <returns></returns>
        internal string GetDCName(string ldapString)
        {
            try
            {
                string dcName = "";

                // The comparisons ignore the case of the string because the containers in a DN can be any case.
                if (ldapString.ToUpper().Contains(REF_PREF))
                {
                    //Cut off the ldap header on the LDAP Connection
                    ldapString = ldapString.ToUpper().Substring(7);
                }

                if (ldapString.ToUpper().Contains("DC="))
                {
                    //Cut off the DN section everything before the Domain Components
                    ldapString = ldapString.ToUpper().Substring(ldapString.ToUpper().IndexOf("DC="));
                }
                // Components are split on every comma, and each is then split on "=". Only pieces
                // whose key is exactly "DC", ignoring case, are kept.
                string[] strLdapParts = ldapString.Split(Convert.ToChar(","));

                for (int i = 0; i <= strLdapParts.GetUpperBound(0); i++)
                {
                    string[] strTempArray = strLdapParts[i].ToString().Split(Convert.ToChar("="));
                    if (strTempArray[0].ToUpper() == "DC")
                    {
                        dcName = dcName + "DC=" + strTempArray[1].ToString() + ",";
                    }
                }
                // Drops the comma left after the last kept component.
                if (dcName.EndsWith(","))
                {
                    dcName = dcName.Substring(0, dcName.Length - 1);
                }

                return dcName;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Retries the search
        /// </summary>
        /// <param name="tries"></param>
        /// <param name="source"></param>
        /// <param name="additionalInfo"></param>
        /// <param name="domain"></param>
        /// <returns></returns>
        internal bool DoRetry(int tries, string source, string additionalInfo, string domain)
        {
            // Returns true to tell the caller to retry, and logs every decision as an error. tries
            // is passed by value, so the increment only affects the message and the caller must
            // advance its own counter. Example: RetryCount 3 with tries 0 logs "Retrying:1" and
            // returns true, while tries 3 logs the final failure and returns false.
            if (this.RetryCount != -1)
            {
                if (tries < this.RetryCount)
                {
                    tries++;
                    LogRetry(source, string.Format("ForeignSecurityPrincipals search for user {2} timed out after {1} seconds. Retrying:{0}",
                                                    tries.ToString(), this.DirectorySearchTimeout.Seconds.ToString(), additionalInfo));
                    return true;
                }
                else
                {
                    LogRetry(source, string.Format("Search for memberOf property on ForeignSecurityPrincipals for user {0} timed out and retries were not successful. ForeignSecurityPrincipals could not be resolved on domain {1}.",
                                                                        additionalInfo, domain));
                    return false;
                }
            }
            else
            {
                LogRetry(source, string.Format("Resolving ForeignSecurityPrincipal ({0}). No attempts were made to retry.", additionalInfo));
                return false;
            }
        }

        /// <summary>
        /// Retries the search and logs the exception
        /// </summary>
        /// <param name="tries"></param>
        /// <param name="source"></param>
        /// <param name="additionalInfo"></param>
        /// <param name="domain"></param>
        /// <param name="ex"></param>
        /// <returns></returns>
        internal bool DoRetry(int tries, string source, string additionalInfo, string domain, Exception ex)
        {
            // Same decision as the overload above, but the message names the domain and the
            // exception is attached to the log entry.
            if (this.RetryCount != -1)
            {
                if (tries < this.RetryCount)
                {
                    tries++;
                    LogRetry(source, string.Format("ForeignSecurityPrincipals search on domain {2} timed out after {1} seconds. Retrying:{0}", tries.ToString(), this.DirectorySearchTimeout.Seconds.ToString(), domain), ex);
                    return true;
                }
                else
                {
                    LogRetry(source, string.Format("Search for memberOf property on ForeignSecurityPrincipals on domain {2} timed out and retries were not successful. ForeignSecurityPrincipals could not be resolved.", tries.ToString(), this.DirectorySearchTimeout.Seconds.ToString(), domain), ex);
                    return false;
                }
            }
            else
            {
                LogRetry(source, string.Format("Resolving ForeignSecurityPrincipal ({0}) on domain {1}. No attempts were made to retry.", additionalInfo, domain), ex);
                return false;
            }
        }

        /// <summary>
        /// Logs Retry Attempt
        /// </summary>
        /// <param name="source"></param>
        /// <param name="logMessage"></param>
        internal void LogRetry(string source, string logMessage)
        {
            // Retry notices are written through the error log, not the debug log.
            ErrorFile.LogErrorMessage(source, logMessage);
        }

        /// <summary>
        /// Logs Retry Attempt
        /// </summary>
        /// <param name="source"></param>
        /// <param name="logMessage"></param>
        /// <param name="ex"></param>
        internal void LogRetry(string source, string logMessage, Exception ex)
        {
            // The message is attached to the exception through ErrorFileException.AddInfo before
            // logging.
            ErrorFile.LogErrorMessage(source, ErrorFileException.AddInfo(ex, logMessage));
        }

        /// <summary>
        /// returns the IP address part of the LDAP connection string
        /// </summary>
        /// <param name="ldapPath"></param>
        /// <returns></returns>
        internal static string GetIPAddressFromLDAP(string ldapPath)
        {
            try
            {
                ldapPath = ldapPath.Replace(REF_PREF, "");
                ldapPath = ldapPath.Replace("GC://", "");
                
                if (ldapPath.Contains("/"))
                {
                    string ipAddress = ldapPath.Remove(ldapPath.IndexOf("/") + 1);
                    if (!string.IsNullOrEmpty(ipAddress))
                    {
                        return ipAddress;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// returns the name of the domain from a directory entry
        /// </summary>
        /// <param name="entry"></param>
        /// <returns></returns>
        internal string GetDomainName(DirectoryEntry entry)
        {
            string path = entry.Path;
            // get the domain components of the path
            int num = path.ToUpperInvariant().IndexOf("DC=");
            // Cuts the path at its first "DC=". An entry path with no "DC=" makes IndexOf return
            // -1 and Substring throw, so entries must carry DNs.
            path = path.Substring(num);

            foreach (Domain domain in this.DomainHolder)
            {
                // Suffix matching means a parent-domain suffix also matches a child domain's path.
                // Example: "DC=example,DC=com" is a suffix of "...DC=child,DC=example,DC=com", so
                // the first match in DomainHolder order wins.
                if (domain.Path.ToUpperInvariant().EndsWith(path.ToUpperInvariant()))
                {
                    return domain.Name;
                }
            }
            // An empty string means no configured domain holds the entry. GetContainers then
            // builds names with an empty provider.
            return string.Empty;
        }

        /// <summary>
        /// Prepends GC:// or LDAP:// to a path
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private string GetPath(string path)
        {
            // return the path if the path already has a prefix
            if (path.ToUpperInvariant().StartsWith(REF_PREF) || path.ToUpperInvariant().StartsWith("LDAPS://")
                 || path.ToUpperInvariant().StartsWith("GC://"))
            {
                return path;
            }

            // if the path is a distinguished name, we must find the domain and create a full LDAP PATH
            int num = path.ToUpperInvariant().IndexOf("DC=");
            // Keeps everything from the first "DC=", so the input must be a DN with DC components.
            string ldapConnection = path.Substring(num);
            
            foreach (Domain domain in this.DomainHolder)
            {
                if (domain.Path.ToUpperInvariant().EndsWith(ldapConnection.ToUpperInvariant()))
                {
                    if (domain.Path.ToUpperInvariant().StartsWith(REF_PREF))
                    {
                        return REF_PREF + path;
                    }
                    else if (domain.Path.ToUpperInvariant().StartsWith("LDAPS://"))
                    {
                        return "LDAPS://" + path;
                    }
                    else if (domain.Path.ToUpperInvariant().StartsWith("GC://"))
                    {
                        return "GC://" + path;
                    }
                }
            }
            // Reached when no domain matches, or a matching domain uses some other scheme.
            // GetContainers skips the item when it gets an empty string.
            return string.Empty;
        }

        /// <summary>
        /// Expands token groups upon a directory entry
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        private IdentityReferenceCollection ExpandTokenGroups(DirectoryEntry user)
        {
            try
            {
                ErrorFile.LogDebugMessage("ExpandTokenGroups", string.Format("ExpandTokenGroups method initialized"));
                // Each tokenGroups value is a binary SID. The collection keeps the attribute's
                // order, and the caller translates it to account names.
                user.RefreshCache(new string[] { "tokenGroups" });
                IdentityReferenceCollection collection = new IdentityReferenceCollection();
                foreach (object obj2 in user.Properties["tokenGroups"])
                {
                    // The constructor throws ArgumentException if the bytes do not form a valid
                    // binary SID. That exception propagates to the caller, whose outer catch logs
                    // it.
                    SecurityIdentifier item = new SecurityIdentifier((byte[])obj2, 0);
                    collection.Add(item);
                    ErrorFile.LogDebugMessage("ExpandTokenGroups", string.Format("IdentityReferenceCollection object {0} added", item.ToString()));
                }
                return collection;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Check for general domain syntax and append the AD Managers domain
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private string CheckDomain(string name)
        {
            if (name.IndexOf('\\') == -1)
            {
                ErrorFile.LogDebugMessage("ADManager:CheckDomain", String.Format(Properties.Resources.NameNotSAMCompatible, name));
                return this.Domain + "\\" + name;
            }
            return name;
        }

        /// <summary>
        /// Converts a byte array to a string SID
        /// </summary>
        /// <param name="sidBytes"></param>
        /// <returns></returns>
        private string ConvertByteToStringSid(byte[] sidBytes)
        {
            System.Text.StringBuilder strSid = new System.Text.StringBuilder();
            strSid.Append("S-");
            try
            {
                strSid.Append(sidBytes[0].ToString());
                if ((sidBytes[6] != 0) || (sidBytes[5] != 0))
                {
                    string.Format("0x{0:2x}{1:2x}{2:2x}{3:2x}{4:2x}{5:2x}",
                            Int16.Parse(sidBytes[1].ToString()));
                    string strTempSid = string.Format("0x{0:2x}{1:2x}{2:2x}{3:2x}{4:2x}{5:2x}",
                            Int16.Parse(sidBytes[1].ToString()),
                            Int16.Parse(sidBytes[2].ToString()),
                            Int16.Parse(sidBytes[3].ToString()),
                            Int16.Parse(sidBytes[4].ToString()),
                            Int16.Parse(sidBytes[5].ToString()),
                            Int16.Parse(sidBytes[6].ToString()));
                    strSid.Append("-");
                    strSid.Append(strTempSid);
                }
                else
                {
                    long result = 0;
                    result = (long)((long)sidBytes[1]) + (((long)sidBytes[2]) << 8) + (((long)sidBytes[3]) << 16) + (((long)sidBytes[4]) << 24);
                    strSid.Append("-");
                    strSid.Append(result.ToString());
                }

                int subAuthorityCount = Int32.Parse(sidBytes[7].ToString());
                int offset = 0;

                for (int i = 0; i < subAuthorityCount - 1; i++)
                {
                    if (sidBytes.Length <= offset)
                    {
                        offset = 8 + (i * 4);
                        UInt32 tempSid = BitConverter.ToUInt32(sidBytes, offset);
                        strSid.Append("-");
                        strSid.Append(tempSid.ToString());
                    }
                }
            }
            catch (Exception)
            {
                // Any exception while reading the bytes, such as an index past the end of the
                // array, yields an empty string instead of propagating.
                return string.Empty;
            }
            return strSid.ToString();
        }

        /// <summary>
        /// Converts a byte array to a security identifier value
        /// </summary>
        /// <param name="sidBytes"></param>
        /// <returns></returns>
        private string ConvertSecurityIdentitfierToString(byte[] sidBytes)
        {
            // SecurityIdentifier parses the binary SID at offset 0, and Value gives its "S-1-..."
            // text form. Malformed bytes throw ArgumentException.
            SecurityIdentifier security = new SecurityIdentifier(sidBytes, 0);
            return security.Value;
        }

        /// <summary>
        /// Converts a byte array to a more readable string format
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        private string BuildOctetString(byte[] bytes)
        {
            // Writes each byte as two upper-case hex digits with no separators. Example: bytes
            // 0x01, 0xAB give "01AB", and an empty array gives "".
            System.Text.StringBuilder oString = new System.Text.StringBuilder();
            for (int i = 0; i < bytes.Length; i++)
            {
                oString.Append(bytes[i].ToString("X2"));
            }
            return oString.ToString();
        }

        /// <summary>
        /// Extracts properties from a SearchResult object
        /// </summary>
        /// <param name="sr"></param>
        /// <param name="propName"></param>
        /// <returns></returns>
        private string GetProperty(SearchResult sr, string propName)
        {
            try
            {
                // Returns only the first value of a multi-valued attribute, and an empty string
                // when the attribute is missing.
                if (sr.Properties.Contains(propName))
                {
                    return sr.Properties[propName][0].ToString();
                }
                else
                {
                    return "";
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Extracts properties from a DirectoryEntry object
        /// </summary>
        /// <param name="de"></param>
        /// <param name="propName"></param>
        /// <returns></returns>
        private string GetProperty(DirectoryEntry de, string propName)
        {
            try
            {
                // Same rule as the SearchResult overload, but the values come from the entry's
                // property cache.
                if (de.Properties.Contains(propName))
                {
                    return de.Properties[propName][0].ToString();
                }
                else
                {
                    return string.Empty;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// escapes characters in a search filter
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        private string EscapeSearchFilter(string filter)
        {
            string searchString = filter;
            // Example: "*CN=G1*" loses both asterisks and becomes "CN=G1" before escaping, so
            // leading and trailing wildcards are removed rather than kept.
            bool startWithWildCard = filter.StartsWith("*");
            bool endWithWildCard = filter.EndsWith("*");

            //Strip out first and last chars if they are wildcards
            searchString = startWithWildCard ? searchString.Substring(1) : searchString;
            searchString = endWithWildCard ? searchString.Substring(0, searchString.Length - 1) : searchString;

            //Escape all characters within the search string
            searchString = EscapeFilterChars(searchString);

            return searchString;
        }

        /// <summary>
        /// escapes characters in a distinguished name for searching (e.g. * and ( ) would be converted to \2A, \28 and \29)
        /// </summary>
        /// <param name="dn"></param>
        /// <returns></returns>
        private string EscapeFilterChars(string dn)
        {
            try
            {
                string dnFinal = dn;
                if (dnFinal.Contains("\\"))
                {
                    dnFinal.Replace("\\", "\\5C");
                }
                // Each replacement turns the character into a backslash plus two hex digits.
                // Example: "CN=A(1)" becomes "CN=A\281\29".
                if (dnFinal.Contains("*"))
                {
                    dnFinal = dnFinal.Replace("*", "\\2A");
                }
                if (dnFinal.Contains("("))
                {
                    dnFinal = dnFinal.Replace("(", "\\28");
                }
                if (dnFinal.Contains(")"))
                {
                    dnFinal = dnFinal.Replace(")", "\\29");
                }
                if (dnFinal.Contains("\0"))
                {
                    dnFinal = dnFinal.Replace("\0", "\\00");
                }
                if (dnFinal.Contains("/"))
                {
                    // The "/" escape also matters where the result is used in a bind path rather
                    // than a filter.
                    dnFinal = dnFinal.Replace("/", "\\2F"); // ADSI uses / to separate components so it must be escaped
                }
                return dnFinal;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// escapes a single value for use in an LDAP search filter
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeFilterValue(string value)
        {
            // Null or empty input is returned unchanged.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            // Backslash is replaced first so the backslashes added by the later replacements are
            // not escaped again. Example: "a*(b)" becomes "a\2A\28b\29".
            return value.Replace("\\", "\\5C").Replace("*", "\\2A").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");
        }

        /// <summary>
        /// Returns the user certificates from a distinguished name
        /// </summary>
        /// <param name="UserName"></param>
        /// <returns></returns>
        public System.Collections.Generic.List<byte[]> GetUserCertificates(string UserName)
        {
            try
            {
                // The name gets the default domain prefix if needed, and the Translation object
                // turns it into a DN.
                UserName = this.CheckDomain(UserName);
                string dn = this.Translation.TranslateNameToDN(UserName, this.DomainHolder);

                string username = null;
                string password = null;
                ADHelper.GetLDAPConnectionDataFromDomain(dn, this.DomainHolder, out username, out password);

                // Binds serverlessly at the user's own DN and searches from there. The combined
                // filter returns the object only if it also passes FILTER_USER.
                using (DirectoryEntry item = new DirectoryEntry(REF_PREF + dn, username, password, AuthenticationTypes.ReadonlyServer | AuthenticationTypes.Secure))
                {
                    using (DirectorySearcher searcher = new DirectorySearcher(item))
                    {
                        searcher.Filter = "(&" + Security.ADManager.K2UserManager2.FILTER_USER + "(distinguishedName=" + EscapeSearchFilter(dn) + "))";
                        searcher.PropertiesToLoad.Add("userCertificate");
                        searcher.ClientTimeout = this.DirectorySearchTimeout;
                        // When no object passes the filter, FindOne returns null. The property
                        // access below then throws, and the catch returns null.
                        SearchResult result = searcher.FindOne();

                        if (result.Properties["userCertificate"] != null)
                        {
                            List<byte[]> userCertificates = new List<byte[]>();
                            // Each userCertificate value is cast to a byte array, one per
                            // certificate, in attribute order.
                            for (int i = 0; i < result.Properties["userCertificate"].Count; i++)
                            {
                                userCertificates.Add((byte[])result.Properties["userCertificate"][i]);
                            }

                            return userCertificates;
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the other lookups, errors here are logged and swallowed, so null covers
                // both "not found" and "failed".
                ErrorFile.LogErrorMessage("GetUserCertificates", ErrorFileException.AddInfo(ex, "GetUserCertificates("
                                                                + UserName + ")"));
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Queue item for GetContainers' breadth-first walk. It pairs an FQName with the DN or LDAP
        /// path to search under.
        /// </summary>
        class Account
        {
            public FQName FQName { get; set; }
            public string Path { get; set; }

            /// <summary>
            /// Leaves Path null, so accounts made with this constructor carry only a name.
            /// </summary>
            public Account(FQName fqn)
            {
                this.FQName = fqn;
            }

            /// <summary>
            /// Chains to the single-argument constructor for the name, then records the search
            /// path.
            /// </summary>
            public Account(FQName fqn, string path) : this (fqn)
            {
                this.Path = path;
            }
        }

    }
}
