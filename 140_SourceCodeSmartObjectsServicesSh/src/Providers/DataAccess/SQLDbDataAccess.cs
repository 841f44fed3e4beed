using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace SourceCode.SmartObjects.Services.SharePoint.Providers.DataAccess
{
    /// <summary>
    /// A generic sql data client for querying data
    /// </summary>
    public class SQLDbDataAccess : IDataAccess
    {
        /// <summary>
        /// One shared connection per instance, so calls on the same instance must not overlap.
        /// </summary>
        private SqlConnection? _sqlConnection;

        /// <summary>
        /// Number of current holds on the open connection.
        /// </summary>
        private int _openCount;

        /// <summary>
        /// A generic sql data client for querying data
        /// </summary>
        /// <param name="connectionString">sql connection string</param>
        public SQLDbDataAccess(string connectionString)
        {
            ConnectionString = connectionString;
        }

        /// <summary>
        /// string used to open a SQL connection
        /// </summary>
        public string ConnectionString { get; private set; }

        /// <summary>
        /// Method to open a connection to the sql store
        /// </summary>
        /// <returns></returns>
        public IDbConnection OpenConnection()
        {
            // An open connection is shared and gains one hold; a closed connection is reopened;
            // in any other state a new connection replaces the field.
            if (_sqlConnection != null && _sqlConnection.State == ConnectionState.Open)
            {
                _openCount++;
                return _sqlConnection;
            }
            if (_sqlConnection != null && _sqlConnection.State == ConnectionState.Closed)
            {
                _sqlConnection.Open();
            }
            else
            {
                _sqlConnection = new SqlConnection(ConnectionString);
                _sqlConnection.Open();
            }

            _openCount = 1;
            return _sqlConnection;
        }

        /// <summary>
        /// Method to close connection if opened.
        /// </summary>
        public void CloseConnection()
        {
            // A shared connection only loses one hold. Otherwise only an open connection is closed
            // and disposed; one in another state stays in the field.
            if (_openCount > 1)
            {
                _openCount--;
                return;
            }
            if (_sqlConnection != null && _sqlConnection.State == ConnectionState.Open)
            {
                _sqlConnection.Close();
                _sqlConnection.Dispose();
                _sqlConnection = null;
                _openCount = 0;
            }
        }

        /// <summary>
        /// Method for Executing queries that doesn't return data
        /// </summary>
        /// <param name="sqlString">string used when executing sql query</param>
        /// <param name="transactionStarted">bool to indicate that the transaction as been started, default false</param>
        /// <returns></returns>
        public int ExecuteSQL(string sqlString, bool transactionStarted)
        {
            // With transactionStarted true the caller owns the connection and must have opened it
            // already, or _sqlConnection is null and the command fails.
            try
            {
                // Do not open connection if it's been started by a transaction
                if (!transactionStarted)
                {
                    OpenConnection();
                }
                SqlCommand sqlCommand = new SqlCommand(sqlString, _sqlConnection);
                int val = sqlCommand.ExecuteNonQuery();
                return val;
            }
            finally
            {
                // Do not close connection if a transaction has been stated, let the transactioin 
                // method control the connection
                if (!transactionStarted)
                {
                    CloseConnection();
                }
            }
        }

        /// <summary>
        /// Method for querying a scolar value from a table
        /// </summary>
        /// <param name="sqlString">string used when executing sql query</param>
        /// <returns></returns>
        public object QueryScalar(string sqlString)
        {
            try
            {
                OpenConnection();
                SqlCommand sqlCommand = new SqlCommand(sqlString, _sqlConnection);
                return sqlCommand.ExecuteScalar();
            }
            finally
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// Method for querying data from a table
        /// </summary>
        /// <param name="sqlString">string used when executing sql query</param>
        /// <returns></returns>
        public DataTable Query(string sqlString)
        {
            try
            {
                // The command gets its connection only after OpenConnection has set the field;
                // Fill then uses the connection already open and leaves it open for the finally
                // block to close.
                SqlCommand sqlCommand = new SqlCommand(sqlString);
                SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(sqlCommand);
                DataTable dataTable = new DataTable();
                OpenConnection();
                sqlCommand.Connection = _sqlConnection;
                sqlDataAdapter.Fill(dataTable);
                return dataTable;
            }
            finally
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// Query procedure and return data 
        /// </summary>
        /// <param name="procedureName">Name of procedure</param>
        /// <param name="parameters">Parameter for procedure</param>
        /// <returns></returns>
        public DataTable QueryStoredProcedure(string procedureName, params DbParameter[] parameters)
        {
            try
            {
                var sqlCommand = new SqlCommand(procedureName) { CommandType = CommandType.StoredProcedure };
                // Parameters are added to this command, so the same DbParameter objects cannot go
                // to a second command while this one holds them.
                sqlCommand.Parameters.AddRange(parameters);
                SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(sqlCommand);
                DataTable dataTable = new DataTable();
                OpenConnection();
                sqlCommand.Connection = _sqlConnection;
                sqlDataAdapter.Fill(dataTable);
                return dataTable;
            }
            finally
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// Query to retrieve data reader from database
        /// This should always be disposed of after using
        /// </summary>
        /// <param name="sqlString"></param>
        /// <returns></returns>
        public IDataReader QueryReader(string sqlString)
        {
            // A connection already open is shared: the reader does not own it, and it stays with
            // its holder.
            if (_sqlConnection != null && _sqlConnection.State == ConnectionState.Open)
            {
                return new SqlCommand(sqlString, _sqlConnection).ExecuteReader();
            }
            try
            {
                OpenConnection();
                SqlCommand sqlCommand = new SqlCommand(sqlString, _sqlConnection);
                // The connection stays open after return, and the reader owns it: CloseConnection
                // ends it when the caller closes or disposes the reader, and the field lets go of
                // it, so later calls open their own while the reader is open.
                IDataReader reader = sqlCommand.ExecuteReader(CommandBehavior.CloseConnection);
                _sqlConnection = null;
                return reader;
            }
            catch
            {
                // Closes only when opening or executing throws; on success the reader owns the
                // connection.
                CloseConnection();
                throw;
            }
        }

        /// <summary>
        /// Query to check if query returns any rows
        /// </summary>
        /// <param name="sqlString">string used when executing sql query</param>
        /// <returns></returns>
        public bool QueryHasRows(string sqlString)
        {
            SqlDataReader? reader = null;
            try
            {
                reader = (SqlDataReader)QueryReader(sqlString);
                // HasRows reports whether the result contains any row without reading one; an
                // empty result gives false.
                return reader.HasRows;
            }
            finally
            {
                if (reader != null)
                {
                    // Closing the reader also closes an unshared connection through
                    // CommandBehavior.CloseConnection; a shared one stays with its holder.
                    reader.Close();
                }
            }
        }
    }
}
