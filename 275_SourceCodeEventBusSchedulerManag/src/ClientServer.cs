/*
 * Serves schedule management requests for the event bus scheduler by calling stored procedures
 * through Dac and turning the result rows into Schedule objects. The host calls Init first, which
 * sets the static logger and security manager that logMessage and GetUserName rely on.
 * RegisterSession stores the session cookie in a static field, so every instance shares it. Reads
 * turn criteria into a parameter list, load the data reader into a DataTable and map each row
 * through doGetSchedule. Each update opens a fresh Dac, runs one procedure and returns true once
 * it completes.
 */
using System;
using System.Text;
using System.Security;
using System.Collections.Generic;
using System.Collections;
using SourceCode.Hosting;
using SourceCode.Hosting.Server;
using SourceCode.Hosting.Service;
using SourceCode.Hosting.Server.Interfaces;
using System.Data;
using System.Data.SqlClient;
using SourceCode.Data;
using System.Security.Cryptography;
using SourceCode.HostClientAPI;
using SourceCode.Logging;
using SourceCode.EventBus.Scheduler.Management;

namespace SourceCode.EventBus.Scheduler.ManagementServer
{
    public class ClientServer: IHostableServer
	{
        #region public static Logger _logger = null;

        /// <summary>
        /// Static, so all instances and the static read methods share it. It stays null until Init
        /// runs, and logMessage skips logging while it is null.
        /// </summary>
        public static Logger _logger = null;

        #endregion

        #region private static ISecurityManager _securityManager = null;

        private static ISecurityManager _securityManager = null;

        #endregion

        #region private RSACryptoServiceProvider _RSACSP;

        private RSACryptoServiceProvider _RSACSP;

        #endregion

        #region private static string _sessionCookie = "";

        /// <summary>
        /// Held statically, so the latest RegisterSession call on any instance decides which
        /// session GetUserName looks up.
        /// </summary>
        private static string _sessionCookie = "";

        #endregion

        #region Helpful routines - CreateDac (private)

        private const string CLASSNAME = "SourceCode.EventBus.Scheduler.ManagementServer.ClientServer";

        private const string _connectionName = "EventBusSchedulerDB";

        /// <summary>
        /// Each call builds a new Dac on the named connection, and every caller wraps it in using
        /// so it is disposed after one operation.
        /// </summary>
        private static Dac CreateDac()
        {
            return new Dac(_connectionName);
        }

        #endregion

        #region public void RegisterRSAKeyPair(string XMLKeyPair, int KeySize)

        /// <summary>
        /// Loads the supplied XML key pair into an RSA provider kept in the machine key store,
        /// replacing any provider set by an earlier call. The key material imported from the XML
        /// takes over from the size given to the constructor.
        /// </summary>
        public void RegisterRSAKeyPair(string XMLKeyPair, int KeySize)
        {
            CspParameters cspp = new CspParameters();
            cspp.Flags = CspProviderFlags.UseMachineKeyStore;
            _RSACSP = new RSACryptoServiceProvider(KeySize, cspp);
            _RSACSP.FromXmlString(XMLKeyPair);

            //Convert Key to SHA-256 hash
            SHA256 sha256Hasher = SHA256.Create();
            byte[] hashedBytes = Encoding.ASCII.GetBytes(XMLKeyPair);
            hashedBytes = sha256Hasher.ComputeHash(hashedBytes);
        }

        #endregion
        #region public void RegisterSession(string SessionCookie)

        public void RegisterSession(string SessionCookie)
        {
            _sessionCookie = SessionCookie;
        }

        #endregion

        #region public bool RequiresAuthenticaton()

        /// <summary>
        /// The answer is fixed at true for every session.
        /// </summary>
        public bool RequiresAuthenticaton()
        {
            return true;
        }

        #endregion

        #region Initialize

        /// <summary>
        /// A hosted Logger is reused when the host offers one; otherwise a new Logger is created,
        /// so _logger is never null after Init. The security manager comes from the server context
        /// and must be set before GetUserName can run.
        /// </summary>
        public void Init(IServiceMarshalling ServiceMarshalling, IServerMarshaling ServerMarshaling)
        {
            if (ServiceMarshalling.IsServiceHosted(typeof(Logger).ToString()))
            {
                _logger = (Logger)ServiceMarshalling.GetHostedService(typeof(Logger).ToString());
            }
            if (_logger == null)
            {
                _logger = new Logger();
            }

            _securityManager = ServerMarshaling.GetSecurityManagerContext();
        }

        #endregion
        #region Release (UnLoad)
        public void Unload()
        {
        }
        #endregion

