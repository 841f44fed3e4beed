// Stand-in: SOAP client of the SharePoint-side web service _vti_bin/K2SPDocumentLibraries.asmx, only the calls made.
namespace SourceCode.SharePoint.WebServices
{
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;

    [WebServiceBinding(Name = "K2SPDocumentLibrariesSoap", Namespace = K2SPUsersGroups.SoapNamespace)]
    public class K2SPDocumentLibraries : SoapHttpClientProtocol
    {
        private const string Ns = K2SPUsersGroups.SoapNamespace;

        [SoapDocumentMethod(Ns + "AddFormTemplateToFormLibrary", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void AddFormTemplateToFormLibrary(string formLibraryTitle, string contentTypeName, string formTemplateFileUrl, bool openInWeb, bool setAsDefault)
        {
            this.Invoke("AddFormTemplateToFormLibrary", new object[] { formLibraryTitle, contentTypeName, formTemplateFileUrl, openInWeb, setAsDefault });
        }

        [SoapDocumentMethod(Ns + "AddIPFormTemplatesLibrary", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string AddIPFormTemplatesLibrary(string title, string description)
        {
            return (string)this.Invoke("AddIPFormTemplatesLibrary", new object[] { title, description })[0];
        }

        [SoapDocumentMethod(Ns + "GetFormLibraryTemplateFileUrl2", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetFormLibraryTemplateFileUrl2(string formLibraryTitle, string contentTypeName, string contentTypeId)
        {
            return (string)this.Invoke("GetFormLibraryTemplateFileUrl2", new object[] { formLibraryTitle, contentTypeName, contentTypeId })[0];
        }

        [SoapDocumentMethod(Ns + "GetFormLibraryUrl", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetFormLibraryUrl(string formLibraryTitle)
        {
            return (string)this.Invoke("GetFormLibraryUrl", new object[] { formLibraryTitle })[0];
        }

        [SoapDocumentMethod(Ns + "GetDocumentLibraries", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPDocumentLibrary[] GetDocumentLibraries(bool includeHidden, bool includeObjects, bool includeCollections, K2SPListTemplateType[] templates)
        {
            return (K2SPDocumentLibrary[])this.Invoke("GetDocumentLibraries", new object[] { includeHidden, includeObjects, includeCollections, templates })[0];
        }

        [SoapDocumentMethod(Ns + "GetDocTemplates", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPDocTemplate[] GetDocTemplates(bool includeHidden)
        {
            return (K2SPDocTemplate[])this.Invoke("GetDocTemplates", new object[] { includeHidden })[0];
        }
    }
}
