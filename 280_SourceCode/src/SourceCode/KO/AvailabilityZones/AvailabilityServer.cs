/*
 * Works out when a piece of work of a given duration finishes when only an availability zone's
 * working time is counted, and passes zone storage and user-to-zone assignment calls straight to
 * an IAvailabilityPersistance instance. The ZoneCalculateEvent and UserCalculateEvent overloads
 * first find a zone: a named zone, the user's zone, or the stored default. They load it and hand
 * it to InternalCalculateEvent or InternalCalculateEventBackward. Those two loops move a timestamp
 * through the days, choosing between weekly working hours and dated entries for each day. They
 * call the Calculate helpers, which advance the timestamp and update the thread-static running
 * totals. Each loop resets the totals before it starts and stops once the total reaches the
 * requested duration.
 */
using System;
using System.Collections.Generic;
using SourceCode.KO.AvailabilityZones;

namespace SourceCode.KO.AvailabilityZones
{
	/// <summary>
	/// Class methods and properties.
	/// </summary>
	public class AvailabilityServer
	{
		//instance of persistance layer
		internal IAvailabilityPersistance m_persistance;
		/// <summary>
		/// Shared by every instance and every call on the same thread. The Calculate helpers read and update these two
		/// fields as the running total of time consumed and the target, so a calculation's result
		/// depends on no other calculation touching them while it runs.
		/// </summary>
		[ThreadStatic]
		internal static TimeSpan _durationObtained = new TimeSpan();
		/// <summary>
		/// ThreadStatic initializers run only on the thread that first initializes the class. On
		/// every other thread both fields start at default(TimeSpan), which is also zero, so the
		/// starting value is the same on all threads.
		/// </summary>
		[ThreadStatic]
		internal static TimeSpan _durationReqeusted = new TimeSpan();

		/// <summary>
		/// server object
		/// </summary>
		/// <param name="connectionstring"></param>
		public void Init(string connectionstring)
		{
			// The connection string is passed on unchanged. Every other method reaches storage
			// through this same m_persistance instance.
			m_persistance.Init(connectionstring);
		}
		/// <summary>
		/// List all of the availibilities zone in 
		/// the KO satabase.
		/// </summary>
		/// <returns></returns>
		public List<string> ZoneListAll()
		{
			return m_persistance.ZoneListAll();
		}

		/// <summary>
		/// Create a new availibility zone
		/// </summary>
		/// <param name="newzone">The Availibility zone object</param>
		public void ZoneCreateNew(AvailabilityZone newzone)
		{
			m_persistance.ZoneCreateNew(newzone);
		}

		/// <summary>
		/// Load the KO Availibility zone from the database
		/// </summary>
		/// <param name="zonename"></param>
		/// <returns></returns>
		public AvailabilityZone ZoneLoad(string zonename)
		{
			return m_persistance.ZoneLoad(zonename);
		}

		/// <summary>
		/// Save a KO availibility zone in the database.
		/// </summary>
		/// <param name="zone"></param>
		public void ZoneSave(AvailabilityZone zone)
		{
			m_persistance.ZoneSave(zone);
		}

		/// <summary>
		/// Confirm a KO avaialibily zone exists in the database.
		/// </summary>
		/// <param name="zonename"></param>
		/// <returns></returns>
		public bool ZoneExists(string zonename)
		{
			return m_persistance.ZoneExists(zonename);
		}
		/// <summary>
		/// Delete a KO avaialibily zone from the database.
		/// </summary>
		/// <param name="zonename">KO Availibility Zone Name</param>
		public void ZoneDelete(string zonename)
		{
			m_persistance.ZoneDelete(zonename);
		}
		/// <summary>
		/// Set a KO Call out Zone to be the default
		/// call out zone for Host Server.
		/// </summary>
		/// <param name="zonename">Call out Zone Name</param>
		public void ZoneSetDefault(string zonename)
		{
			m_persistance.ZoneSetDefault(zonename);
		}
		/// <summary>
		/// Host Server's default KO call out zone.
		/// </summary>
		/// <returns></returns>
		public string ZoneGetDefault()
		{
			// ZoneCalculateEvent treats a null result as "no default zone" and falls back to plain
			// addition.
			return m_persistance.ZoneGetDefault();
		}
		/// <summary>
		/// List the users for a given availibility zone.
		/// </summary>
		/// <param name="zonename"></param>
		/// <returns></returns>
		public List<string> ZoneListUsers(string zonename)
		{
			return m_persistance.ZoneListUsers(zonename);
		}
		/// <summary>
		/// Calculates when an new event should occur based on the timetable,
		/// and the availibilty logic for the Host Server default zone and the
		/// K2 server settings 
		/// </summary>
		/// <param name="StartDateTime"></param>
		/// <param name="DurationRequested"></param>
		/// <param name="calculateOptions"></param>
		/// <returns></returns>
		public DateTime ZoneCalculateEvent(DateTime StartDateTime, TimeSpan DurationRequested, CalculationOptions calculateOptions)
		{
			//1. Find the default zone for Host Server
			string zonename = m_persistance.ZoneGetDefault();

			//No default zone, use differene
			if (zonename == null)
			{
				// Without a default zone the result is plain elapsed time. A 10:00 start plus 3
				// hours gives 13:00, with no working hours, dated entries or GMT offset applied.
				return StartDateTime.Add(DurationRequested);
			}

			//2. Load the K2 server settings, availibilty object will request those.
			AvailabilityZone Zone = m_persistance.ZoneLoad(zonename);

			//3. Calculate!
			if (calculateOptions != CalculationOptions.CalculatePastDate)
			{
				// Any option other than CalculatePastDate, including CalculateFutureDate, runs the
				// forward calculation.
				return InternalCalculateEvent(StartDateTime, DurationRequested, Zone);
			}
			else
			{
				return InternalCalculateEventBackward(StartDateTime, DurationRequested, Zone);
			}

		}

