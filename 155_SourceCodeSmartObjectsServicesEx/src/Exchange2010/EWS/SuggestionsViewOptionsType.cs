/*
 * Options for the meeting-time suggestions of an availability request: thresholds, result limits,
 * meeting length, minimum quality and the search window.
 */
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010.EWS
{
    [XmlType(Namespace = Namespaces.Types)]
    public class SuggestionsViewOptionsType
    {
        /// <summary>
        /// Each number and the quality are written only when their Specified flags are true, so an
        /// unflagged 0 is not sent.
        /// </summary>
        public int GoodThreshold;

        [XmlIgnore]
        public bool GoodThresholdSpecified;

        public int MaximumResultsByDay;

        [XmlIgnore]
        public bool MaximumResultsByDaySpecified;

        public int MaximumNonWorkHourResultsByDay;

        [XmlIgnore]
        public bool MaximumNonWorkHourResultsByDaySpecified;

        public int MeetingDurationInMinutes;

        [XmlIgnore]
        public bool MeetingDurationInMinutesSpecified;

        public SuggestionQuality MinimumSuggestionQuality;

        [XmlIgnore]
        public bool MinimumSuggestionQualitySpecified;

        /// <summary>
        /// A reference, so a null window leaves the element out.
        /// </summary>
        public Duration DetailedSuggestionsWindow;
    }
}
