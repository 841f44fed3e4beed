using System;

namespace SourceCode.EventBus.Scheduler.Authoring
{
	/// <summary>
	/// Runtime schedule object
	/// </summary>
	/// <remarks>
	/// Execution date times are always is server time
	/// </remarks>
	[Serializable]
	public class Schedule
	{
		#region Members

		private int? _id;
		private string _name = "";
		private string _description = "";
		private int? _recurrenceTypeID;
		private int? _recurrencePatternID;
		private int? _recurrenceRangeID;
		private DateTime? _lastRunDate;
		private DateTime? _lastExecutionDate;
		private int? _successfulCount;
		private int? _failedCount;
		private bool _disabled;
		private int? _typeID;

		#region Recurrence patterns

		private RecurrencePatternInterval _recurrencePatternInterval;
		private RecurrencePatternDaily _recurrencePatternDaily;
		private RecurrencePatternWeekly _recurrencePatternWeekly;
		private RecurrencePatternMonthly _recurrencePatternMonthly;
		private RecurrencePatternYearly _recurrencePatternYearly;

		#endregion // Recurrence patterns

		#region Recurrence range

		private RecurrenceRange _recurrenceRange;

		#endregion // Recurrence range

		#endregion //Members

		#region Constructors

		/// <summary>
		/// ctor
		/// </summary>
		public Schedule(int recurrencyTypeID)
		{
			_recurrenceTypeID = recurrencyTypeID;

			// Only the pattern for the given type is created here. The others stay null, and
			// GetNextExecutionDate reads only the pattern that matches the type.
			switch (_recurrenceTypeID)
			{
				case (int)RecurrenceType.Interval:
					_recurrencePatternInterval = new RecurrencePatternInterval();

					break;
				case (int)RecurrenceType.Daily:
					_recurrencePatternDaily = new RecurrencePatternDaily();

					break;
				case (int)RecurrenceType.Weekly:
					_recurrencePatternWeekly = new RecurrencePatternWeekly();

					break;
				case (int)RecurrenceType.Monthly:
					_recurrencePatternMonthly = new RecurrencePatternMonthly();

					break;
				case (int)RecurrenceType.Yearly:
					_recurrencePatternYearly = new RecurrencePatternYearly();
					break;
			}

			// Every schedule has a range, so the range checks in the Next methods can read it
			// directly.
			_recurrenceRange = new RecurrenceRange();
		}

		#endregion

		#region Properties

		/// <value>
		/// Schedule ID
		/// </value>
		public int ID
		{
			set
			{
				_id = value;
			}

			get
			{
				return _id ?? 0;
			}
		}

		/// <value>
		/// Schedule name
		/// </value>
		public String Name
		{
			get
			{
				return _name;
			}

			set
			{
				_name = value;
			}
		}

		/// <value>
		/// Schedule description
		/// </value>
		public String Description
		{
			get
			{
				return _description;
			}

			set
			{
				_description = value;
			}
		}

		/// <value>
		/// Schedule recurrence pattern type
		/// </value>
		/// <remarks>
		/// 0 = interval
		/// 1 = daily
		/// 2 = weekly
		/// 3 = monthly
		/// 4 = yearly
		/// </remarks>
		public int RecurrenceTypeID
		{
			set
			{
				_recurrenceTypeID = value;

				// The pattern matching the new type is not created here. It keeps whatever value
				// it already had.
				switch (_recurrenceTypeID)
				{
					case 0:
						_recurrencePatternDaily = new RecurrencePatternDaily();
						_recurrencePatternWeekly = new RecurrencePatternWeekly();
						_recurrencePatternMonthly = new RecurrencePatternMonthly();
						_recurrencePatternYearly = new RecurrencePatternYearly();
						break;

					case 1:
						_recurrencePatternInterval = new RecurrencePatternInterval();
						_recurrencePatternWeekly = new RecurrencePatternWeekly();
						_recurrencePatternMonthly = new RecurrencePatternMonthly();
						_recurrencePatternYearly = new RecurrencePatternYearly();
						break;

					case 2:
						_recurrencePatternInterval = new RecurrencePatternInterval();
						_recurrencePatternDaily = new RecurrencePatternDaily();
						_recurrencePatternMonthly = new RecurrencePatternMonthly();
						_recurrencePatternYearly = new RecurrencePatternYearly();
						break;

					case 3:
						_recurrencePatternInterval = new RecurrencePatternInterval();
						_recurrencePatternDaily = new RecurrencePatternDaily();
						_recurrencePatternWeekly = new RecurrencePatternWeekly();
						_recurrencePatternYearly = new RecurrencePatternYearly();
						break;

					case 4:
						_recurrencePatternInterval = new RecurrencePatternInterval();
						_recurrencePatternDaily = new RecurrencePatternDaily();
						_recurrencePatternWeekly = new RecurrencePatternWeekly();
						_recurrencePatternMonthly = new RecurrencePatternMonthly();
						break;
				}
			}

			get
			{
				return _recurrenceTypeID ?? 0;
			}
		}

