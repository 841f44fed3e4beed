namespace SourceCode.SharePoint15.Client.Shared.RecurrenceDates
{
    /// <summary>
    /// A yearly recurrence on a day of a month (the 5th of May) or on a position in a month
    /// (the first Tuesday of November).
    /// </summary>
    public enum YearlyRecurrenceOptionType
    {
        SpecificDayOfYear,
        CustomDateFormat
    }
}
