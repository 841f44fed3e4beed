using System;
using System.Data.SqlClient;

namespace SourceCode.Identity.Storage.Sql.SqlClient
{
    /// <summary>
    /// Connection string helpers of the repository: retry settings for the connection, and a form
    /// without credentials for the logs.
    /// </summary>
    internal static class SqlConnectionStringBuilderExtensions
    {
        /// <summary>
        /// Returns a copy of the builder with the retry count, retry interval and connect timeout
        /// of the options; the builder passed in is left as it is.
        /// </summary>
        internal static SqlConnectionStringBuilder MakeRobust(this SqlConnectionStringBuilder builder, SqlConnectionRetryOptions options)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            return new SqlConnectionStringBuilder(builder.ConnectionString)
            {
                ConnectRetryCount = options.ConnectRetryCount,
                ConnectRetryInterval = options.ConnectRetryInterval,
                ConnectTimeout = options.ConnectTimeout
            };
        }

        /// <summary>
        /// Removes the user name and password that the connection string carries.
        /// </summary>
        internal static void ClearInlineCredentials(this SqlConnectionStringBuilder builder)
        {
            builder.Remove("User ID");
            builder.Remove("Password");
        }
    }
}
