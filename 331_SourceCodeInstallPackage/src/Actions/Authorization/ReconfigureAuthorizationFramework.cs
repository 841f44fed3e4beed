/*
 * Executes the [Authorization].[Reconfigure] procedure on the database given by the
 * ConnectionString parameter. The default for that parameter is a bracketed placeholder. Each run
 * is wrapped in indented start and finish log lines, and any exception, including one built from
 * DBQuery.LastException, is logged and converted into a false return value instead of escaping.
 */
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.SQL;
using System;
using System.Data;
using System.Data.SqlClient;

namespace SourceCode.Install.Package.Actions.Authorization
{
    /// <summary>
    /// Reconfigures the Authorization framework.
    /// </summary>
    public class ReconfigureAuthorizationFramework : ActionBase
    {
        /// <summary>
        /// Action's target parameters.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("ConnectionString", true) { Required = true, DefaultValue = "[HOSTSERVERCONNECTIONSTRING]", DesiredvalueType = DesiredValueType.SqlConnectionString }
        };

        /// <summary>
        /// Executes this action using the given target.
        /// </summary>
        /// <param name="target">The target to execute against.</param>
        /// <returns><i>True</i> if target were executed successfully, otherwise <i>False</i>.</returns>
        public override bool Execute(Target target)
        {
            // The null-conditional keeps logging safe before the target is used. A null target
            // then fails inside the try and is reported as false.
            Log.WriteIndent($"Start ReconfigureAuthorizationFramework '{target?.ID}'");

            bool valid = false;

            try
            {
                string connectionString = target.GetValue(TargetParameters["ConnectionString"], true);
                // No SQL parameters are supplied; the procedure call is sent as a text command.
                DBQuery.RunQuery("EXEC [Authorization].[Reconfigure];", connectionString, 5, true, CommandType.Text, Array.Empty<SqlParameter>());
                // A non-empty LastException counts as failure even if RunQuery returned normally.
                // It is thrown here so the catch logs it.
                if (!string.IsNullOrEmpty(DBQuery.LastException))
                {
                    throw new Exception(DBQuery.LastException);
                }

                valid = true;
            }
            catch (Exception ex)
            {
                Log.WriteError($"Failed: {ex}");
                valid = false;
            }

            // The finish line always follows the start line, whatever the outcome, and it reports
            // the same flag that is returned.
            Log.WriteUnindent($"Finish ReconfigureAuthorizationFramework '{target?.ID}'. Successful: {valid}");
            return valid;
        }
    }
}
