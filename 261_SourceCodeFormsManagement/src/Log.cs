/*
 * Writes one comma-separated trace line per call through System.Diagnostics.Trace, holding
 * timestamp, level name, category, formatted message and an optional single-line stack trace, with
 * the category also passed as the trace category.
 */
using System.Diagnostics;

namespace SourceCode.Forms.Management
{
    internal static class Log
    {
        public enum Level
        {
            Debug,
            Info,
            Warning,
            Error,
        }

        static string[] _levelNames;
        static string _logFormat;
        static bool _includeStackTrace;

        static Log()
        {
            _logFormat = "{0},{1},{2},{3},{4}";
            _includeStackTrace = false;
            // Enum.GetNames orders names by value, and Level runs 0 to 3 without gaps, so indexing
            // this array with (int)level yields the matching name.
            _levelNames = System.Enum.GetNames(typeof(Level));
        }

        public static void Message(Level level, string category, string message, params object[] parameters)
        {
            var parms = ConvertToStrings(parameters);
            // The message is a composite format string; braces without matching arguments make
            // string.Format throw FormatException.
            string msg = string.Format(message, parms ?? new string[0]);
            string stack = string.Empty;

            if (_includeStackTrace)
            {
                // StackTrace(1) skips this method's own frame; line breaks become a single
                // backslash so the entry stays on one line.
                stack = new StackTrace(1).ToString().Replace(System.Environment.NewLine, "\\");
            }

            Trace.WriteLine(string.Format(_logFormat, System.DateTime.Now.ToString("o"), _levelNames[(int)level], category, msg, stack), category);
        }

        public static void Message(Level level, bool includeStackTrace, string category, string message, params object[] parameters)
        {
            var parms = ConvertToStrings(parameters);
            string msg = string.Format(message, parms ?? new string[0]);
            string stack = string.Empty;

            if (includeStackTrace)
            {
                // Here line breaks become the two characters backslash and n.
                stack = new StackTrace(1).ToString().Replace(System.Environment.NewLine, "\\n");
            }

            Trace.WriteLine(string.Format(_logFormat, System.DateTime.Now.ToString("o"), _levelNames[(int)level], category, msg, stack), category);
        }

        /// <summary>
        /// Null arguments become the text "null". A null array returns null, which Message formats
        /// as no arguments.
        /// </summary>
        public static string[] ConvertToStrings(object[] arguments)
        {
            if (arguments == null)
                return null;

            string[] strings = new string[arguments.Length];

            for (int i = 0; i < arguments.Length; i++)
            {
                if (arguments[i] == null)
                {
                    strings[i] = "null";
                }
                else if (arguments[i] is string)
                {
                    // Strings are copied as they are; other values go through ToString.
                    strings[i] = (string)arguments[i];
                }
                else
                {
                    strings[i] = (arguments[i].ToString());
                }
            }
            return strings;
        }
    }
}
