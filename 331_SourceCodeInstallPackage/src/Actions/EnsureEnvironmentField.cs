/*
 * Adds or updates an environment field in the host SQL Server database, for each of two fixed
 * environment ids under one fixed template id. Execute reads the target parameters. When
 * EnsureTypeOnly is set, it first checks whether any field of the given type whose name starts
 * with FieldName already has a value, and skips writing if so. Otherwise SetEnvironmentField
 * checks, per environment, whether the field id already has a value and calls the update or the
 * add stored procedure accordingly. Errors while writing are only logged, so Execute returns false
 * only for parsing or lookup errors.
 */
using System;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using System.Data.SqlClient;
using System.Data;

namespace SourceCode.Install.Package.Actions
{
    public class EnsureEnvironmentField : ActionBase
    {
        /// <summary>
        /// True when any FieldValue row links this field id to the environment. Null ids are sent
        /// as empty strings, and the check uses its own connection, separate from the write.
        /// </summary>
        private bool FieldExists(string fieldName, string environmentId, string connectionString)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand command = new SqlCommand("SELECT 1 FROM [Environment].[FieldValue] WHERE [FieldId] = @FieldId AND [EnvironmentID] = @EnvironmentId", conn))
            {
                command.Parameters.AddWithValue("@FieldId", fieldName ?? string.Empty);
                command.Parameters.AddWithValue("@EnvironmentId", environmentId ?? string.Empty);
                conn.Open();
                return command.ExecuteScalar() != null;
            }
        }

        /// <summary>
        /// Matches on type and name prefix, because the LIKE pattern is FieldName followed by '%'.
        /// For example, "Url" also matches "UrlBackup", and '%' or '_' inside the name act as
        /// wildcards.
        /// </summary>
        private bool FieldValueExists(string fieldTypeId, string fieldName, string connectionString)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand command = new SqlCommand("SELECT 1 FROM [Environment].[Field] as F INNER JOIN [Environment].[FieldValue] as V on F.FieldId = V.FieldId WHERE F.TypeId = @TypeId AND F.FieldName like @FieldName + '%'", conn))
            {
                command.Parameters.AddWithValue("@TypeId", fieldTypeId ?? string.Empty);
                command.Parameters.AddWithValue("@FieldName", fieldName ?? string.Empty);
                conn.Open();
                return command.ExecuteScalar() != null;
            }
        }

        /// <summary>
        /// Each environment gets its own connection and its own try block, so a failure in the
        /// first environment does not stop the second. rowsAffected keeps only the count from the
        /// last environment.
        /// </summary>
        private void SetEnvironmentField(string fieldId, string fieldName, string fieldDescription, string fieldValue, bool isDefault, string typeId, string connectionString)
        {
            Log.WriteIndent("Start SetEnvironmentField");
            Log.Write("Type ID: '{0}'", typeId);
            Log.Write("Template ID: '{0}'", "CFAEF87A-FF85-47D4-8BA0-E3C93EFD8D5F");
            Log.Write("fieldID: '{0}'", fieldId);
            // Trim throws on a null name; that exception escapes to Execute's catch and fails the
            // action.
            fieldName = fieldName.Trim();
            Log.Write("fieldName: '{0}'", fieldName);
            Log.Write("fieldDescription: '{0}'", fieldDescription);
            Log.Write("fieldValue: '{0}'", fieldValue);
            Log.Write("isDefault: '{0}'", isDefault);
            int rowsAffected = 0;
            string[] environmentIds = new [] { "1BDA9DED-B8F9-404D-A8D9-801A195D16F9", "1BDA9DED-B8F9-404D-A8D9-E3C93EFD8D5F" };
            foreach (string environmentId in environmentIds)
            {
                Log.Write("Environment ID: {0}", environmentId);
                bool fieldExists = FieldExists(fieldId, environmentId, connectionString);

                try
                {
                    using (SqlConnection conn = new SqlConnection(connectionString))
                    {
                        // The procedure is chosen per environment from the FieldExists result, so
                        // the same field can be updated in one environment and added in the other.
                        using (SqlCommand command = new SqlCommand()
                        {
                            Connection = conn,
                            CommandType = CommandType.StoredProcedure,
                            CommandText = fieldExists ? "[Environment].[UpdateField]" : "[Environment].[AddField]"
                        })
                        {
                            command.Parameters.AddWithValue("@FieldId", fieldId);
                            command.Parameters.AddWithValue("@TemplateId", "CFAEF87A-FF85-47D4-8BA0-E3C93EFD8D5F");
                            command.Parameters.AddWithValue("@EnvironmentId", environmentId);
                            command.Parameters.AddWithValue("@TypeId", typeId);
                            command.Parameters.AddWithValue("@IsDefault", isDefault);
                            command.Parameters.AddWithValue("@FieldName", fieldName);
                            command.Parameters.AddWithValue("@FieldDescription", fieldDescription);
                            command.Parameters.AddWithValue("@FieldValue", fieldValue);
                            command.Parameters.AddWithValue("@UserFullName", @"K2Workflow\Installer");
                            // The time is local time, not UTC.
                            command.Parameters.AddWithValue("@ModifyTime", DateTime.Now);
                            conn.Open();
                            rowsAffected = command.ExecuteNonQuery();
                        }
                        conn.Close();
                    }
                }
                catch (Exception ex)
                {
                    Log.Write("Could not add environment Field, Exception: {0}", ex.ToString());
                }

            }
            Log.WriteUnindent("End SetEnvironmentField. Result: {0}", rowsAffected);

        }

        /// <summary>
        /// FieldId's default GUID is generated once, when the action object is constructed, not on
        /// each Execute call.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("ConnectionString", true) { DefaultValue = "[HOSTSERVERCONNECTIONSTRING]",  DesiredvalueType = DesiredValueType.K2ConnectionString},
            new TargetParameter("FieldId", true) { Required = false, DefaultValue = Guid.NewGuid().ToString()},
            new TargetParameter("FieldName", true) { Required =  true},
            new TargetParameter("FieldTypeId" , true) { Required = true},
            new TargetParameter("FieldValue", true) { Required =  false, DefaultValue = string.Empty},
            new TargetParameter("FieldDescription", true) { Required = true},
            new TargetParameter("Default", true) { Required = false, DefaultValue = false},
            new TargetParameter("EnsureTypeOnly", true) { Required =  true, DefaultValue = false }
        };

        public override bool Execute(ITarget target)
        {
            Log.WriteIndent("Start Ensure Environment Field");
            var success = true;
            try
            {
                Target t = target as Target;
                var connectionString = t.GetValue(TargetParameters["ConnectionString"]);
                var fieldId = t.GetValue(TargetParameters["FieldId"]);
                var fieldName = t.GetValue(TargetParameters["FieldName"]);
                var fieldTypeId = t.GetValue(TargetParameters["FieldTypeId"]);
                var fieldValue = t.GetValue(TargetParameters["FieldValue"]);
                var fieldDescription = t.GetValue(TargetParameters["FieldDescription"]);
                // bool.Parse accepts only "true" or "false" in any case; any other value throws,
                // is caught below and fails the action.
                var isDefault = bool.Parse(t.GetValue(TargetParameters["Default"]));
                var ensureTypeOnly = bool.Parse(t.GetValue(TargetParameters["EnsureTypeOnly"]));

                var create = true;          
                if (ensureTypeOnly)
                {
                    Log.Write("Only ensure the field exists if it does not.");
                    // When a matching field value exists, nothing is written, even if the
                    // description or value differ.
                    if (FieldValueExists(fieldTypeId, fieldName, connectionString))
                    {
                        Log.Write("Field already exists, skip.");
                        create = false;
                    }
                    else
                    {
                        Log.Write("Field does not exist, create.");
                    }
                }

                if (create)
                {
                    SetEnvironmentField(fieldId, fieldName, fieldDescription, fieldValue, isDefault, fieldTypeId, connectionString);
                }

            }
            catch (Exception ex)
            {
                Log.WriteError(string.Format("Could not ensure environment field {0}", ex));
                success = false;
            }
            Log.WriteUnindent("End Ensure Environment Field");
            return success;
        }

        public EnsureEnvironmentField()
        {
        }
    }
}
