/*
 * XmlSerializer reads and writes these by member name, so each name must match the service's value
 * exactly.
 */
namespace SourceCode.SmartObjects.Services.ReportingService.rs2005
{
    using System.Xml.Serialization;

    /// <summary>
    /// The kinds of catalog items.
    /// </summary>
    [XmlType(Namespace = ReportingService2005.Namespace)]
    public enum ItemTypeEnum
    {
        Unknown,
        Folder,
        Report,
        Resource,
        LinkedReport,
        DataSource,
        Model,
    }
}
