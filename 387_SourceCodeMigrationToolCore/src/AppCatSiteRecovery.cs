/*
 * Holds one recovery record as strings: RunID, a date-time text, the AppCatSiteURL address and
 * RealmSub.
 */
using System;
using System.Data.SqlClient;

namespace SourceCode.MigrationTool.Core
{
    public class AppCatSiteRecovery
    {
        public string RunID { get; set; }
        public string DateTime { get; set; }
        public string AppCatSiteURL { get; set; }
        public string RealmSub { get; set; }
    }
}
