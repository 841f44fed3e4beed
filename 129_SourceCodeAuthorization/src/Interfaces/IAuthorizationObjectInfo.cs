/*
 * Read-only pairing of an object's name and class and object IDs with a rights mask.
 */
using System;

namespace SourceCode.Authorization.Interfaces
{
	public interface IAuthorizationObjectInfo
	{
		string Name
		{
			get;
		}

		string DisplayName
		{
			get;
		}

		Guid ClassId
		{
			get;
		}

		Guid ObjectId
		{
			get;
		}

		long Rights
		{
			get;
		}
	}
}
