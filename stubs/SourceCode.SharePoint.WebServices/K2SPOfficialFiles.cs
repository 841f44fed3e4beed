// Stand-in: SOAP client of the SharePoint-side web service _vti_bin/K2SPOfficialFiles.asmx, only the calls made.
namespace SourceCode.SharePoint.WebServices
{
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;

    [WebServiceBinding(Name = "K2SPOfficialFilesSoap", Namespace = K2SPUsersGroups.SoapNamespace)]
    public class K2SPOfficialFiles : SoapHttpClientProtocol
    {
        private const string Ns = K2SPUsersGroups.SoapNamespace;

        [SoapDocumentMethod(Ns + "GetRecordHolds", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPListItem[] GetRecordHolds(bool includePendingReleaseHolds)
        {
            return (K2SPListItem[])this.Invoke("GetRecordHolds", new object[] { includePendingReleaseHolds })[0];
        }

        [SoapDocumentMethod(Ns + "GetHoldsList", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPList GetHoldsList()
        {
            return (K2SPList)this.Invoke("GetHoldsList", new object[0])[0];
        }
    }
}
