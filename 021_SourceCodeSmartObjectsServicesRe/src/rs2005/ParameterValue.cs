namespace SourceCode.SmartObjects.Services.ReportingService.rs2005
{
    using System.Xml.Serialization;

    /// <summary>
    /// A value given for a report parameter.
    /// </summary>
    [XmlType(Namespace = ReportingService2005.Namespace)]
    public class ParameterValue
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Label { get; set; }
    }
}
