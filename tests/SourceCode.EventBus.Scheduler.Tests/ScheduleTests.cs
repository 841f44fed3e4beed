using System;
using SourceCode.EventBus.Scheduler.Authoring;
using Xunit;

namespace SourceCode.EventBus.Scheduler.Tests
{
    /// <summary>
    /// The next run of a schedule, as the scheduler server books it after each run: from the
    /// pattern of its recurrence type, within its range. Dates lie in 2099, so none is past.
    /// </summary>
    public class ScheduleTests
    {
        private static Schedule Create(RecurrenceType type, DateTime start)
        {
            var schedule = new Schedule((int)type);
            schedule.RecurrenceRange.StartDate = start;
            return schedule;
        }

        [Fact]
        public void ScheduleRunsFirstOnItsStartDateAndAfterARunEveryXDays()
        {
            var schedule = Create(RecurrenceType.Daily, new DateTime(2099, 1, 5));
            schedule.RecurrencePatternDaily.EveryXDays = 2;
            schedule.RecurrencePatternDaily.StartTime = new Time(9, 30);
            Assert.Equal(new DateTime(2099, 1, 5, 9, 30, 0), schedule.GetNextExecutionDate());

            schedule.LastRunDate = new DateTime(2099, 1, 5, 9, 30, 1);
            Assert.Equal(new DateTime(2099, 1, 7, 9, 30, 0), schedule.GetNextExecutionDate());
        }

        [Fact]
        public void DailyAndWeeklyPatternsRunOnTheirDaysOnly()
        {
            // Every weekday: a Saturday start runs on Monday.
            var daily = Create(RecurrenceType.Daily, new DateTime(2099, 1, 3));
            daily.RecurrencePatternDaily.EveryWeekDay = true;
            daily.RecurrencePatternDaily.StartTime = new Time(9, 30);
            Assert.Equal(new DateTime(2099, 1, 5, 9, 30, 0), daily.GetNextExecutionDate());

            // Mondays and Fridays every second week, from a Wednesday.
            var weekly = Create(RecurrenceType.Weekly, new DateTime(2099, 1, 7));
            weekly.RecurrencePatternWeekly.Monday = true;
            weekly.RecurrencePatternWeekly.Friday = true;
            weekly.RecurrencePatternWeekly.EveryXWeeks = 2;
            weekly.RecurrencePatternWeekly.StartTime = new Time(8, 0);
            Assert.Equal(new DateTime(2099, 1, 9, 8, 0, 0), weekly.GetNextExecutionDate());

            // After the Friday run the rest of that week is used up and one week is skipped.
            weekly.LastRunDate = new DateTime(2099, 1, 9, 8, 0, 1);
            Assert.Equal(new DateTime(2099, 1, 19, 8, 0, 0), weekly.GetNextExecutionDate());
        }

        private static DateTime Monthly(int dayX, WeekX weekX, DayType dayType, DateTime? start = null, DateTime? lastRun = null)
        {
            var schedule = Create(RecurrenceType.Monthly, start ?? new DateTime(2099, 1, 10));
            schedule.LastRunDate = lastRun ?? DateTime.MinValue;
            schedule.RecurrencePatternMonthly.DayX = dayX;
            schedule.RecurrencePatternMonthly.WeekX = (int)weekX;
            schedule.RecurrencePatternMonthly.DayType = (int)dayType;
            schedule.RecurrencePatternMonthly.EveryXMonth = 1;
            schedule.RecurrencePatternMonthly.StartTime = new Time(7, 15);
            return schedule.GetNextExecutionDate();
        }

        [Fact]
        public void MonthlyAndYearlyPatternsPickTheirDayOfTheMonth()
        {
            // A day number on or after the start date, else in the next month.
            Assert.Equal(new DateTime(2099, 1, 20, 7, 15, 0), Monthly(20, 0, 0));
            Assert.Equal(new DateTime(2099, 2, 5, 7, 15, 0), Monthly(5, 0, 0));
            // The second Monday and the last Friday of January 2099.
            Assert.Equal(new DateTime(2099, 1, 12, 7, 15, 0), Monthly(0, WeekX.Second, DayType.Monday));
            Assert.Equal(new DateTime(2099, 1, 30, 7, 15, 0), Monthly(0, WeekX.Last, DayType.Friday));

            // Yearly on 15 March; after that run, the next year.
            var yearly = Create(RecurrenceType.Yearly, new DateTime(2099, 1, 10));
            yearly.RecurrencePatternYearly.EveryXMonth = 3;
            yearly.RecurrencePatternYearly.DayX = 15;
            yearly.RecurrencePatternYearly.StartTime = new Time(6, 0);
            Assert.Equal(new DateTime(2099, 3, 15, 6, 0, 0), yearly.GetNextExecutionDate());
            yearly.LastRunDate = new DateTime(2099, 3, 15, 6, 0, 1);
            Assert.Equal(new DateTime(2100, 3, 15, 6, 0, 0), yearly.GetNextExecutionDate());
        }

