using System.Data;
using SourceCode.Data;

namespace SourceCode.EventBus.Scheduler.ScheduleAdmin
{
	/// <summary>This class contains internal methods for the SourceCode.EventBus.Scheduler.ScheduleAdmin.Data class.</summary>
	internal class Data
	{
		/// <summary>
		/// Must match the name in Admin so that both classes address the same scheduler database.
		/// </summary>
		private const string _connectionName = "EventBusSchedulerDB";

		/// <summary>
		/// Every Data method opens its own Dac and disposes it before returning.
		/// </summary>
		private static Dac CreateDac()
		{
			return new Dac(_connectionName);
		}

		/// <summary>This method gets a schedule.</summary>
		/// <param name="id">ID of the schedule instance.</param>
		/// <returns>DataTable containing the Schedule</returns>
		public static DataTable GetSchedule(int id)
		{
			// The table is created up front, so a schedule that is not found gives an empty table
			// rather than null.
			DataTable scheduleTable = new DataTable();

			using (Dac dac = CreateDac())
			{
				using (System.Data.IDataReader reader = dac.ExecuteReader("[EventBus].[aGetSchedule]", "ScheduleID", id))
				{
					// OverwriteChanges loads the rows as unchanged, current values.
					scheduleTable.Load(reader, LoadOption.OverwriteChanges);
				}
			}

			return scheduleTable;
		}

		/// <summary>This method updates a schedule.</summary>
		/// <param name="scheduleID">The ID of the schedule to be updated. 0 to create new schedule.</param>
		/// <param name="name">The name of the schedule.</param>
		/// <param name="description">The schedule description.</param>
		/// <param name="recurenceTypeID">The recurrance type.</param>
		/// <param name="recurencePatternID">The ID of the recurrance pattern.</param>
		/// <param name="recurenceRangeID">The ID of the recurrance range.</param>
		/// <param name="disabled">The value indicating whether the schedule sould be disabled.</param>
		/// <param name="typeID">The type ID.</param>
		/// <param name="rangeStartDate">The date at which the recurrance range starts.</param>
		/// <param name="rangeEndDate">The date at which the recurrance range ends.</param>
		/// <param name="occurrences">How many times will the schedule execute.</param>
		/// <param name="years">If schedule type is an interval schedule, this parameter represents how often will the schedule execute every N years.</param>
		/// <param name="months">If schedule type is an interval schedule, this parameter represents how often will the schedule execute every N months.</param>
		/// <param name="weeks">If schedule type is an interval schedule, this parameter represents how often will the schedule execute every N weeks.</param>
		/// <param name="days">If schedule type is an interval schedule, this parameter represents how often will the schedule execute every N days.</param>
		/// <param name="hours">If schedule type is an interval schedule, this parameter represents how often will the schedule execute every N hours.</param>
		/// <param name="minutes">If schedule type is an interval schedule, this parameter represents how often will the schedule execute every N minutes.</param>
		/// <param name="seconds">If schedule type is an interval schedule, this parameter represents how often will the schedule execute every N seconds.</param>
		/// <returns>ScheduleID. </returns>
		public static int UpdateSchedule(int scheduleID, string name, string description, int recurenceTypeID, int recurencePatternID, int recurenceRangeID, bool disabled, int typeID, object rangeStartDate, object rangeEndDate, int occurrences, int years, int months, int weeks, int days, int hours, int minutes, int seconds)
		{
			// A SqlDateTime is unwrapped to a plain DateTime before it is passed as a parameter.
			// DBNull and DateTime values pass through unchanged. Reading Value on a null
			// SqlDateTime throws, which is why callers send DBNull for a missing date.
			if (rangeStartDate is System.Data.SqlTypes.SqlDateTime) { rangeStartDate = ((System.Data.SqlTypes.SqlDateTime)rangeStartDate).Value; }
			if (rangeEndDate is System.Data.SqlTypes.SqlDateTime) { rangeEndDate = ((System.Data.SqlTypes.SqlDateTime)rangeEndDate).Value; }

			using (Dac dac = CreateDac())
			{
				// All five overloads call the same procedure. Only the pattern parameters differ,
				// and their names tell the procedure which pattern is being saved. Names such as
				// "Occurences" and "Recurence" must match the procedure's parameters exactly. The
				// procedure's scalar result is returned as the schedule ID.
				return dac.ExecuteScalar<int>("[Eventbus].[aUpdateSchedule]",
					"ScheduleID", scheduleID,
					"Name", name,
					"Description", description,
					"RecurenceTypeID", recurenceTypeID,
					"RecurencePatternID", recurencePatternID,
					"Disabled", disabled,
					"TypeID", typeID,
					"RecurenceRangeID", recurenceRangeID,
					"RangeStartDate", rangeStartDate,
					"RangeEndDate", rangeEndDate,
					"Occurences", occurrences,
					"Years", years,
					"Months", months,
					"Weeks", weeks,
					"Days", days,
					"Hours", hours,
					"Minutes", minutes,
					"Seconds", seconds
					);
			}
		}