		/// <summary>
		/// Calculates when an new event should occur based on the timetable,
		/// and the availibility logic for the specifified zone.
		/// logic for the K2 server settings.
		/// </summary>
		/// <param name="zonename"></param>
		/// <param name="StartDateTime">Timestamp when event starts</param>
		/// <param name="DurationRequested">Duration for Event to run for</param>
		/// <param name="calculateOptions">Calculated Date</param>
		/// <returns></returns>
		public DateTime ZoneCalculateEvent(string zonename, DateTime StartDateTime, TimeSpan DurationRequested, CalculationOptions calculateOptions)
		{
			//1)
			if (!string.IsNullOrEmpty(zonename) && m_persistance.ZoneExists(zonename))
			{
				//2. Load the K2 server settings, availibilty object will request those.
				AvailabilityZone Zone = m_persistance.ZoneLoad(zonename);

				//3. Calculate!
				if (calculateOptions != CalculationOptions.CalculatePastDate)
				{
					return InternalCalculateEvent(StartDateTime, DurationRequested, Zone);
				}
				else
				{
					return InternalCalculateEventBackward(StartDateTime, DurationRequested, Zone);
				}
			}
			else
			{
				// Reached when the name is null, empty or not found by ZoneExists. The call then
				// behaves exactly like the default-zone overload, including its plain-addition
				// fallback.
				return ZoneCalculateEvent(StartDateTime, DurationRequested, calculateOptions);
			}

		}
		/// <summary>
		/// Calculates when an new event should occur based on the timetable,
		/// and the availibilty logic for the Host Server default zone and the
		/// K2 server settings for a future date
		/// </summary>
		/// <param name="StartDateTime"></param>
		/// <param name="DurationRequested"></param>
		/// <returns></returns>
		public DateTime ZoneCalculateEvent(DateTime StartDateTime, TimeSpan DurationRequested)
		{
			// Overloads without options always calculate forward.
			return ZoneCalculateEvent(StartDateTime, DurationRequested, CalculationOptions.CalculateFutureDate);
		}

		/// <summary>
		/// Calculates when an new event should occur based on the timetable,
		/// and the availibilty logic for the specifified zone.
		/// logic for the K2 server settings.
		/// </summary>
		/// <param name="zonename"></param>
		/// <param name="StartDateTime">Timestamp when event starts</param>
		/// <param name="DurationRequested">Duration for Event to run for</param>
		/// <returns></returns>
		public DateTime ZoneCalculateEvent(string zonename, DateTime StartDateTime, TimeSpan DurationRequested)
		{
			return ZoneCalculateEvent(zonename, StartDateTime, DurationRequested, CalculationOptions.CalculateFutureDate);
		}

		/// <summary>
		/// Set the availibility zone for a given user.
		/// </summary>
		/// <param name="username">Logged in user</param>
		/// <param name="zonename">Name of Availibility zone to use.</param>
		public void UserSetZone(string username, string zonename)
		{
			m_persistance.UserSetZone(username, zonename);
		}
		/// <summary>
		/// Get the availibilty for a given zone
		/// </summary>
		/// <param name="username"></param>
		/// <returns></returns>
		public string UserGetZone(string username)
		{
			return m_persistance.UserGetZone(username);
		}

		/// <summary>
		/// Delete the users availibility zone
		/// </summary>
		/// <param name="username"></param>
		public void UserDeleteZone(string username)
		{
			m_persistance.UserDeleteZone(username);
		}

		/// <summary>
		/// Calculate the availibility zone for a given user.
		/// </summary>
		/// <param name="username">Logged in user</param>
		/// <param name="StartDateTime">start date/time</param>
		/// <param name="DurationRequested">duration of task</param>
		/// <returns>Calculted DateTime</returns>
		public DateTime UserCalculateEvent(string username, DateTime StartDateTime, TimeSpan DurationRequested)
		{
			DateTime DateTimeNow = DateTime.Now;
			string zonename = null;
			// A null user name skips the lookup and goes straight to the default-zone path below.
			if (username != null)
			{
				zonename = m_persistance.UserGetZone(username);
			}

			if (zonename != null)
			{
				AvailabilityZone Zone = m_persistance.ZoneLoad(zonename);
				// The per-user path always calculates forward; it has no past-date option.
				return InternalCalculateEvent(StartDateTime, DurationRequested, Zone);
			}
			else
			{
				// A user with no assigned zone, or a null user, falls back to the default zone and
				// then to plain addition.
				return ZoneCalculateEvent(StartDateTime, DurationRequested, CalculationOptions.CalculateFutureDate);
			}
		}
		/// <summary>
		/// Internal constructor.
		/// </summary>
		/// <param name="persistance">provide a persistance layer instance.</param>
		/// <remarks>used in testing ONLY!</remarks>
		internal AvailabilityServer(IAvailabilityPersistance persistance)
		{
			// Rejecting null here lets every forwarding method use m_persistance without checking
			// it.
			if (persistance == null)
				throw new ArgumentNullException("persistance");
			m_persistance = persistance;
		}
		/// <summary>
		/// Default Internal Constructor
		/// </summary>
		internal AvailabilityServer()
		{
			// This constructor builds its own AvailabilityPersistance, which can then receive a
			// connection string through Init.
			m_persistance = new AvailabilityPersistance();
		}

