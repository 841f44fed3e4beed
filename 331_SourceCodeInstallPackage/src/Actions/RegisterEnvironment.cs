/*
 * Registers an environment in the Host Server database unless a row with the same GUID and name
 * already exists. Execute reads the connection string, environment id and name, and defaults an
 * empty name to the machine's host name. It checks with CheckEnvironment and, only when that
 * returns no rows, runs the hServerRegisterEnvironment procedure through Query.
 */
using System;
using System.Net;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.SQL;
using SourceCode.Install.Windows;
namespace SourceCode.Install.Package.Actions
{
    public class RegisterEnvironment : ActionBase
    {
        /// <summary>
        /// {0} takes the GUID and {1} the name; both arrive with single quotes already doubled.
        /// </summary>
        private static string CheckEnvironment = "SELECT 1 FROM [HostServer].[Environment] WHERE [GUID]='{0}' AND [Name]='{1}'";

        private static string Query = " DECLARE @ID int EXECUTE [HostServer].[hServerRegisterEnvironment] '{0}','{1}', @ID OUTPUT";

        public override bool Execute(ITarget target)
        {
            Log.WriteIndent("Start RegisterEnvironment");

            Target t = target as Target;

            bool result = true;
            try
            {
                string connectionString = t.GetValue(TargetParameters["ConnectionString"]);
                string environmentId = t.GetValue(TargetParameters["EnvironmentId"]);
                string environmentName = t.GetValue(TargetParameters["EnvironmentName"]);
                if (string.IsNullOrEmpty(environmentName)) // this is now default
                {
                    environmentName = Dns.GetHostName();
                }
                // Doubling single quotes keeps them inside the SQL literal, e.g. "Lab's PC"
                // becomes "Lab''s PC". environmentName cannot be null after the host-name default,
                // so only the id needs the null check.
                string safeEnvironmentId = environmentId?.Replace("'", "''");
                string safeEnvironmentName = environmentName.Replace("'", "''");
                // A row must match both GUID and name, so the same GUID under a different name
                // goes to the register procedure again.
                if (DBQuery.RunQuery(string.Format(CheckEnvironment, safeEnvironmentId, safeEnvironmentName), connectionString).Empty)
                {
                    DBQuery.RunQuery(string.Format(Query, safeEnvironmentId, safeEnvironmentName), connectionString);
                    // The failure of RunQuery is read from DBQuery.LastException and rethrown so
                    // the catch logs it and returns false.
                    if (!string.IsNullOrEmpty(DBQuery.LastException))
                    {
                        throw new Exception(DBQuery.LastException);
                    }
                }
                else
                {
                    Log.Write("Environment already registered.");
                }
            }
            catch (Exception ex)
            {
                Log.WriteError($"Could register environment: {ex}");
                result = false;
            }

            Log.WriteUnindent($"End RegisterEnvironment, successful: {result}");
            return result;
        }

        /// <summary>
        /// Specification for the action created.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection {

            new TargetParameter("ConnectionString", true)
            {
                DefaultValue = "[HOSTSERVERCONNECTIONSTRING]",
                DesiredvalueType = DesiredValueType.K2ConnectionString
            },
            new TargetParameter("EnvironmentId", true)
            {
                DesiredvalueType = DesiredValueType.Guid,
                Required=true,
            },
            new TargetParameter("EnvironmentName", true)
        };
    }
}
