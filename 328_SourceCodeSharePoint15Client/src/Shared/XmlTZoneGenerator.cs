using System;
using System.Globalization;
using System.Linq;
using System.Text;
using SourceCode.SharePoint15.Client.Shared.RegionalSettings;

namespace SourceCode.SharePoint15.Client.Shared
{
    /// <summary>
    /// Writes the time zone rule (XMLTZone) a recurring event carries: the zone's bias from UTC in
    /// minutes (west positive), its daylight bias, and the days daylight time starts and ends in
    /// the year of the event, from the .NET time zone of the web's time zone.
    /// </summary>
    public class XmlTZoneGenerator
    {
        private static readonly string[] WeekdayOfMonth = { "first", "second", "third", "fourth", "last" };

        private readonly SharePointTimeZoneInfo _timeZone;

        public XmlTZoneGenerator(int sharePointTimeZoneId)
        {
            _timeZone = new SharePointTimeZoneInfo(sharePointTimeZoneId);
        }

        public string GetXmlTZone(DateTime eventStartDate)
        {
            TimeZoneInfo zone = _timeZone.DotNetTimeZoneId == "Unknown" ? TimeZoneInfo.Utc : TimeZoneInfo.FindSystemTimeZoneById(_timeZone.DotNetTimeZoneId);
            var rule = zone.GetAdjustmentRules().FirstOrDefault(r => r.DateStart <= eventStartDate && r.DateEnd >= eventStartDate);

            var xml = new StringBuilder("<timeZoneRule>");
            xml.AppendFormat(CultureInfo.InvariantCulture, "<standardBias>{0}</standardBias>", -(int)zone.BaseUtcOffset.TotalMinutes);
            xml.AppendFormat(CultureInfo.InvariantCulture, "<additionalDaylightBias>{0}</additionalDaylightBias>", rule == null ? 0 : -(int)rule.DaylightDelta.TotalMinutes);
            if (rule != null && !rule.DaylightTransitionStart.IsFixedDateRule && !rule.DaylightTransitionEnd.IsFixedDateRule)
            {
                AppendTransition(xml, "standardDate", rule.DaylightTransitionEnd);
                AppendTransition(xml, "daylightDate", rule.DaylightTransitionStart);
            }

            return xml.Append("</timeZoneRule>").ToString();
        }

        private static void AppendTransition(StringBuilder xml, string elementName, TimeZoneInfo.TransitionTime transition)
        {
            xml.AppendFormat(CultureInfo.InvariantCulture,
                "<{0}><transitionRule month='{1}' day='{2}' weekdayOfMonth='{3}' /><transitionTime>{4}:{5}:{6}</transitionTime></{0}>",
                elementName, transition.Month, transition.DayOfWeek.ToString().Substring(0, 2).ToLowerInvariant(), WeekdayOfMonth[transition.Week - 1],
                transition.TimeOfDay.Hour, transition.TimeOfDay.Minute, transition.TimeOfDay.Second);
        }
    }
}
