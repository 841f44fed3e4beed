/*
 * Two helpers, marked AvailableAsVariable, parse a SQL Server connection string with
 * SqlConnectionStringBuilder and return its user ID or its password; each call parses the string
 * anew.
 */
using Microsoft.Win32;
using System.Data.SqlClient;

using SourceCode.Install.Package;
using SourceCode.Install.Package.Targets;
using static SourceCode.Install.Logging.CommonAttribute;

namespace SourceCode.Install.Package.Actions.Database
{
    public class ConnstringQuery
    {
        [AvailableAsVariable]
        public string GetUserFromConnString(string connstring)
        {
            // A malformed string makes the builder constructor throw, and a string without a user
            // ID gives an empty string rather than null.
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connstring);
            return builder.UserID;
        }

        [AvailableAsVariable]
        public string GetPassWordFromConnString(string connstring)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connstring);
            return builder.Password;
        }
    }
}
