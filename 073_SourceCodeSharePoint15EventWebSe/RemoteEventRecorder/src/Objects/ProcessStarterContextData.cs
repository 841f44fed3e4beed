using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SourceCode.SharePoint15.EventBus.RemoteEventRecorder.Objects
{
    /// <summary>
    /// One workflow start for a SharePoint event: the workflow server, the workflow, its folio and
    /// user, and its own copy of the event's SharePoint context. The copy's fields are handed to the
    /// process in the processData element's fieldsXml.
    /// </summary>
    public class ProcessStarterContextData
    {
        public ProcessStarterContextData(string hostName, string workflowServerConnectionString, string workflowName, SharePointContextData sharePointContextData)
        {
            HostName = hostName;
            WorkflowServerConnectionString = workflowServerConnectionString;
            WorkflowName = workflowName;
            ProcessStarterSharePointContextData = SharePointContextData.LoadFromXmlString(sharePointContextData.ToString());
        }

        public string HostName { get; }

        public string WorkflowServerConnectionString { get; }

        public string WorkflowName { get; }

        public string Folio { get; set; }

        public string ImpersonateUser { get; set; }

        public SharePointContextData ProcessStarterSharePointContextData { get; }

        public List<ProcessField> Fields => ProcessStarterSharePointContextData.Fields;

        /// <summary>
        /// The started process reads list details from "internal" fields, data fields from "data"
        /// fields and XML fields (the item references) from "xml" fields. Fields without a value are
        /// left out.
        /// </summary>
        public string GetFieldsXml()
        {
            return new XElement("fields", Fields.Where(f => !string.IsNullOrEmpty(f.Value)).Select(f =>
                new XElement("field", new XAttribute("type", GetFieldsXmlType(f.Type)), new XAttribute("name", f.Name ?? string.Empty), f.Value))).ToString(SaveOptions.DisableFormatting);
        }

        private static string GetFieldsXmlType(ProcessFieldType type)
        {
            switch (type)
            {
                case ProcessFieldType.DATA:
                    return "data";
                case ProcessFieldType.Hidden:
                    return "xml";
                default:
                    return "internal";
            }
        }

        public override string ToString()
        {
            return new XElement("ProcessStarterContextData",
                new XElement("HostName", HostName ?? string.Empty),
                new XElement("WorkflowServerConnectionString", WorkflowServerConnectionString ?? string.Empty),
                new XElement("WorkflowName", WorkflowName ?? string.Empty),
                new XElement("Folio", Folio ?? string.Empty),
                new XElement("ImpersonateUser", ImpersonateUser ?? string.Empty),
                new XElement("processData", new XAttribute("fieldsXml", GetFieldsXml())),
                ProcessStarterSharePointContextData.ToXElement()).ToString(SaveOptions.DisableFormatting);
        }
    }
}
