using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using SourceCode.Install.Logging;

namespace SourceCode.Install.Security
{
	public static class UserAccounts
	{
		static readonly List<string> ValidatedDomainUsers = new List<string>();

		private const int LOGON32_LOGON_NETWORK = 3;
		private const int LOGON32_PROVIDER_DEFAULT = 0;

		/// <summary>
		/// On success phToken receives a logon token handle, which the caller closes with
		/// CloseHandle; on failure the token stays zero.
		/// </summary>
		[DllImport("advapi32.dll")]
		static extern bool LogonUser
		(
		    string lpszUsername,
		    string lpszDomain,
		    string lpszPassword,
		    int dwLogonType,
		    int dwLogonProvider,
		    ref IntPtr phToken
		);

		[DllImport("kernel32.dll", SetLastError = true)]
		static extern bool CloseHandle(IntPtr hObject);

		/// <summary>
		/// Convert the user friendly domain name to the internal (dns) domain name
		/// </summary>
		/// <param name="friendlyDomainName"></param>
		/// <returns></returns>
		public static string FriendlyDomainToLdapDomain(string friendlyDomainName)
		{
			// Domain.GetDomain contacts a domain controller to resolve the name, turning, for
			// example, "CORP" into "corp.example.local". Any failure (the machine is not joined,
			// no controller is reachable, or the name is unknown) returns the input unchanged, so
			// callers can always retry with the result.
			string domainName = null;

			try
			{
				DirectoryContext context = new DirectoryContext(DirectoryContextType.Domain, friendlyDomainName);
				Domain domain = Domain.GetDomain(context);
				domainName = domain.Name;
			}
			catch
			{
				domainName = friendlyDomainName;
			}

			return domainName;
		}

