/*
 * Carries one catalog entry returned by ListChildren; XmlSerializer maps each property to the
 * element of the same name in the service namespace.
 */
namespace SourceCode.SmartObjects.Services.ReportingService.rs2005
{
    using System.Xml.Serialization;

    /// <summary>
    /// An item of the report server's catalog.
    /// </summary>
    [XmlType(Namespace = ReportingService2005.Namespace)]
    public class CatalogItem
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public ItemTypeEnum Type { get; set; }
        public string Description { get; set; }
        public bool Hidden { get; set; }
    }
}
