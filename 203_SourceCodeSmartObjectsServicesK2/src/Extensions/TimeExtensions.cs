/*
 * Turns a scheduler Time into a DateTime on the date of DateTime.MinValue, with its hour and
 * minute and zero seconds. It reverses ConvertToTime.
 */
using System;
using SourceCode.EventBus.Scheduler.Authoring;

namespace SourceCode.SmartObjects.Services.K2Management.Extensions
{
    public static class TimeExtensions
    {
        public static DateTime ConvertToDateTime(this Time value)
        {
            return new DateTime(DateTime.MinValue.Year, DateTime.MinValue.Month, DateTime.MinValue.Day, value.Hour, value.Minute, 0);
        }
    }
}
