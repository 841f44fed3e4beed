/*
 * An action is an entity attached to a class, with a settable rights mask.
 */
namespace SourceCode.Authorization.Interfaces
{
	public interface IAuthorizationAction : IAuthorizationEntity
	{
		string Name
		{
			get;
			set;
		}
		IAuthorizationEntity Class
		{
			get;
			set;
		}

		long Mask
		{
			get;
			set;
		}
	}
}
