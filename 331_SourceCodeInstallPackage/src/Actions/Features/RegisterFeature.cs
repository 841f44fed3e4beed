/*
 * Registers a feature in the host server database by calling the [HostServer].[RegisterFeature]
 * stored procedure. The feature name, display name, description and active flag are read from the
 * target. Execute logs the start and finish around the call and returns false on any failure,
 * including errors DBQuery reports only through LastException.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.SQL;

namespace SourceCode.Install.Package.Actions.Features
{
    public class RegisterFeature : ActionBase
    {
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection()
        {
            new TargetParameter("FeatureName") { Required = true },
            new TargetParameter("DisplayName") { Required = true },
            new TargetParameter("Description") { Required = true },
            new TargetParameter("IsActive") { Required = true },
            new TargetParameter("ConnectionString") { DefaultValue = "[HOSTSERVERCONNECTIONSTRING]", DesiredvalueType = DesiredValueType.SqlConnectionString, Required = true }
        };

        public override bool Execute(Targets.Target target)
        {
            Log.WriteIndent($"Start RegisterFeature '{target?.ID}'");
            bool success = false;

            try
            {
                bool isActive;

                // TryParse ignores case and surrounding whitespace; any other text, such as yes or
                // 1, leaves isActive false without raising an error.
                bool.TryParse(target.GetValue(TargetParameters["IsActive"], true), out isActive);

                var query = "EXEC [HostServer].[RegisterFeature] @featureName, @displayName, @description, @isActive;";
                // Null text values are sent as empty strings rather than as NULL parameters.
                var parameters = new[]
                {
                    new SqlParameter { ParameterName = "@featureName", Value = target.GetValue(TargetParameters["FeatureName"], true) ?? string.Empty },
                    new SqlParameter { ParameterName = "@displayName", Value = target.GetValue(TargetParameters["DisplayName"], true) ?? string.Empty },
                    new SqlParameter { ParameterName = "@description", Value = target.GetValue(TargetParameters["Description"], true) ?? string.Empty },
                    new SqlParameter { ParameterName = "@isActive", Value = isActive }
                };

                DBQuery.RunQuery(query, target.GetValue(TargetParameters["ConnectionString"], true), commandType: CommandType.Text, parameters: parameters);

                // DBQuery reports failure through LastException rather than by throwing, so the
                // message is rethrown here to reach the single catch that logs it and sets the
                // result.
                if (!string.IsNullOrEmpty(DBQuery.LastException))
                    throw new Exception(DBQuery.LastException);

                success = true;
            }
            catch (Exception ex)
            {
                Log.WriteError($"Failed: {ex}");
                success = false;
            }

            Log.WriteUnindent($"Finish RegisterFeature '{target?.ID}'. Successful: {success}");
            return success;
        }
    }
}