		/// <summary>
		/// Calulates the Event Time
		/// </summary>
		/// <param name="StartDateTime"></param>
		/// <param name="DurationRequested"></param>
		/// <param name="Zone"></param>
		internal DateTime InternalCalculateEvent(DateTime StartDateTime, TimeSpan DurationRequested, AvailabilityZone Zone)
		{

			DateTime ResumeOfActivity = StartDateTime;
			bool hSpecialHours;
			bool hExceptionHours;
			AvailabilityDate tempSpecialDate = null;
			AvailabilityHours tempWorkingHour = null;
			bool isweekday;

			// Weekly windows are stored as a weekday, a start time and a duration. Dated entries
			// either add a work window to one calendar day or mark that day as non-working through
			// IsNonWorkDate.
			List<AvailabilityHours> wh = Zone.AvailabilityHoursList;
			List<AvailabilityDate> specialDates = Zone.AvailabilityDateList;

			double currentOffset = Zone.ZoneGMTOffset * 60;    // Hour --> Minute 
			// This is the number of minutes between the zone's GMT offset and the machine's
			// current local offset, truncated to whole minutes. For a zone at GMT+1 on a machine
			// at UTC+3, 60 - 180 gives -120. The start is moved two hours back into zone time, and
			// the result is moved two hours forward again at the end.
			int actualOffset = (int)(currentOffset - DateTimeOffset.Now.Offset.TotalMinutes);

			// The shared totals must be reset before any Calculate helper runs, because the
			// helpers read and add to whatever value the totals already hold.
			_durationObtained = new TimeSpan(0, 0, 0, 0);
			_durationReqeusted = DurationRequested;

			// This drops everything below one second. The truncated value is used only when the
			// requested duration is zero; otherwise the start is shifted by the offset and keeps
			// its fractions.
			DateTime BlankDate = new DateTime(StartDateTime.Year, StartDateTime.Month, StartDateTime.Day, StartDateTime.Hour, StartDateTime.Minute, StartDateTime.Second);
			ResumeOfActivity = BlankDate;
			if (DurationRequested != TimeSpan.Zero)
			{
				ResumeOfActivity = StartDateTime.AddMinutes(actualOffset);
			}

			do
			{
				// Flags for the current calendar day. hSpecialHours is true when a dated entry
				// gives the day a work window, hExceptionHours when a dated entry marks it
				// non-working, and isweekday when its weekday appears in the weekly hours. A day
				// can have both dated flags set.
				hSpecialHours = CheckSpecialDates(ResumeOfActivity, specialDates);
				hExceptionHours = ChecExceptionDates(ResumeOfActivity, specialDates);
				isweekday = CheckWorkingHours(ResumeOfActivity, wh);

				if (!isweekday)
				{
					// Moves to the next midnight, one day at a time, until a day has a dated entry
					// of either kind or a weekly window. The loop ends only on such a day.
					while (!hSpecialHours && !hExceptionHours)
					{
						DateTime dayDifference = ResumeOfActivity.Date;
						DateTime moveToDay = new DateTime();
						DateTime newDate = ResumeOfActivity.Date.AddDays(1);
						moveToDay = newDate;
						ResumeOfActivity = newDate;
						hSpecialHours = CheckSpecialDates(newDate, specialDates);
						hExceptionHours = ChecExceptionDates(ResumeOfActivity, specialDates);
						isweekday = CheckWorkingHours(ResumeOfActivity, wh);
						if (isweekday) break;
					}
				}
				if (isweekday)
				{
					// Takes the first weekly window for this weekday whose end is still after the
					// current time. On a day that is not a working weekday, tempWorkingHour keeps
					// its value from an earlier pass.
					tempWorkingHour = GetCurrentAvailibilityHour(ResumeOfActivity, wh);
				}

				// A day with both a work entry and a non-work entry is treated as a special day.
				// Only its dated window counts, and the weekly hours are ignored.
				if (hSpecialHours && hExceptionHours)
				{
					tempSpecialDate = GetCurrentAvailibilityDate(ResumeOfActivity, specialDates);
					// Time before the dated window's end is consumed inside that window. From the
					// window's end onwards, the rest of the day is skipped and the next pass
					// starts at midnight.
					if (ResumeOfActivity.TimeOfDay < tempSpecialDate.TimeOfDay.Add(tempSpecialDate.Duration))
					{
						ResumeOfActivity = CalculateSpecialHours(ResumeOfActivity, tempSpecialDate);
					}
					else
					{
						if (ResumeOfActivity.TimeOfDay >= tempSpecialDate.TimeOfDay.Add(tempSpecialDate.Duration))
						{
							DateTime dayDifference = ResumeOfActivity.Date;
							DateTime moveToDay = new DateTime();
							DateTime newDate = ResumeOfActivity.Date.AddDays(1);
							moveToDay = newDate;
							ResumeOfActivity = newDate;
						}
					}
				}
				else if (hSpecialHours && !hExceptionHours)
				{
					// A day with a work entry only can use both the dated window and the weekly
					// window, in the order of their start times.
					tempSpecialDate = GetCurrentAvailibilityDate(ResumeOfActivity, specialDates);
					if (isweekday)
					{
						// The weekly window starts first, so it is filled first. At or past its
						// end, the dated window is used if the current time is at or before its
						// start or before its end; otherwise the day is finished.
						if (tempWorkingHour.TimeOfDay < tempSpecialDate.TimeOfDay)
						{
							if (ResumeOfActivity.TimeOfDay < tempWorkingHour.TimeOfDay.Add(tempWorkingHour.Duration))
							{
								ResumeOfActivity = CalculateNormalHours(ResumeOfActivity, tempWorkingHour);
							}
							else
							{
								if (ResumeOfActivity.TimeOfDay >= tempWorkingHour.TimeOfDay.Add(tempWorkingHour.Duration))
								{
									if (ResumeOfActivity.TimeOfDay <= tempSpecialDate.TimeOfDay)
									{
										ResumeOfActivity = CalculateSpecialHours(ResumeOfActivity, tempSpecialDate);
									}
									else
									{
										if (tempSpecialDate.TimeOfDay.Add(tempSpecialDate.Duration) > ResumeOfActivity.TimeOfDay)
										{
											ResumeOfActivity = CalculateSpecialHours(ResumeOfActivity, tempSpecialDate);
										}
										else
										{
											DateTime dayDifference = ResumeOfActivity.Date;
											DateTime moveToDay = new DateTime();
											DateTime newDate = ResumeOfActivity.Date.AddDays(1);
											moveToDay = newDate;
											ResumeOfActivity = newDate;
										}
									}

								}
							}
						}
						else if (tempSpecialDate.TimeOfDay <= tempWorkingHour.TimeOfDay)
						{
							if (ResumeOfActivity.TimeOfDay < tempSpecialDate.TimeOfDay.Add(tempSpecialDate.Duration))
							{
								ResumeOfActivity = CalculateSpecialHours(ResumeOfActivity, tempSpecialDate);
							}
							else
							{
								if (ResumeOfActivity.TimeOfDay >= tempSpecialDate.TimeOfDay.Add(tempSpecialDate.Duration))
								{
									ResumeOfActivity = NormalHoursCalculation(ResumeOfActivity, tempWorkingHour, isweekday);
								}
							}
						}
					}
					else
					{
						// On a day that is not a working weekday, only the dated window counts;
						// after it the calculation moves to the next day.
						if (ResumeOfActivity.TimeOfDay < tempSpecialDate.TimeOfDay.Add(tempSpecialDate.Duration))
						{
							ResumeOfActivity = CalculateSpecialHours(ResumeOfActivity, tempSpecialDate);
						}
						else
						{
							if (ResumeOfActivity.TimeOfDay >= tempSpecialDate.TimeOfDay.Add(tempSpecialDate.Duration))
							{
								DateTime dayDifference = ResumeOfActivity.Date;
								DateTime moveToDay = new DateTime();
								DateTime newDate = ResumeOfActivity.Date.AddDays(1);
								moveToDay = newDate;
								ResumeOfActivity = newDate;
							}
						}
					}

				}
				else if (hExceptionHours && !hSpecialHours)
				{
					// A day with a non-work entry and no work entry is skipped entirely, even if
					// its weekday has weekly hours.
					DateTime dayDifference = ResumeOfActivity.Date;
					DateTime moveToDay = new DateTime();
					DateTime newDate = ResumeOfActivity.Date.AddDays(1);
					moveToDay = newDate;
					ResumeOfActivity = newDate;
				}
				else
				{
					// With no dated entries for the day, NormalHoursCalculation either consumes
					// the weekly window or moves to the next midnight.
					ResumeOfActivity = NormalHoursCalculation(ResumeOfActivity, tempWorkingHour, isweekday);
				}

				if (tempWorkingHour != null)
				{
					// If a pass lands exactly on the end of the weekly window with the full
					// duration obtained, one second is taken off the total. The loop condition
					// then holds again, and another pass runs from that moment.
					if (ResumeOfActivity.TimeOfDay == tempWorkingHour.TimeOfDay.Add(tempWorkingHour.Duration) && _durationReqeusted == _durationObtained)
					{
						TimeSpan Ts = new TimeSpan(0, 0, 1);
						_durationObtained = _durationObtained.Subtract(Ts);
					}
				}
			}
			while (_durationReqeusted > _durationObtained);

			// Undoes the offset applied at the start, so the result is a time on the machine's
			// clock.
			return ResumeOfActivity.AddMinutes(-actualOffset);
		}

