namespace SourceCode.SharePoint15.Client.Shared.RecurrenceDates
{
    /// <summary>
    /// An occurrence of a series on its scheduled date, as the recurrence id writes it
    /// ("2020-06-02T09:00:00Z").
    /// </summary>
    public class RecurrenceIdNormal : RecurrenceId
    {
        public RecurrenceIdNormal(int itemId, string recurrenceDate) : base(itemId)
        {
            RecurrenceDate = recurrenceDate;
        }

        public string RecurrenceDate { get; }
    }
}
