/*
 * Holds one recovery record as strings: RunID, a date-time text, a web application URL and
 * RealmSub.
 */
using System;
using System.Data.SqlClient;

namespace SourceCode.MigrationTool.Core
{
    public class AppSiteRecovery
    {
        public string RunID { get; set; }
        public string DateTime { get; set; }
        public string WebAppURL { get; set; }
        public string RealmSub { get; set; }


    }
}
