// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System;
using System.Collections.ObjectModel;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>The suggested meeting times of one day.</summary>
    public class Suggestion
    {
        internal Suggestion(DateTime date, SuggestionQuality quality)
        {
            Date = date;
            Quality = quality;
            TimeSuggestions = new Collection<TimeSuggestion>();
        }

        public DateTime Date { get; private set; }
        public SuggestionQuality Quality { get; private set; }
        public Collection<TimeSuggestion> TimeSuggestions { get; private set; }
    }
}
