/*
 * Manages SharePoint application pools and grants SQL Server roles to an account. A pool is
 * registered in both the administration and content service collections: existence checks search
 * either one by case-insensitive name, creation adds the pool to both, an update rewrites the
 * credentials in whichever collection holds it, and deletion goes through the content service. The
 * SQL methods build T-SQL text with account, role and database names escaped for each quoting
 * context by the three Escape helpers, then run it through DBConfig. The class is marked obsolete
 * in favour of SPApplicationPoolConfig.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.SharePoint;
using System.Security;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using SourceCode.Web.Utilities;
using SourceCode.SharePoint.Configuration;
using System.Data;

namespace SourceCode.SharePoint.Utilities
{
    [Obsolete("This class is obsolete. Please use SPApplicationPoolConfig instead")]
    public class Configuration
    {
        /// <summary>
        /// Creates a new SharePoint Application Pool. 
        /// </summary>
        /// <param name="appPoolName">Name of the application pool to be created.</param>
        /// <param name="username">Name of the user account under which the application pool will run.</param>
        /// <param name="password">Password for the user under which the application pool will run.</param>
        public void CreateSPApplicationPool(string appPoolName, string username, SecureString password)
        {
            // An existing pool makes this overload throw; the overload with an update flag updates
            // that pool instead.
            if (HasSPAppPool(appPoolName))
            {
                throw new Exception("The specified application pool already exist. Please remove the application pool.");
            }

            SPApplicationPool appPool = new SPApplicationPool(appPoolName, SPWebService.ContentService);
            appPool.Name = appPoolName;
            appPool.CurrentIdentityType = IdentityType.SpecificUser;
            appPool.Username = username;
            // The SecureString is turned into a plain string here because the Password property is
            // set from a string.
            appPool.Password = K2SecureString.ToString(password);

            // The same pool object is added to both services and each service is saved, so
            // Provision and Deploy run only once both collections hold it.
            SPWebService.AdministrationService.ApplicationPools.Add(appPool);
            SPWebService.AdministrationService.Update();
            SPWebService.ContentService.ApplicationPools.Add(appPool);
            SPWebService.ContentService.Update();
            appPool.Provision();
            appPool.Deploy();
        }

        public void CreateSPApplicationPool(string appPoolName, string username, SecureString password, bool update)
        {
            // A pool that exists is only updated when update is true; when update is false it is
            // left as it is.
            if (!HasSPAppPool(appPoolName))
                CreateSPApplicationPool(appPoolName, username, password);
            else if (update)
                UpdateSPApplicationPool(appPoolName, username, password);
        }

        public void UpdateSPApplicationPool(string appPoolName, string username, SecureString password)
        {
            // Each service is checked on its own, so a pool present in only one collection is
            // still updated; the copy from each collection is updated and provisioned in turn.
            if (HasAdminSPAppPool(appPoolName))
            {
                SPApplicationPool appPool = SPWebService.AdministrationService.ApplicationPools.GetValue<SPApplicationPool>(appPoolName);
                appPool.Username = username;
                appPool.Password = K2SecureString.ToString(password);

                appPool.Update();
                appPool.UpdateCredentials("");
                appPool.Provision();
            }

            if (HasContenSPAppPool(appPoolName))
            {
                SPApplicationPool appPool = SPWebService.ContentService.ApplicationPools.GetValue<SPApplicationPool>(appPoolName);
                appPool.Username = username;
                appPool.Password = K2SecureString.ToString(password);

                appPool.Update();
                appPool.UpdateCredentials("");
                appPool.Provision();
            }
        }

        /// <summary>
        /// Deletes an existing SharePoint Application Pool. 
        /// </summary>
        /// <param name="appPoolName">Name of the application pool to be deleted.</param>
        public void DeleteSPApplicationPool(string appPoolName)
        {
            if (!HasSPAppPool(appPoolName))
            {
                throw new Exception("The specified application pool does not exist and cannot be deleted.");
            }
            else
            {
                SPApplicationPool appPool = SPWebService.ContentService.ApplicationPools.GetValue<SPApplicationPool>(appPoolName);
                appPool.Uncache();
                appPool.Unprovision();
                appPool.Delete();
                SPWebService.ContentService.ApplicationPools.Remove(appPool.Id);       
            }
        }

        public bool HasSPAppPool(string appPoolName)
        {
            // True when either service holds the name; the comparison ignores case, so "Pool" and
            // "pool" count as the same pool.
            if(HasAdminSPAppPool(appPoolName) ||HasContenSPAppPool(appPoolName))
            {
                return true;
            }
            return false;
            
        }

        private bool HasAdminSPAppPool(string appPoolName)
        {
            foreach (SPApplicationPool appPool in SPWebService.AdministrationService.ApplicationPools)
            {
                if (appPool.Name.Equals(appPoolName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        private bool HasContenSPAppPool(string appPoolName)
        {
            foreach (SPApplicationPool appPool in SPWebService.ContentService.ApplicationPools)
            {
                if (appPool.Name.Equals(appPoolName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
            }

        public void SetSSPDBAccess(string username)
        {

            // The {0} and {1} markers are filled later with string.Replace, not string.Format, so
            // each place can get its own escaping.
            string createDBCommand = "EXEC sp_addsrvrolemember \"{1}\", 'dbcreator'";
            string securitySetCommand = "EXEC sp_addsrvrolemember \"{1}\", 'securityadmin'";
            // Looks up the database user mapped to the login's SID and adds it to db_owner when no
            // mapped user exists or the user is not dbo; a login already mapped to dbo owns the
            // database and is left alone.
            string dbOwnerSetCommand = "USE \"{0}\" DECLARE @user as VarChar(max) set @user = (SELECT name FROM sys.database_principals where sid = (SELECT sid FROM master.dbo.syslogins WHERE loginname = N'{1}')) IF (@user is null) or (@user <> 'dbo') BEGIN EXEC sp_addrolemember N'db_owner', [{1}]  END";

            foreach (SPDatabase db in SPWebService.AdministrationService.DefaultDatabaseInstance.Databases)
            {
                // Only the first database with this type name is handled, because the loop breaks
                // after running its commands.
                if (db.TypeName.Equals("Shared Service Provider Database", StringComparison.InvariantCultureIgnoreCase))
                {
                    createDBCommand = createDBCommand.Replace("{1}", EscapeSqlQuoted(username));
                    securitySetCommand = securitySetCommand.Replace("{1}", EscapeSqlQuoted(username));
                    // Whole tokens "N'{1}'" and "[{1}]" are replaced so each spot gets the right
                    // escaping, e.g. user dom\a'b becomes N'dom\a''b' in the literal and [dom\a'b]
                    // in brackets.
                    dbOwnerSetCommand = dbOwnerSetCommand.Replace("{0}", EscapeSqlQuoted(db.Name))
                        .Replace("N'{1}'", "N'" + EscapeSqlLiteral(username) + "'")
                        .Replace("[{1}]", "[" + EscapeSqlBracketed(username) + "]");

                    DBConfig dbconfig = new DBConfig();
                    List <String> commands = new List<String>(3);
                    commands.Add(createDBCommand);
                    commands.Add(securitySetCommand);
                    commands.Add(dbOwnerSetCommand);

                    // All three commands run against that database's own connection string.
                    dbconfig.ExecuteMultipleDBScriptNonQuery(db.DatabaseConnectionString, commands.ToArray(), CommandType.Text);

                    break;
                }
            }
        }

        public void SetDBAccessPermission(string dbServer, string dbName, string username, string dbRole)
        {
            // The username appears twice with two escapings, once as a literal and once as a
            // bracketed name, while dbRole sits in an N'' literal and so is escaped as one.
            string dbOwnerSetCommand = string.Format("USE \"{0}\" DECLARE @user as VarChar(max) set @user = (SELECT name FROM sys.database_principals where sid = (SELECT sid FROM master.dbo.syslogins WHERE loginname = N'{1}')) IF (@user is null) or (@user <> 'dbo') BEGIN EXEC sp_addrolemember N'{2}', [{3}]  END", EscapeSqlQuoted(dbName), EscapeSqlLiteral(username), EscapeSqlLiteral(dbRole), EscapeSqlBracketed(username));
            // Integrated Security makes the script run under the Windows identity of the current
            // process.
            string connString = "Server=" + dbServer + ";DataBase=" + dbName + ";Integrated Security=SSPI";
            DBConfig dbconfig = new DBConfig();
            dbconfig.ExecuteDBScriptNonQuery(connString, dbOwnerSetCommand, System.Data.CommandType.Text);
        }

        private static string EscapeSqlLiteral(string value)
        {
            // A null value is returned as null; otherwise each single quote is doubled, so a'b
            // becomes a''b.
            return value == null ? value : value.Replace("'", "''");
        }

        private static string EscapeSqlBracketed(string value)
        {
            // Doubling ']' keeps the name inside its brackets, so a]b becomes a]]b.
            return value == null ? value : value.Replace("]", "]]");
        }

        private static string EscapeSqlQuoted(string value)
        {
            // Doubling '"' keeps a quoted identifier intact, so a"b becomes a""b.
            return value == null ? value : value.Replace("\"", "\"\"");
        }
    }
}
