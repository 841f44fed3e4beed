/*
 * Declares the contract a user and role management server offers its host. It covers setup and
 * teardown, session and RSA key registration, lookup of users and groups under named security
 * labels, role create, read, update and delete, and resolving roles into queues or identities.
 * Most lookups return their results as strings.
 */
namespace SourceCode.Security.UserRoleManager.Runtime
{
using System;
using System.Collections.Generic;
using SourceCode.Hosting.Server.Interfaces;

public interface IUserRoleManagerServer
{
/// <summary>
/// The two parameters are different types from the hosting interfaces, despite their near-identical
/// names.
/// </summary>
void Init(IServiceMarshalling ServiceMarshalling, IServerMarshaling ServerMarshaling);
void Unload();
bool RequiresAuthenticaton();
void RegisterSession(string SessionCookie);
/// <summary>
/// The key pair arrives as serialized XML, with its key size passed separately.
/// </summary>
void RegisterRSAKeyPair(string XMLKeyPair, int KeySize);
System.String FindUsers(System.String groupName, System.Collections.Generic.IDictionary<System.String, System.Object> properties, System.String labelName);
/// <summary>
/// Same lookup as the three-argument overload, plus an extra data string; FindGroups, GetUser and
/// GetGroup follow the same pattern.
/// </summary>
System.String FindUsers(System.String groupName, System.Collections.Generic.IDictionary<System.String, System.Object> properties, System.String labelName, System.String extraData);
System.String FindGroups(System.String userName, System.Collections.Generic.IDictionary<System.String, System.Object> properties, System.String labelName);
System.String FindGroups(System.String userName, System.Collections.Generic.IDictionary<System.String, System.Object> properties, System.String labelName, System.String extraData);
System.String GetUser(System.String fqn);
System.String GetUser(System.String fqn, System.String extraData);
System.String GetGroup(System.String fqn);
System.String GetGroup(System.String fqn, System.String extraData);
System.String[] GetLabels();
System.String GetLabelProvider(System.String securityLabel);
System.String GetDefaultLabelName();
System.Collections.Generic.Dictionary<System.String, System.String> QueryUserProperties(System.String labelName);
System.Collections.Generic.Dictionary<System.String, System.String> QueryGroupProperties(System.String labelName);
System.String FormatItemName(System.String name, System.String labelName);
System.Collections.Generic.List<byte[]> GetUserCertificates(System.String name);
System.String[] GetRoleNameList();
/// <summary>
/// Unlike the string-returning GetRole, this overload returns a Management.Role object. It supports
/// filtering through a where clause with a named-parameter dictionary, ordering, and paging by
/// StartPage and maxRows.
/// </summary>
SourceCode.Security.UserRoleManager.Management.Role GetRole(System.String roleName, System.String whereClause, System.String orderByClause, System.String paramList, System.String paranNames, System.Collections.Generic.Dictionary<System.String, System.Object> WhereParamters, System.Int32 StartPage, System.Int32 maxRows);
void CreateRole(System.String roleName, System.String roleData);
void CreateRole(System.Guid roleGuid, System.String roleName, System.String roleData);
void UpdateRole(System.Guid roleGuid, System.String roleName, System.String roleData);
void DeleteRole(System.Guid roleGuid, System.String roleName);
System.String ResolveQueue(System.String roleName);
System.Collections.ArrayList ResolveQueue(System.String labelName, System.String data);
bool ResolveIdentity(FQName fqn, IdentityType type, IdentitySection section);
System.String GetRole(System.String roleName);
System.String GetRoles(System.String searchableName);
System.String GetRoles(System.String[] roleNames);
void CreateRoles(System.String roleData);
void UpdateRoles(System.String roleData);
/// <summary>
/// Each entry pairs a role Guid with a role name, matching the two arguments of DeleteRole.
/// </summary>
void DeleteRoles(System.Collections.Generic.Dictionary<System.Guid, System.String> roleInfo);
System.String[] ResolveQueueEx(System.String roleName);
/// <summary>
/// The queue-resolving overloads differ in return shape (string, ArrayList, string array, List) and
/// in whether they accept a useCache flag.
/// </summary>
System.Collections.Generic.List<System.String> ResolveQueueEx(System.String roleName, System.Boolean useCache);
System.String ResolveQueue(System.String roleName, System.Boolean useCache);
}
}
