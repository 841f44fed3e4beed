/*
 * Runs the kViewProcInst stored procedure against the LogServerDB connection settings to read one
 * process instance's view data.
 */
using System.Data;
using SourceCode.Data;

namespace SourceCode.Workflow.Runtime.ShapesView
{
    internal class SqlDataService : IDataService
    {
        const string LogServerDB = "LogServerDB";

        DacSettings _dacSettings;

        internal SqlDataService()
        {
            _dacSettings = new DacSettings(LogServerDB);
        }

        public IDataReader ViewProcInst(int procInstId)
        {
            using (Dac dac = _dacSettings.Create())
            {
                // CloseConnection makes closing the returned reader also close its connection.
                return dac.ExecuteReader(CommandBehavior.CloseConnection, CommandType.StoredProcedure, "kViewProcInst", new object[] { "ProcInstID", procInstId });
            }
        }
    }
}
