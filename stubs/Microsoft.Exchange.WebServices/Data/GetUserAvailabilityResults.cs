// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>The free/busy events of each attendee, in the order asked, and the suggested meeting times.</summary>
    public class GetUserAvailabilityResults
    {
        private GetUserAvailabilityResults()
        {
            AttendeesAvailability = new Collection<AttendeeAvailability>();
            Suggestions = new Collection<Suggestion>();
        }

        public Collection<AttendeeAvailability> AttendeesAvailability { get; private set; }
        public Collection<Suggestion> Suggestions { get; private set; }

        internal static GetUserAvailabilityResults Read(XElement response)
        {
            XNamespace t = ExchangeService.TypesNamespace;
            Func<XElement, string, DateTime> date = (e, name) => XmlConvert.ToDateTime((string)e.Element(t + name), XmlDateTimeSerializationMode.RoundtripKind);
            Func<XElement, string, SuggestionQuality> quality = (e, name) => (SuggestionQuality)Enum.Parse(typeof(SuggestionQuality), (string)e.Element(t + name) ?? "Poor", true);
            var results = new GetUserAvailabilityResults();
            foreach (var freeBusy in response.Descendants().Where(e => e.Name.LocalName == "FreeBusyResponse"))
            {
                // In the EWS Managed API each AttendeeAvailability carries its response's error
                // code and result; this stub ignores them and only collects the calendar events.
                var availability = new AttendeeAvailability();
                foreach (var calendarEvent in freeBusy.Descendants(t + "CalendarEvent"))
                {
                    LegacyFreeBusyStatus status;
                    Enum.TryParse((string)calendarEvent.Element(t + "BusyType"), out status);
                    availability.CalendarEvents.Add(new CalendarEvent(date(calendarEvent, "StartTime"), date(calendarEvent, "EndTime"), status));
                }
                results.AttendeesAvailability.Add(availability);
            }
            foreach (var day in response.Descendants(t + "SuggestionDayResult"))
            {
                var suggestion = new Suggestion(date(day, "Date"), quality(day, "DayQuality"));
                foreach (var time in day.Descendants(t + "Suggestion"))
                    suggestion.TimeSuggestions.Add(new TimeSuggestion(date(time, "MeetingTime"), (string)time.Element(t + "IsWorkTime") == "true", quality(time, "SuggestionQuality")));
                results.Suggestions.Add(suggestion);
            }
            return results;
        }
    }
}
