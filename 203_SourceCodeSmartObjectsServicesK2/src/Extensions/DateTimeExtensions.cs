/*
 * Turns a DateTime into a scheduler Time that holds only its hour and minute; the date and seconds
 * are dropped.
 */
using System;
using SourceCode.EventBus.Scheduler.Authoring;

namespace SourceCode.SmartObjects.Services.K2Management.Extensions
{
    public static class DateTimeExtensions
    {
        public static Time ConvertToTime(this DateTime value)
        {
            return new Time(value.Hour, value.Minute);
        }
    }
}
