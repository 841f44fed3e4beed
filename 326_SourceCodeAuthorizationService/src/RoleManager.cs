/*
 * Keeps each role definition stored by the data service paired with an authorization object of the
 * same Guid, registered under the root object of the "Role" class. A user's rights on that object
 * are checked before the role is changed or deleted. Creating a role stores it first and then
 * registers its object. That object is owned by the system user when the system user acts, and by
 * the Security Administrators role otherwise. Delete and update resolve the session user from the
 * FQN and call IsAuthorized, which throws instead of returning false, before touching the object
 * or the stored role.
 */
using SourceCode.Authorization.Filters;
using SourceCode.Authorization.Interfaces;
using SourceCode.Hosting.Server.Interfaces;
using System;
using System.Collections.Generic;

namespace SourceCode.Authorization.Service
{
	/// <summary>
	/// Represents a RoleManager object.
	/// </summary>
	internal class RoleManager : IRoleManager
	{
		/// <summary>
		/// Stores and reads role definitions and object rights, while the authorization service
		/// below handles identities, classes, objects and rights checks.
		/// </summary>
		IK2DataService _dataService;

		/// <summary>
		/// userFQN is compared with this value ignoring case, and a match makes the session user
		/// the owner of role objects.
		/// </summary>
		const string SystemUserIdentityFQN = "K2SQL:System";
		const string RoleContainerName = "Role";
		const string SecurityAdministratorsRoleName = "Security Administrators";

		IAuthorizationService _authorizationService;
		/// <summary>
		/// Filled on first use by GetSecurityAdministratorsRoleIdentityReference and kept for the
		/// life of this instance.
		/// </summary>
		IIdentityReference _securityAdministratorsRoleIdentityReference;

		/// <summary>
		/// Initializes the RoleManager.
		/// </summary>
		public RoleManager(IK2DataService dataService,
						   IAuthorizationService authorizationService)
		{
			// Both collaborators are required here, so the later methods never check them for
			// null.
			if (dataService == null)
				throw new ArgumentNullException("dataService");
			if (authorizationService == null)
				throw new ArgumentNullException("authorizationService");
			_dataService = dataService;
			_authorizationService = authorizationService;
		}

		/// <summary>
		/// Creates a new role.
		/// </summary>
		/// <param name="roleName">The name of the role.</param>
		/// <param name="displayName">The display name of the role.</param>
		/// <param name="description">The description of the role.</param>
		/// <param name="members">A collection of identity references with which to preset the new role membership (Optional).</param>
		/// <param name="userFQN">The session user FQN.</param>
		/// <returns>A role definition.</returns>
		public IAuthorizationRoleDefinition CreateRole(string roleName,
													   string displayName,
													   string description,
													   Guid guid,
													   IEnumerable<IIdentityReference> members,
													   string userFQN)
		{
			if (String.IsNullOrEmpty(roleName))
				throw new ArgumentNullException("roleName");
			if (String.IsNullOrEmpty(userFQN))
				throw new ArgumentNullException("userFQN");

			// The data service stores the role first, and its Guid then identifies the
			// authorization object registered below.
			IAuthorizationRoleDefinition result = _dataService.CreateRole(roleName, displayName, description, guid, userFQN, members);

			IIdentityReference sessionUserIdentity = GetUserIdentityReference(userFQN);

			if (userFQN.Equals(SystemUserIdentityFQN, StringComparison.OrdinalIgnoreCase))
				RegisterRoleWithAuthorization(result, sessionUserIdentity, sessionUserIdentity);
			else
			{
				// Other users do not own the role object; the Security Administrators role does,
				// and the creator receives explicit rights on it instead.
				IIdentityReference ownerIdentity = GetSecurityAdministratorsRoleIdentityReference();
				IAuthorizationObject authObject   = RegisterRoleWithAuthorization(result, ownerIdentity, sessionUserIdentity);
				long objectRights = _dataService.GetObjectRights(sessionUserIdentity.ID, authObject.ID);
				// Builds the missing subset of Create, Update and Delete; if the creator
				// already has all three, nothing is granted.
				long rightsMask = 0L;
				// Example: if objectRights has Create and Update set but not Delete, only the
				// Delete test adds a bit, and rightsMask ends up equal to Delete.
				if ((objectRights & (long)GeneralRights.Create) != (long)GeneralRights.Create)
					rightsMask = (long)GeneralRights.Create;
				if ((objectRights & (long)GeneralRights.Update) != (long)GeneralRights.Update)
					rightsMask |= (long)GeneralRights.Update;
				if ((objectRights & (long)GeneralRights.Delete) != (long)GeneralRights.Delete)
					rightsMask |= (long)GeneralRights.Delete;
				// The grant is made with the owner role's ID as the acting session user, not the
				// creator's ID.
				if (rightsMask > 0L)
					_dataService.GrantObjectRights(sessionUserIdentity.ID, authObject.ID, rightsMask, ownerIdentity.ID);
			}

			return result;
		}

