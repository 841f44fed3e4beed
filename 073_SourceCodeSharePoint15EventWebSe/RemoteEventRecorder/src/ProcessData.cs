namespace SourceCode.SharePoint15.EventBus.RemoteEventRecorder
{
    /// <summary>
    /// Where the process starter finds the servers, and the SharePoint context of the event.
    /// </summary>
    public class ProcessData
    {
        public string HostName { get; set; }

        public string HostServerConnectionString { get; set; }

        public string WorkflowServerConnectionString { get; set; }

        public string SharePointContextDataString { get; set; }
    }
}
