using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.K2Management.Attributes;
using SourceCode.SmartObjects.Services.SmartBox.Management;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using SecBoxPolicyAccess = SourceCode.SmartObjects.Services.SmartBox.Management.PolicyAccess;
using SecBoxRowAccess = SourceCode.SmartObjects.Services.SmartBox.Management.RowAccess;
using SecBoxSecuredByItem = SourceCode.SmartObjects.Services.SmartBox.Management.SecuredByItem;

namespace SourceCode.SmartObjects.Services.K2Management.SmartObjects.Security
{
    /// <summary>
    /// Management endpoints for row-level data access policies. Each method authorizes the caller,
    /// opens a connection for that one call only, and converts server objects into this service's
    /// data types before the connection is disposed.
    /// </summary>
    public class ManagementService : K2ManagementServer<SmartBoxManager>
    {
        public readonly Guid RowSecurityClassId = new Guid("F9F97B37-A3BE-49CC-AE3E-90801610E432");

        public ManagementService(BrokerBase brokerBase) : base(brokerBase) { }

        #region Policy

        /// <summary>
        /// Checks if the security provider supports Data Access Security
        /// </summary>
        /// <returns>boolean</returns>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        public bool DoesSystemSupportDataAccessSecurity()
        {
            // Even this read-only check is limited to security administrators.
            IsAuthorized();
            using (var connection = GetK2Connection())
            {
                return connection.Server.IsRowSecuritySupported();
            }
        }

        /// <summary>
        /// Creates a row/item security policy.
        /// </summary>
        /// <param name="Policy"> SourceCode.SmartObjects.Services.K2Management.SmartObjects.Security.Policy : The policy to create and the associated parameters.</param>
        /// <returns>Guid of the created object security policy</returns>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        public Guid CreateDataAccessPolicy(Policy Policy)
        {
            IsAuthorized();
            using (var connection = GetK2Connection())
            {
                // The incoming Policy is converted to the server's policy type. The Guid of the
                // new policy comes from the server.
                return connection.Server.CreatePolicy(SourceCode.SmartObjects.Services.K2Management.SmartObjects.Security.Policy.Convert(Policy));
            }
        }

        /// <summary>
        /// Gets the row/item security policy object by the SmartObject Guid.
        /// </summary>
        /// <param name="SmartObjectGuid">The system guid for the SmartObject.</param>
        /// <returns>The security policy.</returns>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        public Policy GetDataAccessPolicy(Guid SmartObjectGuid)
        {
            IsAuthorized();
            using (var connection = GetK2Connection())
            {
                // The server result is converted through the same Policy.Convert helper used when
                // creating a policy.
                return SourceCode.SmartObjects.Services.K2Management.SmartObjects.Security.Policy.Convert(connection.Server.GetPolicyForSmartObject(SmartObjectGuid));
            }
        }

        /// <summary>
        /// Deletes the row/item security policy by the given guid.
        /// </summary>
        /// <param name="PolicyGuid">Guid of the security policy to be deleted.</param>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        public void DeleteDataAccessPolicy(Guid PolicyGuid)
        {
            IsAuthorized();
            using (var connection = GetK2Connection())
            {
                connection.Server.DeletePolicy(PolicyGuid);
            }
        }

        /// <summary>
        /// Allows a security policy to be enabled/disabled without deleting it.  This will allow you to restore it without having to add all the users and displayable fields again.
        /// </summary>
        /// <param name="PolicyGuid">Guid of the security policy to be enabled/disabled</param>
        /// <param name="Enabled">The new status of the security policy</param>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        public void SetPolicyStatus(Guid PolicyGuid, bool Enabled)
        {
            IsAuthorized();
            using (var connection = GetK2Connection())
            {
                // This only toggles the enabled status. Access entries and display fields stay in
                // place, so a policy can be turned back on without rebuilding it.
                connection.Server.SetPolicyStatus(PolicyGuid, Enabled);
            }
        }

