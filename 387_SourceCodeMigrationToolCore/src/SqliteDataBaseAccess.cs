/*
 * Reads and writes the migration tool's bookkeeping in a SQLite database whose connection string
 * is the "Recovery" entry of the application configuration. Every public method opens its own
 * connection, runs a single Dapper query or command, and disposes the connection before returning.
 * No connection or transaction is shared between calls, so a sequence of writes made by a caller
 * is not atomic. Rows are grouped by a run identifier: ScanLog and RunLog track progress, and the
 * recovery tables keep per-site and per-list details for that run. Reads map columns to model
 * properties by name, and inserts take their parameter values from same-named properties of the
 * model passed in.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SQLite;
using System.Linq;

using Dapper;

using MigrationTool.Common;

using SourceCode.MigrationTool.Common;

namespace SourceCode.MigrationTool.Core
{
    /// <summary>
    /// Holds no fields, so all state lives in the database and every method can be called
    /// independently in any order.
    /// </summary>
    public static class SqliteDataBaseAccess
    {
        /// <summary>
        /// The indexer yields null for a name that is not configured, so a missing entry surfaces
        /// here as a NullReferenceException rather than as a SQLite error. Every caller in this
        /// class passes "Recovery" explicitly, which is also the default.
        /// </summary>
        private static string RetrieveConnectionString(string id = "Recovery")
        {
            return ConfigurationManager.ConnectionStrings[id].ConnectionString;
        }

        public static List<SourceCode.MigrationTool.Common.ScanModel> GetScanLogs()
        {
            // Dapper opens a closed connection for the query and closes it afterwards, which is
            // why no explicit Open call appears in any method here.
            using (IDbConnection connection = new SQLiteConnection(RetrieveConnectionString("Recovery")))
            {
                // Returns every ScanLog row with no ordering, or an empty list when the table has
                // none.
                return connection.Query<SourceCode.MigrationTool.Common.ScanModel>("Select * From ScanLog").ToList();
            }
        }
        public static SourceCode.MigrationTool.Common.ScanModel GetLastScanLog()
        {
            using (IDbConnection connection = new SQLiteConnection(RetrieveConnectionString("Recovery")))
            {
                // Sorting by ID descending and taking one row yields the row with the largest ID.
                // FirstOrDefault returns null when the table is empty, so callers must check
                // before using the result.
                return connection.Query<SourceCode.MigrationTool.Common.ScanModel>("SELECT * FROM ScanLog ORDER BY ID DESC LIMIT 1").FirstOrDefault();
            }
        }
        /// <summary>
        /// Despite the name, this returns every ScanResultsProcessSettings row for the given run
        /// rather than choosing a run itself. The caller decides which run counts as last, for
        /// example by passing the RunID of GetLastScanLog.
        /// </summary>
        public static List<ScanResultModel> GetLastScanResultsProcessSettings(string runID)
        {
            using (IDbConnection connection = new SQLiteConnection(RetrieveConnectionString("Recovery")))
            {
                var p = new DynamicParameters();
                p.Add("RunID", runID);
                return connection.Query<ScanResultModel>("SELECT * FROM ScanResultsProcessSettings where RunID = @RunID", p).ToList();
            }
        }
        /// <summary>
        /// Only the SettingsID column is selected, so the result is a list of plain strings, one
        /// per row written by CreateScanResultsWorkflowEventSettings for that run.
        /// </summary>
        public static List<string> GetLastScanResultsWorkflowSettings(string runID)
        {
            using (IDbConnection connection = new SQLiteConnection(RetrieveConnectionString("Recovery")))
            {
                var p = new DynamicParameters();
                p.Add("RunID", runID);
                return connection.Query<string>("SELECT SettingsID FROM ScanResultsWorkflowEventSettings where RunID = @RunID", p).ToList();
            }
        }

        /// <summary>
        /// At most one entry is returned. With no ORDER BY, if a run has several AppCatSite rows,
        /// which one comes back depends on SQLite's scan order. The result is null when the run has
        /// none.
        /// </summary>
        public static AppCatSiteRecovery GetAppCatSiteRecoveryEntries(string runID)
        {
            using (IDbConnection connection = new SQLiteConnection(RetrieveConnectionString("Recovery")))
            {
                var p = new DynamicParameters();
                p.Add("RunID", runID);
                return connection.Query<AppCatSiteRecovery>("Select * From AppCatSite Where RunID = @RunID", p).FirstOrDefault();
            }
        }

        /// <summary>
        /// Same single-row lookup as the app catalog version, against the AppSite table. The result
        /// is null when the run has no AppSite row.
        /// </summary>
        public static AppSiteRecovery GetAppSiteRecoveryEntries(string runID)
        {
            using (IDbConnection connection = new SQLiteConnection(RetrieveConnectionString("Recovery")))
            {
                var p = new DynamicParameters();
                p.Add("RunID", runID);
                return connection.Query<AppSiteRecovery>("Select * From AppSite Where RunID = @RunID", p).FirstOrDefault();
            }
        }

        /// <summary>
        /// This overload returns all AppConnection rows for the run, across every site.
        /// </summary>
        public static List<AppConnectionRecovery> GetAppConnectionRecoveryEntries(string runID)
        {
            using (IDbConnection connection = new SQLiteConnection(RetrieveConnectionString("Recovery")))
            {
                var p = new DynamicParameters();
                p.Add("RunID", runID);
                return connection.Query<AppConnectionRecovery>("Select * From AppConnection Where RunID = @RunID", p).ToList();
            }
        }

        /// <summary>
        /// This overload narrows the lookup to one site and returns only the first match, or null.
        /// Both values must equal the stored text exactly for a row to match.
        /// </summary>
        public static AppConnectionRecovery GetAppConnectionRecoveryEntries(string runID, string siteURL)
        {
            using (IDbConnection connection = new SQLiteConnection(RetrieveConnectionString("Recovery")))
            {
                var p = new DynamicParameters();
                p.Add("RunID", runID);
                p.Add("SiteURL", siteURL);
                return connection.Query<AppConnectionRecovery>("Select * From AppConnection Where RunID = @RunID And SiteURL = @SiteURL", p).FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns the whole RunLog table unfiltered, or an empty list when it has no rows.
        /// </summary>
        public static List<SourceCode.MigrationTool.Common.MigrationRunModel> GetRunLogs()
        {
            using (IDbConnection connection = new SQLiteConnection(RetrieveConnectionString("Recovery")))
            {
                var p = new DynamicParameters();
                return connection.Query<SourceCode.MigrationTool.Common.MigrationRunModel>("Select * From RunLog").ToList();
            }
        }

        /// <summary>
        /// Mirrors GetLastScanLog for RunLog: the single row with the largest ID, or null on an
        /// empty table. The name is plural, but only one model is returned.
        /// </summary>
        public static SourceCode.MigrationTool.Common.MigrationRunModel GetLastRunLogs()
        {
            using (IDbConnection connection = new SQLiteConnection(RetrieveConnectionString("Recovery")))
            {
                var p = new DynamicParameters();
                return connection.Query<SourceCode.MigrationTool.Common.MigrationRunModel>("SELECT * FROM RunLog ORDER BY ID DESC LIMIT 1").FirstOrDefault();
            }
        }

        /// <summary>
        /// Selects run entries whose Status equals the given value, across all runs.
        /// </summary>
        public static List<SourceCode.MigrationTool.Common.MigrationRunModel> GetRunLogs(string status)
        {
            using (IDbConnection connection = new SQLiteConnection(RetrieveConnectionString("Recovery")))
            {
                var p = new DynamicParameters();
                p.Add("Status", status);
                return connection.Query<SourceCode.MigrationTool.Common.MigrationRunModel>("Select * From RunLog Where Status = @Status", p).ToList();
            }
        }

        /// <summary>
        /// Both conditions must hold, so this returns the entries of one run that are in the given
        /// status. A null argument compares as NULL in SQL and matches nothing.
        /// </summary>
        public static List<SourceCode.MigrationTool.Common.MigrationRunModel> GetRunLogsFiltered(string status, string runID)
        {
            using (IDbConnection connection = new SQLiteConnection(RetrieveConnectionString("Recovery")))
            {
                var p = new DynamicParameters();
                p.Add("Status", status);
                p.Add("RunID", runID);
                return connection.Query<SourceCode.MigrationTool.Common.MigrationRunModel>("Select * From RunLog Where Status = @Status AND RunID = @RunID", p).ToList();
            }
        }

        /// <summary>
        /// Returns every remote event receiver recovery row recorded for the run.
        /// </summary>
        public static List<RERRecovery> GetRERRecoveryEntries(string runID)
        {
            using (IDbConnection connection = new SQLiteConnection(RetrieveConnectionString("Recovery")))
            {
                var p = new DynamicParameters();
                p.Add("RunID", runID);
                return connection.Query<RERRecovery>("Select * From RERRecovery Where RunID = @RunID", p).ToList();
            }
        }

        /// <summary>
        /// Adds a site filter. A list is still returned because one site can have several receiver
        /// rows.
        /// </summary>
        public static List<RERRecovery> GetRERRecoveryEntries(string runID, string siteURL)
        {
            using (IDbConnection connection = new SQLiteConnection(RetrieveConnectionString("Recovery")))
            {
                var p = new DynamicParameters();
                p.Add("RunID", runID);
                p.Add("SiteURL", siteURL);
                return connection.Query<RERRecovery>("Select * From RERRecovery Where RunID = @RunID And SiteURL = @SiteURL", p).ToList();
            }
        }

        /// <summary>
        /// Returns all SmartForms recovery rows for the run, across all sites.
        /// </summary>
        public static List<SmartFormsRecovery> GetSmartFormsRecoveryEntries(string runID)
        {
            using (IDbConnection connection = new SQLiteConnection(RetrieveConnectionString("Recovery")))
            {
                var p = new DynamicParameters();
                p.Add("RunID", runID);
                return connection.Query<SmartFormsRecovery>("Select * From SmartFormsRecovery Where RunID = @RunID", p).ToList();
            }
        }
        /// <summary>
        /// Site-filtered variant. It can still return several rows because entries are per list.
        /// </summary>
        public static List<SmartFormsRecovery> GetSmartFormsRecoveryEntries(string runID, string siteURL)
        {
            using (IDbConnection connection = new SQLiteConnection(RetrieveConnectionString("Recovery")))
            {
                var p = new DynamicParameters();
                p.Add("RunID", runID);
                p.Add("SiteURL", siteURL);
                return connection.Query<SmartFormsRecovery>("Select * From SmartFormsRecovery Where RunID = @RunID And SiteURL = @SiteURL", p).ToList();
            }
        }

        /// <summary>
        /// Returns every webhook recovery row for the run.
        /// </summary>
        public static List<WebhookRecovery> GetWebhookRecoveryEntries(string runID)
        {
            using (IDbConnection connection = new SQLiteConnection(RetrieveConnectionString("Recovery")))
            {
                var p = new DynamicParameters();
                p.Add("RunID", runID);
                return connection.Query<WebhookRecovery>("Select * From WebhookRecovery Where RunID = @RunID", p).ToList();
            }
        }

        /// <summary>
        /// Webhook rows for one site within the run. A site may have several lists, so the result
        /// is a list.
        /// </summary>
        public static List<WebhookRecovery> GetWebhookRecoveryEntries(string runID, string siteURL)
        {
            using (IDbConnection connection = new SQLiteConnection(RetrieveConnectionString("Recovery")))
            {
                var p = new DynamicParameters();
                p.Add("RunID", runID);
                p.Add("SiteURL", siteURL);
                return connection.Query<WebhookRecovery>("Select * From WebhookRecovery Where RunID = @RunID And SiteURL = @SiteURL", p).ToList();
            }
        }

        /// <summary>
        /// Inserts one ScanLog row using the model's properties. ID is not in the column list, so
        /// its value is left to the table. UpdateScanLogStatus and UpdateScanArtifactsCount later
        /// find this row by its RunID and ScanTime, so those two values identify the scan.
        /// </summary>
        public static void CreateScanLog(SourceCode.MigrationTool.Common.ScanModel scanModel)
        {
            using (IDbConnection connection = new SQLiteConnection(RetrieveConnectionString("Recovery")))
            {
                connection.Execute("Insert into ScanLog (AppCatalogURL,Status,ArtifactsCount,ScanTime,RunID) values (@AppCatalogURL,@Status,@ArtifactsCount,@ScanTime,@RunID)", scanModel);
            }
        }

        public static void CreateScanResultsProcessSettings(ScanResultModel scanResultModel)
        {
            using (IDbConnection connection = new SQLiteConnection(RetrieveConnectionString("Recovery")))
            {
                // Each property of scanResultModel binds to the parameter of the same name. A
                // property the model lacks makes Dapper pass nothing for it, and SQLite then
                // reports the missing parameter.
                connection.Execute("Insert into ScanResultsProcessSettings (RunID,SiteURL,SettingID,ListID,ListDisplayName,StartFormURL,EditFormURL,DisplayFormURL,CategoryID,DocumentLibrary) values (@RunID,@SiteURL,@SettingID,@ListID,@ListDisplayName,@StartFormURL,@EditFormURL,@DisplayFormURL,@CategoryID,@DocumentLibrary)", scanResultModel);
            }
        }
        /// <summary>
        /// Writes one RunID/SettingsID pair. Duplicates are not checked here, so calling it twice
        /// with the same values stores two rows unless the schema forbids it.
        /// </summary>
        public static void CreateScanResultsWorkflowEventSettings(string runID, string settingsID)
        {
            using (IDbConnection connection = new SQLiteConnection(RetrieveConnectionString("Recovery")))
            {
                var p = new DynamicParameters();
                p.Add("RunID", runID);
                p.Add("SettingsID", settingsID);
                connection.Execute("Insert into ScanResultsWorkflowEventSettings (RunID,SettingsID) values (@RunID,@SettingsID)", p);
            }
        }

        public static void CreateWebhookRecoveryEntry(WebhookRecovery webhookRecovery)
        {
            using (IDbConnection connection = new SQLiteConnection(RetrieveConnectionString("Recovery")))
            {
                // Stamps the entry with the local current time in a text form such as "yyyy-MM-dd
                // HH:mm:ss.fff", which sorts chronologically as a string. In a custom format
                // string, ':' is replaced by the current culture's time separator.
                var dateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff").ToString();
                // Any DateTime already on the caller's model is overwritten, and the caller's
                // object keeps the new value after the call.
                webhookRecovery.DateTime = dateTime;
                // The table is written here as WebHookRecovery but read elsewhere as
                // WebhookRecovery. SQLite identifiers are case-insensitive, so both refer to the
                // same table.
                connection.Execute("Insert into WebHookRecovery (RunID,DateTime,SiteURL,SubID,ListID,NotificationURL,ExpirationDateTime,ClientState,Status) Values (@RunID,@DateTime,@SiteURL,@SubID,@ListID,@NotificationURL,@ExpirationDateTime,@ClientState,@Status)", webhookRecovery);
            }
        }

        public static void CreateSmartFormsRecoveryEntry(SmartFormsRecovery smartFormsRecovery)
        {
            using (IDbConnection connection = new SQLiteConnection(RetrieveConnectionString("Recovery")))
            {
                // Same timestamp rule as the webhook insert: local time with millisecond
                // precision, written into the caller's model before the insert.
                var dateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff").ToString();
                smartFormsRecovery.DateTime = dateTime;
                connection.Execute("Insert into SmartFormsRecovery (RunID,DateTime,SiteURL,ListID,IsSPFX,StateXML,ListContentType,DoSave,Status) Values (@RunID,@DateTime,@SiteURL,@ListID,@IsSPFX,@StateXML,@ListContentType,@DoSave,@Status)", smartFormsRecovery);
            }
        }

        public static void CreateRERRecoveryEntry(RERRecovery rERRecovery)
        {
            using (IDbConnection connection = new SQLiteConnection(RetrieveConnectionString("Recovery")))
            {
                // Timestamp is assigned here as well, replacing whatever the caller set on
                // rERRecovery.DateTime.
                var dateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff").ToString();
                rERRecovery.DateTime = dateTime;
                connection.Execute("Insert into RERRecovery (RunID,DateTime,SiteURL,ListID,RemoteReceiverTypes,RemoteReceiverURL,ExtraData,SettingID,Status) Values (@RunID,@DateTime,@SiteURL,@ListID,@RemoteReceiverTypes,@RemoteReceiverURL,@ExtraData,@SettingID,@Status)", rERRecovery);
            }
        }

        public static void CreateAppCatSiteRecoveryEntry(AppCatSiteRecovery appCatSiteRecovery)
        {
            using (IDbConnection connection = new SQLiteConnection(RetrieveConnectionString("Recovery")))
            {
                // Unlike the webhook, SmartForms and receiver inserts, this method stores DateTime
                // as supplied by the caller, so the caller is responsible for filling it.
                connection.Execute("Insert into AppCatSite (RunID,DateTime,AppCatSiteURL,RealmSub) Values (@RunID,@DateTime,@AppCatSiteURL,@RealmSub)", appCatSiteRecovery);
            }
        }

        public static void CreateAppConnectionRecoveryEntry(AppConnectionRecovery appConnectionRecovery)
        {
            using (IDbConnection connection = new SQLiteConnection(RetrieveConnectionString("Recovery")))
            {
                // Also takes DateTime from the model unchanged. OldValue is stored as given for
                // later retrieval by run and site.
                connection.Execute("Insert into AppConnection (RunID,DateTime,SiteURL,OldValue) Values (@RunID,@DateTime,@SiteURL,@OldValue)", appConnectionRecovery);
            }
        }

        public static void CreateAppSiteRecoveryEntry(AppSiteRecovery appSiteRecovery)
        {
            using (IDbConnection connection = new SQLiteConnection(RetrieveConnectionString("Recovery")))
            {
                // DateTime is again supplied by the caller rather than stamped here.
                connection.Execute("Insert into AppSite (RunID,DateTime,WebAppURL,RealmSub) Values (@RunID,@DateTime,@WebAppURL,@RealmSub)", appSiteRecovery);
            }
        }

        public static void CreateRunLogEntry(SourceCode.MigrationTool.Common.MigrationRunModel runLog)
        {
            using (IDbConnection connection = new SQLiteConnection(RetrieveConnectionString("Recovery")))
            {
                // One RunLog row per call. Status updates later locate it by RunID and SiteURL, so
                // a run normally has one row per site.
                connection.Execute("Insert into RunLog (RunID,DateTime,SiteURL,Status) Values (@RunID,@DateTime,@SiteURL,@Status)", runLog);
            }
        }

        public static void UpdateRunLogStatus(SourceCode.MigrationTool.Common.MigrationRunModel runLog)
        {
            using (IDbConnection connection = new SQLiteConnection(RetrieveConnectionString("Recovery")))
            {
                var p = new DynamicParameters();
                p.Add("RunID", runLog.RunID);
                p.Add("Status", runLog.Status);
                p.Add("SiteURL", runLog.SiteURL);
                // Changes only rows matching both run and site. When nothing matches, Execute
                // simply affects zero rows and no error is raised; the affected count is
                // discarded.
                connection.Execute("Update RunLog Set Status = @Status Where RunID = @RunID AND SiteURL = @SiteURL", p);
            }
        }
        /// <summary>
        /// Ignores runLog.SiteURL and sets the status of every RunLog row belonging to the run,
        /// whatever the site.
        /// </summary>
        public static void UpdateRunLogStatusBulk(SourceCode.MigrationTool.Common.MigrationRunModel runLog)
        {
            using (IDbConnection connection = new SQLiteConnection(RetrieveConnectionString("Recovery")))
            {
                var p = new DynamicParameters();
                p.Add("RunID", runLog.RunID);
                p.Add("Status", runLog.Status);
                // Execute's affected-row count is discarded here too, so a RunID with no rows is
                // not reported.
                connection.Execute("Update RunLog Set Status = @Status Where RunID = @RunID", p);
            }
        }

        /// <summary>
        /// Updates both Status and SubID on every row matching run, list and site. That lets a new
        /// subscription identifier replace the one recorded at insert time.
        /// </summary>
        public static void UpdateWebhookStatus(WebhookRecovery webhookRecovery)
        {
            using (IDbConnection connection = new SQLiteConnection(RetrieveConnectionString("Recovery")))
            {
                var p = new DynamicParameters();
                p.Add("RunID", webhookRecovery.RunID);
                p.Add("Status", webhookRecovery.Status);
                p.Add("ListID", webhookRecovery.ListID);
                p.Add("SiteURL", webhookRecovery.SiteURL);
                p.Add("SubID", webhookRecovery.SubID);
                // If several rows share the same run, list and site, all of them receive the same
                // Status and SubID.
                connection.Execute("Update WebhookRecovery Set Status = @Status, SubID = @SubID Where RunID = @RunID AND ListID = @ListID AND SiteURL = @SiteURL ", p);
            }
        }
        /// <summary>
        /// Only Status changes. Rows are matched by run, list and site, so all SmartForms entries
        /// for that list in the run are updated together.
        /// </summary>
        public static void UpdateSmartFormsStatus(SmartFormsRecovery smartFormsRecovery)
        {
            using (IDbConnection connection = new SQLiteConnection(RetrieveConnectionString("Recovery")))
            {
                var p = new DynamicParameters();
                p.Add("RunID", smartFormsRecovery.RunID);
                p.Add("Status", smartFormsRecovery.Status);
                p.Add("ListID", smartFormsRecovery.ListID);
                p.Add("SiteURL", smartFormsRecovery.SiteURL);
                connection.Execute("Update SmartFormsRecovery Set Status = @Status Where RunID = @RunID AND ListID = @ListID AND SiteURL = @SiteURL", p);
            }
        }

        /// <summary>
        /// SettingID is part of the match, so receivers on the same list in the same run are
        /// updated independently. Only Status is written.
        /// </summary>
        public static void UpdateUpateRERStatus(RERRecovery rERRecovery)
        {
            using (IDbConnection connection = new SQLiteConnection(RetrieveConnectionString("Recovery")))
            {
                var p = new DynamicParameters();
                p.Add("RunID", rERRecovery.RunID);
                p.Add("Status", rERRecovery.Status);
                p.Add("ListID", rERRecovery.ListID);
                p.Add("SiteURL", rERRecovery.SiteURL);
                p.Add("SettingID", rERRecovery.SettingID);
                connection.Execute("Update RERRecovery Set Status = @Status Where RunID = @RunID AND ListID = @ListID AND SiteURL = @SiteURL AND SettingID = @SettingID", p);
            }
        }

        /// <summary>
        /// Rows are identified by RunID plus ScanTime, so ScanTime must equal the stored value
        /// exactly. A time reformatted differently from the one passed to CreateScanLog will match
        /// nothing.
        /// </summary>
        public static void UpdateScanLogStatus(SourceCode.MigrationTool.Common.ScanModel scanLog)
        {
            using (IDbConnection connection = new SQLiteConnection(RetrieveConnectionString("Recovery")))
            {
                var p = new DynamicParameters();
                p.Add("RunID", scanLog.RunID);
                p.Add("Status", scanLog.Status);
                p.Add("ScanTime", scanLog.ScanTime);
                // Only the Status column is changed. ArtifactsCount is left untouched and has its
                // own update method.
                connection.Execute("Update ScanLog Set Status = @Status Where RunID = @RunID AND ScanTime = @ScanTime", p);
            }
        }

        /// <summary>
        /// Uses the same RunID and ScanTime key as the status update, writing only ArtifactsCount.
        /// </summary>
        public static void UpdateScanArtifactsCount(SourceCode.MigrationTool.Common.ScanModel scanLog)
        {
            using (IDbConnection connection = new SQLiteConnection(RetrieveConnectionString("Recovery")))
            {
                var p = new DynamicParameters();
                p.Add("RunID", scanLog.RunID);
                p.Add("ArtifactsCount", scanLog.ArtifactsCount);
                p.Add("ScanTime", scanLog.ScanTime);
                connection.Execute("Update ScanLog Set ArtifactsCount = @ArtifactsCount Where RunID = @RunID AND ScanTime = @ScanTime", p);
            }
        }
        /// <summary>
        /// Sets the status of every ScanLog row for the run, regardless of ScanTime. A null runId
        /// matches no rows, because comparing with NULL is never true in SQL.
        /// </summary>
        public static void UpdateScanLogStatusBulk(string runId, string Status)
        {
            using (IDbConnection connection = new SQLiteConnection(RetrieveConnectionString("Recovery")))
            {
                var p = new DynamicParameters();
                p.Add("RunID", runId);
                p.Add("Status", Status);
                connection.Execute("Update ScanLog Set Status = @Status Where RunID = @RunID", p);
            }
        }
    }
}