        /// <summary>
        /// Returns null, not an empty collection, when the procedure yields no rows.
        /// </summary>
        public static Schedules GetSchedules(ScheduleCriteria criteria) 
        {
            logMessage("SourceCode.EventBus.Scheduler.ManagementServer.ClientServer.GetSchedules", 0x1c23, "GetSchedules");

            HashSet<string> columnHash = new HashSet<string>();
            List<object> @params = new List<object>();
            // Parameters alternate name then value. For example, a filter Name = 'Daily' with a
            // Name ascending sort gives ["Name", "Daily", "SortSQL", "[Name] Asc"].
            if (criteria != null)
            {
                if (criteria.FilterFields != null)
                {
                    foreach (ScheduleCriteria.Filter filter in criteria.FilterFields)
                    {
                        // HashSet.Add returns false for a field already seen, so only the first
                        // filter on each field is sent and later duplicates are dropped.
                        if (columnHash.Add(filter.FilterField.ToString()))
                        {
                            @params.Add(filter.FilterField.ToString());
                            @params.Add(filter.Value);
                        }
                    }
                }
                if ((criteria.SortFields != null) && (criteria.SortFields.Count > 0))
                {
                    string strSummaryText = "";
                    foreach (ScheduleCriteria.Sort sort in criteria.SortFields)
                    {
                        // Any sort order whose text is not exactly "Ascending" becomes Desc.
                        // Sorting Name Ascending then LastRunDate Descending builds "[Name]
                        // Asc,[LastRunDate] Desc," before the trailing comma is trimmed.
                        strSummaryText = strSummaryText + string.Format("[{0}] {1},", sort.SortField.ToString(), sort.SortOrder.ToString() == "Ascending" ? "Asc" : "Desc");
                    }
                    if (strSummaryText.EndsWith(","))
                    {
                        strSummaryText = strSummaryText.TrimEnd(new char[] { ',' });
                    }
                    // The whole sort text goes as one SortSQL parameter, added only when at least
                    // one sort field exists.
                    @params.Add("SortSQL");
                    @params.Add(strSummaryText);
                }
            }
			using (DataTable datatable = new DataTable())
			{
                using (Dac dac = CreateDac())
				{
                    using (var datareader = dac.ExecuteReader("[EventBus].[mGetSchedules]", (IEnumerable<object>)@params))
					{
						// Loading into a DataTable lets the reader and Dac be disposed before the
						// rows are mapped.
						datatable.Load(datareader, LoadOption.OverwriteChanges);
					}
				}
				if ((datatable != null) && (datatable.Rows.Count > 0))
				{
                    Schedules schedules = new Schedules();
					foreach (DataRow dataRow in datatable.Rows)
					{
						// TotalCount is copied from a row only while it is still -1, so the first
						// row sets it and later rows leave it alone.
						if (schedules.TotalCount == -1)
						{
							schedules.TotalCount = (int)dataRow["TotalCount"];
						}
						schedules.Add(doGetSchedule(dataRow));
					}
					return schedules;
				}
			}
			return null;
		}
        
        /// <summary>
        /// Maps only the first row if the procedure returns several, and returns null when there
        /// are none.
        /// </summary>
        public static Schedule GetSchedule(int scheduleID)
        {
            logMessage("SourceCode.EventBus.Scheduler.ManagementServer.ClientServer.GetSchedule", 0x1c23, "GetSchedule");

            using (DataTable table = new DataTable())
            {
                using (Dac dac = CreateDac())
                {
                    using (var reader = dac.ExecuteReader("[EventBus].[mGetSchedule]", new object[] { "ScheduleID", scheduleID }))
                    {
                        table.Load(reader, LoadOption.OverwriteChanges);
                    }
                }
                if ((table != null) && (table.Rows.Count > 0))
                {
                    return doGetSchedule(table.Rows[0]);
                }
                return null;
            }
        }

        /// <summary>
        /// Returns true whenever the procedure call returns without throwing; errors from Dac reach
        /// the caller as exceptions rather than as false.
        /// </summary>
        public bool RenameSchedule(int id, string name)
        {
            logMessage("SourceCode.EventBus.Scheduler.ManagementServer.ClientServer.RenameSchedule", 0x1c23, "RenameSchedule");
            using (Dac dac = CreateDac())
            {
                dac.ExecuteNonQuery("[Eventbus].[mRenameSchedule]", new object[] { "ID", id, "Name", name });
            }

            return true;
        }

        public bool ChangeScheduleDescription(int id, string description)
        {
            logMessage("SourceCode.EventBus.Scheduler.ManagementServer.ClientServer.ChangeScheduleDescription", 0x1c23, "ChangeScheduleDescription");
            using (Dac dac = CreateDac())
            {
                dac.ExecuteNonQuery("[Eventbus].[mChangeScheduleDescription]", new object[] { "ID", id, "Description", description });
            }
            return true;
        }
        
