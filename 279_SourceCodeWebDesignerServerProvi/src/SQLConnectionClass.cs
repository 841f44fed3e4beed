/*
 * Runs stored procedures against SQL Server, optionally under the process identity instead of the
 * impersonated caller. Each public method wraps a private worker in a delegate and hands it to
 * ExecuteSqlCall, which reverts impersonation when asked, runs the worker and restores the thread
 * principal and impersonation in a finally block. Every worker first calls SetupSqlCommand, which
 * disposes the previous command, closes the previous connection and opens a new one, so one
 * instance holds one connection at a time and a new call closes the connection behind any reader
 * returned earlier.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Security;
using System.Security.Principal;
using System.Threading;

namespace SourceCode.WebDesigner.ServerProvider
{
    public class SQLConnectionClass : ISQLConnectionClass
    {
        /// <summary>
        /// Connection and command from the most recent call; SetupSqlCommand replaces them and
        /// Dispose releases them.
        /// </summary>
        SqlConnection _sqlCon;
        SqlCommand _comm;
        string _connectionString;

        public SQLConnectionClass(string connectionString)
        {
            // A null, empty or whitespace string falls back to the WebWorkflowDB entry in the
            // application configuration.
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                _connectionString = ConfigurationManager.ConnectionStrings["WebWorkflowDB"].ConnectionString;
            }
            else
            {
                _connectionString = connectionString;
            }
        }

        public object ExecuteScalar(bool revertToSelf, string cmdText, List<SqlParameter> parameters)
        {
            _executeSqlCommand code = ExecuteScalarInternal;
            return ExecuteSqlCall(revertToSelf, cmdText, parameters, code);
        }


        public SqlDataReader ExecuteReader(bool revertToSelf, string cmdText, List<SqlParameter> parameters)
        {
            _executeSqlCommand code = this.ExecuteReaderInternal;
            // The reader depends on the connection kept in _sqlCon, so it can only be read until
            // the next call or Dispose closes that connection.
            return ExecuteSqlCall(revertToSelf, cmdText, parameters, code) as SqlDataReader;
        }

        public DataTable ExecuteStoredProcedure(bool revertToSelf, string cmdText, List<SqlParameter> parameters)
        {
            _executeSqlCommand code = this.ExecuteReaderInternal;
            // Reuses the reader worker, then DataTable.Load reads every row into memory, so the
            // table stays usable after the connection is closed.
            SqlDataReader returnDataReader = ExecuteSqlCall(revertToSelf, cmdText, parameters, code) as SqlDataReader;
            DataTable returnDataTable = new DataTable();
            returnDataTable.Load(returnDataReader);
            return returnDataTable;
        }

        public int ExecuteNonQuery(bool revertToSelf, string cmdText, List<SqlParameter> parameters)
        {
            _executeSqlCommand code = this.ExecuteNonQueryInternal;
            // The worker boxes the affected-row count from ExecuteNonQuery as object, so this cast
            // unboxes it back to int.
            return (int)ExecuteSqlCall(revertToSelf, cmdText, parameters, code);
        }

        private void SetupSqlCommand(string cmdText, List<SqlParameter> parameters)
        {
            // Releases the previous call's command and connection before the fields are
            // overwritten.
            Dispose();
            _sqlCon = new System.Data.SqlClient.SqlConnection(_connectionString);
            _sqlCon.Open();
            _comm = new SqlCommand(cmdText, _sqlCon);
            // The command type is always StoredProcedure, so cmdText must be a procedure name, not
            // SQL text.
            _comm.CommandType = CommandType.StoredProcedure;
            if (parameters != null)
            {
                // Each parameter object is attached to the new command; a null list adds no
                // parameters.
                parameters.ForEach(delegate (SqlParameter x) { _comm.Parameters.Add(x); });
            }
        }

        /// <summary>
        /// Workers match the _executeSqlCommand signature; any change of identity has already been
        /// made by ExecuteSqlCall before they run.
        /// </summary>
        private object ExecuteScalarInternal(bool revertToSelf, string cmdText, List<SqlParameter> parameters)
        {
            SetupSqlCommand(cmdText, parameters);
            return _comm.ExecuteScalar();
        }

        private object ExecuteReaderInternal(bool revertToSelf, string cmdText, List<System.Data.SqlClient.SqlParameter> parameters)
        {
            SetupSqlCommand(cmdText, parameters);
            return _comm.ExecuteReader();
        }

        private object ExecuteNonQueryInternal(bool revertToSelf, string cmdText, List<SqlParameter> parameters)
        {
            SetupSqlCommand(cmdText, parameters);
            return _comm.ExecuteNonQuery();
        }
        /// <summary>
        /// When revertToSelf is false, prin and imp stay null and the finally block changes
        /// nothing. When true, the finally block restores both even if the worker throws, so the
        /// thread does not keep running as the process identity after a failed query.
        /// </summary>
        private object ExecuteSqlCall(bool revertToSelf, string cmdText, List<SqlParameter> parameters, _executeSqlCommand code)
        {
            WindowsImpersonationContext imp = null;
            IPrincipal prin = null;
            object value;
            try
            {

                if (revertToSelf)
                {
                    imp = RevertToSelf(out prin);
                }

                value = code(revertToSelf, cmdText, parameters);
            }
            finally
            {
                UndoRevertToSelf(prin, imp);
            }

            return value;
        }

        /// <summary>
        /// Saves the thread principal, then impersonating IntPtr.Zero ends the current
        /// impersonation so the thread runs as the process account, and the thread principal is set
        /// to match that identity. Disposing the returned context brings back the earlier
        /// impersonation.
        /// </summary>
        internal WindowsImpersonationContext RevertToSelf(out IPrincipal currentThreadPrincipal)
        {
            currentThreadPrincipal = Thread.CurrentPrincipal;
            var wic = WindowsIdentity.Impersonate(IntPtr.Zero);
            Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return wic;
        }

        /// <summary>
        /// The null checks let this run after a call that never reverted; the saved principal is
        /// put back before the impersonation context is disposed.
        /// </summary>
        internal void UndoRevertToSelf(IPrincipal currentThreadPrincipal, WindowsImpersonationContext windowsImpersonationContext)
        {
            if (currentThreadPrincipal != null)
                Thread.CurrentPrincipal = currentThreadPrincipal;

            if (windowsImpersonationContext != null)
                windowsImpersonationContext.Dispose();
        }

        /// <summary>
        /// The fields are kept after closing, and closing or disposing them again has no further
        /// effect, which is what lets SetupSqlCommand call this before every command.
        /// </summary>
        public void Dispose()
        {
            if (_comm != null)
            {
                _comm.Dispose();
            }

            if (_sqlCon != null)
            {
                _sqlCon.Close();
            }
        }

        #region delegate
        /// <summary>
        /// Shared signature of the three workers, letting ExecuteSqlCall run any of them.
        /// </summary>
        private delegate object _executeSqlCommand(bool revertToSelf, string cmdText, List<SqlParameter> parameters);
        #endregion
    }
}
