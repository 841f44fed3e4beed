// Stand-in: SOAP client of the SharePoint-side web service _vti_bin/K2SPWebs.asmx, only the calls made.
namespace SourceCode.SharePoint.WebServices
{
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;

    [WebServiceBinding(Name = "K2SPWebsSoap", Namespace = K2SPUsersGroups.SoapNamespace)]
    public class K2SPWebs : SoapHttpClientProtocol
    {
        private const string Ns = K2SPUsersGroups.SoapNamespace;

        [SoapDocumentMethod(Ns + "GetWeb", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPWeb GetWeb()
        {
            return (K2SPWeb)this.Invoke("GetWeb", new object[0])[0];
        }

        [SoapDocumentMethod(Ns + "Exists", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool Exists()
        {
            return (bool)this.Invoke("Exists", new object[0])[0];
        }

        [SoapDocumentMethod(Ns + "GetSubWebs", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPWeb[] GetSubWebs(bool includeObjects, bool includeCollections)
        {
            return (K2SPWeb[])this.Invoke("GetSubWebs", new object[] { includeObjects, includeCollections })[0];
        }

        [SoapDocumentMethod(Ns + "GetWebTemplates", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPWebTemplate[] GetWebTemplates()
        {
            return (K2SPWebTemplate[])this.Invoke("GetWebTemplates", new object[0])[0];
        }

        [SoapDocumentMethod(Ns + "GetWebPartCatalog", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPListItem[] GetWebPartCatalog()
        {
            return (K2SPListItem[])this.Invoke("GetWebPartCatalog", new object[0])[0];
        }
    }
}
