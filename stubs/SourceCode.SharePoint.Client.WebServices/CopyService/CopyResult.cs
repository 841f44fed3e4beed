// Stand-in: the outcome of one copy target of SharePoint's copy web service.
namespace SourceCode.SharePoint.Client.CopyService
{
    using System.Xml.Serialization;

    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public class CopyResult
    {
        [XmlAttribute]
        public string ErrorMessage { get; set; }

        [XmlAttribute]
        public string DestinationUrl { get; set; }
    }
}
