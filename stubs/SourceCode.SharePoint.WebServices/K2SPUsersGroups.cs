// Stand-in: SOAP client of the SharePoint-side users and groups web service
// (_vti_bin/K2SPUsersGroups.asmx), the one call the SharePoint functions broker makes.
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
    }
}
