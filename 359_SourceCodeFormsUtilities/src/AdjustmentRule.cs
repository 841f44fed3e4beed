/*
 * Converts one TimeZoneInfo.AdjustmentRule into strings and minutes. The start and end dates are
 * shifted by the parent zone's BaseUtcOffset, and each transition time becomes a
 * DayLightTransition. The parent TimeZone must already have its BaseUtcOffset set.
 */
using System;

namespace SourceCode.Forms.Utilities
{
    class AdjustmentRule
    {
        public string DateEnd { get; set; }
        public string DateStart { get; set; }
        public double DaylightDelta { get; set; }
        public DayLightTransition DaylightTransitionStart { get; set; }
        public DayLightTransition DaylightTransitionEnd { get; set; }

        internal void FromTimeZoneInfoAdjustmentRule(TimeZoneInfo.AdjustmentRule adjustmentRule, TimeZone parentTimeZone)
        {
            // Adding 1439 minutes (one minute short of a day) moves the end to 23:59 of its last
            // day before the offset is taken off; e.g. end 2007-12-31 with offset 60 gives
            // 2007-12-31 22:59:00Z.
            DateEnd = TimeZoneHelper.GetUTCDateTime(adjustmentRule.DateEnd, 1439 - parentTimeZone.BaseUtcOffset).ToString("u");
            DateStart = TimeZoneHelper.GetUTCDateTime(adjustmentRule.DateStart, -parentTimeZone.BaseUtcOffset).ToString("u");
            // Stored as minutes to match the parent's BaseUtcOffset.
            DaylightDelta = adjustmentRule.DaylightDelta.TotalMinutes;
            DaylightTransitionStart = new DayLightTransition();
            DaylightTransitionStart.FromTimeZoneInfoTransitionTime(adjustmentRule.DaylightTransitionStart, parentTimeZone);
            DaylightTransitionEnd = new DayLightTransition();
            DaylightTransitionEnd.FromTimeZoneInfoTransitionTime(adjustmentRule.DaylightTransitionEnd, parentTimeZone);
        }
    }
}
