// Stand-in: a type of the report execution service client.
namespace Microsoft.SqlServer.ReportingServices2005.Execution
{
    using System.Xml.Serialization;

    [XmlType(Namespace = ReportExecutionService.Namespace)]
    public class ParameterValue
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Label { get; set; }
    }
}
