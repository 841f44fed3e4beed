/*
 * Serializable data holders that describe a recurring schedule: a plain interval, daily, weekly,
 * monthly and yearly patterns, a time of day, and a range that bounds the recurrence. Optional
 * values sit in nullable backing fields behind non-nullable properties that substitute a default
 * (0, false, DateTime.MinValue or DateTime.MaxValue) when the field was never assigned, so callers
 * never read null. The pattern classes share Time as their start time, and Time converts to and
 * from "hour:minute" text. Apart from Time's check on how many parts its text has, nothing here
 * range-checks values or checks that fields agree with each other.
 */
using System;

using SourceCode.EventBus.Scheduler;

namespace SourceCode.EventBus.Scheduler.Authoring
{
    [Serializable()]
    public class RecurrencePatternInterval
    {
        /// <summary>
        /// The getter turns an unassigned field into 0, so reading ID cannot distinguish "never
        /// set" from "explicitly set to 0"; the same holds for every nullable-backed property in
        /// this file.
        /// </summary>
        private int? _id;
        public int ID
        {
            get { return _id ?? 0; }
            set { _id = value; }
        }

        /// <summary>
        /// Each unit is stored separately and nothing here combines them; a new instance reads as
        /// all zeros.
        /// </summary>
        private int? _years;
        public int Years
        {
            get { return _years ?? 0; }
            set { _years = value; }
        }

        private int? _months;
        public int Months
        {
            get { return _months ?? 0; }
            set { _months = value; }
        }

        private int? _weeks;
        public int Weeks
        {
            get { return _weeks ?? 0; }
            set { _weeks = value; }
        }

        private int? _days;
        public int Days
        {
            get { return _days ?? 0; }
            set { _days = value; }
        }

        private int? _hours;
        public int Hours
        {
            get { return _hours ?? 0; }
            set { _hours = value; }
        }

        private int? _minutes;
        public int Minutes
        {
            get { return _minutes ?? 0; }
            set { _minutes = value; }
        }
    }

    [Serializable()]
    public class RecurrencePatternDaily
    {
        private int? _id;
        public int ID
        {
            get { return _id ?? 0; }
            set { _id = value; }
        }

        private int? _everyXDays;
        public int EveryXDays
        {
            get { return _everyXDays ?? 0; }
            set { _everyXDays = value; }
        }

        /// <summary>
        /// Both EveryXDays and EveryWeekDay can be set at once; nothing in this class makes them
        /// exclusive.
        /// </summary>
        private bool? _everyWeekDay;
        public bool EveryWeekDay
        {
            get { return _everyWeekDay ?? false; }
            set { _everyWeekDay = value; }
        }

        /// <summary>
        /// Unlike the other properties, StartTime has no default and stays null until a Time is
        /// assigned.
        /// </summary>
        private Time _startTime;
        public Time StartTime
        {
            get { return _startTime; }
            set { _startTime = value; }
        }
    }

    [Serializable()]
    public class RecurrencePatternWeekly
    {
        private int? _id;
        public int ID
        {
            get { return _id ?? 0; }
            set { _id = value; }
        }

        private int? _everyXWeeks;
        public int EveryXWeeks
        {
            get { return _everyXWeeks ?? 0; }
            set { _everyXWeeks = value; }
        }

        /// <summary>
        /// Every day flag reads false until set, so a fresh weekly pattern selects no days.
        /// </summary>
        private bool? _sunday;
        public bool Sunday
        {
            get { return _sunday ?? false; }
            set { _sunday = value; }
        }

        private bool? _monday;
        public bool Monday
        {
            get { return _monday ?? false; }
            set { _monday = value; }
        }

        private bool? _tuesday;
        public bool Tuesday
        {
            get { return _tuesday ?? false; }
            set { _tuesday = value; }
        }

        private bool? _wednesday;
        public bool Wednesday
        {
            get { return _wednesday ?? false; }
            set { _wednesday = value; }
        }

        private bool? _thursday;
        public bool Thursday
        {
            get { return _thursday ?? false; }
            set { _thursday = value; }
        }

        private bool? _friday;
        public bool Friday
        {
            get { return _friday ?? false; }
            set { _friday = value; }
        }

        private bool? _saturday;
        public bool Saturday
        {
            get { return _saturday ?? false; }
            set { _saturday = value; }
        }