        /// <summary>
        /// Allows a security policy to be enforced on the row/item level based on whether it is secured or not.
        /// Security policies do not have to be secured in order to use them for Extended Objects.
        /// </summary>
        /// <param name="PolicyGuid">Guid of the security policy to be secured/unsecured.</param>
        /// <param name="IsSmartObjectSecured">Value to set for whether the security policy will be enforced or not.</param>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        public void SetSmartObjectSecured(Guid PolicyGuid, bool IsSmartObjectSecured)
        {
            IsAuthorized();
            using (var connection = GetK2Connection())
            {
                // Securing a policy is separate from enabling it. A policy does not need to be
                // secured to be used for extended objects.
                connection.Server.SetSmartObjectSecured(PolicyGuid, IsSmartObjectSecured);
            }
        }

        #endregion

        #region Access List

        /// <summary>
        /// Gets all accesses for users or groups in a given security policy.  If a user is within a group that is given access (without having
        ///user access themselves) the group name will be returned.
        /// </summary>
        /// <param name="PolicyGuid">Guid of the security policy to get TABLE_QUAL_USER_GROUPS for</param>
        /// <returns>The available policy Accesses for the selected policy</returns>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        public PolicyAccess[] GetPolicyAccesses(Guid PolicyGuid)
        {
            IsAuthorized();
            // The server results are copied into a list inside the using block, so every item is
            // converted while the connection is still open.
            List<PolicyAccess> access = new List<PolicyAccess>();
            using (var connection = GetK2Connection())
            {
                var data = connection.Server.GetPolicyAccesses(PolicyGuid);
                foreach (SourceCode.SmartObjects.Services.SmartBox.Management.PolicyAccess item in data)
                {
                    access.Add(PolicyAccess.Convert(item));
                }
            }

            // Returns an empty array, never null, when the policy has no accesses.
            return access.ToArray();
        }

        /// <summary>
        /// Adds user or group as users with item access to a given security policy.  Data is position dependent - position 1 groups are added
        /// first, followed by position 2 groups, etc.
        /// </summary>
        /// <param name="PolicyGuid">Guid of the security policy to get TABLE_QUAL_USER_GROUPS for</param>
        /// <param name="UserInfoJson">Array of PolicyAccess data objects from K2Management.SmartObjects.Security.Policy.GetPolicyAccesses  JSON string is expected!</param>
        /// <returns>The Guid of the security policy, representing success.</returns>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        public Guid CreatePolicyAccess(Guid PolicyGuid, string UserInfoJson)
        {
            IsAuthorized();
            using (var connection = GetK2Connection())
            {
                SecBoxPolicyAccess[] PolicyAccessArray = null;
                try
                {
                    // The JSON must be an array of PolicyAccess objects. Any parse failure is
                    // rethrown with the format message, and the parser error is kept as the inner
                    // exception.
                    PolicyAccessArray = JsonConvert.DeserializeObject<SecBoxPolicyAccess[]>(UserInfoJson);
                }
                catch (Exception ex)
                {
                    throw new Exception(Properties.Resources.UserInfoIncorrectFormat, ex);
                }
                // An empty array "[]" skips the server call. The policy Guid is still returned as
                // if the call succeeded.
                if (PolicyAccessArray.Length > 0)
                {
                    connection.Server.AddPolicyAccess(PolicyGuid, PolicyAccessArray);
                }
            }
            // The caller gets back the input Guid, not a value from the server.
            return PolicyGuid;
        }

        /// <summary>
        /// Removes a user or group policy access from a security policy.
        /// </summary>
        /// <param name="PolicyGuid">Guid of the security policy to remove user TABLE_QUAL_USER_GROUPS for</param>
        /// <param name="Fqn">Fully qualified name of the user or group whose access is removed</param>
        /// <param name="IdentityType">The identity type of the user or group</param>
        /// <returns>The Guid of the security policy, representing success.</returns>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        public Guid DeletePolicyAccess(Guid PolicyGuid, string Fqn, IdentityType IdentityType)
        {
            IsAuthorized();
            // This path uses the base API server instead of GetK2Connection. Disposing
            // manager.Connection releases it once the removal is done.
            var manager = GetBaseAPIServer();
            using (manager.Connection)
            {
                manager.RemovePolicyAccess(PolicyGuid, Fqn, IdentityType);
            }

            return PolicyGuid;
        }
        #endregion

