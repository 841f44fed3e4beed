/*
 * Three static helpers build a SqlCommand on a connection the caller supplies and owns, copying
 * each dictionary entry into the command's parameters by name with AddWithValue. The command type
 * defaults to stored procedure. A null dictionary means the command is sent with no parameters.
 * None of these methods opens or closes the connection.
 */
namespace SourceCode.Security.Claims
{
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;

    internal class SqlDal
    {
        /// <summary>
        /// The connection must already be open, because nothing here opens it and ExecuteNonQuery
        /// fails on a closed connection.
        /// </summary>
        internal static void ExecuteWithNonQuery(SqlConnection sqlConn, string sqlCommandText, Dictionary<string, object> parameters, CommandType type = CommandType.StoredProcedure) {
            using (SqlCommand cmd = new SqlCommand()) {

                cmd.Connection = sqlConn;

                cmd.CommandType = type;
                cmd.CommandText = sqlCommandText;
                cmd.Parameters.Clear();
                if (parameters != null) {
                    foreach (KeyValuePair<string, object> param in parameters) {
                        // AddWithValue infers the SQL type from each value's runtime type, so the
                        // key must match the parameter name the procedure or statement expects.
                        cmd.Parameters.AddWithValue(param.Key, param.Value);
                    }
                }

                // The affected-row count returned by ExecuteNonQuery is discarded, so callers
                // cannot tell how many rows changed.
                cmd.ExecuteNonQuery();
            }
        }

        internal static object ExecuteWithScalar(
            SqlConnection sqlConn,
            string sqlCommandText,
            Dictionary<string, object> parameters,
            CommandType cmdType = CommandType.StoredProcedure) {
            object scalarValue = null;
            string sqlCommandTextLocal = sqlCommandText;
            using (SqlCommand cmd = new SqlCommand()) {
                cmd.Connection = sqlConn;
                cmd.CommandType = cmdType;
                cmd.CommandText = sqlCommandTextLocal;
                cmd.Parameters.Clear();
                if (parameters != null) {
                    foreach (KeyValuePair<string, object> param in parameters) {
                        cmd.Parameters.AddWithValue(param.Key, param.Value);
                    }
                }

                // ExecuteScalar yields the first column of the first row, or null when no rows
                // come back.
                scalarValue = cmd.ExecuteScalar();
            }

            return scalarValue;
        }

        internal static SqlCommand GetSqlCommand(
            SqlConnection sqlConn,
            string sqlCommandText,
            Dictionary<string, object> parameters,
            CommandType cmdType = CommandType.StoredProcedure) {
            SqlCommand rtnVal = null;
            string sqlCommandTextLocal = sqlCommandText;
            using (SqlCommand cmd = new SqlCommand()) {
                cmd.Connection = sqlConn;
                cmd.CommandType = cmdType;
                cmd.CommandText = sqlCommandTextLocal;
                if (parameters != null) {
                    foreach (KeyValuePair<string, object> param in parameters) {
                        cmd.Parameters.AddWithValue(param.Key, param.Value);
                    }
                }

                rtnVal = cmd;
            }

            return rtnVal;
        }
    }
}
