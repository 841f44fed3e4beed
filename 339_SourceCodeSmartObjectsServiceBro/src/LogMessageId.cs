namespace SourceCode.SmartObjects.ServiceBroker
{
    /// <summary>Log message ID for the Service Broker assembly.</summary>
    public enum LogMessageId
    {
        /// <summary>Info log message number for the Service Broker assembly.</summary>
        Info = 10700,

        /// <summary>Debug log message number for the Service Broker assembly.</summary>
        Debug = 10701,

        /// <summary>Error log message number for the Service Broker assembly.</summary>
        Error = 10702
    }
}
