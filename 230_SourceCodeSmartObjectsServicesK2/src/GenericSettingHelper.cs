/*
 * Wraps five SQL Server stored procedures that delete, create, load, save and list setting rows,
 * each keyed by a name, a generic ID and a section name, and, except for the list call, a setting
 * key. Each public method opens its own connection from ConnectionString, binds the same
 * parameters in the same way and runs one stored procedure. The bool-returning methods report
 * whether any row was affected, and the load and list methods return the result set in a
 * DataTable. No state is shared between calls other than ConnectionString.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace SourceCode.SmartObjects.Services.K2GenericSettings
{
    /// <summary>
    /// Holds no connection between calls, so one instance can serve many calls in sequence as long
    /// as ConnectionString stays valid.
    /// </summary>
    public class GenericSettingHelper
    {
        /// <summary>
        /// Parameter names are sent as written, without an "@" prefix, and must match the stored
        /// procedures' parameter names.
        /// </summary>
        private const string PARAMETER_NAME = "Name";
        private const string PARAMETER_GENERICID = "GenericID";
        private const string PARAMETER_SETTINGKEY = "SettingKey";
        private const string PARAMETER_SETTINGVALUE = "SettingValue";
        private const string PARAMETER_sectionName = "SectionName";

        private const string STOREDPROCEDURENAME_DELETE = "mDeleteGenericSettingItem";
        private const string STOREDPROCEDURENAME_CREATE = "mCreateGenericSettingItem";
        private const string STOREDPROCEDURENAME_LOAD = "mGetGenericSettingItem";
        /// <summary>
        /// This holds the same procedure name as the create constant, so a call through either
        /// reaches the same stored procedure.
        /// </summary>
        private const string STOREDPROCEDURENAME_SAVE = "mCreateGenericSettingItem";
        private const string STOREDPROCEDURENAME_GETLIST = "mGetAllGenericSettingItems";

        /// <summary>
        /// Must be set before any method is called, because every method builds a new SqlConnection
        /// from it.
        /// </summary>
        public string ConnectionString { get; set; }
        /// <summary>
        /// ADO.NET treats a parameter whose Value is null as not supplied, so null is replaced with
        /// DBNull.Value to send an explicit SQL NULL; empty strings pass through unchanged.
        /// </summary>
        private object CheckDBNULL(object value)
        {            
            if (value == null)
            {
                return DBNull.Value;
            }
            return value;
        }
        /// <summary>
        /// Returns true only when the procedure reports at least one affected row; if no rows
        /// match, or the procedure suppresses row counts so ExecuteNonQuery returns -1, the result
        /// is false.
        /// </summary>
        public bool DeleteSetting(string name, string identityID, string reportID, string sectionName)
        {            
            bool result = false;
            using (SqlConnection conn = new SqlConnection(this.ConnectionString))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand(STOREDPROCEDURENAME_DELETE, conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlParameter parm = new SqlParameter(PARAMETER_NAME, SqlDbType.NVarChar);
                    parm.Value = CheckDBNULL(name);
                    cmd.Parameters.Add(parm);
                    parm = new SqlParameter(PARAMETER_GENERICID, SqlDbType.NVarChar);
                    parm.Value = CheckDBNULL(identityID);
                    cmd.Parameters.Add(parm);
                    // Section name is bound as VarChar with size 255, so a longer value is cut to
                    // 255 characters and non-ANSI characters may not survive, unlike the NVarChar
                    // parameters.
                    parm = new SqlParameter(PARAMETER_sectionName, SqlDbType.VarChar, 255);
                    parm.Value = CheckDBNULL(sectionName);
                    cmd.Parameters.Add(parm);                    
                    // The reportID argument is what fills the SettingKey parameter; no separate
                    // report parameter exists.
                    parm = new SqlParameter(PARAMETER_SETTINGKEY, SqlDbType.NVarChar);
                    parm.Value = CheckDBNULL(reportID);
                    cmd.Parameters.Add(parm);
                    // ExecuteNonQuery returns the number of affected rows, so, for example, 1
                    // gives true and 0 gives false.
                    result = (cmd.ExecuteNonQuery() > 0);
                }
                // Closing here happens only on success; if Open or the command throws, the using
                // block still disposes the connection.
                conn.Close();
            }
            return result;
        }
        /// <summary>
        /// Binds the same four key parameters as DeleteSetting plus SettingValue, and returns true
        /// when at least one row is affected.
        /// </summary>
        public bool CreateSetting(string name, string identityID, string reportID, string value, string sectionName)
        {
            bool result = false;
            using (SqlConnection conn = new SqlConnection(this.ConnectionString))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand(STOREDPROCEDURENAME_CREATE, conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlParameter parm = new SqlParameter(PARAMETER_NAME, System.Data.SqlDbType.NVarChar);
                    parm.Value = CheckDBNULL(name);
                    cmd.Parameters.Add(parm);
                    parm = new SqlParameter(PARAMETER_GENERICID, System.Data.SqlDbType.NVarChar);
                    parm.Value = CheckDBNULL(identityID);
                    cmd.Parameters.Add(parm);
                    parm = new SqlParameter(PARAMETER_sectionName, SqlDbType.VarChar, 255);
                    parm.Value = CheckDBNULL(sectionName);
                    cmd.Parameters.Add(parm);                     
                    parm = new SqlParameter(PARAMETER_SETTINGKEY, System.Data.SqlDbType.NVarChar);
                    parm.Value = CheckDBNULL(reportID);
                    cmd.Parameters.Add(parm);
                    parm = new SqlParameter(PARAMETER_SETTINGVALUE, System.Data.SqlDbType.NVarChar);
                    parm.Value = CheckDBNULL(value);
                    cmd.Parameters.Add(parm);
                    result = (cmd.ExecuteNonQuery() > 0);
                }
                conn.Close();
            }
            return result;
        }
        /// <summary>
        /// Returns a DataTable named "ReturnTable" filled from the procedure's result set; when no
        /// row matches, the table is returned with no rows rather than null.
        /// </summary>
        public DataTable LoadSetting(string name, string identityID, string reportID, string sectionName)
        {
            DataTable result = new DataTable("ReturnTable");
            using (SqlConnection conn = new SqlConnection(this.ConnectionString))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand(STOREDPROCEDURENAME_LOAD, conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlParameter parm = new SqlParameter(PARAMETER_NAME, SqlDbType.NVarChar);
                    parm.Value = CheckDBNULL(name);
                    cmd.Parameters.Add(parm);
                    parm = new SqlParameter(PARAMETER_GENERICID, SqlDbType.NVarChar);
                    parm.Value = CheckDBNULL(identityID);
                    cmd.Parameters.Add(parm);
                    parm = new SqlParameter(PARAMETER_sectionName, SqlDbType.VarChar, 255);
                    parm.Value = CheckDBNULL(sectionName);
                    cmd.Parameters.Add(parm);                    
                    parm = new SqlParameter(PARAMETER_SETTINGKEY, SqlDbType.NVarChar);
                    parm.Value = CheckDBNULL(reportID);
                    cmd.Parameters.Add(parm);
                    // The adapter reuses the already open connection, and Fill leaves it open
                    // because it was not closed when Fill began.
                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    da.Fill(result);
                }
                conn.Close();
            }
            return result;
        }
        /// <summary>
        /// Calls the same stored procedure as CreateSetting with identical parameters, so both
        /// methods behave the same for the same input.
        /// </summary>
        public bool SaveSetting(string name, string identityID, string reportID, string value, string sectionName)
        {
            bool result = false;
            using (SqlConnection conn = new SqlConnection(this.ConnectionString))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand(STOREDPROCEDURENAME_CREATE, conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlParameter parm = new SqlParameter(PARAMETER_NAME, SqlDbType.NVarChar);
                    parm.Value = CheckDBNULL(name);
                    cmd.Parameters.Add(parm);
                    parm = new SqlParameter(PARAMETER_GENERICID, SqlDbType.NVarChar);
                    parm.Value = CheckDBNULL(identityID);
                    cmd.Parameters.Add(parm);
                    parm = new SqlParameter(PARAMETER_sectionName, SqlDbType.VarChar, 255);
                    parm.Value = CheckDBNULL(sectionName);
                    cmd.Parameters.Add(parm);                    
                    parm = new SqlParameter(PARAMETER_SETTINGKEY, SqlDbType.NVarChar);
                    parm.Value = CheckDBNULL(reportID);
                    cmd.Parameters.Add(parm);
                    parm = new SqlParameter(PARAMETER_SETTINGVALUE, SqlDbType.NVarChar);
                    parm.Value = CheckDBNULL(value);
                    cmd.Parameters.Add(parm);
                    result = (cmd.ExecuteNonQuery() > 0);
                }
                conn.Close();
            }
            return result;
        }
        /// <summary>
        /// Omits the SettingKey parameter, so the procedure is filtered only by name, generic ID
        /// and section, and may return several rows.
        /// </summary>
        public DataTable GetListSetting(string name, string identityID, string sectionName)
        {
            DataTable result = new DataTable("ReturnTable");
            using (SqlConnection conn = new SqlConnection(this.ConnectionString))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand(STOREDPROCEDURENAME_GETLIST, conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlParameter parm = new SqlParameter(PARAMETER_NAME, SqlDbType.NVarChar);
                    parm.Value = CheckDBNULL(name);
                    cmd.Parameters.Add(parm);
                    parm = new SqlParameter(PARAMETER_GENERICID, SqlDbType.NVarChar);
                    parm.Value = CheckDBNULL(identityID);
                    cmd.Parameters.Add(parm);
                    parm = new SqlParameter(PARAMETER_sectionName, SqlDbType.VarChar, 255);
                    parm.Value = CheckDBNULL(sectionName);
                    cmd.Parameters.Add(parm);
                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    da.Fill(result);
                }
                conn.Close();
            }
            return result;
        }
    }
}
