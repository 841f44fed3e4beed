// Stand-in: SOAP client of the SharePoint-side files web service (_vti_bin/K2SPFiles.asmx), the
// calls the SharePoint functions broker and the InfoPath form template locations make.
namespace SourceCode.SharePoint.WebServices
{
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;

    [WebServiceBinding(Name = "K2SPFilesSoap", Namespace = K2SPUsersGroups.SoapNamespace)]
    public class K2SPFiles : SoapHttpClientProtocol
    {
        private const string Ns = K2SPUsersGroups.SoapNamespace;

        [SoapDocumentMethod(Ns + "GetDocumentMetaData", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPField[] GetDocumentMetaData(string libraryName, string folder, string fileName, bool includeHidden)
        {
            return (K2SPField[])this.Invoke("GetDocumentMetaData", new object[] { libraryName, folder, fileName, includeHidden })[0];
        }

        [SoapDocumentMethod(Ns + "GetDocument", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElement(DataType = "base64Binary")]
        public byte[] GetDocument(string libraryName, string folder, string fileName)
        {
            return (byte[])this.Invoke("GetDocument", new object[] { libraryName, folder, fileName })[0];
        }

        [SoapDocumentMethod(Ns + "GetInfoPathFormTemplate", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElement(DataType = "base64Binary")]
        public byte[] GetInfoPathFormTemplate(string fileUrl)
        {
            return (byte[])this.Invoke("GetInfoPathFormTemplate", new object[] { fileUrl })[0];
        }

        [SoapDocumentMethod(Ns + "UploadInfoPathFormTemplate", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void UploadInfoPathFormTemplate(string fileUrl, byte[] fileContent, bool browserEnable)
        {
            this.Invoke("UploadInfoPathFormTemplate", new object[] { fileUrl, fileContent, browserEnable });
        }
    }
}
