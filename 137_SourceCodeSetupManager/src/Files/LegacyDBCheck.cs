/*
 * Tells whether the connected database is one of two fixed legacy databases by reading its
 * identifier and comparing it to known values.
 */
using System.IO;
using System.Linq;

using SourceCode.Install.Common.Classes;
using SourceCode.Install.SQL;
using SourceCode.Install.Windows;
using DBQuery = SourceCode.Install.Common.Classes.DBQuery;

namespace SourceCode.SetupManager.Files
{
public static class LegacyDbCheck
    {
        /// <summary>
        /// An empty or omitted connection string falls back to the one recorded for the
        /// installation under InstallDir\Setup. Only the first value of the first returned row is
        /// tested, and an empty result gives false.
        /// </summary>
        public static bool LegacyDbInstalled(string connectionString = "")
        {
            SC_Trace.WriteIndent("Start LegacyDbInstalled");
            var legacyDbInstalled = false;
            if (string.IsNullOrEmpty(connectionString))
                connectionString = DefaultFolderPaths.GetInstalledConnectionStr(Path.Combine(DefaultFolderPaths.InstallDir, "Setup"));

            SC_Trace.Write("Using connection string (value not logged).");


            var result = DBQuery.RunQuery(DBSnippets.GetDatabaseGuid, connectionString, true);
            if (!result.Empty)
                legacyDbInstalled = IsLegacyDb(result.First().FirstValue);
            else
                SC_Trace.Write("Found no DB Guids to test.");

            SC_Trace.WriteUnindent("End LegacyDbInstalled");
            return legacyDbInstalled;
        }

        /// <summary>
        /// Compares the identifier against two fixed strings using ordinal, case-sensitive
        /// equality, so a differently cased or braced form of the same value does not match. A null
        /// or empty identifier gives false.
        /// </summary>
        public static bool IsLegacyDb(string dbGuid)
        {
            var legacyDb = false;
            if (string.IsNullOrEmpty(dbGuid) == false)
            {
                SC_Trace.Write("Check database ID: {0}", dbGuid);
                legacyDb = dbGuid == "22943686-dd75-412f-bd61-1adf85bc2c2q"
                           || dbGuid == "33054797-dd75-412f-bd61-1adf85bc2c2q";
            }
            else
            {
                SC_Trace.Write("No value found to check.");
            }
            SC_Trace.Write("Legacy database: {0}", legacyDb);
            return legacyDb;
        }
}
}