        #region Secured By Object
        /// <summary>
        /// Returns all Secured By Objects related to this smart objectGuid, including the parent and parents of parents
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        public SecuredByObject[] GetSecuredByParents(Guid SmartObjectGuid)
        {
            IsAuthorized();
            using (var connection = GetK2Connection())
            {
                // ToArray must run inside the using block. Select is lazy, so if the sequence were
                // returned unevaluated, conversion would happen after the connection is disposed.
                return connection.Server.GetSecuredByParents(SmartObjectGuid).Select(s => SecuredByObject.Convert(s)).ToArray();
            }
        }

        /// <summary>
        /// Gets the Secured By Object for the given SmartObject.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        public SecuredByObject GetSecuredByObject(Guid SmartObjectGuid)
        {
            IsAuthorized();
            using (var connection = GetK2Connection())
            {
                return SecuredByObject.Convert(connection.Server.GetSecuredByObject(SmartObjectGuid));
            }
        }

        /// <summary>
        /// Gets a row/item level security model object (if it exists) that is related to the given security policy (all fields will be null if it doesn't exist).
        /// </summary>
        /// <param name="PolicyGuid">The security policy to retrieve the security model object for.</param>
        /// <returns>The SmartObject that secures the given Policy.</returns>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        public SecuredByObject GetSecuredByObjectForPolicy(Guid PolicyGuid)
        {
            IsAuthorized();
            using (var connection = GetK2Connection())
            {
                // The conversion is applied to whatever the server returns, including an object
                // whose fields are all null when no securing object exists.
                return SecuredByObject.Convert(connection.Server.GetSecuredByObjectForPolicy(PolicyGuid));
            }
        }

        /// <summary>
        /// Gets properties available for display
        /// </summary>
        /// <returns>Displayable Properties available for use</returns>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        public SecuredByObjectDisplayProperty[] GetDisplayProperties(Guid SecuredBySmartObjectGuid)
        {
            IsAuthorized();
            using (var connection = GetK2Connection())
            {
                return connection.Server.GetDisplayProperties(SecuredBySmartObjectGuid).Select(s => SecuredByObjectDisplayProperty.Convert(s)).ToArray();
            }
        }

        /// <summary>
        /// Sets the SmartObjectGuid that will be used to secure the specified policy.
        /// </summary>
        /// <param name="SecuredByObject">SecuredByObject with the properties for the SecuredBy</param>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        public void SetSecuredByObject(SecuredByObject SecuredByObject)
        {
            IsAuthorized();
            using (var connection = GetK2Connection())
            {
                connection.Server.SetSecuredByObject(SourceCode.SmartObjects.Services.K2Management.SmartObjects.Security.SecuredByObject.Convert(SecuredByObject));
            }
        }

        /// <summary>
        /// Removes the security model object (SmartObjectGuid) that was used to secure the specified policy.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        public void SetSecuredByToNone(Guid PolicyGuid)
        {
            IsAuthorized();
            using (var connection = GetK2Connection())
            {
                // This clears the securing object for the policy. The policy itself is not
                // deleted.
                connection.Server.SetSecuredByToNone(PolicyGuid);
            }
        }

        /// <summary>
        /// Set Field levels that need to be displayed to Users with item access.  1-2 fields max
        /// </summary>
        /// <param name="PolicyGuid">The Guid of the security policy to set the display properties on</param>
        /// <param name="Prop1SysName">First Display Property to set.  Can be null if you want to set Only Prop2 to be visible</param>
        /// <param name="Prop2SysName">Second Display Property to set.  DEFAULT is empty</param>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        public void SetAclDisplayFields(Guid PolicyGuid, string Prop1SysName, string Prop2SysName = "")
        {
            IsAuthorized();
            using (var connection = GetK2Connection())
            {
                // Null names are turned into empty strings before the server call. This lets a
                // caller pass null for Prop1SysName and set only Prop2SysName.
                if (Prop1SysName == null)
                {
                    Prop1SysName = string.Empty;
                }
                if (Prop2SysName == null)
                {
                    Prop2SysName = string.Empty;
                }
                connection.Server.SetAclDisplayFields(PolicyGuid, Prop1SysName, Prop2SysName);
            }
        }
        #endregion

        #region Item Management

        /// <summary>
        /// Gets the secured by items in the system for the secured object based on the policyGuid
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        public SecuredByItem[] GetSecuredByItems(Guid PolicyGuid)
        {
            IsAuthorized();
            using (var connection = GetK2Connection())
            {
                return connection.Server.GetSecuredByItems(PolicyGuid).Select(s => SecuredByItem.Convert(s)).ToArray();
            }
        }

