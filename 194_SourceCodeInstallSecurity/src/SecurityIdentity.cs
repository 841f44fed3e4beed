namespace SourceCode.Install.Security
{
	using System;
	using System.Collections.Generic;
	using System.DirectoryServices;
	using System.DirectoryServices.AccountManagement;
	using System.Linq;
	using System.Management;
	using System.Security.Principal;
	using SourceCode.Install.Logging;
	
	public class SecurityIdentity
	{
		/// <summary>
		/// The SIDs of accounts that cannot be granted permissions inside containers;
		/// SupportedForContainers returns false for these.
		/// </summary>
		public static readonly List<string> UnsupportedSidsInContainers = new List<string>
		{
			"S-1-5-32-559", // BUILTIN\Performance Log Users
			"S-1-5-11", // [NT AUTHORITY] Authenticated Users
			"S-1-5-17", // IUSR (The local IIS_IUSRS account.)
			"S-1-5-32-568", // BUILTIN\IIS_IUSRS
		};

		// this is used to translate well known sids (e.g. IUSR) into the alias IIS AppPoolIdentity uses (e.g. IUSR)
		// it may look like a useless operation but on different machines with different languages in use, the well known alias changes.
		public static readonly List<SecurityIdentity> WellKnownSids = new List<SecurityIdentity>
		{
			new SecurityIdentity { Name = @"BUILTIN\Performance Log Users", Alias = "LU", Sid = "S-1-5-32-559", },
			new SecurityIdentity { Name = "Authenticated Users", Alias = "AU", Sid = "S-1-5-11", },
			new SecurityIdentity { Name = "IUSR", Alias = "IUSR", Sid = "S-1-5-17", },
			new SecurityIdentity { Name = "IIS_IUSRS", Alias = "IIS_IUSRS", Sid = "S-1-5-32-568", },
		};

		public string Name { get; set; }

		public string Sid { get; set; }

		public string Alias { get; set; }

		public static string GetSid(string identity)
		{
			try
			{
				// test if we're given an SID string.
				IdentityReference securityIdentifier = null;
				bool isSid;
				try
				{
					// The constructor throws for anything that is not SID syntax, which is how a
					// name is told apart from a SID.
					securityIdentifier = new SecurityIdentifier(identity);
					isSid = true;
				}
				catch
				{
					isSid = false;
				}

				if (isSid)
				{
					return securityIdentifier.Value;
				}

				// Split the identity to find the domain or local machine.
				// BUILTIN is specified by some account types when used in WMI queries but never used in AD.
				string domainName;
				if (identity.Contains(@"\"))
				{ // Get identity from "DOMAIN\identity"
					domainName = identity.Split('\\')[0];
				}
				else if(identity.Contains("@"))
				{ // Get identity and domain from "identity@DOMAIN"
					domainName = identity.Split('@')[1];
				}
				else
				{
					domainName = string.Empty;
				}

				Principal principal;
				// Find the name in local or domain context.
				if (domainName == "BUILTIN" || domainName == "." || domainName.Split('.')[0].Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase))
				{
					principal = FindLocalPrincipal(identity);
				}
				else if (!string.IsNullOrEmpty(domainName) && !domainName.Split('.')[0].Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase))
				{
					// If the named domain cannot be reached or holds no match, fall back to the
					// domain of the current machine.
					principal = FindDomainPrincipal(identity, domainName) ?? FindDomainPrincipal(identity);
				}
				else
				{
					// A bare name with no domain part is tried locally first, then in the current
					// machine's domain.
					principal = FindLocalPrincipal(identity) ?? FindDomainPrincipal(identity);
				}
				// An account that is not found falls through to the directory search below.
				if (principal != null)
				{
					return principal.Sid.Value;
				}
			}
			catch
			{
			}

			// This condition is always true, so the directory search below runs whenever the
			// lookup above finds no account or throws.
			if (string.IsNullOrEmpty(""))
			{
				try
				{
					// Secur32.TranslateNameToDN supplies the LDAP path, and FindOne searches
					// beneath it; any failure here falls through to an empty result.
					var domainDN = Secur32.TranslateNameToDN(identity);
					var ldapbase = @"LDAP://" + domainDN;
					var adsSearch = new DirectorySearcher(new DirectoryEntry(ldapbase));
					adsSearch.PropertiesToLoad.AddRange(new[] { "samAccountName", "objectSID" });
					var sr = adsSearch.FindOne();
					// objectSID is stored as a binary SID, so it is converted to the "S-1-..."
					// string form here.
					var sidbytes = sr.Properties["objectSID"][0] as byte[];
					return new SecurityIdentifier(sidbytes, 0).Value;
				}
				catch
				{
				}
			}

			return string.Empty;
		}

		public static Principal FindLocalPrincipal(string identityValue)
		{
			PrincipalContext principalContext;
			try
			{
				principalContext = new PrincipalContext(ContextType.Machine);
			}
			catch
			{
				principalContext = null;
			}

			if (principalContext == null)
			{
				return null;
			}

			try
			{
				return FindPrincipal(principalContext, identityValue);
			}
			catch
			{
				return null;
			}
		}

		private static Principal FindPrincipal(PrincipalContext context, string identityValue)
		{
			// Find by SamAccountName then UserPrincipalName
			Principal principal;
			try
			{
				// SamAccountName is tried before UserPrincipalName, so a short name that matches
				// both resolves to the SAM account.
				principal = Principal.FindByIdentity(context, IdentityType.SamAccountName, identityValue);
			}
			catch
			{
				principal = null;
			}
			if (principal == null)
			{
				try
				{
					principal = Principal.FindByIdentity(context, IdentityType.UserPrincipalName, identityValue);
				}
				catch
				{
					principal = null;
				}
			}

			return principal;
		}

		public static Principal FindDomainPrincipal(string identityValue, string domainName = "")
		{
			PrincipalContext principalContext;

			try
			{
				// An empty domain name binds to the domain of the current machine.
				principalContext = string.IsNullOrEmpty(domainName) ? new PrincipalContext(ContextType.Domain) : new PrincipalContext(ContextType.Domain, domainName);
			}
			catch
			{
				principalContext = null;
			}

			if (principalContext == null)
			{
				return null;
			}

			try
			{
				return FindPrincipal(principalContext, identityValue);
			}
			catch
			{
				return null;
			}
		}

		public static Principal GetPrincipal(string fullUsername)
		{
			string domainName, userName;
			if (fullUsername.Contains(@"\"))
			{ // Get identity from "DOMAIN\identity"
				domainName = fullUsername.Split('\\')[0];
				userName = fullUsername.Split('\\')[1];
			}
			else if (fullUsername.Contains("@"))
			{ // Get identity and domain from "identity@DOMAIN"
				domainName = fullUsername.Split('@')[1];
				userName = fullUsername.Split('@')[0];
			}
			else
			{
				domainName = string.Empty;
				userName = fullUsername;
			}
			
			// Find the principal in local or domain context.
			if (domainName == "BUILTIN" || domainName == "." || domainName.Split('.')[0].Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase))
			{
				// Each lookup is tried with the full name, then with the bare user name, locally
				// before in the domain; the first hit wins.
				return FindLocalPrincipal(fullUsername) ?? FindLocalPrincipal(userName) ?? FindDomainPrincipal(fullUsername) ?? FindDomainPrincipal(userName);
			}
			else if (!string.IsNullOrEmpty(domainName) && !domainName.Split('.')[0].Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase))
			{
				var principal = FindDomainPrincipal(fullUsername, domainName);
				if (principal == null)
				{
					principal = FindDomainPrincipal(fullUsername);
				}

				return principal;
			}
			else
			{
				return FindLocalPrincipal(fullUsername) ?? FindDomainPrincipal(fullUsername);
			}
		}

		public static bool SupportedForContainers(string identityName)
		{
			bool result = true;

			Log.WriteIndent($"Check if container supports identity '{identityName}'");

			try
			{
				if (string.IsNullOrEmpty(identityName))
				{
					throw new ArgumentException($"The '{"identityName"}' cannot be null or emtpy.");
				}

				// Matching is on Alias or Name, ignoring case, so "au" and "Authenticated Users"
				// both map to "S-1-5-11". Names missing from WellKnownSids count as supported.
				var knownIdentityName =
					WellKnownSids.Find(wellKnownSid => wellKnownSid.Alias.Equals(identityName, StringComparison.OrdinalIgnoreCase) ||
					                                   wellKnownSid.Name.Equals(identityName, StringComparison.OrdinalIgnoreCase))?.Sid;

				if (knownIdentityName != null && UnsupportedSidsInContainers.Contains(knownIdentityName))
				{
					// identity is not supported. it is skipped.
					Log.Write($"Containers do not contain SID '{knownIdentityName}'. Permissions will not be set for the identity.");
					result = false;
				}
			}
			catch (Exception ex)
			{
				// Any failure, including an empty name, counts as unsupported, so permissions are
				// skipped rather than attempted.
				Log.Write($"Could not check if container supports identity. Exception: {ex.Message}");
				result = false;
			}

			Log.WriteUnindent($"Container supports identity: {result}");

			return result;
		}
	}
}