		/// <summary>
		/// Calulates the Event Time
		/// </summary>
		/// <param name="StartDateTime"></param>
		/// <param name="DurationRequested"></param>
		/// <param name="Zone"></param>
		internal DateTime InternalCalculateEventBackward(DateTime StartDateTime, TimeSpan DurationRequested, AvailabilityZone Zone)
		{

			DateTime ResumeOfActivity = StartDateTime;
			bool hSpecialHours;
			bool hExceptionHours;
			AvailabilityDate tempSpecialDate;
			AvailabilityHours tempWorkingHour = null;
			bool hasWorkingHours;

			List<AvailabilityHours> wh = Zone.AvailabilityHoursList;
			List<AvailabilityDate> specialDates = Zone.AvailabilityDateList;

			double currentOffset = Zone.ZoneGMTOffset * 60;    // Hour --> Minute 
			int actualOffset = (int)(currentOffset - DateTimeOffset.Now.Offset.TotalMinutes);

			// Here the running total counts down: the backward helpers subtract consumed time from
			// _durationObtained, and the loop continues while the total is still above the
			// requested value. With a requested value of -3 hours, a first window giving 2 hours
			// moves the total from 0 to -2 hours and the loop runs again. A second window with 4
			// hours of room then stops it at exactly -3 hours.
			_durationObtained = new TimeSpan(0, 0, 0, 0);
			_durationReqeusted = DurationRequested;

			DateTime BlankDate = new DateTime(StartDateTime.Year, StartDateTime.Month, StartDateTime.Day, StartDateTime.Hour, StartDateTime.Minute, StartDateTime.Second);
			ResumeOfActivity = BlankDate;
			if (DurationRequested != TimeSpan.Zero)
			{
				ResumeOfActivity = StartDateTime.AddMinutes(actualOffset);
			}
			do
			{
				hSpecialHours = CheckSpecialDates(ResumeOfActivity, specialDates);
				hExceptionHours = ChecExceptionDates(ResumeOfActivity, specialDates);
				hasWorkingHours = CheckWorkingHours(ResumeOfActivity, wh);

				if (!hasWorkingHours)
				{
					// Steps back to 23:59:59 of the previous day, one day at a time, until a day
					// has a dated entry of either kind or a weekly window.
					while (!hSpecialHours && !hExceptionHours)
					{
						DateTime newDate = MoveDateBackward(ResumeOfActivity);
						ResumeOfActivity = newDate;
						hSpecialHours = CheckSpecialDates(newDate, specialDates);
						hExceptionHours = ChecExceptionDates(ResumeOfActivity, specialDates);
						hasWorkingHours = CheckWorkingHours(ResumeOfActivity, wh);
						if (hasWorkingHours) break;
					}
				}
				if (hasWorkingHours)
				{
					// Takes this weekday's window with the latest start strictly before the
					// current time, or the Sunday 23:59:59 zero-length fallback.
					tempWorkingHour = GetCurrentAvailibilityHourBackward(ResumeOfActivity, wh);
				}

				if (hSpecialHours && hExceptionHours)
				{
					// For a day with both kinds of dated entry, time after the dated window's
					// start is walked back through that window. At or before its start, the
					// calculation moves to the end of the previous day.
					tempSpecialDate = GetCurrentAvailibilityDateBackward(ResumeOfActivity, specialDates);
					if (ResumeOfActivity.TimeOfDay > tempSpecialDate.TimeOfDay)
					{
						ResumeOfActivity = CalculateSpecialHoursBackward(ResumeOfActivity, tempSpecialDate);
					}
					else if (ResumeOfActivity.TimeOfDay <= tempSpecialDate.TimeOfDay)
					{
						ResumeOfActivity = MoveDateBackward(ResumeOfActivity);
					}
				}
				else if (hSpecialHours && !hExceptionHours)
				{
					tempSpecialDate = GetCurrentAvailibilityDateBackward(ResumeOfActivity, specialDates);

					if (hasWorkingHours)
					{
						// The weekly window ends later than the dated window, so it is walked back
						// first. Once the current time is at or before the weekly start, the dated
						// window is used if the current time is at or after the dated end or after
						// the dated start; otherwise the previous day is taken.
						if (tempWorkingHour.Duration + tempWorkingHour.TimeOfDay > tempSpecialDate.Duration + tempSpecialDate.TimeOfDay)
						{
							if (ResumeOfActivity.TimeOfDay > tempWorkingHour.TimeOfDay)
							{
								ResumeOfActivity = CalculateNormalHoursBackward(ResumeOfActivity, tempWorkingHour);
							}
							else if (ResumeOfActivity.TimeOfDay <= tempWorkingHour.TimeOfDay)
							{
								if (ResumeOfActivity.TimeOfDay >= tempSpecialDate.TimeOfDay.Add(tempSpecialDate.Duration))
								{
									ResumeOfActivity = CalculateSpecialHoursBackward(ResumeOfActivity, tempSpecialDate);
								}
								else if (tempSpecialDate.TimeOfDay < ResumeOfActivity.TimeOfDay)
								{
									ResumeOfActivity = CalculateSpecialHoursBackward(ResumeOfActivity, tempSpecialDate);
								}
								else
								{
									ResumeOfActivity = MoveDateBackward(ResumeOfActivity);
								}
							}
						}
						else if (tempWorkingHour.TimeOfDay <= tempSpecialDate.TimeOfDay)
						{
							if (ResumeOfActivity.TimeOfDay > tempSpecialDate.TimeOfDay)
							{
								ResumeOfActivity = CalculateSpecialHoursBackward(ResumeOfActivity, tempSpecialDate);
							}
							else if (ResumeOfActivity.TimeOfDay <= tempSpecialDate.TimeOfDay)
							{
								ResumeOfActivity = NormalHoursCalculationBackward(ResumeOfActivity, tempWorkingHour, hasWorkingHours);
							}
						}
					}
					else
					{
						// On a day that is not a working weekday, only the dated window counts
						// before the calculation steps back a day.
						if (ResumeOfActivity.TimeOfDay > tempSpecialDate.TimeOfDay)
						{
							ResumeOfActivity = CalculateSpecialHoursBackward(ResumeOfActivity, tempSpecialDate);
						}
						else if (ResumeOfActivity.TimeOfDay <= tempSpecialDate.TimeOfDay)
						{
							ResumeOfActivity = MoveDateBackward(ResumeOfActivity);
						}

					}
				}
				else if (hExceptionHours && !hSpecialHours)
				{
					// A day with a non-work entry and no work entry is skipped entirely going
					// backwards.
					ResumeOfActivity = MoveDateBackward(ResumeOfActivity);
				}
				else
				{
					// With no dated entries, either the weekly window is walked back or the
					// previous day is taken.
					ResumeOfActivity = NormalHoursCalculationBackward(ResumeOfActivity, tempWorkingHour, hasWorkingHours);
				}
			}
			while (_durationReqeusted < _durationObtained);

			// Undoes the zone offset, as in the forward calculation.
			return ResumeOfActivity.AddMinutes(-actualOffset);
		}

