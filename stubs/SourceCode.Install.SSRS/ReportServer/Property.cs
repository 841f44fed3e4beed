// Stand-in: a type of the report server's management service client.
namespace SourceCode.Install.SSRS.ReportServer
{
    using System.Xml.Serialization;

    [XmlType(Namespace = ReportingService2010.Namespace)]
    public class Property
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
