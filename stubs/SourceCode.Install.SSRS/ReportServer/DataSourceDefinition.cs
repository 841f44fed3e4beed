// Stand-in: a type of the report server's management service client.
namespace SourceCode.Install.SSRS.ReportServer
{
    using System.Xml.Serialization;

    /// <summary>
    /// How the server connects: the data extension, its connection string and which credentials it uses.
    /// </summary>
    [XmlType(Namespace = ReportingService2010.Namespace)]
    public class DataSourceDefinition : DataSourceDefinitionOrReference
    {
        public string Extension { get; set; }
        public string ConnectString { get; set; }
        public CredentialRetrievalEnum CredentialRetrieval { get; set; }
        public bool WindowsCredentials { get; set; }
        public bool ImpersonateUser { get; set; }
        [XmlIgnore]
        public bool ImpersonateUserSpecified { get; set; }
        public string Prompt { get; set; }
    }
}
