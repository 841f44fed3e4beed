/*
 * Maps each data operation of a host server security store onto one database call through the Dac
 * wrapper. Most calls are named stored procedures in the HostServer schema, and two are text
 * UPDATE statements. Every public method opens its own Dac against the same named connection and
 * provider, runs one command, and disposes the Dac before returning, so calls share no open
 * connection or transaction. Reads come back as disconnected DataSet or DataTable objects, a
 * single value or a list of strings. Writes return nothing except the generated label ID. The only
 * state is the provider chosen at construction.
 */
namespace SourceCode.Hosting.Servers
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using SourceCode.Data;
    using SourceCode.Data.Sql;

    public class DataAccessLayer : IK2DataService
    {
        /// <summary>
        /// Name of the connection entry every Dac is opened with, so all methods of the class reach
        /// the same database through it.
        /// </summary>
        private const String m_ConnectionName = "HostServerDB";
        /// <summary>
        /// Set once by a constructor and never null afterwards, which is why no method checks it
        /// before use.
        /// </summary>
        private IDataAccessProvider m_Provider;

        /// <summary>
        /// Lets callers supply another provider, and the null check here is what guarantees the
        /// field is usable by every later call.
        /// </summary>
        public DataAccessLayer(IDataAccessProvider provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException("provider");
            }

            m_Provider = provider;
        }

        /// <summary>
        /// Falls back to the default SQL provider when none is given.
        /// </summary>
        public DataAccessLayer()
        {
            m_Provider = SqlDataAccessProvider.Default;
        }

        /// <summary>
        /// Arguments go to the Dac as alternating parameter name and value pairs, so each name
        /// string must match the procedure's parameter, and the XML string is passed through
        /// unparsed. The DataSet is returned from inside the using block, and as a disconnected
        /// ADO.NET object it stays readable after the Dac is disposed.
        /// </summary>
        public virtual DataSet SelectObjectRoleMappings(String rolesXml, String objectUID, String application, String domain)
        {
            using (Dac dac = new Dac(m_Provider, m_ConnectionName))
            {
                return dac.ExecuteDataSet("[HostServer].[SelectObjectRoleMappingsMgmnt]", "rolesXml", rolesXml, "objectUID", objectUID, "application", application, "domain", domain);
            }
        }

        public virtual DataSet SelectObjectUserMappings(String usersXml, String objectUID, String application, String domain)
        {
            using (Dac dac = new Dac(m_Provider, m_ConnectionName))
            {
                return dac.ExecuteDataSet("[HostServer].[SelectObjectUserMappingsMgmnt]", "usersXml", usersXml, "objectUID", objectUID, "application", application, "domain", domain);
            }
        }

        /// <summary>
        /// Same pattern as the other selects: one procedure call per invocation, one fresh Dac, and
        /// the result returned as a DataSet.
        /// </summary>
        public virtual DataSet SelectAllObjectActionsForUser(String username, String objectUID, String application, String domain)
        {
            using (Dac dac = new Dac(m_Provider, m_ConnectionName))
            {
                return dac.ExecuteDataSet("[HostServer].[SelectAllObjectActionsForUser]", "username", username, "objectUID", objectUID, "application", application, "domain", domain);
            }
        }

        public virtual DataSet SelectApplicationRoleMappings(String rolesXml, String application, String domain)
        {
            using (Dac dac = new Dac(m_Provider, m_ConnectionName))
            {
                return dac.ExecuteDataSet("[HostServer].[SelectApplicationRoleMappingsMgmnt]", "rolesXml", rolesXml, "application", application, "domain", domain);
            }
        }

        public virtual DataSet SelectApplicationUserMappings(String usersXml, String application, String domain)
        {
            using (Dac dac = new Dac(m_Provider, m_ConnectionName))
            {
                return dac.ExecuteDataSet("[HostServer].[SelectApplicationUserMappingsMgmnt]", "usersXml", usersXml, "application", application, "domain", domain);
            }
        }

        public virtual DataSet SelectObjectMappingsForUser(String username, String application, String domain)
        {
            using (Dac dac = new Dac(m_Provider, m_ConnectionName))
            {
                return dac.ExecuteDataSet("[HostServer].[SelectObjectMappingsForUser]", "username", username, "application", application, "domain", domain);
            }
        }

        public virtual DataSet SelectSystemMappingsForUser(String username, String application, String domain)
        {
            using (Dac dac = new Dac(m_Provider, m_ConnectionName))
            {
                return dac.ExecuteDataSet("[HostServer].[SelectSystemMappingsForUser]", "username", username, "application", application, "domain", domain);
            }
        }

        /// <summary>
        /// Write methods call ExecuteNonQuery and discard its result, so callers get no row count.
        /// The parameter role is sent as roleName and action as actionName.
        /// </summary>
        public virtual void InsertObjectRoleAndActionMapping(String objectUID, String role, String action, String application, String domain)
        {
            using (Dac dac = new Dac(m_Provider, m_ConnectionName))
            {
                dac.ExecuteNonQuery("[HostServer].[InsertObjectRoleAndActionMapping]", "objectUID", objectUID, "roleName", role, "actionName", action, "application", application, "domain", domain);
            }
        }

        /// <summary>
        /// user is sent under the parameter name username, the same name the user-based select
        /// procedures take.
        /// </summary>
        public virtual void InsertObjectUserAndActionMapping(String objectUID, String user, String action, String application, String domain)
        {
            using (Dac dac = new Dac(m_Provider, m_ConnectionName))
            {
                dac.ExecuteNonQuery("[HostServer].[InsertObjectUserAndActionMapping]", "objectUID", objectUID, "username", user, "actionName", action, "application", application, "domain", domain);
            }
        }

        public virtual void InsertApplicationRoleAndActionMapping(String role, String action, String application, String domain)
        {
            using (Dac dac = new Dac(m_Provider, m_ConnectionName))
            {
                dac.ExecuteNonQuery("[HostServer].[InsertApplicationRoleAndActionMapping]", "roleName", role, "actionName", action, "application", application, "domain", domain);
            }
        }

        public virtual void InsertApplicationUserAndActionMapping(String user, String action, String application, String domain)
        {
            using (Dac dac = new Dac(m_Provider, m_ConnectionName))
            {
                dac.ExecuteNonQuery("[HostServer].[InsertApplicationUserAndActionMapping]", "username", user, "actionName", action, "application", application, "domain", domain);
            }
        }

        /// <summary>
        /// Delete methods take the same key set as their matching insert, so a mapping added with
        /// given values is removed by passing those values again.
        /// </summary>
        public virtual void DeleteObjectRoleAndActionMapping(String objectUID, String role, String action, String application, String domain)
        {
            using (Dac dac = new Dac(m_Provider, m_ConnectionName))
            {
                dac.ExecuteNonQuery("[HostServer].[DeleteObjectRoleAndActionMapping]", "objectUID", objectUID, "roleName", role, "actionName", action, "application", application, "domain", domain);
            }
        }

        public virtual void DeleteApplicationRoleAndActionMapping(String role, String action, String application, String domain)
        {
            using (Dac dac = new Dac(m_Provider, m_ConnectionName))
            {
                dac.ExecuteNonQuery("[HostServer].[DeleteApplicationRoleAndActionMapping]", "roleName", role, "actionName", action, "application", application, "domain", domain);
            }
        }

        public virtual void DeleteObjectUserAndActionMapping(String objectUID, String user, String action, String application, String domain)
        {
            using (Dac dac = new Dac(m_Provider, m_ConnectionName))
            {
                dac.ExecuteNonQuery("[HostServer].[DeleteObjectUserAndActionMapping]", "objectUID", objectUID, "username", user, "actionName", action, "application", application, "domain", domain);
            }
        }

        public virtual void DeleteApplicationUserAndActionMapping(String user, String action, String application, String domain)
        {
            using (Dac dac = new Dac(m_Provider, m_ConnectionName))
            {
                dac.ExecuteNonQuery("[HostServer].[DeleteApplicationUserAndActionMapping]", "username", user, "actionName", action, "application", application, "domain", domain);
            }
        }

        /// <summary>
        /// Calls the Auth variants of the mapping procedures, which are separate from the Mgmnt
        /// procedures used by the management selects above.
        /// </summary>
        public virtual DataSet SelectApplicationMappings(String user, String application, String domain)
        {
            using (Dac dac = new Dac(m_Provider, m_ConnectionName))
            {
                return dac.ExecuteDataSet("[HostServer].[SelectApplicationMappingsAuth]", "username", user, "application", application, "domain", domain);
            }
        }

        public virtual DataSet SelectObjectMappings(String user, String objectUID, String application, String domain)
        {
            using (Dac dac = new Dac(m_Provider, m_ConnectionName))
            {
                return dac.ExecuteDataSet("[HostServer].[SelectObjectMappingsAuth]", "username", user, "objectUID", objectUID, "application", application, "domain", domain);
            }
        }

        /// <summary>
        /// Runs the credential procedure for one credential and label and returns the column named
        /// itemName from the first row only, ignoring further rows. With no rows it returns null,
        /// while a NULL column comes back as DBNull.Value, so callers must handle both.
        /// </summary>
        public virtual Object GetSecurityItem(String itemName, String securityLabelName, Guid primaryCredentialID)
        {
            // Declared outside the try so the finally block can see it. It stays null if
            // ExecuteReader throws, which the null check below allows for.
            IDataReader rdr = null;
            Object value = null;

            using (Dac dac = new Dac(m_Provider, m_ConnectionName))
            {
                try
                {
                    rdr = dac.ExecuteReader("[HostServer].[GetSecurityCredential]", "PrimaryCredentialID", primaryCredentialID, "SecurityLabelName", securityLabelName);

                    if (rdr.Read())
                    {
                        value = rdr[itemName];
                    }
                }
                finally
                {
                    // Closing happens inside the using block, so the reader is closed before the
                    // Dac that produced it is disposed, whether the read succeeded or threw.
                    if (rdr != null && !rdr.IsClosed)
                    {
                        rdr.Close();
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// The label ID is generated here rather than by the database and passed in as
        /// SecurityLabelID, so the caller gets it back without a second query. If the insert
        /// throws, no ID is returned.
        /// </summary>
        public virtual Guid AddSecurityLabel(String securityLabelName, Guid authSecurityProviderID, String authInit, Guid roleSecurityProviderID, String roleInit)
        {
            Guid secLabelId = Guid.NewGuid();

            using (Dac dac = new Dac(m_Provider, m_ConnectionName))
            {
                dac.ExecuteNonQuery("[HostServer].[AddSecurityLabel]", "SecurityLabelID", secLabelId, "SecurityLabelName", securityLabelName, "AuthSecurityProviderID", authSecurityProviderID, "AuthInit", authInit, "RoleSecurityProviderID", roleSecurityProviderID, "RoleInit", roleInit);
            }

            return secLabelId;
        }

        public virtual void SetSecurityLabelItem(String securityLabelName, String itemName, Object itemValue)
        {
            // Only AuthInit and RoleInit, in any letter case, are accepted as column names.
            // Anything else, including null, throws before a connection is opened; for example,
            // authinit passes and Name throws.
            if (!new[] { "AuthInit", "RoleInit" }.Contains(itemName, StringComparer.InvariantCultureIgnoreCase))
            {
                throw new NotSupportedException(String.Format("The supplied itemName '{0}' is not supported.", itemName));
            }

            using (Dac dac = new Dac(m_Provider, m_ConnectionName))
            {
                // The column name is formatted into the SQL text because a parameter cannot name a
                // column, while the value and label name still travel as parameters.
                String itemUpdate = String.Format("UPDATE [HostServer].[SecurityLabel] SET [{0}] = @ItemValue WHERE [SecurityLabelName] = @SecurityLabelName", itemName);

                // Sent as plain text instead of a procedure name, hence the overload with an
                // explicit CommandType.Text.
                dac.ExecuteNonQuery(CommandType.Text, itemUpdate, "ItemValue", itemValue, "SecurityLabelName", securityLabelName);
            }
        }

        public virtual void RemoveSecurityLabel(String securityLabelName)
        {
            using (Dac dac = new Dac(m_Provider, m_ConnectionName))
            {
                dac.ExecuteNonQuery("[HostServer].[RemoveSecurityLabel]", "SecurityLabelName", securityLabelName);
            }
        }

        public virtual void SetDefaultSecurityLabel(String securityLabelName)
        {
            using (Dac dac = new Dac(m_Provider, m_ConnectionName))
            {
                dac.ExecuteNonQuery("[HostServer].[SetDefaultSecurityLabel]", "SecurityLabelName", securityLabelName);
            }
        }

        /// <summary>
        /// Writes one column of the credential cache row whose CredentialID matches. With no
        /// matching row the update changes nothing.
        /// </summary>
        public virtual void SetSecurityItem(String itemName, Object itemValue, String credentialID)
        {
            using (Dac dac = new Dac(m_Provider, m_ConnectionName))
            {
                // Doubling each closing bracket keeps the name inside the bracketed identifier;
                // for example, a]b becomes [a]]b] in the statement.
                String safeItemName = itemName == null ? null : itemName.Replace("]", "]]");
                String itemUpdate = String.Format("UPDATE [SecurityCredentialCache] SET [{0}] = @ItemValue WHERE [CredentialID] = @CredentialID", safeItemName);

                dac.ExecuteNonQuery(CommandType.Text, itemUpdate, "ItemValue", itemValue, "CredentialID", credentialID);
            }
        }

        /// <summary>
        /// activeOnly is passed straight to the procedure as ActiveOnly, so any filtering happens
        /// there.
        /// </summary>
        public virtual DataTable GetSecurityCredentialCache(Boolean activeOnly)
        {
            using (Dac dac = new Dac(m_Provider, m_ConnectionName))
            {
                return dac.ExecuteDataTable("[HostServer].[GetSecurityCredentialCache]", "ActiveOnly", activeOnly);
            }
        }

        /// <summary>
        /// Reads every row of the procedure's result and collects its SecurityLabelName. No rows
        /// gives an empty list, never null.
        /// </summary>
        public virtual List<String> GetLabelsForCredential(String credentialID)
        {
            IDataReader rdr = null;
            List<String> credentialIDs = new List<String>();

            using (Dac dac = new Dac(m_Provider, m_ConnectionName))
            {
                try
                {
                    rdr = dac.ExecuteReader("[HostServer].[GetLabelsForCredential]", "CredentialID", credentialID);

                    while (rdr.Read())
                    {
                        // The direct cast throws InvalidCastException if a row holds a database
                        // NULL, because the reader returns DBNull.Value for it.
                        credentialIDs.Add((String)rdr["SecurityLabelName"]);
                    }
                }
                finally
                {
                    // Same cleanup as in GetSecurityItem: the reader is closed whether the loop
                    // finishes or throws, and before the Dac is disposed.
                    if (rdr != null && !rdr.IsClosed)
                    {
                        rdr.Close();
                    }
                }
            }

            return credentialIDs;
        }

        private Dac CreateDac()
        {
            return new Dac(m_Provider, m_ConnectionName);
        }
    }
}