		/// <value>
		/// Schedule recurrence pattern ID in DB table
		/// </value>
		public int RecurrencePatternID
		{
			set
			{
				_recurrencePatternID = value;
			}

			get
			{
				return _recurrencePatternID ?? 0;
			}
		}

		/// <value>
		/// Schedule recurrence range ID in DB table
		/// </value>
		public int RecurrenceRangeID
		{
			set
			{
				_recurrenceRangeID = value;
			}

			get
			{
				return _recurrenceRangeID ?? 0;
			}
		}

		/// <value>
		/// Schedule last run date, which can be different from the execution date at the time of an event going out
		/// </value>
		public DateTime LastRunDate
		{
			set
			{
				_lastRunDate = value;
			}

			get
			{
				// MinValue is read as never run, which sends the Next methods down their first-run
				// paths.
				return _lastRunDate ?? DateTime.MinValue;
			}
		}

		/// <value>
		/// Last execution date of the schedule e.g. the last event execution date
		/// </value>
		public DateTime LastExecutionDate
		{
			set
			{
				_lastExecutionDate = value;
			}

			get
			{
				return _lastExecutionDate ?? DateTime.MinValue;
			}
		}

		/// <value>
		/// Count of successful scheduled event executions
		/// </value>
		public int SuccessfulCount
		{
			set
			{
				_successfulCount = value;
			}

			get
			{
				return _successfulCount ?? 0;
			}
		}

		/// <value>
		/// Count of failed scheduled event executions
		/// </value>
		public int FailedCount
		{
			set
			{
				_failedCount = value;
			}

			get
			{
				return _failedCount ?? 0;
			}
		}
		/// <value>
		/// Return true if the schedule has been disabled otherwise false
		/// </value>
		public bool Disabled
		{
			set
			{
				_disabled = value;
			}

			get
			{
				return _disabled;
			}
		}

		/// <value>
		/// Schedule type ID, defaults to 1
		/// </value>
		public int TypeID
		{
			set { _typeID = value; }
			// TypeID defaults to 1 when it was never set.
			get { return (_typeID ?? 1); }
		}

		#region Recurrence patterns

		/// <value>
		/// Schedule recurrence interval pattern object - valid only for "Interval" recurrence type
		/// </value>
		public RecurrencePatternInterval RecurrencePatternInterval
		{
			set
			{
				if (_recurrenceTypeID == 0)
				{
					_recurrencePatternInterval = value;
				}
			}

			get
			{
				return _recurrencePatternInterval;
			}
		}

		/// <value>
		/// Schedule recurrence daily pattern object - valid only for "Daily" recurrence type
		/// </value>
		public RecurrencePatternDaily RecurrencePatternDaily
		{
			set
			{
				if (_recurrenceTypeID == 1)
				{
					_recurrencePatternDaily = value;
				}
			}

			get
			{
				return _recurrencePatternDaily;
			}
		}

