/*
 * Stores and reads availability zones, their weekly working hours, their dated entries and
 * user-to-zone assignments through stored procedures in the Server schema. Most methods first turn
 * a zone name into its ID with internalGetZoneID, and most of those treat an empty result as a
 * missing zone and throw. Single-row reads and writes go through a new WorkflowManagementDataLayer
 * built from the shared _connectionString. The two ZoneSave overloads instead send a whole zone,
 * including both lists, in one call through a Dac from CreateDac. ZoneLoad rebuilds zones from the
 * same values that internalAddWorkingHours and internalAddWorkingDate write, such as durations
 * stored as whole seconds.
 */
using SourceCode.Data;
using SourceCode.Data.Sql;
using SourceCode.Logging;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using SourceCode.Workflow.Management;
using Resources = SourceCode.Workflow.Runtime.Management.Properties.Resources;

namespace SourceCode.Workflow.Runtime.Management
{
    internal static class AvailabilityZones
    {
        internal static volatile object mutexObject = new object();

        /// <summary>
        /// Provider handed to DacSettings in CreateDac; it holds the SQL provider's default
        /// instance and is not reassigned in this class.
        /// </summary>
        private static SourceCode.Data.IDataAccessProvider _provider = SqlDataAccessProvider.Default;

        /// <summary>
        /// Connection string for each WorkflowManagementDataLayer created here. It is read on every
        /// call, so it has to be assigned before any zone or user method runs; the Dac built in
        /// CreateDac does not use it.
        /// </summary>
        internal static string _connectionString;

        /// <summary>
        /// Name passed with _provider to DacSettings when building the Dac that both ZoneSave
        /// overloads use.
        /// </summary>
        private const string HostServerDB = "HostServerDB";

        /// <summary>
        /// Create the Data Access Component
        /// </summary>
        /// <returns></returns>
        internal static Dac CreateDac()
        {
            // A new Dac is built on each call; both callers dispose it with a using block.
            return new DacSettings(_provider, HostServerDB).Create();
        }

