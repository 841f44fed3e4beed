/*
 * Inserts or updates one row of [HostServer].[HostServerSetting], keyed by SettingName, in the
 * database given by ConnectionString. Execute builds a single IF EXISTS UPDATE ELSE INSERT batch
 * from the quote-escaped name and value, and returns false when the query reports an error.
 */
using System;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.SQL;
namespace SourceCode.Install.Package.Actions
{
    /// <summary>
    /// This action will set an install setting
    /// </summary>
    public class SetInstallSetting : ActionBase
    {
        /// <summary>
        /// This function inserts or updates the install setting
        /// </summary>
        public override bool Execute(ITarget target)
        {
            bool result = true;
            Log.WriteIndent("Start");

            Target t = target as Target;
            // These reads sit outside the try, so a target that is not a Target raises
            // NullReferenceException to the caller instead of returning false.
            var connectionString = t.GetValue(TargetParameters["ConnectionString"]);

            // Single quotes are doubled for the SQL literals; a null value interpolates as an
            // empty string, so a missing SettingName matches and stores Name ''.
            var settingName = t.GetValue(TargetParameters["SettingName"])?.Replace("'", "''");
            var settingValue = t.GetValue(TargetParameters["SettingValue"])?.Replace("'", "''");

            try
            {

                // The value is written as an N'' Unicode literal, while the name is compared and
                // inserted as a non-Unicode literal.
                DBQuery.RunQuery($"IF EXISTS(SELECT * from [HostServer].[HostServerSetting] where [Name]='{settingName}') " +
                    $"BEGIN " +
                    $"UPDATE [HostServer].[HostServerSetting] SET[Value] = N'{settingValue}' WHERE [Name] = '{settingName}' " +
                    $"END " +
                    $"ELSE " +
                    $" BEGIN " +
                    $"INSERT INTO [HostServer].[HostServerSetting] ([Name],[Value]) VALUES('{settingName}', N'{settingValue}') " +
                    $"END ",
                    connectionString);
                // A non-empty DBQuery.LastException is rethrown so the catch logs it and sets
                // result to false.
                if (!string.IsNullOrEmpty(DBQuery.LastException))
                {
                    throw new Exception(DBQuery.LastException);
                }
            }
            catch (Exception ex)
            {
                result = false;
                Log.WriteError($"Could not set install setting: {ex}");
            }

            Log.WriteUnindent($"End: Result: {result}");
            return result;
        }

        /// <summary>
        /// Specification for the action created.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection {

            new TargetParameter("ConnectionString", true)
            {
                DefaultValue = "[HOSTSERVERCONNECTIONSTRING]",
                DesiredvalueType = DesiredValueType.SqlConnectionString
            },

            new TargetParameter("SettingName", true)
            {
                Required=true
             },

            new TargetParameter("SettingValue", true)
            {
                Required = true
            }
        };

    }
}
