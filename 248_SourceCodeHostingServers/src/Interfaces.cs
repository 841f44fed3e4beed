/*
 * Declares a public data-access contract for mapping roles and users to actions, and for managing
 * security labels and credential items, plus an internal enum that tells system actions from
 * object actions. Mapping calls come in select, insert and delete forms, each scoped by
 * application and domain; the object forms also take an objectUID. Reads return ADO.NET DataSet or
 * DataTable results, and writes return nothing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace SourceCode.Hosting.Servers
{
    public interface IK2DataService
    {
        /// <summary>
        /// The rolesXml and usersXml parameters pass a whole set of roles or users as one string,
        /// not as a collection.
        /// </summary>
        DataSet SelectObjectRoleMappings(string rolesXml, string objectUID, string application, string domain);
        DataSet SelectObjectUserMappings(string usersXml, string objectUID, string application, string domain);
        DataSet SelectAllObjectActionsForUser(string username, string objectUID, string application, string domain);
        DataSet SelectApplicationRoleMappings(string rolesXml, string application, string domain);
        DataSet SelectApplicationUserMappings(string usersXml, string application, string domain);
        DataSet SelectObjectMappingsForUser(string username, string application, string domain);
        DataSet SelectSystemMappingsForUser(string username, string application, string domain);
        void InsertObjectRoleAndActionMapping(string objectUID, string role, string action, string application, string domain);
        void InsertObjectUserAndActionMapping(string objectUID, string user, string action, string application, string domain);
        void InsertApplicationRoleAndActionMapping(string role, string action, string application, string domain);
        void InsertApplicationUserAndActionMapping(string user, string action, string application, string domain);
        void DeleteObjectRoleAndActionMapping(string objectUID, string role, string action, string application, string domain);
        void DeleteApplicationRoleAndActionMapping(string role, string action, string application, string domain);
        void DeleteObjectUserAndActionMapping(string objectUID, string user, string action, string application, string domain);
        void DeleteApplicationUserAndActionMapping(string user, string action, string application, string domain);
        DataSet SelectApplicationMappings(string user, string application, string domain);
        DataSet SelectObjectMappings(string user, string objectUID, string application, string domain);
        /// <summary>
        /// Items are read by credential Guid here but written by a string credentialID in
        /// SetSecurityItem, so callers must format the Guid themselves.
        /// </summary>
        object GetSecurityItem(string itemName, string securityLabelName, Guid primaryCredentialID);
        /// <summary>
        /// Each security provider ID is paired with its own init string, one pair for
        /// authentication and one for roles.
        /// </summary>
        Guid AddSecurityLabel(string securityLabelName, Guid authSecurityProviderID, string authInit, Guid roleSecurityProviderID, string roleInit);
        void SetSecurityLabelItem(string securityLabelName, string itemName, object itemValue);
        void RemoveSecurityLabel(string securityLabelName);
        void SetDefaultSecurityLabel(string securityLabelName);
        void SetSecurityItem(string itemName, object itemValue, string credentialID);
        /// <summary>
        /// U1 marshals the flag as a one-byte boolean across interop, not the default four-byte
        /// form.
        /// </summary>
        DataTable GetSecurityCredentialCache([MarshalAs(UnmanagedType.U1)] bool activeOnly);
        List<string> GetLabelsForCredential(string credentialID);
    }

    /// <summary>
    /// Being internal, this enum stays out of the public surface; SystemAction is 0 and
    /// ObjectAction is 1.
    /// </summary>
    internal enum ActionType
    {
        SystemAction,
        ObjectAction
    }
}
