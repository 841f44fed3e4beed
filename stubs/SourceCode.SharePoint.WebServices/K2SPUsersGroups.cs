// Stand-in: SOAP client of the SharePoint-side users and groups web service
// (_vti_bin/K2SPUsersGroups.asmx), the calls the SharePoint functions broker and the SharePoint browser make.
namespace SourceCode.SharePoint.WebServices
{
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;

    [WebServiceBinding(Name = "K2SPUsersGroupsSoap", Namespace = K2SPUsersGroups.SoapNamespace)]
    public class K2SPUsersGroups : SoapHttpClientProtocol
    {
        internal const string SoapNamespace = "http://SourceCode.SharePoint.WebServices/";

        [SoapDocumentMethod(SoapNamespace + "GetUsersInGroup", RequestNamespace = SoapNamespace, ResponseNamespace = SoapNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPUser[] GetUsersInGroup(string groupName, bool includeObjects, bool includeCollections)
        {
            return (K2SPUser[])this.Invoke("GetUsersInGroup", new object[] { groupName, includeObjects, includeCollections })[0];
        }

        [SoapDocumentMethod(SoapNamespace + "GetPrincipals", RequestNamespace = SoapNamespace, ResponseNamespace = SoapNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPPrincipal[] GetPrincipals(K2SPPrincipalType filter, bool includeObjects, bool includeCollections)
        {
            return (K2SPPrincipal[])this.Invoke("GetPrincipals", new object[] { filter, includeObjects, includeCollections })[0];
        }

        [SoapDocumentMethod(SoapNamespace + "GetPrincipalsForWeb", RequestNamespace = SoapNamespace, ResponseNamespace = SoapNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPPrincipal[] GetPrincipalsForWeb(K2SPPrincipalType filter, bool includeObjects, bool includeCollections)
        {
            return (K2SPPrincipal[])this.Invoke("GetPrincipalsForWeb", new object[] { filter, includeObjects, includeCollections })[0];
        }

        [SoapDocumentMethod(SoapNamespace + "GetGroups", RequestNamespace = SoapNamespace, ResponseNamespace = SoapNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPPrincipal[] GetGroups(bool includeObjects, bool includeCollections)
        {
            return (K2SPPrincipal[])this.Invoke("GetGroups", new object[] { includeObjects, includeCollections })[0];
        }

        [SoapDocumentMethod(SoapNamespace + "DeletePrincipal", RequestNamespace = SoapNamespace, ResponseNamespace = SoapNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void DeletePrincipal(string loginName)
        {
            this.Invoke("DeletePrincipal", new object[] { loginName });
        }
    }
}
