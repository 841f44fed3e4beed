// Stand-in: SOAP client of the SharePoint-side web service _vti_bin/K2SPPublishingService.asmx, only the calls made.
namespace SourceCode.SharePoint.WebServices
{
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;

    [WebServiceBinding(Name = "K2SPPublishingServiceSoap", Namespace = K2SPUsersGroups.SoapNamespace)]
    public class K2SPPublishingService : SoapHttpClientProtocol
    {
        private const string Ns = K2SPUsersGroups.SoapNamespace;

        [SoapDocumentMethod(Ns + "GetPageLayouts", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPPageLayout[] GetPageLayouts()
        {
            return (K2SPPageLayout[])this.Invoke("GetPageLayouts", new object[0])[0];
        }

        [SoapDocumentMethod(Ns + "GetDocumentConverters", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPDocumentConverter[] GetDocumentConverters()
        {
            return (K2SPDocumentConverter[])this.Invoke("GetDocumentConverters", new object[0])[0];
        }
    }
}
