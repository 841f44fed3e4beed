// Stand-in: SOAP client of the SharePoint-side web service _vti_bin/K2SPContentTypes.asmx, only the calls made.
namespace SourceCode.SharePoint.WebServices
{
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;

    [WebServiceBinding(Name = "K2SPContentTypesSoap", Namespace = K2SPUsersGroups.SoapNamespace)]
    public class K2SPContentTypes : SoapHttpClientProtocol
    {
        private const string Ns = K2SPUsersGroups.SoapNamespace;

        [SoapDocumentMethod(Ns + "GetContentType", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public ContentType GetContentType(string contentTypeName, bool includeHidden, bool includeReadOnly)
        {
            return (ContentType)this.Invoke("GetContentType", new object[] { contentTypeName, includeHidden, includeReadOnly })[0];
        }

        [SoapDocumentMethod(Ns + "GetContentTypeFields", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPField[] GetContentTypeFields(string contentTypeName, bool includeHidden, bool includeReadOnly)
        {
            return (K2SPField[])this.Invoke("GetContentTypeFields", new object[] { contentTypeName, includeHidden, includeReadOnly })[0];
        }

        [SoapDocumentMethod(Ns + "AddIPContentType", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void AddIPContentType(string formTemplateUrl, string contentTypeName)
        {
            this.Invoke("AddIPContentType", new object[] { formTemplateUrl, contentTypeName });
        }

        [SoapDocumentMethod(Ns + "AddOrUpdateWorkflowTaskContentType", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string AddOrUpdateWorkflowTaskContentType(string workflowFullName, string taskFileName, string assemblyFileName)
        {
            return (string)this.Invoke("AddOrUpdateWorkflowTaskContentType", new object[] { workflowFullName, taskFileName, assemblyFileName })[0];
        }

        [SoapDocumentMethod(Ns + "GetContentTypes", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPContentType[] GetContentTypes(bool includeHidden)
        {
            return (K2SPContentType[])this.Invoke("GetContentTypes", new object[] { includeHidden })[0];
        }

        [SoapDocumentMethod(Ns + "GetAllContentTypesForWeb", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPContentType[] GetAllContentTypesForWeb(bool includeRootWebContentTypes, bool includeHidden, bool includeObjects, bool includeCollections)
        {
            return (K2SPContentType[])this.Invoke("GetAllContentTypesForWeb", new object[] { includeRootWebContentTypes, includeHidden, includeObjects, includeCollections })[0];
        }

        [SoapDocumentMethod(Ns + "GetDocumentSetContentTypesForList", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPContentType[] GetDocumentSetContentTypesForList(string listName, bool includeObjects, bool includeCollections)
        {
            return (K2SPContentType[])this.Invoke("GetDocumentSetContentTypesForList", new object[] { listName, includeObjects, includeCollections })[0];
        }

        [SoapDocumentMethod(Ns + "ContentTypeExist", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool ContentTypeExist(string contentTypeName)
        {
            return (bool)this.Invoke("ContentTypeExist", new object[] { contentTypeName })[0];
        }

        [SoapDocumentMethod(Ns + "DeleteContentType", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void DeleteContentType(string contentTypeName)
        {
            this.Invoke("DeleteContentType", new object[] { contentTypeName });
        }
    }
}