		/// <summary>
		/// Deletes the specified role.
		/// </summary>
		/// <param name="roleName">The name of the role.</param>
		/// <param name="userFQN">The session user FQN.</param>
		public void DeleteRole(string roleName, string userFQN)
		{

			if (String.IsNullOrEmpty(roleName))
				throw new ArgumentNullException("roleName");
			if (String.IsNullOrEmpty(userFQN))
				throw new ArgumentNullException("userFQN");

			IIdentityReference sessionUserIdentity = GetUserIdentityReference(userFQN);
			IAuthorizationRoleDefinition role = GetRole(roleName, userFQN);

			// A missing role makes the delete a silent no-op, while a user who lacks Delete rights
			// gets an exception from IsAuthorized.
			if (role != null && IsAuthorized(role, (long)GeneralRights.Delete, sessionUserIdentity))
			{
				// With throwIfNotExists false, a role whose authorization object is already gone
				// is still deleted from the data service. The object is removed before the stored
				// role.
				DeregisterRoleFromAuthorization(role, sessionUserIdentity, false);
				_dataService.DeleteRole(roleName, userFQN);
			}
		}

		/// <summary>
		/// Gets a specified role.
		/// </summary>
		/// <param name="roleName">The name of the role.</param>
		/// <param name="userFQN">The session user FQN.</param>
		/// <returns>An authorization role definition.</returns>
		public IAuthorizationRoleDefinition GetRole(string roleName, string userFQN)
		{
			if (String.IsNullOrEmpty(roleName))
				throw new ArgumentNullException("roleName");
			if (String.IsNullOrEmpty(userFQN))
				throw new ArgumentNullException("userFQN");

			return _dataService.GetRole(roleName, userFQN);
		}

		/// <summary>
		/// Gets all roles.
		/// </summary>
		/// <returns>A list of roles.</returns>
		public IEnumerable<IAuthorizationRoleDefinition> GetRoles()
		{
			// Unlike the other methods, this one takes no user and performs no rights check.
			return _dataService.GetRoles();
		}

		/// <summary>
		/// Update the role display name and/or description.
		/// </summary>
		/// <param name="role">An authorization role definition.</param>
		/// <param name="userFQN">The session user FQN.</param>
		public void UpdateRole(IAuthorizationRoleDefinition role, string userFQN)
		{
			if (role == null)
				throw new ArgumentNullException("role");
			if (String.IsNullOrEmpty(userFQN))
				throw new ArgumentNullException("userFQN");

			IIdentityReference sessionUserIdentity = GetUserIdentityReference(userFQN);

			// IsAuthorized throws when Update is not held, so the false branch is never taken.
			if (IsAuthorized(role, (long)GeneralRights.Update, sessionUserIdentity))
			{
				_dataService.UpdateRole(role, userFQN);
				// The system user is passed as owner, so the object's owner is reset to it if it
				// differs. Other callers pass null, which leaves the owner unchanged unless the
				// object must first be registered, in which case Security Administrators becomes
				// the owner.
				if (userFQN.Equals(SystemUserIdentityFQN, StringComparison.OrdinalIgnoreCase))
					UpdateRoleWithAuthorization(role, sessionUserIdentity, sessionUserIdentity, true);
				else
					UpdateRoleWithAuthorization(role, null, sessionUserIdentity, true);
						
			}
		}

		IIdentityReference GetUserIdentityReference(string userFQN)
		{
			return _authorizationService.GetIdentity(userFQN, IdentityType.User);
		}

		IIdentityReference GetSecurityAdministratorsRoleIdentityReference()
		{
			// A null result is not cached, so the lookup is retried on the next call.
			if (_securityAdministratorsRoleIdentityReference == null)
				_securityAdministratorsRoleIdentityReference = _authorizationService.GetIdentity(SecurityAdministratorsRoleName, IdentityType.Role);
			return _securityAdministratorsRoleIdentityReference;
		}