		/// <value>
		/// Schedule recurrence weekly pattern object - valid only for "Weekly" recurrence type
		/// </value>
		public RecurrencePatternWeekly RecurrencePatternWeekly
		{
			set
			{
				if (_recurrenceTypeID == 2)
				{
					_recurrencePatternWeekly = value;
				}
			}

			get
			{
				return _recurrencePatternWeekly;
			}
		}

		/// <value>
		/// Schedule recurrence monthly pattern object - valid only for "Monthly" recurrence type
		/// </value>
		public RecurrencePatternMonthly RecurrencePatternMonthly
		{
			set
			{
				if (_recurrenceTypeID == 3)
				{
					_recurrencePatternMonthly = value;
				}
			}

			get
			{
				return _recurrencePatternMonthly;
			}
		}

		/// <value>
		/// Schedule recurrence yearly pattern object - valid only for "Yearly" recurrence type
		/// </value>
		public RecurrencePatternYearly RecurrencePatternYearly
		{
			set
			{
				if (_recurrenceTypeID == 4)
				{
					_recurrencePatternYearly = value;
				}
			}

			get
			{
				return _recurrencePatternYearly;
			}
		}

		#endregion

		#region Recurrence range

		/// <value>
		/// Schedule recurrence range object
		/// </value>
		public RecurrenceRange RecurrenceRange
		{
			set
			{
				_recurrenceRange = value;
			}

			get
			{
				return _recurrenceRange;
			}
		}

		#endregion

		#endregion

		#region Method

		/// <summary>
		/// Returns next execution date (date and time) based on objects defined in this class.
		/// </summary>
		/// <returns>
		/// Execution date (date and time). DateTime.MinValue means that there is no next execution date.
		/// </returns> 
		public DateTime GetNextExecutionDate()
		{
			// An unknown recurrence type yields MinValue, the same value as an ended schedule.
			DateTime nextExecutionDateTime = DateTime.MinValue;

			switch (_recurrenceTypeID)
			{
				case (int)RecurrenceType.Interval:
					nextExecutionDateTime = GetNextIntervalDate();
					break;
				case (int)RecurrenceType.Daily:
					nextExecutionDateTime = GetNextDailyDate();

					break;
				case (int)RecurrenceType.Weekly:
					nextExecutionDateTime = GetNextWeeklyDate();

					break;
				case (int)RecurrenceType.Monthly:
					nextExecutionDateTime = GetNextMonthlyDate();

					break;
				case (int)RecurrenceType.Yearly:
					nextExecutionDateTime = GetNextYearlyDate();

					break;
			}

			return nextExecutionDateTime;
		}

