/*
 * Drives Execute, the migration core, the way the tool's pages do. Tool supplies the server,
 * services and messenger, and captures the page messages and log text. Each test first seeds scan
 * results or run-log entries through SqliteDataBaseAccess, then constructs Execute. It calls
 * Migrate, Scan or Recover or reads MigratePossible, and asserts on the messages, the log and the
 * stored run logs. The SmartObject calls fail here with an authentication exception, so the
 * migration and scan tests check how that failure is reported.
 */
using System;
using System.Linq;
using MigrationTool.Common;
using SourceCode.MigrationTool.Common;
using SourceCode.MigrationTool.Core;
using Xunit;

namespace SourceCode.MigrationTool.Tests
{
    /// <summary>
    /// The migration core as the tool's pages call it: the work list comes from the last scan kept
    /// in the recovery database, every change goes to the K2 server through SmartObjects, and the
    /// outcome reaches the pages as messenger messages.
    /// </summary>
    public class MigrationTests
    {
        /// <summary>
        /// Site appears in the seeded scan and run logs; AppCatalog is the URL handed to Migrate
        /// and, in the run logs, a site already marked done.
        /// </summary>
        private const string Site = "https://contoso.sharepoint.com/sites/hr";
        private const string AppCatalog = "https://contoso.sharepoint.com/sites/appcatalog";

        [Fact]
        public void MigrationReadsTheLastScanAndRunsUpToTheSmartObjectServer()
        {
            using (var tool = new Tool())
            {
                // A scan as Scan stores it: one site with one list whose workflow uses remote events.
                SqliteDataBaseAccess.CreateScanLog(new ScanModel { RunID = "scan-1", AppCatalogURL = Site, ArtifactsCount = "1", ScanTime = "2024-03-05 14:07:09.123", Status = "Completed" });
                // SettingID links this result to the workflow event settings written next, which
                // carry the same "7".
                SqliteDataBaseAccess.CreateScanResultsProcessSettings(new ScanResultModel { RunID = "scan-1", SiteURL = Site, SettingID = "7", ListID = "8a1b0c2d-0000-4000-8000-000000000001", ListDisplayName = "Leave", StartFormURL = "/Runtime/Form/Leave" });
                SqliteDataBaseAccess.CreateScanResultsWorkflowEventSettings("scan-1", "7");

                using (var core = new Execute(Tool.Server, tool.Services, tool.Messenger))
                {
                    // The run reports a start and then the app catalog site, and stops at the SPFX
                    // app check, whose SmartObject call fails with an authentication exception.
                    core.Migrate(AppCatalog, "StartMigration");
                }

                // The app catalog is checked on the server before any site is touched.
                Assert.IsType<StartRetryMessage>(tool.Messages[0]);
                Assert.Equal(AppCatalog, Assert.IsType<SiteMigrationStartedMessage>(tool.Messages[1]).SiteUrl);
                Assert.IsType<MigrationFailedMessage>(tool.Messages.Last());
                Assert.Contains(tool.Log, line => line.EndsWith("Checking if SPFX app is present and deployed"));
                Assert.Contains(tool.Log, line => line.EndsWith("An error occurred, please see the log file"));
                Assert.Contains("Error Exception: Authentication Exception occurred with Smartobject name: SharePoint_Integration_Workflow_Helper_Methods and SmartObject method: GetSPFXAppDetails with Inner Exception:", tool.LogWritten());
                // The failed run leaves no run log behind.
                Assert.Null(SqliteDataBaseAccess.GetLastRunLogs());
            }
        }

        [Fact]
        public void ScanFailureReachesThePageWithTheServerError()
        {
            using (var tool = new Tool())
            using (var core = new Execute(Tool.Server, tool.Services, tool.Messenger))
            {
                core.Scan();

                string error = Assert.IsType<ScanConnectionErrorMessage>(tool.Messages.Single()).Message;
                Assert.StartsWith("Authentication Exception occurred with Smartobject name: SharePoint_Integration_Workflow_Helper_Methods and SmartObject method: GetLegacySharePointWorkflowEventSettingsIDs with Inner Exception: ", error);
                // Scan sets a 32-character run ID even though its server call fails.
                Assert.Equal(32, core.scanRunID.Length);
            }
        }

        [Fact]
        public void OnlyTheLatestRunsIncompleteSitesBlockMigration()
        {
            using (var tool = new Tool())
            {
                // Worked example: run-1 is older and incomplete for another site, while run-2 is
                // incomplete for Site and done for AppCatalog. Only run-2's incomplete Site blocks
                // migration and produces an error message; run-1's site is ignored.
                SqliteDataBaseAccess.CreateRunLogEntry(new MigrationRunModel { RunID = "run-1", SiteURL = "https://contoso.sharepoint.com/sites/old", DateTime = "2024-03-04 10:00:00.000", Status = Execute.SiteMigrationIncomplete });
                SqliteDataBaseAccess.CreateRunLogEntry(new MigrationRunModel { RunID = "run-2", SiteURL = Site, DateTime = "2024-03-05 10:00:00.000", Status = Execute.SiteMigrationIncomplete });
                SqliteDataBaseAccess.CreateRunLogEntry(new MigrationRunModel { RunID = "run-2", SiteURL = AppCatalog, DateTime = "2024-03-05 10:00:00.000", Status = Execute.SiteMigrationDone });

                using (var core = new Execute(Tool.Server, tool.Services, tool.Messenger))
                {
                    Assert.False(core.MigratePossible);
                }

                Assert.Equal(Site, Assert.IsType<SiteMigrationErrorMessage>(tool.Messages.Single()).SiteUrl);
            }
        }

