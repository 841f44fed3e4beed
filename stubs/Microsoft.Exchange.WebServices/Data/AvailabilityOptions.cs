// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System;

namespace Microsoft.Exchange.WebServices.Data
{
    public class AvailabilityOptions
    {
        public AvailabilityOptions()
        {
            MergedFreeBusyInterval = 30;
            GoodSuggestionThreshold = 25;
            MaximumSuggestionsPerDay = 10;
            MaximumNonWorkHoursSuggestionsPerDay = 0;
            MeetingDuration = 60;
        }

        /// <summary>
        /// Int setters keep any value; the library throws ArgumentException when out of range.
        /// </summary>
        public int MergedFreeBusyInterval { get; set; }
        public int GoodSuggestionThreshold { get; set; }
        public int MaximumSuggestionsPerDay { get; set; }
        public int MaximumNonWorkHoursSuggestionsPerDay { get; set; }
        public int MeetingDuration { get; set; }
        public TimeWindow DetailedSuggestionsWindow { get; set; }
        public DateTime? CurrentMeetingTime { get; set; }
    }
}
