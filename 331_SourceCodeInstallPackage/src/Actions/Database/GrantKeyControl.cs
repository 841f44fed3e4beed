/*
 * Grants CONTROL on a symmetric key to a database user. Populate reads the connection, user and
 * key name and takes the database name from the connection string's initial catalog. Check
 * requires the key to exist and then asks ShouldGrantPermissions whether a grant is needed.
 * Execute issues the GRANT and reports failure through DBQuery.LastException.
 */
namespace SourceCode.Install.Package.Actions.Database
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using SourceCode.Install.Logging;
    using SourceCode.Install.SQL;

    public class GrantKeyControl : AnalyzableAction
    {
        private string _connectionString;
        private string _keyName;
        private string _user;
        private string _dbName;

        public override TargetParameterCollection TargetParameters { get; set; } =
            new TargetParameterCollection
            {
                new TargetParameter("ConnectionString", true)
                {
                    Required = true,
                    DefaultValue = "[HOSTSERVERCONNECTIONSTRING]",
                    DesiredvalueType = DesiredValueType.SqlConnectionString
                },
                new TargetParameter("User", true) { Required = true, DefaultValue = "[USERSNAME]" },
                new TargetParameter("KeyName", true) { Required = true, DefaultValue = "SCSSOKey" }
            };

        public override bool Check()
        {
            // The throw is not caught in this method, so a missing key ends Check with an
            // exception instead of a false result.
            var keyResults = DBQuery.RunQuery("SELECT 1 FROM sys.symmetric_keys WHERE name = @keyName", _connectionString, 5, true, CommandType.Text, new[] { new SqlParameter("@keyName", _keyName ?? string.Empty) });

            if (keyResults.Empty)
            {
                throw new Exception($"Cannot set rights on key, key does not exist: {_keyName}");
            }

            return ShouldGrantPermissions(_user, _dbName, _connectionString);
        }

        /// <summary>
        /// Determines whether [should grant permissions] [the specified user].
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="dbname">The dbname.</param>
        /// <param name="connection">The connection.</param>
        /// <returns>
        ///   <c>true</c> if [should grant permissions] [the specified user]; otherwise, <c>false</c>.
        /// </returns>
        public static bool ShouldGrantPermissions(string user, string dbname, string connection)
        {
            Log.WriteIndent("Start");

            var result = false;

            try
            {
                // sa never gets a grant. A null user throws here, is caught below and leaves the
                // result false.
                if (!user.Equals("sa", StringComparison.InvariantCultureIgnoreCase))
                {
                    // A row comes back when the user is a Windows login or does not own the
                    // database. Example: a SQL login that owns the database gives no row, so the
                    // result is false. The same login against a database owned by someone else
                    // gives a row, so the result is true.
                    result =
                        !DBQuery.RunQuery(
                            "IF EXISTS (SELECT 1 FROM sys.server_principals WHERE type_desc = 'WINDOWS_LOGIN' AND name = @user)\n" +
                            "OR NOT EXISTS(SELECT 1 FROM sys.databases where name = @dbname and suser_sname(owner_sid) = @user)\n" +
                            "SELECT 1",
                            connection,
                            5,
                            true,
                            CommandType.Text,
                            new[]
                            {
                                new SqlParameter("@user", user),
                                new SqlParameter("@dbname", dbname ?? string.Empty)
                            }).Empty;
                }
                else
                {
                    Log.Write("Using built in admin account [sa], do not set permissions for special principal accounts");
                }
            }
            catch(Exception ex)
            {
                // Any failure leaves the result false.
                Log.Write($"Could not determine whether permissions should be granted: {ex}");
            }

            Log.WriteUnindent($"End, result: {result}");
            return result;
        }

        public override bool Execute()
        {
            // Key and user names are bracket-escaped, and Populate must have set both.
            DBQuery.RunQuery($"GRANT CONTROL ON SYMMETRIC KEY::[{EscapeIdentifier(_keyName)}] TO [{EscapeIdentifier(_user)}]", _connectionString, 5, true, CommandType.Text, new SqlParameter[] { });
            if (!string.IsNullOrEmpty(DBQuery.LastException))
            {
                Log.WriteError($"Exception while adding control: {DBQuery.LastException}");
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
                _keyName = target.GetValue(TargetParameters["KeyName"]);
                // The database checked for ownership is the one named as the connection string's
                // initial catalog.
                _dbName = DBQuery.GetConnectionStringBuilder(_connectionString).InitialCatalog;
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