        [Fact]
        public void CoreFromTheSettingsAloneBlocksMigrationAndReportsAFailedScanWithoutAMessenger()
        {
            using (var tool = new Tool())
            {
                SqliteDataBaseAccess.CreateRunLogEntry(new MigrationRunModel { RunID = "run-1", SiteURL = Site, DateTime = "2024-03-05 10:00:00.000", Status = Execute.SiteMigrationIncomplete });

                // Built without server, services or messenger, the core still reads the run log
                // and blocks migration; GetScanResult gives an empty string and the scan failure
                // goes only to the log.
                using (var core = new Execute())
                {
                    Assert.False(core.MigratePossible);
                    Assert.Equal(string.Empty, core.GetScanResult());
                }

                Assert.Contains("Error Authentication Exception occurred with Smartobject name: SharePoint_Integration_Workflow_Helper_Methods and SmartObject method: GetLegacySharePointWorkflowEventSettingsIDs", tool.LogWritten());
            }
        }

        [Fact]
        public void RevertOfASiteSkipsWebhooksNeverSubscribedAndMarksTheSiteReverted()
        {
            using (var tool = new Tool())
            {
                SqliteDataBaseAccess.CreateRunLogEntry(new MigrationRunModel { RunID = "run-1", SiteURL = Site, DateTime = "2024-03-05 10:00:00.000", Status = Execute.SiteMigrationStarted });
                SqliteDataBaseAccess.CreateRunLogEntry(new MigrationRunModel { RunID = "run-1", SiteURL = AppCatalog, DateTime = "2024-03-05 10:00:00.000", Status = Execute.SiteMigrationDone });
                // A recovery entry whose subscription was never created; the revert passes over it
                // and still completes for the site.
                SqliteDataBaseAccess.CreateWebhookRecoveryEntry(new WebhookRecovery { RunID = "run-1", SiteURL = Site, ListID = "l1", SubID = "notCreatedYet", Status = "0" });

                using (var core = new Execute(Tool.Server, tool.Services, tool.Messenger))
                {
                    // Only the named site in run-1 changes status; the app catalog entry from the
                    // same run stays done.
                    core.Recover("run-1", Site);
                }

                Assert.Equal(Site, Assert.IsType<SiteMigrationRecoverMessage>(tool.Messages.Single()).SiteUrl);
                var runs = SqliteDataBaseAccess.GetRunLogs();
                Assert.Equal(Execute.SiteMigrationReverted, runs.Single(r => r.SiteURL == Site).Status);
                Assert.Equal(Execute.SiteMigrationDone, runs.Single(r => r.SiteURL == AppCatalog).Status);
            }
        }

        /// <summary>
        /// Worked example for the first case: the host is lowercased, and port 443 and the trailing
        /// slash are dropped. Dots become single underscores, each slash in the path becomes three
        /// underscores, and the object type is appended as _Management_Event.
        /// </summary>
        [Fact]
        public void ManagementSmartObjectNamesFollowTheSiteUrl()
        {
            // Case, the default https port and a trailing slash make no difference; another port does.
            Assert.Equal("contoso_sharepoint_com___sites___hr_Management_Event", Execute.GenerateManagmentSmartObjectSystemName("https://Contoso.SharePoint.com:443/sites/HR/", Execute.ManagmentSmartObjectType.Event));
            // A non-default port stays in the name as _8443, and Execute and
            // ServiceInstanceArtifactNaming give names of the same form.
            Assert.Equal("srv_8443___sites___hr_Management_Event", ServiceInstanceArtifactNaming.GenerateManagmentSmartObjectSystemName("https://srv:8443/sites/hr", Execute.ManagmentSmartObjectType.Event));
            Assert.Equal("srv_Management_List", Execute.GenerateManagmentSmartObjectSystemName("http://srv/", Execute.ManagmentSmartObjectType.List));

            // A list title with an underscore is named after its entity type instead of its URL.
            Assert.Equal("Lists_Leave", ServiceInstanceArtifactNaming.GenerateServiceObjectSystemName("https://srv/sites/hr", "Leave", "/sites/hr/Lists/Leave", "LeaveListItem"));
            // "Leave" has no underscore, so its name comes from the list URL, Lists_Leave;
            // "Leave_2" has one, so the entity type LeaveListItem is used.
            Assert.Equal("LeaveListItem", ServiceInstanceArtifactNaming.GenerateServiceObjectSystemName("https://srv/sites/hr", "Leave_2", "/sites/hr/Lists/Leave", "LeaveListItem"));
        }
    }
}
