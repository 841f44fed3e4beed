/*
 * Wraps a set of SQL Server stored procedures that read and write environment settings:
 * environments, templates, fields, field types and plugin types, plus lookups for auto-discover
 * data, server update history, an OAuth resource and realms. Every public method turns its
 * arguments into named SqlParameter objects and hands them, with the connection string captured at
 * construction, to SqlHelper. Readers return the DataSet from ExecuteDataset, and writers call
 * ExecuteNonQuery and return nothing. The connection string is the only state, so calls need no
 * particular order. The class checks no argument itself, and only the two update-history readers
 * branch on their input.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SourceCode.Common.Data;
using SourceCode.Logging;

namespace SourceCode.EnvironmentSettings.Runtime
{
    /// <summary>
    /// Thin data-access class with one method per stored procedure, so adding a procedure call
    /// means copying one of the existing patterns: build parameters, then call ExecuteDataset for a
    /// read or ExecuteNonQuery for a write.
    /// </summary>
    public class EnvironmentSettingsDataLayer
    {
        /// <summary>
        /// Set once by the constructor and never changed afterwards; the class holds no connection
        /// of its own and passes this string to SqlHelper on every call.
        /// </summary>
        private string _ConnectionString = "";
        /// <summary>
        /// Stores the string exactly as given, with no check for null or empty, so a bad value only
        /// surfaces when the first method runs a procedure.
        /// </summary>
        public EnvironmentSettingsDataLayer(string ConnectionString)
        {
            this._ConnectionString = ConnectionString;
        }

        /// <summary>
        /// Calls the procedure with no parameters and returns whatever tables it produces; the
        /// caller must pick the rows out of the DataSet.
        /// </summary>
        public DataSet GetDefaultEnvironment()
            {
                return SqlHelper.ExecuteDataset(_ConnectionString, System.Data.CommandType.StoredProcedure, "[Environment].[GetDefaultEnvironment]");
            }
        /// <summary>
        /// Unlike the bracketed, schema-qualified names elsewhere, the k-prefixed procedure names
        /// carry no schema, so SQL Server resolves them through the connecting login's default
        /// schema.
        /// </summary>
        public DataSet GetEnvironmentData()
        {
            return SqlHelper.ExecuteDataset(_ConnectionString, System.Data.CommandType.StoredProcedure, "kGetEnvironmentData");
        }


        public DataSet GetEnvironmentPluginTypes()
        {
            return SqlHelper.ExecuteDataset(_ConnectionString, System.Data.CommandType.StoredProcedure, "kGetPluginTypes");
        }

        public DataSet GetEnvironmentFieldTypes()
        {
            return SqlHelper.ExecuteDataset(_ConnectionString, System.Data.CommandType.StoredProcedure, "kGetFieldTypes");
        }

        /// <summary>
        /// Runs the same procedure with the same two parameters as GetEnvironmentFieldData, so both
        /// return identical results; the attribute only makes the compiler warn callers of this
        /// name.
        /// </summary>
        [Obsolete("This method is obselete. Use GetEnvironmentFieldData(string EnvironmentId, string FieldTypeId) instead")]
        public DataSet GetEnvironmentFields(string EnvironmentId, string FieldTypeId)
        {
            SqlParameter paramEnvironmentId = new SqlParameter("@EnvironmentId", EnvironmentId);
            SqlParameter paramFieldTypeId = new SqlParameter("@FieldTypeId", FieldTypeId);
            return SqlHelper.ExecuteDataset(_ConnectionString, System.Data.CommandType.StoredProcedure, "[Environment].[GetEnvironmentFieldData]", paramEnvironmentId, paramFieldTypeId);
        }

        /// <summary>
        /// Both ids travel as strings, and ADO.NET infers the parameter type from the value, so
        /// they are sent as text and any conversion to another type happens inside the procedure.
        /// </summary>
        public DataSet GetEnvironmentFieldData(string EnvironmentId, string FieldTypeId)
        {
            SqlParameter paramEnvironmentId = new SqlParameter("@EnvironmentId", EnvironmentId);
            SqlParameter paramFieldTypeId = new SqlParameter("@FieldTypeId", FieldTypeId);
            return SqlHelper.ExecuteDataset(_ConnectionString, System.Data.CommandType.StoredProcedure, "[Environment].[GetEnvironmentFieldData]", paramEnvironmentId, paramFieldTypeId);
        }

        public DataSet GetEnvironmentFieldByName(string environmentId, string fieldName)
        {
            SqlParameter paramEnvironmentId = new SqlParameter("@EnvironmentId", environmentId);
            SqlParameter paramFieldName = new SqlParameter("@FieldName", fieldName);
            return SqlHelper.ExecuteDataset(_ConnectionString, System.Data.CommandType.StoredProcedure, "[Environment].[GetEnvironmentFieldByName]", paramEnvironmentId, paramFieldName);
        }

        /// <summary>
        /// Takes no parameters, so the procedure alone decides which field data is exposed for
        /// auto-discover.
        /// </summary>
        public DataSet GetEnvironmentFieldDataForAutoDiscover()
        {
            return SqlHelper.ExecuteDataset(_ConnectionString, System.Data.CommandType.StoredProcedure, "[Environment].[GetEnvironmentFieldDataForAutoDiscover]");
        }

        /// <summary>
        /// Same no-parameter pattern as the auto-discover field query, returning the product
        /// version rows the procedure selects.
        /// </summary>
        public DataSet GetProductVersionsForAutoDiscover()
        {
            return SqlHelper.ExecuteDataset(_ConnectionString, System.Data.CommandType.StoredProcedure, "[Environment].[GetProductVersionsForAutoDiscover]");
        }

        public DataSet GetServerUpdateHistoryInfo(int? maxResults)
        {
            if (maxResults != null && maxResults > 0 )
            {
                // The nullable int is known to hold a value here, so the boxed value handed to
                // SqlParameter is a plain int and the parameter is typed from it.
                SqlParameter paramSearchFilter = new SqlParameter("@Top", maxResults);
                return SqlHelper.ExecuteDataset(_ConnectionString, System.Data.CommandType.StoredProcedure, "[HostServer].[GetUpdateHistory]", paramSearchFilter);
            }
            else
                return SqlHelper.ExecuteDataset(_ConnectionString, System.Data.CommandType.StoredProcedure, "[HostServer].[GetUpdateHistory]");
        }
        
        public DataSet GetServerUpdateHistoryInfoFiltered(int? maxResults)
        {
            if (maxResults != null && maxResults != 0)
            {
                SqlParameter paramSearchFilter = new SqlParameter("@Top", maxResults);
                return SqlHelper.ExecuteDataset(_ConnectionString, System.Data.CommandType.StoredProcedure, "[HostServer].[GetUpdateHistoryFiltered]", paramSearchFilter);
            }
            else
                return SqlHelper.ExecuteDataset(_ConnectionString, System.Data.CommandType.StoredProcedure, "[HostServer].[GetUpdateHistoryFiltered]");
        }

        /// <summary>
        /// Reads from the Authorization schema with no parameters and returns the procedure's
        /// result unchanged.
        /// </summary>
        public DataSet GetAuthResourceForAad()
        {
            return SqlHelper.ExecuteDataset(_ConnectionString, System.Data.CommandType.StoredProcedure, "[Authorization].[GetOAuthResourceForAad]");
        }

        /// <summary>
        /// Returns the realm rows from the Identity schema procedure; no filter is passed.
        /// </summary>
        public DataSet GetRelyingPartyRealmsForAutoDiscover()
        {
            return SqlHelper.ExecuteDataset(_ConnectionString, System.Data.CommandType.StoredProcedure, "[Identity].[GetRealms]");
        }

        /// <summary>
        /// Mirrors GetEnvironmentFieldData but keys the lookup by template id instead of
        /// environment id.
        /// </summary>
        public DataSet GetTemplateFields(string TemplateId, string FieldTypeId)
        {
            SqlParameter paramTemplateId = new SqlParameter("@TemplateId", TemplateId);
            SqlParameter paramFieldTypeId = new SqlParameter("@FieldTypeId", FieldTypeId);
            return SqlHelper.ExecuteDataset(_ConnectionString, System.Data.CommandType.StoredProcedure, "kGetTemplateFieldData", paramTemplateId, paramFieldTypeId);
        }

        /// <summary>
        /// Writes a new environment row; the modify time and user name come from the caller, so
        /// this method sets no timestamp or user of its own.
        /// </summary>
        public void AddEnvironment(string EnvironmentId, string TemplateId, string EnvironmentName, string EnvironmentDescription,
            bool IsDefault, string UserFullName, DateTime ModifyTime)
        {
            // With CommandType.StoredProcedure, ADO.NET binds parameters by name, so the order in
            // the argument list does not matter but each name must match the procedure's parameter
            // exactly.
            SqlParameter paramEnvironmentId = new SqlParameter("@EnvironmentId", EnvironmentId);
            SqlParameter paramTemplateId = new SqlParameter("@TemplateId", TemplateId);
            SqlParameter paramEnvironmentName = new SqlParameter("@EnvironmentName", EnvironmentName);
            SqlParameter paramEnvironmentDescription = new SqlParameter("@EnvironmentDescription", EnvironmentDescription);
            // The bool is boxed and sent as a bit value.
            SqlParameter paramIsDefault = new SqlParameter("@IsDefault", IsDefault);
            SqlParameter paramUserFullName = new SqlParameter("@UserFullName", UserFullName);
            SqlParameter paramModifyTime = new SqlParameter("@ModifyTime", ModifyTime);
            SqlHelper.ExecuteNonQuery(_ConnectionString, CommandType.StoredProcedure, "kAddEnvironment", paramEnvironmentId, paramTemplateId, paramEnvironmentName,
                paramEnvironmentDescription, paramIsDefault, paramUserFullName, paramModifyTime);
        }

        public void AddTemplate(string TemplateId, string TemplateName, string TemplateDescription,
            bool IsDefault, string UserFullName, DateTime SyncTime)
        {
            SqlParameter paramTemplateId = new SqlParameter("@TemplateId", TemplateId);
            SqlParameter paramTemplateName = new SqlParameter("@TemplateName", TemplateName);
            SqlParameter paramTemplateDescription = new SqlParameter("@TemplateDescription", TemplateDescription);
            SqlParameter paramIsDefault = new SqlParameter("@IsDefault", IsDefault);
            SqlParameter paramUserFullName = new SqlParameter("@UserFullName", UserFullName);
            SqlParameter paramModifyTime = new SqlParameter("@ModifyTime", SyncTime);
            SqlHelper.ExecuteNonQuery(_ConnectionString, CommandType.StoredProcedure, "kAddTemplate", paramTemplateId, paramTemplateName,
                paramTemplateDescription, paramIsDefault, paramUserFullName, paramModifyTime);
        }


        public void AddField(string FieldId, string TemplateId, string EnvironmentId, string FieldTypeId, bool IsDefault,
            string FieldName, string FieldDescription, string FieldValue, string UserFullName, DateTime ModifyTime)
        {
            SqlParameter paramFieldId = new SqlParameter("@FieldId", FieldId);
            SqlParameter paramTemplateId = new SqlParameter("@TemplateId", TemplateId);
            SqlParameter paramEnvironmentId = new SqlParameter("@EnvironmentId", EnvironmentId);
            SqlParameter paramTypeId = new SqlParameter("@TypeId", FieldTypeId);
            SqlParameter paramIsDefault = new SqlParameter("@IsDefault", IsDefault);
            SqlParameter paramFieldName = new SqlParameter("@FieldName", FieldName);
            SqlParameter paramFieldDescription = new SqlParameter("@FieldDescription", FieldDescription);
            SqlParameter paramFieldValue = new SqlParameter("@FieldValue", FieldValue);
            SqlParameter paramUserFullName = new SqlParameter("@UserFullName", UserFullName);
            SqlParameter paramModifyTime = new SqlParameter("@ModifyTime", ModifyTime);
            SqlHelper.ExecuteNonQuery(_ConnectionString, CommandType.StoredProcedure, "kAddField", paramFieldId, paramTemplateId, paramEnvironmentId,
                paramTypeId, paramIsDefault, paramFieldName, paramFieldDescription, paramFieldValue, paramUserFullName, paramModifyTime);
        }

        public void AddFieldType(string FieldTypeId, string PluginTypeId, string FieldName, string FieldType, string FieldAssembly,
            string FieldTypeDescription, bool AddedByDefault)
        {
            SqlParameter paramFieldTypeId = new SqlParameter("@FieldTypeId", FieldTypeId);
            SqlParameter paramPluginId = new SqlParameter("@PluginId", PluginTypeId);
            SqlParameter paramFriendlyName = new SqlParameter("@FriendlyName", FieldName);
            SqlParameter paramTypeName = new SqlParameter("@TypeName", FieldType);
            SqlParameter paramTypeAssembly = new SqlParameter("@TypeAssembly", FieldAssembly);
            SqlParameter paramTypeDescription = new SqlParameter("@TypeDescription", FieldTypeDescription);
            SqlParameter paramIsAddedByDefault = new SqlParameter("@IsAddedByDefault", AddedByDefault);
            SqlHelper.ExecuteNonQuery(_ConnectionString, CommandType.StoredProcedure, "kAddFieldType", paramFieldTypeId, paramPluginId,
                paramFriendlyName, paramTypeName, paramTypeAssembly, paramTypeDescription, paramIsAddedByDefault);
        }

        /// <summary>
        /// Registers a plugin type by id, display name, type name, description and assembly; note
        /// that TypeAssembly comes last here but before PluginDescription in UpdatePluginType.
        /// </summary>
        public void AddPluginType(string PluginId, string FriendlyName, string TypeName, string PluginDescription, string TypeAssembly)
        {
            SqlParameter paramPluginId = new SqlParameter("@PluginId", PluginId);
            SqlParameter paramFriendlyName = new SqlParameter("@FriendlyName", FriendlyName);
            SqlParameter paramTypeName = new SqlParameter("@TypeName", TypeName);
            SqlParameter paramPluginDescription = new SqlParameter("@PluginDescription", PluginDescription);
            SqlParameter paramTypeAssembly = new SqlParameter("@TypeAssembly", TypeAssembly);
            SqlHelper.ExecuteNonQuery(_ConnectionString, CommandType.StoredProcedure, "kAddPluginType", paramPluginId, paramFriendlyName,
                paramTypeName, paramPluginDescription, paramTypeAssembly);
        }

        /// <summary>
        /// Takes the same ten arguments and sends the same parameter names as AddField, so the two
        /// calls differ only in which procedure runs.
        /// </summary>
        public void UpdateField(string FieldId, string TemplateId, string EnvironmentId, string FieldTypeId, bool IsDefault,
            string FieldName, string FieldDescription, string FieldValue, string UserFullName, DateTime ModifyTime)
        {
            SqlParameter paramFieldId = new SqlParameter("@FieldId", FieldId);
            SqlParameter paramTemplateId = new SqlParameter("@TemplateId", TemplateId);
            SqlParameter paramEnvironmentId = new SqlParameter("@EnvironmentId", EnvironmentId);
            SqlParameter paramTypeId = new SqlParameter("@TypeId", FieldTypeId);
            SqlParameter paramIsDefault = new SqlParameter("@IsDefault", IsDefault);
            SqlParameter paramFieldName = new SqlParameter("@FieldName", FieldName);
            SqlParameter paramFieldDescription = new SqlParameter("@FieldDescription", FieldDescription);
            SqlParameter paramFieldValue = new SqlParameter("@FieldValue", FieldValue);
            SqlParameter paramUserFullName = new SqlParameter("@UserFullName", UserFullName);
            SqlParameter paramModifyTime = new SqlParameter("@ModifyTime", ModifyTime);
            SqlHelper.ExecuteNonQuery(_ConnectionString, CommandType.StoredProcedure, "kUpdateField", paramFieldId, paramTemplateId, paramEnvironmentId,
                paramTypeId, paramIsDefault, paramFieldName, paramFieldDescription, paramFieldValue, paramUserFullName, paramModifyTime);
        }

        /// <summary>
        /// Same seven parameters as AddFieldType, but here the argument names already match the
        /// procedure's parameter names.
        /// </summary>
        public void UpdateFieldType(string FieldTypeId, string PluginId, string FriendlyName, string TypeName, string TypeAssembly,
            string TypeDescription, bool IsAddedByDefault)
        {
            SqlParameter paramFieldTypeId = new SqlParameter("@FieldTypeId", FieldTypeId);
            SqlParameter paramPluginId = new SqlParameter("@PluginId", PluginId);
            SqlParameter paramFriendlyName = new SqlParameter("@FriendlyName", FriendlyName);
            SqlParameter paramTypeName = new SqlParameter("@TypeName", TypeName);
            SqlParameter paramTypeAssembly = new SqlParameter("@TypeAssembly", TypeAssembly);
            SqlParameter paramTypeDescription = new SqlParameter("@TypeDescription", TypeDescription);
            SqlParameter paramIsAddedByDefault = new SqlParameter("@IsAddedByDefault", IsAddedByDefault);
            SqlHelper.ExecuteNonQuery(_ConnectionString, CommandType.StoredProcedure, "kUpdateFieldType", paramFieldTypeId, paramPluginId,
                paramFriendlyName, paramTypeName, paramTypeAssembly, paramTypeDescription, paramIsAddedByDefault);
        }

        /// <summary>
        /// Argument order differs from AddPluginType: TypeAssembly comes before PluginDescription,
        /// and since both are strings a swapped call still compiles, so callers must check
        /// positions.
        /// </summary>
        public void UpdatePluginType(string PluginId, string FriendlyName, string TypeName, string TypeAssembly, string PluginDescription)
        {
            SqlParameter paramPluginId = new SqlParameter("@PluginId", PluginId);
            SqlParameter paramFriendlyName = new SqlParameter("@FriendlyName", FriendlyName);
            SqlParameter paramTypeName = new SqlParameter("@TypeName", TypeName);
            SqlParameter paramTypeAssembly = new SqlParameter("@TypeAssembly", TypeAssembly);
            SqlParameter paramPluginDescription = new SqlParameter("@PluginDescription", PluginDescription);
            SqlHelper.ExecuteNonQuery(_ConnectionString, CommandType.StoredProcedure, "kUpdatePluginType", paramPluginId, paramFriendlyName,
                paramTypeName, paramTypeAssembly, paramPluginDescription);
        }

        /// <summary>
        /// Shares its full signature with AddEnvironment; whether IsDefault affects other
        /// environments is decided by the procedure, not here.
        /// </summary>
        public void UpdateEnvironment(string EnvironmentId, string TemplateId, string EnvironmentName, string EnvironmentDescription,
            bool IsDefault, string UserFullName, DateTime ModifyTime)
        {
            SqlParameter paramEnvironmentId = new SqlParameter("@EnvironmentId", EnvironmentId);
            SqlParameter paramTemplateId = new SqlParameter("@TemplateId", TemplateId);
            SqlParameter paramEnvironmentName = new SqlParameter("@EnvironmentName", EnvironmentName);
            SqlParameter paramEnvironmentDescription = new SqlParameter("@EnvironmentDescription", EnvironmentDescription);
            SqlParameter paramIsDefault = new SqlParameter("@IsDefault", IsDefault);
            SqlParameter paramUserFullName = new SqlParameter("@UserFullName", UserFullName);
            SqlParameter paramModifyTime = new SqlParameter("@ModifyTime", ModifyTime);
            SqlHelper.ExecuteNonQuery(_ConnectionString, CommandType.StoredProcedure, "kUpdateEnvironment", paramEnvironmentId, paramTemplateId, paramEnvironmentName,
                paramEnvironmentDescription, paramIsDefault, paramUserFullName, paramModifyTime);
        }

        public void UpdateTemplate(string TemplateId, string TemplateName, string TemplateDescription,
            bool IsDefault, string UserFullName, DateTime ModifyTime)
        {
            SqlParameter paramTemplateId = new SqlParameter("@TemplateId", TemplateId);
            SqlParameter paramTemplateName = new SqlParameter("@TemplateName", TemplateName);
            SqlParameter paramTemplateDescription = new SqlParameter("@TemplateDescription", TemplateDescription);
            SqlParameter paramIsDefault = new SqlParameter("@IsDefault", IsDefault);
            SqlParameter paramUserFullName = new SqlParameter("@UserFullName", UserFullName);
            SqlParameter paramModifyTime = new SqlParameter("@ModifyTime", ModifyTime);
            SqlHelper.ExecuteNonQuery(_ConnectionString, CommandType.StoredProcedure, "kUpdateTemplate", paramTemplateId, paramTemplateName,
                paramTemplateDescription, paramIsDefault, paramUserFullName, paramModifyTime);
        }

        /// <summary>
        /// Passes the field together with its environment, template and type ids, so the procedure
        /// receives the full scope the default flag applies to, plus the user name and modify time.
        /// </summary>
        public void MarkFieldAsDefault(string FieldId, string EnvironmentId, string TemplateId, string FieldTypeId,
            string UserFullName, DateTime ModifyTime)
        {
            SqlParameter paramFieldId = new SqlParameter("@FieldId", FieldId);
            SqlParameter paramEnvironmentId = new SqlParameter("@EnvironmentId", EnvironmentId);
            SqlParameter paramTemplateId = new SqlParameter("@TemplateId", TemplateId);
            SqlParameter paramTypeId = new SqlParameter("@TypeId", FieldTypeId);
            SqlParameter paramUserFullName = new SqlParameter("@UserFullName", UserFullName);
            SqlParameter paramModifyTime = new SqlParameter("@ModifyTime", ModifyTime);
            SqlHelper.ExecuteNonQuery(_ConnectionString, CommandType.StoredProcedure, "kMarkFieldAsDefault", paramFieldId, paramEnvironmentId,
                paramTemplateId, paramTypeId, paramUserFullName, paramModifyTime);
        }

        /// <summary>
        /// Deletes by id alone; any effect on dependent rows belongs to the procedure, and this
        /// method returns no sign of whether a row existed.
        /// </summary>
        public void RemoveField(string FieldId)
        {
            SqlParameter paramFieldId = new SqlParameter("@FieldId", FieldId);
            SqlHelper.ExecuteNonQuery(_ConnectionString, CommandType.StoredProcedure, "kRemoveField", paramFieldId);
        }

        public void RemoveFieldType(string FieldTypeId)
        {
            SqlParameter paramFieldTypeId = new SqlParameter("@FieldTypeId", FieldTypeId);
            SqlHelper.ExecuteNonQuery(_ConnectionString, CommandType.StoredProcedure, "kRemoveFieldType", paramFieldTypeId);
        }

        public void RemovePluginType(string PluginTypeId)
        {
            SqlParameter paramPluginTypeId = new SqlParameter("@PluginTypeId", PluginTypeId);
            SqlHelper.ExecuteNonQuery(_ConnectionString, CommandType.StoredProcedure, "kRemovePluginType", paramPluginTypeId);
        }

        /// <summary>
        /// Removes an environment by id only, with no user or time recorded, unlike the add and
        /// update calls.
        /// </summary>
        public void RemoveEnvironment(string EnvironmentId)
        {
            SqlParameter paramEnvironmentId = new SqlParameter("@EnvironmentId", EnvironmentId);
            SqlHelper.ExecuteNonQuery(_ConnectionString, CommandType.StoredProcedure, "kRemoveEnvironment", paramEnvironmentId);
        }

        public void RemoveTemplate(string TemplateId)
        {
            SqlParameter paramTemplateId = new SqlParameter("@TemplateId", TemplateId);
            SqlHelper.ExecuteNonQuery(_ConnectionString, CommandType.StoredProcedure, "kRemoveTemplate", paramTemplateId);
        }
    }
}
