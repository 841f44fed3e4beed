/*
 * Resolves a TimeZoneInfo transition time to a concrete date, and shifts dates by a number of
 * minutes without leaving the DateTime range.
 */
using System;

namespace SourceCode.Forms.Utilities
{
    static class TimeZoneHelper
    {
        /// <summary>
        /// Adapted from the private method TimeZoneInfo.TransitionTimeToDateTime()
        /// https://github.com/dotnet/corefx/blob/c93d458acf08656b568b8def2669bd81d43dd1df/src/System.Runtime/src/Extensions/TimeZone/TimeZoneInfo.cs#L3171
        /// </summary>
        internal static DateTime GetTransitionDateTime(TimeZoneInfo.TransitionTime transition, int year = 1)
        {
            // Starts at the first day of the transition month in the given year (year 1 by
            // default), at the transition's time of day.
            DateTime value = new DateTime(year, transition.Month, 1, transition.TimeOfDay.Hour, transition.TimeOfDay.Minute, transition.TimeOfDay.Second, DateTimeKind.Utc);

            if (transition.IsFixedDateRule) {
                // Day is clamped to the month length, e.g. Day 31 in February of year 1 gives the
                // 28th.
                return value.AddDays(Math.Min(transition.Day, DateTime.DaysInMonth(year, transition.Month)) - 1);
            }
            
            // For a floating rule, moves forward to the first matching weekday. e.g. March 1 of
            // year 1 is a Thursday, so a Sunday rule adds 7 - (4 - 0) = 3 to reach March 4.
            if (value.DayOfWeek != transition.DayOfWeek) {
                if (value.DayOfWeek < transition.DayOfWeek) {
                    value = value.AddDays(transition.DayOfWeek - value.DayOfWeek);
                }
                else {
                    value = value.AddDays(7 - (value.DayOfWeek - transition.DayOfWeek));
                }
            }

            value = value.AddDays((transition.Week - 1) * 7);

            // Week 5 can spill into the next month (March 4 + 28 = April 1); stepping back 7 days
            // gives the last such weekday, March 25.
            if (value.Month != transition.Month) {
                value = value.AddDays(-7);
            }

            return value;
        }

        internal static DateTime GetUTCDateTime(DateTime dateTime, double totalMinutes)
        {
            // A negative shift from MinValue, or a positive shift from within the last day of
            // MaxValue, would leave the DateTime range, so the date is returned unshifted.
            if ((totalMinutes < 0 && dateTime == DateTime.MinValue) || (totalMinutes > 0 && dateTime >= DateTime.MaxValue.Date)) {
                return dateTime;
            }
            return dateTime.AddMinutes(totalMinutes);
        }
    }
}
