using System;
using System.Collections.Generic;
using SourceCode.Authorization.Filters;

namespace SourceCode.Authorization.Interfaces
{
	/// <summary>
	/// Accesses and manages the information stored in a backend authorization management system. 
	/// Most API calls to the backend authorization management system are intercepted by this class and
	/// redirected to the authorization plugin specified in the authentication
	/// configuration files.
	/// </summary>
	public interface IAuthorizationService
	{
		/// <summary>
		/// A deny mask is kept separately from grants; the Ace type exposes Denied and Granted as
		/// independent masks.
		/// </summary>
		void DenyClassRights(int identityId, Guid classId, long rights, int sessionUserId);

		void DenyObjectRights(int identityId, Guid objectId, long rights, int sessionUserId);

		void DeregisterAction(Guid actionId, int sessionUserId);

		void DeregisterClass(Guid classId, int sessionUserId);

		void DeregisterObject(Guid objectId, int sessionUserId);

		IAuthorizationAction GetAction(Guid actionId);
		IAuthorizationAction GetAction(string actionName, Guid classId);

		IEnumerable<IAuthorizationAction> GetActions();

		IEnumerable<IAuthorizationAction> GetActions(Guid classId);

		/// <summary>
		/// The overloads that take Criteria also take sessionUserId, so results can depend on what
		/// the calling session is allowed to see.
		/// </summary>
		IEnumerable<IAuthorizationAction> GetActions(Criteria criteria, int sessionUserId);

		IAuthorizationClass GetClass(Guid classId);
		IAuthorizationClass GetClass(string className);

		IAuthorizationAce GetClassAce(int identityId, Guid classId);

		IEnumerable<IAuthorizationAce> GetClassAcl(Guid classId);

		IEnumerable<IAuthorizationClass> GetClasses();
		IEnumerable<IAuthorizationClass> GetClasses(Criteria criteria, int sessionUserId);

		IIdentityReference GetIdentity(int identityId);
		/// <summary>
		/// This overload matches a single IdentityType, while the next one can search several kinds
		/// at once through option flags.
		/// </summary>
		IIdentityReference GetIdentity(string name, Hosting.Server.Interfaces.IdentityType type);
		IIdentityReference GetIdentity(string name, AuthorizationIdentitySearchOptions identitySearchOptions);

		/// <summary>
		/// Returns the rights mask for the identity on the class, in GeneralRights bit layout.
		/// </summary>
		long GetClassRights(int identityId, Guid classId);

		IAuthorizationObject GetObject(Guid objectId);
		IAuthorizationObject GetObject(string name, Guid classId);
		/// <summary>
		/// isClassObject picks between the object that stands for the class and an ordinary object
		/// of that class.
		/// </summary>
		IAuthorizationObject GetObject(string name, Guid classId, bool isClassObject);

		IAuthorizationAce GetObjectAce(int identityId, Guid objectId);

		IEnumerable<IAuthorizationAce> GetObjectAcl(Guid objectId);

		/// <summary>
		/// When explicitlySetOnly is true, only entries set directly are wanted rather than
		/// inherited ones. The results include entries for the identity's containers as well as the
		/// identity itself.
		/// </summary>
		IEnumerable<IAuthorizationAce> GetEntityAclForIdentityAndContainers(Guid objectId, int identityId, bool explicitlySetOnly);

		long GetObjectRights(int identityId, Guid objectId);

		/// <summary>
		/// Null classId or parentObjectId leaves that filter unset. The result maps each object id
		/// to its rights mask.
		/// </summary>
		Dictionary<Guid, long> GetObjectsRights(int identityId, Guid? classId, Guid? parentObjectId, IEnumerable<Guid> objectIds);

		IEnumerable<IAuthorizationObjectInfo> GetObjectsRights(
			int identityId,
			IEnumerable<IAuthorizationObjectInfo> objectNameClassIdCollection);

		/// <summary>
		/// includeClassObjects also takes in objects that represent classes; the two-argument
		/// overload does not say how it handles them.
		/// </summary>
		IEnumerable<IAuthorizationObjectInfo> GetObjectsRights(
			int identityId,
			IEnumerable<IAuthorizationObjectInfo> objectNameClassIdCollection,
			bool includeClassObjects);

		IEnumerable<IAuthorizationObject> GetObjects();

		IEnumerable<IAuthorizationObject> GetObjects(IAuthorizationObject parentObject);

		IEnumerable<IAuthorizationObject> GetObjects(IAuthorizationClass authClass);

		IEnumerable<IAuthorizationObject> GetObjects(IAuthorizationObject parentObject, IAuthorizationClass authClass);

		IEnumerable<IAuthorizationObject> GetObjects(Criteria criteria, int sessionUserId);

		IEnumerable<IAuthorizationAuditEntry> GetAuditLog(Criteria criteria, int sessionUserId);

		void GrantClassRights(int identityId, Guid classId, long rights, int sessionUserId);

		void GrantObjectRights(int identityId, Guid objectId, long rights, int sessionUserId);

		/// <summary>
		/// rights is a mask of GeneralRights bits to test against the identity's effective rights
		/// on the class.
		/// </summary>
		bool IsAuthorizedForClass(int identityId, Guid classId, long rights);

		bool IsAuthorizedForObject(int identityId, Guid objectId, long rights);

