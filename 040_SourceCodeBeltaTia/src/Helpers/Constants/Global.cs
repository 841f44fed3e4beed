/*
 * Holds shared constants: relative paths to JSON files, a logging format string and a success or
 * failure result code.
 */
namespace SourceCode.BeltaTia.Helpers.Constants
{
    public static class Global
    {
        public const string CoreFileRelativePath = "core.json";
        public const string LibFileRelativePath = "libs.json";
        public const string EnvironmentFileRelativePath = "configs\\environments\\environment.config.json";

        /// <summary>
        /// A composite format with four slots, where the fourth value goes on its own tab-indented
        /// line.
        /// </summary>
        public const string SignalRLoggingTemplate = "{0} - {1} - {2}\n\t{3}";

        public enum ResultCode
        {
            Success = 0,
            Failure = 1
        }
    }
}
