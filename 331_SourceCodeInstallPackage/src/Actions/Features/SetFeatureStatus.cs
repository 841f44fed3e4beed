/*
 * Sets a feature's active status in the host server database through the
 * [HostServer].[SetFeatureStatus] stored procedure. The feature name, IsActive and
 * IsActiveCondition come from the target, and both flags are evaluated by
 * PackageHelper.ConditionValid before being sent. Any failure, including one DBQuery reports only
 * in LastException, is logged and makes Execute return false.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.SQL;

namespace SourceCode.Install.Package.Actions.Features
{
    public class SetFeatureStatus : ActionBase
    {
        /// <summary>
        /// IsActiveCondition has a default of false, so a target can leave it out.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection()
        {
            new TargetParameter("FeatureName") { Required = true },
            new TargetParameter("IsActive") { Required = true },
            new TargetParameter("IsActiveCondition") { Required = true, DefaultValue = "false"},
            new TargetParameter("ConnectionString") { DefaultValue = "[HOSTSERVERCONNECTIONSTRING]", DesiredvalueType = DesiredValueType.SqlConnectionString, Required = true }
        };

        public override bool Execute(Targets.Target target)
        {
            Log.WriteIndent($"Start SetFeatureStatus '{target?.ID}'");
            bool success = false;

            try
            {
                var isActive = PackageHelper.ConditionValid(target.GetValue(TargetParameters["IsActive"], true));
                var isActiveCondition = PackageHelper.ConditionValid(target.GetValue(TargetParameters["IsActiveCondition"], true));
                var query = "EXEC [HostServer].[SetFeatureStatus] @featureName, @isActive, @isActiveCondition;";
                var parameters = new[]
                {
                    new SqlParameter { ParameterName = "@featureName", Value = target.GetValue(TargetParameters["FeatureName"], true) ?? string.Empty },
                    new SqlParameter { ParameterName = "@isActive", Value = isActive },
                    new SqlParameter { ParameterName = "@isActiveCondition", Value = isActiveCondition }
                };

                DBQuery.RunQuery(query, target.GetValue(TargetParameters["ConnectionString"], true), commandType: CommandType.Text, parameters: parameters);

                // LastException is rethrown so that the one catch handles both thrown and reported
                // database errors.
                if (!string.IsNullOrEmpty(DBQuery.LastException))
                    throw new Exception(DBQuery.LastException);

                success = true;
            }
            catch (Exception ex)
            {
                Log.WriteError($"Failed: {ex}");
                success = false;
            }

            Log.WriteUnindent($"Finish SetFeatureStatus '{target?.ID}'. Successful: {success}");
            return success;
        }
    }
}
