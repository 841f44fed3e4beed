/*
 * Read-only access control entry linking an identity to an entity, with explicit and inherited
 * granted and denied right masks.
 */
namespace SourceCode.Authorization.Interfaces
{
	public interface IAuthorizationAce
	{
		long Denied
		{
			get;
		}

		long Granted
		{
			get;
		}
		/// <summary>
		/// Masks are signed long, yet GeneralRights bits up to 50 still fit.
		/// </summary>
		long InheritedDenied
		{
			get;
		}

		long InheritedGranted
		{
			get;
		}

		IIdentityReference Identity
		{
			get;
		}

		IAuthorizationEntity Entity
		{
			get;
		}
		IAuthorizationEntity ClassEntity
		{
			get;
		}

		IAuthorizationEntity AuthoritativeEntity
		{
			get;
		}
		IIdentityReference OwnerIdentity
		{
			get;
		}
	}
}
