// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
using System.Collections.Generic;

namespace Microsoft.Graph
{
    public class MeetingTimeSuggestionsResult
    {
        public IEnumerable<MeetingTimeSuggestion> MeetingTimeSuggestions { get; set; }

        public string EmptySuggestionsReason { get; set; }
    }
}
