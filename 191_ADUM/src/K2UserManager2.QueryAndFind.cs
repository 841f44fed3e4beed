/*
 * Resolves placeholder tokens in LDAP filter strings and looks up groups, users and organizational
 * units across the configured domains. TranslateContextualQuery rewrites bracketed account tokens
 * into distinguished names, OR-lists of manager DNs, or primary group RIDs, querying the directory
 * when a token is wildcarded. The Find methods pass the first entry of DomainHolder as the default
 * search root, except the OU search, which walks every domain when MultiDomain is set. GetGroup
 * turns a qualified name into a DN, binds to it and reads the group's descriptive attributes.
 */
namespace ADUM
{
	using Microsoft.VisualBasic;
	using System;
	using System.ComponentModel;
	using System.DirectoryServices;
	using System.Security.AccessControl;
	using System.Collections.Generic;
	using System.Text.RegularExpressions;
	using System.Windows.Forms;
	using SourceCode.Hosting.Server.Interfaces;

	using Microsoft.VisualBasic.CompilerServices;
    using System.Security.Principal;

    using EF=SourceCode.Security.ADManager.ErrorFile;
    using EFE=SourceCode.Security.ADManager.ErrorFileException;

	public partial class K2UserManager2 : SourceCode.K2UMI.IK2UserManager2, SourceCode.K2UMI.IK2UserManager3, SourceCode.Hosting.Server.Interfaces.IMembershipProvider
	{
        /// <summary>
        /// Handles four token kinds in a fixed order (MEMBEROF, MEMBER, MANAGER, PRIMARYGROUPID),
        /// each in its own loop. Each pass rewrites the first remaining token of that kind and
        /// every identical copy, then looks for the next one, so the loop ends once none are left.
        /// An account without a backslash is qualified with the domain argument before translation.
        /// </summary>
        internal string TranslateContextualQuery(string query, string domain)
        {
			int next = 0;
			if (query.Contains("[MEMBEROF["))
			{
				next = 0;
				while (next > -1)
				{
					int start = query.IndexOf("[MEMBEROF[");

					int end = query.IndexOf("]]", start);
					start += "[MEMBEROF[".Length;
					end -= start;
					string acct = query.Substring(start, end);
					string acct2 = acct;

					if (!acct.Contains("\\"))
					{
                        acct2 = domain + @"\" + acct;
					}

                    // With ReturnAllUsersInNestedGroups, the replaced text also swallows the '='
                    // before the token, so the NESTED_USERS prefix stands in its place; otherwise
                    // only the token is replaced by the DN.
                    string dn = this.InternalTranslate.NameToDN(acct2, this.DomainHolder);

					if (this.ReturnAllUsersInNestedGroups)
					{
						query = query.Replace("=[MEMBEROF[" + acct + "]]", NESTED_USERS + dn);
					}
					else
					{
						query = query.Replace("[MEMBEROF[" + acct + "]]", dn);
					}

					next = query.IndexOf("[MEMBEROF[");
				}
			}

			if (query.Contains("[MEMBER["))
			{
				next = 0;
				while (next > -1)
				{
					int start = query.IndexOf("[MEMBER[");

					int end = query.IndexOf("]]", start);
					start += "[MEMBER[".Length;
					end -= start;
					string acct = query.Substring(start, end);
					string acct2 = acct;

					if (!acct.Contains("\\"))
					{
						acct2 = domain + @"\" + acct;
					}

                    string dn = this.InternalTranslate.NameToDN(acct2, this.DomainHolder);
					query = query.Replace("[MEMBER[" + acct + "]]", dn);

					next = query.IndexOf("[MEMBER[");
				}
			}

			if (query.Contains("[MANAGER["))
			{
				next = 0;
				while (next > -1)
				{
					int start = query.IndexOf("[MANAGER[");

					int end = query.IndexOf("]]", start);
					start += "[MANAGER[".Length;
					end -= start;
					string acct = query.Substring(start, end);
					string acct2 = acct;

					if (!acct.Contains("\\"))
					{
						acct2 = domain + @"\" + acct;
					}

					// A '*' right before or right after the token marks a wildcard manager search.
					// Trace for "(manager=*[MANAGER[bob]]*)": start lands on 'b'. start-10 is the
					// character before "[MANAGER[" (9 chars), here '*'. end is 3, so
					// Substring(start, 6) is "bob]]*", which ends with '*'.
					bool starAtFront = false;
					bool starAtBack = false;
					bool starAtBoth = false;

					if (query.Substring(start - 10).StartsWith("*"))
					{
						starAtFront = true;
					}

					if (query.Substring(start, end + 3).EndsWith("*"))
					{
						starAtBack = true;
					}

					if (starAtFront & starAtBack)
					{
						starAtBoth = true;
					}

					if (starAtFront | starAtBack)
					{
                        // When no address is returned, the domain string itself is used. If that
                        // value contains "DC=" (InStr gives 0 when absent), a DomainHolder entry
                        // with the same name swaps in its Path.
                        string ipAddress = GetIPAddressFromLDAP(domain);
						if (ipAddress == null)
						{
							ipAddress = domain;
						}
						if (Strings.InStr(ipAddress.ToUpperInvariant(), "DC=") != 0)
						{
                            foreach (Domain d in this.DomainHolder)
							{
								if (string.Equals(d.Name, ipAddress, StringComparison.OrdinalIgnoreCase))
								{
									ipAddress = d.Path;
								}
							}
						}

                        using (DirectoryEntry root = this.GetDirectoryEntry(ipAddress))
						{

							string template = string.Empty;
							string matchingNames = string.Empty;

							if (starAtBoth)
							{
								// The sAMAccountName clause is inserted before the template's last
								// character, so it joins the template's outer filter. Only the
								// wildcard sides found in the query are kept.
								template = DSHelper.USER_TEMPLATE_NODISABLED.Insert(DSHelper.USER_TEMPLATE_NODISABLED.Length - 1, "(sAMAccountName=*" + EscapeSearchFilter(acct) + "*)");
							}
							else if (starAtFront)
							{
								template = DSHelper.USER_TEMPLATE_NODISABLED.Insert(DSHelper.USER_TEMPLATE_NODISABLED.Length - 1, "(sAMAccountName=*" + EscapeSearchFilter(acct) + ")");
							}
							else if (starAtBack)
							{
								template = DSHelper.USER_TEMPLATE_NODISABLED.Insert(DSHelper.USER_TEMPLATE_NODISABLED.Length - 1, "(sAMAccountName=" + EscapeSearchFilter(acct) + "*)");
							}

							var managersearcher = new DirectorySearcher(root, template);
							managersearcher.PropertiesToLoad.Add("distinguishedName");

							var managers = managersearcher.FindAll();

                            // Each matching user becomes one "(manager=DN)" clause. Two matches
                            // yield "(manager=DN1)(manager=DN2)", which later replaces the whole
                            // wildcard expression as "(|(manager=DN1)(manager=DN2))".
                            foreach (SearchResult man in managers)
							{
                                using (DirectoryEntry managerentry = man.GetDirectoryEntry())
								{

                                    matchingNames = matchingNames + "(manager=" + managerentry.Properties["distinguishedName"].Value + ")";

								}
							}

                            // With no match, the expression becomes "(manager=_)" in place of an
                            // empty OR. The replace pattern must repeat the exact stars found, or
                            // the token stays in the query.
                            if (string.IsNullOrEmpty(matchingNames))
							{
								if (starAtBoth)
								{
									query = query.Replace("(manager=*" + "[MANAGER[" + acct + "]]" + "*)", "(manager=_)");
								}
								else if (starAtFront)
								{
									query = query.Replace("(manager=*" + "[MANAGER[" + acct + "]]" + ")", "(manager=_)");
								}
								else if (starAtBack)
								{
									query = query.Replace("(manager=" + "[MANAGER[" + acct + "]]" + "*)", "(manager=_)");
								}
							}
							else
							{
								if (starAtBoth)
								{
									query = query.Replace("(manager=*" + "[MANAGER[" + acct + "]]" + "*)", "(|" + matchingNames + ")");
								}
								else if (starAtFront)
								{
									query = query.Replace("(manager=*" + "[MANAGER[" + acct + "]]" + ")", "(|" + matchingNames + ")");
								}
								else if (starAtBack)
								{
									query = query.Replace("(manager=" + "[MANAGER[" + acct + "]]" + "*)", "(|" + matchingNames + ")");
								}
							}
						}
					}
					else
					{

                        string dn = this.InternalTranslate.NameToDN(acct2, this.DomainHolder);
						query = query.Replace("[MANAGER[" + acct + "]]", dn);
					}

					next = query.IndexOf("[MANAGER[");
				}
			}

			if (query.Contains("[PRIMARYGROUPID["))
			{
				next = 0;
				while (next > -1)
				{
					int start = query.IndexOf("[PRIMARYGROUPID[");

					int end = query.IndexOf("]]", start);
					start += "[PRIMARYGROUPID[".Length;
					end -= start;
					string acct = query.Substring(start, end);
					string acct2 = acct;

					if (!acct.Contains("\\"))
					{
						acct2 = domain + @"\" + acct;
					}

					// This block mirrors the manager case. start-17 is the character before
					// "[PRIMARYGROUPID[" (16 chars), and the replace patterns are spelled
					// "primaryGroupID" with that exact casing.
					bool starAtFront = false;
					bool starAtBack = false;
					bool starAtBoth = false;

					if (query.Substring(start - 17).StartsWith("*"))
					{
						starAtFront = true;
					}

					if (query.Substring(start, end + 3).EndsWith("*"))
					{
						starAtBack = true;
					}

					if (starAtFront & starAtBack)
					{
						starAtBoth = true;
					}

					if (starAtFront | starAtBack)
					{
						string ipAddress = GetIPAddressFromLDAP(domain);
						if (ipAddress == null)
						{
							ipAddress = domain;
						}

						if (Strings.InStr(ipAddress.ToUpperInvariant(), "DC=") != 0)
						{
                            foreach (Domain d in this.DomainHolder)
							{
								if (string.Equals(d.Name, ipAddress, StringComparison.OrdinalIgnoreCase))
								{
									ipAddress = d.Path;
								}
							}
						}

                        using (DirectoryEntry root = this.GetDirectoryEntry(ipAddress))
						{

							string template = string.Empty;
							string matchingNames = string.Empty;

							if (starAtBoth)
							{
								template = DSHelper.GROUP_SEARCH.Insert(DSHelper.GROUP_SEARCH.Length - 1, "(sAMAccountName=*" + EscapeSearchFilter(acct) + "*)");
							}
							else if (starAtFront)
							{
								template = DSHelper.GROUP_SEARCH.Insert(DSHelper.GROUP_SEARCH.Length - 1, "(sAMAccountName=*" + EscapeSearchFilter(acct) + ")");
							}
							else if (starAtBack)
							{
								template = DSHelper.GROUP_SEARCH.Insert(DSHelper.GROUP_SEARCH.Length - 1, "(sAMAccountName=" + EscapeSearchFilter(acct) + "*)");
							}

							var primaryGroupSearcher = new DirectorySearcher(root, template);
							primaryGroupSearcher.PropertiesToLoad.Add("distinguishedName");
							var primaryGroups = primaryGroupSearcher.FindAll();

                            // The primary group value is the relative ID, the last dash-separated
                            // part of the group's SID string. For "S-1-5-21-a-b-c-1105" that is
                            // "1105", giving "(primaryGroupId=1105)".
                            foreach (SearchResult matchingGroup in primaryGroups)
							{
                                using (DirectoryEntry matchingGroupEntry = matchingGroup.GetDirectoryEntry())
								{
									var principal = new SecurityIdentifier((byte[])(matchingGroupEntry.Properties["objectSid"].Value),0).Value.ToString().Split('-');
									string lastRID = principal[principal.Length - 1];
									matchingNames = matchingNames + "(primaryGroupId=" + lastRID + ")";
								}
							}

                            if (string.IsNullOrEmpty(matchingNames))
							{
								if (starAtBoth)
								{
									query = query.Replace("(primaryGroupID=*" + "[PRIMARYGROUPID[" + acct + "]]" + "*)", "(primaryGroupID=_)");
								}
								else if (starAtFront)
								{
									query = query.Replace("(primaryGroupID=*" + "[PRIMARYGROUPID[" + acct + "]]" + ")", "(primaryGroupID=_)");
								}
								else if (starAtBack)
								{
									query = query.Replace("(primaryGroupID=" + "[PRIMARYGROUPID[" + acct + "]]" + "*)", "(primaryGroupID=_)");
								}
							}
							else
							{
								if (starAtBoth)
								{
									query = query.Replace("(primaryGroupID=*" + "[PRIMARYGROUPID[" + acct + "]]" + "*)", "(|" + matchingNames + ")");
								}
								else if (starAtFront)
								{
									query = query.Replace("(primaryGroupID=*" + "[PRIMARYGROUPID[" + acct + "]]" + ")", "(|" + matchingNames + ")");
								}
								else if (starAtBack)
								{
									query = query.Replace("(primaryGroupID=" + "[PRIMARYGROUPID[" + acct + "]]" + "*)", "(|" + matchingNames + ")");
								}
							}
						}
					}
					else
					{

                        // For an exact account, the group is bound at REF_PREF plus its DN, and
                        // its SID's RID replaces the token directly.
                        string dn = this.InternalTranslate.NameToDN(acct2, this.DomainHolder);

						using (DirectoryEntry group = this.GetDirectoryEntry(REF_PREF + dn))
						{
							var principal = new SecurityIdentifier((byte[])(group.Properties["objectSid"].Value),0).Value.ToString().Split('-');
							string pGroupRID = principal[principal.Length - 1];

                            if (string.IsNullOrEmpty(query))
							{
								query = query.Replace("[PRIMARYGROUPID[" + acct + "]]", "");
							}
							else
							{
								query = query.Replace("[PRIMARYGROUPID[" + acct + "]]", pGroupRID);
							}
						}
					}

					next = query.IndexOf("[PRIMARYGROUPID[");
				}
			}
			return query;
        }

