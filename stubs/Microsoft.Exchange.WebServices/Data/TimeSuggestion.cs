// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System;

namespace Microsoft.Exchange.WebServices.Data
{
    public class TimeSuggestion
    {
        internal TimeSuggestion(DateTime meetingTime, bool isWorkTime, SuggestionQuality quality)
        {
            MeetingTime = meetingTime;
            IsWorkTime = isWorkTime;
            Quality = quality;
        }

        public DateTime MeetingTime { get; private set; }
        public bool IsWorkTime { get; private set; }
        /// <summary>
        /// The EWS TimeSuggestion also has Conflicts, which is absent here.
        /// </summary>
        public SuggestionQuality Quality { get; private set; }
    }
}
