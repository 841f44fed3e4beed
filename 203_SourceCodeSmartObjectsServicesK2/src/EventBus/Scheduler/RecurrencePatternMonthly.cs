/*
 * Maps between monthly recurrence settings and the scheduler's authoring schedule. WeekX and
 * DayType are shown as enum member names but stored as ints. Convert turns stored ints into those
 * names, and CreateSchedule parses the names back into ints. CreateSchedule also copies the day
 * and month interval and derives the monthly start time from StartDate.
 */
using System;
using SourceCode.SmartObjects.Services.K2Management.Extensions;

namespace SourceCode.SmartObjects.Services.K2Management.EventBus.Scheduler
{
    public class RecurrencePatternMonthly : Recurrence
    {
        #region Methods

        internal static RecurrencePatternMonthly Convert(SourceCode.EventBus.Scheduler.Authoring.Schedule value)
        {
            if (value == null || value.RecurrencePatternMonthly == null)
            {
                return null;
            }

            var recurrencePatternMonthly = new RecurrencePatternMonthly()
            {
                WeekX = ((SourceCode.EventBus.Scheduler.Authoring.WeekX)value.RecurrencePatternMonthly.WeekX).ToString(),
                DayType = ((SourceCode.EventBus.Scheduler.Authoring.DayType)value.RecurrencePatternMonthly.DayType).ToString(),
                DayX = value.RecurrencePatternMonthly.DayX,
                EveryXMonth = value.RecurrencePatternMonthly.EveryXMonth,
            };

            recurrencePatternMonthly.GetRecurrenceRange(value);

            return recurrencePatternMonthly;
        }

        internal override SourceCode.EventBus.Scheduler.Authoring.Schedule CreateSchedule(ProcessScheduleDefinition value)
        {
            var schedule = ProcessScheduleDefinition.Convert(value, SourceCode.EventBus.Scheduler.Authoring.RecurrenceType.Monthly);

            SetRecurrenceRange(schedule);

            // Enum.Parse ignores case and also accepts numeric text; a null string throws
            // ArgumentNullException and an unknown name throws ArgumentException.
            schedule.RecurrencePatternMonthly.WeekX = (int) (SourceCode.EventBus.Scheduler.Authoring.WeekX) Enum.Parse(typeof(SourceCode.EventBus.Scheduler.Authoring.WeekX), WeekX, true);
            schedule.RecurrencePatternMonthly.DayType = (int) (SourceCode.EventBus.Scheduler.Authoring.DayType) Enum.Parse(typeof(SourceCode.EventBus.Scheduler.Authoring.DayType), DayType, true);
            schedule.RecurrencePatternMonthly.EveryXMonth = EveryXMonth;
            schedule.RecurrencePatternMonthly.DayX = DayX;
            // The pattern's start time is taken from the inherited StartDate through
            // ConvertToTime.
            schedule.RecurrencePatternMonthly.StartTime = StartDate.ConvertToTime();

            return schedule;
        }

        #endregion

        #region Public Properties

        public string DayType { get; set; }

        public int DayX { get; set; }

        public int EveryXMonth { get; set; }

        public string WeekX { get; set; }

        #endregion
    }
}