		internal IAuthorizationObject RegisterRoleWithAuthorization(IAuthorizationRoleDefinition role, IIdentityReference ownerIdentity, IIdentityReference sessionUserIdentity)
		{
			// An existing object for the role's Guid is returned as it is, so repeated calls
			// register only once and never change the owner.
			IAuthorizationObject result = _authorizationService.GetObject(role.Guid);
			if (result == null)
			{
				IAuthorizationClass authClass = _authorizationService.GetClass(RoleManager.RoleContainerName);
				if (authClass == null)
					throw new EntityNotFoundException(RoleManager.RoleContainerName, EntityType.Class);
				// The root container is the object whose ID equals the Role class ID. Both must
				// exist, and EntityNotFoundException states which kind is missing.
				IAuthorizationObject rootObject = _authorizationService.GetObject(authClass.ID);
				if (rootObject == null)
					throw new EntityNotFoundException(RoleManager.RoleContainerName, EntityType.Object);
				// The new object takes the role's Guid and Name, sits under the root object, and
				// has Inherit and Propagate set.
				result = new AuthorizationObject(role.Guid)
				{
					Name = role.Name,
					Class = authClass,
					ParentObject = rootObject,
					Inherit = true,
					Propagate = true,
					Owner = ownerIdentity
				};
				_authorizationService.RegisterObject(result, sessionUserIdentity.ID);
			}
			return result;
		}

		internal IAuthorizationObject UpdateRoleWithAuthorization(IAuthorizationRoleDefinition role, IIdentityReference ownerIdentity, IIdentityReference sessionUserIdentity, bool registerIfNotExists)
		{
			IAuthorizationObject result = _authorizationService.GetObject(role.Guid);
			// registerIfNotExists decides whether a missing object is registered or reported with
			// EntityNotFoundException.
			if (result == null)
			{
				if (!registerIfNotExists)
					throw new EntityNotFoundException(role.Name, EntityType.Object);
				if (ownerIdentity == null)
					ownerIdentity = GetSecurityAdministratorsRoleIdentityReference();
				result = RegisterRoleWithAuthorization(role, ownerIdentity, sessionUserIdentity);
			}
			bool udate = false;
			// The name is compared case-sensitively and the owner by ID, and UpdateObject is
			// called only when one of them changed.
			if (!result.Name.Equals(role.Name))
			{
				result.Name = role.Name;
				udate = true;
			}
			if (ownerIdentity != null && result.Owner.ID != ownerIdentity.ID)
			{
				// A new IdentityReference is built from the owner's ID, FQN and type instead of
				// storing the reference that was passed in.
				result.Owner = new IdentityReference(ownerIdentity.ID, ownerIdentity.FullyQualifiedName, ownerIdentity.Type);
				udate = true;
			}
			if (udate)
				_authorizationService.UpdateObject(result, sessionUserIdentity.ID);
			return result;
		}

		internal void DeregisterRoleFromAuthorization(IAuthorizationRoleDefinition role, IIdentityReference sessionUserIdentity, bool throwIfNotExists)
		{
			IAuthorizationObject result = _authorizationService.GetObject(role.Guid);
			// With throwIfNotExists false, a missing object is skipped, and deregistration happens
			// only if the object was found.
			if (result == null & throwIfNotExists)
				throw new EntityNotFoundException(role.Name, EntityType.Object);
			if (result != null)
				_authorizationService.DeregisterObject(role.Guid, sessionUserIdentity.ID);
		}

		internal bool IsAuthorized(IAuthorizationRoleDefinition role, long rights, IIdentityReference sessionUserIdentity)
		{
			if (role == null)
				throw new ArgumentNullException("role");
			if (sessionUserIdentity == null)
				throw new ArgumentNullException("sessionUserIdentity");

			// The rights mask is checked against the object whose Guid equals the role's. On
			// failure, the exception names the user, the rights, the role's display name and the
			// Role container.
			if (!_authorizationService.IsAuthorizedForObject(sessionUserIdentity.ID, role.Guid, rights))
				throw new UnauthorizedActionException(sessionUserIdentity.ID, sessionUserIdentity.FullyQualifiedName.FQN, (GeneralRights)rights, role.DisplayName, RoleManager.RoleContainerName);

			// This line is reached only when the user is authorized, so callers get either true or
			// an exception.
			return true;
		}
	}
}
