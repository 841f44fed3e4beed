using System.Data;
using System.Data.SqlClient;

namespace SourceCode.Common.Data
{
    /// <summary>
    /// Runs a command on an open connection and fills a DataSet with its result sets.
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
    }
}
