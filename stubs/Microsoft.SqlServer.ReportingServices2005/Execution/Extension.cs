// Stand-in: a type of the report execution service client.
namespace Microsoft.SqlServer.ReportingServices2005.Execution
{
    using System.Xml.Serialization;

    [XmlType(Namespace = ReportExecutionService.Namespace)]
    public class Extension
    {
        public string Name { get; set; }
        public string LocalizedName { get; set; }
        public bool Visible { get; set; }
    }
}