		/// <summary>
		/// Return next yearly date.
		/// </summary>
		private DateTime GetNextYearlyDate()
		{
			DateTime date = DateTime.MinValue;
			bool first = false;

			if (_lastRunDate == null || _lastRunDate == DateTime.MinValue)
			{
				first = true;

				if (_recurrenceRange.StartDate == DateTime.MinValue)
				{
					date = GetDateTime(DateTime.Now, _recurrencePatternYearly.StartTime);
				}
				else
				{
					date = GetDateTime(_recurrenceRange.StartDate, _recurrencePatternYearly.StartTime);
				}
			}
			else
			{
				first = false;
				date = GetDateTime(this.LastRunDate, _recurrencePatternYearly.StartTime);
			}

			// DayX > 0 means a fixed day of the month. Otherwise WeekX and DayType pick the nth
			// weekday.
			if (_recurrencePatternYearly.DayX > 0)
			{
				if (first)
				{
					date = replaceDateDay(date, 1);
					// In yearly patterns EveryXMonth is the month number to run in, 1 to 12, not a
					// step size.
					date = replaceDateMonth(date, _recurrencePatternYearly.EveryXMonth);
					date = replaceDateDay(date, _recurrencePatternYearly.DayX);

					while (date < DateTime.Now || date < GetDateTime(_recurrenceRange.StartDate, _recurrencePatternYearly.StartTime))
					{
						date = date.AddYears(1);
					}
				}
				else
				{
					date = replaceDateDay(date, _recurrencePatternYearly.DayX);
					date = replaceDateMonth(date, _recurrencePatternYearly.EveryXMonth);
					date = date.AddYears(1);

					while (date < DateTime.Now || date < GetDateTime(_recurrenceRange.StartDate, _recurrencePatternYearly.StartTime))
					{
						date = date.AddYears(1);
					}
				}
			}
			else
			{
				if (first)
				{
					date = replaceDateMonth(replaceDateDay(date, 1), _recurrencePatternYearly.EveryXMonth);
					date = replaceDateDay(date, GetMonthlyDatePerSpecifiedWeekAndDay(date, _recurrencePatternYearly.WeekX,
																						_recurrencePatternYearly.DayType));
					while (date < DateTime.Now || date < GetDateTime(_recurrenceRange.StartDate, _recurrencePatternYearly.StartTime))
					{
						date = date.AddYears(1);
						date = replaceDateDay(date,
											  GetMonthlyDatePerSpecifiedWeekAndDay(date, _recurrencePatternYearly.WeekX,
																				   _recurrencePatternYearly.DayType));
					}
				}
				else
				{
					// The year is advanced before the month and day are set again, so a later run
					// never repeats the year of the last run.
					date = date.AddYears(1);
					date = replaceDateMonth(date, _recurrencePatternYearly.EveryXMonth);
					date = replaceDateDay(date, GetMonthlyDatePerSpecifiedWeekAndDay(date, _recurrencePatternYearly.WeekX,
																						_recurrencePatternYearly.DayType));

					while (date < DateTime.Now || date < GetDateTime(_recurrenceRange.StartDate, _recurrencePatternYearly.StartTime))
					{
						date = date.AddYears(1);
						date = replaceDateDay(date,
											  GetMonthlyDatePerSpecifiedWeekAndDay(date, _recurrencePatternYearly.WeekX,
																				   _recurrencePatternYearly.DayType));
					}
				}
			}

			// EndDate set to MaxValue means the range has no end.
			if (_recurrenceRange.EndDate != DateTime.MaxValue)
				if (date > _recurrenceRange.EndDate)
					date = DateTime.MinValue;

			// Occurrences = 0 means there is no limit. Failed runs count toward the limit as well
			// as successful ones.
			if (_recurrenceRange.Occurrences != 0)
				if (SuccessfulCount + FailedCount >= _recurrenceRange.Occurrences)
					date = DateTime.MinValue;

			return date;
		}

