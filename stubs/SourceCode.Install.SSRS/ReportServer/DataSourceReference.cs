// Stand-in: a type of the report server's management service client.
namespace SourceCode.Install.SSRS.ReportServer
{
    using System.Xml.Serialization;

    [XmlType(Namespace = ReportingService2010.Namespace)]
    public class DataSourceReference : DataSourceDefinitionOrReference
    {
        public string Reference { get; set; }
    }
}
