using System;

namespace SourceCode.SmartObjects.Services.Exchange
{
    /// <summary>
    /// Date range with a start and an end date.
    /// </summary>
    public class DateRange : IRange<DateTime>
    {
        public DateRange(DateTime start, DateTime end)
        {
            Start = start;
            End = end;
        }

        /// <summary>
        /// Start date of the range.
        /// </summary>
        public DateTime Start { get; private set; }

        /// <summary>
        /// End date of the range.
        /// </summary>
        public DateTime End { get; private set; }

        /// <summary>
        /// Check if this date range collides with another range.
        /// </summary>
        public bool Intersects(IRange<DateTime> range)
        {
            return Start < range.End && End > range.Start;
        }
    }
}
