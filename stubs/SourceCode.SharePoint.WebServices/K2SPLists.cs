// Stand-in: SOAP client of the SharePoint-side web service _vti_bin/K2SPLists.asmx, only the calls made.
namespace SourceCode.SharePoint.WebServices
{
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;

    [WebServiceBinding(Name = "K2SPListsSoap", Namespace = K2SPUsersGroups.SoapNamespace)]
    public class K2SPLists : SoapHttpClientProtocol
    {
        private const string Ns = K2SPUsersGroups.SoapNamespace;

        [SoapDocumentMethod(Ns + "GetListFields", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPField[] GetListFields(string listName, bool includeHidden)
        {
            return (K2SPField[])this.Invoke("GetListFields", new object[] { listName, includeHidden })[0];
        }

        [SoapDocumentMethod(Ns + "GetLists", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPList[] GetLists(bool includeHidden, bool includeObjects, bool includeCollections, K2SPBaseType[] baseTypes)
        {
            return (K2SPList[])this.Invoke("GetLists", new object[] { includeHidden, includeObjects, includeCollections, baseTypes })[0];
        }
    }
}