        /// <summary>
        /// Get the Item ACL for given schema and an index.
        /// </summary>
        /// <param name="PolicyGuid"> The Guid of the security policy to retrieve the item ACL for.</param>
        /// <param name="PrimaryKeyValueJson"> The primary key values for the smartobject. Pass value for each key on the SmartObject</param>
        /// <returns> Set of User and groups collectively called as RowAccess</returns>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        public RowAccess[] GetItemAccessList(Guid PolicyGuid, string PrimaryKeyValueJson)
        {
            IsAuthorized();
            using (var connection = GetK2Connection())
            {
                IEnumerable<PrimaryKeyValue> primaryKeyValue = null;
                try
                {
                    // The expected JSON is an array of PrimaryKeyValue objects, one per key of the
                    // SmartObject. Only SerializationException is rewrapped here; other exceptions
                    // from the parser pass through unchanged.
                    primaryKeyValue = JsonConvert.DeserializeObject<IEnumerable<PrimaryKeyValue>>(PrimaryKeyValueJson);
                }
                catch (SerializationException ex)
                {
                    throw new Exception(Properties.Resources.UserInfoIncorrectFormat, ex);
                }
                return connection.Server.GetItemAccessList(PolicyGuid, primaryKeyValue).Select(s => RowAccess.Convert(s)).ToArray();
            }
        }

        /// <summary>
        /// Adds RowAccess for Item Acl on item level ACL.
        /// </summary>
        /// <param name="PolicyGuid">Guid of the security policy which contains the schema and other security parameters </param>
        /// <param name="PrimaryKeyValuesJson">The primary keys of the row (PK1,PK2,...Pkn) as JSON string to fetch the ACL. Leave this as NULL for adding user and groups to the schema acl itself, not the individual acl</param>
        /// <param name="UserInfoJson">Collection of RowAccess as JSON, each with FQN and IdentityTypeAsString</param>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        public void AddRowAccess(Guid PolicyGuid, string PrimaryKeyValuesJson, string UserInfoJson)
        {
            IsAuthorized();
            using (var connection = GetK2Connection())
            {
                List<SecBoxRowAccess> users = new List<SecBoxRowAccess>();
                try
                {
                    // Each array element is read only through its "FQN" and "IdentityTypeAsString"
                    // properties. Other properties are ignored. Example:
                    // [{"FQN":"CALRELIO:DOMAIN\\someone","IdentityTypeAsString":"User"}] gives one
                    // entry, with Identifier set from FQN and GroupType set to "User".
                    var children = JArray.Parse(UserInfoJson).Children();

                    foreach (JToken child in children)
                    {
                        users.Add(new SecBoxRowAccess() { Identifier = child["FQN"].ToString(), GroupType = child["IdentityTypeAsString"].ToString() });
                    }
                }
                catch (SerializationException ex)
                {
                    throw new Exception(Properties.Resources.UserInfoIncorrectFormat, ex);
                }

                // The user list is built before the keys are parsed, so a bad user payload is
                // reported first. The deserialized keys, including a null result, are passed on to
                // the server as they are.
                PrimaryKeyValue[] PrimaryKeyValue = null;
                try
                {
                    PrimaryKeyValue = PrimaryKeyValuesJson == null ? null : JsonConvert.DeserializeObject<PrimaryKeyValue[]>(PrimaryKeyValuesJson);
                }
                catch (Exception ex)
                {
                    throw new Exception(Properties.Resources.UserInfoIncorrectFormat, ex);
                }
                connection.Server.AddRowAccess(PolicyGuid, PrimaryKeyValue, users);
            }
        }

