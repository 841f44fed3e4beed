/*
 * Exposes the scheduler's schedule administration: saving, deleting and loading a schedule, and
 * queuing its next run. UpdateSchedule picks one of five Data.UpdateSchedule overloads from the
 * schedule's recurrence type, each of which runs the same update procedure with a different set of
 * pattern parameters. It then asks the schedule for its next execution date and, if there is one,
 * records a schedule instance before committing. GetSchedule goes the other way, reading one row
 * from Data.GetSchedule into a Schedule and filling only the pattern object that matches the
 * stored recurrence type. Admin holds no state between calls beyond the fixed connection name.
 */
using System;
using SourceCode.Data;
using SourceCode.EventBus.Scheduler.Authoring;
using SourceCode.EventBus.Utils;

namespace SourceCode.EventBus.Scheduler.ScheduleAdmin
{
	/// <summary>This class contains public methods for the SourceCode.EventBus.Scheduler.ScheduleAdmin.Admin class.</summary>

	public class Admin : MarshalByRefObject, IDisposable
	{
		/// <summary>
		/// Same connection name that Data uses, so both classes reach the same database.
		/// </summary>
		private const string _connectionName = "EventBusSchedulerDB";

		/// <summary>
		/// Initializes a new instance of the <see cref="Admin" /> class.
		/// </summary>
		public Admin()
		{
		}

		private Dac CreateDac()
		{
			// Each call returns a new Dac; the caller owns it and disposes it through its using
			// block.
			return new Dac(_connectionName);
		}

