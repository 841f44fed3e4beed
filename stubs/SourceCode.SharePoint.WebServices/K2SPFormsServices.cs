// Stand-in: SOAP client of the SharePoint-side web service _vti_bin/K2SPFormsServices.asmx, only the calls made.
namespace SourceCode.SharePoint.WebServices
{
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;

    [WebServiceBinding(Name = "K2SPFormsServicesSoap", Namespace = K2SPUsersGroups.SoapNamespace)]
    public class K2SPFormsServices : SoapHttpClientProtocol
    {
        private const string Ns = K2SPUsersGroups.SoapNamespace;

        [SoapDocumentMethod(Ns + "AddInfoPathWsDataConnectionFiles", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string AddInfoPathWsDataConnectionFiles(string serviceUrl)
        {
            return (string)this.Invoke("AddInfoPathWsDataConnectionFiles", new object[] { serviceUrl })[0];
        }

        [SoapDocumentMethod(Ns + "BrowserEnableInfoPathFormTemplate", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void BrowserEnableInfoPathFormTemplate(string formTemplateUrl)
        {
            this.Invoke("BrowserEnableInfoPathFormTemplate", new object[] { formTemplateUrl });
        }

        [SoapDocumentMethod(Ns + "GetRootWebUrl", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetRootWebUrl()
        {
            return (string)this.Invoke("GetRootWebUrl", new object[0])[0];
        }

        [SoapDocumentMethod(Ns + "HasFormsServices", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool HasFormsServices()
        {
            return (bool)this.Invoke("HasFormsServices", new object[0])[0];
        }

        [SoapDocumentMethod(Ns + "RegisterFormTemplate", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void RegisterFormTemplate(string fileName, [System.Xml.Serialization.XmlElement(DataType = "base64Binary")] byte[] formTemplate, string formUrn, System.Guid featureId)
        {
            this.Invoke("RegisterFormTemplate", new object[] { fileName, formTemplate, formUrn, featureId });
        }

        [SoapDocumentMethod(Ns + "GetFormTemplates", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPFormTemplate[] GetFormTemplates()
        {
            return (K2SPFormTemplate[])this.Invoke("GetFormTemplates", new object[0])[0];
        }

        [SoapDocumentMethod(Ns + "DeleteFormTemplate", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void DeleteFormTemplate(string formTemplateName)
        {
            this.Invoke("DeleteFormTemplate", new object[] { formTemplateName });
        }
    }
}
