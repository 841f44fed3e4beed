/*
 * Creates a database user on the target connection. Populate fills the fields from the target
 * parameters, and Check reports whether the user is still missing. Execute issues one CREATE USER
 * statement built from those fields and reports failure through DBQuery.LastException.
 */
namespace SourceCode.Install.Package.Actions.Database
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using SourceCode.Install.Logging;
    using SourceCode.Install.SQL;

    public class CreateSqlUser : AnalyzableAction
    {
        private string _connectionString;
        private string _defaultSchema;
        private string _user;
        private string _forLogin;

        public override TargetParameterCollection TargetParameters { get; set; } =
            new TargetParameterCollection
            {
                new TargetParameter("ConnectionString", true)
                {
                    Required = true,
                    DefaultValue = "[HOSTSERVERCONNECTIONSTRING]",
                    DesiredvalueType = DesiredValueType.SqlConnectionString
                },
                new TargetParameter("User", true) { Required = true, DefaultValue = "k2_schema_owner" },
                new TargetParameter("ForLogin", true) { Required = false },
                new TargetParameter("DefaultSchema", true) { Required = false, DefaultValue = "dbo" }
            };

        public override bool Check()
        {
            // Populate must have set _user, because a null user throws inside UserDoesNotExist.
            return UserDoesNotExist(_user, _connectionString);
        }

        /// <summary>
        /// Returns true when no database principal matches the given name.
        /// </summary>
        public static bool UserDoesNotExist(string user, string connection)
        {
            // A name containing a backslash is also matched by the SID of the login with that
            // name. A user created under another name for the same login therefore counts as
            // existing.
            var sidClause = user.Contains(@"\") ? "sid = SUSER_SID(@user) OR" : string.Empty;

            var results = DBQuery.RunQuery(
                string.Format("IF EXISTS (SELECT 1 FROM sys.database_principals WHERE {0} name = @user ) SELECT 1 ", sidClause),
                connection,
                5,
                true,
                CommandType.Text,
                new[] { new SqlParameter("@user", user) });

            return results.Empty;
        }

        public override bool Execute()
        {
            // Example: User k2_schema_owner with no ForLogin and DefaultSchema dbo gives CREATE
            // USER [k2_schema_owner] WITHOUT LOGIN WITH DEFAULT_SCHEMA=[dbo].
            var query = string.Format("CREATE USER [{0}] ", EscapeIdentifier(_user));

            if (string.IsNullOrEmpty(_forLogin))
                query += "WITHOUT LOGIN";
            else
            {
                query += string.Format("FOR LOGIN [{0}]", EscapeIdentifier(_forLogin));
            }

            // An empty DefaultSchema leaves the WITH clause out entirely.
            if (!string.IsNullOrEmpty(_defaultSchema))
                query += string.Format(" WITH DEFAULT_SCHEMA=[{0}]", EscapeIdentifier(_defaultSchema));

            DBQuery.RunQuery(query, _connectionString, 5, true, CommandType.Text, new SqlParameter[] { });

            if (!string.IsNullOrEmpty(DBQuery.LastException))
            {
                Log.WriteError($"Could not create user: {DBQuery.LastException}");
                return false;
            }

            return true;
        }

        public override bool Populate(Targets.Target target)
        {
            try
            {
                _connectionString = target.GetValue(TargetParameters["ConnectionString"]);
                _user = target.GetValue(TargetParameters["User"]);
                _forLogin = target.GetValue(TargetParameters["ForLogin"]);
                _defaultSchema = target.GetValue(TargetParameters["DefaultSchema"]);
            }
            catch (Exception ex)
            {
                Log.WriteError($"Could not populate variables: {ex} ");
                return false;
            }
            return true;
        }

        private static string EscapeIdentifier(string value) => (value ?? string.Empty).Replace("]", "]]");
    }
}