		/// <summary>
		/// Returns true when any dated entry on the same calendar day is a work entry. Days match
		/// on day, month and year, and the time of day is ignored. A later non-work entry never
		/// clears a true already found.
		/// </summary>
		internal bool CheckSpecialDates(DateTime CurrentDate, List<AvailabilityDate> WorkingDates)
		{
			bool isWorkDate = false;

			foreach (AvailabilityDate specialDate in WorkingDates)
			{
				if (specialDate.WorkDate.Day == CurrentDate.Day)
				{
					if (specialDate.WorkDate.Month == CurrentDate.Month)
					{
						if (specialDate.WorkDate.Year == CurrentDate.Year)
						{
							isWorkDate = ((specialDate.IsNonWorkDate) ? isWorkDate : true);
						}
					}
				}
			}
			return isWorkDate;
		}
		/// <summary>
		/// Works like CheckSpecialDates but returns true when any dated entry on the same calendar
		/// day has IsNonWorkDate set. Both methods can return true for the same day.
		/// </summary>
		internal bool ChecExceptionDates(DateTime CurrentDate, List<AvailabilityDate> WorkingDates)
		{
			bool isNonWorkDate = false;

			foreach (AvailabilityDate useException in WorkingDates)
			{
				if (useException.WorkDate.Day == CurrentDate.Day)
				{
					if (useException.WorkDate.Month == CurrentDate.Month)
					{
						if (useException.WorkDate.Year == CurrentDate.Year)
						{
							isNonWorkDate = ((!useException.IsNonWorkDate) ? isNonWorkDate : true);
						}
					}
				}
			}
			return isNonWorkDate;
		}
		/// <summary>
		/// Returns true when any weekly window's WorkDay matches the date's weekday; the time of
		/// day is not checked. An empty list gives false.
		/// </summary>
		internal bool CheckWorkingHours(DateTime CurrentDate, List<AvailabilityHours> workingHours)
		{
			bool isWorkingDay = false;

			foreach (AvailabilityHours workingDay in workingHours)
			{
				isWorkingDay = (CurrentDate.DayOfWeek == workingDay.WorkDay) ? true : isWorkingDay;
			}

			return isWorkingDay;
		}

		/// <summary>
		/// Windows are tried in list order, not by start time. With Monday windows 13:00+4h and
		/// 08:00+4h listed in that order, a 09:00 request returns the 13:00 window, because its
		/// end, 17:00, is after 09:00. When nothing matches, a new AvailabilityHours is returned
		/// rather than null.
		/// </summary>
		internal AvailabilityHours GetCurrentAvailibilityHour(DateTime CurrentDate, List<AvailabilityHours> WorkingHours)
		{
			AvailabilityHours availabilityHour = new AvailabilityHours();

			foreach (AvailabilityHours workingHour in WorkingHours)
			{
				if (workingHour.WorkDay == CurrentDate.DayOfWeek)
				{
					TimeSpan currentZoneTime = CurrentDate.TimeOfDay;
					TimeSpan maxTime = workingHour.Duration;
					TimeSpan minTime = workingHour.TimeOfDay;

					if (minTime.Add(maxTime) > currentZoneTime)
					{
						availabilityHour = workingHour;
						break;
					}
				}
			}

			return availabilityHour;
		}
		/// <summary>
		/// The fallback is a Sunday window starting at 23:59:59 with zero duration. Otherwise the
		/// entry for this weekday with the latest start before the current time is
		/// returned.
		/// </summary>
		internal AvailabilityHours GetCurrentAvailibilityHourBackward(DateTime CurrentDate, List<AvailabilityHours> WorkingHours)
		{
			// The comparison is strict. With Monday windows at 08:00 and 13:00 and a current time
			// of 13:00, only the 08:00 window qualifies, so it is returned.
			AvailabilityHours availabilityHour;
			TimeSpan maxTime = new TimeSpan();
			TimeSpan mintTime = new TimeSpan(23, 59, 59);

			availabilityHour = new AvailabilityHours(DayOfWeek.Sunday, mintTime, maxTime);
			bool found = false;

			foreach (AvailabilityHours workingHour in WorkingHours)
			{
				if (workingHour.WorkDay == CurrentDate.DayOfWeek)
				{
					TimeSpan currentZoneTime = CurrentDate.TimeOfDay;

					if (workingHour.TimeOfDay < currentZoneTime && (!found || workingHour.TimeOfDay > availabilityHour.TimeOfDay))
					{
						availabilityHour = workingHour;
						found = true;
					}
				}
			}

			return availabilityHour;
		}