        /// <summary>
        /// Returns the first "ou=" followed by word characters, matched case-sensitively.
        /// "(ou=Sales)" yields "ou=Sales"; a name with a space or hyphen is cut at that character.
        /// When nothing matches, Match.Value is empty, so an empty string comes back.
        /// </summary>
        internal string GetOUFromQuery(string query)
        {
            Regex rxOU = new Regex(@"(ou=\w*)");
            Match matchOU = rxOU.Match(query);

            if (matchOU != null)
            {
                return matchOU.Value;
            }
            else
            {
                return string.Empty;
            }
        }

        #region IK2UserManager2 Methods
        #region Find

		/// <summary>
		/// Searches only the first domain in DomainHolder; with no domains configured, the index
		/// access throws.
		/// </summary>
		public SourceCode.K2UMI.IK2Groups FindSecurityGroups(string User = null, string Name = null, string Description = null)
        {
            return FindSecurityGroupsWithDefault(User, Name, Description, null, this.DomainHolder[0].Path, null);
        }

        public SourceCode.K2UMI.IK2Users FindSecurityUsers(string Group = null, string Name = null, string Description = null, string Email = null, string Manager = null)
        {
            // Passes -1 as a string for the parameter after Manager, along with the first domain's
            // path and null for the rest.
            return FindSecurityUsersWithDefault(Group, Name, Description, Email, Manager, (-1).ToString(), this.DomainHolder[0].Path,
                null, null, null);
        }

