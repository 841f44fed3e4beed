/*
 * An access control entry that also carries the object's ID, name and display name.
 */
using System;

namespace SourceCode.Authorization.Interfaces
{
	public interface IAuthorizationObjectAce : IAuthorizationAce
	{
		Guid ObjectID
		{
			get;
		}

		string ObjectName
		{
			get;
		}

		string ObjectDisplayName
		{
			get;
		}
	}
}
