using System;

namespace SourceCode.SharePoint15.Client.Shared.RecurrenceDates
{
    /// <summary>
    /// An event that recurs every RecurrenceInterval months, on a day of the month (the 31st falls
    /// on the last day of shorter months) or on a position in the month (the second Tuesday),
    /// found as the yearly recurrence finds it.
    /// </summary>
    public class MonthlyRecurrenceSettings : RecurrenceSettings
    {
        private readonly int _dayOfMonth;
        private readonly SpecificDateNumericPosition _position = SpecificDateNumericPosition.NotSet;
        private readonly SpecificDateDayOfWeek _dayOfWeek = SpecificDateDayOfWeek.NotSet;

        public MonthlyRecurrenceSettings(DateTime startDate, int numberOfOccurences, int recurrenceInterval, int dayOfMonth) : base(startDate, numberOfOccurences, recurrenceInterval)
        {
            _dayOfMonth = dayOfMonth;
        }

        public MonthlyRecurrenceSettings(DateTime startDate, int numberOfOccurences, int recurrenceInterval, SpecificDateNumericPosition specificDateNumericPosition, SpecificDateDayOfWeek specificDateDayOfWeek) : base(startDate, numberOfOccurences, recurrenceInterval)
        {
            _position = specificDateNumericPosition;
            _dayOfWeek = specificDateDayOfWeek;
        }

        public override DateTime GetRecurrenceEndDate()
        {
            DateTime month = new DateTime(StartDate.Year, StartDate.Month, 1);
            DateTime output = StartDate;
            int found = 0;
            while (found < NumberOfOccurrences)
            {
                DateTime occurrence = GetDateInMonth(month);
                // An occurrence before StartDate in the first month does not count.
                if (occurrence >= StartDate.Date)
                {
                    output = occurrence;
                    found++;
                }

                month = month.AddMonths(Math.Max(RecurrenceInterval, 1));
            }

            return output;
        }

        private DateTime GetDateInMonth(DateTime month)
        {
            if (_dayOfWeek == SpecificDateDayOfWeek.NotSet)
            {
                return new DateTime(month.Year, month.Month, Math.Min(_dayOfMonth, DateTime.DaysInMonth(month.Year, month.Month)));
            }

            return new YearlyRecurrenceSettings(month, 1, 1, _position, _dayOfWeek, (SpecificDateMonthOfYear)month.Month).GetRecurrenceEndDate();
        }
    }
}