        /// <summary>
        /// Only the flag is changed here; unlike EnableSchedule, no schedule instance is created or
        /// removed.
        /// </summary>
        public bool DisableSchedule(int id)
        {
            logMessage("SourceCode.EventBus.Scheduler.ManagementServer.ClientServer.DisableSchedule", 0x1c23, "DisableSchedule");
            using (Dac dac = CreateDac())
            {
                dac.ExecuteNonQuery("[Eventbus].[mDisableSchedule]", new object[] { "ID", id });
            }
            return true;
        }
        
        public bool EnableSchedule(int id)
        {
            logMessage("SourceCode.EventBus.Scheduler.ManagementServer.ClientServer.EnableSchedule", 0x1c23, "EnableSchedule");

            // The next run date comes from the current schedule definition, and an instance for
            // that date is created before the enabled flag is set. If either admin call throws,
            // the enable procedure never runs and the schedule keeps its state.
            DateTime nextRunDate = SourceCode.EventBus.Scheduler.ScheduleAdmin.Admin.GetSchedule(id).GetNextExecutionDate();
            SourceCode.EventBus.Scheduler.ScheduleAdmin.Admin.CreateScheduleInstance(id, nextRunDate);
            using (Dac dac = CreateDac())
            {
                dac.ExecuteNonQuery("[Eventbus].[mEnableSchedule]", new object[] { "ID", id });
            }
            return true;
        }
        
        public bool DeleteSchedule(int id)
        {
            logMessage("SourceCode.EventBus.Scheduler.ManagementServer.ClientServer.DeleteSchedule", 0x1c23, "DeleteSchedule");
            using (Dac dac = CreateDac())
            {
                dac.ExecuteNonQuery("[Eventbus].[mDeleteSchedule]", new object[] { "ID", id });
            }
            return true;
        }
        