        /// <summary>
        /// Deletes RowAccess for Item Acl on item level ACL or all acl associated with schema.
        /// </summary>
        /// <param name="PolicyGuid">Guid of the security policy which contains the schema and other security parameters </param>
        /// <param name="PrimaryKeyValuesJson">The primary keys of the row (PK1,PK2,...Pkn) as JSON string to fetch the ACL. Pass it a null if you want to delete all the row leve acl associated with the schema</param>
        /// <param name="UserInfoJson">Collection of RowAccess as JSON</param>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        public void DeleteRowAccess(Guid PolicyGuid, string UserInfoJson, string PrimaryKeyValuesJson = null)
        {
            IsAuthorized();
            using (var connection = GetK2Connection())
            {
                SecBoxRowAccess[] users = null;
                PrimaryKeyValue[] PrimaryKeyValue = null;
                try
                {
                    // The users are parsed before the branch, because both the delete-all path and
                    // the per-item path need them.
                    users = JsonConvert.DeserializeObject<SecBoxRowAccess[]>(UserInfoJson);
                }
                catch (Exception ex)
                {
                    throw new Exception(Properties.Resources.UserInfoIncorrectFormat, ex);
                }
                // A null, empty or whitespace key payload means "all rows". In that case all row
                // access for these users under the policy is removed, and no key JSON is parsed.
                if (string.IsNullOrWhiteSpace(PrimaryKeyValuesJson))
                {
                    connection.Server.DeleteAllRowAccessForUsers(PolicyGuid, users);
                }
                else
                {
                    try
                    {
                        PrimaryKeyValue = JsonConvert.DeserializeObject<PrimaryKeyValue[]>(PrimaryKeyValuesJson);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(Properties.Resources.UserInfoIncorrectFormat, ex);
                    }
                    // An empty user array ends the call without contacting the server. This check
                    // applies only when specific keys were given.
                    if (users.Length < 1)
                        return;

                    connection.Server.DeleteRowAccess(PolicyGuid, PrimaryKeyValue, users);
                }
            }
        }

        /// <summary>
        /// Gets the list of users having overall schema level access  [It is like ACL at Table level]
        /// </summary>
        /// <param name="PolicyGuid">Guid of the security policy which contains the security schema definition</param>
        /// <param name="UserInfoJson">Collection of RowAccess as JSON, each with FQN and IdentityTypeAsString</param>
        /// <returns> List of RowAccess </returns>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        public RowAccess[] GetPolicyRowAccessList(Guid PolicyGuid, string UserInfoJson = null)
        {
            IsAuthorized();

            List<SecBoxRowAccess> usersToAddFromPolicy = new List<SecBoxRowAccess>();

            // The optional user list is parsed before any connection is opened, so a bad payload
            // fails without opening one. A blank payload returns only the server's list.
            if (!string.IsNullOrWhiteSpace(UserInfoJson))
            {
                try
                {
                    var children = JArray.Parse(UserInfoJson).Children();
                    foreach (JToken child in children)
                    {
                        usersToAddFromPolicy.Add(new SecBoxRowAccess() { Identifier = child["FQN"].ToString(), GroupType = child["IdentityTypeAsString"].ToString() });
                    }
                }
                catch (SerializationException ex)
                {
                    throw new Exception(Properties.Resources.UserInfoIncorrectFormat, ex);
                }
            }

            using (var connection = GetK2Connection())
            {
                // ToList, not ToArray, because extra identities from UserInfoJson are appended
                // below.
                var users = connection.Server.GetPolicyRowAccessList(PolicyGuid).Select(s => RowAccess.Convert(s)).ToList();

                foreach (var userToAdd in usersToAddFromPolicy)
                {
                    //get id and label for GroupType and Identifier
                    IdentityType groupType;
                    // An entry whose GroupType does not parse as an IdentityType is skipped
                    // without an error.
                    if (Enum.TryParse(userToAdd.GroupType, out groupType))
                    {
                        var userIdentity = IdentityService.GetIdentityFromName(new FQName(userToAdd.Identifier), groupType, null);
                        userToAdd.Id = userIdentity.ID.ToString();
                        userToAdd.DisplayName = userIdentity.DisplayName;
                        // GroupType is rewritten from the enum name to its numeric value, for
                        // example "User" becomes the number of IdentityType.User as text. This is
                        // the numeric form RemoveAllRowAccessForUser also uses.
                        userToAdd.GroupType = ((int)groupType).ToString();

                        // Entries are matched by resolved Id, so an identity already returned by
                        // the server is not added twice. Identities that do not resolve are left
                        // out.
                        if (!users.Any(p => p.Id == userToAdd.Id))
                        {
                            if (userIdentity.Resolved)
                            {
                                users.Add(RowAccess.Convert(userToAdd));
                            }
                        }
                    }
                }

                return users.ToArray();
            }
        }
        /// <summary>
        /// Gets secured by item for a schema for given userID
        /// </summary>
        /// <param name="PolicyGuid">Guid of the security policy which contains the security schema definition</param>
        /// <param name="UserId">ID of the user for which the ACL needs to be feteched</param>
        /// <returns>SecuredByItem</returns>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        public SecuredByItem[] GetItemsSecuredBy(Guid PolicyGuid, int UserId)
        {
            IsAuthorized();
            using (var connection = GetK2Connection())
            {
                return connection.Server.GetItemsSecuredBy(PolicyGuid, UserId).Select(s => SecuredByItem.Convert(s)).ToArray();
            }
        }

