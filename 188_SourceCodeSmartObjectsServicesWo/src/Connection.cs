/*
 * Keeps one shared SqlConnection per database, workflow and workflow log, in static fields and
 * returns it on each call. A new connection is opened only when none is held yet or the held one
 * is Closed. Otherwise the existing one is returned, and the passed connection string is not
 * compared with it.
 */
using System;
using System.Data.SqlClient;

namespace SourceCode.SmartObjects.Services.Workflow
{
    [Obsolete]
    public static class Connection
    {
        private static SqlConnection _logDBConn;
        private static SqlConnection _DBConn;

        public static SqlConnection OpenWorkflowLogDbConnection(string workflowLogConnectionString)
        {
            if (string.IsNullOrEmpty(workflowLogConnectionString))
            {
                throw new Exception("workflowLogConnectionString not set.");
            }

            // A held connection in any state other than Closed is returned as it is.
            if ((_logDBConn == null) || (_logDBConn.State == System.Data.ConnectionState.Closed))
            {
                _logDBConn = new SqlConnection(workflowLogConnectionString);
                _logDBConn.Open();
            }

            return _logDBConn;
        }

        public static SqlConnection OpenWorkflowDbConnection(string workflowConnectionString)
        {
            if (string.IsNullOrEmpty(workflowConnectionString))
            {
                throw new Exception("workflowConnectionString not set.");
            }

            if ((_DBConn == null) || (_DBConn.State == System.Data.ConnectionState.Closed))
            {
                _DBConn = new SqlConnection(workflowConnectionString);
                _DBConn.Open();
            }

            return _DBConn;
        }
    }
}
