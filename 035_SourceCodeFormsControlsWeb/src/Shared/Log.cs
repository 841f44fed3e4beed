namespace SourceCode.Forms.Controls.Web.Shared
{
    using System;
    using System.Diagnostics;
    using System.Runtime.ExceptionServices;

    /// <summary>
    /// Writes formatted messages, tagged with a level and category, to the trace output.
    /// </summary>
    internal static class Log
    {
        /// <summary>
        /// Values must stay 0 to n-1 in declared order. Message indexes the name list by
        /// (int)level, and Enum.GetNames returns names sorted by value.
        /// </summary>
        public enum Level
        {
            Debug = 0x0,
            Info = 0x1,
            Warning = 0x2,
            Error = 0x3,
        }

        private static string[] _levelNames;
        private static string _logFormat;
        private static bool _includeStackTrace;

        static Log()
        {
            // Fields are ISO-8601 timestamp, level name, category, message and stack trace.
            _logFormat = "{0},{1},{2},{3},{4}";
            _includeStackTrace = false;

            _levelNames = Enum.GetNames(typeof(Level));
        }

        /// <summary>
        /// Arguments are turned into strings first, so numeric or date format specifiers in message
        /// don't apply to them. A null parameters array is formatted as no arguments.
        /// </summary>
        public static void Message(Level level, string category, string message, params object[] parameters)
        {
            string[] paramString = ConvertToStrings(parameters);

            string messageToPrint = string.Format(message, paramString ?? new string[0]);

            string stackTrace = string.Empty;
            if (_includeStackTrace)
            {
                // Frame 1 skips this method, so the trace starts at the caller. Newlines are
                // replaced to keep the entry on one line.
                stackTrace = new StackTrace(1).ToString().Replace(Environment.NewLine, @"\");
            }

            // The category is written both as a field and as the trace category.
            Trace.WriteLine(string.Format(_logFormat, DateTime.Now.ToString("o"), _levelNames[(int)level], category, messageToPrint, stackTrace), category);
        }

        /// <summary>
        /// Decides on the stack trace per call instead of using the static flag.
        /// </summary>
        public static void Message(Level level, bool includeStackTrace, string category, string message, params object[] parameters)
        {
            string[] paramString = ConvertToStrings(parameters);

            string messageToPrint = string.Format(message, paramString ?? new string[0]);

            string stackTrace = string.Empty;
            if (includeStackTrace)
            {
                stackTrace = new StackTrace(1).ToString().Replace(Environment.NewLine, @"\n");
            }

            Trace.WriteLine(string.Format(_logFormat, DateTime.Now.ToString("o"), _levelNames[(int)level], category, messageToPrint, stackTrace), category);
        }

        /// <summary>
        /// Call ToString against each object in the array
        /// </summary>
        /// <param name="arguments">Array of objects</param>
        /// <returns>Array of Strings.Null checks included.</returns>
        public static string[] ConvertToStrings(object[] arguments)
        {
            // A null array yields null, and each null element becomes the text "null".
            if (arguments == null)
                return null;

            string[] stringArguments = new string[arguments.Length];

            for (int i = 0; i < arguments.Length; ++i)
            {
                if (arguments[i] == null)
                    stringArguments[i] = "null";
                else if (arguments[i] is String)
                    stringArguments[i] = arguments[i] as String;
                else
                    stringArguments[i] = arguments[i].ToString();
            }
            return stringArguments;
        }
    }
}
