/*
 * Computes when a requested amount of working time ends, starting from a given moment and counting
 * only time inside an availability zone's windows. The static Calculate helpers choose the zone
 * from a name, a user or the default zone, and fall back to plain addition when no zone is found.
 * StartCalculation walks forward in the zone's local time. It classifies each day by its dated
 * entries and weekly hours, then lets CalculateNormalHours or CalculateSpecialHours consume part
 * of a window. Those methods and the loop share progress through the _durationObtained and
 * _durationRequested fields, which is why the work runs on an instance.
 */
using System;
using System.Collections.Generic;
using SourceCode.Workflow.Management;

namespace SourceCode.Workflow.Runtime.Management
{
    /// <summary>
    /// Each static helper creates a fresh instance, so each calculation gets its own progress
    /// fields.
    /// </summary>
    internal class Zones : IDisposable
    {
        /// <summary>
        /// Uses the named zone when it exists, otherwise the default zone, otherwise start plus
        /// duration.
        /// </summary>
        public static DateTime Calculate(string zonename, DateTime startDateTime, TimeSpan durationRequested)
        {
            using (Zones z = new Zones())
            {
                return z.CalculateZone(zonename, startDateTime, durationRequested);
            }
        }

        public static DateTime Calculate(DateTime startDateTime, TimeSpan durationRequested)
        {
            using (Zones z = new Zones())
            {
                return z.CalculateZone(startDateTime, durationRequested);
            }
        }

        public static DateTime Calculate(DateTime StartDateTime, TimeSpan DurationRequested, string username)
        {
            using (Zones z = new Zones())
            {
                return z.CalculateUser(StartDateTime, DurationRequested, username);
            }
        }

        /// <summary>
        /// Looks up the user's zone and loads it; ZoneLoad throws if the stored zone name no longer
        /// resolves to an ID.
        /// </summary>
        public DateTime CalculateUser(DateTime StartDateTime, TimeSpan DurationRequested, string username)
        {
            string zonename = AvailabilityZones.UserGetZone(username);
            // A user with no zone falls back to the default-zone calculation, or to the start plus
            // the duration when there is no default zone.
            if (zonename != null)
            {
                AvailabilityZone zone = AvailabilityZones.ZoneLoad(zonename);
                return StartCalculation(StartDateTime, DurationRequested, zone);
            }
            else
            {
                return CalculateZone(StartDateTime, DurationRequested);
            }
        }

        /// <summary>
        /// Uses whichever zone is marked as default; without one, the duration is added as plain
        /// elapsed time and working hours are ignored.
        /// </summary>
        public DateTime CalculateZone(DateTime startDateTime, TimeSpan durationRequested)
        {
            DateTime calculateDateTime = startDateTime;
            string defZone = AvailabilityZones.ZoneGetDefault();
            if (!string.IsNullOrEmpty(defZone))
            {
                calculateDateTime = StartCalculation(startDateTime, durationRequested, AvailabilityZones.ZoneLoad(defZone));
            }
            else
            {
                // No zone to get default so add the duration to the start date time
                calculateDateTime = startDateTime.Add(durationRequested);
            }

            return calculateDateTime;
        }

        public DateTime CalculateZone(string zonename, DateTime startDateTime, TimeSpan durationRequested)
        {
            DateTime calculateDateTime = startDateTime;
            // The existence check keeps ZoneLoad from throwing for an unknown name, and such names
            // fall back to the default zone.
            if (AvailabilityZones.ZoneExists(zonename))
            {
                AvailabilityZone retZone = AvailabilityZones.ZoneLoad(zonename);
                calculateDateTime = StartCalculation(startDateTime, durationRequested, retZone);
            }
            else
            {
                calculateDateTime = CalculateZone(startDateTime, durationRequested);
            }

            return calculateDateTime;
        }

