/*
 * Writes one comma-separated trace line per call: the message is formatted with its arguments
 * turned into strings, then joined with a round-trip timestamp, the level name, the category and
 * an optional caller stack trace, and passed to Trace.WriteLine under the category. The static
 * constructor sets the format and level names before any call.
 */
using System;
using System.Diagnostics;

namespace SourceCode.Forms.Client
{
    internal static class Log
    {
        public enum Level
        {
            Debug,

            Info,

            Warning,

            Error
        }

        static Log()
        {
            _logFormat = "{0},{1},{2},{3},{4}";
            _includeStackTrace = false;

            // Enum.GetNames returns names in value order, so indexing by (int)level maps Debug (0)
            // through Error (3) to their names while the members keep their default values.
            _levelNames = Enum.GetNames(typeof(Level));
        }

        public static void Message(Level level, string category, string message, params object[] parameters)
        {
            var converted = ConvertToStrings(parameters);
            var text = string.Format(message, converted ?? new string[0]);
            var stackTrace = string.Empty;

            // _includeStackTrace is set to false in the static constructor, so this overload
            // writes an empty last field.
            if (_includeStackTrace)
                stackTrace = (new StackTrace(1).ToString()).Replace(Environment.NewLine, @"\");

            Trace.WriteLine(
                string.Format(_logFormat, DateTime.Now.ToString("o"), _levelNames[(int)level], category, text, stackTrace),
                category);
        }

        public static void Message(Level level, bool includeStackTrace, string category, string message, params object[] parameters)
        {
            var converted = ConvertToStrings(parameters);
            var text = string.Format(message, converted ?? new string[0]);
            var stackTrace = string.Empty;

            // StackTrace(1) skips this Message frame, and newlines are replaced so the trace stays
            // on one output line. For example, level Warning, category "Cache", message "Missing
            // {0}" and argument 5 give "<timestamp>,Warning,Cache,Missing 5," with an empty
            // trailing field.
            if (includeStackTrace)
                stackTrace = new StackTrace(1).ToString().Replace(Environment.NewLine, @"\n");

            Trace.WriteLine(
                string.Format(_logFormat, DateTime.Now.ToString("o"), _levelNames[(int)level], category, text, stackTrace),
                category);
        }

        public static string[] ConvertToStrings(object[] arguments)
        {
            // A null array passes through as null, and the Message overloads then format it as
            // having no arguments.
            if (arguments == null)
                return null;

            var converted = new string[arguments.Length];

            for (int i = 0; i < arguments.Length; i++)
            {
                if (arguments[i] == null)
                    converted[i] = "null";
                else if (arguments[i] is string)
                    converted[i] = (string)arguments[i];
                else
                    converted[i] = arguments[i].ToString();
            }

            return converted;
        }

        private static string[] _levelNames;
        private static string _logFormat;
        private static bool _includeStackTrace;
    }
}
