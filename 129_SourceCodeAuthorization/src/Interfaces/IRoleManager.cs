/*
 * Creates, reads, updates and deletes role definitions; every call except GetRoles takes the
 * acting user's fully qualified name.
 */
using System.Collections.Generic;

namespace SourceCode.Authorization.Interfaces
{
	public interface IRoleManager
	{
		/// <summary>
		/// Returns the definition of the new role.
		/// </summary>
		IAuthorizationRoleDefinition CreateRole(string roleName, string displayName, string description, System.Guid guid, IEnumerable<IIdentityReference> members, string userFQN);
		void DeleteRole(string roleName, string userFQN);
		IAuthorizationRoleDefinition GetRole(string roleName, string userFQN);
		IEnumerable<IAuthorizationRoleDefinition> GetRoles();
		void UpdateRole(IAuthorizationRoleDefinition role, string userFQN);
	}
}
