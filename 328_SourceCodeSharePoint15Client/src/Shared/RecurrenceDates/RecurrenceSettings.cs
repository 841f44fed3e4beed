using System;

namespace SourceCode.SharePoint15.Client.Shared.RecurrenceDates
{
    /// <summary>
    /// The pattern of a recurring event: where it starts, how many occurrences it has and how many
    /// days, weeks, months or years lie between them. GetRecurrenceEndDate gives the date of the
    /// last occurrence.
    /// </summary>
    public abstract class RecurrenceSettings
    {
        protected RecurrenceSettings(DateTime startDate, int numberOfOccurences, int recurrenceInterval)
        {
            StartDate = startDate;
            NumberOfOccurrences = numberOfOccurences;
            RecurrenceInterval = recurrenceInterval;
        }

        public DateTime StartDate { get; set; }

        public int NumberOfOccurrences { get; set; }

        public int RecurrenceInterval { get; set; }

        public abstract DateTime GetRecurrenceEndDate();
    }
}
