/*
 * Holds seven independent flags, one per day of the week, so any set of days, from none to all
 * seven, can be chosen.
 */
namespace SourceCode.SharePoint15.Client.Shared.RecurrenceDates
{
    /// <summary>
    /// The weekdays a weekly recurrence falls on.
    /// </summary>
    public class ChosenDayOfWeekValues
    {
        /// <summary>
        /// All flags start false, so a new instance chooses no day.
        /// </summary>
        public bool Monday { get; set; }
        public bool Tuesday { get; set; }
        public bool Wednesday { get; set; }
        public bool Thursday { get; set; }
        public bool Friday { get; set; }
        public bool Saturday { get; set; }
        public bool Sunday { get; set; }
    }
}
