/*
 * Declares the data operations the authorization service is built on: rights on classes and
 * objects, registering and deregistering actions, classes and objects, reading ACLs and audit
 * entries, and role definitions. Rights are passed and returned as long bitmasks, which callers
 * build from GeneralRights flags. Operations that change or query on someone's behalf take the
 * acting user's ID as sessionUserId. The role operations identify that user by an FQN string
 * instead.
 */
using System;
using System.Collections.Generic;
using SourceCode.Authorization.Filters;
using SourceCode.Authorization.Interfaces;

namespace SourceCode.Authorization.Service
{
	public interface IK2DataService
	{
		/// <summary>
		/// Deny, Grant and Revoke each exist for classes and for objects, and each takes the target
		/// identity, the entity's Guid and the rights mask.
		/// </summary>
		void DenyClassRights(int identityId, Guid classId, long rights, int sessionUserId);
		void DenyObjectRights(int identityId, Guid objectId, long rights, int sessionUserId);
		void GrantClassRights(int identityId, Guid classId, long rights, int sessionUserId);
		void GrantObjectRights(int identityId, Guid objectId, long rights, int sessionUserId);
		void RevokeClassRights(Guid classId, long rights, int sessionUserId);
		void RevokeClassRights(int identityId, Guid classId, long rights, int sessionUserId);
		void RevokeObjectRights(Guid objectId, long rights, int sessionUserId);
		void RevokeObjectRights(int identityId, Guid objectId, long rights, int sessionUserId);
		void DeregisterAction(Guid actionId, int sessionUserId);
		void DeregisterClass(Guid classId, int sessionUserId);
		void DeregisterObject(Guid objectId, int sessionUserId);
		IAuthorizationAction GetAction(Guid actionId);
		IAuthorizationAction GetAction(string actionName, Guid classId);
		IEnumerable<IAuthorizationAction> GetActions();
		IEnumerable<IAuthorizationAction> GetActions(Guid classId);
		IEnumerable<IAuthorizationAction> GetActions(Criteria criteria, int sessionUserId);
		IAuthorizationClass GetClass(Guid classId);
		IAuthorizationClass GetClass(string className);
		IAuthorizationAce GetClassAce(int identityId, Guid classId);
		IEnumerable<IAuthorizationAce> GetClassAcl(Guid classId);
		IEnumerable<IAuthorizationClass> GetClasses();
		IEnumerable<IAuthorizationClass> GetClasses(Criteria criteria, int sessionUserId);
		/// <summary>
		/// GetClassRights and GetObjectRights return a mask, and RoleManager tests individual
		/// GeneralRights bits in the object result to decide which rights it still needs to grant.
		/// </summary>
		long GetClassRights(int identityId, Guid classId);
		IEnumerable<IAuthorizationAuditEntry> GetAuditLog(Criteria criteria, int sessionUserId);
		IAuthorizationObject GetObject(Guid objectId);
		IAuthorizationObject GetObject(string name, Guid classId, bool isClassObject);
		IAuthorizationAce GetObjectAce(int identityId, Guid objectId);
		IEnumerable<IAuthorizationAce> GetObjectAcl(Guid objectId);
		IEnumerable<IAuthorizationAce> GetEntityAclForIdentityAndContainers(Guid objectId, int identityId, bool explicitlySetOnly);
		long GetObjectRights(int identityId, Guid objectId);
		/// <summary>
		/// Two batch overloads: this one returns masks keyed by object Guid and takes an optional
		/// class ID and parent object ID alongside the object IDs, while the next one works on name
		/// and class pairs.
		/// </summary>
		Dictionary<Guid, long> GetObjectsRights(int identityId, Guid? classId, Guid? parentObjectId, IEnumerable<Guid> objectIds);
		IEnumerable<IAuthorizationObjectInfo> GetObjectsRights(int identityId, IEnumerable<IAuthorizationObjectInfo> objectNameClassIdCollection, bool includeClassObjects);
		IEnumerable<IAuthorizationObject> GetObjects(IAuthorizationObject parentObject, IAuthorizationClass authClass);
		IEnumerable<IAuthorizationObject> GetObjects(Criteria criteria, int sessionUserId);
		bool IsAuthorizedForClass(int identityId, Guid classId, long rights);
		bool IsAuthorizedForObject(int identityId, Guid objectId, long rights);
		Guid RegisterAction(string name, Guid actionId, Guid classId, long mask, int sessionUserId);
		Guid RegisterClass(string name, Guid classId, Guid parentClassId, bool inherit, bool propagate, int ownerId, int sessionUserId);
		/// <summary>
		/// ownerId is passed separately from the acting sessionUserId, so the owner of a registered
		/// object need not be the user who registers it.
		/// </summary>
		Guid RegisterObject(string name, string displayName, Guid objectId, Guid classId, Guid parentObjectId, bool inherit, bool propagate, int ownerId, int sessionUserId);
		void UpdateAction(IAuthorizationAction actionInstance, int sessionUserId);
		void UpdateClass(IAuthorizationClass classInstance, int sessionUserId);
		void UpdateObject(IAuthorizationObject objectInstance, int sessionUserId);
		void BreakObjectInheritance(Guid objectId, bool clearInheritedAces, int sessionUserId);
		void RestoreObjectInheritance(Guid objectId, bool clearInheritedAces, int sessionUserId);
		/// <summary>
		/// CreateRole takes userFQN before members, the reverse of RoleManager.CreateRole, which
		/// swaps the two arguments when it forwards the call.
		/// </summary>
		IAuthorizationRoleDefinition CreateRole(string roleName, string displayName, string description, Guid guid, string userFQN, IEnumerable<IIdentityReference> members);
		void DeleteRole(string roleName, string userFQN);
		IAuthorizationRoleDefinition GetRole(string roleName, string userFQN);
		IEnumerable<IAuthorizationRoleDefinition> GetRoles();
		void UpdateRole(IAuthorizationRoleDefinition role, string userFQN);
	}
}
