// Stand-in: a field value sent to or read from SharePoint's copy web service.
namespace SourceCode.SharePoint.Client.CopyService
{
    using System.Xml.Serialization;

    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public class FieldInformation
    {
        [XmlAttribute]
        public FieldType Type { get; set; }

        [XmlAttribute]
        public string DisplayName { get; set; }

        [XmlAttribute]
        public string InternalName { get; set; }

        [XmlAttribute]
        public string Value { get; set; }
    }
}
