using System;
using System.Xml.Serialization;

namespace SourceCode.WorkSpace.Web.rptService
{
    /// <summary>
    /// An item (folder, report, data source...) of the report server's catalog.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = ReportingService2005.Namespace)]
    public class CatalogItem
    {
        public string ID { get; set; }

        public string Name { get; set; }

        public string Path { get; set; }

        public ItemTypeEnum Type { get; set; }
    }
}