		/// <summary>
		/// Return next monthly date.
		/// </summary>
		/// <returns>DateTime.MinValue in case of no next date (schedule has ended).</returns>
		private DateTime GetNextMonthlyDate()
		{
			DateTime date = DateTime.MinValue;
			bool first = false;

			if (_lastRunDate == null || _lastRunDate == DateTime.MinValue)
			{
				first = true;

				if (_recurrenceRange.StartDate == DateTime.MinValue)
				{
					date = GetDateTime(DateTime.Now, _recurrencePatternMonthly.StartTime);
				}
				else
				{
					date = GetDateTime(_recurrenceRange.StartDate, _recurrencePatternMonthly.StartTime);
				}
			}
			else
			{
				first = false;
				date = GetDateTime(this.LastRunDate, _recurrencePatternMonthly.StartTime);
			}

			if (_recurrencePatternMonthly.DayX > 0)
			{
				if (first)
				{
					// A DayX past the end of the month falls on its last day, for example DayX = 31
					// in April gives the 30th.
					date = replaceDateDayClamped(date, _recurrencePatternMonthly.DayX);

					while (date < DateTime.Now || date < GetDateTime(_recurrenceRange.StartDate, _recurrencePatternMonthly.StartTime))
					{
						// A first run moves one month at a time, whatever EveryXMonth says, so it
						// finds the nearest month on or after the start.
						date = date.AddMonths(1);
						date = replaceDateDayClamped(date, _recurrencePatternMonthly.DayX);
					}
				}
				else
				{
					date = date.AddMonths(_recurrencePatternMonthly.EveryXMonth);
					date = replaceDateDayClamped(date, _recurrencePatternMonthly.DayX);

					// With EveryXMonth = 0 the loop is skipped, and the date may be left in the
					// past.
					while ((date < DateTime.Now || date < GetDateTime(_recurrenceRange.StartDate, _recurrencePatternMonthly.StartTime)) &&
						_recurrencePatternMonthly.EveryXMonth > 0)
					{
						date = date.AddMonths(_recurrencePatternMonthly.EveryXMonth);
					}
				}
			}
			else
			{
				if (first)
				{
					date = replaceDateDay(date, GetMonthlyDatePerSpecifiedWeekAndDay(date, _recurrencePatternMonthly.WeekX,
																						_recurrencePatternMonthly.DayType));
					while (date < DateTime.Now || date < GetDateTime(_recurrenceRange.StartDate, _recurrencePatternMonthly.StartTime))
					{
						// The nth weekday falls on a different day number in each month, so the
						// day is worked out again after every step.
						date = date.AddMonths(1);
						date = replaceDateDay(date,
											  GetMonthlyDatePerSpecifiedWeekAndDay(date, _recurrencePatternMonthly.WeekX,
																				   _recurrencePatternMonthly.DayType));
					}
				}
				else
				{
					// The month is advanced before the weekday is resolved, so the day number
					// comes from the target month.
					date = date.AddMonths(_recurrencePatternMonthly.EveryXMonth);
					date = replaceDateDay(date, GetMonthlyDatePerSpecifiedWeekAndDay(date, _recurrencePatternMonthly.WeekX,
																						_recurrencePatternMonthly.DayType));

					while ((date < DateTime.Now || date < GetDateTime(_recurrenceRange.StartDate, _recurrencePatternMonthly.StartTime)) &&
						_recurrencePatternMonthly.EveryXMonth > 0)
					{
						date = date.AddMonths(_recurrencePatternMonthly.EveryXMonth);
						date = replaceDateDay(date,
										  GetMonthlyDatePerSpecifiedWeekAndDay(date, _recurrencePatternMonthly.WeekX,
																			   _recurrencePatternMonthly.DayType));
					}
				}
			}

			if (_recurrenceRange.EndDate != DateTime.MaxValue)
				if (date > _recurrenceRange.EndDate)
					date = DateTime.MinValue;

			if (_recurrenceRange.Occurrences != 0)
				if (SuccessfulCount + FailedCount >= _recurrenceRange.Occurrences)
					date = DateTime.MinValue;

			return date;
		}

		/// <summary>
		/// Return next weekly date.
		/// </summary>
		private DateTime GetNextWeeklyDate()
		{
			DateTime date = DateTime.MinValue;
			bool first = false;
			bool ok = false;

			if (_lastRunDate == null || _lastRunDate == DateTime.MinValue)
			{
				first = true;

				if (_recurrenceRange.StartDate == DateTime.MinValue)
				{
					date = GetDateTime(DateTime.Now, _recurrencePatternWeekly.StartTime);
				}
				else
				{
					date = GetDateTime(_recurrenceRange.StartDate, _recurrencePatternWeekly.StartTime);
				}
			}
			else
			{
				first = false;
				// The time from LastRunDate is kept here and replaced by StartTime just below.
				date = this.LastRunDate;
			}

			if (first)
			{
				// On a first run, the next date is the earliest selected weekday whose StartTime
				// is still ahead of now. If no weekday is selected, this loop never ends.
				while (!(isDayOfWeekSelected(date)) || System.DateTime.Now > GetDateTime(date, _recurrencePatternWeekly.StartTime))
				{
					date = GetDateTime(date.AddDays(1), _recurrencePatternWeekly.StartTime);
				}
			}
			else
			{
				date = GetDateTime(date.AddDays(1), _recurrencePatternWeekly.StartTime);

				// This scans the rest of the current week, up to Saturday. Weeks are taken to
				// start on Sunday, so reaching Sunday means the week is used up.
				while (date.DayOfWeek != DayOfWeek.Sunday) // Day is finished Sunday value 0
				{
					if (isDayOfWeekSelected(date) && System.DateTime.Now < GetDateTime(date, _recurrencePatternWeekly.StartTime))
					{
						ok = true;
						break;
					}
					date = date.AddDays(1);
				}

				if (!ok)
				{
					// The scan left date on a Sunday, and this skips the idle weeks. With
					// EveryXWeeks = 2, 7 days are added, so the search resumes on the Sunday one
					// week later. With EveryXWeeks = 1, nothing is added.
					date = addWeeks(date, _recurrencePatternWeekly.EveryXWeeks - 1);

					while (!(isDayOfWeekSelected(date)) || System.DateTime.Now > GetDateTime(date, _recurrencePatternWeekly.StartTime))
					{
						date = GetDateTime(date.AddDays(1), _recurrencePatternWeekly.StartTime);
					}
				}
			}

			if (_recurrenceRange.EndDate != DateTime.MaxValue)
				if (date > _recurrenceRange.EndDate)
					date = DateTime.MinValue;

			if (_recurrenceRange.Occurrences != 0)
				if (SuccessfulCount + FailedCount >= _recurrenceRange.Occurrences)
					date = DateTime.MinValue;

			return date;
		}

