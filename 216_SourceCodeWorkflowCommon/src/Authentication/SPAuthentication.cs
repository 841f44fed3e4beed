/*
 * A SOAP client with a single call, Mode, which asks the site's authentication service which
 * authentication mode it uses.
 */
using System.Web.Services;
using System.Web.Services.Protocols;

namespace SourceCode.Workflow.Common.Authentication
{
    /// <summary>
    /// Client of a SharePoint site's authentication web service (_vti_bin/Authentication.asmx);
    /// the caller sets Url.
    /// </summary>
    [WebServiceBinding(Name = "AuthenticationSoap", Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public class SPAuthentication : SoapHttpClientProtocol
    {
        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/Mode", RequestNamespace = "http://schemas.microsoft.com/sharepoint/soap/", ResponseNamespace = "http://schemas.microsoft.com/sharepoint/soap/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public AuthenticationMode Mode()
        {
            // Invoke sends a wrapped, literal request with no parameters. The single return value
            // is unboxed as AuthenticationMode, so a reply of any other type throws
            // InvalidCastException.
            object[] results = this.Invoke("Mode", new object[0]);
            return (AuthenticationMode)results[0];
        }
    }
}
