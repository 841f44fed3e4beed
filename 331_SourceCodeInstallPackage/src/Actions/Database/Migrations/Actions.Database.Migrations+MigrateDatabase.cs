using System;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.SQL;
using SourceCode.Sync.Storage.Sql;
using Microsoft.EntityFrameworkCore;

namespace SourceCode.Install.Package.Actions.Database.Migrations
{
    /// <summary>
    /// Runs database migrations for the targets it knows, and counts any other target as successful
    /// with nothing done.
    /// </summary>
    public class MigrateDatabase : ActionBase
    {
        public MigrateDatabase()
        {
            TargetParameters.AddRange(new[]
            {
                new TargetParameter("DBConnectionString", true)
                {
                    Required = true,
                    DefaultValue = "[HOSTSERVERCONNECTIONSTRING]",
                    DesiredvalueType = DesiredValueType.SqlConnectionString
                }
            });
        }

        public override bool Execute(Target target)
        {
            Log.WriteIndent($"Start MigrateDatabase for '{target?.ID}'");
            var success = false;

            try
            {
                // A null target throws here, and the catch below reports it as failure. The log
                // lines use target?.ID so that they never throw.
                var targetId = target.ID;
                switch (targetId)
                {
                    case "SyncEngine":
                        // Only the SyncEngine target migrates. Its connection string defaults to
                        // the host server connection variable.
                        success = ExecuteMigrateSyncEngine(target.GetValue(TargetParameters["DBConnectionString"], true));
                        break;
                    default:
                        success = true;
                        break;
                }
            }
            catch (Exception e)
            {
                Log.WriteError($"Failed: {e}");
                success = false;
            }

            Log.WriteUnindent($"Finish MigrateDatabase for '{target?.ID}'. Successful: {success}");
            return success;
        }

        /// <summary>For testibility reasons : Runs the Database migration for the Syncengine
        /// Why is this a virtual method? Running Database migration will spit of a reference to Sync.Container which will cause
        /// trouble if you have for example a unittest that doesn't need the Sync parts. So the solution is to provide the functionality
        /// as a virtual method that can be easily overridden. And in your unittests you then end up with something like this:
        /// new TestableMigrateDataBase(() => { return true; })
        /// </summary>
        public virtual bool ExecuteMigrateSyncEngine(string dbConnectionString)
        {
            // The migration runs through IsolatedExecution, with the connection string passed in
            // and a bool result returned.
            return IsolatedExecution.Execute(dbConnectionString, (Func<string, bool>) delegate(string connectionString)
            {
                var builder = DBQuery.GetConnectionStringBuilder(connectionString);
                // The connect timeout is raised to 300 seconds because migrating can take longer
                // than a normal connection timeout allows.
                builder.ConnectTimeout = 300;
                using (var sync = new SyncEngineContext(builder.ToString()))
                {
                    sync.Database.Migrate();
                }

                return true;
            });
        }
    }
}