        #endregion

        #region Extended Object

        /// <summary>
        /// Returns a list of extended objects that can have their own security policy.
        /// </summary>
        /// <param name="PolicyGuid">Guid of the security policy  which contains the schema definition</param>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        public SecuredObject[] GetExtendableObjects(Guid PolicyGuid)
        {
            IsAuthorized();
            using (var connection = GetK2Connection())
            {
                return connection.Server.GetExtendableObjects(PolicyGuid, 10).Select(s => SecuredObject.Convert(s)).ToArray();
            }
        }

        /// <summary>
        /// Gets the smartobject guid of the object that defines the Security Policy for the database object represented by the given SmartObject Guid,
        /// if it doesn't exist, an empty GUID( {00000000-0000-0000-0000-000000000000}) will be returned.
        /// </summary>
        /// <param name="SmartObjectGuid">Smartobject guid of the smartobject for which the security needs to be checked</param>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        public Guid IsExtendedObject(Guid SmartObjectGuid)
        {
            IsAuthorized();
            using (var connection = GetK2Connection())
            {
                // Passes through the server's Guid. An empty Guid means no defining policy object
                // was found.
                return connection.Server.IsExtendedObject(SmartObjectGuid);
            }
        }

        /// <summary>
        /// Gets a list of extended objects that are extended from this policy
        /// </summary>
        /// <param name="PolicyGuid">Guid of the security policy </param>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        public SecuredObject[] GetExtendedObjects(Guid PolicyGuid)
        {
            IsAuthorized();
            using (var connection = GetK2Connection())
            {
                return connection.Server.GetExtendedObjects(PolicyGuid).Select(s => SecuredObject.Convert(s)).ToArray();
            }
        }

        /// <summary>
        /// Extends the row/item level security of the provided policy to the provided extended object.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        public SecuredObject[] AddExtendedObject(Guid PolicyGuid, SecuredObject SecuredObjectToAdd)
        {
            IsAuthorized();
            using (var connection = GetK2Connection())
            {
                // Returns the server's updated list of extended objects after the add, converted
                // inside the open connection.
                return connection.Server.AddExtendedObject(PolicyGuid, SourceCode.SmartObjects.Services.K2Management.SmartObjects.Security.SecuredObject.Convert(SecuredObjectToAdd)).Select(s => SecuredObject.Convert(s)).ToArray();
            }
        }

        /// <summary>
        /// Removes the item level security of the provided policy to provided extended object and returns the rest of the extended object.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        public SecuredObject[] DeleteExtendedObject(Guid PolicyGuid, SecuredObject SecuredObjectToDelete)
        {
            IsAuthorized();
            using (var connection = GetK2Connection())
            {
                // Returns the remaining extended objects after the removal.
                return connection.Server.DeleteExtendedObject(PolicyGuid, SourceCode.SmartObjects.Services.K2Management.SmartObjects.Security.SecuredObject.Convert(SecuredObjectToDelete)).
                    Select(s => SecuredObject.Convert(s)).ToArray();
            }
        }

        #endregion

        #region Roles

