namespace SourceCode.SharePoint15.Client.Shared.RecurrenceDates
{
    /// <summary>
    /// The id of a changed occurrence of a recurring event, "item.1.master": the changed
    /// occurrence is an item of its own, and its series is the master item.
    /// </summary>
    public class RecurrenceIdException : RecurrenceId
    {
        public RecurrenceIdException(int itemId, int masterSeriesItemID) : base(itemId)
        {
            MasterSeriesItemID = masterSeriesItemID;
        }

        public int MasterSeriesItemID { get; }
    }
}
