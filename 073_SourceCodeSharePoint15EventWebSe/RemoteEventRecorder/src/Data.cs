/*
 * Builds the XML text of an event hub message: a Data element holding one ProcessData element with
 * the four connection and context values as child elements.
 */
using System.Xml.Linq;

namespace SourceCode.SharePoint15.EventBus.RemoteEventRecorder
{
    /// <summary>
    /// The data of an event hub message: the process data that the process starter reads.
    /// </summary>
    public class Data
    {
        public ProcessData ProcessData { get; set; }

        public string ToXML()
        {
            // A null ProcessData still gives all four child elements, each empty.
            ProcessData pd = ProcessData ?? new ProcessData();
            // Null strings become empty elements, and DisableFormatting keeps the XML on one line.
            return new XElement("Data",
                new XElement("ProcessData",
                    new XElement("HostName", pd.HostName ?? string.Empty),
                    new XElement("HostServerConnectionString", pd.HostServerConnectionString ?? string.Empty),
                    new XElement("WorkflowServerConnectionString", pd.WorkflowServerConnectionString ?? string.Empty),
                    new XElement("SharePointContextDataString", pd.SharePointContextDataString ?? string.Empty))).ToString(SaveOptions.DisableFormatting);
        }
    }
}