        /// <summary>
        /// Maps one joined result row to a Schedule. The common columns are always read, then only
        /// the pattern columns for the row's recurrence type. Column names must match the
        /// procedure's result set exactly as spelled here, and a DBNull in any column cast directly
        /// throws InvalidCastException.
        /// </summary>
        private static Schedule doGetSchedule(DataRow dataRow)
        {
            Schedule Schedule = new Schedule(0);
            // The recurrence type ID goes to the constructor, and the switch below branches on
            // RecurrenceTypeID, so the type is fixed before any pattern field is filled.
            Schedule = new Schedule((int)dataRow["RecurenceTypeID"]);
            Schedule.ID = (int)dataRow["ScheduleID"];
            Schedule.Name = (string)dataRow["Name"];
            Schedule.Description = (string)dataRow["Description"];
            Schedule.RecurrencePatternID = (int)dataRow["RecurencePatternID"];
            Schedule.RecurrenceRangeID = (int)dataRow["RecurenceRangeID"];
            // DBNull.ToString() is an empty string, so a NULL LastRunDate becomes
            // DateTime.MinValue.
            Schedule.LastRunDate = ((dataRow["LastRunDate"] == null) || (dataRow["LastRunDate"].ToString() == "")) ? DateTime.MinValue : ((DateTime)dataRow["LastRunDate"]);
            Schedule.SuccessfulCount = (int)dataRow["SuccessfulCount"];
            Schedule.FailedCount = (int)dataRow["FailedCount"];
            Schedule.Disabled = (bool)dataRow["Disabled"];
            // A NULL TypeID defaults to 1.
            Schedule.TypeID = (dataRow["TypeID"] == DBNull.Value) ? 1 : (int)dataRow["TypeID"];

            Schedule.RecurrenceRange.ID = (int)dataRow["RecurenceRangeID"];
            if ((dataRow["StartDate"] == null) || (dataRow["StartDate"].ToString() == ""))
            {
                Schedule.RecurrenceRange.StartDate = DateTime.MinValue;
            }
            else
            {
                Schedule.RecurrenceRange.StartDate = (DateTime)dataRow["StartDate"];
            }
            // A missing end date becomes DateTime.MaxValue, just as a missing start date becomes
            // DateTime.MinValue, leaving the range open on that side.
            if ((dataRow["EndDate"] == null) || (dataRow["EndDate"].ToString() == ""))
            {
                Schedule.RecurrenceRange.EndDate = DateTime.MaxValue;
            }
            else
            {
                Schedule.RecurrenceRange.EndDate = (DateTime)dataRow["EndDate"];
            }
            Schedule.RecurrenceRange.Occurrences = (int)dataRow["Occurences"];

            // A type ID that matches no case leaves every pattern object as the constructor made
            // it.
            switch (Schedule.RecurrenceTypeID)
            {
                case (int)Schedule.RecurrenceType.Interval:
                    Schedule.RecurrencePatternInterval.ID = (int)dataRow["RecurencePatternID"];
                    Schedule.RecurrencePatternInterval.Years = (int)dataRow["Years"];
                    Schedule.RecurrencePatternInterval.Months = (int)dataRow["Months"];
                    Schedule.RecurrencePatternInterval.Weeks = (int)dataRow["Weeks"];
                    Schedule.RecurrencePatternInterval.Days = (int)dataRow["Days"];
                    Schedule.RecurrencePatternInterval.Hours = (int)dataRow["Hours"];
                    Schedule.RecurrencePatternInterval.Minutes = (int)dataRow["Minutes"];
                    break;
                case (int)Schedule.RecurrenceType.Daily:
                    Schedule.RecurrencePatternDaily.ID = (int)dataRow["RecurencePatternID"];
                    Schedule.RecurrencePatternDaily.EveryXDays = (int)dataRow["EveryXDays"];
                    Schedule.RecurrencePatternDaily.EveryWeekDay = (bool)dataRow["EveryWeekDay"];
                    // A NULL StartTime becomes Time(0, 0); otherwise the stored text is handed to
                    // the Time constructor to parse.
                    Schedule.RecurrencePatternDaily.StartTime = dataRow["StartTime"] == DBNull.Value ? new Time(0, 0) : new Time((string)dataRow["StartTime"]);
                    break;
                case (int)Schedule.RecurrenceType.Weekly:
                    Schedule.RecurrencePatternWeekly.ID = (int)dataRow["RecurencePatternID"];
                    Schedule.RecurrencePatternWeekly.EveryXWeeks = (int)dataRow["EveryXWeeks"];
                    Schedule.RecurrencePatternWeekly.Sunday = (bool)dataRow["Sunday"];
                    Schedule.RecurrencePatternWeekly.Monday = (bool)dataRow["Monday"];
                    Schedule.RecurrencePatternWeekly.Tuesday = (bool)dataRow["Tuesday"];
                    Schedule.RecurrencePatternWeekly.Wednesday = (bool)dataRow["Wednesday"];
                    Schedule.RecurrencePatternWeekly.Thursday = (bool)dataRow["Thursday"];
                    Schedule.RecurrencePatternWeekly.Friday = (bool)dataRow["Friday"];
                    Schedule.RecurrencePatternWeekly.Saturday = (bool)dataRow["Saterday"];
                    Schedule.RecurrencePatternWeekly.StartTime = dataRow["StartTime"] == DBNull.Value ? new Time(0, 0) : new Time((string)dataRow["StartTime"]);
                    break;
                case (int)Schedule.RecurrenceType.Monthly:
                    Schedule.RecurrencePatternMonthly.ID = (int)dataRow["RecurencePatternID"];
                    Schedule.RecurrencePatternMonthly.DayX = (int)dataRow["DayX"];
                    Schedule.RecurrencePatternMonthly.EveryXMonth = (int)dataRow["EveryXMonth"];
                    Schedule.RecurrencePatternMonthly.WeekX = (int)dataRow["WeekX"];
                    Schedule.RecurrencePatternMonthly.DayType = (int)dataRow["DayType"];
                    Schedule.RecurrencePatternMonthly.StartTime = dataRow["StartTime"] == DBNull.Value ? new Time(0, 0) : new Time((string)dataRow["StartTime"]);
                    break;
                case (int)Schedule.RecurrenceType.Yearly:
                    Schedule.RecurrencePatternYearly.ID = (int)dataRow["RecurencePatternID"];
                    // Yearly fields come from the Year-prefixed columns, not from the DayX, WeekX
                    // and DayType columns the monthly case reads.
                    Schedule.RecurrencePatternYearly.EveryXMonth = (int)dataRow["YearEveryXMonth"];
                    Schedule.RecurrencePatternYearly.DayX = (int)dataRow["YearDayX"];
                    Schedule.RecurrencePatternYearly.WeekX = (int)dataRow["YearWeekX"];
                    Schedule.RecurrencePatternYearly.DayType = (int)dataRow["YearDayType"];
                    Schedule.RecurrencePatternYearly.StartTime = dataRow["StartTime"] == DBNull.Value ? new Time(0, 0) : new Time((string)dataRow["StartTime"]);
                    break;
            }

            return Schedule;
        }

        #region GetUsername()

        /// <summary>
        /// Looks up the primary credential for the stored session cookie, so Init and
        /// RegisterSession must both have run first.
        /// </summary>
        private string GetUserName()
        {
                ICredential session = _securityManager.GetSessionPrimaryCredentials(_sessionCookie);
                return session.FullyQualifiedName.FullName;
        }

        #endregion

        #region logmessage

        /// <summary>
        /// Does nothing while _logger is null, so calls made before Init are silently not logged.
        /// </summary>
        internal static void logMessage(string source, long messageCode, params string[] messageParameters)
        {
            if (_logger != null)
            {
                _logger.LogMessage(source, messageCode, messageParameters);
            }
        }

        #endregion
    }
}
