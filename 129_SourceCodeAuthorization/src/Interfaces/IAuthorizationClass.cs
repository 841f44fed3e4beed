/*
 * A securable class entity whose name and parent class can be changed.
 */
namespace SourceCode.Authorization.Interfaces
{
	public interface IAuthorizationClass : IAuthorizationSecurableEntity
	{
		string Name
		{
			get;
			set;
		}
		IAuthorizationEntity ParentClass
		{
			get;
			set;
		}
	}
}
