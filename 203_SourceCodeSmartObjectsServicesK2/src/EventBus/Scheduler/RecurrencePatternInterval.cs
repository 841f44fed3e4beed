/*
 * Maps between the interval recurrence settings exposed here and the scheduler's authoring
 * schedule. Convert reads the six interval counts and the recurrence range from a stored schedule.
 * CreateSchedule goes the other way: it builds an interval-type schedule from a process schedule
 * definition and copies the same six counts onto it.
 */
namespace SourceCode.SmartObjects.Services.K2Management.EventBus.Scheduler
{
    public class RecurrencePatternInterval : Recurrence
    {
        #region Methods

        internal static RecurrencePatternInterval Convert(SourceCode.EventBus.Scheduler.Authoring.Schedule value)
        {
            // Returns null when there is no schedule or when the schedule holds a different
            // pattern type.
            if (value == null || value.RecurrencePatternInterval == null)
            {
                return null;
            }

            var recurrencePatternInterval = new RecurrencePatternInterval()
            {
                Days = value.RecurrencePatternInterval.Days,
                Hours = value.RecurrencePatternInterval.Hours,
                Minutes = value.RecurrencePatternInterval.Minutes,
                Months = value.RecurrencePatternInterval.Months,
                Weeks = value.RecurrencePatternInterval.Weeks,
                Years = value.RecurrencePatternInterval.Years,
            };

            // Range fields inherited from Recurrence are filled from the same schedule after the
            // counts are copied.
            recurrencePatternInterval.GetRecurrenceRange(value);

            return recurrencePatternInterval;
        }

        internal override SourceCode.EventBus.Scheduler.Authoring.Schedule CreateSchedule(ProcessScheduleDefinition value)
        {
            var schedule = ProcessScheduleDefinition.Convert(value, SourceCode.EventBus.Scheduler.Authoring.RecurrenceType.Interval);

            // The range is applied before the counts, and the counts are written onto the interval
            // pattern of the schedule that Convert created for the Interval type.
            SetRecurrenceRange(schedule);

            schedule.RecurrencePatternInterval.Days = Days;
            schedule.RecurrencePatternInterval.Hours = Hours;
            schedule.RecurrencePatternInterval.Minutes = Minutes;
            schedule.RecurrencePatternInterval.Months = Months;
            schedule.RecurrencePatternInterval.Weeks = Weeks;
            schedule.RecurrencePatternInterval.Years = Years;

            return schedule;
        }

        #endregion

        #region Public Properties

        public int Days { get; set; }

        public int Hours { get; set; }

        public int Minutes { get; set; }

        public int Months { get; set; }

        public int Weeks { get; set; }

        public int Years { get; set; }

        #endregion
    }
}
