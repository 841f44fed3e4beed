using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;

namespace SourceCode.Workflow.Runtime.Management
{
    class ManagementParameters : Dictionary<string, object>
    {
        /// <summary>
        /// Gets an instance of the command parameters class object
        /// </summary>
        internal ManagementParameters Parameters
        {
            get { return this; }
        }

        public ManagementParameters()
        {
        }

        /// <summary>
        /// The name is both the dictionary key and the SQL parameter name. A null or empty array
        /// sends a null table value.
        /// </summary>
        public void AddNVarCharArray(string name, string[] values)
        {
            var tvp = values == null || values.Length == 0 ? null : CreateTvp(values);
            var parameter = new SqlParameter(name, tvp)
            {
                SqlDbType = SqlDbType.Structured,
                TypeName = "[Server].[NVarCharArray]"
            };

            Add(name, parameter);
        }

        private static IEnumerable<SqlDataRecord> CreateTvp(IEnumerable<string> values)
        {
            // A single record is reused, so each row is overwritten by the next. Rows must be
            // consumed as they stream, not collected.
            var record = new SqlDataRecord(new SqlMetaData("Value", SqlDbType.NVarChar, -1));
            foreach (var value in values)
            {
                record.SetString(0, value);
                yield return record;
            }
        }
    }
}
