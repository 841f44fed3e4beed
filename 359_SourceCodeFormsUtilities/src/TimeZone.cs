/*
 * Flattens a TimeZoneInfo into a TimeZone with its offset in minutes and a list of converted
 * adjustment rules. Each rule reads this object's BaseUtcOffset while it is being built.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Forms.Utilities
{
    class TimeZone
    {
        public string Id { get; set; }
        public string DaylightName { get; set; }
        public string DisplayName { get; set; }
        public string StandardName { get; set; }
        public double BaseUtcOffset { get; set; }
        public bool SupportsDaylightSavingTime { get; set; }
        public List<AdjustmentRule> AdjustmentRules { get; set; }

        internal void FromTimeZoneInfo(TimeZoneInfo timeZoneInfo)
        {
            Id = timeZoneInfo.Id;
            DaylightName = timeZoneInfo.DaylightName;
            DisplayName = timeZoneInfo.DisplayName;
            StandardName = timeZoneInfo.StandardName;
            // e.g. UTC+05:30 becomes 330; negative offsets stay negative.
            BaseUtcOffset = timeZoneInfo.BaseUtcOffset.TotalMinutes;
            SupportsDaylightSavingTime = timeZoneInfo.SupportsDaylightSavingTime;
            // Built after BaseUtcOffset is set because each rule conversion reads it. A fresh list
            // replaces the rules from any earlier call, and a zone without rules leaves it empty.
            AdjustmentRules = new List<AdjustmentRule>();
            foreach (TimeZoneInfo.AdjustmentRule adjustmentRule in timeZoneInfo.GetAdjustmentRules()) {
                var newRule = new AdjustmentRule();
                newRule.FromTimeZoneInfoAdjustmentRule(adjustmentRule, this);
                AdjustmentRules.Add(newRule);
            }
        }
    }
}