		/// <summary>This method updates a schedule.</summary>
		/// <param name="scheduleID">The ID of the schedule to be updated. 0 to create new schedule.</param>
		/// <param name="name">The name of the schedule.</param>
		/// <param name="description">The schedule description.</param>
		/// <param name="recurenceTypeID">The recurrance type.</param>
		/// <param name="recurencePatternID">The ID of the recurrance pattern.</param>
		/// <param name="recurenceRangeID">The ID of the recurrance range.</param>
		/// <param name="disabled">The value indicating whether the schedule sould be disabled.</param>
		/// <param name="typeID">The type ID.</param>
		/// <param name="rangeStartDate">The date at which the recurrance range starts.</param>
		/// <param name="rangeEndDate">The date at which the recurrance range ends.</param>
		/// <param name="occurrences">How many times will the schedule execute.</param>
		/// <param name="everyXDays">If schedule type is daily, this is the number of days between schedule occurances.</param>
		/// <param name="everyWeekDay">If schedule type is weekly, this is the set of names of the days in which the schedule will occur.</param>
		/// <param name="startTime">Starting time of the schedule.</param>
		/// <returns>ScheduleID. </returns>
		public static int UpdateSchedule(int scheduleID, string name, string description, int recurenceTypeID, int recurencePatternID, int recurenceRangeID, bool disabled, int typeID, object rangeStartDate, object rangeEndDate, int occurrences, int everyXDays, bool everyWeekDay, string startTime)
		{
			// Same unwrapping of SqlDateTime range dates as in the interval overload.
			if (rangeStartDate is System.Data.SqlTypes.SqlDateTime) { rangeStartDate = ((System.Data.SqlTypes.SqlDateTime)rangeStartDate).Value; }
			if (rangeEndDate is System.Data.SqlTypes.SqlDateTime) { rangeEndDate = ((System.Data.SqlTypes.SqlDateTime)rangeEndDate).Value; }

			using (Dac dac = CreateDac())
			{
				// Sends only the daily pattern fields, plus StartTime as text.
				return dac.ExecuteScalar<int>("[Eventbus].[aUpdateSchedule]",
					"ScheduleID", scheduleID,
					"Name", name,
					"Description", description,
					"RecurenceTypeID", recurenceTypeID,
					"RecurencePatternID", recurencePatternID,
					"Disabled", disabled,
					"TypeID", typeID,
					"RecurenceRangeID", recurenceRangeID,
					"RangeStartDate", rangeStartDate,
					"RangeEndDate", rangeEndDate,
					"Occurences", occurrences,
					"EveryXDays", everyXDays,
					"EveryWeekDay", everyWeekDay,
					"StartTime", startTime
					);
			}
		}

