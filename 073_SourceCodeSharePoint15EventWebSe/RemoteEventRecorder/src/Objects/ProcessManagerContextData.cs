using System.Xml.Linq;

namespace SourceCode.SharePoint15.EventBus.RemoteEventRecorder.Objects
{
    /// <summary>
    /// The message queued on the event bus for a SharePoint event: where the process manager finds
    /// the host and workflow servers, and the event's SharePoint context.
    /// </summary>
    public class ProcessManagerContextData
    {
        public ProcessManagerContextData(string hostName, string hostServerConnectionString, string workflowServerConnectionString, SharePointContextData sharePointContextData)
        {
            HostName = hostName;
            HostServerConnectionString = hostServerConnectionString;
            WorkflowServerConnectionString = workflowServerConnectionString;
            SharePointContextData = sharePointContextData;
        }

        public string HostName { get; }

        public string HostServerConnectionString { get; }

        public string WorkflowServerConnectionString { get; }

        public SharePointContextData SharePointContextData { get; }

        public override string ToString()
        {
            return new XElement("ProcessManagerContextData",
                new XElement("HostName", HostName ?? string.Empty),
                new XElement("HostServerConnectionString", HostServerConnectionString ?? string.Empty),
                new XElement("WorkflowServerConnectionString", WorkflowServerConnectionString ?? string.Empty),
                SharePointContextData.ToXElement()).ToString(SaveOptions.DisableFormatting);
        }
    }
}
