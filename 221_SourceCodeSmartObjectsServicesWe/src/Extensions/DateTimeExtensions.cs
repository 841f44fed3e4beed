/*
 * Marks DateTime values as UTC by changing only their Kind, not their time: a Local 10:00 becomes
 * 10:00 Utc. A null nullable value is first replaced by the given fallback.
 */
using System;

namespace SourceCode.SmartObjects.Services.WebApiSettings.Extensions
{
    public static class DateTimeExtensions
    {
        public static DateTime EnsureUtc(this DateTime dateTime)
        {
            if (dateTime.Kind == DateTimeKind.Utc) {
                return dateTime;
            }

            return DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
        }

        public static DateTime EnsureUtc(this DateTime? dateTime, DateTime dateTimeIfNull)
        {
            return (dateTime ?? dateTimeIfNull).EnsureUtc();
        }
    }
}
