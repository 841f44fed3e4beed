/*
 * Checks whether Windows accounts can reach SharePoint's SQL Server databases and grants them
 * access. DatabaseConfig holds one connection string, taken from an SPDatabase or passed in
 * directly. It runs its role-membership and login checks and its grant batches through a DBConfig
 * helper, which opens a fresh connection for each call and closes it afterwards. EnsureAccess runs
 * the two checks before GrantAccess, which turns the account name into a SID and sends one batch
 * that creates the login, the database user and the role membership. DBConfig also reports whether
 * an account can reach the content, configuration or Central Administration database, judged by
 * role membership, a dbo mapping or Windows group membership.
 */
#region

using System;
using System.IO;
using System.Security.Principal;
using System.Xml.Serialization;
using SourceCode.SharePoint.Administration;
using SourceCode.SharePoint.Utilities;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using SourceCode.Web.WebPages;
using SourceCode.SharePoint;
using System.Data.SqlClient;
using System.Data;
using System.Security.AccessControl;
using System.Security;

#endregion

namespace SourceCode.SharePoint.Configuration {
    public class DatabaseConfig
		{
			#region Public Properties

			/// <summary>
			/// While this is non-empty, GrantAccess(SecurityIdentifier, string) returns without
			/// sending anything, so grants only run with the empty default.
			/// </summary>
			public string Username
			{
				get { return _username; }
				set { _username = value; }
			}

			#endregion

			#region Private Properties

			private SPDatabase _spDatabase;
			private DBConfig _dbConfig;
			private SqlConnectionStringBuilder _connStringBuilder;
			/// <summary>
			/// Every query and grant in this class runs against this string; both constructors set
			/// it.
			/// </summary>
			string _connectionString = string.Empty;
			string _username = string.Empty;

			#endregion

			#region Constructor

			/// <summary>
			/// Only this constructor sets _spDatabase; the connection string comes from the
			/// SharePoint database object.
			/// </summary>
			public DatabaseConfig(SPDatabase spDatabase)
			{
				_spDatabase = spDatabase;
				_connectionString = spDatabase.DatabaseConnectionString;
				_connStringBuilder = new SqlConnectionStringBuilder(_connectionString);
				_dbConfig = new DBConfig();

			}

			public DatabaseConfig(string connectionString)
			{
				_connectionString = connectionString;
				_connStringBuilder = new SqlConnectionStringBuilder(connectionString);
				_dbConfig = new DBConfig();
			}

			#endregion

			/// <summary>
			/// Ensures the user has access to the database
			/// If the user has no access then it will give the user access
			/// </summary>
			/// <param name="user"></param>
			/// <param name="role"></param>
			public void EnsureAccess(string user, string role)
			{
				// A grant runs when either check fails. A login that exists but is not in the role
				// gets a grant, and so does a role member with no server login.
				if (!IsRoleMember(user, role) || !UserHasLogonPermissions(user))
				{
					GrantAccess(user, role);
				}
			}

			/// <summary>
			///     Determines whether [is role member] [the specified user].
			/// </summary>
			/// <param name = "user">The user.</param>
			/// <param name = "role">The role.</param>
			/// <returns><c>true</c> if [is role member] [the specified user]; otherwise, <c>false</c>.</returns>
			/// <exception cref = "System.ArgumentNullException">user or role is null.</exception>
			internal bool IsRoleMember(string user, string role)
			{
				if (role == null)
					throw new ArgumentNullException("role");

				if (user == null)
					throw new ArgumentNullException("user");

				// Reads the compatibility views sysmembers and sysusers, matching a SQL role by
				// name against the user's login SID. The answer comes back in an output parameter
				// because ExecuteNonQuery returns no rows.
				var Cmd = new SqlCommand();
				Cmd.CommandType = CommandType.Text;
				Cmd.CommandText =
					"select @is_member = case when exists (select null from dbo.sysmembers m inner join dbo.sysusers u on u.uid = m.memberuid inner join dbo.sysusers r on r.uid = m.groupuid where (r.name = @role_name and r.issqlrole = 1) and \r\n(u.sid = SUSER_SID(@user_name))) then 1 else 0 end";

				var outputParam = Cmd.Parameters.Add("@is_member", SqlDbType.Int);
				outputParam.Direction = ParameterDirection.Output;
				Cmd.Parameters.Add("@role_name", SqlDbType.NVarChar, 128).Value = role;
				Cmd.Parameters.Add("@user_name", SqlDbType.NVarChar, 128).Value = user;
				_dbConfig.ExecuteNonQuery(_connectionString, Cmd);

				// The output parameter is filled once the command has run, which
				// DBConfig.ExecuteNonQuery does before it returns. The CASE sets it to 1 or 0.
				return 1 == (int) outputParam.Value;
			}

