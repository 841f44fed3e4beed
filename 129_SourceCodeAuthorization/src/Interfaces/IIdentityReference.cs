/*
 * Read-only identity reference: numeric ID, fully qualified name, IdentityType, enabled flag and
 * display name.
 */
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Authorization.Interfaces
{
	public interface IIdentityReference
	{
		int ID
		{
			get;
		}

		FQName FullyQualifiedName
		{
			get;
		}

		IdentityType Type
		{
			get;
		}

		bool Enabled
		{
			get;
		}

		string DisplayName
		{
			get;
		}
	}

}
