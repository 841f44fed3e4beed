using SourceCode.Install.Logging;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.Install.SQL
{
    public static class SqlUserRoleHelper
    {
        /// <summary>
        /// Both sql role membership stored procedures accept both logins and database users, 
        /// except:
        /// http://msdn.microsoft.com/en-us/library/ms187750.aspx
        /// 
        /// This function will check whether the given user is the special "dbo" principal.
        /// </summary>
        public static bool IsSpecialPricipalDbo(string user, string connection)
        {
            // Example: "IF 'dbo' = (SELECT name FROM sys.database_principals WHERE (sid = SUSER_SID('DOMAIN\\john.doe')) OR (name = 'DOMAIN\\john.doe')) SELECT 1"

            string escapedUser = user.Replace("'", "''");
            // A backslash marks a Windows domain account, so it is also matched by the SID of its
            // login; a plain database user is matched by name only. The condition ends in OR so it
            // joins the name test in the query.
            string windowsUserCondition = user.Contains("\\") ? string.Format("sid = SUSER_SID('{0}') OR", escapedUser) : string.Empty;

            DBQueryResultList queryResult = DBQuery.RunQuery(
                string.Format(
                    "IF 'dbo' = (SELECT name FROM sys.database_principals WHERE {0} name = '{1}') SELECT 1",
                    windowsUserCondition,
                    escapedUser),
                connection);

            // The query returns a row only when the matched principal's name is 'dbo', so any row
            // means the account maps to dbo.
            bool isDbo = !queryResult.Empty;

            if (isDbo)
                Log.Write(string.Format("Given account: {0} is special principal 'dbo'", user));

            return isDbo;
        }

        /// <summary>
        /// Example test query:
        /// 
        /// USE [TargetDatabase]
        ///
        ///SELECT u.name AS UserName, g.name AS RoleName FROM sysmembers AS m
        ///	INNER JOIN sys.sysusers u ON u.[uid] = m.memberuid
        ///	INNER JOIN sys.sysusers g ON g.[uid] = m.groupuid
        ///	WHERE u.name = 'DOMAIN\\john.doe' OR u.sid = SUSER_SID('DOMAIN\\john.doe')
        /// </summary>
        /// <param name="user">The name of the user from which to get the DB roles. </param>
        /// <param name="connection">The connection string connect to the installation database. </param>
        public static List<string> GetRolesForUser(string user, string connection)
        {
            // Quotes are doubled because the name is embedded inside SQL string literals, e.g.
            // O'Brien becomes O''Brien.
            string escapedUser = user.Replace("'", "''");
            string windowsUserCondition = user.Contains("\\") ? string.Format("u.sid = SUSER_SID('{0}') OR", escapedUser) : string.Empty;
            DBQueryResultList queryResult = DBQuery.RunQuery(
                "SELECT g.name FROM sysmembers AS m " +
                "INNER JOIN sys.sysusers u ON u.[uid] = m.memberuid " +
                "INNER JOIN sys.sysusers g ON g.[uid] = m.groupuid " +
                string.Format("WHERE {0} u.name = '{1}'", windowsUserCondition, escapedUser),
                connection);

            // Each row holds one role name; an account with no memberships yields an empty list.
            return queryResult.Select(r => r.FirstValue).ToList();
        }

        /// <summary>
        /// Fixed database roles that membership results can be compared against.
        /// </summary>
        public enum Roles
        {
            db_accessadmin,
            db_backupoperator,
            db_datareader,
            db_datawriter,
            db_ddladmin,
            db_denydatareader,
            db_denydatawriter,
            db_owner,
            db_securityadmin
        }
    }
}
