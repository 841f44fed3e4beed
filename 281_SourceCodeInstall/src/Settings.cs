/*
 * Holds installer-wide settings as static properties. Timeouts are set in seconds and also read in
 * milliseconds. Diagnostic mode also switches debug logging. There is a temp directory, switches
 * for lock release and retryable execution, and default retry constants.
 */
using SourceCode.Install.Logging;

namespace SourceCode.Install
{
    public static class Settings
    {
        public static int VeryLongProcessTimeoutInSeconds { get; set; } = 7200;
        public static int ShortProcessTimeOutInSeconds { get; set; } = 60;
        public static int LongProcessTimeOutInSeconds { get; set; } = 300;
        public static int ShortProcessTimeOutInMilliseconds
        {
            get
            {
                // This is worked out on each read, so it follows changes to the seconds value. For
                // example, 60 gives 60000.
                return ShortProcessTimeOutInSeconds * 1000;
            }

        }
        public static int LongProcessTimeOutInMilliseconds
        {
            get
            {
                return LongProcessTimeOutInSeconds * 1000;
            }

        }

        public static int VeryLongProcessTimeoutInMiliseconds
        {
            // The default of 7200 gives 7,200,000, which fits in an int.
            get { return VeryLongProcessTimeoutInSeconds * 1000; }
        }

        private static bool _diagnosticMode;
        public static bool DiagnosticMode
        {
            get { return _diagnosticMode; }
            set
            {
                // Debug logging only stays in step with this flag when it is changed through this
                // setter.
                _diagnosticMode = value;
                Log.DebugLogging = value;
            }
        }

        public static string TempDir { get; set; }


        public static bool ReleaseLocks { get; set; } = false;

        private static bool _retryableExecutionEnabled = true;
        public static bool RetryableExecutionEnabled
        {
            get
            {
                return _retryableExecutionEnabled;
            }
            set
            {
                _retryableExecutionEnabled = value;
                // Every assignment is logged, even when the value is the same.
                Log.Write($"RetryableExecutionEnabled changed to: '{_retryableExecutionEnabled}'");
            }
        }

        public const int DefaultRetryCount = 5;
        public const int DefaultRetryDelay = 5000; //in milliseconds
    }
}
