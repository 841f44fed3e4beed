/*
 * Copies a TimeZoneInfo.TransitionTime into plain properties, turning its date and time of day
 * into "u"-format strings and its day of week into an int.
 */
using System;

namespace SourceCode.Forms.Utilities
{
    class DayLightTransition
    {
        public bool IsFixedDateRule { get; set; }
        public string FixedDate { get; set; }
        public string TimeOfDay { get; set; }
        public int Month { get; set; }
        public int Week { get; set; }
        public int DayOfWeek { get; set; }

        internal void FromTimeZoneInfoTransitionTime(TimeZoneInfo.TransitionTime transitionTime, TimeZone parentTimeZone)
        {
            IsFixedDateRule = transitionTime.IsFixedDateRule;
            // This runs for both kinds of rule: a floating rule still yields the concrete year-1
            // date of its Week and DayOfWeek. The date is shifted by adding the parent's
            // BaseUtcOffset minutes.
            FixedDate = TimeZoneHelper.GetUTCDateTime(TimeZoneHelper.GetTransitionDateTime(transitionTime), parentTimeZone.BaseUtcOffset).ToString("u");
            TimeOfDay = transitionTime.TimeOfDay.ToString("u");
            Month = transitionTime.Month;
            Week = transitionTime.Week;
            DayOfWeek = (int)transitionTime.DayOfWeek;
        }
    }
}
