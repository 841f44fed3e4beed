using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;

namespace SourceCode.Data
{
    /// <summary>
    /// Command helpers leave unset properties at their SqlCommand defaults: Text type and a 30
    /// second timeout.
    /// </summary>
    internal static class SqlExtensionMethods
    {
        /// <summary>
        /// Creates a Sql command for the current connection with the specified <paramref name="commandText"/> string.
        /// </summary>
        /// <param name="connection">The <see cref="SqlConnection"/> to utilise.</param>
        /// <param name="commandText">The SQL CommandText.</param>
        /// <param name="commandType">The SQL CommandType.</param>
        /// <returns>Returns a Sql command.</returns>
        public static SqlCommand CreateCommand(this SqlConnection connection, string commandText, CommandType commandType = CommandType.Text)
        {
            var command = connection.CreateCommand();
            command.CommandText = commandText;
            command.CommandType = commandType;
            return command;
        }

        /// <summary>
        /// Creates a Sql command for the current connection with the specified <paramref name="commandText"/> string and <paramref name="commandTimeout"/>.
        /// </summary>
        /// <param name="connection">The <see cref="SqlConnection"/> to utilise.</param>
        /// <param name="commandText">The SQL CommandText.</param>
        /// <param name="commandTimeout">The SQL CommandTimeout.</param>
        /// <returns>Returns a Sql command.</returns>
        public static SqlCommand CreateCommand(this SqlConnection connection, string commandText, int commandTimeout)
        {
            var command = connection.CreateCommand();
            command.CommandText = commandText;
            command.CommandTimeout = commandTimeout;
            return command;
        }

        /// <summary>
        /// Creates a Sql command for the current connection with the specified <paramref name="commandText"/> string,
        /// <paramref name="commandType"/> and <paramref name="commandTimeout"/>.
        /// </summary>
        /// <param name="connection">The <see cref="SqlConnection"/> to utilise.</param>
        /// <param name="commandText">The SQL CommandText.</param>
        /// <param name="commandType">The SQL CommandType.</param>
        /// <param name="commandTimeout">The SQL CommandTimeout.</param>
        /// <returns>Returns a Sql command.</returns>
        public static SqlCommand CreateCommand(this SqlConnection connection, string commandText, CommandType commandType, int commandTimeout)
        {
            var command = connection.CreateCommand();
            command.CommandText = commandText;
            command.CommandType = commandType;
            command.CommandTimeout = commandTimeout;
            return command;
        }

        /// <summary>
        /// Reopens the given connection if it is not open.
        /// </summary>
        /// <param name="connection">The <see cref="SqlConnection"/> to reopen.</param>
        public static void Reopen(this SqlConnection connection)
        {
            Reopen(connection, revert: false);
        }

        /// <summary>
        /// Reopens the given connection if it is not open.
        /// </summary>
        /// <param name="connection">The <see cref="SqlConnection"/> to reopen.</param>
        /// <param name="revert">Indicates whether to revert identity before reopening the connection.</param>
        public static void Reopen(this SqlConnection connection, bool revert)
        {
            // A null connection is ignored rather than rejected.
            if (connection != null)
            {
                switch (connection.State)
                {
                    // Open needs nothing, and states such as Connecting, Executing or Fetching
                    // fall through untouched, so the connection may still be busy on return.
                    case ConnectionState.Open:
                        break;

                    case ConnectionState.Closed:
                        // Impersonate with a zero token reverts to the process identity until the
                        // context is disposed; a null in a using block is allowed and simply skips
                        // disposal.
                        using (revert ? WindowsIdentity.Impersonate(IntPtr.Zero) : null)
                        {
                            connection.Open();
                        }
                        break;

                    // A broken connection must be closed before Open can succeed, since Open on a
                    // non-closed connection throws.
                    case ConnectionState.Broken:
                        using (revert ? WindowsIdentity.Impersonate(IntPtr.Zero) : null)
                        {
                            connection.Close();
                            connection.Open();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// False for a null parameter, a null value or DBNull; an empty string counts as a value
        /// only when keepEmptyString is true.
        /// </summary>
        public static bool HasValue(this SqlParameter parameter, bool keepEmptyString = false)
        {
            if (parameter == null) return false;
            if (parameter.Value == null) return false;
            if (parameter.Value == DBNull.Value) return false;
            // Any non-string value is judged by its text, so zero or false still count as values.
            var value = parameter.Value.ToString();
            if (value == null) return false;
            if (string.IsNullOrEmpty(value) && !keepEmptyString) return false;
            return true;
        }

        /// <summary>
        /// The parameter starts as DBNull so it is sent as SQL NULL; a null Value would leave it
        /// unsent, and a stored procedure would then use its default or fail.
        /// </summary>
        public static SqlParameter AddWithNullValue(this List<SqlParameter> list, string parameterName, SqlDbType dbType)
        {
            var param = new SqlParameter(parameterName, dbType)
            {
                Value = DBNull.Value
            };
            list.Add(param);
            return param;
        }
    }
}
