/*
 * Wraps two SOAP operations as synchronous calls. Each method passes its arguments, in parameter
 * order, to Invoke, which sends them as a wrapped literal document request in one shared
 * namespace.
 */
namespace SourceCode.SharePoint15.Client.AdminService
{
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;

    /// <summary>
    /// Client of the SharePoint administration web service (_vti_adm/admin.asmx): creates and
    /// deletes site collections with SOAP requests.
    /// </summary>
    [WebServiceBinding(Name = "AdminSoap", Namespace = Admin.SoapNamespace)]
    public class Admin : SoapHttpClientProtocol
    {
        /// <summary>
        /// This namespace is used by the binding and by every request and response, so it is
        /// changed in one place.
        /// </summary>
        internal const string SoapNamespace = "http://schemas.microsoft.com/sharepoint/soap/";

        [SoapDocumentMethod(SoapNamespace + "CreateSite", RequestNamespace = SoapNamespace, ResponseNamespace = SoapNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string CreateSite(string Url, string Title, string Description, int Lcid, string WebTemplate, string OwnerLogin, string OwnerName, string OwnerEmail, string PortalUrl, string PortalName)
        {
            // Invoke finds this method's attribute by the name given, so the string must match the
            // method name. Element 0 of the results holds the returned string.
            object[] results = this.Invoke("CreateSite", new object[] { Url, Title, Description, Lcid, WebTemplate, OwnerLogin, OwnerName, OwnerEmail, PortalUrl, PortalName });
            return (string)results[0];
        }

        [SoapDocumentMethod(SoapNamespace + "DeleteSite", RequestNamespace = SoapNamespace, ResponseNamespace = SoapNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void DeleteSite(string Url)
        {
            // The operation returns nothing, so Invoke's results are dropped.
            this.Invoke("DeleteSite", new object[] { Url });
        }
    }
}
