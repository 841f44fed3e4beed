/*
 * An access control entry that also exposes its class's ID and name.
 */
using System;

namespace SourceCode.Authorization.Interfaces
{
	public interface IAuthorizationClassAce : IAuthorizationAce
	{
		Guid ClassID
		{
			get;
		}
		string ClassName
		{
			get;
		}
	}
}
