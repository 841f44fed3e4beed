/*
 * Entity that can be secured, adding an owner plus Inherit and Propagate flags.
 */
namespace SourceCode.Authorization.Interfaces
{
	public interface IAuthorizationSecurableEntity : IAuthorizationEntity
	{
		IIdentityReference Owner
		{
			get;
			set;
		}

		bool Inherit
		{
			get;
			set;
		}

		bool Propagate
		{
			get;
			set;
		}
	}
}