        private Time _startTime;
        public Time StartTime
        {
            get { return _startTime; }
            set { _startTime = value; }
        }
    }

    [Serializable()]
    public class RecurrencePatternMonthly
    {
        private int? _id;
        public int ID
        {
            get { return _id ?? 0; }
            set { _id = value; }
        }

        private int? _dayX;
        public int DayX
        {
            get { return _dayX ?? 0; }
            set { _dayX = value; }
        }

        private int? _everyXMonth;
        public int EveryXMonth
        {
            get { return _everyXMonth ?? 0; }
            set { _everyXMonth = value; }
        }

        private int? _weekX;
        public int WeekX
        {
            get { return _weekX ?? 0; }
            set { _weekX = value; }
        }

        /// <summary>
        /// DayType is kept as a raw int with no mapping defined here, and reads 0 when unset.
        /// </summary>
        private int? _dayType;
        public int DayType
        {
            get { return _dayType ?? 0; }
            set { _dayType = value; }
        }

        private Time _startTime;
        public Time StartTime
        {
            get { return _startTime; }
            set { _startTime = value; }
        }
    }

    [Serializable()]
    public class RecurrencePatternYearly
    {
        private int? _id;
        public int ID
        {
            get { return _id ?? 0; }
            set { _id = value; }
        }

        private int? _everyXMonth;
        public int EveryXMonth
        {
            get { return _everyXMonth ?? 0; }
            set { _everyXMonth = value; }
        }

        private int? _dayX;
        public int DayX
        {
            get { return _dayX ?? 0; }
            set { _dayX = value; }
        }

        private int? _weekX;
        public int WeekX
        {
            get { return _weekX ?? 0; }
            set { _weekX = value; }
        }

        private int? _dayType;
        public int DayType
        {
            get { return _dayType ?? 0; }
            set { _dayType = value; }
        }

        private Time _startTime;
        public Time StartTime
        {
            get { return _startTime; }
            set { _startTime = value; }
        }
    }

    [Serializable()]
    public class Time
    {
        private int _hour;
        public int Hour
        {
            get { return _hour; }
            set { _hour = value; }
        }

        private int _minute;
        public int Minute
        {
            get { return _minute; }
            set { _minute = value; }
        }

        /// <summary>
        /// No range check is made, so new Time(25, 99) is stored as given.
        /// </summary>
        public Time(int Hour, int Minute)
        {
            _hour = Hour;
            _minute = Minute;
        }

        public Time(string time)
        {
            // Splitting on ':' gives two parts for "09:30" and three for "09:30:15"; a null
            // argument throws before any check because Split is called on it.
            string[] timeInfo = time.Split(':');

            if (timeInfo.Length == 2 || timeInfo.Length == 3)
            {
                // Only the first two parts are parsed, so any seconds part is ignored; int.Parse
                // throws a FormatException for text such as "ab:30".
                _hour = int.Parse(timeInfo[0]);
                _minute = int.Parse(timeInfo[1]);
            }
            else
            {
                // Reached for "0930" (one part) or "1:2:3:4" (four parts); the message text comes
                // from a resource class.
                throw new Exception(SourceCode_EventBus_Scheduler_Authoring.IncorrectTimeString);
            }
        }

        public override string ToString()
        {
            // Values are not zero-padded and seconds are always written as 00: Time(9, 5) gives
            // "9:5:00", which Time(string) accepts again because three parts are allowed.
            return string.Format(@"{0}:{1}:00", _hour, _minute);
        }
    }

    [Serializable()]
    public class RecurrenceRange
    {

        private int? _id;
        public int ID
        {
            get { return _id ?? 0; }
            set { _id = value; }
        }

        private DateTime? _startDate;
        public DateTime StartDate
        {
            // An unset start reads as DateTime.MinValue and an unset end as DateTime.MaxValue, so
            // an empty range is open on both sides.
            get { return _startDate ?? DateTime.MinValue; }
            set { _startDate = value; }
        }

        private DateTime? _endDate;
        public DateTime EndDate
        {
            get { return _endDate ?? DateTime.MaxValue; }
            set { _endDate = value; }
        }

        private int? _occurrences;
        public int Occurrences
        {
            // Reads 0 when unset; nothing here relates Occurrences to EndDate.
            get { return _occurrences ?? 0; }
            set { _occurrences = value; }
        }
    }
}