		/// <summary>
		/// Return next daily date.
		/// </summary>
		private DateTime GetNextDailyDate()
		{
			DateTime date = DateTime.MinValue;
			int everyXDay = 0;

			if (_recurrenceRange.StartDate == DateTime.MinValue)
			{
				date = GetDateTime(this.LastRunDate != DateTime.MinValue ? this.LastRunDate : DateTime.Now, _recurrencePatternDaily.StartTime);
			}
			else
			{
				date = GetDateTime(_recurrenceRange.StartDate, _recurrencePatternDaily.StartTime);
			}

			if (_recurrencePatternDaily.EveryWeekDay)
			{
				// Every-weekday schedules step one day at a time and rely on the weekend shift
				// below.
				everyXDay = 1;
			}
			else
			{
				everyXDay = _recurrencePatternDaily.EveryXDays;
			}

			if (_lastRunDate != null)
			{
				// This only pushes past the start date when the last run was on that same calendar
				// date. Later runs are skipped by the loop below.
				if (_lastRunDate.Value.Date.Equals(date.Date))
				{
					date = date.AddDays(everyXDay);
				}
			}

			// Steps are counted from the start date (or the last run when there is no start date),
			// so the cadence stays on that anchor. With EveryXDays = 3 and a Monday start, runs fall on Monday,
			// Thursday, Sunday and so on. EveryXDays must be positive for this loop to end.
			while (date < System.DateTime.Now)
			{
				date = date.AddDays(everyXDay);
			}

			if (_recurrencePatternDaily.EveryWeekDay)
			{
				// This is applied after the stepping, so a step landing on Saturday or Sunday
				// moves to Monday. The next calculation then steps from the start date again.
				date = GetNextWeekdayDate(date);
			}

			if (_recurrenceRange.EndDate != DateTime.MaxValue)
				if (date > _recurrenceRange.EndDate)
					date = DateTime.MinValue;

			if (_recurrenceRange.Occurrences != 0)
				if (SuccessfulCount + FailedCount >= _recurrenceRange.Occurrences)
					date = DateTime.MinValue;

			return date;
		}


