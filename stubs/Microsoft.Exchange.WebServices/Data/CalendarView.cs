// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>The occurrences of the calendar between two dates, at most MaxItemsReturned of them.</summary>
    public class CalendarView
    {
        public CalendarView(DateTime startDate, DateTime endDate)
        {
            StartDate = startDate;
            EndDate = endDate;
            PropertySet = new PropertySet(BasePropertySet.FirstClassProperties);
        }

        public CalendarView(DateTime startDate, DateTime endDate, int maxItemsReturned)
            : this(startDate, endDate)
        {
            MaxItemsReturned = maxItemsReturned;
        }

        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int? MaxItemsReturned { get; set; }
        public PropertySet PropertySet { get; set; }
    }
}
