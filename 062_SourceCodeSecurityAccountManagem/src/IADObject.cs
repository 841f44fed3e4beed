/*
 * Declares what every directory object shares: a distinguished name, custom property checks and
 * setting, and a settable object provider.
 */
using System.DirectoryServices.AccountManagement;

namespace SourceCode.Security.AccountManagement
{
	public interface IADObject
	{
		bool HasCustomProperty(string propName);
		void SetCustomProperty(string propertyName, object value);
		IActiveDirectoryObjectProvider ObjectProvider { get; set; }
		string DistinguishedName { get; }
	}
}
