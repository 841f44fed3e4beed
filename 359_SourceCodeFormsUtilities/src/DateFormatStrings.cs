/*
 * Holds shared, settable date and time format strings; the static constructor seeds the defaults,
 * and any later assignment changes them for every caller.
 */
using System;

namespace SourceCode.Forms.Utilities
{
    public static class DateFormatStrings
    {
        public static string DateTime { get; set; }
        public static string DateTimeLocal { get; set; }
        public static string Date { get; set; }
        public static string Time { get; set; }
        public static string TimeShort { get; set; }

        static DateFormatStrings()
        {
            Date = "yyyy-MM-dd";
            Time = "HH:mm:ss.FFFFFFF";
            TimeShort = "HH:mm";
            // Standard .NET specifiers: "u" is universal sortable with a trailing Z, "s" is
            // sortable with no zone.
            DateTime = "u";
            DateTimeLocal = "s";
        }
    }
}
