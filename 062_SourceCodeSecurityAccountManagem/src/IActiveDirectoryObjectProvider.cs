/*
 * Declares the object-creation layer: getting a domain PrincipalContext, creating or finding users
 * and groups through such a context, and reading the schema from a DirectoryContext.
 */
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;

namespace SourceCode.Security.AccountManagement
{
	public interface IActiveDirectoryObjectProvider
	{
		/// <summary>
		/// The user and group methods take a PrincipalContext such as the one this returns.
		/// </summary>
		PrincipalContext GetDomainPrincipalContext(string domain, string container, bool useSSL);
		IADUser GetNewActiveDirectoryUser(PrincipalContext context, ADProperties properties);
		IADUser FindActiveDirectoryUser(PrincipalContext principalContext, string samAccountName);
		IADUser FindExistingActiveDirectoryUser(PrincipalContext principalContext, string samAccountName);
		IADGroup FindActiveDirectoryGroup(PrincipalContext principalContext, string name);
		IADGroup GetNewActiveDirectoryGroup(PrincipalContext principalContext, ADProperties properties);
		IADSchema GetSchema(DirectoryContext directoryContext);
	}
}