        private DateTime StartCalculation(DateTime startDateTime, TimeSpan durationRequested, AvailabilityZone zone)
        {
            // ZoneGMTOffset is taken as hours and the server's current local offset as minutes.
            // For a zone at +2 and a server at +1 the shift is 120 - 60 = 60 minutes, so work is
            // counted an hour ahead and the result is moved back at the end.
            int inTimeZoneOffset = (int)(zone.ZoneGMTOffset * 60 - DateTimeOffset.Now.Offset.TotalMinutes);

            List<AvailabilityHours> availableWorkingHours = zone.AvailabilityHoursList;
            List<AvailabilityDate> availableWorkingDates = zone.AvailabilityDateList;
            AvailabilityHours workingHour = null;

            // Progress is reset here because both fields belong to the instance, and
            // CalculateNormalHours and CalculateSpecialHours add to _durationObtained until it
            // reaches _durationRequested.
            _durationObtained = new TimeSpan(0, 0, 0, 0);
            _durationRequested = durationRequested;

            // Calculated in seconds - not to include the MS value
            DateTime calculatedTime = new DateTime(startDateTime.Year, startDateTime.Month, startDateTime.Day, startDateTime.Hour, startDateTime.Minute, startDateTime.Second);

            if (durationRequested != TimeSpan.Zero)
            {
                // A non-zero duration starts from the untruncated start shifted into zone time. A
                // zero duration keeps the truncated start, and the do-while still makes one pass.
                calculatedTime = startDateTime.AddMinutes(inTimeZoneOffset);
            }

            do
            {
                // A day is special when it has a working dated entry, an exception when it has a
                // non-working dated entry, and a working day when its weekday has weekly hours.
                // These checks look only at the date, not at the time.
                bool hasSpecialDates = CheckSpecialDates(calculatedTime, availableWorkingDates);
                bool hasExceptionDates = ChecExceptionDates(calculatedTime, availableWorkingDates);
                bool hasWorkingHours = CheckWorkingHours(calculatedTime, availableWorkingHours);

                // Days that have none of the three are skipped to the next midnight until one
                // qualifies.
                while (!hasWorkingHours && !hasSpecialDates && !hasExceptionDates)
                {
                    calculatedTime = MoveDateOn(calculatedTime);
                    hasSpecialDates = CheckSpecialDates(calculatedTime, availableWorkingDates);
                    hasExceptionDates = ChecExceptionDates(calculatedTime, availableWorkingDates);
                    hasWorkingHours = CheckWorkingHours(calculatedTime, availableWorkingHours);
                }

                if (hasWorkingHours)
                {
                    // Picks the first weekly window for this weekday that has not yet ended; if
                    // all have ended, a new AvailabilityHours() is used instead.
                    workingHour = GetCurrentAvailibilityHour(calculatedTime, availableWorkingHours);
                }

                // A day with both kinds of dated entry uses the working entry's window rather than
                // the weekly hours. Using & on two bools gives the same result as &&.
                if (hasSpecialDates & hasExceptionDates)
                {
                    AvailabilityDate workingDate = GetCurrentAvailibilityDate(calculatedTime, availableWorkingDates);

                    if (calculatedTime.TimeOfDay < workingDate.TimeOfDay.Add(workingDate.Duration))
                    {
                        calculatedTime = CalculateSpecialHours(calculatedTime, workingDate);
                    }
                    else if (calculatedTime.TimeOfDay >= workingDate.TimeOfDay.Add(workingDate.Duration))
                    {
                        calculatedTime = MoveDateOn(calculatedTime);
                    }
                }
                else if (hasSpecialDates && !hasExceptionDates)
                {
                    // When the day also has weekly hours, whichever window starts first is
                    // consumed first. An earlier weekly window is used until it ends, then the
                    // dated window if it is still open, and otherwise the next day. If the dated
                    // window starts first, it is used until it ends and then the weekly window
                    // follows.
                    AvailabilityDate workingDate = GetCurrentAvailibilityDate(calculatedTime, availableWorkingDates);
                    if (hasWorkingHours)
                    {
                        if (workingHour.TimeOfDay < workingDate.TimeOfDay)
                        {
                            if (calculatedTime.TimeOfDay < workingHour.TimeOfDay.Add(workingHour.Duration))
                            {
                                calculatedTime = CalculateNormalHours(calculatedTime, workingHour);
                            }
                            else if (calculatedTime.TimeOfDay >= workingHour.TimeOfDay.Add(workingHour.Duration))
                            {
                                // Both branches call CalculateSpecialHours: before the dated
                                // window it jumps to the window start, and inside the window it
                                // continues from the current time.
                                if (workingDate.TimeOfDay >= calculatedTime.TimeOfDay)
                                {
                                    calculatedTime = CalculateSpecialHours(calculatedTime, workingDate);
                                }
                                else if (workingDate.TimeOfDay.Add(workingDate.Duration) > calculatedTime.TimeOfDay)
                                {
                                    calculatedTime = CalculateSpecialHours(calculatedTime, workingDate);
                                }
                                else
                                {
                                    calculatedTime = MoveDateOn(calculatedTime);
                                }
                            }
                        }
                        else if (workingHour.TimeOfDay >= workingDate.TimeOfDay)
                        {
                            if (calculatedTime.TimeOfDay < workingDate.TimeOfDay.Add(workingDate.Duration))
                            {
                                calculatedTime = CalculateSpecialHours(calculatedTime, workingDate);
                            }
                            else if (calculatedTime.TimeOfDay >= workingDate.TimeOfDay.Add(workingDate.Duration))
                            {
                                calculatedTime = NormalHoursCalculation(calculatedTime, workingHour, hasWorkingHours);
                            }
                        }
                    }
                    else if (calculatedTime.TimeOfDay < workingDate.TimeOfDay.Add(workingDate.Duration))
                    {
                        // Without weekly hours, the dated window is the only working time on that
                        // day.
                        calculatedTime = CalculateSpecialHours(calculatedTime, workingDate);
                    }
                    else if (calculatedTime.TimeOfDay >= workingDate.TimeOfDay.Add(workingDate.Duration))
                    {
                        calculatedTime = MoveDateOn(calculatedTime);
                    }
                }
                else if (!hasSpecialDates && hasExceptionDates)
                {
                    // A non-working date blocks the whole day, even when its weekday has weekly
                    // hours.
                    calculatedTime = MoveDateOn(calculatedTime);
                }
                else if (!hasSpecialDates && !hasExceptionDates)
                {
                    // Plain weekday: the weekly window is consumed, or the loop moves to the next
                    // day.
                    calculatedTime = NormalHoursCalculation(calculatedTime, workingHour, hasWorkingHours);
                }

                // When using the website calculator at times the duration obtained would loop on if there was not available work days.
                // A second would be added to being back into the available zone.
                // The below if statement looks to see if we have reached end of day in the available zone.
                if (workingHour != null)
                {
                    // For example, 8 hours requested from 09:00 in a 09:00 to 17:00 window lands
                    // exactly on 17:00 with obtained equal to requested. Taking one second off
                    // obtained keeps the loop condition true for one more pass.
                    if (calculatedTime.TimeOfDay == workingHour.TimeOfDay.Add(workingHour.Duration) && _durationRequested == _durationObtained)
                    {
                        _durationObtained = _durationObtained.Subtract(new TimeSpan(0, 0, 1));
                    }
                }
            }
            while (_durationRequested > _durationObtained);

            // Moves the result back from zone time into the server's local time.
            calculatedTime = calculatedTime.AddMinutes(-inTimeZoneOffset);

            return calculatedTime;
        }

