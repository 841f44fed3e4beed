// Stand-in: a type of the report execution service client.
namespace Microsoft.SqlServer.ReportingServices2005.Execution
{
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    /// <summary>
    /// The SOAP header that carries the execution the server keeps between calls.
    /// </summary>
    [XmlType(Namespace = ReportExecutionService.Namespace)]
    [XmlRoot(Namespace = ReportExecutionService.Namespace, IsNullable = false)]
    public class ExecutionHeader : SoapHeader
    {
        public string ExecutionID { get; set; }
    }
}