			private bool UserHasLogonPermissions(string username)
			{
				var Cmd = new SqlCommand();
				Cmd.CommandType = CommandType.Text;
				// This is a server-level check for the login's SID in master's syslogins.
				// string.Format with no arguments leaves the text as it is.
				Cmd.CommandText = string.Format("SELECT @has_Logon = case when exists (select sid FROM master.dbo.syslogins where sid = ( SUSER_SID(@user_name) ))then 1 else 0 end");

				var outputParam = Cmd.Parameters.Add("@has_Logon", SqlDbType.Int);
				outputParam.Direction = ParameterDirection.Output;
				Cmd.Parameters.Add("@user_name", SqlDbType.NVarChar, 128).Value = username;
				_dbConfig.ExecuteNonQuery(_connectionString, Cmd);

				return 1 == (int)outputParam.Value;
			}

			/// <summary>
			/// Grants access to the user to the database
			/// </summary>
			/// <param name="username"></param>
			/// <param name="role"></param>
			internal void GrantAccess(string username, string role)
			{
				// If this fails then the account was not found
				SecurityIdentifier sid = new
					NTAccount(username).Translate(typeof(SecurityIdentifier)) as SecurityIdentifier;

				// The as-cast can yield null, and BindSidParameter then throws
				// ArgumentNullException.
				GrantAccess(sid, role);
			}


			/// <summary>
			///     Give User access to database, and add to the specified db_roll.
			///     File sets give to the dbo, this will only add the user if databaseOwner is empty
			/// </summary>
			/// <param name = "sid">The security identifier of the user</param>
			/// <param name = "role">The database roll</param>
			internal void GrantAccess(SecurityIdentifier sid, string role)
			{
				SqlCommand cmd;

				if (String.IsNullOrEmpty(Username))
				{
					cmd = GetBasicSecurityCommand();
					// Appends to the base batch that resolves @user_name from @sid. It creates the
					// login when a name was resolved, looks up an existing database user by SID,
					// and calls sp_grantdbaccess only when none exists, taking the new user name
					// from its output.
					cmd.CommandText +=
						"if (@user_name is not null) exec sp_grantlogin @user_name "
						+ "declare @db_user_name sysname "
						+ "select @db_user_name = name from sysusers where sid = @sid "
						+ "if (@db_user_name is null and @user_name is not null) exec sp_grantdbaccess @user_name, @db_user_name output ";

					BindSidParameter(cmd, sid);

					if (role != null)
					{
						// Role membership is added only when a role is given, and is skipped when
						// the user's id is one of the listed ids.
						cmd.CommandText +=
							"if not user_id(@db_user_name) in (1,0,3,4) exec sp_addrolemember @role, @db_user_name";

						cmd.Parameters.Add("@role", SqlDbType.NVarChar, 128).Value = role;
					}
				}
                else
                {
                    return;
                }

				_dbConfig.ExecuteNonQuery(_connectionString, cmd);
			}

		/// <summary>
		///      Binds the sid parameter.
		/// </summary>
		/// <param name = "cmd">The CMD.</param>
		/// <param name = "sid">The sid.</param>
		/// <returns>SqlParameter</returns>
		private static SqlParameter BindSidParameter(SqlCommand cmd, SecurityIdentifier sid)
		{
			if (null == sid)
			{
				throw new ArgumentNullException("sid");
			}

			var length = 0;

			// The null check above has already thrown, so length here is always the SID's
			// BinaryLength.
			if (sid != null)
			{
				length = sid.BinaryLength;
			}

			// The parameter is sized to the exact SID byte length, and GetBinaryForm fills the
			// array from offset 0.
			var p = cmd.Parameters.Add("@sid", SqlDbType.VarBinary, length);
			var b = new byte[length];

			sid.GetBinaryForm(b, 0);
			p.Value = b;

			return p;
		}

		private static SqlCommand GetBasicSecurityCommand()
		{
			var cmd = new SqlCommand();
			cmd.CommandType = CommandType.Text;
			// Every statement appended later reads @user_name, so this declaration must stay at
			// the start of the batch.
			cmd.CommandText = "declare @user_name sysname select @user_name = SUSER_SNAME(@sid) ";

			return cmd;
		}

