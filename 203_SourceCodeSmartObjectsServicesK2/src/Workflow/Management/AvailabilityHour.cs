/*
 * Maps weekly working hours between the API's AvailabilityHours (a weekday, a start TimeSpan and a
 * duration) and this service's start, end and duration texts. The outgoing Convert writes
 * "c"-format times, and the incoming one parses them back and rejects spans that are not positive.
 * WorkDay travels as a day name and is read back through WorkDayEnum.
 */
namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Management
{
    using SourceCode.SmartObjects.Services.K2Management.Extensions;
    using System;
    using System.Collections.Generic;

    public class AvailabilityHour
    {
        #region Properties
        public string Duration { get; set; }
        public string EndTime { get; set; }
        public string StartTime { get; set; }
        public string WorkDay { get; set; }
        /// <summary>
        /// Parsing is case-insensitive, and numeric text also parses, so "3" gives Wednesday. A
        /// null or unknown name gives Sunday, the zero value TryParse returns on failure.
        /// </summary>
        public DayOfWeek WorkDayEnum
        {
            get
            {
                DayOfWeek workDay = DayOfWeek.Sunday;
                Enum.TryParse(this.WorkDay, true, out workDay);
                return workDay;
            }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Days and sub-second parts of TimeOfDay are dropped. TimeOfDay 08:00:00 with Duration
        /// 09:00:00 gives "08:00:00", "17:00:00" and "09:00:00". An end beyond midnight carries a
        /// day prefix, such as "1.02:00:00".
        /// </summary>
        internal static AvailabilityHour Convert(SourceCode.Workflow.Management.AvailabilityHours hour)
        {
            TimeSpan startTime = new TimeSpan(hour.TimeOfDay.Hours, hour.TimeOfDay.Minutes, hour.TimeOfDay.Seconds);
            TimeSpan endTime = new TimeSpan(startTime.Ticks + hour.Duration.Ticks);
            return new AvailabilityHour()
            {
                StartTime = startTime.ToString("c"),
                EndTime = endTime.ToString("c"),
                Duration = endTime.Subtract(startTime).ToString("c"),
                WorkDay = hour.WorkDay.ToString()
            };
        }

        internal static SourceCode.Workflow.Management.AvailabilityHours Convert(AvailabilityHour hour)
        {
            DateTime startTimeResult = DateTime.MinValue;
            TimeSpan startTimeSpan = TimeSpan.MinValue;
            // Start is read with the current culture and cut to hours, minutes and seconds. If it
            // cannot be parsed it stays TimeSpan.MinValue.
            if (DateTime.TryParse(hour.StartTime, out startTimeResult))
            {
                startTimeSpan = new TimeSpan(startTimeResult.Hour, startTimeResult.Minute, startTimeResult.Second);
            }

            DateTime endTimeResult = DateTime.MinValue;
            TimeSpan endTimeSpan = TimeSpan.MinValue;
            // End text that DateTime cannot read is retried as an invariant "c" TimeSpan. This
            // lets a value with a day prefix describe an end past midnight.
            if (DateTime.TryParse(hour.EndTime, out endTimeResult))
            {
                endTimeSpan = new TimeSpan(endTimeResult.Hour, endTimeResult.Minute, endTimeResult.Second);
            }
            else if (TimeSpan.TryParseExact(hour.EndTime, @"c", System.Globalization.CultureInfo.InvariantCulture, out TimeSpan parsedEndTimeSpan))
            {
                endTimeSpan = parsedEndTimeSpan;
            }

            SourceCode.Workflow.Management.AvailabilityHours returnValue = new SourceCode.Workflow.Management.AvailabilityHours()
            {
                Duration = endTimeSpan.Subtract(startTimeSpan),
                TimeOfDay = startTimeSpan,
                WorkDay = hour.WorkDayEnum
            };

            // The check runs after the object is built. Equal times give zero and throw, as does
            // an end of "08:00:00" against a start of "17:00:00".
            if (returnValue.Duration.TotalSeconds <= 0)
            {
                throw new ArgumentOutOfRangeException(string.Format("Settings: End time {0} needs to be greater than Start time {1}", hour.EndTime, hour.StartTime));
            }

            return returnValue;
        }

        internal static IEnumerable<AvailabilityHour> Convert(IEnumerable<SourceCode.Workflow.Management.AvailabilityHours> hours)
        {
            if (hours == null)
            {
                yield break;
            }

            foreach (SourceCode.Workflow.Management.AvailabilityHours hour in hours)
            {
                yield return AvailabilityHour.Convert(hour);
            }
        }

        internal static IEnumerable<SourceCode.Workflow.Management.AvailabilityHours> Convert(IEnumerable<AvailabilityHour> hours)
        {
            if (hours == null)
            {
                yield break;
            }

            foreach (AvailabilityHour hour in hours)
            {
                yield return AvailabilityHour.Convert(hour);
            }
        }
        #endregion Methods
    }
}
