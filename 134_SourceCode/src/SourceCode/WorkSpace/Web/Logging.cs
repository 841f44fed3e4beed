namespace SourceCode.WorkSpace.Web
{
    /// <summary>
    /// The workspace library's name for the site's trace log (the global Logging class): the
    /// library's code writes through it, and each line goes to the global log.
    /// </summary>
    public static class Logging
    {
        public enum CategoryType
        {
            ViewDesigner = 0,
            ReportDesigner = 1,
            SODesigner = 2,
            PageDesigner = 3,
            PageRuntime = 4,
            Administration = 5,
            Navigation = 6,
            SubFormWizzard = 7,
            Application = 8,
            Bindings = 9,
            ViewExtractor = 10,
            CategoryServer = 11,
            OutOfBoxReports = 12
        }

        public enum LogType
        {
            Error = 1,
            Warning = 2,
            Info = 3,
            Verbose = 4
        }

        public static void WriteToLog(CategoryType category, string message, LogType typeOfMessage)
        {
            global::Logging.WriteToLog((global::Logging.CategoryType)category, message, (global::Logging.LogType)typeOfMessage);
        }

        public static void WriteToLog(CategoryType category, string pageName, string functionName, string message, LogType typeOfMessage)
        {
            global::Logging.WriteToLog((global::Logging.CategoryType)category, pageName, functionName, message, (global::Logging.LogType)typeOfMessage);
        }
    }
}
