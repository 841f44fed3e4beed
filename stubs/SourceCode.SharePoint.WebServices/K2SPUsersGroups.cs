// Stand-in: SOAP client of the SharePoint-side users and groups web service
// (_vti_bin/K2SPUsersGroups.asmx), the calls the SharePoint functions broker, the SharePoint browser
// and the SharePoint security provider (370) make.
namespace SourceCode.SharePoint.WebServices
{
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;

    [WebServiceBinding(Name = "K2SPUsersGroupsSoap", Namespace = K2SPUsersGroups.SoapNamespace)]
    public class K2SPUsersGroups : SoapHttpClientProtocol
    {
        internal const string SoapNamespace = "http://SourceCode.SharePoint.WebServices/";

        [SoapDocumentMethod(SoapNamespace + "GetUsersInGroup", RequestNamespace = SoapNamespace, ResponseNamespace = SoapNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPUser[] GetUsersInGroup(string groupName, bool includeObjects, bool includeCollections)
        {
            return (K2SPUser[])this.Invoke("GetUsersInGroup", new object[] { groupName, includeObjects, includeCollections })[0];
        }

        [SoapDocumentMethod(SoapNamespace + "GetPrincipals", RequestNamespace = SoapNamespace, ResponseNamespace = SoapNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPPrincipal[] GetPrincipals(K2SPPrincipalType filter, bool includeObjects, bool includeCollections)
        {
            return (K2SPPrincipal[])this.Invoke("GetPrincipals", new object[] { filter, includeObjects, includeCollections })[0];
        }

        [SoapDocumentMethod(SoapNamespace + "GetPrincipalsForWeb", RequestNamespace = SoapNamespace, ResponseNamespace = SoapNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPPrincipal[] GetPrincipalsForWeb(K2SPPrincipalType filter, bool includeObjects, bool includeCollections)
        {
            return (K2SPPrincipal[])this.Invoke("GetPrincipalsForWeb", new object[] { filter, includeObjects, includeCollections })[0];
        }

        [SoapDocumentMethod(SoapNamespace + "GetGroups", RequestNamespace = SoapNamespace, ResponseNamespace = SoapNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPPrincipal[] GetGroups(bool includeObjects, bool includeCollections)
        {
            return (K2SPPrincipal[])this.Invoke("GetGroups", new object[] { includeObjects, includeCollections })[0];
        }

        [SoapDocumentMethod(SoapNamespace + "DeletePrincipal", RequestNamespace = SoapNamespace, ResponseNamespace = SoapNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void DeletePrincipal(string loginName)
        {
            this.Invoke("DeletePrincipal", new object[] { loginName });
        }

        [SoapDocumentMethod(SoapNamespace + "GetUser", RequestNamespace = SoapNamespace, ResponseNamespace = SoapNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPUser GetUser(string LoginName, bool includeObjects)
        {
            return (K2SPUser)this.Invoke("GetUser", new object[] { LoginName, includeObjects })[0];
        }

        [SoapDocumentMethod(SoapNamespace + "GetGroup", RequestNamespace = SoapNamespace, ResponseNamespace = SoapNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPGroup GetGroup(string GroupName, bool includeObjects, bool includeCollections)
        {
            return (K2SPGroup)this.Invoke("GetGroup", new object[] { GroupName, includeObjects, includeCollections })[0];
        }

        [SoapDocumentMethod(SoapNamespace + "GetSiteGroups", RequestNamespace = SoapNamespace, ResponseNamespace = SoapNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPGroup[] GetSiteGroups(bool includeObjects, bool includeCollections)
        {
            return (K2SPGroup[])this.Invoke("GetSiteGroups", new object[] { includeObjects, includeCollections })[0];
        }

        [SoapDocumentMethod(SoapNamespace + "GetUserGroups", RequestNamespace = SoapNamespace, ResponseNamespace = SoapNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPGroup[] GetUserGroups(string LoginName, bool includeObjects, bool includeCollections)
        {
            return (K2SPGroup[])this.Invoke("GetUserGroups", new object[] { LoginName, includeObjects, includeCollections })[0];
        }

        [SoapDocumentMethod(SoapNamespace + "GetUserGroupsFromPipeDelimetedLoginNameInfo", RequestNamespace = SoapNamespace, ResponseNamespace = SoapNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPGroup[] GetUserGroupsFromPipeDelimetedLoginNameInfo(string pipeDelimetedLoginNameInfo, bool includeObjects, bool includeCollections)
        {
            return (K2SPGroup[])this.Invoke("GetUserGroupsFromPipeDelimetedLoginNameInfo", new object[] { pipeDelimetedLoginNameInfo, includeObjects, includeCollections })[0];
        }

        [SoapDocumentMethod(SoapNamespace + "GetGroupContainers", RequestNamespace = SoapNamespace, ResponseNamespace = SoapNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPGroup[] GetGroupContainers(string LoginName, bool includeObjects, bool includeCollections)
        {
            return (K2SPGroup[])this.Invoke("GetGroupContainers", new object[] { LoginName, includeObjects, includeCollections })[0];
        }

        [SoapDocumentMethod(SoapNamespace + "GetGroupContainersFromPipeDelimetedLoginNameInfo", RequestNamespace = SoapNamespace, ResponseNamespace = SoapNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public K2SPGroup[] GetGroupContainersFromPipeDelimetedLoginNameInfo(string pipeDelimetedLoginNameInfo, bool includeObjects, bool includeCollections)
        {
            return (K2SPGroup[])this.Invoke("GetGroupContainersFromPipeDelimetedLoginNameInfo", new object[] { pipeDelimetedLoginNameInfo, includeObjects, includeCollections })[0];
        }

        /// <summary>
        /// The members of the groups the XML names (&lt;c&gt;&lt;g n="..."/&gt;&lt;/c&gt;), as XML.
        /// </summary>
        [SoapDocumentMethod(SoapNamespace + "GetMembers", RequestNamespace = SoapNamespace, ResponseNamespace = SoapNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetMembers(string identities)
        {
            return (string)this.Invoke("GetMembers", new object[] { identities })[0];
        }

        [SoapDocumentMethod(SoapNamespace + "GetContainers", RequestNamespace = SoapNamespace, ResponseNamespace = SoapNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetContainers(string identities)
        {
            return (string)this.Invoke("GetContainers", new object[] { identities })[0];
        }

        [SoapDocumentMethod(SoapNamespace + "GetContainersFromClaimInfo", RequestNamespace = SoapNamespace, ResponseNamespace = SoapNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetContainersFromClaimInfo(string identities)
        {
            return (string)this.Invoke("GetContainersFromClaimInfo", new object[] { identities })[0];
        }
    }
}
