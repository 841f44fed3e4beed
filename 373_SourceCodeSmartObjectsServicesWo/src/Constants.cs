/*
 * String keys shared by the service: configuration entries registered in GetConfigSection and read
 * by the logger, plus the management folder name.
 */
namespace SourceCode.SmartObjects.Services.WorkflowImporter
{
    public class Constants
    {
        // Version
        public const string VERSION = "2.0";

        // Service Configs
        public const string SCHEMAS_PATH = "Schemas Path";
        public const string SPECS_PATH = "Specs Path";

        // Logging
        public const string LOG_EVENT_LEVEL = "Log Event Level";
        public const string LOG_INTERVAL = "Log Rolling Interval";
        public const string LOG_RETAIN_LIMIT = "Log Retained File Count Limit";
        public const string LOG_FILE_PATH = "Log File Path";
        /// <summary>
        /// Joined onto a rooted Log File Path; a relative setting is used as the whole file path
        /// instead.
        /// </summary>
        public const string LOG_FILE_NAME = "conversion.log";
        public const string LOG_TEMPLATE = "Log Output Template";

        // Management
        public const string MANAGEMENT_FOLDER = "Management";
    }
}
