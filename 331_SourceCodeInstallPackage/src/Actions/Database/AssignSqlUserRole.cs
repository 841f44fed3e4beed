using System;
using System.Data;
using System.Data.SqlClient;
using SourceCode.Install.Logging;
using SourceCode.Install.SQL;
using SourceCode.Install.Package.Targets;

namespace SourceCode.Install.Package.Actions.Database
{
    /// <summary>
    /// Adds a user to a database role. Check skips the work when the user is dbo or already holds
    /// the role.
    /// </summary>
    public class AssignSqlUserRole : AnalyzableAction
    {
        /// <summary>
        /// Check if the action needs to be executed
        /// </summary>
        /// <returns>True if the check indicates that execution is necessary. False is returned if check was not implemented or if check = false.</returns>
        public override bool Check()
        {
            var roles = SqlUserRoleHelper.GetRolesForUser(_user, _connectionString);
            // dbo already has every right in the database and cannot be added as a role member, so
            // nothing is done.
            if (SqlUserRoleHelper.IsSpecialPricipalDbo(_user, _connectionString))
            {
                Log.Write("Account is special principal account 'dbo' skip setting rights");
                return false;
            }

            // Exact string match against the roles the helper returns. A role name written in a
            // different form would not match and is added again.
            if (roles.Contains(_role))
            {
                Log.Write("User already assigned to role. Skip new assignment");
                return false;
            }

            return true;
        }

        private string _connectionString;
        private string _role;
        private string _user;

        /// <summary>
        /// Execute the action
        /// </summary>
        /// <returns>True if the action execution succeeded</returns>
        public override bool Execute()
        {
            // The role goes in a quoted N'' literal, so single quotes are doubled. The user goes
            // in a [] identifier, so closing brackets are doubled.
            var role = _role?.Replace("'", "''");
            var user = _user?.Replace("]", "]]");
            DBQuery.RunQuery($"EXEC sp_addrolemember N'{role}', [{user}] ", _connectionString);
            // Failure is read from LastException, because RunQuery does not throw.
            if (!string.IsNullOrEmpty(DBQuery.LastException))
            {
                Log.WriteError($"Could not assign user {_user} to role: {_role}: {DBQuery.LastException}");
                return false;
            }

            Log.Write("User added to role successfully");
            return true;
        }

        /// <summary>
        /// Setup the action environment with the specified target
        /// </summary>
        /// <param name="target">The target for the action execution</param>
        /// <returns>True if parameters were initialized successfully. False otherwise.</returns>
        public override bool Populate(Targets.Target target)
        {
            try
            {
                // A missing parameter key or an unresolved value throws, which this method reports
                // as false.
                _connectionString = target.GetValue(this.TargetParameters["ConnectionString"]);
                _user = target.GetValue(this.TargetParameters["User"]);
                _role = target.GetValue(this.TargetParameters["Role"]);
            }
            catch (Exception exp)
            {
                Log.WriteError($"Could not populate variables: {exp}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// All three are required. The Role default combines the reader, writer and DDL admin role
        /// values with |.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("ConnectionString", true) { Required = true, DefaultValue = "[HOSTSERVERCONNECTIONSTRING]", DesiredvalueType = DesiredValueType.SqlConnectionString },
            new TargetParameter("User", true) { Required = true, DefaultValue = "CALRELIO" },
            new TargetParameter("Role", true) { Required = true, DefaultValue = SqlUserRoleHelper.Roles.db_datareader }
        };
    }
}
