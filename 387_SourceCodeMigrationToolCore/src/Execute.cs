/*
 * Migrates list workflow integration settings away from remote event receivers and legacy form
 * URLs, towards webhooks and SPFx form settings. It does this through one SmartObject connection
 * and records every change in SQLite so the change can be undone. Scan queries the server, groups
 * settings by site collection into settingListsDic, saves them under scanRunID and estimates the
 * work. Migrate reloads that saved scan through LatestScanResult, can revert earlier runs first,
 * then processes each site collection in parallel under a fresh runID, writing a backup row before
 * each change and a status update after it. Recover walks those rows in a fixed order to undo
 * them, all server calls pass through three wrappers that retry throttled requests, and progress
 * reaches the UI through IMessenger messages and per-site log files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using SourceCode.SmartObjects.Client;
using SourceCode.Hosting.Exceptions;
using SourceCode.Workflow.Design.EnvironmentSettings;
using System.Windows.Forms;
using System.Security.Principal;
using System.IO;
using ColumnSettings = SourceCode.Workflow.Design.EnvironmentSettings.ColumnSettings;
using ListView = System.Windows.Forms.ListView;
using System.Text.RegularExpressions;
using SourceCode.EnvironmentSettings.Client;
using System.Net;
using System.Threading.Tasks;
using System.Threading;
using System.Configuration;
using MigrationTool.Common;
using System.Resources;
using SourceCode.MigrationTool.Common;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Security.Cryptography;
using Dapper;

namespace SourceCode.MigrationTool.Core
{
    /// <summary>
    /// Holds a single SmartObject connection that the constructor opens and Dispose closes, so one
    /// instance serves a whole scan, migration or recovery. Scan, Migrate and Recover all read and
    /// write the fields below, so the order in which a caller invokes them decides which scan, run
    /// and ID lists each one sees.
    /// </summary>
    public class Execute : IDisposable
    {
        #region Variables
        //local variables
        private int siteCollectionCount;
        /// <summary>
        /// Seconds of estimated work per legacy form setting; PopulateUI multiplies the form count
        /// by it for the forms ETA. A missing timevarSF setting converts to 0, which makes that ETA
        /// 00:00:00.
        /// </summary>
        private int timevarSF;
        /// <summary>
        /// Seconds of estimated work per setting with legacy workflow events, used like timevarSF
        /// for the receiver ETA. For example 4 such settings at 30 give 120 seconds, shown as
        /// 00:02:00.
        /// </summary>
        private int timevarRERs;
        /// <summary>
        /// Upper bound on throttling retries in the three Execute wrappers. Only the parameterless
        /// constructor reads RetryCount (default 3); with the injected constructor it starts at 0
        /// and the first wrapper call raises it to 1.
        /// </summary>
        private int retryCountValue;
        /// <summary>
        /// Set only by the injected constructor. Besides receiving log lines, its presence decides
        /// whether PopulateUI fills sbCount and sbETA or returns before that.
        /// </summary>
        private ILoggingService _loggingService;
        /// <summary>
        /// Set only by the injected constructor, so with the parameterless one it stays null;
        /// CheckIfFailure and the scan path send through it with the null-conditional operator.
        /// </summary>
        private IMessenger _messenger;
        /// <summary>
        /// Set to true when Migrate runs with "RetryAll", so ExecuteRecoverAll holds back
        /// RevertMessage while Migrate goes on to migrate. Nothing in the class sets it back to
        /// false.
        /// </summary>
        private bool _retryAll;
        /// <summary>
        /// Set by Recover on any failure; Migrate clears it before its reverts. ExecuteRecoverAll
        /// stops at the first run that sets it.
        /// </summary>
        private bool _revertFailed;
        private List<ProcessSharePointSetting> list = new List<ProcessSharePointSetting>();
        /// <summary>
        /// Maps a site collection URL to the settings of the lists under it.
        /// GetProcessSharePointSettingsCollection fills it from the server during a scan, and
        /// LatestScanResult fills it from the last saved scan before a migration; each key becomes
        /// one Parallel.ForEach iteration in Migrate.
        /// </summary>
        private Dictionary<string, List<ProcessSharePointSetting>> settingListsDic = new Dictionary<string, List<ProcessSharePointSetting>>();
        /// <summary>
        /// Setting IDs that have legacy workflow events. A setting whose ID is here is counted as a
        /// receiver artifact by PopulateUI and gets the webhook and receiver steps in Migrate;
        /// every other setting only gets the form check.
        /// </summary>
        private List<string> legacySharePointWorkflowEventSettingsIDs = new List<string>();
        /// <summary>
        /// Setting IDs returned by GetWorkflowsWithDiscardEvents during a scan. A non-empty list
        /// triggers the scan warning and the WorkflowswithDiscardCheckoutLog.txt file;
        /// LatestScanResult does not reload it.
        /// </summary>
        private List<string> legacySharepointWorkflowDiscardEventSettignsIDs = new List<string>();
        /// <summary>
        /// Identifies one migration: every run log row and backup row written during Migrate
        /// carries it. Migrate replaces it with a new GUID on each call, only after any reverts of
        /// earlier runs have finished.
        /// </summary>
        public string runID = string.Empty;
        /// <summary>
        /// Identifies one scan; the saved settings, event IDs and per-setting scan log rows are
        /// stored under it, and LatestScanResult later reaches them through the last scan log.
        /// </summary>
        public string scanRunID = string.Empty;
        /// <summary>
        /// Cleared by CheckIfFailure when the latest run still has Incomplete sites, and set to
        /// true when there is no run at all. A latest run without Incomplete sites leaves the
        /// current value unchanged.
        /// </summary>
        public bool MigratePossible = true;
        /// <summary>
        /// The one client connection used by every SmartObject call; each constructor opens it and
        /// Dispose closes it.
        /// </summary>
        private SmartObjectClientServer _soServer = new SmartObjectClientServer();
        /// <summary>
        /// The K2 server connection string: the serverConnection setting, or the one the injected
        /// constructor is given.
        /// </summary>
        private string _serverConnection = ConfigurationManager.AppSettings["serverConnection"];
        /// <summary>
        /// Static, so file appends from all instances and from Migrate's parallel iterations queue
        /// on one lock, not just those of a single instance.
        /// </summary>
        private static object logLock = new object();
        /// <summary>
        /// Scan summary text returned by GetScanResult. PopulateUI appends to it and to sbETA only
        /// when no logging service is set; nothing in the class clears them, so a second scan on
        /// the same instance appends a second block.
        /// </summary>
        private StringBuilder sbCount = new StringBuilder();
        private StringBuilder sbETA = new StringBuilder();

        //SiteMigration Constants
        public const string SiteMigrationStarted = "Started";
        /// <summary>
        /// Run log statuses for a site: Started is written before a site is touched and Done after
        /// it completes. Incomplete is written when its iteration throws, and the two revert values
        /// are written by Recover. CheckIfFailure and Migrate's resume path query by these exact
        /// strings.
        /// </summary>
        public const string SiteMigrationDone = "Done";
        public const string SiteMigrationReverted = "Site reverted";
        public const string SiteMigrationIncomplete = "Incomplete";
        public const string SiteMigrationRevertedfailed = "Revert failed";
        /// <summary>
        /// Value written into the app catalog, app site and per-site app connection settings during
        /// migration. Migrate also compares the catalog's current value with it to tell that the
        /// catalog was already updated by an earlier run.
        /// </summary>
        private const string SpfxFeatureGuid = "1d666175-9fc2-4080-8e14-7fefa555428d";

        //Testing Variables
        public bool isExceptionHandlerEnabled;
        /// <summary>
        /// Selects which FailureTesting area is injected when ExceptionHandlerEnabled is true; 0,
        /// the default when ExceptionHandlerAreaKeys is missing, matches no area.
        /// </summary>
        public int exceptionArea;
        /// <summary>
        /// Counts rows seen by the area 4 and area 5 injections so the fake site lands on a chosen
        /// row, for example the row seen at counter 2 when a list has two to four rows. Parallel
        /// iterations share this counter.
        /// </summary>
        public int exceptionSettingListCounter;
        public string exceptionSiteURL = string.Empty;
        public string exceptionListID = string.Empty;
        public bool IOexception;
        /// <summary>
        /// Set by Recover when fault injection is on; while true, Migrate skips the area 1, 5, 6
        /// and 7 injections so a migration after a revert on the same instance can run through.
        /// </summary>
        public bool recoverEnabled;
        public bool retryTest;
        public bool retryAllTest;
        /// <summary>
        /// Site URLs, split on commas from SiteList, for which the revert-single injection throws.
        /// Entries are compared with site keys exactly as written, so "a, b" yields " b" with a
        /// leading space.
        /// </summary>
        public string[] sitesArr;
        #endregion Variables

        #region Constructor
        /// <summary>
        /// Reads timing, retry and fault-injection settings from app config, opens the SmartObject
        /// connection with the serverConnection setting, then checks the last run. CheckIfFailure
        /// runs last so that MigratePossible reflects the previous run as soon as the instance
        /// exists.
        /// </summary>
        public Execute()
        {
            timevarSF = Convert.ToInt32(ConfigurationManager.AppSettings["timevarSF"]);
            timevarRERs = Convert.ToInt32(ConfigurationManager.AppSettings["timevarRERs"]);
            // Example: RetryCount "5" gives 5, and a missing or empty setting gives 3. Non-numeric
            // text throws FormatException out of the constructor.
            retryCountValue = !string.IsNullOrEmpty(ConfigurationManager.AppSettings["RetryCount"]) ? Convert.ToInt32(ConfigurationManager.AppSettings["RetryCount"]) : 3;

            // Convert.ToBoolean accepts only "true" or "false" in any case and throws
            // FormatException on other text such as "yes"; a null value would simply give false.
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["ExceptionHandlerEnabled"]) && Convert.ToBoolean(ConfigurationManager.AppSettings["ExceptionHandlerEnabled"]))
            {
                isExceptionHandlerEnabled = true;

                if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["ExceptionHandlerAreaKeys"]))
                {
                    exceptionArea = Convert.ToInt32(ConfigurationManager.AppSettings["ExceptionHandlerAreaKeys"]);
                }
            }

            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["RevertSingleTest"]) && Convert.ToBoolean(ConfigurationManager.AppSettings["RevertSingleTest"]))
            {
                retryTest = true;
                if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["SiteList"]))
                {
                    sitesArr = (ConfigurationManager.AppSettings["SiteList"].ToString()).Split(",".ToCharArray());
                }
            }

            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["RetryAllTest"]) && Convert.ToBoolean(ConfigurationManager.AppSettings["RetryAllTest"]))
            {
                retryAllTest = true;
            }

            // CreateConnection has to come before Open, which uses the created Connection. A
            // failure to open throws out of the constructor, so no instance is returned.
            _soServer.CreateConnection();
            _soServer.Connection.Open(ConfigurationManager.AppSettings["serverConnection"]);
            CheckIfFailure();
        }

        /// <summary>
        /// Same setup as the parameterless constructor, except that logging and messaging come from
        /// the caller and the given connection string is used. It does not read RetryCount, so
        /// retryCountValue stays 0 until a wrapper raises it to 1.
        /// </summary>
        public Execute(string connectionString, Ioc serviceProvider, IMessenger messenger)
        {
            _loggingService = serviceProvider.GetService<ILoggingService>();
            _messenger = messenger;
            // Kept so the connection below and GetK2WebServiceUrlEnvironmentField both use the
            // caller's connection string.
            _serverConnection = connectionString;
            timevarSF = Convert.ToInt32(ConfigurationManager.AppSettings["timevarSF"]);
            timevarRERs = Convert.ToInt32(ConfigurationManager.AppSettings["timevarRERs"]);

            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["ExceptionHandlerEnabled"]) && Convert.ToBoolean(ConfigurationManager.AppSettings["ExceptionHandlerEnabled"]))
            {
                isExceptionHandlerEnabled = true;

                if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["ExceptionHandlerAreaKeys"]))
                {
                    exceptionArea = Convert.ToInt32(ConfigurationManager.AppSettings["ExceptionHandlerAreaKeys"]);
                }
            }

            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["RevertSingleTest"]) && Convert.ToBoolean(ConfigurationManager.AppSettings["RevertSingleTest"]))
            {
                retryTest = true;
                if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["SiteList"]))
                {
                    sitesArr = (ConfigurationManager.AppSettings["SiteList"].ToString()).Split(",".ToCharArray());
                }
            }

            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["RetryAllTest"]) && Convert.ToBoolean(ConfigurationManager.AppSettings["RetryAllTest"]))
            {
                retryAllTest = true;
            }

            _soServer.CreateConnection();
            _soServer.Connection.Open(_serverConnection);
            CheckIfFailure();
        }
        #endregion Constructor

        #region Verification
        //check if server version is supported - full deployment of SPD workflows
        public bool CheckServerVersionSuported()
        {
            // Runs GetBuildAndUpdateHistory with no inputs, builds K2Version values from the
            // returned ProductVersion and the fixed minimum, and returns whether the server is at
            // least that version. Only a SmartObjectException that reaches this method becomes
            // false; any other exception propagates to the caller.
            try
            {
                Dictionary<string, string> propertyValues = new Dictionary<string, string>();

                _loggingService.Log("Executeing SmartObject: SharePoint_Integration_Workflow_Helper_Methods \nMethod: Get Build And Update History");
                _loggingService.Log("Version Required: 5.1021.1000.0");

                SmartObject getBuildandUpdateHistory = ExecuteSMOwithReturn("SharePoint_Integration_Workflow_Helper_Methods", "GetBuildAndUpdateHistory", propertyValues);

                SourceCode.Install.K2Version currentSoftwareVersion = new SourceCode.Install.K2Version(getBuildandUpdateHistory.Properties["ProductVersion"].Value);
                SourceCode.Install.K2Version minimum = new SourceCode.Install.K2Version("5.1021.1000.0");

                _loggingService.Log("Your Version: " + getBuildandUpdateHistory.Properties["ProductVersion"].Value);

                if (currentSoftwareVersion >= minimum)
                {
                    _loggingService.Log("Version Compatible");
                    return true;
                }
                else
                {
                    _loggingService.Log("Version not Compatible");
                    return false;
                }
            }
            catch (SmartObjectException seo)
            {
                _loggingService.Log(seo.Message);
                return false;
            }
        }

        /// <summary>
        /// Looks at the most recent run in SQLite. If any site there is still Incomplete, it blocks
        /// migration and sends one SiteMigrationErrorMessage per such site so the UI can list them.
        /// With no run recorded at all it allows migration.
        /// </summary>
        private void CheckIfFailure()
        {

            var latestResults = SqliteDataBaseAccess.GetLastRunLogs();
            if (latestResults != null)
            {
                var results = SqliteDataBaseAccess.GetRunLogsFiltered(SiteMigrationIncomplete, latestResults.RunID);

                if (results.Count > 0)
                {
                    MigratePossible = false;
                    foreach(var item in results)
                    {
                        _messenger?.Send(new SiteMigrationErrorMessage(item.SiteURL));
                    }
                    
                }
            }
            else
            {
                MigratePossible = true;
            }
        }

        /// <summary>
        /// Rebuilds settingListsDic and the legacy event ID list from the rows saved by the last
        /// scan instead of querying the server, so Migrate works on exactly what was scanned. Rows
        /// are grouped by site URL; for example rows for A, A and B give {A: [r1, r2], B: [r3]}.
        /// </summary>
        public void LatestScanResult()
        {
            // The run ID of the latest scan log selects which saved rows are loaded; rows from
            // earlier scans stay in the database but are ignored.
            var scanResults = SqliteDataBaseAccess.GetLastScanLog();
            settingListsDic.Clear();
            var results = SqliteDataBaseAccess.GetLastScanResultsProcessSettings(scanResults.RunID);
            legacySharePointWorkflowEventSettingsIDs = SqliteDataBaseAccess.GetLastScanResultsWorkflowSettings(scanResults.RunID);

            foreach (var item in results)
            {
                ProcessSharePointSetting processSetting = new ProcessSharePointSetting();
                string siteURL = item.SiteURL;
                processSetting.SiteURL = siteURL;
                processSetting.ListID = item.ListID;
                processSetting.ListDisplayName = item.ListDisplayName;
                processSetting.ID = item.SettingID;
                processSetting.StartFormURL = item.StartFormURL;
                processSetting.EditFormURL = item.EditFormURL;
                processSetting.DisplayFormURL = item.DisplayFormURL;
                processSetting.CategoryID = item.CategoryID;
                processSetting.DocumentLibrary = item.DocumentLibrary;
                settingListsDic.TryGetValue(siteURL, out List<ProcessSharePointSetting> list);
                // An existing list for the site gets the row appended in place, and the assignment
                // below stores the same reference back. Otherwise a new one-item list starts the
                // group.
                if (list?.Count > 0)
                {
                    list.Add(processSetting);
                    settingListsDic[siteURL] = list;
                }
                else
                {
                    list = new List<ProcessSharePointSetting>();
                    list.Add(processSetting);
                    settingListsDic.Add(siteURL, list);
                }
            }
        }
        #endregion

        #region Private Methods Pre Migration, Migrate, Scan and Recover Methods
        /// <summary>
        /// Runs the scan in a fixed order. The new scanRunID comes first because every saved row
        /// uses it. Legacy event IDs, process settings and discard events are then fetched before
        /// PopulateUI, which tests each setting against those lists. Any exception is caught here,
        /// reported through ScanConnectionErrorMessage and the log, and marks this scan's log rows
        /// as Error; nothing is rethrown.
        /// </summary>
        public void Scan()
        {
            try
            {
                // The "N" format gives the GUID as 32 hex digits without hyphens.
                scanRunID = Guid.NewGuid().ToString("N");

                CreateLogsMessage("Starting scan for legacy artifacts");

                //Get SharePoint settings
                CreateLogsMessage("Get SharePoint workflow event settings");

                if (isExceptionHandlerEnabled && exceptionArea.Equals(1))
                {
                    FailureTesting(1);
                }

                GetLegacySharePointWorkflowEventSettingsIDs();

                CreateLogsMessage("Get SharePoint settings");

                GetProcessSharePointSettingsCollection();

                CreateLogsMessage("Check if there are any Discard Checkout Events");

                GetWorkflowsWithDiscardEvents();

                CreateLogsMessage(string.Empty);

                CreateLogsMessage("Gathering up all the information and determining the time it would take to migrate.");

                CreateLogsMessage("This will take a few minutes.");

                // Counts artifacts, writes a scan log row per setting and logs the ETA lines. It
                // throws on the first failing setting, and that exception lands in the catch
                // below.
                PopulateUI();

                if(legacySharepointWorkflowDiscardEventSettignsIDs.Count > 0)
                {
                    CreateLogsMessage(string.Empty);
                    CreateLogsMessage("WARNING:", 2);
                    CreateLogsMessage("There were legacy workflows found that have a Discard Checkout start event", 2);
                    CreateLogsMessage("Please note these events will not be migrated as the event is unsupported in SPFx", 2);
                    CreateLogsMessage("These workflows will not start with this event and will need to be changed manually", 2);
                    CreateLogsMessage("A list of all the workflow names that have this event can be found in the Logs folder", 2);
                }

                // Sent only when every step above returned without throwing.
                _messenger?.Send(new ScanSuccessfulMessage());


                CreateLogsMessage("***All artifacts scanned successfully.***");


            }
            catch (Exception ex)
            {
                // When there is an inner exception its message is appended, since the wrapped
                // SmartObject errors carry their detail there.
                if (ex.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.Message))
                {
                    var exception = ex.Message + " with Inner Exception: " + ex.InnerException.Message;
                    _messenger?.Send(new ScanConnectionErrorMessage(exception));
                    CreateLogsMessage(exception, 1);
                    SqliteDataBaseAccess.UpdateScanLogStatusBulk(scanRunID, "Error");
                    return;
                }

                _messenger?.Send(new ScanConnectionErrorMessage(ex.Message));
                CreateLogsMessage(ex.Message, 1);
                SqliteDataBaseAccess.UpdateScanLogStatusBulk(scanRunID, "Error");
            }
        }

        /// <summary>
        /// Migrates every site collection of the last saved scan. "RetryAll" first reverts every
        /// recorded run, "ResumeMigration" and "Retry" revert only the last run's Started or
        /// Incomplete sites and skip its Done sites, and any other value migrates directly. It then
        /// checks the app deployment, updates the catalog settings, processes sites in parallel and
        /// sets the feature flags. Failures are logged and reported by message, not rethrown to the
        /// caller.
        /// </summary>
        public void Migrate(string appCatSiteUrl, string operation)
        {
            // Sent at the very start, before any revert or check, for every operation.
            _messenger.Send(new StartRetryMessage());

            try
            {
                bool migrationFailed = false;
                var completedSiteUrlList = new List<string>();

                // Cleared here so a failure left from an earlier call on this instance does not
                // stop this one; Recover sets it again if a revert below fails.
                _revertFailed = false;

                if (operation == "RetryAll")
                {
                    _retryAll = true;
                    ExecuteRecoverAll();                  
                }

                // Loaded after any reverts, so the migration starts from the saved scan rows
                // rather than from the server's current state.
                LatestScanResult();

                // With no URL given, the last AppCatSiteUrl general setting containing
                // "sharepoint.com" is used. If none matches, the URL stays empty and the branch at
                // the end reports an empty URL.
                if (string.IsNullOrEmpty(appCatSiteUrl))
                {
                    appCatSiteUrl = GetSharePointOnlineAppcatalogUrl();
                }

                // A fresh run ID is created only after the reverts above, so those reverts write
                // to their own runs' rows and everything from here on belongs to this run.
                runID = Guid.NewGuid().ToString("N");

                // Example: the last run has A Done, B Started and C Incomplete. A goes into
                // completedSiteUrlList and is skipped below, while B and C are reverted site by
                // site under the old run ID and then migrated again under the new one.
                if (operation == "ResumeMigration" || operation == "Retry")
                {
                    var lastRunLogs = SqliteDataBaseAccess.GetLastRunLogs();
                    if (lastRunLogs != null)
                    {
                        completedSiteUrlList = SqliteDataBaseAccess.GetRunLogsFiltered(SiteMigrationDone, lastRunLogs.RunID).Select(x => x.SiteURL).ToList();
                        var resumeRunLogs = SqliteDataBaseAccess.GetRunLogsFiltered(SiteMigrationStarted, lastRunLogs.RunID);
                        var retryRunLogs = SqliteDataBaseAccess.GetRunLogsFiltered(SiteMigrationIncomplete, lastRunLogs.RunID);
                        if(retryRunLogs.Count > 0)
                        {
                            resumeRunLogs.AddRange(retryRunLogs);
                        }
                        foreach (var item in resumeRunLogs)
                        {
                            Recover(item.RunID, item.SiteURL);
                        }
                    }
                }

                // A failed revert can leave settings partly restored, so migrating over them is
                // refused. The throw reaches the outer catch, which logs it and refreshes
                // MigratePossible.
                if (_revertFailed)
                {
                    throw new Exception("A revert did not complete, so the migration was stopped.");
                }

                if (isExceptionHandlerEnabled && !recoverEnabled && exceptionArea.Equals(1))
                {
                    FailureTesting(1);
                }

                var appWebUrlValue = string.Empty;

                CreateLogsMessage("Starting migration process");
                CreateLogsMessage("Checking if SPFX app is present and deployed");
                
                // The catalog URL is the site whose app deployment is checked and whose general
                // settings change before any site collection is touched.
                if (!string.IsNullOrEmpty(appCatSiteUrl))
                {
                    _messenger.Send(new SiteMigrationStartedMessage(appCatSiteUrl));

                    //check if the sharepoint online app has been pushed
                    /*pre migration app checks, check if the app has been added to the admin site, if the feature is active*/
                    if (IsSPFXAppDeployedToAllSites(appCatSiteUrl))
                    {
                        CreateLogsMessage("Checking valid AppCatSiteUrl can be found");
                        CreateLogsMessage("Retrieving legacy app web");

                        /*migrate logic for old app values, pull old values*/
                        appWebUrlValue = GetAppCatSiteURLValue(appCatSiteUrl);

                        // appWebUrlValue is the SiteURL the server returns for the catalog. It is
                        // kept because each site's old app connection value is later backed up as
                        // this same value before being overwritten.
                        CreateLogsMessage("Check if valid app web url can be found");

                        if (!string.IsNullOrEmpty(appWebUrlValue))
                        {


                            // A value equal to SpfxFeatureGuid means an earlier run already
                            // rewrote the catalog settings, so they are neither backed up nor
                            // rewritten again.
                            if (appWebUrlValue.Equals(SpfxFeatureGuid))
                            {
                                CreateLogsMessage("AppCatSiteUrl matched upgraded value. Skipping Update General settings for app catalog.");
                            }
                            else
                            {
                                var generalSettings = GetSharePointGeneralSettingsWithParameters(appCatSiteUrl, "AppCatSiteUrl");

                                
                                // Exactly one SiteURL must hold this catalog URL for the update to
                                // target a single entry; zero rows also reach the else branch and
                                // stop the migration.
                                if (generalSettings.Count().Equals(1))
                                {
                                    UpdateGeneralSettingsForAppcatalog(appCatSiteUrl, appWebUrlValue);
                                }
                                else
                                {
                                    CreateLogsMessage("You have more than one SiteURL for the current AppCatSiteURL, Please try again.", 2);
                                    MessageBox.Show("You have more than one SiteURL for the current AppCatSiteURL, Please try again.");
                                    // Returns before any site is processed and without a failure
                                    // message; the new run ID is set but no run log or backup rows
                                    // exist for it yet.
                                    return;
                                }
                            }

                            // Reported as completed once the catalog holds the new value, whether
                            // it was just updated or already matched.
                            _messenger.Send(new SiteMigrationCompletedMessage(appCatSiteUrl));
                        }
                        else
                        {
                            // An empty value means the catalog lookup found nothing to back up, so
                            // the migration stops before any change.
                            CreateLogsMessage("You have provided an empty or incorrect Appcatalog site url, Please try again.", 2);
                            MessageBox.Show("You have provided an empty or incorrect Appcatalog site url, Please try again.",
                                        "Migration Tool Warning", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            return;
                        }

                        CreateLogsMessage("Start workflow migration process");

                        CancellationTokenSource cts = new CancellationTokenSource();

                        // MaxDegreeOfParallelism must be -1 for no limit or a positive count. The
                        // setter rejects 0, which is what a missing MaxDegreeOfParallelism setting
                        // converts to.
                        ParallelOptions parallelOptions = new ParallelOptions()
                        {
                            MaxDegreeOfParallelism = Convert.ToInt32(ConfigurationManager.AppSettings["MaxDegreeOfParallelism"]),
                            CancellationToken = cts.Token
                        };

                        try
                        {
                            // One iteration per site collection. The iterations share this
                            // instance, so fields they write, such as exceptionSettingListCounter,
                            // are touched from several threads. Log file writes are serialised by logLock.
                            Parallel.ForEach(settingListsDic.AsEnumerable(), parallelOptions, (settingList, state) =>
                            {
                                // Per-iteration file key. It stays empty until the site is known,
                                // so an exception before that point is logged to the shared
                                // Log.txt.
                                string mainLogsKey = string.Empty;
                                Dictionary<string, string> propertyValues = new Dictionary<string, string>();

                                try
                                {
                                    // Once another iteration has thrown, this asks the loop to
                                    // start no further iterations; the current iteration still
                                    // carries on with its site.
                                    if (state.IsExceptional)
                                    {
                                        state.Stop();
                                    }

                                    // Sites that were Done in the last run are skipped on resume;
                                    // on a plain migration this list is empty.
                                    if (!completedSiteUrlList.Contains(settingList.Key))
                                    {
                                        var currentListSiteCollection = settingList.Key;

                                        // Written before any change, so an interruption leaves the
                                        // site as Started, which the resume path then reverts.
                                        CreateMainLogForRecovery(currentListSiteCollection, SiteMigrationStarted);
                                        _messenger.Send(new SiteMigrationStartedMessage(currentListSiteCollection));

                                        if (currentListSiteCollection.IndexOf("sites") == -1)
                                        {
                                            mainLogsKey = "root";
                                        }
                                        else
                                        {
                                            mainLogsKey = currentListSiteCollection.Substring(currentListSiteCollection.IndexOf("/", currentListSiteCollection.IndexOf("sites")) + 1).Replace('/', '_');
                                        }

                                        foreach (var row in settingList.Value) //Loop through all rows in key
                                        {
                                            // Area 5 swaps the fake site into one row per list:
                                            // the only row of a one-row list, the row at counter 2
                                            // when there are two to four rows, or the row at
                                            // counter 6 when there are more than five.
                                            if (isExceptionHandlerEnabled && !recoverEnabled && exceptionArea.Equals(5))
                                            {
                                                FailureTesting(5);

                                                if (!string.IsNullOrEmpty(exceptionSiteURL))
                                                {
                                                    if (settingList.Value.Count.Equals(1))
                                                    {
                                                        row.SiteURL = exceptionSiteURL;
                                                    }
                                                    else if (settingList.Value.Count > 1 && settingList.Value.Count < 5)
                                                    {
                                                        if (exceptionSettingListCounter.Equals(2))
                                                        {
                                                            row.SiteURL = exceptionSiteURL;
                                                        }
                                                    }
                                                    else if (settingList.Value.Count > 5 && exceptionSettingListCounter.Equals(6))
                                                    {
                                                        row.SiteURL = exceptionSiteURL;
                                                    }                                                  

                                                    exceptionSettingListCounter++;
                                                }
                                            }

                                            CreateLogsMessage("Checking if list setting has legacy workflow", 0, mainLogsKey);

                                            // Only settings with legacy workflow events get the
                                            // webhook and receiver steps; the rest go straight to
                                            // the form check below.
                                            if (legacySharePointWorkflowEventSettingsIDs.Contains(row.ID))
                                            {
                                                CreateLogsMessage("Setting list item : " + row.ListDisplayName + " :: " + row.ListID + " :: " + row.SiteURL, 0, mainLogsKey);

                                                CreateLogsMessage("Get event receivers for current settings list item", 0, mainLogsKey);

                                                // The manager is populated from the row's site URL
                                                // and supplies the subsite-relative URL and the
                                                // instance site URL that address the per-site
                                                // management SmartObject.
                                                SiteUrlManager siteUrlManager = new SiteUrlManager();
                                                siteUrlManager.Core = this;
                                                siteUrlManager.PopulateManager(row.SiteURL);

                                                propertyValues = new Dictionary<string, string>();
                                                propertyValues.Add("ListId", row.ListID);
                                                propertyValues.Add("K2_Int_SubSiteRelativeUrl", siteUrlManager.SubSiteRelativeUrl);

                                                // The EndsWith filter keeps only receivers whose URL
                                                // ends with the event service path, so receivers
                                                // pointing elsewhere neither trigger a webhook nor
                                                // get removed.
                                                SourceCode.SmartObjects.Client.Filters.PropertyExpression propertyExpression = new SourceCode.SmartObjects.Client.Filters.PropertyExpression("RemoteEventReceiverURL", SourceCode.SmartObjects.Client.PropertyType.Text);
                                                SourceCode.SmartObjects.Client.Filters.ValueExpression valueExpression = new SourceCode.SmartObjects.Client.Filters.ValueExpression("SP15EventService/RemoteEventService.svc", SourceCode.SmartObjects.Client.PropertyType.Text);
                                                SourceCode.SmartObjects.Client.Filters.EndsWith endsWithFilter = new SourceCode.SmartObjects.Client.Filters.EndsWith(propertyExpression, valueExpression);

                                                DataTable remoteReceiverURLTable = ExecuteListSMOwithReturn(ServiceInstanceArtifactNaming.GenerateManagmentSmartObjectSystemName(siteUrlManager.InstanceSiteUrl, ManagmentSmartObjectType.Event), "GetEventReceivers", propertyValues, endsWithFilter);

                                                CreateLogsMessage("Check if list has active RERs", 0, mainLogsKey);

                                                // With no matching receiver there is nothing to
                                                // replace, so the setting is left without a webhook.
                                                if (remoteReceiverURLTable.Rows.Count > 0)
                                                {
                                                    // Only the first receiver's URL is kept. It is
                                                    // stored with every receiver type backed up below,
                                                    // so recovery registers them all again at that URL.
                                                    string remoteEventReceiverURL = remoteReceiverURLTable.Rows.Cast<DataRow>()?.FirstOrDefault()["Remote Event Receiver URL"]?.ToString();

                                                    CreateLogsMessage("Register webhook", 0, mainLogsKey);

                                                    #region Register webhook

                                                    // Only subscriptionId is initialised here; the other
                                                    // three are assigned before any read.
                                                    string expirationDateTime, clientState, notificationURL, changeToken, subscriptionId = "scnull";
                                                    SmartObject icsScanResult = null;

                                                    // The requested expiry is five months ahead,
                                                    // formatted with the current culture; on success it
                                                    // is replaced by the expiry the server returns.
                                                    expirationDateTime = DateTime.Now.AddMonths(5).ToString();
                                                    clientState = Guid.NewGuid().ToString();
                                                    notificationURL = GetNotificationURL(row.SiteURL);
                                                    // The backup row is written before subscribing, with
                                                    // SubID "notCreatedYet" and status 0. Recover skips
                                                    // rows with that placeholder, so a failed
                                                    // subscription leaves nothing for it to remove.
                                                    CreateBackUpFlatListForWebhookRemoval(row.SiteURL, row.ListID, "notCreatedYet", notificationURL, expirationDateTime, clientState, false, runID);

                                                    if (isExceptionHandlerEnabled && !recoverEnabled && exceptionArea.Equals(6))
                                                    {
                                                        FailureTesting(6);

                                                        if (!string.IsNullOrEmpty(exceptionSiteURL) && !string.IsNullOrEmpty(exceptionListID))
                                                        {
                                                            row.SiteURL = exceptionSiteURL;
                                                            row.ListID = exceptionListID;
                                                        }
                                                    }

                                                    propertyValues = new Dictionary<string, string>();
                                                    propertyValues.Add("SiteURL", row.SiteURL);
                                                    propertyValues.Add("ListId", row.ListID);
                                                    propertyValues.Add("NotificationURL", notificationURL);
                                                    propertyValues.Add("ExpirationDateTime", expirationDateTime);

                                                    bool isDone = false;
                                                    int retryCount = 0;

                                                    // Makes up to three attempts when the call returns a
                                                    // result other than "Success", with no pause between
                                                    // them. Example: three non-success results log the
                                                    // Error property and throw, which marks the site
                                                    // Incomplete. An exception from the call itself is
                                                    // retried only inside the wrapper, not here.
                                                    while (!isDone)
                                                    {
                                                        retryCount++;

                                                        icsScanResult = ExecuteSMOwithReturn("SharePoint_Integration_Workflow_Helper_Methods", "SUBSCRIBELISTWEBHOOKS", propertyValues);

                                                        if (icsScanResult.Properties["K2_Int_Result"].Value == "Success")
                                                        {
                                                            expirationDateTime = icsScanResult.Properties["ExpirationDateTime"].Value;
                                                            clientState = "scnull"; //K2 htttp webhook could not receivce value from workflow that was empty
                                                            changeToken = "scnull";
                                                            subscriptionId = icsScanResult.Properties["SubscriptionId"].Value.ToString();

                                                            isDone = true;
                                                        }
                                                        else
                                                        {
                                                            //expirationDateTime and subscriptionId are not needed if SUBSCRIBELISTWEBHOOKS fails
                                                            if (retryCount == 3)
                                                            {
                                                                string errorMessage = icsScanResult.Properties["Error"].Value;
                                                                CreateLogsMessage("Subscription failed with following error: " + errorMessage, 1, mainLogsKey);
                                                                isDone = true;
                                                                throw new Exception(errorMessage);
                                                            }
                                                        }
                                                    }

                                                    // Status 1 with the real subscription ID is what
                                                    // lets ReadWebhooks find and remove this
                                                    // subscription during recovery.
                                                    UpdateWebhookStatus(runID, "1", row.ListID, subscriptionId, row.SiteURL);
                                                    #endregion Register webhook

                                                    CreateLogsMessage("Reset ChangeToken", 0, mainLogsKey);

                                                    #region Change Token

                                                    // Example: list GUID g and a moment two days ago
                                                    // converted to UTC ticks t give "1;3;g;t;-1". The
                                                    // variable holds DateTime ticks, the 100-nanosecond
                                                    // units counted from year 1, not seconds.
                                                    string changeTokenRaw = "1;3;{0};{1};-1";

                                                    string guid = row.ListID;
                                                    DateTime myDate = DateTime.Now;
                                                    myDate = myDate.AddDays(-2);
                                                    myDate = myDate.ToUniversalTime();
                                                    var ticksSeconds = myDate.Ticks;
                                                    string ticks = ticksSeconds.ToString();

                                                    changeToken = String.Format(changeTokenRaw, guid, ticks);

                                                    propertyValues = new Dictionary<string, string>();

                                                    propertyValues.Add("SiteURL", row.SiteURL);
                                                    propertyValues.Add("ListId", row.ListID);
                                                    propertyValues.Add("ChangeToken", changeToken);

                                                    SmartObject resetListChangeToken = ExecuteSMOwithReturn("SharePoint_Integration_Workflow_Helper_Methods", "ResetChangeToken", propertyValues);
                                                    // The token the server returns, not the one built
                                                    // above, is what is later saved on the setting.
                                                    changeToken = resetListChangeToken.Properties["ChangeToken"].Value;
                                                    #endregion Change Token


                                                    CreateLogsMessage("Retrieve all remote receiver types for list", 0, mainLogsKey);

                                                    #region Delete RER's
                                                    // Events are looked up by setting ID, and each one
                                                    // is backed up, removed and marked separately. A
                                                    // failure midway leaves earlier events marked 1, the
                                                    // failing one at 0 and later ones without a row.
                                                    List<ProcessSharePointWorkflowEvent> sharePointWorkflowEventList = new List<ProcessSharePointWorkflowEvent>();

                                                    sharePointWorkflowEventList = RetrieveRemoteEventReceiver(row.ID);

                                                    foreach (ProcessSharePointWorkflowEvent processSharePointWorkflowEvent in sharePointWorkflowEventList)
                                                    {
                                                        CreateLogsMessage("Delete all remote event receivers for list", 0, mainLogsKey);

                                                        // Backed up at status 0 before removal, with empty
                                                        // extra data and the first receiver's URL. ReadRERs
                                                        // re-adds a status 0 row only when no matching
                                                        // receiver remains.
                                                        CreateBackUpFlatListForRERs(row.SiteURL, row.ListID, processSharePointWorkflowEvent.Event, remoteEventReceiverURL, "", false, processSharePointWorkflowEvent.SettingID, runID);

                                                        propertyValues = new Dictionary<string, string>();
                                                        propertyValues.Add("ListId", row.ListID);
                                                        propertyValues.Add("RemoteReceiverTypes", processSharePointWorkflowEvent.Event);
                                                        propertyValues.Add("K2_Int_SubSiteRelativeUrl", siteUrlManager.SubSiteRelativeUrl);

                                                        ExecuteSMOwithNoReturn(GenerateManagmentSmartObjectSystemName(siteUrlManager.InstanceSiteUrl, ManagmentSmartObjectType.Event), "RemoveSpecificEvents", propertyValues);

                                                        CreateLogsMessage("Update SharePoint workflow settings event table ", 0, mainLogsKey);

                                                        // Marks the event as handled by webhook; ReAddRERs
                                                        // sets it back to "0" when recovery registers the
                                                        // receiver again.
                                                        UpdateProcessSharePointWorkflowEvent(processSharePointWorkflowEvent.SettingID, "1");
                                                        UpdateUpateRERStatus(runID, "1", row.SiteURL, row.ListID, processSharePointWorkflowEvent.SettingID);
                                                    }

                                                    #endregion Delete RER's


                                                    CreateLogsMessage("Update SharePoint Setting table with new values for webhooks", 0, mainLogsKey);

                                                    #region Update SharePoint Setting table with new values for webhooks
                                                    // Saves the server's expiry, the reset change token,
                                                    // the subscription ID and the "scnull" client state
                                                    // onto the setting. This runs only after every
                                                    // receiver for the row was removed.
                                                    UpdateProcessSharePointSetting(expirationDateTime, changeToken, subscriptionId, row.ListID, clientState);
                                                    #endregion Update SharePoint Setting table with new values for webhooks
                                                }
                                            }

                                            // These injections throw after the webhook and
                                            // receiver steps, so the failing site already has
                                            // backup rows for recovery to undo.
                                            if (retryTest && sitesArr != null && sitesArr.Contains(settingList.Key))
                                            {
                                                throw new Exception("Revert Single Exception Testing");
                                            }

                                            if (retryAllTest)
                                            {
                                                throw new Exception("Retry all Exeception Testing");
                                            }

                                            CreateLogsMessage("Checking if settings list item has a value for new, edit and display form urls", 0, mainLogsKey);

                                            // Any one of the three form URLs being set is enough
                                            // to run the form update for the list.
                                            if (!string.IsNullOrEmpty(row.StartFormURL) || !string.IsNullOrEmpty(row.EditFormURL) || !string.IsNullOrEmpty(row.DisplayFormURL))
                                            {
                                                CreateLogsMessage("Update legacy new,edit and display form urls to modern new, edit and display form urls", 0, mainLogsKey);

                                                if (isExceptionHandlerEnabled && !recoverEnabled && exceptionArea.Equals(7))
                                                {
                                                    FailureTesting(7);

                                                    if (!string.IsNullOrEmpty(exceptionSiteURL) && !string.IsNullOrEmpty(exceptionListID))
                                                    {
                                                        row.SiteURL = exceptionSiteURL;
                                                        row.ListID = exceptionListID;
                                                    }
                                                }

                                                #region Update legacy new,edit and display form urls to modern new, edit and display form urls

                                                // isMigration true makes ManageFormsSettingsData
                                                // back up each legacy content type before switching
                                                // it and mark it done afterwards.
                                                ManageFormsSettingsData(row.SiteURL, row.ListID, "true", true);

                                                #endregion
                                            }
                                            CreateLogsMessage("Update the App connection DB entry for this site : " + row.SiteURL, 0, mainLogsKey);
                                        }

                                        // Runs after all rows. The old value is backed up first so
                                        // ReadAppCon can restore it, then the site's app
                                        // connection is overwritten. The same appWebUrlValue is
                                        // recorded as the old value for every site.
                                        CreateBackUpFlatListForAppConRecovery(currentListSiteCollection, appWebUrlValue);
                                        UpdateGenralSettingsSiteAppConnection(currentListSiteCollection, SpfxFeatureGuid);
                                        _messenger.Send(new SiteMigrationCompletedMessage(currentListSiteCollection));
                                        // Done is written last, so a failure anywhere above leaves
                                        // the site Started, and the catch below turns it into
                                        // Incomplete.
                                        UpdateRunLogStatus(runID, currentListSiteCollection, SiteMigrationDone);
                                    }


                                }
                                catch (Exception ex)
                                {
                                    // Marks the site Incomplete, writes the error to the site's
                                    // log file and rethrows with a message naming the site key;
                                    // Parallel.ForEach gathers these into one AggregateException.
                                    string threadErrorMessage = string.Empty;
                                    UpdateRunLogStatus(runID, settingList.Key, SiteMigrationIncomplete);
                                    if (ex.InnerException != null)
                                    {
                                        threadErrorMessage = string.Format("An exception was thrown for site {0}: {1}. The inner exception is: {2}", mainLogsKey, ex.Message, ex.InnerException.Message);

                                    }
                                    else
                                    {
                                        threadErrorMessage = string.Format("An exception was thrown for site {0}: {1}. There was no inner exception", mainLogsKey, ex.Message);
                                    }

                                     CreateLogsMessage(ex.Message, 1, mainLogsKey);

                                    throw new Exception(threadErrorMessage);
                                }
                            });
                        }
                        catch (Exception ex)
                        {
                            if (String.IsNullOrEmpty(ex.InnerException.Message))
                            {
                                migrationFailed = true;
                                CreateLogsMessage(ex.Message, 1);
                                _messenger.Send(new MigrationFailedMessage());
                                throw new Exception("Migration failed with exception: " + ex.Message, ex);
                            }
                            else
                            {
                                migrationFailed = true;
                                var exception = ex.Message + " with Inner Exception: " + ex.InnerException.Message;
                                CreateLogsMessage(exception, 1);
                                _messenger.Send(new MigrationFailedMessage());
                                throw new Exception("Migration failed with exception: " + exception, ex);
                            }
                        }

                        // Reached only when the loop completed without throwing, so the feature
                        // flags are switched on only after every site succeeded.
                        if (!migrationFailed)
                        {
                            ExecutePostMigrationActions();
                            CreateLogsMessage("***All artifacts migrated successfully***");
                            _messenger.Send(new AllMigrationSuccessfulMessage());
                        }

                    }
                    else
                    {
                        // Without the app deployed nothing is changed; the UI receives
                        // MigrationSPFXappMessage and the method returns.
                        CreateLogsMessage("The SPFx app has not been added to the Appcatalog. Please add and try again.", 2);
                        MessageBox.Show("Migration Tool Compatibility. \n\n" + "The SPFx app has not been added to the Appcatalog. Please add and try again.",
                            "Migration Tool Warning", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        _messenger.Send(new MigrationSPFXappMessage());
                        return;
                    }
                }
                else
                {
                    CreateLogsMessage("You have provided and empty or incorrect Appcatalog site url, Please try again.", 2);
                    MessageBox.Show("You have provided and empty or incorrect Appcatalog site url, Please try again.");
                }
            }
            catch (Exception ex)
            {
                // Both branches log, send MigrationFailedMessage and rerun CheckIfFailure. The run
                // just written is now the latest, so any Incomplete site from it sets
                // MigratePossible to false.
                if (ex.InnerException == null || string.IsNullOrEmpty(ex.InnerException.Message))
                {
                    CreateLogsMessage(ex.Message, 1);
                    _messenger.Send(new MigrationFailedMessage());
                    CheckIfFailure();
                }
                else
                {
                    var exception = "Exception: " + ex.Message + " with Inner Exception: " + ex.InnerException.Message;
                    CreateLogsMessage(exception, 1);
                    _messenger.Send(new MigrationFailedMessage());
                    CheckIfFailure();
                }
            }
        }
        #endregion Main Methods

        #region General Helper Methods
        /// <summary>
        /// Returns the HTTP status name from the innermost WebException's response, for example
        /// "TooManyRequests" for 429. It returns "NoReason" when the base exception is not a
        /// WebException or carries no HTTP response.
        /// </summary>
        private string GetReason(Exception exp)
        {
            var reason = "NoReason";
            var exception = exp.GetBaseException() as System.Net.WebException;
            var resp = exception?.Response as HttpWebResponse;

            if (resp != null)
            {
                reason = resp.StatusCode.ToString();
            }

            return reason;
        }

        /// <summary>
        /// Uses a numeric Retry-After header on the innermost WebException, returned unscaled;
        /// otherwise it returns the DelayMilliSeconds setting. Example: "Retry-After: 10" gives 10,
        /// while a date-form header fails TryParse and falls back. A missing setting converts to 0.
        /// </summary>
        internal static short DetermineDelayInterval(Exception ex)
        {
            WebException wex = ex.GetBaseException() as WebException;
            short interval;

            if (wex?.Response != null)
            {
                if (wex.Response.Headers["Retry-After"] != null)
                {
                    if (short.TryParse(wex.Response.Headers["Retry-After"], out interval)) { return interval; }
                }
            }

            return Convert.ToInt16(ConfigurationManager.AppSettings["DelayMilliSeconds"]);
        }

        /// <summary>
        /// Sends each message to two places. The logging service gets a generic error line instead
        /// of the text for errors, and the file Logs\{key}Log.txt gets the full text, a null key
        /// giving Log.txt. An empty message reaches the service as a blank line but writes nothing
        /// to the file. logType 1 is an error, 2 a warning, anything else info.
        /// </summary>
        private void CreateLogsMessage(string message, int logType = 0, string key = null)
        {
            var logTextMessage = string.Empty;
            var fileTextMessage = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " : " + message;
            // A blank message also drops the timestamp, so the logging service receives an empty
            // line that serves as a spacer.
            if (string.IsNullOrEmpty(message))
            {
                fileTextMessage = message;

            }

            if (logType == 1)
            {
                _loggingService?.Log(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + ": An error occurred, please see the log file");
            }
            else
            {
                _loggingService?.Log(fileTextMessage);
            }

            if (key != null)
            {
                // A slash in the key would become a folder in the path, so it is turned into an
                // underscore: "hr/team" gives hr_teamLog.txt.
                key = key.Replace('/', '_');
            }

            if (logType == 1)
            {
                logTextMessage = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " : " + LogTypeString.Error.ToString() + " " + message;
            }
            else if (logType == 2)
            {
                logTextMessage = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " : " + LogTypeString.Warning.ToString() + " " + message;
            }
            else if (!string.IsNullOrEmpty(message))
            {
                logTextMessage = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " : " + LogTypeString.Info.ToString() + " " + message;
            }

            // The Logs folder sits beside the executable and is created on first use.
            var logFolder = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Logs");

            if (!Directory.Exists(logFolder))
            {
                Directory.CreateDirectory(logFolder);
            }

            if (!string.IsNullOrEmpty(message))
            {
                // The lock covers only the append, so parallel site iterations writing to the
                // shared Log.txt do not collide. The area 8 injection throws inside it, and
                // leaving the lock through an exception releases it.
                lock (logLock)
                {
                    if (isExceptionHandlerEnabled && exceptionArea.Equals(8))
                    {
                        FailureTesting(8);
                    }

                    // Example: key "hr_team" writes to <exe folder>\Logs\hr_teamLog.txt;
                    // AppendText creates the file when it is absent.
                    using (StreamWriter objFSWriter = File.AppendText(string.Format("{1}\\{0}Log.txt", key, logFolder)))
                    {
                        objFSWriter.WriteLine(logTextMessage);
                        objFSWriter.Flush();
                        objFSWriter.Close();
                    }
                }
            }

        }

        /// <summary>
        /// Appends the given text, one block per scan from PopulateUI, to
        /// WorkflowswithDiscardCheckoutLog.txt. PopulateUI deletes the file beforehand, so it holds
        /// only the latest scan's list.
        /// </summary>
        private void CreateWorkflowwithDiscardList(string workflowName)
        {
            var logFolder = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Logs");

            if (!Directory.Exists(logFolder))
            {
                Directory.CreateDirectory(logFolder);
            }

                using (StreamWriter objFSWriter = File.AppendText(string.Format("{0}\\WorkflowswithDiscardCheckoutLog.txt", logFolder)))
                {
                    objFSWriter.WriteLine(workflowName);
                    objFSWriter.Flush();
                    objFSWriter.Close();
                }
        }

        /// <summary>
        /// Passes run, site and new status for one site's run log row to SqliteDataBaseAccess;
        /// Migrate and Recover use it for Done, Incomplete and Site reverted.
        /// </summary>
        public void UpdateRunLogStatus(string runID, string siteURL, string status)
        {
            SqliteDataBaseAccess.UpdateRunLogStatus(new MigrationRunModel()
            {
                RunID = runID,
                SiteURL = siteURL,
                Status = status
            });
        }

        /// <summary>
        /// Sets one status on every site row of a run. Recover uses it for a full-run revert and
        /// for marking a whole run Revert failed.
        /// </summary>
        public void UpdateRunLogStatusBulk(string runID, string status)
        {
            SqliteDataBaseAccess.UpdateRunLogStatusBulk(new MigrationRunModel()
            {
                RunID = runID,
                Status = status,
            });
        }

        /// <summary>
        /// Webhook backup statuses used in this class: "0" at backup, "1" once subscribed, "3" once
        /// recovery has removed the subscription.
        /// </summary>
        public void UpdateWebhookStatus(string runID, string status, string listID, string subID, string siteURL)
        {
            SqliteDataBaseAccess.UpdateWebhookStatus(new WebhookRecovery()
            {
                RunID = runID,
                Status = status,
                ListID = listID,
                SubID = subID,
                SiteURL = siteURL,
            });
        }

        /// <summary>
        /// Form backup statuses: "0" at backup, "1" after the switch, "3" after recovery has
        /// restored the list.
        /// </summary>
        public void UpdateSmartFormsStatus(string runID, string status, string listID, string siteURL)
        {
            SqliteDataBaseAccess.UpdateSmartFormsStatus(new SmartFormsRecovery()
            {
                RunID = runID,
                Status = status,
                ListID = listID,
                SiteURL = siteURL,
            });
        }
        /// <summary>
        /// Receiver backup statuses: "0" at backup, "1" once removed, "3" once recovery has
        /// registered the receiver again.
        /// </summary>
        public void UpdateUpateRERStatus(string runID, string status, string siteURL, string listID, string settingsID)
        {
            SqliteDataBaseAccess.UpdateUpateRERStatus(new RERRecovery()
            {
                RunID = runID,
                Status = status,
                SiteURL = siteURL,
                ListID = listID,
                SettingID = settingsID
            });
        }

        #region Dispose
        /// <summary>
        /// Closes the connection the constructor opened; the instance can make no further
        /// SmartObject calls after this.
        /// </summary>
        public void Dispose()
        {
            _soServer.Connection.Close();
        }
        #endregion Dispose

        #region Recovery Methods / Hidden Recovery Methods
        /// <summary>
        /// Uses the runID field, so it must run after Migrate has assigned the new run ID. The
        /// timestamp uses the same millisecond format as the log lines.
        /// </summary>
        private void CreateMainLogForRecovery(string siteURL, string message)
        {
            SqliteDataBaseAccess.CreateRunLogEntry(new MigrationRunModel()
            {
                SiteURL = siteURL,
                Status = message,
                DateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff").ToString(),
                RunID = runID

            });
        }

        /// <summary>
        /// realmSub holds the catalog's old value, which ReadAppCatSite writes back.
        /// </summary>
        private void CreateBackUpFlatListForAppCatSiteRecovery(string AppCatSiteUrl, string realmSub)
        {
            SqliteDataBaseAccess.CreateAppCatSiteRecoveryEntry(new AppCatSiteRecovery()
            {
                RunID = runID,
                DateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff").ToString(),
                AppCatSiteURL = AppCatSiteUrl,
                RealmSub = realmSub,
            });
        }

        /// <summary>
        /// Migration passes the old app web value as both the URL and the stored value; ReadAppSite
        /// later writes RealmSub back.
        /// </summary>
        private void CreateBackUpFlatListForAppSiteRecovery(string WebAppUrl, string realmSub)
        {
            SqliteDataBaseAccess.CreateAppSiteRecoveryEntry(new AppSiteRecovery()
            {
                RealmSub = realmSub,
                WebAppURL = WebAppUrl,
                RunID = runID,
                DateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff").ToString()
            });
        }

        /// <summary>
        /// OldValue is what ReadAppCon writes back into the site's app connection setting.
        /// </summary>
        private void CreateBackUpFlatListForAppConRecovery(string SiteUrl, string OldValue)
        {
            SqliteDataBaseAccess.CreateAppConnectionRecoveryEntry(new AppConnectionRecovery()
            {
                RunID = runID,
                DateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff").ToString(),
                SiteURL = SiteUrl,
                OldValue = OldValue,

            });
        }

        /// <summary>
        /// Status is "1" only when finished is true. Migrate calls this with false before each
        /// content type is switched, and UpdateSmartFormsStatus raises the status afterwards.
        /// </summary>
        private void CreateBackUpFlatListForSFRecovery(string siteURL, string listId, string isSPFX, string stateXML, string listContentType, string doSave, bool finished)
        {
            var smartFormsRecovery = new SmartFormsRecovery();

            smartFormsRecovery.IsSPFX = isSPFX;
            smartFormsRecovery.ListContentType = listContentType;
            smartFormsRecovery.ListID = listId;
            smartFormsRecovery.RunID = runID;
            smartFormsRecovery.SiteURL = siteURL;
            smartFormsRecovery.StateXML = stateXML;
            smartFormsRecovery.DoSave = doSave;

            if (finished)
            {
                smartFormsRecovery.Status = "1";
            }
            else
            {
                smartFormsRecovery.Status = "0";
            }

            SqliteDataBaseAccess.CreateSmartFormsRecoveryEntry(smartFormsRecovery);
        }

        /// <summary>
        /// Takes the run ID as a parameter rather than reading the field; Migrate passes its
        /// current runID.
        /// </summary>
        private void CreateBackUpFlatListForWebhookRemoval(string siteURL, string listId, string SubId, string notificationURL, string expirationDateTime, string clientState, bool finished, string runID)
        {
            var webhookRecovery = new WebhookRecovery();

            webhookRecovery.SiteURL = siteURL;
            webhookRecovery.ListID = listId;
            webhookRecovery.SubID = SubId;
            webhookRecovery.NotificationURL = notificationURL;
            webhookRecovery.ExpirationDateTime = expirationDateTime;
            webhookRecovery.ClientState = clientState;
            webhookRecovery.RunID = runID;

            if (finished)
            {
                webhookRecovery.Status = "1";
            }
            else
            {
                webhookRecovery.Status = "0";
            }

            SqliteDataBaseAccess.CreateWebhookRecoveryEntry(webhookRecovery);
        }

        /// <summary>
        /// Records one receiver type for one list. settingID lets ReAddRERs reset the matching
        /// event flag when it registers the receiver again.
        /// </summary>
        private void CreateBackUpFlatListForRERs(string siteURL, string listId, string remoteReceiverTypes, string remoteEventReceiverURL, string extraData, bool finished, string settingID, string runID)
        {
            var RERRecovery = new RERRecovery();

            RERRecovery.SiteURL = siteURL;
            RERRecovery.ListID = listId;
            RERRecovery.RemoteReceiverTypes = remoteReceiverTypes;
            RERRecovery.RemoteReceiverURL = remoteEventReceiverURL;
            RERRecovery.ExtraData = extraData;
            RERRecovery.SettingID = settingID;
            RERRecovery.RunID = runID;
            if (finished)
            {
                RERRecovery.Status = "1";
            }
            else
            {
                RERRecovery.Status = "0";
            }

            SqliteDataBaseAccess.CreateRERRecoveryEntry(RERRecovery);
        }

        /// <summary>
        /// Formats seconds as hours, minutes and seconds, with the hours not wrapped at 24.
        /// Example: 3725 gives 01:02:05 and 90061 gives 25:01:01.
        /// </summary>
        private string FormatSeconds(int sec)
        {
            TimeSpan t = TimeSpan.FromSeconds(Convert.ToDouble(sec));

            string answer = string.Format("{0:D2}:{1:D2}:{2:D2}",
                            (int)t.TotalHours,
                            t.Minutes,
                            t.Seconds);
            return answer;
        }
        #endregion Recovery Methods

        #endregion General Helper Method

        #region SmartObject Methods
        #region Getter SmartObject Methods
        /// <summary>
        /// Lists the AppCatSiteUrl general settings and returns the Value of the last row
        /// containing "sharepoint.com". It returns an empty string when no row does.
        /// </summary>
        private string GetSharePointOnlineAppcatalogUrl()
        {
            string appCatURL = string.Empty;
            List<string> settingsList = new List<string>();
            Dictionary<string, string> propertyValues = new Dictionary<string, string>();

            propertyValues.Add("Type", "AppCatSiteUrl");

            var appCatValues = ExecuteListSMOwithReturn("SharePoint_Integration_Workflow_Helper_Methods", "ListGeneralSettings", propertyValues);

            foreach (DataRow appCatValue in appCatValues.Rows)
            {
                if (appCatValue["Value"].ToString().Contains("sharepoint.com"))
                {
                    appCatURL = appCatValue["Value"].ToString();
                }
            }

            return appCatURL;
        }

        /// <summary>
        /// Returns (SiteURL, Value, Type) for every general setting, unfiltered.
        /// </summary>
        public List<Tuple<string, string, string>> GetSharePointGeneralSettings()
        {
            List<Tuple<string, string, string>> genSettingList = new List<Tuple<string, string, string>>();

            DataTable genSettings = ExecuteListSMOwithReturn("SharePoint_Integration_Workflow_Helper_Methods", "ListGeneralSettings", new Dictionary<string, string>());

            foreach (DataRow row in genSettings.Rows)
            {
                var genSetting = new Tuple<string, string, string>(row["SiteURL"].ToString(), row["Value"].ToString(), row["Type"].ToString());
                genSettingList.Add(genSetting);
            }

            return genSettingList;
        }

        /// <summary>
        /// Lists the general settings with the given Value and Type and returns their SiteURL
        /// column; Migrate needs exactly one row back for the catalog.
        /// </summary>
        private List<Tuple<string>> GetSharePointGeneralSettingsWithParameters(string value, string type)
        {
            List<Tuple<string>> valueList = new List<Tuple<string>>();

            Dictionary<string, string> propertyValues = new Dictionary<string, string>();

            propertyValues.Add("Value", value);
            propertyValues.Add("Type", type);

            DataTable genSettings = ExecuteListSMOwithReturn("SharePoint_Integration_Workflow_Helper_Methods", "ListGeneralSettings", propertyValues);

            foreach (DataRow row in genSettings.Rows)
            {
                var genSetting = new Tuple<string>(row["SiteURL"].ToString());
                valueList.Add(genSetting);
            }

            return valueList;
        }

        /// <summary>
        /// Replaces the in-memory ID list and also saves each ID under scanRunID, so
        /// LatestScanResult can rebuild the same list at migration time.
        /// </summary>
        private void GetLegacySharePointWorkflowEventSettingsIDs()
        {
            List<string> workflowEventIDsCollection = new List<string>();
            Dictionary<string, string> propertyValues = new Dictionary<string, string>();

            DataTable workflowEventIDsTable = ExecuteListSMOwithReturn("SharePoint_Integration_Workflow_Helper_Methods", "GetLegacySharePointWorkflowEventSettingsIDs", propertyValues);

            foreach (DataRow row in workflowEventIDsTable.Rows)
            {
                workflowEventIDsCollection.Add(row["SettingID"].ToString());
                SqliteDataBaseAccess.CreateScanResultsWorkflowEventSettings(scanRunID, row["SettingID"].ToString());
            }

            legacySharePointWorkflowEventSettingsIDs = workflowEventIDsCollection;
        }


        /// <summary>
        /// Collects the setting IDs of workflow events matching the given event code. Unlike the
        /// other scan results, these are held only in memory.
        /// </summary>
        private void GetWorkflowsWithDiscardEvents()
        {
            List<string> KeyValuePairs = new List<string>();
            List<string> workflowsNames = new List<string>();


            Dictionary<string, string> propertyValues = new Dictionary<string, string>{

                { "Event", "10006" }
            };

            DataTable discardTable = ExecuteListSMOwithReturn("SharePointIntegrationWorkflowEvent_SharePoint_Integration", "GetList", propertyValues);

            foreach (DataRow row in discardTable.Rows)
            {
                 KeyValuePairs.Add(row["SettingID"].ToString());
            }
            legacySharepointWorkflowDiscardEventSettignsIDs = KeyValuePairs;
        }

        /// <summary>
        /// Rebuilds settingListsDic from the server and saves every setting under scanRunID. Column
        /// names differ from model names: SPListID becomes ListID, Id becomes ID and CategoryId
        /// becomes CategoryID.
        /// </summary>
        private void GetProcessSharePointSettingsCollection()
        {
            Dictionary<string, string> propertyValues = new Dictionary<string, string>();
            DataTable settingsTable = ExecuteListSMOwithReturn("SharePoint_Integration_Workflow_Helper_Methods", "GetProcessSharePointSettingsCollection", propertyValues);

            settingListsDic.Clear();

            foreach (DataRow row in settingsTable.Rows)
            {
                ProcessSharePointSetting processSetting = new ProcessSharePointSetting();
                string siteURL = row["SiteURL"].ToString();
                processSetting.SiteURL = siteURL;
                processSetting.ListID = row["SPListID"].ToString();
                processSetting.ListDisplayName = row["ListDisplayName"].ToString();
                processSetting.ID = row["Id"].ToString();
                processSetting.StartFormURL = row["StartFormURL"].ToString();
                processSetting.EditFormURL = row["EditFormURL"].ToString();
                processSetting.DisplayFormURL = row["DisplayFormURL"].ToString();
                processSetting.CategoryID = row["CategoryId"].ToString();
                processSetting.DocumentLibrary = row["DocumentLibrary"].ToString();
                settingListsDic.TryGetValue(siteURL, out List<ProcessSharePointSetting> list);
                if (list?.Count > 0)
                {
                    list.Add(processSetting);
                    settingListsDic[siteURL] = list;
                }
                else
                {
                    list = new List<ProcessSharePointSetting>();
                    list.Add(processSetting);
                    settingListsDic.Add(siteURL, list);
                }

                // Updated on each row to the number of site collections seen so far; after the
                // loop it holds the total.
                siteCollectionCount = settingListsDic.Count;

                SqliteDataBaseAccess.CreateScanResultsProcessSettings(new ScanResultModel()
                {
                    RunID = scanRunID,
                    SettingID = processSetting.ID,
                    SiteURL = processSetting.SiteURL,
                    ListID = processSetting.ListID,
                    ListDisplayName = processSetting.ListDisplayName,
                    StartFormURL = processSetting.StartFormURL,
                    EditFormURL = processSetting.EditFormURL,
                    DisplayFormURL = processSetting.DisplayFormURL,
                    CategoryID = processSetting.CategoryID,
                    DocumentLibrary = processSetting.DocumentLibrary


                });
            }
        }

        /// <summary>
        /// Walks every scanned setting. For each one it writes a scan log row, records discard
        /// workflow names and counts settings with legacy events. For settings with form URLs, it
        /// asks whether the first content type's forms are legacy. Each count times its per-item
        /// seconds gives an ETA. The first failing setting is marked Error and its exception is
        /// rethrown wrapped, which ends the scan.
        /// </summary>
        private void PopulateUI()
        {
            bool error = false;
            List<ProcessSharePointSetting> remoteReceiverSettings = new List<ProcessSharePointSetting>();
            List<ProcessSharePointSetting> formSettings = new List<ProcessSharePointSetting>();
            List<ProcessSharePointSetting> allSettings = new List<ProcessSharePointSetting>();
            var RERPercentagebar = 0;
            var formPercentagebar = 0;

            List<ProcessSharePointSetting> listSettings = settingListsDic.Values.SelectMany(list => list).ToList();
            var listOfListSettingCount = listSettings.Count;
            int counter = 0;
            StringBuilder logContent = new StringBuilder();

            // Deleted up front so the discard file reflects only this scan; it is written again at
            // the end only when discard IDs exist.
            ClearWorkflowDiscardFile();

            foreach (ProcessSharePointSetting row in listSettings)
            {
                counter++;

                // Example: with 12 settings, progress lines appear at the 5th and the 10th.
                if ((counter % 5) == 0)
                {
                    CreateLogsMessage("The information is still being processed...");
                }

                // Fires when exactly two settings remain, for example at the 8th of 10; with fewer
                // than three settings it does not fire.
                if ((listOfListSettingCount - counter) == 2)
                {
                    CreateLogsMessage("Processing is almost done...");
                }

                // One scan log row per setting, all under scanRunID. AppCatalogURL carries the
                // setting's site URL, and ArtifactsCount starts as the running total before this
                // setting.
                var scanModel = new ScanModel()
                {
                    AppCatalogURL = row.SiteURL,
                    ArtifactsCount = (remoteReceiverSettings.Count + formSettings.Count).ToString(),
                    ScanTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                    RunID = scanRunID,
                    Status = "Scan started"
                };

                SqliteDataBaseAccess.CreateScanLog(scanModel);

                try
                {
                    //Just for discarding URL.
                    if (legacySharepointWorkflowDiscardEventSettignsIDs.Contains(row.ID))
                    {
                        // Only the last workflow name returned for the list is used. Lines are
                        // collected as "site - name" and written to the file once, after the loop.
                        var workflowName = GetWorkflowsNameWithDiscardEvents(row.SiteURL, row.ListID);
                        if (!string.IsNullOrEmpty(workflowName))
                        {

                            var workflowDiscardURL = row.SiteURL + " - " + workflowName;
                            logContent.AppendLine(workflowDiscardURL);
                    
                        }


                    }


                    if (legacySharePointWorkflowEventSettingsIDs.Contains(row.ID))
                    {
                        remoteReceiverSettings.Add(row);
                        RERPercentagebar = remoteReceiverSettings.Count * timevarRERs;
                    }

                    if (!string.IsNullOrEmpty(row.StartFormURL) || !string.IsNullOrEmpty(row.EditFormURL) || !string.IsNullOrEmpty(row.DisplayFormURL))
                    {
                        if (isExceptionHandlerEnabled && exceptionArea.Equals(4))
                        {
                            FailureTesting(4);

                            if (!string.IsNullOrEmpty(exceptionSiteURL) && !string.IsNullOrEmpty(exceptionListID))
                            {
                                if (listSettings.Count.Equals(1))
                                {
                                    row.SiteURL = exceptionSiteURL;
                                    row.ListID = exceptionListID;
                                }
                                else if (listSettings.Count > 1 && listSettings.Count < 5)
                                {
                                    if (exceptionSettingListCounter.Equals(2))
                                    {
                                        row.SiteURL = exceptionSiteURL;
                                        row.ListID = exceptionListID;
                                    }
                                }
                                else if (listSettings.Count > 5 && exceptionSettingListCounter.Equals(6))
                                {
                                    row.SiteURL = exceptionSiteURL;
                                    row.ListID = exceptionListID;
                                }
                                exceptionSettingListCounter++;
                            }
                        }

                        DataTable dataTable = GetContentTypes(row.SiteURL, row.ListID);
                        // Only the first content type's ID is checked. An empty table makes the
                        // indexer throw, which marks this setting Error and ends the scan.
                        string contentTypeID = dataTable.Rows.Cast<DataRow>()?.FirstOrDefault()["Content Type ID"].ToString();
                        

                            if (CheckIsFormsURLLegacy(row.SiteURL, row.ListID, contentTypeID))
                        {

                            formSettings.Add(row);
                            formPercentagebar = formSettings.Count * timevarSF;
                        }
                    }

                    // Stored as the running total after this setting, so the last row of a scan
                    // carries the full count.
                    scanModel.ArtifactsCount = (remoteReceiverSettings.Count + formSettings.Count).ToString();
                    SqliteDataBaseAccess.UpdateScanArtifactsCount(scanModel);

                    scanModel.Status = "Completed";
                    SqliteDataBaseAccess.UpdateScanLogStatus(scanModel);
                }
                catch (Exception ex)
                {
                    error = true;
                    scanModel.Status = "Error";
                    SqliteDataBaseAccess.UpdateScanLogStatus(scanModel);

                    if (ex.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.ToString()))
                    {
                        throw new Exception("Exception occurred in PopulateUI method: " + ex.Message + " With inner Exception: " + ex.InnerException, ex);
                    }

                    throw new Exception("Exception occurred in PopulateUI method: " + ex.Message, ex);
                }
            }

            if (!error)
            {
                allSettings.AddRange(formSettings);
                allSettings.AddRange(remoteReceiverSettings);

                CreateLogsMessage("Legacy items with workflow remote events count: " + remoteReceiverSettings.Count);
                CreateLogsMessage("ETA : " + FormatSeconds(RERPercentagebar));
                CreateLogsMessage("Legacy items with SmartForms count: " + formSettings.Count);
                CreateLogsMessage("ETA : " + FormatSeconds(formPercentagebar));
                CreateLogsMessage("Total legacy item count: " + allSettings.Count);
                CreateLogsMessage("Total ETA : " + FormatSeconds(RERPercentagebar + formPercentagebar));

                if(legacySharepointWorkflowDiscardEventSettignsIDs.Count > 0)
                {
                    CreateWorkflowwithDiscardList(logContent.ToString());
                }

                // With a logging service, the log lines above are the output and the method stops
                // here. Without one, the same figures also go into sbCount and sbETA for
                // GetScanResult.
                if (_loggingService != null)
                {
                    return;
                }

                sbCount.Append("Legacy items with workflow remote events count: " + remoteReceiverSettings.Count.ToString());
                sbCount.Append(Environment.NewLine);
                sbETA.Append("ETA : " + FormatSeconds(RERPercentagebar));
                sbETA.Append(Environment.NewLine);
                sbCount.Append("Legacy items with SmartForms count: " + formSettings.Count.ToString());
                sbCount.Append(Environment.NewLine);
                sbETA.Append("ETA : " + FormatSeconds(formPercentagebar));
                sbETA.Append(Environment.NewLine);
                sbCount.Append("Total legacy item count: " + allSettings.Count.ToString());
                sbCount.Append(Environment.NewLine);
                sbETA.Append("Total ETA : " + FormatSeconds(RERPercentagebar + formPercentagebar));
                sbETA.Append(Environment.NewLine);
            }
        }

        /// <summary>
        /// Removes the discard list file if present; the Logs folder itself is not created here.
        /// </summary>
        private void ClearWorkflowDiscardFile()
        {
            var logFolder = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Logs");
            string file = string.Format("{0}\\WorkflowswithDiscardCheckoutLog.txt", logFolder);
            if (File.Exists(file))
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Queries workflow names for the list and event code and returns the last row's name, or
        /// an empty string when there is none.
        /// </summary>
        private string GetWorkflowsNameWithDiscardEvents(string siteURL, string listID)
        {
            string workflowName = string.Empty;


            Dictionary<string, string> propertyValues = new Dictionary<string, string>{

                { "SiteURL", siteURL},
                { "ListID", listID},
                { "Event", "10006" }
            };

            DataTable discardTable = ExecuteListSMOwithReturn("Sharepoint_Integration_Workflow", "GetWorkflowFullNames", propertyValues);

           foreach (DataRow row in discardTable.Rows)
            {
                workflowName = row["WorkflowName"].ToString();
            }
            
            return workflowName;
        }



        /// <summary>
        /// Runs a full scan and returns the counts text. With a logging service set, or after a
        /// caught scan error, that text can be empty.
        /// </summary>
        public string GetScanResult()
        {
            Scan();
            return sbCount.ToString();
        }

        /// <summary>
        /// Returns every (SettingID, Event) row for the setting; Migrate removes one receiver per
        /// returned row.
        /// </summary>
        private List<ProcessSharePointWorkflowEvent> RetrieveRemoteEventReceiver(string settingID)
        {
            List<ProcessSharePointWorkflowEvent> eventsList = new List<ProcessSharePointWorkflowEvent>();
            Dictionary<string, string> propertyValues = new Dictionary<string, string>();

            propertyValues.Add("SettingID", settingID);

            DataTable spEventsTable = ExecuteListSMOwithReturn("SharePoint_Integration_Workflow_Helper_Methods", "GetSharePointWorkflowEventByID", propertyValues);

            foreach (DataRow row in spEventsTable.Rows)
            {
                ProcessSharePointWorkflowEvent sharePointEvent = new ProcessSharePointWorkflowEvent();
                sharePointEvent.SettingID = row["SettingID"].ToString();
                sharePointEvent.Event = row["Event"].ToString();
                eventsList.Add(sharePointEvent);
            }

            return eventsList;
        }

        /// <summary>
        /// Finds the web service URL that webhook notifications should use.
        /// Impersonate(IntPtr.Zero) reverts to the process identity for the block. An environment
        /// settings manager is then opened with the stored connection string, and its web service
        /// fields are split into the default field and the rest. The SharePoint URL's protocol, or
        /// https when the URL is empty, picks the field.
        /// </summary>
        private string GetK2WebServiceUrlEnvironmentField(string sharePointSiteUrl)
        {
            string k2HostServerUrl = string.Empty;

            List<WebServiceField> possibilities = new List<WebServiceField>();
            WebServiceField defaultField = null;

            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                using (EnvironmentSettingsManager esm = new EnvironmentSettingsManager(true, false))
                {
                    esm.ConnectToServer(_serverConnection);
                    esm.InitializeSettingsManager(true);
                    esm.Refresh();
                    foreach (var column in esm.CurrentEnvironment.EnvironmentFields)
                    {
                        if (column is WebServiceField)
                        {
                            if ((column as WebServiceField).IsDefaultField)
                            {
                                defaultField = column as WebServiceField;
                            }
                            else
                            {
                                possibilities.Add(column as WebServiceField);
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(sharePointSiteUrl))
                    {
                        FindWebServiceURLForProtocol((sharePointSiteUrl.StartsWith("https:", StringComparison.InvariantCultureIgnoreCase)) ? "https:" : "http:", defaultField, possibilities, ref k2HostServerUrl);
                    }
                    else
                    {
                        FindWebServiceURLForProtocol("https:", defaultField, possibilities, ref k2HostServerUrl);
                    }
                }
            }

            return k2HostServerUrl;
        }

        private static void FindWebServiceURLForProtocol(string protocol, WebServiceField defaultField, List<WebServiceField> possibilities, ref string result)
        {
            result = string.Empty;

            if (defaultField != null && defaultField.Value.StartsWith(protocol, StringComparison.InvariantCultureIgnoreCase))
            {
                result = defaultField.WebServiceURL;
                return;
            }

            foreach (WebServiceField possibility in possibilities)
            {
                bool ssl = possibility.FieldName.ToLowerInvariant().Contains("ssl");

                if ((protocol.Equals("https:", StringComparison.InvariantCultureIgnoreCase) & ssl) || (protocol.Equals("http:", StringComparison.InvariantCultureIgnoreCase) & !ssl))
                {
                    if (possibility.Value.StartsWith(protocol, StringComparison.InvariantCultureIgnoreCase))
                    {
                        result = possibility.WebServiceURL;
                        break;
                    }
                }
            }

            if (string.IsNullOrEmpty(result))
            {
                foreach (WebServiceField possibility in possibilities)
                {
                    if (possibility.Value.StartsWith(protocol, StringComparison.InvariantCultureIgnoreCase))
                    {
                        result = possibility.WebServiceURL;
                        break;
                    }
                }

                if (string.IsNullOrEmpty(result))
                {
                    if (defaultField != null)
                    {
                        result = defaultField.WebServiceURL;
                    }
                    else if (possibilities.Count > 0)
                    {
                        result = possibilities[0].WebServiceURL;
                    }
                    else
                    {
                        result = "";
                    }
                }
            }
        }

        private string GetNotificationURL(string siteUrl)
        {
            string k2HostServerUrl = GetK2WebServiceUrlEnvironmentField(siteUrl);
            k2HostServerUrl = k2HostServerUrl.EndsWith("/") ? k2HostServerUrl + "SP15EventService/api/spwebhook" : k2HostServerUrl + "/SP15EventService/api/spwebhook";

            return k2HostServerUrl;
        }

        /// <summary>
        /// True only when Deployed parses as true and k2_Int_Result is "Success". An empty Deployed
        /// short-circuits to false before Boolean.Parse, while any text other than true or false
        /// makes Parse throw.
        /// </summary>
        private bool IsSPFXAppDeployedToAllSites(string siteUrl)
        {
            Dictionary<string, string> propertyValues = new Dictionary<string, string>();

            propertyValues.Add("SiteURL", siteUrl);


            SmartObject spfxAppDetails = ExecuteSMOwithReturn("SharePoint_Integration_Workflow_Helper_Methods", "GetSPFXAppDetails", propertyValues);

            if (!string.IsNullOrEmpty(spfxAppDetails.Properties["Deployed"].Value)
                && Boolean.Parse(spfxAppDetails.Properties["Deployed"].Value)
                && spfxAppDetails.Properties["k2_Int_Result"].Value == "Success")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reports a feature as enabled only when k2_Int_Result is "1".
        /// </summary>
        private bool GetFeatureStatus(string featureName)
        {
            bool isFeatureEnabled = false;
            Dictionary<string, string> propertyValues = new Dictionary<string, string>();

            propertyValues.Add("FeatureName", featureName);


            var response = ExecuteSMOwithReturn("SharePoint_Integration_Workflow_Helper_Methods", "GetFeatureStatus", propertyValues);

            if (response.Properties["k2_Int_Result"].Value == "1")
            {
                isFeatureEnabled = true;
            }

            return isFeatureEnabled;
        }

    
        #endregion Getter SmartObject Methods

    #region Setter SmartObject Methods
        /// <summary>
        /// isWebhook "1" is sent when Migrate removes a receiver, and "0" when recovery adds one
        /// back.
        /// </summary>
        public void UpdateProcessSharePointWorkflowEvent(string settingID, string isWebhook)
        {
            Dictionary<string, string> propertyValues = new Dictionary<string, string>();

            propertyValues.Add("ListSettingId", settingID);
            propertyValues.Add("IsWebhook", isWebhook);

            ExecuteSMOwithNoReturn("SharePoint_Integration_Workflow_Helper_Methods", "UpdateProcessSharePointWorkflowEvent", propertyValues);
        }

        public static string GenerateManagmentSmartObjectSystemName(string siteUrl, ManagmentSmartObjectType type)
        {
            return GetNameFromDisplay(GenerateInstanceDisplayName(siteUrl) + " Management " + type.ToString());
        }

        /// <summary>
        /// The member name becomes the last word of the generated name, so renaming a member
        /// changes which SmartObject is addressed.
        /// </summary>
        public enum ManagmentSmartObjectType
        {
            K2Application,
            Event,
            Group,
            Library,
            List,
            ListTemplate,
            RecycleBin,
            Role,
            Site,
            SiteCollection,
            SiteTemplate,
            User
        }

        internal static string FormatUrlForNaming(string siteUrl, bool appendLocalPath = true)
        {
            string appWeb = siteUrl.ToLowerInvariant();
            Uri weburi = new Uri(appWeb);

            string name = weburi.Host;

            if (weburi.AbsoluteUri.Contains($":{weburi.Port}"))
            {
                name += $" {weburi.Port}";
            }

            if (!weburi.LocalPath.Equals("/") & appendLocalPath)
            {
                string localPath = weburi.LocalPath;
                if (localPath.EndsWith("/", StringComparison.OrdinalIgnoreCase))
                {
                    localPath = localPath.Substring(0, localPath.Length - 1);
                }

                name += localPath;
                return name.Replace("/", " - ");
            }
            return name;
        }

        public static string GenerateInstanceDisplayName(string siteUrl)
        {
            return FormatUrlForNaming(siteUrl, appendLocalPath: true);
        }

        /// <summary>
        /// Every non-word character becomes "_". Replacing by the matched value changes all
        /// occurrences at once, so a repeated match only redoes the same replacement. Leading
        /// underscores are stripped afterwards.
        /// </summary>
        public static string GetNameFromDisplay(string displayName)
        {
            foreach (Match m in Regex.Matches(displayName, @"\W"))
            {
                displayName = displayName.Replace(m.Value, "_");
            }

            return GetCLSCompliantName(displayName);
        }

        /// <summary>
        /// Strips only leading underscores: "__abc_d" gives "abc_d", and a value made only of
        /// underscores becomes empty.
        /// </summary>
        private static string GetCLSCompliantName(string value)
        {
            //Ensure the value doesn't start with an underscore
            if (value.Contains("_") && value.StartsWith("_"))
            {
                int startIndex = 0;

                for (int i = 0; i < value.Length; i++)
                {
                    if (value.Substring(i, 1) == "_")
                    {
                        startIndex++;
                    }
                    else
                    {
                        break;
                    }
                }

                value = value.Remove(0, startIndex);
            }

            return value;
        }
        #endregion SmartObject Methods

        #region Execution SmartObject Methods
        /// <summary>
        /// Follows the retry pattern used by all three Execute wrappers. Each attempt fetches the
        /// SmartObject by name, sets the inputs and executes. A SmartObjectException whose broker
        /// message contains "Retry-After" sleeps for the milliseconds after the first colon, and
        /// one containing "(503)" sleeps 500 ms. Either is retried while retryCount is below
        /// retryCountValue. Any other failure, or a retry past the limit, ends the loop with a
        /// wrapped Exception naming the SmartObject, the method, the inputs and the last non-empty
        /// broker message.
        /// </summary>
        private void ExecuteSMOwithNoReturn(string smartobjectName, string methodName, Dictionary<string, string> inputProperties)
        {
            var successfulOperation = false;
            int retryCount = 0;

            // Raising the value to 1 changes the field for all later calls, so a zero setting
            // still allows one retry.
            if (retryCountValue <= 0)
            {
                retryCountValue = 1;
            }

            while (!successfulOperation)
            {
                var retryStatus = false;
                try
                {
                    String smoMethod = methodName;
                    // The definition is fetched again on every attempt, so a retry starts from
                    // fresh input values.
                    SmartObject so = _soServer.GetSmartObject(smartobjectName);
                    so.MethodToExecute = smoMethod;

                    foreach (var input in inputProperties)
                    {
                        // Inputs are copied by name onto the chosen method; an exception here is
                        // handled like any other failure of the attempt.
                        so.Methods[smoMethod].InputProperties[input.Key].Value = input.Value;
                    }

                    if (isExceptionHandlerEnabled && exceptionArea.Equals(2))
                    {
                        FailureTesting(2);
                    }
                    else if (isExceptionHandlerEnabled && exceptionArea.Equals(3))
                    {
                        FailureTesting(3);
                    }

                    _soServer.ExecuteScalar(so);
                    //return to success
                    successfulOperation = true;
                }
                catch (AuthenticationException authEx)
                {
                    // Setting successfulOperation only ends the loop; every path out of this block
                    // throws. OAuthAuthorizationRequired opens the consent URL from CustomData in the default
                    // browser and asks the user to rerun. It is never retried here.
                    successfulOperation = true;
                    if (authEx.ExceptionCode == AuthExceptionCode.OAuthAuthorizationRequired)
                    {
                        System.Diagnostics.Process.Start(authEx.CustomData);
                        MessageBox.Show("Please retry the operation after successful OAuth Authorization.", "OAuth Authorization Required");
                        throw new Exception("Authentication Exception occurred with Smartobject name: " + smartobjectName + " and SmartObject method: " + methodName + " containing error message: OAuth Authorization Required", authEx);
                    }
                    else
                    {
                        throw new Exception("Authentication Exception occurred with Smartobject name: " + smartobjectName + " and SmartObject method: " + methodName, authEx);
                    }

                }
                catch (Exception ex)
                {
                    if (ex is SmartObjectException)
                    {
                        SmartObjectException smoex = ex as SmartObjectException;

                        // Every broker message is checked, so one attempt with several matching
                        // messages sleeps for each of them and counts each toward the limit. Here
                        // the two checks are separate ifs, so one message matching both sleeps
                        // twice; the other two wrappers use else if.
                        foreach (SmartObjectExceptionData data in smoex?.BrokerData)
                        {
                            string brokerMessage = data?.Message;
                            if (!string.IsNullOrEmpty(brokerMessage) && brokerMessage.Contains("Retry-After") && retryCount < retryCountValue)
                            {
                                _loggingService.Log("Retrying after error 429");
                                // Example: a message "Retry-After:2000" sleeps 2000 ms. The text
                                // between the first and second colon must be an integer, or
                                // Convert.ToInt32 throws.
                                string[] retryTimeout = brokerMessage.Split(':');
                                retryCount++;
                                System.Threading.Thread.Sleep(Convert.ToInt32(retryTimeout[1]));
                                retryStatus = true;
                            }

                            if (!string.IsNullOrEmpty(brokerMessage) && brokerMessage.Contains("(503)") && retryCount < retryCountValue)
                            {
                                _loggingService.Log("Retrying after error 503");
                                string[] retryTimeout = brokerMessage.Split(':');
                                retryCount++;
                                System.Threading.Thread.Sleep(500);
                                retryStatus = true;
                            }
                        }

                        // No retry was scheduled, so the loop ends and the error is wrapped, with
                        // the last non-empty broker message preferred as the detail.
                        if (!retryStatus)
                        {

                            successfulOperation = true;
                            if (inputProperties != null && inputProperties.Count > 0)
                            {
                                string inputPropertiesString = string.Empty;
                                foreach (KeyValuePair<string, string> kvp in inputProperties)
                                {
                                    // Inputs are listed as "Key: Value " pairs, for example
                                    // "ListId: abc SiteURL: x ", so the wrapped message shows what
                                    // was sent.
                                    inputPropertiesString += kvp.Key + ": " + kvp.Value + " ";
                                }
                                string messageString = string.Empty;
                                foreach (SmartObjectExceptionData data in smoex.BrokerData)
                                {
                                    if (!string.IsNullOrEmpty(data.Message))
                                    {
                                        messageString = data.Message;
                                    }
                                }

                                if (string.IsNullOrEmpty(messageString))
                                {
                                    throw new Exception("SmartObjectException occurred with Smartobject name: " + smartobjectName + " ,SmartObject method: "
                                        + methodName + " and Input properties: { " + inputPropertiesString + "}", smoex);
                                }
                                else
                                {
                                    throw new Exception("SmartObjectException occurred with Smartobject name: " + smartobjectName + " ,SmartObject method: "
                                        + methodName + " and Input properties: { " + inputPropertiesString + "} containing error message: " + messageString, smoex);
                                }

                            }
                            else
                            {

                                string messageString = string.Empty;
                                foreach (SmartObjectExceptionData data in smoex.BrokerData)
                                {
                                    if (!string.IsNullOrEmpty(data.Message))
                                    {
                                        messageString = data.Message;
                                    }
                                }

                                if (string.IsNullOrEmpty(messageString))
                                {
                                    throw new Exception("SmartObjectException occurred with Smartobject name: " + smartobjectName + " and SmartObject method: " + methodName, smoex);
                                }
                                else
                                {
                                    throw new Exception("SmartObjectException occurred with Smartobject name: " + smartobjectName + " and SmartObject method: " + methodName + " containing error message: " + messageString, smoex);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A non-SmartObject exception, including one raised while setting inputs,
                        // is wrapped at once with no retry.
                        successfulOperation = true;
                        if (inputProperties != null && inputProperties.Count > 0)
                        {
                            string inputPropertiesString = string.Empty;
                            foreach (KeyValuePair<string, string> kvp in inputProperties)
                            {
                                inputPropertiesString += kvp.Key + ": " + kvp.Value + " ";
                            }
                            throw new Exception("Exception occurred with Smartobject name: " + smartobjectName + " and SmartObject method: "
                                + methodName + " and Input properties: { " + inputPropertiesString + "}", ex);
                        }
                        else
                        {
                            throw new Exception("Exception occurred with Smartobject name: " + smartobjectName + " and SmartObject method: " + methodName, ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same retry and wrapping rules as ExecuteSMOwithNoReturn but returns the
        /// SmartObject that ExecuteScalar filled, from which callers read output properties by
        /// name.
        /// </summary>
        private SmartObject ExecuteSMOwithReturn(string smartobjectName, string methodName, Dictionary<string, string> inputProperties)
        {
            bool successfulOperation = false;
            int retryCount = 0;

            if (retryCountValue <= 0)
            {
                retryCountValue = 1;
            }

            while (!successfulOperation)
            {
                var retryStatus = false;
                try
                {
                    String smoMethod = methodName;
                    SmartObject so = _soServer.GetSmartObject(smartobjectName);
                    so.MethodToExecute = smoMethod;

                    foreach (var input in inputProperties)
                    {
                        so.Methods[smoMethod].InputProperties[input.Key].Value = input.Value;
                    }

                    if (isExceptionHandlerEnabled && exceptionArea.Equals(2))
                    {
                        FailureTesting(2);
                    }
                    else if (isExceptionHandlerEnabled && exceptionArea.Equals(3))
                    {
                        FailureTesting(3);
                    }

                    var result = _soServer.ExecuteScalar(so);
                    //return to success
                    successfulOperation = true;
                    return result;
                }
                catch (AuthenticationException authEx)
                {
                    successfulOperation = true;
                    if (authEx.ExceptionCode == AuthExceptionCode.OAuthAuthorizationRequired)
                    {
                        System.Diagnostics.Process.Start(authEx.CustomData);
                        MessageBox.Show("Please retry the operation after successful OAuth Authorization.", "OAuth Authorization Required");
                        throw new Exception("Authentication Exception occurred with Smartobject name: " + smartobjectName + " and SmartObject method: " + methodName + " containing error message: OAuth Authorization Required", authEx);
                    }
                    else
                    {
                        throw new Exception("Authentication Exception occurred with Smartobject name: " + smartobjectName + " and SmartObject method: " + methodName, authEx);
                    }

                }
                catch (Exception ex)
                {
                    if (ex is SmartObjectException)
                    {
                        SmartObjectException smoex = ex as SmartObjectException;

                        foreach (SmartObjectExceptionData data in smoex?.BrokerData)
                        {
                            string brokerMessage = data?.Message;
                            // With else if, a message matching Retry-After is not also handled as
                            // a 503.
                            if (!string.IsNullOrEmpty(brokerMessage) && brokerMessage.Contains("Retry-After") && retryCount < retryCountValue)
                            {
                                _loggingService.Log("Retrying after error 429");
                                string[] retryTimeout = brokerMessage.Split(':');
                                retryCount++;
                                System.Threading.Thread.Sleep(Convert.ToInt32(retryTimeout[1]));
                                retryStatus = true;
                            }
                            else if(!string.IsNullOrEmpty(brokerMessage) && brokerMessage.Contains("(503)") && retryCount < retryCountValue)
                            {
                                _loggingService.Log("Retrying after error 503");
                                string[] retryTimeout = brokerMessage.Split(':');
                                retryCount++;
                                System.Threading.Thread.Sleep(500);
                                retryStatus = true;
                            }
                        }

                        if (!retryStatus)
                        {
                            successfulOperation = true;
                            if (inputProperties != null && inputProperties.Count > 0)
                            {
                                string inputPropertiesString = string.Empty;
                                foreach (KeyValuePair<string, string> kvp in inputProperties)
                                {
                                    inputPropertiesString += kvp.Key + ": " + kvp.Value + " ";
                                }
                                string messageString = string.Empty;
                                foreach (SmartObjectExceptionData data in smoex.BrokerData)
                                {
                                    if (!string.IsNullOrEmpty(data.Message))
                                    {
                                        messageString = data.Message;
                                    }
                                }

                                if (string.IsNullOrEmpty(messageString))
                                {
                                    throw new Exception("SmartObjectException occurred with Smartobject name: " + smartobjectName + " ,SmartObject method: "
                                        + methodName + " and Input properties: { " + inputPropertiesString + "}", smoex);
                                }
                                else
                                {
                                    throw new Exception("SmartObjectException occurred with Smartobject name: " + smartobjectName + " ,SmartObject method: "
                                        + methodName + " and Input properties: { " + inputPropertiesString + "} containing error message: " + messageString, smoex);
                                }

                            }
                            else
                            {

                                string messageString = string.Empty;
                                foreach (SmartObjectExceptionData data in smoex.BrokerData)
                                {
                                    if (!string.IsNullOrEmpty(data.Message))
                                    {
                                        messageString = data.Message;
                                    }
                                }

                                if (string.IsNullOrEmpty(messageString))
                                {
                                    throw new Exception("SmartObjectException occurred with Smartobject name: " + smartobjectName + " and SmartObject method: " + methodName, smoex);
                                }
                                else
                                {
                                    throw new Exception("SmartObjectException occurred with Smartobject name: " + smartobjectName + " and SmartObject method: " + methodName + " containing error message: " + messageString, smoex);
                                }
                            }
                        }
                    }
                    else
                    {
                        successfulOperation = true;
                        if (inputProperties != null && inputProperties.Count > 0)
                        {
                            string inputPropertiesString = string.Empty;
                            foreach (KeyValuePair<string, string> kvp in inputProperties)
                            {
                                inputPropertiesString += kvp.Key + ": " + kvp.Value + " ";
                            }
                            throw new Exception("Exception occurred with Smartobject name: " + smartobjectName + " and SmartObject method: "
                                + methodName + " and Input properties: { " + inputPropertiesString + "}", ex);
                        }
                        else
                        {
                            throw new Exception("Exception occurred with Smartobject name: " + smartobjectName + " and SmartObject method: " + methodName, ex);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// List variant of the same retry rules. Inputs go onto ListMethods, the optional filter is
        /// attached to the list method, and the result comes back as a DataTable.
        /// </summary>
        private DataTable ExecuteListSMOwithReturn(string smartobjectName, string methodName, Dictionary<string, string> inputProperties, SourceCode.SmartObjects.Client.Filters.Filter filter = null)
        {
            bool successfulOperation = false;
            int retryCount = 0;

            if (retryCountValue <= 0)
            {
                retryCountValue = 1;
            }

            while (!successfulOperation)
            {
                var retryStatus = false;
                try
                {
                    String smoMethod = methodName;
                    SmartObject so = _soServer.GetSmartObject(smartobjectName);
                    so.MethodToExecute = smoMethod;

                    foreach (var input in inputProperties)
                    {
                        so.ListMethods[smoMethod].InputProperties[input.Key].Value = input.Value;
                    }

                    if (filter != null)
                    {
                        // Attached to the list method before execution, so only rows matching the
                        // filter come back, as with the EndsWith filter on event receiver URLs.
                        so.ListMethods[smoMethod].Filter = filter;
                    }

                    if (isExceptionHandlerEnabled && exceptionArea.Equals(2))
                    {
                        FailureTesting(2);
                    }
                    else if (isExceptionHandlerEnabled && exceptionArea.Equals(3))
                    {
                        FailureTesting(3);
                    }

                    var result = _soServer.ExecuteListDataTable(so);
                    //return to success
                    successfulOperation = true;
                    return result;
                }
                catch (AuthenticationException authEx)
                {
                    successfulOperation = true;
                    if (authEx.ExceptionCode == AuthExceptionCode.OAuthAuthorizationRequired)
                    {
                        System.Diagnostics.Process.Start(authEx.CustomData);
                        MessageBox.Show("Please retry the operation after successful OAuth Authorization.", "OAuth Authorization Required");
                        throw new Exception("Authentication Exception occurred with Smartobject name: " + smartobjectName + " and SmartObject method: " + methodName + " containing error message: OAuth Authorization Required", authEx);
                    }
                    else
                    {
                        throw new Exception("Authentication Exception occurred with Smartobject name: " + smartobjectName + " and SmartObject method: " + methodName, authEx);
                    }

                }
                catch (Exception ex)
                {
                    if (ex is SmartObjectException)
                    {
                        SmartObjectException smoex = ex as SmartObjectException;

                        foreach (SmartObjectExceptionData data in smoex?.BrokerData)
                        {
                            string brokerMessage = data?.Message;
                            if (!string.IsNullOrEmpty(brokerMessage) && brokerMessage.Contains("Retry-After") && retryCount < retryCountValue)
                            {
                                _loggingService.Log("Retrying after error 429");
                                string[] retryTimeout = brokerMessage.Split(':');
                                retryCount++;
                                System.Threading.Thread.Sleep(Convert.ToInt32(retryTimeout[1]));
                                retryStatus = true;
                            }
                            else if (!string.IsNullOrEmpty(brokerMessage) && brokerMessage.Contains("(503)") && retryCount < retryCountValue)
                            {
                                _loggingService.Log("Retrying after error 503");
                                string[] retryTimeout = brokerMessage.Split(':');
                                retryCount++;
                                System.Threading.Thread.Sleep(500);
                                retryStatus = true;
                            }
                        }

                        if (!retryStatus)
                        {
                            successfulOperation = true;
                            if (inputProperties != null && inputProperties.Count > 0)
                            {
                                string inputPropertiesString = string.Empty;
                                foreach (KeyValuePair<string, string> kvp in inputProperties)
                                {
                                    inputPropertiesString += kvp.Key + ": " + kvp.Value + " ";
                                }

                                string messageString = string.Empty;
                                foreach (SmartObjectExceptionData data in smoex.BrokerData)
                                {
                                    if (!string.IsNullOrEmpty(data.Message))
                                    {
                                        messageString = data.Message;
                                    }
                                }

                                if (string.IsNullOrEmpty(messageString))
                                {
                                    throw new Exception("SmartObjectException occurred with Smartobject name: " + smartobjectName + " ,SmartObject method: "
                                        + methodName + " and Input properties: { " + inputPropertiesString + "}", smoex);
                                }
                                else
                                {
                                    throw new Exception("SmartObjectException occurred with Smartobject name: " + smartobjectName + " ,SmartObject method: "
                                        + methodName + " and Input properties: { " + inputPropertiesString + "} containing error message: " + messageString, smoex);
                                }
                            }
                            else
                            {
                                string messageString = string.Empty;
                                foreach (SmartObjectExceptionData data in smoex.BrokerData)
                                {
                                    if (!string.IsNullOrEmpty(data.Message))
                                    {
                                        messageString = data.Message;
                                    }
                                }

                                if (string.IsNullOrEmpty(messageString))
                                {
                                    throw new Exception("SmartObjectException occurred with Smartobject name: " + smartobjectName + " and SmartObject method: " + methodName, smoex);
                                }
                                else
                                {
                                    throw new Exception("SmartObjectException occurred with Smartobject name: " + smartobjectName + " and SmartObject method: " + methodName + " containing error message: " + messageString, smoex);
                                }
                            }
                        }
                    }
                    else
                    {
                        successfulOperation = true;
                        if (inputProperties != null && inputProperties.Count > 0)
                        {
                            string inputPropertiesString = string.Empty;
                            foreach (KeyValuePair<string, string> kvp in inputProperties)
                            {
                                inputPropertiesString += kvp.Key + ": " + kvp.Value + " ";
                            }
                            throw new Exception("Exception occurred with Smartobject name: " + smartobjectName + " and SmartObject method: "
                                + methodName + " and Input properties: { " + inputPropertiesString + "}", ex);
                        }
                        else
                        {
                            if (ex.Message != null || string.IsNullOrEmpty(ex.Message))
                            {
                                throw new Exception("Exception occurred with Smartobject name: " + smartobjectName + " and SmartObject method: " + methodName + " and error message: " + ex.Message, ex);
                            }
                            else
                            {
                                throw new Exception("Exception occurred with Smartobject name: " + smartobjectName + " and SmartObject method: " + methodName, ex);
                            }
                        }
                    }
                }
            }

            return null;
        }
        #endregion Execution SmartObject Methods

        #region SmartObject Calls

        /// <summary>
        /// Clears the webhook details stored on the list's setting; RemoveWebhooks calls it only
        /// after the unsubscribe reported success.
        /// </summary>
        public void UpdateProcessSharePointSettingToNull(string listID)
        {
            Dictionary<string, string> propertyValues = new Dictionary<string, string>();

            propertyValues.Add("ListId", listID);
            ExecuteSMOwithNoReturn("SharePoint_Integration_Workflow_Helper_Methods", "UpdateWebhookDetailsToNull", propertyValues);
        }

        /// <summary>
        /// A null or empty client state is sent as an empty string.
        /// </summary>
        public void UpdateProcessSharePointSetting(string expirationDateTime, string changeToken, string subscriptionId, string listID, string clientState)
        {
            Dictionary<string, string> propertyValues = new Dictionary<string, string>();

            propertyValues.Add("ListId", listID);
            propertyValues.Add("SubscriptionId", subscriptionId);
            propertyValues.Add("ExpirationDateTime", expirationDateTime);
            propertyValues.Add("ChangeToken", changeToken);
            propertyValues.Add("ClientStateValue", string.IsNullOrEmpty(clientState) ? string.Empty : clientState);

            ExecuteSMOwithNoReturn("SharePoint_Integration_Workflow_Helper_Methods", "UpdateWebhookDetails", propertyValues);
        }

        /// <summary>
        /// Backs up and then rewrites two general settings in order. First comes the catalog entry,
        /// whose old value is the app web value, then the app site entry keyed by that app web
        /// value. Each backup is written before its own change, so a failure between the two still
        /// leaves a row to restore.
        /// </summary>
        public void UpdateGeneralSettingsForAppcatalog(string appCatURL, string value)
        {
            CreateLogsMessage("Updating AppCatSiteURL in general settings table (parameter appCatURL : " + appCatURL + ")");

            CreateBackUpFlatListForAppCatSiteRecovery(appCatURL, value);
            UpdateGenralSettingsAppCatSiteUrl(appCatURL, SpfxFeatureGuid);

            CreateLogsMessage("Updating AppSiteUrl in general settings table (parameter value : " + value + ")");

            CreateBackUpFlatListForAppSiteRecovery(value, value);
            UpdateGenralSettingsAppSiteUrl(value, SpfxFeatureGuid);
        }

        /// <summary>
        /// Sends the site URL as SiteURL and the new value as SettingValue. ReadAppSite calls it
        /// with SpfxFeatureGuid as SiteURL and the old value as SettingValue, the reverse of the
        /// pair the migration sends.
        /// </summary>
        private void UpdateGenralSettingsAppSiteUrl(string SiteURL, string value)
        {
            Dictionary<string, string> propertyValues = new Dictionary<string, string>();

            propertyValues.Add("SiteURL", SiteURL);
            propertyValues.Add("SettingValue", value);

            ExecuteSMOwithNoReturn("SharePoint_Integration_Workflow_Helper_Methods", "UpdateGenralSettingsAppSiteUrl", propertyValues);
        }

        /// <summary>
        /// Value identifies the catalog URL and SiteUrlValue is the value to store. Migration
        /// passes SpfxFeatureGuid, and ReadAppCatSite passes the backed-up old value.
        /// </summary>
        private void UpdateGenralSettingsAppCatSiteUrl(string SiteURL, string siteUrlValue)
        {
            Dictionary<string, string> propertyValues = new Dictionary<string, string>();

            propertyValues.Add("Value", SiteURL);
            propertyValues.Add("SiteUrlValue", siteUrlValue);

            ExecuteSMOwithNoReturn("SharePoint_Integration_Workflow_Helper_Methods", "UpdateGenralSettingsAppCatSiteUrl", propertyValues);
        }

        /// <summary>
        /// realmRV replaces the site's app connection value: SpfxFeatureGuid during migration, the
        /// backed-up old value during recovery.
        /// </summary>
        private void UpdateGenralSettingsSiteAppConnection(string SiteURL, string realmRV)
        {
            Dictionary<string, string> propertyValues = new Dictionary<string, string>();

            propertyValues.Add("SiteURL", SiteURL);
            propertyValues.Add("RealmReplaceValue", realmRV);

            ExecuteSMOwithNoReturn("SharePoint_Integration_Workflow_Helper_Methods", "UpdateGenralSettingsSiteAppConnection", propertyValues);
        }

        /// <summary>
        /// Returns the SiteURL output for the given catalog URL. Migrate uses it both to detect an
        /// already updated catalog and as the old value it backs up.
        /// </summary>
        private string GetAppCatSiteURLValue(string SiteURL)
        {
            Dictionary<string, string> propertyValues = new Dictionary<string, string>();
            propertyValues.Add("Value", SiteURL);
            var appCatSiteURLResults = ExecuteSMOwithReturn("SharePoint_Integration_Workflow_Helper_Methods", "GetAppCatSiteURLValue", propertyValues);

            return appCatSiteURLResults.Properties["SiteURL"].Value;
        }

        /// <summary>
        /// The server answers as text. Boolean.Parse accepts only "true" or "false" in any case and
        /// throws on anything else, including an empty value.
        /// </summary>
        private bool CheckIsFormsURLLegacy(string siteURL, string listID, string listContentTypeID)
        {
            Dictionary<string, string> propertyValues = new Dictionary<string, string>();

            propertyValues = new Dictionary<string, string>();
            propertyValues.Add("SiteURL", siteURL);
            propertyValues.Add("ListId", listID);
            propertyValues.Add("ContentTypeID", listContentTypeID);

            var result = ExecuteSMOwithReturn("SharePoint_Integration_Workflow_Helper_Methods", "CheckIsListFormsURLLegacy", propertyValues);

            return Boolean.Parse(result.Properties["IsListFormsURLLegacy"].Value);
        }

        private DataTable GetContentTypes(string siteURL, string ListId)
        {
            Dictionary<string, string> propertyValues = new Dictionary<string, string>();
          

            propertyValues.Add("K2_Int_SiteUrl", siteURL);
            propertyValues.Add("ListId",ListId);

            DataTable discardTable = ExecuteListSMOwithReturn("SharePoint_Integration_Workflow_Helper_Methods", "GetContentTypes", propertyValues);

            return discardTable;
        }

        /// <summary>
        /// Switches form settings for each content type of the list. In migration (isSPFX "true")
        /// only content types whose forms are legacy change. In recovery (isSPFX "false") every
        /// content type does, although the legacy check still runs first for each. With isMigration
        /// each change is backed up before and marked done after, so an interrupted list leaves
        /// status 0 rows.
        /// </summary>
        private void ManageFormsSettingsData(string siteURL, string listID, string isSPFX, bool isMigration = false)
        {
            DataTable contentTypeTable = GetContentTypes(siteURL,listID);

            Dictionary<string, string> propertyValues = new Dictionary<string, string>();

            string state = "init";
            string doSave = "true";

            foreach (DataRow row in contentTypeTable.Rows)
            {
                if (CheckIsFormsURLLegacy(siteURL, listID, row["Content Type ID"].ToString()) || (!Boolean.Parse(isSPFX)))
                {
                    string listContentType = row["Name"].ToString();

                    if (isMigration)
                    {
                        CreateBackUpFlatListForSFRecovery(siteURL, listID, isSPFX, state, listContentType, doSave, false);
                    };

                    propertyValues = new Dictionary<string, string>();
                    propertyValues.Add("K2_Int_ManageFormsXml", state);
                    propertyValues.Add("K2_Int_ListId", listID);
                    propertyValues.Add("K2_Int_SiteUrl", siteURL);
                    propertyValues.Add("ListContentTypeName", listContentType);
                    propertyValues.Add("K2_Int_FormSettingsSaveSettings", doSave);
                    propertyValues.Add("K2_Int_FormSettingsIsSpfx", isSPFX);

                    ExecuteSMOwithNoReturn("SharePoint_Integration_Workflow_Helper_Methods", "ManageFormSettingsData", propertyValues);

                    if (isMigration)
                    {
                        UpdateSmartFormsStatus(runID, "1", listID, siteURL);
                    }
                }
            }
        }

        /// <summary>
        /// Recovery call: isSPFX "false" and no backup rows written.
        /// </summary>
        private void RecoverLegacyForms(string siteUrl, string listID)
        {
            ManageFormsSettingsData(siteUrl, listID, "false");
        }

        /// <summary>
        /// Unsubscribes first and then clears the stored webhook details. A result other than
        /// "Success" throws before the clearing, which ends Recover with a revert failure.
        /// </summary>
        private void RemoveWebhooks(string siteUrl, string listID, string subscriptionId)
        {
            Dictionary<string, string> propertyValues = new Dictionary<string, string>();

            propertyValues = new Dictionary<string, string>();
            propertyValues.Add("SiteURL", siteUrl);
            propertyValues.Add("ListId", listID);
            propertyValues.Add("SubscriptionId", subscriptionId);

            SmartObject removeResult = ExecuteSMOwithReturn("SharePoint_Integration_Workflow_Helper_Methods", "UnSubscribeListWebhooks", propertyValues);

            if (removeResult.Properties["k2_Int_Result"]?.Value != "Success")
            {
                throw new Exception("Webhook did not remove successfully");
            }

            UpdateProcessSharePointSettingToNull(listID);
        }

        /// <summary>
        /// Uses the same filter as Migrate, so true means at least one receiver pointing at the
        /// event service is still registered on the list.
        /// </summary>
        private bool CheckIfRERExists(string siteUrl, string listID)
        {
            SiteUrlManager siteUrlManager = new SiteUrlManager();
            siteUrlManager.Core = this;
            siteUrlManager.PopulateManager(siteUrl);

            Dictionary<string, string> propertyValues = new Dictionary<string, string>();
            propertyValues = new Dictionary<string, string>();
            propertyValues.Add("ListId", listID);
            propertyValues.Add("K2_Int_SubSiteRelativeUrl", siteUrlManager.SubSiteRelativeUrl);

            SourceCode.SmartObjects.Client.Filters.PropertyExpression propertyExpression = new SourceCode.SmartObjects.Client.Filters.PropertyExpression("RemoteEventReceiverURL", SourceCode.SmartObjects.Client.PropertyType.Text);
            SourceCode.SmartObjects.Client.Filters.ValueExpression valueExpression = new SourceCode.SmartObjects.Client.Filters.ValueExpression("SP15EventService/RemoteEventService.svc", SourceCode.SmartObjects.Client.PropertyType.Text);
            SourceCode.SmartObjects.Client.Filters.EndsWith endsWithFilter = new SourceCode.SmartObjects.Client.Filters.EndsWith(propertyExpression, valueExpression);

            DataTable remoteReceiverURLTable = ExecuteListSMOwithReturn(GenerateManagmentSmartObjectSystemName(siteUrlManager.InstanceSiteUrl, ManagmentSmartObjectType.Event), "GetEventReceivers", propertyValues, endsWithFilter);

            if (remoteReceiverURLTable.Rows.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True when the server returns a non-empty SubscriptionId for that subscription.
        /// </summary>
        private bool CheckIfWebhookExists(string siteUrl, string listID, string subscriptionId)
        {
            Dictionary<string, string> propertyValues = new Dictionary<string, string>();

            propertyValues = new Dictionary<string, string>();
            propertyValues.Add("SiteURL", siteUrl);
            propertyValues.Add("listID", listID);
            propertyValues.Add("SubscriptionId", subscriptionId);

            var subscriptionDetails = ExecuteSMOwithReturn("SharePoint_Integration_Workflow_Helper_Methods", "GetWebhookSubscriptionDetails", propertyValues);

            if (!string.IsNullOrEmpty(subscriptionDetails.Properties["SubscriptionId"]?.Value))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when the list's form settings report K2_Int_FormSettingsIsSpfx as "False".
        /// </summary>
        private bool CheckIfLegacyFormExists(string siteUrl, string listID)
        {
            Dictionary<string, string> propertyValues = new Dictionary<string, string>();

            propertyValues = new Dictionary<string, string>();
            propertyValues.Add("K2_Int_SiteUrl", siteUrl);
            propertyValues.Add("K2_Int_ListId", listID);


            var manageFormsResult = ExecuteSMOwithReturn("SharePoint_Integration_Workflow_Helper_Methods", "GetSharePointListFormsUrl", propertyValues);

            if (manageFormsResult.Properties["K2_Int_FormSettingsIsSpfx"]?.Value == Boolean.FalseString)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Registers the receiver type again at the saved URL and resets the event's webhook flag
        /// to "0". Records with type "1111" are skipped entirely, and empty extra data is sent as a
        /// single space.
        /// </summary>
        private void ReAddRERs(string siteUrl, string listID, string remoteReceiverTypes, string remoteEventReceiverURL, string extraData, string settingId)
        {
            Dictionary<string, string> propertyValues = new Dictionary<string, string>();

            SiteUrlManager siteUrlManager = new SiteUrlManager();
            siteUrlManager.Core = this;
            siteUrlManager.PopulateManager(siteUrl);

            if (remoteReceiverTypes != "1111")
            {
                propertyValues = new Dictionary<string, string>();
                propertyValues.Add("ListId", listID);
                propertyValues.Add("K2_Int_SubSiteRelativeUrl", siteUrlManager.SubSiteRelativeUrl);
                propertyValues.Add("RemoteReceiverTypes", remoteReceiverTypes);
                propertyValues.Add("RemoteEventReceiverURL", remoteEventReceiverURL);

                if (string.IsNullOrEmpty(extraData))
                {
                    propertyValues.Add("ExtraData", " ");

                }
                else
                {
                    propertyValues.Add("ExtraData", extraData);
                }

                ExecuteSMOwithNoReturn(GenerateManagmentSmartObjectSystemName(siteUrlManager.InstanceSiteUrl, ManagmentSmartObjectType.Event), "RegisterEvent", propertyValues);

                UpdateProcessSharePointWorkflowEvent(settingId, "0");
            }
        }

        /// <summary>
        /// Status "1" means the receiver was removed, so it is re-added and marked "3". Status "0"
        /// means the backup was written but removal was not confirmed, so it is re-added only when
        /// no matching receiver is found. Rows already at "3" are left alone, so repeating a
        /// recovery does not register twice.
        /// </summary>
        private void ReadRERs(RERRecovery rERRecovery)
        {
            if (rERRecovery != null)
            {
                if (rERRecovery.Status == "1")
                {
                    CreateLogsMessage("ReAdding RER's for Site : " + rERRecovery.SiteURL + " ListID: " + rERRecovery.ListID + " RERTypes: " + rERRecovery.RemoteReceiverTypes + "  RERURL's " + rERRecovery.RemoteReceiverURL);
                    ReAddRERs(rERRecovery.SiteURL, rERRecovery.ListID, rERRecovery.RemoteReceiverTypes, rERRecovery.RemoteReceiverURL, rERRecovery.ExtraData, rERRecovery.SettingID);
                    UpdateUpateRERStatus(rERRecovery.RunID, "3", rERRecovery.SiteURL, rERRecovery.ListID, rERRecovery.SettingID);
                }

                if (rERRecovery.Status == "0" && !CheckIfRERExists(rERRecovery.SiteURL, rERRecovery.ListID))
                {
                    CreateLogsMessage("ReAdding RER's for Site : " + rERRecovery.SiteURL + " ListID: " + rERRecovery.ListID + " RERTypes: " + rERRecovery.RemoteReceiverTypes + "  RERURL's " + rERRecovery.RemoteReceiverURL);
                    ReAddRERs(rERRecovery.SiteURL, rERRecovery.ListID, rERRecovery.RemoteReceiverTypes, rERRecovery.RemoteReceiverURL, rERRecovery.ExtraData, rERRecovery.SettingID);
                    UpdateUpateRERStatus(rERRecovery.RunID, "3", rERRecovery.SiteURL, rERRecovery.ListID, rERRecovery.SettingID);
                }
            }
        }

        /// <summary>
        /// Rows with an empty SubID are ignored. Status "1" rows are removed directly, status "0"
        /// rows only when the server still reports the subscription, and both end marked "3".
        /// </summary>
        private void ReadWebhooks(WebhookRecovery webhookRecovery)
        {
            if (webhookRecovery != null)
            {
                if (!string.IsNullOrEmpty(webhookRecovery.SubID))
                {
                    if (webhookRecovery.Status == "1")
                    {
                        CreateLogsMessage("Removing webhooks for Site : " + webhookRecovery.SiteURL + " ListID: " + webhookRecovery.ListID + " subID: " + webhookRecovery.SubID);
                        RemoveWebhooks(webhookRecovery.SiteURL, webhookRecovery.ListID, webhookRecovery.SubID);
                        UpdateWebhookStatus(webhookRecovery.RunID, "3", webhookRecovery.ListID, webhookRecovery.SubID, webhookRecovery.SiteURL);
                        CreateLogsMessage("Removing webhooks for Site : " + webhookRecovery.SiteURL + " ListID: " + webhookRecovery.ListID + " subID: " + webhookRecovery.SubID + " is completed");
                    }

                    if (webhookRecovery.Status == "0" && CheckIfWebhookExists(webhookRecovery.SiteURL, webhookRecovery.ListID, webhookRecovery.SubID))
                    {
                        CreateLogsMessage("Removing webhooks for Site : " + webhookRecovery.SiteURL + " ListID: " + webhookRecovery.ListID + " subID: " + webhookRecovery.SubID);
                        RemoveWebhooks(webhookRecovery.SiteURL, webhookRecovery.ListID, webhookRecovery.SubID);
                        UpdateWebhookStatus(webhookRecovery.RunID, "3", webhookRecovery.ListID, webhookRecovery.SubID, webhookRecovery.SiteURL);
                        CreateLogsMessage("Removing webhooks for Site : " + webhookRecovery.SiteURL + " ListID: " + webhookRecovery.ListID + " subID: " + webhookRecovery.SubID + " is completed");
                    }
                }
            }
        }

        /// <summary>
        /// Status "1" rows are restored and marked "3". Status "0" rows are restored only when
        /// CheckIfLegacyFormExists returns true. Only the status "1" branch notifies the UI.
        /// </summary>
        private void ReadSF(SmartFormsRecovery smartFormsRecovery)
        {
            if (smartFormsRecovery != null)
            {
                if (smartFormsRecovery.Status == "1")
                {
                    CreateLogsMessage("Recover legacy form urls");
                    _messenger.Send(new SiteMigrationRecoverMessage(smartFormsRecovery.SiteURL));
                    RecoverLegacyForms(smartFormsRecovery.SiteURL, smartFormsRecovery.ListID);
                    UpdateSmartFormsStatus(smartFormsRecovery.RunID, "3", smartFormsRecovery.ListID, smartFormsRecovery.SiteURL);
                }

                if (smartFormsRecovery.Status == "0" && CheckIfLegacyFormExists(smartFormsRecovery.SiteURL, smartFormsRecovery.ListID))
                {
                    CreateLogsMessage("Recover legacy form urls");
                    RecoverLegacyForms(smartFormsRecovery.SiteURL, smartFormsRecovery.ListID);
                    UpdateSmartFormsStatus(smartFormsRecovery.RunID, "3", smartFormsRecovery.ListID, smartFormsRecovery.SiteURL);
                }
            }
        }

        /// <summary>
        /// Writes the backed-up value back into the catalog setting. A null entry, from a run that
        /// never changed the catalog, only logs.
        /// </summary>
        private void ReadAppCatSite(AppCatSiteRecovery appCatSiteRecovery)
        {
            CreateLogsMessage("Recover legacy app cat site settings");
            if (appCatSiteRecovery != null)
            {
                _messenger.Send(new SiteMigrationRecoverMessage(appCatSiteRecovery.AppCatSiteURL));
                UpdateGenralSettingsAppCatSiteUrl(appCatSiteRecovery.AppCatSiteURL, appCatSiteRecovery.RealmSub);
            }
        }

        /// <summary>
        /// Passes SpfxFeatureGuid as SiteURL and the old value as SettingValue, the reverse of the
        /// pair the migration sent for the app site setting.
        /// </summary>
        private void ReadAppSite(AppSiteRecovery appSiteRecovery)
        {
            CreateLogsMessage("Recover legacy app site settings");
            if (appSiteRecovery != null)
            {
                UpdateGenralSettingsAppSiteUrl(SpfxFeatureGuid, appSiteRecovery.RealmSub);
            }
        }

        /// <summary>
        /// Restores one site's app connection to its backed-up old value; a null entry only logs.
        /// </summary>
        private void ReadAppCon(AppConnectionRecovery appConnectionRecovery)
        {
            CreateLogsMessage("Recover legacy app site settings");
            if (appConnectionRecovery != null)
            {
                UpdateGenralSettingsSiteAppConnection(appConnectionRecovery.SiteURL, appConnectionRecovery.OldValue);
            }
        }

        /// <summary>
        /// Same check as IsSPFXAppDeployedToAllSites, but against the legacy app details for the
        /// catalog URL found in the general settings.
        /// </summary>
        private bool LegacySPAppExist()
        {
            var legacyAppCatUrl = GetSharePointOnlineAppcatalogUrl();
            Dictionary<string, string> propertyValues = new Dictionary<string, string>();

            propertyValues.Add("SiteURL", legacyAppCatUrl);
            SmartObject legacySPFXAppDetails = ExecuteSMOwithReturn("SharePoint_Integration_Workflow_Helper_Methods", "GetLegacyK2SPAppDetails", propertyValues);

            if (!string.IsNullOrEmpty(legacySPFXAppDetails.Properties["Deployed"].Value)
                && Boolean.Parse(legacySPFXAppDetails.Properties["Deployed"].Value)
                && legacySPFXAppDetails.Properties["k2_Int_Result"].Value == "Success")
            {
                return true;
            }
            return false;
        }
        #endregion SmartObject Calls

        #region OwnRecovery

        /// <summary>
        /// Reverts every recorded run in the order GetRunLogs returns them and stops at the first
        /// run whose revert fails. RevertMessage is sent only when all reverts succeeded and the
        /// call did not come from Migrate's RetryAll. A failure sends RevertFailedMessage instead.
        /// </summary>
        public void ExecuteRecoverAll()
        {
            var allruns = SqliteDataBaseAccess.GetRunLogs();

            foreach(var item in allruns)
            {
                Recover(item.RunID);
                
                if (_revertFailed)
                {
                    break;
                }
            }

            if (!_retryAll && !_revertFailed)
            {
                _messenger.Send(new RevertMessage());
            } else if (_revertFailed)
            {
                _messenger.Send(new RevertFailedMessage());
            }
        }

        /// <summary>
        /// Undoes one run, or with siteUrl just that site's part of it, in a fixed order. First
        /// come the app catalog and app site settings (whole run only), then app connections, form
        /// settings, webhooks and event receivers, then the feature flags (whole run only). Errors
        /// are not rethrown: they are logged and shown in a message box, they mark every site of
        /// the run "Revert failed", and they set _revertFailed.
        /// </summary>
        public void Recover(string runID, string siteUrl = null)
        {
            if (isExceptionHandlerEnabled)
            {
                // Nothing in the class sets it back to false, so once a recovery has run, later
                // migrations on this instance skip the area 1, 5, 6 and 7 injections.
                recoverEnabled = true;
            }

            CreateLogsMessage("Starting recover process");

            try
            {
                if (string.IsNullOrEmpty(siteUrl))
                {
                    // Site mode skips these because the catalog and app site settings belong to
                    // the whole run, not to one site.
                    var appCatSiteRecovery = SqliteDataBaseAccess.GetAppCatSiteRecoveryEntries(runID);
                    CreateLogsMessage("Executing recovery process for app cat site settings");
                    ReadAppCatSite(appCatSiteRecovery);

                    var appSiteRecovery = SqliteDataBaseAccess.GetAppSiteRecoveryEntries(runID);
                    CreateLogsMessage("Executing recovery process for app site settings");
                    ReadAppSite(appSiteRecovery);
                }

                if (string.IsNullOrEmpty(siteUrl))
                {
                    var appConnectionRecoveryList = SqliteDataBaseAccess.GetAppConnectionRecoveryEntries(runID);
                    CreateLogsMessage("Executing recovery process for app con settings");
                    foreach (var appConnectionRecovery in appConnectionRecoveryList)
                    {
                        ReadAppCon(appConnectionRecovery);
                    }
                }
                else
                {
                    var appConnectionRecoveryList = SqliteDataBaseAccess.GetAppConnectionRecoveryEntries(runID,siteUrl);
                    CreateLogsMessage("Executing recovery process for app con settings");
                    // In site mode a single app connection entry is read for the site; ReadAppCon
                    // ignores a null one.
                    ReadAppCon(appConnectionRecoveryList);
                }

                if (string.IsNullOrEmpty(siteUrl))
                {
                    List<SmartFormsRecovery> smartFormsRecoveryList = SqliteDataBaseAccess.GetSmartFormsRecoveryEntries(runID);
                    CreateLogsMessage("Executing recovery process for new, edit and display form urls");
                    foreach (SmartFormsRecovery smartFormsRecovery in smartFormsRecoveryList)
                    {
                        ReadSF(smartFormsRecovery);
                    }

                }
                else
                {
                    var smartFormsRecoveryList = SqliteDataBaseAccess.GetSmartFormsRecoveryEntries(runID, siteUrl);
                    CreateLogsMessage("Executing recovery process for new, edit and display form urls");
                    foreach (var smartFormsRecovery in smartFormsRecoveryList)
                    {
                        ReadSF(smartFormsRecovery);
                    }
                }

                //Remove Webhooks
                if (string.IsNullOrEmpty(siteUrl))
                {
                    List<WebhookRecovery> WebhookRecoveryList = SqliteDataBaseAccess.GetWebhookRecoveryEntries(runID);
                    CreateLogsMessage("Executing recovery process for removing webhooks");
                    foreach (WebhookRecovery webhookRecovery in WebhookRecoveryList)
                    {
                        // Placeholder rows were written before any subscription existed, so there
                        // is nothing to unsubscribe.
                        if (webhookRecovery.SubID != "notCreatedYet")
                        {
                            ReadWebhooks(webhookRecovery);
                        }
                    }
                }
                else
                {
                    var WebhookRecoveryList = SqliteDataBaseAccess.GetWebhookRecoveryEntries(runID, siteUrl);
                    CreateLogsMessage("Executing recovery process for removing webhooks");
                    foreach (var webhookRecovery in WebhookRecoveryList)
                    {
                        if(webhookRecovery.SubID != "notCreatedYet")
                        {
                            ReadWebhooks(webhookRecovery);
                        }
                    }
                }


                //Readd RER's
                if (string.IsNullOrEmpty(siteUrl))
                {
                    List<RERRecovery> RERRecoveryList = SqliteDataBaseAccess.GetRERRecoveryEntries(runID);
                    CreateLogsMessage("Executing recovery process for re-adding remote event receivers");
                    foreach (RERRecovery rERRecovery in RERRecoveryList)
                    {
                        ReadRERs(rERRecovery);
                    }
                }
                else
                {
                    var RERRecoveryList = SqliteDataBaseAccess.GetRERRecoveryEntries(runID, siteUrl);
                    CreateLogsMessage("Executing recovery process for re-adding remote event receivers");
                    foreach (var rERRecovery in RERRecoveryList)
                    {
                        ReadRERs(rERRecovery);
                    }
                }


                // The feature flags are shared by all sites, so they are reset only when a whole
                // run is reverted; a single-site revert leaves them on for the other sites.
                if (string.IsNullOrEmpty(siteUrl))
                {
                    ExecuteRecoverFlags();

                    CreateLogsMessage("All SharePoint values have been reset");
                    UpdateRunLogStatusBulk(runID, SiteMigrationReverted);
                }
                else
                {
                    CreateLogsMessage("Sharepoint settings for " + siteUrl + " has been reset");
                    UpdateRunLogStatus(runID, siteUrl, SiteMigrationReverted);
                    _messenger.Send(new SiteMigrationRecoverMessage(siteUrl));

                }

            }
            catch(Exception ex)
            {
                CreateLogsMessage("There was an error resetting the SharePoint values. Error : "+ ex.Message, 1);

                MessageBox.Show("There was an error resetting the SharePoint values", "Migration Tool Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Marks the whole run as failed even when only one site was being reverted.
                UpdateRunLogStatusBulk(runID, SiteMigrationRevertedfailed);
                _revertFailed = true;


            }
        }

        /// <summary>
        /// Runs the same full revert of all recorded runs as ExecuteRecoverAll.
        /// </summary>
        private void btnRecover_Click(object sender, EventArgs e)
        {
            ExecuteRecoverAll();
        }
        #endregion

        #region ManagingFlags
        /// <summary>
        /// Called only after every site succeeded. It switches both feature flags on and marks the
        /// service type as a feature, and ExecuteRecoverFlags undoes the same three settings.
        /// </summary>
        private void ExecutePostMigrationActions()
        {
            CreateLogsMessage("Setting feature flags...");
            SetFlags("Webhooks", "true");
            SetFlags("SPOnlineModernForms", "true");
            SetServiceTypeIsFeature(true);
            CreateLogsMessage("Setting feature flags completed.");
        }

        private void ExecuteRecoverFlags()
        {
            CreateLogsMessage("Resetting feature flags...");
            SetFlags("Webhooks", "false");
            SetFlags("SPOnlineModernForms", "false");
            SetServiceTypeIsFeature(false);
            CreateLogsMessage("Resetting feature flags completed.");
        }

        /// <summary>
        /// Sets one named feature flag; the state is passed as text, "true" or "false".
        /// </summary>
        public void SetFlags(string feature, string state)
        {
            Dictionary<string, string> properties = new Dictionary<string, string>();
            properties.Add("FeatureName", feature);
            properties.Add("IsActive", state);
            ExecuteSMOwithNoReturn("SharePoint_Integration_Workflow_Helper_Methods", "SetFeatureStatus", properties);
        }

        /// <summary>
        /// isFeature.ToString() sends "True" or "False"; the service type GUID is fixed.
        /// </summary>
        public void SetServiceTypeIsFeature(bool isFeature = true)
        {
            Dictionary<string, string> properties = new Dictionary<string, string>();
            properties.Add("ServiceTypeGuid", "88B2A503-EA7C-479C-804E-AC2EC96D75BC");
            properties.Add("IsFeature", isFeature.ToString());
            ExecuteSMOwithNoReturn("SharePoint_Integration_Workflow_Helper_Methods", "SetServiceTypeIsFeature", properties);
        }
        #endregion


        #region Testing Methods
        /// <summary>
        /// Fault injection keyed by exceptionArea. Area 1 throws a plain exception. Area 2 throws a
        /// SmartObjectException whose broker message has neither retry marker, so it fails without
        /// retrying. Area 3 throws an AuthenticationException that is not OAuthAuthorizationRequired, so no
        /// browser opens. Areas 4, 6 and 7 set a nonexistent site and a random list ID, which
        /// callers substitute into the row. Area 5 sets only the site. Area 8 throws an IOException
        /// once per instance.
        /// </summary>
        public void FailureTesting(int flag)
        {
            // Area 1 is called at the start of Scan and Migrate, and areas 2 and 3 in every
            // Execute wrapper. Area 4 is called in PopulateUI, and areas 5, 6 and 7 at the row,
            // subscription and form steps of Migrate. Area 8 is called in CreateLogsMessage. Only
            // areas 1, 2, 3 and 8 throw here; the others just set values that their callers
            // substitute.
            if (flag.Equals(1))
            {
                throw new Exception("General Exception for Testing");
            }

            if (flag.Equals(2))
            {
                throw new SmartObjectException(SmartObjectClientServer.GetExceptionData("<brokerpackage><result successful=\"false\"><serviceinstances><serviceinstance name=\"SharePointMigrationTesting\" guid=\"71810da1-81e2-4f22-8cf2-4011dacfdf43\"><messages><message severity=\"Error\">SMO Exception Testing'.</message></messages></serviceinstance></serviceinstances></result></brokerpackage>"));
            }


            if (flag.Equals(3))
            {
                throw new AuthenticationException("", "Auth Test Exception", AuthExceptionCode.OAuthException, "Auth Test Exception");
            }

            if (flag.Equals(4) || flag.Equals(6) || flag.Equals(7))
            {
                exceptionSiteURL = "https://fakeUPN.sharepoint.com/sites/exceptionTestList";
                exceptionListID = Guid.NewGuid().ToString();
            }

            if (flag.Equals(5))
            {
                exceptionSiteURL = "https://fakeUPN.sharepoint.com/sites/exceptionTestList";
            }

            if(flag.Equals(8))
            {

                if(!IOexception)
                {
                    IOexception = true;
                    throw new IOException("One or more errors occurred",
                        new Exception("The process cannot access the file 'TestLog.txt'"));
                }
       
            }
        }
            #endregion
        #endregion OwnRecovery

        /// <summary>
        /// The member names are written into each file log line, for example "... : Warning
        /// message".
        /// </summary>
        public enum LogTypeString
        {
            Info,
            Error,
            Warning
        }
    }
}