		/// <summary>
		/// Registers the specified action with the current authorization management plugin.
		/// </summary>
		/// <param name="actionInstance">The <see cref="SourceCode.SmartObjects.Authorization.Action"/> instance.</param>
		/// <param name="sessionUserId">The session ID of the currently authenticated user.
		/// This value typically will be the same as <see cref="HostClientAPI.Authorization.GetUserSessionInfo"/>.
		/// Meaning the current user.  If the current user is impersonating another user, as in the middleware
		/// framework, <see cref="RuntimeServices.AuthenticateForScope"/> will return a session id of the
		/// impersonated user.
		/// </param>
		/// <returns>A <see cref="T:System.Guid"/> value whose value represents the registered action's ActionID</returns>
		Guid RegisterAction(IAuthorizationAction actionInstance, int sessionUserId);

		/// <summary>
		/// Returns the action id that was registered.
		/// </summary>
		Guid RegisterAction(
			string name, Guid actionId, Guid classId, long mask,
			int sessionUserId);

		Guid RegisterClass(IAuthorizationClass classInstance, int sessionUserId);

		Guid RegisterClass(
			string name, Guid classId, Guid parentClassId, bool inherit,
			bool propagate, int ownerId, int sessionUserId);

		Guid RegisterObject(IAuthorizationObject objectInstance, int sessionUserId);

		/// <summary>
		/// Registers the specified object instance with the current authorization management plugin.
		/// </summary>
		/// <param name="name">The name of the object instance that will uniquely identify it to an end user.</param>
		/// <param name="displayName">The name that is displayed to the user if it's significantly different from the name identifier.</param>
		/// <param name="objectId">Unique Identifier for the object instance being registered.</param>
		/// <param name="classId">Unique Identifier for the class of the object instance being registered.</param>
		/// <param name="parentObjectId">Unique Identifier for the parent of the object instance being registered. May be empty GUID.</param>
		/// <param name="inherit">Whether to inherit rights from the class and potentially parent object ace entries.</param>
		/// <param name="propagate">Whether to propagate ace entries from the object to it's children.</param>
		/// <param name="ownerId">Identity Identifier for the owner of the object instance.</param>
		/// <param name="sessionUserId">The session ID of the currently authenticated user.
		/// This value typically will be the same as <see cref="HostClientAPI.Authorization.GetUserSessionInfo"/>.
		/// Meaning the current user.  If the current user is impersonating another user, as in the middleware
		/// framework, <see cref="RuntimeServices.AuthenticateForScope"/> will return a session id of the
		/// impersonated user.
		/// </param>
		/// <returns>A <see cref="T:System.Guid"/> value whose value represents the ObjectId of the registered object</returns>
		Guid RegisterObject(
			string name, string displayName, Guid objectId, Guid classId,
			Guid parentObjectId, bool inherit, bool propagate,
			int ownerId, int sessionUserId);

		/// <summary>
		/// Registers the specified object instance with the current authorization management plugin.
		/// </summary>
		/// <param name="name">The name of the object instance that will uniquely identify it to an end user.</param>
		/// <param name="objectId">Unique Identifier for the object instance being registered.</param>
		/// <param name="classId">Unique Identifier for the class of the object instance being registered.</param>
		/// <param name="parentObjectId">Unique Identifier for the parent of the object instance being registered. May be empty GUID.</param>
		/// <param name="inherit">Whether to inherit rights from the class and potentially parent object ace entries.</param>
		/// <param name="propagate">Whether to propagate ace entries from the object to it's children.</param>
		/// <param name="ownerId">Identity Identifier for the owner of the object instance.</param>
		/// <param name="sessionUserId">The session ID of the currently authenticated user.
		/// This value typically will be the same as <see cref="HostClientAPI.Authorization.GetUserSessionInfo"/>.
		/// Meaning the current user.  If the current user is impersonating another user, as in the middleware
		/// framework, <see cref="RuntimeServices.AuthenticateForScope"/> will return a session id of the
		/// impersonated user.
		/// </param>
		/// <returns>A <see cref="T:System.Guid"/> value whose value represents the ObjectId of the registered object</returns>
		Guid RegisterObject(
			string name, Guid objectId, Guid classId,
			Guid parentObjectId, bool inherit, bool propagate,
			int ownerId, int sessionUserId);

		/// <summary>
		/// This overload takes no identityId, so it applies to the entity's rights for every
		/// identity rather than one.
		/// </summary>
		void RevokeClassRights(Guid classId, long rights, int sessionUserId);

		/// <summary>
		/// Unlike Deny and Grant, revoke removes earlier grants or denies instead of adding a new
		/// entry.
		/// </summary>
		void RevokeClassRights(int identityId, Guid classId, long rights, int sessionUserId);

		void RevokeObjectRights(Guid objectId, long rights, int sessionUserId);

		void RevokeObjectRights(int identityId, Guid objectId, long rights, int sessionUserId);

		void UpdateAction(IAuthorizationAction actionInstance, int sessionUserId);

		void UpdateClass(IAuthorizationClass classInstance, int sessionUserId);

		void UpdateObject(IAuthorizationObject objectInstance, int sessionUserId);

		void BreakClassInheritance(Guid classId, int sessionUserId);

		void BreakObjectInheritance(Guid objectId, int sessionUserId);

		/// <summary>
		/// option chooses what happens to inherited entries when the link is broken; Copy is the
		/// only non-None flag.
		/// </summary>
		void BreakObjectInheritance(
			Guid objectId, InheritanceRightOption option,
			int sessionUserId);

		void RestoreClassInheritance(Guid classId, int sessionUserId);

		void RestoreObjectInheritance(Guid objectId, int sessionUserId);

		void RestoreObjectInheritance(
			Guid objectId, InheritanceRightOption option,
			int sessionUserId);

		/// <summary>
		/// userFQN names the user asking; the same signature appears on IRoleManager.
		/// </summary>
		IAuthorizationRoleDefinition GetRole(string roleName, string userFQN);
		IEnumerable<IAuthorizationRoleDefinition> GetRoles();
	}
}
