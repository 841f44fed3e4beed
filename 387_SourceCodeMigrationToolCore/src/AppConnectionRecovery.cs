/*
 * Holds one recovery record as strings: RunID, a date-time text, a site URL and its previous
 * value.
 */
using System;
using System.Data.SqlClient;

namespace SourceCode.MigrationTool.Core
{
    public class AppConnectionRecovery
    {
        public string RunID { get; set; }
        public string DateTime { get; set; }
        public string SiteURL { get; set; }
        public string OldValue { get; set; }
    }
}