		/// <summary>
		/// Collects the day's work entries, leaving out non-work entries, and orders them by start
		/// time. It returns the first entry that starts at or after the current time or is still
		/// running at it. For entries 08:00+2h and 14:00+1h, 09:30 picks the 08:00 entry and 11:00
		/// picks the 14:00 entry. When nothing qualifies, a new AvailabilityDate is returned.
		/// </summary>
		internal AvailabilityDate GetCurrentAvailibilityDate(DateTime CurrentDate, List<AvailabilityDate> WorkingDates)
		{
			AvailabilityDate availabilityDate = new AvailabilityDate();
			List<AvailabilityDate> tempDate = new List<AvailabilityDate>();
			List<AvailabilityDate> sorted = new List<AvailabilityDate>();


			foreach (AvailabilityDate workingFromDate in WorkingDates)
			{
				if (workingFromDate.WorkDate.Day == CurrentDate.Day)
				{
					if (workingFromDate.WorkDate.Month == CurrentDate.Month)
					{
						if (workingFromDate.WorkDate.Year == CurrentDate.Year)
						{
							if (!workingFromDate.IsNonWorkDate)
							{
								tempDate.Add(workingFromDate);
							}
						}
					}
				}
			}
			// The keys are start times, so two work entries on the same day with the same start
			// make Add throw ArgumentException. The dictionary keeps its keys in ascending order,
			// and each value is the entry's index in tempDate.
			SortedDictionary<TimeSpan, int> tempSortedDates = new SortedDictionary<TimeSpan, int>();

			int i = 0;
			if (tempDate.Count > 0)
			{
				do
				{
					tempSortedDates.Add(tempDate[i].TimeOfDay, i);
					i += 1;
				}
				while (i < tempDate.Count);
			}
			foreach (int value in tempSortedDates.Values)
			{
				sorted.Add(tempDate[value]);
			}

			foreach (AvailabilityDate Date in sorted)
			{
				TimeSpan currentTime = CurrentDate.TimeOfDay;
				if (Date.TimeOfDay >= currentTime)
				{
					availabilityDate = Date;
					break;
				}
				if (Date.TimeOfDay < currentTime)
				{
					TimeSpan duration = Date.Duration;
					TimeSpan actualTime = CurrentDate.TimeOfDay;
					if (Date.TimeOfDay.Add(duration) > actualTime)
					{
						availabilityDate = Date;
						break;
					}
				}

			}
			return availabilityDate;
		}

		/// <summary>
		/// The fallback entry starts at 23:59:59. Entries are tried in reverse start-time order, so the
		/// latest one that starts at or before the current time is returned.
		/// </summary>
		internal AvailabilityDate GetCurrentAvailibilityDateBackward(DateTime CurrentDate, List<AvailabilityDate> WorkingDates)
		{
			AvailabilityDate availabilityDate = new AvailabilityDate();
			TimeSpan maxTime = new TimeSpan(23, 59, 59);
			// This is the fallback returned when no entry qualifies; only its start time is set.
			availabilityDate.TimeOfDay = maxTime;
			List<AvailabilityDate> tempDate = new List<AvailabilityDate>();
			List<AvailabilityDate> sorted = new List<AvailabilityDate>();

			foreach (AvailabilityDate workingFromDate in WorkingDates)
			{
				if (workingFromDate.WorkDate.Day == CurrentDate.Day)
				{
					if (workingFromDate.WorkDate.Month == CurrentDate.Month)
					{
						if (workingFromDate.WorkDate.Year == CurrentDate.Year)
						{
							if (!workingFromDate.IsNonWorkDate)
							{
								tempDate.Add(workingFromDate);
							}
						}
					}
				}
			}
			SortedDictionary<TimeSpan, int> tempSortedDates = new SortedDictionary<TimeSpan, int>();

			int i = 0;
			if (tempDate.Count > 0)
			{
				do
				{
					tempSortedDates.Add(tempDate[i].TimeOfDay, i);
					i += 1;
				}
				while (i < tempDate.Count);
			}
			foreach (int value in tempSortedDates.Values)
			{
				sorted.Add(tempDate[value]);
			}

			// Puts the latest start first. For entries 08:00+2h and 14:00+1h at 12:00, the 14:00
			// entry neither ends nor starts by 12:00. The 08:00 entry, which ends at 10:00, is
			// returned.
			sorted.Reverse();
			foreach (AvailabilityDate Date in sorted)
			{
				TimeSpan actualTime = CurrentDate.TimeOfDay;
				TimeSpan tempduration = Date.Duration;

				if (Date.TimeOfDay.Add(tempduration) <= actualTime)
				{
					availabilityDate = Date;
					break;
				}

				TimeSpan currentTime = CurrentDate.TimeOfDay;

				if (Date.TimeOfDay <= currentTime)
				{
					availabilityDate = Date;
					break;
				}
			}

			return availabilityDate;
		}

		/// <summary>
		/// Returns midnight at the start of the following day, so 10:15 on a Tuesday gives 00:00 on
		/// Wednesday.
		/// </summary>
		internal DateTime MoveDateOn(DateTime currentDate)
		{
			DateTime tempDate = new DateTime();
			tempDate = currentDate.Date;
			return tempDate.AddDays(1);

		}

		/// <summary>
		/// Returns one second before the given day's midnight, whatever its time of day, so Tuesday
		/// 10:15 gives Monday 23:59:59. The backward loop resumes from there.
		/// </summary>
		internal DateTime MoveDateBackward(DateTime currentDate)
		{
			DateTime tempDate;
			DateTime currentEndDate = new DateTime();
			tempDate = currentDate.Date;
			tempDate.AddDays(-1);
			currentEndDate = currentDate.Date;
			return currentEndDate.AddSeconds(-1);

		}

