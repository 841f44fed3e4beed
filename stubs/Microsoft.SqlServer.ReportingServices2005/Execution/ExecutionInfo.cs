// Stand-in: a type of the report execution service client.
namespace Microsoft.SqlServer.ReportingServices2005.Execution
{
    using System.Xml.Serialization;

    [XmlType(Namespace = ReportExecutionService.Namespace)]
    public class ExecutionInfo
    {
        public string ExecutionID { get; set; }
        public string ReportPath { get; set; }
    }
}