        /// <summary>
        /// This is the method used by Smartform to set the Row (item) Role of a user in the Item ACL
        /// </summary>
        /// <param name="PolicyGuid">PolicyGuid of the security policy which contains the security schema definition</param>
        /// <param name="UserIdToAddAccessTo">The user to be assigned the role</param>
        /// <param name="SecuredByItemsToAddAccessToJson">The items that the user will be assigned a role for</param>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        public void AddRowAccessRoleView(Guid PolicyGuid, int UserIdToAddAccessTo, string SecuredByItemsToAddAccessToJson)
        {
            IsAuthorized();

            var manager = GetBaseAPIServer();
            using (manager.Connection)
            {
                // The user is checked before the items JSON is parsed. An unknown or unresolved id
                // throws the user-not-found error, so nothing is sent to the server.
                var user = IdentityService.GetIdentityFromId(UserIdToAddAccessTo);
                if (user == null || !user.Resolved)
                {
                    throw new Exception(string.Format(Properties.Resources.ErrorUserNotFound, string.Format("UserId = {0}", UserIdToAddAccessTo)));
                }

                SecBoxSecuredByItem[] SecuredByItems = null;
                try
                {
                    // The items must be a JSON array of SecuredByItem objects. A parse failure is
                    // reported with the secured-by-item message and not the user-info one.
                    SecuredByItems = JsonConvert.DeserializeObject<SecBoxSecuredByItem[]>(SecuredByItemsToAddAccessToJson);
                }
                catch (Exception ex)
                {
                    throw new Exception(Properties.Resources.SecuredByItemColumnNameValuesIncorrectJson, ex);
                }

                manager.AddRowAccessRoleView(PolicyGuid, UserIdToAddAccessTo, SecuredByItems);
            }

        }

        /// <summary>
        /// This is the method used by SmartForms to remove the Row (item) Role of the user
        /// </summary>
        /// <param name="PolicyGuid">PolicyGuid of the security policy which contains the security schema definition</param>
        /// <param name="UserIdToRevokeAccessFrom">The user that will have the role removed</param>
        /// <param name="SecuredByItemsToRemoveAccessToJson">The item the user will be removed from</param>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        public void RemoveRowAccessRoleView(Guid PolicyGuid, int UserIdToRevokeAccessFrom, string SecuredByItemsToRemoveAccessToJson)
        {
            IsAuthorized();

            var manager = GetBaseAPIServer();
            using (manager.Connection)
            {
                // Unlike AddRowAccessRoleView, the user id is not resolved here. It is passed
                // straight to the server.
                SecBoxSecuredByItem[] SecuredByItems = null;
                try
                {
                    SecuredByItems = JsonConvert.DeserializeObject<SecBoxSecuredByItem[]>(SecuredByItemsToRemoveAccessToJson);
                }
                catch (Exception ex)
                {
                    throw new Exception(Properties.Resources.SecuredByItemColumnNameValuesIncorrectJson, ex);
                }

                manager.RemoveRowAccessRoleView(PolicyGuid, UserIdToRevokeAccessFrom, SecuredByItems);
            }
        }

        /// <summary>
        /// This is the method that will be used on 'Exit Form' to remove all Access as the user had non-View/no access to the item
        /// </summary>
        /// <param name="PolicyGuid">Guid of the security policy to remove the access from</param>
        /// <param name="UserIdToRevokeAllAccessFrom">The user that will have all access removed for the given policyguid</param>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        public void RemoveAllRowAccessForUser(Guid PolicyGuid, int UserIdToRevokeAllAccessFrom)
        {
            IsAuthorized();
            using (var connection = GetK2Connection())
            {
                // An id that is unknown or does not resolve is a silent no-op. It does not throw,
                // unlike AddRowAccessRoleView.
                var user = IdentityService.GetIdentityFromId(UserIdToRevokeAllAccessFrom);
                if (user != null && user.Resolved)
                {
                    // A single-entry array is built from the resolved identity, with GroupType as
                    // the numeric enum value, so the same delete-all server call used by
                    // DeleteRowAccess can be reused.
                    var users = new[] { new SecBoxRowAccess() { DisplayName = user.DisplayName, GroupType = ((int)user.Type).ToString(), Id = user.ID.ToString(), Identifier = user.FullyQualifiedName.FQN } };
                    connection.Server.DeleteAllRowAccessForUsers(PolicyGuid, users);
                }
            }
        }

        #endregion

        /// <summary>
        /// Every public method calls this first, before any connection is opened. The AccessMethod
        /// attributes allow Everyone, so this check is what limits the service to security
        /// administrators. It throws with the caller's user name in the message.
        /// </summary>
        private void IsAuthorized()
        {
            if (!BrokerBase.CheckCategoriesForSecurityAdministrator())
            {
                throw new Exception(string.Format(Properties.Resources.AccessDeniedNonSecAdmin, BrokerBase.UserName));
            }
        }
    }
}
