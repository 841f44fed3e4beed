// Stand-in: a type of the report server's management service client.
namespace SourceCode.Install.SSRS.ReportServer
{
    using System.Xml.Serialization;

    /// <summary>
    /// A named data source: its own definition, or a reference to a shared one.
    /// </summary>
    [XmlType(Namespace = ReportingService2010.Namespace)]
    public class DataSource
    {
        public string Name { get; set; }

        [XmlElement("DataSourceDefinition", typeof(DataSourceDefinition))]
        [XmlElement("DataSourceReference", typeof(DataSourceReference))]
        public DataSourceDefinitionOrReference Item { get; set; }
    }
}
