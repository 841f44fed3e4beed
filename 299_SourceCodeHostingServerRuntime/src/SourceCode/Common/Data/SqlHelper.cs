using System.Data;
using System.Data.SqlClient;

namespace SourceCode.Common.Data
{
    /// <summary>
    /// Runs a command, on an open connection or on a connection string, and fills a DataSet with
    /// its result sets, returns a reader over them or returns the rows it affected.
    /// </summary>
    public static class SqlHelper
    {
        public static DataSet ExecuteDataset(SqlConnection connection, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            using (SqlCommand cmd = new SqlCommand(commandText, connection))
            {
                cmd.CommandType = commandType;
                if (commandParameters != null)
                {
                    cmd.Parameters.AddRange(commandParameters);
                }
                DataSet ds = new DataSet();
                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    da.Fill(ds);
                }
                cmd.Parameters.Clear();
                return ds;
            }
        }

        /// <summary>
        /// Opens a connection of its own for the one command.
        /// </summary>
        public static DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                return ExecuteDataset(connection, commandType, commandText, commandParameters);
            }
        }

        /// <summary>
        /// Opens a connection of its own for the one command; closing the reader closes it.
        /// </summary>
        public static SqlDataReader ExecuteReader(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            SqlConnection connection = new SqlConnection(connectionString);
            try
            {
                SqlCommand cmd = new SqlCommand(commandText, connection);
                cmd.CommandType = commandType;
                if (commandParameters != null)
                {
                    cmd.Parameters.AddRange(commandParameters);
                }
                connection.Open();
                return cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Opens a connection of its own for the one command and returns the rows it affected.
        /// </summary>
        public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand(commandText, connection))
            {
                cmd.CommandType = commandType;
                if (commandParameters != null)
                {
                    cmd.Parameters.AddRange(commandParameters);
                }
                connection.Open();
                int rows = cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                return rows;
            }
        }
    }
}
