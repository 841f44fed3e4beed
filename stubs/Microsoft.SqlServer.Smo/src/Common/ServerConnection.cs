// Stand-in for SMO's ServerConnection: runs scripts, split into batches at GO lines, through a SqlConnection,
// optionally inside one transaction.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace Microsoft.SqlServer.Management.Common
{
    public class ServerConnection
    {
        static readonly Regex BatchSeparator = new Regex(@"^\s*GO\s*$", RegexOptions.IgnoreCase | RegexOptions.Multiline);

        readonly SqlConnection _connection;
        SqlTransaction _transaction;

        public ServerConnection(SqlConnection sqlConnection)
        {
            _connection = sqlConnection;
        }

        /// <summary>
        /// Seconds each batch may run; 0 waits without limit.
        /// </summary>
        public int StatementTimeout { get; set; } = 600;

        public void BeginTransaction()
        {
            Open();
            _transaction = _connection.BeginTransaction();
        }

        public void CommitTransaction()
        {
            _transaction.Commit();
            _transaction = null;
        }

        public void RollBackTransaction()
        {
            _transaction.Rollback();
            _transaction = null;
        }

        /// <summary>
        /// Runs each batch of the script in turn; returns the rows the batches affected.
        /// </summary>
        public int ExecuteNonQuery(string sqlCommand)
        {
            Open();
            var affected = 0;
            foreach (var batch in Batches(sqlCommand))
            {
                using (var command = new SqlCommand(batch, _connection, _transaction) { CommandTimeout = StatementTimeout, CommandType = CommandType.Text })
                {
                    affected += Math.Max(command.ExecuteNonQuery(), 0);
                }
            }
            return affected;
        }

        static IEnumerable<string> Batches(string script)
        {
            foreach (var batch in BatchSeparator.Split(script))
            {
                if (batch.Trim().Length > 0)
                {
                    yield return batch;
                }
            }
        }

        void Open()
        {
            if (_connection.State != ConnectionState.Open)
            {
                _connection.Open();
            }
        }
    }
}