		/// <summary>
		/// Return next interval date.
		/// </summary>
		private DateTime GetNextIntervalDate()
		{
			DateTime date = DateTime.MinValue;
			
			
			int days = (this.RecurrencePatternInterval.Weeks * 7) + this.RecurrencePatternInterval.Days;

			// Without a recorded execution, the range start date is the anchor. If that is
			// MinValue too, the interval is measured from year 1.
			DateTime lastExecution = _lastExecutionDate.HasValue ? _lastExecutionDate.Value : _recurrenceRange.StartDate;
			DateTime roundedExecution = lastExecution.AddYears(this.RecurrencePatternInterval.Years)
				.AddMonths(this.RecurrencePatternInterval.Months)
				.AddDays(days)
				.AddHours(this.RecurrencePatternInterval.Hours)
				.AddMinutes(this.RecurrencePatternInterval.Minutes);
			// The interval is measured once, from the anchor, so calendar units become a fixed
			// length. With Months = 1 and an anchor of 31 Jan 2023, AddMonths gives 28 Feb and
			// every later step is 28 days, whatever the month.
			TimeSpan interval = roundedExecution.Subtract(lastExecution);

            if (_lastRunDate != null && _lastRunDate != DateTime.MinValue)
            {
                date = _lastExecutionDate.HasValue ? _lastExecutionDate.Value : lastExecution;
                while (date <= System.DateTime.Now)
                {
                    // Stepping from the last execution keeps runs in phase with it. The <= test
                    // makes the result strictly later than now.
                    date = date.AddMinutes(interval.TotalMinutes);
                }
            }
            else
            {
                if (_recurrenceRange.StartDate > System.DateTime.Now)
                {
                    // A start date still in the future is returned as is, with no StartTime
                    // applied. Interval patterns have none.
                    date = _recurrenceRange.StartDate;
                }
                else
                {
                    if (_recurrenceRange.StartDate == DateTime.MinValue)
                    {
                        // One tick before now makes the loop below run at least once, so a
                        // schedule with no start date first fires one interval from now.
                        date = System.DateTime.Now.AddTicks(-1);
                    }
                    else
                    {
                        date = _recurrenceRange.StartDate;
                    }

                    while (date < System.DateTime.Now)
                    {
                        date = date.AddMinutes(interval.TotalMinutes);
                    }
                }
            }

			if (_recurrenceRange.EndDate != DateTime.MaxValue)
				if (date > _recurrenceRange.EndDate)
					date = DateTime.MinValue;

			if (_recurrenceRange.Occurrences != 0)
				if (SuccessfulCount + FailedCount >= _recurrenceRange.Occurrences)
					date = DateTime.MinValue;

			return date;
		}

		/// <summary>
		/// Return day of month for the specified week and day type.
		/// </summary>
		private int GetMonthlyDatePerSpecifiedWeekAndDay(DateTime date, int weekX, int dayType)
		{
			int day = 1;
			int increment = 0;
			int daysInMonth = 0;

			if (dayType == (int)SourceCode.EventBus.Scheduler.Authoring.DayType.Day)
			{
				if (weekX == (int)SourceCode.EventBus.Scheduler.Authoring.WeekX.Last)
				{
					// With DayType.Day, WeekX is read as a plain day number 1 to 4, and Last means
					// the last day of the month.
					day = DateTime.DaysInMonth(date.Year, date.Month);
				}
				else
				{
					day = weekX;
				}
			}
			else
			{
				if (weekX == (int)SourceCode.EventBus.Scheduler.Authoring.WeekX.Last)
				{
					daysInMonth = DateTime.DaysInMonth(date.Year, date.Month);
					date = replaceDateDay(date, daysInMonth);

					// This walks back from the last day of the month to the last matching weekday,
					// which is always within the final seven days.
					while (date.Day >= 1)
					{
						// DayType values 0 to 6 match System.DayOfWeek, so the cast comparison is
						// valid.
						if ((int)date.DayOfWeek == dayType)
						{
							break;
						}

						date = date.AddDays(-1);
					}

					day = date.Day;
				}
				else
				{
					date = replaceDateDay(date, 1);
					daysInMonth = DateTime.DaysInMonth(date.Year, date.Month);

					// This counts matches of the weekday from the 1st and stops at the WeekX-th
					// one. With WeekX = 2 and Monday, a month starting on a Wednesday gives the
					// 13th.
					while (date.Day <= daysInMonth)
					{
						if ((int)date.DayOfWeek == dayType)
						{
							increment += 1;

							if (increment == weekX)
							{
								break;
							}
						}
						date = date.AddDays(1);
					}

					day = date.Day;
				}
			}

			return day;
		}

		/// <summary>
		/// Concatenate date and time.
		/// </summary>
		private DateTime GetDateTime(DateTime date, Time time)
		{
			

			// Seconds are dropped, so every computed time falls on a whole minute.
			return new DateTime(date.Year, date.Month, date.Day, time.Hour, time.Minute, 0);
		}