		/// <summary>
		/// Determines whether the user (DOMAIN\user or user) is a member of the local Administrators group.
		/// </summary>
		public static bool UserIsAdmin(string user)
		{
			// Only the account part is compared, so "DOM\bob" becomes "bob". A local and a domain
			// member with the same name both count as a match.
			string name = user.Contains("\\") ? user.Substring(user.IndexOf('\\') + 1) : user;
			try
			{
				using (var group = new DirectoryEntry($"WinNT://{Environment.MachineName}/Administrators,group"))
				{
					// Invoke("Members") returns native member objects, and each one is wrapped in
					// a DirectoryEntry so its Name can be read.
					foreach (object member in (IEnumerable)group.Invoke("Members"))
					{
						using (var entry = new DirectoryEntry(member))
						{
							if (string.Equals(entry.Name, name, StringComparison.OrdinalIgnoreCase))
								return true;
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any binding or enumeration failure, such as the group not existing under this
				// name, is logged and then falls through to false.
				Log.Write("Could not read the local Administrators group: {0}", ex.Message);
			}
			return false;
		}

		/// <summary>
		/// Determines whether the current user is an administrator.
		/// </summary>
		public static bool CurrentUserIsAdmin()
		{
            // The principal is cached on first access, so the answer reflects the token as it was
            // then, not later changes.
            var res = CurrentWindowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator);

            return res;
        }

        private static WindowsPrincipal _currentUser;

        public static WindowsPrincipal CurrentWindowsPrincipal
        {
            get
            {
                if (_currentUser == null)
                {
                    try
                    {
                        // Setting the policy makes Thread.CurrentPrincipal return a
                        // WindowsPrincipal for the process identity. If the policy cannot be
                        // applied, or the current principal is not a WindowsPrincipal, the catch
                        // builds one from WindowsIdentity.GetCurrent.
                        Thread.GetDomain().SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
                        _currentUser = (WindowsPrincipal)Thread.CurrentPrincipal;
                    }
                    catch
                    {
                        _currentUser = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                    }
                }

                return _currentUser;
            }
        }

		public static DirectoryEntry GetAdItem(IdentityReference idref)
		{
			// Translate runs outside the try, so a name that cannot be mapped to a SID throws to
			// the caller.
			SecurityIdentifier group = (SecurityIdentifier)idref.Translate(typeof(SecurityIdentifier));

			try
			{
				// The local WinNT lookup is reached both when the domain search returns null and
				// when it throws, for example because Domain.GetComputerDomain finds no domain.
				DirectoryEntry domainEntry = GetDomainAdItem(group);
				if (domainEntry != null)
				{
					return domainEntry;
				}

				DirectoryEntry localEntry = GetLocalAdItem(group);
				return localEntry;
			}
			catch { }

			return GetLocalAdItem(group);
		}

		public static DirectoryEntry GetDomainAdItem(SecurityIdentifier group)
		{
			// GetComputerDomain throws when the machine is not joined to a domain. The exception
			// is not caught here, so it reaches the caller.
			Domain currentDomain = Domain.GetComputerDomain();
			if (currentDomain != null)
			{
				DirectoryEntry root = currentDomain.GetDirectoryEntry();

				if (root != null)
					return GetAdItem(group, root);
			}

			return null;
		}

		public static string GetEmailAddress(string user)
		{
			try
			{
				string domainEntry = Secur32.TranslateNameToDN(user);
				DirectoryEntry entry = new DirectoryEntry("LDAP://" + domainEntry);
				// The searcher is rooted at the user's own entry, so FindOne returns that entry. A
				// missing mail attribute or a null result throws, and the catch turns that into an
				// empty string.
				DirectorySearcher searcher = new DirectorySearcher(entry);
				searcher.PropertiesToLoad.AddRange(new string[] { "mail" });
				var result = searcher.FindOne();
				return result.Properties["mail"][0].ToString();
			}
			catch
			{
				return string.Empty;
			}
		}

		public static List<string> GetEmailAliases(string user)
		{
			List<string> ids = new List<string>();
			// The primary address always comes first, lowercased, even when it is an empty string
			// because no mail was found.
			ids.Add(GetEmailAddress(user).ToLower());
			try
			{
				string domainEntry = Secur32.TranslateNameToDN(user);
				DirectoryEntry entry = new DirectoryEntry("LDAP://" + domainEntry);
				DirectorySearcher searcher = new DirectorySearcher(entry);
				searcher.PropertiesToLoad.AddRange(new string[] { "proxyAddresses" });
				var results = searcher.FindOne();
				foreach (var proxyAddress in results.Properties["proxyAddresses"])
				{
					string[] a = ((string)proxyAddress).Split(new string[] { ":" }, StringSplitOptions.None);
					if (a.Length == 2)
					{
						if (a[0].Equals("sip", StringComparison.OrdinalIgnoreCase) || a[0].Equals("smtp", StringComparison.OrdinalIgnoreCase))
						{
							if (!ids.Contains(a[1].ToLower()))
							{
								ids.Add(a[1].ToLower());
							}
						}
					}
				}
			}
			catch { return ids; }

			return ids;
		}

		public static List<SecurityIdentifier> GetGroupMemberships(IdentityReference idref, bool includeSelf, bool recursive)
		{

			SecurityIdentifier sid = (SecurityIdentifier)idref.Translate(typeof(SecurityIdentifier));
			List<SecurityIdentifier> sids = new List<SecurityIdentifier>();
			if (includeSelf)
				sids.Add(sid);

			// The walk is an iterative depth-first search. Each stack item is one memberOf
			// collection, and groups are resolved by distinguished name relative to the starting
			// entry's server.
			DirectoryEntry root = GetAdItem(sid);
			if (root != null)
			{
				Uri tagetOu = new Uri(root.Path);
				var processedOus = new List<string>();
				Stack<PropertyValueCollection> memberships = new Stack<PropertyValueCollection>();
				var property = root.Properties["memberOf"];
				if (property.Count > 0)
				{
					memberships.Push(property);
				}
				while (memberships.Count > 0)
				{
					foreach (string group in memberships.Pop())
					{
						string newLdapPath = '/' + group;
						Uri parent = new Uri(tagetOu, newLdapPath);
						var newLdapPathParent = parent.ToString();
						int index = newLdapPathParent.IndexOf(':');
						// Uri lowercases the scheme, and this restores the upper-case "LDAP"
						// provider prefix that ADSI expects.
						newLdapPathParent = newLdapPathParent.Substring(0, index).ToUpperInvariant() + newLdapPathParent.Substring(index);
						DirectoryEntry groupEntry = new DirectoryEntry(newLdapPathParent);
						var data = (byte[])groupEntry.Properties["objectSid"].Value;
						// A group whose objectSid cannot be read is skipped and is not searched
						// further.
						if (data != null)
						{
							SecurityIdentifier gsid = new SecurityIdentifier(data, 0);
							if (!sids.Contains(gsid))
								sids.Add(gsid);
							if (recursive)
							{
								property = groupEntry.Properties["memberOf"];
								// The sids list prevents duplicate results. processedOus, keyed by
								// the group's relative name, stops cyclic memberOf chains from
								// being pushed again.
								if (property.Count > 0 && !processedOus.Contains(groupEntry.Name))
								{
									processedOus.Add(groupEntry.Name);
									memberships.Push(property);
								}
							}
						}
					}
				}
			}

			return sids;
		}

		public static string GetValidUser(string userName)
		{
			string[] user = new string[1];
			StringSplitOptions option = StringSplitOptions.None;

			// handle <user>@<domain>
			if (userName.Contains("@"))
			{
				user[0] = "@";
				var array = userName.Split(user, option);
				if (array.Length == 2)
					return array[1] + "\\" + array[0];
			}

			// handle <domain>\<user> and <domain>\
			if (userName.Contains("\\"))
			{
				return userName;
			}

			// Hopefully <user>
			return Environment.UserDomainName + "\\" + userName;
		}

		public static bool IsOnDomain()
		{
			try
			{

				// Any failure to reach a forest, including a machine that is not joined, is
				// reported as false.
				if (Forest.GetCurrentForest().Domains.Count > 0)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			catch (System.Exception)
			{
				return false;
			}
		}

		public static bool IsValidDomainUser(string user)
		{
			// check for mixed case etc for the same exact user- also remember valid users
			if (ValidatedDomainUsers.Contains(user))
			{
				Log.Write("Found cached user: {0}", user);
				return true;
			}

			var sUsers = new List<string>();
			var sDomain = Environment.MachineName;

			// determine domain
			var sParts = user.Split('\\');
			if (sParts.Length > 1)
			{
				sDomain = sParts[0];
				user = sParts[1];
			}

			// EscapeWql keeps both values inside their quoted literals. "CORP\bob" queries
			// Domain='CORP' And Name='bob'.
			var wmiUsers = new ManagementObjectSearcher(new SelectQuery("Win32_UserAccount", String.Format("Domain='{0}' And Name = '{1}'", EscapeWql(sDomain), EscapeWql(user))));
			foreach (ManagementObject wmiUser in wmiUsers.Get())
			{
				sUsers.Add(wmiUser["Name"].ToString());
			}
			foreach (var u in sUsers)
			{
				// The query already filters by name; this repeats the match case-insensitively
				// before caching the domain-qualified form.
				if (u.Equals(user, StringComparison.OrdinalIgnoreCase))
				{
					ValidatedDomainUsers.Add(sDomain + @"\" + user);
					return true;
				}
			}

			return false;
		}

		public static bool IsValidPassword(string userName, string password)
		{
			string[] splitArray = new string[1];
			StringSplitOptions splitOption = StringSplitOptions.None;
			string sUserName = string.Empty;

			// Since the input contains "@", Split yields at least two parts. Three or more parts
			// leave sUserName empty, so the result is false.
			if (userName.Contains("@"))
			{
				splitArray[0] = "@";
				string[] valuesArray = userName.Split(splitArray, splitOption);

				if (valuesArray.Length == 2)
				{
					string res = ValidateLogin(valuesArray[0], password, valuesArray[1]);
					if (string.IsNullOrEmpty(res))
					{
						sUserName = ValidateLogin(valuesArray[0], password, FriendlyDomainToLdapDomain(valuesArray[1]));
					}
					else
					{
						sUserName = res;
					}
				}
				else if (valuesArray.Length == 1)
				{
					sUserName = ValidateLogin(userName, password, Environment.UserDomainName);
				}
			}
			else if (userName.Contains(@"\"))
			{
				splitArray[0] = @"\";
				string[] valuesArray = userName.Split(splitArray, splitOption);

				if (valuesArray.Length == 2)
				{
					// The domain is tried first as written and then as resolved by
					// FriendlyDomainToLdapDomain. On success the result uses whichever form
					// succeeded.
					if (ValidateWinLogin(valuesArray[1], password, valuesArray[0]))
					{
						sUserName = userName;
					}
					else
					{
						string domain = FriendlyDomainToLdapDomain(valuesArray[0]);
						if (ValidateWinLogin(valuesArray[1], password, domain))
						{
							sUserName = domain + "\\" + valuesArray[1];
						}
					}
				}
				else if (valuesArray.Length == 1)
				{
					sUserName = ValidateLogin(userName, password, Environment.UserDomainName);
				}
			}
			else
			{
                // IsOnDomain is evaluated twice, which queries the forest twice. If the domain
                // LDAP check fails or there is no domain, the password is checked against a local
                // account on this machine.
                if (IsOnDomain())
				{
					sUserName = ValidateLogin(userName, password, Environment.UserDomainName);
				}
				if (!IsOnDomain() || string.IsNullOrEmpty(sUserName))
				{
					// Use local machine user account.
					if (ValidateWinLogin(userName, password, Environment.MachineName))
					{
						sUserName = userName;
					}
				}
			}

			return !sUserName.Equals(String.Empty);
		}

		public static bool IsValidUserName(string userName)
		{
			string sUserName = string.Empty;
			string[] splitArray = new string[1];
			StringSplitOptions splitOption = StringSplitOptions.None;

			try
			{
				// Existence is checked through GetValidUsername's directory search only; no
				// password is involved. A bare name falls back to a local WMI lookup, and any
				// exception, including a null userName, returns false.
				if (userName.Contains("@"))
				{
					splitArray[0] = "@";
					string[] valuesArray = userName.Split(splitArray, splitOption);

					if (valuesArray.Length == 2)
					{
						string res = GetValidUsername(valuesArray[0], valuesArray[1]);
						if (string.IsNullOrEmpty(res))
						{
							sUserName = GetValidUsername(valuesArray[0], FriendlyDomainToLdapDomain(valuesArray[1]));
						}
						else
						{
							sUserName = res;
						}
					}
					else if (valuesArray.Length == 1)
					{
						sUserName = GetValidUsername(userName, Environment.UserDomainName);
					}
				}
				else if (userName.Contains(@"\"))
				{
					splitArray[0] = @"\";
					string[] valuesArray = userName.Split(splitArray, splitOption);

					if (valuesArray.Length == 2)
					{
						string res = GetValidUsername(valuesArray[1], valuesArray[0]);
						if (string.IsNullOrEmpty(res))
						{
							sUserName = GetValidUsername(valuesArray[1], FriendlyDomainToLdapDomain(valuesArray[0]));
						}
						else
						{
							sUserName = res;
						}
					}
					else if (valuesArray.Length == 1)
					{
						sUserName = GetValidUsername(userName, Environment.UserDomainName);
					}
				}
				else
				{
					sUserName = GetValidUsername(userName, Environment.UserDomainName);
					if (string.IsNullOrEmpty(sUserName) && IsValidWinUser(userName))
					{
						sUserName = userName;
					}
				}

				return !sUserName.Equals(String.Empty);
			}
			catch 
			{
				return false;
			}
		}

		public static bool IsValidWinUser(string sUser)
		{
			var sUsers = new List<string>();
			// LocalAccount = True together with the machine-name domain restricts matches to
			// accounts defined on this computer.
			var wmiUsers = new ManagementObjectSearcher(new SelectQuery("Win32_UserAccount", "LocalAccount = True And Domain='" + EscapeWql(Environment.MachineName) + "' And Name = '" + EscapeWql(sUser) + "'"));
			foreach (ManagementObject wmiUser in wmiUsers.Get())
			{
				sUsers.Add(wmiUser["Name"].ToString());
			}
			foreach (string u in sUsers)
			{
				if (u.Equals(sUser, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Ensures whether specified credentials are valid using LDAP.
		/// </summary>
		/// <param name="sPassword">The password to validate.</param>
		public static string ValidateLogin(string sUsername, string sPassword, string sDomain)
		{
            if (!SourceCode.Install.Windows.NetworkHelper.OnDomain)
                if (ValidateWinLogin(sUsername, sPassword, sDomain))
                    return (sDomain + "\\" + sUsername);
                else
                    return "";

			// Wouldn't normally do this, but this error ("unknown error") only seems to be returned
			// when the password is bogus. We want to return 'false', anything. All other erros
			// should be consumed.
			DirectoryEntry entry = null;
			try
			{
				entry = new DirectoryEntry("LDAP://" + sDomain, sUsername, sPassword);
				DirectorySearcher searcher = new DirectorySearcher(entry);
				// Binding is deferred until the search runs, so a FindOne that completes means the
				// server accepted these credentials.
				searcher.FindOne();
				return (sDomain + "\\" + sUsername);
			}
			catch
			{
				try
				{
					// Reading Guid forces a second bind with the same credentials. If the
					// constructor itself had thrown, entry would be null and this line would throw
					// into the empty-string path.
					entry.Guid.ToString();
					return (sDomain + "\\" + sUsername);
				}
				catch
				{
					return "";
				}
			}
			finally
			{
				entry = null;
			}
		}

		public static bool ValidateWinLogin(string username, string password, string domain)
		{
			IntPtr token = new IntPtr(0);
			token = IntPtr.Zero;

            try
            {
                // A network logon only checks the credentials. The token is closed only on the
                // success path, because on failure none was returned.
                bool logonSuccessfull = LogonUser(username, domain, password, LOGON32_LOGON_NETWORK, LOGON32_PROVIDER_DEFAULT, ref token);

                if (logonSuccessfull)
                {
                    // close the handles
                    CloseHandle(token);

                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch 
            {
                return false;
            }
		}

        #region Private methods

		private static DirectoryEntry GetAdItem(SecurityIdentifier group, DirectoryEntry localMachine)
		{
			// The filter uses the SID's string form (S-1-5-...) and searches the subtree under
			// root. When FindOne finds nothing it returns null, and the resulting exception is
			// caught as a null result.
			DirectorySearcher searcher = new DirectorySearcher(localMachine, String.Format("(objectSid={0})", group.Value));
			try
			{
				var result = searcher.FindOne();
				return result.GetDirectoryEntry();
			}
			catch
			{
				return null;
			}
		}

		private static DirectoryEntry GetLocalAdItem(SecurityIdentifier group)
		{
			DirectoryEntry localMachine = new DirectoryEntry("WinNT://" + Environment.UserDomainName);
			if (localMachine != null)
			{
				// A directory searcher cannot search the WinNT provider, so the children are walked.
				try
				{
					foreach (DirectoryEntry child in localMachine.Children)
					{
						var sid = child.Properties["objectSid"].Value as byte[];
						if (sid != null && new SecurityIdentifier(sid, 0).Equals(group))
							return child;
					}
				}
				catch { }
			}

			return null;
		}

		private static string GetValidUsername(string sUsername, string sDomain)
		{
			// return domain+\user domain+\user....
			ArrayList arrUserNames = new ArrayList();
			try
			{
				DirectoryEntry entry = new DirectoryEntry("LDAP://" + sDomain);
				string[] userArray = sUsername.Split('\\');
				DirectorySearcher dsLookForBilly = new DirectorySearcher(entry);
				// The prefix filter is set only for names longer than one character. A
				// one-character name keeps the searcher's default filter, so every entry under the
				// root is scanned and compared.
				if (userArray[userArray.Length - 1].Length > 1)
				{
					dsLookForBilly.Filter = "(&(objectClass=user)" +
												"(objectCategory=person)" +
												"(sAMAccountName=" + EscapeLdapFilter(userArray[userArray.Length - 1]) + "*))";
				}
				dsLookForBilly.PropertiesToLoad.Add("SAMAccountName");

				SearchResultCollection rAllUsers = dsLookForBilly.FindAll();
				int i = 0;
				foreach (SearchResult r in rAllUsers)
				{
					i++;
					if (r.Properties["SAMAccountName"].Count > 0)
					{
						string sAMAccountName = r.Properties["SAMAccountName"][0].ToString();
						// An exact case-insensitive match is required, and names containing "$"
						// are rejected. For "CORP\bob" on "corp.local", results "bobby" and "bob"
						// give "corp.local\bob".
						if ((sAMAccountName.ToLower().Equals(userArray[userArray.Length - 1].ToLower())) && (!sAMAccountName.Contains("$")))
						{
							arrUserNames.Add(sDomain + "\\" + sAMAccountName);
							break;
						}
					}
				}
				if (arrUserNames.Count > 0)
				{
					return arrUserNames[0].ToString();
				}
				else
				{
					return String.Empty;
				}
			}
			catch
			{
				// When the directory cannot be searched, a name whose domain is this machine is
				// checked against local accounts through WMI.
				if (sDomain.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase))
				{
					if (IsValidWinUser(sUsername))
					{
						return sDomain + "\\" + sUsername;
					}
					else
					{
						return String.Empty;
					}
				}
				else
				{
					return String.Empty;
				}
			}
		}

		private static string EscapeWql(string value)
		{
			if (value == null)
				return value;

			// Backslashes are escaped first so the escapes added for quotes are not doubled.
			// "O'Neil" becomes "O\'Neil".
			return value.Replace("\\", "\\\\").Replace("'", "\\'");
		}

		private static string EscapeLdapFilter(string value)
		{
			if (value == null)
				return value;

			// Backslash is replaced first so the hex escapes it inserts are not escaped again.
			// "a*(b)" becomes "a\2a\28b\29".
			return value.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");
		}

        #endregion

        public static string FindUserPricipalNameByEmail(string email)
        {
            Log.Write("Find user account for email: {0}", email);
            // The filter matches a proxyAddresses value of the form "SMTP:" followed by the
            // escaped email.
            string filter = string.Format("(proxyaddresses=SMTP:{0})", EscapeLdapFilter(email));
            try
            {
                using (var gcRoot = new DirectoryEntry("GC:"))
                {
                    // The loop never goes past the first global catalog child. It either returns
                    // that child's match or throws, for example when FindOne returns null, and the
                    // catch then logs and the method returns null.
                    foreach (DirectoryEntry gcChild in gcRoot.Children)
                    {
                        using (gcChild)
                        {
                            using (DirectorySearcher ds = new DirectorySearcher(gcChild, filter, new string[] { "userprincipalname" }))
                            {
                                ds.ReferralChasing = ReferralChasingOption.All;
                                var userPrincipalName = ds.FindOne().Properties["userprincipalname"][0] as string;
                                Log.Write("Found user account: {0}", userPrincipalName);
                                return userPrincipalName;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write("Could not find UPN: {0}", ex.ToString());
            }

            return null;
        }

	}
}
