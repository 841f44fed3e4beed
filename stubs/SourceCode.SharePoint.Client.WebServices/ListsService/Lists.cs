// Stand-in: SOAP client of SharePoint's lists web service (_vti_bin/lists.asmx), the two calls
// the SharePoint client makes.
namespace SourceCode.SharePoint.Client.ListsService
{
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml;

    [WebServiceBinding(Name = "ListsSoap", Namespace = Lists.SoapNamespace)]
    public class Lists : SoapHttpClientProtocol
    {
        internal const string SoapNamespace = "http://schemas.microsoft.com/sharepoint/soap/";

        [SoapDocumentMethod(SoapNamespace + "AddAttachment", RequestNamespace = SoapNamespace, ResponseNamespace = SoapNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string AddAttachment(string listName, string listItemID, string fileName, [System.Xml.Serialization.XmlElement(DataType = "base64Binary")] byte[] attachment)
        {
            return (string)this.Invoke("AddAttachment", new object[] { listName, listItemID, fileName, attachment })[0];
        }

        [SoapDocumentMethod(SoapNamespace + "UpdateListItems", RequestNamespace = SoapNamespace, ResponseNamespace = SoapNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode UpdateListItems(string listName, XmlNode updates)
        {
            return (XmlNode)this.Invoke("UpdateListItems", new object[] { listName, updates })[0];
        }
    }
}
