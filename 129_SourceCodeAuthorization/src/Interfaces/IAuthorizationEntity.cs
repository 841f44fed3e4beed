/*
 * Shared shape of classes, objects and actions: ID, names and EntityType kind.
 */
using System;

namespace SourceCode.Authorization.Interfaces
{
	public interface IAuthorizationEntity
	{
		Guid ID
		{
			get;
		}

		string Name
		{
			get;
		}

		string DisplayName
		{
			get;
		}

		EntityType EntityType
		{
			get;
		}
	}
}