		/// <summary>This method updates a schedule.</summary>
		/// <param name="schedule">The Schedule instance with set properties.</param>
		/// <param name="user">The user executing the command.</param>
		/// <returns>The schedule instance ID of the updated schedule or of a newly created instance if ID supplied was 0.</returns>
		public int UpdateSchedule(Schedule schedule, string user)
		{
			using (Dac dac = CreateDac())
			{
				// Stays 0 unless one of the five recurrence cases below runs; otherwise it holds
				// the ID returned by the update procedure, which is the new ID when schedule.ID
				// was 0.
				int scheduleID = 0;

				// The writes and the next-instance insert run inside this delegate, and the
				// transaction is committed only after both have been issued.
				dac.ExecuteInTransaction(AmbientTransactionOption.None,
				x =>
				{
					// When the conversion yields null, DBNull.Value is sent so the procedure
					// receives a database null; Data unwraps any SqlDateTime into its DateTime
					// value before the call.
					object startDate = (object)Formatting.ConvertToSqlDateTime(schedule.RecurrenceRange.StartDate) ?? DBNull.Value;
					object endDate = (object)Formatting.ConvertToSqlDateTime(schedule.RecurrenceRange.EndDate) ?? DBNull.Value;

					switch (schedule.RecurrenceTypeID)
					{
						case (int)RecurrenceType.Interval:
							// The interval overload is chosen by its eighteen arguments; the
							// trailing 0 is the seconds parameter.
							scheduleID = Data.UpdateSchedule(schedule.ID,
															  schedule.Name,
															  schedule.Description,
															  schedule.RecurrenceTypeID,
															  schedule.RecurrencePatternID,
															  schedule.RecurrenceRangeID,
															  schedule.Disabled,
															  schedule.TypeID,
															  startDate,
															  endDate,
															  schedule.RecurrenceRange.Occurrences,
															  schedule.RecurrencePatternInterval.Years,
															  schedule.RecurrencePatternInterval.Months,
															  schedule.RecurrencePatternInterval.Weeks,
															  schedule.RecurrencePatternInterval.Days,
															  schedule.RecurrencePatternInterval.Hours,
															  schedule.RecurrencePatternInterval.Minutes,
															  0);
							break;

						case (int)RecurrenceType.Daily:
							// Overload with fourteen arguments ending in a bool and a string,
							// which sends EveryXDays, EveryWeekDay and StartTime.
							scheduleID = Data.UpdateSchedule(schedule.ID,
															  schedule.Name,
															  schedule.Description,
															  schedule.RecurrenceTypeID,
															  schedule.RecurrencePatternID,
															  schedule.RecurrenceRangeID,
															  schedule.Disabled,
															  schedule.TypeID,
															  startDate,
															  endDate,
															  schedule.RecurrenceRange.Occurrences,
															  schedule.RecurrencePatternDaily.EveryXDays,
															  schedule.RecurrencePatternDaily.EveryWeekDay,
															  schedule.RecurrencePatternDaily.StartTime.ToString()
															);

							break;

						case (int)RecurrenceType.Weekly:
							// Overload with seven day flags; Data sends Saturday under the
							// parameter name Saterday, matching the column GetSchedule reads back.
							scheduleID = Data.UpdateSchedule(schedule.ID,
															  schedule.Name,
															  schedule.Description,
															  schedule.RecurrenceTypeID,
															  schedule.RecurrencePatternID,
															  schedule.RecurrenceRangeID,
															  schedule.Disabled,
															  schedule.TypeID,
															  startDate,
															  endDate,
															  schedule.RecurrenceRange.Occurrences,
															  schedule.RecurrencePatternWeekly.EveryXWeeks,
															  schedule.RecurrencePatternWeekly.Sunday,
															  schedule.RecurrencePatternWeekly.Monday,
															  schedule.RecurrencePatternWeekly.Tuesday,
															  schedule.RecurrencePatternWeekly.Wednesday,
															  schedule.RecurrencePatternWeekly.Thursday,
															  schedule.RecurrencePatternWeekly.Friday,
															  schedule.RecurrencePatternWeekly.Saturday,
															  schedule.RecurrencePatternWeekly.StartTime.ToString());
							break;

						case (int)RecurrenceType.Monthly:
							// Argument order here is DayX then EveryXMonth, matching the monthly
							// overload's signature, which differs from the yearly one below.
							scheduleID = Data.UpdateSchedule(schedule.ID,
															  schedule.Name,
															  schedule.Description,
															  schedule.RecurrenceTypeID,
															  schedule.RecurrencePatternID,
															  schedule.RecurrenceRangeID,
															  schedule.Disabled,
															  schedule.TypeID,
															  startDate,
															  endDate,
															  schedule.RecurrenceRange.Occurrences,
															  schedule.RecurrencePatternMonthly.DayX,
															  schedule.RecurrencePatternMonthly.EveryXMonth,
															  schedule.RecurrencePatternMonthly.WeekX,
															  schedule.RecurrencePatternMonthly.DayType,
															  schedule.RecurrencePatternMonthly.StartTime.ToString());
							break;

						case (int)RecurrenceType.Yearly:

							// The trailing true is what selects the yearly overload, which sends
							// these values under the Year-prefixed parameter names.
							scheduleID = Data.UpdateSchedule(schedule.ID,
															  schedule.Name,
															  schedule.Description,
															  schedule.RecurrenceTypeID,
															  schedule.RecurrencePatternID,
															  schedule.RecurrenceRangeID,
															  schedule.Disabled,
															  schedule.TypeID,
															  startDate,
															  endDate,
															  schedule.RecurrenceRange.Occurrences,
															  schedule.RecurrencePatternYearly.EveryXMonth,
															  schedule.RecurrencePatternYearly.DayX,
															  schedule.RecurrencePatternYearly.WeekX,
															  schedule.RecurrencePatternYearly.DayType,
															  schedule.RecurrencePatternYearly.StartTime.ToString(),
															  true);

							break;

					}

					// DateTime.MinValue stands for no further execution date.
					DateTime nextDate = schedule.GetNextExecutionDate();

					// A disabled schedule is saved but gets no pending instance; an enabled one
					// gets an instance keyed by the ID returned above, so a newly created schedule
					// is queued under its new ID.
					if (nextDate != DateTime.MinValue && !schedule.Disabled)
					{
						Data.CreateScheduleInstance(scheduleID, nextDate);
					}

					x.Commit();
				});

				// Read after ExecuteInTransaction returns, so it reflects the value set inside the
				// delegate.
				return scheduleID;
			}
		}

