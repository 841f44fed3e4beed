/*
 * Summarises event-bus schedules for display. Each schedule becomes a flat record whose recurrence
 * is reduced to a localized label and whose enabled flag is the inverse of the schedule's disabled
 * flag. Conversion does not set the process full name. Callers fill it afterwards with
 * UpdateProcessName, which reads it from the first action mapping of the related custom event.
 */
using SourceCode.EventBus.Scheduler.Management;
using SourceCode.SmartObjects.Services.K2Management.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SmartObjects.Services.K2Management.EventBus.Scheduler
{
    public class ProcessScheduleInfo
    {
        /// <summary>
        /// Name of the policy field whose input mapping supplies the process full name.
        /// </summary>
        private const string _processFullname = "processFullname";

        public string Description { get; set; }
        public bool Enabled { get; set; }
        public int FailedCount { get; set; }
        public int ID { get; set; }
        public System.DateTime LastRunDate { get; set; }
        public string Name { get; set; }
        public string ProcessFullName { get; set; }
        public string RecurrencePattern { get; set; }
        public int SuccessfulCount { get; set; }

        /// <summary>
        /// The numeric RecurrenceTypeID is cast to the enum. Any value outside the five handled
        /// cases falls through to an empty string.
        /// </summary>
        private static string GetRecurrencePattern(Schedule value)
        {
            switch ((RecurrenceType)value.RecurrenceTypeID)
            {
                case RecurrenceType.Periodic:
                    return Properties.Resources.Interval;
                case RecurrenceType.Daily:
                    return Properties.Resources.Daily;
                case RecurrenceType.Weekly:
                    return Properties.Resources.Weekly;
                case RecurrenceType.Monthly:
                    return Properties.Resources.Monthly;
                case RecurrenceType.Yearly:
                    // A yearly recurrence limited to one occurrence runs just once, so it is
                    // labelled Once rather than Yearly.
                    return value.RecurrenceRange.Occurrences == 1 ? Properties.Resources.Once : Properties.Resources.Yearly;
            }

            return string.Empty;
        }

        internal static ProcessScheduleInfo Convert(Schedule value)
        {
            return new ProcessScheduleInfo
            {
                ID = value.ID,
                Name = value.Name,
                Description = value.Description,
                RecurrencePattern = GetRecurrencePattern(value),
                LastRunDate = value.LastRunDate,
                SuccessfulCount = value.SuccessfulCount,
                FailedCount = value.FailedCount,
                Enabled = !value.Disabled
            };
        }

        internal static IEnumerable<ProcessScheduleInfo> GetEnumerable(IEnumerable<Schedule> values)
        {
            // The input passes through EmptyIfNull before iteration, and each schedule is
            // converted only as the result is enumerated.
            foreach (var v in values.EmptyIfNull())
                yield return Convert(v);
        }

        internal void UpdateProcessName(SourceCode.EventBus.Authoring.CustomEvent customEvent)
        {
            // Without a custom event or any action mapping, ProcessFullName keeps whatever value
            // it already had.
            if (customEvent == null || customEvent.ActionPolicyMappings.Count == 0)
                return;
            // Only the first action mapping is searched. The first source field's first part of
            // the matching input mapping supplies the value, and with no match the name becomes
            // null.
            ProcessFullName = customEvent.
                ActionPolicyMappings[0].InputMappings.
                Where(m => m.PolicyField.Name == _processFullname).
                    Select(m => m.SourceFields[0].SourceFieldParts[0].DataProviderData).
                    FirstOrDefault();
        }
    }
}