        /// <summary>
        /// Returns the zone names in the order the procedure yields them, taking the first column
        /// of each row as text; no rows gives an empty list.
        /// </summary>
        internal static List<string> ZoneListAll()
        {
            List<string> results = new List<string>();

            using (WorkflowManagementDataLayer dal = new WorkflowManagementDataLayer())
            {
                dal.ConnectionString = _connectionString;

                using (SqlDataReader sr = dal.ExecuteSQLCommand("[Server].[mGetAvailabilityZoneNames]"))
                {
                    while (sr.Read())
                    {
                        results.Add(sr[0].ToString());
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Inserts a new zone, then one row per weekly entry and one per dated entry, all keyed by
        /// the GUID that internalAddZone generated. internalAddZone throws before anything is
        /// written if the name is already taken, and each child row is written by its own
        /// data-layer call.
        /// </summary>
        internal static void ZoneCreateNew(AvailabilityZone zone)
        {
            string zoneID = internalAddZone(zone);

            foreach (AvailabilityHours hour in zone.AvailabilityHoursList)
            {
                internalAddWorkingHours(zoneID, hour);
            }

            foreach (AvailabilityDate date in zone.AvailabilityDateList)
            {
                internalAddWorkingDate(zoneID, date);
            }
        }

        /// <summary>
        /// Loads a zone from the database, using the given zonename.
        /// </summary>
        /// <param name="zoneName">The zone name.</param>
        /// <returns>The zone object that was loaded from the database.</returns>
        internal static AvailabilityZone ZoneLoad(string zoneName)
        {
            // Stays null when the ID is found but the header procedure returns no row; in that
            // case the hours and dates are not read and null is returned.
            AvailabilityZone retZone = null;

            using (WorkflowManagementDataLayer dal = new WorkflowManagementDataLayer(_connectionString))
            {
                // The lookup opens its own data layer. An empty ID sends control to the throw at
                // the end, so an unknown name never returns null.
                string zoneID = internalGetZoneID(zoneName);

                if (!string.IsNullOrEmpty(zoneID))
                {
                    dal.Parameters.Add("@ZoneID", zoneID);

                    string sql = "[Server].[mGetAvailabilityZone]";

                    using (SqlDataReader sr = dal.ExecuteReader(sql, dal.Parameters))
                    {
                        if (sr.Read())
                        {
                            // Header columns are read by position: name, description, GMT offset
                            // as a 16-bit value, and the default flag.
                            retZone = new AvailabilityZone();
                            retZone.ID = new Guid(zoneID);
                            retZone.ZoneName = sr.GetString(0);
                            retZone.ZoneDescription = sr.GetString(1);
                            retZone.ZoneGMTOffset = sr.GetInt16(2);
                            retZone.DefaultZone = sr.GetBoolean(3);
                        }
                    }

                    if (retZone != null)
                    {
                        sql = "[Server].[mGetAvailabilityHours]";
                        // The same data layer runs three procedures, so the parameter list is
                        // cleared before each new call to keep the previous call's parameters from
                        // carrying over.
                        dal.Parameters.Clear();
                        dal.Parameters.Add("@ZoneID", zoneID);

                        using (SqlDataReader sr = dal.ExecuteReader(sql, dal.Parameters))
                        {
                            while (sr.Read())
                            {
                                // Column 0 holds the weekday as a number cast straight to
                                // DayOfWeek (0 is Sunday), column 1 a time whose date part is
                                // dropped, and column 2 the length in seconds. For example, 09:00
                                // with 28800 gives a 09:00 to 17:00 window.
                                short WorkDay = sr.GetInt16(0);
                                DateTime TimeOfDay = sr.GetDateTime(1);
                                TimeSpan Duration = new TimeSpan(0, 0, sr.GetInt32(2));
                                AvailabilityHours WorkHour = new AvailabilityHours((DayOfWeek)WorkDay,
                                    new TimeSpan(TimeOfDay.Hour, TimeOfDay.Minute, TimeOfDay.Second), Duration);

                                retZone.AvailabilityHoursList.Add(WorkHour);
                            }
                        }

                        sql = "[Server].[mGetAvailabilityDates]";
                        dal.Parameters.Clear();
                        dal.Parameters.Add("@ZoneID", zoneID);

                        using (SqlDataReader sr = dal.ExecuteReader(sql, dal.Parameters))
                        {
                            while (sr.Read())
                            {
                                // The year comes from the stored TimeOfDay value, while month and
                                // day come from columns 0 and 1. internalAddWorkingDate writes
                                // TimeOfDay with the WorkDate's own year, so an entry is rebuilt
                                // in the year it was saved for.
                                DateTime workDate = new DateTime(DateTime.Parse(sr["TimeOfDay"].ToString()).Year, sr.GetInt16(0), sr.GetInt16(1));
                                string Description = sr.GetString(2);
                                // Only the time part of column 3 is kept as the window start, and
                                // column 5 marks the entry as a non-working date.
                                DateTime Time = sr.GetDateTime(3);
                                TimeSpan Duration = new TimeSpan(0, 0, sr.GetInt32(4));
                                bool IsNonWorking = sr.GetBoolean(5);

                                AvailabilityDate Date = new AvailabilityDate(workDate, Description, Time.TimeOfDay, Duration, IsNonWorking);
                                retZone.AvailabilityDateList.Add(Date);
                            }
                        }
                    }
                }
                else
                {
                    throw new Exception(string.Format(Resources.ex_ZoneNotExist, zoneName));
                }
            }


            return retZone;
        }

        /// <summary>
        /// Saves an existing zone in one procedure call, sending the ID found under the zone's
        /// current name together with both lists wrapped as array values. Because the lookup uses
        /// the new name, this overload cannot rename a zone, and the DefaultZone flag is not sent.
        /// </summary>
        internal static void ZoneSave(AvailabilityZone zone)
        {
            string zoneID = internalGetZoneID(zone.ZoneName);

            using (SourceCode.Data.Dac dac = CreateDac())
            {
                dac.ExecuteNonQuery("[Server].[mAvailabilityZoneSave]",
                                       new object[] {"ZoneID",zoneID,
                                                    "ZoneName",zone.ZoneName,
                                                    "ZoneDescription",zone.ZoneDescription,
                                                    "TimeZoneOffset", zone.ZoneGMTOffset,
                                                    "AvailabilityHoursList", new AvailabilityHoursArrayValue(zone.AvailabilityHoursList),
                                                    "AvailabilityDateList", new AvailabilityDatesArrayValue(zone.AvailabilityDateList)});
            }
        }

        /// <summary>
        /// Same save as the single-argument overload, but the ID is looked up under
        /// originalZoneName so the zone can be renamed; the default flag is applied afterwards.
        /// </summary>
        internal static void ZoneSave(string originalZoneName, AvailabilityZone zone)
        {
            string zoneID = internalGetZoneID(originalZoneName);

            using (SourceCode.Data.Dac dac = CreateDac())
            {
                dac.ExecuteNonQuery("[Server].[mAvailabilityZoneSave]",
                                       new object[] {"ZoneID",zoneID,
                                                    "ZoneName",zone.ZoneName,
                                                    "ZoneDescription",zone.ZoneDescription,
                                                    "TimeZoneOffset", zone.ZoneGMTOffset,
                                                    "AvailabilityHoursList", new AvailabilityHoursArrayValue(zone.AvailabilityHoursList),
                                                    "AvailabilityDateList", new AvailabilityDatesArrayValue(zone.AvailabilityDateList)});
            }

            // This runs after the save so that ZoneSetDefault can resolve the zone under its new
            // name. A false DefaultZone does not unset an existing default here.
            if (zone.DefaultZone)
            {
                ZoneSetDefault(zone.ZoneName);
            }
        }

        /// <summary>
        /// The bool is marshalled as a single byte for unmanaged callers. The result is true when
        /// the ID lookup returns a non-empty string.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool ZoneExists(string zoneName)
        {
            return !string.IsNullOrEmpty(internalGetZoneID(zoneName));
        }

        /// <summary>
        /// Deletes all instances of a zone from the database, using the given zonename.
        /// This includes removing the zone from any users it is attached to, and removing
        /// the entries from AvailabilityHours and AvailabilityDates tables.
        /// </summary>
        /// <param name="zoneName">The zone name.</param>
        internal static void ZoneDelete(string zoneName)
        {
            // Dependent rows go first and the zone row last, because each helper looks the ID up
            // by name again and throws if the zone is gone. A missing zone makes the first helper
            // throw before anything is deleted.
            internalDeleteZoneUsers(zoneName);
            internalDeleteHours(zoneName);
            internalDeleteDates(zoneName);
            internalDeleteZone(zoneName);
        }

        /// <summary>
        /// Makes one zone the default by clearing the current default and then flagging the given
        /// zone.
        /// </summary>
        internal static void ZoneSetDefault(string zoneName)
        {
            string sql = null;
            string zoneID = null;

            using (WorkflowManagementDataLayer dal = new WorkflowManagementDataLayer(_connectionString))
            {
                // The lookup and throw come before the clear, so naming an unknown zone leaves the
                // existing default in place.
                zoneID = internalGetZoneID(zoneName);

                if (string.IsNullOrEmpty(zoneID))
                {
                    throw new Exception("Zone " + zoneName + " does not exist");
                }

                sql = "[Server].[mRemoveAvailabilityDefaultZone]";
                // Called with no parameters, this clears the default flag from whichever zone
                // holds it.
                dal.ExecuteNonQuery(sql, null);

                dal.Parameters.Add("@ZoneID", zoneID);

                sql = "[Server].[mSetAvailabilityDefaultZone]";
                dal.ExecuteNonQuery(sql, dal.Parameters);
            }
        }

        /// <summary>
        /// Returns the default zone's name as the procedure's scalar. CalculateZone in Zones treats
        /// a null or empty result as having no default.
        /// </summary>
        internal static string ZoneGetDefault()
        {
            using (WorkflowManagementDataLayer dal = new WorkflowManagementDataLayer(_connectionString))
            {
                return (string)dal.ExecuteScalar("[Server].[mGetAvailabilityDefaultZone]", null);
            }
        }

        /// <summary>
        /// Lists the user names assigned to a zone. An unknown zone throws rather than yielding an
        /// empty list, while a zone with no users yields an empty list.
        /// </summary>
        internal static List<string> ZoneListUsers(string zoneName)
        {
            List<string> results = new List<string>();

            string zoneID = internalGetZoneID(zoneName);
            if (string.IsNullOrEmpty(zoneID))
            {
                throw new Exception("Zone " + zoneName + " does not exist");
            }

            using (WorkflowManagementDataLayer dal = new WorkflowManagementDataLayer(_connectionString))
            {
                dal.Parameters.Add("@ZoneID", zoneID);

                using (SqlDataReader sr = dal.ExecuteReader("[Server].[mGetAvailabilityZoneUsers]", dal.Parameters))
                {
                    while (sr.Read())
                    {
                        results.Add(sr["UserName"].ToString());
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Replaces a user's zone by removing any existing assignment first, so a user holds at
        /// most one zone through this path. If zonename does not exist, internalAddUserZone throws
        /// after the old assignment has already been removed.
        /// </summary>
        internal static void UserSetZone(string username, string zonename)
        {
            if (UserGetZone(username) != null)
            {
                UserDeleteZone(username);
            }

            internalAddUserZone(username, zonename);
        }

        /// <summary>
        /// Returns the user's zone name, or null when the scalar is null; CalculateUser uses null
        /// to fall back to the default zone.
        /// </summary>
        internal static string UserGetZone(string username)
        {
            using (WorkflowManagementDataLayer dal = new WorkflowManagementDataLayer(_connectionString))
            {
                dal.Parameters.Add("@UserName", username);
                return (string)dal.ExecuteScalar("[Server].[mGetAvailabilityZoneNameByUser]", dal.Parameters);
            }
        }

        /// <summary>
        /// Removes the user's zone assignment; UserSetZone calls this only when UserGetZone found
        /// one.
        /// </summary>
        internal static void UserDeleteZone(string username)
        {
            using (WorkflowManagementDataLayer dal = new WorkflowManagementDataLayer(_connectionString))
            {
                dal.Parameters.Add("@UserName", username);
                dal.ExecuteNonQuery("[Server].[mDeleteAvailabilityUsers]", dal.Parameters);
            }
        }

        /// <summary>
        /// Inserts the zone header under a newly generated GUID and returns that GUID as a string,
        /// so ZoneCreateNew can key the child rows by it. A name that already resolves to an ID
        /// throws before the insert.
        /// </summary>
        private static string internalAddZone(AvailabilityZone zone)
        {
            if (!string.IsNullOrEmpty(internalGetZoneID(zone.ZoneName)))
            {
                throw new Exception("Availability Zone Already Exists..");
            }

            using (WorkflowManagementDataLayer dal = new WorkflowManagementDataLayer(_connectionString))
            {
                string zoneID = Guid.NewGuid().ToString();
                dal.Parameters.Add("@ZoneID", zoneID);
                dal.Parameters.Add("@ZoneName", zone.ZoneName);
                dal.Parameters.Add("@ZoneDescription", zone.ZoneDescription);
                dal.Parameters.Add("@TimeZoneOffset", zone.ZoneGMTOffset);
                dal.Parameters.Add("@DefaultZone", zone.DefaultZone);
                dal.ExecuteNonQuery("[Server].[mCreateAvailabilityZones]", dal.Parameters);
                return zoneID;
            }
        }

        /// <summary>
        /// Resolves a zone name to its ID as a string; callers treat an empty string as meaning no
        /// such zone.
        /// </summary>
        private static string internalGetZoneID(string zonename)
        {
            using (WorkflowManagementDataLayer dal = new WorkflowManagementDataLayer(_connectionString))
            {
                dal.Parameters.Add("@ZoneName", zonename);
                return dal.ExecuteScalar("[Server].[mGetAvailabilityZoneID]", dal.Parameters).ToString();
            }
        }

        private static void internalAddWorkingDate(string ZoneID, AvailabilityDate date)
        {
            using (WorkflowManagementDataLayer dal = new WorkflowManagementDataLayer(_connectionString))
            {
                dal.ConnectionString = _connectionString;
                dal.Parameters.Add("@DateID", Guid.NewGuid().ToString());
                dal.Parameters.Add("@ZoneID", ZoneID);
                dal.Parameters.Add("@Month", date.WorkDate.Month);
                dal.Parameters.Add("@Day", date.WorkDate.Day);
                dal.Parameters.Add("@Description", string.IsNullOrEmpty(date.Description) ? string.Empty : date.Description);

                dal.Parameters.Add("@TimeOfDay", new DateTime(date.WorkDate.Year, date.WorkDate.Month, date.WorkDate.Day, date.TimeOfDay.Hours, date.TimeOfDay.Minutes, date.TimeOfDay.Seconds));
                dal.Parameters.Add("@Duration", date.Duration.TotalSeconds);
                dal.Parameters.Add("@IsNonWorkDate", date.IsNonWorkDate);
                dal.ExecuteNonQuery("[Server].[mCreateAvailabilityDates]", dal.Parameters);
            }
        }

        /// <summary>
        /// Writes one weekly entry: the weekday as its DayOfWeek number, the start time as TimeSpan
        /// text such as 09:00:00, and the duration as the text of its total seconds, such as 28800
        /// for 8 hours. ZoneLoad reads the duration back as a whole number of seconds.
        /// </summary>
        private static void internalAddWorkingHours(string ZoneID, AvailabilityHours hours)
        {
            using (WorkflowManagementDataLayer dal = new WorkflowManagementDataLayer(_connectionString))
            {
                dal.ConnectionString = _connectionString;
                dal.Parameters.Add("@WorkingHoursID", Guid.NewGuid().ToString());
                dal.Parameters.Add("@ZoneID", ZoneID);
                dal.Parameters.Add("@DayOfWeek", (int)hours.WorkDay);
                dal.Parameters.Add("@TimeOfDay", hours.TimeOfDay.ToString());
                dal.Parameters.Add("@Duration", hours.Duration.TotalSeconds.ToString());

                dal.ExecuteNonQuery("[Server].[mCreateAvailabilityHours]", dal.Parameters);
            }
        }

        /// <summary>
        /// Removes the AvailabilityHours for the zone with the given name from the database.
        /// </summary>
        /// <param name="zonename">The zone name.</param>
        private static void internalDeleteHours(string zonename)
        {
            string zoneID = internalGetZoneID(zonename);
            if (string.IsNullOrEmpty(zoneID))
            {
                throw new Exception(string.Format(Resources.ex_ZoneNotExist, zonename));
            }

            using (WorkflowManagementDataLayer dal = new WorkflowManagementDataLayer(_connectionString))
            {
                dal.Parameters.Add("@ZoneID", zoneID);
                dal.ExecuteNonQuery("[Server].[mDeleteAvailabilityHours]", dal.Parameters);
            }
        }

        /// <summary>
        /// Removes the AvailabilityDates for the zone with the given name from the database.
        /// </summary>
        /// <param name="zonename">The zone name.</param>
        private static void internalDeleteDates(string zonename)
        {
            string zoneID = internalGetZoneID(zonename);
            if (string.IsNullOrEmpty(zoneID))
            {
                throw new Exception(string.Format(Resources.ex_ZoneNotExist, zonename));
            }

            using (WorkflowManagementDataLayer dal = new WorkflowManagementDataLayer(_connectionString))
            {
                dal.Parameters.Add("@ZoneID", zoneID);
                dal.ExecuteNonQuery("[Server].[mDeleteAvailabilityDates]", dal.Parameters);
            }
        }

        /// <summary>
        /// Updates the header fields of the zone found under its current name; the hours, dates and
        /// default flag are left unchanged.
        /// </summary>
        private static void internalUpdateZone(AvailabilityZone zone)
        {
            string zoneID = internalGetZoneID(zone.ZoneName);
            if (string.IsNullOrEmpty(zoneID))
            {
                throw new Exception(string.Format(Resources.ex_ZoneNotExist, zone.ZoneName));
            }

            using (WorkflowManagementDataLayer dal = new WorkflowManagementDataLayer(_connectionString))
            {
                dal.Parameters.Add("@ZoneDescription", zone.ZoneDescription);
                dal.Parameters.Add("@TimeZoneOffset", zone.ZoneGMTOffset);
                dal.Parameters.Add("@ZoneID", zoneID);
                dal.Parameters.Add("@ZoneName", zone.ZoneName);
                dal.ExecuteNonQuery("[Server].[mUpdateAvailabilityZone]", dal.Parameters);
            }
        }

        /// <summary>
        /// Same header update, but the ID is found under originalZoneName, so the ZoneName in zone
        /// can rename the zone.
        /// </summary>
        private static void internalUpdateZone(string originalZoneName, AvailabilityZone zone)
        {
            string zoneID = internalGetZoneID(originalZoneName);
            if (string.IsNullOrEmpty(zoneID))
            {
                throw new Exception(string.Format(Resources.ex_ZoneNotExist, zone.ZoneName));
            }

            using (WorkflowManagementDataLayer dal = new WorkflowManagementDataLayer(_connectionString))
            {
                dal.Parameters.Add("@ZoneDescription", zone.ZoneDescription);
                dal.Parameters.Add("@TimeZoneOffset", zone.ZoneGMTOffset);
                dal.Parameters.Add("@ZoneID", zoneID);
                dal.Parameters.Add("@ZoneName", zone.ZoneName);
                dal.ExecuteNonQuery("[Server].[mUpdateAvailabilityZone]", dal.Parameters);
            }
        }

        /// <summary>
        /// Removes every user assignment pointing at the zone; ZoneDelete calls this before the
        /// zone row itself is removed.
        /// </summary>
        private static void internalDeleteZoneUsers(string zoneName)
        {
            string zoneID = internalGetZoneID(zoneName);
            if (string.IsNullOrEmpty(zoneID))
            {
                throw new Exception("Zone " + zoneName + " does not exist");
            }

            using (WorkflowManagementDataLayer dal = new WorkflowManagementDataLayer(_connectionString))
            {
                dal.Parameters.Add("@ZoneID", zoneID);
                dal.ExecuteNonQuery("[Server].[mDeleteAvailabilityZoneUsers]", dal.Parameters);
            }
        }

        /// <summary>
        /// Removes the zone row; ZoneDelete calls this last, after the users, hours and dates are
        /// gone.
        /// </summary>
        private static void internalDeleteZone(string zoneName)
        {
            string zoneID = internalGetZoneID(zoneName);
            if (string.IsNullOrEmpty(zoneID))
            {
                throw new Exception("Zone " + zoneName + " does not exist");
            }
            using (WorkflowManagementDataLayer dal = new WorkflowManagementDataLayer(_connectionString))
            {
                dal.Parameters.Add("@ZoneID", zoneID);
                dal.ExecuteNonQuery("[Server].[mDeleteAvailabilityZones]", dal.Parameters);
            }
        }

        /// <summary>
        /// Links a user to a zone by ID. It does not check for an existing link, which UserSetZone
        /// removes beforehand.
        /// </summary>
        private static void internalAddUserZone(string username, string zonename)
        {
            string zoneID = AvailabilityZones.internalGetZoneID(zonename);
            if (string.IsNullOrEmpty(zoneID))
            {
                throw new Exception("Zone " + zonename + " does not exist");
            }

            using (WorkflowManagementDataLayer dal = new WorkflowManagementDataLayer(_connectionString))
            {
                dal.Parameters.Add("@UserName", username);
                dal.Parameters.Add("@ZoneID", zoneID);
                dal.ExecuteNonQuery("[Server].[mCreateAvailabilityUsers]", dal.Parameters);
            }
        }
    }
}
