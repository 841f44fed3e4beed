// Stand-in: SOAP client of the SharePoint-side web service _vti_bin/K2SPSites.asmx, only the calls made.
namespace SourceCode.SharePoint.WebServices
{
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;

    [WebServiceBinding(Name = "K2SPSitesSoap", Namespace = K2SPUsersGroups.SoapNamespace)]
    public class K2SPSites : SoapHttpClientProtocol
    {
        private const string Ns = K2SPUsersGroups.SoapNamespace;

        [SoapDocumentMethod(Ns + "GetSiteContext", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPSite GetSiteContext()
        {
            return (K2SPSite)this.Invoke("GetSiteContext", new object[0])[0];
        }

        [SoapDocumentMethod(Ns + "GetSharePointVersion", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetSharePointVersion()
        {
            return (string)this.Invoke("GetSharePointVersion", new object[0])[0];
        }

        [SoapDocumentMethod(Ns + "IsClaimsSite", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool IsClaimsSite()
        {
            return (bool)this.Invoke("IsClaimsSite", new object[0])[0];
        }

        [SoapDocumentMethod(Ns + "GetSPVersion", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetSPVersion()
        {
            return (string)this.Invoke("GetSPVersion", new object[0])[0];
        }
    }
}
