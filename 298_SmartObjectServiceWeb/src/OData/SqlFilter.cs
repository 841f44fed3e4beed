/*
 * Holds the SQL command text and parameters for a list query, the list method name used in
 * authorization errors, and a settable count of skipped records.
 */
using System.Data.Common;

namespace SmartObjectService.Web.OData
{
    public class SqlFilter : ISmartObjectExecutionFilter
    {
        public string CommandText { get; private set; }
        public DbParameter[] DbParameters { get; private set; }
        public string ListMethodName { get; internal set; }
        public int SkippedRecords { get; set; }

        public SqlFilter(string cmdText, DbParameter[] dbParameters)
        {
            CommandText = cmdText;
            DbParameters = dbParameters;
        }
    }
}
