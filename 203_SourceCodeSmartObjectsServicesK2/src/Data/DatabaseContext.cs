using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;
using SourceCode.Data;
using SourceCode.Data.DacClient;
using SourceCode.SmartObjects.Services.K2Management.Extensions;

namespace SourceCode.SmartObjects.Services.K2Management.Data
{
    /// <summary>
    /// Possibility to configured the Database Connections for all repositories.
    /// </summary>
    public static class DatabaseContext
    {
        /// <summary>
        /// Gets the dac settings baseline used by Service Objects Manager.
        /// </summary>
        /// <returns>The <see cref="DacSettings"/>.</returns>
        public static DacSettings CreateDacSettings()
        {
            // Reverts to the process identity while the settings are built, so the caller's
            // identity does not take part.
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
                return new DacSettings("SmartBoxDB");
        }

        internal static DacCommand CreateCommand(string query = null)
        {
            var connection = DatabaseContext.CreateDacSettings();
            // Fresh settings are created on every call.
            if (connection == null) throw new ArgumentNullException(nameof(connection));

            var command = connection.CreateCommand();
            command.CommandText = query;
            return command;
        }
    }
}
