/*
 * Read-only audit record of who made a change, when, and which class, object, action and identity
 * it touched.
 */
using System;

namespace SourceCode.Authorization.Interfaces
{
	public interface IAuthorizationAuditEntry
	{
		int Id
		{
			get;
		}
		DateTime Timestamp
		{
			get;
		}
		IIdentityReference ModifiedBy
		{
			get;
		}
		AuditAction AuditAction
		{
			get;
		}
		IAuthorizationEntity Class
		{
			get;
		}

		IAuthorizationEntity Object
		{
			get;
		}

		IAuthorizationEntity Action
		{
			get;
		}

		IIdentityReference AffectedIdentity
		{
			get;
		}

		/// <summary>
		/// Nullable, so an entry can carry no rights value.
		/// </summary>
		long? Rights
		{
			get;
		}
	}
}
