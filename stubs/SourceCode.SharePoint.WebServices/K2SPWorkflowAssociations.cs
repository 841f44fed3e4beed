// Stand-in: SOAP client of the SharePoint-side web service _vti_bin/K2SPWorkflowAssociations.asmx, only the calls made.
namespace SourceCode.SharePoint.WebServices
{
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;

    [WebServiceBinding(Name = "K2SPWorkflowAssociationsSoap", Namespace = K2SPUsersGroups.SoapNamespace)]
    public class K2SPWorkflowAssociations : SoapHttpClientProtocol
    {
        private const string Ns = K2SPUsersGroups.SoapNamespace;

        [SoapDocumentMethod(Ns + "AssociateK2WorkflowWithList", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public System.Guid AssociateK2WorkflowWithList(System.Guid featureId, string listName, string workflowFullName, string associationName, string taskListName, string historyListName, K2SPWorkflowStartOptions startOptions, string formType)
        {
            return (System.Guid)this.Invoke("AssociateK2WorkflowWithList", new object[] { featureId, listName, workflowFullName, associationName, taskListName, historyListName, startOptions, formType })[0];
        }

        [SoapDocumentMethod(Ns + "AssociateK2WorkflowWithContentType", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public System.Guid AssociateK2WorkflowWithContentType(System.Guid featureId, string contentTypeName, string workflowFullName, string associationName, string taskListName, string historyListName, K2SPWorkflowStartOptions startOptions, string formType, bool updateSiteAndListContentTypes)
        {
            return (System.Guid)this.Invoke("AssociateK2WorkflowWithContentType", new object[] { featureId, contentTypeName, workflowFullName, associationName, taskListName, historyListName, startOptions, formType, updateSiteAndListContentTypes })[0];
        }

        [SoapDocumentMethod(Ns + "AddOrUpdateK2WorkflowListItem", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void AddOrUpdateK2WorkflowListItem(string workflowName, string k2ServerName, string k2ManagementServerName, string listTitle, string sharePointIntegrationServiceSiteURL, string folio, string events, string association, string metadatadetail, string formstechnology, bool setUserPermissionsOnStart)
        {
            this.Invoke("AddOrUpdateK2WorkflowListItem", new object[] { workflowName, k2ServerName, k2ManagementServerName, listTitle, sharePointIntegrationServiceSiteURL, folio, events, association, metadatadetail, formstechnology, setUserPermissionsOnStart });
        }

        [SoapDocumentMethod(Ns + "AddOrUpdateAspxFile", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool AddOrUpdateAspxFile(string aspxFileName, byte[] aspxFileBuffer, string assemblyFileName, byte[] assemblyFileBuffer)
        {
            return (bool)this.Invoke("AddOrUpdateAspxFile", new object[] { aspxFileName, aspxFileBuffer, assemblyFileName, assemblyFileBuffer })[0];
        }
    }
}