		/// <summary>
		/// Consumes time inside a dated window, starting from CurrentDate, and adds it to
		/// _durationObtained. Callers reach this only when the current time is before the window's
		/// end, so the remaining room is positive.
		/// </summary>
		internal DateTime CalculateSpecialHours(DateTime CurrentDate, AvailabilityDate WorkingDate)
		{
			DateTime ResumeWork = new DateTime();
			TimeSpan CurrentValue;
			TimeSpan hourRest;
			TimeSpan actualValue;
			TimeSpan RestHours2;
			TimeSpan otherValue;
			TimeSpan RestHours3;
			DateTime bla;

			// A start earlier than the window is moved up to the window's start on the same date.
			if (CurrentDate.TimeOfDay <= WorkingDate.TimeOfDay)
			{
				bla = new DateTime(CurrentDate.Year, CurrentDate.Month, CurrentDate.Day, WorkingDate.TimeOfDay.Hours, WorkingDate.TimeOfDay.Minutes, WorkingDate.TimeOfDay.Seconds);
				ResumeWork = bla;
			}
			else
			{
				ResumeWork = CurrentDate;
			}


			CurrentValue = WorkingDate.TimeOfDay;
			actualValue = ResumeWork.TimeOfDay;
			hourRest = actualValue.Subtract(CurrentValue);

			// This is the room left in the window from the resume point. For a window starting at
			// 14:00 with a 3h duration and a resume point of 15:00, the room is 3h - 1h = 2h.
			RestHours2 = WorkingDate.Duration.Subtract(hourRest);

			// If the room exceeds what is still needed, only the remainder is added and the total
			// becomes exactly the requested value. With 2h of room, 0:30 already obtained and 1h
			// requested, the result is 15:30 and the total is 1h. Otherwise the window is used up
			// and the result is its end, 17:00. An exact fit also takes that branch.
			if (_durationObtained.Add(RestHours2) > _durationReqeusted)
			{
				RestHours3 = _durationReqeusted.Subtract(_durationObtained);
				ResumeWork = ResumeWork.Add(RestHours3);
				otherValue = _durationReqeusted.Subtract(_durationObtained);
				_durationObtained = _durationObtained.Add(otherValue);
			}
			else
			{
				otherValue = WorkingDate.Duration.Subtract(hourRest);
				ResumeWork = ResumeWork.Add(otherValue);
				hourRest = WorkingDate.Duration.Subtract(hourRest);
				_durationObtained = _durationObtained.Add(hourRest);
			}
			return ResumeWork;
		}

		/// <summary>
		/// Walks back through a dated window toward its start and subtracts the time used from
		/// _durationObtained, which counts down as described in InternalCalculateEventBackward.
		/// </summary>
		internal DateTime CalculateSpecialHoursBackward(DateTime CurrentDate, AvailabilityDate WorkingDate)
		{
			DateTime ResumeWork = new DateTime();
			TimeSpan CurrentValue;
			TimeSpan hourRest;
			TimeSpan otherValue;
			DateTime bla;

			TimeSpan IntervalRestValue;
			TimeSpan otherValue2;
			TimeSpan otherValue3;
			TimeSpan otherValue4;
			TimeSpan otherValue5;
			TimeSpan otherValue6;

			// A current time at or after the window's end is pulled back to that end on the same
			// date, using the hours, minutes and seconds of start plus duration.
			if (CurrentDate.TimeOfDay >= WorkingDate.TimeOfDay.Add(WorkingDate.Duration))
			{
				otherValue4 = WorkingDate.Duration;
				otherValue6 = WorkingDate.TimeOfDay.Add(otherValue4);
				otherValue3 = WorkingDate.Duration;
				otherValue5 = WorkingDate.TimeOfDay.Add(otherValue3);
				otherValue2 = WorkingDate.Duration;
				otherValue = WorkingDate.TimeOfDay.Add(otherValue2);
				bla = new DateTime(CurrentDate.Year, CurrentDate.Month, CurrentDate.Day, otherValue.Hours, otherValue5.Minutes, otherValue6.Seconds);
				ResumeWork = bla;
			}
			else
			{
				ResumeWork = CurrentDate;
			}

			CurrentValue = WorkingDate.TimeOfDay;
			TimeSpan actualValue = ResumeWork.TimeOfDay;
			// hourRest is the room between the resume point and the window's start. For a window
			// 08:00+2h at 12:00, the point is clamped to 10:00, which gives 2h.
			hourRest = actualValue.Subtract(CurrentValue);



			// If walking back the whole room would pass the requested negative value, only the
			// difference is applied. With a total of -2h, 4h of room and -3h requested, the
			// timestamp moves back 1h and the total becomes -3h. Otherwise the timestamp goes back
			// to the window's start, and the total drops by the room.
			if (_durationObtained.Subtract(hourRest) < _durationReqeusted)
			{
				IntervalRestValue = _durationReqeusted.Subtract(_durationObtained);
				ResumeWork = ResumeWork.Add(IntervalRestValue);
				otherValue = _durationReqeusted.Subtract(_durationObtained);
				_durationObtained = _durationObtained.Add(otherValue);
			}
			else
			{
				ResumeWork = ResumeWork.Subtract(hourRest);
				_durationObtained = _durationObtained.Subtract(hourRest);
			}

			return ResumeWork;
		}

