/*
 * Builds database commands for the connection settings named SmartBoxDB. CreateDacSettings creates
 * those settings after reverting to the process identity, and CreateCommand creates a command from
 * them and sets its text to the given query.
 */
using SourceCode.Data;
using SourceCode.Data.DacClient;
using System;
using System.Data.SqlClient;
using System.Security.Principal;
using System.Security.Permissions;

namespace SourceCode.SmartObjects.Services.Translation
{
    internal static class DatabaseContext
    {
        public const String SmartBoxDB = "SmartBoxDB"; 
        internal static DacSettings CreateDacSettings()
        {
            // we need to ensure we are runing as service account here
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                return new DacSettings(SmartBoxDB);
            }
        }

        internal static DacCommand CreateCommand(String query = null)
        {
            var connection = CreateDacSettings();
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            var command = connection.CreateCommand();
            // A null query leaves the command text null, for the caller to set before running it.
            command.CommandText = query;
            return command;
        }
    }
}
