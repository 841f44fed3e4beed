/*
 * Runs the [Category].[PopulateAuthorization] procedure against the database named by the
 * ConnectionString parameter, which defaults to a bracketed placeholder, and logs the start and
 * finish. It overrides Execute directly rather than ExecuteTarget. Every exception is caught
 * inside it and turned into a false result, so a failure is logged and returned, never thrown.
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
    /// Populates authorization framework with all category objects.
    /// </summary>
    public class PopulateAuthorizationWithCategoryObjects : ActionBase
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
            // target?.ID keeps this log line from throwing on a null target. The null is then met
            // inside the try below and reported as a failure.
            Log.WriteIndent($"Start PopulateAuthorizationWithCategoryObjects '{target?.ID}'");

            bool valid = false;

            try
            {
                string connectionString = target.GetValue(TargetParameters["ConnectionString"], true);
                // The command is plain text with no SQL parameters.
                DBQuery.RunQuery("EXEC [Category].[PopulateAuthorization];", connectionString, 5, true, CommandType.Text, Array.Empty<SqlParameter>());
                // An error left in DBQuery.LastException is rethrown as an exception, so it
                // follows the same catch path as any thrown error.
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

            // This unindent pairs with the WriteIndent above and runs on both paths, because the
            // catch never rethrows.
            Log.WriteUnindent($"Finish PopulateAuthorizationWithCategoryObjects '{target?.ID}'. Successful: {valid}");
            return valid;
        }
    }
}
