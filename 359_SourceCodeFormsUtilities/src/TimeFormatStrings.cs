/*
 * Holds a settable time format string, defaulting to "c".
 */
namespace SourceCode.Forms.Utilities
{
    public static class TimeFormatStrings
    {
        public static string Time { get; set; }

        static TimeFormatStrings()
        {
            Time = "c";
        }
    }
}