		/// <summary>This method deletes a a schedule.</summary>
		/// <param name="id">the scheduleID.</param>
		public void DeleteSchedule(int id)
		{
			using (Dac dac = CreateDac())
			{
				dac.ExecuteInTransaction(AmbientTransactionOption.None,
				 x =>
				 {
					 Data.DeleteSchedule(id);

					 x.Commit();
				 });
			}
		}

		/// <summary>This method gets a schedule.</summary>
		/// <param name="id">The id.</param>
		/// <returns>Schedule instance.</returns>
		public static Schedule GetSchedule(int id)
		{
			Schedule schedule = null;
			System.Data.DataRow row = null;

			// Data.GetSchedule loads the procedure's result set into this table; only the first
			// row is used.
			using (System.Data.DataTable dataTable = Data.GetSchedule(id))
			{
				if (dataTable == null || dataTable.Rows.Count == 0)
				{
					// A missing schedule yields null rather than an exception, so callers must
					// check the result.
					return null;
				}

				row = dataTable.Rows[0];
			}

			// The constructor receives the recurrence type; column names such as RecurenceTypeID
			// must match the result set's spelling exactly.
			schedule = new Schedule((int)row["RecurenceTypeID"]);

			schedule.ID = (int)row["ScheduleID"];
			schedule.Name = (string)row["Name"];
			schedule.Description = (string)row["Description"];
			schedule.RecurrencePatternID = (int)row["RecurencePatternID"];
			schedule.RecurrenceRangeID = (int)row["RecurenceRangeID"];
			// A database null converts to an empty string, so both null and DBNull map to
			// DateTime.MinValue.
			schedule.LastRunDate = row["LastRunDate"] == null || row["LastRunDate"].ToString() == "" ? DateTime.MinValue : (DateTime)row["LastRunDate"];
			schedule.SuccessfulCount = (int)row["SuccessfulCount"];
			schedule.FailedCount = (int)row["FailedCount"];
			schedule.Disabled = (bool)row["Disabled"];
			// A null TypeID defaults to 1.
			schedule.TypeID = row["TypeID"] == DBNull.Value ? 1 : (int)row["TypeID"];
			schedule.RecurrenceRange.ID = (int)row["RecurenceRangeID"];

			if (row["StartDate"] == null || row["StartDate"].ToString() == "")
			{
				// A missing start date becomes DateTime.MinValue.
				schedule.RecurrenceRange.StartDate = DateTime.MinValue;
			}
			else
			{
				schedule.RecurrenceRange.StartDate = (DateTime)row["StartDate"];
			}

			if (row["EndDate"] == null || row["EndDate"].ToString() == "")
			{
				// A missing end date becomes DateTime.MaxValue, which leaves the range open-ended.
				schedule.RecurrenceRange.EndDate = DateTime.MaxValue;
			}
			else
			{
				schedule.RecurrenceRange.EndDate = (DateTime)row["EndDate"];
			}

			// Column name Occurences matches the parameter name UpdateSchedule sends.
			schedule.RecurrenceRange.Occurrences = (int)row["Occurences"];

			// Only the pattern object for the stored type is filled; the others keep whatever the
			// Schedule constructor gave them.
			switch (schedule.RecurrenceTypeID)
			{
				case (int)RecurrenceType.Interval:
					schedule.RecurrencePatternInterval.ID = (int)row["RecurencePatternID"];
					schedule.RecurrencePatternInterval.Years = (int)row["Years"];
					schedule.RecurrencePatternInterval.Months = (int)row["Months"];
					schedule.RecurrencePatternInterval.Weeks = (int)row["Weeks"];
					schedule.RecurrencePatternInterval.Days = (int)row["Days"];
					schedule.RecurrencePatternInterval.Hours = (int)row["Hours"];
					schedule.RecurrencePatternInterval.Minutes = (int)row["Minutes"];

					break;

				case (int)RecurrenceType.Daily:
					schedule.RecurrencePatternDaily.ID = (int)row["RecurencePatternID"];
					schedule.RecurrencePatternDaily.EveryXDays = (int)row["EveryXDays"];
					schedule.RecurrencePatternDaily.EveryWeekDay = (bool)row["EveryWeekDay"];
					// A null StartTime becomes midnight, Time(0, 0); otherwise the stored string
					// is parsed by Time. UpdateSchedule writes this value back as
					// StartTime.ToString().
					schedule.RecurrencePatternDaily.StartTime = row["StartTime"] == DBNull.Value ? new Time(0, 0) : new Time((string)row["StartTime"]);
					break;

				case (int)RecurrenceType.Weekly:
					schedule.RecurrencePatternWeekly.ID = (int)row["RecurencePatternID"];
					schedule.RecurrencePatternWeekly.EveryXWeeks = (int)row["EveryXWeeks"];
					schedule.RecurrencePatternWeekly.Sunday = (bool)row["Sunday"];
					schedule.RecurrencePatternWeekly.Monday = (bool)row["Monday"];
					schedule.RecurrencePatternWeekly.Tuesday = (bool)row["Tuesday"];
					schedule.RecurrencePatternWeekly.Wednesday = (bool)row["Wednesday"];
					schedule.RecurrencePatternWeekly.Thursday = (bool)row["Thursday"];
					schedule.RecurrencePatternWeekly.Friday = (bool)row["Friday"];
					// Column Saterday is the name under which the weekly overload stores the
					// Saturday flag.
					schedule.RecurrencePatternWeekly.Saturday = (bool)row["Saterday"];
					schedule.RecurrencePatternWeekly.StartTime = row["StartTime"] == DBNull.Value ? new Time(0, 0) : new Time((string)row["StartTime"]);
					break;

				case (int)RecurrenceType.Monthly:
					schedule.RecurrencePatternMonthly.ID = (int)row["RecurencePatternID"];
					schedule.RecurrencePatternMonthly.DayX = (int)row["DayX"];
					schedule.RecurrencePatternMonthly.EveryXMonth = (int)row["EveryXMonth"];
					schedule.RecurrencePatternMonthly.WeekX = (int)row["WeekX"];
					schedule.RecurrencePatternMonthly.DayType = (int)row["DayType"];
					schedule.RecurrencePatternMonthly.StartTime = row["StartTime"] == DBNull.Value ? new Time(0, 0) : new Time((string)row["StartTime"]);
					break;

				case (int)RecurrenceType.Yearly:
					schedule.RecurrencePatternYearly.ID = (int)row["RecurencePatternID"];
					// Yearly values come from the Year-prefixed columns that the yearly overload
					// writes, not from the monthly DayX and WeekX columns.
					schedule.RecurrencePatternYearly.EveryXMonth = (int)row["YearEveryXMonth"];
					schedule.RecurrencePatternYearly.DayX = (int)row["YearDayX"];
					schedule.RecurrencePatternYearly.WeekX = (int)row["YearWeekX"];
					schedule.RecurrencePatternYearly.DayType = (int)row["YearDayType"];
					schedule.RecurrencePatternYearly.StartTime = row["StartTime"] == DBNull.Value ? new Time(0, 0) : new Time((string)row["StartTime"]);
					break;
			}

			return schedule;
		}

		/// <summary>This method creates a schedule instance.</summary>
		/// <param name="scheduleID">ID of the schedule for which this instance is being created.</param>
		/// <param name="executionDate">Execution date assigned to the schedule instance.</param>
		/// <returns>Scedule instance ID.</returns>
		public static int CreateScheduleInstance(int scheduleID, object executionDate)
		{
			// The date is typed object, so a caller can pass a DateTime or DBNull.Value straight
			// through to the procedure; the result is the new instance ID.
			return Data.CreateScheduleInstance(scheduleID, executionDate);
		}

		/// <summary>This method executes a Dispose.</summary>
		public void Dispose()
		{
		}
	}
}
