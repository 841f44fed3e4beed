using System.Web.Services;
using System.Web.Services.Protocols;

namespace SourceCode.SharePoint.Proxies
{
    /// <summary>
    /// Client of a SharePoint site's webs web service (_vti_bin/webs.asmx).
    /// </summary>
    [WebServiceBinding(Name = "WebsSoap", Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public class Webs : SoapHttpClientProtocol
    {
        /// <summary>
        /// The URL of the web that holds the page.
        /// </summary>
        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/WebUrlFromPageUrl", RequestNamespace = "http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace = "http://schemas.microsoft.com/sharepoint/soap/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string WebUrlFromPageUrl(string pageUrl)
        {
            object[] results = Invoke("WebUrlFromPageUrl", new object[] { pageUrl });
            return (string)results[0];
        }
    }
}
