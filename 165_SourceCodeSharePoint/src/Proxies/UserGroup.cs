using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;

namespace SourceCode.SharePoint.Proxies
{
    /// <summary>
    /// Client of a SharePoint site's users and groups web service (_vti_bin/usergroup.asmx).
    /// </summary>
    [WebServiceBinding(Name = "UserGroupSoap", Namespace = "http://schemas.microsoft.com/sharepoint/soap/directory/")]
    public class UserGroup : SoapHttpClientProtocol
    {
        /// <summary>
        /// The users of a group of the site, as the GetUserCollectionFromGroup element that the
        /// service answers with.
        /// </summary>
        [SoapDocumentMethod("http://schemas.microsoft.com/sharepoint/soap/directory/GetUserCollectionFromGroup", RequestNamespace = "http://schemas.microsoft.com/sharepoint/soap/directory/", ResponseNamespace = "http://schemas.microsoft.com/sharepoint/soap/directory/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetUserCollectionFromGroup(string groupName)
        {
            object[] results = Invoke("GetUserCollectionFromGroup", new object[] { groupName });
            return (XmlNode)results[0];
        }
    }
}
