/*
 * A securable object entity tied to a class and a parent object, with editable names.
 */
namespace SourceCode.Authorization.Interfaces
{
	public interface IAuthorizationObject : IAuthorizationSecurableEntity
	{
		string Name
		{
			get;
			set;
		}

		string DisplayName
		{
			get;
			set;
		}

		IAuthorizationEntity Class
		{
			get;
			set;
		}

		IAuthorizationEntity ParentObject
		{
			get;
			set;
		}

		/// <summary>
		/// Read-only, unlike ParentObject, which can be set.
		/// </summary>
		IAuthorizationEntity ParentObjectClass
		{
			get;
		}
	}
}
