using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Management;
using System.Security.Principal;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using SourceCode.SharePoint.Utilities;

namespace SourceCode.SharePoint.Configuration
{
    public class DBConfig
    {
        #region public DBConfig Methods
        /// <summary>
        /// Checks the access to the Database for Current Web Application.
        /// </summary>
        /// <param name="siteUrl">Any web web application URL</param>
        /// <param name="dbName">Name of the database.</param>

        /// <returns>Returns True or False based on Access.</returns>
        public bool HasContentDBAccess(string siteUrl, out string dbName)
        {
            using (SPSite s = new SPSite(siteUrl))
            {
                // Only the first content database of the web application is tested; access to any
                // others is not checked.
                SPDatabase contentDB = s.WebApplication.ContentDatabases[0];
                if (HasDBAccess(contentDB.DatabaseConnectionString))
                {
                    // The name is reported only on failure, so callers can name the database the
                    // account cannot reach.
                    dbName = "";
                    return true;
                    }
                else
                    {
                        dbName = contentDB.Name;
                        return false;
                    }

            }
        }


        /// <summary>
        /// Checks the access to the Configuration Database
        /// </summary>
        /// <param name="dbName">Configuration Database Name.</param>

        /// <returns>Returns True or False based on Access.</returns>
        public bool HasConfigDBAccess(out string dbName)
        {
            string connectionString = "";
            string spConfigDB = "";
            // The configuration database is found by exact runtime type name among the default
            // instance's databases.
            foreach (SPDatabase db in SPWebService.ContentService.DefaultDatabaseInstance.Databases)
            {
                if (db.GetType().FullName.Equals("Microsoft.SharePoint.Administration.SPConfigurationDatabase"))
                {
                    connectionString = db.DatabaseConnectionString;
                    spConfigDB = db.Name;
                    break;
                }

            }
            // If no configuration database is found, dbName is empty and HasDBAccess receives an
            // empty connection string.
            dbName = spConfigDB;
            return HasDBAccess(connectionString);

        }

        /// <summary>
        /// Checks the access to the Admin Content Database
        /// </summary>
        /// <param name="dbName">Admin Content Database Name.</param>

        /// <returns>Returns True or False based on Access.</returns>
        public bool HasAdminContentDBAccess(out string dbName)
        {
            string connectionString = "";
            SPDatabase adminDB = SPAdministrationWebApplication.Local.ContentDatabases[0];
            connectionString = adminDB.DatabaseConnectionString;
            dbName = adminDB.Name;
            return HasDBAccess(connectionString);
        }


        /// <summary>
        /// Checks the Permissions for the Given Connectionstring.
        /// </summary>
        /// <param name="connString">Connection String to be Tested.</param>

        /// <returns>Returns True or False based on Access.</returns>
        public bool HasDBAccess(string connString)
        {
            // Checks the Windows account the process runs as, not a SharePoint user.
            return HasDBAccess(connString, WindowsIdentity.GetCurrent().Name);
        }

        /// <summary>
        /// HasDBAccess has been used to get db access details of given name
        /// </summary>
        /// <param name="connString">Connection String to be Tested.</param>
        /// <param name="userName">Login name of the user to ckeck DBAccess.</param>

        /// <returns>Returns True or False based on Access.</returns>
        public bool HasDBAccess(string connString, string userName)
        {

            // Connection string is parsed up front because its InitialCatalog is needed for the
            // "Use [...]" prefix of the login lookup; a malformed string throws here, not as
            // SqlException.
            SqlConnectionStringBuilder connStringBuider = new SqlConnectionStringBuilder(connString);
            SqlConnection sqlConn = null;
            SqlCommand sqlCmd = null;
            try
            {
                sqlConn = new SqlConnection(connString);
                sqlConn.Open();
            }
            catch (SqlException)
            {
                // Only a SqlException on open is treated as "no access"; other failures, such as a
                // bad connection string, propagate to the caller.
                return false;
            }

            // Template for a role-membership check; {0} is later replaced by "=" for an exact
            // principal match or by "LIKE" for a domain-group pattern. It returns 1 or 0 as a
            // single character.
            string scriptForUserCheck = "DECLARE @RETURN nchar ";
            scriptForUserCheck += "if exists (select name ";
            scriptForUserCheck += "from sys.database_role_members rm  ";
            scriptForUserCheck += "inner join sys.database_principals p on p.principal_id = rm.member_principal_id ";
            scriptForUserCheck += "where name {0} @principalName) ";
            scriptForUserCheck += "begin SET @RETURN = 1 end ";
            scriptForUserCheck += "Else ";
            scriptForUserCheck += "begin SET @RETURN = 0 end ";
            scriptForUserCheck += "SELECT @RETURN ";

            // Closing brackets in the catalog name are doubled so the name stays a single
            // bracketed identifier; for example a]b becomes [a]]b].
            string userCheckScript = "Use [" + connStringBuider.InitialCatalog.Replace("]", "]]") + "] ";
            // Maps the server login to its database principal through the SID, so an account
            // mapped under a different user name is still found.
            userCheckScript = userCheckScript + "select name from sys.database_principals where sid = (select sid from master.dbo.syslogins where loginname = @loginName)";

            try
            {

                string scriptForUserCheckText = scriptForUserCheck.Replace("{0}", "=");
                sqlCmd = sqlConn.CreateCommand();
                sqlCmd.CommandType = CommandType.Text;
                sqlCmd.CommandText = scriptForUserCheckText;
                sqlCmd.Parameters.AddWithValue("@principalName", userName);
                object retValue = sqlCmd.ExecuteScalar();

                // The first check looks for the account itself as a member of any database role.
                if (retValue.ToString().Equals("1"))
                {
                    return true;
                }

                sqlCmd = sqlConn.CreateCommand();
                sqlCmd.CommandType = CommandType.Text;
                sqlCmd.CommandText = userCheckScript;
                sqlCmd.Parameters.AddWithValue("@loginName", userName);
                retValue = sqlCmd.ExecuteScalar();
                if (retValue != null)
                {
                    // A login mapped to dbo counts as access even when it holds no role
                    // membership.
                    if (retValue.Equals("dbo"))
                    {
                        return true;
                    }
                }
                // Group lookup runs elevated; retValue and sqlCmd are captured by the delegate, so
                // the last group query's result is what the check below sees.
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    using (AccountManagement accMgr = new AccountManagement())
                    {
                        string[] groups = accMgr.GetUserGroups(userName);
                        foreach (string group in groups)
                        {
                            // Group principals are matched as "%\\group", so any domain prefix
                            // matches the same group name.
                            scriptForUserCheckText = scriptForUserCheck.Replace("{0}", "LIKE");
                            sqlCmd = sqlConn.CreateCommand();
                            sqlCmd.CommandType = CommandType.Text;
                            sqlCmd.CommandText = scriptForUserCheckText;
                            sqlCmd.Parameters.AddWithValue("@principalName", "%\\" + group);
                            retValue = sqlCmd.ExecuteScalar();
                            if (retValue.ToString().Equals("1"))
                            {
                                break;
                            }
                        }                        
                    }
                });