		/// <summary>
		/// Uses the same arithmetic as CalculateSpecialHours, applied to a weekly window. For a
		/// 09:00+8h window, starting at 11:00 with 2h requested and nothing obtained gives 6h of
		/// room, so the result is 13:00 and the total is 2h. Starting at 08:00 with 10h requested,
		/// the start moves to 09:00, all 8h are used and the result is 17:00.
		/// </summary>
		internal DateTime CalculateNormalHours(DateTime CurrentDate, AvailabilityHours WorkingHour)
		{
			DateTime ResumeWork = new DateTime();
			TimeSpan CurrentValue;
			TimeSpan hourRest;
			TimeSpan actualValue;
			TimeSpan RestHours2;
			TimeSpan otherValue;
			TimeSpan RestHours3;
			DateTime bla;

			if (CurrentDate.TimeOfDay <= WorkingHour.TimeOfDay)
			{
				bla = new DateTime(CurrentDate.Year, CurrentDate.Month, CurrentDate.Day, WorkingHour.TimeOfDay.Hours, WorkingHour.TimeOfDay.Minutes, WorkingHour.TimeOfDay.Seconds);
				ResumeWork = bla;
			}
			else
			{
				ResumeWork = CurrentDate;
			}




			CurrentValue = WorkingHour.TimeOfDay;
			actualValue = ResumeWork.TimeOfDay;
			hourRest = actualValue.Subtract(CurrentValue);
			RestHours2 = WorkingHour.Duration.Subtract(hourRest);

			if (_durationObtained.Add(RestHours2) > _durationReqeusted)
			{
				RestHours3 = _durationReqeusted.Subtract(_durationObtained);
				ResumeWork = ResumeWork.Add(RestHours3);
				otherValue = _durationReqeusted.Subtract(_durationObtained);
				_durationObtained = _durationObtained.Add(otherValue);
			}
			else
			{
				otherValue = WorkingHour.Duration.Subtract(hourRest);
				ResumeWork = ResumeWork.Add(otherValue);
				hourRest = WorkingHour.Duration.Subtract(hourRest);
				_durationObtained = _durationObtained.Add(hourRest);
			}
			return ResumeWork;
		}

		/// <summary>
		/// Uses the same arithmetic as CalculateSpecialHoursBackward, applied to a weekly window.
		/// The resume point is clamped to the window's end, the room back to its start is measured,
		/// and either the remainder or the whole room is subtracted.
		/// </summary>
		internal DateTime CalculateNormalHoursBackward(DateTime CurrentDate, AvailabilityHours WorkingHour)
		{
			DateTime ResumeWork = new DateTime();
			TimeSpan CurrentValue;
			TimeSpan hourRest;


			DateTime bla;
			TimeSpan IntervalRestValue;

			TimeSpan otherValue2;
			TimeSpan otherValue3;
			TimeSpan otherValue4;
			TimeSpan otherValue5;
			TimeSpan otherValue6;
			TimeSpan otherValue;

			if (CurrentDate.TimeOfDay >= WorkingHour.TimeOfDay.Add(WorkingHour.Duration))
			{
				otherValue4 = WorkingHour.Duration;
				otherValue6 = WorkingHour.TimeOfDay.Add(otherValue4);
				otherValue3 = WorkingHour.Duration;
				otherValue5 = WorkingHour.TimeOfDay.Add(otherValue3);
				otherValue2 = WorkingHour.Duration;
				otherValue = WorkingHour.TimeOfDay.Add(otherValue2);
				bla = new DateTime(CurrentDate.Year, CurrentDate.Month, CurrentDate.Day, otherValue.Hours, otherValue5.Minutes, otherValue6.Seconds);
				ResumeWork = bla;
			}
			else
			{
				ResumeWork = CurrentDate;
			}

			CurrentValue = WorkingHour.TimeOfDay;
			TimeSpan actualValue = ResumeWork.TimeOfDay;
			hourRest = actualValue.Subtract(CurrentValue);




			if (_durationObtained.Subtract(hourRest) < _durationReqeusted)
			{
				IntervalRestValue = _durationReqeusted.Subtract(_durationObtained);
				ResumeWork = ResumeWork.Add(IntervalRestValue);
				otherValue = _durationReqeusted.Subtract(_durationObtained);
				_durationObtained = _durationObtained.Add(otherValue);
			}
			else
			{
				ResumeWork = ResumeWork.Subtract(hourRest);
				_durationObtained = _durationObtained.Subtract(hourRest);
			}

			return ResumeWork;
		}

		/// <summary>
		/// Takes one forward step for a weekly window. Inside or before the window, it consumes
		/// time through CalculateNormalHours. At or after the window's end, or on a day without
		/// weekly hours, it moves to the next midnight without adding to the total.
		/// </summary>
		internal DateTime NormalHoursCalculation(DateTime currentDate, AvailabilityHours workingHour, bool hasWorkingHours)
		{
			DateTime ResumeOfActivity = currentDate;
			DateTime tempDate;
			if (hasWorkingHours)
			{
				TimeSpan tempInterval;
				TimeSpan hour1;
				TimeSpan hour2;
				hour1 = workingHour.Duration;
				hour2 = workingHour.TimeOfDay.Add(hour1);

				if (ResumeOfActivity.TimeOfDay < hour2)
				{
					ResumeOfActivity = CalculateNormalHours(ResumeOfActivity, workingHour);

				}
				else
				{
					DateTime bla;
					TimeSpan interval;
					interval = workingHour.Duration;
					tempInterval = workingHour.TimeOfDay.Add(interval);
					if (ResumeOfActivity.TimeOfDay >= tempInterval)
					{
						tempDate = ResumeOfActivity;
						bla = new DateTime();
						DateTime dayDifference;
						dayDifference = tempDate.Date;
						ResumeOfActivity = dayDifference.AddDays(1);
					}
				}
			}
			else
			{
				tempDate = currentDate;
				DateTime bla = new DateTime();
				DateTime dayDifference;
				dayDifference = tempDate.Date;
				ResumeOfActivity = dayDifference.AddDays(1);
			}
			return ResumeOfActivity;
		}

		/// <summary>
		/// Takes one backward step for a weekly window. After the window's start, it walks back
		/// through CalculateNormalHoursBackward. At or before the start, or on a day without weekly
		/// hours, it resumes at 23:59:59 of the previous day without changing the total.
		/// </summary>
		internal DateTime NormalHoursCalculationBackward(DateTime currentDate, AvailabilityHours workingHour, bool hasWorkingHours)
		{
			DateTime ResumeOfActivity = currentDate;
			if (hasWorkingHours)
			{
				if (ResumeOfActivity.TimeOfDay > workingHour.TimeOfDay)
				{
					ResumeOfActivity = CalculateNormalHoursBackward(ResumeOfActivity, workingHour);
				}
				else
				{
					if (ResumeOfActivity.TimeOfDay <= workingHour.TimeOfDay)
					{
						ResumeOfActivity = MoveDateBackward(ResumeOfActivity);
					}
				}
			}
			else
			{
				ResumeOfActivity = MoveDateBackward(currentDate);
			}
			return ResumeOfActivity;
		}
	}
}