			public void SetDBAccessPermission(string dbServer, string dbName, string username, string dbRole)
			{
				// The database name goes into a double-quoted identifier with its quotes doubled,
				// so a"b becomes "a""b". The login is added to the role unless its database user
				// is dbo.
				string cmdText = string.Format("USE \"{0}\" DECLARE @user as VarChar(max) set @user = (SELECT name FROM sys.database_principals where sid = (SELECT sid FROM master.dbo.syslogins WHERE loginname = @login_name)) IF (@user is null) or (@user <> 'dbo') BEGIN EXEC sp_addrolemember @role_name, @login_name  END",
					(dbName ?? string.Empty).Replace("\"", "\"\""));

				// Integrated security connects as the current process's Windows identity. dbServer
				// is concatenated as given.
				string connectionString = "Server=" + dbServer + ";Integrated Security=SSPI";

				var cmd = new SqlCommand();
				cmd.CommandType = CommandType.Text;
				cmd.CommandText = cmdText;
				cmd.Parameters.Add("@login_name", SqlDbType.NVarChar, 128).Value = (object)username ?? DBNull.Value;
				cmd.Parameters.Add("@role_name", SqlDbType.NVarChar, 128).Value = (object)dbRole ?? DBNull.Value;

				DBConfig dbConfig = new DBConfig();
				dbConfig.ExecuteNonQuery(connectionString, cmd);
			}
    }

    public class DBConfig
		{
			/// <summary>
			/// Determines whether using the configured service account whether we can access the content database
			/// </summary>
			/// <param name="siteUrl"></param>
			/// <param name="dbName"></param>
			/// <returns></returns>
			public bool HasContentDBAccess(string siteUrl, out string dbName)
			{
				using (var site = new SPSite(siteUrl))
				{
					// Only the first content database of the site's web application is checked.
					var spDatabase = site.WebApplication.ContentDatabases[0];

					if (HasDBAccess(spDatabase.DatabaseConnectionString))
					{
						// On success dbName is empty. On failure it holds the database name so the
						// caller can report it.
						dbName = "";
						return true;
					}
					dbName = spDatabase.Name;
					return false;

				}
			}

			/// <summary>
			/// Determines Sharepoint Configuration database access
			/// </summary>
			/// <param name="dbName"></param>
			/// <returns></returns>
			public bool HasConfigDBAccess(out string dbName)
			{
				string databaseConnectionString = "";
				string dbname = "";
				// The configuration database is found by its runtime type name, and the first
				// match wins. If nothing matches, both the connection string and the name stay
				// empty and are passed on as they are.
				foreach (SPDatabase sPDatabase in SPWebService.ContentService.DefaultDatabaseInstance.Databases)
				{
					if (sPDatabase.GetType().FullName.Equals("Microsoft.SharePoint.Administration.SPConfigurationDatabase"))
					{
						databaseConnectionString = sPDatabase.DatabaseConnectionString;
						dbname = sPDatabase.Name;
						break;
					}
				}
				dbName = dbname;
				return HasDBAccess(databaseConnectionString);
			}

			/// <summary>
			/// Determine Sharepoint content database access
			/// </summary>
			/// <param name="dbName"></param>
			/// <returns></returns>
			public bool HasAdminContentDBAccess(out string dbName)
			{
				string databaseConnectionString = "";

				var spDatabase = SPAdministrationWebApplication.Local.ContentDatabases[0];
				databaseConnectionString = spDatabase.DatabaseConnectionString;
				dbName = spDatabase.Name;

				return HasDBAccess(databaseConnectionString);
			}

			public bool HasDBAccess(string connString)
			{
				// Checks as the current Windows identity, such as DOMAIN\name.
				return HasDBAccess(connString, WindowsIdentity.GetCurrent().Name);
			}