		/// <summary>This method updates a schedule.</summary>
		/// <param name="scheduleID">The ID of the schedule to be updated. 0 to create new schedule.</param>
		/// <param name="name">The name of the schedule.</param>
		/// <param name="description">The schedule description.</param>
		/// <param name="recurenceTypeID">The recurrance type.</param>
		/// <param name="recurencePatternID">The ID of the recurrance pattern.</param>
		/// <param name="recurenceRangeID">The ID of the recurrance range.</param>
		/// <param name="disabled">The value indicating whether the schedule sould be disabled.</param>
		/// <param name="typeID">The type ID.</param>
		/// <param name="rangeStartDate">The date at which the recurrance range starts.</param>
		/// <param name="rangeEndDate">The date at which the recurrance range ends.</param>
		/// <param name="occurrences">How many times will the schedule execute.</param>
		/// <param name="everyXWeeks"> how often (in num weeks) will the schedule occur.</param>
		/// <param name="sunday">Whether the schedule should execure on Sunday.</param>
		/// <param name="monday">Whether the schedule should execure on Monday.</param>
		/// <param name="tuesday">Whether the schedule should execure on Tuesday.</param>
		/// <param name="wednesday">Whether the schedule should execure on Wednesday.</param>
		/// <param name="thursday">Whether the schedule should execure on Thursday.</param>
		/// <param name="friday">Whether the schedule should execure on Friday.</param>
		/// <param name="saturday">Whether the schedule should execure on Saturday.</param>
		/// <param name="startTime">Starting time of the schedule.</param>
		/// <returns>ScheduleID. </returns>
		public static int UpdateSchedule(int scheduleID, string name, string description, int recurenceTypeID, int recurencePatternID, int recurenceRangeID, bool disabled, int typeID, object rangeStartDate, object rangeEndDate, int occurrences, int everyXWeeks, bool sunday, bool monday, bool tuesday, bool wednesday, bool thursday, bool friday, bool saturday, string startTime)
		{
			// Same unwrapping of SqlDateTime range dates as in the other overloads.
			if (rangeStartDate is System.Data.SqlTypes.SqlDateTime) { rangeStartDate = ((System.Data.SqlTypes.SqlDateTime)rangeStartDate).Value; }
			if (rangeEndDate is System.Data.SqlTypes.SqlDateTime) { rangeEndDate = ((System.Data.SqlTypes.SqlDateTime)rangeEndDate).Value; }

			using (Dac dac = CreateDac())
			{
				// The Saturday value is sent as "Saterday", matching the column GetSchedule reads.
				return dac.ExecuteScalar<int>("[Eventbus].[aUpdateSchedule]",
					"ScheduleID", scheduleID,
					"Name", name,
					"Description", description,
					"RecurenceTypeID", recurenceTypeID,
					"RecurencePatternID", recurencePatternID,
					"Disabled", disabled,
					"TypeID", typeID,
					"RecurenceRangeID", recurenceRangeID,
					"RangeStartDate", rangeStartDate,
					"RangeEndDate", rangeEndDate,
					"Occurences", occurrences,
					"EveryXWeeks", everyXWeeks,
					"Sunday", sunday,
					"Monday", monday,
					"Tuesday", tuesday,
					"Wednesday", wednesday,
					"Thursday", thursday,
					"Friday", friday,
					"Saterday", saturday,
					"StartTime", startTime
					);
			}
		}

		/// <summary>This method updates a schedule.</summary>
		/// <param name="scheduleID">The ID of the schedule to be updated. 0 to create new schedule.</param>
		/// <param name="name">The name of the schedule.</param>
		/// <param name="description">The schedule description.</param>
		/// <param name="recurenceTypeID">The recurrance type.</param>
		/// <param name="recurencePatternID">The ID of the recurrance pattern.</param>
		/// <param name="recurenceRangeID">The ID of the recurrance range.</param>
		/// <param name="disabled">The value indicating whether the schedule sould be disabled.</param>
		/// <param name="typeID">The type ID.</param>
		/// <param name="rangeStartDate">The date at which the recurrance range starts.</param>
		/// <param name="rangeEndDate">The date at which the recurrance range ends.</param>
		/// <param name="occurrences">How many times will the schedule execute.</param>
		/// <param name="everyXMonth">For Monthly schedules: How often (in months) will the schedule execute.</param>
		/// <param name="dayX">The day in month on which the schedule should run.</param>
		/// <param name="weekX">Week of the month (can be 1,2,3,4)</param>
		/// <param name="dayType">Day of the week.</param>
		/// <param name="startTime">Starting time of the schedule.</param>
		/// <returns>ScheduleID. </returns>
		public static int UpdateSchedule(int scheduleID, string name, string description, int recurenceTypeID, int recurencePatternID, int recurenceRangeID, bool disabled, int typeID, object rangeStartDate, object rangeEndDate, int occurrences, int dayX, int everyXMonth, int weekX, int dayType, string startTime)
		{
			// In this overload dayX comes before everyXMonth. In the yearly overload the order is
			// reversed, so positional callers must follow each signature.
			if (rangeStartDate is System.Data.SqlTypes.SqlDateTime) { rangeStartDate = ((System.Data.SqlTypes.SqlDateTime)rangeStartDate).Value; }
			if (rangeEndDate is System.Data.SqlTypes.SqlDateTime) { rangeEndDate = ((System.Data.SqlTypes.SqlDateTime)rangeEndDate).Value; }

			using (Dac dac = CreateDac())
			{
				// Monthly fields go to the unprefixed DayX, EveryXMonth, WeekX and DayType
				// parameters.
				return dac.ExecuteScalar<int>("[Eventbus].[aUpdateSchedule]",
					"ScheduleID", scheduleID,
					"Name", name,
					"Description", description,
					"RecurenceTypeID", recurenceTypeID,
					"RecurencePatternID", recurencePatternID,
					"Disabled", disabled,
					"TypeID", typeID,
					"RecurenceRangeID", recurenceRangeID,
					"RangeStartDate", rangeStartDate,
					"RangeEndDate", rangeEndDate,
					"Occurences", occurrences,
					"DayX", dayX,
					"EveryXMonth", everyXMonth,
					"WeekX", weekX,
					"DayType", dayType,
					"StartTime", startTime
					);
			}
		}

