namespace SourceCode.SharePoint15.Client.Shared.RecurrenceDates
{
    /// <summary>
    /// What "the first ..." counts: days, weekdays, weekend days or one day of the week.
    /// </summary>
    public enum SpecificDateDayOfWeek
    {
        NotSet,
        Day,
        WeekDay,
        WeekendDay,
        Monday,
        Tuesday,
        Wednesday,
        Thursday,
        Friday,
        Saturday,
        Sunday
    }
}
