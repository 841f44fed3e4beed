using System;

namespace SourceCode.SharePoint15.Client.Shared.RecurrenceDates
{
    /// <summary>
    /// An event that recurs every weekday, or every RecurrenceInterval days.
    /// </summary>
    public class DailyRecurrenceSettings : RecurrenceSettings
    {
        private readonly bool _weekdaysOnly;

        /// <summary>
        /// Every weekday, Monday to Friday.
        /// </summary>
        public DailyRecurrenceSettings(DateTime startDate, int numberOfOccurences) : base(startDate, numberOfOccurences, 1)
        {
            _weekdaysOnly = true;
        }

        /// <summary>
        /// Every recurrenceInterval days.
        /// </summary>
        public DailyRecurrenceSettings(DateTime startDate, int numberOfOccurences, int recurrenceInterval) : base(startDate, numberOfOccurences, recurrenceInterval)
        {
        }

        public override DateTime GetRecurrenceEndDate()
        {
            if (!_weekdaysOnly)
            {
                return StartDate.AddDays((double)(NumberOfOccurrences - 1) * RecurrenceInterval);
            }

            // The first weekday on or after StartDate is the first occurrence.
            DateTime current = StartDate;
            int found = 0;
            while (true)
            {
                if (current.DayOfWeek != DayOfWeek.Saturday && current.DayOfWeek != DayOfWeek.Sunday && ++found >= NumberOfOccurrences)
                {
                    return current;
                }

                current = current.AddDays(1);
            }
        }
    }
}
