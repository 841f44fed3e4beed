namespace SourceCode.Forms.Utilities
{
    /// <summary>
    /// The categories that log entries are written to.
    /// </summary>
    public enum LoggingCategoryType
    {
        /// <summary>
        /// The numbers are explicit. Give a new category the next free value, because renumbering
        /// changes the integer each existing name converts to and from.
        /// </summary>
        Application = 0,
        Request = 1,
        Error = 2,
        Administration = 3,
        AppStudio = 4,
        AppDesigner = 5,
        AppRuntime = 6,
        FormDesigner = 7,
        FormRuntime = 8,
        RuleDesigner = 9,
        SODesigner = 10,
        ViewDesigner = 11,
        Categories = 12,
        Performance = 13,
        PerformanceSummary = 14,
        Caching = 15,
        Security = 16,
        CombinedResources = 17,
        Bundling = 18,
        FormRuntimeFile = 19,
        LessConversion = 20,
        FileWatcher = 21,
        StyleProfileDesigner = 22,
        LinjaldaVex = 23,
        ControlBP = 24,
        Data = 25,
        // Messages of the custom form controls (the SharePoint hyperlink's rejected addresses).
        CustomLoggingCategory = 26,
        // Categories the forms site writes to (its file access and watching, and its view loading and execution).
        FileWatcherStrategy = 27,
        Loading = 28,
        Execution = 29,
        Forms = 30,
        // Categories the forms site's bundling, caching, runtime, mail and web server pages write to.
        Cache = 31,
        CacheUpdate = 32,
        Configuration = 33,
        Endpoint = 34,
        ExceptionOccurred = 35,
        Form = 36,
        Info_Exclude_Roll = 37,
        Less = 38,
        Main = 39,
        PageView = 40,
        Platform = 41,
        Processing = 42,
        Runtime = 43,
        RuntimeActionEmail = 44,
        RuntimeDefinition = 45,
        RuntimeMessages = 46,
        SharePoint = 47,
        Web = 48,
        WebServerCommon = 49,
        WebServerDebug = 50,
        WebServerSite = 51,
        Web_Form_Render = 52,
        // Categories the forms site's application class, exception handler, runtime and designers write to.
        App = 53,
        AppFx = 54,
        Connections = 55,
        Exceptions = 56,
        LastCall = 57,
        LinkManagement = 58,
        Schema = 59,
        SmartObjectActions = 60,
        Startup = 61,
        View = 62,
        Wizard = 63,
        // Messages of the form controls about what they show (the hyperlink's rejected addresses).
        UserInterface = 64
    }
}
