namespace SourceCode.SharePoint15.Client.Shared.RecurrenceDates
{
    /// <summary>
    /// The position in "the first Tuesday": First is 0, so the position plus one is its count. The
    /// names are those of the recurrence XML's weekdayOfMonth.
    /// </summary>
    public enum SpecificDateNumericPosition
    {
        NotSet = -1,
        First = 0,
        Second = 1,
        Third = 2,
        Fourth = 3,
        Last = 4
    }
}
