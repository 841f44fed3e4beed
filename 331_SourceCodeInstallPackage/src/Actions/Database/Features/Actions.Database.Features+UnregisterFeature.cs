/*
 * Calls the HostServer UnregisterFeature stored procedure for the feature named by the target,
 * using the target's connection string. The feature name is sent as a typed NVarChar parameter. A
 * thrown exception and a non-empty DBQuery.LastException both end in a logged error and a false
 * result.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.SQL;

namespace SourceCode.Install.Package.Actions.Database.Features
{
    public class UnregisterFeature : ActionBase
    {
        /// <summary>
        /// ConnectionString falls back to the bracketed [HOSTSERVERCONNECTIONSTRING] value when the
        /// target gives none.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("FeatureName", true)
            {
                Required = true
            },
            new TargetParameter("ConnectionString", true)
            {
                Required = true,
                DefaultValue = "[HOSTSERVERCONNECTIONSTRING]",
                DesiredvalueType = DesiredValueType.SqlConnectionString
            }
        };

        public override bool Execute(Target target)
        {
            // Logging uses target?.ID, so a null target still produces the start and finish lines.
            // Its GetValue calls then throw inside the try, and the result is false.
            Log.WriteIndent($"Start UnregisterFeature '{target?.ID}'");
            var success = false;
            try
            {
                var query = "EXEC [HostServer].[UnregisterFeature] @FeatureName = @FeatureName";
                // A null feature name is sent as DBNull.Value, so the parameter is still passed to
                // the procedure.
                var featureName = new SqlParameter("@FeatureName", SqlDbType.NVarChar)
                {
                    Value = (object)target.GetValue(TargetParameters["FeatureName"], true) ?? DBNull.Value
                };
                DBQuery.RunQuery(query, target.GetValue(TargetParameters["ConnectionString"], true), 5, true, CommandType.Text, featureName);
                // The query result is not inspected. Only LastException decides failure, and it is
                // rethrown so the catch below logs it.
                if (!string.IsNullOrEmpty(DBQuery.LastException))
                {
                    throw new Exception(DBQuery.LastException);
                }

                success = true;
            }
            catch (Exception e)
            {
                Log.WriteError($"Failed: {e}");
                success = false;
            }
            Log.WriteUnindent($"Finish UnregisterFeature '{target?.ID}'. Successful: {success}");
            return success;
        }
    }
}
