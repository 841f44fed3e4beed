// Stand-in: a type of the report server's management service client.
namespace SourceCode.Install.SSRS.ReportServer
{
    using System.Xml.Serialization;

    [XmlType(Namespace = ReportingService2010.Namespace)]
    public class Warning
    {
        public string Code { get; set; }
        public string Severity { get; set; }
        public string ObjectName { get; set; }
        public string ObjectType { get; set; }
        public string Message { get; set; }
    }
}
