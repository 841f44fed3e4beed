using System;
using System.Globalization;

namespace SourceCode.SharePoint15.Client.Shared.RecurrenceDates
{
    /// <summary>
    /// The id of one occurrence of a recurring calendar event, "ItemId.Kind.Rest": kind 0 is an
    /// occurrence of the series on the date that follows (RecurrenceIdNormal), other kinds name
    /// exceptions and are not parsed.
    /// </summary>
    public abstract class RecurrenceId
    {
        protected RecurrenceId(int itemId)
        {
            ItemId = itemId;
        }

        /// <summary>
        /// The id of the series' item.
        /// </summary>
        public int ItemId { get; }

        public static bool TryParse(string value, out RecurrenceId recurrenceId)
        {
            recurrenceId = null;
            var parts = (value ?? string.Empty).Split(new[] { '.' }, 3);
            int itemId;
            DateTime date;
            if (parts.Length == 3 && parts[1] == "0"
                && int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out itemId)
                && DateTime.TryParse(parts[2], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out date))
            {
                recurrenceId = new RecurrenceIdNormal(itemId, parts[2]);
            }
            else if (parts.Length == 3 && parts[1] == "1"
                && int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out itemId)
                && int.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out int masterSeriesItemID))
            {
                recurrenceId = new RecurrenceIdException(itemId, masterSeriesItemID);
            }

            return recurrenceId != null;
        }
    }
}