        [Fact]
        public void DayThirtyOneFallsInShortMonthsWithoutFailing()
        {
            // Monthly on the 31st: from an April start, and after a run on 28 February.
            Assert.Equal(new DateTime(2099, 4, 30, 7, 15, 0), Monthly(31, 0, 0, new DateTime(2099, 4, 10)));
            Assert.Equal(new DateTime(2099, 3, 31, 7, 15, 0), Monthly(31, 0, 0, new DateTime(2099, 1, 10), new DateTime(2099, 2, 28, 7, 15, 1)));

            // Yearly on 31 January, first worked out from an April start.
            var yearly = Create(RecurrenceType.Yearly, new DateTime(2099, 4, 10));
            yearly.RecurrencePatternYearly.EveryXMonth = 1;
            yearly.RecurrencePatternYearly.DayX = 31;
            yearly.RecurrencePatternYearly.StartTime = new Time(6, 0);
            Assert.Equal(new DateTime(2100, 1, 31, 6, 0, 0), yearly.GetNextExecutionDate());
        }

        [Fact]
        public void IntervalStepsFromTheLastExecutionToTheFirstTimeAfterNow()
        {
            DateTime lastExecution = DateTime.Now.AddHours(-5);
            var schedule = new Schedule((int)RecurrenceType.Interval);
            schedule.RecurrencePatternInterval.Hours = 2;
            schedule.LastRunDate = lastExecution;
            schedule.LastExecutionDate = lastExecution;
            Assert.Equal(lastExecution.AddHours(6), schedule.GetNextExecutionDate());

            // Before its first run, a start date still ahead is the first run.
            var first = Create(RecurrenceType.Interval, new DateTime(2099, 1, 1, 12, 0, 0));
            first.RecurrencePatternInterval.Minutes = 10;
            Assert.Equal(new DateTime(2099, 1, 1, 12, 0, 0), first.GetNextExecutionDate());
        }

        [Fact]
        public void ScheduleEndsAtItsEndDateOrWhenItsRunsAreUsedUp()
        {
            var ended = Create(RecurrenceType.Daily, new DateTime(2099, 1, 5));
            ended.RecurrencePatternDaily.EveryXDays = 1;
            ended.RecurrencePatternDaily.StartTime = new Time(9, 30);
            ended.RecurrenceRange.EndDate = new DateTime(2099, 1, 4);
            Assert.Equal(DateTime.MinValue, ended.GetNextExecutionDate());

            // Failed runs count toward the limit as well as successful ones.
            var usedUp = Create(RecurrenceType.Daily, new DateTime(2099, 1, 5));
            usedUp.RecurrencePatternDaily.EveryXDays = 1;
            usedUp.RecurrencePatternDaily.StartTime = new Time(9, 30);
            usedUp.RecurrenceRange.Occurrences = 3;
            usedUp.SuccessfulCount = 2;
            Assert.Equal(new DateTime(2099, 1, 5, 9, 30, 0), usedUp.GetNextExecutionDate());
            usedUp.FailedCount = 1;
            Assert.Equal(DateTime.MinValue, usedUp.GetNextExecutionDate());
        }

        [Fact]
        public void StartTimeIsStoredAsTextAndReadBackFromHoursAndMinutes()
        {
            var time = new Time("09:05:30");
            Assert.Equal(new[] { 9, 5 }, new[] { time.Hour, time.Minute });
            Assert.Equal("9:5:00", time.ToString());

            var error = Assert.Throws<Exception>(() => new Time("0905"));
            Assert.Contains("hh:mm", error.Message);
        }
    }
}
