/*
 * Creates PrincipalContexts and the ADUser and ADGroup wrappers, and sets each wrapper's
 * ObjectProvider to this instance. User and group lookups with a name like "DOMAIN\name", or
 * containing DC=, are redirected to a new context for that domain. The static helpers resolve a
 * domain name to its DNS form with Domain.GetDomain, pull DNS names out of DC= strings, and build
 * DC= container paths. The _useSSL field records the last SSL choice that succeeded, and the
 * redirected contexts reuse it.
 */
using System;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using System.Globalization;
using System.Linq;

namespace SourceCode.Security.AccountManagement
{
	public class ActiveDirectoryObjectProvider : IActiveDirectoryObjectProvider
	{
		public PrincipalContext GetDomainPrincipalContext(string domain, string container, bool useSSL)
		{
			PrincipalContext result = null;
			try
			{
				// Negotiate authentication is always used, and SSL is added only when requested.
				result = useSSL
							 ? new PrincipalContext(ContextType.Domain,
													domain, container, ContextOptions.Negotiate | ContextOptions.SecureSocketLayer)
							 : new PrincipalContext(ContextType.Domain,
													domain, container, ContextOptions.Negotiate);
				// Updated only when the first attempt succeeds, so later cross-domain lookups
				// follow the last working setting.
				_useSSL = useSSL;
			}
			catch
			{
				// When SSL was requested, a failure propagates. Without SSL, construction is tried
				// a second time with the same options.
				if (useSSL)
					throw;
				result = new PrincipalContext(ContextType.Domain,
						 domain, container, ContextOptions.Negotiate);
			}
			return result;
		}

		public IADUser GetNewActiveDirectoryUser(PrincipalContext context, string samAccountName,
												string password, bool enabled)
		{
			return InitializeADObject(InitializeADObject(new ADUser(context, samAccountName, password, enabled)));
		}

		public IADUser GetNewActiveDirectoryUser(PrincipalContext context, ADProperties properties)
		{
			// Only SamAccountName, Password and Enabled are used here. The remaining properties
			// are mapped by the caller.
			return InitializeADObject(new ADUser(context, properties.SamAccountName,
				properties.Password, properties.Enabled));
		}

		public IADUser FindActiveDirectoryUser(PrincipalContext principalContext, string samAccountName)
		{
			// A null domain means the name has no domain part, so the caller's context is used as
			// is.
			var domain = GetDomain(samAccountName);
			if (domain != null)
			{
				var container = GetContainer(domain);
				var adProvider = new ActiveDirectoryObjectProvider();
				principalContext = adProvider.GetDomainPrincipalContext(domain, container, _useSSL);
			}
			// FindByIdentity returns null when nothing matches, and InitializeADObject passes null
			// through.
			return InitializeADObject(ADUser.FindByIdentity(principalContext, samAccountName));
		}

		public IADGroup FindActiveDirectoryGroup(PrincipalContext principalContext, string name)
		{
			var domain = GetDomain(name);
			if (domain != null)
			{
				var container = GetContainer(domain);
				var adProvider = new ActiveDirectoryObjectProvider();
				principalContext = adProvider.GetDomainPrincipalContext(domain, container, _useSSL);
			}
			return InitializeADObject(ADGroup.FindByIdentity(principalContext, name));
		}

		public IADGroup GetNewActiveDirectoryGroup(PrincipalContext principalContext, ADProperties properties)
		{
			return InitializeADObject(new ADGroup(principalContext, properties.SamAccountName));
		}

		public IADSchema GetSchema(DirectoryContext directoryContext)
		{
			return new ADSchema(directoryContext);
		}

		public IADUser FindExistingActiveDirectoryUser(PrincipalContext principalContext, string accountName)
		{
			var user = FindActiveDirectoryUser(principalContext, accountName);
			if (user == null)
			{
				throw new Exceptions.UserNotExistsException(
					String.Format("User {0} does not exist", accountName));
			}

			return user;
		}

		private T InitializeADObject<T>(T obj) where T : IADObject
		{
			// Attaches this provider to each object it returns, so the object can reach the same
			// provider later.
			if (obj != null)
				obj.ObjectProvider = this;
			return obj;
		}

		internal static string GetContainer(string domain)
		{
			var value = new System.Text.StringBuilder();
			// Turns a DNS name into a container path. For example, "corp.local" gives
			// "DC=corp,DC=local".
			foreach (var part in domain.Split('.'))
			{
				if (value.Length > 0)
					value.Append(",");
				value.Append(string.Format(CultureInfo.InvariantCulture, "DC={0}", part));
			}
			return value.ToString();
		}

		/// <summary>
		/// Gets the domain
		/// </summary>
		internal static string GetDomain(string soGroupName)
		{
			var domain = new System.Text.StringBuilder();

			if (soGroupName != null)
			{
				// A backslash form uses the text before the first backslash. For example,
				// "CORP\Sales" resolves "CORP" through the domain controller.
				if (soGroupName.Contains(@"\"))
				{
					var userDetails = soGroupName.Split('\\');
					if (userDetails.Length > 0)
						domain.Append(FriendlyDomainToLdapDomain(userDetails[0]));

					return domain.ToString();
				}
				
                // The DC= check is case-sensitive here, although GetDCName itself ignores case.
                if (soGroupName.Contains("DC="))
				{
					var dc = GetDCName(soGroupName);
					domain.Append(FriendlyDomainToLdapDomain(dc));
					return domain.ToString();
				}
			}
            return null;
		}

		internal static string FriendlyDomainToLdapDomain(string friendlyDomainName)
		{
			if (friendlyDomainName.Contains(':'))
			{
				//extract out of SO domain
				var parts = friendlyDomainName.Split(':');
				// Only the text between the first and second colon is kept.
				friendlyDomainName = parts[1];
			}

			string ldapDomainName = null;

			var context = new DirectoryContext(DirectoryContextType.Domain, friendlyDomainName);
			try
			{
				// This contacts the domain to turn the given name into its DNS name.
				ldapDomainName = Domain.GetDomain(context).Name;
			}
			catch (Exception ex)
			{
				// The original exception is not attached. Only its message is kept, with the
				// domain name added.
				throw new ActiveDirectoryObjectNotFoundException(ex.Message + " Domain: " + friendlyDomainName);
			}
			return ldapDomainName;
		}

		internal static string GetDCName(string ldapString)
		{
			try
			{
				var value = "";

				if (ldapString.ToUpper(CultureInfo.InvariantCulture).Contains("LDAP://"))
				{
					ldapString = ldapString.ToUpper(CultureInfo.InvariantCulture).Substring(7);
				}
				if (ldapString.ToUpper(CultureInfo.InvariantCulture).Contains("DC="))
				{
					ldapString = ldapString.ToUpper(CultureInfo.InvariantCulture).Substring(ldapString.ToUpper(CultureInfo.InvariantCulture).IndexOf("DC=", StringComparison.Ordinal));
				}

				var part = ldapString.Split(',');

				for (var i = 0; i <= part.GetUpperBound(0); i++)
				{
					var data = part[i].Split('=');
					if (data[0].ToUpper(CultureInfo.InvariantCulture) == "DC")
					{
						value = value + data[1] + ".";
					}
				}

				// Removes the trailing dot added after the last component. If no DC component is
				// found, the result is empty.
				if (value.EndsWith(".", StringComparison.OrdinalIgnoreCase))
				{
					value = value.Substring(0, value.Length - 1);
				}

				return value;
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Starts as true, and GetDomainPrincipalContext overwrites it. It decides SSL for every
		/// context opened for another domain.
		/// </summary>
		private bool _useSSL = true;
	}
}
