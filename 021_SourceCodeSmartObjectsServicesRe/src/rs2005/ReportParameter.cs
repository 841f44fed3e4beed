/*
 * One report parameter as GetReportParameters returns it; response elements without a matching
 * property here are not kept.
 */
namespace SourceCode.SmartObjects.Services.ReportingService.rs2005
{
    using System.Xml.Serialization;

    /// <summary>
    /// A parameter of a report.
    /// </summary>
    [XmlType(Namespace = ReportingService2005.Namespace)]
    public class ReportParameter
    {
        public string Name { get; set; }
        public string Prompt { get; set; }
        public bool PromptUser { get; set; }
    }
}
