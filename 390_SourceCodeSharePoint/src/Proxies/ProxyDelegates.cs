using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Xml.Serialization;

namespace SourceCode.SharePoint.Proxies
{
    [GeneratedCode("System.Web.Services", "2.0.50727.4016")]
    public delegate void AddGroupCompletedEventHandler(object sender, AsyncCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "2.0.50727.4016")]
    public delegate void AddGroupToRoleCompletedEventHandler(object sender, AsyncCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "2.0.50727.4016")]
    public delegate void AddRoleCompletedEventHandler(object sender, AsyncCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "2.0.50727.4016")]
    public delegate void AddRoleDefCompletedEventHandler(object sender, AsyncCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "2.0.50727.4016")]
    public delegate void AddUserCollectionToGroupCompletedEventHandler(object sender, AsyncCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "2.0.50727.4016")]
    public delegate void AddUserCollectionToRoleCompletedEventHandler(object sender, AsyncCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "2.0.50727.4016")]
    public delegate void AddUserToGroupCompletedEventHandler(object sender, AsyncCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "2.0.50727.4016")]
    public delegate void AddUserToRoleCompletedEventHandler(object sender, AsyncCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "2.0.50727.4927")]
    public delegate void CreateContentTypeCompletedEventHandler(object sender, CreateContentTypeCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "2.0.50727.4927")]
    public delegate void CustomizeCssCompletedEventHandler(object sender, AsyncCompletedEventArgs e);

    [Serializable]
    [GeneratedCode("System.Xml", "2.0.50727.4927")]
    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public enum CustomizedPageStatus
    {
        None = 0,
        Uncustomized = 1,
        Customized = 2,
    }

    [GeneratedCode("System.Web.Services", "2.0.50727.4927")]
    public delegate void DeleteContentTypeCompletedEventHandler(object sender, DeleteContentTypeCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "2.0.50727.4927")]
    public delegate void GetActivatedFeaturesCompletedEventHandler(object sender, GetActivatedFeaturesCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "2.0.50727.4927")]
    public delegate void GetAllSubWebCollectionCompletedEventHandler(object sender, GetAllSubWebCollectionCompletedEventArgs e);
}
