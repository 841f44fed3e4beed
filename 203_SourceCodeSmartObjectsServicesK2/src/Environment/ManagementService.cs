/*
 * Manages environment templates, the environments under them, their fields, field types, plugin
 * types and the user and group permissions on templates and environments. Structural changes go
 * through an EnvironmentSettingsManager from GetEnvironmentSettingsManager, and permissions go
 * through an EnvironmentLibraryManagementServer from GetManagementServer. Each public call opens
 * its own client as the session user and disposes it before returning, so calls share no
 * connection. Permission data moves as DataTables shaped by GenerateActionsDataTable. Reads merge
 * user and role mappings into one table tagged "User" or "Group", while writes save user mappings
 * and role mappings separately.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using SourceCode.SmartObjects.Services.K2Management.Attributes;
using SourceCode.SmartObjects.Services.K2Management.Extensions;


namespace SourceCode.SmartObjects.Services.K2Management.Environment
{
    /// <summary>
    /// Instances hold no state of their own beyond the broker handed to the constructor; every
    /// method builds and disposes its clients within the call, so calls on one instance do not
    /// depend on each other's order.
    /// </summary>
    [ExcludedInstallType(InstallType.Appit)]
    public class ManagementService : K2ManagementServerBase
    {

        /// <summary>
        /// The broker supplies the session connection string and the identity that both client
        /// factories at the end of the class impersonate.
        /// </summary>
        public ManagementService(BrokerBase brokerBase) : base(brokerBase)
        {
        }

        /// <summary>
        /// Add a new environment based on the template
        /// </summary>
        public void AddEnvironment(Guid TemplateId, string Name, string Description, bool IsDefault)
        {
            // The manager is created before the using block that disposes it, so a failure inside
            // ConnectToServer or InitializeSettingsManager happens before the using takes
            // ownership.
            var esm = GetEnvironmentSettingsManager();
            // The new id is created up front because it is needed twice: for the instance added to
            // the template and, after the settings manager is disposed, as the target of the
            // copied permissions.
            string newEnvironmentId = Guid.NewGuid().ToString();
            using (esm)
            {
                var template = esm.EnvironmentTemplates.GetItemById(TemplateId.ToString());
                var newEnvironment = new SourceCode.EnvironmentSettings.Client.EnvironmentInstance(newEnvironmentId, Name, Description)
                {
                    IsDefaultEnvironment = IsDefault
                };
                // The instance only becomes part of the template once it is added to the
                // template's Environments collection. If GetItemById returned null for an unknown
                // TemplateId, this line would throw NullReferenceException before anything is
                // added.
                template.Environments.Add(newEnvironment);
            }

            // Second phase, run on a separate connection after the settings manager is gone: the
            // template's user and role mappings are read with the template id and saved under the
            // new environment id, so a new environment starts with the same permissions as its
            // template.
            var elms = GetManagementServer();
            using (elms.Connection)
            {
                // The table built here holds only columns, no rows; the mapping calls receive it
                // as the schema for the rows they return.
                DataTable dtObjectActions = GenerateActionsDataTable(elms);
                var objectMapping = elms.GetObjectUserMappings(dtObjectActions, TemplateId.ToString());
                // newEnvironmentId is already a string, so ToString returns the same value.
                elms.SaveObjectUserMappings(objectMapping, newEnvironmentId.ToString());

                // Role mappings are read with the same schema table as the user mappings and saved
                // separately, keeping users and groups in their own stores.
                var roleMapping = elms.GetObjectRoleMappings(dtObjectActions, TemplateId.ToString());
                elms.SaveObjectRoleMappings(roleMapping, newEnvironmentId.ToString());
            }
        }

        /// <summary>
        /// Add a new field into the environment
        /// </summary>
        public void AddEnvironmentField(Guid EnvironmentId, string Name, string Description, string Value, bool IsDefault, Guid FieldTypeId)
        {
            var esm = GetEnvironmentSettingsManager();
            using (esm)
            {
                var fieldType = esm.EnvironmentFieldTypes.GetItemById(FieldTypeId.ToString());
                var environment = esm.EnvironmentTemplates.FindEnvironment(EnvironmentId.ToString());
                // Fields of the environment are loaded into it before EnvironmentFields is read;
                // each environment-field method here does this before touching the collection.
                esm.GetEnvironmentFields(environment);
                // The `as` cast yields null when the created instance is not an EnvironmentField,
                // in which case the next line throws NullReferenceException.
                var field = fieldType.CreateFieldInstance() as SourceCode.EnvironmentSettings.Client.EnvironmentField;
                field.FieldName = Name;
                field.FieldDescription = Description;
                field.IsDefaultField = IsDefault;
                // Unlike AddTemplateField, an environment field gets a Value here.
                field.Value = Value;
                environment.EnvironmentFields.Add(field);
            }
        }

        /// <summary>
        /// Add a new group permission to the specified Environment
        /// </summary>
        public void AddEnvironmentPermissionForGroup(Guid EnvironmentId, string Group)
        {
            // The lookup searches the merged user and role table and matches names exactly,
            // including case. A name already present as a user therefore also blocks adding it as
            // a group, while the same name in different case is not found and is added again.
            if (GetEnvironmentPermissionForUserGroup(EnvironmentId, Group) != null) return;

            var elms = GetManagementServer();
            using (elms.Connection)
            {
                // The environment's existing role mappings are read into the schema table, so the
                // save below writes the existing rows together with the new one.
                DataTable dtObjectActions = elms.GetObjectRoleMappings(GenerateActionsDataTable(elms), EnvironmentId.ToString());
                // A permission added this way always starts as ReadOnly true and Modify false;
                // UpdateEnvironmentPermissionForUserGroup is the way to change these flags.
                var permission = new EnvironmentPermission { Name = Group, Type = "Group", ReadOnly = true, Modify = false };
                // ConvertToRow takes the table by ref, so dtObjectActions may point to a different
                // table afterwards; the save uses whatever it holds after the call.
                EnvironmentPermission.ConvertToRow(ref dtObjectActions, permission);
                elms.SaveObjectRoleMappings(dtObjectActions, EnvironmentId.ToString());
            }
        }

        /// <summary>
        /// Add a new user permission to the specified Environment
        /// </summary>
        public void AddEnvironmentPermissionForUser(Guid EnvironmentId, string User)
        {
            // Same duplicate rule as the group variant: an exact-case match in either the user or
            // the role list stops the add.
            if (GetEnvironmentPermissionForUserGroup(EnvironmentId, User) != null) return;

            var elms = GetManagementServer();
            using (elms.Connection)
            {
                // User mappings are read here instead of role mappings, and the result is saved
                // back to the user store below.
                DataTable dtObjectActions = elms.GetObjectUserMappings(GenerateActionsDataTable(elms), EnvironmentId.ToString());
                var permission = new EnvironmentPermission { Name = User, Type = "User", ReadOnly = true, Modify = false };
                EnvironmentPermission.ConvertToRow(ref dtObjectActions, permission);
                elms.SaveObjectUserMappings(dtObjectActions, EnvironmentId.ToString());
            }
        }

        /// <summary>
        /// Add a new environment instance permissions
        /// <para>Pass a single user or group at a time </para>
        /// <para>If the UserGroup already has permission will do nothing</para>
        /// Avoids the update of the row and one missing row being added
        /// </summary>
        public void AddEnvironmentPermissionsFromArray(Guid EnvironmentId, EnvironmentPermission[] UserGroups)
        {
            // A null array makes the foreach throw; an empty array still opens and closes the
            // connection but saves nothing.
            var elms = GetManagementServer();
            using (elms.Connection)
            {
                // The user mappings fetched here only supply a table with the right columns: its
                // rows are cleared before each entry is written.
                var dt = elms.GetObjectUserMappings(GenerateActionsDataTable(elms), EnvironmentId.ToString());
                foreach (var ug in UserGroups)
                {
                    // Each entry is checked against the server with its own connection, using the
                    // same exact-case match as the single-add methods; entries whose name already
                    // has a permission are skipped.
                    if (GetEnvironmentPermissionForUserGroup(EnvironmentId, ug.Name) == null)
                    {
                        // Unlike the single-add methods, ReadOnly and Modify come from the
                        // caller's entry and are not fixed defaults.
                        var permission = new EnvironmentPermission { Name = ug.Name, Type = ug.Type, ReadOnly = ug.ReadOnly, Modify = ug.Modify };
                        // Clearing leaves exactly one row per save, so each call writes only the
                        // new permission and does not resend rows already on the server.
                        dt.Clear();
                        EnvironmentPermission.ConvertToRow(ref dt, permission);

                        // Only a Type equal to "user" in any case goes to the user store; every
                        // other value, including "Group", is saved as a role mapping. A null Type
                        // throws NullReferenceException here.
                        if (ug.Type.ToLower() == "user")
                        {
                            elms.SaveObjectUserMappings(dt, EnvironmentId.ToString());
                        }
                        else
                        {
                            elms.SaveObjectRoleMappings(dt, EnvironmentId.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a new field type to the environment
        /// </summary>
        public void AddFieldType(string FriendlyName, string FieldType, string FieldAssembly, string FieldDescription, bool AddedByDefault, Guid PluginTypeId)
        {
            var esm = GetEnvironmentSettingsManager();
            using (esm)
            {
                // The new field type gets a fresh id and is linked to its plugin type through
                // PluginTypeId. The constructor takes the friendly name, type name, assembly,
                // description and default flag in that order.
                var fieldType = new SourceCode.EnvironmentSettings.Client.EnvironmentFieldType(Guid.NewGuid().ToString(), PluginTypeId.ToString(), FriendlyName, FieldType, FieldAssembly, FieldDescription, AddedByDefault);
                esm.EnvironmentFieldTypes.Add(fieldType);
            }
        }

        /// <summary>
        /// Adds a new plugin type to the environment
        /// </summary>
        public void AddPluginType(string FriendlyName, string PluginTypeNamespace, string PluginDescription, string PluginTypeAssemblyInfo)
        {
            var esm = GetEnvironmentSettingsManager();
            using (esm)
            {
                // A fresh id is generated for each plugin type, so calling this twice with the
                // same values creates two entries.
                var pluginType = new SourceCode.EnvironmentSettings.Client.EnvironmentPluginType(Guid.NewGuid().ToString(), FriendlyName, PluginTypeNamespace, PluginDescription, PluginTypeAssemblyInfo);
                esm.EnvironmentPluginTypes.Add(pluginType);
            }
        }

        /// <summary>
        /// Adds a new template to the system 
        /// </summary>
        public void AddTemplate(string Name, string Description, bool IsDefault)
        {
            var esm = GetEnvironmentSettingsManager();
            using (esm)
            {
                var template = new SourceCode.EnvironmentSettings.Client.EnvironmentTemplate(Guid.NewGuid().ToString(), Name, Description);
                // The default flag is set before the template is added, so the collection receives
                // it already marked.
                template.IsDefaultTemplate = IsDefault;
                esm.EnvironmentTemplates.Add(template);
            }
        }

        /// <summary>
        /// Add a new field into the template
        /// </summary>
        public void AddTemplateField(Guid TemplateId, string Name, string Description, bool IsDefault, Guid FieldTypeId)
        {
            var esm = GetEnvironmentSettingsManager();
            using (esm)
            {
                var fieldType = esm.EnvironmentFieldTypes.GetItemById(FieldTypeId.ToString());
                var template = esm.EnvironmentTemplates.GetItemById(TemplateId.ToString());
                // Template fields are loaded before TemplateFields is read, as in every
                // template-field method here.
                esm.GetTemplateFields(template);
                // A non-EnvironmentField instance from CreateFieldInstance becomes null through
                // the `as` cast and the next line throws NullReferenceException. Unlike
                // AddEnvironmentField, no Value is assigned.
                var field = fieldType.CreateFieldInstance() as SourceCode.EnvironmentSettings.Client.EnvironmentField;
                field.FieldName = Name;
                field.FieldDescription = Description;
                field.IsDefaultField = IsDefault;
                template.TemplateFields.Add(field);
            }
        }

        /// <summary>
        /// Add a new group permission to the specified template
        /// </summary>
        public void AddTemplatePermissionForGroup(Guid TemplateId, string Group)
        {
            // The check uses the template's merged user and role table with an exact-case match,
            // so a name present under either list is not added again.
            if (GetTemplatePermissionForUserGroup(TemplateId, Group) != null) return;


            var elms = GetManagementServer();
            using (elms.Connection)
            {
                // Existing role mappings of the template are read and saved back with the new row
                // appended, with the same ReadOnly true and Modify false defaults as for
                // environments.
                DataTable dtObjectActions = elms.GetObjectRoleMappings(GenerateActionsDataTable(elms), TemplateId.ToString());
                var permission = new EnvironmentPermission { Name = Group, Type = "Group", ReadOnly = true, Modify = false };
                EnvironmentPermission.ConvertToRow(ref dtObjectActions, permission);
                elms.SaveObjectRoleMappings(dtObjectActions, TemplateId.ToString());
            }
        }

        /// <summary>
        /// Add a new user permission to the specified template
        /// </summary>
        public void AddTemplatePermissionForUser(Guid TemplateId, string User)
        {
            if (GetTemplatePermissionForUserGroup(TemplateId, User) != null) return;

            var elms = GetManagementServer();
            using (elms.Connection)
            {
                // The user-side counterpart writes into the template's user mappings instead of
                // its role mappings.
                DataTable dtObjectActions = elms.GetObjectUserMappings(GenerateActionsDataTable(elms), TemplateId.ToString());
                var permission = new EnvironmentPermission { Name = User, Type = "User", ReadOnly = true, Modify = false };
                EnvironmentPermission.ConvertToRow(ref dtObjectActions, permission);
                elms.SaveObjectUserMappings(dtObjectActions, TemplateId.ToString());
            }
        }



        /// <summary>
        /// Returns the current default environment
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        public EnvironmentInstance GetDefaultEnvironment()
        {
            var esm = GetEnvironmentSettingsManager();
            using (esm)
            {
                var template = esm.EnvironmentTemplates.DefaultTemplate;
                // Passing the template alongside its default environment lets Convert include
                // template details, which the single-argument Convert used by other lookups does
                // not receive.
                var env = EnvironmentInstance.Convert(template.DefaultEnvironment, template);

                return env;
            }
        }

        /// <summary>
        /// Retrieves the default Environment Template for the system
        /// </summary>
        public EnvironmentTemplate GetDefaultTemplate()
        {
            var esm = GetEnvironmentSettingsManager();
            using (esm)
            {
                // The system default template is read straight from the collection; no id is
                // needed.
                var t = esm.EnvironmentTemplates.DefaultTemplate;

                return EnvironmentTemplate.Convert(t);
            }
        }

        /// <summary>
        /// Retrieves the Environment Instance for the supplied Id
        /// </summary>
        public EnvironmentInstance GetEnvironmentById(Guid EnvironmentId)
        {
            var esm = GetEnvironmentSettingsManager();
            using (esm)
            {
                // Environments of all templates are flattened and searched. The comparison ignores
                // case so a stored id in upper-case hex still matches the lower-case form
                // Guid.ToString produces. When nothing matches, FirstOrDefault yields null and
                // that null is what Convert receives.
                var environment = esm.EnvironmentTemplates.OfType<SourceCode.EnvironmentSettings.Client.EnvironmentTemplate>()
                            .SelectMany(t => t.Environments.OfType<SourceCode.EnvironmentSettings.Client.EnvironmentInstance>())
                            .FirstOrDefault(e => string.Equals(e.EnvironmentId, EnvironmentId.ToString(), StringComparison.OrdinalIgnoreCase));
                return EnvironmentInstance.Convert(environment);
            }
        }

        /// <summary>
        /// Retrieves the Environment Instance for the supplied Template and environment Id
        /// </summary>
        public EnvironmentInstance GetEnvironmentById(Guid TemplateId, Guid EnvironmentId)
        {
            var esm = GetEnvironmentSettingsManager();
            using (esm)
            {
                // The template is looked up first and the environment within it. There is no
                // null-conditional, so an unknown template that yields null throws
                // NullReferenceException instead of reaching Convert.
                return EnvironmentInstance.Convert(esm.EnvironmentTemplates.GetItemById(TemplateId.ToString()).Environments.GetItemByIdentity(EnvironmentId.ToString()));
            }
        }

        /// <summary>
        /// Retrieves the Environment Instance for the supplied Template and environment Name
        /// </summary>
        public EnvironmentInstance GetEnvironmentByName(Guid TemplateId, string Name)
        {
            var esm = GetEnvironmentSettingsManager();
            using (esm)
            {
                // The null-conditional means an unknown template passes null to Convert instead of
                // throwing here.
                return EnvironmentInstance.Convert(esm.EnvironmentTemplates.GetItemById(TemplateId.ToString())?.Environments.GetItemByName(Name));
            }
        }

        /// <summary>
        /// Retrieves the Environment Field for the supplied Environment and Field Id
        /// </summary>
        public EnvironmentField GetEnvironmentFieldById(Guid EnvironmentId, Guid FieldId)
        {
            var esm = GetEnvironmentSettingsManager();
            using (esm)
            {
                var environment = esm.EnvironmentTemplates.FindEnvironment(EnvironmentId.ToString());
                esm.GetEnvironmentFields(environment);
                // Environment fields are converted without their field type, unlike the
                // template-field getters, which look up and pass the field type as well.
                return EnvironmentField.Convert(environment.EnvironmentFields.GetItemById(FieldId.ToString()));
            }
        }

        /// <summary>
        /// Retrieves the Environment Field for the supplied key / name
        /// </summary>
        public EnvironmentField GetEnvironmentFieldByName(Guid EnvironmentId, string Name)
        {
            var esm = GetEnvironmentSettingsManager();
            using (esm)
            {
                var environment = esm.EnvironmentTemplates.FindEnvironment(EnvironmentId.ToString());
                esm.GetEnvironmentFields(environment);
                // The lookup is by field name within the single environment found by id.
                return EnvironmentField.Convert(environment.EnvironmentFields.GetItemByName(Name));
            }
        }

        /// <summary>
        /// Retrieves the Environment Fields for the Environment
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.Everyone)]
        public EnvironmentField[] GetEnvironmentFields(Guid EnvironmentId)
        {
            var esm = GetEnvironmentSettingsManager();
            using (esm)
            {
                var environment = esm.EnvironmentTemplates.FindEnvironment(EnvironmentId.ToString());
                esm.GetEnvironmentFields(environment);

                var fields = new List<EnvironmentField>();
                // OfType keeps only items that are EnvironmentField instances, so anything else in
                // the collection is left out of the result.
                foreach (SourceCode.EnvironmentSettings.Client.EnvironmentField field in environment.EnvironmentFields.OfType<SourceCode.EnvironmentSettings.Client.EnvironmentField>())
                {
                    fields.Add(EnvironmentField.Convert(field));
                }

                return fields.ToArray();
            }
        }

        /// <summary>
        /// Returns the Environment Instance 's Permission for the specified user or group
        /// </summary>
        public EnvironmentPermission GetEnvironmentPermissionForUserGroup(Guid EnvironmentId, string UserGroup)
        {
            var elms = GetManagementServer();

            using (elms.Connection)
            {
                // The table holds the object's user rows tagged "User" followed by its role rows
                // tagged "Group". If the connection is not in the connected state,
                // GetObjectActionData returns null and reading Rows throws NullReferenceException.
                var dtObjectActions = GetObjectActionData(elms, EnvironmentId.ToString());

                foreach (DataRow dr in dtObjectActions.Rows)
                {
                    // Matching uses exact, case-sensitive string equality against the UsersGroups
                    // cell, and the first matching row wins, so a user row is found before a role
                    // row of the same name.
                    if (UserGroup == Convert.ToString(dr["UsersGroups"]))
                    {
                        var p = EnvironmentPermission.Convert(dr);
                        // The display name is resolved through the cached user and role manager;
                        // the template variant of this method does not fill it in.
                        p.DisplayName = CacheClient.UserRoleManager.GetUserGroupDisplayName(p.Name);

                        return p;
                    }
                }
            };

            return null;
        }

        /// <summary>
        /// Returns all the Environment 's Permissions
        /// </summary>
        public EnvironmentPermission[] GetEnvironmentPermissions(Guid EnvironmentId)
        {
            DataTable dtObjectActions = null;
            var elms = GetManagementServer();
            using (elms.Connection)
            {
                // Only the read needs the connection; the DataTable lives in memory, so the rows
                // are converted after the connection has been disposed.
                dtObjectActions = GetObjectActionData(elms, EnvironmentId.ToString());
            };

            var perms = new List<EnvironmentPermission>();
            foreach (DataRow dr in dtObjectActions.Rows)
            {
                var p = EnvironmentPermission.Convert(dr);
                // One display-name lookup is made per row.
                p.DisplayName = CacheClient.UserRoleManager.GetUserGroupDisplayName(p.Name);
                perms.Add(p);
            }

            return perms.ToArray();
        }

        /// <summary>
        /// Retrieves all the Environment Instances for the supplied Template Id
        /// </summary>
        public EnvironmentInstance[] GetEnvironments(Guid TemplateId)
        {
            var esm = GetEnvironmentSettingsManager();
            using (esm)
            {
                // Only environments of the given template are returned, each converted without the
                // template context.
                var template = esm.EnvironmentTemplates.GetItemById(TemplateId.ToString());

                var envs = new List<EnvironmentInstance>();
                foreach (SourceCode.EnvironmentSettings.Client.EnvironmentInstance env in template.Environments.OfType<SourceCode.EnvironmentSettings.Client.EnvironmentInstance>())
                {
                    envs.Add(EnvironmentInstance.Convert(env));
                }

                return envs.ToArray();
            }
        }

        /// <summary>
        /// Returns the list of all environments, those of the default template first
        /// </summary>
        public EnvironmentInstance[] GetEnvironments()
        {
            var esm = GetEnvironmentSettingsManager();
            using (esm)
            {
                // Templates are ordered by IsDefaultTemplate descending, which puts true first.
                // OrderByDescending is stable, so templates A (false), B (true), C (false) come
                // out as B, A, C. Each environment is paired with its template, so GetEnumerable
                // can convert with template context. If GetEnumerable returns null, the method
                // returns null.
                return EnvironmentInstance.GetEnumerable(esm.EnvironmentTemplates.OfType<SourceCode.EnvironmentSettings.Client.EnvironmentTemplate>().AsEnumerable()
                        .OrderByDescending(t => t.IsDefaultTemplate)
                        .SelectMany(t => t.Environments.OfType<SourceCode.EnvironmentSettings.Client.EnvironmentInstance>(), (t, e) => new Tuple<SourceCode.EnvironmentSettings.Client.EnvironmentInstance, SourceCode.EnvironmentSettings.Client.EnvironmentTemplate>(e, t)))?.ToArray();
            }
        }

        /// <summary>
        /// Retrieves the Field Type for the supplied Id
        /// </summary>
        public EnvironmentFieldType GetFieldTypeById(Guid Id)
        {
            var esm = GetEnvironmentSettingsManager();
            using (esm)
            {
                // The field type is looked up by id in the global field-type collection, not
                // within a template.
                return EnvironmentFieldType.Convert(esm.EnvironmentFieldTypes.GetItemById(Id.ToString()));
            }
        }

        /// <summary>
        /// Retrieves the Field Type for the supplied Friendly Name
        /// </summary>
        public EnvironmentFieldType GetFieldTypeByName(string Name)
        {
            var esm = GetEnvironmentSettingsManager();
            using (esm)
            {
                // This lookup uses the friendly name, the same value UpdateFieldType stores in
                // FieldName.
                return EnvironmentFieldType.Convert(esm.EnvironmentFieldTypes.GetItemByFriendlyName(Name));
            }
        }

        /// <summary>
        /// Returns a list of all the field types in the system
        /// </summary>
        public EnvironmentFieldType[] GetFieldTypes()
        {
            var esm = GetEnvironmentSettingsManager();
            using (esm)
            {
                var fieldTypes = new List<EnvironmentFieldType>();
                // Every field type in the system is returned, independent of any template or
                // plugin type.
                foreach (SourceCode.EnvironmentSettings.Client.EnvironmentFieldType fieldType in esm.EnvironmentFieldTypes.OfType<SourceCode.EnvironmentSettings.Client.EnvironmentFieldType>())
                {
                    fieldTypes.Add(EnvironmentFieldType.Convert(fieldType));
                }

                return fieldTypes.ToArray();
            }
        }

        /// <summary>
        /// Retrieves the Plugin Type for the supplied Id
        /// </summary>
        public EnvironmentPluginType GetPluginTypeById(Guid Id)
        {
            var esm = GetEnvironmentSettingsManager();
            using (esm)
            {
                // The plugin type is looked up by id in the system-wide plugin-type collection.
                return EnvironmentPluginType.Convert(esm.EnvironmentPluginTypes.GetItemById(Id.ToString()));
            }
        }

        /// <summary>
        /// Retrieves the Plugin Type for the supplied Friendly Name
        /// </summary>
        public EnvironmentPluginType GetPluginTypeByName(string Name)
        {
            var esm = GetEnvironmentSettingsManager();
            using (esm)
            {
                // Plugin types are found by friendly name, the value UpdatePluginType writes to
                // FriendlyName.
                return EnvironmentPluginType.Convert(esm.EnvironmentPluginTypes.GetItemByFriendlyName(Name));
            }
        }

        /// <summary>
        /// Returns a list of all the Plugin types in the system
        /// </summary>
        public EnvironmentPluginType[] GetPluginTypes()
        {
            var esm = GetEnvironmentSettingsManager();
            using (esm)
            {
                var pluginTypes = new List<EnvironmentPluginType>();
                // All plugin types are returned in collection order, converted one by one.
                foreach (SourceCode.EnvironmentSettings.Client.EnvironmentPluginType pluginType in esm.EnvironmentPluginTypes.OfType<SourceCode.EnvironmentSettings.Client.EnvironmentPluginType>())
                {
                    pluginTypes.Add(EnvironmentPluginType.Convert(pluginType));
                }

                return pluginTypes.ToArray();
            }
        }

        /// <summary>
        /// Retrieves the Environment Template
        /// </summary>
        public EnvironmentTemplate GetTemplateById(Guid Id)
        {
            var esm = GetEnvironmentSettingsManager();
            using (esm)
            {
                // The template is looked up by id and converted on its own, without its
                // environments or fields being loaded.
                return EnvironmentTemplate.Convert(esm.EnvironmentTemplates.GetItemById(Id.ToString()));
            }
        }

        /// <summary>
        /// Retrieves the Environment Template
        /// </summary>
        public EnvironmentTemplate GetTemplateByName(string Name)
        {
            var esm = GetEnvironmentSettingsManager();
            using (esm)
            {
                // Templates are looked up by name; UpdateTemplate rejects names already used by
                // another template.
                return EnvironmentTemplate.Convert(esm.EnvironmentTemplates.GetItemByName(Name));
            }
        }

        /// <summary>
        /// Retrieves the Field of the template
        /// </summary>
        public EnvironmentField GetTemplateFieldById(Guid TemplateId, Guid FieldId)
        {
            var esm = GetEnvironmentSettingsManager();
            using (esm)
            {
                var template = esm.EnvironmentTemplates.GetItemById(TemplateId.ToString());
                esm.GetTemplateFields(template);
                // If no field has this id and the lookup yields null, reading FieldTypeId on the
                // next line throws NullReferenceException.
                var field = template.TemplateFields.GetItemById(FieldId.ToString());
                // Each template field is returned with its field type, looked up through the
                // field's FieldTypeId.
                var fieldType = esm.EnvironmentFieldTypes.GetItemById(field.FieldTypeId.ToString());
                return EnvironmentField.Convert(field, fieldType);
            }
        }

        /// <summary>
        /// Retrieves the Field of the template
        /// </summary>
        public EnvironmentField GetTemplateFieldByName(Guid TemplateId, string Name)
        {
            var esm = GetEnvironmentSettingsManager();
            using (esm)
            {
                var template = esm.EnvironmentTemplates.GetItemById(TemplateId.ToString());
                esm.GetTemplateFields(template);
                // The field is looked up by name and then, like the by-id variant, returned
                // together with its field type.
                var field = template.TemplateFields.GetItemByName(Name);
                var fieldType = esm.EnvironmentFieldTypes.GetItemById(field.FieldTypeId.ToString());
                return EnvironmentField.Convert(field, fieldType);
            }
        }

        /// <summary>
        /// Retrieves the Fields for the template
        /// </summary>
        public EnvironmentField[] GetTemplateFields(Guid TemplateId)
        {
            var esm = GetEnvironmentSettingsManager();
            using (esm)
            {
                var template = esm.EnvironmentTemplates.GetItemById(TemplateId.ToString());
                esm.GetTemplateFields(template);

                var fields = new List<EnvironmentField>();
                foreach (SourceCode.EnvironmentSettings.Client.EnvironmentField field in template.TemplateFields.OfType<SourceCode.EnvironmentSettings.Client.EnvironmentField>())
                {
                    // One field-type lookup is made per field, so the result carries each field's
                    // type.
                    var ft = esm.EnvironmentFieldTypes.GetItemById(field.FieldTypeId.ToString());
                    fields.Add(EnvironmentField.Convert(field, ft));
                }

                return fields.ToArray();
            }
        }

        /// <summary>
        /// Returns the template's Permission for the specified user or group
        /// </summary>
        public EnvironmentPermission GetTemplatePermissionForUserGroup(Guid TemplateId, string UserGroup)
        {
            var elms = GetManagementServer();
            using (elms.Connection)
            {
                var dtObjectActions = GetObjectActionData(elms, TemplateId.ToString());

                foreach (DataRow dr in dtObjectActions.Rows)
                {
                    if (UserGroup == Convert.ToString(dr["UsersGroups"]))
                    {
                        // Matching is exact and case-sensitive, and no display name is resolved,
                        // unlike the environment variant.
                        return EnvironmentPermission.Convert(dr);
                    }
                }
            };

            return null;
        }

        /// <summary>
        /// Returns all the template's Permissions
        /// </summary>
        public EnvironmentPermission[] GetTemplatePermissions(Guid TemplateId)
        {
            var elms = GetManagementServer();
            using (elms.Connection)
            {
                // The same merged user and role table is used as for environments, keyed here by
                // the template id.
                var dtObjectActions = GetObjectActionData(elms, TemplateId.ToString());
                var perms = new List<EnvironmentPermission>();
                foreach (DataRow dr in dtObjectActions.Rows)
                {
                    // Rows are converted as they are, with no display-name lookup.
                    perms.Add(EnvironmentPermission.Convert(dr));
                }

                return perms.ToArray();
            }
        }

        /// <summary>
        /// Retrieves all the Environment Templates
        /// </summary>
        public EnvironmentTemplate[] GetTemplates()
        {
            var esm = GetEnvironmentSettingsManager();
            using (esm)
            {
                var templates = new List<EnvironmentTemplate>();
                // All templates in the system are returned in collection order.
                foreach (SourceCode.EnvironmentSettings.Client.EnvironmentTemplate template in esm.EnvironmentTemplates.OfType<SourceCode.EnvironmentSettings.Client.EnvironmentTemplate>())
                {
                    templates.Add(EnvironmentTemplate.Convert(template));
                }

                return templates.ToArray();
            }
        }

        /// <summary>
        /// Remove the supplied environment from the Environment Template
        /// </summary>
        public void RemoveEnvironment(Guid EnvironmentId)
        {
            var esm = GetEnvironmentSettingsManager();
            using (esm)
            {
                var environment = esm.EnvironmentTemplates.FindEnvironment(EnvironmentId.ToString());
                // The environment is removed through its owning template, reached from the
                // instance itself, so the caller does not need the template id.
                environment.EnvironmentTemplate.Environments.Remove(environment);
            }
        }

        /// <summary>
        /// Removes an environment field
        /// </summary>
        public void RemoveEnvironmentField(Guid EnvironmentId, Guid FieldId)
        {
            var esm = GetEnvironmentSettingsManager();
            using (esm)
            {
                var environment = esm.EnvironmentTemplates.FindEnvironment(EnvironmentId.ToString());
                // Fields must be loaded before the field can be found by id and removed.
                esm.GetEnvironmentFields(environment);
                var field = environment.EnvironmentFields.GetItemById(FieldId.ToString());
                environment.EnvironmentFields.Remove(field);
            }
        }

        /// <summary>
        /// Removes a field type
        /// </summary>
        public void RemoveFieldType(Guid FieldTypeId)
        {
            var esm = GetEnvironmentSettingsManager();
            using (esm)
            {
                var fieldType = esm.EnvironmentFieldTypes.GetItemById(FieldTypeId.ToString());
                // The field type is looked up first, and the object returned by that lookup is
                // what gets removed.
                esm.EnvironmentFieldTypes.Remove(fieldType);
            }
        }

        /// <summary>
        /// Removes a plugin type
        /// </summary>
        public void RemovePluginType(Guid PluginTypeId)
        {
            var esm = GetEnvironmentSettingsManager();
            using (esm)
            {
                var pluginType = esm.EnvironmentPluginTypes.GetItemById(PluginTypeId.ToString());
                // Plugin types are removed through RemovePluginType, not the plain Remove used for
                // field types and templates.
                esm.EnvironmentPluginTypes.RemovePluginType(pluginType);
            }
        }

        /// <summary>
        /// Removes a template from the system
        /// </summary>
        public void RemoveTemplate(Guid TemplateId)
        {
            var esm = GetEnvironmentSettingsManager();
            using (esm)
            {
                var template = esm.EnvironmentTemplates.GetItemById(TemplateId.ToString());
                // The template is looked up by id and then removed from the template collection.
                esm.EnvironmentTemplates.Remove(template);
            }
        }

        /// <summary>
        /// Removes a template field
        /// </summary>
        public void RemoveTemplateField(Guid TemplateId, Guid FieldId)
        {
            var esm = GetEnvironmentSettingsManager();
            using (esm)
            {
                var template = esm.EnvironmentTemplates.GetItemById(TemplateId.ToString());
                esm.GetTemplateFields(template);
                var field = template.TemplateFields.GetItemById(FieldId.ToString());
                template.TemplateFields.Remove(field);
            }
        }

        /// <summary>
        /// Update the specified environment
        /// </summary>
        public void UpdateEnvironment(Guid EnvironmentId, string Name, string Description, bool IsDefault)
        {
            var esm = GetEnvironmentSettingsManager();
            using (esm)
            {
                var environment = esm.EnvironmentTemplates.FindEnvironment(EnvironmentId.ToString());

                // The check receives the new name together with the environment's own id. A match
                // throws ArgumentException before any property is changed, so nothing is saved.
                if (environment.IsDuplicateEnvironmentInstance(Name, EnvironmentId.ToString()))
                    throw new ArgumentException(string.Format("The Environment '{0}' already exists in the system. Specify a different name.", Name));

                environment.EnvironmentName = Name;
                environment.EnvironmentDescription = Description;
                environment.IsDefaultEnvironment = IsDefault;

                // Property changes are written only when SaveUpdate is called; the assignments
                // above alone do not persist them.
                environment.SaveUpdate();
            }
        }

        /// <summary>
        /// Update the environment field
        /// </summary>
        public void UpdateEnvironmentField(Guid EnvironmentId, Guid FieldId, string Name, string Description, string Value, bool IsDefault, Guid FieldTypeId)
        {
            var esm = GetEnvironmentSettingsManager();
            using (esm)
            {
                var environment = esm.EnvironmentTemplates.FindEnvironment(EnvironmentId.ToString());
                esm.GetEnvironmentFields(environment);
                var field = environment.EnvironmentFields.GetItemById(FieldId.ToString());

                // Unlike the template-field check, this duplicate check also receives the
                // environment, and a duplicate name stops the update before any change.
                if (field.IsDuplicateEnvironmentField(Name, FieldId.ToString(), environment))
                    throw new ArgumentException(string.Format("The Environment Field '{0}' already exists on the system. Specify a different name.", Name));

                field.FieldName = Name;
                field.FieldDescription = Description;
                // The field's type can be changed here, together with its value.
                field.FieldTypeId = FieldTypeId.ToString();
                field.IsDefaultField = IsDefault;
                field.Value = Value;
                field.SaveUpdate();
            }
        }

        /// <summary>
        /// Update the environment permission
        /// </summary>
        public void UpdateEnvironmentPermissionForUserGroup(Guid EnvironmentId, string UserGroup, bool ReadOnly, bool Modify)
        {
            var elms = GetManagementServer();
            using (elms.Connection)
            {
                // User mappings are searched first; a name found there is updated only in the user
                // store, and role mappings are not looked at.
                DataTable dtObjectActions = elms.GetObjectUserMappings(GenerateActionsDataTable(elms), EnvironmentId.ToString());

                // Unlike the lookup methods, this match ignores case, so "sales" finds a row
                // stored as "Sales". A null UsersGroups cell never matches, and a null UserGroup
                // throws NullReferenceException.
                var row = dtObjectActions.AsEnumerable()
                    .Where(i => UserGroup.Equals(i.Field<string>("UsersGroups"), StringComparison.InvariantCultureIgnoreCase))
                    .FirstOrDefault();

                if (row != null)
                {
                    // These column names must be among the action names GenerateActionsDataTable
                    // added as columns; otherwise the DataRow indexer throws ArgumentException.
                    row["ObjectAction_ReadOnly"] = ReadOnly;
                    row["ObjectAction_Modify"] = Modify;

                    // Clone copies only the columns. Importing the one changed row means the save
                    // sends just that row, not the whole user list.
                    DataTable Table = dtObjectActions.Clone();
                    Table.ImportRow(row);

                    elms.SaveObjectUserMappings(Table, EnvironmentId.ToString());

                    return;
                }

                // This is reached only when no user row matched; a fresh schema table is filled
                // with the role mappings.
                dtObjectActions = elms.GetObjectRoleMappings(GenerateActionsDataTable(elms), EnvironmentId.ToString());

                var roleRow = dtObjectActions.AsEnumerable()
                    .Where(i => UserGroup.Equals(i.Field<string>("UsersGroups"), StringComparison.InvariantCultureIgnoreCase))
                    .FirstOrDefault();

                // If the name is in neither list, the method returns without saving anything and
                // without an error.
                if (roleRow != null)
                {
                    roleRow["ObjectAction_ReadOnly"] = ReadOnly;
                    roleRow["ObjectAction_Modify"] = Modify;

                    DataTable roleTable = dtObjectActions.Clone();
                    roleTable.ImportRow(roleRow);

                    elms.SaveObjectRoleMappings(roleTable, EnvironmentId.ToString());
                }
            }
        }

        /// <summary>
        /// Update the Field Type
        /// </summary>
        public void UpdateFieldType(Guid FieldTypeId, string FriendlyName, string FieldType, string FieldAssembly, string FieldDescription, bool AddedByDefault, Guid PluginTypeId)
        {
            var esm = GetEnvironmentSettingsManager();
            using (esm)
            {
                var fieldType = esm.EnvironmentFieldTypes.GetItemById(FieldTypeId.ToString());

                // Duplicate friendly names are rejected with ArgumentException before any property
                // is changed.
                if (fieldType.IsDuplicateEnvironmentFieldType(FriendlyName, FieldTypeId.ToString()))
                    throw new ArgumentException(string.Format("The Friendly Name '{0}' already exists on the system. Specify a different friendly name.", FriendlyName));

                fieldType.AddedByDefault = AddedByDefault;
                fieldType.FieldAssembly = FieldAssembly;
                // The friendly name is stored in FieldName, the value GetFieldTypeByName searches
                // on.
                fieldType.FieldName = FriendlyName;
                fieldType.FieldType = FieldType;
                fieldType.FieldTypeDescription = FieldDescription;
                fieldType.PluginTypeId = PluginTypeId.ToString();
                fieldType.SaveUpdate();
            }

        }

        /// <summary>
        /// Update the Plugin Type
        /// </summary>
        public void UpdatePluginType(Guid PluginTypeId, string FriendlyName, string PluginTypeNamespace, string PluginDescription, string PluginTypeAssemblyInfo)
        {
            var esm = GetEnvironmentSettingsManager();
            using (esm)
            {
                var pluginType = esm.EnvironmentPluginTypes.GetItemById(PluginTypeId.ToString());

                if (pluginType.IsDuplicateEnvironmentPluginType(FriendlyName, PluginTypeId.ToString()))
                    throw new ArgumentException(string.Format("The Friendly Name '{0}' already exists on the system. Specify a different friendly name.", FriendlyName));

                pluginType.FriendlyName = FriendlyName;
                pluginType.PluginDescription = PluginDescription;
                // The namespace argument is stored as TypeName and the assembly info as
                // PluginAssembly.
                pluginType.TypeName = PluginTypeNamespace;
                pluginType.PluginAssembly = PluginTypeAssemblyInfo;
                pluginType.SaveUpdate();
            }
        }

        /// <summary>
        /// Update the Environment Template
        /// </summary>
        public void UpdateTemplate(Guid TemplateId, string Name, string Description, bool IsDefault)
        {
            var esm = GetEnvironmentSettingsManager();
            using (esm)
            {
                var template = esm.EnvironmentTemplates.GetItemById(TemplateId.ToString());

                // Duplicate template names are rejected with ArgumentException before any property
                // is changed.
                if (template.IsDuplicateEnvironmentTemplate(Name, TemplateId.ToString()))
                    throw new ArgumentException(string.Format("The Template '{0}' already exists on the system. Specify a different name for the template.", Name));

                // The default flag, name and description are set before SaveUpdate persists them
                // together.
                template.IsDefaultTemplate = IsDefault;
                template.TemplateName = Name;
                template.TemplateDescription = Description;
                template.SaveUpdate();
            }
        }

        /// <summary>
        /// Update the template field
        /// </summary>
        public void UpdateTemplateField(Guid TemplateId, Guid FieldId, string Name, string Description, bool IsDefault, Guid FieldTypeId)
        {
            var esm = GetEnvironmentSettingsManager();
            using (esm)
            {
                var template = esm.EnvironmentTemplates.GetItemById(TemplateId.ToString());
                esm.GetTemplateFields(template);
                var field = template.TemplateFields.GetItemById(FieldId.ToString());

                // Unlike UpdateEnvironmentField, the duplicate check is given only the name and
                // field id, not the template.
                if (field.IsDuplicateTemplateEnvironmentField(Name, FieldId.ToString()))
                    throw new ArgumentException(string.Format("The Template Field '{0}' already exists on the system. Specify a different name.", Name));

                // No Value is set, matching AddTemplateField; the field type can be changed.
                field.FieldName = Name;
                field.FieldDescription = Description;
                field.FieldTypeId = FieldTypeId.ToString();
                field.IsDefaultField = IsDefault;
                field.SaveUpdate();
            }
        }

        /// <summary>
        /// Update the template permission
        /// </summary>
        public void UpdateTemplatePermissionForUserGroup(Guid TemplateId, string UserGroup, bool ReadOnly, bool Modify)
        {
            var elms = GetManagementServer();
            using (elms.Connection)
            {
                // The template's user mappings are searched first with a case-insensitive match; a
                // hit updates only that row in the user store and returns.
                DataTable dtObjectActions = elms.GetObjectUserMappings(GenerateActionsDataTable(elms), TemplateId.ToString());

                var row = dtObjectActions.AsEnumerable()
                    .Where(i => UserGroup.Equals(i.Field<string>("UsersGroups"), StringComparison.InvariantCultureIgnoreCase))
                    .FirstOrDefault();

                if (row != null)
                {
                    row["ObjectAction_ReadOnly"] = ReadOnly;
                    row["ObjectAction_Modify"] = Modify;

                    DataTable Table = dtObjectActions.Clone();
                    Table.ImportRow(row);

                    elms.SaveObjectUserMappings(Table, TemplateId.ToString());

                    return;
                }

                // This is reached only when no user row matched; role mappings are searched next,
                // and a name in neither list leaves everything unchanged.
                dtObjectActions = elms.GetObjectRoleMappings(GenerateActionsDataTable(elms), TemplateId.ToString());

                var roleRow = dtObjectActions.AsEnumerable()
                    .Where(i => UserGroup.Equals(i.Field<string>("UsersGroups"), StringComparison.InvariantCultureIgnoreCase))
                    .FirstOrDefault();

                if (roleRow != null)
                {
                    roleRow["ObjectAction_ReadOnly"] = ReadOnly;
                    roleRow["ObjectAction_Modify"] = Modify;

                    // As with the user row, only the changed role row is copied into a column-only
                    // clone and saved.
                    DataTable roleTable = dtObjectActions.Clone();
                    roleTable.ImportRow(roleRow);

                    elms.SaveObjectRoleMappings(roleTable, TemplateId.ToString());
                }
            }
        }

        #region Internal Methods

        /// <summary>
        /// This runs in the same order every time: connect with the session connection string,
        /// initialize the manager, then impersonate the session user on its connection. The caller
        /// owns the returned manager and disposes it with a using block.
        /// </summary>
        internal SourceCode.EnvironmentSettings.Client.EnvironmentSettingsManager GetEnvironmentSettingsManager()
        {
            var esm = new SourceCode.EnvironmentSettings.Client.EnvironmentSettingsManager(false, false);
            esm.ConnectToServer(BrokerBase.SessionConnectionString);
            esm.InitializeSettingsManager(true);
            esm.Connection.ImpersonateSessionUser(BrokerBase);

            return esm;
        }

        /// <summary>
        /// The caller disposes only elms.Connection, through its using blocks; the server object
        /// itself is not disposed there.
        /// </summary>
        internal SourceCode.EnvironmentLibrary.Management.EnvironmentLibraryManagementServer GetManagementServer()
        {
            var elms = new SourceCode.EnvironmentLibrary.Management.EnvironmentLibraryManagementServer(BrokerBase.SessionConnectionString, true);
            elms.Connection.ImpersonateSessionUser(BrokerBase);

            return elms;
        }

        /// <summary>
        /// Both tables need a "Type" column, which GenerateActionsDataTable provides. For 2 user
        /// rows and 1 role row, the result holds 3 rows typed User, User, Group. The user table
        /// itself is modified and becomes the result through the ref parameter.
        /// </summary>
        private static void AddActionsToDataTable(ref DataTable dtObjectActions, DataTable objectMappings, DataTable roleMappings)
        {
            foreach (DataRow dr in objectMappings.Rows)
            {
                dr["Type"] = "User";
            }

            foreach (DataRow dr in roleMappings.Rows)
            {
                dr["Type"] = "Group";
            }

            // Accepting changes before merging makes the merged rows come in as unchanged, and the
            // final AcceptChanges leaves the combined table with no pending edits.
            objectMappings.AcceptChanges();
            roleMappings.AcceptChanges();
            // The tables share the same columns, so the role rows are appended after the user
            // rows.
            objectMappings.Merge(roleMappings);
            objectMappings.AcceptChanges();
            dtObjectActions = objectMappings;
        }

        private static DataTable GenerateActionsDataTable(SourceCode.EnvironmentLibrary.Management.EnvironmentLibraryManagementServer elms)
        {
            // Outside the connected state no schema is built and null is returned, which the
            // mapping calls then receive as their table.
            if (elms.EnvironmentConnectionState == SourceCode.EnvironmentLibrary.Management.EnvironmentLibraryManagementServer.ConnectionState.STATE_CONNECTED)
            {
                var objectActions = elms.GetObjectManagementNames();
                DataTable dt = new DataTable();
                // The table gets UsersGroups first, then one Boolean column per action key, then
                // Type. For action keys ObjectAction_ReadOnly and ObjectAction_Modify, the columns
                // are UsersGroups, ObjectAction_ReadOnly, ObjectAction_Modify, Type.
                dt.Columns.Add("UsersGroups");
                foreach (var oa in objectActions)
                {
                    // Type.GetType("System.Boolean") resolves to the same type as typeof(bool).
                    dt.Columns.Add(oa.Key, Type.GetType("System.Boolean"));
                }

                dt.Columns.Add("Type", Type.GetType("System.String"));
                return dt;
            }

            return null;
        }

        private static DataTable GetObjectActionData(SourceCode.EnvironmentLibrary.Management.EnvironmentLibraryManagementServer elms, string ObjectId)
        {
            if (elms.EnvironmentConnectionState == SourceCode.EnvironmentLibrary.Management.EnvironmentLibraryManagementServer.ConnectionState.STATE_CONNECTED)
            {
                // The same schema table is passed to both mapping reads, and their results are
                // merged and tagged by AddActionsToDataTable.
                DataTable dtObjectActions = GenerateActionsDataTable(elms);
                var objectMapping = elms.GetObjectUserMappings(dtObjectActions, ObjectId);
                var roleMapping = elms.GetObjectRoleMappings(dtObjectActions, ObjectId);
                AddActionsToDataTable(ref dtObjectActions, objectMapping, roleMapping);

                return dtObjectActions;
            }

            // A connection not in the connected state yields null, which callers read from without
            // checking.
            return null;
        }

        #endregion Internal Methods

    }
}
