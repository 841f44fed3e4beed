/*
 * Wraps ADO.NET access to a workflow server's SQL Server database. Generic Execute helpers run
 * stored procedures or text commands and return readers, data sets, scalars or row counts. The
 * public methods build on them to manage actioner status, worklist shares, work types, work type
 * exceptions and their destinations. Each Execute helper starts with ConnectToDB, which opens a
 * fresh connection and only then disposes the previous connection and transaction, so the instance
 * holds one live connection in _connection and a reader returned earlier stops working when
 * another helper runs. Work-type criteria are stored as ArchiveX byte buffers and converted
 * between the client and management criteria types in both directions.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SourceCode.Data;
using SM = SourceCode.Workflow.Management;
using Resources = SourceCode.Workflow.Runtime.Management.Properties.Resources;

namespace SourceCode.Workflow.Runtime.Management
{
    /// <summary>
    /// Parameters, _connection and sqlTrans are overwritten by every call, so calls on one instance
    /// depend on each other's state. Every public method clears and refills Parameters before
    /// handing it to a helper as a ManagementParameters, which must enumerate entries with a Key
    /// and a Value.
    /// </summary>
    internal sealed class WorkflowManagementDataLayer : ManagementParameters, IDisposable
    {
        /// <summary>
        /// Set by Dispose so that a second Dispose does nothing.
        /// </summary>
        private bool disposed = false;
        private string _connectionString;
        /// <summary>
        /// When true, the reader, data-set and paging helpers begin a transaction on _connection
        /// for each call, commit it after the command runs and roll it back if the call throws; the
        /// other helpers ignore it.
        /// </summary>
        private bool _enableTransaction = false;
        /// <summary>
        /// The connection used by the Execute helpers. ConnectToDB replaces it on every call and
        /// disposes the old one, and readers returned with CloseConnection close it when they are
        /// closed.
        /// </summary>
        private SqlConnection _connection;
        /// <summary>
        /// Transaction of the latest transactional call; the next ConnectToDB or Dispose disposes
        /// it.
        /// </summary>
        private SqlTransaction sqlTrans;
        /// <summary>
        /// Passed as the third argument of every CreateCommand call made on _connection, UseDB
        /// included; GetWorkTypes and GetWorkTypeExceptions create their commands without it.
        /// </summary>
        internal int _workflowTimeout = 1000;
        /// <summary>
        /// Leaves ConnectionString null, so it must be set before any Execute helper runs, because
        /// ConnectToDB builds its SqlConnection from it.
        /// </summary>
        internal WorkflowManagementDataLayer()
        {
        }
        internal WorkflowManagementDataLayer(string connectionString)
        {
            this.ConnectionString = connectionString;
        }

        /// <summary>
        /// enableTransaction sets EnableTransaction, which only the reader, data-set and paging
        /// helpers read.
        /// </summary>
        internal WorkflowManagementDataLayer(string connectionString, bool enableTransaction)
        {
            this.ConnectionString = connectionString;
            this.EnableTransaction = enableTransaction;
        }

        #region Properties
        internal bool EnableTransaction {
            get { return _enableTransaction; }
            set { _enableTransaction = value; }
        }

        /// <summary>
        /// Read by ConnectToDB() and, through its backing field, by GetWorkTypes and
        /// GetWorkTypeExceptions; a new value takes effect on the next call, since the current
        /// connection is kept until then.
        /// </summary>
        internal string ConnectionString {
            get {
                return this._connectionString;
            }
            set
            {
                this._connectionString = value;
            }
        }
        #endregion

        #region Generic Methods

        /// <summary>
        /// Runs a stored procedure on a newly opened connection and returns its open reader; the
        /// caller owns the reader, and closing it closes _connection.
        /// </summary>
        internal SqlDataReader ExecuteSQLCommand(string storedProcedure, ManagementParameters parameters)
        {
            try
            {
                // A null or empty name is rejected before any connection is opened, so the current
                // connection is left in place.
                if (storedProcedure == string.Empty || storedProcedure == null)
                {
                    throw new Exception(Resources.ex_InvalidStoredProc);
                }
                // Opens a fresh connection and disposes the previous one and its transaction; any
                // reader still open from an earlier call ends here.
                ConnectToDB();
                using (SqlCommand command = _connection.CreateCommand(storedProcedure, CommandType.StoredProcedure, _workflowTimeout))
                {
                    if (this.EnableTransaction)
                    {
                        // The transaction is begun and attached before execution because a command
                        // on a connection with a pending local transaction has to carry that
                        // transaction.
                        sqlTrans = _connection.BeginTransaction();
                        command.Transaction = sqlTrans;
                    }
                    AddParametersToCommand(parameters, command);
                    // CloseConnection ties the connection's lifetime to the reader;
                    // GetActionerShares, for example, disposes the reader in its finally block.
                    SqlDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection);
                    if (this.EnableTransaction)
                    {
                        sqlTrans.Commit();
                    }
                    return reader;
                }
            }
            catch (SqlException e)
            {
                // With transactions enabled, the transaction of the failed call is rolled back
                // before the exception is rethrown.
                if (this.EnableTransaction)
                {
                    sqlTrans.Rollback();
                }
                throw e;
            }
            catch (Exception e)
            {
                if (this.EnableTransaction)
                {
                    sqlTrans.Rollback();
                }
                throw e;
            }
        }
        /// <summary>
        /// Fills a DataSet from a procedure that returns at least 22 result sets and renames them
        /// by position, so callers can reach tables by name; for example, the fourth result set
        /// becomes ActXml.
        /// </summary>
        internal DataSet ExecuteDataAdapter(string storedProcedure, ManagementParameters parameters)
        {
            try
            {
                if (storedProcedure == string.Empty || storedProcedure == null)
                {
                    throw new Exception(Resources.ex_InvalidStoredProc);
                }
                ConnectToDB();
                using (SqlCommand command = _connection.CreateCommand(storedProcedure, CommandType.StoredProcedure, _workflowTimeout))
                {
                    if (this.EnableTransaction)
                    {
                        sqlTrans = _connection.BeginTransaction();
                        command.Transaction = sqlTrans;
                    }
                    AddParametersToCommand(parameters, command);
                    using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                    {
                        // Tables arrive in the procedure's result order. With fewer than 22, a
                        // rename below throws and the catch rolls back in transactional mode.
                        // Tables past the 22nd keep the adapter's default names, such as Table22.
                        DataSet ds = new DataSet();
                        adapter.Fill(ds);
                        ds.Tables[0].TableName = "Proc";
                        ds.Tables[1].TableName = "Act";
                        ds.Tables[2].TableName = "ActData";
                        ds.Tables[3].TableName = "ActXml";
                        ds.Tables[4].TableName = "Esc";
                        ds.Tables[5].TableName = "Event";
                        ds.Tables[6].TableName = "EventAction";
                        ds.Tables[7].TableName = "EventEsc";
                        ds.Tables[8].TableName = "Code";
                        ds.Tables[9].TableName = "Layer";
                        ds.Tables[10].TableName = "LayerEntry";
                        ds.Tables[11].TableName = "LayerImp";
                        ds.Tables[12].TableName = "LayerRef";
                        ds.Tables[13].TableName = "Line";
                        ds.Tables[14].TableName = "ProcData";
                        ds.Tables[15].TableName = "ProcEsc";
                        ds.Tables[16].TableName = "ProcRev";
                        ds.Tables[17].TableName = "ProcSet";
                        ds.Tables[18].TableName = "ProcWork";
                        ds.Tables[19].TableName = "ProcXml";
                        ds.Tables[20].TableName = "Reference";
                        ds.Tables[21].TableName = "StringTable";

                        // The commit comes only after every rename has succeeded, so a missing
                        // result set ends in a rollback.
                        if (this.EnableTransaction)
                        {
                            sqlTrans.Commit();
                        }

                        return ds;
                    }
                }
            }
            catch (SqlException e)
            {
                if (this.EnableTransaction)
                {
                    sqlTrans.Rollback();
                }
                throw e;
            }
            catch (Exception e)
            {
                if (this.EnableTransaction)
                {
                    sqlTrans.Rollback();
                }
                throw e;
            }
        }
        /// <summary>
        /// Works like ExecuteDataAdapter but renames nothing: the DataSet is named Result and its
        /// tables keep the adapter's default names Table, Table1 and so on.
        /// </summary>
        internal DataSet ExecuteDataSet(string storedProcedure, ManagementParameters parameters)
        {
            try
            {
                if (storedProcedure == string.Empty || storedProcedure == null)
                {
                    throw new Exception(Resources.ex_InvalidStoredProc);
                }
                ConnectToDB();
                using (SqlCommand command = this._connection.CreateCommand(storedProcedure, CommandType.StoredProcedure, _workflowTimeout))
                {
                    if (this.EnableTransaction)
                    {
                        sqlTrans = _connection.BeginTransaction();
                        command.Transaction = sqlTrans;
                    }
                    AddParametersToCommand(parameters, command);
                    DataSet ds = new DataSet("Result");
                    using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                    {
                        adapter.Fill(ds);
                        if (this.EnableTransaction)
                        {
                            sqlTrans.Commit();
                        }
                    }

                    return ds;
                }
            }
            catch (SqlException e)
            {
                if (this.EnableTransaction)
                {
                    sqlTrans.Rollback();
                }
                throw e;
            }
            catch (Exception e)
            {
                if (this.EnableTransaction)
                {
                    sqlTrans.Rollback();
                }
                throw e;
            }
        }
        /// <summary>
        /// Runs a stored procedure after switching _connection to dbToUse. The reader is opened
        /// without CloseConnection, so the connection stays open after the reader closes, until the
        /// next ConnectToDB or Dispose.
        /// </summary>
        internal SqlDataReader ExecuteSQLCommand(string storedProcedure, ManagementParameters parameters, string dbToUse)
        {
            SqlCommand command = null;
            try
            {
                if (storedProcedure == string.Empty || storedProcedure == null)
                {
                    throw new Exception(Resources.ex_InvalidStoredProc);
                }
                ConnectToDB();
                using (command = this._connection.CreateCommand(storedProcedure, CommandType.StoredProcedure, _workflowTimeout))
                {
                    // UseDB runs on the same connection before the procedure, so the procedure
                    // name resolves in dbToUse. This overload never begins a transaction, which
                    // UseDB's command could not carry.
                    UseDB(_connection, dbToUse);
                    AddParametersToCommand(parameters, command);
                    return command.ExecuteReader();
                }
            }
            catch (SqlException e)
            {
                if (command != null && command.Transaction != null)
                {
                    command.Transaction.Rollback();
                }
                throw e;
            }
            catch (Exception e)
            {
                if (command != null && command.Transaction != null)
                {
                    command.Transaction.Rollback();
                }
                throw e;
            }
        }

        /// <summary>
        /// Same as the three-argument overload, but it connects with the given connection string
        /// instead of ConnectionString. _connection points at that connection until a later helper
        /// reconnects with ConnectionString.
        /// </summary>
        internal SqlDataReader ExecuteSQLCommand(string storedProcedure, ManagementParameters parameters, string dbToUse, string connectionString)
        {
            try
            {
                if (String.IsNullOrEmpty(storedProcedure) == true)
                {
                    throw new Exception(Resources.ex_InvalidStoredProc);
                }
                ConnectToDB(connectionString);
                using (SqlCommand command = this._connection.CreateCommand(storedProcedure, CommandType.StoredProcedure, _workflowTimeout))
                {
                    UseDB(_connection, dbToUse);
                    AddParametersToCommand(parameters, command);
                    return command.ExecuteReader(CommandBehavior.CloseConnection);
                }
            }
            catch (SqlException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Runs a procedure for its effect and returns true only when ExecuteNonQuery gives -1, the
        /// value ADO.NET returns when no row count is reported, for example when the procedure sets
        /// NOCOUNT on. Any real count, even 1, gives false.
        /// </summary>
        internal bool ExecuteSQLCommand(string storedProcedure, ManagementParameters parameters, bool returnsBoolean)
        {
            try
            {
                if (storedProcedure == string.Empty || storedProcedure == null)
                {
                    throw new Exception(Resources.ex_InvalidStoredProc);
                }
                ConnectToDB();
                using (SqlCommand command = this._connection.CreateCommand(storedProcedure, CommandType.StoredProcedure, _workflowTimeout))
                {
                    AddParametersToCommand(parameters, command);
                    if ((int)command.ExecuteNonQuery() == -1)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (SqlException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Adds one output parameter named outputParam of type outputType after the caller's
        /// parameters. Its value is returned only when ExecuteNonQuery reports exactly one affected
        /// row; any other count, including -1, returns null.
        /// </summary>
        internal object ExecuteSQLCommand(string storedProcedure, ManagementParameters parameters, string outputParam, SqlDbType outputType)
        {
            object retVal = null;
            try
            {
                if (storedProcedure == string.Empty || storedProcedure == null)
                {
                    throw new Exception(Resources.ex_InvalidStoredProc);
                }
                ConnectToDB();
                using (SqlCommand command = this._connection.CreateCommand(storedProcedure, CommandType.StoredProcedure, _workflowTimeout))
                {
                    AddParametersToCommand(parameters, command);
                    SqlParameter output = new SqlParameter(outputParam, outputType);
                    output.Direction = ParameterDirection.Output;
                    command.Parameters.Add(output);
                    if ((int)command.ExecuteNonQuery() == 1)
                    {
                        retVal = output.Value;
                    }
                }

                return retVal;
            }
            catch (SqlException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Runs arbitrary text in dbToUse inside its own transaction, first as a scalar query and
        /// then, if that fails, as a non-query; RemoveOrphans uses it for its delete batch.
        /// </summary>
        internal object ExecuteSQLCommand(String commandText, String dbToUse)
        {
            SqlCommand command = null;
            try
            {
                if (string.IsNullOrEmpty(commandText))
                {
                    throw new Exception(Resources.ex_InvalidStoredProc);
                }
                ConnectToDB();
                using (command = this._connection.CreateCommand(commandText, CommandType.Text, _workflowTimeout))
                {
                    // UseDB has to run before BeginTransaction: once the connection has a pending
                    // local transaction, SqlClient rejects every command that doesn't carry it,
                    // and UseDB's command doesn't.
                    UseDB(_connection, dbToUse);

                    // 25JUN2005...  we need a transaction for the following sql cmd:
                    // ALTER TABLE [Instance].[mInstanceData] ALTER COLUMN [Recid] INT NOT NULL ADD CONSTRAINT PK_mInstanceData_Recid PRIMARY KEY CLUSTERED (Recid)
                    command.Transaction = _connection.BeginTransaction();
                    int retVal = -1;
                    // The unboxing cast needs the first column of the first row to be an int. A
                    // null, another type or a failed statement throws, and the catch then runs the
                    // same text again with ExecuteNonQuery and keeps its row count.
                    try
                    {
                        // for indexes.
                        retVal = (int)command.ExecuteScalar();
                    }
                    catch
                    {
                        retVal = command.ExecuteNonQuery();	// for alter tables etc.
                    }
                    // Either path reaches the commit. If both attempts throw, the outer catch
                    // rolls back through command.Transaction.
                    command.Transaction.Commit();
                    return retVal;
                }
            }
            catch (SqlException e)
            {
                if (command != null && command.Transaction != null)
                {
                    command.Transaction.Rollback();
                }
                throw e;
            }
            catch (Exception e)
            {
                if (command != null && command.Transaction != null)
                {
                    command.Transaction.Rollback();
                }
                throw e;
            }
        }

        /// <summary>
        /// Although it takes text, it runs the argument as a stored-procedure name with no
        /// parameters, and returns a reader that closes _connection when it is closed.
        /// </summary>
        internal SqlDataReader ExecuteSQLCommand(string commandText)
        {
            try
            {
                if (string.IsNullOrEmpty(commandText))
                {
                    throw new Exception(Resources.ex_InvalidStoredProc);
                }
                ConnectToDB();
                using (SqlCommand command = this._connection.CreateCommand(commandText, CommandType.StoredProcedure, _workflowTimeout))
                {
                    return command.ExecuteReader(CommandBehavior.CloseConnection);
                }
            }
            catch (SqlException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Returns the first column of the first row. An empty result gives "" instead of null, so
        /// callers doing int.Parse(result.ToString()) throw FormatException on it, as they do on
        /// DBNull, whose ToString is also empty.
        /// </summary>
        internal object ExecuteScalar(string commandText, ManagementParameters parameters)
        {
            try
            {
                if (string.IsNullOrEmpty(commandText))
                {
                    throw new Exception(Resources.ex_InvalidStoredProc);
                }
                ConnectToDB();
                using (SqlCommand command = this._connection.CreateCommand(commandText, CommandType.StoredProcedure, _workflowTimeout))
                {
                    AddParametersToCommand(parameters, command);
                    object obj = command.ExecuteScalar();
                    if (obj == null)
                    {
                        return "";
                    }
                    else
                    {
                        return obj;
                    }
                }
            }
            catch (SqlException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Returns the affected-row count. Callers treat &gt; 0 as success, so a procedure that
        /// reports no count (-1) reads as failure.
        /// </summary>
        internal int ExecuteNonQuery(string storedProcedure, ManagementParameters parameters)
        {
            try
            {
                if (String.IsNullOrEmpty(storedProcedure) == true)
                {
                    throw new Exception(Resources.ex_InvalidStoredProc);
                }
                ConnectToDB();
                using (SqlCommand command = this._connection.CreateCommand(storedProcedure, CommandType.StoredProcedure, _workflowTimeout))
                {
                    AddParametersToCommand(parameters, command);
                    return command.ExecuteNonQuery();
                }
            }
            catch (SqlException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Same as ExecuteSQLCommand(storedProcedure, parameters), except that it never begins a
        /// transaction, whatever EnableTransaction says.
        /// </summary>
        internal SqlDataReader ExecuteReader(string commandText, ManagementParameters parameters)
        {
            try
            {
                if (String.IsNullOrEmpty(commandText) == true)
                {
                    throw new Exception(Resources.ex_InvalidStoredProc);
                }
                ConnectToDB();
                using (SqlCommand command = this._connection.CreateCommand(commandText, CommandType.StoredProcedure, _workflowTimeout))
                {
                    AddParametersToCommand(parameters, command);
                    return command.ExecuteReader(CommandBehavior.CloseConnection);
                }
            }
            catch (SqlException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        #endregion
        #region Paged Commands
        internal DataTableReader ExecuteCommandTextWithPaging(string TextProcedure, ManagementParameters parameters, string srcTable, out int TotalPages)
        {
            try
            {
                if (TextProcedure == string.Empty || TextProcedure == null)
                {
                    // This check throws the invalid-string message, unlike the procedure helpers.
                    throw new Exception(Resources.ex_InvalidStringValue);
                }
                ConnectToDB();
                using (SqlCommand command = this._connection.CreateCommand(TextProcedure, CommandType.Text, _workflowTimeout))
                {
                    if (this.EnableTransaction)
                    {
                        sqlTrans = _connection.BeginTransaction();
                        command.Transaction = sqlTrans;
                    }
                    AddParametersToCommand(parameters, command);
                    // @Count is added after the caller's parameters; its value can be read only
                    // after Fill has consumed all results.
                    command.Parameters.Add("@Count", SqlDbType.Int);
                    command.Parameters["@Count"].Direction = ParameterDirection.Output;
                    using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                    {
                        DataSet ds = new DataSet();
                        // Fill names the first table srcTable and any further result sets
                        // srcTable1 and so on, but only the first is returned.
                        adapter.Fill(ds, srcTable);
                        // TotalPages gets @Count unchanged, so 37 stays 37 and any page arithmetic
                        // has to happen in the text itself. If the text leaves @Count NULL, the
                        // int cast throws InvalidCastException.
                        int Count = (int)command.Parameters["@Count"].Value;
                        TotalPages = Count;
                        // A DataTableReader reads the filled table in memory, so unlike the
                        // SqlDataReader helpers it stays usable after _connection is replaced or
                        // disposed.
                        DataTableReader reader = ds.Tables[0].CreateDataReader();
                        if (this.EnableTransaction)
                        {
                            sqlTrans.Commit();
                        }
                        return reader;
                    }
                }
            }
            catch (SqlException e)
            {
                if (this.EnableTransaction)
                {
                    sqlTrans.Rollback();
                }
                throw e;
            }
            catch (Exception e)
            {
                if (this.EnableTransaction)
                {
                    sqlTrans.Rollback();
                }
                throw e;
            }
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// The new connection is opened before the old one is touched, so a failing Open leaves
        /// _connection and sqlTrans as they were. Only after a successful open are the old
        /// transaction and connection disposed and replaced.
        /// </summary>
        private void ConnectToDB()
        {
            try
            {
                SqlConnection tempConnection = new SqlConnection(ConnectionString);
                tempConnection.Open();
                if (this.sqlTrans != null)
                {
                    this.sqlTrans.Dispose();
                }
                if (this._connection != null)
                {
                    this._connection.Dispose();
                }
                this._connection = tempConnection;
            }
            catch (SqlException sqle)
            {
                throw sqle;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Same as ConnectToDB() but with an explicit connection string; the connection it stores
        /// stays in _connection until the next reconnect.
        /// </summary>
        private void ConnectToDB(string connectionString)
        {
            try
            {
                SqlConnection tempConnection = new SqlConnection(connectionString);
                tempConnection.Open();
                if (this.sqlTrans != null)
                {
                    this.sqlTrans.Dispose();
                }
                if (this._connection != null)
                {
                    this._connection.Dispose();
                }
                this._connection = tempConnection;
            }
            catch (SqlException sqle)
            {
                throw sqle;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Switches conn's current database with a USE statement. The name goes in double quotes
        /// with each inner double quote doubled, so a"b becomes USE "a""b" and null becomes USE "".
        /// It must run while conn has no pending transaction, since its command carries none.
        /// </summary>
        private void UseDB(SqlConnection conn, String db)
        {
            String SQLString = "USE \"" + (db ?? string.Empty).Replace("\"", "\"\"") + "\"";
            try
            {
                using (SqlCommand command = conn.CreateCommand(SQLString, CommandType.Text, _workflowTimeout))
                {
                    command.ExecuteNonQuery();
                }
            }
            catch (SqlException sqle)
            {
                throw sqle;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Copies each entry of parameters onto command. A value that is already a SqlParameter is
        /// added as it is, keeping its own name, direction and type; any other value goes through
        /// AddWithValue under the entry's key. A null parameters adds nothing.
        /// </summary>
        private static void AddParametersToCommand(ManagementParameters parameters, SqlCommand command)
        {
            if (null != parameters)
            {
                foreach (var item in parameters)
                {
                    string name = item.Key;
                    object value = item.Value;

                    if (value is SqlParameter param)
                    {
                        command.Parameters.Add(param);
                    }
                    else
                    {
                        command.Parameters.AddWithValue(name, value);
                    }
                }
            }
        }

        /// <summary>
        /// Normalises a comma-separated id list so that only integers reach the SQL text built by
        /// RemoveOrphans. Each piece is trimmed, parsed and reformatted with the invariant culture,
        /// so " 4, 07,12" becomes "4,7,12". An empty piece, as in "1,,2", or a non-number throws
        /// FormatException, and a value beyond int range throws OverflowException.
        /// </summary>
        private static string ToIdList(string ids)
        {
            string[] parts = ids.Split(',');
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i] = int.Parse(parts[i].Trim()).ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            return string.Join(",", parts);
        }

        /// <summary>
        /// Runs a parameterised text command on a fresh connection and returns the row count, with
        /// no name check and no transaction; the single-row DELETE methods use it.
        /// </summary>
        private int ExecuteTextNonQuery(string commandText, ManagementParameters parameters)
        {
            ConnectToDB();
            using (SqlCommand command = this._connection.CreateCommand(commandText, CommandType.Text, _workflowTimeout))
            {
                AddParametersToCommand(parameters, command);
                return command.ExecuteNonQuery();
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes the transaction and connection left by the last call, so any reader still open
        /// on _connection stops working. Later calls still work, because ConnectToDB opens a new
        /// connection and disposed is checked only here.
        /// </summary>
        public void Dispose()
        {
            if (!disposed)
            {
                if (this.sqlTrans != null)
                {
                    this.sqlTrans.Dispose();
                }
                if (this._connection != null)
                {
                    this._connection.Dispose();
                }

                disposed = true;
            }
        }

        #endregion

        /// <summary>
        /// Returns the open reader from ExecuteSQLCommand; the caller has to close it, which also
        /// closes _connection.
        /// </summary>
        public SqlDataReader GetActionerStatus(string userName)
        {
            Parameters.Clear();
            Parameters.Add("@UserName", userName);
            return this.ExecuteSQLCommand("[Server].[mProcGetUserStatus]", Parameters);
        }

        /// <summary>
        /// True when the procedure reports at least one affected row; a procedure that reports no
        /// count (-1) gives false.
        /// </summary>
        public bool SetActionerStatus(string userName, int status)
        {
            Parameters.Clear();
            Parameters.Add("@UserName", userName);
            Parameters.Add("@Status", status);
            return this.ExecuteNonQuery("[Server].[mProcSetUserStatus]", Parameters) > 0;
        }

        public bool UnShareAll(string userName)
        {
            Parameters.Clear();
            Parameters.Add("@UserName", userName);
            Parameters.Add("@ActionerShareID", 0);
            return this.ExecuteNonQuery("[Server].[mProcUnShare]", Parameters) > 0;
        }

        /// <summary>
        /// Each row holds a work type and one optional destination: columns 0 to 2 are the id, name
        /// and ArchiveX criteria, and columns 3 to 5 are the destination id, name and type. The
        /// first row for an id creates the WorkType, and every row with a non-null column 3 adds a
        /// destination. For rows (7,A,d1),(3,B,null),(7,A,d2), the result is work type 3 with no
        /// destination, then work type 7 with d1 and d2.
        /// </summary>
        public System.Collections.ICollection GetWorkTypes(String userName, int share_id)
        {
            var workTypes = new System.Collections.SortedList();

            // need to do this here because we can't open the reader for the nested query on top of the other open reader
            using (var connection = new SqlConnection(_connectionString))
            using (var command = connection.CreateCommand("[Server].[mProcGetWorkTypes]", CommandType.StoredProcedure))
            {
                command.Parameters.AddWithValue("@UserName", userName);
                command.Parameters.AddWithValue("@ActionerShareID", share_id);
                // Reopen runs once the parameters are set, and the using block disposes this
                // connection on return, so the reader is consumed entirely inside this method.
                connection.Reopen();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var id = reader.GetInt32(0);

                        if (!workTypes.ContainsKey(id))
                        {
                            var workType = new SM.WorkType();
                            workType._id = id;
                            workType.Name = reader.GetString(1);

                            // read the tracker info from the archiveX
                            var buffer = reader.GetSqlBytes(2).Value;
                            // An archive of Size 0 leaves WorklistCriteria as the new WorkType had
                            // it; otherwise the client criteria type loads from the buffer.
                            var arc = new ArchiveX(buffer);
                            if (arc.Size > 0)
                            {
                                var loadedCriteria = new Workflow.Client.WorklistCriteria();
                                loadedCriteria.Load(arc);

                                // convert the stuff to something that can be serialized over the wire....
                                var sm_wc = new SourceCode.Workflow.Management.WorklistCriteria();
                                sm_wc.Platform = loadedCriteria.Platform;
                                sm_wc.ManagedUser = loadedCriteria.ManagedUser;
                                sm_wc.StartIndex = loadedCriteria.StartIndex;
                                sm_wc.Count = loadedCriteria.Count;
                                sm_wc.NoData = loadedCriteria.NoData;

                                foreach (Workflow.Client.WCFilter filter in loadedCriteria.Filters)
                                {
                                    // Enum values are converted by cast, so the client and
                                    // management enums must share numeric values; UpdateWorkType
                                    // applies the reverse mapping.
                                    sm_wc.AddFilterField((SM.WCLogical)filter.Logical, filter.Field, filter.SubField, (SM.WCCompare)filter.Compare, filter.Value);
                                }

                                foreach (Workflow.Client.WCSort sortItem in loadedCriteria.Sorts)
                                {
                                    sm_wc.AddSortField(sortItem.Field, sortItem.SubField, (SM.WCSortOrder)sortItem.SortOrder);
                                }
                                workType.WorklistCriteria = sm_wc;
                            }

                            workTypes.Add(id, workType);
                        }
                        // add the destination if it exists
                        if (reader.GetValue(3) != DBNull.Value)
                        {
                            var destination = new SM.Destination();
                            destination._id = reader.GetInt32(3);
                            destination.Name = reader.GetString(4);
                            // Column 5 is parsed by its number, and Enum.Parse accepts a numeric
                            // string even when no member has that value, so an unknown type comes
                            // through as an undefined DestinationType instead of failing.
                            destination.DestinationType = (SM.DestinationType)System.Enum.Parse(typeof(SM.DestinationType), reader.GetInt32(5).ToString());
                            ((workTypes[id] as SM.WorkType).Destinations as System.Collections.Generic.List<SM.Destination>).Add(destination);
                        }
                    }
                }
            }

            // SortedList returns its values in ascending key order, so the work types come back
            // sorted by id.
            return workTypes.Values;
        }

        public System.Collections.ICollection GetWorkTypeExceptions(int work_type_id)
        {
            var workTypeExceptions = new System.Collections.SortedList();

            // need to do this here because we can't open the reader for the nested query on top of the other open reader
            using (var connection = new SqlConnection(_connectionString))
            using (var command = connection.CreateCommand("[Server].[mProcGetWorkTypeExceptions]", CommandType.StoredProcedure))
            {
                command.Parameters.AddWithValue("@WorkTypeID", work_type_id);
                connection.Reopen();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var id = reader.GetInt32(0);

                        if (!workTypeExceptions.ContainsKey(id))
                        {
                            var workTypeException = new SM.WorkTypeException();
                            workTypeException._id = id;
                            workTypeException.Name = reader.GetString(1);

                            // read the tracker info from the archiveX
                            var buffer = reader.GetSqlBytes(2).Value;
                            var arc = new ArchiveX(buffer);
                            // An empty archive leaves the exception's WorklistCriteria untouched.
                            if (arc.Size > 0)
                            {
                                var loadedCriteria = new Workflow.Client.WorklistCriteria();
                                loadedCriteria.Load(arc);

                                // convert the stuff to something that can be serialized over the wire....
                                var sm_wc = new SourceCode.Workflow.Management.WorklistCriteria();
                                sm_wc.Platform = loadedCriteria.Platform;
                                sm_wc.ManagedUser = loadedCriteria.ManagedUser;
                                sm_wc.StartIndex = loadedCriteria.StartIndex;
                                sm_wc.Count = loadedCriteria.Count;
                                sm_wc.NoData = loadedCriteria.NoData;

                                foreach (Workflow.Client.WCFilter filter in loadedCriteria.Filters)
                                {
                                    sm_wc.AddFilterField((SM.WCLogical)filter.Logical, filter.Field, filter.SubField, (SM.WCCompare)filter.Compare, filter.Value);
                                }

                                foreach (Workflow.Client.WCSort sortItem in loadedCriteria.Sorts)
                                {
                                    sm_wc.AddSortField(sortItem.Field, sortItem.SubField, (SM.WCSortOrder)sortItem.SortOrder);
                                }
                                workTypeException.WorklistCriteria = sm_wc;
                            }

                            workTypeExceptions.Add(id, workTypeException);
                        }
                        // add the destination if it exists
                        if (reader.GetValue(3) != DBNull.Value)
                        {
                            var destination = new SM.Destination();
                            destination._id = reader.GetInt32(3);
                            destination.Name = reader.GetString(4);
                            // Same numeric Enum.Parse behaviour as in GetWorkTypes: undefined
                            // numbers pass through.
                            destination.DestinationType = (SM.DestinationType)System.Enum.Parse(typeof(SM.DestinationType), reader.GetInt32(5).ToString());
                            ((workTypeExceptions[id] as SM.WorkTypeException).Destinations as System.Collections.Generic.List<SM.Destination>).Add(destination);
                        }
                    }
                }
            }
            return workTypeExceptions.Values;
        }

        public int UpdateWorkType(String name, SM.WorkType workType, int share_id)
        {
            Parameters.Clear();

            Parameters.Add("@UserName", name);
            Parameters.Add("@ID", workType._id);
            Parameters.Add("@Name", workType.Name);

            // pull the user criteria into the dl
            var wc = new Workflow.Client.WorklistCriteria();
            var arc = new ArchiveX();
            arc.AddVersion(13);	// Yukon

            // A work type without WorklistCriteria throws NullReferenceException here, before
            // anything reaches the database.
            wc.Platform = workType.WorklistCriteria.Platform;
            wc.ManagedUser = workType.WorklistCriteria.ManagedUser;
            wc.StartIndex = workType.WorklistCriteria.StartIndex;
            wc.Count = workType.WorklistCriteria.Count;
            wc.NoData = workType.WorklistCriteria.NoData;
            foreach (SM.WCFilter filter in workType.WorklistCriteria.Filters)
            {
                wc.AddFilterField((Workflow.Client.WCLogical)filter.Logical, filter.Field, filter.SubField, (Workflow.Client.WCCompare)filter.Compare, filter.Value);
            }

            foreach (SM.WCSort sortItem in workType.WorklistCriteria.Sorts)
            {
                wc.AddSortField(sortItem.Field, sortItem.SubField, (Workflow.Client.WCSortOrder)sortItem.SortOrder);
            }

            // Save writes the copied criteria into arc, and Update runs before Buffer is read, so
            // the parameter gets the archive as it stands after the save.
            wc.Save(arc);

            arc.Update();
            Parameters.Add("@Criteria", arc.Buffer);
            Parameters.Add("@ActionerShareID", share_id == null ? DBNull.Value : (object)share_id);
            return int.Parse(this.ExecuteScalar("[Server].[mProcUpdateWorkType]", Parameters).ToString());
        }

        public int UpdateWorkTypeException(int work_type_id, SM.WorkTypeException exception)
        {
            Parameters.Clear();
            Parameters.Add("@ID", exception._id);
            Parameters.Add("@WorkTypeID", work_type_id);
            Parameters.Add("@Name", exception.Name);

            // pull the user criteria into the dl
            var wc = new Workflow.Client.WorklistCriteria();
            var arc = new ArchiveX();
            arc.AddVersion(13);	// Yukon

            wc.Platform = exception.WorklistCriteria.Platform;
            wc.ManagedUser = exception.WorklistCriteria.ManagedUser;
            wc.StartIndex = exception.WorklistCriteria.StartIndex;
            wc.Count = exception.WorklistCriteria.Count;
            wc.NoData = exception.WorklistCriteria.NoData;
            foreach (SM.WCFilter filter in exception.WorklistCriteria.Filters)
            {
                wc.AddFilterField((Workflow.Client.WCLogical)filter.Logical, filter.Field, filter.SubField, (Workflow.Client.WCCompare)filter.Compare, filter.Value);
            }

            foreach (SM.WCSort sortItem in exception.WorklistCriteria.Sorts)
            {
                wc.AddSortField(sortItem.Field, sortItem.SubField, (Workflow.Client.WCSortOrder)sortItem.SortOrder);
            }

            wc.Save(arc);

            arc.Update();
            Parameters.Add("@Criteria", arc.Buffer);
            return int.Parse(this.ExecuteScalar("[Server].[mProcUpdateException]", Parameters).ToString());
        }
        public int UpdateWorkTypeShare(int work_type_id, SM.Destination destination)
        {
            Parameters.Clear();
            Parameters.Add("@ID", destination._id);
            Parameters.Add("@WorkTypeID", work_type_id);
            Parameters.Add("@UserName", destination.Name);
            return int.Parse(this.ExecuteScalar("[Server].[mProcUpdateWorkTypeShare]", Parameters).ToString());
        }

        public int UpdateWorkTypeExceptionShare(int work_type_id, SM.Destination destination)
        {
            Parameters.Clear();
            Parameters.Add("@ID", destination._id);
            Parameters.Add("@ExceptionID", work_type_id);
            Parameters.Add("@UserName", destination.Name);
            return int.Parse(this.ExecuteScalar("[Server].[mProcUpdateExceptionShare]", Parameters).ToString());
        }

        /// <summary>
        /// True when the procedure reports at least one affected row.
        /// </summary>
        public bool DeleteWorkType(int work_type_id)
        {
            Parameters.Clear();
            Parameters.Add("@WorkTypeID", work_type_id);
            return this.ExecuteNonQuery("[Server].[mProcDeleteWorkType]", Parameters) > 0;
        }

        /// <summary>
        /// Builds the user's shares with nested queries: the outer reader on _connection lists the
        /// shares, and for each share GetWorkTypes runs, then GetWorkTypeExceptions for each work
        /// type, each on its own connection. Round trips grow with the data: 2 shares with 3 work
        /// types each cost 1 + 2 + 6 = 9 queries.
        /// </summary>
        public SM.WorklistShares GetActionerShares(string userName, int type)
        {
            Parameters.Clear();
            Parameters.Add("@UserName", userName);
            Parameters.Add("@Type", type);

            var shares = new SM.WorklistShares();
            SqlDataReader reader = null;
            try
            {
                // Nothing inside this loop may call an Execute helper, because ConnectToDB would
                // dispose _connection under the open reader.
                reader = this.ExecuteSQLCommand("[Server].[mProcGetActionerShares]", Parameters);

                while (reader.Read())
                {
                    // for each ID returned, ped the appropriate data into the SM.WorklistShare object -- then pull into the master collection

                    var share = new SM.WorklistShare();
                    share._id = reader.GetInt32(0);

                    // the date arguments are nullable, so test for DBNull.Value before assigning to a Worklist's StartDate/EndDate/ShareType
                    share.StartDate = reader.GetValue(1) == DBNull.Value ? DateTime.MinValue : reader.GetDateTime(1);
                    // Missing dates, like the start date above, become DateTime.MinValue, which
                    // UpdateWorklistShare sends back as DBNull, so a missing date survives a read
                    // followed by a save.
                    share.EndDate = reader.GetValue(2) == DBNull.Value ? DateTime.MinValue : reader.GetDateTime(2);
                    // Parsed by number, so a share type value with no matching member passes
                    // through undefined.
                    share.ShareType = (SM.ShareType)System.Enum.Parse(typeof(SM.ShareType), reader.GetInt32(3).ToString());

                    // execute each sub query here
                    foreach (SM.WorkType workType in this.GetWorkTypes(userName, share._id))
                    {
                        // populate with the exceptions
                        foreach (SM.WorkTypeException e in this.GetWorkTypeExceptions(workType._id))
                        {
                            workType.WorkTypeExceptions.Add(e);
                        }

                        share.WorkTypes.Add(workType);
                    }	// END foreach

                    shares.Add(share);
                }	// END while
            }
            finally
            {
                // Disposing the reader also closes _connection, because ExecuteSQLCommand opened
                // it with CloseConnection; the finally block runs even when a nested query throws.
                if (reader != null)
                {
                    reader.Dispose();
                }
            }
            return shares;
        }

        /// <summary>
        /// A StartDate or EndDate equal to DateTime.MinValue is sent as DBNull, mirroring
        /// GetActionerShares; the scalar result is parsed as an int.
        /// </summary>
        public int UpdateWorklistShare(SM.WorklistShare worklistShare)
        {
            Parameters.Clear();
            Parameters.Add("@UserName", worklistShare._userName);
            Parameters.Add("@ID", worklistShare._id);
            Parameters.Add("@StartDate", worklistShare.StartDate.Ticks == DateTime.MinValue.Ticks ? DBNull.Value : (object)worklistShare.StartDate);
            Parameters.Add("@EndDate", worklistShare.EndDate.Ticks == DateTime.MinValue.Ticks ? DBNull.Value : (object)worklistShare.EndDate);
            Parameters.Add("@Type", worklistShare.ShareType);

            return int.Parse(this.ExecuteScalar("[Server].[mProcUpdateActionerShare]", Parameters).ToString());
        }

        /// <summary>
        /// True when the procedure reports at least one affected row.
        /// </summary>
        public bool UnShareWorklist(string userName, int actioner_share_id)
        {
            Parameters.Clear();
            Parameters.Add("@UserName", userName);
            Parameters.Add("@ActionerShareID", actioner_share_id);
            return this.ExecuteNonQuery("[Server].[mProcUnshare]", Parameters) > 0;
        }

        /// <summary>
        /// Deletes one row by id through a parameterised text command and discards the row count.
        /// </summary>
        public void DeleteWorkTypeShare(int id)
        {
            Parameters.Clear();
            Parameters.Add("@ID", id);
            this.ExecuteTextNonQuery("DELETE [Server].[WorkTypeShare] WITH (ROWLOCK) WHERE [ID] = @ID", Parameters);
        }

        public void DeleteWorkTypeExceptionShare(int id)
        {
            Parameters.Clear();
            Parameters.Add("@ID", id);
            this.ExecuteTextNonQuery("DELETE [Server].[WorkTypeExceptionShare] WITH (ROWLOCK) WHERE [ID] = @ID", Parameters);
        }

        public SqlDataReader GetUsers(string shareType)
        {
            Parameters.Clear();
            Parameters.Add("@Type", (int)System.Enum.Parse(typeof(SM.ShareType), shareType));
            return this.ExecuteSQLCommand("[Server].[mProcGetShareUsers]", Parameters);
        }

        /// <summary>
        /// Same parsing and the same procedure as GetUsers.
        /// </summary>
        public SqlDataReader FindUsers(string shareType)
        {
            Parameters.Clear();
            Parameters.Add("@Type", (int)System.Enum.Parse(typeof(SM.ShareType), shareType));
            return this.ExecuteSQLCommand("[Server].[mProcGetShareUsers]", Parameters);
        }

        /// <summary>
        /// Builds one batch that always deletes ActionerShareWorkType rows whose work type no
        /// longer exists, then, for each non-empty id list, deletes this work type's rows whose ids
        /// are not in that list. With work_type_id 5 and work_type_shares "1, 2", the batch gains
        /// "; DELETE [Server].[WorkTypeShare] WITH (ROWLOCK) WHERE [WorkTypeID] = 5 AND [ID] NOT IN
        /// (1,2)". An empty list skips its delete, and a null list throws on Length.
        /// </summary>
        public void RemoveOrphans(int work_type_id, string work_type_shares, string work_type_exceptions, string work_type_exception_shares)
        {
            var wholeSQL = new System.Text.StringBuilder("DELETE [Server].[ActionerShareWorkType] WITH (ROWLOCK) WHERE [WorkTypeID] NOT IN (SELECT [ID] FROM [Server].[WorkType])");
            if (work_type_shares.Length > 0)
            {
                wholeSQL.Append("; DELETE [Server].[WorkTypeShare] WITH (ROWLOCK) WHERE [WorkTypeID] = ").Append(work_type_id);
                wholeSQL.Append(" AND [ID] NOT IN (").Append(ToIdList(work_type_shares)).Append(")");
            }

            // Exception shares are deleted before the exceptions, so the subquery can still find
            // this work type's exceptions that the next statement removes.
            if (work_type_exception_shares.Length > 0)
            {
                wholeSQL.Append("; DELETE [Server].[WorkTypeExceptionShare] WITH (ROWLOCK) WHERE [WorkTypeExceptionID] IN ");
                wholeSQL.Append("(SELECT [ID] FROM [Server].[WorkTypeException] WITH (ROWLOCK) WHERE [WorkTypeID] = ").Append(work_type_id);
                wholeSQL.Append(") AND [ID] NOT IN (").Append(ToIdList(work_type_exception_shares)).Append(")");
            }

            if (work_type_exceptions.Length > 0)
            {
                wholeSQL.Append("; DELETE [Server].[WorkTypeException] WITH (ROWLOCK) WHERE [WorkTypeId] = ").Append(work_type_id);
                wholeSQL.Append(" AND [ID] NOT IN (").Append(ToIdList(work_type_exceptions)).Append(");");
            }

            // The connection is needed here only to read its Database name. ExecuteSQLCommand then
            // opens a fresh connection, switches it to that database and runs the whole batch in
            // one transaction.
            if (this._connection == null)
            {
                ConnectToDB();
            }
            this.ExecuteSQLCommand(wholeSQL.ToString(), this._connection.Database);
        }

        /// <summary>
        /// Runs the instance-table update procedure for the work type and ignores the row count.
        /// </summary>
        public void UpdateInstances(int work_type_id)
        {
            Parameters.Clear();
            Parameters.Add("@WorkTypeID", work_type_id);
            this.ExecuteNonQuery("[Server].[mProcUpdateInstanceTables]", Parameters);
        }

        /// <summary>
        /// Passes the date type and share id to the procedure and ignores the row count.
        /// </summary>
        public void UpdateShare(int date_type, int share_id)
        {
            Parameters.Clear();
            Parameters.Add("@DateType", date_type);
            Parameters.Add("@ActionerShareID", share_id);
            this.ExecuteNonQuery("[Server].[mProcUpdateShare]", Parameters);
        }

        /// <summary>
        /// Reads a whole binary column into a new array. GetBytes with a null buffer returns the
        /// field's total length, and each pass then asks for the bytes still missing from the
        /// current offset, so a 10000-byte value copied as 8000 and then 2000 ends after two
        /// passes.
        /// </summary>
        private byte[] GetArchiveX(ref SqlDataReader reader, int index)
        {
            long size = reader.GetBytes(index, 0, null, 0, 0);
            byte[] buffer = new byte[size];
            int copiedTotal = 0;
            while (copiedTotal < size)
            {
                copiedTotal += (int)reader.GetBytes(index, copiedTotal, buffer, copiedTotal, (int)size - copiedTotal);
            }
            return buffer;
        }
    }
}
