namespace SourceCode.SmartObjects.Services.ReportingService.rs2005
{
    using System.Xml.Serialization;

    /// <summary>
    /// The credentials of a report's data source.
    /// </summary>
    [XmlType(Namespace = ReportingService2005.Namespace)]
    public class DataSourceCredentials
    {
        public string DataSourceName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
