// Stand-in: SOAP client of the SharePoint-side web service _vti_bin/K2SPLists.asmx, only the calls made.
namespace SourceCode.SharePoint.WebServices
{
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;

    [WebServiceBinding(Name = "K2SPListsSoap", Namespace = K2SPUsersGroups.SoapNamespace)]
    public class K2SPLists : SoapHttpClientProtocol
    {
        private const string Ns = K2SPUsersGroups.SoapNamespace;

        [SoapDocumentMethod(Ns + "GetListFields", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPField[] GetListFields(string listName, bool includeHidden)
        {
            return (K2SPField[])this.Invoke("GetListFields", new object[] { listName, includeHidden })[0];
        }

        [SoapDocumentMethod(Ns + "GetLists", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPList[] GetLists(bool includeHidden, bool includeObjects, bool includeCollections, K2SPBaseType[] baseTypes)
        {
            return (K2SPList[])this.Invoke("GetLists", new object[] { includeHidden, includeObjects, includeCollections, baseTypes })[0];
        }

        [SoapDocumentMethod(Ns + "GetList", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPList GetList(string listNameOrTitle, bool includeObjects, bool includeCollections, bool includeLongOperations)
        {
            return (K2SPList)this.Invoke("GetList", new object[] { listNameOrTitle, includeObjects, includeCollections, includeLongOperations })[0];
        }

        [SoapDocumentMethod(Ns + "GetCatalog", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPList GetCatalog(K2SPListTemplateType catalogType, bool includeObjects, bool includeCollections, bool includeLongOperations)
        {
            return (K2SPList)this.Invoke("GetCatalog", new object[] { catalogType, includeObjects, includeCollections, includeLongOperations })[0];
        }

        [SoapDocumentMethod(Ns + "GetListsOfTypes", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPList[] GetListsOfTypes(K2SPBaseType[] baseTypes, bool includeHidden, bool includeObjects, bool includeCollections, K2SPListTemplateType[] templateTypes)
        {
            return (K2SPList[])this.Invoke("GetListsOfTypes", new object[] { baseTypes, includeHidden, includeObjects, includeCollections, templateTypes })[0];
        }

        [SoapDocumentMethod(Ns + "GetAllLists", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPList[] GetAllLists(bool includeHidden, bool includeObjects, bool includeCollections, bool includeLongOperations)
        {
            return (K2SPList[])this.Invoke("GetAllLists", new object[] { includeHidden, includeObjects, includeCollections, includeLongOperations })[0];
        }

        [SoapDocumentMethod(Ns + "Exists", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool Exists(string listName)
        {
            return (bool)this.Invoke("Exists", new object[] { listName })[0];
        }

        [SoapDocumentMethod(Ns + "ListAndFolderExist", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool ListAndFolderExist(string listNameOrTitle, string relativeFolderURL)
        {
            return (bool)this.Invoke("ListAndFolderExist", new object[] { listNameOrTitle, relativeFolderURL })[0];
        }

        [SoapDocumentMethod(Ns + "CreateStandardList", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public System.Guid CreateStandardList(string title, string description, SPListTemplateType templateType, bool onQuickLaunch, bool isHidden)
        {
            return (System.Guid)this.Invoke("CreateStandardList", new object[] { title, description, templateType, onQuickLaunch, isHidden })[0];
        }

        [SoapDocumentMethod(Ns + "CreateExternalList", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public System.Guid CreateExternalList(string title, string description, string externalContentType, bool onQuickLaunch, bool isHidden)
        {
            return (System.Guid)this.Invoke("CreateExternalList", new object[] { title, description, externalContentType, onQuickLaunch, isHidden })[0];
        }

        [SoapDocumentMethod(Ns + "ExternalContentTypeExists", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool ExternalContentTypeExists(string externalContentType)
        {
            return (bool)this.Invoke("ExternalContentTypeExists", new object[] { externalContentType })[0];
        }

        [SoapDocumentMethod(Ns + "GetListTemplates", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPListTemplate[] GetListTemplates(bool includeHidden)
        {
            return (K2SPListTemplate[])this.Invoke("GetListTemplates", new object[] { includeHidden })[0];
        }

        [SoapDocumentMethod(Ns + "GetListSubFolders", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPFolder[] GetListSubFolders(string listNameOrTitle, string folderUrl, bool includeObjects, bool includeCollections, bool includeDocumentSets)
        {
            return (K2SPFolder[])this.Invoke("GetListSubFolders", new object[] { listNameOrTitle, folderUrl, includeObjects, includeCollections, includeDocumentSets })[0];
        }

        [SoapDocumentMethod(Ns + "DeleteListFolder", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void DeleteListFolder(string folderURL)
        {
            this.Invoke("DeleteListFolder", new object[] { folderURL });
        }

        [SoapDocumentMethod(Ns + "DeleteList", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void DeleteList(string listNameOrTitle)
        {
            this.Invoke("DeleteList", new object[] { listNameOrTitle });
        }

        [SoapDocumentMethod(Ns + "GetContentTypesForListName", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPContentType[] GetContentTypesForListName(string listName, bool includeObjects, bool includeCollections)
        {
            return (K2SPContentType[])this.Invoke("GetContentTypesForListName", new object[] { listName, includeObjects, includeCollections })[0];
        }

        [SoapDocumentMethod(Ns + "DeleteContentTypeFromList", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void DeleteContentTypeFromList(string listName, string contentTypeName)
        {
            this.Invoke("DeleteContentTypeFromList", new object[] { listName, contentTypeName });
        }
    }
}
