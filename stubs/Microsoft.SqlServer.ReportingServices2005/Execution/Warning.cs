// Stand-in: a type of the report execution service client.
namespace Microsoft.SqlServer.ReportingServices2005.Execution
{
    using System.Xml.Serialization;

    [XmlType(Namespace = ReportExecutionService.Namespace)]
    public class Warning
    {
        public string Code { get; set; }
        public string Severity { get; set; }
        public string ObjectName { get; set; }
        public string ObjectType { get; set; }
        public string Message { get; set; }
    }
}
