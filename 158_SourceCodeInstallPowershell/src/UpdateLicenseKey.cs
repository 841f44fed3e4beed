/*
 * Writes a license key into the LicenseKeys table of the host server database, on the row whose
 * MachineCode matches the given machine key. If no connection string is passed, the one discovered
 * on this machine is used, and the cmdlet stops with an error record if none is found. After the
 * query, DBQuery.LastException decides the outcome: it is reported as a debug message or as an
 * error record, not as an exception.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Management.Automation;
using Microsoft.Win32;
using SourceCode.Install.Logging;
using SourceCode.Install.SQL;
using SourceCode.Install.Windows;

namespace SourceCode.Install.Powershell
{
    /// <summary>
    /// Updates the license key in the host server for a given machine.
    /// </summary>
    [Cmdlet(VerbsData.Update, "LicenseKey")]
    public class UpdateLicenseKey : Cmdlet
    {
        /// <summary>
        /// Gets or sets the machine key.
        /// </summary>
        /// <value>The machine key.</value>
        [Parameter(Mandatory = true, ValueFromPipeline = true, Position = 0)]
        [Alias("M")]
        public string MachineKey { get; set; }

        /// <summary>
        /// Gets or sets the license key.
        /// </summary>
        /// <value>The license key.</value>
        [Parameter(Mandatory = true, ValueFromPipeline = true, Position = 1)]
        [Alias("L")]
        public string LicenseKey { get; set; }

        /// <summary>
        /// Gets or sets the connection string.
        /// </summary>
        /// <value>The connection string.</value>
        [Parameter(ValueFromPipeline = true, Position = 3)]
        [Alias("3")]
        public string ConnectionString { get; set; }

        /// <summary>
        /// Processes the record.
        /// </summary>
        protected override void ProcessRecord()
        {
            Init.All();

            if (string.IsNullOrEmpty(ConnectionString))
            {
                ConnectionString = DefaultFolderPaths.GetHostServerConnectionString();
                if(string.IsNullOrEmpty(ConnectionString))
                {
                    WriteError(new ErrorRecord(new Exception("No Connection string given and none discovered on this machine."), "Connection Error", ErrorCategory.InvalidData, $"Error while updating key: {DBQuery.LastException}"));
                    return;
                } else
                {
                    WriteWarning($"No connection given, using string from environment: {ConnectionString}");
                }
            }
            // Both sides are wrapped in UPPER, so "ab12" matches a stored "AB12". Because of the
            // IF EXISTS guard, an unknown machine key updates nothing, inserts no row and raises
            // no SQL error.
            string query = "IF EXISTS (SELECT [HostName] FROM [LicenseKeys] WHERE UPPER([MachineCode]) = UPPER(@MachineKey))  BEGIN  UPDATE [LicenseKeys]  SET [LicenseKey] = @LicenseKey  WHERE UPPER([MachineCode]) = UPPER(@MachineKey) END ";
            // A null value is replaced with an empty string, so both SQL parameters always carry a
            // value.
            DBQuery.RunQuery(query, ConnectionString, 5, true, CommandType.Text,
                new SqlParameter("@MachineKey", (object)MachineKey ?? string.Empty),
                new SqlParameter("@LicenseKey", (object)LicenseKey ?? string.Empty));
            // An empty LastException right after the query is taken as success.
            if (string.IsNullOrEmpty(DBQuery.LastException)) { WriteDebug("License updated."); }
            else WriteError(new ErrorRecord(new Exception(DBQuery.LastException), "Query Failed", ErrorCategory.InvalidOperation, $"Error while updating key: {DBQuery.LastException}"));
       }
    }
}