		/// <summary>This method updates a schedule.</summary>
		/// <param name="scheduleID">The ID of the schedule to be updated. 0 to create new schedule.</param>
		/// <param name="name">The name of the schedule.</param>
		/// <param name="description">The schedule description.</param>
		/// <param name="recurenceTypeID">The recurrance type.</param>
		/// <param name="recurencePatternID">The ID of the recurrance pattern.</param>
		/// <param name="recurenceRangeID">The ID of the recurrance range.</param>
		/// <param name="disabled">The value indicating whether the schedule sould be disabled.</param>
		/// <param name="typeID">The type ID.</param>
		/// <param name="rangeStartDate">The date at which the recurrance range starts.</param>
		/// <param name="rangeEndDate">The date at which the recurrance range ends.</param>
		/// <param name="occurrences">How many times will the schedule execute.</param>
		/// <param name="everyXMonth">How often (in months) will the schedule execute.</param>
		/// <param name="dayX">The day in month on which the schedule should run.</param>
		/// <param name="weekX">Week of the month (can be 1,2,3,4)</param>
		/// <param name="dayType">Day of the week.</param>
		/// <param name="startTime">Starting time of the schedule.</param>
		/// <param name="isYearly">Determintas whether this is a yearly schedule, which is similar to Monthly.</param>
		/// <returns>ScheduleID. </returns>
		public static int UpdateSchedule(int scheduleID, string name, string description, int recurenceTypeID, int recurencePatternID, int recurenceRangeID, bool disabled, int typeID, object rangeStartDate, object rangeEndDate, int occurrences, int everyXMonth, int dayX, int weekX, int dayType, string startTime, bool isYearly)
		{
			// isYearly is never read. It only gives this overload a signature distinct from the
			// monthly one.
			if (rangeStartDate is System.Data.SqlTypes.SqlDateTime) { rangeStartDate = ((System.Data.SqlTypes.SqlDateTime)rangeStartDate).Value; }
			if (rangeEndDate is System.Data.SqlTypes.SqlDateTime) { rangeEndDate = ((System.Data.SqlTypes.SqlDateTime)rangeEndDate).Value; }

			using (Dac dac = CreateDac())
			{
				// Year-prefixed parameter names keep yearly values apart from the monthly ones in
				// the same procedure.
				return dac.ExecuteScalar<int>("[Eventbus].[aUpdateSchedule]",
					"ScheduleID", scheduleID,
					"Name", name,
					"Description", description,
					"RecurenceTypeID", recurenceTypeID,
					"RecurencePatternID", recurencePatternID,
					"Disabled", disabled,
					"TypeID", typeID,
					"RecurenceRangeID", recurenceRangeID,
					"RangeStartDate", rangeStartDate,
					"RangeEndDate", rangeEndDate,
					"Occurences", occurrences,
					"YearEveryXMonth", everyXMonth,
					"YearDayX", dayX,
					"YearWeekX", weekX,
					"YearDayType", dayType,
					"StartTime", startTime
					);
			}
		}

		/// <summary>This method cretaes a schedule instance.</summary>
		/// <param name="scheduleID">ID of the schedule for which to create the instance.</param>
		/// <param name="executionDate">Execution date for the instance.</param>
		/// <returns>Schedule instance</returns>
		public static int CreateScheduleInstance(int scheduleID, object executionDate)
		{
			// executionDate is an object so that either a DateTime or DBNull can be passed. The
			// new instance's ID is returned.
			using (Dac dac = CreateDac())
			{
				return dac.ExecuteScalar<int>("[Eventbus].[sCreateScheduleInstance]",
					"ScheduleID", scheduleID,
					"ExecutionDate", executionDate
					);
			}
		}

		/// <summary>This method deletes a schedule.</summary>
		/// <param name="id">ID of the schedule to be deleted.</param>
		public static void DeleteSchedule(int id)
		{
			// Runs on its own connection. Any related rows are left to the procedure.
			using (Dac dac = CreateDac())
			{
				dac.ExecuteNonQuery("[Eventbus].[aDeleteSchedule]",
					"ScheduleID", id);
			}
		}
	}
}
