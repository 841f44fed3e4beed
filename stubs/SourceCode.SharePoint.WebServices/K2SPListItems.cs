// Stand-in: SOAP client of the SharePoint-side list items web service
// (_vti_bin/K2SPListItems.asmx), the one call the SharePoint functions broker makes.
namespace SourceCode.SharePoint.WebServices
{
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;

    [WebServiceBinding(Name = "K2SPListItemsSoap", Namespace = K2SPUsersGroups.SoapNamespace)]
    public class K2SPListItems : SoapHttpClientProtocol
    {
        private const string Ns = K2SPUsersGroups.SoapNamespace;

        [SoapDocumentMethod(Ns + "GetListItemDetailsFromListNameItemId", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPField[] GetListItemDetailsFromListNameItemId(string listName, int itemId, bool includeHidden)
        {
            return (K2SPField[])this.Invoke("GetListItemDetailsFromListNameItemId", new object[] { listName, itemId, includeHidden })[0];
        }
    }
}
