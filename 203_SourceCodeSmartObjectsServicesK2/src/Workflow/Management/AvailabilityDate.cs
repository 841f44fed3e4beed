/*
 * Converts special and non-work dates between two forms. The workflow API stores a DateTime start
 * plus a TimeSpan duration, while this service uses separate start, end and duration texts. Going
 * out, times are written in the invariant "c" TimeSpan format. Coming in, start and end are parsed
 * back, checked for a positive span and recombined with the date part of WorkDate. IsWorkDate and
 * the API's IsNonWorkDate are set as opposites in both directions, and the sequence overloads
 * yield nothing for null input and convert lazily.
 */
namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Management
{
    using SourceCode.SmartObjects.Services.K2Management.Extensions;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Threading;

    public class AvailabilityDate
    {
        #region Properties
        public string Description { get; set; }
        public string WorkDate { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public string Duration { get; set; }
        public bool IsWorkDate { get; set; }
        #endregion Properties

        #region Methods
        internal static IEnumerable<AvailabilityDate> Convert(IEnumerable<SourceCode.Workflow.Management.AvailabilityDate> dates)
        {
            if (dates == null)
            {
                yield break;
            }

            foreach (SourceCode.Workflow.Management.AvailabilityDate date in dates)
            {
                yield return AvailabilityDate.Convert(date);
            }
        }

        /// <summary>
        /// Start keeps only the clock part of WorkDate, to whole seconds. For example, 09:30:00
        /// with an 8 hour Duration gives StartTime "09:30:00", EndTime "17:30:00" and Duration
        /// "08:00:00". A 16 hour Duration gives EndTime "1.01:30:00", where the day prefix marks an
        /// end past midnight.
        /// </summary>
        internal static AvailabilityDate Convert(SourceCode.Workflow.Management.AvailabilityDate date)
        {
            TimeSpan startTimeSpan = new TimeSpan(date.WorkDate.Hour, date.WorkDate.Minute, date.WorkDate.Second);
            TimeSpan endTimeSpan = startTimeSpan.Add(date.Duration);
            return new AvailabilityDate()
            {
                Description = date.Description,
                IsWorkDate = !date.IsNonWorkDate,
                WorkDate = date.WorkDate.ToString(CultureInfo.InvariantCulture),
                StartTime = startTimeSpan.ToString(@"c"),
                EndTime = endTimeSpan.ToString(@"c"),
                Duration = endTimeSpan.Subtract(startTimeSpan).ToString(@"c")
            };
        }

        internal static IEnumerable<SourceCode.Workflow.Management.AvailabilityDate> Convert(IEnumerable<AvailabilityDate> dates)
        {
            if (dates == null)
            {
                yield break;
            }

            foreach (AvailabilityDate date in dates)
            {
                yield return AvailabilityDate.Convert(date);
            }
        }

        /// <summary>
        /// Rebuilds the API date. Throws ArgumentOutOfRangeException unless the end is after the
        /// start, and lets DateTime.Parse throw when WorkDate parses under neither culture.
        /// </summary>
        internal static SourceCode.Workflow.Management.AvailabilityDate Convert(AvailabilityDate date)
        {
            DateTime timeResult = DateTime.MinValue;
            TimeSpan startTimeSpan = TimeSpan.MinValue;
            DateTime startTimeResult = DateTime.MinValue;
            // Parsed with the current culture; only hours, minutes and seconds survive.
            if (DateTime.TryParse(date.StartTime, out timeResult))
            {
                startTimeSpan = new TimeSpan(timeResult.Hour, timeResult.Minute, timeResult.Second);
            }

            DateTime endTimeResult = DateTime.MinValue;
            TimeSpan endTimeSpan = TimeSpan.MinValue;
            // An end past midnight, such as "1.02:00:00", is read as a "c"-format TimeSpan. An
            // unparsable time stays TimeSpan.MinValue; with both unparsable the difference is
            // zero and the range check below throws.
            if (DateTime.TryParse(date.EndTime, out endTimeResult))
            {
                endTimeSpan = new TimeSpan(endTimeResult.Hour, endTimeResult.Minute, endTimeResult.Second);
            }
            else if (TimeSpan.TryParseExact(date.EndTime, @"c", CultureInfo.InvariantCulture, out TimeSpan parsedEndTimeSpan))
            {
                endTimeSpan = parsedEndTimeSpan;
            }

            TimeSpan durationTimeSpan = endTimeSpan.Subtract(startTimeSpan);
            if (durationTimeSpan.TotalSeconds <= 0)
            {
                throw new ArgumentOutOfRangeException(string.Format("Special Hours: End time {0} needs to be greater than Start time {1}", date.EndTime, date.StartTime));
            }

            // WorkDate is tried first in the invariant form that the outgoing Convert writes, then
            // in the current thread culture. Only its year, month and day are kept.
            if (!DateTime.TryParse(date.WorkDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out startTimeResult))
            {
                startTimeResult = DateTime.Parse(date.WorkDate, Thread.CurrentThread.CurrentCulture);
            }

            // TimeOfDay and the time part of WorkDate both come from the parsed start. So a start
            // of 09:00:00 puts WorkDate at 09:00:00 on its day, and Duration is end minus start.
            return new SourceCode.Workflow.Management.AvailabilityDate()
            {
                Description = date.Description,
                IsNonWorkDate = !date.IsWorkDate,
                TimeOfDay = startTimeSpan,
                WorkDate = new DateTime(startTimeResult.Year, startTimeResult.Month, startTimeResult.Day, startTimeSpan.Hours, startTimeSpan.Minutes, startTimeSpan.Seconds),
                Duration = durationTimeSpan
            };
        }
        #endregion Methods
    }
}