		/// <summary>
		/// In single-domain mode the first domain is searched directly. Otherwise each domain's
		/// result goes through AddDomainSpecificOUs into one list, which is then copied into a new
		/// OrganizationalUnits collection.
		/// </summary>
		public K2UserManager2.OrganizationalUnits FindSecurityOrganizationalUnits(string OUName = null, string Group = null, string UserName = null)
		{
			OrganizationalUnits functionReturnValue = default(OrganizationalUnits);

			if (!this.MultiDomain)
			{
				Domain d = this.DomainHolder[0];
				functionReturnValue = FindSecurityOUsWithDefault(OUName,d.Path);
			}
			else
			{
				var oUList = new List<K2UserManager2.OrganizationalUnit>();
				OrganizationalUnits tempOus = null;
                foreach (Domain d in this.DomainHolder)
				{

					tempOus = FindSecurityOUsWithDefault(OUName, d.Path);

					AddDomainSpecificOUs(ref tempOus, ref oUList, -1);

				}

				var ous = new K2UserManager2.OrganizationalUnits();

				foreach (K2UserManager2.OrganizationalUnit o in oUList)
				{
					ous.Add(o);
				}

				functionReturnValue = ous;
			}

			return functionReturnValue;

        }


		/// <summary>
		/// Returns null when the name can't be translated to a DN, when translation raises the
		/// Win32 error code checked below, or when no matching group is found. Other failures are
		/// logged through EF.Add and rethrown.
		/// </summary>
		public SourceCode.K2UMI.IK2Group GetGroup(string Name)
		{
			try
			{
				EF.LogDebugMessage("GetGroup", string.Format("Initializing GetGroup method for {0}", Name));
				// CheckDomain runs before any lookup, and its result is the name used for the LDAP
				// path and the DN translation.
				Name = this.CheckDomain(Name);

				var retval = new K2UserManager2.K2Group();

				Name.ToUpper();

				string dn = string.Empty;
				string ldapPath = GetLDAPString(Name, this.DomainHolder);
				string ipAddress = GetIPAddressFromLDAP(ldapPath);

				try
				{
					// A resolved address means Secur32 translates the name without its domain
					// prefix against that LDAP path; otherwise the internal translator resolves
					// the full name.
					if (!string.IsNullOrEmpty(ipAddress))
					{
						dn = SourceCode.Security.ADManager.Secur32.TranslateNameToDN(ldapPath, RemoveDomainPrefix(Name), newAdum.DomainHolder);
					}
					else
					{
                        dn = this.InternalTranslate.NameToDN(Name, DomainHolder);
					}

				}
				catch (Win32Exception ex)
				{
					// Only this one error code is treated as "not found" and returns null; every
					// other Win32Exception propagates.
					if (ex.ErrorCode == -2147467259)
					{
						EF.LogDebugMessage("GetUser", ex.Message);
						return null;
					}
					else
					{
						throw;
					}
				}

				EF.LogDebugMessage("GetGroup", string.Format("Translated name to {0}", dn));

				try
                {
					if (string.IsNullOrEmpty(dn))
					{
						return null;
					}
					else
					{
						// Binding directly at the group's DN means the filter below checks that
						// the object is a group of the allowed type. The DN is escaped before
						// going into the filter.
						using (DirectoryEntry oroot = GetDirectoryEntry(string.Concat(REF_PREF, ipAddress, dn)))
						{
							using (DirectorySearcher searcher = new DirectorySearcher(oroot))
							{
                                // Rule 1.2.840.113556.1.4.803 needs every bit of the value set in
                                // groupType, and 1.2.840.113556.1.4.804 needs any one of them. So
                                // the second filter accepts a groupType with bit 2, 4 or 8 set.
                                if (OnlyUseSecurityGroups)
                                {
                                    searcher.Filter = "(&(&(objectcategory=group)(groupType:1.2.840.113556.1.4.803:=2147483648))(distinguishedName=" + EscapeSearchFilter(dn) + "))";
                                }
                                else
                                {
                                    searcher.Filter = "(&(&(objectCategory=group)(groupType:1.2.840.113556.1.4.804:=14))(distinguishedName=" + EscapeSearchFilter(dn) + "))";
                                }

                                searcher.PropertiesToLoad.Add("name");
								searcher.PropertiesToLoad.Add("description");
								searcher.PropertiesToLoad.Add("displayName");
								searcher.PropertiesToLoad.Add("memberOf");
								searcher.PropertiesToLoad.Add("mail");
                                // The search honours DirectorySearchTimeout so a slow server can't
                                // block the call indefinitely.
                                searcher.ClientTimeout = DirectorySearchTimeout;

                                EF.LogDebugMessage("GetGroup", string.Format("Finding group --> {0}", dn));

								SearchResult results = searcher.FindOne();

								if (results != null)
								{
									// With an address, the returned name is the domain name
									// derived from the result path, prefixed to Secur32's
									// DN-to-name translation. Without one, the internal
									// translator's name is used as is.
									if (!string.IsNullOrEmpty(ipAddress))
									{
										string domainName = DSHelper.GetDomainNameFromLDAPAndDomainHolder(string.Concat(results.Path, "\\"), this.DomainHolder);
										retval.Name = string.Format("{0}{1}", domainName, SourceCode.Security.ADManager.Secur32.TranslateDNToName(ldapPath, dn, newAdum.DomainHolder));
									}
									else
									{
										retval.Name = this.InternalTranslate.DNToName(dn);
									}

                                    EF.LogDebugMessage("GetGroup", string.Format("Group {0} found.", retval.Name));

                                    retval.Description = GetProperty(results, "description");
                                    retval.DisplayName = GetProperty(results, "displayName");
                                    retval.Email = GetProperty(results, "mail");

                                    // The same four values are copied into the Properties bag
                                    // under fixed keys, so callers can read them either way.
                                    retval.Properties["Name"] = retval.Name;
									retval.Properties["Description"] = retval.Description;
                                    retval.Properties["DisplayName"] = retval.DisplayName;
									retval.Properties["Email"] = retval.Email;
								}
								else
								{
                                    EF.LogWarningMessage("GetGroup", string.Format("Group {0} could not be found", dn));
									return null;
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					EF.Add("GetGroup", EFE.AddInfo(ex, "GetGroup(" + Name + ")"));
					throw;
				}
				return retval;
            }
			catch (Exception ex)
			{
				EF.Add("GetGroup", EFE.AddInfo(ex, "GetGroup(" + Name + ")"));
				throw;
			}
		}

        private string RemoveDomainPrefix(string name)
        {
            try
            {
                if (name.IndexOf(@"\") > 0)
                {
                    int x = name.IndexOf(@"\") + 1;
                    return name.Remove(0, x);
                }
                else
                {
                    return name;
                }
            }
            catch (Exception ex)
            {
                EF.Add("RemoveNetBIOSNameFromUserName: ", EFE.AddInfo(ex, "Failed to remove netBIOSName from Username."));
                return string.Empty;
            }
        }
        #endregion
        #endregion
    }

}