			public bool HasDBAccess(string connString, string userName)
			{

				SqlConnection sqlConn = null;
				SqlCommand sqlCmd = null;

				var connectionBuilder = new SqlConnectionStringBuilder(connString);
				try
				{
					sqlConn = new SqlConnection(connString);
					// A SqlException while opening returns false before any query runs.
					sqlConn.Open();
				}
				catch (SqlException)
				{
					return false;
				}

				// This is a template: {0} is the comparison operator and {1} the principal name,
				// both filled in later with Replace. The batch returns an nchar of 1 or 0 as a
				// scalar.
				string scriptForUserCheck = "DECLARE @RETURN nchar ";
				scriptForUserCheck += "if exists (select name ";
				scriptForUserCheck += "from sys.database_role_members rm  ";
				scriptForUserCheck += "inner join sys.database_principals p on p.principal_id = rm.member_principal_id ";
				scriptForUserCheck += "where name {0} '{1}') ";
				scriptForUserCheck += "begin SET @RETURN = 1 end ";
				scriptForUserCheck += "Else ";
				scriptForUserCheck += "begin SET @RETURN = 0 end ";
				scriptForUserCheck += "SELECT @RETURN ";
                // Switches to the connection's initial catalog, with brackets doubled, and looks
                // up the database principal mapped to the user's login.
                string scriptForDBOCheck = "Use [" + connectionBuilder.InitialCatalog.Replace("]", "]]") + "] ";
                scriptForDBOCheck += "select name from sys.database_principals where sid = (select sid from master.dbo.syslogins where loginname = '" + EscapeSqlLiteral(userName) + "')";

				try
				{
					string scriptForUserCheckText = scriptForUserCheck.Replace("{0}", "=").Replace("{1}", EscapeSqlLiteral(userName));
					sqlCmd = sqlConn.CreateCommand();
					sqlCmd.CommandType = CommandType.Text;
					sqlCmd.CommandText = scriptForUserCheckText;

					object retValue = sqlCmd.ExecuteScalar();

					if (retValue.ToString().Equals("1"))
					{
						return true;
                    }

                    sqlCmd = sqlConn.CreateCommand();
                    sqlCmd.CommandType = CommandType.Text;
                    sqlCmd.CommandText = scriptForDBOCheck;

                    retValue = sqlCmd.ExecuteScalar();

                    // A login mapped to dbo counts as access.
                    if (retValue != null && retValue.Equals("dbo")) {
                        return true;
                    }
                    {
                        string[] groups;
                        // Groups are read under elevated privileges, and each one is tested with
                        // LIKE '%\group'. For example, group Admins matches principal
                        // DOMAIN\Admins. The return leaves only the lambda, which stops the loop
                        // with retValue holding "1".
                        SPSecurity.RunWithElevatedPrivileges(() => {
                            using (var _accountManagement = new Utilities.AccountManagement()) {
                                groups = _accountManagement.GetUserGroups(userName);
                                foreach (string s in groups) {
                                    scriptForUserCheckText = scriptForUserCheck.Replace("{0}", "LIKE").Replace("{1}", "%\\" + EscapeSqlLiteral(s));
                                    sqlCmd = sqlConn.CreateCommand();
                                    sqlCmd.CommandType = CommandType.Text;
                                    sqlCmd.CommandText = scriptForUserCheckText;

                                    retValue = sqlCmd.ExecuteScalar();

                                    if (retValue.ToString().Equals("1")) {
                                        return;
                                    }
                                }
                            }
                        });
                    }

					// retValue holds the last query's result: "1" after a group match, otherwise
					// the last group's "0", or the dbo check's result when there are no groups.
					if (retValue != null && retValue.Equals("1"))
					{
						return true;
					}
					return false;
				}
				catch (SqlException)
				{ 
					// A SQL error in any of the checks gives false. Other exception types
					// propagate.
					return false;
				}
				finally 
				{ 
					// The connection is closed on every path, and the command disposed here is the
					// last one assigned.
					if (sqlConn != null) 
					{ 
						sqlConn.Close(); 
						sqlConn.Dispose(); 
					} 
				
					if (sqlCmd != null) 
						sqlCmd.Dispose(); 
				}
			}

			private static string EscapeSqlLiteral(string value)
			{
				// Doubles single quotes, so it's becomes it''s. A null value stays null.
				return value == null ? null : value.Replace("'", "''");
			}


			public string GetAdminContentDBConnectionString()
			{
				return
					SPAdministrationWebApplication.Local.ContentDatabases[0].
						DatabaseConnectionString;
			}

			/// <summary>
			/// Attaches the caller's command to a new connection. Output parameters can be read
			/// after this returns. Exceptions propagate once the connection is closed.
			/// </summary>
			public void ExecuteNonQuery(string connString, SqlCommand command)
			{
				SqlConnection sqlConn = null;
				SqlCommand sqlCmd = null;
				try
				{
					sqlConn = new SqlConnection(connString);
					sqlConn.Open();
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
							sqlCmd.Dispose();
					}
				}
			}


			/// <summary>
			/// Builds its own command from the given text and type on a fresh connection.
			/// </summary>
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
							sqlCmd.Dispose();
					}
				}
			}

			/// <summary>
			///     Executes the multiple DB script non query.
			/// </summary>
			/// <param name="connString">The conn string.</param>
			/// <param name="cmdsText">The CMDS text.</param>
			/// <param name="cmdType">Type of the CMD.</param>
			internal void ExecuteMultipleDBScriptNonQuery(string connString, string[] cmdsText, CommandType cmdType)
			{
				SqlConnection sqlConn = null;
				SqlCommand sqlCmd = null;

				try
				{
					sqlConn = new SqlConnection(connString);
					sqlConn.Open();
					// Scripts run in order on one connection with no transaction. An exception
					// stops the remaining scripts, and the earlier ones stay executed.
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
							sqlCmd.Dispose();
					}
				}
			}
    }
}