		/// <summary>
		/// Increment weeks in specified date.
		/// </summary>
		private DateTime addWeeks(DateTime date, int weeks)
		{
			return date.AddDays(weeks * 7);
		}

		/// <summary>
		/// If specfied date is saturday or sunday return next monday.
		/// </summary>
		private DateTime GetNextWeekdayDate(DateTime date)
		{
			DateTime day = date;

			if (date.DayOfWeek == DayOfWeek.Saturday)
			{
				day = date.AddDays(2);
			}

			if (date.DayOfWeek == DayOfWeek.Sunday)
			{
				day = date.AddDays(1);
			}

			return day;
		}

		/// <summary>
		/// Return true if specified day is selected in a weekly recurrence pattern.
		/// </summary>
		private bool isDayOfWeekSelected(DateTime date)
		{
			bool ret = false;

			switch (date.DayOfWeek)
			{
				case DayOfWeek.Sunday:
					if (_recurrencePatternWeekly.Sunday) ret = true;
					break;
				case DayOfWeek.Monday:
					if (_recurrencePatternWeekly.Monday) ret = true;
					break;
				case DayOfWeek.Tuesday:
					if (_recurrencePatternWeekly.Tuesday) ret = true;
					break;
				case DayOfWeek.Wednesday:
					if (_recurrencePatternWeekly.Wednesday) ret = true;
					break;
				case DayOfWeek.Thursday:
					if (_recurrencePatternWeekly.Thursday) ret = true;
					break;
				case DayOfWeek.Friday:
					if (_recurrencePatternWeekly.Friday) ret = true;
					break;
				case DayOfWeek.Saturday:
					if (_recurrencePatternWeekly.Saturday) ret = true;
					break;
			}

			return ret;
		}

		/// <summary>
		/// Change only day in date.
		/// </summary>
		private DateTime replaceDateDay(DateTime date, int day)
		{
			// The time of day is kept. The day must be valid for the month, or DateTime throws.
			return new DateTime(date.Year, date.Month, day, date.Hour, date.Minute, date.Second);
		}

		/// <summary>
		/// Change only day in date; a day past the end of the month gives its last day.
		/// </summary>
		private DateTime replaceDateDayClamped(DateTime date, int day)
		{
			return replaceDateDay(date, Math.Min(day, DateTime.DaysInMonth(date.Year, date.Month)));
		}

		/// <summary>
		/// Change only month in date.
		/// </summary>
		private DateTime replaceDateMonth(DateTime date, int month)
		{
			// The day must exist in the new month, so day 31 with month 2 throws.
			return new DateTime(date.Year, month, date.Day, date.Hour, date.Minute, date.Second);
		}

		#endregion
	}

	/// <summary>
	/// Type of a recurrence. Determined by which object of the class Schedule is persisted.
	/// </summary>
	[Serializable]
	public enum RecurrenceType
	{
		/// <summary>
		/// These values match the numeric cases in the RecurrenceTypeID setter.
		/// </summary>
		Interval = 0,
		Daily = 1,
		Weekly = 2,
		Monthly = 3,
		Yearly = 4,
	}

	/// <summary>
	/// Type of a week in a month.
	/// </summary>
	public enum WeekX
	{
		First = 1,
		Second = 2,
		Third = 3,
		Fourth = 4,
		/// <summary>
		/// Last sits outside 1 to 4 so that it can stand for the last week or the last day.
		/// </summary>
		Last = 5,
	}

	/// <summary>
	/// Type of a day.
	/// </summary>
	public enum DayType
	{
		Sunday = 0,
		Monday = 1,
		Tuesday = 2,
		Wednesday = 3,
		Thursday = 4,
		Friday = 5,
		Saturday = 6,
		/// <summary>
		/// Day = 7 lies outside the DayOfWeek range and marks a day-of-month choice rather than a
		/// weekday.
		/// </summary>
		Day = 7
	}
}
