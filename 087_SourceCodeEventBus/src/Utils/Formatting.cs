/*
 * Formats dates with fixed patterns and converts a DateTime to a nullable SqlDateTime cut down to
 * whole seconds.
 */
using System;
using System.Data.SqlTypes;

namespace SourceCode.EventBus.Utils
{
    public static class Formatting
    {
        public static string DateToDateString(DateTime datetime)
        {
            return datetime.ToString("dd MMM yyyy");
        }

        public static string DateToDateTimeString(this DateTime datetime)
        {
            return datetime.ToString("dd MMM yyyy HH:mm:ss");
        }

        public static SqlDateTime? ConvertToSqlDateTime(DateTime datetime)
        {
            // Only DateTime.MinValue and DateTime.MaxValue match here, and both give null.
            if (datetime >= DateTime.MaxValue || datetime <= DateTime.MinValue)
            {
                return null;
            }

            // There are 10,000,000 ticks in a second, so 12:00:00.750 becomes 12:00:00.
            return (SqlDateTime)datetime.AddTicks(-(datetime.Ticks % 10000000));
        }
    }
}
