using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Runtime.SmartBox.DataAccess.PolicyCompilation;
using SourceCode.SmartObjects.Services.SmartBox.Management;

// ReSharper disable once CheckNamespace
namespace SourceCode.SmartObjects.Runtime.SmartBox.DataAccess
{
    /// <summary>
    /// Storage contract for row-level access policies. The Fqn arguments identify the user a read
    /// runs for, or who made a change.
    /// </summary>
    interface IDataAccessStore
    {
        Policy GetPolicyForSmartObject(Guid smartObjectGuid, string userFqn);

        Policy GetPolicy(Guid policyGuid, string userFqn);

        Guid CreatePolicy(PolicyDefinition policyDefinition, Guid smartObjectGuid, string createdByFqn);

        /// <summary>
        /// The callback lets the caller reset association protection state as part of the delete.
        /// </summary>
        void DeletePolicy(Guid policyGuid, string deletedByFqn, Action resetAssociationProtectionState);

        void SetPolicyStatus(Guid policyGuid, bool enabled, string updatedByFqn);

        // SetSmartObjectSecured sets the secured property of Smart Object if it exists in the database
        // or inserts a new smart object with the updated global option.
        // It also updates the ACL Mapping column to secure or unsecure object
        void SetSmartObjectSecured(PolicyDefinition policyDefinition,
            Guid policyGuid,
            bool isSmartObjectSecured,
            string updatedByFqn
        );

        SmartBoxInfo GetSmartBoxInfoByTableName(string smartboxTableName);

        /// <summary>
        /// Despite the Is prefix, this returns a Guid rather than a bool.
        /// </summary>
        Guid IsExtendedObject(Guid smartObjectGuid, string userFqn);

        IEnumerable<AssociatedSmartObject> GetSecuredByParents(Guid smartObjectGuid, string userFqn);

        SecuredByObject GetSecuredByObject(Guid smartObjectGuid);

        IList<PolicySmartObject> GetSecuredByObjectsForPolicy(Guid policyGuid);

        IList<PolicySmartObject> GetExtendedToObjectsForPolicy(Guid policyGuid);

        /// <summary>
        /// isAdding defaults to true, so callers removing extended objects must pass false
        /// explicitly.
        /// </summary>
        void SetExtendedObjects(IList<PolicySmartObject> securedByObjects,
            PolicyDefinition policyDefinition,
            string updatedByFqn,
            bool isPolicyEnabled,
            Action setAssociationProtectionState,
            bool isAdding = true);

        // SetSecuredByObjects overwrites existing secured by objects for extended smart object with the ones given in the securedByObject list
        void SetSecuredByObjects(IList<PolicySmartObject> securedByObjects,
            PolicyDefinition policyDefinition,
            string aclDisplayTemplate,
            string updatedByFqn,
            bool IsSmartObjectSecured,
            Action setAssociationProtectionState);

        // SetAclDisplayFields sets the fields to be to display on the item is acl grid from the smartbox replacement string
        void SetAclDisplayFields(Guid policyID, string aclDisplayTemplate, string updatedByFqn);

        // GetSecuredByItems returns a lists of secured objects with user count
        IEnumerable<SecuredByItem> GetSecuredByItems(PolicyDefinition policyDefinition, string userFqn);

        /// <summary>
        /// Unlike GetSecuredByItems, this one filters by a numeric user id rather than an Fqn.
        /// </summary>
        IEnumerable<SecuredByItem> GetItemsSecuredBy(PolicyDefinition policyDefinition, int userId, string executedByFqn);


        // SetSecuredByToNone will remove all the secured by objects for the given extended smart object
        void SetSecuredByToNone(PolicyDefinition policyDefinition, string updatedByFqn, bool isSmartObjectSecured, Action setAssociationProtectionState);
        
        // GetItemAccessList returns the list of users assigned to ACL item
        IEnumerable<RowAccess> GetItemAccessList(PolicyDefinition policyDefinition,
            IEnumerable<PrimaryKeyValue> primaryKeyValues);

        // AddRowAccess add given acl users to given item
        void AddRowAccess(PolicyDefinition policyDefinition,
            IEnumerable<PrimaryKeyValue> primaryKeyValues,
            IEnumerable<RowAccess> usersToAdd,
            string executedByFqn);

        // DeleteRowAccess deletes given users from given acl item
        void DeleteRowAccess(PolicyDefinition policyDefinition,
            IEnumerable<PrimaryKeyValue> primaryKeyValues,
            IEnumerable<RowAccess> usersToDelete,
            string executedByFqn);

        // GetPolicyRowAccessList returns the list of users assigned to an acl item in the Secured by Smart Object
        IEnumerable<RowAccess> GetPolicyRowAccessList(PolicyDefinition policyDefinition,
            string executedByFqn);

        /// <summary>
        /// level defaults to 0. Callers pass a nonzero value to start below the top of the
        /// association hierarchy.
        /// </summary>
        IEnumerable<AssociatedSmartObject> GetSecureableObjects(Guid smartObjectGuid, string userFqn, int level = 0);

        /// <summary>
        /// A null policyGuid is allowed, and is the default.
        /// </summary>
        List<PolicySmartObject> GetPolicySmartObjects(Guid? policyGuid = null);

        IEnumerable<Guid> GetInvalidPolicyParticipants(Guid policyId, IEnumerable<AssociatedSmartObject> smartObjects);

        int GetDatabaseCompatibilityLevel();

        /// <summary>
        /// The primary key values arrive as a JSON string here. AddRowAccess takes them as a typed
        /// list instead.
        /// </summary>
        void AddRowAccessRoleView(PolicyDefinition policyDefinition, int userIdToAddAccessTo, string primaryKeyValuesJson, string executedByFqn);

        void RemoveRowAccessRoleView(PolicyDefinition policyDefinition, int userIdToRevokeAccessFrom, string primaryKeyValuesJson, string executedByFqn);

        void DeleteAllRowAccessForUsers(PolicyDefinition policyDefinition, IEnumerable<RowAccess> usersToDelete, string executedByFqn);
    }
}