                // If the user has no groups, retValue still holds the earlier login-lookup result,
                // which is never "1" here, so the method returns false.
                if (retValue != null && retValue.Equals("1"))
                {
                    return true;
                }

                return false;
            }
            catch (SqlException)
            {
                return false;
            }
            finally
            {
                // The connection is closed before the command is disposed; both are local, so the
                // order only matters for tidy cleanup.
                if (sqlConn != null)
                {
                    sqlConn.Close();
                    sqlConn.Dispose();
                }
                if (sqlCmd != null)
                {
                    sqlCmd.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the Connection String for the Admin Content Database.
        /// </summary>
        public string GetAdminContentDBConnectionString()
        {
            // Like HasAdminContentDBAccess, this reads only the first admin content database.
            SPDatabase adminDB = SPAdministrationWebApplication.Local.ContentDatabases[0]; ;
            return adminDB.DatabaseConnectionString;
        }


        /// <summary>
        /// Executes the Given SqlCommand on the specified connection.
        /// </summary>
        /// <param name="connString">Connection String to connect.</param>
        /// <param name="command">Sql Command to be Executed.</param>
        public void ExecuteNonQuery(string connString, SqlCommand command)
        {

            SqlConnection sqlConn = null;
            SqlCommand sqlCmd = null;
            try
            {
                sqlConn = new SqlConnection(connString);
                sqlConn.Open();
                // The caller's command is bound to this connection and keeps that reference after
                // the connection is disposed.
                command.Connection = sqlConn;
                command.ExecuteNonQuery();
            }
            finally
            {
                if (sqlConn != null)
                {
                    sqlConn.Close();
                    sqlConn.Dispose();
                    if (sqlCmd != null)
                    {
                        sqlCmd.Dispose();
                    }
                }

            }

        }

        /// <summary>
        /// Executes the Given SqlCommand on the specified connection.
        /// </summary>
        /// <param name="connString">Connection String to connect.</param>
        /// <param name="cmdText">Sql Command to be Executed.</param>
        public void ExecuteDBScriptNonQuery(string connString, string cmdText, CommandType cmdType)
        {

            SqlConnection sqlConn = null;
            SqlCommand sqlCmd = null;
            try
            {
                sqlConn = new SqlConnection(connString);
                sqlConn.Open();
                sqlCmd = sqlConn.CreateCommand();
                sqlCmd.CommandType = cmdType;
                sqlCmd.CommandText = cmdText;
                sqlCmd.ExecuteNonQuery();
            }
            finally
            {
                if (sqlConn != null)
                {
                    sqlConn.Close();
                    sqlConn.Dispose();
                    if (sqlCmd != null)
                    {
                        sqlCmd.Dispose();
                    }
                }

            }

        }

        /// <summary>
        /// Executes the Given string array of SQL Commands on the specified connection.
        /// </summary>
        /// <param name="connString">Connection String to connect.</param>
        /// <param name="cmdsText">Array of Sql Commands to be Executed.</param>
        internal void ExecuteMultipleDBScriptNonQuery(string connString, string[] cmdsText, CommandType cmdType)
        {
            SqlConnection sqlConn = null;
            SqlCommand sqlCmd = null;
            try
            {
                sqlConn = new SqlConnection(connString);
                sqlConn.Open();
                // Commands run in order on one open connection with no transaction; a failure
                // stops the loop and leaves earlier commands applied.
                foreach (string cmdText in cmdsText)
                {                    
                    sqlCmd = sqlConn.CreateCommand();
                    sqlCmd.CommandType = cmdType;
                    sqlCmd.CommandText = cmdText;
                    sqlCmd.ExecuteNonQuery();
                }

            }
            finally
            {
                if (sqlConn != null)
                {
                    sqlConn.Close();
                    sqlConn.Dispose();
                    if (sqlCmd != null)
                    {
                        sqlCmd.Dispose();
                    }
                }

            }

        }
        #endregion
       
    }
}