        /// <summary>
        /// Consumes the weekly window while the current time is before its end. After the end, or
        /// on a day without weekly hours, it jumps to the next midnight.
        /// </summary>
        private DateTime NormalHoursCalculation(DateTime currentDate, AvailabilityHours workingHour, bool hasWorkingHours)
        {
            DateTime calcDt = currentDate;

            if (hasWorkingHours)
            {
                if (calcDt.TimeOfDay < workingHour.TimeOfDay.Add(workingHour.Duration))
                {
                    calcDt = CalculateNormalHours(calcDt, workingHour);
                }
                else if (calcDt.TimeOfDay >= workingHour.TimeOfDay.Add(workingHour.Duration))
                {
                    calcDt = MoveDateOn(calcDt);
                }
            }
            else
            {
                calcDt = MoveDateOn(calcDt);
            }


            return calcDt;
        }



        /// <summary>
        /// True when any entry on the same year, month and day is a working entry; the entry's time
        /// is not considered.
        /// </summary>
        private bool CheckSpecialDates(DateTime currentDate, List<AvailabilityDate> workingDates)
        {
            bool result = false;
            foreach (AvailabilityDate date in workingDates)
            {
                if (date.WorkDate.Day == currentDate.Day)
                {
                    if (date.WorkDate.Month == currentDate.Month)
                    {
                        if (date.WorkDate.Year == currentDate.Year)
                        {
                            if (date.IsNonWorkDate == false)
                            {
                                result = true;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Counterpart of CheckSpecialDates for non-working entries; both can be true on the same
        /// day.
        /// </summary>
        private bool ChecExceptionDates(DateTime currentDate, List<AvailabilityDate> workingDates)
        {
            bool result = false;

            foreach (AvailabilityDate date in workingDates)
            {
                if (date.WorkDate.Day == currentDate.Day)
                {
                    if (date.WorkDate.Month == currentDate.Month)
                    {
                        if (date.WorkDate.Year == currentDate.Year)
                        {
                            if (date.IsNonWorkDate == true)
                            {
                                result = true;
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// True when any weekly entry falls on this weekday, whatever the time.
        /// </summary>
        private bool CheckWorkingHours(DateTime currentDate, List<AvailabilityHours> workingHours)
        {
            bool result = false;

            foreach (AvailabilityHours hour in workingHours)
            {
                if (currentDate.DayOfWeek == hour.WorkDay)
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Entries are scanned in list order, which is the order ZoneLoad read them. With several
        /// windows on one weekday, the first unfinished one in that order wins.
        /// </summary>
        private AvailabilityHours GetCurrentAvailibilityHour(DateTime currentDate, List<AvailabilityHours> workingHours)
        {
            AvailabilityHours workHours = new AvailabilityHours();

            foreach (AvailabilityHours hour in workingHours)
            {
                if (hour.WorkDay == currentDate.DayOfWeek)
                {
                    if (hour.TimeOfDay.Add(hour.Duration) > currentDate.TimeOfDay)
                    {
                        workHours = hour;
                        break;
                    }
                }
            }
            return workHours;
        }

        /// <summary>
        /// Collects the day's working entries and orders them by start time. It then returns the
        /// first one that has not started yet or is still open at the current time; if none
        /// qualifies, a new AvailabilityDate() is returned.
        /// </summary>
        private AvailabilityDate GetCurrentAvailibilityDate(DateTime currentDate, List<AvailabilityDate> workingDates)
        {
            AvailabilityDate workDate = new AvailabilityDate();
            List<AvailabilityDate> result = new List<AvailabilityDate>();
            List<AvailabilityDate> list = new List<AvailabilityDate>();

            foreach (AvailabilityDate date in workingDates)
            {
                if (date.WorkDate.Day == currentDate.Day)
                {
                    if (date.WorkDate.Month == currentDate.Month)
                    {
                        if (date.WorkDate.Year == currentDate.Year)
                        {
                            if (date.IsNonWorkDate == false)
                            {
                                result.Add(date);
                            }
                        }
                    }
                }
            }

            // The SortedDictionary keyed by start time does the ordering, so two entries on the
            // same day with the same start time make Add throw ArgumentException.
            SortedDictionary<TimeSpan, int> dict = new SortedDictionary<TimeSpan, int>();

            for (int i = 0; i < result.Count; i++)
            {
                dict.Add(result[i].TimeOfDay, i);
            }
            foreach (int s in dict.Values)
            {
                list.Add(result[s]);
            }

            foreach (AvailabilityDate date in list)
            {
                if (date.TimeOfDay >= currentDate.TimeOfDay)
                {
                    workDate = date;
                    break;
                }
                else if (date.TimeOfDay < currentDate.TimeOfDay)
                {
                    if (date.TimeOfDay.Add(date.Duration) > currentDate.TimeOfDay)
                    {
                        workDate = date;
                        break;
                    }
                }
            }

            return workDate;
        }

        /// <summary>
        /// Returns midnight of the next day and drops the time, so the next pass jumps to the start
        /// of that day's window.
        /// </summary>
        private DateTime MoveDateOn(DateTime currentDate)
        {
            return currentDate.Date.AddDays(1);
        }

        /// <summary>
        /// Same arithmetic as CalculateNormalHours, applied to a dated entry's window instead of a
        /// weekly one.
        /// </summary>
        private DateTime CalculateSpecialHours(DateTime currentDate, AvailabilityDate workingDate)
        {
            DateTime todaysDateTime = new DateTime();

            if (currentDate.TimeOfDay <= workingDate.TimeOfDay)
            {
                todaysDateTime = new DateTime(currentDate.Year, currentDate.Month, currentDate.Day, workingDate.TimeOfDay.Hours, workingDate.TimeOfDay.Minutes, workingDate.TimeOfDay.Seconds);
            }
            else
            {
                todaysDateTime = currentDate;
            }

            TimeSpan differenceSpan = todaysDateTime.TimeOfDay.Subtract(workingDate.TimeOfDay);

            if (_durationObtained.Add(workingDate.Duration.Subtract(differenceSpan)) > _durationRequested)
            {
                todaysDateTime = todaysDateTime.Add(_durationRequested.Subtract(_durationObtained));
                _durationObtained = _durationObtained.Add(_durationRequested.Subtract(_durationObtained));
            }
            else
            {
                todaysDateTime = todaysDateTime.Add(workingDate.Duration.Subtract(differenceSpan));
                _durationObtained = _durationObtained.Add(workingDate.Duration.Subtract(differenceSpan));
            }

            return todaysDateTime;
        }

        /// <summary>
        /// Consumes working time from one weekly window. A time before the window start is moved to
        /// the start, and differenceSpan measures how far into the window the time is. The rest of
        /// the window either finishes the request or is used up entirely. Example: a 09:00 window
        /// of 8 hours, current 10:30, 3 hours requested and none obtained gives a difference of
        /// 1:30 and 6:30 remaining, so the result is 13:30 and obtained becomes 3:00. With 10 hours
        /// requested, the result is 17:00 with 6:30 obtained, and the loop continues.
        /// </summary>
        private DateTime CalculateNormalHours(DateTime currentDate, AvailabilityHours workingHour)
        {
            DateTime todaysDateTime = new DateTime();

            if (currentDate.TimeOfDay <= workingHour.TimeOfDay)
            {
                todaysDateTime = new DateTime(currentDate.Year, currentDate.Month, currentDate.Day, workingHour.TimeOfDay.Hours, workingHour.TimeOfDay.Minutes, workingHour.TimeOfDay.Seconds);
            }
            else
            {
                todaysDateTime = currentDate;
            }
            TimeSpan differenceSpan = todaysDateTime.TimeOfDay.Subtract(workingHour.TimeOfDay);

            // When the rest of the window exactly equals what is still needed, the else branch
            // runs and gives the same end time.
            if (_durationObtained.Add(workingHour.Duration.Subtract(differenceSpan)) > _durationRequested)
            {
                todaysDateTime = todaysDateTime.Add(_durationRequested.Subtract(_durationObtained));
                _durationObtained = _durationObtained.Add(_durationRequested.Subtract(_durationObtained));
            }
            else
            {
                todaysDateTime = todaysDateTime.Add(workingHour.Duration.Subtract(differenceSpan));
                _durationObtained = _durationObtained.Add(workingHour.Duration.Subtract(differenceSpan));
            }

            return todaysDateTime;
        }

        #region IDisposable Members

        /// <summary>
        /// Nothing to release; Dispose exists so the static Calculate helpers can use a using
        /// block.
        /// </summary>
        public void Dispose()
        {

        }

        #endregion IDisposable Members





        #region Private Variables

        /// <summary>
        /// Working time credited so far; each StartCalculation resets it, and its loop runs while
        /// this is below _durationRequested.
        /// </summary>
        private TimeSpan _durationObtained;
        /// <summary>
        /// Total working time the current calculation must reach.
        /// </summary>
        private TimeSpan _durationRequested;

        #endregion Private Variables
    }
}
